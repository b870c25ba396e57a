/*
 * On enable, aims the transform along the angle Euler rotation and backs it away from lookAt by
 * distance.
 */
using UnityEngine;

public class CameraView : MonoBehaviour
{
	[SerializeField]
	private Vector3 lookAt;

	[SerializeField]
	private float distance;

	[SerializeField]
	private Vector3 angle;

	private void OnEnable()
	{
		base.transform.rotation = Quaternion.Euler(angle);
		base.transform.position = lookAt - base.transform.forward * distance;
	}
}
