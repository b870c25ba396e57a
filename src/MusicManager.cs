/*
 * Keeps one persistent audio controller that drives background music from menu state and player
 * spawns, and plays one-shot effects on fixed sources only while sound is enabled in UserDetails.
 * Menu state changes and UpdateAudioSettings start fade coroutines on MusicSource and store them
 * in musicCoroutine. A later fade-in waits for the stored coroutine, and a fade-out stops it.
 * Effect sources collected by GetSFXSources are enabled or disabled together on settings changes
 * and application pause. The high-score jingle fires once until AlreadyReachedHighScore is
 * cleared, and it also pulses the score panel and text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles music and sound effects throughout the game.
/// </summary>
public class MusicManager : MonoBehaviour
{
    // Singleton.
	private static MusicManager _instance;    
    /// <summary>
    /// Returns the cached instance or searches the scene for one. It can be null if no MusicManager
    /// exists. A destroyed instance compares equal to null under Unity's overloaded operator, so a
    /// fresh search runs.
    /// </summary>
    public static MusicManager Instance
    {
        get
        {
            if (_instance != null) return _instance;
            
            _instance = FindObjectOfType<MusicManager>();
            
            return _instance;
        }
    }
    
	/// <summary>
	/// Music playback and both music fades act on this source. GetSFXSources also leaves it out of
	/// the effect list.
	/// </summary>
	public AudioSource MusicSource;

	[Header("Sources")]
	public AudioSource MusicSrc;
	public AudioSource SecondarySrc;
	public AudioSource ThirdSrc;
	public AudioSource UISrc;

    /// <summary>
    /// Values index UIClips in PlayUISound. Count is rejected there unless UIClips has more entries
    /// than the named sounds.
    /// </summary>
    public enum eUISound
    {
        Positive,
        Negative,
        Count
    }
    
	[Header("Clips")]
	public AudioClip MenuMusic;
	public AudioClip GameMusic;
	public AudioClip ScreamClip;
	public AudioClip LevelSuccessClip;
	public AudioClip LevelFailClip;
	public AudioClip HighScoreJingle;
	public AudioClip MatchClip;
	public AudioClip DetonateClip;
	public AudioClip TeleportClip;
	public AudioClip PaintTileClip;
	public AudioClip FreeGatchaClip;
    [HideInInspector]
    public AudioClip[] UIClips;
    public AudioClip EnemyExplosion;

	[Header("Other")]
    
    public bool AlreadyReachedHighScore;
    
	public ScorePulse ScorePanel;
	public ColourCycle ScoreText;
	public ColourCycle ScoreSubText;
    public AudioSource powerUpSource;

    /// <summary>
    /// Holds the last fade started from a menu state, a spawn or a settings change. FadeInMusic
    /// waits for it, and FadeOutMusic stops it.
    /// </summary>
    public Coroutine musicCoroutine;

    /// <summary>
    /// Filled by GetSFXSources. Entries may be destroyed later, so every loop over the list checks
    /// each source before using it.
    /// </summary>
    public List<AudioSource> SFXSources = new List<AudioSource>();
    
	/// <summary>
	/// Target for fade-ins and unpause. At one unit per real second, a fade-in from zero reaches
	/// 0.2 in about 0.2 seconds.
	/// </summary>
	public float musicVolume = 0.2f;
    
	void Awake()
	{
        // A second copy destroys its own GameObject, so only the first instance found persists.
        // The early return stops the copy from subscribing to events.
        if (Instance != this)
        {
            Destroy (this.gameObject);
            return;
        }
		
        // Detaching is required because DontDestroyOnLoad applies only to root objects.
        transform.parent = null;
		DontDestroyOnLoad(gameObject);
        
		MenuManager.OnMenuStateChanged += OnMenuStateChanged;
		// Applies the current state at once, since the event reports only later changes.
		OnMenuStateChanged(MenuManager.Instance.MenuState);
        
		Player.OnPlayerSpawned += OnPlayerSpawned;
        
        UpdateAudioSettings();
	}
    
	/// <summary>
	/// Pausing disables the effect sources and zeroes the music volume. Resuming restores what the
	/// settings allow.
	/// </summary>
	void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			PauseAllAudio ();
		}
		else
		{
			UnpauseAllAudio ();
		}
	}

    /// <summary>
    /// Menu-type states fade toward MenuMusic. In-game states only fade out a track that is not
    /// GameMusic, because GameMusic starts from OnPlayerSpawned. Round end always fades out.
    /// </summary>
    void OnMenuStateChanged(MenuManager.State state)
    {
        switch(state)
        {
        case MenuManager.State.Menu_Main:
        case MenuManager.State.InGame_Continue:
            case MenuManager.State.Tutorial:
			case MenuManager.State.LevelComplete:
				// No fade-out runs when MenuMusic is already the clip. Otherwise the fade-out is
				// stored, and the fade-in started next waits for it before switching clips.
				if (MusicSource.clip != MenuMusic)
				{ 
					musicCoroutine = StartCoroutine(FadeOutMusic()); 
				}
                // In arcade mode no menu music is faded in.
                if (!UserDetails.ARCADEMODE)
                {
					musicCoroutine = StartCoroutine(FadeInMusic(MenuMusic));
				}
    	        break;
        case MenuManager.State.InGame_Active:
        case MenuManager.State.PreGame_Display:
            if (MusicSource.clip != GameMusic)
            { 
                musicCoroutine = StartCoroutine(FadeOutMusic()); 
            }
            break;
        case MenuManager.State.InGame_RoundEnd:
            musicCoroutine = StartCoroutine(FadeOutMusic());
            break;
        }
    }
    
    void OnPlayerSpawned(Player player)
    {
        // Overwrites musicCoroutine, so a pending fade-out from a state change finishes before
        // GameMusic is set and played.
        musicCoroutine = StartCoroutine(FadeInMusic(GameMusic));
    }
    
    public void FadeOut()
    {
        // The fade is not stored in musicCoroutine, so a later fade-in does not wait for it.
        StartCoroutine(FadeOutMusic());
    }
    
    public void FadeIn()
    {
        // Fades the current clip back in without changing it.
        StartCoroutine(FadeInMusic(MusicSource.clip));
    }
    
    /// <summary>
    /// Stops the previous stored fade first. Volume then drops 0.25 per real second, so from 0.2 it
    /// reaches zero in about 0.8 seconds even while Time.timeScale is zero.
    /// </summary>
    IEnumerator FadeOutMusic()
    {
        if (musicCoroutine != null)
        {
            StopCoroutine(musicCoroutine);
        }
        
        while(MusicSource.volume > 0)
        {
            MusicSource.volume -= Time.unscaledDeltaTime * 0.25f;
            yield return new WaitForEndOfFrame();
        }
        
        // Clamping to zero undoes the overshoot of the last step before the source is stopped.
        MusicSource.volume = 0;
		MusicSource.Stop ();
        yield break;
    }
    
    IEnumerator FadeInMusic(AudioClip clip)
    {
        if (musicCoroutine != null)
        {
            // Yielding a Coroutine waits until it finishes, so a fade-out in progress completes
            // before the clip is swapped.
            yield return musicCoroutine;
        }
            
        if (MusicSource.clip != clip)
        {
            MusicSource.clip = clip;
        }
        
        // With music off the clip is still assigned, so a later FadeIn plays the right track.
        if (!UserDetails.MusicOn)
        {
            yield break;
        }
            
        if (!MusicSource.isPlaying)
        {
            MusicSource.Play();
	    }
        // Volume rises one unit per real second. The final step is clamped to musicVolume below.
        while(MusicSource.volume < musicVolume)
        {
            MusicSource.volume += Time.unscaledDeltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        MusicSource.volume = musicVolume;

        yield break;
    }
    
    /// <summary>
    /// Disables the effect sources instead of pausing them. Music volume is zeroed without stopping
    /// playback, so UnpauseAllAudio can restore it.
    /// </summary>
    public void PauseAllAudio()
    {
        foreach(AudioSource source in SFXSources)
        {
            if(source)
            {
                source.enabled = false;
            }
        }
		MusicSource.volume = 0;
    }
    
    /// <summary>
    /// Restores only what the settings allow. Music returns to musicVolume at once, without a fade.
    /// </summary>
    public void UnpauseAllAudio()
    {
        if (UserDetails.AudioOn)
        {
            foreach (AudioSource source in SFXSources)
            {
                if (source)
                {
                    source.enabled = true;
                }
            }
        }
        
        if (UserDetails.MusicOn)
        {
            MusicSource.volume = musicVolume;
        }
    }
    
    /// <summary>
    /// With music on, the current menu-state transition is replayed; with music off, the music
    /// fades out. Effect sources follow AudioOn. powerUpSource is stopped whenever the player has
    /// not moved yet.
    /// </summary>
    public void UpdateAudioSettings()
    {
        if(UserDetails.MusicOn)
        {
            OnMenuStateChanged(MenuManager.Instance.MenuState);
        }
        else
        {
            musicCoroutine = StartCoroutine(FadeOutMusic());
        }
        
        if(UserDetails.AudioOn)
        {
            foreach(AudioSource source in SFXSources)
            {
                if(source)
                {
                    source.enabled = true;
                }
            }
        }
        else
        {
            foreach(AudioSource source in SFXSources)
            {
                if(source)
                {
                    source.enabled = false;
                }
            }
        }
        if (!UserDetails.PlayerMoved)
        {
            powerUpSource.Stop();
        }
    }

    /// <summary>
    /// Rebuilds the list from every active AudioSource except MusicSource. Sources created later
    /// are missed until this runs again.
    /// </summary>
    public void GetSFXSources()
    {
        SFXSources.Clear();
        AudioSource[] sources = FindObjectsOfType<AudioSource>();
        foreach(AudioSource source in sources)
        {
            if(source != MusicSource)
            {
                SFXSources.Add(source);
            }
        }
    }
    
	/// <summary>
	/// Each one-shot effect checks AudioOn on every call, so muting applies to the next play.
	/// </summary>
	public void PlayTeleport()
	{
		if(UserDetails.AudioOn)
		{
			SecondarySrc.PlayOneShot(TeleportClip);
		}
	}

    public void PlayFailure()
    {
        if(UserDetails.AudioOn)
        {
            SecondarySrc.PlayOneShot(LevelFailClip);
        }
    }

    public void PlayVictory()
    {
        if(UserDetails.AudioOn)
        {
            SecondarySrc.PlayOneShot(LevelSuccessClip);
        }
    }

    public void PlayScream()
    {
        if(UserDetails.AudioOn)
        {
            SecondarySrc.PlayOneShot(ScreamClip);
        }
    }

    public void PlayMatchLit()
    {
        if(UserDetails.AudioOn)
        {
            SecondarySrc.PlayOneShot(MatchClip);
        }
    }

    public void PlayEnemyExplosion()
    {
        if(UserDetails.AudioOn)
        {
            ThirdSrc.PlayOneShot(EnemyExplosion);
        }
    }

    /// <summary>
    /// The flag is set before the audio check, so muted players also get no repeat. The score
    /// visuals run even with audio off.
    /// </summary>
    public void PlayHighscoresJingle()
    {
        if(AlreadyReachedHighScore)
        {
            return;
        }
        AlreadyReachedHighScore = true;
        
        if(UserDetails.AudioOn)
        {
            SecondarySrc.PlayOneShot(HighScoreJingle);
        }
        if(ScorePanel)
        {
            ScorePanel.PulseScale(true);
        }
        if(ScoreText)
        {
            ScoreText.ResetCycleForTime(2f);
        }
        if(ScoreSubText)
        {
            ScoreSubText.ResetCycleForTime(2f);
        }
    }

    /// <summary>
    /// Plays the same clip as the jingle, but without the once-only flag or the score visuals.
    /// </summary>
    public void PlayYaySound()
    {
        if(UserDetails.AudioOn)
        {
            SecondarySrc.PlayOneShot(HighScoreJingle);
        }
    }
    
    public void PlayPowerUp(AudioClip clip)
    {
        if(UserDetails.AudioOn)
        {
            powerUpSource.PlayOneShot(clip);
        }
    }

    public void StopPowerUp()
    {
        powerUpSource.Stop();
    }

    public void PlayPaintTile()
    {
        if(UserDetails.AudioOn)
        {
            SecondarySrc.PlayOneShot(PaintTileClip);
        }
    }

    public void PlayFreeGatcha()
    {
        if(UserDetails.AudioOn)
        {
            SecondarySrc.PlayOneShot(FreeGatchaClip);
        }
    }

    public void FadeMusicInOut(float outTime, float delay, float inTime)
    {
        StartCoroutine(FadeInOut(outTime, delay, inTime));
    }

    /// <summary>
    /// Checks AudioOn, not MusicOn. Volume goes linearly from musicVolume to zero over outTime,
    /// waits delay in scaled time, then rises back over inTime. For example, with outTime 0.5,
    /// volume is 0.1 after 0.25 seconds.
    /// </summary>
    IEnumerator FadeInOut(float outTime, float delay, float inTime)
    {
        if (!UserDetails.AudioOn)
        {
            yield break;
        }
        float time = 0;
        while(time < outTime)
        {
            time += Time.unscaledDeltaTime;
            // Clamping lands the last step exactly on zero. An outTime of zero skips the loop
            // entirely.
            float t = Mathf.Clamp01(time / outTime);
            MusicSrc.volume = Mathf.Lerp(musicVolume, 0, t);
            yield return null;
        }
        yield return new WaitForSeconds(delay);
        time = 0;
        while (time < inTime)
        {
            time += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(time / inTime);
            MusicSrc.volume = Mathf.Lerp(0, musicVolume, t);
            yield return null;
        }
    }

    public void PlayUISound(eUISound sound)
    {
        if (UserDetails.AudioOn)
        {
            // The enum cast gives the array index. For example, Negative is 1, which needs at
            // least two clips.
            int index = (int)sound;

            if (index >= 0 && index < UIClips.Length)
            {
                UISrc.PlayOneShot(UIClips[index]);
            }
            else
            {
                Debug.LogErrorFormat("AudioManager.PlayUISound: Invalid sound specified {0}", sound);
            }
        }
    }

    public void PlayUISound(AudioClip clip)
    {
        if (UserDetails.AudioOn && clip != null)
        {
            UISrc.PlayOneShot(clip);
        }
    }
}
