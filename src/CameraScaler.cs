/*
 * Scales this object each frame, in the editor too, from min up to max as the screen gets narrower
 * than 768:1024.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraScaler : MonoBehaviour 
{
    [SerializeField]
    private float min;
    [SerializeField]
    private float max;
    [SerializeField]
    private float distance;

	// Update is called once per frame
	private void Update ()
    {
        const float ratio = 768f / 1024f;
        float current = (float)Screen.width / (float)Screen.height;
        // For example, 1080x1920 gives 0.75 - 0.5625 = 0.1875; with distance 0.25 that is 0.75 of
        // the way to max.
        float scale = Mathf.Clamp(ratio - current, 0f, distance) / distance;
        scale = Mathf.Lerp(min, max, scale);
        transform.localScale = new Vector3(scale, scale, 1f);
	}
}
