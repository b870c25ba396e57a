using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A tile that moves down out of the walkable grid and back up each time a linked switch toggles.
/// </summary>
public class LevelMovableTile : LevelTile
{
	#region Events
	/// <summary>
	/// Static, so one subscriber such as Pathfinding hears every movable tile; raised after IsOut
	/// has flipped.
	/// </summary>
	public static Action<LevelMovableTile> OnMovableTileStateChange;
	#endregion

	#region Public Properties

	public bool IsOut { get; private set; }

	#endregion

	#region Private Variables

	private Vector3 _cachedPosition;
	[SerializeField] private float _height = .5f;
	[SerializeField] private float _time = .25f;

	#endregion

	#region Monobehaviour

	private void Awake()
	{
		// The rest position, placed before the tile is activated.
		_cachedPosition = transform.localPosition;
	}

	#endregion

	#region Public Accessors

	public void MoveOut()
	{
		StopAllCoroutines();
		StartCoroutine(Move(_cachedPosition - new Vector3(0, _height, 0)));
	}

	public void MoveIn()
	{
		StopAllCoroutines();
		StartCoroutine(Move(_cachedPosition));
	}

	public void SetMaterial(Material mat)
	{
		MeshRenderer meshRenderer = GetMeshRenderer();

		if (meshRenderer != null)
		{
			meshRenderer.material = mat;
		}
	}

	#endregion

	#region Co-Routines

	private IEnumerator Move(Vector3 target)
	{
		Vector3 start = transform.localPosition;
		float countedTime = 0;
		// The last frame can push t past 1 and Lerp clamps it, so the tile ends exactly on target;
		// with _time at zero the loop never runs and the tile does not move.
		while (countedTime < _time)
		{
			countedTime += Time.deltaTime;
			float t = countedTime / _time;
			transform.localPosition = Vector3.Lerp(start, target, t);
			yield return null;
		}
	}

	#endregion

	#region Event Listeners

	public void OnSwitchToggle(LevelTrigger trigger)
	{
		OnSwitchToggle();
	}

	/// <summary>
	/// Each call stops an unfinished move and starts a new one from the current position towards
	/// the rest height or _height below it.
	/// </summary>
	public void OnSwitchToggle()
	{
		if (IsOut)
		{
			MoveIn();
		}
		else
		{
			MoveOut();
		}

		// Flipped only after the move has started, so listeners see the new state.
		IsOut = !IsOut;

		if (OnMovableTileStateChange != null)
		{
			OnMovableTileStateChange(this);
		}
	}

	#endregion
}
