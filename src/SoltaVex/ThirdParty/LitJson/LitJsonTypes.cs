/*
 * Declares JSON support types. Delegates for exporting to a JsonWriter, creating instances and
 * importing values come in an untyped internal form and a generic public form, and a further
 * delegate makes wrappers. Enums cover ignore rules and JSON value kinds.
 */
using System;
using LitJson;

namespace SoltaVex.ThirdParty.LitJson
{
    internal enum Condition
    {
        InArray = 0,
        InObject = 1,
        NotAProperty = 2,
        Property = 3,
        Value = 4,
    }

    internal delegate void ExporterFunc(object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    internal delegate object FactoryFunc();
    public delegate T FactoryFunc<T>();

    internal delegate object ImporterFunc(object input);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    /// <summary>
    /// This enum is a flags set, so Serializing | Deserializing is 3 and covers both directions.
    /// </summary>
    [Flags]
    public enum JsonIgnoreWhen
    {
        Never = 0,
        Serializing = 1,
        Deserializing = 2,
    }

    public enum JsonType
    {
        None = 0,
        Object = 1,
        Array = 2,
        String = 3,
        Natural = 4,
        Real = 5,
        Boolean = 6,
    }

    public delegate IJsonWrapper WrapperFactory();
}
