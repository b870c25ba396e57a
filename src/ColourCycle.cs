/*
 * Cycles the colour of whichever of a text mesh, sprite and sliced sprite are assigned through
 * ColourstoCycle, changing every TimeToChange seconds either at once or by easing toward the next
 * colour. An optional countdown set by ResetCycleForTime turns them black and halts cycling once
 * it runs out. SetColourManually sets a colour directly until the cycle next changes it.
 */
using UnityEngine;

public class ColourCycle : MonoBehaviour
{
	public tk2dTextMesh Text;
	public tk2dSprite sprite;
	public tk2dSlicedSprite slicedsprite;

	public Color[] ColourstoCycle = new Color[6];
	public float TimeToChange = 1.0f;
	private float time = 0.0f;
	private int index = 0;

	public bool CycleForTime = false;
	private float CycleTime = 0.0f;

	public bool GradualPulse = false;
	private Color targetColour;

	public bool PauseEnabled;

	void Start()
    {
		// Assumes ColourstoCycle has at least one entry.
		targetColour = ColourstoCycle[0];
	}
	
	void Update ()
    {
		if(PauseEnabled)
		{
			// Advances by a fixed 0.01 per frame instead of deltaTime, so colours still change
			// when Time.timeScale is 0; it runs in addition to the timed branch below.
			time += 0.01f;
			if (time > TimeToChange)
			{
				time = 0.0f;
				index++;

				if (index > ColourstoCycle.Length - 1)
				{
					index = 0;
				}

				if (Text != null)
				{
					Text.color = ColourstoCycle[index];
				}
				if (sprite != null)
				{
					sprite.color = ColourstoCycle[index];
				}
				if (slicedsprite != null)
				{
					slicedsprite.color = ColourstoCycle[index];
				}
			}
		}

		if (CycleForTime)
		{
			CycleTime -= Time.deltaTime;

			// Once the countdown ends, every frame forces black and returns before any cycling.
			if(CycleTime <= 0.0f)
			{
				if (Text != null)
				{
					Text.color = Color.black;
				}
				if (sprite != null)
				{
					sprite.color = Color.black;
				}
				if (slicedsprite != null)
				{
					slicedsprite.color = Color.black;
				}
				return;
			}
		}

		if (!GradualPulse)
		{
			time += Time.deltaTime;
			if (time > TimeToChange)
			{
				time = 0.0f;
				index++;

				if(index > ColourstoCycle.Length - 1)
				{
					index = 0;
				}

				if (Text != null)
				{
					Text.color = ColourstoCycle[index];
				}
				if (sprite != null)
				{
					sprite.color = ColourstoCycle[index];
				}
				if (slicedsprite != null)
				{
					slicedsprite.color = ColourstoCycle[index];
				}
			}
		}
		else
		{
			time += Time.deltaTime;
			if (time > TimeToChange)
			{
				time = 0.0f;
				index++;

				if (index > ColourstoCycle.Length - 1)
				{
					index = 0;
				}

				targetColour = ColourstoCycle[index];
			}
			if (Text != null)
			{
				// Closes 3 * deltaTime of the remaining gap each frame, about 5% at 60 fps.
				var leColour = Color.Lerp(Text.color, targetColour, Time.deltaTime * 3.0f);
				Text.color = leColour;
			}
			if (sprite != null)
			{
				var leColour = Color.Lerp(sprite.color, targetColour, Time.deltaTime * 3.0f);
				sprite.color = leColour;
			}
			if (slicedsprite != null)
			{
				var leColour = Color.Lerp(slicedsprite.color, targetColour, Time.deltaTime * 3.0f);
				slicedsprite.color = leColour;
			}
		}
	}

	public void ResetCycleForTime(float thistime)
	{
		CycleTime = thistime;
	}

	public void SetColourManually(Color colour)
	{
		if (Text != null)
		{
			Text.color = colour;
		}
		if (sprite != null)
		{
			sprite.color = colour;
		}
		if (slicedsprite != null)
		{
			slicedsprite.color = colour;
		}
	}

}
