/*
 * Shows a row of letter slots for the word to collect in a level, driven by static events it
 * subscribes to in Awake. When letters spawn, it fills the slots with underscores and slides them
 * in. Each collected letter rewrites the slots from the session's collected word and pops them in
 * size. Collecting all letters plays two shuffled pop passes with colour cycling and then restores
 * scale and white; level despawn or round end slides the row out.
 */
using UnityEngine;

public class WordCollectionUI : MonoBehaviour
{
	public bool IsShown
	{
		get;
		private set;
	}

	public const float transitionDuration = 0.4f;
	public const float transitionTimeOffset = 0.125f;
	public const float transitionOffset = 35;
	public const float scaleDuration = 0.3f;
	public const float scaleDelay = 0.05f;
	public const float scaleSize = 2;
	public const float successDuration = 0.25f;
	public const float successTimeOffset = 0.25f;
	public const float successSize = 2;
	public const float normalSize = 1.5f;

	[SerializeField]
	private GameManager gameManager;
	[SerializeField]
	private float spacing;
	[SerializeField]
	private tk2dTextMesh[] letters;
	[SerializeField]
	private AudioClip letterRewardAudioClip;

	[SerializeField]
	private string[] letterMeshes;
	/// <summary>
	/// Characters of the letters spawned for the current level; its length sets how many slots are
	/// used. It stays null until the first OnLettersSpawned.
	/// </summary>
	private Letter.eCharacter[] letterOrder;

	public void Hide()
	{
		if (!IsShown)
		{
			return;
		}

		IsShown = false;

		for (int i = 0; i < letters.Length; i++)
		{
			Transform letter = letters[i].transform;
			Vector3 pos = letter.localPosition;
			// Slides every slot to the right. Delays are counted from letterOrder, so with 4
			// letters slot 3 starts at once and slot 0 after 0.375 s.
			pos.x = transitionOffset;

			// Killing running tweens stops a half-finished Show from fighting this one.
			Go.killAllTweensWithTarget(letter);

			Go.to(letter, transitionDuration, new GoTweenConfig()
				.localPosition(pos, false)
				.setEaseType(GoEaseType.QuadOut)
				.setDelay((letterOrder.Length - i - 1) * transitionTimeOffset));
		}
	}

	public void Show()
	{
		if (IsShown)
		{
			return;
		}

		IsShown = true;

		for (int i = 0, c = Mathf.Min(letterOrder.Length, letters.Length); i < c; i++)
		{
			Transform letter = letters[i].transform;
			Vector3 pos = letter.localPosition;
			pos.x = -transitionOffset;
			letter.localPosition = pos;

			// Centres the row on x = 0. With 3 slots and spacing 10 the targets are -10, 0 and 10,
			// and the last slot starts moving first.
			pos.x = -(c - 1) / 2f * spacing + spacing * i;

			Go.killAllTweensWithTarget(letter);

			Go.to(letter, transitionDuration, new GoTweenConfig()
				.localPosition(pos, false)
				.setEaseType(GoEaseType.QuadOut)
				.setDelay((c - i - 1) * transitionTimeOffset));


		}
	}

	private void SetLetterMesh(tk2dTextMesh textMesh, char character)
	{
		textMesh.text = character.ToString();
	}

	void OnAllLettersCollected()
	{
		if (IsShown == false)
		{
			return;
		}

		// Only slots that hold a spawned letter are animated, in shuffled order.
		int[] indices = new int[Mathf.Min(letterOrder.Length, letters.Length)];
		for(int i = 0; i < indices.Length; i++)
		{
			indices[i] = i;
		}

		indices.Shuffle();

		if (UserDetails.AudioOn && letterRewardAudioClip)
		{
            AudioSource.PlayClipAtPoint(letterRewardAudioClip, Vector3.zero);
		}

		for (int i = 0; i < indices.Length; i++)
		{
			// Turn on Colour Swapper
			letters[indices[i]].GetComponent<ColourCycle>().enabled = true;

			Transform letter = letters[indices[i]].transform;
			// Pops are staggered by one successDuration, so each starts as the previous scale-up
			// ends, then eases back to normalSize.
			Go.to(letter, successDuration,
				new GoTweenConfig()
						.scale(successSize, false)
						.setEaseType(GoEaseType.BackOut)
						.setDelay(i * successDuration)
						.onComplete((tween) =>
							{
								Go.to(letter, successDuration,
								new GoTweenConfig()
									.scale(normalSize, false)
									.setEaseType(GoEaseType.BackOut)
									.setDelay(scaleDelay)
								);
							}
						)
			);
		}

		// Waits until every staggered pop has started, 1.25 s for 5 letters, before the second
		// pass; StopAnimation follows after the same wait.
		Timer.In(successDuration * indices.Length, AnimateAgain);
	}

	public void AnimateAgain()
	{
		int[] indices = new int[Mathf.Min(letterOrder.Length, letters.Length)];
		for (int i = 0; i < indices.Length; i++)
		{
			indices[i] = i;
		}

		indices.Shuffle();

		for (int i = 0; i < indices.Length; i++)
		{
			Transform letter = letters[indices[i]].transform;
			Go.to(letter, successDuration,
				new GoTweenConfig()
						.scale(successSize, false)
						.setEaseType(GoEaseType.BackOut)
						.setDelay(i * successDuration)
						.onComplete((tween) =>
						{
							Go.to(letter, successDuration,
							new GoTweenConfig()
								.scale(normalSize, false)
								.setEaseType(GoEaseType.BackOut)
								.setDelay(scaleDelay)
							);
						}
						)
			);
		}
		Timer.In(successDuration * indices.Length, StopAnimation);
	}

	public void StopAnimation()
	{
		int[] indices = new int[Mathf.Min(letterOrder.Length, letters.Length)];
		for (int i = 0; i < indices.Length; i++)
		{
			indices[i] = i;
		}

		indices.Shuffle();

		// Snaps each slot to normalSize and turns colour cycling off with white set, even if a pop
		// tween is still running.
		for (int i = 0; i < indices.Length; i++)
		{
			// Turn off Colour Swapper
			letters[indices[i]].transform.localScale = new Vector3(normalSize,normalSize,normalSize);
			letters[indices[i]].GetComponent<ColourCycle>().enabled = false;
			// Set colour back to normal
			letters[indices[i]].GetComponent<ColourCycle>().SetColourManually(Color.white);
		}
	}

	private void OnLettersSpawned(Letter[] lettersSpawned)
	{
		letterOrder = new Letter.eCharacter[lettersSpawned.Length];

		for (int i = 0; i < lettersSpawned.Length; i++)
		{
			letterOrder[i] = lettersSpawned[i].Character;
		}

		for (int i = 0; i < letters.Length; i++)
		{
			// Slots beyond the spawned letter count are hidden; the used ones show '_' until
			// collected.
			letters[i].gameObject.SetActive(i < letterOrder.Length);

			if (i < letterOrder.Length)
			{
				SetLetterMesh(letters[i], '_');
			}
		}

		Show();
	}

	private void OnLetterCollected(Letter letter)
	{
		// The whole collected word is rewritten into the slots from the start, so its i-th
		// character goes to slot i and every collected slot pops again, not only the new one.
		gameManager.sessionStats.wordCollected += letter.Character;

		if (gameManager.sessionStats.wordCollected != null)
		{
			char[] characters = gameManager.sessionStats.wordCollected.ToCharArray();
			for (int i = 0; i < characters.Length; i++)
			{
				SetLetterMesh(letters[i], characters[i]);
				Transform transform = letters[i].transform;
				Go.to(transform, scaleDuration,
					new GoTweenConfig().scale(scaleSize, false).setEaseType(GoEaseType.BackOut)
					.onComplete((tween) =>
						{
							Go.to(transform, scaleDuration,
							new GoTweenConfig()
								.scale(normalSize, false)
								.setEaseType(GoEaseType.BackOut)
								.setDelay(scaleDelay)
							);
						}
					)
				);
			}
		}
	}

	private void Awake()
	{
		// Slots start off to the left, where Show starts them.
		for (int i = 0; i < letters.Length; i++)
		{
			Transform letter = letters[i].transform;
			Vector3 pos = letter.localPosition;
			pos.x = -transitionOffset;
			letter.localPosition = pos;
		}

		// Static events keep a reference to this object, so OnDestroy must remove exactly these
		// handlers.
		Letter.OnLetterCollected += OnLetterCollected;
		LevelController.OnLettersSpawned += OnLettersSpawned;
		LevelController.OnAllLettersCollected += OnAllLettersCollected;
		LevelController.OnLevelDespawning += Hide;
		GameManager.OnRoundEnd += Hide;
	}

	private void OnDestroy()
	{
		for (int i = 0; i < letters.Length; i++)
		{
			// Killed so that no tween keeps driving a destroyed transform.
			Go.killAllTweensWithTarget(letters[i].transform);
		}

		Letter.OnLetterCollected -= OnLetterCollected;
		LevelController.OnLettersSpawned -= OnLettersSpawned;
		LevelController.OnAllLettersCollected -= OnAllLettersCollected;
		LevelController.OnLevelDespawning -= Hide;
		GameManager.OnRoundEnd -= Hide;
	}
}
