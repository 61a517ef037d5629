/*
 * Makes hair strands sway with the root's movement. Start builds one AnimatedCurl per Curl, with a
 * HairCurlPart for each bone; every part gets a hidden, childless clone under the same parent that
 * keeps the rest pose. LateUpdate runs after animation and turns each bone toward a blend of its
 * clone's up vector and its own recent motion. The sway fades out while the root stands still and
 * comes back at full strength as soon as it moves.
 */
using System.Collections.Generic;
using UnityEngine;

public class HairPhysic : MonoBehaviour
{
    public List<Curl> curles = new List<Curl>();
    [Range(0f, 1f)]
    public float elasticity = 1f;
    public float elasticity2 = 1f;
    [Min(0.01f)]
    public float antidrag = 1f;
    public Vector2 curlRandomFactor = new Vector2(0.7f, 1.2f);
    List<AnimatedCurl> animated = new List<AnimatedCurl>();
    Vector3 rootLastPosition;
    public float fade_timer = 3f;
    /// <summary>
    /// fade_timer counts down from this value while the root is still, and its ratio to it scales
    /// how strongly bones follow motion.
    /// </summary>
    private float FADE_TIMER_MAX = 10f;

    // Use this for initialization
    void Start()
    {
        for (int j = 0; j < curles.Count; j++)
        {
            AnimatedCurl ac = new AnimatedCurl();
            ac.chain = new List<HairCurlPart>();
            //create pair
            for (int i = 0; i < curles[j].chain.Count; i++)
            {
                HairCurlPart part = new HairCurlPart();
                part.transform = curles[j].chain[i];
                part.origParent = part.transform.parent;

                // The clone copies the bone's current local pose under the same parent, so it
                // follows the parent's motion as a rest reference. Its renderer is hidden and its
                // children destroyed, leaving a bare transform.
                part.clone = Instantiate(curles[j].chain[i], part.origParent);
                if(part.clone.TryGetComponent<Renderer>(out Renderer render))
                {
                    render.enabled = false;
                }
                for (int child = 0; child < part.clone.childCount; child++)
                {
                    Destroy(part.clone.GetChild(child).gameObject);
                }

                part.origLocalPosition = part.transform.localPosition;
                part.origLocalEuler = part.transform.localEulerAngles;
                part.origForward = part.transform.parent.forward - part.transform.forward;

                part.origMatrix = part.transform.localToWorldMatrix;
                part.origLocalRotation = part.transform.localRotation;

                part.originalUp = part.transform.up;
                part.lastUp = part.transform.up;

                part.randomMultiplier = Random.Range(0.5f, 1.7f);
                // Seeding lastPosition two units behind the root gives the first frame a trailing
                // motion vector.
                part.lastPosition = part.transform.position - this.transform.forward * 2;
                part.lastRotation = part.transform.rotation;
                part.localEulerY = part.transform.localEulerAngles.y;

                ac.chain.Add(part);
            }
            ac.randomMultiplier = Random.Range(curlRandomFactor.x, curlRandomFactor.y);
            animated.Add(ac);
        }
        rootLastPosition = transform.position;
        fade_timer = FADE_TIMER_MAX;
    }

    void LateUpdate()
    {
        HairPhysicsProcess();
    }

    void HairPhysicsProcess()
    {
        // The root's position change taken as last minus current: moving from (0,0,0) to (0,0,1)
        // gives (0,0,-1).
        Vector3 offset = rootLastPosition - transform.position;
        // Equality is exact, so any movement at all resets the timer. After 10 still seconds the
        // timer stops at or just under zero, the motion blend drops to about zero and bones settle
        // along their clone's up.
        if (rootLastPosition == transform.position)
        {
            if (fade_timer > 0)
            {
                fade_timer -= Time.deltaTime;
            }
        }
        else
        {
            fade_timer = FADE_TIMER_MAX;
        }
        for (int i = 0; i < animated.Count; i++)
        {
            AnimatedCurl ac = animated[i];
            for (int j = 0; j < ac.chain.Count; j++)
            {
                HairCurlPart part = ac.chain[j];
                // The target up is the clone's up blended toward a motion vector, with weight
                // elasticity2 × deltaTime × fade_timer / 10. elasticity picks between the bone's
                // trailing position vector and its last up, both corrected by offset.
                // FromToRotation turns the current rotation so its up matches that target.
                Quaternion quat = Quaternion.FromToRotation(part.transform.up, Vector3.Lerp(part.clone.up, Vector3.Lerp(part.lastPosition - part.transform.position - offset, part.lastUp - offset, elasticity),elasticity2 * Time.deltaTime * fade_timer / FADE_TIMER_MAX)) * part.transform.rotation;
                // Each bone eases from its last rotation by a factor that grows toward the root:
                // with 4 bones, bone 0 gets 2× and bone 3 gets 1.25×, further scaled by the curl's
                // random multiplier and antidrag.
                part.transform.rotation = Quaternion.Lerp(part.lastRotation, quat, Time.deltaTime * ac.randomMultiplier * antidrag * (1f + ((float)(ac.chain.Count - j) / (float)ac.chain.Count)));
                part.transform.localEulerAngles = part.transform.localEulerAngles.ToY(part.localEulerY);
                part.inertia = part.lastPosition - part.transform.position;

                // These values feed next frame's motion vector and rotation easing, so they are
                // stored only after the rotation is applied.
                part.lastPosition = part.transform.position;
                part.lastRotation = part.transform.rotation;
                part.lastUp = part.transform.up;
            }
        }
        // Stored after all curls are processed, so next frame's offset measures exactly one frame
        // of root movement.
        rootLastPosition = transform.position;
    }
}

[System.Serializable]
public class HairCurl
{
    public List<Transform> chain = new List<Transform>();
}

[System.Serializable]
public class HairCurlPart
{
    public Transform transform;
    public Transform origParent;
    public Transform clone;
    public Vector3 origLocalPosition;
    public Vector3 origLocalEuler;
    public Vector3 origForward;
    public Matrix4x4 origMatrix;
    public Vector3 lastPosition;
    public Quaternion lastRotation;
    public Vector3 lastVectorInertia;
    public Vector3 originalUp;
    public Quaternion origLocalRotation;
    public Vector3 inertia;
    public Vector3 lastUp;
    public float randomMultiplier = 1;
    public float localEulerY;
}

/// <summary>
/// One strand's bone records, plus a per-strand speed factor drawn from curlRandomFactor in Start.
/// </summary>
[System.Serializable]
public class AnimatedCurl
{
    public List<HairCurlPart> chain;
    public float randomMultiplier = 1;
}
