/*
 * Greys out and blocks a button every frame while the game is paused, colouring whichever of the
 * sliced sprite or sprite is assigned.
 */
using UnityEngine;

public class DisableButton : MonoBehaviour {

	public tk2dSlicedSprite ButtonSlicedSprite;
	public tk2dSprite ButtonSprite;
	public Collider ButtonCollider;
	public Color DisabledColour;
	public Color EnabledColour;

	#region MonoBehaviour

	void Update() {
		bool gamePaused = MenuManager.Instance.GamePaused;

		// Each reference may be left unassigned; the null checks skip it.
		if (ButtonCollider != null)
			ButtonCollider.enabled = !gamePaused;

		if (ButtonSlicedSprite != null)
			ButtonSlicedSprite.color = gamePaused ? DisabledColour : EnabledColour;

		if(ButtonSprite != null)
			ButtonSprite.color = gamePaused ? DisabledColour : EnabledColour;
	}
	#endregion
}
