/*
 * Drives one slot on the character selection screen. UpdateSprite picks the sprite and tint from
 * the flags and Character. LateUpdate eases the slot toward its selected or resting size and
 * position each frame. It uses unscaled time, so the easing runs even while the game is paused.
 */
using UnityEngine;

public class CharacterSelectionCharacter : MonoBehaviour
{
    public static readonly Vector3 selectedScale = new Vector3(8f, 8f, 1f);
    public static readonly Vector3 defaultScale = new Vector3(4f, 4f, 1f);

    [SerializeField]
    private SpriteRenderer _renderer;
    [SerializeField]
    private AtlasAnimator _animator;
    [SerializeField]
    private Sprite _randomCharacterSprite;
    /// <summary>
    /// The resting position is captured in OnEnable, and unselected slots ease back to it.
    /// </summary>
    private Vector3 _initialPosition;

    public bool IsComingSoon { get; set; }
    public bool IsRandom { get; set; }
    public bool IsSelected = false;
    public CharacterManager.Character Character { get; set; }

    public void UpdateSprite()
    {
        if (IsComingSoon)
        {
            _animator.Sprite = "front1";
        }
        else if (IsRandom)
        {
            _renderer.sprite = _randomCharacterSprite;
        }
        else
        {
            if (Character != null)
            {
                _animator.Atlas = Character.Atlas;
            }

            _animator.Sprite = "front4";
        }

        // Missing or locked characters are dimmed to 0.15 grey, but a random slot stays white.
        // Coming soon then turns every slot black.
        if (Character == null)
        {
            _renderer.color = IsRandom ? Color.white : new Color(0.15f, 0.15f, 0.15f, 1f);
        }
        else
        {
            _renderer.color = Character.Unlocked ? Color.white : new Color(0.15f, 0.15f, 0.15f, 1f);
        }

        if (IsComingSoon)
        {
            _renderer.color = Color.black;
        }
    }

    private void OnEnable()
    {
        _initialPosition = transform.localPosition;
        transform.localScale = defaultScale;
    }

    private void LateUpdate()
    {
        // At 60 fps this moves about 0.17 of the remaining gap each frame. Lerp caps t at 1, so
        // long frames snap straight to the target.
        float t = Time.unscaledDeltaTime * 10f;

        if (IsSelected)
        {
            // This cancels the parent's offset, centring the slot on the grandparent's origin when
            // the parent is unrotated and unscaled.
            transform.localPosition = -transform.parent.localPosition;
            transform.localScale = Vector3.Lerp(transform.localScale, selectedScale, t);
            // Order 1 draws the selected slot above the others, which use 0.
            _renderer.sortingOrder = 1;
        }
        else
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, _initialPosition, t);
            transform.localScale = Vector3.Lerp(transform.localScale, defaultScale, t);
            _renderer.sortingOrder = 0;
        }
    }
}
