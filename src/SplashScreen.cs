/*
 * Runs the startup splash sequence: it waits for Unity's built-in splash, fades a background
 * colour and a series of sprite and text items in and out one after another, then asks for
 * tracking consent if needed and moves the menu on. Show and Hide guard on IsShown and stop any
 * running coroutine before starting FadeIn or FadeOut, so only one runs at a time. FadeOut ends by
 * deactivating the object, and OnDisable then makes everything transparent so the next Show starts
 * blank.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class SplashScreen : MonoBehaviour
{
    [SerializeField]
    private float fadeDuration = 0;
    [SerializeField]
    private float showDuration = 0;

    [SerializeField]
    private tk2dSprite background = null;

    [SerializeField]
    private GameObject _loading = null;

    [SerializeField]
    private PopUpPanel _consentPopup = null;

    [Serializable]
    public struct SplashItem
    {
        public Color backgroundColor;
        public tk2dSprite sprite;
        public tk2dTextMesh text;
    }

    [SerializeField]
    private SplashItem[] items = null;

    public bool IsShown { get; private set; }

    public void Hide()
    {
        if (!IsShown)
            return;

        IsShown = false;

        StopAllCoroutines();

        // A coroutine cannot start on an inactive object, so in that case Hide only clears the
        // flag.
        if (gameObject.activeInHierarchy)
            StartCoroutine(FadeOut());
    }

    public void Show()
    {
        if (IsShown)
            return;

        IsShown = true;

        StopAllCoroutines();

        // The object is activated before StartCoroutine because coroutines need an active object.
        gameObject.SetActive(true);

        StartCoroutine(FadeIn());
    }

    private IEnumerator FadeIn()
    {
        // Index 0 is skipped, so its alpha stays as OnDisable or the scene left it.
        for (int i = 1; i < items.Length; ++i)
        {
            if (items[i].sprite)
            {
                var color = items[i].sprite.color;
                color.a = 0;
                items[i].sprite.color = color;
            }

            if (items[i].text)
            {
                var color = items[i].text.color;
                color.a = 0;
                items[i].text.color = color;
            }
        }

        // Waits for the built-in splash and one more frame before hiding the loading indicator.
        yield return new WaitUntil(() => UnityEngine.Rendering.SplashScreen.isFinished);

        yield return null;

        _loading.SetActive(false);

        yield return new WaitForSecondsRealtime(0.25f);

        // Each fade phase takes half of fadeDuration, so one item takes 1.5 × fadeDuration +
        // showDuration: with 1 and 2 that is 0.5 + 0.5 + 2 + 0.5 = 3.5 s. With fadeDuration 0,
        // every fade loop is skipped.
        var halfDuration = fadeDuration * 0.5f;

        for (int i = 0; i < items.Length; ++i)
        {
            {
                var elapsedTime = 0.0f;
                while (elapsedTime < halfDuration)
                {
                    yield return null;
                    elapsedTime += Time.unscaledDeltaTime;
                    // Lerping from the current colour with a rising t approaches the target faster
                    // than linear; Lerp clamps t, and the last step has t ≥ 1, so it ends exactly
                    // on the target.
                    background.color = Color.Lerp(background.color, items[i].backgroundColor, elapsedTime / halfDuration);
                }
            }

            {
                var elapsedTime = 0.0f;
                while (elapsedTime < halfDuration)
                {
                    yield return null;
                    elapsedTime += Time.unscaledDeltaTime;
                    var t = elapsedTime / halfDuration;
                    if (items[i].sprite)
                    {
                        var color = items[i].sprite.color;
                        color.a = Mathf.Lerp(color.a, 1, t);
                        items[i].sprite.color = color;
                    }
                    if (items[i].text)
                    {
                        var color = items[i].text.color;
                        color.a = Mathf.Lerp(color.a, 1, t);
                        items[i].text.color = color;
                    }
                }
            }

            yield return new WaitForSecondsRealtime(showDuration);

            {
                var elapsedTime = 0.0f;
                while (elapsedTime < halfDuration)
                {
                    yield return null;
                    elapsedTime += Time.unscaledDeltaTime;
                    var t = elapsedTime / halfDuration;
                    if (items[i].sprite)
                    {
                        var color = items[i].sprite.color;
                        color.a = Mathf.Lerp(color.a, 0, t);
                        items[i].sprite.color = color;
                    }
                    if (items[i].text)
                    {
                        var color = items[i].text.color;
                        color.a = Mathf.Lerp(color.a, 0, t);
                        items[i].text.color = color;
                    }
                }
            }
        }

        {
            var elapsedTime = 0.0f;
            while (elapsedTime < halfDuration)
            {
                yield return null;
                elapsedTime += Time.unscaledDeltaTime;
                background.color = Color.Lerp(background.color, Color.clear, elapsedTime / halfDuration);
            }
        }

        // The sequence pauses here until the menu reports no active popup, so the menu state below
        // is set only after the consent panel closes.
        if (!AnalyticsHelper.Instance.HasAskedForTrackingConsent)
        {
            _consentPopup.OpenPanelPressed();

            yield return new WaitWhile(() => MenuManager.Instance.PopUpActivated);
        }

        // Players who have not seen the tutorial go to the first play-through instead of the main
        // menu.
        if (!UserDetails.hasShownTutorial)
        {
            MenuManager.Instance.FirstPlayThrough();
        }

        else
        {
            MenuManager.Instance.MenuState = MenuManager.State.Menu_Main;
        }
    }

    /// <summary>
    /// All items fade out together rather than one by one, then the background; deactivating at the
    /// end triggers OnDisable.
    /// </summary>
    private IEnumerator FadeOut()
    {
        {
            var elapsedTime = 0.0f;
            var halfDuration = fadeDuration * 0.5f;
            while (elapsedTime < halfDuration)
            {
                yield return null;
                elapsedTime += Time.unscaledDeltaTime;
                var t = elapsedTime / halfDuration;
                for (int i = 0; i < items.Length; ++i)
                {
                    if (items[i].sprite)
                    {
                        var color = items[i].sprite.color;
                        color.a = Mathf.Lerp(color.a, 0, t);
                        items[i].sprite.color = color;
                    }
                    if (items[i].text)
                    {
                        var color = items[i].text.color;
                        color.a = Mathf.Lerp(color.a, 0, t);
                        items[i].text.color = color;
                    }
                }
            }
        }

        {
            var elapsedTime = 0.0f;
            var halfDuration = fadeDuration * 0.5f;
            while (elapsedTime < halfDuration)
            {
                yield return null;
                elapsedTime += Time.unscaledDeltaTime;
                background.color = Color.Lerp(background.color, Color.clear, elapsedTime / halfDuration);
            }
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Everything is made transparent here so a later FadeIn starts from blank, whether the object
    /// was turned off by FadeOut or from outside.
    /// </summary>
    private void OnDisable()
    {
        background.color = Color.clear;

        for (int i = 0; i < items.Length; ++i)
        {
            if (items[i].sprite)
            {
                var color = items[i].sprite.color;
                color.a = 0;
                items[i].sprite.color = color;
            }
            if (items[i].text)
            {
                var color = items[i].text.color;
                color.a = 0;
                items[i].text.color = color;
            }
        }
    }
}
