/*
 * A floor switch that flips IsDown each time a Player collider enters its trigger, shows the
 * matching material and raises OnSwitchToggle with itself.
 * LevelMovableTile.OnSwitchToggle(LevelTrigger) matches that event's signature. SetMaterials
 * replaces both materials and shows the one for the current state without toggling.
 */
using System;
using UnityEngine;

public class LevelTrigger : LevelTile
{
	#region Events
	public event Action<LevelTrigger> OnSwitchToggle;
	#endregion

	#region Public Properties

	public bool IsDown { get; private set; }

	#endregion

	#region Private Variables

	[SerializeField] private Material _triggerDownMat;
	[SerializeField] private Material _triggerUpMat;

	#endregion

	#region Monobehaviour

	#endregion

	#region Public Accessors

	public void Toggle()
	{
		IsDown = !IsDown;

		MeshRenderer meshRenderer = GetMeshRenderer();
		meshRenderer.material = IsDown ? _triggerDownMat : _triggerUpMat;
		
		if (OnSwitchToggle != null)
		{
			OnSwitchToggle(this);
		}
	}

	public void SetMaterials(Material up, Material down)
	{
		_triggerDownMat = down;
		_triggerUpMat = up;
		MeshRenderer meshRenderer = GetMeshRenderer();

		if (meshRenderer != null)
		{
			meshRenderer.material = IsDown ? _triggerDownMat : _triggerUpMat;
		}
	}
	#endregion

	#region Co-Routines
	#endregion

	#region Event Listeners

	private void OnTriggerEnter(Collider collider)
	{
		// Every entry toggles, so stepping on twice brings the switch back up.
		if (collider.GetComponent<Player>())
		{
			Toggle();	
		}
	}

	#endregion
}
