/*
 * Wraps a file path as an array of segments split on the platform directory separator, with
 * implicit conversions from and to string so it can stand in wherever a string path is expected.
 * Converting from a string turns forward slashes into the platform separator and strips trailing
 * separators before splitting. Converting back joins the segments with that separator. Equality,
 * hashing and ordering all use the joined string, so on a backslash platform paths built from
 * "a/b/" and "a\b" compare equal.
 */
using System;
using System.IO;

[Serializable]
public class SafePath : IEquatable<SafePath>, IComparable
{
    /// <summary>
    /// Unity serializes the segment array, not the joined string.
    /// </summary>
    [UnityEngine.SerializeField]
    private string[] _pathParts;

    public static implicit operator SafePath(string val)
    {
        // Normalizing first keeps "dir/sub/" from splitting into a trailing empty segment.
        val = Normalize(val);
        
        return new SafePath
        {
            _pathParts = val.Split(Path.DirectorySeparatorChar),
        };
    }

    public static implicit operator string(SafePath path)
    {
        return string.Join(Path.DirectorySeparatorChar + string.Empty, path._pathParts);
    }

    private static string Normalize(string path)
    {
        path = path.Replace('/', Path.DirectorySeparatorChar);
        // Only trailing separators go. A leading one survives as an empty first segment, so
        // "/root" round-trips as "/root".
        path = path.TrimEnd(Path.DirectorySeparatorChar);
        return path;
    }
    
    #region equals

    public bool Equals(SafePath other)
    {
        return (string)this == (string)other;
    }

    public override bool Equals(object obj)
    {
        var otherString = obj as string;
        var otherPath = obj as SafePath;
        
        // The string argument is not normalized, so it matches only if it already uses the
        // platform separator and has no trailing one.
        if (otherString != null) return (string)this == otherString;
        if (otherPath != null) return (string)this == (string)otherPath;
        
        return false;
    }

    public override int GetHashCode()
    {
        // Hashing the same joined form keeps equal paths in the same hash bucket.
        return ((string)this).GetHashCode();
    }

    /// <summary>
    /// A SafePath argument is compared by its joined string form, the same as a string argument.
    /// </summary>
    public int CompareTo(object obj)
    {
        string first = this;
        var otherPath = obj as SafePath;
        // Any argument that is neither a SafePath nor a string becomes a null comparand.
        string second = otherPath != null ? (string)otherPath : obj as string;
        return first.CompareTo(second);
    }

    #endregion
}
