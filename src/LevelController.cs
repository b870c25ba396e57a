/*
 * Builds a grid level from a Level asset, fills it with the player, enemies and collectables,
 * keeps them running during play, and tears everything down again. Spawn and SpawnBonus first call
 * Despawn and then start a coroutine that lays the tiles, waits, and places actors and items using
 * availableTiles, a pool of free grid indices that placement takes cells from and despawns give
 * back. Static collect and kill events from the actors come back into the private On... handlers,
 * which show the next bit, fruit, letter or powerup, refill coins, and queue enemy respawns for
 * the _RespawnEnemies coroutine. Grid indices run row by row, so index = row * Width + column, and
 * GetLevelPosition and GetPosition convert between indices and local positions around SpawnOffset.
 * Static events let other systems follow each stage.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

using UnityEngine;

public class LevelController : MonoBehaviour {
    /// <summary>
    /// One pending enemy respawn, kept in enemyRespawns until _RespawnEnemies counts it down and
    /// spawns it.
    /// </summary>
    public struct EnemyRespawnData {
        /// <summary>
        /// Seconds left before the respawn; _RespawnEnemies lowers it by Time.deltaTime each frame
        /// and spawns once it is at or below zero.
        /// </summary>
        public float Time;
        public Enemy Prefab;
    }


    /// <summary>
    /// Set in Awake, so it refers to the most recent controller that woke.
    /// </summary>
    public static LevelController Instance;
    /// <summary>
    /// Added to each tile's position in SpawnTiles so tiles sit a little below the grid plane where
    /// actors and collectables are placed.
    /// </summary>
    public static readonly Vector3 tileOffset = new Vector3(0f, -0.255f, 0f);

    #region Inspector Variables
    [SerializeField]
    private ThemeCollection themes = null;
    [SerializeField]
    private Theme greyscaleTheme = null;
    [SerializeField]
    private WordCollection words = null;

	[SerializeField, HeaderAttribute("Prefabs")]
    private LevelTile tilePrefab = null;
    [SerializeField]
    private LevelTeleporter teleporterPrefab = null;
    [SerializeField]
    private LevelTrigger triggerPrefab = null;
    [SerializeField]
    private LevelMovableTile movableTilePrefab = null;
    [SerializeField]
    private MaterialSetsCatalogue teleporterMaterialCatalogue = null;
    [SerializeField]
    private MaterialSetsCatalogue triggerMaterialCatalogue = null;
    [SerializeField]
    private Player playerPrefab = null;
    [SerializeField]
    private Bit[] bitPrefabs = null;
    [SerializeField]
    private Coin coinPrefab = null;
    [SerializeField]
    private Fruit fruitPrefab = null;
    [SerializeField]
    private Letter letterPrefab = null;
    [SerializeField]
    private Powerup powerupPrefab = null;
    [SerializeField]
    private CoinThief coinThiefPrefab = null;
    [SerializeField]
    private Color[] EnemyColours = null;
    /// <summary>
    /// Filled in Awake with one colour per bit colour; OnBitCollected and SpawnBits read it to tint
    /// the icon of the bit that can currently be collected.
    /// </summary>
    [SerializeField]
    private Dictionary<Bit.eColor, Color> BitColoursInspector = new Dictionary<Bit.eColor, Color>();

    /// <summary>
    /// On levels without the ColourIn objective it gets every plain tile when tiles spawn; on
    /// ColourIn levels it gets each tile only once that tile is painted in TouchTile.
    /// </summary>
    [SerializeField]
    private TileThemeCycler tileThemeCycler = null;
    #endregion

    #region Properties
    public int NumEnemies { get { return enemies.Count; } }
    public Level CurrentLevel { get; private set; }
    public Theme CurrentTheme { get; private set; }
    public string CurrentWord { get; private set; }
    /// <summary>
    /// Grid centre offset set when a level spawns; GetLevelPosition and GetPosition both depend on
    /// it, so it must match CurrentLevel.
    /// </summary>
    public Vector3 SpawnOffset { get; set; }
    public Player Player => player;
    public ThemeCollection Themes => themes;
    #endregion

    /// <summary>
    /// Pool of grid indices free for random placement. PositionCollectable takes cells out,
    /// FreePosition and OnCollectableDespawn put them back, and GetFreePosition picks from it.
    /// </summary>
    private List<int> availableTiles = new List<int>();
    private List<LevelTile> tiles = new List<LevelTile>();
    private List<Collectable> collectables = new List<Collectable>();
    private List<Enemy> enemies = new List<Enemy>();
    private List<Bit> bits = new List<Bit>();
    private List<Coin> coins = new List<Coin>();
    private List<Fruit> fruits = new List<Fruit>();
    private List<Letter> letters = new List<Letter>();
    private List<Powerup> powerups = new List<Powerup>();

    /// <summary>
    /// Filled by OnEnemyKilled and drained by _RespawnEnemies; Despawn clears it.
    /// </summary>
    private List<EnemyRespawnData> enemyRespawns = new List<EnemyRespawnData>();

    private Player player = null;
    /// <summary>
    /// SpawnPowerups uses it to avoid offering the type that was collected last.
    /// </summary>
    private Powerup.ePowerupType lastCollectedPowerup;

    public static event Action OnTilePainted;
    public static event Action OnLevelDespawning;
    public static event Action OnLevelDespawned;
    public static event Action OnLevelSpawning;
    public static event Action OnLevelSpawned;
    public static event Action OnAllEnemiesKilled;
    public static event Action OnAllBitsCollected;
    public static event Action OnAllCoinsCollected;
    public static event Action OnAllFruitsCollected;
    public static event Action OnAllLettersCollected;
    public static event Action OnAllPowerupsCollected;
    public static event Action<Enemy[]> OnEnemiesSpawned;
    public static event Action<Bit[]> OnBitsSpawned;
    public static event Action<Coin[]> OnCoinsSpawned;
    public static event Action<Fruit[]> OnFruitsSpawned;
    public static event Action<Letter[]> OnLettersSpawned;
    public static event Action<Powerup[]> OnPowerupsSpawned;

    //Coroutine values
    private Coroutine LevelSpawning = null;
    /// <summary>
    /// Handles of running coroutines, kept so Despawn, ClearPowerups and the restart paths can stop
    /// them; null means none is running.
    /// </summary>
    private Coroutine PowerUpSpawning = null;
    private Coroutine EnemyRespawner = null;
    private Coroutine FruitRespawner = null;

    /// <summary>
    /// Kills every tracked enemy.
    /// </summary>
    public void KillEnemies(){
        // The loop runs over a copy so it stays valid if a kill removes the enemy from enemies, as
        // OnEnemyKilled does.
        List<Enemy> toKill = new List<Enemy>(enemies);

        foreach(Enemy enemy in toKill){
            enemy.Kill();
        }
    }

    /// <summary>
    /// Returns a new list with only the coins whose GameObject is active in the hierarchy; the
    /// coins list itself is not changed.
    /// </summary>
    public List<Coin> GetActiveCoins(){
        return coins.Where(coin=>coin.gameObject.activeInHierarchy).ToList<Coin>();
    }

    #region Level Spawning
    /// <summary>
    /// Tears down the current level: stops all four coroutines, despawns tiles, collectables,
    /// enemies and the player, clears every list, and resets the level properties. It does nothing
    /// when no level is loaded.
    /// </summary>
    public void Despawn() {

        if (CurrentLevel == null) {
            return;
        }

        if (LevelSpawning != null) {
            StopCoroutine(LevelSpawning);
            LevelSpawning = null;
        }
        if (PowerUpSpawning != null) {
            StopCoroutine(PowerUpSpawning);
            PowerUpSpawning = null;
        }
        if (EnemyRespawner != null) {
            StopCoroutine(EnemyRespawner);
            EnemyRespawner = null;
        }
        if (FruitRespawner != null) {
            StopCoroutine(FruitRespawner);
            FruitRespawner = null;
        }

        if (OnLevelDespawning != null) {
            OnLevelDespawning();
        }

        // Despawn without spawning more collectables

        Collectable.OnCollectableDespawn -= OnCollectableDespawn;

        // While the handler is unsubscribed, these despawns neither free cells nor schedule a
        // powerup respawn, so nothing new appears while the level is being cleared.
        foreach (LevelTile tile in tiles) {
            if (tile) {
                tile.Despawn();
            }
        }
        foreach (Collectable collectable in collectables) {
            if (collectable) {
                collectable.Despawn();
            }
        }
        foreach (Enemy enemy in enemies) {
            if (enemy) {
                enemy.Despawn();
            }
        }
        if (player) {
            player.Despawn();
        }

        // Subscribed again so collectables that despawn during later play give their cells back.
        Collectable.OnCollectableDespawn += OnCollectableDespawn;

        // Reset variables
        availableTiles.Clear();
        // The lists are cleared only after everything is despawned, so the loops above still see
        // each object.
        tiles.Clear();
        collectables.Clear();
        enemies.Clear();
        bits.Clear();
        coins.Clear();
        fruits.Clear();
        letters.Clear();
        powerups.Clear();
        player = null;
        enemyRespawns.Clear();

        CurrentLevel = null;
        CurrentTheme = null;
        CurrentWord = null;
        SpawnOffset = Vector3.zero;

        // StartCoroutine needs an active GameObject; when this one is inactive, OnLevelDespawned
        // is not raised.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(DespawnLevel());
        }
    }

    /// <summary>
    /// Despawns only the tiles; the tiles list, CurrentLevel and every other object stay as they
    /// are.
    /// </summary>
    public void DespawnOverworld(){
        foreach(LevelTile tile in tiles){
            if(tile){
                tile.Despawn();
            }
        }
    }
    /// <summary>
    /// Removes every powerup from the board and cancels any pending powerup spawn.
    /// </summary>
    public void ClearPowerups(){
        Collectable.OnCollectableDespawn -= OnCollectableDespawn;
        foreach(Powerup powerup in powerups){
            if(powerup){
                powerup.Despawn();
                // The handler is unsubscribed here, so the powerup's cell is returned to the pool
                // by hand, and only if it was still tracked as a collectable.
                if(collectables.Remove(powerup)){
                    availableTiles.Add(powerup.LevelPosition);
                }
            }
        }
        powerups.Clear();
        Collectable.OnCollectableDespawn += OnCollectableDespawn;
        if (PowerUpSpawning != null) {
            StopCoroutine(PowerUpSpawning);
            PowerUpSpawning = null;
        }
    }

    /// <summary>
    /// Loads a normal level: clears the old one, stores the level, theme and word, and starts the
    /// SpawnLevel coroutine. A null level is ignored and the current level is left in place.
    /// </summary>
    public void Spawn(Level level, int levelTheme) {

        if (level == null) {
            return;
        }

        Despawn();

        // Save the values
        CurrentLevel = level;
        CurrentTheme = themes[levelTheme];
        CurrentWord = words.GetWordWithLetters(level.Letters);
        // Centres the grid on the controller. With Height 4 and Width 5 the offset is (1.5, 0, 2),
        // so cell 0 sits at (1.5, 0, 2) and the last cell, row 3 column 4, at (-1.5, 0, -2).
        SpawnOffset = new Vector3(level.Height * 0.5f - 0.5f, 0f, level.Width * 0.5f - 0.5f);

        if (OnLevelSpawning != null) {
            OnLevelSpawning();
        }

        // The handle is kept so Despawn or another spawn can stop this coroutine partway through.
        LevelSpawning = StartCoroutine(SpawnLevel());
    }

    /// <summary>
    /// Same as Spawn, but flags the session as a bonus level and runs SpawnBonusLevel, which places
    /// only tiles, the player and coins.
    /// </summary>
    public void SpawnBonus(Level level, int levelTheme) {

        if (level == null) {
            return;
        }

        Despawn();

        // Save the values
        GameManager.Instance.sessionStats.isBonusLevel = true;
        CurrentLevel = level;
        CurrentTheme = themes[levelTheme];
        CurrentWord = words.GetWordWithLetters(level.Letters);
        SpawnOffset = new Vector3(level.Height * 0.5f - 0.5f, 0f, level.Width * 0.5f - 0.5f);

        if (OnLevelSpawning != null) {
            OnLevelSpawning();
        }

        // SpawnBonusLevel clears this handle itself when it finishes.
        LevelSpawning = StartCoroutine(SpawnBonusLevel());
    }

    /// <summary>
    /// Lays tiles for a level shown as a backdrop. It does not call Despawn, so new tiles are added
    /// to any tiles already in the list, and CurrentWord is left unchanged. OnLevelSpawned is
    /// raised at once, with no wait.
    /// </summary>
    public void SpawnBackground(Level level, int levelTheme) {
        
        if (level == null) {
            return;
        }

        if (LevelSpawning != null) {
            StopCoroutine(LevelSpawning);
            LevelSpawning = null;
        }

        // Save the values
        CurrentLevel = level;
        CurrentTheme = themes[levelTheme];
        SpawnOffset = new Vector3(level.Height * 0.5f - 0.5f, 0f, level.Width * 0.5f - 0.5f);

        // Spawn the level tiles
        SpawnTiles();
        // No actors or collectables are placed here, so availableTiles is left empty.
        if (OnLevelSpawned != null) {
            OnLevelSpawned();
        }
    }

    /// <summary>
    /// Replaces every live enemy with a fresh set from SpawnEnemies. Pending entries in
    /// enemyRespawns are kept.
    /// </summary>
    public void RespawnEnemies() {

        foreach (Enemy enemy in enemies) {
            if (enemy) {
                enemy.Despawn();
            }
        }
        enemies.Clear();

        SpawnEnemies();
    }

    /// <summary>
    /// Picks a tint from EnemyColours by difficulty tier: even slots for plain enemies and the next
    /// odd slot for seekers. Outside arcade mode, CurrentLevel 39 gives (39 + 1) / 20 = 2 and slot
    /// 4, or 5 for a seeker. In arcade mode, ArcadeLevel 23 gives 23 / 10 = 2, the same slots.
    /// </summary>
    private void SetEnemyColour(Enemy enemy, bool seeker) {
        int modif = 0;
        int col = 0;
        if (UserDetails.ARCADEMODE) {
            modif = UserDetails.ArcadeLevel / 10;
        } else if (GameManager.Instance != null) {
            modif = (GameManager.Instance.CurrentLevel + 1) / 20;
        }
        col = modif * 2;
        if (seeker) {
            col++;
        }
        // The modulo wraps high tiers back to the start of the array instead of running past its
        // end.
        enemy.SetColor(EnemyColours[col % EnemyColours.Length]);
    }
    #endregion

    #region Public Utilities
    /// <summary>
    /// Converts a grid index to a local position. Unary minus binds before the division, and C#
    /// integer division truncates toward zero, so for non-negative indices the row part is minus
    /// the row number. With Width 5 and SpawnOffset (1.5, 0, 2), index 7 is row 1, column 2, giving
    /// (0.5, 0, 0). Without a level it returns Vector3.zero.
    /// </summary>
    public Vector3 GetLevelPosition(int position) {
        return CurrentLevel == null ? Vector3.zero : SpawnOffset + new Vector3(-position / CurrentLevel.Width, 0f, -position % CurrentLevel.Width);
    }

    /// <summary>
    /// x is the column and y the row; rows grow along negative X and columns along negative Z.
    /// </summary>
    public Vector3 GetLevelPosition(int x, int y) {
        return CurrentLevel == null ? Vector3.zero : SpawnOffset + new Vector3(-y, 0f, -x);
    }

    /// <summary>
    /// The inverse of GetLevelPosition. It rounds to the nearest cell, so positions between cells
    /// snap to the closest one. It returns -1 when no level is loaded.
    /// </summary>
    public int GetPosition(Vector3 position) {
        
        if (CurrentLevel == null) {
            return -1;
        }

        position -= SpawnOffset;
        int x = Mathf.RoundToInt(-position.z);
        int y = Mathf.RoundToInt(-position.x);
        // Continuing the example, (0.5, 0, 0) minus (1.5, 0, 2) is (-1, 0, -2), so x = 2, y = 1
        // and the index is 1 * 5 + 2 = 7.
        return y * CurrentLevel.Width + x;
    }
    #endregion

    /// <summary>
    /// Marks the tile at the specified position as touched and paints it
    /// </summary>
    public void TouchTile(int levelPosition) {

        // Painting only applies on ColourIn levels.
        if (!CurrentLevel.HasObjective(Objective.ColourIn)) {
            return;
        }

        // Linear search over all tiles; null when no tile has this index.
        LevelTile tile = tiles.Find((LevelTile t) => t.LevelPosition == levelPosition);

        // Only trigger an update if this tile is untouched
        if (tile == null || tile.HasBeenTouched) {
            return;
        }

        // Teleporters, triggers and movable tiles are never painted, which matches the tiles that
        // CheckAllTilesTouched skips.
        if (tile is LevelMovableTile ||
            tile is LevelTeleporter ||
            tile is LevelTrigger) {
            return;
        }

        // ColourIn tiles join the theme cycler only once painted; SpawnTiles leaves them out.
        tileThemeCycler.AddTile(tile);

        tile.HasBeenTouched = true;
        // Swaps the greyscale skin from SpawnTiles for a random material of the level's theme.
        tile.GetComponent<Renderer>().material = CurrentTheme.Random;
        MusicManager.Instance.PlayPaintTile();

        if (OnTilePainted != null) {
            OnTilePainted();
        }
    }

    /// <summary>
    /// Returns true once every plain tile has been touched. Special tiles are ignored, so a level
    /// with no plain tiles counts as complete.
    /// </summary>
    public bool CheckAllTilesTouched() {

        bool isLevelComplete = true;

        foreach (LevelTile tile in tiles) {

            if(tile is LevelMovableTile ||
                tile is LevelTeleporter ||
                tile is LevelTrigger) {
                continue;
            }

            if (tile.HasBeenTouched) {
                continue;
            }

            isLevelComplete = false;
            break;
        }

        return isLevelComplete;
    }

    /// <summary>
    /// Picks a random cell from the pool, leaving out the player's cell and the cell the player
    /// faces. Returns -1 when nothing is left.
    /// </summary>
    private int GetFreePosition() {
        
        int playerGridPosition = -1;
        int forwardPosition = -1;

        // Because the player is still spawning at this time, those positions
        // have to be removed from the local available positions list
        if(player != null) {

            // These are also filtered out at the end of this method
            playerGridPosition = GetPosition(player.transform.localPosition);
            // The cell ahead comes from Pathfinding and depends on FacingDirection.
            forwardPosition = Pathfinding.Instance.PositionInDirection(playerGridPosition, player.FacingDirection);

            // Find out if the position is in the list of available tiles and
            // nullify the values if it isnt
            if (!availableTiles.Remove(playerGridPosition)){
                playerGridPosition = -1;
            }
            if (!availableTiles.Remove(forwardPosition)) {
                forwardPosition = -1;
            }
        }

        // Pick random position from the list of available tiles
        int randPos = -1;
        // If the player's two cells were the only ones left, the pool is empty at this point and
        // -1 is returned.
        if (availableTiles.Count > 0) {
            randPos = availableTiles.Random();
        }

        // Both cells go back into the pool, so they can still be used by later picks once the
        // player has moved.
        if (playerGridPosition >= 0) {
            availableTiles.Add(playerGridPosition);
        }
        if (forwardPosition >= 0) {
            availableTiles.Add(forwardPosition);
        }
        return randPos;
    }

    /// <summary>
    /// Raises OnLevelDespawned two unscaled seconds after Despawn, so the despawn effects have time
    /// to run first.
    /// </summary>
    private IEnumerator DespawnLevel() {

        yield return new WaitForSecondsRealtime(2f);
        if (OnLevelDespawned != null) {
            OnLevelDespawned();
        }
    }

    /// <summary>
    /// Main spawn sequence for a normal level: tiles, a two-second pause, then the player, enemies,
    /// bits, letters, fruits, a powerup and coins, and finally a rebuilt free-cell pool and
    /// OnLevelSpawned.
    /// </summary>
    private IEnumerator SpawnLevel() {

        // Spawn tiles
        SpawnTiles();

		// WaitForSecondsRealtime ignores Time.timeScale, so the pause lasts the same even while
		// the game is paused or slowed.
		yield return new WaitForSecondsRealtime(2.0f);

        // Level sanity check
        if (CurrentLevel == null) {
            yield break;
        }

        // Build list of available tiles
        availableTiles.AddRange(CurrentLevel.Tiles);
        // Spawn cells for the player, enemies and bits are taken out of the pool so random
        // placement cannot drop items on them.
        foreach (int position in CurrentLevel.PlayerSpawns) {
            availableTiles.Remove(position);
        }
        foreach (int position in CurrentLevel.EnemySpawns) {
            availableTiles.Remove(position);
        }
        foreach (int position in CurrentLevel.BitSpawns) {
            availableTiles.Remove(position);
        }

        // Spawn player
        SpawnPlayer();

        // Spawn enemies
        SpawnEnemies();

        // Spawn bits
        SpawnBits();

        // Spawn letters
        if (AllowSpawnLetters()) {
            SpawnLetters();
        }

        // Spawn fruits
        SpawnFruits();

        // Spawn Powerups
        SpawnPowerups();

        // Spawn coins
        SpawnCoins();

        // Build the list of free spots the coins can spawn at
        foreach (int position in CurrentLevel.PlayerSpawns) {
            // Player and enemy spawn cells are free again for coins and later placements. Bit
            // spawn cells stay out of the pool.
            availableTiles.Add(position);
        }
        foreach (int position in CurrentLevel.EnemySpawns) {
            availableTiles.Add(position);
        }
        // Cells now held by items are taken out again. Items not yet placed have LevelPosition -1,
        // and removing -1 changes nothing.
        foreach (Bit bit in bits) {
            availableTiles.Remove(bit.LevelPosition);
        }
        foreach (Coin coin in coins) {
            availableTiles.Remove(coin.LevelPosition);
        }
        foreach (Fruit fruit in fruits) {
            availableTiles.Remove(fruit.LevelPosition);
        }
        foreach (Powerup pow in powerups) {
            availableTiles.Remove(pow.LevelPosition);
        }
        foreach (Letter letter in letters) {
            availableTiles.Remove(letter.LevelPosition);
        }

        // OnLevelSpawned is raised one more second later, after everything has been placed.
        yield return new WaitForSecondsRealtime(1.0f);
        // evel finished loading
        if (OnLevelSpawned != null) {
            OnLevelSpawned();
        }
    }

    /// <summary>
    /// Letters need the Word objective, and they are left out in arcade mode.
    /// </summary>
    private bool AllowSpawnLetters() {

        // Letters are never spawned in arcade mode
        if (UserDetails.ARCADEMODE) {
            return false;
        }

        return CurrentLevel.HasObjective(Objective.Word);
    }

    /// <summary>
    /// Bonus level sequence: tiles, a two-second pause, the player and coins. There are no enemies,
    /// bits, letters, fruits or powerups.
    /// </summary>
    private IEnumerator SpawnBonusLevel() {
        // Spawn tiles
        SpawnTiles();

		yield return new WaitForSecondsRealtime(2.0f);

        // Level sanity check
        if (CurrentLevel == null) {
            yield break;
        }

        // Build list of available tiles
        availableTiles.AddRange(CurrentLevel.Tiles);
        // Keeps coins off the player's spawn cells while they are placed.
        foreach (int position in CurrentLevel.PlayerSpawns) {
            availableTiles.Remove(position);
        }

        // Spawn player
        SpawnPlayer();

        // Spawn coins
        SpawnCoins();

        // Build the list of free spots the coins can spawn at
        foreach (int position in CurrentLevel.PlayerSpawns) {
            // Gives the player spawn cells back to the pool after coins have been placed.
            availableTiles.Add(position);
        }
                
        yield return new WaitForSecondsRealtime(1.0f);

        // evel finished loading
        if (OnLevelSpawned != null) {
            OnLevelSpawned();
        }

        // Clears the handle at the end, so Despawn does not try to stop a coroutine that has
        // already finished.
        LevelSpawning = null;
    }

    /// <summary>
    /// Creates one tile per index in CurrentLevel.Tiles, picks a prefab for each, and sets the
    /// material of plain tiles. Teleporters and triggers are linked after all tiles exist.
    /// </summary>
    private void SpawnTiles() {

        bool isColourInLevel = CurrentLevel.HasObjective(Objective.ColourIn);
        // ColourIn levels start grey; TouchTile paints tiles as they are touched.
        Theme theme = isColourInLevel ? greyscaleTheme : CurrentTheme;

        tileThemeCycler.BeginCycle(themes, CurrentTheme, greyscaleTheme);

        // Disabled all the prefabs before copying them
        tilePrefab.gameObject.SetActive(false);
        // Copies of an inactive prefab start inactive, so each tile is fully set up before it is
        // activated and Spawn is called. The prefabs are switched back on at the end of the
        // method.
        teleporterPrefab.gameObject.SetActive(false);
        triggerPrefab.gameObject.SetActive(false);
        movableTilePrefab.gameObject.SetActive(false);

        bool hasTeleporters = CurrentLevel.HasTeleporters;
        bool hasTriggers = CurrentLevel.HasTriggers;

        // With Width 5, index 12 gives x = 2 and y = 2.
        foreach (int pos in CurrentLevel.Tiles) {
            int x = pos % CurrentLevel.Width;
            int y = pos / CurrentLevel.Width;

            bool isTeleporter = hasTeleporters && CurrentLevel.IsTeleporter(pos);
            bool isTrigger = hasTriggers && CurrentLevel.IsTrigger(pos);
            // Movable tiles are only looked for on levels that have triggers.
            bool isMovableTile = hasTriggers && CurrentLevel.IsMovableTile(pos);
            bool isNormalTile = !isTeleporter && !isTrigger && !isMovableTile;

            // Create data and tile objects
            LevelTile tilePrefabObj = tilePrefab;
            // If an index matches more than one kind, teleporter wins over trigger, and trigger
            // wins over movable tile.
            if (isTeleporter) {
                tilePrefabObj = teleporterPrefab;
            }
            else if (isTrigger) {
                tilePrefabObj = triggerPrefab;
            }
            else if (isMovableTile) {
                tilePrefabObj = movableTilePrefab;
            }

            // Tiles are children of the controller, so their local positions match the grid space
            // used by GetLevelPosition.
            LevelTile tileObject = Instantiate(tilePrefabObj, transform, false);
            tileObject.name = string.Format("{0}-{1}x{2}", CurrentLevel.name, x, y);
            tileObject.transform.localPosition = GetLevelPosition(x, y) + tileOffset;
            tileObject.LevelPosition = pos;

            // Use the assigned material skin
            tileObject.HasBeenTouched = false;

            // Only plain tiles get a theme material here; teleporters and triggers get theirs from
            // LinkTeleporters and LinkTriggers.
            if (isNormalTile) {

                tileObject.GetMeshRenderer().material = theme.Random;
                if (!isColourInLevel) {
                    tileThemeCycler.AddTile(tileObject);
                }
            }

            tiles.Add(tileObject);
            tileObject.gameObject.SetActive(true);
            tileObject.Spawn();
        }

        // Linking needs every tile to exist first, so it runs after the loop.
        if (hasTeleporters) {
            LinkTeleporters();
        }

        if (hasTriggers) {
            LinkTriggers();
        }

        tilePrefab.gameObject.SetActive(true);
        teleporterPrefab.gameObject.SetActive(true);
        triggerPrefab.gameObject.SetActive(true);
        movableTilePrefab.gameObject.SetActive(true);
    }

    /// <summary>
    /// Pairs teleporter tiles from CurrentLevel.Teleporters, gives each pair a material set, and
    /// links them in both directions.
    /// </summary>
    private void LinkTeleporters() {

        // Link positions
        Level.TeleporterData[] teleporters = CurrentLevel.Teleporters;
        int numMaterialSets = teleporterMaterialCatalogue.materialSets.Length;

        // Logs an error when the number of pairs is at least the number of material sets; spawning
        // still continues.
        if (teleporters.Length >= numMaterialSets) {
            Debug.LogError("More teleporters then available teleporter materials!");
        }

        for (int i = 0; i < teleporters.Length; i++) {

            Level.TeleporterData data = teleporters[i];
            // as returns null when the tile at that index is not a LevelTeleporter; such pairs are
            // skipped below.
            LevelTeleporter A = tiles.Find((LevelTile tile) => tile.LevelPosition == data.positionA) as LevelTeleporter;
            LevelTeleporter B = tiles.Find((LevelTile tile) => tile.LevelPosition == data.positionB) as LevelTeleporter;

            if (A == null || B == null) {
                continue;
            }

            // Get a set of materials
            int materialSetIndex = Mathf.Clamp(i, 0, numMaterialSets - 1);
            // Clamping reuses the last set for extra pairs. With 3 sets and 5 pairs, pairs 3 and 4
            // both use set 2.
            MaterialSetsCatalogue.MatPair matpair = teleporterMaterialCatalogue.materialSets[materialSetIndex];
            A.SetMaterials(matpair.materials[0], matpair.materials[1]);
            B.SetMaterials(matpair.materials[0], matpair.materials[1]);

            // Link the teleporters together
            A.LinkToTeleporter(B);
            // After both links are made, A's materials are switched so the two ends of a pair do
            // not show the same material at the same moment.
            B.LinkToTeleporter(A);

            // Switch so the material is desynced for some tiles
            A.SwitchMaterials();
        }
    }

    /// <summary>
    /// Gives each trigger its material set and hooks the movable tiles it controls to its switch
    /// event.
    /// </summary>
    private void LinkTriggers() {

        Level.TriggerData[] triggers = CurrentLevel.Triggers;
        int numMaterialSets = triggerMaterialCatalogue.materialSets.Length;

        if (triggers.Length >= numMaterialSets) {
            Debug.LogError("More triggers then available trigger materials!");
        }

        for (int i = 0; i < triggers.Length; i++) {

            Level.TriggerData data = triggers[i];
            // Skipped when the tile at triggerPosition is missing or is not a LevelTrigger.
            LevelTrigger TRIGGER = tiles.Find((LevelTile tile) => tile.LevelPosition == data.triggerPosition) as LevelTrigger;

            if (TRIGGER == null) {
                continue;
            }

            // Get a set of materials
            int materialSetIndex = Mathf.Clamp(i, 0, numMaterialSets - 1);
            MaterialSetsCatalogue.MatPair matpair = triggerMaterialCatalogue.materialSets[materialSetIndex];

            // Each trigger material set is read as three entries: index 0 released, 1 pressed and
            // 2 for movable tiles.
            Material TRIGGER_RELEASED = matpair.materials[0];
            Material TRIGGER_PRESSED = matpair.materials[1];
            Material MOVABLE = matpair.materials[2];

            // The arguments go in pressed, released order, the reverse of the set's index order.
            TRIGGER.SetMaterials(TRIGGER_PRESSED, TRIGGER_RELEASED);

            // Gathers every tile whose index appears in data.positions; only the movable tiles
            // among them are used.
            List<LevelTile> LEVEL_TILES_AFFECTED_BY_TRIGGER = tiles.FindAll(
                (LevelTile tile) => Array.IndexOf(data.positions, tile.LevelPosition) >= 0
            );

            foreach (LevelTile item in LEVEL_TILES_AFFECTED_BY_TRIGGER) {

                LevelMovableTile mv = item as LevelMovableTile;

                if (mv != null) {
                    // Each trigger toggle then reaches every movable tile that is subscribed to
                    // it.
                    TRIGGER.OnSwitchToggle += mv.OnSwitchToggle;
                    mv.SetMaterial(MOVABLE);
                }
            }
        }
    }

    /// <summary>
    /// Creates the single player object and places it on a random player spawn cell, or on a free
    /// cell if the level has none.
    /// </summary>
    public void SpawnPlayer() {
            
        // Pick a random position or use a spot in the free positions pool
        int[] spawnPoints = CurrentLevel.PlayerSpawns;
        // A free cell taken here is not removed from the pool.
        int position = spawnPoints.Length > 0 ? spawnPoints.Random() : GetFreePosition();

        // Hide the prefab before copying it
        playerPrefab.gameObject.SetActive(false);
        // Created from an inactive prefab so Spawn runs only after the player has been positioned
        // and named.
        player = Instantiate(playerPrefab, transform, false);
        player.name = "Player";
        player.transform.localPosition = GetLevelPosition(position);
        player.LevelPosition = position;

        player.gameObject.SetActive(true);
        player.Spawn();

        // Enable the prefab again
        playerPrefab.gameObject.SetActive(true);
    }

    /// <summary>
    /// Creates one enemy per prefab in CurrentLevel.Enemies. In arcade mode, on some levels, it
    /// also adds a coin thief, then raises OnEnemiesSpawned.
    /// </summary>
    private void SpawnEnemies() {
            
        // Shuffle the spawn positions
        int[] spawnPoints = CurrentLevel.EnemySpawns;
        // The shuffle is done in place, so enemy i gets the i-th shuffled spawn cell. Enemies
        // beyond the number of spawn cells go to random free cells.
        spawnPoints.Shuffle();

        Enemy[] enemyPrefabs = CurrentLevel.Enemies;
        for (int i = 0; i < enemyPrefabs.Length; i++) {

            // The source prefab is switched off while it is copied and on again at the end of each
            // pass.
            enemyPrefabs[i].gameObject.SetActive(false);

            // Get the position to spawn at
            int randPos = i < spawnPoints.Length ? spawnPoints[i] : GetFreePosition();

            // Create the enemy
            Enemy enemy = Instantiate(enemyPrefabs[i], transform, false);
            enemy.transform.localPosition = GetLevelPosition( randPos );
            enemy.LevelPosition = randPos;
            // Storing the source prefab is what lets OnEnemyKilled queue a respawn of the same
            // kind.
            enemy.SourcePrefab = enemyPrefabs[i];
            // The animation layer index is the enemy count before this enemy is added, so each
            // enemy gets its own index: 0, 1, 2 and so on.
            enemy.GetComponent<EnemyAnimations>().SetLayers(enemies.Count);

            // Only objects whose exact type is Enemy are tinted; subclasses keep their own
            // colours.
            if (enemy.GetType() == typeof(Enemy)) {
                SetEnemyColour(enemy, enemy.seeker);
            }
            enemies.Add(enemy);
            enemy.gameObject.SetActive(true);
            enemy.Spawn();

            enemyPrefabs[i].gameObject.SetActive(true);
        }

        // Spawn coin thief
        if (UserDetails.ARCADEMODE 
                && UserDetails.ArcadeLevel > 4 && UserDetails.ArcadeLevel % 5 == 4) {
            // The thief appears on arcade levels 9, 14, 19 and so on: above 4, and leaving
            // remainder 4 when divided by 5.
            coinThiefPrefab.gameObject.SetActive(false);

            // It prefers the last shuffled enemy spawn cell, and uses a random free cell if that
            // cell is not in the pool.
            int firstSpawnPoint = spawnPoints[spawnPoints.Length - 1];
            if (!availableTiles.Contains(firstSpawnPoint)) {
                firstSpawnPoint = GetFreePosition();
            }

            Enemy coinThiefObj = Instantiate(coinThiefPrefab, transform, false);
            coinThiefObj.transform.localPosition = GetLevelPosition(firstSpawnPoint);
            coinThiefObj.LevelPosition = firstSpawnPoint;
            coinThiefObj.SourcePrefab = coinThiefPrefab;
            coinThiefObj.GetComponent<EnemyAnimations>().SetLayers(enemies.Count);
            enemies.Add(coinThiefObj);
            coinThiefObj.gameObject.SetActive(true);
            coinThiefObj.Spawn();

            coinThiefPrefab.gameObject.SetActive(true);
        }

        // The array is a snapshot of enemies and includes the coin thief when one was created.
        if (OnEnemiesSpawned != null) {
            OnEnemiesSpawned(enemies.ToArray());
        }
    }

    /// <summary>
    /// Creates one bit per Bit.eColor value in shuffled order, all grey and not collectable.
    /// bits[0] becomes the one to collect and bits[1] is shown as the next one.
    /// </summary>
    private void SpawnBits() {

        // Shuffle the spawn positions list
        int[] spawnPoints = CurrentLevel.BitSpawns;
        spawnPoints.Shuffle();

        // Pick a random bit order
        Bit.eColor[] colors = (Bit.eColor[])Enum.GetValues(typeof(Bit.eColor));
        // Shuffling the colour values gives a random collection order each level. Prefab i is
        // still matched to slot i, so bitPrefabs needs an entry for each colour.
        colors.Shuffle();

        for (int i = 0; i < colors.Length; i++) {

            // Copies start inactive; only the first two are activated, by OnBitCollected(null)
            // below.
            bitPrefabs[i].gameObject.SetActive(false);

            // Create the bit
            Bit bit = Instantiate(bitPrefabs[i], transform, false);
            bit.name = string.Format("Bit ({0})", colors[i]);
            bit.Color = colors[i];
            // Only the head of the bits list is made collectable, by OnBitCollected.
            bit.SetCollectable(false);

            bit.transform.position = new Vector3(bit.transform.position.x, bit.transform.position.y + 0.5f, bit.transform.position.z);
            // The grey, partly transparent icon marks bits that cannot be collected yet.
            bit.GetIcon().GetComponent<Renderer>().material.SetColor("_Color", new Color(.5f, .5f, .5f, .75f));

            // Spawn the bit on a free spawn position
            PositionCollectable(bit, i < spawnPoints.Length ? spawnPoints[i] : GetFreePosition());

            bits.Add(bit);
            collectables.Add(bit);
            bitPrefabs[i].gameObject.SetActive(true);

        }

        // Make the first bit collectable and spawn it
        Color active_col;
        // TryGetValue leaves active_col at its default value if the colour has no entry in
        // BitColoursInspector.
        BitColoursInspector.TryGetValue(bits[0].Color, out active_col);
        bits[0].GetIcon().GetComponent<Renderer>().material.SetColor("_Color", active_col);

        // Calling it with null removes nothing. It only makes bits[0] collectable and activates
        // the first two bits.
        OnBitCollected(null);
        if (OnBitsSpawned != null) {
            OnBitsSpawned(bits.ToArray());
        }
    }

    /// <summary>
    /// Places CurrentLevel.Coins coins on random free cells. The count is doubled by the MoreCoins
    /// bonus, and on bonus levels it is replaced by three quarters of the free pool less one.
    /// </summary>
    public void SpawnCoins() {

        int amountToSpawn = CurrentLevel.Coins;
        if (CharacterManager.Instance != null && CharacterManager.Instance.CurrentBonus == CharacterManager.CharacterBonus.MoreCoins) {
            amountToSpawn = amountToSpawn * 2;
        }

        if (GameManager.Instance != null && GameManager.Instance.IsBonusLevel) {
            // The arithmetic runs left to right on integers: with 21 free cells, (21 - 1) * 3 = 60
            // and 60 / 4 = 15 coins.
            amountToSpawn = (availableTiles.Count - 1) * 3/4;
        }

        coinPrefab.gameObject.SetActive(false);

        // Every coin takes its cell out of the pool through PositionCollectable, so coins do not
        // stack.
        for (int i = 0; i < amountToSpawn; i++) {

            int freePosition = GetFreePosition();
            // When the pool runs out, the remaining iterations are skipped, so fewer coins than
            // requested may spawn.
            if (freePosition < 0) {
                continue;
            }

            Coin coin = Instantiate(coinPrefab, transform, false);
            coin.name = "Coin";
            PositionCollectable(coin, freePosition);
            coins.Add(coin);
            collectables.Add(coin);
            coin.gameObject.SetActive(true);
            coin.Spawn();
        }

        coinPrefab.gameObject.SetActive(true);

        if (OnCoinsSpawned != null) {
            OnCoinsSpawned(coins.ToArray());
        }
    }
    
    /// <summary>
    /// Creates one inactive, unplaced fruit per Fruit.eFruitType value. Some are dropped from the
    /// collection queue, and the first remaining fruit is then shown.
    /// </summary>
    private void SpawnFruits() {
        
        // Spawn all the fruits and make them uncolletable
        Fruit.eFruitType[] types = (Fruit.eFruitType[])Enum.GetValues(typeof(Fruit.eFruitType));
        // Copies of the inactive prefab stay inactive until _SpawnFruitDelay activates them.
        fruitPrefab.gameObject.SetActive(false);

        for (int i = 0; i < types.Length; i++) {
            Fruit fruit = Instantiate(fruitPrefab, transform, false);
            fruit.name = string.Format("Fruit ({0})", types[i]);
            fruit.FruitType = types[i];
            // -1 marks a fruit that has not been placed yet; _SpawnFruitDelay places it on a free
            // cell when its turn comes.
            fruit.LevelPosition = -1;

            fruits.Add(fruit);
            collectables.Add(fruit);
        }

        fruitPrefab.gameObject.SetActive(true);

        if (OnFruitsSpawned != null) {
            OnFruitsSpawned(fruits.ToArray());
        }

        // Skips the first ArcadeFruit modulo type-count fruits. With 5 types and ArcadeFruit 7,
        // the first 2 are dropped. They stay in collectables and were already included in the
        // OnFruitsSpawned array.
        fruits.RemoveRange(0, (UserDetails.ArcadeFruit) % types.Length);

        // Spawn the first fruit and put it on a free position
        OnFruitCollected(null);
    }

    /// <summary>
    /// Creates one inactive letter per character of CurrentWord, in word order, and shows the first
    /// one on a free cell.
    /// </summary>
    private void SpawnLetters() {

        // Cache the current level
        string currentWord = CurrentWord;
        if (currentWord == null) {
            return;
        }

        letterPrefab.gameObject.SetActive(false);
        // Each character maps to eCharacter by its distance from 'A', so 'A' is 0 and 'C' is 2.
        for (int i = 0; i < currentWord.Length; i++) {

            // Create an instance of the letter prefab and store it
            Letter.eCharacter type = (Letter.eCharacter)(currentWord[i] - 'A');
            Letter letter = Instantiate(letterPrefab, transform, false);
            letter.name = string.Format("Letter ({0})", type);
            letter.Character = type;
            // Unplaced until OnLetterCollected reaches this letter; only the head of the list is
            // on the board.
            letter.LevelPosition = -1;

            letters.Add(letter);
            collectables.Add(letter);
        }

        letterPrefab.gameObject.SetActive(true);

        // Spawn the first collectable and place it in an empty spot
        OnLetterCollected(null);

        if (OnLettersSpawned != null) {
            OnLettersSpawned(letters.ToArray());
        }
    }

    /// <summary>
    /// Creates a single powerup, of a type forced by the character bonus or picked at random, and
    /// places it on a free cell.
    /// </summary>
    public void SpawnPowerups() {

        // Pick a random type which we do in selector rounds
        Powerup.ePowerupType type = Powerup.ePowerupType.None;

        CharacterManager charMan = CharacterManager.Instance;
        if (charMan != null) {
            // Other bonuses leave type as None, so the random choice below is used.
            switch (charMan.CurrentBonus) {
            case CharacterManager.CharacterBonus.RageOnly:
                type = Powerup.ePowerupType.Rage;
                break;
            case CharacterManager.CharacterBonus.SpeedOnly:
                type = Powerup.ePowerupType.Speed;
                break;
            }
        }

        if (type == Powerup.ePowerupType.None) {
            // Detonate is taken out of the random pool, so it is never picked here.
            var powerupTypes = new List<Powerup.ePowerupType>(CurrentLevel.AvailablePowerups);
            powerupTypes.Remove(Powerup.ePowerupType.Detonate);
            if (powerupTypes.Count > 0) {
                int randType = UnityEngine.Random.Range(0, powerupTypes.Count);
                // A repeat of the last collected type moves to the next entry, wrapping at the
                // end. With [Rage, Speed], last Rage and a roll of 0, Speed is chosen. With only
                // one type the wrap picks it again.
                if (powerupTypes[randType] == lastCollectedPowerup) {
                    randType++;
                }
                type = powerupTypes[randType % powerupTypes.Count];
            }
        }

        // Just incase
        if (type == Powerup.ePowerupType.None) {
            // Nothing spawns when no type is forced and the level offers no powerup other than
            // Detonate.
            return;
        }

        // Create an instance of the powerup prefab and store it
        powerupPrefab.gameObject.SetActive(false);
        Powerup createdPowerup = Instantiate(powerupPrefab, transform, false);
        createdPowerup.name = string.Format("Powerup ({0})", type);
        createdPowerup.PowerupType = type;
        // Unplaced until OnPowerupCollected(null) below puts it on a free cell.
        createdPowerup.LevelPosition = -1;

        powerups.Add(createdPowerup);
        collectables.Add(createdPowerup);
        powerupPrefab.gameObject.SetActive(true);

        // Spawn the first powerup and place it in an empty spot
        OnPowerupCollected(null);

        if (OnPowerupsSpawned != null) {
            OnPowerupsSpawned(powerups.ToArray());
        }
    }

    #region Collectable Callbacks
    /// <summary>
    /// Puts a collectable on a cell, adds the cell's coordinates to its name, and takes the cell
    /// out of the pool.
    /// </summary>
    private void PositionCollectable(Collectable collectable, int position) {

        // With Width 5, position 7 gives x = 2 and y = 1, and the name gets the suffix "-2x1".
        int x = position % CurrentLevel.Width;
        int y = position / CurrentLevel.Width;
        collectable.name += string.Format("-{0}x{1}", x, y);
        collectable.transform.localPosition = GetLevelPosition(x, y);
        collectable.LevelPosition = position;

        // Remove the tile from the available pool because its taken
        availableTiles.Remove(position);
    }

    /// <summary>
    /// Returns a cell to the pool, skipping it when it is already there, so the same cell is never
    /// added twice by this method.
    /// </summary>
    public void FreePosition(int position) {

        // This is so bits dont keep reinserting their position each time they move
        if (!availableTiles.Contains(position)) {
            availableTiles.Add(position);
        }
    }

    /// <summary>
    /// Runs for each collectable despawn while subscribed. A despawned powerup that was still live
    /// gets a replacement in 5 seconds, and the collectable's cell goes back to the pool.
    /// </summary>
    private void OnCollectableDespawn(Collectable collectable) {

        // The exact-type check plus a successful Remove means only a live powerup schedules a
        // replacement.
        if (collectable.GetType() == typeof(Powerup) && powerups.Remove(collectable as Powerup)) {
            SpawnPowerupDelayed(5f);
        }

        // Cells are freed only for collectables this controller still tracks, so a second despawn
        // does not free the same cell again.
        if (collectables.Remove(collectable)) {
            FreePosition(collectable.LevelPosition);
        }
    }

    /// <summary>
    /// Drops a dead enemy, queues its respawn, makes sure the respawner is running, and raises
    /// OnAllEnemiesKilled when none are left.
    /// </summary>
    private void OnEnemyKilled(Enemy enemy) {

        // Remove fails for an enemy that is not tracked, so a second kill report is logged and
        // ignored.
        if (!enemies.Remove(enemy)) {
            Debug.LogError("OnEnemyKilled has been called for an enemy that is already dead?");
            return;
        }

        // Respawn unless this is a spawner enemy
        if (enemy.SourcePrefab != null) {

            // Five seconds by default. If the player holds Detonate, the Detonate duration is
            // added, so the enemy returns after that effect ends.
            float respawnDelay = 5f;
            if (this.Player != null && this.Player.CurrentPowerup == Powerup.ePowerupType.Detonate) {
                respawnDelay += Powerup.GetPowerupDuration(Powerup.ePowerupType.Detonate);
            }

            enemyRespawns.Add(new EnemyRespawnData() {
                Time = respawnDelay,
                Prefab = enemy.SourcePrefab
            });
        }

        // One respawner serves every pending entry; it clears its own handle when it stops.
        if (EnemyRespawner == null) {
            EnemyRespawner = StartCoroutine(_RespawnEnemies());
        }

        // Respawns are queued above, so OnAllEnemiesKilled can fire while enemies are still due to
        // return.
        if (enemies.Count > 0) {
            return;
        }

        // Last enemy is dead /;
        if (OnAllEnemiesKilled != null) {
            OnAllEnemiesKilled();
        }
    }

    /// <summary>
    /// Advances the bit queue. The new head becomes collectable and gets its palette colour, and
    /// the bit after it is activated as a preview. With none left, OnAllBitsCollected is raised.
    /// </summary>
    private void OnBitCollected(Bit bit) {
        
        // Bits are collected in list order, so the head of the list is always the current target.
        bits.Remove(bit);
        if (bits.Count > 0) {
            Bit next = bits[0];
            next.SetCollectable(true);

            Color active_col;
            BitColoursInspector.TryGetValue(bits[0].Color, out active_col); 
            bits[0].GetIcon().GetComponent<Renderer>().material.SetColor("_Color", active_col);

            if (!next.gameObject.activeSelf) {
                next.gameObject.SetActive(true);
                next.Spawn();
            }

            // The second bit is activated, but it stays grey and cannot be collected until it
            // reaches the head of the list.
            Bit nextNext = bits.Count > 1 ? bits[1] : null;
            if (nextNext != null && !nextNext.gameObject.activeSelf) {
                nextNext.gameObject.SetActive(true);
                nextNext.Spawn();
            }
        }
        else if (OnAllBitsCollected != null) {
            OnAllBitsCollected();
        }
    }

    /// <summary>
    /// When the last coin is collected, OnAllCoinsCollected is raised and a new batch is spawned at
    /// once.
    /// </summary>
    private void OnCoinCollected(Coin coin) {
        
        coins.Remove(coin);
        if (coins.Count > 0) {
            return;
        }

        if (OnAllCoinsCollected != null) {
            OnAllCoinsCollected();
        }

        // The new batch uses the current pool and the same coin count rules.
        SpawnCoins();
    }

    /// <summary>
    /// Queues the next fruit after a delay. The null call from SpawnFruits uses no delay, while a
    /// real collection reads FruitRespawnDelay from Unity RemoteSettings, defaulting to 0.
    /// </summary>
    private void OnFruitCollected(Fruit fruit) {

        bool wasInList = fruits.Remove(fruit);
        if (fruits.Count > 0) {

            // Stop all spawn delay coroutines and take a break ..
            if (FruitRespawner != null) {
                StopCoroutine(FruitRespawner);
            }

            // wasInList is false for the null call, which is how the first fruit of a level
            // appears at once.
            float delay = wasInList ? RemoteSettings.GetFloat("FruitRespawnDelay", 0f) : 0f;
            FruitRespawner = StartCoroutine(_SpawnFruitDelay(delay));
        }
        else if (wasInList && OnAllFruitsCollected != null) {
            OnAllFruitsCollected();
        }   
    }

    /// <summary>
    /// Letters are collected in word order. After each one, the next letter is placed on a free
    /// cell and activated; after the last, OnAllLettersCollected is raised.
    /// </summary>
    private void OnLetterCollected(Letter letter) {

        bool wasInList = letters.Remove(letter);
        if (letters.Count > 0) {
            Letter next = letters[0];

            // Place the letter in an empty spot
            if (next.LevelPosition < 0) {
                // A letter's cell is chosen only when it reaches the head of the list, so it uses
                // whatever cells are free at that moment.
                PositionCollectable(next, GetFreePosition());
            }

            if (!next.gameObject.activeSelf) {
                next.gameObject.SetActive(true);
                next.Spawn();
            }
        }
        else if (wasInList && OnAllLettersCollected != null) {
            OnAllLettersCollected();
        }
    }

    /// <summary>
    /// Records the collected type, shows the next queued powerup if there is one, or raises
    /// OnAllPowerupsCollected and schedules a new powerup after the default delay.
    /// </summary>
    private void OnPowerupCollected(Powerup powerup) {

        if (powerup != null) {
            lastCollectedPowerup = powerup.PowerupType;
        }

        // Called with null from SpawnPowerups; Remove(null) finds nothing, so only the new powerup
        // is placed.
        powerups.Remove(powerup);
        if (powerups.Count > 0) {
            Powerup next = powerups[0];

            // Place the collectables in an empty spot
            if (next.LevelPosition < 0) {
                PositionCollectable(next, GetFreePosition());
            }

            if (!next.gameObject.activeSelf) {
                next.gameObject.SetActive(true);
                next.Spawn();
            }
        }
        else {
            if (OnAllPowerupsCollected != null) {
                OnAllPowerupsCollected();
            }

            // The default 8 seconds applies here; OnCollectableDespawn uses 5.
            SpawnPowerupDelayed();
        }
    }

    /// <summary>
    /// Restarts the powerup timer, so only the most recent request spawns a powerup.
    /// </summary>
    public void SpawnPowerupDelayed(float delay = 8f) {
        
        if (PowerUpSpawning != null) {
            StopCoroutine(PowerUpSpawning);
            PowerUpSpawning = null;
        }

        PowerUpSpawning = StartCoroutine(_SpawnPowerupDelayed(delay));
    }

    private IEnumerator _SpawnPowerupDelayed(float delay) {

        // Scaled time, so this wait stretches or stops with Time.timeScale, unlike the realtime
        // waits used in level spawning.
        yield return new WaitForSeconds(delay);
      
        SpawnPowerups();

        PowerUpSpawning = null; // Done .. clear multiple incidents
    }

    /// <summary>
    /// Each frame, counts down the pending respawns and spawns those that are due. It stops when
    /// none are pending or when MenuManager reports a state other than InGame_Active. Entries still
    /// pending then wait for the next OnEnemyKilled to start it again.
    /// </summary>
    private IEnumerator _RespawnEnemies() {

        // Waiting one frame lets the kill that started this coroutine finish first.
        yield return null;

        if (CurrentLevel == null) {
            yield break;
        }

        int spawnIndex = 0;
        
        int[] enemySpawnPoints = CurrentLevel.EnemySpawns;
        // Shuffled once per run. spawnIndex then walks the cells in a circle, so consecutive
        // respawns try different cells.
        enemySpawnPoints.Shuffle();

        while (enemyRespawns.Count > 0 &&
            (MenuManager.Instance == null || MenuManager.Instance.MenuState == MenuManager.State.InGame_Active)) {

            // Timer knockdown and respawn if available
            for (int i = enemyRespawns.Count; i --> 0; ) {

                // Knockdown timer
                var data = enemyRespawns[i];
                // List indexers return a copy of a struct, so the changed timer has to be written
                // back into the list.
                data.Time -= Time.deltaTime;
                enemyRespawns[i] = data;

                if (data.Time > 0) {
                    continue;
                }

                // Attempt to respawn this enemy

                int spawnPoint = -1;
                // Tries each spawn cell at most once, starting where the last search stopped, and
                // takes the first one that is in the free pool.
                for (int fp = 0; fp < enemySpawnPoints.Length; fp++) {
                    int pos = enemySpawnPoints[spawnIndex];
                    spawnIndex = (spawnIndex + 1) % enemySpawnPoints.Length;

                    if (availableTiles.Contains(pos)) {
                        spawnPoint = pos;
                        break;
                    }
                }

                // No free spawn points? Attempt to search the pool..
                if (spawnPoint < 0) {
                    // Falls back to any free cell away from the player.
                    spawnPoint = GetFreePosition();
                }
                if (spawnPoint < 0) {
                    // With no cell free, this frame's pass ends and the same entries are tried on
                    // the next frame.
                    break;
                }

                data.Prefab.gameObject.SetActive(false);

                // Create the enemy
                Enemy enemy = Instantiate(data.Prefab, transform, false);
                enemy.transform.localPosition = GetLevelPosition(spawnPoint);
                enemy.LevelPosition = spawnPoint;
                enemy.SourcePrefab = data.Prefab;
                enemy.GetComponent<EnemyAnimations>().SetLayers(enemies.Count);

                if (enemy.GetType() == typeof(Enemy)) {
                    SetEnemyColour(enemy, enemy.seeker);
                }

                enemies.Add(enemy);
                enemy.gameObject.SetActive(true);
                enemy.Spawn();
                // The respawn is marked through SetRespawn, which initial spawns do not call.
                enemy.SetRespawn();

                data.Prefab.gameObject.SetActive(true);

                // Remove this respawn data as no longer necessary
                enemyRespawns.RemoveAt(i);
            }

            yield return null; // Recalculate next loop cycle
        }

        // Clearing the handle lets OnEnemyKilled start a new respawner later.
        EnemyRespawner = null;
    }

    /// <summary>
    /// After a scaled-time delay, places the head of the fruit queue on a free cell and activates
    /// it, unless the level has been unloaded or the queue is empty.
    /// </summary>
    private IEnumerator _SpawnFruitDelay(float delay) {

        yield return new WaitForSeconds(delay);
        
        if (CurrentLevel == null) {
            yield break;
        }

        if (fruits == null || fruits.Count <= 0) {
            yield break;
        }

        // Spawn the next fruit and put it on a free position
        Fruit next = fruits[0];
        // Only unplaced fruit gets a cell, so a fruit that is already placed keeps its cell.
        if (next.LevelPosition < 0) {
            PositionCollectable(next, GetFreePosition());
        }
        if (!next.gameObject.activeSelf) {
            next.gameObject.SetActive(true);
            next.Spawn();
        }
    }
    #endregion

    #region Setup
    /// <summary>
    /// Registers the singleton, locks portrait orientation, subscribes to the static actor events,
    /// and fills the bit colour table.
    /// </summary>
    private void Awake() {

        Instance = this;
        Screen.orientation = ScreenOrientation.Portrait;

        // These are static events, so the handlers stay subscribed until OnDestroy removes them.
        Collectable.OnCollectableDespawn += OnCollectableDespawn;
        Enemy.OnEnemyKilled += OnEnemyKilled;
        Bit.OnBitCollected += OnBitCollected;
        Coin.OnCoinCollected += OnCoinCollected;
        Fruit.OnFruitCollected += OnFruitCollected;
        Letter.OnLetterCollected += OnLetterCollected;
        Powerup.OnPowerupCollected += OnPowerupCollected;

        Color col;
        // Each HTML colour string is parsed into col and stored under the bit colour of the same
        // line; Add throws if a key is already present.
        ColorUtility.TryParseHtmlString("#47BDFAFF", out col);
        BitColoursInspector.Add(Bit.eColor.Blue, col);
        ColorUtility.TryParseHtmlString("#6AFF35FF", out col);
        BitColoursInspector.Add(Bit.eColor.Green, col);
        ColorUtility.TryParseHtmlString("#35FFAFFF", out col);
        BitColoursInspector.Add(Bit.eColor.Turquoise, col);
        ColorUtility.TryParseHtmlString("#FC67E2FF", out col);
        BitColoursInspector.Add(Bit.eColor.Pink, col);
        ColorUtility.TryParseHtmlString("#FF5034FF", out col);
        BitColoursInspector.Add(Bit.eColor.Red, col);
        ColorUtility.TryParseHtmlString("#FFA70FFF", out col);
        BitColoursInspector.Add(Bit.eColor.Orange, col);
        ColorUtility.TryParseHtmlString("#FDE228FF", out col);
        BitColoursInspector.Add(Bit.eColor.Yellow, col);
        ColorUtility.TryParseHtmlString("#AA4AFBFF", out col);
        BitColoursInspector.Add(Bit.eColor.Purple, col);
    }

    /// <summary>
    /// Unsubscribes from every static event subscribed in Awake, so a destroyed controller no
    /// longer receives callbacks.
    /// </summary>
    private void OnDestroy() {

        Collectable.OnCollectableDespawn -= OnCollectableDespawn;
        Enemy.OnEnemyKilled -= OnEnemyKilled;

        Bit.OnBitCollected -= OnBitCollected;
        Coin.OnCoinCollected -= OnCoinCollected;
        Fruit.OnFruitCollected -= OnFruitCollected;
        Letter.OnLetterCollected -= OnLetterCollected;
        Powerup.OnPowerupCollected -= OnPowerupCollected;
    }
    #endregion
}
