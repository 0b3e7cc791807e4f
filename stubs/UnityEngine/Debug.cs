// Stand-in for the engine (UnityEngine.Debug): writes the log to the console.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogWarning(object message) => System.Console.WriteLine("Warning: " + message);
        public static void LogException(System.Exception e) => System.Console.Error.WriteLine("Exception: " + e);
    }
}
