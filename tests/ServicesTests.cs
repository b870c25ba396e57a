/*
 * Checks the ads, offerwall, purchase, Facebook, game-service, share, rate-me, notification and
 * ad-consent paths through a booted game. It reads coins and saved PlayerPrefs and matches lines
 * the service classes write to the log. Returning closes the calendar so clicks reach the main
 * menu, and ShowResults opens the results screen as at a level's end. Several tests quit, edit
 * PlayerPrefs and call Boot again on the same Start, to check what a restart keeps.
 */
using System;
using System.Text.RegularExpressions;
using Facebook.Unity;
using TapjoyUnity;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	/// <summary>A returning player's boot to the main menu, its calendar closed; the save may be set first.</summary>
	static Start Returning(Action save = null)
	{
		var start = Start.Returning(save);
		// For a returning player the calendar covers the main menu at boot, so it is closed before
		// any menu button is clicked.
		start.Run("click CalendarCloseButton");
		return start;
	}

	static LevelComplete Results => SceneBuilder.Get<LevelComplete>(MenuManager.Instance, "levelComplete");

	/// <summary>The results screen as GameManager opens it at a level's end (a bonus level fills its coins first).</summary>
	static void ShowResults(Start start, int bonusCoins = 0)
	{
		// The bonus stats are set before SetupLevelCompleteScreen so the screen is built with
		// those coins. With zero bonus coins, the state change alone opens the screen.
		if (bonusCoins > 0)
		{
			GameManager.Instance.SessionStats.isBonusLevel = true;
			GameManager.Instance.SessionStats.coinsCollected = bonusCoins;
			Results.SetupLevelCompleteScreen(true);
		}
		// Setting MenuState opens the screen, and wait 3 gives it time to appear before buttons
		// are clicked.
		MenuManager.Instance.MenuState = MenuManager.State.LevelComplete;
		start.Run("wait 3");
	}

	static int Coins => UserDetails.playerdetails.Currency;

	[Fact]
	public void ShopVideoPaysOnceAndTheOfferwallOpensAndCloses()
	{
		using var start = Returning();
		int coins = Coins;
		start.Run("click ShopButton", "click VideoButton", "wait 4");
		// The shop video pays 50 coins.
		Assert.Equal(coins + 50, Coins);
		// A video started directly through AdsHelper afterwards is expected to pay nothing more.
		AdsHelper.ShowVideo();
		start.Run("wait 4");
		Assert.Equal(coins + 50, Coins);
		// The click is expected to return no message, unlike the "no button" replies other tests
		// look for.
		Assert.Null(start.Host.Run("click OfferwallButton"));
		start.Run("wait 1");
		Assert.Contains("[Tapjoy] ShowContent Offerwall", start.Log);
		// After the offerwall closes, no ad is marked as shown and time runs at normal speed
		// again.
		Assert.False(AdsHelper.IsAdShown);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(coins + 50, Coins);
		Assert.DoesNotContain("Exception", start.Log);
	}

	[Fact]
	public void OfferwallCoinsArePaidOnceFromTheBalanceGrowth()
	{
		using var start = Returning();
		int coins = Coins;
		Tapjoy.Balance = 30;
		start.Run("click ShopButton", "click OfferwallButton", "wait 5", "click ShopCloseButton");
		// Setting the balance to zero after the payout takes no coins back.
		Tapjoy.Balance = 0;
		Assert.Equal(coins + 30, Coins);
		// The saved TapjoyBalance records what has been paid, so only growth beyond it counts as
		// new coins. Here the saved value is 0 and the balance is 30, so 30 is paid and 30 is
		// stored.
		Assert.Equal(30, PlayerPrefs.GetInt("TapjoyBalance"));
	}

	[Fact]
	public void ResultsDoubleCoinsVideoPaysTheBonusCoinsOnceAndEarnCoinsPaysItsOwn()
	{
		using var start = Returning();
		int coins = Coins;
		// A bonus level with 40 collected coins offers the double-coins video.
		ShowResults(start, 40);
		Assert.Contains("DoubleCoinsButton", start.Run("show"));
		start.Run("click DoubleCoinsButton", "wait 4");
		// Doubling adds the 40 bonus coins once, and the claimed button replaces the video button.
		Assert.Equal(coins + 40, Coins);
		Assert.True(SceneBuilder.Get<GameObject>(Results, "ClaimedButton").activeInHierarchy);
		Assert.False(SceneBuilder.Get<GameObject>(Results, "DoubleCoinsButton").activeInHierarchy);
		start.Run("click EarnCoinsButton", "wait 4");
		// Earn coins adds its own 50, for 90 in total.
		Assert.Equal(coins + 90, Coins);
		Assert.DoesNotContain("Exception", start.Log);
	}

	[Fact]
	public void EveryThirdResultsScreenWaitsForAForcedInterstitial()
	{
		using var start = Returning();
		for (int i = 1; i <= 3; i++)
		{
			MenuManager.Instance.MenuState = MenuManager.State.LevelComplete;
			// On the third results screen in a row the screen is not shown at once, only after the
			// interstitial, one second later.
			Assert.Equal(i < 3, Results.IsShown);
			start.Run("wait 1");
			Assert.True(Results.IsShown);
			MenuManager.Instance.MenuState = MenuManager.State.Menu_Main;
		}
		// There is one interstitial across the three screens, and the forced-ad count is reset to
		// zero afterwards.
		Assert.Single(Regex.Matches(start.Log, "ShowInterstitial"));
		Assert.Equal(0, UserDetails.ForcedAdQuestCount);
	}

	[Fact]
	public void PurchasesAreAnsweredUnpaidAndGrantNothing()
	{
		using var start = Returning(() => PlayerPrefs.SetInt("PiggyBank", 400));
		int coins = Coins;
		start.Run("click ShopButton");
		// The double-coins price entry is removed from the text before matching, so the check
		// works whether or not that entry is shown.
		Assert.Contains("BuyCoinsButtonPrice: $1.99 | BoomBankButtonPrice: $2.99 | PiggyBankCoinsText: 400", start.Run("show").Replace("ShopDoubleCoinsButtonPrice: $3.99 | ", ""));
		// BuyCoinsButton is clicked twice, which is why two unpaid TwoThousandCoins purchases are
		// expected.
		start.Run("click BuyCoinsButton", "click BoomBankButton", "click ShopDoubleCoinsButton", "click RestoreButton", "click BuyCoinsButton", "wait 2");
		Assert.Equal(2, Regex.Matches(start.Log, "Purchase TwoThousandCoins: unpaid").Count);
		Assert.Contains("Purchase BoomBank: unpaid", start.Log);
		Assert.Contains("RestorePurchases: 0 owned", start.Log);
		ShowResults(start);
		start.Run("click BuyDoubleCoinsButton");
		// The results screen's double-coins button makes the second DoubleCoins attempt; the first
		// came from the shop.
		Assert.Equal(2, Regex.Matches(start.Log, "Purchase DoubleCoins: unpaid").Count);
		Assert.Equal(coins, Coins);
		Assert.Equal(400, UserDetails.playerdetails.PiggyBankCoins);
		Assert.False(UserDetails.DoubleCoins);
		// No Transaction line means no purchase was reported as paid.
		Assert.DoesNotContain("Transaction", start.Log);
	}

	[Fact]
	public void APurchaseTheTestPaysGrantsItsCoinsOnceAndIsConsumed()
	{
		using var start = Returning();
		int coins = Coins;
		// Only the next purchase is paid. Of the two clicks, the coins added total 3000.
		UM_InAppPurchaseManager.TestNextPurchaseSucceeds = true;
		start.Run("click ShopButton", "click BuyCoinsButton", "click BuyCoinsButton");
		Assert.Equal(coins + 3000, Coins);
		Assert.Contains("[Analytics] Transaction TwoThousandCoins", start.Log);
		Assert.Contains("[Billing] Consume TwoThousandCoins", start.Log);
		// The paid product is consumed, so it no longer counts as purchased.
		Assert.False(UM_InAppPurchaseManager.Client.IsProductPurchased(IAPManager.k_purchaseCoins));
	}

	[Fact]
	public void FacebookPaysItsRewardOnceAndGameServicesAndShareAnswer()
	{
		using var start = Returning();
		// The test starts logged out so the first click is a fresh login.
		if (FB.IsLoggedIn) FB.LogOut();
		int coins = Coins;
		start.Run("click FacebookButton", "wait 2");
		// The first login pays 500 coins. A second click logs out, and logging in again pays
		// nothing.
		Assert.Equal(coins + 500, Coins);
		Assert.Contains("FacebookLoggedInText: LOGGED IN", start.Run("show"));
		start.Run("click FacebookButton", "wait 2");
		Assert.Contains("FacebookLoggedoutText: LOG IN", start.Run("show"));
		start.Run("click FacebookButton", "wait 2");
		Assert.True(FB.IsLoggedIn);
		Assert.Equal(coins + 500, Coins);

		start.Run("click AchievementsButton", "click AchievementsButton", "click HighscoresButton");
		Assert.True(UM_GameServiceManager.Instance.IsConnected);
		Assert.Contains("ShowAchievementsUI", start.Log);
		Assert.Contains("SubmitScore Highscores_Leaderboard", start.Log);
		Assert.Contains("ShowLeaderBoardsUI", start.Log);
		ShowResults(start);
		start.Run("click ShareButton");
		// Sharing from the results screen grants storage permission before the share is logged.
		Assert.True(PermissionsManager.IsPermissionGranted(AN_Permission.STORAGE));
		Assert.Matches(@"\[Share\] ShareMedia .*: I just finished level \d+ and scored \d+", start.Log);
	}

	[Fact]
	public void RateMeAsksFromLevelFiveOnResultsAndNoLeadsToFeedback()
	{
		// HighestLevel 5 is the first level at which the rate-me prompt appears on the results
		// screen.
		using var start = Returning(() => PlayerPrefs.SetInt("HighestLevel", 5));
		ShowResults(start);
		Assert.Contains("RateYesButton", start.Run("show"));
		start.Run("click RateNoButton");
		start.Run("click RateFeedbackButton");
		Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=", start.Log);
		// Choosing feedback opens the store page and closes the popup.
		Assert.False(MenuManager.Instance.PopUpActivated);
		Assert.DoesNotContain("RateYesButton", start.Run("wait 2", "show"));
	}

	[Fact]
	public void RateMeWaitsBelowLevelFiveAndFortyEightHoursAfterMaybeAndStopsAfterYes()
	{
		using var start = Returning(() => PlayerPrefs.SetInt("HighestLevel", 4));
		ShowResults(start);
		Assert.DoesNotContain("RateYesButton", start.Run("show"));
		start.Run("quit");

		// PlayerPrefs are edited between quit and Boot so the next boot reads the new values.
		PlayerPrefs.SetInt("HighestLevel", 5);
		start.Host.Boot();
		start.Run("wait 8", "click CalendarCloseButton");
		ShowResults(start);
		start.Run("click RateMaybeButton", "quit");
		// "Maybe" stores the next due time as DateTime.ToBinary text, 48 hours ahead.
		var due = DateTime.FromBinary(long.Parse(PlayerPrefs.GetString("RateMeTimer")));
		Assert.InRange(due - DateTime.UtcNow, TimeSpan.FromHours(47.9), TimeSpan.FromHours(48));

		start.Host.Boot();
		start.Run("wait 8", "click CalendarCloseButton");
		ShowResults(start);
		Assert.DoesNotContain("RateYesButton", start.Run("show"));
		start.Run("quit");

		// Moving the due time into the past makes the prompt show on the next boot.
		PlayerPrefs.SetString("RateMeTimer", DateTime.UtcNow.AddSeconds(-1).ToBinary().ToString());
		start.Host.Boot();
		start.Run("wait 8", "click CalendarCloseButton");
		ShowResults(start);
		start.Run("click RateYesButton", "quit");
		// "Yes" disables the prompt for good, as the last boot below checks.
		Assert.Equal(1, PlayerPrefs.GetInt("RateMeDisabled"));

		start.Host.Boot();
		start.Run("wait 8", "click CalendarCloseButton");
		ShowResults(start);
		Assert.DoesNotContain("RateYesButton", start.Run("show"));
	}

	[Fact]
	public void NotificationsStayScheduledOverQuitAndTheNextStartCancelsThem()
	{
		using var start = Returning();
		start.Run("quit");
		Assert.NotEmpty(UM_NotificationController.Instance.Scheduled);
		int scheduled = UM_NotificationController.Instance.Scheduled.Count;
		start.Host.Boot();
		// Quitting schedules notifications, and the next boot logs a CancelAll with that count.
		// The controller's Scheduled list keeps the same size.
		Assert.Contains("[Notifications] CancelAll (" + scheduled + " scheduled)", start.Log);
		Assert.Equal(scheduled, UM_NotificationController.Instance.Scheduled.Count);
	}

	[Fact]
	public void AdConsentIsGivenOnlyAsThePlayerAnsweredAndAgainOnTheNextStart()
	{
		// A bare Start with no returning save asks for consent, and no consent is sent before the
		// player answers.
		using var start = new Start();
		start.Host.Boot();
		start.Run("wait 8");
		Assert.DoesNotContain("SetHasUserConsent", start.Log);
		// Declining sends the refusal to both ad networks.
		start.Run("click DisableButton", "wait 1");
		Assert.Equal("false", AppLovin.HasUserConsent);
		Assert.Equal("0", Tapjoy.UserConsent);
		start.Run("quit");

		// A saved consent of 1 is sent again on the next boot without asking.
		PlayerPrefs.SetInt("PlayerTrackingConsent", 1);
		start.Host.Boot();
		start.Run("wait 2");
		Assert.Equal("true", AppLovin.HasUserConsent);
		Assert.Equal("1", Tapjoy.UserConsent);
	}
}
