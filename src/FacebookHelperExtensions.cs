/*
 * Reads a value at a key path through nested string-keyed dictionaries.
 */
using System.Collections.Generic;

public static class FacebookHelperExtensions
{
    public static bool TryGetValue<T>( this IDictionary<string, object> root, out T result, params string[] pathParts )
    {
        // An empty path has no final key to read, so it fails rather than returning the root.
        if( pathParts.Length == 0 )
        {
            result = default( T );
            return false;
        }

        var currentDict = root;
        var queuedPathParts = new Queue<string>( pathParts );
        // Every key but the last must name a nested dictionary; for the path "a","b" this step
        // resolves root["a"] as a dictionary, and "b" is then read from it.
        while( queuedPathParts.Count > 1 )
        {
            if( !currentDict.TryGetValue<IDictionary<string, object>>( out currentDict, queuedPathParts.Dequeue() ) )
            {
                result = default( T );
                return false;
            }
        }

        object value;
        // A stored null also fails here, because the is T test is false for null.
        if( !currentDict.TryGetValue( queuedPathParts.Peek(), out value ) || !( value is T ) )
        {
            result = default( T );
            return false;
        }

        result = (T) value;
        return true;
    }
}
