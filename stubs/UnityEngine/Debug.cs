// Stand-in for UnityEngine.Debug (Unity engine).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger(new ConsoleLogHandler());

        public static void Log(object message) => Send(LogType.Log, "{0}", message);
        public static void LogFormat(string format, params object[] args) => Send(LogType.Log, format, args);
        public static void LogWarning(object message) => Send(LogType.Warning, "{0}", message);
        public static void LogError(object message) => Send(LogType.Error, "{0}", message);
        public static void LogErrorFormat(string format, params object[] args) => Send(LogType.Error, format, args);
        public static void LogException(Exception exception) => unityLogger.logHandler.LogException(exception, null);

        static void Send(LogType type, string format, params object[] args) => unityLogger.logHandler.LogFormat(type, null, format, args);

        // Default handler: one line a message on standard output.
        class ConsoleLogHandler : ILogHandler
        {
            /// <summary>
            /// Context is ignored; Unity uses it to link the message to that object in the Editor.
            /// </summary>
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                string text = string.Format(format, args);
                Console.WriteLine(logType == LogType.Log ? text : logType + ": " + text);
            }

            public void LogException(Exception exception, Object context) => Console.WriteLine("Exception: " + exception);
        }
    }
}
