using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ScaleUpAnimationControl : MonoBehaviour
{
    // speed to scale up/down
    [SerializeField]
    private float speed = 1f;
    // control the activation of gameobject
    [SerializeField]
    private bool controlActivation = true;
    // coroutine pointer
    Coroutine scaleUpCoroutine;
    // coroutine pointer
    Coroutine scaleDownCoroutine;

    // scale up the object from 0s to the final size
    public void ScaleUp(MonoBehaviour starter)
    {
        if (controlActivation)
            gameObject.SetActive(true);
        // Any running scale-down is stopped first so two coroutines never drive localScale at
        // once.
        ScaleDownStop(starter);
        // Skips when a scale-up is already running or x is already 1.
        if (scaleUpCoroutine == null && gameObject.transform.localScale.x != 1f)
        {
            // The coroutine runs on starter, so stopping it needs that same starter, and disabling
            // starter halts the scaling.
            scaleUpCoroutine = starter.StartCoroutine(Scale_Coroutine(Vector3.one, () => { scaleUpCoroutine = null; }));
        }
    }

    // check if the scaleup has finished
    public bool ScaleUpReady()
    {
        return gameObject.transform.localScale == Vector3.one;
    }

    // scale up immediately
    public void ScaleUpFast()
    {
        gameObject.transform.localScale = Vector3.one;
    }

    // stop the scaleup coroutine
    void ScaleUpStop(MonoBehaviour starter)
    {
        if (scaleUpCoroutine != null)
        {
            starter.StopCoroutine(scaleUpCoroutine);
            scaleUpCoroutine = null;
        }
    }

    // scale down the object from the final size to 0s
    public void ScaleDown(MonoBehaviour starter)
    {
        ScaleUpStop(starter);
        if (scaleDownCoroutine == null && gameObject.transform.localScale.x != 0f)
        {
            // Deactivation waits until the scale has actually reached zero.
            scaleDownCoroutine = starter.StartCoroutine(Scale_Coroutine(Vector3.zero, () =>
            {
                if (controlActivation)
                    gameObject.SetActive(false);
                scaleDownCoroutine = null;
            }));
        }
    }

    // check if the scaledown has finished
    public bool ScaleDownReady()
    {
        return gameObject.transform.localScale == Vector3.zero;
    }

    // scale down immediately
    public void ScaleDownFast()
    {
        gameObject.transform.localScale = Vector3.zero;
    }

    // stop the scaledown coroutine
    void ScaleDownStop(MonoBehaviour starter)
    {
        if (scaleDownCoroutine != null)
        {
            starter.StopCoroutine(scaleDownCoroutine);
            scaleDownCoroutine = null;
        }
    }

    // coroutine that takes the object localscale to the target directly
    IEnumerator Scale_Coroutine(Vector3 target, UnityAction end_action)
    {
        while (this.gameObject.transform.localScale != target)
        {
            // Unscaled time keeps this moving while Time.timeScale is 0. The step is a distance,
            // so zero to one (length about 1.73) takes about 1.73 seconds at speed 1.
            this.gameObject.transform.localScale = Vector3.MoveTowards(this.gameObject.transform.localScale, target, Time.unscaledDeltaTime * speed);
            yield return new WaitForEndOfFrame();
        }
        if (end_action != null)
        {
            end_action.Invoke();
        }
    }
}
