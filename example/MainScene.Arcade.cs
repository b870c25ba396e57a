// The main scene's arcade and bonus parts: the Play intro's hand and flame, the achievement popup,
// LevelComplete's arcade and bonus buttons and readouts, the bonus nodes' lock text and HideOnBonus.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildArcade(MenuManager menu, GameManager game)
	{
		// The intro: the lighter hand waits off screen left of the main menu's character, whose fuse flame it lights.
		var mainMenu = Get<GameObject>(menu, "MainMenu").transform;
		var character = Get<MenuCharacter>(menu, "menuCharacter");
		var hand = Get<Transform>(menu, "LighterHand");
		hand.SetParent(mainMenu, false);
		hand.position = new Vector3(-30f, 0f, 0f);
		hand.gameObject.AddComponent<SpriteRenderer>();
		var flame = Get<GameObject>(menu, "FuseFlame");
		flame.transform.SetParent(character.transform, false);
		flame.AddComponent<SpriteRenderer>();
		flame.SetActive(false);

		// The achievement popup (LevelStart's and DeathOverlay's): its Claim button pays the active achievement.
		var popup = Get<AchievementPopUp>(Get<DeathOverlay>(menu, "InGameDeath"), "AchievementPopUp");
		popup.ClaimButton.name = "AchievementClaimButton";
		Button(popup.ClaimButton, popup, "ClaimReward");

		// LevelStart's tutorial button set (UserDetails.TutorialActive: on at start-up and on the first arcade round) starts play too.
		var levelStart = Get<LevelStart>(menu, "LevelStartPanel");
		Button("LevelStartTutorialPlayButton", Get<GameObject>(levelStart, "ButtonSet2").transform, levelStart, "PlayButton");

		// LevelComplete's arcade and bonus results: their readouts and buttons.
		var complete = Get<LevelComplete>(game, "levelComplete");
		var arcade = Get<GameObject>(complete, "arcadeButtons").transform;
		Button("ArcadeReplayButton", arcade, complete, "ReplayButton");
		Button("ArcadeHomeButton", arcade, complete, "HomeButton");
		Button("ArcadeCharacterButton", arcade, complete, "LevelCompleteCharacterSelect");
		var results = Get<GameObject>(complete, "ArcadeDisplay").transform;
		Readout("ArcadeScoreText", results, ScoreDisplay.ScoreTypeEnum.Panel_Arcade_Score);
		Readout("ArcadeLevelText", results, ScoreDisplay.ScoreTypeEnum.Panel_Arcade_Level);
		Readout("ArcadeHighScoreText", results, ScoreDisplay.ScoreTypeEnum.Panel_Arcade_HighScore);
		Readout("ArcadeHighestLevelText", results, ScoreDisplay.ScoreTypeEnum.Panel_Arcade_Highest_Level);
		Readout("BonusCoinsText", Get<GameObject>(complete, "BonusDisplay").transform, ScoreDisplay.ScoreTypeEnum.Bonus_Coins);
		var bonus = Get<GameObject>(complete, "bonusButtons").transform;
		Button("BonusMapButton", bonus, complete, "BackButton");
		Button("BonusHomeButton", bonus, complete, "HomeButton");
		var doubleCoins = Get<GameObject>(complete, "DoubleCoinsButton");
		doubleCoins.transform.SetParent(bonus, false);
		Button(doubleCoins, complete, "DoubleCoins");
		Get<GameObject>(complete, "ClaimedButton").transform.SetParent(bonus, false);

		// Bonus nodes count down their lock time on a text of their own.
		var node = Get<OverworldBonusLevel>(Get<Overworld>(game, "overworld"), "bonusPrefab");
		Get<tk2dTextMesh>(node, "timer").name = "BonusLockTimeText";

		// A bonus level has no bits or fruit: their HUD rows hide while one plays.
		var hud = Get<GameObject>(menu, "InGame");
		foreach (var row in new Component[] { hud.GetComponentInChildren<BitCollection>(true), hud.GetComponentInChildren<FruitCollection>(true) })
			hud.AddComponent<HideOnBonus>().ObjectToHide = row.gameObject;
	}
}
