/*
 * Enemy variant that ignores tile paths and flies straight at the player at a remotely configured
 * speed, deriving its facing from the dominant axis of each frame's movement.
 */
using UnityEngine;

public class FlyingEnemy : Enemy
{
    private eDirection movingDirection;

    public override eDirection FacingDirection
    {
        get { return movingDirection; }
    }

    protected override void CalculateMovementSpeed()
    {
        movementSpeed = RemoteSettings.GetFloat("FlyingEnemySpeed", 0.5f);
        movementSpeed *= CharacterManager.GetCurrentSpeedMultiplier();
    }

    /// <summary>
    /// Replaces the base Update entirely: timers still count down, but the path agent is never
    /// used.
    /// </summary>
    protected override void Update()
    {
        // Update countdowns
        vulnerableTimer -= Time.deltaTime;
        respawnTimer -= Time.deltaTime;

        if (!CanMove)
            return;

        var player = LevelController.Instance.Player;
        if (player == null)
            return;

        Vector3 origin = transform.position;
        // MoveTowards never overshoots the player's position.
        Vector3 nextPosition = Vector3.MoveTowards(
            origin, player.transform.position,
            movementSpeed * Time.deltaTime);

        transform.position = nextPosition;
    
        // At the player the step is zero and Normalize gives a zero vector, so the equal axes fall
        // to the else branch and the direction becomes North.
        var movingDir = Vector3.Normalize(nextPosition - origin);
        var moveX = Mathf.Abs(movingDir.x);
        var moveZ = Mathf.Abs(movingDir.z);
        if (moveX > moveZ)
        {
            this.movingDirection = movingDir.x < 0 ?
                eDirection.West : eDirection.East;
        }
        else
        {
            this.movingDirection = movingDir.z < 0 ?
                eDirection.South : eDirection.North;
        }
    }
}
