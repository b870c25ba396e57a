/*
 * Defines a timed collectable powerup that counts down its lifetime once the player has moved. It
 * flashes with a colour cycle near the end and despawns when time runs out or the menu leaves
 * active play. Collecting it raises a static event and plays a sound for its type. Static helpers
 * map a type to the player's upgrade level, an effect duration, a colour and a sprite.
 */
using System;
using UnityEngine;

public class Powerup : Collectable
{
    public static event Action<Powerup> OnPowerupCollected;

    public enum ePowerupType
    {
        None,
        Score,
        Timer,
        Rage,
        Shield,
        Speed,
        Detonate,
    }

    [Header("Powerup")]
    [SerializeField] private ColourCycle colourcycle;

    /// <summary>
    /// Seconds left before despawn; set in Spawn and counted down in Update.
    /// </summary>
    private float timeRemaining;

    private ePowerupType _powerupType;

    public ePowerupType PowerupType
    {
        get { return _powerupType; }
        set
        {
            SetPowerupSprite(icon.GetComponent<tk2dSprite>(), _powerupType = value);
        }
    }

    [Header("Powerup Sounds")]
    [SerializeField] private AudioClip collectScorePowerUpClip;
    [SerializeField] private AudioClip collectTimerPowerUpClip;
    [SerializeField] private AudioClip collectRagePowerUpClip;
    [SerializeField] private AudioClip collectSpeedPowerUpClip;
    [SerializeField] private AudioClip collectDetonatePowerUpClip;
    [SerializeField] private AudioClip shieldPowerUpClip;

    /// <summary>
    /// Highest upgrade level; dividing a level by it gives the duration interpolation factor.
    /// </summary>
    public const int powerupMaxLevel = 5;

    private void Update()
    {
        // Moving to the continue or round-end screen removes the powerup whatever its timer shows.
        if (MenuManager.Instance != null)
        {
            MenuManager.State menuState = MenuManager.Instance.MenuState;
            if (menuState == MenuManager.State.InGame_Continue ||
                    menuState == MenuManager.State.InGame_RoundEnd)
            {
                Despawn();
            }
        }
        // The lifetime does not run until the player has moved.
        if (!UserDetails.PlayerMoved)
        {
            return;
        }
        if (timeRemaining > 0)
        {
            timeRemaining -= Time.deltaTime;
                // The colour cycle runs only in the last two seconds: with a 5 second lifetime it
                // starts after 3 seconds of countdown.
                colourcycle.enabled = (timeRemaining > 2) ? false : true;
        }
        else
        {
            Despawn();
        }
    }

    public override void Spawn()
    {
        base.Spawn();
        // Each spawn restarts the lifetime from the remote setting, which defaults to 5 seconds.
        timeRemaining = RemoteSettings.GetFloat("PowerupLifetime", 5);
    }

    protected override void OnCollected()
    {
        if (OnPowerupCollected != null)
        {
            OnPowerupCollected(this);
        }

        MusicManager musicManager = MusicManager.Instance;
        if (musicManager != null)
        {
            // Types without a case here, such as Detonate and None, play no sound.
            switch (PowerupType)
            {
            case ePowerupType.Score:
                    musicManager.PlayPowerUp(collectScorePowerUpClip);
                break; 
            
            case ePowerupType.Timer:
                    musicManager.PlayPowerUp(collectTimerPowerUpClip);
                break; 
            
            case ePowerupType.Rage:
                    musicManager.PlayPowerUp(collectRagePowerUpClip);
                break; 
            
            case ePowerupType.Speed:
                    musicManager.PlayPowerUp(collectSpeedPowerUpClip);
                break;

            case ePowerupType.Shield:
                musicManager.PlayPowerUp(shieldPowerUpClip);
                break;
            }
        }
        base.OnCollected();
    }

    /// <summary>
    /// Detonate has a fixed level of 1; unknown types log an error and return -1, which
    /// GetPowerupDuration turns into a duration of 0.
    /// </summary>
    public static int GetPowerupLevel(ePowerupType powerupType)
    {
        switch (powerupType)
        {
            case ePowerupType.Score:
                return UserDetails.playerdetails.PowerupScoreLevel;

            case ePowerupType.Timer:
                return UserDetails.playerdetails.PowerupTimerLevel;

            case ePowerupType.Rage:
                return UserDetails.playerdetails.PowerupRageLevel;

            case ePowerupType.Speed:
                return UserDetails.playerdetails.PowerupSpeedLevel;

            case ePowerupType.Shield:
                return UserDetails.playerdetails.PowerupShieldLevel;

            case ePowerupType.Detonate:
                return 1;

            default:
                Debug.LogErrorFormat("Invalid ePowerupType: {0}", powerupType);
                return -1;
        }
    }

    public static float GetPowerupDuration(ePowerupType powerupType)
    {
        int powerupLevel = GetPowerupLevel(powerupType);
        if (powerupLevel < 0)
        {
            return 0;
        }

        float min = RemoteSettings.GetFloat("PowerupMinTime", 4f);
        float max = RemoteSettings.GetFloat("PowerupMaxTime", 6.5f);
        // Interpolates between the min and max times by level over powerupMaxLevel: with the
        // defaults, level 2 gives 4 + 0.4 × 2.5 = 5 seconds, and since Mathf.Lerp clamps the
        // factor, levels above 5 still give the max.
        return Mathf.Lerp(min, max, (float)powerupLevel / powerupMaxLevel);
    }

    /// <summary>
    /// The Color32 values convert to Color on return; Detonate has no case and falls through to
    /// grey with an error.
    /// </summary>
    public static Color GetPowerupColor(ePowerupType powerupType)
    {
        switch (powerupType)
        {
            case ePowerupType.Score:
                return new Color32(170, 74, 251, 255);

            case ePowerupType.Timer:
                return new Color32(106, 255, 53, 255);

            case ePowerupType.Rage:
                return new Color32(255, 80, 52, 255);

            case ePowerupType.Shield:
                return new Color32(71, 189, 250, 255);

            case ePowerupType.Speed:
                return new Color32(53, 255, 175, 255);

            default:
                Debug.LogErrorFormat("Invalid ePowerupType: {0}", powerupType);
                return Color.grey;
        }
    }

    /// <summary>
    /// Takes the base sprite type so any tk2d sprite can show the icon; Detonate and None log an
    /// error and leave the sprite unchanged.
    /// </summary>
    public static void SetPowerupSprite(tk2dBaseSprite sprite, ePowerupType powerupType)
    {
        switch (powerupType)
        {
        case ePowerupType.Score:
                sprite.SetSprite("powerup_score");
            break;

        case ePowerupType.Timer:
                sprite.SetSprite("powerup_timer");
            break;

        case ePowerupType.Rage:
                sprite.SetSprite("powerup_rage");
            break;

            case ePowerupType.Shield:
                sprite.SetSprite("Shield");
                break;

            case ePowerupType.Speed:
                sprite.SetSprite("powerup_speed");
            break;

        default:
                Debug.LogErrorFormat("Invalid ePowerupType: {0}", powerupType);
                return;
        }
    }
}
