using UnityEngine;

/// <summary>
/// Sets the sprite on this object's tk2dSprite whenever it is enabled; nothing happens without that
/// component.
/// </summary>
public class SpriteForPlatform : MonoBehaviour
{
    [SerializeField]
    private string android = null;
    [SerializeField]
    private string iOS = null;
    [SerializeField]
    private string generic = null;

    private void OnEnable()
    {
#if UNITY_ANDROID
        var spriteName = android;
#elif UNITY_IOS
        var spriteName = iOS;
#else
        var spriteName = generic;
#endif

        var sprite = GetComponent<tk2dSprite>();

        if (sprite)
        {
            sprite.SetSprite(spriteName);
        }
    }
}
