// The main scene's services parts: shop and coin boost, result-screen ads, social buttons, rate-me.
using TapjoyUnity.Internal;
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildServices(MenuManager menu)
	{
		var root = menu.transform.parent;
		Make<TapjoyUnityInit>("TapjoyUnityInit", root);
		Make<GoogleAnalyticsV3>("GoogleAnalyticsV3", root);
		var main = Get<GameObject>(menu, "MainMenu").transform;

		// Shop popup, opened from the main menu: coin boost (video, offerwall, double coins) and the store's products.
		var shop = Get<PopUpPanel>(menu, "PurchasablesPopup");
		var shopPanel = Get<GameObject>(shop, "DisplayPanel").transform;
		Button("ShopButton", main, shop, "OpenPanelPressed");
		Button("ShopCloseButton", shopPanel, shop, "ClosePanelPressed");
		var boost = Make<CoinBoost>("CoinBoost", shopPanel);
		Button("VideoButton", boost.transform, boost, "ShowAdvert");
		Button("OfferwallButton", boost.transform, boost, "ShowOfferwall");
		Button(Named(boost.IAPButton, "ShopDoubleCoinsButton"), boost, "IAPPressed");
		Price(boost.IAPButton.transform, IAPManager.k_doubleCoins);
		boost.IAPPurchased.SetActive(false);
		Price(Button("BuyCoinsButton", shopPanel, menu, "PurchaseCoins").transform, IAPManager.k_purchaseCoins);
		var boomBank = Button("BoomBankButton", shopPanel, menu, "PurchaseBoomBank").transform;
		Price(boomBank, IAPManager.k_boomBank);
		Readout("PiggyBankCoinsText", boomBank, ScoreDisplay.ScoreTypeEnum.Piggy_Bank_Coins);
		Button("RestoreButton", shopPanel, menu, "RestorePurchasesPressed");
		Button("ShopDailyRewardsButton", shopPanel, menu, "DailyRewardsPressed");

		// Results screen: the death overlay's panels and the bonus double-coins video show with it.
		var complete = Get<LevelComplete>(menu, "levelComplete");
		var death = Get<DeathOverlay>(menu, "InGameDeath");
		// The results screen sits with the menus, after the death overlay, whose video handler so runs first
		// and sees the double-coins flag that LevelComplete's handler then clears.
		complete.transform.SetParent(menu.transform, false);
		foreach (var panel in new[] { death.EarnCoins, death.IAPPanel })
		{
			panel.transform.SetParent(complete.transform, false);
			panel.SetActive(false);
		}
		Button("EarnCoinsButton", death.EarnCoins.transform, death, "ShowAdvert");
		death.EarnCoinsText.transform.SetParent(death.EarnCoins.transform, false);
		death.IAPButton.transform.SetParent(death.IAPPanel.transform, false);
		death.IAPText.transform.SetParent(death.IAPPanel.transform, false);
		Button(Named(death.IAPButton, "BuyDoubleCoinsButton"), death, "IAPPressed");
		Price(death.IAPButton.transform, IAPManager.k_doubleCoins);
		var bonusButtons = Get<GameObject>(complete, "bonusButtons").transform;
		var doubleCoins = Get<GameObject>(complete, "DoubleCoinsButton");
		doubleCoins.transform.SetParent(bonusButtons, false);
		Get<GameObject>(complete, "ClaimedButton").transform.SetParent(bonusButtons, false);
		Button(doubleCoins, complete, "DoubleCoins");
		Button("ShareButton", complete.transform, menu, "SocialSharePressed");

		// Social buttons on the main menu; the Facebook button holds its three state labels.
		var facebook = Button("FacebookButton", main, menu, "BeginFacebookConnection").transform;
		foreach (var label in new[] { "FacebookEarnCoinsText:EARN 500", "FacebookLoggedInText:LOGGED IN", "FacebookLoggedoutText:LOG IN" })
		{
			var text = Get<GameObject>(menu, label.Split(':')[0]);
			text.transform.SetParent(facebook, false);
			text.AddComponent<tk2dTextMesh>().text = label.Split(':')[1];
		}
		Button("AchievementsButton", main, menu, "AchievementsPressed");
		Button("HighscoresButton", main, menu, "HighscoresPressed");

		// Rate-me prompt and its feedback follow-up.
		var rate = Make<RateMe>("RateMe", menu.transform);
		var ratePanel = Get<GameObject>(rate.RateMePopUp, "DisplayPanel").transform;
		Button("RateYesButton", ratePanel, rate, "Yes");
		Button("RateMaybeButton", ratePanel, rate, "Maybe");
		Button("RateNoButton", ratePanel, rate, "No");
		var feedbackPanel = Get<GameObject>(rate.FeedbackPopup, "DisplayPanel").transform;
		Button("RateFeedbackButton", feedbackPanel, rate, "OpenFeedback");
		Button("RateCloseButton", feedbackPanel, rate, "Close");
	}

	static GameObject Named(GameObject go, string name)
	{
		go.name = name;
		return go;
	}

	static void Price(Transform button, string product)
	{
		var price = Make<InAppPurchasePriceDisplay>(button.name + "Price", button);
		price.Product = product;
		price.displayText.name = button.name + "Price";
	}
}
