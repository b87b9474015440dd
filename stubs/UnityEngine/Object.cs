// Stand-in for the Unity engine (UnityEngine): UnityEngine.Object, the base of every engine object. A destroyed object
// compares equal to null (==, !=, implicit bool) as in Unity. Instantiate copies an object the way Unity's serializer
// does: serialized fields (public ones not [NonSerialized] or readonly, others with [SerializeField]) of the game's types,
// every field of the engine stand-in's own types; lists, arrays and [Serializable] values cloned; references to objects
// inside the copied GameObject tree point to the copies, references outside are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { HideAndDontSave = 61 }

    public class Object
    {
        static int _nextId;
        readonly int _id = Interlocked.Increment(ref _nextId);
        string _name = "";
        internal bool _destroyed, _destroying;

        public string name
        {
            get { var c = this as Component; return c != null && (object)c.gameObject != null ? c.gameObject.name : _name; }
            set { var c = this as Component; if (c != null && (object)c.gameObject != null) c.gameObject.name = value; else _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Ids here count up from 1 in creation order across the process, while Unity gives objects
        /// created at runtime negative ids.
        /// </summary>
        public int GetInstanceID() { return _id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return _id; }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && !Alive(this); }

        static bool Alive(Object o) { return (object)o != null && !o._destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            if ((object)x == null) return !Alive(y);
            if ((object)y == null) return !Alive(x);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object o) { return Alive(o); }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var go = original as GameObject ?? (original is Component ? ((Component)(object)original).gameObject : null);
            if (go == null)
            {
                // Any other object (ScriptableObject, Material...): a field copy, then its Awake/OnEnable like a new asset.
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                Engine.SendMessage(copy, "Awake");
                Engine.SendMessage(copy, "OnEnable");
                return (T)copy;
            }
            var root = go.CloneTree(map);
            root.name = go.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component) CopyComponent((Component)pair.Key, (Component)pair.Value, map);
            if (parent != null) root.transform.SetParent(parent, instantiateInWorldSpace);
            root.Register();
            if (root.activeInHierarchy) Engine.Activate(root);
            return (T)map[original];
        }

        static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            var t = from as Transform;
            if (t != null) { ((Transform)to).CopyLocal(t); return; }
            var b = from as Behaviour;
            if (b != null) ((Behaviour)to)._enabled = b._enabled;
            CopyFields(from, to, map, 0);
        }

        // The engine's own types (namespaces UnityEngine*, TMPro) are copied whole, like Unity's native components.
        static bool IsEngineType(Type t)
        {
            var ns = t.Namespace;
            return ns != null && (ns == "UnityEngine" || ns.StartsWith("UnityEngine.") || ns == "TMPro");
        }

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        internal static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Copies the fields the serializer would keep from one object to another of the same type.
        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            var receiver = from as ISerializationCallbackReceiver;
            if (receiver != null) Engine.Guard(receiver.OnBeforeSerialize);
            for (var t = from.GetType(); t != null && !IsCore(t) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool engineType = IsEngineType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType && !IsSerializedField(f)) continue;
                    object value;
                    if (!TryClone(f.GetValue(from), f.FieldType, map, depth, !engineType, out value)) continue;
                    f.SetValue(to, value);
                }
            }
            var after = to as ISerializationCallbackReceiver;
            if (after != null) Engine.Guard(after.OnAfterDeserialize);
        }

        static bool IsSerializedField(FieldInfo f)
        {
            bool marked = f.IsDefined(typeof(SerializeField), true);
            if (!marked && (!f.IsPublic || f.IsNotSerialized || f.IsInitOnly)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (IsEngineType(t)) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        // Clones one field value; false when the value is not kept (the copy keeps its own).
        // gameRules: Unity's serializer fills null strings, lists, arrays and [Serializable] class values of game types.
        static bool TryClone(object v, Type declared, Dictionary<object, object> map, int depth, bool gameRules, out object result)
        {
            result = null;
            if (v == null)
            {
                if (!gameRules) return true;
                if (declared == typeof(string)) { result = ""; return true; }
                if (declared.IsArray) { result = Array.CreateInstance(declared.GetElementType(), 0); return true; }
                if (typeof(Object).IsAssignableFrom(declared) || depth >= 10) return true;
                if (declared.IsClass) { result = New(declared); return true; }
                return true;
            }
            var type = v.GetType();
            var uo = v as Object;
            if (uo != null) { object mapped; result = map.TryGetValue(uo, out mapped) ? mapped : uo; return true; }
            if (type.IsPrimitive || type.IsEnum || v is string) { result = v; return true; }
            if (v is Delegate || depth >= 10) return false;
            var array = v as Array;
            if (array != null)
            {
                if (array.Rank != 1) return false;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object e;
                    if (TryClone(array.GetValue(i), type.GetElementType(), map, depth + 1, gameRules, out e)) copy.SetValue(e, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v)
                {
                    object e;
                    if (TryClone(item, elementType, map, depth + 1, gameRules, out e)) list.Add(e);
                }
                result = list;
                return true;
            }
            bool engineType = IsEngineType(type);
            if (!engineType && type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                if (!type.IsValueType) return false;
                result = v;
                return true;
            }
            if (!engineType && (type.Attributes & TypeAttributes.Serializable) == 0) return false;
            if (type.IsValueType && engineType) { result = v; return true; }
            var clone = type.IsValueType ? RuntimeHelpers.GetObjectValue(v) : New(type);
            CopyFields(v, clone, map, depth + 1);
            result = clone;
            return true;
        }

        // ---- Destroy ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj)) Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored, so any live object is destroyed at once, whereas Unity
        /// refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (Alive(obj)) Engine.DestroyNow(obj);
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in Engine.FindAll(type)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Engine.FindAll(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            // This marks the root of the target's hierarchy even when the target is a child. Unity
            // only accepts a root GameObject, or a component on one, and for any other target it
            // logs a warning and keeps nothing.
            if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
        }
    }
}
