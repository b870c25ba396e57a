/*
 * Base for level tiles: a grid position, a lazily cached MeshRenderer, and spawn and despawn
 * animations made with Go tweens. Spawn drops the tile transitionHeight below where it was placed
 * and tweens it back up; Despawn tweens it up by the same height and destroys it when done. Each
 * tween starts after a random delay of up to transitionRandomDelay, so tiles do not move in
 * lockstep.
 */
using UnityEngine;

public interface ILevelPosition
{
	int LevelPosition { get; set; }
	GameObject gameObject { get; }
}

public class LevelTile : MonoBehaviour, ILevelPosition
{
	public const float transitionDuration = 1;
	public const float transitionRandomDelay = 1;
	public const float transitionHeight = 30;

	private MeshRenderer _meshRenderer;

	#region Public Properties

	public int LevelPosition { get; set; }

	public bool HasBeenTouched { get; set; }
	#endregion

	#region Public Accessors

	public MeshRenderer GetMeshRenderer()
	{
		if (_meshRenderer == null)
		{
			_meshRenderer = GetComponent<MeshRenderer>();
		}

		return _meshRenderer;
	}
	#endregion

	#region Monobehaviour

	public void Despawn()
	{
		// A disabled or inactive tile is destroyed at once, with no tween.
		if (isActiveAndEnabled)
		{
			float delay = UnityEngine.Random.Range(0f, transitionRandomDelay);

			Vector3 target = transform.localPosition + Vector3.up*transitionHeight;

			Go.to(transform, transitionDuration,
				new GoTweenConfig()
					.localPosition(target)
					.setEaseType(GoEaseType.QuintInOut)
					.setDelay(delay)
					.onComplete(tween => { Destroy(gameObject); }));
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void Spawn()
	{
		float delay = UnityEngine.Random.Range(0f, transitionRandomDelay);

		// The current position is the tween's target, so Spawn must be called after the tile is
		// placed at its final local position.
		Vector3 target = transform.localPosition;

		transform.localPosition += Vector3.down * transitionHeight;

		Go.to(transform, transitionDuration,
			new GoTweenConfig()
				.localPosition(target)
				.setEaseType(GoEaseType.QuintInOut)
				.setDelay(delay));
	}

	private void OnDestroy()
	{
		// Stops tweens still running on this transform, such as a Spawn tween when the tile is
		// destroyed early.
		Go.killAllTweensWithTarget(transform);
	}

	GameObject ILevelPosition.gameObject { get { return gameObject; } }
	#endregion
}
