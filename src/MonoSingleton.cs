using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // Finds the scene's component on first access and caches it after that.
            return instance != null ? instance : (instance = FindObjectOfType<T>());
        }
    }
}
