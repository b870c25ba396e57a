/*
 * Greys out and disables the back button's UI item whenever the menu state changes to Overworld,
 * then re-enables it after _time seconds, counted by a coroutine on unscaled time.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Disable back button internnaly for a period of time.
/// </summary>
public class LockBackButton : MonoBehaviour
{
    [SerializeField] private float _time;
    [SerializeField] private tk2dUIItem _uiItem;
    [SerializeField] private tk2dBaseSprite _baseSprite;
    [SerializeField] private tk2dBaseSprite _iconSprite;

    private Color _baseColor;
    private Color _iconColor;
    
    private Coroutine _lockRoutine;

    private void Start()
    {
        MenuManager.OnMenuStateChanged += OnMenuStateChanged;
        _baseColor = _baseSprite.color;
        _iconColor = _iconSprite.color;
    }

    private void OnDestroy()
    {
        // Unsubscribing from the static event keeps it from calling back into a destroyed
        // component.
        MenuManager.OnMenuStateChanged -= OnMenuStateChanged;
    }

    private void SetLocked(bool locked)
    {
        _uiItem.enabled = !locked;
        _baseSprite.color = locked ? Color.grey : _baseColor;
    }

    private void OnMenuStateChanged(MenuManager.State state)
    {
        // Stopping any running countdown first makes a repeated Overworld change restart the full
        // wait instead of running two timers at once.
        if (_lockRoutine != null)
        {
            StopCoroutine(_lockRoutine);
        }

        if (state == MenuManager.State.Overworld)
        {
            SetLocked(true);
            _lockRoutine = StartCoroutine(LockCountdown(_time));
        }
    }

    private IEnumerator LockCountdown(float time)
    {
        while (time > 0)
        {
            // Unscaled time keeps the countdown running even when Time.timeScale is zero, as
            // during a pause.
            time -= Time.unscaledDeltaTime;
            yield return null;
        }

        SetLocked(false);
        _lockRoutine = null;
        yield return null;
    }
}
