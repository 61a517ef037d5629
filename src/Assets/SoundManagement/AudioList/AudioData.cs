/*
 * Per-clip settings: ID is the clip's name, plus volume, collapse window and random-clip data.
 */
using UnityEngine;
using Random = UnityEngine.Random;

[System.Serializable]
public class AudioData
{
    public AudioClip clip;
    public string ID => clip.name;
    [Range(0, 1)]
    public float volume = 1;

    public bool collapse;
    public float collapseTime;
    public AudioRandomClips randomData;
}
