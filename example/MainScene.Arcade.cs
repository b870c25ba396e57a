// The main scene's arcade and bonus parts: the Play intro's hand and flame, the achievement popup,
// LevelComplete's arcade and bonus buttons, the bonus nodes' lock text and HideOnBonus.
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

		// LevelStart's second button set, shown on the first arcade round (UserDetails.TutorialActive), starts play.
		var levelStart = Get<LevelStart>(menu, "LevelStartPanel");
		Button("LevelStartArcadePlayButton", Get<GameObject>(levelStart, "ButtonSet2").transform, levelStart, "PlayButton");

		// LevelComplete's arcade buttons and the bonus buttons.
		var complete = Get<LevelComplete>(game, "levelComplete");
		var arcade = Get<GameObject>(complete, "arcadeButtons").transform;
		Button("ArcadeReplayButton", arcade, complete, "ReplayButton");
		Button("ArcadeHomeButton", arcade, complete, "HomeButton");
		Button("ArcadeCharacterButton", arcade, complete, "LevelCompleteCharacterSelect");

	}
}
