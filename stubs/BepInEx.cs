// Stand-in for BepInEx 5, the plugin loader that hosts this plugin in the game: only the members
// that src/ calls. The loader is not to be had here, so nothing of it is rebuilt beyond these.
using System;

namespace BepInEx
{
    /// <summary>
    /// Names the plugin to the loader by GUID, name and version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }

    /// <summary>
    /// The base class of every plugin that the loader starts.
    /// </summary>
    public abstract class BaseUnityPlugin
    {
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes each message as one line on standard output, naming its level and source.
    /// </summary>
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Log("Info", data);
        }

        public void LogError(object data)
        {
            Log("Error", data);
        }

        private void Log(string level, object data)
        {
            Console.WriteLine($"[{level}: {sourceName}] {data}");
        }
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }
    }
}
