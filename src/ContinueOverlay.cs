/*
 * Runs the continue prompt shown after the player fails a level, offering a coin payment or a
 * rewarded video before a countdown runs out. Enabling the component through Show sets up the
 * prompt and disabling it through Hide takes it down, so OnEnable and OnDisable do the work. Both
 * continue paths end in Continue, which respawns the level and counts the use. The continuesUsed
 * count indexes the cost arrays and is reset by menu state changes.
 */
using UnityEngine;

public class ContinueOverlay : MonoBehaviour {

	[SerializeField] tk2dTextMesh CountDownDisplay;
	[SerializeField] Collider ContinueCollider;
	[SerializeField] Collider AdCollider;
	[SerializeField] GameManager gameManager;
	[SerializeField] GameObject ContinuePanel;
	[SerializeField] GameObject AdvertPanel;
	[SerializeField] GameObject CoinPanel;
	[SerializeField] tk2dTextMesh ButtonText;

	/// <summary>
	/// Indexed by continuesUsed, so the array length is the number of continues allowed per run;
	/// e.g. with {10, 20} the first continue costs 10, the second 20, and a third is not offered.
	/// </summary>
	[SerializeField] int[] ContinueCosts;
	[SerializeField] int[] ArcadeContinueCosts;

	public bool IsShown { get; private set; }
	int continuesUsed = 0;

	[SerializeField] float CountdownDuration = 5;
	float CountdownTimer;

	public void Hide() {
		if(!IsShown)
			return;

		IsShown = false;
		this.enabled = false;
	}

	public void Show() {
		if(IsShown)
			return;

		IsShown = true;
		this.enabled = true;
	}

	public void ShowAdvert() {
		AdsHelper.ShowVideo();
	}

	public void PayCoins() {
		// Same limit check as OnEnable, repeated so a press cannot read past the end of the cost
		// array.
		bool showContinueOption = UserDetails.ARCADEMODE ? continuesUsed < ArcadeContinueCosts.Length : continuesUsed < ContinueCosts.Length;
		if(!showContinueOption)
			return;

		int continueCost = UserDetails.ARCADEMODE ? ArcadeContinueCosts[continuesUsed] : ContinueCosts[continuesUsed];
		// The cost must be strictly below the balance; with 20 coins a continue costing 20 is
		// refused.
		if(continueCost < UserDetails.playerdetails.Currency) {
			UserDetails.Instance.RemoveCoins(continueCost);
			Continue();
		}
	}

	void Continue() {
		// Incremented before the analytics events, so ContinuesUsed reports the total including
		// this continue.
		continuesUsed++;

		GameManager.Instance.sessionStats.ContinueTaken = true;

		MenuManager.Instance.MenuState = MenuManager.State.InGame_Active;

		gameManager.levelController.RespawnEnemies();
		gameManager.levelController.SpawnPlayer();
		gameManager.levelController.ClearPowerups();
		gameManager.levelController.SpawnPowerups();

		gameManager.levelTimer.OnPlayerRevives();

		AnalyticsHelper.Instance.Event("Continue_Advert", null);

		AnalyticsHelper.EventData eventData = new AnalyticsHelper.EventData();
		// CurrentLevel is reported one-based here and in the per-level event name below.
		eventData.Add("Level", gameManager.CurrentLevel + 1);
		eventData.Add("ContinuesUsed", continuesUsed);
		AnalyticsHelper.Instance.Event("Continue_Level", eventData);

		eventData = new AnalyticsHelper.EventData();
		eventData.Add("ContinuesUsed", continuesUsed);
		AnalyticsHelper.Instance.Event("Continue_Level_" + (gameManager.CurrentLevel + 1), eventData);
	}

	void OnMenuStateChanged(MenuManager.State state) {
		switch(state) {
			case MenuManager.State.Menu_Main:
			case MenuManager.State.Overworld:
			case MenuManager.State.LevelComplete:
				// Leaving the level this way resets the count, so each new attempt starts from the
				// first cost.
				continuesUsed = 0;
				break;
		}

		if(state != MenuManager.State.InGame_Continue)
			Hide();
	}

	void OnVideoComplete(bool success) {
		// The ad event is shared with DeathOverlay, which checks for LevelComplete instead, so
		// this state check keeps a rewarded video from reviving the player on the wrong screen.
		if(MenuManager.Instance.MenuState == MenuManager.State.InGame_Continue && success)
			Continue();
	}



    #region MonoBehaviour

	void Awake() {
		// Static events are unsubscribed in OnDestroy so they do not call back into a destroyed
		// object.
		MenuManager.OnMenuStateChanged += OnMenuStateChanged;
		AdsHelper.OnVideoComplete += OnVideoComplete;
	}

	void OnDestroy() {
		MenuManager.OnMenuStateChanged -= OnMenuStateChanged;
		AdsHelper.OnVideoComplete -= OnVideoComplete;
	}

	void Update() {
		// The countdown freezes while a video plays.
		if(AdsHelper.IsAdShown)
			return;

		// Unscaled time keeps the countdown running while game time is paused. The display is
		// clamped to 0, and failure starts only once the timer drops below -0.5; with a 5 second
		// duration and no taps it shows 5 down to 1, then 0 for half a second.
		if(CountdownTimer > -0.5f) {
			CountdownTimer -= Time.unscaledDeltaTime;
			if(Input.touchCount > 0) {
				// Each new touch or mouse press takes a further second off, so tapping hurries the
				// countdown. Mouse buttons are only checked when no touches are present.
				for(int i = 0; i < Input.touches.Length; i++) {
					if(Input.touches[i].phase == TouchPhase.Began) {
						CountdownTimer -= 1;
					}
				}
			}
			else if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
				CountdownTimer -= 1;
			}
			CountDownDisplay.text = Mathf.Max(0, Mathf.CeilToInt(CountdownTimer)).ToString();
		}
		else {
			gameManager.StartFailure();
			CountDownDisplay.gameObject.SetActive(false);
		}
	}

	void OnDisable() {
		ContinueCollider.enabled = false;
		AdCollider.enabled = false;

		// Colliders are always turned off, but the slide-out tweens are skipped when the object is
		// inactive in the hierarchy.
		if(!this.gameObject.activeInHierarchy)
			return;

		// Stops the endless TweenUp and TweenDown pulse.
		Go.killAllTweensWithTarget(CountDownDisplay.transform);

		const float tweenDuration = 0.35f;

		Go.to(ContinuePanel.transform, tweenDuration, new GoTweenConfig()
			.position(new Vector3(28, ContinuePanel.transform.position.y, ContinuePanel.transform.position.z))
			.setEaseType(GoEaseType.BackOut)
		);

		// Only panels that were slid in from -28 are past -25, so offers that were never shown are
		// not animated out.
		if(CoinPanel.transform.position.x > -25) {
			Go.to(CoinPanel.transform, 0.45f, new GoTweenConfig()
				.position(new Vector3(28, CoinPanel.transform.position.y, CoinPanel.transform.position.z))
				.setEaseType(GoEaseType.BackOut)
			);
		}

		if(AdvertPanel.transform.position.x > -25) {
			Go.to(AdvertPanel.transform, 0.55f, new GoTweenConfig()
				.position(new Vector3(28, AdvertPanel.transform.position.y, AdvertPanel.transform.position.z))
				.setEaseType(GoEaseType.BackOut)
			);
		}
	}

	void OnEnable() {
		bool showContinueOption = UserDetails.ARCADEMODE ? continuesUsed < ArcadeContinueCosts.Length : continuesUsed < ContinueCosts.Length;
		int ContinueCost = !showContinueOption ? -1 : UserDetails.ARCADEMODE ? ArcadeContinueCosts[continuesUsed] : ContinueCosts[continuesUsed];
		// Coin continue needs a remaining slot and a cost strictly below the balance. If neither
		// coins nor a video can pay, failure starts at once without setting up the prompt.
		bool CoinContinue = showContinueOption && ContinueCost < UserDetails.playerdetails.Currency;
		bool AdContinue = AdsHelper.IsVideoAvailable();

		if(!showContinueOption || (!CoinContinue && !AdContinue)) {
			GameManager.Instance.StartFailure();
			return;
		}

		UserDetails.PlayerMoved = false;

		gameManager.levelTimer.Stablise();

		ContinueCollider.enabled = true;
		AdCollider.enabled = true;

		CountDownDisplay.gameObject.SetActive(true);

		CountdownTimer = CountdownDuration;

		// Because of the early return above, ContinueCost here is always a real array entry and
		// never the -1 placeholder.
		ButtonText.text = ContinueCost.ToString();

		// All three panels are moved to x = -28 first. Only the continue panel and the options
		// that are actually available then slide to 0, and OnDisable relies on this.
		ContinuePanel.transform.position = new Vector3(-28, ContinuePanel.transform.position.y, ContinuePanel.transform.position.z);
		AdvertPanel.transform.position = new Vector3(-28, AdvertPanel.transform.position.y, AdvertPanel.transform.position.z);
		CoinPanel.transform.position = new Vector3(-28, CoinPanel.transform.position.y, CoinPanel.transform.position.z);

		Go.to(ContinuePanel.transform, 0.4f, new GoTweenConfig()
			.position(new Vector3(0, ContinuePanel.transform.position.y, ContinuePanel.transform.position.z))
			.setEaseType(GoEaseType.BackOut)
		);

		if(CoinContinue) {
			Go.to(CoinPanel.transform, 0.5f, new GoTweenConfig()
				.position(new Vector3(0, CoinPanel.transform.position.y, CoinPanel.transform.position.z))
				.setEaseType(GoEaseType.BackOut)
			);
		}

		if(AdContinue) {
			Go.to(AdvertPanel.transform, 0.6f, new GoTweenConfig()
				.position(new Vector3(0, AdvertPanel.transform.position.y, AdvertPanel.transform.position.z))
				.setEaseType(GoEaseType.BackOut)
			);
		}

		// Starts the countdown pulse. TweenDown and TweenUp each start the other when they finish,
		// scaling the number between 0.8 and 1.25 every half second until the tweens are killed in
		// OnDisable.
		TweenDown(null);
	}

	void TweenUp(AbstractGoTween tween) {
		Go.to(CountDownDisplay.transform, 0.5f, new GoTweenConfig()
			.scale(1.25f)
			.setEaseType(GoEaseType.Linear)
			.onComplete(TweenDown)
		);
	}

	void TweenDown(AbstractGoTween tween) {
		Go.to(CountDownDisplay.transform, 0.5f, new GoTweenConfig()
			.scale(0.8f)
			.setEaseType(GoEaseType.Linear)
			.onComplete(TweenUp)
		);
	}
	#endregion
}
