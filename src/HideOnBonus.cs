/*
 * Each frame hides ObjectToHide in bonus levels and shows it otherwise.
 */
using UnityEngine;

public class HideOnBonus : MonoBehaviour
{

	public GameObject ObjectToHide;

	void Update ()
	{
	
		if(GameManager.Instance.sessionStats.isBonusLevel)
		{
			ObjectToHide.SetActive(false);
		}
		else
		{
			ObjectToHide.SetActive(true);
		}
	
	}
}
