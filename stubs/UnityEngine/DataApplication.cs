// Stand-in for the Unity engine (UnityEngine): Application (paths, platform, settings, log event), SystemInfo and their enums.
// The player runs as an Android build. The paths can be set by tests and the Player (public setters):
// dataPath defaults to the "Assets" folder found walking up from the current directory, then from AppContext.BaseDirectory;
// streamingAssetsPath defaults to dataPath/StreamingAssets; persistentDataPath and temporaryCachePath to temp folders.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string _dataPath, _streamingAssetsPath, _persistentDataPath, _temporaryCachePath;
        static NetworkReachability? _internetReachability;

        public static string dataPath
        {
            get { return _dataPath ?? (_dataPath = FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory) ?? Path.GetFullPath("Assets")); }
            set { _dataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return _streamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets"); }
            set { _streamingAssetsPath = value; }
        }

        public static string persistentDataPath
        {
            get { return Folder(ref _persistentDataPath, "persistent"); }
            set { _persistentDataPath = value; }
        }

        public static string temporaryCachePath
        {
            get { return Folder(ref _temporaryCachePath, "cache"); }
            set { _temporaryCachePath = value; }
        }

        static string FindAssets(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return Path.Combine(d.FullName, "Assets");
            return null;
        }

        static string Folder(ref string path, string name)
        {
            if (path == null) path = Path.Combine(Path.GetTempPath(), "UnityStandIn", name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability
        {
            get { return _internetReachability ?? (NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable); }
            set { _internetReachability = value; }
        }

        // The last URL given to OpenURL (nothing is opened: there is no browser), for tests.
        public static string lastOpenedURL;

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log("Application.OpenURL: " + url);
        }


        public static event LogCallback logMessageReceived;

        // Called by Debug for every message it writes.
        internal static void CallLogCallback(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class SystemInfo
    {
        // Stable for one machine and persistentDataPath, like a device id that survives until the app data is wiped.
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = SHA1.Create())
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Application.persistentDataPath))).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }
}
