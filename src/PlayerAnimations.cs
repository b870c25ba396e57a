/*
 * Picks the player's animation each frame from its facing and whether it is moving, and adds
 * colour glows to the sprite renderer. A red pulse plays when the level timer is running out, and
 * a two-colour pulse plays while the player is shielded. DoingGlow and DoingShield record which
 * glow loop is running so each starts only once. A loop ends only when its tweens on the renderer
 * are killed and the colour is reset to white.
 */
using UnityEngine;

[RequireComponent(typeof(Player))]
public class PlayerAnimations : MonoBehaviour
{
    [SerializeField]
    AtlasAnimator _animator;

    [SerializeField]
    SpriteRenderer _renderer;
    Player player;
    LevelTimer timer;
    [SerializeField]
    Color shieldColor1;
    [SerializeField]
    Color shieldColor2;
    bool DoingGlow;
    bool DoingShield;
    public const float WORRY_ANIM_LENGTH = 5;
    public const float SHIELD_ANIM_LENGTH = 5;

    /// <summary>
    /// Besides returning the answer, this starts the red loop when the worried state begins and
    /// stops it when that state ends, unless the shield loop is running.
    /// </summary>
    bool IsWorried()
    {

            if (timer == null)
                return false;
        // Worry plays in the last 5 seconds of an unstable timer, unless the player is shielded or
        // the shield glow is running.
        if (timer.GameTimer <= WORRY_ANIM_LENGTH && !timer.IsStable() && !DoingShield && !player.IsShielded)
        {

            if (!DoingGlow)
            {
                DoingGlow = true;
                GlowRed(null);
            }
            return true;
        }
        else if (DoingGlow && !DoingShield)
        {
            DoingGlow = false;
            Go.killAllTweensWithTarget(_renderer);
            _renderer.color = Color.white;
        }
        return false;
    }

    /// <summary>
    /// Starts the shield loop once when the shield appears and stops it, restoring white, once the
    /// shield is gone.
    /// </summary>
    void ShieldGlow()
    {
        if (timer == null)
            return;
        if (player.IsShielded)
        {

            if (!DoingShield)
            {
                DoingShield = true;
                GlowShieldColor1(null);
            }

            return;
        }
        else if (DoingShield)
        {
            DoingShield = false;
            Go.killAllTweensWithTarget(_renderer);
            _renderer.color = Color.white;

        }
    }

    /// <summary>
    /// GlowRed and GlowWhite start each other on completion at 0.4 s each, giving a 0.8 s cycle
    /// that runs until killAllTweensWithTarget stops it.
    /// </summary>
    void GlowRed(AbstractGoTween tween)
    {

        Go.to(_renderer, 0.4f, new GoTweenConfig()
            .colorProp("color", Color.red)
            .setEaseType(GoEaseType.QuadInOut)
            .onComplete(GlowWhite));
    }

    void GlowWhite(AbstractGoTween tween)
    {
        Go.to(_renderer, 0.4f, new GoTweenConfig()
            .colorProp("color", Color.white)
            .setEaseType(GoEaseType.QuadInOut)
            .onComplete(GlowRed));
    }

    void GlowShieldColor1(AbstractGoTween tween)
    {

        Go.to(_renderer, 0.4f, new GoTweenConfig()
            .colorProp("color", shieldColor1)
            .setEaseType(GoEaseType.QuadInOut)
            .onComplete(GlowShieldColor2));
    }
    void GlowShieldColor2(AbstractGoTween tween)
    {

        Go.to(_renderer, 0.4f, new GoTweenConfig()
            .colorProp("color", shieldColor2)
            .setEaseType(GoEaseType.QuadInOut)
            .onComplete(GlowShieldColor1));
    }

    void Awake()
    {
        player = GetComponent<Player>();
        timer = FindObjectOfType<LevelTimer>();
        CharacterManager characters = CharacterManager.Instance;
        if (characters == null || UserDetails.Instance == null)
            return;

        _animator.Atlas = characters.CurrentCharacter.Atlas;
    }

    /// <summary>
    /// West and South flip the sprite, and North and West show the back. So North is back and
    /// unflipped, West is back and flipped, East is front and unflipped, and South is front and
    /// flipped. Worry takes priority and skips ShieldGlow.
    /// </summary>
    void LateUpdate()
    {
        eDirection direction = player.FacingDirection;
        _renderer.flipX = direction == eDirection.West || direction == eDirection.South;
        bool viewBack = direction == eDirection.North || direction == eDirection.West;

        string anim = null;
        if (IsWorried())
            anim = viewBack ? "WorryBack" : "WorryFront";
        else if (player.IsMoving)
        {
            anim = viewBack ? "BackMove" : "FrontMove";
            ShieldGlow();
        }
        else
        {
            anim = viewBack ? "IdleBack" : "IdleFront";
            ShieldGlow();
        }
        _animator.Animation = AtlasAnimation.GetAnimation(anim);
    }
}
