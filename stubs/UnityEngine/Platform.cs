// Stand-in for the game engine's platform services: the data folder, saved preferences, opening a
// URL and quitting, handed to the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// The folder named by the environment variable GAME_DATA_PATH, else "GameData" in the user's
        /// local application data folder; made if missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameData");
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The host opens nothing: it prints the URL.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        /// <summary>Writes PlayerPrefs, as the engine does when the application quits, and ends the host's frame loop.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            EngineHost.RequestQuit();
        }
    }

    /// <summary>
    /// Key/value strings kept in PlayerPrefs.json (a JSON object of strings) in
    /// Application.persistentDataPath. Read on first use (and again if the data folder changes);
    /// written by Save and DeleteAll.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                string file = FilePath;
                if (values != null && loadedFrom == file) return values;
                values = new Dictionary<string, string>();
                loadedFrom = file;
                if (File.Exists(file))
                {
                    try
                    {
                        values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? values;
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning($"PlayerPrefs: {file} is not readable ({e.Message}); starting empty.");
                    }
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }
}
