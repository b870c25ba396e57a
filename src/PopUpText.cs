/*
 * Floating text label: SetText shows the string and drifts the object up one unit over 1.5
 * seconds, then KillText stops its tweens and destroys the object.
 */
using UnityEngine;

public class PopUpText : MonoBehaviour {

	public tk2dTextMesh thisText;

	public void SetText(string text) {
		thisText.text = text;
		Go.to (transform, 1.5f, new GoTweenConfig ()
			.localPosition (transform.localPosition + new Vector3 (0f, 1f, 0f))
			.setEaseType(GoEaseType.QuadIn)
			.onComplete (KillText));
		}

	public void KillText(AbstractGoTween tween) {
		Go.killAllTweensWithTarget (transform);
		Object.Destroy (gameObject);
	}
}
