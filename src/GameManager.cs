/*
 * Runs the game session: it sends play to the main menu, the overworld, normal levels, bonus
 * levels and arcade runs, and tracks progress in one shared sessionStats object. Awake subscribes
 * handlers to static events from LevelController, Player, Enemy and the collectible types. Those
 * handlers update sessionStats and award points through AddScore. SpawnLevel or SpawnBonusLevel
 * set the level number and bonus flag, then PhysicalLevelSpawn uses them to choose the level
 * array. Begin starts play once the pre-game display is up. A round ends through the Failure or
 * Victory coroutine, and a shared flag lets only the first of them run for each spawned level.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Awake reads the LevelController from this same GameObject with GetComponent, so the attribute
/// keeps that lookup from returning null.
/// </summary>
[RequireComponent(typeof(LevelController))]
public class GameManager : MonoBehaviour
{
    // SINGLETON
    private static GameManager instance = null;
    /// <summary>
    /// Returns the cached manager. Before Awake has assigned it, the getter searches the scene with
    /// FindObjectOfType. If no manager exists it returns null and searches again on the next
    /// access.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            return instance != null ? instance : (instance = FindObjectOfType<GameManager>());
        }
    }

    /// <summary>
    /// Added to the player's position so score and "+1" pop-ups appear half a unit above the
    /// player.
    /// </summary>
    public static readonly Vector3 scoreTextOffset = new Vector3(0f, 0.5f, 0f);

    /// <summary>
    /// SpawnOverworld raises OnGameBegin and SetMainMenu raises OnGameEnd. OnPlayerReceivedInput
    /// raises OnRoundBegin, and both Failure and Victory raise OnRoundEnd.
    /// </summary>
    public static event Action OnGameBegin;
    public static event Action OnGameEnd;
    public static event Action OnRoundBegin;
    public static event Action OnRoundEnd;

    //public
    public const float bitComboDuration = 3.0f;
    /// <summary>
    /// Every award goes through AddScore and can be doubled there. Bit and fruit awards are
    /// multiplied by running counts, bitComboDuration is the number of seconds Update waits before
    /// it resets the bit combo, and scoreForAllBits adds nothing.
    /// </summary>
    public const int scorePerTime = 25;
    public const int scorePerEnemy = 50;
    public const int scorePerBit = 50;
    public const int scorePerCoin = 1;
    public const int scorePerFruit = 50;
    public const int scorePerLetter = 50;
    public const int scorePerPowerup = 50;
    public const int scoreForAllBits = 0;
    public const int scoreForAllFruit = 500;
    public const int scoreForAllLetters = 500;
    /// <summary>
    /// Granted through UserDetails.AddCoins when OnAllLettersCollected fires, alongside the delayed
    /// letter bonus.
    /// </summary>
    public const int coinsForAllLetters = 10;

    // Main Control Systems
    [SerializeField]
    private CloudSpriteController cloudController;
    [SerializeField]
    private Overworld overworld;

    /// <summary>
    /// Level numbers are mapped onto these arrays with modulo in PhysicalLevelSpawn, so a number
    /// past the end reuses earlier entries. An empty array makes that modulo throw a
    /// DivideByZeroException.
    /// </summary>
    [SerializeField]
    private Level[] levels;
    [SerializeField]
    private Level[] bonusLevels;
    [SerializeField]
    private Level[] arcadeLevels;

    // Basic Properties
    public bool IsBonusLevel
    {
        // IsBonusLevel and CurrentLevel are stored inside sessionStats, so they reset whenever
        // sessionStats is replaced. For that reason SpawnLevel and SpawnBonusLevel assign them
        // only after building the new stats.
        get
        {
            return sessionStats.isBonusLevel;
        }
        private set
        {
            sessionStats.isBonusLevel = value;
        }
    }
    /// <summary>
    /// Zero-based; -1 marks the menu or overworld, when no level is loaded. Displayed text and
    /// analytics add 1.
    /// </summary>
    public int CurrentLevel
    {
        get
        {
            return sessionStats.level;
        }
        set
        {
            sessionStats.level = value;
        }
    }
    /// <summary>
    /// Counts only the normal levels; arcade levels are not included.
    /// </summary>
    public int LevelCount
    {
        get
        {
            return levels.Length;
        }
    }
    public int BonusLevelCount
    {
        get
        {
            return bonusLevels.Length;
        }
    }

    public SessionStats SessionStats
    {
        get
        {
            return sessionStats;
        }
    }
    /// <summary>
    /// Array.Clone makes a shallow copy, so callers cannot reorder the serialized array, but the
    /// Level objects inside are still shared.
    /// </summary>
    public Level[] Levels
    {
        get
        {
            return levels.Clone() as Level[];
        }
    }
    public Level[] BonusLevels
    {
        get
        {
            return bonusLevels.Clone() as Level[];
        }
    }
    public Level[] ArcadeLevels
    {
        get
        {
            return arcadeLevels.Clone() as Level[];
        }
    }

    /// <summary>
    /// Tears down any level in play and draws a backdrop for the player's highest level without
    /// starting play. Example with 20 levels and HighestLevel 23: the level is index 3 and the
    /// background index is 23 / 10 = 2. It also clears arcade mode and raises OnGameEnd.
    /// </summary>
    public void SetMainMenu()
    {
        if (levelController.Player != null)
        {
            levelController.Player.Despawn();
        }

        levelTimer.Reset();
        levelController.Despawn();
        cloudController.StartContinuousCycle(2.5f);
        CurrentLevel = -1;

        if (UserDetails.AudioOn && audioLevelTransition)
        {
            AudioSource.PlayClipAtPoint(audioLevelTransition, Vector3.zero);
        }
        getReadyText.gameObject.SetActive(false);
        overworld.enabled = false;

        UserDetails.ARCADEMODE = false;

        // Get the current level to spawn for the overworld here
        int highestLevel = UserDetails.playerdetails.HighestLevel;

        // to spawn the proper level here for the overworld
        // get the highest level will give us a level spawned
        // spawn a generic level for that highest level, do not set
        // the game state to be in play
        levelController.SpawnBackground(
            this.levels[highestLevel % this.levels.Length],
            highestLevel / 10);

        if (OnGameEnd != null)
        {
            OnGameEnd();
        }
    }

    /// <summary>
    /// With newInit the session starts over with fresh stats, so score and counters restart. The
    /// tutorial flag is set only for the first arcade level. PhysicalLevelSpawn then places the
    /// level.
    /// </summary>
    public void SpawnLevel(int level, bool newInit = false)
    {
        endConditionsMet = false;
        if (UserDetails.AudioOn && audioLevelTransition)
        {
            AudioSource.PlayClipAtPoint(audioLevelTransition, Vector3.zero);
        }

        if (newInit)
        {
            sessionStats = new SessionStats();
            sessionStats.ContinueTaken = false;
        }

        // This must come after the newInit block, because the level number is stored in the
        // sessionStats object that block replaces.
        CurrentLevel = level;
        IsBonusLevel = false;

        if(UserDetails.ARCADEMODE == true)
        {
            UserDetails.TutorialActive = UserDetails.ArcadeLevel == 0;
        }
        else
        {
            UserDetails.TutorialActive = false;
        }

        cloudController.SetToNormal();
        PhysicalLevelSpawn();
    }

    /// <summary>
    /// Picks the level from IsBonusLevel, ARCADEMODE and CurrentLevel, which the callers set
    /// beforehand. fruitsCollected is reset because each fruit's score is multiplied by this
    /// per-level count.
    /// </summary>
    public void PhysicalLevelSpawn()
    {
        overworld.enabled = false;
        sessionStats.fruitsCollected = 0;

        if (IsBonusLevel)
        {
            // The array index wraps, but the raw level number is passed on, so bonus level 7 with
            // 5 entries uses entry 2 and passes 7.
            levelController.SpawnBonus(bonusLevels[CurrentLevel % bonusLevels.Length], CurrentLevel);
            levelTimer.gameObject.SetActive(true);
        }
        else
        {
            if (UserDetails.ARCADEMODE == true)
            {
                int arcadeLevel = UserDetails.ArcadeLevel;
                // Arcade ignores CurrentLevel and uses UserDetails.ArcadeLevel. Backgrounds cycle
                // through six, so ArcadeLevel 7 gets background 1.
                levelController.Spawn(arcadeLevels[arcadeLevel % arcadeLevels.Length], arcadeLevel % 6);
            }
            else
            {
                // The background is taken from the next level's group of ten, unless this is the
                // last level. Example with 20 levels: CurrentLevel 9 gives an offset of 10 and
                // bgIndex 1, while CurrentLevel 19 stays 19, also giving 1. LastLevelPlayed is
                // stored 1-based.
                int nextLevel_offset = (CurrentLevel + 1) < levels.Length ? CurrentLevel + 1 : CurrentLevel;
                int bgIndex = nextLevel_offset / 10;
                levelController.Spawn(levels[CurrentLevel % levels.Length], bgIndex);
                UserDetails.playerdetails.LastLevelPlayed = CurrentLevel + 1;
            }
        }

        // Arcade levels after the first skip straight to "GO!". Every other case shows "GET
        // READY". Both appear half a second after the spawn.
        if(UserDetails.ARCADEMODE == true && UserDetails.ArcadeLevel > 0)
        {
            Timer.In(0.5f, this.SetGo);
        }
        else
        {
            Timer.In(0.5f, this.SetGetReady);
        }
    }

    /// <summary>
    /// Unlike SpawnLevel, this plays no transition sound and leaves ContinueTaken and the tutorial
    /// flag alone. It resets the timer and starts the bonus cloud cycle before spawning.
    /// </summary>
    public void SpawnBonusLevel(int level, bool newInit = false)
    {
        endConditionsMet = false;
        if (newInit)
        {
            sessionStats = new SessionStats();
        }

        CurrentLevel = level;
        IsBonusLevel = true;
        levelTimer.Reset();

        cloudController.StartBonusCycle();
        PhysicalLevelSpawn();
    }

    /// <summary>
    /// Works only while the menu is in PreGame_Display. When tutorials are pending it returns and
    /// waits to be called back. Otherwise it switches to active play, marks the session InProgress
    /// and shows "GO!".
    /// </summary>
    public void Begin()
    {
        if (MenuManager.Instance.MenuState != MenuManager.State.PreGame_Display)
        {
            return;
        }

        if (ShowLevelTutorials())
        {
            return;
        }

        MenuManager.Instance.MenuState = MenuManager.State.InGame_Active;

        sessionStats.state = eSessionState.InProgress;
        SetGo();
    }

    /// <summary>
    /// Collects tutorial names for the current level's features. The HashSet drops duplicates, so
    /// two objectives that both ask for the fruit tutorial add it once. Arcade mode always adds the
    /// fruit tutorial and skips objectives. Each enemy is tested as CoinThief, then FlyingEnemy,
    /// then the seeker flag, then the wanderer fallback, so a seeking CoinThief gets only the
    /// coin-thief tutorial.
    /// </summary>
    private bool ShowLevelTutorials()
    {
        Level currentLevel = LevelController.Instance.CurrentLevel;
        var tutorialNames = new System.Collections.Generic.HashSet<string>();
        if (currentLevel.HasTeleporters)
        {
            tutorialNames.Add("Tutorials/TutorialTeleporter");
        }
        if (currentLevel.HasTriggers)
        {
            tutorialNames.Add("Tutorials/TutorialTrigger");
        }
        if (UserDetails.ARCADEMODE)
        {
            tutorialNames.Add("Tutorials/TutorialFruit");
        }
        else
        {
            foreach (ObjectiveData obj in currentLevel.Objectives)
            {
                switch (obj.ObjectiveType)
                {
                    case Objective.Word:
                        tutorialNames.Add("Tutorials/TutorialLetters");
                        break;
                    case Objective.Fruits:
                        tutorialNames.Add("Tutorials/TutorialFruit");
                        break;
                    case Objective.ColourIn:
                        tutorialNames.Add("Tutorials/TutorialPainting");
                        break;
                }
            }
        }
        foreach (var powerupType in currentLevel.AvailablePowerups)
        {
            tutorialNames.Add("Tutorials/TutorialPowerup" + powerupType.ToString());
        }
        foreach (Enemy enemy in currentLevel.Enemies)
        {
            if (enemy is CoinThief)
            {
                tutorialNames.Add("Tutorials/TutorialCoinThief");
            }
            else if (enemy is FlyingEnemy)
            {
                tutorialNames.Add("Tutorials/TutorialFlyingEnemy");
            }
            else if (enemy.seeker)
            {
                tutorialNames.Add("Tutorials/TutorialSeeker");
            }
            else
            {
                tutorialNames.Add("Tutorials/TutorialWanderer");
            }
        }
        // Drops tutorials the player has already seen. Begin proceeds when nothing is left, or when
        // the run is still open (its callback after the back key closed it early).
        tutorialNames.RemoveWhere(UserDetails.HasSeenTutorial);
        if (tutorialNames.Count > 0 && !TutorialController.gameObject.activeSelf)
        {
            // Begin is passed as the completion callback, so when the tutorials close, Begin runs
            // again and rebuilds this set from scratch.
            TutorialController.ShowTutorials(tutorialNames.ToArray(), Begin);
            return true;
        }
        return false;
    }

    public Overworld ReturnOverworld()
    {
        return overworld;
    }

    /// <summary>
    /// Resets the session, clears the level and enables the overworld, then raises OnGameBegin.
    /// Unlike SetMainMenu, it does not despawn the player directly.
    /// </summary>
    public void SpawnOverworld()
    {
        UserDetails.ARCADEMODE = false;
        sessionStats = new SessionStats();
        levelTimer.Reset();
        levelController.Despawn();
        cloudController.StartContinuousCycle(2.5f);
        overworld.enabled = true;
        CurrentLevel = -1;

        if (UserDetails.AudioOn && audioLevelTransition)
        {
            AudioSource.PlayClipAtPoint(audioLevelTransition, Vector3.zero);
        }

        if (OnGameBegin != null)
        {
            OnGameBegin();
        }
    }

    /// <summary>
    /// The two doublings stack. For 50 points with both the DoubleScore character bonus and the
    /// Score powerup, the result is 50 × 2 × 2 = 200. The final amount goes to sessionStats, to
    /// ArcadeScore in arcade mode, and to the pop-up text.
    /// </summary>
    public void AddScore(int scoreToAdd, bool display = true)
    {
        CharacterManager character = CharacterManager.Instance;
        if(character != null && character.CurrentBonus == CharacterManager.CharacterBonus.DoubleScore)
        {
            scoreToAdd *= 2;
        }

        Player player = levelController.Player;
        if(player != null && player.CurrentPowerup == Powerup.ePowerupType.Score)
        {
            scoreToAdd *= 2;
        }

        sessionStats.score += scoreToAdd;

        if (UserDetails.ARCADEMODE)
        {
            UserDetails.ArcadeScore += scoreToAdd;
            // The jingle is requested on every award while the arcade score is above the stored
            // highscore. PlayArcade resets AlreadyReachedHighScore before each arcade run.
            if (UserDetails.ArcadeScore > UserDetails.playerdetails.ArcadeHighscore)
            {
                MusicManager.Instance.PlayHighscoresJingle();
            }
        }

        // The pop-up needs the player's position, so there is no text when there is no player,
        // even if display is true.
        if (display && (player != null))
        {
            PopUpText scoreText = Instantiate(scoreTextPrefab);
            scoreText.transform.position = player.transform.position + scoreTextOffset;
            scoreText.SetText(string.Format("+{0}", scoreToAdd));
        }
    }

    [HeaderAttribute("Prefabs")]
    [SerializeField]
    private PopUpText scoreTextPrefab;
    [SerializeField]
    private PopUpText bonusTimePrefab;

    [HeaderAttribute("Audio")]
    [SerializeField]
    private AudioSource audioSourceBitCombo;
    [SerializeField]
    private AudioClip audioBitCombo;
    [SerializeField]
    private AudioClip audioBitComboMax;
    [SerializeField]
    private AudioClip audioTimeBonus;
    [SerializeField]
    private AudioClip audioLevelTransition;
    [SerializeField]
    private AudioClip audioError;
    [SerializeField]
    private AudioClip ShieldPowerUpClip;


    [HeaderAttribute("UI")]
    [SerializeField]
    private LevelComplete levelComplete;
    [SerializeField]
    private PowerUpRunningOut powerupRunningOut;
    /// <summary>
    /// Public rather than [SerializeField], so Unity still serializes it and other code can reach
    /// it.
    /// </summary>
    public  LevelTimer levelTimer;
    [SerializeField]
    private tk2dTextMesh completeText;
    [SerializeField]
    private TextCycle getReadyText;
    [SerializeField]
    private PopUpPanel GameStartPopUp;
    [SerializeField]
    private TutorialController TutorialController;

    [HeaderAttribute("Particle Systems")]
    [SerializeField]
    private ParticleSystem detonateParticles;

    /// <summary>
    /// Assigned in Awake from the required component. Inspector values are overwritten there.
    /// </summary>
    public LevelController levelController;
	/// <summary>
	/// Every event handler mutates this one object. It is replaced outright by newInit spawns and
	/// by SpawnOverworld.
	/// </summary>
	public SessionStats sessionStats;

    /// <summary>
    /// Set to bitComboDuration on each bit and counted down in Update. Once it drops below zero,
    /// the combo resets.
    /// </summary>
    private float bitComboTimer = 0;
    /// <summary>
    /// Cleared by both spawn methods and set by whichever of Failure or Victory runs first, so the
    /// other one exits immediately.
    /// </summary>
    private bool endConditionsMet;

    /// <summary>
    /// Does nothing when there is no player, the player cannot move, or no enemies remain. With no
    /// detonators left, it only plays the error sound. Otherwise it spends one detonator, ends any
    /// running powerup, clears level powerups and schedules a new one 8 seconds later.
    /// </summary>
    public void ApplyDetonator()
    {
        if (LevelController.Instance.Player == null || !LevelController.Instance.Player.CanMove ||
            LevelController.Instance.NumEnemies == 0)
        {
            return;
        }

        if (UserDetails.playerdetails.amountOfDetonators < 1)
        {
            if (UserDetails.AudioOn && audioError)
            {
                AudioSource.PlayClipAtPoint(audioError, Vector3.zero);
            }
            return;
        }

        if (LevelController.Instance.Player.IsPoweredUp == true)
        {
            LevelController.Instance.Player.ResetPowerup();
            powerupRunningOut.ClearBar();
        }

        UserDetails.playerdetails.amountOfDetonators--;
        levelController.ClearPowerups();
        levelController.SpawnPowerupDelayed(8.0f);
        levelController.Player.CurrentPowerup = Powerup.ePowerupType.Detonate;
        levelController.KillEnemies();

        //Spawn Particles
        ParticleSystem particles = Instantiate(detonateParticles);
        particles.transform.position = levelController.Player.transform.position;

        // play detonate
        var music = MusicManager.Instance;
        // The detonate clip is cut off after 0.35 seconds through a timer callback.
        if (music != null)
        {
            music.PlayPowerUp(music.DetonateClip);
            // stop detonate music after 0.35 seconds
            Timer.In(0.35f, ()=> { music.StopPowerUp(); });
        }
    }

    // game logic

    private IEnumerator Failure()
    {
        // Runs at most once per spawned level; see endConditionsMet.
        if (endConditionsMet)
        {
            yield break;
        }
        endConditionsMet = true;

        sessionStats.state = eSessionState.Failure;
        sessionStats.timeLeft = levelTimer.GameTimer;

        // Analytics are sent only if the timer has moved from its maximum. The reason is "quit" if
        // the user quit, otherwise "died" with time left and "timer" at zero. Example: quitting
        // with 10 seconds left reports "quit".
        if (levelTimer.GameTimer != levelTimer.MaxTimer)
        {
            string quitReason = sessionStats.UserQuit ? "quit" : sessionStats.timeLeft > 0 ? "died" : "timer";
            if (IsBonusLevel)
            {
                AnalyticsHelper.Instance.Event("Failed_Bonus_Level",
                    new AnalyticsHelper.EventData
                    {
                        { "Level", CurrentLevel + 1 },
                        { "Reason", quitReason }
                    });
                AnalyticsHelper.Instance.Event("Failed_Bonus_Level_" + (CurrentLevel + 1),
                    new AnalyticsHelper.EventData
                    {
                        { "Reason", quitReason }
                    });
            }
            else if (UserDetails.ARCADEMODE)
            {
                AnalyticsHelper.Instance.Event("Ended_Arcade",
                    new AnalyticsHelper.EventData
                    {
                        { "ArcadeLevel", UserDetails.ArcadeLevel },
                        { "Level", CurrentLevel + 1 },
                        { "Reason", quitReason }
                    });
            }
            else
            {
                AnalyticsHelper.Instance.Event("Failed_Level",
                    new AnalyticsHelper.EventData
                    {
                        { "Level", CurrentLevel + 1 },
                        { "Reason", quitReason }
                    });
                AnalyticsHelper.Instance.Event("Failed_Level_" + (CurrentLevel + 1),
                    new AnalyticsHelper.EventData
                    {
                        { "Reason", quitReason }
                    });
            }
        }

        if (OnRoundEnd != null)
        {
            OnRoundEnd();
        }

        powerupRunningOut.ClearBar();

        MenuManager.Instance.MenuState =  MenuManager.State.InGame_RoundEnd;
        getReadyText.gameObject.SetActive(false);
        // Realtime waits ignore Time.timeScale, so the sequence finishes about 1 second later even
        // if the game is paused. Only then does the completion screen open.
        yield return new WaitForSecondsRealtime(0.5f);

        MusicManager.Instance.PlayFailure();
        yield return new WaitForSecondsRealtime(0.5f);

        levelComplete.SetupLevelCompleteScreen(false);
        MenuManager.Instance.MenuState = MenuManager.State.LevelComplete;
    }

    private IEnumerator Victory()
    {
        // See endConditionsMet; a later Failure for the same level is ignored.
        if (endConditionsMet)
        {
            yield break;
        }
        endConditionsMet = true;

        // The time left and the all-tiles-painted flag are recorded before the countdown below
        // drains the timer.
        sessionStats.state = eSessionState.Victory;
        sessionStats.timeLeft = levelTimer.GameTimer;
        sessionStats.allTilesPainted = levelController.CheckAllTilesTouched();

        // Arcade victories send no analytics here.
        if (IsBonusLevel)
        {
            AnalyticsHelper.Instance.Event("Ended_Bonus_Level",
                new AnalyticsHelper.EventData
                {
                    { "Level", CurrentLevel + 1 }
                });
            AnalyticsHelper.Instance.Event("Ended_Bonus_Level_" + (CurrentLevel + 1), null);
        }
        else if (!UserDetails.ARCADEMODE)
        {
            AnalyticsHelper.Instance.Event("Ended_Level",
                new AnalyticsHelper.EventData
                {
                    { "Level", CurrentLevel + 1 }
                });
            AnalyticsHelper.Instance.Event("Ended_Level_" + (CurrentLevel + 1), null);
        }

        if (OnRoundEnd != null)
        {
            OnRoundEnd();
        }
        levelTimer.gameObject.SetActive(true);
        levelTimer.Stablise();

        powerupRunningOut.ClearBar();

        completeText.gameObject.SetActive(true);
        completeText.text = IsBonusLevel ? "BONUS COMPLETE!" : "LEVEL COMPLETE!";
        MenuManager.Instance.MenuState =  MenuManager.State.InGame_RoundEnd;
        yield return new WaitForSecondsRealtime(0.5f);

        MusicManager.Instance.PlayVictory();
        yield return new WaitForSecondsRealtime(1.75f);

        // The label switches to "BONUS!" while the leftover time is converted into points.
        completeText.text = "BONUS!";

        // ArcadeLevel advances before the countdown. Each whole remaining second becomes 25 points
        // and the fraction is dropped, so 12.7 seconds gives 12 ticks and 300 points before any
        // doubling. The arcade ticks every 0.035 s.
        if (UserDetails.ARCADEMODE == true)
        {
            UserDetails.ArcadeLevel++;

            int time = (int)levelTimer.GameTimer;
            while (time > 0)
            {
                time--;
                levelTimer.ForceSetTime(time);
                AddScore(scorePerTime, false);
                if (UserDetails.AudioOn)
                {
                    AudioSource.PlayClipAtPoint(audioTimeBonus, Vector3.zero);
                }
                yield return new WaitForSecondsRealtime(0.035f);
            }
        }
        else if (!IsBonusLevel)
        {
            // Same conversion for normal levels, at 0.1 s per tick, slowing to 0.2 s for the last
            // five ticks (time 4 down to 0 after the decrement). Bonus levels skip the conversion.
            int time = (int)levelTimer.GameTimer;
            while (time > 0)
            {
                time--;
                levelTimer.ForceSetTime(time);
                AddScore(scorePerTime, false);
                if (UserDetails.AudioOn)
                {
                    AudioSource.PlayClipAtPoint(audioTimeBonus, Vector3.zero);
                }
                yield return new WaitForSecondsRealtime((time < 5) ? 0.2f : 0.1f);
            }
        }

        levelTimer.gameObject.SetActive(false);
        completeText.gameObject.SetActive(false);

        // next level logic
        if (UserDetails.ARCADEMODE == true)
        {
            // CurrentLevel wraps to 0 after the last arcade entry. Because SpawnLevel is called
            // with newInit, sessionStats restarts each arcade level, and the run total lives in
            // UserDetails.ArcadeScore.
            int level = CurrentLevel + 1;
            if(level > arcadeLevels.Length - 1)
            {
                level = 0;
            }

            // Setting InGame_Active directly means Begin would return at its PreGame_Display check
            // for these later arcade levels.
            MenuManager.Instance.MenuState =  MenuManager.State.InGame_Active;
            SpawnLevel(level, true);
        }
        else
        {
            levelComplete.SetupLevelCompleteScreen(true);
            MenuManager.Instance.MenuState = MenuManager.State.LevelComplete;
        }
    }

    /// <summary>
    /// Refreshes the time and painted-tiles fields from live state before returning the shared
    /// stats object.
    /// </summary>
    public SessionStats GetCurrentSessionStats()
    {
        sessionStats.timeLeft = levelTimer.GameTimer;
        sessionStats.allTilesPainted = levelController.CheckAllTilesTouched();
        return sessionStats;
    }

    /// <summary>
    /// Empty handler; it is still subscribed in Awake and removed in OnDestroy.
    /// </summary>
    void OnLevelDespawning()
    {

    }

    void OnLevelSpawned()
    {

    }


    /// <summary>
    /// Collecting every bit is the win condition. It records the first completed playthrough and
    /// starts Victory.
    /// </summary>
    void OnAllBitsCollected()
    {
        AddScore(scoreForAllBits, false);
        UserDetails.Instance.NotFirstPlayThrough();
        StartCoroutine(Victory());
    }

    /// <summary>
    /// In a bonus level, death ends the round as a victory. Elsewhere it opens the continue state,
    /// and failure waits for StartFailure.
    /// </summary>
    void OnPlayerKilled(Player player)
    {
        if (IsBonusLevel)
        {
            StartCoroutine(Victory());
        }
        else
        {
            MenuManager.Instance.MenuState = MenuManager.State.InGame_Continue;
        }
    }

    /// <summary>
    /// The timer is stabilised before Failure reads GameTimer for timeLeft and its analytics check.
    /// </summary>
    public void StartFailure()
    {
        levelTimer.Stablise();
        StartCoroutine(Failure());
    }

    /// <summary>
    /// The round really starts in OnPlayerReceivedInput, once this waiting player gets input.
    /// </summary>
    void OnPlayerSpawned(Player player)
    {
        player.WaitingForInput = true;
    }

    /// <summary>
    /// Only the first arcade level sends a start event, so an arcade run is counted once, not per
    /// level.
    /// </summary>
    void OnPlayerReceivedInput(Player player)
    {
        sessionStats.state = eSessionState.InProgress;

        if (IsBonusLevel)
        {
            AnalyticsHelper.Instance.Event("Started_Bonus_Level",
                new AnalyticsHelper.EventData
                {
                    { "Level", CurrentLevel + 1 }
                });
            AnalyticsHelper.Instance.Event("Started_Bonus_Level_" + (CurrentLevel + 1), null);
        }
        else if (UserDetails.ARCADEMODE)
        {
            if (UserDetails.ArcadeLevel == 0)
            {
                AnalyticsHelper.Instance.Event("Started_Arcade", null);
            }
        }
        else
        {
            AnalyticsHelper.Instance.Event("Started_Level",
                new AnalyticsHelper.EventData
                {
                    { "Level", CurrentLevel + 1 }
                });
            AnalyticsHelper.Instance.Event("Started_Level_" + (CurrentLevel + 1), null);
        }

        if (OnRoundBegin != null)
        {
            OnRoundBegin();
        }
    }

    /// <summary>
    /// The bonus is added 0.75 seconds later and appears as a pop-up above the player.
    /// </summary>
    void OnAllFruitsCollected()
    {
        StartCoroutine(DelayedPoints(scoreForAllFruit, 0.75f));
    }

    /// <summary>
    /// Grants 10 coins at once and adds the 500-point score after 0.75 seconds.
    /// </summary>
    void OnAllLettersCollected()
    {
        sessionStats.wordComplete = true;

        UserDetails.Instance.AddCoins(coinsForAllLetters, true);
        StartCoroutine(DelayedPoints(scoreForAllLetters, 0.75f));
    }

    /// <summary>
    /// Uses scaled WaitForSeconds, unlike the end-of-round waits, so a zero timeScale holds these
    /// points back. The coroutine stops if this object is disabled or destroyed.
    /// </summary>
    private IEnumerator DelayedPoints(int points, float delay)
    {
        yield return new WaitForSeconds(delay);
        AddScore(points);
    }

    private IEnumerator DelayedFeedback(string text, float delay, Vector3 position)
    {
        yield return new WaitForSeconds(delay);

        PopUpText scoreText = Instantiate(bonusTimePrefab);
        scoreText.transform.position = position;
        scoreText.SetText(text);
    }

    /// <summary>
    /// CoinThief kills are also counted separately; each kill scores 50 before doubling.
    /// </summary>
    void OnEnemyKilled(Enemy enemy)
    {
        sessionStats.enemiesKilled++;
        if (enemy is CoinThief)
        {
            sessionStats.coinsThiefsKilled++;
        }
        AddScore(scorePerEnemy);
    }

    /// <summary>
    /// Each bit scores 50 × the current combo, so the third bit within the combo window gives 150.
    /// </summary>
    void OnBitCollected(Bit bit)
    {
        sessionStats.bitsCollected++;

        ++sessionStats.bitCombo;

        AddScore(scorePerBit * sessionStats.bitCombo);

        cloudController.StartCycle(0.125f);
        bitComboTimer = bitComboDuration;

        // Only a combo of exactly 8 plays the max clip and skips the time bonus. Combos 1 to 7 and
        // 9 onward take the other branch.
        if (sessionStats.bitCombo == 8)
        {
            if (UserDetails.AudioOn)
            {
                AudioSource.PlayClipAtPoint(audioBitComboMax, Vector3.zero);
            }
        }
        else
        {
            // The pitch rises with the combo: combo 1 gives 1.0 and combo 7 gives 1.6. Each of
            // these bits adds 1 second to the timer and shows "+1" after 0.75 seconds.
            audioSourceBitCombo.pitch = 0.9f + (sessionStats.bitCombo * 0.1f);
            if (UserDetails.AudioOn)
            {
                audioSourceBitCombo.PlayOneShot(audioBitCombo);
            }
            levelTimer.Increase(1.0f);

            Player player = levelController.Player;
            if (player != null)
            {
                StartCoroutine(DelayedFeedback("+1", 0.75f, player.transform.position + scoreTextOffset));
            }
        }
    }

    /// <summary>
    /// One coin goes to the saved total and to the session count, and in arcade mode also to the
    /// run's coin total.
    /// </summary>
    void OnCoinCollected(Coin coin)
    {
        UserDetails.Instance.AddCoins(1, true);
        sessionStats.coinsCollected++;
        if (UserDetails.ARCADEMODE == true)
        {
            UserDetails.ArcadeCoins++;
        }

        AddScore(scorePerCoin);
    }

    /// <summary>
    /// Scales with fruit collected this level, so the third fruit scores 150 before doubling. The
    /// saved fruitCollected count rises only once freeFruitGatchaTime has passed.
    /// </summary>
    void OnFruitCollected(Fruit fruit)
    {
        sessionStats.fruitsCollected++;
        if (UserDetails.ARCADEMODE == true)
        {
            UserDetails.ArcadeFruit++;
        }

        if (UserDetails.playerdetails.freeFruitGatchaTime < DateTime.UtcNow)
        {
            UserDetails.playerdetails.fruitCollected++;
        }

        AddScore(scorePerFruit * sessionStats.fruitsCollected);
    }

    void OnLetterCollected(Letter letter)
    {
        sessionStats.lettersCollected++;
        if (UserDetails.ARCADEMODE == true)
        {
            UserDetails.ArcadeLetters++;
        }

        AddScore(scorePerLetter);
    }

    /// <summary>
    /// Shield pickups score nothing. Every pickup shows the running-out bar, and a Timer pickup
    /// also pauses the level timer for that powerup's duration.
    /// </summary>
    void OnPowerupCollected(Powerup powerup)
    {
        sessionStats.powerupsCollected++;
        if (powerup.PowerupType != Powerup.ePowerupType.Shield)
        {
            AddScore(scorePerPowerup);
        }

        powerupRunningOut.DisplayBar(powerup.PowerupType);

        switch (powerup.PowerupType)
        {
            case Powerup.ePowerupType.Timer:
                levelTimer.PauseTimer(Powerup.GetPowerupDuration(powerup.PowerupType));
                break;
        }
    }

    /// <summary>
    /// CurrentLevel writes through sessionStats, so the serialized sessionStats must already exist
    /// at this point.
    /// </summary>
    void Awake()
    {
        levelController = GetComponent<LevelController>();

        instance = this;
        CurrentLevel = -1;
        // subscribe
        LevelController.OnLevelDespawning += OnLevelDespawning;
        LevelController.OnLevelSpawned += OnLevelSpawned;
        LevelController.OnAllBitsCollected += OnAllBitsCollected;
        LevelController.OnAllFruitsCollected += OnAllFruitsCollected;
        LevelController.OnAllLettersCollected += OnAllLettersCollected;
        Player.OnPlayerKilled += OnPlayerKilled;
        Player.OnPlayerSpawned += OnPlayerSpawned;
        Player.OnPlayerReceivedInput += OnPlayerReceivedInput;
        Enemy.OnEnemyKilled += OnEnemyKilled;
        Bit.OnBitCollected += OnBitCollected;
        Coin.OnCoinCollected += OnCoinCollected;
        Fruit.OnFruitCollected += OnFruitCollected;
        Letter.OnLetterCollected += OnLetterCollected;
        Powerup.OnPowerupCollected += OnPowerupCollected;
    }

    void OnDestroy()
    {
        // UNsubscribe
        LevelController.OnLevelDespawning -= OnLevelDespawning;
        LevelController.OnLevelSpawned -= OnLevelSpawned;
        LevelController.OnAllBitsCollected -= OnAllBitsCollected;
        LevelController.OnAllFruitsCollected -= OnAllFruitsCollected;
        LevelController.OnAllLettersCollected -= OnAllLettersCollected;
        Player.OnPlayerKilled -= OnPlayerKilled;
        Player.OnPlayerSpawned -= OnPlayerSpawned;
        Player.OnPlayerReceivedInput -= OnPlayerReceivedInput;
        Enemy.OnEnemyKilled -= OnEnemyKilled;
        Bit.OnBitCollected -= OnBitCollected;
        Coin.OnCoinCollected -= OnCoinCollected;
        Fruit.OnFruitCollected -= OnFruitCollected;
        Letter.OnLetterCollected -= OnLetterCollected;
        Powerup.OnPowerupCollected -= OnPowerupCollected;
    }

    /// <summary>
    /// Arcade shows the arcade level number. Otherwise the text uses BONUS or LEVEL with the
    /// 1-based CurrentLevel.
    /// </summary>
    private string GetLevelText()
    {
        if (UserDetails.ARCADEMODE)
        {
            return "LEVEL " + (UserDetails.ArcadeLevel + 1);
        }
        return IsBonusLevel ? "BONUS " + (CurrentLevel + 1) : "LEVEL " + (CurrentLevel + 1);
    }

    private void SetGo()
    {
        getReadyText.Strings = new string[] { "GO!", GetLevelText() };
        getReadyText.gameObject.SetActive(true);
    }

    private void SetGetReady()
    {
        getReadyText.Strings = new string[] { "GET READY", GetLevelText() };
        getReadyText.gameObject.SetActive(true);
    }

    /// <summary>
    /// bitComboTimer keeps falling below zero, so once it runs out the combo is zeroed every frame
    /// until the next bit resets the timer.
    /// </summary>
    void Update()
    {
        bitComboTimer -= Time.deltaTime;
        if (bitComboTimer < 0)
        {
            sessionStats.bitCombo = 0;
        }

        // Hides the get-ready text once the player moves, or whenever the menu is outside pre-game
        // and active play.
        if (UserDetails.PlayerMoved ||
            ((MenuManager.Instance.MenuState != MenuManager.State.PreGame_Display) &&
                (MenuManager.Instance.MenuState != MenuManager.State.InGame_Active)))
        {
            getReadyText.gameObject.SetActive(false);

            // During a bonus level, this refreshes the bonus-level lock time every frame the
            // condition above holds, indexed by CurrentLevel.
            if (IsBonusLevel && CurrentLevel >= 0)
            {
                UserDetails.playerdetails.bonusLevelTimes[CurrentLevel] = DateTime.UtcNow.AddSeconds(Details.bonusTimeLengthInSeconds);
            }
        }

        // Screens with a height-to-width ratio under 1.34 get 0.8 scale. A 2048×1536 portrait
        // screen gives 1.333 and scales down, while 1920×1080 gives 1.78 and keeps full scale.
        if (((float)Screen.height / Screen.width) < 1.34f)
        {
            transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        }
        else
        {
            transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Resets the high-score flag and arcade progress, then sets PreGame_Display so Begin can
    /// proceed. It spawns arcade level 0 with fresh stats and opens the start pop-up.
    /// </summary>
    public void PlayArcade()
    {
        MusicManager.Instance.AlreadyReachedHighScore = false;
        UserDetails.ARCADEMODE = true;
        UserDetails.ArcadeLevel = 0;

        MenuManager.Instance.MenuState = MenuManager.State.PreGame_Display;
        SpawnLevel(0, true);

        GameStartPopUp.OpenPanelPressed();
    }
}
