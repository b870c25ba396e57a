using UnityEngine;

/// <summary>
/// The material counterpart of ColourCycle: tints this object's renderer material ("_Color").
/// </summary>
public class MaterialColourCycle : MonoBehaviour
{
	[SerializeField]
	private Color[] ColourstoCycle = new Color[6];

	private Material material;
	private Color colour = Color.white;
	private Color restColour = Color.white;
	private Color targetColour;
	private bool cycling;
	private float burstTime;
	private float timeToChange;
	private float speed;
	private float time;
	private int index;

	/// <summary>
	/// Stops any burst and holds this colour; a burst returns to it when it ends.
	/// </summary>
	public void SetColourManually(Color colour)
	{
		cycling = false;
		restColour = colour;
		Apply(colour);
	}

	/// <summary>
	/// Eases through the colours, taking the next one at once and then every timeToChange seconds,
	/// at speed times deltaTime per frame. A duration of zero or less cycles until
	/// SetColourManually.
	/// </summary>
	public void ColourCycleBurst(float duration, float timeToChange, float speed)
	{
		burstTime = duration;
		this.timeToChange = timeToChange;
		this.speed = speed;
		time = timeToChange;
		cycling = true;
	}

	void Update()
	{
		if (!cycling || ColourstoCycle.Length == 0)
		{
			return;
		}

		if (burstTime > 0.0f && (burstTime -= Time.deltaTime) <= 0.0f)
		{
			SetColourManually(restColour);
			return;
		}

		time += Time.deltaTime;
		if (time >= timeToChange)
		{
			time = 0.0f;
			index = (index + 1) % ColourstoCycle.Length;
			targetColour = ColourstoCycle[index];
		}
		Apply(Color.Lerp(colour, targetColour, Time.deltaTime * speed));
	}

	private void Apply(Color newColour)
	{
		if (material == null)
		{
			material = GetComponent<Renderer>().material;
		}
		colour = newColour;
		material.SetColor("_Color", colour);
	}
}
