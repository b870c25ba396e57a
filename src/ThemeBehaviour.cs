/*
 * Copies ThemeColor assets onto whichever tk2d sprite, tk2d text mesh or ColourCycle this object
 * has, each time it is enabled or ApplyTheme is called.
 */
using UnityEngine;

public class ThemeBehaviour : MonoBehaviour
{
    [SerializeField]
    private ThemeColor color;

    [SerializeField]
    private ThemeColor[] colors;

    public void ApplyTheme()
    {
        var sprite = GetComponent<tk2dBaseSprite>();
        if (sprite)
            sprite.color = color;

        var text = GetComponent<tk2dTextMesh>();
        if (text)
            text.color = color;

        if (colors != null)
        {
            var colorCycle = GetComponent<ColourCycle>();
            if (colorCycle)
                colorCycle.ColourstoCycle = System.Array.ConvertAll<ThemeColor, Color>(colors, color => color);
        }
    }

    void OnEnable()
    {
        ApplyTheme();
    }
}
