/*
 * Each frame the follower snaps to the target's position, with no smoothing and no change to its
 * rotation.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 1f;
    [SerializeField] private float rotationSpeed = 1f;

    [SerializeField] private Transform target;
    [SerializeField] private Transform follower;

    // Update is called once per frame
    void Update()
    {
        follower.position = target.position;
    }
}
