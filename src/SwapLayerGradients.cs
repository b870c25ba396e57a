/*
 * Switches the background layers between overworld and level views and keeps the fade layer's
 * opacity in step with remote settings. Awake subscribes to game-end, level-spawning,
 * overworld-spawned and settings-updated events, applies the current opacity and starts in the
 * overworld state; OnDestroy removes the same handlers. Game end and overworld spawn share one
 * handler, so both restore the overworld layers.
 */
using UnityEngine;

public class SwapLayerGradients : MonoBehaviour
{
    [SerializeField] private GameObject _gradientLayer;
    [SerializeField] private GameObject _fadeLayer;
    [SerializeField] private GameObject _overworldBackgrounds;
    [SerializeField] private GameObject _arcadeBackgrounds;

    private void Awake()
    {
        GameManager.OnGameEnd += OnOverworldSpawned;
        LevelController.OnLevelSpawning += OnLevelSpawning;
        Overworld.OnOverworldSpawned += OnOverworldSpawned;
        RemoteSettings.Updated += OnRemoteSettingsUpdate;

        // A property block sets the colour on this renderer alone without changing its shared
        // material; the alpha defaults to 0.25.
        var properties = new MaterialPropertyBlock();
        properties.SetColor("_Color", new Color(0f, 0f, 0f, RemoteSettings.GetFloat(RemoteSettingsKeys.FadeLayerOpacity, 0.25f)));
        _fadeLayer.GetComponent<Renderer>().SetPropertyBlock(properties);

        OnOverworldSpawned();
    }

    private void OnDestroy()
    {
        GameManager.OnGameEnd -= OnOverworldSpawned;
        LevelController.OnLevelSpawning -= OnLevelSpawning;
        Overworld.OnOverworldSpawned -= OnOverworldSpawned;
        RemoteSettings.Updated -= OnRemoteSettingsUpdate;
    }

    private void OnLevelSpawning()
    {
        // In arcade mode only the arcade backgrounds show; otherwise the gradient, fade and
        // overworld backgrounds show.
        _gradientLayer.SetActive(!UserDetails.ARCADEMODE);
        _fadeLayer.SetActive(!UserDetails.ARCADEMODE);
        _overworldBackgrounds.SetActive(!UserDetails.ARCADEMODE);
        _arcadeBackgrounds.SetActive(UserDetails.ARCADEMODE);
    }

    private void OnOverworldSpawned()
    {
        _gradientLayer.SetActive(true);
        _fadeLayer.SetActive(false);
        _overworldBackgrounds.SetActive(true);
        _arcadeBackgrounds.SetActive(false);
    }

    private void OnRemoteSettingsUpdate()
    {
        var properties = new MaterialPropertyBlock();
        properties.SetColor("_Color", new Color(0f, 0f, 0f, RemoteSettings.GetFloat(RemoteSettingsKeys.FadeLayerOpacity, 0.25f)));
        _fadeLayer.GetComponent<Renderer>().SetPropertyBlock(properties);
    }
}
