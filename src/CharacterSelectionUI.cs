/*
 * Drives a horizontal, swipeable character carousel: on enable it builds one slot per character,
 * plus a leading Random slot and a trailing Coming Soon slot, spaced evenly along x under this
 * transform. Each frame UpdateScroll turns mouse or touch drags into a scroll offset with fling,
 * friction, edge bounce and snapping, and eases this transform toward it. UpdateSelection then
 * takes the slot nearest the transform's actual position and refreshes the name, bonus, price and
 * button states. The Play and Buy handlers act on that same nearest slot. OpenAtSpecificCharacter
 * must be called before the object is enabled for its arguments to shape the opening position.
 */
using System.Collections;
using UnityEngine;

public class CharacterSelectionUI : MonoBehaviour
{
	/// <summary>
	/// How far, in local units, the strip may go past either end before it is clamped; overscroll
	/// is measured against this to damp velocity.
	/// </summary>
	public const float scrollBounce = 3f;

	[SerializeField]
	private float spacing;
	[SerializeField]
	private float scrollHeightPercent;
	[SerializeField]
	private float scrollSpeed;
	[SerializeField]
	private float scrollFriction;

	[Header("UI"), SerializeField]
	private tk2dCamera uiCamera;
	[SerializeField]
	private tk2dTextMesh nameText;
	[SerializeField]
	private tk2dTextMesh bonusText;
	[SerializeField]
	private tk2dTextMesh priceText;
	[SerializeField]
	private tk2dTextMesh unlockText;
	[SerializeField]
	private GameObject playButton;
	[SerializeField]
	private GameObject buyButton;
	[SerializeField]
	private ColourCycle buyColourCycle;
	[SerializeField]
	private GameObject disabledButton;
	[SerializeField]
	private GameObject starIcon;
	[SerializeField]
	private GameObject coinIcon;

	[Header("Audio"), SerializeField]
	private AudioSource audioScrollSource;
	[SerializeField]
	private AudioClip audioError;
	[SerializeField]
	private AudioClip audioScroll;
	[SerializeField]
	private AudioClip audioUnlock;
	[SerializeField]
	private AudioClip audioUnlockFireworks;

	[Header("Prefabs"), SerializeField]
	private CharacterSelectionCharacter characterPrefab;
	[SerializeField]
	private ParticleSystem unlockParticles;

	/// <summary>
	/// Slot 0 is Random, the last slot is Coming Soon, and each slot i between them shows
	/// characters[i - 1]; rebuilt on every enable and destroyed on disable.
	/// </summary>
	private CharacterSelectionCharacter[] instances;

	/// <summary>
	/// Screen x of the pointer on the previous frame of a drag, in pixels.
	/// </summary>
	private float inputPosition;
	/// <summary>
	/// Whether the current press began inside the vertical scroll band; set back to true on any
	/// frame with no button activity.
	/// </summary>
	private bool scrollInputEnabled;
	/// <summary>
	/// Target offset of the strip in local units: 0 centres slot 0 and (count - 1) * spacing
	/// centres the last slot; the transform eases toward minus this on x.
	/// </summary>
	private float scroll;
	private float scrollVelocity;
	private bool canUnlockForStars;
	private bool _cameFromOverworld;
	/// <summary>
	/// Character to centre on at the next enable; stays set until OpenAtSpecificCharacter is called
	/// again.
	/// </summary>
	private CharacterManager.Character openAtSelectedCharacter;

	/// <summary>
	/// In arcade mode this returns straight to arcade play; otherwise it steps the menu back and,
	/// if the screen was opened from the overworld, refreshes the overworld afterwards.
	/// </summary>
	public void BackButton()
	{
		MenuManager menuManager = MenuManager.Instance;
		if (menuManager == null)
		{
			return;
		}
		if (UserDetails.ARCADEMODE)
		{
			GameManager.Instance.PlayArcade();
		}
		else
		{
			menuManager.BackButtonPressed();
			if (_cameFromOverworld)
			{
				var overworld = GameManager.Instance.ReturnOverworld();
				overworld.Refresh();
			}
		}
	}

	public void BuyButton()
	{
		// Nearest slot to the strip's current position: with spacing 4 and local x of -5.5, (5.5 +
		// 2) / 4 = 1.875 floors to slot 1; clamping keeps overscroll on the first or last slot.
		int index = Mathf.FloorToInt(Mathf.Clamp((-transform.localPosition.x + spacing * 0.5f) / spacing, 0, instances.Length - 1));
		CharacterSelectionCharacter selectedCharacter = instances[index];
		CharacterManager.Character character = selectedCharacter.Character;

		// Locked gatcha-only and daily-reward-only characters are not bought here; the button
		// opens the screen that grants them instead.
		if (character.GatchaOnly && !character.Unlocked)
		{
			MenuManager.Instance.OpenGatchaInCharacterSelect();
			MusicManager.Instance.PlayUISound(MusicManager.eUISound.Positive);
		}
		else if (character.DailyRewardOnly && !character.Unlocked)
		{
			MenuManager.Instance.DailyRewardsOpen();
			MusicManager.Instance.PlayUISound(MusicManager.eUISound.Positive);
		}
		else
		{
			CharacterManager characterManager = CharacterManager.Instance;
			// Error sound when the character is already unlocked, when player details or the
			// manager are missing, or when coins or total stars, whichever the price uses, fall
			// below the price.
			if (character == null || character.Unlocked || UserDetails.playerdetails == null || characterManager == null || (UserDetails.playerdetails.Currency < character.Price && !character.PriceIsStars) || (UserDetails.playerdetails.totalStars < character.Price && character.PriceIsStars))
			{
				MusicManager.Instance.PlayUISound(audioError);
			}
			else
			{
				character.Unlocked = true;
				// Only coin prices are spent; a star price just needs the player's total stars to
				// reach it.
				if (!character.PriceIsStars)
				{
					UserDetails.Instance.RemoveCoins(character.Price);
				}
				characterManager.SelectCharacter(character);
				characterManager.SaveCharacters();
				characterManager.CheckAchievements();
				// The buttons are swapped here because UpdateSelection returns early while the
				// same slot stays selected and would not refresh them.
				playButton.SetActive(true);
				buyButton.SetActive(false);
				StartCoroutine(UnlockCeremony(selectedCharacter));
			}
		}
	}

	/// <summary>
	/// Commits the slot under the strip as the player's character, then leaves the screen: to
	/// arcade play in arcade mode, to the main menu when not opened from the overworld, or into a
	/// game after a 0.1 s control delay with an overworld refresh.
	/// </summary>
	public void PlayButton()
	{
		CharacterManager characterManager = CharacterManager.Instance;
		if (characterManager != null)
		{
			int index = Mathf.FloorToInt(Mathf.Clamp((-transform.localPosition.x + spacing * 0.5f) / spacing, 0, instances.Length - 1));
			CharacterSelectionCharacter selectedCharacter = instances[index];
			if (selectedCharacter.IsRandom)
			{
				characterManager.SelectRandom();
				AnalyticsHelper.Instance.Event("Selected_Character_Random", null);
			}
			else if (!selectedCharacter.IsComingSoon)
			{
				// Reached only for character slots; the Random slot is handled above, and the
				// Coming Soon slot selects nothing yet still goes on to the navigation below.
				characterManager.SelectCharacter(selectedCharacter.Character);
				AnalyticsHelper.Instance.Event("Selected_Character_" + selectedCharacter.Character.CharacterID, new AnalyticsHelper.EventData
				{
					{ "Name", selectedCharacter.Character.Name }
				});
			}
		}
		MenuManager menuManager = MenuManager.Instance;
		if (menuManager == null)
		{
			return;
		}
		if (UserDetails.ARCADEMODE)
		{
			GameManager.Instance.PlayArcade();
		}
		else if (!_cameFromOverworld)
		{
			menuManager.MenuButtonPressed();
		}
		else
		{
			menuManager.PlayGameWithControlDelay(0.1f);
			var overworld = GameManager.Instance.ReturnOverworld();
			overworld.Refresh();
		}
	}

	public void ReturnHome()
	{
		MenuManager.Instance.MenuState = MenuManager.State.Menu_Main;
	}

	/// <summary>
	/// Runs only while the character selection state is showing and no popup or gatcha panel is
	/// open, so input aimed at those does not move the strip.
	/// </summary>
	private void UpdateScroll()
	{
		if (MenuManager.Instance.MenuState != MenuManager.State.Menu_CharacterSelection)
		{
			return;
		}
		if (MenuManager.Instance.PopUpActivated || MenuManager.Instance.GatchaOpen())
		{
			return;
		}
		// Stays true on press, hold and release frames; only a frame with no button activity
		// clears it and lets snapping start.
		bool inputting = true;
		if (Input.GetMouseButtonDown(0))
		{
			float inputPosY = Input.mousePosition.y;
			float screenMiddle = Screen.height * 0.5f;
			// Half-height of the band in which a press can start a drag: on a 1000 px screen with
			// scrollHeightPercent 0.4 the band runs from 400 to 600 px.
			float triggerRange = Screen.height * scrollHeightPercent * 0.5f;
			scrollInputEnabled = inputPosY >= screenMiddle - triggerRange && inputPosY <= screenMiddle + triggerRange;
			if (scrollInputEnabled)
			{
				inputPosition = Input.mousePosition.x;
				// A new press cancels any fling left from the previous release.
				scrollVelocity = 0f;
			}
		}
		else if (Input.GetMouseButton(0))
		{
			if (scrollInputEnabled)
			{
				float prevInputPos = inputPosition;
				float currInputPos = Input.mousePosition.x;
				float deltaPos = prevInputPos - currInputPos;
				// Dragging left gives a positive delta and scrolls toward later slots; pixels are
				// scaled by the camera's visible width so the strip follows the pointer.
				scroll += deltaPos / Screen.width * uiCamera.ScreenExtents.width;
				inputPosition = currInputPos;
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
			if (scrollInputEnabled)
			{
				float prevInputPos = inputPosition;
				float currInputPos = Input.mousePosition.x;
				float deltaPos = prevInputPos - currInputPos;
				// Screen.dpi is 0 when the platform cannot report it, so 100 is assumed to avoid
				// dividing by zero.
				float dpi = Screen.dpi > 0f ? Screen.dpi : 100f;
				// Fling speed per frame from the last frame's pixel movement, normalised by screen
				// width and dpi, divided by frame time and scaled by scrollSpeed.
				scrollVelocity = deltaPos / Screen.width / dpi * scrollSpeed / Time.unscaledDeltaTime;
			}
		}
		else
		{
			inputting = false;
			// Re-arms drag starts for the next press.
			scrollInputEnabled = true;
		}

		int instCount = instances == null ? 0 : instances.Length;
		// Scroll value that centres the last slot.
		float maxScroll = (instCount - 1) * spacing;

		scrollVelocity *= scrollFriction;

		if (scroll < 0)
		{
			// Past either end, velocity is damped by the overscroll as a fraction of scrollBounce:
			// 1.5 units over halves it, 3 units over stops it.
			scrollVelocity = Mathf.Lerp(scrollVelocity, 0, scroll / -scrollBounce);
		}
		else if (scroll > maxScroll)
		{
			scrollVelocity = Mathf.Lerp(scrollVelocity, 0, (scroll - maxScroll) / scrollBounce);
		}

		// Tiny leftover speeds are zeroed so the snap below can begin.
		if (Mathf.Abs(scrollVelocity) < 0.01f)
		{
			scrollVelocity = 0f;
		}

		scroll += scrollVelocity;
		scroll = Mathf.Clamp(scroll, -scrollBounce, maxScroll + scrollBounce);

		// Once released and stopped, scroll eases back inside the ends or onto the nearest slot;
		// Time.unscaledDeltaTime / 0.1 gives t of about 0.17 at 60 fps, and the motion ignores
		// Time.timeScale.
		if (!inputting && scrollVelocity == 0)
		{
			if (scroll < 0)
			{
				scroll = Mathf.Lerp(scroll, 0, Time.unscaledDeltaTime / 0.1f);
			}
			else if (scroll > maxScroll)
			{
				scroll = Mathf.Lerp(scroll, maxScroll, Time.unscaledDeltaTime / 0.1f);
			}
			else
			{
				// Same nearest-slot rounding as elsewhere, but applied to scroll rather than to
				// the transform.
				int idx = Mathf.FloorToInt(Mathf.Clamp((scroll + spacing * 0.5f) / spacing, 0, instCount - 1));
				scroll = Mathf.Lerp(scroll, idx * spacing, Time.unscaledDeltaTime / 0.1f);
			}
		}

		// The transform trails scroll, so selection code that reads the transform lags slightly
		// behind the drag.
		transform.localPosition = Vector3.Lerp(transform.localPosition, Vector3.left * scroll, Time.unscaledDeltaTime / 0.1f);
	}

	/// <summary>
	/// Without force this does nothing while the slot under the transform is already flagged
	/// selected, so texts and buttons are rewritten only when the slot changes or when forced.
	/// </summary>
	private void UpdateSelection(bool force = false)
	{
		int index = Mathf.FloorToInt(Mathf.Clamp((-transform.localPosition.x + spacing * 0.5f) / spacing, 0, instances.Length - 1));
		if (instances[index].IsSelected && !force)
		{
			return;
		}
		// Clears every selected flag, because OnEnable can leave several set; the scroll tick
		// plays for each cleared slot other than the new one, and only with audio on.
		for (int counter = 0; counter < instances.Length; counter++)
		{
			if (instances[counter].IsSelected)
			{
				instances[counter].IsSelected = false;
				instances[counter].UpdateSprite();
				if (counter != index && UserDetails.AudioOn)
				{
					audioScrollSource.PlayOneShot(audioScroll);
				}
			}
		}
		CharacterSelectionCharacter instance = instances[index];
		instance.IsSelected = true;
		// Coming Soon shows only a disabled button; Random can be played but not bought.
		if (instance.IsComingSoon)
		{
			nameText.text = "Coming Soon";
			bonusText.text = string.Empty;

			playButton.SetActive(false);
			buyButton.SetActive(false);
			disabledButton.SetActive(true);
		}
		else if (instance.IsRandom)
		{
			nameText.text = "Random";
			bonusText.text = string.Empty;

			playButton.SetActive(true);
			buyButton.SetActive(false);
			disabledButton.SetActive(false);
		}
		else
		{
			// Set name and bonus text.
			nameText.text = instance.Character.Name;
			switch (instance.Character.Bonus)
			{
				case CharacterManager.CharacterBonus.DoubleCoins:
					bonusText.text = "x2 Coin Bonus";
					break;
				case CharacterManager.CharacterBonus.DoubleScore:
					bonusText.text = "x2 Points Bonus";
					break;
				case CharacterManager.CharacterBonus.MoreCoins:
					bonusText.text = "More Coins Bonus";
					break;
				case CharacterManager.CharacterBonus.RageOnly:
					bonusText.text = "Destruction Bonus";
					break;
				case CharacterManager.CharacterBonus.SpeedOnly:
					bonusText.text = "Overcharged Bonus";
					break;
				case CharacterManager.CharacterBonus.SlowMo:
					bonusText.text = "Slow-Mo Bonus";
					break;
				case CharacterManager.CharacterBonus.SpeedUp:
					bonusText.text = "Speed-Up Bonus";
					break;
				default:
					bonusText.text = string.Empty;
					break;
			}
			// Resets the bonus text to its first cycle colour so each newly selected character
			// starts from the same colour.
			ColourCycle bonusCol = bonusText.GetComponent<ColourCycle>();
			if(bonusCol)
			{
				bonusCol.SetColourManually(bonusCol.ColourstoCycle[0]);
			}
			priceText.text = instance.Character.Price.ToString();

			playButton.SetActive(instance.Character.Unlocked);
			buyButton.SetActive(!instance.Character.Unlocked);
			// Label for a locked character, checked in order: enough stars for a star price shows
			// UNLOCK!, else gatcha-only shows WIN!, else daily-reward-only shows EARN!, else the
			// price with a coin or star icon.
			if (buyButton.activeSelf)
			{
				if (instance.Character.PriceIsStars && UserDetails.playerdetails.totalStars >= instance.Character.Price)
				{
					unlockText.text = "UNLOCK!";
					canUnlockForStars = true;
					unlockText.gameObject.SetActive(true);
					priceText.gameObject.SetActive(false);
					starIcon.gameObject.SetActive(false);
					coinIcon.gameObject.SetActive(false);
					buyColourCycle.enabled = true;
				}
				else if (instance.Character.GatchaOnly)
				{
					unlockText.text = "WIN!";
					canUnlockForStars = false;
					unlockText.gameObject.SetActive(true);
					priceText.gameObject.SetActive(false);
					starIcon.gameObject.SetActive(false);
					coinIcon.gameObject.SetActive(false);
					buyColourCycle.enabled = true;
				}
				else if (instance.Character.DailyRewardOnly)
				{
					unlockText.text = "EARN!";
					canUnlockForStars = false;
					unlockText.gameObject.SetActive(true);
					priceText.gameObject.SetActive(false);
					starIcon.gameObject.SetActive(false);
					coinIcon.gameObject.SetActive(false);
					buyColourCycle.enabled = true;
				}
				else
				{
					// The price view turns the buy colour cycle off and forces it white so it does
					// not stay on whatever colour it had reached.
					buyColourCycle.SetColourManually(Color.white);
					buyColourCycle.enabled = false;
					canUnlockForStars = false;

					priceText.gameObject.SetActive(true);
					unlockText.gameObject.SetActive(false);
					coinIcon.SetActive(!instance.Character.PriceIsStars);
					starIcon.SetActive(instance.Character.PriceIsStars);
				}
			}

			disabledButton.SetActive(false);
		}
	}

	/// <summary>
	/// Plays the unlock effects on real-time waits, 0.25 s and then a further 0.75 s, so timing
	/// ignores Time.timeScale; the slot sprite is refreshed only after the full second, then two
	/// purchase events are logged.
	/// </summary>
	private IEnumerator UnlockCeremony(CharacterSelectionCharacter character)
	{
		Instantiate(unlockParticles);
		MusicManager.Instance.PlayUISound(audioUnlock);
		yield return new WaitForSecondsRealtime(0.25f);
		MusicManager.Instance.PlayUISound(audioUnlockFireworks);
		yield return new WaitForSecondsRealtime(0.75f);
		character.UpdateSprite();
		AnalyticsHelper.Instance.Event("Purchased_Character", new AnalyticsHelper.EventData
		{
			{ "ID", character.Character.CharacterID },
			{ "Name", character.Character.Name }
		});
		AnalyticsHelper.Instance.Event("Purchased_Character_" + character.Character.CharacterID, new AnalyticsHelper.EventData
		{
			{ "Name", character.Character.Name }
		});
	}

	/// <summary>
	/// Only stores its arguments; they are read by the next OnEnable and by the Back and Play
	/// handlers, so call it before enabling the screen.
	/// </summary>
	public void OpenAtSpecificCharacter(bool cameFromOverworld, CharacterManager.Character character = null)
	{
		_cameFromOverworld = cameFromOverworld;
		openAtSelectedCharacter = character;
	}

	/// <summary>
	/// Destroys the built slots so the next enable rebuilds them from the current character list
	/// and unlock states.
	/// </summary>
	private void OnDisable()
	{
		if (instances != null)
		{
			foreach (CharacterSelectionCharacter instance in instances)
			{
				if (instance != null)
				{
					Destroy(instance.gameObject);
				}
			}
			instances = null;
		}
	}

	private void OnEnable()
	{
		CharacterManager characterManager = CharacterManager.Instance;
		CharacterManager.Character[] characters = characterManager.Characters;
		instances = new CharacterSelectionCharacter[characters.Length + 2];
		// The template is hidden while cloning so each clone starts inactive and is configured
		// before it is shown; the template is shown again after the loop.
		characterPrefab.gameObject.SetActive(false);
		for (int counter = 0; counter < instances.Length; counter++)
		{
			var instance = Instantiate(characterPrefab, transform, false);
			// Slot i sits at i * spacing, which is why a scroll of i * spacing centres it.
			instance.transform.localPosition = Vector3.right * counter * spacing;

			instances[counter] = instance;
			if (counter == 0)
			{
				instance.IsRandom = true;
			}
			else if (counter == instances.Length - 1)
			{
				instance.IsComingSoon = true;
			}
			else
			{
				instance.Character = characters[counter - 1];
				// Opening position, per slot: the requested character, else a locked star-priced
				// character the player can already afford, else the current character when none
				// was requested. Each match overwrites scroll, so the last matching slot wins;
				// with no match scroll keeps its previous value.
				if (openAtSelectedCharacter != null && instance.Character == openAtSelectedCharacter)
				{
					instance.IsSelected = true;
					scroll = counter * spacing;
					transform.localPosition = Vector3.left * scroll;
				}
				else if (UserDetails.playerdetails.totalStars >= instance.Character.Price && instance.Character.PriceIsStars && !instance.Character.Unlocked)
				{
					instance.IsSelected = true;
					scroll = counter * spacing;
					transform.localPosition = Vector3.left * scroll;
				}
				else if (instance.Character == characterManager.CurrentCharacter && openAtSelectedCharacter == null)
				{
					instance.IsSelected = true;
					scroll = counter * spacing;
					transform.localPosition = Vector3.left * scroll;
				}
			}
			instance.UpdateSprite();
			instance.gameObject.SetActive(true);
		}
		characterPrefab.gameObject.SetActive(true);
		// Forced so the texts and buttons are filled even though a slot is already flagged, and so
		// flags left by earlier matches are cleared.
		UpdateSelection(true);
	}

	/// <summary>
	/// Scroll runs first so selection reads this frame's transform position.
	/// </summary>
	private void Update()
	{
		UpdateScroll();
		UpdateSelection();
	}
}
