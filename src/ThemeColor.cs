/*
 * A colour asset that converts implicitly to Color, turning a null asset into transparent
 * Color.clear.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Themes/Color")]
public class ThemeColor : ScriptableObject
{
    public Color Color { get { return color; } }

    [SerializeField]
    private Color color;

    public static implicit operator Color(ThemeColor themeColor)
    {
        return themeColor == null ? Color.clear : themeColor.color;
    }
}
