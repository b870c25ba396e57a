// Stand-in for UnityEngine.SceneManagement (Unity engine): the one loaded scene, its root objects and its events.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string _name;
        public string name => _name;
        public string path => _name == null ? null : "Assets/" + _name + ".unity";
        public int buildIndex => _name == null ? -1 : 0;
        public bool IsValid() => _name != null;
        public GameObject[] GetRootGameObjects() => _name == null ? new GameObject[0] : EngineLoop.SceneRoots();
    }

    public static class SceneManager
    {
        static string active = "Main";

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => 1;
        public static Scene GetActiveScene() => new Scene { _name = active };
        public static Scene GetSceneAt(int index) => GetActiveScene();

        // The host has built the scene named so: it becomes the active scene.
        internal static void Loaded(string name)
        {
            var old = GetActiveScene();
            active = name;
            activeSceneChanged?.Invoke(old, GetActiveScene());
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
