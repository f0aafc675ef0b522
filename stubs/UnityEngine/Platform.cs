// Stand-in for the engine's platform services: logging, application, screen, device, input, time and
// PlayerPrefs (kept in a JSON file named by Host.PrefsFile, so a second run sees what the first saved).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool runInBackground { get; set; }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static void LoadLevel(string name)
        {
            Host.LoadLevel(name);
        }

        public static void Quit()
        {
            Host.QuitRequested = true;
        }
    }

    // The reference layout of the game is 1024x768; the screen has that size here.
    public static class Screen
    {
        public static int width
        {
            get { return 1024; }
        }

        public static int height
        {
            get { return 768; }
        }
    }

    public static class SystemInfo
    {
        // The device id is a setting (DEVICE_ID), else the machine's name.
        public static string deviceUniqueIdentifier
        {
            get { return Environment.GetEnvironmentVariable("DEVICE_ID") ?? Environment.MachineName; }
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }

        public static float time { get; internal set; }
    }

    public static class Input
    {
        static Vector2 position;
        static bool down;
        static bool held;
        static bool up;
        static KeyCode keyUp;

        // The engine's mouse position has its origin at the bottom left.
        public static Vector3 mousePosition
        {
            get { return new Vector3(position.x, Screen.height - position.y, 0); }
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && down;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && held;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && up;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return key == keyUp;
        }

        // The host's side: the pointer at a screen point (origin top left) for the next frame.
        public static void Set(Vector2 screenPoint, bool pressed, bool holding, bool released)
        {
            position = screenPoint;
            down = pressed;
            held = holding;
            up = released;
        }

        public static void ReleaseKey(KeyCode key)
        {
            keyUp = key;
        }

        internal static void EndFrame()
        {
            down = false;
            up = false;
            keyUp = KeyCode.None;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;

        // The prefs file: a setting (PLAYERPREFS_FILE), else player.prefs in the working folder.
        public static string FilePath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "player.prefs";

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        internal static void Reload()
        {
            values = null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            JsonElement value;
            return Values.TryGetValue(key, out value) && value.ValueKind == JsonValueKind.Number ? value.GetInt32() : 0;
        }

        public static string GetString(string key)
        {
            JsonElement value;
            return Values.TryGetValue(key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : string.Empty;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        static void Set<T>(string key, T value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
