/*
 * Moves a player piece over the level's tiles, steered by keyboard keys or mouse and touch swipes,
 * and follows the tile paths returned by Pathfinding. Spawn drops the sprite in from above with
 * tweens; only when that finishes does the collider turn on and the start tile get touched. Each
 * Update first counts down any powerup. Then, while the in-game menu is active and unpaused, it
 * either waits for a first direction or reads input and moves along the path, touching each new
 * tile it enters. Static events tell other code about spawn, kill, input and shield, and the
 * instance listens to round, tile and powerup events between Awake and OnDestroy.
 */
using UnityEngine;

public class Player : MonoBehaviour, ILevelPosition
{
    public static System.Action<Player> OnPlayerDespawn;

    public static System.Action<Player> OnPlayerSpawned;

    public static System.Action<Player> OnPlayerKilled;

    public static System.Action<Player> OnPlayerReceivedInput;

    public static System.Action OnShieldApplied;

    /// <summary>
    /// Minimum swipe length in screen pixels. UpdateInput compares squared lengths, so a drag must
    /// cover at least 60 units (3600 squared) to count.
    /// </summary>
    public const float inputMinLength = 60;

    public const float spawnDuration = 0.5f;

    public const float spawnRandomDelay = 0.5f;

    public const float spawnHeight = 30;

    public bool WaitingForInput { get; set; }

    public bool CanMove { get; set; }

    /// <summary>
    /// True only while a direction has been given, movement is allowed and path entries remain;
    /// PlayerAnimations uses it to choose moving or idle frames.
    /// </summary>
    public bool IsMoving { get { return !WaitingForInput && CanMove && pathIndex < path.Length; } }

    public bool IsCrazy { get { return powerupType == Powerup.ePowerupType.Rage; } }

    public bool IsPoweredUp { get { return powerupType != Powerup.ePowerupType.None; } }

    public bool IsShielded { get { return powerupType == Powerup.ePowerupType.Shield; } }

    public Powerup.ePowerupType CurrentPowerup
    {
        get { return powerupType; }
        set { powerupType = value; }
    }

    [SerializeField]
    private Transform sprite;

    [SerializeField]
    private Transform shadow;

    [SerializeField]
    private tk2dSprite powerup;

    [Header("Particle Systems")]

    [SerializeField]
    private ParticleSystem onKillParticleEffect;

    [Header("Audio")]

    [SerializeField]
    private AudioClip onKillAudioClip;

    [SerializeField]
    private AudioClip dropIntoStageAudio;

    [SerializeField]
    [Range(0, 0.5f)]
    private float turnTolerance = 0.5f;

    private float movementSpeed;

    private eDirection inputDirection;

    private eDirection movingDirection;

    public eDirection FacingDirection { get { return movingDirection; } }

    public int LevelPosition { get; set; }

    private int pathIndex;

    private int[] path = new int[0];

    /// <summary>
    /// Set by any movable tile change so that the next UpdateMovement rebuilds the path in the
    /// current facing direction.
    /// </summary>
    private bool forceRefreshPath;

    private float inputDuration;

    private Vector2 initialInputPosition;

    private Powerup.ePowerupType powerupType;

    private float powerupTimer;

    private GameObject powerupEffect;

    private Collider _collider;

    /// <summary>
    /// Fetches the collider on first use and caches it for later calls.
    /// </summary>
    Collider Collider
    {
        get
        {
            if (_collider != null)
                return _collider;
            else
                return _collider = GetComponent<Collider>();
        }
    }

    public void Despawn()
    {
        // Spawn a particle effect
        if (onKillParticleEffect)
        {
            // Spawned without a parent so the effect outlives this object, which is destroyed on
            // the next line.
            var effect = Instantiate(onKillParticleEffect, null, true);
            effect.transform.position = transform.position;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Kept so that OnDestroy can cancel pending teleport callbacks instead of letting them run on
    /// a destroyed player.
    /// </summary>
    Timer.Handle _teleportHandle = new Timer.Handle();
    Timer.Handle _teleportEndHandle = new Timer.Handle();

    /// <summary>
    /// Set our default scale each time we spawn in
    /// </summary>
    float defaultScale = 1f;
    /// <summary>
    /// Amount to scale while speed boost is active
    /// </summary>
    float speedBoostScaler = 1.5f;
    /// <summary>
    /// Maximum amount to scale while Rage powerup is active
    /// </summary>
    float rageMaxSizeScalar = 1.5f;
    /// <summary>
    /// Minimum amount to scale while Rage powerup is active
    /// </summary>
    float rageMinSizeScalar = 1.5f;
    /// <summary>
    /// Total time in one direction pulsing Rage scale
    /// </summary>
    float rageScaleTime = 0.333f;

    /// <summary>
    /// The collider stays off during the drop so nothing can hit the player in mid-air. The sprite
    /// is lifted 30 units and the shadow shrunk to zero, then both tween back over 0.5 s after the
    /// same random delay of 0 to 0.5 s, so they land together. The shadow tween's completion calls
    /// OnSpawnComplete.
    /// </summary>
    public void Spawn()
    {
        Collider.enabled = false;

        Vector3 position = sprite.localPosition;
        sprite.localPosition += Vector3.up * spawnHeight;
        shadow.localScale = Vector3.zero;

        float delay = Random.Range(0, spawnRandomDelay);
        Go.to(sprite, spawnDuration, new GoTweenConfig().localPosition(position).setEaseType(GoEaseType.Linear).setDelay(delay));
        Go.to(shadow, spawnDuration, new GoTweenConfig().scale(1).setEaseType(GoEaseType.Linear).setDelay(delay).onComplete(OnSpawnComplete));
    }

    private void OnSpawnComplete(AbstractGoTween tween)
    {
        // In arcade levels above zero, the input event fires before the spawned event, and the
        // block at the end clears WaitingForInput so the player starts moving without waiting for
        // a direction.
        if (UserDetails.ARCADEMODE && UserDetails.ArcadeLevel > 0)
            if (OnPlayerReceivedInput != null)
                OnPlayerReceivedInput(this);



        Collider.enabled = true;

        ScreenShake.Shake(0.35f, 0.45f);
        if (UserDetails.AudioOn)
            AudioSource.PlayClipAtPoint(dropIntoStageAudio, Vector3.zero);

        LevelController.Instance.TouchTile(LevelPosition);

        if (OnPlayerSpawned != null)
            OnPlayerSpawned(this);

        if (UserDetails.ARCADEMODE && UserDetails.ArcadeLevel > 0)
        {
            WaitingForInput = false;
            UserDetails.PlayerMoved = true;
        }
    }

    /// <summary>
    /// A shield absorbs every kill except one caused by the timer running out. Listeners are told
    /// before Despawn destroys the object, so they still receive a live Player.
    /// </summary>
    public void Kill(bool killedByTime)
    {
        if (IsShielded && !killedByTime)
            return;

        if (OnPlayerKilled != null)
            OnPlayerKilled(this);

        if (UserDetails.AudioOn && onKillAudioClip)
            AudioSource.PlayClipAtPoint(onKillAudioClip, Vector3.zero);

        MusicManager musicManager = MusicManager.Instance;

        if (musicManager != null)
            musicManager.StopPowerUp();

        ScreenShake.Shake(0.85f, 0.35f);
        CanMove = false;
        Despawn();
    }

    /// <summary>
    /// inputDirection stays None until a key or swipe sets it, so the player keeps waiting. The
    /// first direction ends the wait, marks the player as moved and raises the input event.
    /// </summary>
    private void CheckForInput()
    {
        UpdateInput();

        WaitingForInput = inputDirection == eDirection.None;
        UserDetails.PlayerMoved = !WaitingForInput;

        if ((WaitingForInput == false) && (OnPlayerReceivedInput != null))
            OnPlayerReceivedInput(this);
    }

    /// <summary>
    /// Only the frame a key goes down counts, checked in the order north, east, south, west. The
    /// chosen direction persists after the key is released.
    /// </summary>
    private void UpdateInputKeyboard()
    {
        if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
            inputDirection = eDirection.North;
        else if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
            inputDirection = eDirection.East;
        else if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
            inputDirection = eDirection.South;
        else if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
            inputDirection = eDirection.West;
    }

    /// <summary>
    /// A press records the start point and zeroes the hold time, holding adds frame time, and any
    /// other frame resets it. A swipe is judged on release or once it has been held past 0.25 s, so
    /// a long drag can steer before the finger lifts.
    /// </summary>
    private void UpdateInput()
    {
        UpdateInputKeyboard();

        if (Input.GetMouseButtonDown(0))
        {
            initialInputPosition = Input.mousePosition;
            inputDuration = 0;
        }
        else if (Input.GetMouseButton(0))
            inputDuration += Time.deltaTime;
        else
            inputDuration = 0;

        if (Input.GetMouseButtonUp(0) || inputDuration > 0.25f)
        {
            Vector2 finalInputPosition = Input.mousePosition;
            Vector2 inputDelta = finalInputPosition - initialInputPosition;
            // A swipe that is too short keeps its start point, so a slow drag keeps growing from
            // the same origin until it is long enough.
            if (inputDelta.sqrMagnitude < inputMinLength * inputMinLength)
            {
                return;
            }

            // Once a swipe is accepted, timing and origin restart from here, so one held drag can
            // produce several turns.
            inputDuration = 0;
            initialInputPosition = finalInputPosition;

            // The angle from screen-up runs from 0 to 180 degrees, and the sign of x picks the
            // side. A delta of (-50, 80) has negative x and an angle of about 32, giving West.
            // (50, 80) gives North, (50, -80) gives East and (-50, -80) gives South.
            float angle = Vector2.Angle(Vector2.up, inputDelta);

            if (inputDelta.x < 0)
                inputDirection = (angle < 90) ? eDirection.West : eDirection.South;
            else
                inputDirection = (angle < 90) ? eDirection.North : eDirection.East;
        }
    }

    /// <summary>
    /// A turn is tried only when the input differs from the facing. The new path is taken only if
    /// it has more than one entry and its first tile is not behind the player along the current
    /// facing, or lies within turnTolerance. Otherwise the player keeps going, and because
    /// inputDirection is kept, the turn is retried next frame.
    /// </summary>
    private void UpdateMovement()
    {
        LevelController level = LevelController.Instance;
        if (level == null || level.CurrentLevel == null)
            return;

        if (FacingDirection != inputDirection)
        {
            int[] nextPath = Pathfinding.Instance.PathInDirection(LevelPosition, inputDirection);
            if (nextPath.Length > 1)
            {
                // Dont turn unless we are facing the tiles direction or close enough to it
                Vector3 deltaPosition = level.GetLevelPosition(nextPath[0]) - transform.localPosition;
                bool playerIsClose = deltaPosition.sqrMagnitude <= turnTolerance * turnTolerance;
                if (Vector3.Dot(deltaPosition, Pathfinding.DirectionVector(FacingDirection)) >= 0f || playerIsClose)
                {
                    path = nextPath;
                    pathIndex = 0;
                    forceRefreshPath = false;
                    // When the player is already past the first tile, which turnTolerance can
                    // allow, the second tile is targeted directly instead of stepping back.
                    deltaPosition = level.GetLevelPosition(path[1]) - transform.localPosition;
                    if (Vector3.Dot(deltaPosition, Pathfinding.DirectionVector(FacingDirection)) < 0f)
                        pathIndex = 1;

                    movingDirection = inputDirection;
                }
            }
        }

        // After a tile change the path is rebuilt along the facing; with more than one entry the
        // first is skipped and the second becomes the target.
        if (forceRefreshPath)
        {
            forceRefreshPath = false;
            path = Pathfinding.Instance.PathInDirection(LevelPosition, FacingDirection);
            pathIndex = path.Length > 1 ? 1 : 0;
        }

        // Frame movement is speed times frame time, scaled by speedBoostScaler under Speed. The
        // loop spends it across whole tile segments. At speed 3.625 and 0.02 s per frame, 0.0725
        // is available; with 0.05 left to the next tile, the player reaches it, takes that step's
        // direction and carries 0.0225 into the next segment.
        if (pathIndex < path.Length)
        {
            float movement = movementSpeed * Time.deltaTime;
            Vector3 fromPosition = transform.localPosition;
            Vector3 nextPosition = level.GetLevelPosition(path[pathIndex]);
            // The 0.001 floor keeps the Lerp fraction below from dividing by zero when the player
            // already sits on its target.
            float distance = Mathf.Max(0.001f, Vector3.Distance(fromPosition, nextPosition));
            if (powerupType == Powerup.ePowerupType.Speed)
                movement *= speedBoostScaler;

            while (distance <= movement)
            {
                movement -= distance;
                fromPosition = nextPosition;
                pathIndex++;

                if (pathIndex < path.Length)
                {
                    nextPosition = level.GetLevelPosition(path[pathIndex]);
                    distance = Vector3.Distance(fromPosition, nextPosition);
                    movingDirection = Pathfinding.Instance.Direction(LevelPosition, path[pathIndex]);
                }
                else
                {
                    // At the end of the path the leftover movement is dropped, so the Lerp below
                    // puts the player exactly on the last tile.
                    movement = 0f;
                    break;
                }
            }

            // The loop exits with distance above movement, so the fraction stays below 1 and the
            // player stops short of the next tile.
            transform.localPosition = Vector3.Lerp(fromPosition, nextPosition, movement / distance);
        }

        // LevelPosition follows the actual position, and TouchTile runs only when it changes, once
        // for each tile entered.
        int nextLevelPosition = level.GetPosition(transform.localPosition);
        if (LevelPosition != nextLevelPosition)
        {
            LevelPosition = nextLevelPosition;
            level.TouchTile(LevelPosition);
        }
    }

    /// <summary>
    /// Clears directions and path, so the player stands still after the jump until new input
    /// arrives.
    /// </summary>
    void OnTeleportJumpEnd()
    {
        this.gameObject.SetActive(true);
        inputDirection = eDirection.None;
        movingDirection = eDirection.None;
        path = new int[0];
    }

    /// <summary>
    /// After 0.05 s the player is hidden, placed on the target tile and given its LevelPosition. At
    /// 0.5 s OnTeleportJumpEnd reactivates it, and Update does not run while the object is
    /// inactive.
    /// </summary>
    public void OnTeleportJumpBegin(int tilePosition)
    {
        Timer.In(0.05f, () =>
        {
            this.gameObject.SetActive(false);
            this.transform.localPosition = LevelController.Instance.GetLevelPosition(tilePosition);
            this.LevelPosition = tilePosition;

            MusicManager musicManager = MusicManager.Instance;

            if (musicManager != null)
                musicManager.PlayTeleport();

        }, _teleportHandle);

        Timer.In(0.5f, OnTeleportJumpEnd, _teleportEndHandle);
    }

    /// <summary>
    /// Zeroing the timer also ends the Rage pulse, because ScaleUpPlayer and ScaleDownPlayer only
    /// start another step while it is positive. The running pulse tween is destroyed and the player
    /// eases back to defaultScale.
    /// </summary>
    public void ResetPowerup()
    {
        powerupType = Powerup.ePowerupType.None;
        powerupTimer = 0f;
        if (rageScaleTween != null)
        {
            rageScaleTween.destroy();
            Go.to(transform, rageScaleTime, new GoTweenConfig().scale(defaultScale).setEaseType(GoEaseType.Linear));
        }

        if (powerup)
            powerup.gameObject.SetActive(false);

        if (powerupEffect)
        {
            Destroy(powerupEffect);
            powerupEffect = null;
        }
    }

    void OnRoundBegin()
    {
        CanMove = true;
    }

    /// <summary>
    /// Stops movement and input waiting and removes any powerup, so nothing carries into the next
    /// round.
    /// </summary>
    void OnRoundEnd()
    {
        CanMove = false;
        WaitingForInput = false;

        // Reset powerup
        ResetPowerup();
        UserDetails.PlayerMoved = false;
    }

    /// <summary>
    /// A tile going out under the player kills it unless it is shielded. Any other tile change only
    /// forces a path rebuild, since the route ahead may have changed.
    /// </summary>
    void OnMovableTileStateChange(LevelMovableTile tile)
    {
        if (tile.LevelPosition == LevelPosition && tile.IsOut)
        {
            // You died!!
            Kill(false);
        }
        else
            forceRefreshPath = true;
    }

    GoTween rageScaleTween;

    /// <summary>
    /// ScaleUpPlayer and ScaleDownPlayer start each other on completion, each step taking
    /// rageScaleTime (0.333 s), until the powerup timer runs out.
    /// </summary>
    void ScaleUpPlayer(AbstractGoTween tween)
    {
        if (powerupTimer > 0f)
            rageScaleTween = Go.to(transform, rageScaleTime, new GoTweenConfig().scale(rageMaxSizeScalar).setEaseType(GoEaseType.Linear).onComplete(ScaleDownPlayer));
    }

    void ScaleDownPlayer(AbstractGoTween tween)
    {
        if (powerupTimer > 0f)
            rageScaleTween = Go.to(transform, rageScaleTime, new GoTweenConfig().scale(rageMinSizeScalar).setEaseType(GoEaseType.Linear).onComplete(ScaleUpPlayer));
    }

    /// <summary>
    /// None is ignored. ResetPowerup runs first so only one powerup is active at a time, then the
    /// icon, type and duration are set. The effect is loaded by enum name, for example
    /// PowerupEffects/Rage, and parented to the player if that resource exists.
    /// </summary>
    void OnPowerupCollected(Powerup powerup)
    {
        if (powerup.PowerupType == Powerup.ePowerupType.None)
            return;

        ResetPowerup();

        // Apply the new powerup on the player
        if (this.powerup)
        {
            Powerup.SetPowerupSprite(this.powerup, powerup.PowerupType);
            this.powerup.gameObject.SetActive(true);
        }
        powerupType = powerup.PowerupType;
        powerupTimer = Powerup.GetPowerupDuration(powerup.PowerupType);

        if (powerupType == Powerup.ePowerupType.Rage)
            ScaleUpPlayer(null);

        if (powerupEffect)
        {
            Destroy(powerupEffect);
            powerupEffect = null;
        }

        var effect = Resources.Load<ParticleSystem>("PowerupEffects/" + powerup.PowerupType);
        if (effect)
        {
            powerupEffect = Instantiate(effect, transform, true).gameObject;
            powerupEffect.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Grants a shield directly, with the same reset and icon as collecting one, plus the
    /// OnShieldApplied event; no particle effect is loaded.
    /// </summary>
    public void ApplyShieldPowerUp()
    {
        ResetPowerup();

        if (OnShieldApplied != null)
        {
            OnShieldApplied();
        }

        // Apply the Shield on the player
        if (this.powerup)
        {
            Powerup.SetPowerupSprite(this.powerup, Powerup.ePowerupType.Shield);
            this.powerup.gameObject.SetActive(true);
        }
        powerupType = Powerup.ePowerupType.Shield;
        powerupTimer = Powerup.GetPowerupDuration(Powerup.ePowerupType.Shield);
    }

    /// <summary>
    /// Without a GameManager the player can move at once; otherwise it waits for OnRoundBegin.
    /// Scales and multipliers come from RemoteSettings, which falls back to the defaults shown.
    /// </summary>
    void Awake()
    {
        CanMove = GameManager.Instance == null;
        inputDirection = movingDirection = eDirection.None;

        GameManager.OnRoundBegin += OnRoundBegin;
        GameManager.OnRoundEnd += OnRoundEnd;
        LevelMovableTile.OnMovableTileStateChange += OnMovableTileStateChange;
        Powerup.OnPowerupCollected += OnPowerupCollected;

        defaultScale = RemoteSettings.GetFloat("PlayerScale", 1.25f);
        rageMaxSizeScalar = RemoteSettings.GetFloat("RagePowerupMaxScale", 1.5f);
        rageMinSizeScalar = RemoteSettings.GetFloat("RagePowerupMinScale", 1.5f);
        speedBoostScaler = RemoteSettings.GetFloat("SpeedPowerupMultiplier", 1.5f);
        transform.localScale = Vector3.one * defaultScale;

        CalculateMovementSpeed();
    }

    /// <summary>
    /// Tweens on sprite, shadow and transform are killed so callbacks such as OnSpawnComplete never
    /// reach a destroyed player. The static events are unsubscribed because they would otherwise
    /// keep this instance referenced.
    /// </summary>
    void OnDestroy()
    {
        Go.killAllTweensWithTarget(sprite);
        Go.killAllTweensWithTarget(shadow);
        Go.killAllTweensWithTarget(transform);
        _teleportHandle.Cancel();
        _teleportEndHandle.Cancel();
        GameManager.OnRoundBegin -= OnRoundBegin;
        GameManager.OnRoundEnd -= OnRoundEnd;
        LevelMovableTile.OnMovableTileStateChange -= OnMovableTileStateChange;
        Powerup.OnPowerupCollected -= OnPowerupCollected;
    }

    /// <summary>
    /// The increment count uses integer division. In arcade mode at level 25 with an increment
    /// every 10 levels, 25 / 10 = 2 increments are added. In quest mode the level index is made
    /// 1-based first, so index 39 gives 40 / 20 = 2. The result is then scaled by the current
    /// character's multiplier.
    /// </summary>
    private void CalculateMovementSpeed()
    {
        if (UserDetails.ARCADEMODE)
        {
            movementSpeed = RemoteSettings.GetFloat("PlayerArcadeSpeed", 3.625f);
            float perIncrement = RemoteSettings.GetFloat("PlayerArcadeSpeedIncrement", 0f);
            int incrementSpeedsScale = UserDetails.ArcadeLevel / RemoteSettings.GetInt("PlayerArcadeSpeedIncrementEvery", 10);
            movementSpeed += perIncrement * incrementSpeedsScale;
        }
        else
        {
            movementSpeed = RemoteSettings.GetFloat("PlayerQuestSpeed", 3.4f);
            float perIncrement = RemoteSettings.GetFloat("PlayerQuestSpeedIncrement", 0f);
            int currLevel = GameManager.Instance == null ? 0 : (GameManager.Instance.CurrentLevel + 1);
            int incrementSpeedsScale = currLevel / RemoteSettings.GetInt("PlayerQuestSpeedIncrementEvery", 20);
            movementSpeed += perIncrement * incrementSpeedsScale;
        }

        movementSpeed *= CharacterManager.GetCurrentSpeedMultiplier();
    }

    /// <summary>
    /// The powerup countdown runs before the menu checks, so it keeps going while the game is
    /// paused or out of the active in-game state.
    /// </summary>
    void Update()
    {
        if (powerupType != Powerup.ePowerupType.None)
        {
            powerupTimer -= Time.deltaTime;
            if (powerupTimer < 0f)
            {
                ResetPowerup();
            }
        }

        if (MenuManager.Instance != null)
        {
            if (MenuManager.Instance.MenuState != MenuManager.State.InGame_Active)
                return;
            if (MenuManager.Instance.GamePaused)
                return;
        }

        if (WaitingForInput)
        {
            CheckForInput();
            return;
        }

        if (!CanMove)
            return;

        // Input is read every frame, so a direction given before a junction is held until
        // UpdateMovement can turn onto it.
        UpdateInput();
        UpdateMovement();
    }

    GameObject ILevelPosition.gameObject => gameObject;
}
