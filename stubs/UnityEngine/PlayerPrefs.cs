// Stand-in for UnityEngine.PlayerPrefs (Unity engine): kept in memory, stored in $GAME_DATA/playerprefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Each key has one type at a time, as in Unity; the file holds {"ints":{..},"strings":{..}}.
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedPath;

        // The file is read on first use, and again whenever GAME_DATA points somewhere new.
        static string FilePath =>
            Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA") ?? "gamedata", "playerprefs.json");

        static Store Data
        {
            get
            {
                string path = FilePath;
                // A new GAME_DATA path drops values not yet saved, unlike Unity's single store for
                // the whole run.
                if (store == null || path != loadedPath)
                {
                    loadedPath = path;
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                }
                return store;
            }
        }

        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || store.strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Data.ints.Remove(key);
            store.strings.Remove(key);
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetInt(string key, int value) { DeleteKey(key); store.ints[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); store.strings[key] = value ?? ""; }

        /// <summary>
        /// Only Save writes to disk here; Unity also writes preferences when the application quits.
        /// </summary>
        public static void Save()
        {
            if (store == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loadedPath)));
            File.WriteAllText(loadedPath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
