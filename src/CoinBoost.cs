/*
 * Runs the coin-earning panel: a rewarded video or offerwall started here pays coins when its
 * completion event comes back, and a DoubleCoins in-app purchase swaps the purchase button for a
 * purchased marker. Queue flags tie each completion to a request made from this panel.
 * GiveAdvertReward pays the coins in small steps while tracking what is still owed, so OnDisable
 * can pay the rest at once. The video reward amount can be replaced by the remote setting
 * EarnCoinsAmount.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoinBoost : MonoBehaviour
{
	private const int k_earnCoinsAmountDefault = 50;
	
	public GameObject IAPButton;
	public GameObject IAPText;
	public GameObject IAPPurchased;

	public AudioSource audiosrc;
	public AudioSource audiosrc2;

	private bool offerwallQueued = false;
	private bool videoQueued = false;

	private int coinRewardRemaining = 0;
	private int rewardAmount = k_earnCoinsAmountDefault;

	/// <summary>
	/// The ad and remote-settings events are static, so handlers are added once here and removed in
	/// OnDestroy to stop calls reaching a destroyed panel.
	/// </summary>
	private void Awake()
	{
		AdsHelper.OnOfferwallComplete += OnOfferwallComplete;
		AdsHelper.OnVideoComplete += OnVideoComplete;

		RemoteSettings.Updated += HandleRemoteUpdate;
	}

	private void OnDestroy()
	{
		AdsHelper.OnOfferwallComplete -= OnOfferwallComplete;
		AdsHelper.OnVideoComplete -= OnVideoComplete;

		RemoteSettings.Updated -= HandleRemoteUpdate;
	}
	
	void HandleRemoteUpdate()
	{
		rewardAmount = RemoteSettings.GetInt("EarnCoinsAmount", k_earnCoinsAmountDefault);
	}
	
	private void OnEnable()
	{
		if (UserDetails.DoubleCoins)
		{
			IAPButton.SetActive(false);
			IAPText.SetActive(false);
			IAPPurchased.SetActive(true);
		}

		AdsHelper.IsOfferwallAvailable();

		MenuManager.Instance.EnablePurchasables();
	}

	private void OnDisable()
	{
		// Stopping coroutines halts any coin drip; the unpaid part is then credited in one go, so
		// 31 of 50 left becomes a single AddCoins(31).
		StopAllCoroutines();

		// If we still have some rewards left to give, give them immediately.
		if (coinRewardRemaining > 0)
		{
			UserDetails.Instance.AddCoins(coinRewardRemaining, false);
			coinRewardRemaining = 0;
		}
	}

	public void ShowAdvert()
	{
		if (AdsHelper.IsVideoAvailable())
		{
			videoQueued = true;
			AdsHelper.ShowVideo();
		}
	}

	public void ShowOfferwall()
	{
		if (AdsHelper.IsOfferwallAvailable())
		{
			offerwallQueued = true;
			AdsHelper.ShowOfferwall();
		}
	}

	public void IAPPressed()
	{
		UM_InAppClient IAP = UM_InAppPurchaseManager.Client;
		if (IAP.IsConnected)
		{
			// The handler is attached per purchase and detached in OnPurchaseFinished; nothing
			// happens when the client is not connected.
			IAP.OnPurchaseFinished += OnPurchaseFinished;
			IAP.Purchase("DoubleCoins");
		}
	}

	void OnPurchaseFinished(UM_PurchaseResult result)
	{
		UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFinished;

		// The result object will contain what happend during this purchase action
		if (result.isSuccess)
		{
			if (result.product.id == "DoubleCoins")
			{
				IAPButton.SetActive(false);
				IAPText.SetActive(false);
				IAPPurchased.SetActive(true);

				UserDetails.Instance.GiveDoubleCoins();

				if (UserDetails.AudioOn)
					audiosrc2.Play();
			}
		}
	}

	private IEnumerator GiveAdvertReward(int coins)
	{
		if (coins > 0)
		{
			coinRewardRemaining = coins;
			yield return new WaitForSecondsRealtime(0.5f);
			if (UserDetails.AudioOn)
				audiosrc.Play();

			UserDetails.Instance.PlayCoinEffect();
			yield return new WaitForSecondsRealtime(1.0f);
			while (coins > 0)
			{
				// Each step pays 1 plus a tenth of what remains, never more than is left: 50 pays
				// 6 leaving 44, then 5 and 4, and single coins near the end.
				int removeamount = 1 + (coins / 10);
				UserDetails.Instance.AddCoins( removeamount, false);
				coins -= removeamount;
				coinRewardRemaining = coins;
				yield return new WaitForSecondsRealtime(0.05f);
			}

			MenuManager.Instance.CoinsObtained();
			audiosrc.Stop();
		}
		yield return null;
	}

	private void OnOfferwallComplete(bool success, int credits)
	{
		if (offerwallQueued)
		{
			if (success)
			{
				if (credits > 0)
				{
					AnalyticsHelper.Instance.Event("Offerwall_Reward", null);
				}
				StartCoroutine(GiveAdvertReward(credits));
			}
		}
		// Cleared whatever the outcome, so one request yields at most one reward.
		offerwallQueued = false;
	}

	private void OnVideoComplete(bool success)
	{
		if (videoQueued && success)
		{
			AnalyticsHelper.Instance.Event("VideoAd_Reward", null);
			StartCoroutine(GiveAdvertReward(rewardAmount));
		}

		videoQueued = false;
	}
}
