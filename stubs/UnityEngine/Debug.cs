// Stand-in for UnityEngine.Debug (the Unity engine's log): writes each line to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static event Action<string, string> Logged;
        static void Write(string level, object message, object context)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(level + ": " + text);
            Logged?.Invoke(level, text);
        }
        public static void Log(object message) => Write("Log", message, null);
        public static void Log(object message, Object context) => Write("Log", message, context);
        public static void LogWarning(object message) => Write("Warning", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning", message, context);
        public static void LogError(object message) => Write("Error", message, null);
        public static void LogError(object message, Object context) => Write("Error", message, context);
    }
    public class Object { }
}
