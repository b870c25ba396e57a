/*
 * Plays story levels from the overworld through to the results. OnLevel seeds the tutorial flags,
 * currency, highest level and an optional unlocked character, then taps that level's node; Playing
 * then presses Play. Tests move the player by Touch, which places it on a target, or by Walk,
 * which steers with arrow keys along Pathfinding routes. Private lists of LevelController are read
 * through SceneBuilder.Get. The tests check scoring, stars, saving, continues, pausing,
 * backgrounding, enemies, detonators, teleporters and moving tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static SceneBuilder;
using State = MenuManager.State;

public class QuestTests
{
	/// <summary>
	/// Walk looks up each new direction here for the key name to send.
	/// </summary>
	static readonly Dictionary<eDirection, string> Keys = new Dictionary<eDirection, string>
		{ { eDirection.North, "UpArrow" }, { eDirection.East, "RightArrow" }, { eDirection.South, "DownArrow" }, { eDirection.West, "LeftArrow" } };
	// The overworld's first nodes on screen (Level-1 to Level-5).
	static readonly string[] Nodes = { "540 340", "200 509", "540 679", "879 848", "540 1018" };

	// A returning player who has seen the tutorials and reached the level, on its goals from the overworld.
	static Start OnLevel(int level, int coins = 300, string character = null)
	{
		var start = Start.Returning(() =>
		{
			foreach (var t in new[] { "Fruit", "Letters", "Painting", "Teleporter", "Trigger", "PowerupScore",
				"PowerupTimer", "PowerupRage", "PowerupShield", "PowerupSpeed", "Wanderer", "Seeker", "FlyingEnemy" }) PlayerPrefs.SetInt("Tutorials/Tutorial" + t, 1);
			PlayerPrefs.SetInt("Currency", coins);
			PlayerPrefs.SetInt("HighestLevel", level);
			// The character is both selected and marked unlocked, e.g. ace, whose doubling the
			// combo test counts on.
			if (character != null) { PlayerPrefs.SetString(CharacterManager.selectedCharacterKey, character); PlayerPrefs.SetInt("CharacterUnlocked-" + character, 1); }
		});
		// The node tapped matches the saved highest level, which is open.
		start.Run("click CalendarCloseButton", "click QuestButton", "wait 2", "tap " + Nodes[level], "wait 1");
		return start;
	}

	static Start Playing(int level, int coins = 300, string character = null)
	{
		var start = OnLevel(level, coins, character);
		// Play followed by two seconds leaves the round active, as the victory test checks first.
		start.Run("click LevelStartPlayButton", "wait 2");
		return start;
	}

	static T Field<T>(string name) => Get<T>(LevelController.Instance, name);
	static List<Bit> Bits => Field<List<Bit>>("bits");
	static Player Player => LevelController.Instance.Player;

	// The player walks onto the thing: its trigger fires as it would on the way.
	static void Touch(Start start, Component c)
	{
		Player.transform.position = c.transform.position;
		start.Host.Frames(2);
	}

	// Steers with the arrow keys along Pathfinding's path to the target tile, planned again on each new tile, until done.
	static void Walk(Start start, Func<int> target, Func<bool> done, float seconds)
	{
		var last = eDirection.None;
		// Each step runs two frames, so seconds * 60 frames is the budget at 60 frames a second.
		// at and goal start at -1 so the first step plans a path.
		for (int frame = 0, at = -1, goal = -1; frame < seconds * 60 && !done(); frame += 2)
		{
			// Replans only when the player is on a new tile or the target has changed, such as
			// when a bit is collected and the next one becomes Bits[0].
			if (Player != null && (Player.LevelPosition != at || target() != goal))
			{
				var path = Pathfinding.Instance.PathToPosition(at = Player.LevelPosition, goal = target());
				// The path's first step gives the direction. On the target tile the path has one
				// entry, and the last direction is kept.
				var next = path.Length > 1 ? Pathfinding.Instance.Direction(path[0], path[1]) : last;
				// Keys are sent only on a change of direction; between them the test relies on the
				// player keeping the last one.
				if (next != last) start.Run("key " + Keys[last = next]);
			}
			start.Host.Frames(2);
		}
	}

	static void NoExceptions(Start start) { Assert.True(!start.Log.Contains("Exception"), start.Log); }

	[Fact]
	public void OverworldRefusesLockedLevelsAndLevelStartLeavesToTheMapOrTheMenu()
	{
		using var start = OnLevel(0);
		Assert.Contains("Goal1: Collect 8 Jigsaw bits", start.Run("show"));
		Assert.Equal(State.PreGame_Display, MenuManager.Instance.MenuState);
		// Back returns to the map with no level chosen (CurrentLevel -1). The Level-2 node, locked
		// at highest level 0, is refused.
		start.Run("click LevelStartBackButton", "wait 2", "tap " + Nodes[1], "wait 1");
		Assert.Equal(State.Overworld, MenuManager.Instance.MenuState);
		Assert.Equal(-1, GameManager.Instance.CurrentLevel);
		// A greyed "coming soon" node past the last level is refused too, and the next tap still opens a level.
		var camera = Get<Camera>(GameManager.Instance.ReturnOverworld(), "camera");
		// The greyed node is the OverworldLevel whose Level equals LevelCount, one past the last
		// playable index.
		var greyed = camera.WorldToScreenPoint(UnityEngine.Object.FindObjectsOfType<OverworldLevel>().Single(n => n.Level == GameManager.Instance.LevelCount).transform.position);
		start.Run(FormattableString.Invariant($"tap {greyed.x:0} {greyed.y:0}"), "wait 1");
		Assert.Equal(State.Overworld, MenuManager.Instance.MenuState);
		// Both the level start's Menu button and the overworld's Menu button lead to the main
		// menu.
		start.Run("tap " + Nodes[0], "wait 1", "click LevelStartMenuButton");
		Assert.Equal(State.Menu_Main, MenuManager.Instance.MenuState);
		start.Run("click QuestButton", "wait 1", "click OverworldMenuButton");
		Assert.Equal(State.Menu_Main, MenuManager.Instance.MenuState);
		NoExceptions(start);
	}

	[Fact]
	public void VictoryScoresTheTimeBonusAndSavesStarsShownOnTheOverworld()
	{
		using var start = Playing(0);
		Assert.Equal(State.InGame_Active, MenuManager.Instance.MenuState);
		// Walks to the first remaining bit in turn until none are left, within 45 seconds.
		Walk(start, () => Bits[0].LevelPosition, () => Bits.Count == 0, 45);
		var stats = GameManager.Instance.SessionStats;
		Assert.Equal(eSessionState.Victory, stats.state);
		int scoreAtEnd = stats.score;
		start.Run("wait 10");
		Assert.Equal(State.LevelComplete, MenuManager.Instance.MenuState);
		// The time bonus is added during the results wait, and the int cast drops the fraction.
		// With 20.7 s left and a scorePerTime of 10, it adds 10 * 20 = 200.
		Assert.Equal(scoreAtEnd + GameManager.scorePerTime * (int)stats.timeLeft, stats.score);
		// Stars are saved as 7 with five or more coins and as 5 otherwise, and the menu shows
		// these as 3 or 2 stars.
		int stars = stats.coinsCollected >= 5 ? 7 : 5;
		Assert.Equal(stars, UserDetails.playerdetails.levelStars[0]);
		// Winning level 0 raises the saved highest level to 1 and stores the score under
		// levelScores-0.
		Assert.Equal(1, PlayerPrefs.GetInt("HighestLevel"));
		Assert.Equal(stats.score, PlayerPrefs.GetInt("levelScores-0"));
		Assert.Contains("ResultScoreText: SCORE " + stats.score + " | ResultHighScoreText: HIGH SCORE " + stats.score, start.Run("show"));
		start.Run("click HomeButton");
		Assert.Contains("MenuHighScoreText: HIGH SCORE " + stats.score + " | MenuHighestLevelText: HIGHEST LEVEL 1 | MenuUnlocksText: 1/8 | MenuStarsText: " + (stars == 7 ? 3 : 2), start.Run("show"));
		start.Run("click QuestButton", "wait 2");
		var nodes = UnityEngine.Object.FindObjectsOfType<OverworldLevel>();
		// The Level-1 node is level 0; its lit stars are the sprites showing Star_Icon.
		Assert.Equal(stars == 7 ? 3 : 2, Get<tk2dSprite[]>(nodes.First(n => n.name == "Level-1"), "stars").Count(s => s.CurrentSprite.name == "Star_Icon"));
		Assert.True(nodes.First(n => n.name == "Level-2").IsUnlocked);
		NoExceptions(start);
	}

	[Fact]
	public void ResultsReplayGoOnAndLeaveToTheMenuAfterTheLastLevel()
	{
		using var start = Playing(0);
		start.Run("key UpArrow");
		// Touches every bit in list order, then waits for the results.
		void Win() { while (Bits.Count > 0) Touch(start, Bits[0]); start.Run("wait 10"); }
		Win();
		start.Run("click ReplayButton", "wait 4", "key UpArrow");
		Assert.Equal(State.InGame_Active, MenuManager.Instance.MenuState);
		// Replay starts the same level again with the session score back at 0.
		Assert.Equal(0, GameManager.Instance.SessionStats.score);
		Win();
		start.Run("click NextButton", "wait 4");
		Assert.Equal(State.PreGame_Display, MenuManager.Instance.MenuState);
		Assert.Equal(1, GameManager.Instance.CurrentLevel);
		Assert.Contains("Goal1: Collect 4 letters", start.Run("show"));
		start.Run("click LevelStartPlayButton", "wait 2", "key UpArrow");
		Win();
		// CurrentLevel is set to the last level by hand, so Next from the results goes to the main
		// menu.
		GameManager.Instance.CurrentLevel = GameManager.Instance.LevelCount - 1;
		start.Run("click NextButton");
		Assert.Equal(State.Menu_Main, MenuManager.Instance.MenuState);
		NoExceptions(start);
	}

	[Fact]
	public void LosingOffersContinuesForCoinsUntilTheyRunShortThenFails()
	{
		using var start = Playing(0, 120);
		// Forty-six seconds into the round the game stands at the continue offer.
		start.Run("key UpArrow", "wait 46");
		Assert.Equal(State.InGame_Continue, MenuManager.Instance.MenuState);
		start.Run("click ContinueButton", "wait 1");
		Assert.Equal(State.InGame_Active, MenuManager.Instance.MenuState);
		// The continue takes 50 of the 120 coins, leaving 70, and sets the timer to 10 seconds.
		Assert.Equal(70, UserDetails.playerdetails.Currency);
		Assert.True(GameManager.Instance.SessionStats.ContinueTaken);
		Assert.Equal(10f, GameManager.Instance.levelTimer.GameTimer);
		// The second continue is refused: the offer stays up and the wallet stays at 70, and 7
		// seconds later the round fails.
		start.Run("key UpArrow", "wait 11", "click ContinueButton");
		Assert.Equal(State.InGame_Continue, MenuManager.Instance.MenuState);
		Assert.Equal(70, UserDetails.playerdetails.Currency);
		start.Run("wait 7");
		Assert.Equal(State.LevelComplete, MenuManager.Instance.MenuState);
		Assert.Equal(eSessionState.Failure, GameManager.Instance.SessionStats.state);
		// The failure shows the death overlay and the results with replay and map buttons; Map
		// goes back to the overworld.
		Assert.True(Get<DeathOverlay>(MenuManager.Instance, "InGameDeath").enabled);
		Assert.Contains("FailReplayButton", start.Run("show"));
		start.Run("click FailMapButton");
		Assert.Equal(State.Overworld, MenuManager.Instance.MenuState);
		NoExceptions(start);
	}

	[Fact]
	public void PauseStopsTheClockAndQuitEndsTheRoundAsAUserQuit()
	{
		using var start = Playing(0);
		start.Run("key UpArrow", "wait 1", "click PauseButton");
		// Pausing sets timeScale to 0, so two seconds of waiting leave the timer unchanged; after
		// Resume it falls again.
		float time = GameManager.Instance.levelTimer.GameTimer;
		start.Run("wait 2");
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(time, GameManager.Instance.levelTimer.GameTimer);
		Assert.Contains("PauseGoal2: Collect 5 Coins", start.Run("show"));
		start.Run("click ResumeButton", "wait 1");
		Assert.True(GameManager.Instance.levelTimer.GameTimer < time);
		// Quitting from pause sets timeScale back to 1 and ends the round as a user quit, logged
		// with Reason=quit.
		start.Run("click PauseButton", "click QuitButton", "click QuitConfirmYesButton", "wait 2");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(State.LevelComplete, MenuManager.Instance.MenuState);
		Assert.True(GameManager.Instance.SessionStats.UserQuit);
		Assert.Contains("Reason=quit", start.Log);
		NoExceptions(start);
	}

	[Fact]
	public void LeavingTheAppPausesTheRoundWithItsGoalsAndSavesTheProgress()
	{
		using var start = Playing(0);
		start.Run("key UpArrow", "wait 1");
		Touch(start, LevelController.Instance.GetActiveCoins()[0]);
		// Right after the coin the saved Currency still differs from the wallet, and the trip to
		// the background writes it out.
		Assert.NotEqual(UserDetails.playerdetails.Currency, PlayerPrefs.GetInt("Currency"));
		start.Run("background 30");
		float time = GameManager.Instance.levelTimer.GameTimer;
		start.Run("wait 2");
		Assert.True(MenuManager.Instance.GamePaused);
		Assert.Equal(time, GameManager.Instance.levelTimer.GameTimer);
		Assert.Contains("PauseGoal2: Collect 5 Coins", start.Run("show"));
		Assert.Equal(UserDetails.playerdetails.Currency, PlayerPrefs.GetInt("Currency"));
		// A round the player paused stays paused over a trip to the background.
		start.Run("click ResumeButton", "click PauseButton");
		time = GameManager.Instance.levelTimer.GameTimer;
		start.Run("background 30", "wait 2");
		Assert.True(MenuManager.Instance.GamePaused);
		Assert.Equal(time, GameManager.Instance.levelTimer.GameTimer);
		NoExceptions(start);
	}

	[Fact]
	public void PathsRunStraightToTheWallAndABufferedTurnWaitsForTheNextOpening()
	{
		using var start = Playing(0);
		var paths = Pathfinding.Instance;
		// On level 0, tile 17 runs west through 16, 15 and 14 to a wall. Going north gives only 17
		// itself, and no direction leads from 17 to 9.
		Assert.Equal(new[] { 17, 16, 15, 14 }, paths.PathInDirection(17, eDirection.West));
		Assert.Equal(new[] { 17 }, paths.PathInDirection(17, eDirection.North));
		Assert.Equal(eDirection.None, paths.Direction(17, 9));
		var path = paths.PathToPosition(17, 0);
		Assert.Equal(new[] { 17, 0 }, new[] { path[0], path[path.Length - 1] });
		// Each consecutive pair on the path from 17 to 0 is a step with a direction.
		Assert.All(path.Skip(1).Select((p, i) => paths.Direction(path[i], p)), d => Assert.NotEqual(eDirection.None, d));
		// Up, pressed 0.1 s into a move left, waits for a northward opening; the player ends on
		// tile 2 facing north.
		start.Run("key LeftArrow", "wait 0.1", "key UpArrow", "wait 2");
		Assert.Equal(2, Player.LevelPosition);
		Assert.Equal(eDirection.North, Player.FacingDirection);
	}

	[Fact]
	public void BitsComeInOrderWithARisingComboAndScoreDoublesStack()
	{
		using var start = Playing(0, character: "ace");
		var stats = GameManager.Instance.SessionStats;
		var second = Bits[1];
		// Bits must be taken in list order, so touching the second one first collects nothing.
		Touch(start, second);
		Assert.Equal(0, stats.bitsCollected);
		Touch(start, Bits[0]);
		Touch(start, Bits[0]);
		Assert.Equal(2, stats.bitCombo);
		// With ace doubling, the first two bits score 50 and 100 for a combo of 2, times 2: (50 +
		// 100) * 2 = 300.
		Assert.Equal((50 + 100) * 2, stats.score);
		start.Run("wait 3.5");
		Touch(start, UnityEngine.Object.FindObjectOfType<Powerup>());
		Touch(start, Bits[0]);
		Assert.Equal(1, stats.bitCombo);
		// After the 3.5 s wait the next bit is at combo 1. The total is 300 + 50 * 2 + 50 * 4 =
		// 600: the earlier 300, a further 50 doubled once, and the bit's 50 doubled by both ace
		// and the score powerup.
		Assert.Equal(300 + 50 * 2 + 50 * 4, stats.score);
		NoExceptions(start);
	}

	[Fact]
	public void FruitAndLettersComeOneAtATimeAndTheWordPays()
	{
		using var start = Playing(1);
		var stats = GameManager.Instance.SessionStats;
		int coins = UserDetails.playerdetails.Currency;
		Touch(start, Field<List<Fruit>>("fruits")[0]);
		// Fruit come one at a time, so the short wait lets the second appear; the two score 50
		// then 100.
		start.Run("wait 0.1");
		Touch(start, Field<List<Fruit>>("fruits")[0]);
		Assert.Equal(2, stats.fruitsCollected);
		Assert.Equal(50 + 100, stats.score);
		string word = LevelController.Instance.CurrentWord;
		while (Field<List<Letter>>("letters").Count > 0)
		{
			// Only one letter is in the scene at any moment while the word is spelled.
			Assert.Single(UnityEngine.Object.FindObjectsOfType<Letter>());
			Touch(start, Field<List<Letter>>("letters")[0]);
		}
		start.Run("wait 1");
		Assert.Equal(word, stats.wordCollected);
		Assert.True(stats.wordComplete);
		Assert.Equal(coins + 10, UserDetails.playerdetails.Currency);
		// The four letters add 50 each and the finished word 500, so 150 + 200 + 500 = 850, along
		// with 10 coins.
		Assert.Equal(150 + 4 * 50 + 500, stats.score);
		NoExceptions(start);
	}

	[Fact]
	public void EnemiesDieInRageAndComeBackFromTheQueueThenKillThePlayer()
	{
		using var start = Playing(1);
		start.Run("key UpArrow");
		var powerup = UnityEngine.Object.FindObjectOfType<Powerup>();
		// The powerup is forced to Rage, so touching the enemy kills it and queues one respawn.
		powerup.PowerupType = Powerup.ePowerupType.Rage;
		Touch(start, powerup);
		Touch(start, UnityEngine.Object.FindObjectOfType<Enemy>());
		Assert.Equal(1, GameManager.Instance.SessionStats.enemiesKilled);
		Assert.Single(Field<List<LevelController.EnemyRespawnData>>("enemyRespawns"));
		// After 5.5 s the queue is empty again. Three seconds later the enemy is neither
		// vulnerable nor respawning, so touching it leads to the continue offer.
		start.Run("wait 5.5");
		Assert.Empty(Field<List<LevelController.EnemyRespawnData>>("enemyRespawns"));
		var enemy = UnityEngine.Object.FindObjectOfType<Enemy>();
		start.Run("wait 3");
		Assert.False(enemy.IsVulnerable || enemy.IsRespawning);
		Touch(start, enemy);
		Assert.Equal(State.InGame_Continue, MenuManager.Instance.MenuState);
		NoExceptions(start);
	}

	[Fact]
	public void ADetonatorLeavesEnemiesDyingMidDropHarmlessAndThenPlacesTheNextPowerup()
	{
		using var start = Playing(2);
		UserDetails.playerdetails.amountOfDetonators = 1;
		start.Run("key UpArrow", "wait 0.5");
		// Touching the enemy outside rage leads to the continue offer.
		Touch(start, UnityEngine.Object.FindObjectOfType<Enemy>());
		// The continue drops the enemies in again; the detonator goes off while one is still dropping.
		start.Run("click ContinueButton", "wait 0.65", "key UpArrow", "click DetonatorButton", "wait 0.3");
		// The one detonator is spent. Every enemy, including one caught mid-drop, can then be
		// touched with the round still active.
		Assert.Equal(0, UserDetails.playerdetails.amountOfDetonators);
		foreach (var enemy in UnityEngine.Object.FindObjectsOfType<Enemy>()) Touch(start, enemy);
		Assert.Equal(State.InGame_Active, MenuManager.Instance.MenuState);
		// Eight seconds later a powerup sits on a level tile again, at a LevelPosition of 0 or
		// more.
		start.Run("wait 8");
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<Powerup>(), p => p.LevelPosition >= 0);
		NoExceptions(start);
	}

	[Fact]
	public void TeleportersCarryThePlayerAcross()
	{
		using var start = Playing(3);
		// Target 0 only sets the heading; the walk ends when the player stands on 48, where the
		// teleporter puts it.
		Walk(start, () => 0, () => Player.LevelPosition == 48, 10);
		start.Run("wait 1");
		Assert.Equal(48, Player.LevelPosition);
		// The transform must match tile 48's position exactly, not just its index.
		Assert.Equal(LevelController.Instance.GetLevelPosition(48), Player.transform.localPosition);
	}

	[Fact]
	public void TriggersMoveTheirTilesOutOfThePaths()
	{
		using var start = Playing(4);
		// Before the trigger, tile 23 has a neighbour to the north; once every movable tile is
		// out, it has none.
		Assert.True(Pathfinding.Instance.TileInDirectionExists(23, eDirection.North));
		Walk(start, () => 3, () => Player.LevelPosition == 3, 10);
		start.Run("wait 1");
		Assert.All(UnityEngine.Object.FindObjectsOfType<LevelMovableTile>(), t => Assert.True(t.IsOut));
		Assert.False(Pathfinding.Instance.TileInDirectionExists(23, eDirection.North));
		// Stepping off and back on while the tiles still rise sinks them to where they were, not short of it.
		var sunk = UnityEngine.Object.FindObjectsOfType<LevelMovableTile>().ToDictionary(t => t, t => t.transform.localPosition.y);
		var trigger = UnityEngine.Object.FindObjectOfType<LevelTrigger>();
		// Steps onto tile 2 and back onto the trigger, twice, while the tiles are still moving.
		Touch(start, UnityEngine.Object.FindObjectsOfType<LevelTile>().First(t => t.LevelPosition == 2));
		Touch(start, trigger);
		Touch(start, UnityEngine.Object.FindObjectsOfType<LevelTile>().First(t => t.LevelPosition == 2));
		Touch(start, trigger);
		start.Run("wait 1");
		// Each tile's height must match its earlier value to three decimal places.
		Assert.All(sunk, t => Assert.Equal(t.Value, t.Key.transform.localPosition.y, 3));
		NoExceptions(start);
	}
}
