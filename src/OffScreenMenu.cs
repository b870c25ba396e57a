/*
 * Slides a column of up to five menu elements on and off screen with staggered tweens, and spins a
 * cog to match; ToggleMenu switches between the two. On first use, each element's resting local
 * position is recorded, the element is pushed off by menuOffScreenOffset, and that off-screen
 * position is recorded too. Opening and closing share one cooldown measured in unscaled time, so
 * the menu still animates while time is scaled to zero. Toggles are ignored until the previous
 * sequence has had time to finish.
 */
using UnityEngine;
using System.Collections.Generic;

public class OffScreenMenu : MonoBehaviour
{

	private bool isOpen = false;
	public GameObject SpinningCog;
	public float menuOpenTime = 0.5f;
	/// <summary>
	/// Starts high so the first toggle passes the cooldown check in OpenMenu or CloseMenu.
	/// </summary>
	private float lastOpenedTimer = 99.9f;
	public List<Transform> menuElements = new List<Transform> ();
	private bool initialized = false;
	private const float individualElementDelay = 0.1f;
	public Vector3 menuOffScreenOffset = new Vector3(5f, 0f);
	List<tk2dSprite> menuElementSprites = new List<tk2dSprite> ();
	List<Vector3> menuElementsOnPositions = new List<Vector3> ();
	List<Vector3> menuElementsOffPositions = new List<Vector3> ();

	void Initialize ()
	{
		if (initialized) {
			return;
		}
		initialized = true;

		// There are only five per-index tween methods, so a sixth element would have no callback;
		// this check runs once, on the first open or close.
		if (menuElements.Count > 5) {
			throw new UnityException ("OffScreenMenu.cs only supports 5 menu entries");
		}
		foreach (Transform trans in menuElements) {
			menuElementSprites.Add (trans.GetComponent<tk2dSprite> ());
			menuElementsOnPositions.Add (trans.localPosition);
			// Translate moves the element along its own axes, so the stored off position is read
			// back from localPosition rather than computed by adding the offset.
			trans.Translate (menuOffScreenOffset);
			menuElementsOffPositions.Add (trans.localPosition);
		}
	}

	void Update ()
	{
		lastOpenedTimer += Time.unscaledDeltaTime;
	}

	public void ToggleMenu ()
	{
		if (!isOpen) {
			OpenMenu ();
		} else {
			CloseMenu ();
		}
	}

	void OpenMenu ()
	{
		Initialize ();

		// The cooldown is the full sequence length, for example 0.5 + 0.1 × 5 = 1.0 seconds with
		// five elements and the default menuOpenTime; toggles arriving sooner do nothing and leave
		// isOpen unchanged.
		if (lastOpenedTimer > menuOpenTime + (individualElementDelay * menuElements.Count)) {
			lastOpenedTimer = 0f;
			isOpen = true;

			for (int i = 0; i < menuElements.Count; i++) {
				if (i == 0) {
					// Element i starts after 0.1 × i seconds, so the first element moves first: 0,
					// 0.1, 0.2, 0.3 and 0.4 seconds for five elements.
					Timer.In (individualElementDelay * i, TweenInElement1);
				}
				if (i == 1) {
					Timer.In (individualElementDelay * i, TweenInElement2);
				}
				if (i == 2) {
					Timer.In (individualElementDelay * i, TweenInElement3);
				}
				if (i == 3) {
					Timer.In (individualElementDelay * i, TweenInElement4);
				}
				if (i == 4) {
					Timer.In (individualElementDelay * i, TweenInElement5);
				}
			}

			RotateRight ();
		}
	}

	public void CloseMenu ()
	{
		Initialize ();

		if (lastOpenedTimer > menuOpenTime + (individualElementDelay * menuElements.Count)) {
			lastOpenedTimer = 0f;
			isOpen = false;

			for (int i = 0; i < menuElements.Count; i++) {
				if (i == 0) {
					// Closing runs in reverse: with five elements, element 0 starts at 0.5 seconds
					// and element 4 at 0.1, so the last element leaves first.
					Timer.In (individualElementDelay * menuElements.Count - individualElementDelay * i, TweenOutElement1);
				}
				if (i == 1) {
					Timer.In (individualElementDelay * menuElements.Count - individualElementDelay * i, TweenOutElement2);
				}
				if (i == 2) {
					Timer.In (individualElementDelay * menuElements.Count - individualElementDelay * i, TweenOutElement3);
				}
				if (i == 3) {
					Timer.In (individualElementDelay * menuElements.Count - individualElementDelay * i, TweenOutElement4);
				}
				if (i == 4) {
					Timer.In (individualElementDelay * menuElements.Count - individualElementDelay * i, TweenOutElement5);
				}
			}
			RotateLeft ();
		}
	}

	void RotateLeft ()
	{
		// Returns the cog to 0 degrees when closing; RotateRight turns it to 180 degrees when
		// opening, both over half a second.
		Go.to (SpinningCog.transform, 0.5f, new GoTweenConfig ().eulerAngles (new Vector3 (0f, 0f, 0f)).setEaseType (GoEaseType.QuadOut));
	}

	void RotateRight ()
	{
		Go.to (SpinningCog.transform, 0.5f, new GoTweenConfig ().eulerAngles (new Vector3 (0f, 0f, 180f)).setEaseType (GoEaseType.QuadOut));
	}

	void TweenInElement1 ()
	{
		Go.to (menuElements [0].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOnPositions [0]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenInElement2 ()
	{
		Go.to (menuElements [1].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOnPositions [1]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenInElement3 ()
	{
		Go.to (menuElements [2].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOnPositions [2]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenInElement4 ()
	{
		Go.to (menuElements [3].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOnPositions [3]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenInElement5 ()
	{
		Go.to (menuElements [4].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOnPositions [4]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenOutElement1 ()
	{
		Go.to (menuElements [0].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOffPositions [0]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenOutElement2 ()
	{
		Go.to (menuElements [1].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOffPositions [1]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenOutElement3 ()
	{
		Go.to (menuElements [2].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOffPositions [2]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenOutElement4 ()
	{
		Go.to (menuElements [3].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOffPositions [3]).setEaseType (GoEaseType.QuadOut));
	}

	void TweenOutElement5 ()
	{
		Go.to (menuElements [4].transform, menuOpenTime, new GoTweenConfig ().localPosition (menuElementsOffPositions [4]).setEaseType (GoEaseType.QuadOut));
	}
}
