/*
 * Drives a HUD row of bit sprites that mirrors the bits spawned in a level. When LevelController
 * reports spawned bits, their colours go into bitOrder, and that many slots are shown and slid
 * down into place. Each collected bit swaps its slot's sprite, with a particle burst and a scale
 * pulse. When all bits are collected, the slots pulse in random order with repeated bursts and a
 * timer hides the row, which also hides when the level despawns.
 */
using UnityEngine;

public class BitCollection : MonoBehaviour
{
	/// <summary>
	/// Slide timing: each slot moves for 0.4 s, and on Show slot i starts i * 0.125 s later. Hidden
	/// slots sit 8 units up.
	/// </summary>
	public const float transitionDuration = 0.4f;
	public const float transitionTimeOffset = 0.125f;
	public const float transitionOffset = 8.0f;

	public const float scaleDuration = 0.3f;
	public const float scaleDelay = 0.05f;
	public const float scaleSize = 2.0f;

    /// <summary>
    /// Finale timing: slot i starts growing i * 0.25 s into the finale, and the row hides 0.25 s
    /// after the last grow ends.
    /// </summary>
    public const float successDuration = 0.25f;
    public const float successTimeOffset = 0.25f;
	public const float successSize = 2.0f;

	[SerializeField] private tk2dSprite[] bits;
	[SerializeField] private ParticleSystem particleEffect;

	public bool IsShown { get; private set; }
	/// <summary>
	/// Colours of the spawned bits in spawn order. Slot i shows bitOrder[i], and the loops stop at
	/// the shorter of this array and bits.
	/// </summary>
	private Bit.eColor[] bitOrder;

	public void Hide()
	{
		// The IsShown guards make a repeated Hide or Show a no-op instead of restarting the
		// tweens.
		if (IsShown == false)
			return;
		
		IsShown = false;

		for (int i = 0; i < bits.Length; i++)
		{
			Transform t = bits[i].transform;

			Vector3 pos = t.localPosition;
			pos.y = transitionOffset;

			Go.killAllTweensWithTarget(t);
			Go.to(t, transitionDuration, new GoTweenConfig()
				.localPosition(pos)
                .setEaseType(GoEaseType.BackIn)
            );
		}
	}

	public void Show()
	{
		if (IsShown)
			return;
		
		IsShown = true;

		for (int i = 0, iLen = Mathf.Min(bitOrder.Length, bits.Length); i < iLen; i++)
		{
			Transform t = bits[i].transform;

			Vector3 pos = t.localPosition;
			pos.y = 0.0f;

			Go.killAllTweensWithTarget(t);
			Go.to(t, transitionDuration, new GoTweenConfig()
				.localPosition(pos)
				.setEaseType(GoEaseType.BackOut)
                .setDelay(i * transitionTimeOffset)
            );
		}
	}

	private void ParticleParty()
	{
		// Spawns one burst per shown slot at that slot's world position, set up for the slot's
		// colour by Bit.SetBitParticleSystem.
		for (int i = 0, iLen = Mathf.Min(bitOrder.Length, bits.Length); i < iLen; i++)
		{
			Bit.eColor color = bitOrder[i];
			Transform t = bits[i].transform;

			ParticleSystem ps = Instantiate(particleEffect, null, true);
			ps.transform.position = t.position;
			Bit.SetBitParticleSystem(ps, color);
		}
	}

	private void OnAllBitsCollected()
	{
		if (IsShown == false)
			return;

		int[] indexOrder = new int[Mathf.Min(bitOrder.Length, bits.Length)];
		for (int i = 0; i < indexOrder.Length; i++)
			indexOrder[i] = i;

		// Shuffling the index order makes the slots pulse in a random sequence rather than left to
		// right.
		indexOrder.Shuffle();

		ParticleParty();

		for (int i = 0; i < indexOrder.Length; i++)
		{
			Transform t = bits[indexOrder[i]].transform;

			Go.to(t, successDuration, new GoTweenConfig()
                .scale(successSize)
				.setEaseType(GoEaseType.BackOut)
				.setDelay(i * successDuration)
			    .onComplete((AbstractGoTween tween) =>
					{
						// Each finished grow fires another burst over every slot, not just this
						// one, before shrinking the slot back.
						ParticleParty();

						Go.to(t, successDuration, new GoTweenConfig()
							.scale(1)
							.setEaseType(GoEaseType.BackOut)
							.setDelay(scaleDelay)
						);
					}
				)
			);
		}

        // For example, with four bits the row hides after 0.25 * 4 + 0.25 = 1.25 s.
        Timer.In(successDuration * indexOrder.Length + successTimeOffset, () =>
            {
                Hide();
            }
        );
	}

	private void OnBitsSpawned(Bit[] bitsSpawned)
	{
		bitOrder = new Bit.eColor[bitsSpawned.Length];

		for (int i = 0; i < bitsSpawned.Length; i++)
			bitOrder[i] = bitsSpawned[i].Color;

		for (int i = 0; i < bits.Length; i++)
		{
			// Slots beyond the spawned count are turned off, so fewer bits than slots gives a
			// shorter row.
			bits[i].gameObject.SetActive(i < bitOrder.Length);

			if (i < bitOrder.Length)
			{
				Bit.SetBitSprite(bits[i], bitOrder[i], true);
			}
		}

		Show();
	}

	private void OnBitCollected(Bit bit)
	{
		for (int i = 0, iLen = Mathf.Min(bitOrder.Length, bits.Length); i < iLen; i++)
		{
			// Only the first slot with the bit's colour reacts, because the loop breaks after that
			// match.
			if (bitOrder[i] != bit.Color)
				continue;

			Bit.eColor color = bitOrder[i];
			Transform t = bits[i].transform;
			Bit.SetBitSprite(bits[i], color, false);

			ParticleSystem ps = Instantiate(particleEffect, null, true);
			ps.transform.position = t.position;
			Bit.SetBitParticleSystem(ps, color);

			Go.to(t, scaleDuration, new GoTweenConfig()
                .scale(scaleSize)
				.setEaseType(GoEaseType.BackOut)
				.onComplete((AbstractGoTween tween) =>
					{
						Go.to(t, scaleDuration, new GoTweenConfig()
							.scale(1)
							.setEaseType(GoEaseType.BackOut)
							.setDelay(scaleDelay)
						);
					}
				)
			);
			break;
		}
	}

	private void Awake()
	{
		// Every slot starts parked at the raised hidden position and inactive, matching IsShown
		// being false.
		for (int i = 0; i < bits.Length; i++)
		{
			Transform t = bits[i].transform;
			
			Vector3 pos = t.localPosition;
			pos.y = transitionOffset;
			t.localPosition = pos;

			t.gameObject.SetActive(false);
		}

		Bit.OnBitCollected += OnBitCollected;
		LevelController.OnBitsSpawned += OnBitsSpawned;
		LevelController.OnAllBitsCollected += OnAllBitsCollected;
		LevelController.OnLevelDespawning += Hide;
	}

	private void OnDestroy()
	{
		for (int i = 0; i < bits.Length; i++)
			Go.killAllTweensWithTarget(bits[i].transform);

		Bit.OnBitCollected -= OnBitCollected;
		LevelController.OnBitsSpawned -= OnBitsSpawned;
		LevelController.OnAllBitsCollected -= OnAllBitsCollected;
		LevelController.OnLevelDespawning -= Hide;
	}
}
