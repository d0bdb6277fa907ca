using System;
using System.IO;
using System.Reflection;
using ValneRia.LethalSpeechOutput;
using Xunit;

namespace Lethal_Speech_Output.Tests
{
    /// <summary>
    /// Each test starts the plugin as the example does (Awake by name), does one job, calls
    /// OnDestroy, and reads what was logged on standard output.
    /// </summary>
    public class PluginTests
    {
        private static string Run(Action job)
        {
            var log = new StringWriter();
            TextWriter original = Console.Out;
            Console.SetOut(log);
            var plugin = new LethalSpeechOutput();
            try
            {
                CallByName(plugin, "Awake");
                job();
            }
            finally
            {
                CallByName(plugin, "OnDestroy");
                Console.SetOut(original);
            }
            return log.ToString();
        }

        private static void CallByName(LethalSpeechOutput plugin, string methodName)
        {
            typeof(LethalSpeechOutput).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        }

        [Fact]
        public void AwakeLogsThroughTheLogSource()
        {
            string log = Run(() => { });

            Assert.Contains("[Info: ValneRia.LethalSpeechOutput] Lethal Speech Output running.", log);
        }
    }
}
