// Stand-in for the Unity engine: time, input, screen, camera, application, PlayerPrefs, logging and system info.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static int frames;
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime => 1f / 60f;
        public static float time => (float)(frames / 60.0);
        public static int frameCount => frames;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Input
    {
        static bool down, held, up;

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; }

        /// <summary>The host sets the pointer for the next frame.</summary>
        public static void Set(Vector3 position, bool pressed, bool holding, bool released)
        {
            mousePosition = position;
            down = pressed;
            held = holding;
            up = released;
        }

        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main => Host.components.OfType<Camera>()
            .FirstOrDefault(c => !c.destroyed && c.gameObject.activeInHierarchy && c.gameObject.CompareTag("MainCamera"));

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var v = ScreenToViewportPoint(p);
            float aspect = (float)Screen.width / Screen.height;
            var c = transform.position;
            return new Vector3(c.x + (v.x * 2 - 1) * orthographicSize * aspect, c.y + (v.y * 2 - 1) * orthographicSize, c.z + p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        // The data folder: env GAME_DATA, else "gamedata" in the working folder.
        internal static string Folder(string name)
        {
            var root = Environment.GetEnvironmentVariable("GAME_DATA");
            var path = Path.Combine(string.IsNullOrEmpty(root) ? Path.GetFullPath("gamedata") : root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string persistentDataPath => Folder("persistent");
        public static string dataPath => Folder("data");
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
        }

        static Store store;
        static string FilePath => Path.Combine(Application.Folder("prefs"), "playerprefs.json");

        static Store Data => store ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : new Store();

        internal static void Reload() => store = null;

        static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data));

        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key);
        public static int GetInt(string key) => Data.ints.TryGetValue(key, out var v) ? v : 0;
        public static float GetFloat(string key) => Data.floats.TryGetValue(key, out var v) ? v : 0;
        public static void SetInt(string key, int value) { Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Data.floats[key] = value; Save(); }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message?.ToString());
        public static void LogError(object message) => Write("ERROR " + message);

        static void Write(string line)
        {
            lock (Host.log) Host.log.Add(line);
            Console.WriteLine(line);
        }
    }

    public static class SystemInfo
    {
        // A stable id for this machine.
        public static string deviceUniqueIdentifier => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
        public static string deviceModel => "PC " + RuntimeInformation.OSArchitecture;
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class GUI
    {
        /// <summary>The text of the last label drawn, kept for the host.</summary>
        public static string shownLabel { get; internal set; }

        public static void Label(Rect position, string text) => shownLabel = text;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Debug.Log("LoadScene " + sceneName);
    }
}
