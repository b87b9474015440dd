// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent and UnityAction, plain listener lists that Invoke calls in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> _listeners = new List<Delegate>();
        internal List<Delegate> Listeners { get { return _listeners ?? (_listeners = new List<Delegate>()); } }
        protected void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        // Listeners added or removed during Invoke take effect from the next Invoke, as in Unity.
        protected Delegate[] Snapshot() { return Listeners.ToArray(); }
        public void RemoveAllListeners() { Listeners.Clear(); }
        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
