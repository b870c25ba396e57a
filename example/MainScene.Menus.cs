// The main scene's menus: splash screen, consent popup, main menu, timer and quit popup.
using System.Collections.Generic;
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	/// <summary>
	/// Takes the menu and game managers and fills the menu's fields with parts made here or fetched
	/// from either manager, so the splash, main menu, popups, overlays and timer all point at the
	/// same objects.
	/// </summary>
	static void BuildMenus(MenuManager menu, GameManager game)
	{
		// The menu keeps the game's own overworld object, so both managers act on one overworld.
		Set(menu, "Overworld", Get<Overworld>(game, "overworld").gameObject);

		// Splash screen: two items fading in and out, then the consent popup.
		var splash = Get<SplashScreen>(menu, "SplashScreen");
		Set(splash, "fadeDuration", 1f);
		Set(splash, "showDuration", 1f);
		// Two splash items: index 0 has a white background and the text "presents", index 1 a
		// black background and the title; each gets its own logo sprite and text under the splash
		// screen.
		var items = new SplashScreen.SplashItem[2];
		for (int i = 0; i < items.Length; i++)
		{
			items[i].backgroundColor = i == 0 ? Color.white : Color.black;
			items[i].sprite = Make<tk2dSprite>("SplashLogo" + i, splash.transform);
			items[i].text = Make<tk2dTextMesh>("SplashText" + i, splash.transform);
			items[i].text.text = i == 0 ? "presents" : "Game Title";
		}
		Set(splash, "items", items);
		var consent = Get<PopUpPanel>(splash, "_consentPopup");
		var consentButtons = Make<TrackingConsentPopup>("TrackingConsentPopup", Get<GameObject>(consent, "DisplayPanel").transform);
		// The consent buttons are given the popup fetched from the splash screen, so Allow and
		// Disable act on that popup.
		Set(consentButtons, "_popup", consent);
		Button("AllowButton", consentButtons.transform, consentButtons, "AllowTracking");
		Button("DisableButton", consentButtons.transform, consentButtons, "DisableTracking");

		// Main menu.
		var main = Get<GameObject>(menu, "MainMenu").transform;
		var play = Get<GameObject>(menu, "PlayButton");
		// With false, the button keeps its local placement under the main menu instead of its old
		// world position.
		play.transform.SetParent(main, false);
		Button(play, menu, "PlayButtonPressed");
		var cycle = play.AddComponent<ColourCycle>();
		Fill(cycle);
		// Six colours for the cycle: red, yellow, green, cyan, blue and magenta.
		cycle.ColourstoCycle = new[] { Color.red, new Color(1, 1, 0), new Color(0, 1, 0), new Color(0, 1, 1), new Color(0, 0, 1), new Color(1, 0, 1) };
		Button("QuestButton", main, menu, "PlayGame");
		Button("TermsButton", main, menu, "TermsofServiceButton");
		Button("PrivacyButton", main, menu, "PrivacyPolicyButton");
		Button("FeedbackButton", main, menu, "FeedbackButton");
		// The player's numbers; the coin count pulses when it changes and pulls in the coin effect's particles.
		var coins = Readout("MenuCoinsText", main, ScoreDisplay.ScoreTypeEnum.Menu_Coins).gameObject.AddComponent<ScorePulse>();
		coins.ScoreToScale = coins.transform;
		Fill(coins);
		coins.gameObject.AddComponent<ParticleAttractor>();
		Readout("MenuHighScoreText", main, ScoreDisplay.ScoreTypeEnum.Menu_Highscore);
		Readout("MenuHighestLevelText", main, ScoreDisplay.ScoreTypeEnum.Menu_HighestLevel);
		Readout("MenuUnlocksText", main, ScoreDisplay.ScoreTypeEnum.Menu_Unlocks);
		Readout("MenuStarsText", main, ScoreDisplay.ScoreTypeEnum.Menu_TotalStars);
		Readout("MenuArcadeScoreText", main, ScoreDisplay.ScoreTypeEnum.Menu_Arcade_Score);
		Readout("MenuArcadeLevelText", main, ScoreDisplay.ScoreTypeEnum.Menu_Arcade_Level);
		// Runs once with true for music and once with false for sound, choosing the name and the
		// on/off sprite names to match.
		foreach (var isMusic in new[] { true, false })
		{
			var toggle = Make<ToggleMuteButton>(isMusic ? "MusicButton" : "SoundButton", main);
			toggle.isMusicControl = isMusic;
			toggle.unMutedSprite = isMusic ? "Music_On" : "Sound_On";
			toggle.mutedSprite = isMusic ? "Music_Off" : "Sound_Off";
			toggle.Manager = menu;
			Button(toggle.gameObject, toggle, "ToggleMute");
		}

		// Quit popup: the back key on the main menu opens it.
		var quit = Make<ConfirmQuitPopup>("ConfirmQuitPopup", menu.transform);
		Set(menu, "ConfirmQuitPopup", quit);
		var quitPanel = Get<GameObject>(quit, "DisplayPanel").transform;
		Button("QuitYesButton", quitPanel, quit, "QuitApplication");
		// Only the No button gets a BackButtonHandler, so the back key while the popup shows
		// closes it rather than quitting.
		Button("QuitNoButton", quitPanel, quit, "ClosePanelPressed").gameObject.AddComponent<BackButtonHandler>();

		// Panels that MenuManager opens start closed.
		var levelStart = Get<LevelStart>(menu, "LevelStartPanel");
		levelStart.gameObject.SetActive(false);
		var goals = Get<GameObject>(levelStart, "NormalDisplay").transform;
		// Three goal texts and three stars, made in the same order so that index i of each array
		// belongs to the same goal.
		Set(levelStart, "objectiveText", new[] { Make<tk2dTextMesh>("Goal1", goals), Make<tk2dTextMesh>("Goal2", goals), Make<tk2dTextMesh>("Goal3", goals) });
		Set(levelStart, "stars", new[] { Make<tk2dSprite>("GoalStar1", goals), Make<tk2dSprite>("GoalStar2", goals), Make<tk2dSprite>("GoalStar3", goals) });
		Button("LevelStartPlayButton", Get<GameObject>(levelStart, "ButtonSet1").transform, levelStart, "PlayButton");
		Button("LevelStartBackButton", Get<GameObject>(levelStart, "ButtonSet1").transform, levelStart, "BackButton");
		Button("LevelStartMenuButton", Get<GameObject>(levelStart, "ButtonSet1").transform, levelStart, "MenuButton");

		// Overlays start switched off; MenuManager turns them on with their state.
		var continueOverlay = Get<ContinueOverlay>(menu, "InGameContinue");
		continueOverlay.enabled = false;
		// Three continue costs for normal play and two for arcade, each list in rising order.
		Set(continueOverlay, "ContinueCosts", new[] { 50, 100, 200 });
		Set(continueOverlay, "ArcadeContinueCosts", new[] { 100, 200 });
		Get<DeathOverlay>(menu, "InGameDeath").enabled = false;

		// Popups' close buttons answer the back key.
		foreach (var item in Get<CalendarReward>(menu, "calendarReward").GetComponentsInChildren<tk2dUIItem>(true))
			if (item.name == "CalendarCloseButton") item.gameObject.AddComponent<BackButtonHandler>();

		// The fuse timer: 48 sections burn down, one a notch.
		var timer = Get<LevelTimer>(menu, "GameTimer");
		var fuse = Get<List<tk2dSprite>>(timer, "FuseSections");
		// Adds Fuse0 to Fuse47 in place to the list fetched from the timer, so that list must
		// already exist, and any sections already in it stay ahead of the new ones.
		for (int i = 0; i < 48; i++) fuse.Add(Make<tk2dSprite>("Fuse" + i, timer.transform));
	}
}
