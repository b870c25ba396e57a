/*
 * Shows fruit collection progress on the gatcha screen: one sprite per fruit type and a header
 * line. The header shows a countdown while the fruit reset timer runs, then a message once eight
 * or more fruits are collected, otherwise a blinking prompt. GatchaMachine calls Show and Hide
 * around each roll.
 */
using UnityEngine;

public class GatchaFruitUI : MonoBehaviour {

	[SerializeField]
	private float _iterationSpeed;
	[SerializeField]
	private tk2dTextMesh header;
	[SerializeField]
	private tk2dSprite[] fruits;

	void OnEnable()
	{
		Show ();
	}

	void Update()
	{
		if (System.DateTime.UtcNow < UserDetails.playerdetails.freeFruitGatchaTime) {
			System.TimeSpan diffTime = UserDetails.playerdetails.freeFruitGatchaTime - System.DateTime.UtcNow;
			header.text = string.Format ("Fruit Reset {0:00}:{1:00}:{2:00}", diffTime.Hours, diffTime.Minutes, diffTime.Seconds);
		} else if (UserDetails.playerdetails.fruitCollected >= 8) {
			header.text = "All fruit collected!";
		} else {
			// Blinks by the whole part of time times _iterationSpeed; at speed 2 the prompt
			// toggles every 0.5 s.
			bool showPrompt = Mathf.FloorToInt (Time.realtimeSinceStartup * _iterationSpeed) % 2 == 0;
			header.text = showPrompt ? "Collect Fruit For A Free Go!" : string.Empty;
		}
	}

	public void Show()
	{
		gameObject.SetActive (true);
		int numberOfFruitCollected = UserDetails.playerdetails.fruitCollected;
		Fruit.eFruitType[] fruitTypes = (Fruit.eFruitType[])System.Enum.GetValues(typeof(Fruit.eFruitType));
		for (int i = 0; i < fruits.Length; ++i) {
			fruits [i].gameObject.SetActive (i < fruitTypes.Length);
			// Slot i shows the i-th enum value. Slots from fruitCollected on get the flag. Slots
			// past the last enum value stay hidden and keep their sprite.
			if (i < fruitTypes.Length) {
				Fruit.SetFruitSprite (fruits [i], fruitTypes[i], i >= numberOfFruitCollected);
			}
			fruits[i].transform.localScale = Vector3.one;
		}
	}

	public void Hide()
	{
		gameObject.SetActive (false);
	}
}
