// Stand-in for the Unity engine (UnityEngine): GameObject (a named node of the scene with a Transform and components) and
// LayerMask. Components are looked up by any type, interfaces too. A component added to an active object gets Awake and
// OnEnable at once; SetActive sends OnEnable/OnDisable down the tree.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true, _registered, _dontDestroyOnLoad, _isAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = false;
            foreach (var t in components ?? new Type[0]) rect |= typeof(RectTransform).IsAssignableFrom(t);
            Attach(rect ? new RectTransform() : new Transform());
            Register();
            foreach (var t in components ?? new Type[0])
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        GameObject(bool bare) { }

        void Attach(Transform t)
        {
            t._gameObject = this;
            _transform = t;
            _components.Insert(0, t);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return _activeSelf; } }

        // Active here and in every parent, and part of the scene (not destroyed, not an asset).
        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || !_activeSelf) return false;
                var p = _transform._parent;
                return p == null ? !_isAsset : p._gameObject.activeInHierarchy;
            }
        }

        // Active here and in every parent (what GetComponentInChildren looks at; assets count too).
        internal bool activeInTree
        {
            get { return _activeSelf && (_transform._parent == null || _transform._parent._gameObject.activeInTree); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was && !activeInHierarchy) Engine.Deactivate(this);
            else if (!was && activeInHierarchy) Engine.Activate(this);
        }

        internal void Register()
        {
            if (!_registered)
            {
                _registered = true;
                Engine.Add(this);
                foreach (var c in _components)
                    if (c is Behaviour) Engine.Add((Behaviour)c);
            }
            foreach (var child in _transform._children) child._gameObject.Register();
        }

        // A copy of this tree: new objects and components (constructed, fields not yet copied), old → new in map.
        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(true) { name = name, layer = layer, _activeSelf = _activeSelf, hideFlags = hideFlags };
            map[this] = copy;
            foreach (var c in _components)
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c == _transform) copy.Attach((Transform)cc);
                else { cc._gameObject = copy; copy._components.Add(cc); }
                map[c] = cc;
            }
            foreach (var child in _transform._children)
            {
                var cg = child._gameObject.CloneTree(map);
                cg._transform._parent = copy._transform;
                copy._transform._children.Add(cg._transform);
            }
            return copy;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (typeof(RectTransform).IsAssignableFrom(type) && !(_transform is RectTransform)) UseRectTransform();
                return _transform;
            }
            // Only the first type of each RequireComponent is added here, while Unity also adds
            // the second and third types that the attribute can name.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            var b = c as Behaviour;
            if (b != null && _registered)
            {
                Engine.Add(b);
                if (activeInHierarchy) Engine.Awaken(b);
            }
            return c;
        }

        void UseRectTransform()
        {
            var old = _transform;
            var rt = new RectTransform();
            rt._gameObject = this;
            rt.CopyLocal(old);
            rt._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            rt._children = old._children;
            foreach (var child in rt._children) child._parent = rt;
            _components[_components.IndexOf(old)] = rt;
            _transform = rt;
            old._destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in _components)
                if (c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = Collect<T>(this, typeof(T), includeInactive, true, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(this, typeof(T), includeInactive, false, true).ToArray(); }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = _transform; t != null; t = t._parent)
                if (includeInactive || t._gameObject.activeInTree)
                    foreach (var c in t._gameObject._components)
                        if (c is T) return (T)(object)c;
            return default(T);
        }

        // Components of the type on go (and, with children, down the tree depth first in sibling order).
        static List<T> Collect<T>(GameObject go, Type type, bool includeInactive, bool firstOnly, bool children, List<T> into = null)
        {
            into = into ?? new List<T>();
            if (!includeInactive && children && !go.activeInTree) return into;
            foreach (var c in go._components)
                if (type.IsInstanceOfType(c))
                {
                    into.Add((T)(object)c);
                    if (firstOnly) return into;
                }
            if (children)
                foreach (var child in go._transform._children)
                {
                    Collect(child._gameObject, type, includeInactive, firstOnly, true, into);
                    if (firstOnly && into.Count > 0) return into;
                }
            return into;
        }
    }

    public struct LayerMask
    {
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        // The built-in layers; any other name is not a layer (-1), as in a project with no user layers.
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);
        }
    }
}
