/*
 * Makes an object breathe by tweening its scale between startScale plus scaleScale and startScale
 * minus scaleScale. Each half takes pulseTime, and each tween's completion starts the other.
 */
using UnityEngine;

public class PulseScale : MonoBehaviour 
{
	/// <summary>
	/// Recorded in Start; both pulse directions and PauseScale measure from it.
	/// </summary>
	Vector3 startScale;
	public bool startReversed = false;
	public bool AutoPlay = false;
	public float scaleScale = 0.1f;
	public float pulseTime = 0.5f;
	public Vector3 MinimumScale = Vector3.zero;
	public bool pulseX = true;
	public bool pulseY = true;
	public bool pulseZ = true;

	public void Start() 
	{
		startScale = transform.localScale;

		if (AutoPlay) 
		{
			if (startReversed) 
			{
				TweenDown (null);
			} else 
			{
				TweenUp (null);
			}
		}
	}

	public void StartScale() 
	{
		TweenUp (null);
	}

	void TweenUp(AbstractGoTween tween) 
	{
		// Axes left out of the pulse take the MinimumScale component rather than their start
		// value; with startScale 1 and scaleScale 0.1, a pulsed axis swings between 1.1 and 0.9.
		Vector3 scale = MinimumScale;
		if (pulseX) { scale.x = startScale.x + scaleScale; }
		if (pulseY) { scale.y = startScale.y + scaleScale; }
		if (pulseZ) { scale.z = startScale.z + scaleScale; }

		Go.to (transform, pulseTime, new GoTweenConfig ()
			.scale (scale)
			.setEaseType (GoEaseType.SineInOut)
			.onComplete (TweenDown)
		);
	}

	void TweenDown(AbstractGoTween tween) 
	{
		Vector3 scale = MinimumScale;
		if (pulseX) { scale.x = startScale.x - scaleScale; }
		if (pulseY) { scale.y = startScale.y - scaleScale; }
		if (pulseZ) { scale.z = startScale.z - scaleScale; }

		Go.to (transform, pulseTime, new GoTweenConfig ()
			.scale (scale)
			.setEaseType (GoEaseType.SineInOut)
			.onComplete (TweenUp)
		);
	}

	public void PauseScale() 
	{
		// Killing the tweens breaks the up/down chain, then the scale eases back to startScale;
		// StartScale restarts the loop.
		Go.killAllTweensWithTarget (transform);
		Go.to (transform, pulseTime, new GoTweenConfig ()
			.scale (startScale)
			.setEaseType (GoEaseType.SineInOut));
	}
}
