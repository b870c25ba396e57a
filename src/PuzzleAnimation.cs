/*
 * Animates puzzle pieces flying into place. Every piece is first scattered around its target, and
 * only the first bitsCollected pieces tween home, each followed by a screen shake and a sound.
 * With eight or more pieces collected, the whole panel slides to x = 20 after two seconds, which
 * Hide does at once.
 */
using UnityEngine;


public class PuzzleAnimation : MonoBehaviour
{
	#region Serialized Fields

	[SerializeField]
	private Transform[] _puzzlePieces;

	[SerializeField]
	private Transform[] _puzzlePieceTargets;

	[SerializeField]
	private AudioClip _puzzleCollectClip;

    #endregion

    #region MonoBehaviour

    private void OnDisable()
	{
		// Stops any slide or piece tween still running when the object is disabled.
		Go.killAllTweensWithTarget(transform);
		for (int i = 0; i < _puzzlePieces.Length; i++)
		{
			Go.killAllTweensWithTarget(_puzzlePieces[i]);
		}
	}

    #endregion

    #region Methods

    public void Show(int bitsCollected)
	{
		Go.killAllTweensWithTarget(transform);
		Vector3 localPos = transform.localPosition;
		localPos.x = 0;
		transform.localPosition = localPos;

		if (bitsCollected >= 8)
		{
			localPos.x = 20;
			Go.to(transform, 0.3f, new GoTweenConfig().localPosition(localPos).setEaseType(GoEaseType.CircInOut).setDelay(2));
		}

		for (int i = 0; i < _puzzlePieces.Length; i++)
		{
			Go.killAllTweensWithTarget(_puzzlePieces[i]);
			Vector3 targetPos = _puzzlePieceTargets[i].localPosition;
			float angle = Random.value * Mathf.PI * 2;
			float sin = 20 * Mathf.Sin(angle);
			float cos = 20 * Mathf.Cos(angle);
			// The offset (cos − sin, sin + cos) with radius 20 lies about 28.3 units from the
			// target in a random direction; for angle 0 it is (20, 20).
			_puzzlePieces[i].localPosition = targetPos + new Vector3(cos - sin, sin + cos);

			if (i < bitsCollected)
			{
				Go.to(_puzzlePieces[i], 0.2f, new GoTweenConfig().localPosition(targetPos).setEaseType(GoEaseType.CircInOut).setDelay(i * 0.1f).onComplete((tween)=>
				{
						ScreenShake.Shake(0.25f, 0.1f);
						MusicManager.Instance.PlayUISound(_puzzleCollectClip);
				}));
			}
		}
	}

	[ContextMenu("Hide")]
	public void Hide()
	{
		Go.killAllTweensWithTarget(transform);
		Vector3 localPos = transform.localPosition;
		localPos.x = 20;
		Go.to(transform, 0.3f, new GoTweenConfig().localPosition(localPos).setEaseType(GoEaseType.CircInOut));
	}

    #endregion
}
