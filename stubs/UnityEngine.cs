// Stand-in for the Unity engine's UnityEngine assembly: only the Debug log calls that src/ makes,
// each written as one line on standard output. The engine is not to be had here.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine($"Warning: {message}");
        }

        public static void LogError(object message)
        {
            Console.WriteLine($"Error: {message}");
        }
    }
}
