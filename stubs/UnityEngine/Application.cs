// Stand-in for the Unity engine: Application.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        public static event Action<bool> focusChanged;

        private static string s_PersistentDataPath;

        private static bool s_Focused = true;

        /// <summary>Forgets the data folder, so the next start reads GAME_DATA_PATH again; a new start has the focus.</summary>
        internal static void ResetDataPath() { s_PersistentDataPath = null; s_Focused = true; }

        public static string productName { get { return "RentaBex"; } }

        public static string companyName { get { return "Zenmerix"; } }

        public static string identifier { get { return "com.zenmerix.rentabex"; } }

        public static string version { get { return "1.0.0"; } }

        public static string unityVersion { get { return "2019.4.40f1"; } }

        /// <summary>The platform the game believes it runs on (our own setter lets a test choose another).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }

        public static bool isConsolePlatform { get { return false; } }

        public static bool isEditor { get { return false; } }

        public static bool isPlaying { get { return true; } }

        public static bool isFocused { get { return s_Focused; } }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string dataPath { get { return AppContext.BaseDirectory; } }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static string temporaryCachePath { get { return Path.GetTempPath(); } }

        /// <summary>GAME_DATA_PATH if set, else ~/.local/share/productName/.</summary>
        public static string persistentDataPath
        {
            // Unity's Linux player puts this under ~/.config/unity3d/ with the company and product
            // names; this stub reads GAME_DATA_PATH or uses ~/.local/share/ and creates the
            // folder.
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                    {
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", productName);
                    }
                    Directory.CreateDirectory(path);
                    s_PersistentDataPath = path;
                }
                return s_PersistentDataPath;
            }
        }

        /// <summary>Prints the URL; the page takes the player away, so the program loses the focus until ReturnFocus.</summary>
        public static void OpenURL(string url)
        {
            // Nothing opens here, unlike Unity, which hands the URL to the system browser; the
            // focus loss that follows reaches focusChanged and OnApplicationFocus.
            Console.Out.WriteLine("OpenURL: " + url);
            SetFocus(false);
        }

        /// <summary>The player comes back to the program (our own, for the host): it gets the focus again if it had lost it.</summary>
        public static void ReturnFocus()
        {
            if (!s_Focused)
            {
                SetFocus(true);
            }
        }

        private static void SetFocus(bool focus)
        {
            s_Focused = focus;
            RaiseFocus(focus);
            EngineLoop.SendApplicationEvent("OnApplicationFocus", focus);
        }

        public static void Quit()
        {
            if (quitting != null)
            {
                quitting();
            }
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// The exit code is ignored, unlike Unity, which passes it to the process.
        /// </summary>
        public static void Quit(int exitCode) { Quit(); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null)
            {
                logMessageReceived(condition, stackTrace, type);
            }
            if (logMessageReceivedThreaded != null)
            {
                logMessageReceivedThreaded(condition, stackTrace, type);
            }
        }

        internal static void RaiseFocus(bool focus)
        {
            if (focusChanged != null)
            {
                focusChanged(focus);
            }
        }
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }
}
