using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// Draws a still sprite or an AtlasAnimation's frames from a SpriteAtlas on this object's
/// SpriteRenderer.
/// </summary>
public class AtlasAnimator : MonoBehaviour
{
    [SerializeField] private SpriteAtlas atlas;
    [SerializeField] private string sprite;

    private AtlasAnimation current;
    private float time;
    private SpriteRenderer spriteRenderer;

    public SpriteAtlas Atlas
    {
        set
        {
            atlas = value;
            Draw();
        }
    }

    /// <summary>
    /// Shows this sprite name and stops any animation.
    /// </summary>
    public string Sprite
    {
        set
        {
            sprite = value;
            current = null;
            Draw();
        }
    }

    /// <summary>
    /// Setting the animation already playing keeps its place, since callers set it every frame.
    /// </summary>
    public AtlasAnimation Animation
    {
        set
        {
            if (current == value)
                return;

            current = value;
            time = 0f;
            Draw();
        }
    }

    private void Update()
    {
        if (current == null)
            return;

        time += Time.deltaTime;
        Draw();
    }

    /// <summary>
    /// Looping animations wrap; the others hold their last frame.
    /// </summary>
    private void Draw()
    {
        string frame = sprite;
        if (current != null && current.frames.Length > 0)
        {
            int index = (int)(time * current.fps);
            frame = current.frames[current.loop ? index % current.frames.Length : Mathf.Min(index, current.frames.Length - 1)];
        }

        if (atlas == null || string.IsNullOrEmpty(frame))
            return;

        if (spriteRenderer == null)
            spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = atlas.GetSprite(frame);
    }
}
