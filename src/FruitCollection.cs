/*
 * Shows the current level's fruit targets as a row of sprites that slide in and out of view and
 * pop when collected. LevelController events supply the spawned fruit order and the full-set
 * signal, Fruit reports each pickup, and GameManager's round end hides the row. fruitOrder decides
 * how many slots are used and which type each shows, and IsShown gates Show, Hide and the full-set
 * reward. Each move first kills earlier Go tweens on the same transform.
 */
using UnityEngine;
using System;

public class FruitCollection : MonoBehaviour
{
	public const float transitionDuration = 0.4f;
	public const float transitionTimeOffset = 0.125f;
	public const float transitionOffset = -8f;
	public const float scaleDuration = 0.3f;
	public const float scaleDelay = 0.05f;
	public const float scaleSize = 2f;
	public const float successDuration = 0.25f;
	/// <summary>
	/// Stagger between full-set pops: with four slots they start at 0, 0.25, 0.5 and 0.75 seconds.
	/// </summary>
	public const float successTimeOffset = 0.25f;
	public const float successSize = 2f;

	[SerializeField]
	private tk2dSprite[] fruits;
	[SerializeField]
	private AudioClip fruitRewardAudioClip;
	[SerializeField]
	private int coinsToRewardPerFruitOnFullSet = 2;

	/// <summary>
	/// Starts empty, so until fruits are spawned Show moves no slot and the full-set reward has
	/// nothing to pop.
	/// </summary>
	private Fruit.eFruitType[] fruitOrder = new Fruit.eFruitType[0];

	public bool IsShown { get; private set; }

	public void Hide()
	{
		if (!IsShown)
			return;

		IsShown = false;

		for (int i = 0; i < fruits.Length; i++) {
			Transform fruitTransform = fruits [i].transform;
			Vector3 position = fruitTransform.localPosition;
			position.y = transitionOffset;
			// Killing first stops a running slide-in or pop from fighting this tween, and the
			// scale reset undoes any pop left half way.
			Go.killAllTweensWithTarget (fruitTransform);
			fruits [i].transform.localScale = Vector3.one;
			Go.to (fruitTransform, transitionDuration, new GoTweenConfig ().localPosition (position, false).setEaseType (GoEaseType.BackIn));
		}
	}

	public void Show()
	{
		if (IsShown)
			return;

		IsShown = true;

		int fruitsToMove = Mathf.Min (fruitOrder.Length, fruits.Length);
		for (int i = 0; i < fruitsToMove; i++) {
			Transform fruitTransform = fruits [i].transform;
			Vector3 position = fruitTransform.localPosition;
			position.y = 0f;
			fruits [i].transform.localScale = Vector3.one;
			Go.killAllTweensWithTarget (fruitTransform);
			// Slots enter one after another: slot i waits i times 0.125 s, so slot 3 starts at
			// 0.375 s.
			Go.to (fruitTransform, transitionDuration, new GoTweenConfig ().localPosition (position, false).setEaseType (GoEaseType.BackOut).setDelay (i * transitionTimeOffset));
		}
	}

	void OnAllFruitsCollected()
	{
		if (!IsShown)
			return;

		int[] order = new int[Mathf.Min (fruitOrder.Length, fruits.Length)];
		for (int i = 0; i < order.Length; i++)
			order [i] = i;

		// After Shuffle, order[i] is the slot that plays the i-th delayed pop.
		order.Shuffle ();

		if (UserDetails.playerdetails.freeFruitGatchaTime < DateTime.UtcNow && UserDetails.playerdetails.fruitCollected == 8) {		
			MusicManager.Instance.PlayFreeGatcha ();
		} else {
			MusicManager.Instance.PlayUISound (fruitRewardAudioClip);
		}

		for (int i = 0; i < order.Length; i++) {
			Transform fruitTransform = fruits [order [i]].transform;
			Go.to (fruitTransform, successDuration, new GoTweenConfig ().scale (successSize, false).setEaseType (GoEaseType.BackOut).setDelay(i * successTimeOffset).onComplete (
				(AbstractGoTween tween) =>
				{
					// Coins are added when each pop completes, one award per slot; a pop whose
					// tween is killed first adds none.
					UserDetails.Instance.AddCoins (coinsToRewardPerFruitOnFullSet, true);
					Go.to (fruitTransform,successDuration,new GoTweenConfig().scale(1f,false).setEaseType(GoEaseType.BackOut).setDelay(scaleDelay));
				}
			));

		}



	}

	void OnFruitsSpawned(Fruit[] fruitsSpawned)
	{
		fruitOrder = new Fruit.eFruitType[fruitsSpawned.Length];
		for (int i = 0; i < fruitsSpawned.Length; i++) {
			fruitOrder [i] = fruitsSpawned [i].FruitType;
		}

		// Slots from arcadeIndex on get the flag set; e.g. with five fruits and ArcadeFruit 7 the
		// index is 2, so slots 2 to 4 get it.
		int arcadeIndex = UserDetails.ArcadeFruit % fruitOrder.Length;

		for (int i = 0; i < fruits.Length; i++) {

			fruits [i].gameObject.SetActive (i < fruitOrder.Length);
			fruits [i].transform.localScale = Vector3.one;

			if (i < fruitOrder.Length)
				Fruit.SetFruitSprite (fruits [i], fruitOrder [i], i >= arcadeIndex);

		}

		Show ();
	}

	void OnFruitCollected(Fruit fruit)
	{
		// Only the first slot with the picked-up type is updated, because of the break; a later
		// slot of the same type is never reached.
		for (int i = 0, total = Mathf.Min(fruitOrder.Length, fruits.Length); i < total; i++) {
			if (fruitOrder [i] != fruit.FruitType)
				continue;

			Fruit.eFruitType fruitType = fruitOrder [i];
			Transform fruitTransform = fruits [i].transform;

			Fruit.SetFruitSprite (fruits [i], fruitType, false);
			Go.to (fruitTransform, FruitCollection.scaleDuration, new GoTweenConfig ().scale(FruitCollection.scaleSize, false).setEaseType (GoEaseType.BackOut).onComplete (
				(AbstractGoTween tween) => {
					Go.to(fruitTransform, FruitCollection.scaleDuration,new GoTweenConfig().scale(1f, false).setEaseType(GoEaseType.BackOut).setDelay(FruitCollection.scaleDelay));
				}
			));

			break;
		}
	}

	void Awake()
	{
		// Every slot starts inactive at the hidden height, so the first Show slides it up from
		// there.
		for (int i = 0; i < fruits.Length; i++) {						
			Transform fruitTransform = fruits[i].transform;
			Vector3 position = fruitTransform.localPosition;
			position.y = transitionOffset;
			fruitTransform.localPosition = position;
			fruitTransform.gameObject.SetActive (false);
		}

		Fruit.OnFruitCollected += OnFruitCollected;
		LevelController.OnFruitsSpawned += OnFruitsSpawned;
		LevelController.OnAllFruitsCollected += OnAllFruitsCollected;
		GameManager.OnRoundEnd += Hide;
	}

	void OnDestroy()
	{
		for (int i = 0; i < fruits.Length; i++)
			Go.killAllTweensWithTarget (fruits [i].transform);
					
		Fruit.OnFruitCollected -= OnFruitCollected;
		LevelController.OnFruitsSpawned -= OnFruitsSpawned;
		LevelController.OnAllFruitsCollected -= OnAllFruitsCollected;
		GameManager.OnRoundEnd -= Hide;
	}
}
