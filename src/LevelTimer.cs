/*
 * Counts down a level's time limit, drawing it as a number and as a fuse of sprite sections that
 * burns away in 48 equal notches. The countdown only runs once UserDetails.PlayerMoved is set, and
 * Reset, hooked to LevelController.OnLevelSpawning, reloads the limit from the game mode. In the
 * last five seconds the timer turns red, pulses and ticks; at zero it clears PlayerMoved,
 * deactivates itself and kills the player. Pausing tints it green and can end after a delay, and a
 * shield or revive restores normal colours.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelTimer : MonoBehaviour
{
    private const float AdditionalReviveTime    = 10.0f;
    private const float BonusModeLevelTime      = 15.0f;
    private const float DefaultLevelTime        = 30.0f;
    private const float WarningTime             =  5.0f;

    [SerializeField]
    private AudioSource AudioSrc;

    [SerializeField]
    private AudioClip CountdownClip;

    [SerializeField]
    private AudioClip FinalCountdownClip;

    [SerializeField]
    private tk2dTextMesh TimerDisplayText;

    [SerializeField]
    private Transform TimerDisplayTextTransform;

    [SerializeField]
    private List<tk2dSprite> FuseSections  = new List<tk2dSprite>();

    [SerializeField]
    private tk2dSprite Flame;

    private float lastNotchTime;

    private float notchTime;

    private int notchIndex;

    private bool paused;

    private bool pulsingTimer;

    private bool finalCountdownPlayed;

    /// <summary>
    /// Cleared on entering warning time and set again only by Stablise; read through IsStable.
    /// </summary>
    private bool stable = true;

    /// <summary>
    /// Handle for the scheduled auto-unpause so an early unpause can cancel it; null when none is
    /// pending.
    /// </summary>
    private Timer.Handle timerPaused;
    
    private static readonly Color  colorNormal    = new Color32(255, 255, 255, 255);
    private static readonly Color  colorPaused    = new Color32(140,  224,  72,  255);
    private static readonly Color  colorDanger    = new Color32(255,  45,  45,  255);

    public float GameTimer	{ get; private set; }

    public float MaxTimer   { get; private set; }

    /// <summary>
    /// A positive pauseDuration schedules UnpauseTimer; the default -1 leaves the timer paused
    /// until UnpauseTimer runs, e.g. via CancelTimerPowerup. The warning sound is paused only if it
    /// was playing in warning time, and the pulse is stopped.
    /// </summary>
    public void PauseTimer(float pauseDuration = -1.0f)
    {
        if (AudioSrc.isPlaying && InWarningTime())
        {
            AudioSrc.Pause();
        }

        paused = true;

        ResetScale();

        ChangeFuseColor(colorPaused);

        TimerDisplayText.color = colorPaused;

        if (pauseDuration > 0.0f)
        {
           timerPaused = new Timer.Handle();
           Timer.In(pauseDuration, UnpauseTimer, timerPaused);
        }
    }
    /// <summary>
    /// Resumes the warning sound only inside warning time and cancels any pending scheduled
    /// unpause, so it won't fire again after an early unpause.
    /// </summary>
    private void UnpauseTimer()
    {
        if (!AudioSrc.isPlaying && InWarningTime())
        {
            AudioSrc.UnPause();
        }

        if ( timerPaused != null )
        {
            timerPaused.Cancel();
        }

        paused = false;

        timerPaused = null;

        ChangeFuseColor(colorNormal);

        TimerDisplayText.color = colorNormal;
    }

    /// <summary>
    /// Adds time without a cap here; while running, Update clamps GameTimer back to MaxTimer on the
    /// next frame, so 28 + 5 with a 30 s limit ends near 30.
    /// </summary>
    public void Increase(float time)
    {
        GameTimer += time;
    }

    public bool IsStable()
    {
        return stable;
    }

    /// <summary>
    /// True at 5 seconds or less, including 0.
    /// </summary>
    public bool InWarningTime ()
    {
        return GameTimer <= WarningTime;
    }

 
    private void CancelTimerPowerup()
    {
        ChangeFuseColor(colorNormal);

        TimerDisplayText.color = colorNormal;

        UnpauseTimer();
    }

    /// <summary>
    /// Bonus levels get 15 s, otherwise the current level's Time, or 30 s when there is no level;
    /// MaxTimer takes the same value so the clamp and fuse scale to it.
    /// </summary>
    private void SetTimerByGameMode()
    {
        if ( GameManager.Instance != null && GameManager.Instance.IsBonusLevel)
        {
            GameTimer = BonusModeLevelTime;
        }
        else
        {
            LevelController levelController = LevelController.Instance;

            if( levelController != null && levelController.CurrentLevel != null )
            {
                GameTimer = levelController.CurrentLevel.Time;
            }
            else
            {
                GameTimer = DefaultLevelTime;
            }
        }

        MaxTimer = GameTimer;
    }

    /// <summary>
    /// Restores full time and a complete fuse; the fade-in only starts when the object is active in
    /// the hierarchy, since Unity can't start coroutines on inactive objects.
    /// </summary>
    public void Reset()
    {
        finalCountdownPlayed = false;

        pulsingTimer         = false;

        TimerDisplayText.color = colorNormal;

        SetTimerByGameMode();

        ResetFuseSections();

        ResetScale();

        if ( gameObject.activeInHierarchy )
        {
            StartCoroutine( FadeIn() );
        }
    }

    /// <summary>
    /// Raises alpha by 1.5 per unscaled second, about 0.67 s from transparent to opaque, unaffected
    /// by time scale.
    /// </summary>
    System.Collections.IEnumerator FadeIn()
    {
        Color color = colorNormal;
        color.a = 0f;

        while ( color.a < 1.0f )
        {
           yield return null;

           color.a = Mathf.Min(1.0f, color.a + 1.5f*Time.unscaledDeltaTime);

           ChangeFuseColor(color);

           Flame.color = color;
        }
    }

    // Use this for initialization
    private void Start () 
	{
        Player.OnShieldApplied          += CancelTimerPowerup;
        LevelController.OnLevelSpawning += Reset;

        lastNotchTime = MaxTimer;
        notchTime       = MaxTimer / 48.0f;

        // Reversed once so that index 0, where the flame starts, is the last section in the
        // serialized order.
        FuseSections.Reverse();

        Reset();
	}

    private void OnDestroy()
    {
        Player.OnShieldApplied          -= CancelTimerPowerup;
        LevelController.OnLevelSpawning -= Reset;
    }

	// Update is called once per frame
	private void Update ()
	{
        // Rounded to the nearest second, so 4.6 shows 5.
        TimerDisplayText.text  = Mathf.Round(GameTimer).ToString();

        // Before the player's first move the timer neither counts nor warns, and any warning sound
        // or pulse is cleared.
        if (!UserDetails.PlayerMoved)
        {
            if (AudioSrc.isPlaying)
            {
                AudioSrc.Stop();
            }

            TimerDisplayText.color = colorNormal;

            ResetScale();
        }
        else
        {
            if (!paused)
            {
                // Paused frames skip the subtraction but still run the notch and warning checks.
                GameTimer = Mathf.Clamp(GameTimer - Time.deltaTime, 0.0f, MaxTimer);
            }

            // At most one notch per frame, so a larger drop catches up over the following frames.
            // With 30 s a notch is 0.625 s, so the first falls at 29.375.
            if (GameTimer <= (lastNotchTime - notchTime))
            {
                MoveFuseDownANotch();
            }

            if (GameTimer <= 0.0f)
            {
                OnTimeRanOut();
            }
            else if (InWarningTime())
            {
                OnTimeRunningOut();
            }
        }
    }

    /// <summary>
    /// Deactivating stops Update, so the kill happens once when time runs out.
    /// </summary>
    private void OnTimeRanOut()
    {
        UserDetails.PlayerMoved = false;

        ResetScale();

        TimerDisplayText.text = "0";

        TimerDisplayText.color = colorNormal;

        gameObject.SetActive( false );

        Player player = LevelController.Instance.Player;

        if ( player )
        {
            player.Kill( true );
        }
    }

    /// <summary>
    /// Runs every warning frame but starts the pulse loop only once, guarded by pulsingTimer.
    /// </summary>
    private void OnTimeRunningOut()
    {
        stable = false;

        ChangeFuseColor(colorDanger);

        TimerDisplayText.color = colorDanger;

        if (!pulsingTimer)
        {
            PulseScale();
        }
    }

    /// <summary>
    /// Hides the burnt section and re-parents the flame to the next one at a fixed local offset;
    /// after the last section the flame stays under the hidden one and disappears with it.
    /// </summary>
    private void MoveFuseDownANotch()
    {
        lastNotchTime -= notchTime;

        FuseSections[notchIndex].gameObject.SetActive(false);

        ++notchIndex;

        if ( notchIndex < FuseSections.Count )
        {
            Flame.transform.parent        = FuseSections[notchIndex].transform;
            Flame.transform.localPosition = new Vector3(0.15f, 0.15f, -0.1f);
        }
    }

    private void ChangeFuseColor(Color color)
    {
        foreach (tk2dSprite tk2DSprite in FuseSections)
        {
            tk2DSprite.color = color;
        }
    }

    public void Stablise()
    {
        stable = true;

        AudioSrc.Stop();

        ResetScale();

        TimerDisplayText.color = colorNormal;

        ChangeFuseColor(colorNormal);

        Flame.color = (Color.white);
    }

    /// <summary>
    /// Starts an endless grow/shrink loop: ScaleDown and ScaleUp each schedule the other on
    /// completion, one cycle per second, until ResetScale kills the tweens.
    /// </summary>
    private void PulseScale()
    {
        pulsingTimer = true;

        Go.to( TimerDisplayTextTransform, .5f, 
            new GoTweenConfig().scale(new Vector3(1.5f, 1.5f, 1.5f), false).setEaseType( GoEaseType.QuadInOut )
                               .onComplete(ScaleDown));
    }

    public void ScaleUp(AbstractGoTween tween)
    {
        Go.to( TimerDisplayTextTransform, .5f, 
            new GoTweenConfig().scale(new Vector3(1.5f, 1.5f, 1.5f), false).setEaseType( GoEaseType.QuadInOut )
                               .onComplete(ScaleDown));
    }

    /// <summary>
    /// Plays the tick on each shrink, once a second while at least 1 s remains; below that the
    /// final clip plays once per countdown. Nothing plays when audio is off or the timer is paused.
    /// </summary>
    public void ScaleDown(AbstractGoTween tween)
    {
        Go.to( TimerDisplayTextTransform, .5f, 
            new GoTweenConfig().scale(Vector3.one, false).setEaseType( GoEaseType.QuadInOut ).onComplete(ScaleUp));

        if (!UserDetails.AudioOn || paused)
        {
            return;
        }

        AudioClip clip = null;

        if (GameTimer >= 1.0f)
        {
            clip = CountdownClip;
        }
        else if (!finalCountdownPlayed)
        {
            clip = FinalCountdownClip;

            finalCountdownPlayed = true;
        }

        if (clip != null)
        {
            AudioSrc.clip = clip;

            AudioSrc.Play();
        }
    }

    public void ResetScale()
    {
        pulsingTimer = false;

        Go.killAllTweensWithTarget( TimerDisplayTextTransform );

        TimerDisplayTextTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Clamped to 0..MaxTimer; the fuse isn't moved here and catches up one notch per frame in
    /// Update.
    /// </summary>
    public void ForceSetTime (int time)
    {
        ResetScale();

        TimerDisplayText.color = colorNormal;

        GameTimer = Mathf.Clamp(time, 0.0f, MaxTimer);

        TimerDisplayText.text = ((int)GameTimer).ToString();
    }

    /// <summary>
    /// Relights every section and returns the flame to the first; notch size is MaxTimer/48, so
    /// fuse progress tracks the current limit.
    /// </summary>
    private void ResetFuseSections()
    {
        foreach (tk2dSprite fuse in FuseSections)
        {
            fuse.gameObject.SetActive(true);

            fuse.color = colorNormal;
        }

        Flame.transform.parent          = FuseSections[0].transform;
        Flame.transform.localPosition   = new Vector3(0.15f, 0.15f, -0.1f);

        lastNotchTime                   = MaxTimer;
        notchTime                       = MaxTimer / 48.0f;

        notchIndex                      = 0;
    }

    /// <summary>
    /// Adds 10 s capped at MaxTimer (2 s left of 30 gives 12) and redraws a full fuse; since
    /// lastNotchTime returns to MaxTimer, Update then burns one notch per frame until the fuse
    /// matches the remaining time.
    /// </summary>
    public void OnPlayerRevives()
    {
        finalCountdownPlayed = false;

        GameTimer = Mathf.Min(GameTimer + AdditionalReviveTime, MaxTimer);

        ResetScale();
        ResetFuseSections();

        pulsingTimer           = false;

        TimerDisplayText.color = colorNormal;

        if ( gameObject.activeInHierarchy )
        {
            StartCoroutine( FadeIn() );
        }
    }
}
