using System;
using System.Collections.Generic;

/// <summary>
/// Runs a call for each item in turn. A call gets a callback that starts the call for the next
/// item, so asynchronous steps (dialogs) happen one after another.
/// </summary>
public class CallQueue
{
    public void Each<T>(IEnumerable<T> items, Action<T, Action> call)
    {
        var enumerator = items.GetEnumerator();
        Action next = null;
        next = () =>
        {
            if (enumerator.MoveNext())
                call(enumerator.Current, next);
        };
        next();
    }
}
