// Stand-in for UnityEngine.Resources (Unity engine): loads what the host registered under a Resources path.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => assets[path] = asset;
        public static Object Load(string path) => assets.TryGetValue(path, out var asset) ? asset : null;
        public static T Load<T>(string path) where T : Object
        {
            var asset = Load(path);
            return asset as T ?? (asset as GameObject)?.GetComponent<T>();
        }
        public static void UnloadUnusedAssets() { }
    }
}
