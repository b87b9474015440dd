// Stand-in for the Unity engine (UnityEngine): ScriptableObject (data objects made in code or loaded as assets) and TextAsset.
using System;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        // Like Unity: the constructor (field initializers) runs, then Awake and OnEnable.
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = Create(type);
            if (so != null) SendLoadMessages(so);
            return so;
        }

        // An asset read from a file gets its fields first and its Awake/OnEnable after (SendLoadMessages).
        internal static ScriptableObject Create(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }

        internal static void SendLoadMessages(ScriptableObject so)
        {
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        public TextAsset() { _bytes = new byte[0]; }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        // A UTF-8 byte order mark is not part of the text.
        public string text
        {
            get { int bom = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0; return Encoding.UTF8.GetString(_bytes, bom, _bytes.Length - bom); }
        }
        public override string ToString() { return text; }
    }
}
