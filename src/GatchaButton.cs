/*
 * Flashes the gatcha button when a roll is free or affordable and shows a countdown to the free
 * fruit roll. The flash is refreshed on enable and after coin purchases, not per frame, while the
 * countdown updates every frame.
 */
using UnityEngine;
using System;

public class GatchaButton : MonoBehaviour {

	[SerializeField]
	private tk2dTextMesh _timer;

	private tk2dSpriteAnimator animator;


	void RefreshGatchaButton()
	{
		if (UserDetails.playerdetails == null)
			return;
		
		if (animator == null)
			return;

		bool freeFruitGatcha = UserDetails.playerdetails.freeFruitGatchaTime <= DateTime.UtcNow && UserDetails.playerdetails.fruitCollected >= 8;
		// A roll counts as available with more than 300 coins, a due free fruit roll, or a stored
		// free roll.
		bool enoughForGatcha = UserDetails.playerdetails.Currency > 300 || freeFruitGatcha || UserDetails.playerdetails.FreeGatchaRolls > 0;

		if (enoughForGatcha)
			animator.Play ("Flashing");
		else
			animator.Play ("Nothing");

	}

	void Awake()
	{		
		animator = GetComponent<tk2dSpriteAnimator> ();
		MenuManager.OnCoinsBought += RefreshGatchaButton;		
	}

	void OnDestroy()
	{
		MenuManager.OnCoinsBought -= RefreshGatchaButton;
	}

	void OnEnable()
	{
		RefreshGatchaButton ();
	}

	void Update()
	{
		
		// Waits for playerdetails, as RefreshGatchaButton does.
		if (UserDetails.playerdetails == null)
			return;

		DateTime endTime = UserDetails.playerdetails.freeFruitGatchaTime;
		DateTime now = DateTime.UtcNow;		

		bool timerVisible = now < endTime;

		_timer.gameObject.SetActive (timerVisible);

		if (!timerVisible)
			return;
		
		TimeSpan timeRemaining = endTime - now;
		// Hours is the hour part of the span, so 1 h 5 m 9 s left shows as 01:05:09.
		_timer.text = string.Format ("{0:00}:{1:00}:{2:00}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);

	}
		
}
