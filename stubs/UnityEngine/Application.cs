// Stand-in for Unity's Application (UnityEngine): paths, version, log and quit events, Quit ending the engine loop.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Environment variable that, when set, points persistentDataPath (and PlayerPrefs) elsewhere.</summary>
        public const string DataPathVariable = "JALVEVIO_DATA_PATH";

        public static event LogCallback logMessageReceived;

        public static event Func<bool> wantsToQuit;

        public static int targetFrameRate { get; set; } = -1;

        public static bool isPlaying
        {
            // Always true here; Unity gives false in the Editor outside Play mode.
            get { return true; }
        }

        public static string productName { get; set; } = "JalveVio";

        /// <summary>The informational version (the project's Version property) of the app assembly, Assembly-CSharp, else 1.0.0.</summary>
        public static string version
        {
            get
            {
                Assembly a = Array.Find(AppDomain.CurrentDomain.GetAssemblies(), x => x.GetName().Name == "Assembly-CSharp");
                string v = a?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (string.IsNullOrEmpty(v))
                {
                    return "1.0.0";
                }
                int plus = v.IndexOf('+');
                return plus >= 0 ? v.Substring(0, plus) : v;
            }
        }

        /// <summary>$JALVEVIO_DATA_PATH if set, else ~/.config/JalveVio (the OS's application-data folder); created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    // Unity's Linux path also has a unity3d folder and a company folder before the
                    // product name, and Unity reads no environment variable for it.
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    if (string.IsNullOrEmpty(home))
                    {
                        home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                    }
                    path = Path.Combine(home, productName);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url)
        {
            // Only prints the URL; Unity hands it to the system, which opens it in a browser or
            // other handler.
            Console.Out.WriteLine("[OpenURL] " + url);
        }

        /// <summary>Asks the wantsToQuit handlers; if none refuses, EngineLoop.Run returns.</summary>
        public static void Quit(int exitCode = 0)
        {
            if (wantsToQuit is not null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                    {
                        return;
                    }
                }
            }
            EngineLoop.QuitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler is null)
            {
                return;
            }
            if (EngineLoop.IsLoopThread)
            {
                handler(condition, stackTrace, type);
            }
            else
            {
                EngineLoop.Post(() => logMessageReceived?.Invoke(condition, stackTrace, type));
            }
        }

        internal static void ResetState()
        {
            logMessageReceived = null;
            wantsToQuit = null;
            targetFrameRate = -1;
        }
    }
}
