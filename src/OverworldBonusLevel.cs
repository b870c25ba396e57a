/*
 * Shows one bonus-level tile in one of three states: locked (flat tile, low star), waiting (flat
 * tile in the unlocked material with an hours:minutes countdown and no star) or available (full
 * tile, raised star). SetLevel chooses the state, and only the waiting state leaves the component
 * enabled, so Update ticks the countdown each frame and switches to available once the unlock time
 * passes.
 */
using System;
using UnityEngine;

public class OverworldBonusLevel : MonoBehaviour
{
    public static readonly Vector3 tileScaleLocked = new Vector3(1, .1f, 1);
    public static readonly Vector3 tileScaleUnlocked = new Vector3(1, 1, 1);
    
    public static readonly Vector3 starOffsetLocked = new Vector3(-0.4f, 0.15f, -0.4f);
    public static readonly Vector3 starOffsetUnlocked = new Vector3(-0.4f, 0.6f, -0.4f);
    
    [SerializeField] Renderer tile;
    [SerializeField] tk2dTextMesh timer;
    [SerializeField] Transform star;

    [Header("Materials")]
    [SerializeField] Material locked;
    [SerializeField] Material unlocked;

    public bool IsAvailable { get; private set; }
    public bool IsUnlocked { get; private set; }
    public int Level { get; private set; }

    /// <summary>
    /// Compared with DateTime.UtcNow at each check.
    /// </summary>
    DateTime unlockTime;

    public void SetLevel(int level, bool isUnlocked, DateTime unlockTime)
    {
        Level = level;
        IsUnlocked = isUnlocked;

        this.unlockTime = unlockTime;

        if (IsUnlocked)
        {
            // DateTime.MinValue, used for missing times, always counts as available.
            IsAvailable = unlockTime <= DateTime.UtcNow;
            star.gameObject.SetActive(IsAvailable);
            star.localPosition = starOffsetUnlocked;
            tile.transform.parent.localScale = IsAvailable ? tileScaleUnlocked : tileScaleLocked;
            tile.material = unlocked;
            timer.gameObject.SetActive(!IsAvailable);
            enabled = !IsAvailable;
            // Fills the timer text immediately rather than waiting for the first frame.
            if (!IsAvailable) Update();
        }
        else
        {
            // Locked bonuses never tick, so they stay locked until SetLevel is called again.
            enabled = false;
            star.gameObject.SetActive(true);
            star.localPosition = starOffsetLocked;
            tile.transform.parent.localScale = tileScaleLocked;
            tile.material = locked;
            timer.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        IsAvailable = unlockTime <= DateTime.UtcNow;
        if (IsAvailable)
        {
            enabled = false;
            star.gameObject.SetActive(true);
            star.localPosition = starOffsetUnlocked;
            tile.transform.parent.localScale = tileScaleUnlocked;
            timer.gameObject.SetActive(false);
        }
        else
        {
            var span = unlockTime - DateTime.UtcNow;
            // Shows the Hours and Minutes components of the remaining span; whole days are not
            // part of the text, so 1 day 2 hours reads as 02:MM.
            timer.text = string.Format("{0:00}:{1:00}", span.Hours, span.Minutes);
        }
    }
}
