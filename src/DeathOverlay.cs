/*
 * Runs the panels on the level end screen: a double coins purchase and a rewarded video that earns
 * coins. The panels slide in 0.25 seconds after enabling and out on disable. The coin reward is
 * remote configurable, defaulting to 50 coins. After each rewarded video the earn panel can come
 * back up to three times per showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeathOverlay : MonoBehaviour {

	const string k_earnCoinsAmountRemoteKey = "EarnCoinsAmount";
	const int k_earnCoinsAmountDefault = 50;

	public GameObject IAPPanel;
	public AchievementPopUp AchievementPopUp;
	public GameObject EarnCoins;
	public tk2dTextMesh EarnCoinsText;

	public GameObject IAPButton;
	public tk2dTextMesh IAPText;

	public AudioSource audiosrc;

	/// <summary>
	/// Number of extra videos offered after the first on one showing; reset to 3 on disable.
	/// </summary>
	int NumberofAdsToShow = 3;

	#region MonoBehaviour

	void Awake() {
		AdsHelper.OnVideoComplete += OnVideoComplete;
	}

	void OnDestroy() {
		AdsHelper.OnVideoComplete -= OnVideoComplete;
	}

	void OnEnable() {

		IAPButton.SetActive(!UserDetails.DoubleCoins);
		IAPText.gameObject.SetActive(UserDetails.DoubleCoins);

		AchievementPopUp.Show();

		Timer.In(0.25f, DelayedEntry);

	}

	void OnDisable() {

		NumberofAdsToShow = 3;

		Vector3 position;

		// Only panels that slid in past -25 are animated out to x = 30.
		if(IAPPanel.transform.position.x > -25) {
			position = IAPPanel.transform.position; position.x = 30;
			Go.to(IAPPanel.transform, 0.5f, new GoTweenConfig()
				.position(position)
				.setEaseType(GoEaseType.BackOut)
			);
		}

		if(EarnCoins.transform.position.x > -25) {
			position = EarnCoins.transform.position; position.x = 30;
			Go.to(EarnCoins.transform, 0.6f, new GoTweenConfig()
				.position(position)
				.setEaseType(GoEaseType.BackOut)
			);
		}

		AchievementPopUp.Hide();
	}
	#endregion

	public void DelayedEntry() {

		IAPButton.SetActive(!UserDetails.DoubleCoins);
		IAPText.gameObject.SetActive(UserDetails.DoubleCoins);

		EarnCoins.SetActive(true);
		// Both panels are first placed at x = -30 so they can slide to 0. IAP slides in if double
		// coins is owned, showing the owned text, or the store is connected. The earn panel slides
		// in only when a video is ready.
		Vector3 position = EarnCoins.transform.position; position.x = -30;
		EarnCoins.transform.position = position;

		EarnCoinsText.text = string.Format("EARN {0}", RemoteSettings.GetInt(k_earnCoinsAmountRemoteKey, k_earnCoinsAmountDefault));

		IAPPanel.SetActive(true);
		position = IAPPanel.transform.position; position.x = -30;
		IAPPanel.transform.position = position;

		if(UserDetails.DoubleCoins || UM_InAppPurchaseManager.Client.IsConnected) {
			position = IAPPanel.transform.position; position.x = 0;
			Go.to(IAPPanel.transform, 0.7f, new GoTweenConfig()
				.position(position)
				.setEaseType(GoEaseType.BackOut)
			);
		}

		if(AdsHelper.IsVideoAvailable()) {

			position = EarnCoins.transform.position;
			position.x = 0;
			Go.to(EarnCoins.transform, 0.6f, new GoTweenConfig()
				.position(position)
				.setEaseType(GoEaseType.BackOut)
			);
		}
	}

	public void ShowAdvert() {
		Vector3 pos = EarnCoins.transform.position; pos.x = 30;
		Go.to(EarnCoins.transform, 0.6f, new GoTweenConfig()
			.position(pos)
			.setEaseType(GoEaseType.BackOut)
		);

		AdsHelper.ShowVideo();
	}

	void OnVideoComplete(bool success) {
		// The shared ad event is filtered to the level complete screen, which keeps continue
		// overlay videos from paying coins here.
		if(MenuManager.Instance.MenuState == MenuManager.State.LevelComplete && !UserDetails.DoubleCoinsAdvert && success) {
			int bonus = RemoteSettings.GetInt(k_earnCoinsAmountRemoteKey, k_earnCoinsAmountDefault);
			StartCoroutine(GiveAdvertReward(bonus));

			Timer.In(0.5f, NewAdvert);
			AnalyticsHelper.Instance.Event("Earn_Coins_Advert", null);
		}
	}

	public void NewAdvert() {
		// If no video is ready yet, this retries every half second while the component stays
		// enabled, without using up one of the offers.
		if(NumberofAdsToShow > 0) {
			if(AdsHelper.IsVideoAvailable()) {
				NumberofAdsToShow--;
				Vector3 pos = EarnCoins.transform.position;
				pos.x = -30;
				EarnCoins.transform.position = pos;

				pos = EarnCoins.transform.position;
				pos.x = 0;
				Go.to(EarnCoins.transform, 0.6f, new GoTweenConfig()
					.position(pos)
					.setEaseType(GoEaseType.BackOut)
				);
			}
			else if(this.enabled) {
				Timer.In(0.5f, NewAdvert);
			}
		}
	}

	public void IAPPressed() {

		UM_InAppClient IAP = UM_InAppPurchaseManager.Client;

		if(IAP.IsConnected) {
			// A handler is added on each press and removes itself on the first result it gets.
			IAP.OnPurchaseFinished += OnPurchaseFinished;
			IAP.Purchase("DoubleCoins");
		}
	}

	void OnPurchaseFinished(UM_PurchaseResult result) {
		UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFinished;

		if(result.isSuccess) {
			IAPButton.SetActive(false);
			IAPText.gameObject.SetActive(true);
			UserDetails.Instance.GiveDoubleCoins();
		}
	}






	public IEnumerator GiveAdvertReward(int coins) {

		if (UserDetails.AudioOn)
		{
			audiosrc.Play();
		}

		UserDetails.Instance.PlayCoinEffect();
		yield return new WaitForSecondsRealtime(1.0f);

		// Pays in shrinking steps of 1 + coins/10, each at least 1 and never more than the
		// remainder, so the total is exact; 50 coins goes 6, 5, 4, 4, 4, 3 and so on.
		while(coins > 0) {
			int removeamount = 1 + coins / 10;
			UserDetails.Instance.AddCoins(removeamount, false);
			coins -= removeamount;
			yield return new WaitForSecondsRealtime(0.05f);
		}

		audiosrc.Stop();

		yield return null;
	}
}
