// Stand-in for UnityEngine's platform statics: Time, Debug, Application, Input, Screen, SystemInfo, QualitySettings,
// Resources, Handheld. Values the game reads are set by the host and tests.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        internal static void Step(float dt) { deltaTime = dt; time += dt; timeSinceLevelLoad += dt; frameCount++; }
        internal static void SceneLoaded() => timeSinceLevelLoad = 0f;
        internal static void Reset() { time = 0; deltaTime = 0; timeSinceLevelLoad = 0; frameCount = 0; fixedDeltaTime = 0.02f; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; } = true;
        /// <summary>Whether log lines are written to the console (the host's output).</summary>
        public static bool Echo = true;

        public static void Log(object message) => Write(LogType.Log, message?.ToString(), "");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString(), "");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString(), "");
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");

        static void Write(LogType type, string text, string stack)
        {
            if (Echo) Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}" + (type == LogType.Exception ? "\n" + stack : ""));
            Application.Report(text, stack, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static string version { get; set; } = "1.0.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Settable here and resolved against the working directory when this class initialises; in
        /// Unity it is read-only and chosen by the platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.GetFullPath("save");
        public static string dataPath => AppContext.BaseDirectory;
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Nothing is opened: the URL is only recorded and logged, while Unity hands it to the
        /// system browser or app.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("[OpenURL] " + url); }
        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            quitting?.Invoke();
        }
        internal static void Report(string text, string stack, LogType type) => logMessageReceived?.Invoke(text, stack, type);
    }

    public enum SystemLanguage { English, Russian, Spanish, Portuguese, German, French }

    public enum KeyCode { None, E, Escape, Space }

    /// <summary>Keys and axes as the host or a test sets them (no mouse button is ever held); a key press lasts one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; set; }

        public static void PressKey(KeyCode key) => Down.Add(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        /// <summary>
        /// An axis name that was never set gives 0 here, while Unity throws an ArgumentException
        /// for an axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string name) => Axes.TryGetValue(name, out var v) ? v : 0f;
        public static bool GetMouseButton(int button) => false;
        internal static void EndFrame() => Down.Clear();
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize { get; set; } = 4096;
        public static string deviceUniqueIdentifier { get; set; } = "host-device";
        public static string deviceModel { get; set; } = "Host";
    }

    public static class QualitySettings
    {
        public static int level { get; private set; }
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1f;
        /// <summary>
        /// Only the index is stored and applyExpensiveChanges is ignored, while Unity applies that
        /// level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public static class Handheld
    {
        public static int Vibrations { get; private set; }
        /// <summary>
        /// Counts calls instead of vibrating the device.
        /// </summary>
        public static void Vibrate() => Vibrations++;
    }

    /// <summary>Loads assets shipped as JSON under Resources/ beside the program (src/Resources).</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            // Every call builds a fresh object from the file, while Unity returns the same loaded
            // asset for repeated loads of one path.
            var obj = (T)Activator.CreateInstance(typeof(T), true);
            JsonConvert.PopulateObject(File.ReadAllText(file), obj, UnityJson.Settings);
            obj.name = Path.GetFileName(path);
            return obj;
        }
    }
}
