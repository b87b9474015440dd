using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Unity.IO.Compression;

/// <summary>
/// Packs save data: a SaveFormat header (compression tag plus four-digit data version) in front of
/// the payload, and [SerializedName] short keys in place of field names from data version 1 on.
/// </summary>
public static class JSONCompressor
{
    private const int DataVersionDigits = 4;

    /// <summary>
    /// Data version 1 writes [SerializedName] short keys; version 0 kept the field names.
    /// </summary>
    public static readonly SaveFormat latestFormat = new SaveFormat(CompressionType.GZip, 1);

    #region Public Methods

    /// <summary>
    /// Prefixes the header and compresses the payload (GZip, then Base64 so it stays text). Runs on
    /// a pool thread, so no Unity calls here.
    /// </summary>
    public static void Compress(SaveFormat format, ref string data)
    {
        string payload = data;

        if (format.compressionType == CompressionType.GZip)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream stream = new GZipStream(ms, CompressionMode.Compress))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                payload = Convert.ToBase64String(ms.ToArray());
            }
        }

        data = format.ToString() + payload;
    }

    /// <summary>
    /// Reads the header, leaves the plain JSON in data and the format it was written with in
    /// format. Returns false, after reporting to onError, when the header or payload can't be read.
    /// </summary>
    public static bool Decompress(out SaveFormat format, ref string data, Action<LoadError, string> onError)
    {
        format = null;

        // The compression tag is letters only ("" for none), the version is digits only.
        int tagLength = 0;
        while (tagLength < data.Length && char.IsLetter(data[tagLength]))
            tagLength++;

        int version;
        CompressionType compression;
        try
        {
            compression = data.Substring(0, tagLength).ToCompressionType();
            version = int.Parse(data.Substring(tagLength, DataVersionDigits));
        }
        catch (Exception e)
        {
            if (onError != null) onError(LoadError.InvalidCompressionFormat, "Unreadable save header: " + e.Message);
            return false;
        }

        if (version > latestFormat.dataVersion)
        {
            if (onError != null) onError(LoadError.InvalidDataVersion, "Save data version " + version + " is newer than " + latestFormat.dataVersion);
            return false;
        }

        string payload = data.Substring(tagLength + DataVersionDigits);

        if (compression == CompressionType.GZip)
        {
            try
            {
                using (GZipStream stream = new GZipStream(new MemoryStream(Convert.FromBase64String(payload)), CompressionMode.Decompress))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    payload = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                if (onError != null) onError(LoadError.InvalidCompressionFormat, "Unreadable GZip save data: " + e.Message);
                return false;
            }
        }

        format = new SaveFormat(compression, version);
        data = payload;
        return true;
    }

    /// <summary>
    /// Renames the fields of type (and of the types nested in it) to their [SerializedName] short
    /// names. strict throws on a key that names no field of its type instead of keeping it as is.
    /// </summary>
    public static void OptimizeJSON(SaveFormat format, Type type, StringBuilder json, bool strict)
    {
        if (format.dataVersion >= 1)
            RenameKeys(type, json, true, strict);
    }

    /// <summary>
    /// Inverse of OptimizeJSON for data written in format (null when nothing was read: no keys to restore).
    /// </summary>
    public static void RestoreJSON(SaveFormat format, Type type, StringBuilder json, bool strict)
    {
        if (format != null && format.dataVersion >= 1)
            RenameKeys(type, json, false, strict);
    }

    #endregion

    #region Private Methods

    private static void RenameKeys(Type type, StringBuilder json, bool toShortNames, bool strict)
    {
        string text = json.ToString();
        StringBuilder result = new StringBuilder(text.Length);
        int position = 0;

        CopyValue(text, ref position, type, result, toShortNames, strict);
        result.Append(text, position, text.Length - position);

        json.Length = 0;
        json.Append(result.ToString());
    }

    /// <summary>
    /// Copies one JSON value starting at position, renaming the keys of objects by the fields of
    /// type (null type: keys are kept).
    /// </summary>
    private static void CopyValue(string text, ref int position, Type type, StringBuilder result, bool toShortNames, bool strict)
    {
        CopyWhitespace(text, ref position, result);
        if (position >= text.Length)
            return;

        char c = text[position];
        if (c == '{')
        {
            Dictionary<string, FieldInfo> fields = GetFieldsByKey(type, toShortNames);

            result.Append(c);
            position++;
            while (true)
            {
                CopyWhitespace(text, ref position, result);
                if (text[position] == '}')
                    break;

                string key = ReadString(text, ref position);
                FieldInfo field;
                if (fields.TryGetValue(key, out field))
                {
                    key = toShortNames ? GetShortName(field) : field.Name;
                }
                else if (strict && type != null)
                {
                    throw new FormatException("'" + key + "' is not a field of " + type.Name);
                }
                WriteString(key, result);

                CopyWhitespace(text, ref position, result);
                result.Append(text[position++]); // ':'
                CopyValue(text, ref position, field != null ? field.FieldType : null, result, toShortNames, strict);

                CopyWhitespace(text, ref position, result);
                if (text[position] == ',')
                    result.Append(text[position++]);
            }
            result.Append(text[position++]);
        }
        else if (c == '[')
        {
            Type elementType = GetElementType(type);

            result.Append(c);
            position++;
            while (true)
            {
                CopyWhitespace(text, ref position, result);
                if (text[position] == ']')
                    break;

                CopyValue(text, ref position, elementType, result, toShortNames, strict);

                CopyWhitespace(text, ref position, result);
                if (text[position] == ',')
                    result.Append(text[position++]);
            }
            result.Append(text[position++]);
        }
        else if (c == '"')
        {
            WriteString(ReadString(text, ref position), result);
        }
        else
        {
            // Number, true, false or null.
            int start = position;
            while (position < text.Length && ",}] \t\r\n".IndexOf(text[position]) < 0)
                position++;
            result.Append(text, start, position - start);
        }
    }

    private static void CopyWhitespace(string text, ref int position, StringBuilder result)
    {
        while (position < text.Length && char.IsWhiteSpace(text[position]))
            result.Append(text[position++]);
    }

    /// <summary>
    /// Reads a quoted string at position and returns it still escaped, so WriteString puts it back
    /// unchanged.
    /// </summary>
    private static string ReadString(string text, ref int position)
    {
        int start = ++position;
        while (text[position] != '"')
            position += text[position] == '\\' ? 2 : 1;
        return text.Substring(start, position++ - start);
    }

    private static void WriteString(string escaped, StringBuilder result)
    {
        result.Append('"').Append(escaped).Append('"');
    }

    /// <summary>
    /// Fields JsonUtility writes for type (its own and its base classes'), keyed by the name the
    /// JSON holds before the rename: the field name when optimizing, the short name when restoring.
    /// </summary>
    private static Dictionary<string, FieldInfo> GetFieldsByKey(Type type, bool toShortNames)
    {
        Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();

        for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                string key = toShortNames ? field.Name : GetShortName(field);
                if (!fields.ContainsKey(key))
                    fields.Add(key, field);
            }
        }

        return fields;
    }

    private static string GetShortName(FieldInfo field)
    {
        SerializedName serializedName = (SerializedName)Attribute.GetCustomAttribute(field, typeof(SerializedName));
        return serializedName != null ? serializedName.name : field.Name;
    }

    /// <summary>
    /// Element type of an array or List&lt;T&gt; field; null for anything else.
    /// </summary>
    private static Type GetElementType(Type type)
    {
        if (type == null)
            return null;
        if (type.IsArray)
            return type.GetElementType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            return type.GetGenericArguments()[0];
        return null;
    }

    #endregion
}
