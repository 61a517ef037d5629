/*
 * Makes a surface sag and tilt under a player. Each listed bone gets an ImpactBone whose depth
 * scale is its horizontal distance from this object divided by the largest such distance, so the
 * farthest bone sinks deepest. While the player touches the surface, the bone nearest the contact
 * sinks and the root rotates partway toward it. When contact ends, that bone relaxes and the root
 * turns back. Update advances every bone's easing and turns the root at 10 degrees per second.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterLeave : MonoBehaviour
{
    private List<ImpactBone> impactBones = new List<ImpactBone>();
    public List<Transform> bones;
    private ImpactBone currentImpact;
    public GameObject calcGO;
    
    private Vector3 origUP;
    private Vector3 origCenter;
    
    public Quaternion targetRootRotation;
    public Quaternion origRootRotation;

    void Start()
    {
        List<float> relevance = new List<float>();
        float maxDist = 0;
        
        for (int i = 0; i < bones.Count; i++)
        {
            ImpactBone impactBone = new ImpactBone();
            impactBone.bone = bones[i];
            impactBone.origLocalPos = bones[i].localPosition;
            impactBone.origGlobalPos = bones[i].position;
            // Starts finished so ImpactUpdate leaves the bone alone until the first impact.
            impactBone.finished = true;
            impactBones.Add(impactBone);
            
            relevance.Add(transform.position.DistanceXZ(bones[i].transform.position));
            if (relevance[i] > maxDist)
                maxDist = relevance[i];
        }

        for (int i = 0; i < impactBones.Count; i++)
        {
            impactBones[i].parameter = relevance[i] / maxDist;
        }
        
        // Helper object used only to build a look rotation whose up vector drives the tilt in
        // Impact.
        calcGO = new GameObject();
        calcGO.transform.position = transform.position;
        origUP = transform.up;
        origCenter = transform.position;

        currentImpact = null;
        targetRootRotation = transform.rotation;
        origRootRotation = transform.rotation;
    }

    private void OnCollisionStay(Collision other)
    {
        if(other.gameObject.tag != "Player") return;
        // Runs on every contact frame, but Impact only acts when the nearest bone changes.
        Impact(other.transform.position);
    }

    private void OnCollisionExit(Collision other)
    {
        if(other.gameObject.tag != "Player") return;
        if (currentImpact != null)
        {
            currentImpact.Relax();
            currentImpact = null;
        }

        targetRootRotation = origRootRotation;
    }

    void Update()
    {
        for (int i = 0; i < impactBones.Count; i++)
        {
            impactBones[i].ImpactUpdate(Time.deltaTime);
        }
        
        if (!transform.rotation.Equals(targetRootRotation))
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRootRotation, 10 * Time.deltaTime);
    }

    public void Impact(Vector3 point)
    {
        ImpactBone imp = NearestBone(point);
        if (imp == null) return;
        // Restarting only for a new bone keeps an ongoing sink from resetting each frame; the
        // previous bone is relaxed first.
        if (currentImpact != imp)
        {
            if (currentImpact != null) currentImpact.Relax();
            imp.ImpactStart(0.3f);
            currentImpact = imp;
            if (currentImpact.parameter > 0)
            {
                // Looks from the root toward a point 0.3 below the bone's rest position, so
                // calcGO's up vector tips toward that bone.
                calcGO.transform.rotation = Quaternion.LookRotation(currentImpact.origGlobalPos.ToY(currentImpact.origGlobalPos.y - 0.3f) - transform.position);
                // Blends the rest up vector toward that tipped up by parameter*0.7 (70% for the
                // farthest bone) and applies the turn on top of the current rotation.
                targetRootRotation = Quaternion.FromToRotation(transform.up,
                    Vector3.Lerp(origUP, calcGO.transform.up, currentImpact.parameter * 0.7f)) * transform.rotation;
            }
            else
            {
                targetRootRotation = origRootRotation;
            }
        }
    }

    public ImpactBone NearestBone(Vector3 point)
    {
        // If the first entry is null, 100 becomes the squared-distance limit a bone must beat.
        float minDist = 100;
        ImpactBone minDistBone = null;
        if (impactBones.Count > 0)
        {
            if (impactBones[0] != null)
            {
                minDist = point.SqrDistanceXZ(impactBones[0].bone.position);
                minDistBone = impactBones[0];
            }
        }
        else
            return null;

        for (int i = 1; i < impactBones.Count; i++)
        {
            if (impactBones[i] != null)
            {
                float xD = point.SqrDistanceXZ(impactBones[i].bone.position);
                if (xD < minDist)
                {
                    minDist = xD;
                    minDistBone = impactBones[i];
                }
            }
        }

        return minDistBone;
    }
}
