/*
 * Runs the end-of-level screen for three modes: arcade game over, bonus level and quest level.
 * Show may first divert to a forced interstitial ad, and that ad's completion calls Show again.
 * SetupLevelCompleteScreen then fills the banner, counters and objective stars. It also writes
 * high score, earned stars, level score and highest level into UserDetails.playerdetails, and
 * picks one of four button groups. DoubleCheckPrevention and CheckedForcedAd limit the awarding
 * and the ad check to one pass per showing until Hide clears them. The button handlers reset
 * arcade counters, clear AlreadyShown, switch MenuManager state and hide; the double-coins button
 * plays a rewarded video whose success credits extra coins.
 */
using UnityEngine;

public class LevelComplete : MonoBehaviour
{
    public bool IsShown { get; private set; }

    [SerializeField]
    [Header("UI Elements")]
    private Camera mainCamera;

    [SerializeField]
    private tk2dTextMesh bannerText;

    [SerializeField]
    private GameObject arcadeButtons;

    [SerializeField]
    private GameObject bonusButtons;

    [SerializeField]
    private GameObject completeButtons;

    [SerializeField]
    private GameObject failedButtons;

    [SerializeField]
    private tk2dUIItem nextButton;

    [SerializeField]
    private tk2dTextMesh coinsText;

    [SerializeField]
    private GameObject DoubleCoinsButton;

    [SerializeField]
    private GameObject ClaimedButton;

    [SerializeField]
    private GameObject ArcadeDisplay;

    [SerializeField]
    private GameObject BonusDisplay;

    [SerializeField]
    private GameObject QuestDisplay;

    [SerializeField]
    private tk2dTextMesh arcadecoins;

    [SerializeField]
    private tk2dTextMesh arcadefruit;

    [SerializeField]
    private ParticleSystem HighScoreParticles;

    [SerializeField]
    private GameObject NoStarsDisplay;

    [SerializeField]
    private GameObject starGameObject;

    [SerializeField]
    private GameObject[] stars;

    [SerializeField]
    private tk2dSprite[] objectives;

    [SerializeField]
    private tk2dTextMesh[] objectiveText;

    [SerializeField]
    private PuzzleAnimation puzzleAnim;

    [SerializeField]
    private PopUpPanel GameStartPopUp;

    [SerializeField]
    private AudioSource audiosource;

    [SerializeField]
    private AudioSource celebrationAudioSource;

    private static readonly Color k_buttonColorEnabled = new Color32(255, 90, 36, 255);
    private static readonly Color k_buttonColorDisabled = new Color32(60, 60, 60, 255);

    /// <summary>
    /// Set during the arcade high-score check and read at the end of setup to schedule the
    /// celebration 0.2 seconds later.
    /// </summary>
    private bool HighScoreReached = false;

    private bool Complete = false;

    /// <summary>
    /// Makes CheckForcedAdvert count and decide only once per showing; Hide clears it, so the
    /// re-entrant Show from ForcedAdvertComplete passes straight through.
    /// </summary>
    private bool CheckedForcedAd = false;

    /// <summary>
    /// True until the first setup pass after a Hide; guards the one-time work (high score, star
    /// awarding, tutorial event) so repeated setup calls only redraw.
    /// </summary>
    private bool DoubleCheckPrevention = true;

    /// <summary>
    /// Set once setup has run; Show uses it to rebuild the screen with the stored Complete value,
    /// and each navigation button except character select clears it.
    /// </summary>
    private bool AlreadyShown = false;

    /// <summary>
    /// Computed in the passed-level branch; disables and greys the Next button when the following
    /// level needs a different character than the current one.
    /// </summary>
    private bool NextLevelLockedByCharacter = false;

    /// <summary>
    /// Interstitial frequency from RemoteSettings; 0, the value until an update arrives, turns
    /// forced ads off for that mode.
    /// </summary>
    private int arcadeForcedAdEvery = 0;

    private int questForcedAdEvery = 0;

    /// <summary>
    /// Unsubscribes itself so a later interstitial doesn't reopen this screen, then shows it;
    /// CheckedForcedAd is already set, so Show skips the ad check this time.
    /// </summary>
    private void ForcedAdvertComplete()
    {
        AdsHelper.OnInterstitialComplete -= ForcedAdvertComplete;

        Show();
    }

    /// <summary>
    /// Counts completions per mode and returns true only when an interstitial was started in place
    /// of the screen. With an every-value of 3 the counter goes 1, 2 (no ad), then at 3 an ad plays
    /// and the counter resets to 0. If no interstitial is ready the counter stays at or above the
    /// threshold, so the next completion tries again.
    /// </summary>
    private bool CheckForcedAdvert()
    {
        if (CheckedForcedAd)
        {
            return false;
        }

        CheckedForcedAd = true;

        bool result = false;

        if (UserDetails.ARCADEMODE)
        {
            UserDetails.ForcedAdArcadeCount++;

            int forceAd = arcadeForcedAdEvery;

            if (forceAd == 0 || UserDetails.ForcedAdArcadeCount < forceAd)
            {
                return false;
            }

            if (AdsHelper.IsInterstitialAvailable())
            {
                UserDetails.ForcedAdArcadeCount = 0;

                // Subscribed before ShowInterstitial so the completion callback is in place when
                // the ad finishes.
                AdsHelper.OnInterstitialComplete += ForcedAdvertComplete;
                AdsHelper.ShowInterstitial();

                result = true;
            }
        }
        else
        {
            UserDetails.ForcedAdQuestCount++;

            int forceAd = questForcedAdEvery;

            if (forceAd == 0 || UserDetails.ForcedAdQuestCount < forceAd)
            {
                return false;
            }

            if (AdsHelper.IsInterstitialAvailable())
            {
                UserDetails.ForcedAdQuestCount = 0;

                AdsHelper.OnInterstitialComplete += ForcedAdvertComplete;
                AdsHelper.ShowInterstitial();

                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// The handlers are static events on AdsHelper and RemoteSettings, so video results and remote
    /// setting updates still arrive after the object is deactivated here.
    /// </summary>
    private void Awake()
    {
        AdsHelper.OnVideoComplete += OnVideoComplete;

        gameObject.SetActive(false);

        RemoteSettings.Updated += HandleRemoteUpdate;
    }

    /// <summary>
    /// Re-reads both ad frequencies whenever RemoteSettings updates; missing keys give 0.
    /// </summary>
    void HandleRemoteUpdate()
    {
        questForcedAdEvery = RemoteSettings.GetInt("QuestForcedAdEvery", 0);
        arcadeForcedAdEvery = RemoteSettings.GetInt("ArcadeForcedAdEvery", 0);
    }

    void OnDestroy() {
        AdsHelper.OnVideoComplete -= OnVideoComplete;
        RemoteSettings.Updated -= HandleRemoteUpdate;
    }

    /// <summary>
    /// Re-arms the one-time guards for the next showing and hides all button groups and the three
    /// stars.
    /// </summary>
    public void Hide()
    {
        if (!IsShown)
        {
            return;
        }

        IsShown = false;

        DoubleCheckPrevention = true;

        CheckedForcedAd = false;

        gameObject.SetActive(false);

        DisableButtons();
    }

    /// <summary>
    /// The ad check runs before the IsShown guard so a pending ad can take over. When AlreadyShown
    /// is false the contents are left to a separate SetupLevelCompleteScreen call.
    /// </summary>
    public void Show()
    {
        if (CheckForcedAdvert())
        {
            return;
        }

        if (IsShown)
        {
            return;
        }

        IsShown = true;

        gameObject.SetActive(true);

                // Animates whichever stars are active 2.75 seconds from now, so setup must
                // activate them before then.
                StartCoroutine(StarPops());

        if (AlreadyShown)
        {
            SetupLevelCompleteScreen(Complete);
        }
    }

    /// <summary>
    /// When NextLevelLockedByCharacter is set, Next loses its collider and colour cycling and is
    /// tinted grey in place of orange.
    /// </summary>
    public void ActivateCompleteButtons()
    {
        arcadeButtons.SetActive(false);

        bonusButtons.SetActive(false);

        completeButtons.SetActive(true);

        failedButtons.SetActive(false);

        nextButton.GetComponent<Collider>().enabled = !NextLevelLockedByCharacter;
        nextButton.GetComponent<ColourCycle>().enabled = !NextLevelLockedByCharacter;
        nextButton.GetComponent<tk2dSlicedSprite>().color = !NextLevelLockedByCharacter ? k_buttonColorEnabled : k_buttonColorDisabled;
    }
    public void ActivateBonusButtons()
    {
        arcadeButtons.SetActive(false);

        bonusButtons.SetActive(true);

        completeButtons.SetActive(false);

        failedButtons.SetActive(false);

        // Resets the claimed marker so a new bonus result starts unclaimed.
        ClaimedButton.SetActive(false);
    }

    public void ActivateArcadeButtons()
    {
        arcadeButtons.SetActive(true);

        bonusButtons.SetActive(false);

        completeButtons.SetActive(false);

        failedButtons.SetActive(false);
    }

    public void ActivateFailButtons()
    {
        arcadeButtons.SetActive(false);

        bonusButtons.SetActive(false);

        completeButtons.SetActive(false);

        failedButtons.SetActive(true);
    }

    /// <summary>
    /// Indexes stars 0 to 2, so the array needs at least three entries.
    /// </summary>
    public void DisableButtons()
    {
        arcadeButtons.SetActive(false);

        bonusButtons.SetActive(false);

        completeButtons.SetActive(false);

        failedButtons.SetActive(false);

        stars[0].SetActive(false);
        stars[1].SetActive(false);
        stars[2].SetActive(false);
    }

    /// <summary>
    /// Refreshes the objective's description text, then returns true only when the star was
    /// inactive before this call and the objective is now complete, lighting the star in that case.
    /// A star already lit from saved progress returns false, so it isn't counted twice.
    /// </summary>
    public bool ObjectiveNotPreviouslyCompleted(SessionStats sessionStats, ObjectiveData objective, GameObject star, tk2dSprite objectiveSprite, tk2dTextMesh objectiveTextMesh)
    {
        Level level = LevelController.Instance.CurrentLevel;

        bool complete = objective.IsComplete(level, sessionStats);

        objectiveTextMesh.text = objective.GetDescription(level);

        if ( star.activeSelf )
        {
            return false;
        }

        star.SetActive(complete);

        return complete;
    }

    /// <summary>
    /// complete tells whether the level was finished; it is stored so Show can rebuild later. All
    /// three mode displays are switched off first and the branch taken turns exactly one back on.
    /// </summary>
    public void SetupLevelCompleteScreen(bool complete)
    {
        Complete = complete;

        AlreadyShown = true;

        QuestDisplay.SetActive(false);
        BonusDisplay.SetActive(false);
        ArcadeDisplay.SetActive(false);

        SessionStats sessionStats = GameManager.Instance.SessionStats;

        if (UserDetails.ARCADEMODE)
        {
            bannerText.text = "Game\nOver";

            arcadecoins.text = UserDetails.ArcadeCoins.ToString();

            arcadefruit.text = UserDetails.ArcadeFruit.ToString();

            ActivateArcadeButtons();

            //set highscore
            if (DoubleCheckPrevention)
            {
                // Strictly greater, so tying the stored high score gives no jingle or celebration;
                // the check runs once per showing.
                if (UserDetails.ArcadeScore > UserDetails.playerdetails.ArcadeHighscore)
                {
                    HighScoreReached = true;

                    UserDetails.playerdetails.ArcadeHighscore = UserDetails.ArcadeScore;

                    //play jingle
                    MusicManager.Instance.PlayHighscoresJingle();
                }
                else
                {
                    HighScoreReached = false;
                }

                DoubleCheckPrevention = false;
            }

            //farthest reached
            if (UserDetails.ArcadeLevel > UserDetails.playerdetails.ArcadeHighestLevel)
            {
                // Recorded on every setup pass, unlike the high score; repeating it leaves the
                // stored value unchanged.
                UserDetails.playerdetails.ArcadeHighestLevel = UserDetails.ArcadeLevel;
            }

            ArcadeDisplay.SetActive(true);
        }
        else if (sessionStats.isBonusLevel)
        {
            bannerText.text = "BONUS";

            coinsText.text = sessionStats.coinsCollected.ToString();

            // Offered only when a rewarded video is available at the moment the screen is set up.
            DoubleCoinsButton.SetActive(AdsHelper.IsVideoAvailable());

            ActivateBonusButtons();

            BonusDisplay.SetActive(true);
        }
        else
        {
            QuestDisplay.SetActive(true);

            puzzleAnim.Show(sessionStats.bitsCollected);

            int starCount = 0;

            // update star sprites, and show star objects
            for (int i = 0; i < 3; ++i)
            {
                // Bit i of levelStars[level] records objective i's star; a stored 5 (binary 101)
                // lights stars 0 and 2 before objectives are evaluated.
                int mask = (1 << i);

                if ((mask & UserDetails.playerdetails.levelStars[sessionStats.level]) == mask)
                {
                    stars[i].SetActive(true);
                }

                if (DoubleCheckPrevention)
                {
                    // Only on the first pass: evaluating objectives can light more stars, and
                    // totalStars grows only for stars newly earned on a completed level.
                    ObjectiveData objective = LevelController.Instance.CurrentLevel.GetObjectiveData(i);

                    //if an objective was not complete previously and this one is
                    if( ObjectiveNotPreviouslyCompleted( sessionStats, objective, stars[i], objectives[i], objectiveText[i] ) && complete )
                    {
                        UserDetails.playerdetails.totalStars++;
                    }
                }

                // Tick or cross follows the star's state after evaluation, so a star earned in an
                // earlier session still shows a tick.
                objectives[i].SetSprite(stars[i].activeSelf ? "Tick_Icon" : "Cross_Icon");

                if (stars[i].activeSelf) ++starCount;
            }

            // Fires once per showing, for level index 0 only.
            if( DoubleCheckPrevention && sessionStats.level == 0 )
            {
                AnalyticsHelper.Instance.Event( "Tutorial_Complete" );
            }

            DoubleCheckPrevention = false;

            // next level logic
            if ( starCount > 0 && complete )
            {
                // Reached only when the level was completed with at least one lit star; the banner
                // is one-based, so index 4 reads Level 5 Passed.
                bannerText.text = string.Format( "Level {0}\nPassed", (sessionStats.level + 1) );

                for (int i = 0; i < 3; ++i)
                {
                    objectives[i].SetSprite(stars[i].activeSelf ? "Tick_Icon" : "Cross_Icon");

                    int mask = (1 << i);

                    // Merges newly lit stars into the saved bitmask; OR never clears a star earned
                    // before.
                    if ( stars[i].activeSelf ) UserDetails.playerdetails.levelStars[sessionStats.level] |= mask;
                }

                UserDetails.SetLevelScore( sessionStats.level, sessionStats.score );

                // The last level has no next level, so NextLevelLockedByCharacter keeps its
                // previous value.
                if ( GameManager.Instance.Levels.Length > sessionStats.level + 1 )
                {
                    Level nextLevel = GameManager.Instance.Levels[sessionStats.level + 1];

                    string characterId = CharacterManager.Instance.CurrentCharacter.CharacterID;

                    // Locked when the next level needs a specific character and the current one
                    // differs.
                    NextLevelLockedByCharacter = (nextLevel.RequiresCharacter && characterId != nextLevel.CharacterID);
                }

                ActivateCompleteButtons();

                NoStarsDisplay.SetActive(false);

                starGameObject.SetActive(true);


                if ( sessionStats.level + 1 > UserDetails.playerdetails.HighestLevel && starCount > 0 && complete )
                {
                    // HighestLevel holds the index plus one, so clearing index 2 raises it to at
                    // least 3.
                    UserDetails.playerdetails.HighestLevel = sessionStats.level + 1;
                }
            }
            else
            {
                // Shown when the level wasn't completed or no star is lit, even if some objectives
                // were met.
                bannerText.text = string.Format("Level {0}\nFailed", (sessionStats.level + 1) );

                ActivateFailButtons();

                NoStarsDisplay.SetActive(true);

                starGameObject.SetActive(false);

                if ( sessionStats.score > UserDetails.playerdetails.bonuslevelScores[sessionStats.level] )
                {
                    UserDetails.playerdetails.bonuslevelScores[sessionStats.level] = sessionStats.score;
                }
            }
        }
        // The mode check keeps a value left from an earlier arcade run from celebrating on a quest
        // or bonus screen.
        if ( HighScoreReached && UserDetails.ARCADEMODE )
        {
            Timer.In(0.2f, HighScoreCelebration);
        }

        // Progress is written to storage here only when CanUnlockStarCharacter reports true.
        if ( CharacterManager.Instance.CanUnlockStarCharacter() )
        {
            UserDetails.Instance.SaveGameProgress();
        }
    }

    /// <summary>
    /// Waits 2.75 seconds, then pops each active star in order, 0.2 seconds apart; inactive stars
    /// are skipped without delay.
    /// </summary>
    private System.Collections.IEnumerator StarPops()
    {
        yield return new WaitForSeconds(2.75f);

        for ( int i = 0; i < 3; i++ )
        {
            if (stars[i].activeSelf)
            {
                TweenStar(stars[i].transform);

                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    /// <summary>
    /// Grows the star to twice its size over 0.4 s, holds 0.4 s, then shrinks back over 0.3 s: 1.1
    /// s per star, so successive stars overlap.
    /// </summary>
    private void TweenStar(Transform transform)
    {
        var growTween = new GoTween(transform, 0.4f, new GoTweenConfig().scale(2, false));
        var shrinkTween = new GoTween(transform, 0.3f, new GoTweenConfig().scale(1, false));

        GoTweenChain chain = new GoTweenChain();
        chain.append(growTween).appendDelay(0.4f).append(shrinkTween);

        chain.play();
    }

    /// <summary>
    /// Particles always play; the sound only when audio is enabled.
    /// </summary>
    private void HighScoreCelebration()
    {
        HighScoreParticles.Play(true);

        if ( UserDetails.AudioOn )
        {
            celebrationAudioSource.Play();
        }
    }

    /// <summary>
    /// Zeroes the running arcade totals so the next arcade run starts from nothing.
    /// </summary>
    private void ResetArcade()
    {
        UserDetails.ArcadeCoins = 0;

        UserDetails.ArcadeFruit = 0;

        UserDetails.ArcadeScore = 0;

        UserDetails.ArcadeLevel = 0;
    }

    public void BackButton()
    {
        AlreadyShown = false;

        ResetArcade();

        Hide();
        MenuManager.Instance.MenuState = MenuManager.State.Overworld;
    }

    public void HomeButton()
    {
        AlreadyShown = false;

        ResetArcade();

        Hide();
        MenuManager.Instance.MenuState = MenuManager.State.Menu_Main;
    }

    /// <summary>
    /// Unlike the other buttons it neither hides the screen nor clears AlreadyShown.
    /// </summary>
    public void LevelCompleteCharacterSelect()
    {
        if( UserDetails.ARCADEMODE )
        {
            ResetArcade();
        }

        MenuManager.Instance.CharacterSelectButtonPressed();
    }

    /// <summary>
    /// Arcade restarts from level index 0 through the pre-game display; quest replays
    /// GameManager.CurrentLevel directly. The spawn is delayed 0.1 s, so Hide runs before it.
    /// </summary>
    public void ReplayButton()
    {
        AlreadyShown = false;

        if (UserDetails.ARCADEMODE)
        {
            ResetArcade();

            GameManager.Instance.CurrentLevel = 0;

            MenuManager.Instance.MenuState = MenuManager.State.PreGame_Display;

            Timer.In(1f, GameStartPopUp.OpenPanelPressed);
        }
        else
        {
            MenuManager.Instance.MenuState = MenuManager.State.InGame_Active;
        }

        Timer.In( 0.1f, () =>
        {
            GameStartPopUp.OpenPanelPressed();
            GameManager.Instance.SpawnLevel( GameManager.Instance.CurrentLevel, true );
        } );

        Hide();
    }

    public void NextButton( )
    {
        // The last level has no next one, so Next goes to the main menu.
        if ( GameManager.Instance.CurrentLevel + 1 < GameManager.Instance.LevelCount )
        {
            int nextLevelNo = GameManager.Instance.CurrentLevel + 1;

            Level nextLevel = GameManager.Instance.Levels[nextLevelNo];
            // Same lock rule as in setup: a next level tied to another character sends the player
            // to the overworld without spawning it.
            if( nextLevel.RequiresCharacter && nextLevel.CharacterID != CharacterManager.Instance.CurrentCharacter.CharacterID )
            {
                MenuManager.Instance.MenuState = MenuManager.State.Overworld;
            }
            else
            {
                MenuManager.Instance.MenuState = MenuManager.State.PreGame_Display;

                Timer.In( 1f, GameStartPopUp.OpenPanelPressed );

                GameManager.Instance.SpawnLevel( nextLevelNo, true );
            }

            AlreadyShown = false;

            ResetArcade();

            Hide();
        }           
        else
        {
            AlreadyShown = false;

            ResetArcade();

            MenuManager.Instance.MenuState = MenuManager.State.Menu_Main;

            Hide();
        }
    }

    /// <summary>
    /// Flags the request so OnVideoComplete can tell this video apart from other videos.
    /// </summary>
    public void DoubleCoins()
    {
        UserDetails.DoubleCoinsAdvert = true;

        AdsHelper.ShowVideo();
    }

    /// <summary>
    /// Acts only while the level-complete menu is up and the double-coins flag is set. The flag is
    /// cleared even when the video failed, and only a successful video grants the reward.
    /// </summary>
    private void OnVideoComplete(bool success)
    {
        if( MenuManager.Instance.MenuState == MenuManager.State.LevelComplete && UserDetails.DoubleCoinsAdvert == true )
        {
            UserDetails.DoubleCoinsAdvert = false;

            if( success )
            {
                StartCoroutine( GiveReward( ) );
            }
        }
    }

    private System.Collections.IEnumerator GiveReward( )
    {
        // Waits for the ad to close before changing buttons and playing effects.
        yield return new WaitUntil(() => AdsHelper.IsAdShown == false);

        DoubleCoinsButton.SetActive(false);
        ClaimedButton.SetActive(true);

        StartCoroutine( ClaimRewardAnimation() );

        AnalyticsHelper.Instance.Event("Doubled_Coins_Advert");
    }

    /// <summary>
    /// Uses real-time waits, so it runs regardless of Time.timeScale. The label shows twice the
    /// collected coins while AddCoins adds the collected amount once more: with 15 collected it
    /// reads 30 and adds 15.
    /// </summary>
    public System.Collections.IEnumerator ClaimRewardAnimation()
    {
        yield return new WaitForSecondsRealtime( 0.5f );

        UserDetails.Instance.PlayCoinEffect();

        yield return new WaitForSecondsRealtime( 1 );

        if (UserDetails.AudioOn)
        {
            audiosource.Play();
        }

        int coinsCollected = GameManager.Instance.SessionStats.coinsCollected;

        coinsText.text = (coinsCollected * 2).ToString();

        UserDetails.Instance.AddCoins( coinsCollected, false );
    }
}
