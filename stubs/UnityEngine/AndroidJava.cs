// Stand-in for Unity's Android Java bridge (AndroidJavaClass / AndroidJavaObject): there is no Java VM here, so each call
// is logged and answers a handle (for object results) or the type's default.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { Log(methodName, args); }

        public T Call<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }

        public T GetStatic<T>(string fieldName) { Log(fieldName, null); return Result<T>(fieldName); }

        public T CallStatic<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }

        public void Dispose() { }

        void Log(string member, object[] args)
        {
            Debug.Log("AndroidJava " + className + "." + member + (args == null ? "" : "(" + string.Join(", ", args) + ")"));
        }

        static T Result<T>(string member)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(member) : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
