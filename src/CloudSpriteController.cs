using System.Collections;
using UnityEngine;

public class CloudSpriteController : MonoBehaviour
{
	private bool continueCloudCycle;

	private bool bonusLevel;

	private string cloudType = "cloud";

	private float cycleSpeed = 1f;

	private Coroutine cycleCoroutine;

	private tk2dSprite[] _clouds;

	/// <summary>
	/// Child sprites are looked up once and cached; children added later are not picked up.
	/// </summary>
	private tk2dSprite[] Clouds => _clouds ?? (_clouds = GetComponentsInChildren<tk2dSprite>());

	private IEnumerator CloudColourCycle()
	{
		// Steps through sprites named cloudType1 to cloudType4, one per cycleSpeed seconds,
		// repeating while either flag stays set.
		do
		{
			continueCloudCycle = false;
			for (int i = 0; i < 4; i++)
			{
				string cloudSpriteName = $"{cloudType}{i + 1}";
				foreach (tk2dSprite cloud in Clouds)
				{
					cloud.SetSprite(cloudSpriteName);
				}
				yield return new WaitForSeconds(cycleSpeed);
			}
		}
		while (continueCloudCycle || bonusLevel);
	}

	private void StopCycle()
	{
		// Clearing bonusLevel also ends the loop at the next pass if the coroutine keeps running.
		bonusLevel = false;
		if (cycleCoroutine != null)
		{
			StopCoroutine(cycleCoroutine);
			cycleCoroutine = null;
		}
	}

	public void StartCycle(float speed)
	{
		// One pass through the four sprites, speed seconds each; a running cycle restarts.
		StopCycle();
		cycleSpeed = speed;
		cycleCoroutine = StartCoroutine(CloudColourCycle());
	}

	public void StartContinuousCycle(float speed)
	{
		// bonusLevel is the flag that keeps the pass repeating until SetToNormal or another start.
		StartCycle(speed);
		bonusLevel = true;
	}

	public void SetToNormal()
	{
		StopCycle();
		foreach (tk2dSprite cloud in Clouds)
		{
			cloud.SetSprite($"{cloudType}1");
		}
	}

	public void StartBonusCycle()
	{
		StartContinuousCycle(1f);
	}

	public void ChangeClouds(string newCloudType = "cloud")
	{
		// A running cycle picks the new type up at its next step; a character without one keeps
		// the default clouds.
		cloudType = string.IsNullOrEmpty(newCloudType) ? "cloud" : newCloudType;
		foreach (tk2dSprite cloud in Clouds)
		{
			cloud.SetSprite($"{cloudType}1");
		}
	}
}
