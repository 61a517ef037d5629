/*
 * A list of clips; AudioTemplate.Setup picks one at random when the list is not empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioRandomClips
{
    public List<AudioClip> clips = new List<AudioClip>();
}
