using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity.Internal
{
    // Script that exists to set up non-critical dependencies required to wrap
    // side effects that were otherwise completely hard-coded in the Tapjoy Unity
    // SDK code.
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        static bool initialized = false;

        private void Awake()
        {
            // The static flag keeps the hooks from being added twice when another instance of this
            // component wakes up, for example after a scene reload.
            if (!initialized)
            {
                initialized = true;

                // Initialize Tapjoy Unity SDK
                ApiBindingAndroid.Install();

                // Sets up side effects
                SceneManager.activeSceneChanged += (oldScene, newScene) => {
                    // Scenes are wrapped in SceneCompat so the SDK code uses copied values rather
                    // than UnityEngine.SceneManagement types.
                    UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
                };

                SceneManager.sceneLoaded += (scene, mode) => {
                    UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
                };

                SceneManager.sceneUnloaded += (scene) => {
                    UnityDependency.OnSceneUnloaded(Wrap(scene));
                };

                // Sets up non-critical dependencies
                UnityDependency.sceneCount = () => SceneManager.sceneCount;
                UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());
                UnityDependency.GetSceneAt = (index) => Wrap(SceneManager.GetSceneAt(index));
                UnityDependency.ToJson = JsonUtility.ToJson;
            }
        }

        static SceneCompat Wrap(Scene scene)
        {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
