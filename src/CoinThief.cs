/*
 * Drives an enemy that hunts coins: it keeps lists of the level's active coins, the ones it can
 * reach, and the ones it has taken. It steers toward the nearest reachable coin, or wanders when
 * no route results. The known and reachable lists are rebuilt from the level controller whenever
 * coins spawn, a coin is collected or the map changes. Each coin it carries makes it faster, and
 * killing it hands every carried coin back.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinThief : Enemy
{
    public override bool IsVulnerable { get { return false; } }

    /// <summary>
    /// Only this many of the nearest reachable coins get a full route computed on each path update.
    /// </summary>
    private const int MaxPathCheck = 3;
    private List<Coin> _knownCoins = new List<Coin>();
    /// <summary>
    /// Coins taken and not yet handed back; the speed bonus counts them and Kill empties the list.
    /// </summary>
    private List<Coin> _collectedCoins = new List<Coin>();
    private List<Coin> _accessibleCoins = new List<Coin>();

    /// <summary>
    /// Tries a route to a nearby reachable coin first; when there are no reachable coins or no
    /// route comes back, a wander path is used instead.
    /// </summary>
    protected override void UpdatePath()
    {
        int[] path = null;
        if (_accessibleCoins.Count > 0)
        {
            path = CreatePathToClosestCoin();
        }

        if (path == null || path.Length == 0)
        {
            path = CreateDirectionalWanderPath();
        }

        SetPath(path);

        forceRefreshPath = false;
    }

    /// <summary>
    /// Rebuilds the coin lists before the base handling, so a tile change that opens or blocks a
    /// route shows up in the reachable list.
    /// </summary>
    protected override void OnMapStateChange(int tilePosition, bool state)
    {
        CalculateCoinCategories();
        base.OnMapStateChange(tilePosition, state);
    }

    protected override void Awake()
    {
        base.Awake();
        LevelController.OnCoinsSpawned += OnGlobalCoinsSpawned;
        Coin.OnCoinCollected += OnGlobalCoinCollected;
        CalculateCoinCategories();
    }

    /// <summary>
    /// Unsubscribes from the static events, which would otherwise keep calling into this destroyed
    /// object.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        LevelController.OnCoinsSpawned -= OnGlobalCoinsSpawned;
        Coin.OnCoinCollected -= OnGlobalCoinCollected;
    }

    protected override void CalculateMovementSpeed()
    {
        movementSpeed = RemoteSettings.GetFloat("CoinThiefSpeed", 2.5f);
        float speedIncrement = RemoteSettings.GetFloat("CoinThiefSpeedIncrement", 0.125f);
        // Each carried coin adds the increment: with the defaults and 4 coins, 2.5 + 0.125 × 4 =
        // 3.0 before the global multiplier.
        movementSpeed += speedIncrement * _collectedCoins.Count;
        movementSpeed *= CharacterManager.GetCurrentSpeedMultiplier();
    }

    private void CalculateCoinCategories()
    {
        // Known coins are fetched fresh from the level each time; reachable ones are those among
        // them that are active and whose path is not Pathfinding.emptyPath.
        _knownCoins.Clear();
        _knownCoins.AddRange(LevelController.Instance.GetActiveCoins());

        _accessibleCoins.Clear();
        FilterCoinsByAccessibility(_knownCoins, _accessibleCoins);
    }

    protected override void OnTriggerEnter(Collider collider)
    {
        // Coins are taken even while respawning, but touching a player only kills the thief when
        // it is not respawning.
        Coin coin = collider.GetComponent<Coin>();
        if (coin != null)
        {
            CollectCoin(coin);
        }
        else if (!IsRespawning)
        {
            Player player = collider.GetComponent<Player>();
            if (player != null)
            {
                Kill();
            }
        }
    }

    public override void Kill()
    {
        base.Kill();
        // Fires each carried coin's collection event and despawns it, then clears the list so no
        // coin is handed back twice.
        for (int i = 0; i < _collectedCoins.Count; ++i)
        {
            Coin coin = _collectedCoins[i];
            Coin.FireCollectionEvent(coin);
            coin.Despawn();
        }
        _collectedCoins.Clear();
    }

    private void CollectCoin(Coin coin)
    {
        // Deactivating the coin also makes the accessibility filter skip it until it is
        // reactivated.
        coin.gameObject.SetActive(false);
        _collectedCoins.Add(coin);
        _knownCoins.Remove(coin);
        _accessibleCoins.Remove(coin);
        LevelController.Instance.FreePosition(coin.LevelPosition);

        CalculateMovementSpeed();

        // Once no known coin remains, a new set is requested from the level.
        if (_knownCoins.Count == 0)
        {
            LevelController.Instance.SpawnCoins();
        }
    }

    private int[] CreatePathToClosestCoin()
    {
        if (_accessibleCoins.Count == 0)
        {
            return new int[0];
        }

        SortCoinsByDistance();
        return GetRouteToClosestCoin(_accessibleCoins);
    }

    private void SortCoinsByDistance()
    {
        // When there are no more coins than get checked, every one is routed anyway, so sorting is
        // skipped.
        if (_accessibleCoins.Count <= MaxPathCheck)
        {
            return;
        }

        Vector3 position = this.transform.localPosition;
        _accessibleCoins.Sort((Coin a, Coin b) =>
        {
            float distA = Vector3.SqrMagnitude(a.transform.localPosition - position);
            float distB = Vector3.SqrMagnitude(b.transform.localPosition - position);
            return distA.CompareTo(distB);
        });
    }

    /// <summary>
    /// Returns the shortest of the checked paths; null if none of them reaches its coin.
    /// </summary>
    private int[] GetRouteToClosestCoin(List<Coin> coins)
    {
        int[] resultPath = null;
        int maxCount = Mathf.Min(coins.Count, MaxPathCheck);
        for (int i = 0; i < maxCount; ++i)
        {
            Coin coin = coins[i];
            int[] path = Pathfinding.Instance.PathToPositionAgainstPlayer(LevelPosition, coin.LevelPosition);
            // Keeps the shortest non-empty route among the checked coins, so a slightly farther
            // coin wins if its route is shorter.
            if (path.Length > 0 && (resultPath == null || path.Length < resultPath.Length))
            {
                resultPath = path;
            }
        }
        return resultPath;
    }

    private void FilterCoinsByAccessibility(List<Coin> allCoins, List<Coin> availableCoins)
    {
        for (int i = 0; i < allCoins.Count; ++i)
        {
            Coin coin = allCoins[i];
            if (!coin.gameObject.activeInHierarchy)
            {
                continue;
            }
            int[] path = Pathfinding.Instance.PathToPosition(LevelPosition, coin.LevelPosition);
            if (path != Pathfinding.emptyPath)
            {
                availableCoins.Add(coin);
            }
        }
    }

    private void OnGlobalCoinsSpawned(Coin[] coins)
    {
        CalculateCoinCategories();
    }

    private void OnGlobalCoinCollected(Coin coin)
    {
        CalculateCoinCategories();
    }
}
