using UnityEngine;
using System.Collections.Generic;

public class AnimationCurvesTool : MonoBehaviour
{
    [SerializeField] private AnimationClip clip;
    [SerializeField] private string property;
    [SerializeField] private AnimationCurve curve;

    public List<AnimationCurveData> saved = new List<AnimationCurveData>();

    [ContextMenu("GetCurve")]
    public void GetCurve()
    {
#if UNITY_EDITOR
        foreach (var binding in UnityEditor.AnimationUtility.GetCurveBindings(clip))
        {
            if (binding.propertyName == property)
            {
                curve = UnityEditor.AnimationUtility.GetEditorCurve(clip, binding);
            }
        }
#endif
    }

    [ContextMenu("ShowProperty")]
    public void ShowProperty()
    {
#if UNITY_EDITOR
        foreach (var binding in UnityEditor.AnimationUtility.GetCurveBindings(clip))
        {
            Debug.Log(binding.path + " " + binding.propertyName);
        }
#endif
    }

    [ContextMenu("SaveInList")]
    public void SaveCurrentData()
    {
        if (clip == null)
        {
            Debug.LogError("No animation clip selected.");
            return;
        }
        if (curve == null)
        {
            Debug.LogError("Curve is null.");
            return;
        }
        AnimationCurveData newData = new AnimationCurveData();
        newData.clip = clip;
        newData.curve = curve;
        newData.property = property;
        saved.Add(newData);
    }

    public AnimationCurveData GetDataByID(string id)
    {
        for (int i = 0; i < saved.Count; i++)
        {
            if (saved[i].id == id)
            {
                return saved[i];
            }
        }

        return null;
    }
}

[System.Serializable]
public class AnimationCurveData
{
    public string id;
    public AnimationClip clip;
    public string property;
    public AnimationCurve curve;
}
