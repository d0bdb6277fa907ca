using System;
using System.Reflection;
using ValneRia.LethalSpeechOutput;

namespace Lethal_Speech_Output.Example
{
    /// <summary>
    /// Does the host's part: creates the plugin and calls Awake as the loader and the engine do,
    /// speaks each argument as a mod that uses the plugin does, then calls OnDestroy.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var plugin = new LethalSpeechOutput();
            CallByName(plugin, "Awake");

            int first = 0;
            if (args.Length > 0 && args[0] == "--log")
            {
                LethalSpeechOutput.ForceLogSpeech = true;
                first = 1;
            }
            for (int i = first; i < args.Length; i++)
            {
                LethalSpeechOutput.SpeakText(args[i]);
            }

            Console.WriteLine($"Screen reader: {SpeechSynthesizer.DetectScreenReader()}");
            CallByName(plugin, "OnDestroy");
        }

        /// <summary>
        /// The engine calls Awake and OnDestroy by name, private as they are.
        /// </summary>
        private static void CallByName(LethalSpeechOutput plugin, string methodName)
        {
            typeof(LethalSpeechOutput).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        }
    }
}
