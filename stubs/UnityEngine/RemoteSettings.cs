// Stand-in for UnityEngine.RemoteSettings (Unity engine): values come from a JSON file the host loads.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();
        public static event UpdatedEventHandler Updated;

        static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();

        // Host-facing: reads a flat JSON object of key -> value, then raises Updated.
        public static void Load(string path)
        {
            // Unity fetches these values from its service. Here a bad file throws before the old
            // values are replaced, and Updated then does not fire.
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                var read = new Dictionary<string, JsonElement>();
                foreach (JsonProperty p in doc.RootElement.EnumerateObject()) read[p.Name] = p.Value.Clone();
                values = read;
            }
            Updated?.Invoke();
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
    }
}
