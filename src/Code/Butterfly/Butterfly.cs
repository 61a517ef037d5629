/*
 * Flies the object along one spline's knots. Fly picks a random track if none is set, draws an
 * upward-biased offset and starts the coroutine, which steers in straight lines toward each knot
 * in turn and deactivates the object at the last one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Splines;

public class Butterfly : MonoBehaviour
{
    public List<SplineContainer> tracks = new List<SplineContainer>();
    public Animator animator;
    public float speed;
    public SplineContainer track;
    Vector3 offset = Vector3.zero;

    private void Start()
    {
        animator.SetFloat("speed_multiplier", Random.Range(0.8f, 1.25f));
    }

    public void Fly()
    {
        animator.SetBool("move", true);
        if (track == null)
        {
            track = tracks[Random.Range(0, tracks.Count)];
        }
        // The offset lies on a sphere of radius 2 with y made positive, so the path shifts up to 2
        // units but never below the spline.
        offset = Random.onUnitSphere * 2f;
        offset.y = Mathf.Abs(offset.y);
        StartCoroutine(FlySpline());
    }

    IEnumerator FlySpline()
    {
        // A knot counts as reached once it is within one frame's travel; speed 2 at 0.02 s per
        // frame ends the approach inside 0.04 units.
        float delta = speed * Time.deltaTime;
        List<BezierKnot> bezier_knots = track.Spline.ToList();
        Vector3 pos = track.transform.position + (Vector3)bezier_knots[0].Position + offset;
        // dir is taken once per knot, so the turn aims along the line from where that approach
        // began.
        Vector3 dir = pos - this.transform.position;
        while (Vector3.Distance(this.transform.position, pos) > delta)
        {
            this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(dir), 100f * Time.deltaTime);
            this.transform.position = Vector3.MoveTowards(this.transform.position, pos, speed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
            delta = speed * Time.deltaTime;
        }
        // Knot 0 was handled above; the same approach repeats for every remaining knot.
        for (int i = 1; i < bezier_knots.Count; i++)
        {
            pos = track.transform.position + (Vector3)bezier_knots[i].Position + offset;
            dir = pos - this.transform.position;
            delta = speed * Time.deltaTime;
            while (Vector3.Distance(this.transform.position, pos) > delta)
            {
                this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(dir), 100f * Time.deltaTime);
                this.transform.position = Vector3.MoveTowards(this.transform.position, pos, speed * Time.deltaTime);
                yield return new WaitForEndOfFrame();
                delta = speed * Time.deltaTime;
            }
        }
        this.gameObject.SetActive(false);
    }
}
