/*
 * Passes colour requests to one MaterialColourCycle. Each burst first resets the clouds to a
 * near-white colour through PauseAllEffects, then starts cycling with the given duration, change
 * time and speed.
 */
using UnityEngine;

public class CloudController : MonoBehaviour
{
	[SerializeField]
	private PulseScale[] CloudScale;

	[SerializeField]
	private MaterialColourCycle CloudColour;

	public void PauseAllEffects()
	{
		CloudColour.SetColourManually(new Color(0.97f, 0.97f, 0.97f, 1f));
	}

	public void MenuCycle()
	{
		PauseAllEffects();
		CloudColour.ColourCycleBurst(0f, 2f, 2f);
	}

	public void FastColourCycle(float duration = 1f, float timeTochange = 3f, float speed = 1f)
	{
		PauseAllEffects();
		CloudColour.ColourCycleBurst(duration, timeTochange, speed);
	}

	public void SetColour(Color colour)
	{
		CloudColour.SetColourManually(colour);
	}
}
