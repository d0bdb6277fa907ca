/*
 * Extracts native DLLs embedded in the assembly to a temp folder, loads them with LoadLibrary,
 * binds four Tolk exports to delegates and sends speech through them. Shared static state
 * (tempDirectory, loadedDlls and the delegate fields) links the steps, so Initialize must run
 * before SpeakText or DetectScreenReader do anything. Until then the delegates are null, and those
 * calls log a warning or return fallback text. Shutdown reverses Initialize: it unloads Tolk,
 * clears the delegates, frees the handles in loadedDlls and deletes the temp folder.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace ValneRia.LethalSpeechOutput
{
    public static class SpeechSynthesizer
    {
        /// <summary>
        /// Each name is both the file name written to the temp folder and the suffix of its
        /// embedded resource name.
        /// </summary>
        private const string TolkDllName = "Tolk.dll";
        private const string TolkDotNetDllName = "TolkDotNet.dll";
        private const string NvdaClientDllName = "nvdaControllerClient64.dll";
        private const string SapiDllName = "SAAPI64.dll";

        /// <summary>
        /// Set by Initialize and read by ExtractAndLoadDll and Shutdown; if Initialize never ran it
        /// is null, and Directory.Exists then returns false, so Shutdown skips the delete.
        /// </summary>
        private static string tempDirectory;

        // Windows API functions for DLL handling
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// No CharSet is given, so the procedure name is marshaled as ANSI, which is what
        /// kernel32's GetProcAddress takes.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        // Delegate declarations
        private delegate IntPtr DetectScreenReaderDelegate();

        private delegate void LoadDelegate();

        /// <summary>
        /// The text is passed as a UTF-16 pointer, and the returned bool is Tolk's report of
        /// whether output succeeded.
        /// </summary>
        private delegate bool OutputDelegate([MarshalAs(UnmanagedType.LPWStr)] string str, bool interrupt);

        private delegate void UnloadDelegate();

        /// <summary>
        /// These stay null until InitializeTolk binds them and again after Shutdown; SpeakText,
        /// DetectScreenReader and Shutdown test them for null.
        /// </summary>
        private static LoadDelegate Tolk_Load;
        private static UnloadDelegate Tolk_Unload;
        private static OutputDelegate Tolk_Output;
        private static DetectScreenReaderDelegate Tolk_DetectScreenReader;

        // Dictionary to keep track of loaded DLLs
        private static Dictionary<string, IntPtr> loadedDlls = new Dictionary<string, IntPtr>();

        /// <summary>
        /// A resource that is missing or fails to load is logged and skipped rather than thrown, so
        /// only Tolk's absence stops speech; any exception is logged here and not rethrown.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // Create a temporary directory for extracted DLLs
                tempDirectory = Path.Combine(Path.GetTempPath(), "LethalSpeechOutput");
                // CreateDirectory does nothing if the folder exists, so later runs reuse it and
                // overwrite the files.
                Directory.CreateDirectory(tempDirectory);

                // Extract and load DLLs
                ExtractAndLoadDll(TolkDllName);
                // These handles are kept in loadedDlls only so Shutdown can free them; calls go
                // through Tolk's handle alone.
                ExtractAndLoadDll(TolkDotNetDllName);
                ExtractAndLoadDll(NvdaClientDllName);
                ExtractAndLoadDll(SapiDllName);

                // Add the temp directory to the PATH environment variable
                string currentPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
                // Prepending puts the temp folder first in this process's DLL search by name; the
                // LoadLibrary calls above used full paths and do not depend on it.
                Environment.SetEnvironmentVariable("PATH", tempDirectory + ";" + currentPath);


                // The key exists only when Tolk's resource was found and LoadLibrary succeeded.
                if (loadedDlls.ContainsKey(TolkDllName))
                {
                    InitializeTolk(loadedDlls[TolkDllName]);
                }
                else
                {
                    Debug.LogError("Failed to initialize Tolk. Speech synthesis will not be available.");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error initializing speech synthesizer: {e.Message}");
                Debug.LogError($"Stack trace: {e.StackTrace}");
            }
        }

        private static void ExtractAndLoadDll(string dllName)
        {
            // The resource name will be like "Lethal_Speech_Output.Tolk.dll"
            string resourceName = $"Lethal_Speech_Output.{dllName}";
            
            using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // Returning without an entry in loadedDlls makes later code treat this DLL as not
                // loaded.
                if (resourceStream == null)
                {
                    Debug.LogError($"Failed to find embedded resource: {resourceName}");
                    return;
                }

                string tempDllPath = Path.Combine(tempDirectory, dllName);
                // FileMode.Create truncates a file left by an earlier run.
                using (FileStream fileStream = new FileStream(tempDllPath, FileMode.Create, FileAccess.Write))
                {
                    resourceStream.CopyTo(fileStream);
                }

                IntPtr dllHandle = LoadLibrary(tempDllPath);
                if (dllHandle != IntPtr.Zero)
                {
                    // The indexer replaces an existing entry, so loading a name twice keeps only
                    // the newest handle.
                    loadedDlls[dllName] = dllHandle;
                }
                else
                {
                    // The error code is available because LoadLibrary is declared with
                    // SetLastError = true.
                    int error = Marshal.GetLastWin32Error();
                    Debug.LogWarning($"Failed to load {dllName} from embedded resources. Error code: {error}");
                }
            }
        }

        /// <summary>
        /// All four exports are bound before Tolk_Load runs; a missing one throws from GetDelegate
        /// into Initialize's catch, and Tolk_Load is then never called.
        /// </summary>
        private static void InitializeTolk(IntPtr tolkDllHandle)
        {
            // Get all required function pointers
            Tolk_Load = GetDelegate<LoadDelegate>(tolkDllHandle, "Tolk_Load");
            Tolk_Unload = GetDelegate<UnloadDelegate>(tolkDllHandle, "Tolk_Unload");
            Tolk_Output = GetDelegate<OutputDelegate>(tolkDllHandle, "Tolk_Output");
            Tolk_DetectScreenReader = GetDelegate<DetectScreenReaderDelegate>(tolkDllHandle, "Tolk_DetectScreenReader");

            // Initialize Tolk
            Tolk_Load();
            IntPtr detectedReader = Tolk_DetectScreenReader();
            // A zero pointer means Tolk found no reader, shown as "None".
            string readerName = detectedReader != IntPtr.Zero ? Marshal.PtrToStringUni(detectedReader) : "None";
            Debug.Log($"Tolk initialized. Detected screen reader: {readerName}");
        }


        /// <summary>
        /// The class constraint lets the untyped Delegate be cast with as T.
        /// </summary>
        private static T GetDelegate<T>(IntPtr module, string procName) where T : class
        {
            IntPtr procAddress = GetProcAddress(module, procName);
            if (procAddress == IntPtr.Zero)
            {
                throw new Exception($"Failed to get address of {procName}");
            }
            return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(T)) as T;
        }

        /// <summary>
        /// Tolk_Unload runs before FreeLibrary because the delegate points into the library, and
        /// the folder is deleted last because Windows keeps a loaded DLL's file in use.
        /// </summary>
        public static void Shutdown()
        {
            // Null if Initialize never reached InitializeTolk or Shutdown already ran, in which
            // case Tolk is not loaded and must not be unloaded.
            if (Tolk_Unload != null)
            {
                Tolk_Unload();
                Debug.Log("Tolk unloaded.");
            }

            // The library is freed below, so no later call may reach it through these.
            Tolk_Load = null;
            Tolk_Unload = null;
            Tolk_Output = null;
            Tolk_DetectScreenReader = null;

            // Free all loaded DLLs
            foreach (var dll in loadedDlls.Values)
            {
                // The return value is ignored, so a failed free is not reported.
                FreeLibrary(dll);
            }

            // Clear the dictionary
            loadedDlls.Clear();

            // Clean up temporary files
            if (Directory.Exists(tempDirectory))
            {
                Directory.Delete(tempDirectory, true);
            }

            Debug.Log("All DLLs unloaded.");
        }

        /// <summary>
        /// LethalSpeechOutput.SpeakText always passes the default, so its speech never interrupts
        /// speech already playing.
        /// </summary>
        public static void SpeakText(string text, bool interrupt = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                Debug.LogWarning("Attempted to speak empty or null text.");
                return;
            }

            // Null when Tolk failed to load or was unloaded, so speech is skipped with a warning
            // instead of throwing.
            if (Tolk_Output != null)
            {
                // The result is only logged; a false result is not retried or raised.
                bool result = Tolk_Output(text, interrupt);
                Debug.Log($"Tolk speech result: {result}");
            }
            else
            {
                Debug.LogWarning("Tolk_Output is null. Speech synthesis failed.");
            }
        }

        /// <summary>
        /// The screen reader is queried on every call, so the result reflects the current screen
        /// reader rather than the one seen at startup.
        /// </summary>
        public static string DetectScreenReader()
        {
            if (Tolk_DetectScreenReader != null)
            {
                IntPtr result = Tolk_DetectScreenReader();
                return result != IntPtr.Zero ? Marshal.PtrToStringUni(result) : "None";
            }
            // This text is returned when Tolk never loaded or was unloaded, unlike "None", which
            // means Tolk loaded but found no reader.
            return "No screen reader detected";
        }
    }
}
