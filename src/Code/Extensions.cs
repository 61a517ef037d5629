/*
 * Helpers for vectors on the ground plane, delayed callbacks and ID lookups in lists of
 * AudioObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public static class Extensions
{
    public static Vector3 ToY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static float SqrDistanceXZ(this Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    public static float DistanceXZ(this Vector3 a, Vector3 b)
    {
        return Mathf.Sqrt(a.SqrDistanceXZ(b));
    }

    /// <summary>
    /// Turns in the XZ plane: (1, 0, 0) turned by 90 gives (0, 0, 1), the opposite sense to
    /// Quaternion.Euler(0, 90, 0), which gives (0, 0, -1).
    /// </summary>
    public static Vector3 RotateFromY_Deg(this Vector3 v, float a)
    {
        float sin = Mathf.Sin(a * Mathf.Deg2Rad);
        float cos = Mathf.Cos(a * Mathf.Deg2Rad);
        return new Vector3(v.x * cos - v.z * sin, v.y, v.x * sin + v.z * cos);
    }

    /// <summary>
    /// Turns in the XY plane: (1, 0, 0) turned by 90 gives (0, 1, 0).
    /// </summary>
    public static Vector3 RotateFromZ_Deg(this Vector3 v, float a)
    {
        float sin = Mathf.Sin(a * Mathf.Deg2Rad);
        float cos = Mathf.Cos(a * Mathf.Deg2Rad);
        return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
    }

    /// <summary>
    /// Runs action after time seconds of scaled game time; stopping the returned coroutine cancels
    /// it.
    /// </summary>
    public static Coroutine StartTimer(this MonoBehaviour mb, float time, UnityAction action)
    {
        return mb.StartCoroutine(Timer_Coroutine(time, action));
    }

    private static IEnumerator Timer_Coroutine(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        if (action != null)
            action();
    }

    /// <summary>
    /// Returns the first entry whose ID matches, skipping null entries, or null if none matches.
    /// </summary>
    public static AudioObject GetItemByID(this List<AudioObject> list, string id)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null && list[i].ID == id)
                return list[i];
        }
        return null;
    }

    public static AudioObject GetEqualItem(this List<AudioObject> list, AudioObject item)
    {
        return list.GetItemByID(item.ID);
    }
}
