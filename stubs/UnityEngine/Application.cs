// Stand-in for UnityEngine's Application, Debug, PlayerPrefs and JsonUtility on a desktop with no
// engine: paths are folders of this machine, logs go to the console and a log file, and
// PlayerPrefs are kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        /// <summary>
        /// The product's version; the host sets it from its project's Version.
        /// </summary>
        public static string version { get; set; } = "0.0.0";

        /// <summary>
        /// Where PlayerPrefs and the log live; a host or test may point it elsewhere.
        /// </summary>
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "Program");

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string consoleLogPath => Path.Combine(persistentDataPath, "Player.log");

        /// <summary>
        /// Reachable when this machine has a network interface up besides loopback.
        /// </summary>
        public static NetworkReachability internetReachability =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkReachability.ReachableViaLocalAreaNetwork
                : NetworkReachability.NotReachable;

        /// <summary>
        /// There is no browser or file manager here, so the URL is only logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Opening URL: " + url);
        }
    }

    public static class Debug
    {
        private static readonly object logLock = new object();

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        private static void Write(string level, object message)
        {
            string line = level + message;
            lock (logLock)
            {
                Console.Error.WriteLine(line);
                Directory.CreateDirectory(Application.persistentDataPath);
                File.AppendAllText(Application.consoleLogPath, line + Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// Values are written to persistentDataPath/PlayerPrefs.json as soon as they are set.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string PrefsPath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        public static bool HasKey(string key)
        {
            return Load().ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Load().TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Load();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(PrefsPath, JsonSerializer.Serialize(prefs));
        }

        public static void Save()
        {
        }

        private static Dictionary<string, int> Load()
        {
            return File.Exists(PrefsPath)
                ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(PrefsPath))
                : new Dictionary<string, int>();
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Fills public fields by their exact names, nested classes and arrays included.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
