using System; 
using System.Collections;

public static class IEnumerableExtensions 
{
	public static void ForEach<T>(this IEnumerable enumerable, Action<T> action)
	{
		// Each item is cast to T, so an item that is not a T throws InvalidCastException.
		foreach( T item in enumerable )
			action(item);
	}
}
