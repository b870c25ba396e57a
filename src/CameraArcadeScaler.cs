/*
 * Eases the camera's orthographic size toward its starting size, enlarged by _arcadeOffset while
 * arcade mode is on, so toggling the mode zooms smoothly in either direction.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraArcadeScaler : MonoBehaviour
{
	[SerializeField]
	private float _arcadeOffset;

	private float _initialScale;

	private Camera _camera;

	private void Start()
	{
		_camera = GetComponent<Camera>();
		_initialScale = _camera.orthographicSize;
	}

	private void Update()
	{
		float targetSize = _initialScale;
		if (UserDetails.ARCADEMODE)
		{
			targetSize += _arcadeOffset;
		}
		_camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, targetSize, Time.deltaTime * 10f);
	}
}
