// Stand-in for UnityEngine.Application, Debug (to the console) and PlayerPrefs (a JSON file under
// persistentDataPath). persistentDataPath comes from the environment variable PICTUREBOOKS_DATA
// (default ./run-data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    /// <summary>
    /// Unity's NetworkReachability also has ReachableViaCarrierDataNetwork between these two, so
    /// ReachableViaLocalAreaNetwork is 1 here instead of 2.
    /// </summary>
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    /// <summary>
    /// Unlike Unity's LogType, this has no Assert member, so Warning, Log and Exception are
    /// numbered 1, 2 and 3 here instead of 2, 3 and 4.
    /// </summary>
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public static class Application
    {
        public delegate void LowMemoryCallback();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LowMemoryCallback lowMemory;

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath
        {
            get
            {
                string path = Path.GetFullPath(Environment.GetEnvironmentVariable("PICTUREBOOKS_DATA") ?? "run-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>The device this runs on; a test may set another.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>The device's network state; a test may set another.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// A fixed value in this stub; Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0.0";

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Asks the player loop to end after this frame.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// Only logs the URL here; Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Raises lowMemory, as the device does when memory runs short.</summary>
        public static void RaiseLowMemory()
        {
            lowMemory?.Invoke();
        }

        internal static void RaiseLog(string message, LogType type)
        {
            logMessageReceived?.Invoke(message, Environment.StackTrace, type);
        }
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            if (unityLogger.logEnabled || type == LogType.Exception)
            {
                TextWriter w = type == LogType.Log ? Console.Out : Console.Error;
                w.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + text);
            }
            Application.RaiseLog(text, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_Values;
        private static string s_Path;

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values == null || s_Path != path)
                {
                    s_Path = path;
                    s_Values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                        : new Dictionary<string, JsonElement>();
                }
                return s_Values;
            }
        }

        /// <summary>
        /// Writes the whole file on every set; Unity keeps changes in memory until Save is called
        /// or the app quits.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void Save()
        {
            File.WriteAllText(s_Path ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values));
        }
    }
}
