/*
 * Shows a list of tutorial prefabs loaded from Resources, one at a time, each with a panel whose
 * button advances to the next. ShowTutorials starts a coroutine that instantiates each tutorial,
 * slides it in while sliding the previous one out, and waits for a panel click. After the last
 * click it calls CloseTutorial. CloseTutorial runs the pending completion callbacks once and
 * records that tutorials were shown. OnDisable stops an unfinished run and destroys every instance
 * still held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class TutorialController : MonoBehaviour, IBackButtonHandler {
    /// <summary>
    /// Used when ShowTutorials is given no list. Each entry is a Resources path to a prefab
    /// carrying an ITutorial component.
    /// </summary>
    public static readonly string[] AllTutorials = new string[] {
        "Tutorials/TutorialMove", 
        "Tutorials/TutorialTurn", 
        "Tutorials/TutorialReverse",
        "Tutorials/TutorialBits",
        "Tutorials/TutorialLetters",
        "Tutorials/TutorialFruit",
        "Tutorials/TutorialTeleporter",
        "Tutorials/TutorialPowerupShield",
        "Tutorials/TutorialPowerupScore",
        "Tutorials/TutorialPowerupTimer",
        "Tutorials/TutorialPowerupRage",
        "Tutorials/TutorialPowerupSpeed",
        "Tutorials/TutorialPowerupDetonate",
        "Tutorials/TutorialPainting",
        "Tutorials/TutorialWanderer",
        "Tutorials/TutorialSeeker",
        "Tutorials/TutorialCoinThief",
        "Tutorials/TutorialFlyingEnemy"
    };

    /// <summary>
    /// A subset of the AllTutorials paths, in the same form.
    /// </summary>
    public static readonly string[] StartingTutorials = new string[] {
        "Tutorials/TutorialMove", 
        "Tutorials/TutorialTurn", 
        "Tutorials/TutorialReverse",
        "Tutorials/TutorialBits",
        "Tutorials/TutorialPowerupDetonate"
    };

    [SerializeField] PopUpPanel TutorialPopup;
    [SerializeField] PopUpPanel GameStartPopUp;

    Coroutine _coroutine;
    List<ITutorial> _instances = new List<ITutorial>();
    Action _onComplete;

    public void ShowTutorials(string[] tutorials = null, Action onComplete = null) {
        // Only one run can happen at a time. A call made while one is running is ignored, and its
        // onComplete is not added.
        if(_coroutine != null) {
            Debug.LogError("TutorialContoller.ShowTutorials: there is already tutorials running.");
            return;
        }

        // Added to any callback already pending. All of them are invoked and then cleared together
        // in CloseTutorial.
        _onComplete += onComplete;

        TutorialPopup.OpenPanelPressed();
        _coroutine = StartCoroutine(_ShowTutorials(tutorials ?? AllTutorials));
    }

    IEnumerator _ShowTutorials(string[] tutorials) {
        // trigger visual setting in the first frame.
        yield return null;

        bool moveNext = false;
        ITutorial previous = null;

        TutorialPanel tutorialPanel = Resources.Load<TutorialPanel>("Tutorials/TutorialPanel");

        // One handler is shared by every panel. The wait loop below polls this flag once per frame
        // and clears it after each click.
        Action onButtonPressed = delegate() { moveNext = true; };

        for(int i = 0; i < tutorials.Length; ++i) {
            ITutorial tutorial = Instantiate(Resources.Load<ITutorial>(tutorials[i]));
            // The panel is parented under the tutorial's UI without keeping its world position, so
            // it travels with the slide tweens.
            TutorialPanel panel = Instantiate(tutorialPanel, tutorial.UI, false);
            // Only the last tutorial in the list gets the close icon; every other one gets the
            // next icon.
            panel.SetTutorial(tutorial, (i == tutorials.Length - 1));
            panel.OnClick += onButtonPressed;

            tutorial.UI.position = new Vector3(55, 1.5f, -8.5f);
            // The new tutorial slides from x = 55 to x = 0 over 0.5 seconds. The outgoing one
            // slides to x = -55 and is destroyed and dropped from _instances only when its tween
            // completes.
            Go.to(tutorial.UI, 0.5f, new GoTweenConfig().position(new Vector3(0, 1.5f, -8.5f)).setEaseType(GoEaseType.QuadInOut));
            if(previous != null) {
                // Copied to a local so the completion handler keeps this tutorial rather than the
                // later value of previous.
                ITutorial cached = previous;
                Go.to(cached.UI, 0.5f, new GoTweenConfig().position(new Vector3(-55, 1.5f, -8.5f)).setEaseType(GoEaseType.QuadInOut))
                  .setOnCompleteHandler((tween) => {
                    _instances.Remove(cached);
                    Destroy(cached.gameObject);
                });
            }
            _instances.Add(tutorial);
            previous = tutorial;

            while(!moveNext) {
                yield return null;
            }
            moveNext = false;
            UserDetails.ShownTutorial(tutorials[i]);
        }

        // The last tutorial is never slid out; it stays in _instances until OnDisable destroys it.
        CloseTutorial();
        _coroutine = null;
    }

    [ContextMenu("Close")]
    public void CloseTutorial() {
        // A call made while this object is inactive returns before any state change or callback.
        if(!gameObject.activeSelf) {
            return;
        }

        // When the menu is in the tutorial state, closing moves it on to the pre-game display,
        // spawns level 0 and opens the start pop-up.
        if (MenuManager.Instance.MenuState == MenuManager.State.Tutorial) {
            MenuManager.Instance.MenuState = MenuManager.State.PreGame_Display;
            GameManager.Instance.SpawnLevel(0, true);
            GameStartPopUp.OpenPanelPressed();
        }
        // The callbacks run once and are then cleared, so a repeated close does not call them
        // again.
        if(_onComplete != null) {
            _onComplete();
            _onComplete = null;
        }

        TutorialPopup.ClosePanelPressed();
        UserDetails.Instance.ShownTutorial();
        Analytics.CustomEvent("Tutorial_Viewed");
    }

    public bool OnBackButton() {
        CloseTutorial();
        return true;
    }

    void OnDisable() {
        BackButtonController.RemoveHandler(this);
        // A run cut short by disabling is stopped and _coroutine is cleared, so a later
        // ShowTutorials call is accepted.
        if(_coroutine != null) {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        foreach(ITutorial tutorial in _instances) {
            Destroy(tutorial.gameObject);
        }
        _instances.Clear();
        // Runs after the instances are destroyed, so their now-unreferenced assets can be
        // released.
        Resources.UnloadUnusedAssets();
        _onComplete = null;
    }

    void OnEnable() {
        BackButtonController.AddHandler(this);
    }
}
