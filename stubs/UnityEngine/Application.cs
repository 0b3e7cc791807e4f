// Stand-in for the engine (UnityEngine.Application, PlayerPrefs, Resources, TextAsset, Cursor).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isBatchMode => Environment.GetCommandLineArgs().Contains("-batchmode");
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>From BRASATRO_DATA, or a folder in the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unity builds this path from the company and product names; here it comes from an
                // environment variable or a fixed folder in the user's home.
                var env = Environment.GetEnvironmentVariable("BRASATRO_DATA");
                return string.IsNullOrEmpty(env)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".brasatro")
                    : env;
            }
        }

        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "brasatro");

        public static bool CanStreamedLevelBeLoaded(string scene) => SceneManager.IsRegistered(scene);

        public static event Action quitting;

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            if (Engine.QuitRequested) return;
            quitting?.Invoke();
            Engine.Quit(exitCode);
        }
    }

    /// <summary>Kept in a JSON file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null && _loadedFrom == FilePath) return _values;
                _loadedFrom = FilePath;
                _values = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(_loadedFrom))
                        _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_loadedFrom)) ?? new();
                }
                catch (JsonException) { }
                return _values;
            }
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            if (_values == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    /// <summary>Reads Resources/&lt;name&gt;.txt beside the program as a TextAsset; other assets aren't there.</summary>
    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Only .txt files load, and only as TextAsset; Unity also reads other text extensions such
        /// as .json or .bytes, and loads every asset type.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(Root, path + ".txt");
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && File.Exists(file))
                return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return Array.Empty<T>();
            return Directory.GetFiles(dir, "*.txt").OrderBy(f => f)
                .Select(f => (T)(Object)new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    /// <summary>
    /// Setting these only stores the values; the system cursor is not locked or hidden as it is in
    /// Unity.
    /// </summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
