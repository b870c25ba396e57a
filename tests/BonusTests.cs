/*
 * Exercises the overworld's bonus nodes. A returning player with a saved highest level, and
 * optionally a saved lock time for the first node, opens the quest map and taps nodes at their
 * screen positions. The tests check when a node is unlocked and when it is available. They check
 * that a bonus round spawns coins and no bits, and that it ends as a victory even on death. They
 * also check that finishing a round locks the node for a day, across a restart.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using State = MenuManager.State;

public class BonusTests
{
	// A returning player past the given level, on the overworld; the first bonus node's lock time may be saved.
	static Start Overworld(int highestLevel, TimeSpan? lockLeft = null)
	{
		var start = Start.Returning(() =>
		{
			PlayerPrefs.SetInt("HighestLevel", highestLevel);
			// Stored as the string of DateTime.ToBinary for now plus the offset; a negative offset
			// gives a time already past.
			if (lockLeft != null) PlayerPrefs.SetString("BonusLevelTime-0", DateTime.UtcNow.Add(lockLeft.Value).ToBinary().ToString());
		});
		start.Run("click CalendarCloseButton", "click QuestButton", "wait 2");
		return start;
	}

	static OverworldBonusLevel Node => UnityEngine.Object.FindObjectsOfType<OverworldBonusLevel>().Single(n => n.name == "BonusLevel-1");

	static void Tap(Start start, Component node)
	{
		var camera = SceneBuilder.Get<Camera>(GameManager.Instance.ReturnOverworld(), "camera");
		var p = camera.WorldToScreenPoint(node.transform.position);
		// Projects the node through the overworld camera and taps it at whole pixels. Invariant
		// keeps the coordinates free of locale formatting.
		start.Run(FormattableString.Invariant($"tap {p.x:0} {p.y:0}"), "wait 1");
	}

	static Start Playing()
	{
		// Highest level 5 is enough to open BonusLevel-1, which a later test finds still locked at
		// 4.
		var start = Overworld(5);
		Tap(start, Node);
		start.Run("click LevelStartTutorialPlayButton", "wait 4", "swipe left");
		return start;
	}

	[Fact]
	public void AnOpenBonusNodePlaysCoinsUntilTheTimerEndsThenLocksForADay()
	{
		using var start = Playing();
		Assert.True(GameManager.Instance.IsBonusLevel);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<BitCollection>());
		var level = LevelController.Instance.CurrentLevel;
		var coins = LevelController.Instance.GetActiveCoins();
		// Coins fill three quarters of the free tiles, i.e. tiles minus player spawns minus one.
		// For example, 41 tiles and 1 spawn give (41 - 1 - 1) * 3 / 4 = 29 with integer division.
		Assert.Equal((level.Tiles.Length - level.PlayerSpawns.Length - 1) * 3 / 4, coins.Count);
		int wallet = UserDetails.playerdetails.Currency;
		foreach (var coin in coins.Take(3)) ArcadeTests.Touch(start, coin);
		// Waits up to 30 seconds for the round's timer to end it.
		for (int i = 0; i < 30 && MenuManager.Instance.MenuState != State.LevelComplete; i++) start.Run("wait 1");
		var shown = start.Run("show");
		Assert.True(GameManager.Instance.SessionStats.state == eSessionState.Victory, shown + start.Log);
		int collected = GameManager.Instance.SessionStats.coinsCollected;
		Assert.True(collected >= 3);
		Assert.Contains("BonusMapButton", shown);
		Assert.Contains("CoinsText: " + collected, shown);
		Assert.Contains("BonusCoinsText: " + UserDetails.playerdetails.Currency, shown);
		// The collected coins are added to the wallet. The results show both the round's coins and
		// the new balance.
		Assert.Equal(wallet + collected, UserDetails.playerdetails.Currency);
		start.Run("click BonusMapButton", "wait 2");
		Assert.False(Node.IsAvailable);
		// 23:59 is a lock of just under a day, counted from the win. Tapping the node now leaves
		// the map in place.
		Assert.Contains("bonus: BonusLevel-1 23:59, BonusLevel-2 locked", start.Run("show"));
		Tap(start, Node);
		Assert.Equal(State.Overworld, MenuManager.Instance.MenuState);
		start.Run("quit");
		// After a restart the node is still unlocked but not available, so the lock is read back
		// from the save.
		start.Host.Boot();
		start.Run("wait 8", "click CalendarCloseButton", "click QuestButton", "wait 2");
		Assert.True(Node.IsUnlocked);
		Assert.False(Node.IsAvailable);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void ANodeOpensOnlyPastItsLevelAndOnceItsTimeHasPassed()
	{
		using (var start = Overworld(4))
		{
			Assert.False(Node.IsUnlocked);
			Tap(start, Node);
			Assert.Equal(State.Overworld, MenuManager.Instance.MenuState);
		}
		using (var start = Overworld(5, TimeSpan.FromMinutes(150)))
		{
			Assert.True(Node.IsUnlocked);
			Assert.False(Node.IsAvailable);
			// 150 minutes less the seconds already passed shows as 02:29, the partial minute
			// dropped.
			Assert.Contains("BonusLockTimeText: 02:29", start.Run("show"));
		}
		using (var start = Overworld(5, TimeSpan.FromMinutes(-1)))
		{
			Assert.True(Node.IsAvailable);
			Tap(start, Node);
			Assert.Equal(State.PreGame_Display, MenuManager.Instance.MenuState);
		}
	}

	[Fact]
	public void DeathOnABonusLevelEndsItAsAVictory()
	{
		using var start = Playing();
		ArcadeTests.Touch(start, LevelController.Instance.GetActiveCoins()[0]);
		// Killing the player after one coin ends the round as a victory with that coin counted.
		LevelController.Instance.Player.Kill(false);
		start.Run("wait 5");
		Assert.Equal(eSessionState.Victory, GameManager.Instance.SessionStats.state);
		Assert.Equal(State.LevelComplete, MenuManager.Instance.MenuState);
		Assert.Contains("CoinsText: 1", start.Run("show"));
	}
}
