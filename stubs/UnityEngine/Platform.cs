// Part of a stand-in for the Unity engine: application, device, preferences, time and logging.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, WindowsWebPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

    public enum ThreadPriority { Normal, High }

    public enum DeviceType { Handheld }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath { get; set; } = "";
        public static string streamingAssetsPath { get; set; } = "";
        /// <summary>Stand-in only: set by Quit.</summary>
        public static bool hasQuit { get; internal set; }

        /// <summary>
        /// Sets a flag and logs; unlike Unity in a built player, the process keeps running.
        /// </summary>
        public static void Quit()
        {
            hasQuit = true;
            Debug.Log("Application.Quit");
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and are lost when the process ends, whereas Unity writes them
        /// to disk.
        /// </summary>
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (ints) return ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { lock (ints) ints[key] = value; }

        internal static void DeleteAll() { lock (ints) ints.Clear(); }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in Device";
        public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
        /// <summary>In megabytes.</summary>
        public static int systemMemorySize { get; set; } = 2048;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    /// <summary>Advanced only by Player.RunFrame.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("[Warning] ", message); }
        public static void LogError(object message) { Write("[Error] ", message); }

        private static void Write(string prefix, object message)
        {
            string text = prefix + (message == null ? "Null" : message.ToString());
            lock (gate) Console.Out.WriteLine(text);
        }
    }
}
