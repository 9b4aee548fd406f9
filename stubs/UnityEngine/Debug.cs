// Stand-in for Unity's Debug and LogType (UnityEngine): prints to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        /// <summary>
        /// Unity's LogType also has Assert, with value 1, between Error and Warning; this stub
        /// leaves it out, so the value 1 names no member here.
        /// </summary>
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, Text(message), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Text(message), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Text(message), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static string Text(object message)
        {
            return message is null ? "Null" : message.ToString();
        }

        static void Write(LogType type, string message, string stackTrace)
        {
            if (stackTrace is null)
            {
                stackTrace = type == LogType.Log ? "" : Environment.StackTrace;
            }
            if (type == LogType.Log)
            {
                Console.Out.WriteLine(message);
            }
            else
            {
                Console.Error.WriteLine(type + ": " + message);
                if (type == LogType.Exception)
                {
                    Console.Error.WriteLine(stackTrace);
                }
            }
            Application.RaiseLog(message, stackTrace, type);
        }
    }
}
