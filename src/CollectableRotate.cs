/*
 * Spins the object about the world Y axis at speed degrees per second.
 */
using UnityEngine;

public class CollectableRotate : MonoBehaviour
{
    [SerializeField] private float speed;

    void Update()
    {
        transform.Rotate(0, Time.deltaTime * speed, 0, Space.World);
    }

}
