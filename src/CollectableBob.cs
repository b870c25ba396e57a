/*
 * Bobs the object up and down in world space, moving it each frame by the change in a sine offset.
 */
using UnityEngine;

public class CollectableBob : MonoBehaviour
{
    [SerializeField] private float speed;
    [SerializeField] private float amount;

    private float previous;

    void Update()
    {
        float sin = Mathf.Sin(Time.time * speed) * amount;
        transform.Translate(0, sin - previous, 0, Space.World);
        previous = sin;
    }

}
