/*
 * Serializable pairing of one audio type with a list of templates.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioTemplateList
{
    public AudioType type;
    public List<AudioTemplate> list = new List<AudioTemplate>();
}
