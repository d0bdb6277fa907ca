/*
 * Runs the plugin's lifecycle in-process and checks its effects. Run swaps Console.Out for a
 * StringWriter, calls Awake and OnDestroy by reflection around one job, and returns everything
 * written meanwhile, so each test asserts on log lines. Speak also points Tolk at a temporary WAV
 * file and turns on ForceLogSpeech, so spoken output can be checked as a file on disk.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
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
        private static readonly string Wav = Path.Combine(Path.GetTempPath(), "LethalSpeechOutput.Tests.wav");

        /// <summary>
        /// Tolk reads TOLK_WAV from the native environment, which Environment.SetEnvironmentVariable
        /// does not change.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        private static string Run(Action job)
        {
            var log = new StringWriter();
            TextWriter original = Console.Out;
            // Everything the plugin and Debug write to the console goes into log until the finally
            // block restores the original writer.
            Console.SetOut(log);
            var plugin = new LethalSpeechOutput();
            try
            {
                CallByName(plugin, "Awake");
                job();
            }
            finally
            {
                // Because this runs in finally, OnDestroy and restoring the console happen even
                // when the job throws, so the next test gets a fresh plugin and a real console.
                CallByName(plugin, "OnDestroy");
                Console.SetOut(original);
            }
            return log.ToString();
        }

        private static void CallByName(LethalSpeechOutput plugin, string methodName)
        {
            typeof(LethalSpeechOutput).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        }

        private static string Speak(string text)
        {
            // The variable is set natively before Awake runs, and the old file is deleted, so a
            // WAV file found afterwards can only come from this call.
            setenv("TOLK_WAV", Wav, 1);
            File.Delete(Wav);
            LethalSpeechOutput.ForceLogSpeech = true;
            try
            {
                return Run(() => LethalSpeechOutput.SpeakText(text));
            }
            finally
            {
                // ForceLogSpeech is static, so it is reset here to keep it from carrying over into
                // other tests.
                LethalSpeechOutput.ForceLogSpeech = false;
            }
        }

        [Fact]
        public void AwakeLogsAndLoadsTolk()
        {
            string log = Run(() => { });

            Assert.Contains("[Info: ValneRia.LethalSpeechOutput] Lethal Speech Output running.", log);
            Assert.Contains("Tolk initialized. Detected screen reader: espeak-ng", log);
        }

        [Fact]
        public void SpeakTextWritesSpeechAndLogsIt()
        {
            string log = Speak("Hello there");

            // A canonical WAV header is 44 bytes, so a longer file means audio samples were
            // written.
            Assert.True(new FileInfo(Wav).Length > 44, "no speech after the WAV header");
            Assert.Contains("Tolk speech result: True", log);
            Assert.Contains("[Info: ValneRia.LethalSpeechOutput] Spoke: 'Hello there' using Tolk or SAPI.", log);
        }

        [Fact]
        public void SpeakTextWarnsOnEmptyTextAndSpeaksNothing()
        {
            string log = Speak("");

            Assert.Contains("Warning: Attempted to speak empty or null text.", log);
            // The file was deleted in Speak, so its absence shows that empty text produced no
            // speech.
            Assert.False(File.Exists(Wav));
        }

        [Fact]
        public void DetectScreenReaderNamesEspeak()
        {
            string reader = null;
            Run(() => reader = SpeechSynthesizer.DetectScreenReader());

            Assert.Equal("espeak-ng", reader);
        }

        [Fact]
        public void OnDestroyUnloadsAndDeletesTheTempFolder()
        {
            string log = Run(() => { });

            Assert.Contains("Tolk unloaded.", log);
            Assert.Contains("All DLLs unloaded.", log);
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "LethalSpeechOutput")));

            // After OnDestroy the freed library must not be called.
            SpeechSynthesizer.SpeakText("Hello there");
            Assert.Equal("No screen reader detected", SpeechSynthesizer.DetectScreenReader());
        }
    }
}
