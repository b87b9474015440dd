using System;

/// <summary>
/// The message of an animation event: the string parameter the clip's event was given.
/// </summary>
public class AnimEventArgs : EventArgs
{
    public AnimEventArgs(string msg)
    {
        this.msg = msg;
    }

    public string msg { get; private set; }
}
