/*
 * Drives one grid-bound enemy from spawn to removal: Spawn grows its sprites in after a random
 * delay and enables the collider when done, Update counts down timers and steers a PathingAgent
 * along tile paths, and Kill plays effects and scales the sprites up and then to zero before
 * Despawn destroys the object. UpdatePath supplies paths: it seeks the player through Pathfinding
 * when the enemy is a seeker and not vulnerable, and otherwise picks a one-tile wander step.
 * Static events announce spawns, kills and despawns. Awake subscribes to round, powerup, shield
 * and map-change events, and OnDestroy removes those subscriptions.
 */
using System;
using UnityEngine;

public class Enemy : MonoBehaviour, ILevelPosition
{
    /// <summary>
    /// Static, so one subscription hears every enemy's spawn, kill or despawn.
    /// </summary>
    public static Action<Enemy> OnEnemyDespawn;
    public static Action<Enemy> OnEnemySpawned;
    public static Action<Enemy> OnEnemyKilled;
    private Color enemyColor;

    public EnemyAnimations enemyAnimations;

    public const float killGrowDuration = 0.4f;
    public const float killShrinkDuration = 0.2f;
    public const float spawnDuration = 0.5f;
    public const float spawnRandomDelay = 0.5f;
    /// <summary>
    /// Seconds between path recomputations while seeking.
    /// </summary>
    public const float seekingPathRefreshInterval = 0.5f;

    public bool CanMove { get; set; }
    public virtual bool IsVulnerable
    {
        // Positive only while the Rage countdown runs; Update keeps decrementing it past zero, so
        // it never has to be reset.
        get { return vulnerableTimer > 0; }
    }
    public bool IsRespawning
    {
        get { return respawnTimer > 0; }
    }

    public int LevelPosition { get; set; }
    /// <summary>
    /// Caches the GetComponent result on first use.
    /// </summary>
    private Collider Collider
    {
        get
        {
            return _collider != null ? _collider :
            (_collider = GetComponent<Collider>());
        }
    }
    private bool IsSeeking
    {
        get
        {
            // Seeking needs the seeker flag, no Rage vulnerability and a player in the level, so
            // enemies stop chasing while vulnerable.
            return seeker &&
                !IsVulnerable &&
                LevelController.Instance.Player != null;
        }
    }
    public Enemy SourcePrefab { get; set; }
    public virtual eDirection FacingDirection
    {
        get { return pathAgent.Direction; }
    }

    [SerializeField]
    public bool seeker;

    [SerializeField]
    private tk2dSprite sprite,
        shadow,
        eyes;

    [SerializeField]
    private AudioClip onKillAudioClip;

    [SerializeField]
    private ParticleSystem onKillParticleEffect;

    public AudioSource audiosource;

    // Instance members

    protected float defaultScale;
    protected float movementSpeed;
    protected float vulnerableTimer;
    protected float respawnTimer;

    protected float pathRefreshTimer;
    protected bool forceRefreshPath;

    protected bool IsDead;

    private Collider _collider;
    private PathingAgent pathAgent;

    public void SetColor(Color setColor)
    {
        enemyColor = setColor;
        enemyAnimations.SetColors(enemyColor);
    }

    public void Despawn()
    {
        if (OnEnemyDespawn != null)
            OnEnemyDespawn(this);

        Destroy(gameObject);
    }

    public virtual void Spawn()
    {
        // The collider stays off during the grow-in, so no player contact can happen until
        // OnSpawnComplete.
        Collider.enabled = false;

        sprite.transform.localScale = Vector3.zero;
        shadow.transform.localScale = Vector3.zero;
        eyes.transform.localScale = Vector3.zero;

        // The delay (0 to 0.5 s) is shared by all three parts so they grow in together; only the
        // shadow tween carries the completion callback.
        var delay = UnityEngine.Random.Range(0f, spawnRandomDelay);

        Go.to(sprite.transform, spawnDuration, new GoTweenConfig()
            .scale(1f, false).setEaseType(GoEaseType.BackOut).setDelay(delay));

        Go.to(eyes.transform, spawnDuration, new GoTweenConfig()
            .scale(1f, false).setEaseType(GoEaseType.BackOut).setDelay(delay));

        Go.to(shadow.transform, spawnDuration, new GoTweenConfig()
            .scale(1f, false).setEaseType(GoEaseType.BackOut).setDelay(delay)
            .onComplete(OnSpawnComplete));
    }

    private void OnSpawnComplete(AbstractGoTween tween)
    {
        // A kill during the grow-in keeps the collider off and reports no spawn.
        if (IsDead)
            return;

        Collider.enabled = true;

        if (OnEnemySpawned != null)
            OnEnemySpawned(this);
    }

    public virtual void Kill()
    {
        // Guards against repeat kills from a collision, Detonate or a map change, so the effects
        // and OnEnemyKilled run once.
        if (IsDead)
            return;

        IsDead = true;
        if (OnEnemyKilled != null)
            OnEnemyKilled(this);

        // Spawn death effect
        if (onKillParticleEffect)
        {
            // Created without a parent so it is not destroyed with this object; it is placed at
            // the enemy and tinted with the color from SetColor.
            var effect = Instantiate<ParticleSystem>(onKillParticleEffect, null, true);
            effect.transform.position = transform.position;
            var main = effect.main;
            main.startColor = enemyColor;
        }

        if (UserDetails.AudioOn)
            audiosource.PlayOneShot(onKillAudioClip);

        Timer.In(0.35f, Explosion);   // Delay explosion and shake until after sound has played
        // Stopping movement and the collider prevents further path steps and player contacts
        // during the death animation.
        CanMove = false;
        Collider.enabled = false;

        // Two stages: grow to 1.5x over 0.4 s, then, when the shadow finishes, shake the screen
        // and shrink every part to 0 over 0.2 s; the last shrink calls Despawn, so the object is
        // destroyed about 0.6 s after Kill.
        Go.to(sprite.transform, killGrowDuration, new GoTweenConfig()
            .scale(1.5f, false).setEaseType(GoEaseType.BackIn));
        Go.to(eyes.transform, killGrowDuration, new GoTweenConfig()
            .scale(1.5f, false).setEaseType(GoEaseType.BackIn));
        Go.to(shadow.transform, killGrowDuration, new GoTweenConfig()
            .scale(1.5f, false).setEaseType(GoEaseType.BackIn)
            .onComplete(tween =>
            {
                ScreenShake.Shake(0.3f, 0.3f);
              
                Go.to(sprite.transform, killShrinkDuration, new GoTweenConfig()
                    .scale(0f, false).setEaseType(GoEaseType.BackIn));
                Go.to(eyes.transform, killShrinkDuration, new GoTweenConfig()
                    .scale(0f, false).setEaseType(GoEaseType.BackIn));
                Go.to(shadow.transform, killShrinkDuration, new GoTweenConfig()
                    .scale(0f, false).setEaseType(GoEaseType.BackIn)
                    .onComplete(_tween => Despawn()));
            }));
    }

    public void Explosion()
    {
      if (MusicManager.Instance != null)
         MusicManager.Instance.PlayEnemyExplosion();
    }
    protected virtual void UpdatePath()
    {
        // Resets the seek countdown and clears the forced flag first, so even the early return
        // below waits a full interval before the timed refresh tries again.
        pathRefreshTimer = seekingPathRefreshInterval;

        forceRefreshPath = false;
        var level = LevelController.Instance;
        if (level == null || level.CurrentLevel == null)
        {
            Debug.LogWarning("LevelController is not initialized");
            return;
        }

        int[] path;
        // A seeker asks Pathfinding for a route to the player's tile; an empty route falls back to
        // a wander step.
        if (IsSeeking)
        {
            path = Pathfinding.Instance.PathToPosition(
                LevelPosition, level.Player.LevelPosition);
            if (path.Length == 0)
            {
                // Wander if no path is available
                path = CreateDirectionalWanderPath();
            }
        }
        else
        {
            path = CreateDirectionalWanderPath();
        }

        SetPath(path);
    }

    protected void SetPath(int[] newPath)
    {
        // Index 0 follows the new path from its first element; while seeking with a current agent
        // path longer than one tile, index 1 skips that element. An empty path is ignored and
        // leaves the agent's existing path in place.
        int pathIndex = 0;
        if (newPath.Length > 0)
        {
            if (IsSeeking && pathAgent.PathLength() > 1)
            {
                pathIndex = 1;
            }

            pathAgent.SetPath(newPath, pathIndex);
        }
    }

    private void OnRoundBegin()
    {
        CanMove = true;
    }

    private void OnRoundEnd()
    {
        CanMove = false;
    }

    private void OnPowerupCollected(Powerup powerup)
    {
        // Every enemy subscribes, so Rage makes all of them vulnerable for the powerup's duration
        // and Detonate kills all of them at once.
        switch (powerup.PowerupType)
        {
            case Powerup.ePowerupType.Rage:
                vulnerableTimer = Powerup.GetPowerupDuration(powerup.PowerupType);
                break;
            case Powerup.ePowerupType.Detonate:
                Kill();
                break;
        }
    }

    private void OnPowerupCancel()
    {
        // A shield on the player ends vulnerability immediately.
        vulnerableTimer = 0;
    }

    protected int[] CreateDirectionalWanderPath()
    {
        // Builds a one-step path: it tries the shuffled directions other than straight back and
        // takes the first with a neighbour tile (-1 means none), so the enemy reverses only at
        // dead ends. For example, facing East at a corridor end where only West is open, every
        // other direction gives -1 and the reverse step is used.
        var reverseDir = FacingDirection.Reverse();
        var directions = Pathfinding.AllDirections;
        directions.Shuffle();

        int nextPosition = -1;
        for (int i = 0; i < directions.Length; ++i)
        {
            if (directions[i] == reverseDir)
                continue;

            nextPosition = Pathfinding.Instance.PositionInDirection(
                LevelPosition, directions[i]);
            if (nextPosition != -1)
            {
                break;
            }
        }

        // If no new paths are available, go in reverse direction
        if (nextPosition == -1)
        {
            nextPosition = Pathfinding.Instance.PositionInDirection(
                LevelPosition, reverseDir);
        }

        // A fully boxed-in enemy gets the empty path, and Update asks for a new path again on the
        // next frame.
        return nextPosition == -1 ? Pathfinding.emptyPath :
            new int[] { nextPosition };
    }

    protected virtual void Awake()
    {
        pathAgent = new PathingAgent(this, transform);

        // Movement starts enabled only when no GameManager exists; otherwise OnRoundBegin enables
        // it.
        CanMove = GameManager.Instance == null;

        CalculateMovementSpeed();

        // Remote setting with a local default of 1.25, applied uniformly to the root transform.
        defaultScale = RemoteSettings.GetFloat("EnemyScale", 1.25f);
        transform.localScale = Vector3.one * defaultScale;


        // These subscriptions are removed in OnDestroy, so the static events stop calling the
        // destroyed enemy.
        GameManager.OnRoundBegin += OnRoundBegin;
        GameManager.OnRoundEnd += OnRoundEnd;

        Powerup.OnPowerupCollected += OnPowerupCollected;
        Player.OnShieldApplied += OnPowerupCancel;

        Pathfinding.Instance.OnPathStateChange += OnMapStateChange;
    }

    protected virtual void OnDestroy()
    {
        // Stops pending tweens so their callbacks, such as OnSpawnComplete or Despawn, do not run
        // after destruction.
        Go.killAllTweensWithTarget(sprite.transform);
        Go.killAllTweensWithTarget(eyes.transform);
        Go.killAllTweensWithTarget(shadow.transform);

        GameManager.OnRoundBegin -= OnRoundBegin;
        GameManager.OnRoundEnd -= OnRoundEnd;

        Powerup.OnPowerupCollected -= OnPowerupCollected;
        Player.OnShieldApplied -= OnPowerupCancel;

        Pathfinding.Instance.OnPathStateChange -= OnMapStateChange;
    }

    protected virtual void CalculateMovementSpeed()
    {
        // The speed rises one step per full block of levels by integer division; with the
        // defaults, arcade level 25 gives 25 / 10 = 2 steps, so 1.975 + 2 * 0.125 = 2.225.
        if (UserDetails.ARCADEMODE)
        {
            movementSpeed = RemoteSettings.GetFloat(
                "EnemyArcadeSpeed", 1.975f);

            float speedIncrement = RemoteSettings.GetFloat(
                "EnemyArcadeSpeedIncrement", 0.125f);

            int increments = UserDetails.ArcadeLevel / RemoteSettings.GetInt(
                    "EnemyArcadeSpeedIncrementEvery", 10);

            movementSpeed += speedIncrement * increments;
        }
        else
        {
            movementSpeed = RemoteSettings.GetFloat(
                "EnemyQuestSpeed", 1.5f);

            float speedIncrement = RemoteSettings.GetFloat(
                "EnemyQuestSpeedIncrement", 0.1575f);

            // The zero-based level index becomes a level number; with no GameManager it is 0,
            // giving the base speed. Index 39 gives 40 / 20 = 2 steps, so 1.5 + 2 * 0.1575 =
            // 1.815.
            int levelNumber = GameManager.Instance == null ?
                0 : GameManager.Instance.CurrentLevel + 1;

            int increments = levelNumber / RemoteSettings.GetInt(
                    "EnemyQuestSpeedIncrementEvery", 20);

            movementSpeed += speedIncrement * increments;
        }
        // The character bonus scales the final value, e.g. 2.225 * 0.75 ≈ 1.669 under SlowMo.
        movementSpeed *= CharacterManager.GetCurrentSpeedMultiplier();
    }

    protected virtual void OnTriggerEnter(Collider collider)
    {
        var player = collider.GetComponent<Player>();

        if (player)
        {
            // A vulnerable enemy dies on contact; otherwise the player dies, unless the enemy is
            // still respawning, when contact has no effect.
            if (IsVulnerable)
            {
                Kill();
            }
            else if (!IsRespawning)
            {
                player.Kill(false);
            }
        }
    }

    protected virtual void OnMapStateChange(int tilePosition, bool state)
    {
        // The enemy's own tile switching off kills it; a change anywhere on its current path sets
        // a flag to recompute the path on the next moving frame.
        if (tilePosition == LevelPosition && !state)
        {
            Kill();
        }
        else if (pathAgent.PathContains(tilePosition))
        {
            forceRefreshPath = true;
        }
    }

    public void SetRespawn()
    {
        CanMove = true;
        // For 3 seconds the enemy moves but cannot hurt the player, and the animation flickers for
        // that time.
        respawnTimer = 3;
        enemyAnimations.BeginRespawn(respawnTimer);
    }

    protected virtual void Update()
    {
        // Update countdowns
        vulnerableTimer -= Time.deltaTime;
        // Timers keep counting even while movement is disabled.
        respawnTimer -= Time.deltaTime;

        pathRefreshTimer -= Time.deltaTime;

        if (!CanMove)
            return;

        var level = LevelController.Instance;
        if (level == null)
            return;

        // UpdatePath resets pathRefreshTimer, so after a forced refresh the timed refresh below is
        // skipped that frame.
        if (forceRefreshPath)
            UpdatePath();

        if (IsSeeking && pathRefreshTimer < 0)
        {
            pathRefreshTimer = seekingPathRefreshInterval;
            UpdatePath();
        }

        if (pathAgent.HasPath())
        {
            // Each frame the agent moves by speed times frame time; when the path runs out a new
            // one is requested and movement resumes on the next frame.
            pathAgent.ProcessMovement(movementSpeed * Time.deltaTime);
        }
        else
        {
            UpdatePath();
        }
    }

    /// <summary>
    /// Explicit implementation that exposes the component's GameObject through ILevelPosition.
    /// </summary>
    GameObject ILevelPosition.gameObject { get { return gameObject; } }
}
