/*
 * Checks character buying, character bonuses, the gatcha machine, powerup upgrades and detonators,
 * each starting from a returning player with a set coin count. Returning marks every tutorial path
 * listed in tutorials.json as seen so no tutorial covers the screens, then closes the calendar.
 * Restart quits, boots and closes the calendar again, so a test can check what a restart keeps.
 * Private fields such as currentPrize, gatchaInProgress and prizes are read or replaced through
 * SceneBuilder's Get and Set.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static SceneBuilder;
using State = MenuManager.State;

public class ShopTests
{
	// A returning player who has seen every tutorial, on the main menu.
	static Start Returning(int coins, Action prefs = null)
	{
		var start = Start.Returning(() =>
		{
			// Each "path" value found in tutorials.json is saved as 1, which marks that tutorial
			// as done.
			foreach (Match m in Regex.Matches(File.ReadAllText(Host.AssetPath("tutorials.json")), "\"path\": \"([^\"]+)\"")) PlayerPrefs.SetInt(m.Groups[1].Value, 1);
			PlayerPrefs.SetInt("Currency", coins);
			// The caller's extra prefs run last, after the coins are set, so they can add to the
			// save.
			prefs?.Invoke();
		});
		start.Run("click CalendarCloseButton");
		return start;
	}

	/// <summary>
	/// wait 8 lets the boot reach the main menu before the calendar can be closed.
	/// </summary>
	static void Restart(Start start) { start.Run("quit"); start.Host.Boot(); start.Run("wait 8", "click CalendarCloseButton"); }

	static CharacterManager Characters => CharacterManager.Instance;
	static CharacterManager.Character Character(string id) => Characters.ReturnCharacterById(id);
	static GatchaMachine Machine => Get<GameObject>(MenuManager.Instance, "gatchaScreen").GetComponent<GatchaMachine>();

	[Fact]
	public void BuyingACharacterTakesItsPriceSelectsItAndItsBonusDoublesTheNextLevelsCoins()
	{
		using var start = Returning(1200);
		// A right-to-left drag moves the carousel on to the next character.
		start.Run("click CharacterSelectButton", "wait 1", "drag 900 960 300 960", "wait 2");
		Assert.Contains("CharacterNameText: Ace", start.Run("show"));
		start.Run("click CharacterBuyButton", "wait 1");
		// Buying Ace with 1200 coins leaves both the coins and the lock unchanged.
		Assert.Equal(1200, UserDetails.playerdetails.Currency);
		Assert.False(Character("ace").Unlocked);
		start.Run("drag 500 960 800 960", "wait 2");
		Assert.Contains("CharacterNameText: Magnet", start.Run("show"));
		start.Run("click CharacterBuyButton", "wait 2", "click CharacterPlayButton");
		// Magnet is bought for 1000 coins, which leaves 200, and the play button returns to the
		// main menu.
		Assert.Equal(200, UserDetails.playerdetails.Currency);
		Assert.Equal(State.Menu_Main, MenuManager.Instance.MenuState);

		Restart(start);
		// The bought character stays selected after a restart.
		Assert.Equal("magnet", Characters.CurrentCharacter.CharacterID);
		Assert.Equal(200, UserDetails.playerdetails.Currency);
		start.Run("click QuestButton", "wait 2", "tap 540 340", "wait 1", "click LevelStartPlayButton", "wait 2");
		// The first quest level is expected to hold 12 coins, twice 6, because of the magnet's
		// bonus.
		Assert.Equal(2 * 6, UnityEngine.Object.FindObjectsOfType<Coin>().Length);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void StarPricedCharactersUnlockWithoutSpendingAndPrizeOnlyOnesSendToTheirScreen()
	{
		// The save has 29 stars, one fewer than rager unlocks with in this test.
		using var start = Returning(5000, () => PlayerPrefs.SetInt("TotalStars", 29));
		var menu = MenuManager.Instance;
		menu.CharacterSelectButtonPressedForSpecificCharacter(Character("rager"));
		start.Run("wait 1", "click CharacterBuyButton", "wait 1");
		Assert.False(Character("rager").Unlocked);
		UserDetails.playerdetails.totalStars = 30;
		start.Run("click CharacterBuyButton", "wait 1");
		Assert.True(Character("rager").Unlocked);
		// Unlocking by stars spends neither stars nor coins.
		Assert.Equal(30, UserDetails.playerdetails.totalStars);
		Assert.Equal(5000, UserDetails.playerdetails.Currency);

		start.Run("click CharacterBackButton");
		menu.CharacterSelectButtonPressedForSpecificCharacter(Character("zippy"));
		start.Run("wait 1", "click CharacterBuyButton");
		// A character that can only be won as a prize sends the player to the gatcha screen, and
		// closing it returns to character select.
		Assert.Equal(State.Gatcha, menu.MenuState);
		start.Run("click GatchaCloseButton");
		Assert.Equal(State.Menu_CharacterSelection, menu.MenuState);
		Assert.False(Character("zippy").Unlocked);
		Assert.Equal(5000, UserDetails.playerdetails.Currency);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void CharacterBonusesScoreCoinsSpeedAndPowerups()
	{
		using var start = Returning(0);
		var game = GameManager.Instance;
		foreach (var id in new[] { "ace", "goldie", "sleepy", "rocket", "rager" }) Character(id).Unlocked = true;
		// Score returns how much the score grew from one AddScore call. With ace selected, 50
		// points add 100.
		int Score(int points) { int before = game.SessionStats.score; game.AddScore(points, false); return game.SessionStats.score - before; }
		Assert.Equal(50, Score(50));
		Assert.Equal(1, UserDetails.Instance.CoinMultiplier());
		Characters.SelectCharacter(Character("ace"));
		Assert.Equal(100, Score(50));
		Characters.SelectCharacter(Character("goldie"));
		// Goldie doubles the coin multiplier.
		Assert.Equal(2, UserDetails.Instance.CoinMultiplier());
		Characters.SelectCharacter(Character("sleepy"));
		Assert.Equal(0.75f, CharacterManager.GetCurrentSpeedMultiplier());
		Characters.SelectCharacter(Character("rocket"));
		Assert.Equal(1.25f, CharacterManager.GetCurrentSpeedMultiplier());
		Characters.SelectCharacter(Character("rager"));
		start.Run("click QuestButton", "wait 2", "tap 540 340", "wait 1", "click LevelStartPlayButton", "wait 2");
		// With rager selected, every powerup spawned in the level is of the Rage type.
		LevelController.Instance.SpawnPowerups();
		var powerups = UnityEngine.Object.FindObjectsOfType<Powerup>();
		Assert.NotEmpty(powerups);
		Assert.All(powerups, p => Assert.Equal(Powerup.ePowerupType.Rage, p.PowerupType));
		// A locked character is never selected: a random unlocked one is taken instead.
		Characters.SelectCharacter(Character("magnet"));
		Assert.True(Characters.CurrentCharacter.Unlocked);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void PullingTheHandlePaysForARollAndRedeemingGrantsThePrizeKeptAfterARestart()
	{
		using var start = Returning(300);
		// Dragging the handle down starts a roll. The 300 coins going to 0 shows the roll's price.
		start.Run("click GatchaButton", "drag 540 640 540 200");
		Assert.Equal(0, UserDetails.playerdetails.Currency);
		// While the machine spins, the roll button is not on screen.
		Assert.Contains("no button GatchaRollButton", start.Run("click GatchaRollButton"));
		// After 2.6 seconds the prize is out and currentPrize can be read.
		start.Run("wait 2.6");
		var prize = Get<GatchaHelper.Prize>(Machine, "currentPrize");
		int detonators = UserDetails.playerdetails.amountOfDetonators, unlocked = Characters.UnlockedCount;
		start.Run("click GatchaRollButton", "wait 3");
		// Currency started at 0 after paying, so only a coin prize raises it.
		Assert.Equal(prize.type == GatchaHelper.ePrizeType.Coin ? prize.amount : 0, UserDetails.playerdetails.Currency);
		Assert.Equal(detonators + (prize.type == GatchaHelper.ePrizeType.Detonator ? prize.amount : 0), UserDetails.playerdetails.amountOfDetonators);
		Assert.Equal(unlocked + (prize.type == GatchaHelper.ePrizeType.Character ? 1 : 0), Characters.UnlockedCount);

		Restart(start);
		Assert.Equal(unlocked + (prize.type == GatchaHelper.ePrizeType.Character ? 1 : 0), Characters.UnlockedCount);
		Assert.Equal(detonators + (prize.type == GatchaHelper.ePrizeType.Detonator ? prize.amount : 0), UserDetails.playerdetails.amountOfDetonators);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void QuittingBeforeThePrizeComesOutStillGrantsThePaidRoll()
	{
		using var start = Returning(300);
		int detonators = UserDetails.playerdetails.amountOfDetonators, unlocked = Characters.UnlockedCount;
		// Quitting half a second into a paid roll, before the prize comes out.
		start.Run("click GatchaButton", "drag 540 640 540 200", "wait 0.5");
		Assert.Equal(0, UserDetails.playerdetails.Currency);
		Restart(start);
		// After the restart, at least one of the three prize effects has been granted.
		Assert.True(UserDetails.playerdetails.Currency > 0 || UserDetails.playerdetails.amountOfDetonators > detonators || Characters.UnlockedCount > unlocked);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void WithoutCoinsTheMachineRefusesUntilEightFruitGiveAFreeRoll()
	{
		// Both values are one short: 299 coins against the 300 price, and 7 fruit against 8.
		using var start = Returning(299, () => PlayerPrefs.SetInt("FruitCollected", 7));
		start.Run("click GatchaButton", "click GatchaRollButton", "drag 540 640 540 200", "wait 2");
		// Neither the button nor the handle starts a roll, and no coins are taken.
		Assert.False(Get<bool>(Machine, "gatchaInProgress"));
		Assert.Equal(299, UserDetails.playerdetails.Currency);

		UserDetails.playerdetails.fruitCollected = 8;
		UserDetails.playerdetails.freeFruitGatchaTime = DateTime.UtcNow.AddMinutes(1);
		// Eight fruit are not enough while the free roll's time is still ahead.
		Assert.False(UserDetails.Instance.HasFulfilledFruitGatchaConditions());
		UserDetails.playerdetails.freeFruitGatchaTime = DateTime.UtcNow;
		// wait 0.1 lets the time pass before the handle is pulled for the free roll.
		start.Run("wait 0.1", "drag 540 640 540 200");
		Assert.True(Get<bool>(Machine, "gatchaInProgress"));
		Assert.Equal(299, UserDetails.playerdetails.Currency);
		// The free roll resets the fruit and moves the next free time more than seven hours ahead.
		Assert.Equal(0, UserDetails.playerdetails.fruitCollected);
		Assert.True(UserDetails.playerdetails.freeFruitGatchaTime > DateTime.UtcNow.AddHours(7));
		Assert.False(UserDetails.Instance.HasFulfilledFruitGatchaConditions());
	}

	[Fact]
	public void PrizesFollowTheirWeightsAndACharacterPrizeBecomesCoinsOnceAllAreWon()
	{
		using var start = Returning(300);
		var helper = Machine.GetComponent<GatchaHelper>();
		Set(helper, "prizes", new[] { new GatchaHelper.Prize { type = GatchaHelper.ePrizeType.Coin, amount = 1, weight = 0 }, new GatchaHelper.Prize { type = GatchaHelper.ePrizeType.Character, amount = 1, weight = 1 } });
		// A prize with weight 0 is never drawn: all 20 draws give the character prize.
		for (int i = 0; i < 20; i++) Assert.Equal(GatchaHelper.ePrizeType.Character, helper.GetPrize().type);
		Set(helper, "prizes", new GatchaHelper.Prize[0]);
		// With no prizes at all, GetPrize is expected to throw ArithmeticException.
		Assert.Throws<ArithmeticException>(() => helper.GetPrize());

		Set(helper, "prizes", new[] { new GatchaHelper.Prize { type = GatchaHelper.ePrizeType.Character, amount = 1, weight = 1 } });
		// With these two characters also unlocked and only a character prize left, the roll pays
		// coins instead: 300 - 300 + 750 = 750.
		Character("zippy").Unlocked = Character("rocket").Unlocked = true;
		start.Run("click GatchaButton", "click GatchaRollButton", "wait 2.6", "click GatchaRollButton", "wait 1");
		Assert.Equal(750, UserDetails.playerdetails.Currency);
	}

	[Fact]
	public void UpgradingAPowerupCostsMoreEachLevelLastsLongerAndIsKept()
	{
		using var start = Returning(400);
		start.Run("click UpgradesButton", "click UpgradeTimerButton", "click UpgradeTimerButton", "click UpgradeTimerButton");
		// The first two levels cost 100 and 250. The third click finds 50 coins left against a
		// price of 500 and is refused.
		Assert.Equal(400 - 100 - 250, UserDetails.playerdetails.Currency);
		Assert.Equal(2, UserDetails.playerdetails.PowerupTimerLevel);
		Assert.Contains("Price: 500", start.Run("show"));
		// At level 2 the timer powerup lasts 5 seconds, and the score powerup at level 0 lasts 4.
		Assert.Equal(5f, Powerup.GetPowerupDuration(Powerup.ePowerupType.Timer));
		Assert.Equal(4f, Powerup.GetPowerupDuration(Powerup.ePowerupType.Score));
		Restart(start);
		Assert.Equal(2, UserDetails.playerdetails.PowerupTimerLevel);

		// At the top level nothing more is charged; the price table ends there.
		UserDetails.playerdetails.PowerupScoreLevel = Powerup.powerupMaxLevel;
		Assert.Equal(6.5f, Powerup.GetPowerupDuration(Powerup.ePowerupType.Score));
		start.Run("click UpgradesButton");
		Assert.Contains("no button UpgradeScoreButton", start.Run("click UpgradeScoreButton"));
		// The price is looked up by current level, and -1 at the last index marks that no upgrade
		// is left.
		Assert.Equal(new[] { 100, 250, 500, 1000, 2000, -1 }, Enumerable.Range(0, 6).Select(PowerupUpgradeWidget.GetLevelPrice));
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void BoughtDetonatorsKillEveryEnemyInALevelOneAPress()
	{
		using var start = Returning(400, () => PlayerPrefs.SetInt("HighestLevel", 1));
		start.Run("click UpgradesButton", "click BuyDetonatorsButton", "click BuyDetonatorsButton", "click UpgradeCloseButton");
		// Two detonator buys cost 250 together and leave 3 detonators.
		Assert.Equal(150, UserDetails.playerdetails.Currency);
		Assert.Equal(3, UserDetails.playerdetails.amountOfDetonators);

		// The tap at 200 509 opens level 1 on the quest map.
		start.Run("click QuestButton", "wait 2", "tap 200 509", "wait 1", "click LevelStartPlayButton", "wait 2");
		Assert.Equal(1, GameManager.Instance.CurrentLevel);
		start.Run("click DetonatorButton");
		// A press before the first move uses no detonator.
		Assert.Equal(3, UserDetails.playerdetails.amountOfDetonators);
		start.Run("swipe right", "wait 0.5", "click DetonatorButton");
		Assert.Equal(2, UserDetails.playerdetails.amountOfDetonators);
		// After a move, one press uses a detonator and clears every enemy.
		Assert.Equal(0, LevelController.Instance.NumEnemies);
		start.Run("click DetonatorButton");
		// With no enemies left, a press uses nothing.
		Assert.Equal(2, UserDetails.playerdetails.amountOfDetonators);

		Restart(start);
		Assert.Equal(2, UserDetails.playerdetails.amountOfDetonators);
		UserDetails.playerdetails.amountOfDetonators = 0;
		start.Run("click QuestButton", "wait 2", "tap 200 509", "wait 1", "click LevelStartPlayButton", "wait 2", "swipe right", "wait 0.5", "click DetonatorButton");
		// With no detonators, a press leaves the level's one enemy in place.
		Assert.Equal(1, LevelController.Instance.NumEnemies);
		Assert.Equal(0, UserDetails.playerdetails.amountOfDetonators);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}
}
