/*
 * Shows a tutorial hand that repeatedly swipes from one offset to another around the player's
 * position. Static Player events control it: it shows when a player spawns and hides on despawn or
 * on the first input. In arcade mode it appears only on the first level, and its renderer is
 * visible only while the menu state is InGame_Active.
 */
using UnityEngine;

public class SwipingHand : MonoBehaviour
{
    [SerializeField]
    private Vector3 relativeStartPosition = Vector3.zero;
    [SerializeField]
    private Vector3 relativeEndPosition = Vector3.zero;

    private Renderer _renderer;

    private void Awake()
    {
        // These handlers are unsubscribed from the static events in OnDestroy.
        Player.OnPlayerDespawn += Hide;
        Player.OnPlayerSpawned += CheckSetActive;
        Player.OnPlayerReceivedInput += Hide;
        _renderer = GetComponent<Renderer>();
        // The object is deactivated only after subscribing, so the static handlers can still turn
        // it on later; Awake runs once, so this does not repeat.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        Player.OnPlayerDespawn -= Hide;
        Player.OnPlayerSpawned -= CheckSetActive;
        Player.OnPlayerReceivedInput -= Hide;
    }

    private void Hide(Player player)
    {
        gameObject.SetActive(false);
    }

    private void CheckSetActive(Player player)
    {
        // Arcade levels after the first (ArcadeLevel 0) get no hint.
        if (UserDetails.ARCADEMODE && UserDetails.ArcadeLevel > 0)
        {
            return;
        }

        gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        Go.killAllTweensWithTarget(transform);
    }

    private void OnEnable()
    {
        var context = LevelController.Instance;

        if (context == null || context.Player == null)
        {
            gameObject.SetActive(false);
            return;
        }

        var playerPosition = context.Player.transform.position;

        transform.position = playerPosition + relativeStartPosition;

        // On completion OnEnable runs again, snapping back to the start offset at the player's
        // current position, which makes a 1.5 s loop that OnDisable ends by killing the tween.
        Go.to(transform, 1.5f,
            new GoTweenConfig()
            .position(playerPosition + relativeEndPosition)
            .setEaseType(GoEaseType.QuadInOut)
            .onComplete((tween) => OnEnable()));
    }

    private void Update()
    {
        _renderer.enabled = MenuManager.Instance.MenuState == MenuManager.State.InGame_Active;
    }
}
