/*
 * Holds one bone's rest position and eases its local height toward a target over 0.2 seconds:
 * ImpactStart pushes it down, Relax sends it back, and ImpactUpdate steps it each frame.
 */
using System;
using UnityEngine;

[Serializable]
public class ImpactBone
{
    public float parameter = 0.5f;
    public Transform bone;
    public Vector3 origLocalPos;
    public Vector3 origGlobalPos;
    public float startPosY;
    public float targetPosY;

    public bool finished;
    public float timer;

    public void ImpactStart(float maxDepth)
    {
        startPosY = bone.transform.localPosition.y;
        // Larger parameter sinks deeper: origLocalPos.y 1, maxDepth 0.3 and parameter 0.5 give a
        // target of 0.85.
        targetPosY = (origLocalPos.y - maxDepth * parameter);
        
        timer = 0;
        finished = false;
    }

    public void Relax()
    {
        startPosY = bone.transform.localPosition.y;
        targetPosY = origLocalPos.y;
        
        timer = 0;
        finished = false;
    }

    public void ImpactUpdate(float deltaTime)
    {
        if (finished) return;
        if (timer < 0.2f)
        {
            timer += deltaTime;
            bone.transform.localPosition = bone.transform.localPosition.ToY(Mathf.Lerp(startPosY, targetPosY, timer / 0.2f));
        }
        else
            finished = true;
    }
}
