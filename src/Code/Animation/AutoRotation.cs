/*
 * Spins the object in place around axis, turning speed degrees per second.
 */
using UnityEngine;

public class AutoRotation : MonoBehaviour
{
    public float speed = 1f;
    public Vector3 axis;

    private void Update()
    {
        transform.RotateAround(transform.position, axis, speed * Time.deltaTime);
    }
}
