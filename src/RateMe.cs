/*
 * Decides when to show a rate-the-game popup and handles its buttons. The next eligible time is a
 * UTC deadline kept in PlayerPrefs as a DateTime binary string. Triggered marks that the popup may
 * open on the next level-complete screen, once the player has reached level 5. Rating, or closing
 * the feedback popup, disables it permanently.
 */
using UnityEngine;
using System;

public class RateMe : MonoBehaviour {
	public bool Disabled = false;
	public const float ReshowTime = 172800.0f;
	public PopUpPanel RateMePopUp;
	public PopUpPanel FeedbackPopup;

	/// <summary>
	/// Stays true only when no deadline has been saved, so a first-time player can see the popup
	/// right away; Awake clears it when a saved deadline exists.
	/// </summary>
	public bool Triggered = true;
	public DateTime PopUpTime = DateTime.UtcNow;
	public int SecondsUntilNextPopUp;

	void Awake () {
		if(PlayerPrefs.HasKey("RateMeDisabled")){
			if(PlayerPrefs.GetInt("RateMeDisabled") == 1){
				Disabled = true;
			}else{
				Disabled = false;
			}
		}
		if (PlayerPrefs.HasKey ("RateMeTimer")) {
			PopUpTime = DateTime.FromBinary(long.Parse(PlayerPrefs.GetString("RateMeTimer")));
			Triggered = false;
		} else {
			Triggered = true;
		}
	}

	void OnApplicationPause(bool loseFocus) {
		// Saves the deadline on every pause or resume as well as on quit, so Awake finds it on the
		// next launch.
		PlayerPrefs.SetString("RateMeTimer", PopUpTime.ToBinary().ToString());
	}

	void OnApplicationQuit() {
		PlayerPrefs.SetString("RateMeTimer", PopUpTime.ToBinary().ToString());
	}

	void Update () {
		if (MenuManager.Instance.PopUpActivated == false && UserDetails.playerdetails.HighestLevel >= 5 && Disabled == false 
			&& Triggered == true && !MenuManager.Instance.PopUpActivated && MenuManager.Instance.MenuState == MenuManager.State.LevelComplete) {
			// Cleared with the next 48-hour deadline set, so the popup is scheduled once, not
			// every frame until it opens, and not again after it closes.
			Triggered = false;
			PopUpTime = DateTime.UtcNow.AddSeconds (ReshowTime);
			Timer.In(1f, RateMePopUp.OpenPanelPressed);
		}
		if(Triggered == false && Disabled == false) {
			// Counts down to the saved deadline; once it passes, the popup is re-armed and the
			// deadline is pushed another ReshowTime ahead.
			SecondsUntilNextPopUp = Mathf.CeilToInt((float)(PopUpTime - DateTime.UtcNow).TotalSeconds);
			if(SecondsUntilNextPopUp <= 0) {
				Triggered = true;
				PopUpTime = DateTime.UtcNow.AddSeconds (ReshowTime);
			}
		}
	}

	void Yes () {
		Disabled = true;
		PlayerPrefs.SetInt("RateMeDisabled", 1);
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.rentalia.shortfused");
		RateMePopUp.ClosePanelPressed ();
		AnalyticsHelper.Instance.Event("RatingPopup_Yes");
	}

	void Maybe () {
		Triggered = false;
		PopUpTime = DateTime.UtcNow.AddSeconds (ReshowTime);
		RateMePopUp.ClosePanelPressed ();
		AnalyticsHelper.Instance.Event("RatingPopup_Maybe");
	}

	void No () {
		RateMePopUp.ClosePanelPressed ();
		// Declining to rate opens the feedback popup instead, and leaves the schedule unchanged.
		FeedbackPopup.OpenPanelPressed ();
	}

	void OpenFeedback () {
		RateMePopUp.ClosePanelPressed();
		FeedbackPopup.ClosePanelPressed();
		MenuManager.Instance.FeedbackButton ();
	}

	void Close () {
		FeedbackPopup.ClosePanelPressed ();
		Disabled = true;
		PlayerPrefs.SetInt ("RateMeDisabled", 1);
		AnalyticsHelper.Instance.Event("RatingPopup_No");
	}


}
