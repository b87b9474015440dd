// Stand-in for the Unity engine (UnityEngine): JsonUtility by Unity's serializer rules, handed on to Newtonsoft.Json.
// Rules kept: fields only (public ones not [NonSerialized], non-public ones with [SerializeField]), base class fields first,
// no properties, no dictionaries, no polymorphism (a field is written as its declared type), nested [Serializable]
// classes/structs, List<T> and T[] (not nested), enums as numbers, null strings written as "", null lists as [],
// null class fields as default objects (depth limit 10), missing lists/class fields created on read,
// ISerializationCallbackReceiver, [FormerlySerializedAs] names accepted on read; the top level must be an object.
// UnityEngine.Object fields: Unity writes {"instanceID":n}. Here they are left out on write; on read a JSON string is taken as
// a path: looked up first in the AssetBundle being read (if any), then with Resources.Load; anything else keeps the field.
// ([Serializable] and [NonSerialized] are System's attributes.)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly JsonSerializer Reader = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double,
            DateParseHandling = DateParseHandling.None,
        });

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null || (obj is Object o && o == null)) return "";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                Write(w, obj, obj.GetType(), 0);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (IsValue(type) || IsList(type, out _)) throw new ArgumentException("JSON must represent an object type.");
            var obj = New(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            using (var r = new JsonTextReader(new StringReader(json)))
            {
                try
                {
                    if (!r.Read() || r.TokenType != JsonToken.StartObject) throw new ArgumentException("JSON must represent an object type.");
                    // Newtonsoft matches a JSON key to a field by its exact name and, failing
                    // that, ignoring case, so here {"Score":1} fills a field named score, while
                    // Unity's JsonUtility matches field names exactly and leaves that field
                    // unchanged.
                    Reader.Populate(r, objectToOverwrite);
                }
                catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            }
        }

        // ---- writing: a plain walk over the declared types ----
        static void Write(JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteValue((string)v ?? "");
            else if (t.IsEnum) w.WriteValue(Convert.ToInt64(v));
            else if (t == typeof(char)) w.WriteValue((int)(char)v);
            else if (t.IsPrimitive) w.WriteValue(v);
            else if (typeof(Object).IsAssignableFrom(t) && depth > 0) w.WriteNull();
            else if (IsList(t, out var elem))
            {
                w.WriteStartArray();
                if (v != null) foreach (var x in (IEnumerable)v) Write(w, x, elem, depth + 1);
                w.WriteEndArray();
            }
            else
            {
                if (v == null) v = depth <= MaxDepth ? New(t) : null;
                if (v == null) { w.WriteNull(); return; }
                (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                w.WriteStartObject();
                foreach (var f in Fields(t))
                {
                    if (IsObjectRef(f.FieldType)) continue;
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(v), f.FieldType, depth + 1);
                }
                w.WriteEndObject();
            }
        }

        // ---- Unity's field rules ----
        static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type t)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(t, out var cached)) return cached;
                var chain = new List<Type>();
                for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType) && !IsEngineObjectBase(b); b = b.BaseType) chain.Insert(0, b);
                var list = chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsLiteral
                        && (f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute), false) : f.IsDefined(typeof(SerializeField), true))
                        && IsSerializable(f.FieldType, true)).ToArray();
                return FieldCache[t] = list;
            }
        }

        // The engine's base classes add no fields.
        static bool IsEngineObjectBase(Type b)
        {
            return b == typeof(Object) || b == typeof(ScriptableObject) || b == typeof(Component) || b == typeof(Behaviour) || b == typeof(MonoBehaviour);
        }

        static bool IsValue(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string); }

        static bool IsObjectRef(Type t) { return typeof(Object).IsAssignableFrom(t) || (IsList(t, out var e) && typeof(Object).IsAssignableFrom(e)); }

        internal static bool IsList(Type t, out Type elem)
        {
            elem = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            return elem != null;
        }

        static bool IsSerializable(Type t, bool allowList)
        {
            if (IsValue(t)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (IsList(t, out var elem)) return allowList && IsSerializable(elem, false);
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t.IsByRef || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) return false;
            // The engine's value types (Vector3, Color, Rect ...) serialize their fields like Unity's built-in structs.
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine") return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Like Unity, serialized lists and class fields are never left null after reading.
        static void FillNulls(object o, int depth)
        {
            foreach (var f in Fields(o.GetType()))
            {
                if (f.FieldType == typeof(string) || f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(o) != null) continue;
                object v = null;
                if (f.FieldType.IsArray) v = Array.CreateInstance(f.FieldType.GetElementType(), 0);
                else if (IsList(f.FieldType, out _)) v = Activator.CreateInstance(f.FieldType);
                else if (depth < MaxDepth) { v = New(f.FieldType); FillNulls(v, depth + 1); }
                if (v != null) f.SetValue(o, v);
            }
        }

        // ---- reading: Newtonsoft over the same field list ----
        class UnityContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type t)
            {
                if (IsValue(t) || IsList(t, out _) || (Nullable.GetUnderlyingType(t) != null) || t == typeof(object)) return base.CreateContract(t);
                return CreateObjectContract(t);
            }

            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (!t.IsValueType) { c.DefaultCreator = () => New(t); c.DefaultCreatorNonPublic = false; }
                c.OnDeserializedCallbacks.Add((o, ctx) =>
                {
                    FillNulls(o, 0);
                    (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                });
                if (typeof(Object).IsAssignableFrom(t)) c.Converter = ObjectRefConverter.Instance;
                return c;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type t) { return Fields(t).Cast<MemberInfo>().ToList(); }

            protected override IList<JsonProperty> CreateProperties(Type t, MemberSerialization ms)
            {
                var props = base.CreateProperties(t, ms);
                foreach (var f in Fields(t))
                    foreach (FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), true))
                        if (props.All(p => p.PropertyName != a.oldName))
                        {
                            var alias = CreateProperty(f, ms);
                            alias.PropertyName = a.oldName;
                            props.Add(alias);
                        }
                return props;
            }

            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
            {
                var p = base.CreateProperty(m, ms);
                p.PropertyName = m.Name;
                p.Readable = p.Writable = true;
                p.Ignored = false;
                p.ShouldDeserialize = null;
                if (IsList(((FieldInfo)m).FieldType, out _)) p.ObjectCreationHandling = ObjectCreationHandling.Replace;
                return p;
            }
        }

        // [ThreadStatic] so an AssetBundle can resolve its own assets by name while one of them is read.
        [ThreadStatic] internal static Func<string, Type, Object> resolveInBundle;

        class ObjectRefConverter : JsonConverter
        {
            public static readonly ObjectRefConverter Instance = new ObjectRefConverter();
            public override bool CanWrite { get { return false; } }
            public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
            {
                if (r.TokenType == JsonToken.Null) return null;
                if (r.TokenType != JsonToken.String) { r.Skip(); return existing; }
                var path = (string)r.Value;
                return (resolveInBundle != null ? resolveInBundle(path, t) : null) ?? Resources.Load(path, t);
            }
        }
    }
}
