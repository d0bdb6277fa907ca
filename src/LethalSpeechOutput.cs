/*
 * Connects speech output to the plugin's lifecycle. Awake creates the log source and then
 * initializes SpeechSynthesizer, and OnDestroy shuts it down. The static SpeakText forwards text
 * to SpeechSynthesizer and reports failures through the log source of the first plugin instance.
 */
using BepInEx;
using BepInEx.Logging;
using System;
using UnityEngine;


namespace ValneRia.LethalSpeechOutput
{
    /// <summary>
    /// Registers the add-on with BepInEx under modGUID, which also names the log source.
    /// </summary>
    [BepInPlugin(modGUID, modName, modVersion)]
    public class LethalSpeechOutput : BaseUnityPlugin
    {
        private const string modGUID = "ValneRia.LethalSpeechOutput";
        private const string modName = "Lethal Speech Output";
        private const string modVersion = "1.0.0";

        public static bool ForceLogSpeech { get; set; } = false;

        private static LethalSpeechOutput Instance;

        internal ManualLogSource mls;

        private void Awake()
        {
            // Only the first instance is kept, and the static SpeakText logs through it.
            if (Instance == null)
            {
                Instance = this;
            }

            mls = BepInEx.Logging.Logger.CreateLogSource(modGUID);
            mls.LogInfo("Lethal Speech Output running.");

            SpeechSynthesizer.Initialize();
        }
        private void OnDestroy()
        {
            SpeechSynthesizer.Shutdown();
        }

        public static void SpeakText(string text)
        {
            try
            {
                SpeechSynthesizer.SpeakText(text);
                // Success is logged here only when ForceLogSpeech is set, while SpeechSynthesizer
                // logs Tolk's result through Unity's Debug log on every call.
                if (ForceLogSpeech)
                    Instance.mls.LogInfo($"Spoke: '{text}' using Tolk or SAPI.");
            }
            catch (Exception ex)
            {
                Instance.mls.LogError($"Failed to speak using Tolk or SAPI: {ex.Message}");
            }
        }
    }
}
