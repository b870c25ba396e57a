/*
 * Each frame it picks the enemy's animation clip, eyes sprite, horizontal flip and tint from the
 * sibling Enemy's facing direction and state. LateUpdate reads the Enemy after its Update has
 * moved it, and SetColors supplies the tint used outside vulnerability. BeginRespawn starts a loop
 * of white and color tweens that FlickerSprite keeps going until the respawn ends. SetLayers
 * spaces the sorting orders so each enemy's eyes draw just above its own body.
 */
using UnityEngine;

[RequireComponent(typeof(Enemy))]
public class EnemyAnimations : MonoBehaviour
{
    [SerializeField]
    private tk2dSpriteAnimator animations;

    [SerializeField]
    private tk2dSprite eyes;

    private Enemy enemy;
    private float vulnerableTimer;

    private tk2dSpriteAnimationClip _backVulnerable,
        _frontVulnerable,
        _backRespawn,
        _frontRespawn,
        _backMove,
        _frontMove;

    private Color enemyColor = Color.white;

    void Awake()
    {
        enemy = GetComponent<Enemy>();

        // GetClipByName may return null, which the playback checks below handle by skipping that
        // pair.
        _backVulnerable = animations.GetClipByName("BackVulnerable");
        _frontVulnerable = animations.GetClipByName("FrontVulnerable");

        _backRespawn = animations.GetClipByName("BackRespawn");
        _frontRespawn = animations.GetClipByName("FrontRespawn");

        _backMove = animations.GetClipByName("BackMove");
        _frontMove = animations.GetClipByName("FrontMove");
    }

    void LateUpdate()
    {
        // Four cases: North is back unflipped, East is front unflipped, South is front flipped,
        // West is back flipped.
        var direction = enemy.FacingDirection;

        // Flip horizontal when facing left or down
        animations.Sprite.FlipX = direction == eDirection.West ||
            direction == eDirection.South;

        eyes.FlipX = direction == eDirection.West ||
            direction == eDirection.South;

        // Show backs when facing certain directions
        bool showBack = direction == eDirection.North ||
            direction == eDirection.West;

        // Vulnerable outranks respawning, which outranks moving; the respawn branch leaves the
        // tint alone so the flicker tween controls it.
        if (enemy.IsVulnerable)
        {
            if (_backVulnerable != null && _frontVulnerable != null)
                animations.Play(showBack ?
                    _backVulnerable : _frontVulnerable);

            if (eyes != null)
                eyes.SetSprite(showBack ?
                    "enemy1_back_eyes" : "enemy1_front_eyes");

            // Vulnerable enemies are drawn in white instead of their own color.
            animations.Sprite.color = Color.white;
        }
        else if (enemy.IsRespawning)
        {
            if (_backRespawn != null && _frontRespawn != null)
                animations.Play(showBack ?
                    _backRespawn : _frontRespawn);

            if (eyes != null)
                eyes.SetSprite(showBack ? "enemy1_back_eyes" : "enemy1_front_eyes");
        }
        else
        {
            if (_backMove != null && _frontMove != null)
                animations.Play(showBack ?
                    _backMove : _frontMove);

            if (eyes != null)
                eyes.SetSprite(showBack ? "enemy1_back_eyes" : "enemy1_front_eyes");

            animations.Sprite.color = enemyColor;
        }

    }

    public void BeginRespawn (float respawnTime)
    {
        animations.Sprite.color = Color.white;
        // Starts white and tweens to the enemy color over 0.2 s, then hands off to FlickerSprite.
        Go.to(animations.Sprite, 0.2f,
            new GoTweenConfig().colorProp("color", enemyColor, false)
            .setEaseType(GoEaseType.BackOut).onComplete(FlickerSprite));
    }

    private void FlickerSprite(AbstractGoTween tween)
    {
        // Once the respawn timer has run out the loop stops, and LateUpdate's moving branch
        // restores the enemy color.
        if (!enemy.IsRespawning)
            return;

        // Alternates the target each 0.2 s: from the enemy color to white, and from any other
        // color back to the enemy color.
        if (animations.Sprite.color == enemyColor)
        {
            Go.to(animations.Sprite, 0.2f,
                new GoTweenConfig().colorProp("color", Color.white, false)
                .setEaseType(GoEaseType.BackOut).onComplete(FlickerSprite));
        }
        else
        {
            Go.to(animations.Sprite, 0.2f,
                new GoTweenConfig().colorProp("color", enemyColor, false)
                .setEaseType(GoEaseType.BackOut).onComplete(FlickerSprite));
        }
    }
    public void SetLayers(int increment)
    {
        // Each increment reserves two orders: 0 gives body 3 and eyes 4, 1 gives 5 and 6, so
        // enemies never interleave body and eyes.
        animations.Sprite.SortingOrder = 3 + increment * 2;
        eyes.SortingOrder = 4 + increment * 2;
    }

    public void SetColors(Color thisColor)
    {
        enemyColor = thisColor;
    }
}
