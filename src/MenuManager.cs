/*
 * Drives the game's screens as a state machine. Setting MenuState records where Back should
 * return, then ChangeMenuDisplay hides every panel and shows the ones the new state needs, and
 * then OnMenuStateChanged is raised. Most button handlers return early while playpressed is set.
 * That flag covers the animated play sequence, which runs from PlayButtonPressed through tween
 * callbacks and timers to BombOffScreen. The same component also handles pause, the back button,
 * Facebook login, leaderboards, achievements, sharing and coin purchases. For purchases,
 * purchaseInProgress and an OnPurchaseFinished subscription made per purchase keep only one store
 * request open at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using Character=CharacterManager.Character;
using SA.Common.Pattern;
using UnityEngine.Rendering;
using System;
using Facebook.Unity;

/// <summary>
/// Registered with BackButtonController in Start, so OnBackButton is offered back presses from then
/// on.
/// </summary>
public class MenuManager : MonoBehaviour, IBackButtonHandler
{

	public enum State
	{
		SplashScreen,
		Menu_Main,
		Menu_CharacterSelection,
		InGame_Active,
		InGame_Continue,
		InGame_RoundEnd,
		PreGame_Display,
		Tutorial,

		/// <summary>
		/// The explicit value leaves 8 unused and fixes the later members: Overworld is 9,
		/// LevelComplete 10 and Gatcha 11.
		/// </summary>
		Overworld = 9,
		LevelComplete,
		Gatcha,
	}

	private static MenuManager _instance;
	public static MenuManager Instance
	{
		get
		{
			// Searches the scene on first use and caches the result. It returns null until a
			// MenuManager exists.
			return (_instance != null) ? _instance : _instance = FindObjectOfType<MenuManager>();
		}
	}

	/// <summary>
	/// Raised by the MenuState setter only after the new screen has been set up, and receives the
	/// new state.
	/// </summary>
	public static System.Action<State> OnMenuStateChanged; 
	public static System.Action OnCoinsBought;

    public Texture2D shareTexture;

	[Header( "Menu Items" )]
	[SerializeField] private SplashScreen SplashScreen;
	[SerializeField] private GameObject MainMenu;
	[SerializeField] private GameObject MenuGeneric;
	[SerializeField] private GameObject CharacterSelection;
	[SerializeField] private GameObject InGame;
	[SerializeField] private GameObject InGamePassive;
	[SerializeField] private ContinueOverlay InGameContinue;
	[SerializeField] private DeathOverlay InGameDeath;
	[SerializeField] private LevelStart LevelStartPanel;
	[SerializeField] private DailyReward Dailyreward;
    [SerializeField] GameObject Overworld;
    [SerializeField] LevelComplete levelComplete;
	[SerializeField] GameObject TimerTextDisplay;
	[SerializeField] TutorialController TutorialController;
	[SerializeField] CalendarReward calendarReward;
	[SerializeField] ParticleSystem ExplosionParticle;
	[SerializeField] GameObject BombObject;
	[SerializeField] GameObject StarObject;
	[SerializeField] AudioSource PrimaryAudioSource;
	[SerializeField] AudioSource SecondaryAudioSource;
	[SerializeField] AudioSource TertiaryAudioSource;

	[SerializeField] AudioClip BuyFailed;
	[SerializeField] AudioClip ShieldBuySuccessful;

	[SerializeField] GameObject CoinMultiplier;

	[SerializeField] int detonatorPowerupCost;
	[SerializeField] int numberOfDetonatorsToBuy;
    [SerializeField] GameObject gatchaScreen;
    [SerializeField] PopUpPanel ConfirmQuitPopup;
    [SerializeField] PopUpPanel PurchasablesPopup;

    [Header( "Pause Menu" )]
	[SerializeField] GameObject PauseButton;
	[SerializeField] GameObject PauseDisplay;
	[SerializeField] PauseMenuObjectives PauseObjectives;

	[Header( "UI Items" )]
	[SerializeField] private LevelTimer GameTimer;

	[SerializeField] GameObject PlayButton;
	[SerializeField] GameObject PlayParticles;
	[SerializeField] Transform LighterHand;
	[SerializeField] MenuCharacter menuCharacter;
	[SerializeField] GameObject FuseFlame;

	[SerializeField] AudioSource CoinsPurchasedAudio;
	[SerializeField] GameObject FacebookEarnCoinsText;
	[SerializeField] GameObject FacebookLoggedInText;
	[SerializeField] GameObject FacebookLoggedoutText;

	/// <summary>
	/// True while the play sequence runs. Most button handlers return early while it is set, and
	/// BombOffScreen clears it.
	/// </summary>
	bool playpressed;
	/// <summary>
	/// Makes the lighter-hand intro play only on the first Play press after launch.
	/// </summary>
	bool DoneIntroSequenceThisboot;
    /// <summary>
    /// Blocks a second store purchase until OnPurchaseFinished or EnablePurchasables clears it.
    /// </summary>
    bool purchaseInProgress;
    /// <summary>
    /// Set before entering gacha from character selection. It stops the setter from recording a
    /// back target, and it sends BackButtonFromGatcha back to character selection.
    /// </summary>
    bool GatchaFromCharacterSelect;

	PopUpPanel _activePopup;

	// Flags indicating that some menu or game element should be shown
    State _menuState;
    /// <summary>
    /// The state BackButtonPressed returns to.
    /// </summary>
    State _lastMenuState;

	public bool PopUpActivated => _activePopup != null;
	public bool GamePaused { get; private set; }
	/// <summary>
	/// Switched off for a while by PlayGameWithControlDelay.
	/// </summary>
	public bool AllowInput { get; private set; }

	public State MenuState
	{
		get
		{
			return _menuState;
		}

		set
		{
			// Setting the current state again does nothing: the screen is not redrawn and no event
			// is raised.
			if ( _menuState == value )
				return;
			
			// The outgoing state becomes the back target unless it is character selection or
			// gacha, which are themselves left with Back. The getter still returns the old value
			// on this line. Example: going from Main menu to character select records Menu_Main,
			// and then going to gacha records nothing, so Back still leads to Menu_Main.
			if ( _menuState != State.Menu_CharacterSelection && !GatchaFromCharacterSelect && _menuState != State.Gatcha )
				_lastMenuState = MenuState;

			_menuState = value;
			ChangeMenuDisplay();

			// Trigger state change callback if not nil
			if( OnMenuStateChanged != null )
				OnMenuStateChanged( _menuState );
		}
	}

	public bool CompareState( State state )
	{
		return MenuState == state;
	}

    void Start()
    {
		Debug.LogFormat( "Version = {0}, Build = {1}", Application.version, Application.buildGUID );

		Application.targetFrameRate = 60;

		AllowInput = true;
		Time.timeScale = 1.0f;
		PauseButton.SetActive( true );
		PauseDisplay.SetActive( false );

		// Stores the latest connection state so the next launch can reconnect. Reaching CONNECTED
		// also re-checks achievements.
		UM_GameServiceManager.OnConnectionStateChnaged += state =>
		{
			// Unlock achievements on successful connection
			if ( state == UM_ConnectionState.CONNECTED )
				CharacterManager.Instance.CheckAchievements();

			PlayerPrefs.SetInt( "GameService.ConnectionState", (int)state );
		};

		// Connect to remote service if we were connected previously
		if ( PlayerPrefs.GetInt( "GameService.ConnectionState", (int)UM_ConnectionState.UNDEFINED ) == (int)UM_ConnectionState.CONNECTED )
			UM_GameServiceManager.Instance.Connect();

		AnalyticsHelper.Instance.Initialize();
		IAPManager.Instance.Connect();

		// Determine state of FB widgets after short delay so FB SDK has time to log into existing session
		Timer.In( 2f, () => { FB.Init( DeactivateFacebookComponents ); } );

		_lastMenuState = State.SplashScreen;
		MenuState      = State.SplashScreen;
		// _menuState already holds SplashScreen, the enum's zero value, so the setter above
		// returned early. This explicit call is what actually shows the splash screen.
		ChangeMenuDisplay();
		MusicManager.Instance.GetSFXSources();

		BackButtonController.AddHandler( this );
	}

	public bool OnBackButton()
	{
		// The press is consumed, by opening the quit confirmation, only on the main menu with no
		// popup and no play sequence running. In every other case it returns false.
		if ( MenuState == State.Menu_Main && !PopUpActivated && !playpressed ) 
		{
			ConfirmQuitPopup.OpenPanelPressed();
			return true;
		}
		return false;
	}

	void DeactivateFacebookComponents()
	{
		// There are three outcomes. Logged in with the FacebookConnected key shows the logged-in
		// text. Not logged in but with the key shows the logged-out text. Without the key, the
		// earn-coins prompt shows whatever the login state.
		if ( FB.IsInitialized )
		{
			if ( FB.IsLoggedIn && PlayerPrefs.HasKey( "FacebookConnected" ) )
			{
				FacebookLoggedInText.SetActive( true );
				FacebookEarnCoinsText.SetActive( false );
				FacebookLoggedoutText.SetActive( false );
			}
			else if ( !FB.IsLoggedIn && PlayerPrefs.HasKey( "FacebookConnected" ) )
			{
				FacebookEarnCoinsText.SetActive( false );
				FacebookLoggedInText.SetActive( false );
				FacebookLoggedoutText.SetActive( true );
			}
			else
			{
				FacebookEarnCoinsText.SetActive( true );
				FacebookLoggedInText.SetActive( false );
				FacebookLoggedoutText.SetActive( false );
			}
		}
		else
		{
			Debug.Log( "Failed to Initialize the Facebook SDK" );
		}
	}

	/// <summary>
	/// Resets everything first (panels, screen shake, tutorial, open popup), so each case below
	/// starts from a blank screen and enables only its own panels.
	/// </summary>
	void ChangeMenuDisplay()
	{
		ScreenShake.KillShake();
		SplashScreen.Hide();
		MainMenu.SetActive( false );
		MenuGeneric.SetActive( false );
		CharacterSelection.SetActive( false );
		InGame.SetActive( false );
		InGamePassive.SetActive( false );
		InGameContinue.Hide();
		InGameDeath.enabled = false;
		GameTimer.gameObject.SetActive( false );
		Overworld.SetActive( false );
		levelComplete.Hide();
		TimerTextDisplay.SetActive( false );
        gatchaScreen.SetActive(false);
		LevelStartPanel.gameObject.SetActive( false );
		calendarReward.Hide();
		TutorialController.CloseTutorial();
		ClosePopup();

		switch ( MenuState )
		{
		case State.SplashScreen:
			{
				SplashScreen.Show();
				break;
			}

		case State.Menu_Main:
			{
				// Regular real world projection of where the bomb man is
				var targetPosition =  menuCharacter.transform.position;

				//Supposed to start off to the left side of the screen.
				targetPosition.x = -40.0f;
				// The character starts at x = -40 and tweens to x = 0 over 1 s with cubic
				// ease-out. Its y and z stay unchanged.
				menuCharacter.transform.position = targetPosition;

				//Move him into view over one second.
				targetPosition.x = 0.0f;
				Go.to( menuCharacter.transform, 1.0f, new GoTweenConfig().position( targetPosition, false ).setEaseType( GoEaseType.CubicOut ) );

				MainMenu.SetActive( true );
				MenuGeneric.SetActive( true );
				FuseFlame.SetActive( false );
				GameManager.Instance.SetMainMenu();
				// If the screen is redrawn while the play sequence runs, the Play button stays
				// unclickable and stops colour cycling.
				PlayButton.GetComponent<Collider>().enabled = !playpressed;
				PlayButton.GetComponent<ColourCycle>().enabled = !playpressed;
				UserDetails.Instance.SaveGameProgress();
				// Entering the main menu or the overworld always saves progress and clears arcade
				// mode.
				UserDetails.ARCADEMODE = false;

				//On returning from level Complete, if we have a reward gift, show it now.
				if (calendarReward.CanClaim())
					calendarReward.Show();
				
				break;
			}

		case State.Menu_CharacterSelection:
			{
				CharacterSelection.SetActive( true );
				MenuGeneric.SetActive( true );
				break;
			}

        case State.Overworld:
            {
                Overworld.SetActive( true );
                GameManager.Instance.SpawnOverworld();
                UserDetails.Instance.SaveGameProgress();
				UserDetails.ARCADEMODE = false;
                break;
            }
        
        case State.InGame_Active:
			{
				InGame.SetActive( true );
				InGamePassive.SetActive( true );
				GameTimer.gameObject.SetActive( true );
				TimerTextDisplay.SetActive( true );
				break;
			}

		case State.InGame_Continue:
			{
				InGamePassive.SetActive( true );
				InGameContinue.Show();
				TimerTextDisplay.SetActive( false );
				break;
			}

		case State.InGame_RoundEnd:
			{
				InGamePassive.SetActive( true );
				InGame.SetActive( true );
				// The timer text comes back at round end except on bonus levels.
				if( !GameManager.Instance.sessionStats.isBonusLevel )
					TimerTextDisplay.SetActive( true );
				break;
			}

		case State.PreGame_Display:
			{
				//Activate x amount per coins depending on number collected.
				int amount = UserDetails.Instance.CoinMultiplier();
				// A multiplier of 3 shows the badge labelled "x3". A value of 1 or less hides it.
				if( amount > 1 )
				{
					CoinMultiplier.SetActive( true );
					CoinMultiplier.GetComponentInChildren<tk2dTextMesh>().text = "x" + amount;
				}
				else
					CoinMultiplier.SetActive( false );

				InGame.SetActive( true );
				InGamePassive.SetActive( true );

				// The star target is hidden in arcade mode and on bonus levels.
				bool noStar = UserDetails.ARCADEMODE || GameManager.Instance.IsBonusLevel;
				StarObject.SetActive( !noStar );

				// TogglePause refuses to pause while the level start panel is visible.
				if( UserDetails.isFirstPlayThrough )
				{
					//brief delay
					Timer.In( 0.1f, () => { LevelStartPanel.gameObject.SetActive( true ); } );
				}
				
				GameTimer.gameObject.SetActive( true );
				TimerTextDisplay.SetActive( true );
				break;
			}

		case State.Tutorial:
			{
				TutorialController.ShowTutorials( global::TutorialController.StartingTutorials );
				break;
			}

		case State.LevelComplete:
			{
				InGamePassive.SetActive( true );

				// Saving was moved here so on any terminating level scenario, the player win or lose it's being dealt with 
				UserDetails.Instance.SaveGameProgress();

				// Submit game scores
				if ( UM_GameServiceManager.Instance.IsConnected )
				{
					// Submit freeplay score
					UM_GameServiceManager.Instance.SubmitScore( "Highscores_Leaderboard", UserDetails.playerdetails.Highscore, 0 );

					// Submit arcade mode highscore
					UM_GameServiceManager.Instance.SubmitScore( "Arcade_Leaderboard", UserDetails.playerdetails.ArcadeHighscore, 0 );
				}

				levelComplete.Show();

				// This is the only state that re-enables InGameDeath; the reset at the top
				// disables it for every other state.
				InGameDeath.enabled = true;
				break;
			}

            case State.Gatcha:
            {
                gatchaScreen.SetActive(true);
                break;
            }
		}

		MusicManager.Instance.GetSFXSources();
	}

	public void OpenPopup( PopUpPanel popUp )
	{
		// Opening the panel that is already active is ignored. Opening a different one closes the
		// current one first.
		if ( _activePopup == popUp )
			return;
		
		ClosePopup();
		_activePopup = popUp;
		_activePopup.OpenPanelPressed(); 
	}

	public void ClosePopup()
	{
		if ( _activePopup != null )
		{
			// The field is cleared before ClosePanelPressed runs, so a call back into OpenPopup or
			// ClosePopup from the panel finds no active popup and cannot close it twice.
			PopUpPanel temp = _activePopup; 
			_activePopup = null;
			temp.ClosePanelPressed();
		}
	}

	#region Main Menu Functions
	public void PlayButtonPressed()
	{
		if ( playpressed )
			return;

		playpressed = true;

		// Disables the collider and freezes the button on its first cycle colour, so it looks
		// pressed for the rest of the sequence.
		PlayButton.GetComponent<Collider>().enabled = !playpressed;
		var cycler = PlayButton.GetComponent<ColourCycle>();
		cycler.SetColourManually( cycler.ColourstoCycle[0] );
		cycler.enabled = false;

		// The first press slides the hand in, and HandHitBomb runs when that tween completes;
		// later presses skip straight to HandHitBomb. Both paths continue the same way: flame on,
		// 0.15 s wait, LightFuse, hand and character tween out, then BombOffScreen starts arcade
		// play.
		if ( DoneIntroSequenceThisboot == false )
		{
			DoneIntroSequenceThisboot = true;
			MoveHandIn();
		}
		else
		{
			HandHitBomb();
		}
	}

	void MoveHandIn()
	{
		MusicManager.Instance.PlayMatchLit();
		if( UserDetails.AudioOn )
			menuCharacter.GetComponent<AudioSource>().Play();

		//Put him off screen.
		var targetPosition = LighterHand.position;
		// The hand starts at x = -30 and moves to x = -7.5 over 2.85 s.
		targetPosition.x = -30.0f;
		LighterHand.position = targetPosition;

		//Move him into view over 3 seconds.
		targetPosition.x = -7.5f;
		Go.to( LighterHand, 2.85f, new GoTweenConfig().position( targetPosition, false ).setEaseType( GoEaseType.CubicOut ).onComplete( HandHitBomb ) );
	}

	/// <summary>
	/// The optional parameter lets this serve both as a tween completion callback and as a direct
	/// call.
	/// </summary>
	void HandHitBomb( AbstractGoTween tween = null )
	{
		FuseFlame.SetActive( true );
		Timer.In( 0.15f, LightFuse );
	}

	void LightFuse()
	{
		MusicManager.Instance.PlayScream();
		menuCharacter.GetComponent<AudioSource>().Stop();
		// The hand and the character move out in parallel. Only the character tween's completion
		// continues the sequence.
		MoveHandOut();
		MoveBombOut();
	}

	void MoveHandOut()
	{
		//Put him off screen.
		var targetPosition = LighterHand.position;
		targetPosition.x = -30.0f;
		Go.to( LighterHand, 0.5f, new GoTweenConfig().position( targetPosition, false ).setEaseType( GoEaseType.CubicOut ) );
	}

	void MoveBombOut()
	{
		//Show the guy, and show his enlightened face.
		menuCharacter.ChangeToScreamAnim();

		//Put him off screen.
		var targetPosition = menuCharacter.transform.position;
		targetPosition.x = 30.0f;
		Go.to( menuCharacter.transform, 1.0f, new GoTweenConfig().position( targetPosition, false ).setEaseType( GoEaseType.CubicOut ).onComplete( BombOffScreen ) );
	}

	void BombOffScreen( AbstractGoTween tween )
	{
		// playpressed is cleared before arcade play starts, so menu buttons respond again
		// afterwards.
		playpressed = false;
		GameManager.Instance.PlayArcade();
	}

	public void PlayGame()
	{
		if ( playpressed )
			return;

		// Restores the time scale and pause widgets in case the player left the game while it was
		// paused.
		Time.timeScale = 1.0f;
		PauseButton.SetActive( true );
		PauseDisplay.SetActive( false );
		MenuState = State.Overworld;
	}
    
    public void OpenGatcha()
    {
        if ( playpressed )
            return;
        // The flag must be set before the state change, because the setter reads it to decide
        // whether to record a back target.
        GatchaFromCharacterSelect = false;
        MenuState = State.Gatcha;
    }
    
    public void OpenGatchaInCharacterSelect()
    {
       if ( playpressed )
           return;
       GatchaFromCharacterSelect = true;
       MenuState = State.Gatcha;
    }
    
    public bool GatchaOpen()
    {
        // Reads the screen object itself rather than MenuState.
        return gatchaScreen.activeSelf;
    }

	public void PlayGameWithControlDelay( float delay )
	{
		// Unlike PlayGame, this ignores playpressed and clears it. It also turns input off until
		// delay has elapsed after the overworld is shown.
		playpressed = false;
		AllowInput = false;
		Time.timeScale = 1.0f;
		PauseButton.SetActive( true );
		PauseDisplay.SetActive( false );
		MenuState = State.Overworld;
		Timer.In( delay, () => { AllowInput = true; });
	}
		
	public void ClaimDailyReward()
	{
		if ( playpressed )
			return;

		//Have the pop up displayed to the user
		Dailyreward.DisplayClaimScreen();

		AnalyticsHelper.Instance.Event( "Claimed_Daily_Reward" );
	}

	public void HideDailyReward()
	{
		Dailyreward.HideClaimScreen();
	}

	public void CharacterSelectButtonPressed()
	{
		if ( playpressed )
			return;

		// The three character-select entry points differ only in the arguments passed to
		// OpenAtSpecificCharacter, which runs before the state change.
		CharacterSelection.GetComponentInChildren<CharacterSelectionUI>().OpenAtSpecificCharacter( true );
		MenuState = State.Menu_CharacterSelection;
	}

	public void CharacterSelectButtonPressedInMenu()
	{
		if ( playpressed )
			return;

		CharacterSelection.GetComponentInChildren<CharacterSelectionUI>().OpenAtSpecificCharacter( false );
		MenuState = State.Menu_CharacterSelection;
	} 

	public void CharacterSelectButtonPressedForSpecificCharacter( Character specificCharacter )
	{
		if ( playpressed )
			return;

		CharacterSelection.GetComponentInChildren<CharacterSelectionUI>().OpenAtSpecificCharacter( true, specificCharacter );
		MenuState = State.Menu_CharacterSelection;
	}
	#endregion

	#region Facebook Functions
	public void BeginFacebookConnection()
	{
		// When already logged in, the button logs out instead, and the widgets are refreshed 1 s
		// later.
		if ( FB.IsLoggedIn )
		{
			FB.LogOut();
			Timer.In( 1.0f, () => { DeactivateFacebookComponents(); } );
		}
		else
		{
			// Permissions needed to read basic public profile data
			FB.LogInWithReadPermissions( new string[] { "public_profile", "email" }, result =>
			{
				Debug.LogFormat( "Facebook.IsLoggedIn = {0}, ILoginResult = {1}", FB.IsLoggedIn, result );

				// The widgets refresh 1 s after every login result, whether or not the login
				// succeeded.
				Timer.In( 1.0f, () => { DeactivateFacebookComponents(); } );

				// If login successful paying reward and show post login state
				if ( FB.IsLoggedIn && !PlayerPrefs.HasKey( "FacebookConnected" ) )
				{
					// The 500-coin reward is paid once. The FacebookConnected key it sets is never
					// removed by this class, so later logins skip the reward and the widgets treat
					// the player as connected.
					UserDetails.Instance.AddCoins( 500 );
					PlayerPrefs.SetInt( "FacebookConnected", 1 );

					if( UserDetails.AudioOn )
						PrimaryAudioSource.Play();
				}
			} );
		}
	}
	#endregion

	#region Shop Functions
	public void NotEnoughMoney()
	{
		if( UserDetails.AudioOn )
			TertiaryAudioSource.PlayOneShot( BuyFailed );
	}

	public void BuyDetonators()
	{
		// Fails only when currency is strictly below the cost, so an equal amount is enough. On
		// success the cost is deducted and numberOfDetonatorsToBuy is added.
		if ( UserDetails.playerdetails.Currency < detonatorPowerupCost )
		{
			NotEnoughMoney();
			return;
		}
		else
		{
			if( UserDetails.AudioOn )
				TertiaryAudioSource.PlayOneShot( ShieldBuySuccessful );
			UserDetails.Instance.RemoveCoins( detonatorPowerupCost );
			UserDetails.playerdetails.amountOfDetonators += numberOfDetonatorsToBuy;
			return;
		}
	}
	#endregion

	#region Character Select Functions
	public void InGameCharacterSelectButtonPressed()
	{
		if ( playpressed )
			return;
		
		// Goes through the main menu first, which saves progress and clears arcade mode, and then
		// opens character selection 0.01 s later.
		MenuState = State.Menu_Main;

        Timer.In( 0.01f, DelayCharacterSelect );
	}
    
    public void DelayCharacterSelect()
    {
        MenuState = State.Menu_CharacterSelection;
        // Overwriting the back target after the state change makes BackButtonPressed send the
        // player to the overworld instead of the main menu.
        _lastMenuState = State.LevelComplete;
    }

	public void MenuButtonPressed()
	{
		MenuState = State.Menu_Main;
	}
    
    public void DailyRewardsPressed()
    {
        PurchasablesPopup.ClosePanelPressed();
        calendarReward.ShowViaShop();
    }
    
    public void DailyRewardsOpen()
    {
        calendarReward.Show();
    }
	#endregion

	#region Gatcha Functions
	public void BackButtonPressed()
	{
		if ( playpressed )
			return;

		// Character selection opened from InGameCharacterSelectButtonPressed returns to the
		// overworld. Every other screen returns to the recorded state.
		if ( MenuState == State.Menu_CharacterSelection && _lastMenuState == State.LevelComplete ) 
		{
			MenuState = State.Overworld;
		}
		else
		{
			MenuState = _lastMenuState;
		}
	}
    
    public void BackButtonFromGatcha()
    {
        if ( playpressed )
			return;

        // The flag is cleared before the state change, and leaving gacha records nothing, so
        // _lastMenuState still holds the state from before character selection.
        if ( GatchaFromCharacterSelect ) 
		{
			GatchaFromCharacterSelect = false;
			MenuState = State.Menu_CharacterSelection;
		}
		else
		{
			BackButtonPressed();
		}
    }
	#endregion

	#region InGame Functions
	public void DeathPopUp()
	{
	}
		

	void OnApplicationPause( bool isPaused )
	{
		// TogglePause logic for when triggered via home button presses
		if ( isPaused && !GamePaused )
			TogglePause();

		Time.timeScale = ( isPaused || GamePaused ) ? 0.0f : 1.0f;
	}

	public void TogglePause()
	{
		// Pausing works only in InGame_Active, and not while the level start panel is showing.
		if ( MenuState != State.InGame_Active )
			return;

		if ( LevelStartPanel.gameObject.activeSelf )
			return;

		GamePaused = !GamePaused;

		if ( GamePaused )
		{
			ScreenShake.KillShake();
			PauseButton.SetActive( false );
			AdsHelper.ShowBanner();
			PauseObjectives.UpdatePauseObjectives();
			PauseDisplay.SetActive( true );
			Time.timeScale = 0.0f;
		}
		else
		{
			Time.timeScale = 1.0f;
			PauseButton.SetActive( true );
			PauseDisplay.SetActive( false );
			AdsHelper.HideBanner();
		}
	}
	#endregion

	#region Play Game Services UI Buttons
	public void AchievementsPressed()
	{
		if ( playpressed )
			return;

		// Without a connection, the button only starts connecting. The Start handler re-checks
		// achievements once the connection succeeds, and a second press opens the UI.
		if ( UM_GameServiceManager.Instance.IsConnected )
		{
			CharacterManager.Instance.CheckAchievements();
			UM_GameServiceManager.Instance.ShowAchievementsUI();
		}
		else
		{
			UM_GameServiceManager.Instance.Connect();
		}
	}
    public void FirstPlayThrough()
    {
        // Entering the Tutorial state shows StartingTutorials through ChangeMenuDisplay.
        // DisplayTutorial shows tutorials without changing state.
        MenuState = State.Tutorial;
    }
    public void DisplayTutorial()
    {
        TutorialController.ShowTutorials();
    }
	public void HighscoresPressed()
	{
		if ( playpressed )
			return;
		
		if ( UM_GameServiceManager.Instance.IsConnected )
		{
			// Ensure leaderboard data is current 
			UM_GameServiceManager.Instance.SubmitScore( "Highscores_Leaderboard", UserDetails.playerdetails.Highscore, 0 );
			UM_GameServiceManager.Instance.SubmitScore( "Arcade_Leaderboard", UserDetails.playerdetails.ArcadeHighscore, 0 );
			UM_GameServiceManager.Instance.ShowLeaderBoardsUI();
		}
		else
		{
			UM_GameServiceManager.Instance.Connect();
		}
	}	
	
	#endregion

	#region Microtransactions
	
	public void SocialSharePressed()
	{
        UnityEngine.Analytics.Analytics.CustomEvent("Used_Generic_Social_Share");
		var stats = GameManager.Instance.SessionStats;

        string message = string.Empty;
        // Arcade runs use ArcadeLevel and ArcadeScore, and other runs use the session stats.
        // Levels are shown one-based, so level 0 appears as level 1.
        if (UserDetails.ARCADEMODE)
        {
           message = string.Format( "I just reached level {0} and scored {1} with {2} on Short Fused! It's explosive! {3}", 
                UserDetails.ArcadeLevel+1, UserDetails.ArcadeScore, CharacterManager.Instance.CurrentCharacter.Name, "https://play.google.com/store/apps/details?id=com.rentalia.shortfused");
        }
        else
        {
            message = string.Format( "I just finished level {0} and scored {1} with {2} on Short Fused! It's explosive! {3}", 
                stats.level + 1, stats.score, CharacterManager.Instance.CurrentCharacter.Name, "https://play.google.com/store/apps/details?id=com.rentalia.shortfused");
        }
        
        // Sharing the image needs storage permission. If it is already granted, the share happens
        // immediately.
        if ( PermissionsManager.IsPermissionGranted( AN_Permission.STORAGE ) )
        {
            UM_ShareUtility.ShareMedia( "Short Fused!", message, shareTexture );
        }
        else
        {
            // Setup unique callback handling that self unsubscribes on the first deferred result. 
            Action<AN_GrantPermissionsResult> onPermissionResult = null;
            onPermissionResult = result =>
            {
                PermissionsManager.ActionPermissionsRequestCompleted -= onPermissionResult;

                if ( result.RequestedPermissionsState[AN_Permission.STORAGE] == AN_PermissionState.GRANTED )
                    UM_ShareUtility.ShareMedia( "Short Fused!", message, shareTexture );
            };

            // Process the UI result event.
            PermissionsManager.ActionPermissionsRequestCompleted += onPermissionResult;

            // Request the required external storage permission.
            PermissionsManager.Instance.RequestPermissions( AN_Permission.STORAGE );

        }
	}

	public void RestorePurchasesPressed()
	{
		if ( playpressed )
			return;
		
		IAPManager.Instance.RestorePurchases();
		IAPManager.Instance.CheckPurchases();
	}

	public void CoinsObtained()
	{
		if( OnCoinsBought != null )
			OnCoinsBought();
	}

    public void EnablePurchasables()
    {
        purchaseInProgress = false;
    }
	public void PurchaseCoins()
	{
		var client = UM_InAppPurchaseManager.Client;

		// Prevent multiple purchase attempts while one's already in progress
        if ( client.IsConnected && UserDetails.playerdetails.Currency < 94999 && !purchaseInProgress )
        {
			// The handler is attached for each purchase and detached in OnPurchaseFinished.
			purchaseInProgress = true;
			client.OnPurchaseFinished += OnPurchaseFinished;
			client.Purchase( "TwoThousandCoins" );
		}
	}

	public void PurchaseBoomBank()
	{
        if (  UserDetails.playerdetails.PiggyBankCoins <= 0 )
            return;
        
		var client = UM_InAppPurchaseManager.Client;
        // Prevent multiple purchase attempts while one's already in progress
        if ( client.IsConnected && UserDetails.playerdetails.Currency < 99999 - UserDetails.playerdetails.PiggyBankCoins && !purchaseInProgress )
        {
			purchaseInProgress = true;
			client.OnPurchaseFinished += OnPurchaseFinished;
			client.Purchase( "BoomBank" );
		}
	}
		
	#endregion

	public void TermsofServiceButton()
	{
		Application.OpenURL( "http://www.dorrelio.com/short-fused-faqs" );
	}

	public void PrivacyPolicyButton()
	{
		Application.OpenURL( "http://dorrelio.com/privacy-policy" );
	}

	public void FeedbackButton()
	{
		Application.OpenURL( "https://play.google.com/store/apps/details?id=com.rentalia.shortfused" );
	}
	
	void OnPurchaseFinished( UM_PurchaseResult result )
	{
		// Detaches the handler and clears the pending flag on the first result, whether or not the
		// purchase succeeded.
		UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFinished;
		purchaseInProgress = false;

		if ( result.isSuccess )
		{
			if ( result.product.id == "TwoThousandCoins" )
			{
				// Credits 3000 coins, plays the purchase sound when audio is on, and raises
				// OnCoinsBought.
				UserDetails.Instance.AddCoins( 3000 );

				if( UserDetails.AudioOn )
					CoinsPurchasedAudio.Play();

				if( OnCoinsBought != null )
					OnCoinsBought();
			}
			else if ( result.product.id == "BoomBank" )
			{
				// Reads the bank balance at the moment the result arrives and hands it to the
				// coroutine to pay out.
				StartCoroutine( GiveBoomReward( UserDetails.playerdetails.PiggyBankCoins ) );
			}
		}
	}

	void PurchaseBoomBankTest()
	{
		StartCoroutine ( GiveBoomReward( UserDetails.playerdetails.PiggyBankCoins ) );
	}

	/// <summary>
	/// Pays the coins out gradually. After 0.75 s, each 0.05 s step adds 1 + coins/10, which never
	/// exceeds what remains, so the full amount is added apart from anything clamped at 99999.
	/// Example with 25 coins: the steps are 3, 3, 2, 2, 2, 2, 2, then 1 for each of the last 9. A
	/// value of zero or less does nothing.
	/// </summary>
	IEnumerator GiveBoomReward( int coins )
	{
		if (coins > 0)
		{
			StartCoroutine( ClaimRewardAnimation() );
			yield return new WaitForSecondsRealtime(0.75f);

			while (coins > 0)
			{
				int removeamount = 1 + ( coins / 10 );
				UserDetails.playerdetails.Currency = Mathf.Clamp( UserDetails.playerdetails.Currency + removeamount, 0, 99999 );
				coins -= removeamount;
				yield return new WaitForSecondsRealtime(0.05f);
			}

			// The bank is reset, and OnCoinsBought raised, only after the last step.
			UserDetails.Instance.ResetPiggyBank();

			if( OnCoinsBought != null )
				OnCoinsBought();
		}
		yield return null;
	}

	public IEnumerator ClaimRewardAnimation()
	{
		// The bomb stays hidden for 1.4 s in total, and the coin effect plays at 0.65 s. The waits
		// use real time, so the animation also runs while the time scale is 0.
		Instantiate(ExplosionParticle, transform.position - new Vector3(0.0f, 10.0f, 11.0f), Quaternion.Euler(new Vector3(210,0,0)));

		if( UserDetails.AudioOn )
			SecondaryAudioSource.Play();
		BombObject.SetActive(false);
		yield return new WaitForSecondsRealtime(0.4f);
		yield return new WaitForSecondsRealtime(0.25f);
		UserDetails.Instance.PlayCoinEffect();
		yield return new WaitForSecondsRealtime(0.75f);

		if( UserDetails.AudioOn )
			PrimaryAudioSource.Play();
		BombObject.SetActive(true);
	}
}
