/*
 * Sets orthographic size from screen aspect once on enable.
 */
using UnityEngine;

public class CameraAspectScaler : MonoBehaviour
{
	[SerializeField]
	private float minScale = 8f;

	[SerializeField]
	private float maxScale = 9.7f;

	private void OnEnable()
	{
		Camera camera = GetComponent<Camera>();
		if (camera)
		{
			float aspect = camera.aspect;
			// Aspect 0.5625 gives maxScale and 0.75 gives minScale. Lerp clamps, so wider or
			// narrower screens keep the nearer end.
			float t = (aspect - 0.5625f) / 0.1875f;
			camera.orthographicSize = Mathf.Lerp(maxScale, minScale, t);
		}
	}
}
