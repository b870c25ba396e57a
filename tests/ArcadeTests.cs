/*
 * Drives arcade mode end to end, through text commands run on a Start (click, wait, show, quit)
 * and through direct calls on the game's singletons. It then checks menu state, scores, saved
 * PlayerPrefs and achievement progress. Returning seeds currency and the listed tutorial flags,
 * then closes the calendar. Round sets the arcade state on UserDetails and spawns a level
 * directly, without the menus. Touch and CollectBits put the player onto pickups so that their
 * triggers fire. Several tests quit and boot again to check that values survive a restart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ArcadeTests
{
	// A returning player who has seen every tutorial, booted to the main menu.
	internal static Start Returning(int coins = 300)
	{
		// The callback writes PlayerPrefs. Each listed name is stored under the Tutorials/Tutorial
		// prefix with value 1, e.g. Tutorials/TutorialFruit.
		var start = Start.Returning(() =>
		{
			PlayerPrefs.SetInt("Currency", coins);
			foreach (var t in new[] { "Fruit", "PowerupScore", "PowerupTimer", "PowerupRage", "PowerupShield", "PowerupSpeed", "Wanderer", "Seeker", "CoinThief", "FlyingEnemy" })
				PlayerPrefs.SetInt("Tutorials/Tutorial" + t, 1);
		});
		// The calendar is closed before the start is handed back, so every caller begins past it.
		start.Run("click CalendarCloseButton");
		return start;
	}

	// The player walks onto the thing: its trigger fires as it would on the way.
	internal static void Touch(Start start, Component c)
	{
		// The player's transform is moved straight onto the component, and two frames run so the
		// trigger can fire. No path is walked, so walls and enemies in between play no part.
		LevelController.Instance.Player.transform.position = c.transform.position;
		start.Host.Frames(2);
	}

	// An arcade round at the given arcade level, spawned and ready for input.
	static void Round(Start start, int arcadeLevel)
	{
		// Goes to the round without the menus: the arcade flags and the menu state are set by hand
		// before spawning.
		UserDetails.ARCADEMODE = true;
		UserDetails.ArcadeLevel = arcadeLevel;
		MenuManager.Instance.MenuState = MenuManager.State.InGame_Active;
		// The spawned index wraps over the arcade levels: with two of them, arcade level 9 spawns
		// index 9 % 2 = 1. The four-second wait lets the round start before any input.
		GameManager.Instance.SpawnLevel(arcadeLevel % GameManager.Instance.ArcadeLevels.Length, true);
		start.Run("wait 4");
	}

	static void CollectBits(Start start)
	{
		// The loop below relies on this being the live private list, which shrinks as each bit is
		// collected.
		var bits = SceneBuilder.Get<List<Bit>>(LevelController.Instance, "bits");
		// At most 20 touches, each on the current first bit. If any bits remain, the failure
		// message is the show output.
		for (int i = 0; i < 20 && bits.Count > 0; i++) Touch(start, bits[0]);
		Assert.True(bits.Count == 0, start.Run("show"));
	}

	[Fact]
	public void PlayRunsTheIntroChainsRoundsAndEndsOnTheFirstFailure()
	{
		using var start = Returning(50);
		start.Run("click PlayButton", "wait 5");
		Assert.Equal(MenuManager.State.PreGame_Display, MenuManager.Instance.MenuState);
		Assert.True(UserDetails.ARCADEMODE);
		start.Run("click LevelStartTutorialPlayButton", "wait 2");
		Assert.Equal(MenuManager.State.InGame_Active, MenuManager.Instance.MenuState);
		CollectBits(start);
		int score = UserDetails.ArcadeScore;
		Assert.True(score > 0);
		// By the end of this wait the second round, arcade level 1, is running, and the arcade
		// score has grown past its value at collection.
		start.Run("wait 8");
		Assert.Equal(1, UserDetails.ArcadeLevel);
		Assert.Equal(1, GameManager.Instance.CurrentLevel);
		Assert.Contains("arcade level 1", start.Run("show"));
		Assert.True(UserDetails.ArcadeScore > score);
		Assert.Equal("GO!", SceneBuilder.Get<TextCycle>(GameManager.Instance, "getReadyText").Strings[0]);
		// Waits up to 120 seconds, one at a time, for the round to end and the results to show.
		for (int i = 0; i < 120 && MenuManager.Instance.MenuState != MenuManager.State.LevelComplete; i++) start.Run("wait 1");
		int final = UserDetails.ArcadeScore;
		var results = start.Run("show");
		Assert.Contains("ArcadeHomeButton", results);
		// ArcadeLevel 1 appears as LEVEL 2: the text is one above the stored level, while
		// ArcadeHighestLevel saves the stored 1.
		Assert.Contains("ArcadeScoreText: You Scored " + final + " | ArcadeLevelText: You Reached LEVEL 2", results);
		Assert.True(MusicManager.Instance.AlreadyReachedHighScore);
		Assert.Equal(final, PlayerPrefs.GetInt("ArcadeHighscore"));
		Assert.Equal(1, PlayerPrefs.GetInt("ArcadeHighestLevel"));
		// Quits and boots again. The menu must then read the high score and the highest level back
		// from the save.
		start.Run("click ArcadeHomeButton", "quit");
		start.Host.Boot();
		start.Run("wait 8");
		Assert.Equal(final, UserDetails.playerdetails.ArcadeHighscore);
		Assert.Contains("MenuArcadeScoreText: ARCADE HIGH SCORE " + final + " | MenuArcadeLevelText: ARCADE HIGHEST LEVEL 2", start.Run("show"));
		// Any exception logged during the whole run fails the test, with the log as the message.
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void ANewArcadeHighScoreHoldsTheScorePanelEnlarged()
	{
		using var start = Returning();
		start.Run("click PlayButton", "wait 5", "click LevelStartTutorialPlayButton", "wait 2");
		var panel = MusicManager.Instance.ScorePanel;
		// One bit is enough here to pass the high score and set AlreadyReachedHighScore.
		Touch(start, SceneBuilder.Get<List<Bit>>(LevelController.Instance, "bits")[0]);
		start.Run("wait 0.3");
		Assert.True(MusicManager.Instance.AlreadyReachedHighScore);
		// 0.3 s after the new high score the panel is held at ScaleToSize; one second later it is
		// back at scale one.
		Assert.Equal(panel.ScaleToSize, panel.ScoreToScale.localScale);
		start.Run("wait 1");
		Assert.Equal(Vector3.one, panel.ScoreToScale.localScale);
	}

	[Fact]
	public void VictoryOnTheLastArcadeLevelWrapsToTheFirst()
	{
		using var start = Returning();
		var game = GameManager.Instance;
		// Arcade level 1 is the last of two arcade levels. The win raises ArcadeLevel to 2, and 2
		// % 2 = 0 brings back the first level.
		Round(start, 1);
		// The enemies are removed, and the score is preset to 500 so the check below can see the
		// round's score added on top.
		LevelController.Instance.KillEnemies();
		UserDetails.ArcadeScore = 500;
		CollectBits(start);
		start.Run("wait 8");
		Assert.Equal(2, UserDetails.ArcadeLevel);
		Assert.Equal(0, game.CurrentLevel);
		Assert.Same(game.ArcadeLevels[0], LevelController.Instance.CurrentLevel);
		// The arcade score must exceed the preset 500 plus the session score, so the win adds more
		// than the session score alone.
		Assert.True(UserDetails.ArcadeScore > 500 + game.SessionStats.score);
	}

	[Fact]
	public void CharacterBonusAndScorePowerupEachDoubleTheArcadeScore()
	{
		using var start = Returning();
		Round(start, 0);
		// The score starts at zero so that each AddScore result can be read directly. First 50
		// plain, then 50 * 2 = 100 with the score powerup (150). Then 50 * 2 * 2 = 200 with ace as
		// well (350).
		UserDetails.ArcadeScore = 0;
		GameManager.Instance.AddScore(50, false);
		Assert.Equal(50, UserDetails.ArcadeScore);
		LevelController.Instance.Player.CurrentPowerup = Powerup.ePowerupType.Score;
		GameManager.Instance.AddScore(50, false);
		Assert.Equal(150, UserDetails.ArcadeScore);
		var ace = CharacterManager.Instance.ReturnCharacterById("ace");
		ace.Unlocked = true;
		CharacterManager.Instance.SelectCharacter(ace);
		GameManager.Instance.AddScore(50, false);
		Assert.Equal(350, UserDetails.ArcadeScore);
		// The session score receives the same doubled amounts: 50 + 100 + 200 = 350.
		Assert.Equal(350, GameManager.Instance.SessionStats.score);
	}

	[Fact]
	public void CoinThiefComesEveryFifthLevelPastTheFifthAndHandsBackStolenCoinsWhenKilled()
	{
		using var start = Returning();
		// Levels 3, 4, 5 and 8 get no thief, while 9 and 14 each get one. These are the levels
		// where level + 1 is a multiple of five above five: 10 and 15.
		foreach (var level in new[] { 3, 4, 5, 8 })
		{
			Round(start, level);
			Assert.Empty(Object.FindObjectsOfType<CoinThief>());
		}
		Round(start, 9);
		var thief = Assert.Single(Object.FindObjectsOfType<CoinThief>());
		int coins = UserDetails.playerdetails.Currency;
		// A coin moved onto the thief disappears without reaching the wallet.
		var coin = LevelController.Instance.GetActiveCoins()[0];
		coin.transform.position = thief.transform.position;
		start.Host.Frames(2);
		Assert.False(coin.gameObject.activeSelf);
		Assert.Equal(coins, UserDetails.playerdetails.Currency);
		// The thief's private list of taken coins is read before it dies. Touching the thief then
		// pays that many coins to the wallet and to the session's coin count.
		int stolen = SceneBuilder.Get<List<Coin>>(thief, "_collectedCoins").Count;
		Touch(start, thief);
		Assert.Equal(coins + stolen, UserDetails.playerdetails.Currency);
		Assert.Equal(stolen, GameManager.Instance.SessionStats.coinsCollected);
		Round(start, 14);
		Assert.Single(Object.FindObjectsOfType<CoinThief>());
	}

	[Fact]
	public void AnArcadePickupReachesTheAchievementWhoseClaimPaysOnceAndIsSaved()
	{
		using var start = Returning(50);
		start.Run("click PlayButton", "wait 5");
		// The first achievement shows 0/1 coins on the pre-game display. One arcade coin pickup
		// completes it and stores NAME1Achieved as the string True.
		Assert.Contains("AchievementText: COLLECT\n0/1 COINS", start.Run("show"));
		start.Run("click LevelStartTutorialPlayButton", "wait 2");
		Touch(start, LevelController.Instance.GetActiveCoins()[0]);
		Assert.Equal("True", PlayerPrefs.GetString("NAME1Achieved"));
		// Ending the round by failure leads to a screen where the achievement reads COLLECTED and
		// pays 5 coins when claimed.
		GameManager.Instance.StartFailure();
		start.Run("wait 2");
		Assert.Contains("AchievementText: COLLECTED\n1/1 COINS", start.Run("show"));
		int coins = UserDetails.playerdetails.Currency;
		start.Run("click AchievementClaimButton", "wait 2");
		Assert.Equal(coins + 5, UserDetails.playerdetails.Currency);
		// A second click gets the no-button reply, so the reward is paid once. The panel has moved
		// on to the next achievement, at 0/1 FRUIT.
		Assert.Equal("no button AchievementClaimButton on screen", start.Host.Run("click AchievementClaimButton"));
		Assert.Equal(1, AchievementsManager.Instance.ActiveAchievementIndex);
		Assert.Contains("0/1 FRUIT", start.Run("show"));
		start.Run("quit");
		// The in-memory list is cleared before the reboot, so the index and the claimed flag
		// checked afterwards must come from the save.
		AchievementsManager.AchievementsList.Clear();
		start.Host.Boot();
		Assert.Equal(1, AchievementsManager.Instance.ActiveAchievementIndex);
		Assert.True(AchievementsManager.AchievementsList[0].Claimed);
	}

	[Fact]
	public void ClaimingTheLastAchievementPaysItOnceAndThePanelStaysOnIt()
	{
		using var start = Returning(50);
		// Marks every achievement complete and claimed except the last. The reboot then loads this
		// state from the save.
		foreach (var a in AchievementsManager.AchievementsList) { a.Progress = a.Target; a.Achieved = a.Claimed = true; }
		AchievementsManager.AchievementsList[^1].Claimed = false;
		start.Run("quit");
		AchievementsManager.AchievementsList.Clear();
		start.Host.Boot();
		// After this boot the calendar is closed by hand, since Returning closed it only for the
		// first boot.
		start.Run("wait 8", "click CalendarCloseButton", "click PlayButton", "wait 5");
		Assert.Contains("AchievementText: DEFEATED\n128/128 ENEMIES", start.Run("show"));
		int coins = UserDetails.playerdetails.Currency;
		start.Run("click AchievementClaimButton", "wait 4");
		// The last achievement pays 150. After the claim the panel stays on it, its verb back to
		// DEFEAT, with the count still 128/128.
		Assert.Equal(coins + 150, UserDetails.playerdetails.Currency);
		Assert.Equal("no button AchievementClaimButton on screen", start.Host.Run("click AchievementClaimButton"));
		Assert.Contains("AchievementText: DEFEAT\n128/128 ENEMIES", start.Run("show"));
		Assert.DoesNotContain("Exception", start.Log);
	}

	[Fact]
	public void ProgressCountsOnlyMatchingArcadeEventsAndStopsAtTheTarget()
	{
		using var start = Returning();
		var achievements = AchievementsManager.Instance;
		// Outside arcade mode progress is ignored. In arcade mode only the matching COLLECT/COINS
		// pair counts, and an amount of 3 is held to the target of 1.
		UserDetails.ARCADEMODE = false;
		achievements.AddProgress("COLLECT", "COINS");
		Assert.Equal(0, AchievementsManager.AchievementsList[0].Progress);
		UserDetails.ARCADEMODE = true;
		achievements.AddProgress("COLLECT", "FRUIT");
		Assert.False(achievements.GetAchieved());
		achievements.AddProgress("COLLECT", "COINS", 3);
		Assert.Equal(1, AchievementsManager.AchievementsList[0].Progress);
		Assert.True(achievements.GetAchieved());
		// The progress is saved under NAME1 as the capped value, 1.
		Assert.Equal(1, PlayerPrefs.GetInt("NAME1"));
	}
}
