/*
 * Parses an enum name case-sensitively; null or empty gives the default member, and unknown names
 * throw.
 */
using System;

public static class StringExtensions
{
    public static T ToEnum<T>( this string s ) where T : struct, IConvertible
    {
        if( string.IsNullOrEmpty( s ) )
            return default( T );
        return (T) Enum.Parse( typeof(T), s );
    }
}
