/*
 * Lays out up to 120 level slots along a zigzag track of tiles, with short side branches to bonus
 * levels, and scrolls the whole map diagonally under a fixed camera by moving this object's
 * transform. Enabling runs Spawn, which clears old tiles, builds link, level and bonus tiles,
 * jumps to a level near the player's progress and starts the UpdateInput coroutine. UpdateInput
 * treats a press released within scrollThreshold pixels as a tap that raycasts for a level to
 * start, and a longer drag as a change to scroll plus a release velocity. Update then applies
 * friction and edge bounce to that shared scroll value and eases the transform toward it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Overworld : MonoBehaviour
{
    /// <summary>
    /// Track steps per level: each level after the first is preceded by spawnSpacing - 1 link
    /// tiles, so level i sits at track step i * 3.
    /// </summary>
    public const int spawnSpacing = 3;
    /// <summary>
    /// Slots are built regardless of content; those at or beyond GameManager.LevelCount get the
    /// greyscale theme and stay locked.
    /// </summary>
    public const int spawnLevelCount = 120;
    /// <summary>
    /// How far, in scroll units, the map may overshoot either end; also the overshoot at which
    /// release velocity is fully damped.
    /// </summary>
    public const float scrollBounce = 4f;

    [SerializeField] private GameObject comingSoon;
    [SerializeField] private Theme greyscaleTheme;

    [SerializeField] private new Camera camera;

    [Header("Scrolling")]
    [SerializeField] private float scrollOffset;
    [SerializeField, Tooltip("Speed multiplier for release velocity.")] private float scrollSpeed;
    [SerializeField, Tooltip("Amount of distance before a scroll begins (in pixels).")] private float scrollThreshold;
    /// <summary>
    /// Per-frame multiplier on scrollVelocity in Update; values below 1 make a flick slow down.
    /// </summary>
    [SerializeField] private float scrollFriction;
    [SerializeField] private PopUpPanel GameStartPopUp;

    [Header("Prefabs")]
    [SerializeField] private LevelTile tilePrefab;
    [SerializeField] private OverworldLevel levelPrefab;
    [SerializeField] private OverworldBonusLevel bonusPrefab;

    public static event Action OnOverworldSpawned, OnOverworldDespawned;
    /// <summary>
    /// True only while a drag past the threshold is held; it blocks Update's snap-back so the map
    /// can be pulled past the edges.
    /// </summary>
    bool isScrolling;
    /// <summary>
    /// Map position in track steps (level * spawnSpacing), written by input and jumps and read by
    /// Update every frame.
    /// </summary>
    float scroll;
    /// <summary>
    /// Distance added to scroll each frame after a drag is released; reset to zero on each new
    /// press.
    /// </summary>
    float scrollVelocity;

    /// <summary>
    /// Every spawned tile, kept so Despawn can remove them; its count also sets the scroll limits.
    /// </summary>
    List<LevelTile> tiles = new List<LevelTile>();
    /// <summary>
    /// Levels that need a specific character; Refresh re-evaluates only these.
    /// </summary>
    List<OverworldLevel> characterLevels = new List<OverworldLevel>();

    public void Refresh()
    {
        // Re-runs each character-gated level's setup so a change of selected or owned character
        // shows without rebuilding the map.
        foreach (OverworldLevel characterLevel in characterLevels)
        {
            characterLevel.Refresh();
        }
    }

    void Despawn()
    {
        // Stops the previous UpdateInput coroutine so a respawn leaves one input loop running.
        StopAllCoroutines();

        foreach (LevelTile tile in tiles)
        {
            // Tiles already destroyed compare equal to null under Unity's object rules and are
            // skipped.
            if (tile)
            {
                tile.Despawn();
            }
        }

        tiles.Clear();
        comingSoon.SetActive(false);
        OnOverworldDespawned?.Invoke();
    }

    void Spawn()
    {
        // Clears any earlier map first, so calling Spawn again does not stack tiles.
        Despawn();

        characterLevels.Clear();

        int levelCount = GameManager.Instance.LevelCount;
        int bonusLevelCount = GameManager.Instance.BonusLevelCount;
        var themes = LevelController.Instance.Themes;
        var player_details = UserDetails.playerdetails;

        var bonusCount = 0;

        for (var i = 0; i < spawnLevelCount; ++i)
        {
            // Base loop for creating levels in the OverWorld 
            var theme = i < levelCount ? themes[i / 10] : greyscaleTheme;
            // Track step just before this level's links: for i = 1 it is 1, giving links at steps
            // 1 and 2 and the level at 3.
            var position = i * spawnSpacing - spawnSpacing + 1;

            // Level 0 has no predecessor, so it gets no link tiles and sits at step 0.
            if (i != 0)
            {
                // Spawns the Lily Pads that people jump from level select to eachother
                for (int j = 0; j < spawnSpacing - 1; ++j)
                {
                    var link = SpawnTile(position: GetTilePosition(position + j), theme: theme);
                    link.Spawn();
                    tiles.Add(link);
                }
            }

            var position0 = GetTilePosition(position + spawnSpacing - 1);
            var levelTile = SpawnTile(position: position0, theme: theme);

            // Parented to its tile with localPosition -tileOffset, the negative of the offset
            // SpawnTile gives the tile itself.
            var level = UnityEngine.Object.Instantiate<OverworldLevel>(levelPrefab, levelTile.transform, false);
            level.name = string.Format("Level-{0}", i + 1);
            level.transform.localPosition = -LevelController.tileOffset;
            level.transform.rotation = Quaternion.identity;
            // Unlocked only for real levels up to HighestLevel; current only at HighestLevel,
            // which makes that tile flash; levelStars is read only for indices below LevelCount.
            level.SetLevel(i, 
                i < levelCount && i <= player_details.HighestLevel,
                i == player_details.HighestLevel,
                i < levelCount ? player_details.levelStars[i] : 0);

            if (level.CharacterRequired != null)
            {
                characterLevels.Add(level);
            }

            levelTile.Spawn();
            tiles.Add(levelTile);

            // Bonus branches hang off these eleven fixed level indices; bonusCount numbers them in
            // order, so the branch at index 4 is bonus 0.
            if (i == 4 || i == 8 || i == 18 || i == 28 || i == 38 || i == 48 || i == 58 || i == 68 || i == 78 || i == 88 || i == 98)
            {
                // Indices divisible by 4 (4, 8, 28, 48, 68, 88) branch along grid +y, the rest
                // (18, 38, 58, 78, 98) along grid +x.
                var sign = i % 4 == 0 ? Vector2.up : Vector2.right;
                // Branches beyond BonusLevelCount keep their place but use the greyscale theme.
                theme = bonusCount < bonusLevelCount ? theme : greyscaleTheme;
                // Two link tiles at one and two steps from the level, then the bonus tile at
                // three.
                for (var j = 1; j < 3; ++j)
                {
                    var link = SpawnTile(position: position0 + (sign * j), theme: theme);
                    link.Spawn();
                    tiles.Add(link);
                }

                var bonusTile = SpawnTile(position: position0 + sign * 3, theme: theme);

                var bonus = UnityEngine.Object.Instantiate<OverworldBonusLevel>(bonusPrefab, bonusTile.transform, false);
                bonus.name = string.Format("BonusLevel-{0}", bonusCount + 1);
                bonus.transform.localPosition = -LevelController.tileOffset;
                bonus.transform.rotation = Quaternion.identity;
                // When bonusLevelTimes is shorter than this bonus index, DateTime.MinValue is
                // used, which the bonus treats as already available. A bonus unlocks only once
                // HighestLevel is strictly above the level it branches from.
                if (player_details.bonusLevelTimes.Length > bonusCount)
                {
                    bonus.SetLevel(bonusCount, bonusCount < bonusLevelCount && i < player_details.HighestLevel, player_details.bonusLevelTimes[bonusCount]);
                }
                else
                {
                    bonus.SetLevel(bonusCount, bonusCount < bonusLevelCount && i < player_details.HighestLevel, DateTime.MinValue);
                }

                bonusTile.Spawn();
                tiles.Add(bonusTile);

                ++bonusCount;
            }
        }

        // Example: LevelCount 30 puts the marker at (45, 1, 45), above the grid point of track
        // step 90; Update repositions it each frame while the overworld menu is active.
        if (levelCount < spawnLevelCount)
        {
            // Displays 'More levels coming soon!'
            // Adds to the last level on the list of levels that is unlocked so player thinks they just need to finish this
            // to get more
            comingSoon.SetActive(true);
            comingSoon.transform.localPosition = Vector3.up +
                (new Vector3(0.5f, 0, 0.5f) * (levelCount * spawnSpacing));
        }

        scroll = 0;
        // Prefers the last level played, falling back to HighestLevel when LastLevelPlayed is
        // negative; the result is capped at LevelCount and moved back 5 levels, and JumpToLevel
        // clamps anything below 0.
        int maxLevelOrIndexOfOffTheMap = player_details.LastLevelPlayed < 0 ? player_details.HighestLevel : player_details.LastLevelPlayed;
        JumpToLevel(Mathf.Min(levelCount, maxLevelOrIndexOfOffTheMap) - 5);

        StartCoroutine(UpdateInput());

        OnOverworldSpawned?.Invoke();
    }

    Vector2 GetTilePosition(int position)
    {
        // Maps a track step to grid coordinates on a staircase of 6-tile runs; even runs advance
        // x, odd runs advance y. The +3 shift and the -3 on x put step 0 at (0, 0). Example: step
        // 3 becomes 6, run 1 offset 0, giving (3, 0); step 9 becomes 12, run 2 offset 0, giving
        // (3, 6).
        position += 3;

        var trackLength = 6; // How many tiles stretch along one direction
        var trackIndex = position / trackLength;
        var trackOffset = position % trackLength;

        var horizontal = 0;
        var vertical = 0;

        if (trackIndex % 2 == 0)
        {
            horizontal = (trackIndex / 2) * trackLength + trackOffset;
            vertical = ((trackIndex + 1) / 2) * trackLength;
        }
        else
        {
            horizontal = ((trackIndex + 1) / 2) * trackLength;
            vertical = (trackIndex / 2) * trackLength + trackOffset;
        }

        return new Vector2(horizontal - 3, vertical);
    }
    LevelTile SpawnTile(Vector2 position, Theme theme)
    {
        // Tiles are children of this object, so moving the transform scrolls all of them; grid x
        // goes to world z and grid y to world x before tileOffset is added, and each tile gets a
        // random material from the theme.
        var tile = Instantiate(tilePrefab, transform, false);
        tile.name = string.Format("Tile-{0:0}x{1:0}", position.x, position.y);
        tile.transform.localPosition = new Vector3(position.y, 0, position.x) + LevelController.tileOffset;
        tile.GetComponent<Renderer>().material = theme.Random;

        return tile;
    }

    // Scroll and input related

    void JumpToLevel(int level)
    {
        // Sets scroll to the level's track step, clamps it into the scrollable range and moves the
        // map there at once, unlike Update, which eases toward its target.
        var cameraSize = camera.orthographicSize;
        var cameraSkew = Mathf.Sin(camera.transform.rotation.eulerAngles.x * Mathf.Deg2Rad);

        scroll = level * spawnSpacing;

        // Escapes if past edge of board
        var tileHeight = .5f;
        var gridWorldOffset = (tiles.Count - 1f);
        // Visible span in tiles, less 5. Example: orthographicSize 5 and a 30° camera pitch give
        // 2*5/0.5 = 20, sqrt(400*0.5) ≈ 14.14, /0.5 ≈ 28.28, floored to 28, so 23; with 100 tiles
        // the upper limit is 99 - 23 = 76.
        var gridTilesOffset = Mathf.Floor(Mathf.Sqrt(Mathf.Pow(cameraSize * 2f / cameraSkew, 2f) * .5f) / tileHeight) - 5;
        var limitVertical = gridWorldOffset - gridTilesOffset;
        scroll = Mathf.Clamp(scroll, 0, limitVertical);

        // iso backs the map off along the view diagonal by the camera's ground reach; trans moves
        // it half a unit along -x and -z per scroll step.
        Vector3 iso = new Vector3(-1, 0, -1).normalized * (cameraSize / cameraSkew);
        Vector3 trans = new Vector3(-0.5f, 0, -0.5f) * (scroll + scrollOffset);

        transform.position = iso + trans;
    }
    void ScrollToLevel(int level)
    {
        // Only sets the target; Update eases the transform there over the following frames and may
        // pull it back inside the limits.
        scroll = level * spawnSpacing;
    }

    IEnumerator UpdateInput()
    {
        var characterManager = CharacterManager.Instance;
        var gameManager = GameManager.Instance;
        var menuManager = MenuManager.Instance;
        var musicManager = MusicManager.Instance;

        while (true)
        {
            // Waits for a fresh press; a button still held when the loop restarts is ignored until
            // it is pressed again.
            while (!Input.GetMouseButtonDown(0))
            {
                yield return null;
            }

            // A new press stops any remaining fling.
            scrollVelocity = 0f;
            var start = Input.mousePosition.y;

            // Holds until release or until the pointer moves scrollThreshold pixels vertically,
            // which decides tap versus drag.
            while (Input.GetMouseButton(0) && Mathf.Abs(Input.mousePosition.y - start) < scrollThreshold)
            {
                yield return null;
            }

            // While another menu, a popup or an input lock is active, the press is dropped and the
            // loop waits for the next one.
            if (menuManager.MenuState != MenuManager.State.Overworld) continue;
            if (menuManager.PopUpActivated) continue;
            if (!menuManager.AllowInput) continue;

            if (Mathf.Abs(Input.mousePosition.y - start) < scrollThreshold)
            {
                // Handle level selection when scroll hasn't passed the threshold yet

                var ray = camera.ScreenPointToRay(Input.mousePosition);
                // The mask excludes layer 5, Unity's built-in UI layer; trigger colliders are
                // still hit.
                var layer = 1 << 5;
                if (Physics.Raycast(ray, out var hit, camera.farClipPlane, ~layer, QueryTriggerInteraction.Collide))
                {
                    var level = hit.transform.GetComponent<OverworldLevel>();
                    if (level)
                    {
                        // Real levels that need a character switch the selection to it through the
                        // menu before the unlock check; slots past LevelCount have no data.
                        var data = level.Level < gameManager.LevelCount ? gameManager.Levels[level.Level] : null;
                        if (data != null && data.RequiresCharacter)
                        {
                            if (characterManager.CurrentCharacter.CharacterID != data.CharacterID)
                            {
                                // Here, data is expected to have its character id, which is guaranteed by proper level setup
                                menuManager.CharacterSelectButtonPressedForSpecificCharacter(characterManager.ReturnCharacterById(data.CharacterID));
                            }
                        }

                        if (level.IsUnlocked)
                        {
                            // Leaving the Overworld state makes both this loop and Update ignore
                            // input until the menu returns to it.
                            menuManager.MenuState = MenuManager.State.PreGame_Display;
                            gameManager.SpawnLevel(level.Level, true);
                            GameStartPopUp.OpenPanelPressed();
                            musicManager.PlayUISound(MusicManager.eUISound.Positive);
                        }
                        else
                        {
                            musicManager.PlayUISound(MusicManager.eUISound.Negative);
                        }
                    }
                    else
                    {
                        var levelBonus = hit.transform.GetComponent<OverworldBonusLevel>();
                        if (levelBonus)
                        {
                            // A bonus starts only when unlocked and its timer has run out.
                            if (levelBonus.IsUnlocked && levelBonus.IsAvailable)
                            {
                                menuManager.MenuState = MenuManager.State.PreGame_Display;
                                gameManager.SpawnBonusLevel(levelBonus.Level, true);
                                GameStartPopUp.OpenPanelPressed();
                                musicManager.PlayUISound(MusicManager.eUISound.Positive);
                            }
                            else
                            {
                                musicManager.PlayUISound(MusicManager.eUISound.Negative);
                            }
                        }
                    }
                }
            }
            else
            {
                var cameraSize = camera.orthographicSize;
                var cameraSkew = Mathf.Sin(camera.transform.rotation.eulerAngles.x * Mathf.Deg2Rad);
                // Same visible-span measure as JumpToLevel, without the -5; dragging one full
                // screen height moves scroll by this many steps.
                var magic = Mathf.Floor(Mathf.Sqrt(Mathf.Pow(cameraSize * 2f / cameraSkew, 2f) * 0.5f) / 0.5f); // .5 * sqrt(x^2+y^2) is the magic value to find distance between proper 2d isometric tiles

                var previous = Input.mousePosition.y;
                while (Input.GetMouseButton(0))
                {
                    isScrolling = true;
                    var current = Input.mousePosition.y;
                    var delta = current - previous;
                    // Example: with magic 28 on a 1000-pixel screen, dragging up 100 pixels lowers
                    // scroll by 2.8; dragging down raises it.
                    scroll += (-delta / Screen.height) * magic;
                    previous = current;
                    yield return null;
                }

                // Screen.dpi reports 0 when unknown, so 100 is assumed. Velocity is the last
                // frame's pointer movement in inches times scrollSpeed, divided by that frame's
                // time, with the sign flipped to match the drag.
                var dpi = Screen.dpi > 0 ? Screen.dpi : 100;
                scrollVelocity = (-(Input.mousePosition.y - previous) / dpi * scrollSpeed) / Time.unscaledDeltaTime;
                isScrolling = false;
            }
        }
    }

    void OnEnable()
    {
        Spawn();
    }
    void OnDisable()
    {
        Despawn();
    }
    void Update()
    {
        // Scroll physics and map movement pause entirely while another menu or a popup is active.
        if (MenuManager.Instance.MenuState != MenuManager.State.Overworld) return;
        if (MenuManager.Instance.PopUpActivated) return;

        if (Input.GetKeyDown(KeyCode.Home))
        {
            // Home eases back to the first level; End jumps straight to the level Spawn starts on.
            ScrollToLevel(0);
        }
        if (Input.GetKeyDown(KeyCode.End))
        {
            Details details = UserDetails.playerdetails;
            int maxLevelOrIndexOfOffTheMap = details.LastLevelPlayed < 0 ? details.HighestLevel : details.LastLevelPlayed;
            JumpToLevel(Mathf.Min(GameManager.Instance.LevelCount, maxLevelOrIndexOfOffTheMap) - 5);
        }

        var delta = Time.unscaledDeltaTime * 10;

        var cameraSize = camera.orthographicSize;
        var cameraSkew = Mathf.Sin(camera.transform.rotation.eulerAngles.x * Mathf.Deg2Rad);
        var magic = Mathf.Floor(Mathf.Sqrt(Mathf.Pow(cameraSize * 2f / cameraSkew, 2f) * 0.5f) / 0.5f);
        // This upper limit also subtracts spawnSpacing * 10 = 30 steps compared with
        // JumpToLevel's; with 100 tiles and magic 28 it is 100 - 30 - 1 - 23 = 46.
        var limitVertical = (tiles.Count - (spawnSpacing * 10)) - 1f - (magic - 5);

        // This is all custom dampening stuff
        scrollVelocity *= scrollFriction;

        // Past either end, velocity is damped in proportion to the overshoot and reaches zero at
        // scrollBounce; scroll -2 blends velocity halfway to 0.
        if (scroll < 0)
        {
            scrollVelocity = Mathf.Lerp(scrollVelocity, 0, -scroll / scrollBounce);
        }
        else if (scroll > limitVertical)
        {
            scrollVelocity = Mathf.Lerp(scrollVelocity, 0, (scroll - limitVertical) / scrollBounce);
        }

        // Tiny residual velocity is zeroed so the snap-back below can start.
        if (Mathf.Abs(scrollVelocity) < .01f)
        {
            scrollVelocity = 0f;
        }

        scroll += scrollVelocity;
        // Overshoot is capped at scrollBounce beyond each limit.
        scroll = Mathf.Clamp(scroll, -scrollBounce, limitVertical + scrollBounce);

        // Once released and still, scroll eases back inside the limits by delta (ten times frame
        // time) per frame.
        if (!isScrolling && scrollVelocity == 0f)
        {
            if (scroll < 0)
            {
                scroll = Mathf.Lerp(scroll, 0, delta);
            }
            else if (scroll > limitVertical)
            {
                scroll = Mathf.Lerp(scroll, limitVertical, delta);
            }
        }

        Vector3 iso = new Vector3(-1, 0, -1).normalized * (cameraSize / cameraSkew);
        Vector3 trans = new Vector3(-0.5f, 0, -0.5f) * (scroll + scrollOffset);

        // The transform follows the target with the same easing; after JumpToLevel it is already
        // there, so it stays put.
        transform.position = Vector3.Lerp(transform.position, iso + trans, delta);

        // Once the map has moved more than 150 units along local -x, the coming-soon marker is
        // parented to the camera just in front of it; otherwise it sits at a fixed point on the
        // map.
        if (transform.localPosition.x < -150)
        {
            comingSoon.transform.parent = camera.transform;
            comingSoon.transform.localPosition = new Vector3(0, 0, spawnSpacing + 2f);
        }
        else
        {
            comingSoon.transform.parent = transform;
            comingSoon.transform.localPosition = new Vector3(149.5f, 1f, 149.5f);
        }
    }
}
