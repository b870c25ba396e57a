/*
 * Toggles either music or sound effects, depending on isMusicControl, and keeps the button sprite
 * matched to the matching UserDetails flag. Every frame it also pauses or unpauses the
 * MusicManager audio source to follow MusicOn. When HideRenderers is set, it shows the listed
 * renderers and colliders only while the game is paused.
 */
using UnityEngine;

public class ToggleMuteButton : MonoBehaviour
{
    public bool isMusicControl;
    public string unMutedSprite;
    public string mutedSprite;
    public tk2dSprite buttonSprite;
    public AudioSource MusicSource;
    public MenuManager Manager;
    public bool HideRenderers;
    public Renderer[] Renderers = new Renderer[0];
    public Collider[] Colliders = new Collider[0];

    void Start()
    {
        UpdateMuteGraphic();

    }

    void Update()
    {
        UpdateMuteGraphic();

        // Looked up by name on every frame, replacing any assigned MusicSource; an object named
        // MusicManager with an AudioSource must exist.
        MusicSource = GameObject.Find("MusicManager").GetComponent<AudioSource>();

        if(UserDetails.MusicOn)
        {
            MusicSource.UnPause();
        }
        else
        {
            MusicSource.Pause();

        }

        // Colliders follow the renderers, so hidden controls cannot be tapped while the game runs.
        if (HideRenderers)
        {
            if (Manager.GamePaused)
            {
                foreach (var renderer in Renderers)
                {
                    renderer.enabled = true;
                }

                foreach (var collider in Colliders)
                {
                    collider.enabled = true;
                }
            }
            else
            {
                foreach (var renderer in Renderers)
                {
                    renderer.enabled = false;
                }

                foreach (var collider in Colliders)
                {
                    collider.enabled = false;
                }
            }
        }
    }

    public void ToggleMute()
    {
        MusicManager.Instance.GetSFXSources();

        if (isMusicControl)
        {
            UserDetails.MusicOn = !UserDetails.MusicOn;
        }
        else
        {
            UserDetails.AudioOn = !UserDetails.AudioOn;

        }

        // Settings are applied after the flag flips, so the audio follows the new value.
        MusicManager.Instance.UpdateAudioSettings();

        UpdateMuteGraphic();
    }

    /// <summary>
    /// The flag read depends on isMusicControl: AudioOn for the sound button, MusicOn for the music
    /// button.
    /// </summary>
    private void UpdateMuteGraphic()
    {
        if(!isMusicControl)
        {
            if(UserDetails.AudioOn)
            {
                buttonSprite.SetSprite(unMutedSprite);                
            }
            else
            {
                buttonSprite.SetSprite(mutedSprite);
            }
        }
        else
        {
            if(UserDetails.MusicOn)
            {
                buttonSprite.SetSprite(unMutedSprite);
            }
            else
            {
                buttonSprite.SetSprite(mutedSprite);
            }
        }
    }
}
