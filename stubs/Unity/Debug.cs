// Stands in for the Unity engine: Debug writes to the console.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }

    public static class Debug
    {
        /// <summary>Raised for every message, so a host or a test can watch the log.</summary>
        public static event Action<string, LogType> logMessageReceived;

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log) Console.Out.WriteLine(text); else Console.Error.WriteLine(type + ": " + text);
            // Unity raises this on Application.logMessageReceived, with a stack trace too; here it
            // lives on Debug without one.
            logMessageReceived?.Invoke(text, type);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
    }
}
