/*
 * Switches between two credit screens: display 1 is shown on each enable, ToggleDisplay swaps the
 * number, and Update applies it to the two objects every frame.
 */
using UnityEngine;

public class CreditsDisplay : MonoBehaviour {
	//Credits toggle for initial intro

	public GameObject display1;
	public GameObject display2;
	public int display = 1;

	private void OnEnable() {
		display = 1;
	}

	private void Update() {
		// Any value other than 1 shows display2.
		if(display == 1) {
			display1.SetActive(true);
			display2.SetActive(false);
		}
		else {
			display1.SetActive(false);
			display2.SetActive(true);
		}
	}

	public void ToggleDisplay() {
		if(display == 1) {
			display = 2;
		}
		else {
			display = 1;
		}
	}

}
