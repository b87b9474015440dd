// Stand-in for the Unity engine (UnityEngine): Debug (log to stdout; every message also goes to
// Application.logMessageReceived through Application.CallLogCallback) and LogType; UnityEngine.Assertions, which src imports
// and calls nothing of.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object Lock = new object();

        // A release player by default; tests may turn it on.
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }

        public static void LogException(Exception exception)
        {
            lock (Lock) Console.WriteLine("Exception: " + exception);
            Application.CallLogCallback(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (Lock) Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.CallLogCallback(text, type == LogType.Log ? "" : Environment.StackTrace, type);
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
