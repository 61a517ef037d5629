/*
 * Switches a character between Animator-driven and physics-driven states. AutoSetup fills bonesRB
 * and bonesColliders from the hierarchy, DeactivateRagdoll hands control back to the Animator with
 * the bones kinematic, ActivateRagdoll turns the Animator off and lets the bones simulate, and
 * RemoveRagdoll destroys the bone physics components. Activate, Deactivate and Remove all loop
 * over these arrays, so they must be filled first, by AutoSetup or by hand.
 */
using UnityEngine;

public class RagdollController : MonoBehaviour
{
    public Animator animator;
    public int ragdollLayer;
    public Rigidbody mainRB;
    public Rigidbody headRB;
    public Rigidbody[] bonesRB;
    public Collider mainCollider;
    public Collider[] bonesColliders;
    public float drag = 0.02f;
    public bool sleepMain = true;

    [ContextMenu("Deactivate")]
    public void DeactivateRagdoll()
    {
        animator.enabled = true;
        mainCollider.enabled = true;
        // While animated, the root body stays non-kinematic, so the whole character still moves
        // under physics as one body.
        mainRB.isKinematic = false;
        for (int i = 0; i < bonesRB.Length; i++)
        {
            bonesRB[i].isKinematic = true;
        }
        for (int i = 0; i < bonesColliders.Length; i++)
        {
            bonesColliders[i].enabled = false;
        }
    }

    [ContextMenu("Activate")]
    public void ActivateRagdoll(bool addForce = false)
    {
        animator.enabled = false;
        // With sleepMain off, the root collider and body stay live alongside the simulating bones.
        if (sleepMain)
        {
            mainCollider.enabled = false;
            mainRB.isKinematic = true;
        }
        for (int i = 0; i < bonesRB.Length; i++)
        {
            bonesRB[i].isKinematic = false;
            bonesRB[i].gameObject.layer = ragdollLayer;
        }
        for (int i = 0; i < bonesColliders.Length; i++)
        {
            bonesColliders[i].enabled = true;
        }
        // Pushes the head forward-and-down and then sideways along its own right axis, each force
        // scaled by the head's mass so it gets the same acceleration whatever its weight.
        if (addForce && headRB != null)
        {
            headRB.AddForce(((transform.forward + Vector3.down).normalized) * headRB.mass * 50f);
            headRB.AddRelativeForce((headRB.transform.right).normalized * headRB.mass * 50f);
        }
    }

    [ContextMenu("AutoSetup")]
    public void AutoSetup()
    {
        // parts
        Rigidbody[] rigidbodies = (animator != null) ? animator.gameObject.GetComponentsInChildren<Rigidbody>() : this.gameObject.GetComponentsInChildren<Rigidbody>();

        int number = 0;
        int colliders = 0;
        // rigidbodies
        bonesRB = new Rigidbody[rigidbodies.Length];
        // colliders
        bonesColliders = new Collider[rigidbodies.Length];
        for (int i = 0; i < rigidbodies.Length; i++)
        {
            // Only a rigidbody on this very object becomes the root; every other one found is
            // treated as a bone.
            if (rigidbodies[i].gameObject == this.gameObject)
            {
                mainRB = rigidbodies[i];
                if (mainRB.TryGetComponent<Collider>(out Collider collider))
                {
                    mainCollider = collider;
                }
            }
            else
            {
                if (rigidbodies[i].TryGetComponent<Collider>(out Collider collider))
                {
                    bonesColliders[colliders++] = collider;
                }
                bonesRB[number++] = rigidbodies[i];
                rigidbodies[i].gameObject.layer = ragdollLayer;
                rigidbodies[i].linearDamping = drag;
            }
        }
        System.Array.Resize(ref bonesRB, number);
        System.Array.Resize(ref bonesColliders, colliders);
    }

    [ContextMenu("Remove Ragdoll")]
    public void RemoveRagdoll()
    {
        for (int i = 0; i < bonesRB.Length; i++)
        {
            GameObject go = bonesRB[i].gameObject;
            if (go.TryGetComponent<Joint>(out Joint joint))
            {
                DestroyImmediate(joint);
            }
            if (go.TryGetComponent<Collider>(out Collider collider))
            {
                DestroyImmediate(collider);
            }
            DestroyImmediate(bonesRB[i]);
        }
        // With bonesRB now null, Activate, Deactivate or Remove need AutoSetup to run again first.
        bonesRB = null;
    }
}
