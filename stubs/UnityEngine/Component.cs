// Stand-in for the Unity engine (UnityEngine): Component (a part of a GameObject) and Behaviour (a component that can be
// enabled; enabling and disabling send OnEnable/OnDisable while its GameObject is active).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        /// <summary>
        /// A component with no GameObject gives a null transform in this stub; in Unity every live
        /// component has a GameObject, and reading transform on a destroyed one throws.
        /// </summary>
        public Transform transform { get { return (object)_gameObject == null ? null : _gameObject.transform; } }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>(bool includeInactive = false) { return _gameObject.GetComponentInParent<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken, _started, _enabledCalled;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if ((object)_gameObject == null || !_awoken || !_gameObject.activeInHierarchy) return;
                if (value) Engine.Enable(this);
                else Engine.Disable(this);
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && !_destroyed && (object)_gameObject != null && _gameObject.activeInHierarchy; } }
    }
}
