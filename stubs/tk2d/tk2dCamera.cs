// Stand-in for 2D Toolkit's cameras (tk2dCamera, tk2dCameraSettings, tk2dCameraAnchor): viewport and extents data.
using System;
using UnityEngine;

[Serializable]
public class tk2dCameraSettings
{
	public float orthographicSize = 10f;
	public Rect rect = new Rect(0, 0, 1, 1);
}

public class tk2dCamera : MonoBehaviour
{
	public tk2dCameraSettings CameraSettings = new tk2dCameraSettings();

	public Rect ScreenExtents
	{
		get
		{
			float h = 2f * CameraSettings.orthographicSize, w = h * Screen.width * CameraSettings.rect.width / (Screen.height * CameraSettings.rect.height);
			return new Rect(-w / 2f, -h / 2f, w, h);
		}
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	public Vector2 AnchorOffsetPixels { get; set; }
}
