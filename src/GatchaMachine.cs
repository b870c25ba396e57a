/*
 * Runs the gatcha screen, where one roll is paid for by a due free fruit roll, a stored free roll
 * or gatchaCost coins, and yields a character, coins or detonators. A roll starts from
 * OnGatchaButton or from dragging the plunger down; OnPurchase pays and sets gatchaInProgress and
 * the Animator's blow trigger. Explode and GeneratePrize, both public, clear the machine and
 * reveal a prize, and PrizeFinishedShowing re-enables the button so the next press redeems.
 * OnRedeem grants and saves, then BeginFadeOut and ResetGatcha return to idle.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;

public class GatchaMachine : MonoBehaviour
{
	public int gatchaCost;

	/// <summary>
	/// True from a paid roll until ResetGatcha; while set, Update, AttemptClose and the coin
	/// purchase handler do nothing.
	/// </summary>
	bool gatchaInProgress = false;
	bool redeemed = false;

	[SerializeField]
	UnityEngine.ParticleSystem boomParticles;
	[SerializeField]
	UnityEngine.ParticleSystem fireworkParticles;

	[SerializeField]
	tk2dSprite bomb;
	[SerializeField]
	tk2dSprite plunger;
	[SerializeField]
	tk2dSprite arms;
	[SerializeField]
	tk2dSprite detonator;

	[SerializeField]
	tk2dTextMesh prizeText;
	[SerializeField]
	GameObject payText;
	[SerializeField]
	GameObject redeemText;
	[SerializeField]
	GameObject freeText;

	[SerializeField]
	GameObject character;
	[SerializeField]
	[FormerlySerializedAs("shield")]
	GameObject detonatorPowerup;
	[SerializeField]
	GameObject coin;

	[SerializeField]
	tk2dUIItem button;
	tk2dUITweenItem tweenItem;

	/// <summary>
	/// Small starting scale for prize objects; each reveal grows them from here to 1.
	/// </summary>
	Vector3 scaleFrom;

	[SerializeField]
	AudioSource source1;
	[SerializeField]
	AudioSource source2;
	[SerializeField]
	AudioClip prizeWinAudioClip;

	[SerializeField]
	Animator overlay;

	[SerializeField]
	GatchaFruitUI gatchaFruitUI;

	Animator animator;
	GatchaHelper gatchaHelper;
	ColourCycle colorCycle;
	Animator tntAnimator;
	tk2dSpriteAnimator detonatorAnimator;

	GatchaHelper.Prize currentPrize = GatchaHelper.Prize.None;
	GameObject currentPrizeGameObject;

	Collider handleCollider;
	bool freeGatchaAvailable;		
	[SerializeField]
	float dragThresholdInInches = 0.5f;
	/// <summary>
	/// Screen position where a plunger drag began; zero means no drag is under way.
	/// </summary>
	Vector3 dragInputPosition = Vector3.zero;



	CharacterManager.Character characterToUnlock;
	Action coinsBoughtHandler;

	public void AttemptClose()
	{
		if (gatchaInProgress)
			return;
			
		MenuManager manager = MenuManager.Instance;
		if (manager == null)
			return;

		manager.BackButtonFromGatcha ();

		AdsHelper.HideBanner ();
	}

	private void PreGatchaReset()
	{		
		// Idle look: first cycle colour, pay text, prizes hidden and shrunk, and the machine parts
		// visible again.
		colorCycle.SetColourManually (colorCycle.ColourstoCycle [0]);
		colorCycle.enabled = false;

		freeText.SetActive (false);
		payText.SetActive (true);
		redeemText.SetActive (false);

		prizeText.gameObject.SetActive (false);
		character.SetActive (false);
		character.transform.localScale = scaleFrom;
		coin.SetActive (false);
		coin.transform.localScale = scaleFrom;
		detonatorPowerup.SetActive (false);
		detonatorPowerup.transform.localScale = scaleFrom;
		// The pending blow trigger is cleared before reset is set, so a stale trigger cannot
		// restart the explosion.
		animator.ResetTrigger ("blow");
		animator.SetTrigger ("reset");
		bomb.gameObject.SetActive (true);
		detonator.gameObject.SetActive (true);
		plunger.gameObject.SetActive (true);
		arms.gameObject.SetActive (true);
	}

	/// <summary>
	/// Works out free or paid mode and the idle visuals from current balances. Update calls it
	/// every frame while no roll is free and no pull is under way (it clears the pull).
	/// </summary>
	private void ResetGatcha()
	{
		dragInputPosition = Vector3.zero;
		currentPrize = GatchaHelper.Prize.None;

		redeemed = false;

		gatchaInProgress = false;

		overlay.SetBool ("fade", false);
		button.enabled = true;
		tweenItem.enabled = true;

		gatchaFruitUI.Show ();

		bool enoughForGatcha;

		// Free mode takes priority; paid mode needs gatchaCost coins, and that result drives the
		// ticking bomb, the detonator animation and the colour cycle.
		if (UserDetails.Instance.HasFulfilledFruitGatchaConditions() || UserDetails.playerdetails.FreeGatchaRolls > 0) {
			freeGatchaAvailable = true;
			enoughForGatcha = true;			
			freeText.SetActive (true);
			payText.SetActive (false);
			redeemText.SetActive (false);
		} else {
			freeGatchaAvailable = false;			
			enoughForGatcha = UserDetails.playerdetails.Currency >= gatchaCost;
			freeText.SetActive (false);
			payText.SetActive (true);
			redeemText.SetActive (false);
		}

		if (enoughForGatcha) {
			detonatorAnimator.Play ();
			colorCycle.enabled = true;
		} else {
			detonatorAnimator.Stop ();
			colorCycle.enabled = false;
		}

		tntAnimator.SetBool ("ticking", enoughForGatcha);
	}

	public void OnGatchaButton()
	{
		// One button serves both phases: before a roll it buys, during one it redeems.
		if (gatchaInProgress)
			OnRedeem ();
		else
			OnPurchase ();
	}

	void OnPurchase()
	{
		bool gatchaRolled = false;

		// Payment order: a claimed free fruit roll, then a stored free roll, then coins; e.g. with
		// one stored roll and enough coins, the stored roll is used and the coins stay.
		if (UserDetails.Instance.ClaimFreeFruitGatcha ()) {
			gatchaRolled = true;
		} else if (UserDetails.playerdetails.FreeGatchaRolls > 0) {
			UserDetails.playerdetails.FreeGatchaRolls--;
			gatchaRolled = true;
		} else if (UserDetails.playerdetails.Currency >= gatchaCost) {			
			gatchaRolled = true;
			UserDetails.Instance.RemoveCoins (gatchaCost);
		}

		if (gatchaRolled) {


			// The button stays off while the roll animates, so a press cannot redeem before a
			// prize is shown; PrizeFinishedShowing turns it back on.
			button.enabled = false;
			tweenItem.enabled = false;

			gatchaFruitUI.Hide ();
			animator.SetTrigger ("blow");
			animator.ResetTrigger ("reset");
			gatchaInProgress = true;
		} else {
			MenuManager.Instance.NotEnoughMoney ();		
		}
	}

	void OnRedeem()
	{
		// Guards against a second press paying out the same prize twice.
		if (redeemed)
			return;

		redeemed = true;

		button.enabled = false;
		tweenItem.enabled = false;

		TweenPrize (currentPrizeGameObject.transform, 0.4f, 0.4f, 1.5f);

		switch (currentPrize.type) {
		case (GatchaHelper.ePrizeType.Character):
			characterToUnlock.Unlocked = true;
			CharacterManager.Instance.CheckAchievements ();
			break;
		case (GatchaHelper.ePrizeType.Coin):
			UserDetails.Instance.AddCoins (currentPrize.amount, false);
			break;
		case (GatchaHelper.ePrizeType.Detonator):
			UserDetails.playerdetails.amountOfDetonators += currentPrize.amount;
			break;		
		}

		UserDetails.Instance.SaveGameProgress ();

		Timer.In (2f, BeginFadeOut);

	}

	void TweenPrize(Transform transform, float timeIn, float timeOut, float scaleTo)
	{		
		// Grows by scaleTo over timeIn, holds for timeIn, then shrinks back over timeOut; with
		// 0.4, 0.4 and 1.5 the prize reaches 1.5 times its scale at 0.4 s, holds to 0.8 s and is
		// back at 1.2 s, and Celebration fires at 0.4 s.
		Vector3 originalScale = transform.localScale;
		Vector3 targetScale = transform.localScale * scaleTo;
		GoTween growTween = new GoTween (transform, timeIn, new GoTweenConfig ().scale (targetScale, false).setEaseType(GoEaseType.SineOut));		
		Timer.In (timeIn, Celebration);
		GoTween shrinkTween = new GoTween (transform, timeOut, new GoTweenConfig ().scale (originalScale, false).setEaseType(GoEaseType.SineIn));
		GoTweenChain chain = new GoTweenChain ();
		chain.append (growTween).appendDelay (timeIn).append (shrinkTween);

		chain.play ();
	}

	void Celebration()
	{
		if (UserDetails.AudioOn)
			source1.PlayOneShot (prizeWinAudioClip);
		fireworkParticles.Play ();
	}


	void BeginFadeOut()
	{
		// The machine is reset behind the fading overlay, and ResetGatcha runs 0.5 s later to end
		// the roll.
		PreGatchaReset ();		
		overlay.SetBool ("fade", true);
		Timer.In (0.5f, ResetGatcha);
	}

	public void Explode()
	{
		if (UserDetails.AudioOn)
			source1.Play ();
		boomParticles.Play ();		
		payText.SetActive (false);
		freeText.SetActive (false);
		redeemText.SetActive (true);
		bomb.gameObject.SetActive (false);
		detonator.gameObject.SetActive (false);
		plunger.gameObject.SetActive (false);
		arms.gameObject.SetActive (false);
		// The second sound plays 0.15 s after the first.
		Timer.In (0.15f, BombOut);
	}

	void BombOut()
	{
		if (UserDetails.AudioOn)
			source2.Play ();
	}

	public void GeneratePrize()
	{		
		currentPrize = gatchaHelper.GetPrize ();

		switch(currentPrize.type)
		{
		case GatchaHelper.ePrizeType.Character:
			ShowCharacterPrize ();
			break;
		case GatchaHelper.ePrizeType.Coin:
			ShowCoinPrize ();
			break;
		case GatchaHelper.ePrizeType.Detonator:
			ShowDetonatorPrize ();
			break;
		}
	}

	void ShowCharacterPrize()
	{
		// Only gatcha-only characters still locked can be won; when none remain the prize becomes
		// 750 coins.
		CharacterManager.Character[] characters = Array.FindAll (CharacterManager.Instance.Characters, c => c.GatchaOnly && c.Unlocked == false);

		if (characters.Length > 0) {
			// The character is only marked unlocked in OnRedeem or on quit, not here.
			characterToUnlock = characters.Random ();

			character.SetActive (true);
			currentPrizeGameObject = character;
			AtlasAnimator anim = character.GetComponentInChildren<AtlasAnimator> ();
			anim.Atlas = characterToUnlock.Atlas;
			anim.Animation = AtlasAnimation.GetAnimation ("HappyFront");

			SetPrizeText (characterToUnlock.Name);

			// The prize grows from scaleFrom to full size in 1 s; its completion re-enables the
			// button for redeeming.
			Go.to (character.transform, 1f, new GoTweenConfig ().scale (Vector3.one, false).setEaseType (GoEaseType.BounceOut).onComplete (PrizeFinishedShowing));
		} else {
			currentPrize = new GatchaHelper.Prize () { type = GatchaHelper.ePrizeType.Coin, amount = 750 };
			ShowCoinPrize ();
		}
	}

	void ShowCoinPrize()
	{
		coin.gameObject.SetActive (true);
		currentPrizeGameObject = coin.gameObject;
		SetPrizeText (currentPrize.amount.ToString ());
		Go.to (coin.gameObject.transform, 1f, new GoTweenConfig ().scale (Vector3.one, false).setEaseType (GoEaseType.BounceOut).onComplete (PrizeFinishedShowing));
	}

	void ShowDetonatorPrize()
	{
		detonatorPowerup.gameObject.SetActive (true);
		currentPrizeGameObject = detonatorPowerup.gameObject;
		SetPrizeText (currentPrize.amount.ToString ());
		Go.to (detonatorPowerup.gameObject.transform, 1f, new GoTweenConfig ().scale (Vector3.one, false).setEaseType (GoEaseType.BounceOut).onComplete (PrizeFinishedShowing));
	}

	void SetPrizeText(string prize)
	{
		prizeText.text = prize;
		prizeText.gameObject.SetActive (true);
	}

	void PrizeFinishedShowing(AbstractGoTween tween)
	{
		button.enabled = true;
		tweenItem.enabled = true;
	}

	void Awake()
	{
		animator = GetComponent<Animator> ();
		gatchaHelper = GetComponent<GatchaHelper> ();
		colorCycle = button.GetComponent<ColourCycle> ();

		tweenItem = button.GetComponent<tk2dUITweenItem> ();

		tntAnimator = bomb.GetComponent<Animator> ();
		detonatorAnimator = detonator.gameObject.GetComponent<tk2dSpriteAnimator> ();

		handleCollider = plunger.GetComponent<Collider> ();

		// The handler is kept so that OnDestroy can remove it.
		MenuManager.OnCoinsBought += coinsBoughtHandler = delegate() {
			if(!gatchaInProgress)
				ResetGatcha();
		};

		scaleFrom = new Vector3 (0.1f, 0.1f, 1f);

		// The machine starts inactive; each later activation runs OnEnable, which fully resets it
		// and shows the banner that AttemptClose hides.
		gameObject.SetActive (false);
	}

	void OnDestroy()
	{
		MenuManager.OnCoinsBought -= coinsBoughtHandler;
	}

	void OnEnable()
	{
		PreGatchaReset ();
		ResetGatcha ();		

		AdsHelper.ShowBanner ();
	}

	void Update()
	{
		if (gatchaInProgress)
			return;

		if (!freeGatchaAvailable && dragInputPosition == Vector3.zero)
			ResetGatcha ();

		// Input is read only when a roll is possible; a drag must start with a press on the
		// plunger's collider.
		if (freeGatchaAvailable || UserDetails.playerdetails.Currency >= gatchaCost)
		{
			if (Input.GetMouseButton(0))
			{
				if (dragInputPosition == Vector3.zero) 
				{
					RaycastHit hit;
					if (handleCollider.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, 1000f)) {
						dragInputPosition = Input.mousePosition;
					}
						
				} else {

					// Screen y grows upward, so a positive diff is a downward drag; at 320 dpi the
					// 0.5 inch threshold is 160 pixels, and when the dpi is unknown 100 is
					// assumed, giving 50.
					float diff = dragInputPosition.y - Input.mousePosition.y;
					float dpi = Screen.dpi > 0 ? Screen.dpi : 100f;
					float threshold = dpi * dragThresholdInInches;

					if (diff > threshold) {
						OnGatchaButton ();
					}
				} 
			} else {
				// Releasing the button ends the drag, so the next press must hit the plunger
				// again.
				dragInputPosition = Vector3.zero;
			}
		}
	}

	void OnApplicationQuit()
	{
		// A rolled but unredeemed prize is granted and saved on quit, so the paid roll is not
		// lost; one not yet drawn is drawn first.
		if (gatchaInProgress && !redeemed) {
			if (currentPrize.type == GatchaHelper.ePrizeType.None)
				GeneratePrize ();
			// Grants the same way as OnRedeem, without the achievement check.
			switch (currentPrize.type) {
			case GatchaHelper.ePrizeType.Character:
				characterToUnlock.Unlocked = true;
				break;
			case GatchaHelper.ePrizeType.Coin:
				UserDetails.Instance.AddCoins (currentPrize.amount, false);
				break;
			case GatchaHelper.ePrizeType.Detonator:
				UserDetails.playerdetails.amountOfDetonators += currentPrize.amount;
				break;
			}

			UserDetails userdetails = UserDetails.Instance;
			if (userdetails != null)
				userdetails.SaveGameProgress ();

			PreGatchaReset ();
			ResetGatcha ();
		}
	}
}
