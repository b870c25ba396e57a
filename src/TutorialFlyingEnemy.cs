/*
 * Loops a demo in which the player paces between topTile and bottomTile while a flying enemy homes
 * in on it every frame. When the enemy gets within 0.25 units, the player bursts and the pass
 * restarts from ResetTutorial. Start positions are captured in Awake so each reset can put both
 * objects back. The player's animation and flip follow its direction of travel.
 */
using System.Collections;
using UnityEngine;
public class TutorialFlyingEnemy : ITutorial {
    [SerializeField] Transform player;
    [SerializeField] Transform flyingEnemy;
    [SerializeField] Vector3 topTile;
    [SerializeField] Vector3 bottomTile;
    [SerializeField] AtlasAnimation playerFrontFrames;
    [SerializeField] AtlasAnimation playerBackFrames;
    [SerializeField] ParticleSystem killParticles;

    AtlasAnimator playerAnimator;
    SpriteRenderer playerRenderer;
    Vector3 enemyStart;
    Vector3 playerStart;
    Vector3 playerTarget;
    bool movingDown;
    
    protected override void Awake() {
        // These are world positions taken from the scene placement before anything moves, which
        // matches the world-space writes in ResetTutorial.
        enemyStart = flyingEnemy.position;
        playerStart = player.position;

        playerAnimator = player.GetComponentInChildren<AtlasAnimator>();
        playerRenderer = playerAnimator.GetComponent<SpriteRenderer>();

        base.Awake();
    }
    
    protected override void ResetTutorial() {
        player.position = playerStart;
        player.localScale = Vector3.one;
        flyingEnemy.position = enemyStart;

        playerTarget = bottomTile;
        movingDown = true;
        // movingDown was just set to true, so this picks "FrontMove" with no flip. The same
        // expression is reused whenever the direction changes.
        playerAnimator.Animation = AtlasAnimation.GetAnimation(movingDown ? "FrontMove" : "BackMove");
        playerRenderer.flipX = !movingDown;
    }

    protected override IEnumerator ShowTutorial() {
        while(true) {
            ResetTutorial();

            while(true) {
                // The enemy moves at 2.5 units per second against the player's 2, so it gains even
                // while the player moves away from it. Because the enemy steps first, the catch
                // test uses the player's position from the previous frame.
                flyingEnemy.position = Vector3.MoveTowards(flyingEnemy.position, player.position, 2.5f * Time.deltaTime);
                float enemyDistance = Vector3.Distance(flyingEnemy.position, player.position);
                if(enemyDistance < 0.25f) {
                    break;
                }

                player.position = Vector3.MoveTowards(player.position, playerTarget, 2f * Time.deltaTime);
                float targetDistance = Vector3.Distance(player.position, playerTarget);

                // MoveTowards stops exactly at the target, so the player never overshoots. Within
                // 0.05 units it turns round: from bottomTile it heads to topTile with "BackMove"
                // and flipX true, and the reverse on the way back.
                if(targetDistance < 0.05) {
                    movingDown = !movingDown;
                    playerTarget = movingDown ? bottomTile : topTile;
                    playerAnimator.Animation = AtlasAnimation.GetAnimation(movingDown ? "FrontMove" : "BackMove");
                    playerRenderer.flipX = !movingDown;
                }
                
                yield return null;
            }

            ParticleSystem deathFx = Instantiate(killParticles);
            deathFx.transform.position = player.position;

            Go.to(player, 0.4f, new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.BackOut)
                .onComplete(delegate(AbstractGoTween t) {
                    Go.to(player, 0.2f, new GoTweenConfig().scale(0).setEaseType(GoEaseType.BackOut));
                }));
            // 0.6 seconds covers the 0.4-second grow plus the 0.2-second shrink. The extra second
            // holds the empty scene before the next reset.
            yield return new WaitForSeconds(0.6f);
            yield return new WaitForSeconds(1);
        }
    }
}
