/*
 * Logs game, level, player, enemy and collectable events to the Unity console. Each line is
 * stamped with real time and frame number, so the order in which these events fire can be traced.
 */
using UnityEngine;

public class DebugEvents : MonoBehaviour
{
    /// <summary>
    /// Prefixes the formatted message with the seconds since startup and the frame count, giving
    /// lines such as "[12.5 (640)] OnCoinsSpawned(8)"; args fill the placeholders in format.
    /// </summary>
    private void Log(string format, params object[] args)
    {
        Debug.LogFormat("[{0} ({1})] {2}", Time.realtimeSinceStartup,
                Time.frameCount, string.Format(format, args));
    }

    /// <summary>
    /// Spawn events log the length of the spawned array, and per-object events log the object's
    /// name, so the trace shows both counts and identities.
    /// </summary>
    void Awake()
    {
        GameManager.OnGameBegin += () => Log("OnGameBegin");
        GameManager.OnRoundBegin += () => Log("OnRoundBegin");
        LevelController.OnLevelDespawning += () => Log("OnLevelDespawning");
        LevelController.OnLevelDespawned += () => Log("OnLevelDespawned");
        LevelController.OnLevelSpawning += () => Log("OnLevelSpawning");
        LevelController.OnLevelSpawned += () => Log("OnLevelSpawned");
        LevelController.OnEnemiesSpawned += (enemies) => Log("OnEnemiesSpawned({0})", enemies.Length);
        LevelController.OnBitsSpawned += (bits) => Log("OnBitsSpawned({0})", bits.Length);
        LevelController.OnCoinsSpawned += (coins) => Log("OnCoinsSpawned({0})", coins.Length);
        LevelController.OnFruitsSpawned += (fruits) => Log("OnFruitsSpawned({0})", fruits.Length);
        LevelController.OnLettersSpawned += (letters) => Log("OnLettersSpawned({0})", letters.Length);
        LevelController.OnPowerupsSpawned += (powerups) => Log("OnPowerupsSpawned({0})", powerups.Length);
        // The all-killed and all-collected events carry no arguments, so only the event name is
        // logged.
        LevelController.OnAllEnemiesKilled += () => Log("OnAllEnemiesKilled");
        LevelController.OnAllBitsCollected += () => Log("OnAllBitsCollected");
        LevelController.OnAllCoinsCollected += () => Log("OnAllCoinsCollected");
        LevelController.OnAllFruitsCollected += () => Log("OnAllFruitsCollected");
        LevelController.OnAllLettersCollected += () => Log("OnAllLettersCollected");
        LevelController.OnAllPowerupsCollected += () => Log("OnAllPowerupsCollected");
        Player.OnPlayerDespawn += (player) => Log("OnPlayerDespawn({0})", player.name);
        Player.OnPlayerSpawned += (player) => Log("OnPlayerSpawned({0})", player.name);
        Player.OnPlayerKilled += (player) => Log("OnPlayerKilled({0})", player.name);
        Player.OnPlayerReceivedInput += (player) => Log("OnPlayerReceivedInput({0})", player.name);
        Enemy.OnEnemyDespawn += (enemy) => Log("OnEnemyDespawn({0})", enemy.name);
        Enemy.OnEnemySpawned += (enemy) => Log("OnEnemySpawned({0})", enemy.name);
        Enemy.OnEnemyKilled += (enemy) => Log("OnEnemyKilled({0})", enemy.name);
        Collectable.OnCollectableCollected += (collectable) => Log("OnCollectableCollected({0})", collectable.name);
        Collectable.OnCollectableDespawn += (collectable) => Log("OnCollectableDespawn({0})", collectable.name);
        Collectable.OnCollectableSpawned += (collectable) => Log("OnCollectableSpawned({0})", collectable.name);
        Bit.OnBitCollected += (bit) => Log("OnBitCollected({0})", bit.name);
        Coin.OnCoinCollected += (coin) => Log("OnCoinCollected({0})", coin.name);
        Fruit.OnFruitCollected += (fruit) => Log("OnFruitCollected({0})", fruit.name);
        Letter.OnLetterCollected += (letter) => Log("OnLetterCollected({0})", letter.name);
        Powerup.OnPowerupCollected += (powerup) => Log("OnPowerupCollected({0})", powerup.name);
    }
}
