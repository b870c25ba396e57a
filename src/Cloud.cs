/*
 * Drifts left at movementSpeed units per second and jumps to limits.y once past limits.x, looping
 * forever.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
	[SerializeField]
	private float movementSpeed;

	[SerializeField]
	private Vector2 limits;

	private void Update()
	{
		Vector3 localPosition = base.transform.localPosition;
		localPosition.x -= movementSpeed * Time.deltaTime;
		if (localPosition.x < limits.x)
		{
			localPosition.x = limits.y;
		}
		base.transform.localPosition = localPosition;
	}
}
