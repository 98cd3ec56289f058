// Stand-in for Unity's UnityEngine.Debug (engine host; not rebuilt): writes to the console and to
// UnityStandIn.Engine.Log.
using System;

namespace UnityEngine
{
    public sealed class Debug
    {
        private Debug()
        {
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            UnityStandIn.Engine.Write("Log", Text(message), null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            UnityStandIn.Engine.Write("Warning", Text(message), null);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            UnityStandIn.Engine.Write("Error", Text(message), null);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            UnityStandIn.Engine.Write("Exception", exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }
    }
}
