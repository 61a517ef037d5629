/*
 * Groups clip data of one audio type with a pool of templates cloned from a prefab, and picks
 * random data while avoiding recently used entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class AudioList
{
    public string name;
    public AudioType type;
    
    public List<AudioData> audioList = new List<AudioData>();
    public List<AudioTemplate> pool = new List<AudioTemplate>();
    public AudioTemplate audioTemplatePrefab;
    
    public AudioData GetRandomData()
    {
        if (audioList.Count == 0) return null;
        return audioList[Random.Range(0, audioList.Count)];
    }

    public AudioData GetRandomData(ref List<AudioData> exceptList)
    {
        if (audioList.Count == 0) return null;

        // Once every entry is excluded, the history restarts and keeps only the last pick so it
        // does not repeat at once: with A, B, C and history [A, B, C], the pick comes from A or B.
        if (exceptList.Count == audioList.Count)
        {
            if (audioList.Count == 1)
                exceptList.Clear();
            else
            {
                AudioData lastTrack = exceptList[exceptList.Count - 1];
                exceptList.Clear();
                exceptList.Add(lastTrack);
            }
        }

        List<AudioData> weightedAudioList = new List<AudioData>();
        
        for (int i = 0; i < audioList.Count; i++)
        {
            if (!exceptList.Contains(audioList[i]))
            {
                weightedAudioList.Add(audioList[i]);
            }
        }
        

        return weightedAudioList[Random.Range(0, weightedAudioList.Count)];
    } 
    
    public AudioData GetRandomDataTheme(ref List<AudioData> exceptList, string theme)
    {
        if (audioList.Count == 0) return null;

        List<AudioData> weightedAudioList = new List<AudioData>();

        int cnt = 0;
        for (int i = 0; i < audioList.Count; i++)
        {
            // The theme is a clip-name prefix, so "night" matches "night_2" but not "nig"; an
            // empty theme matches every clip.
            if (theme == "" || ((audioList[i].clip.name.Length >= theme.Length) &&(audioList[i].clip.name.Substring(0,theme.Length) == theme)))
            {
                cnt++;
            }
        }

        if (cnt == 0) return null;

        // cnt is the number of theme tracks; when the history reaches it, the history restarts
        // with only the last pick kept, or empty when the theme has one track.
        if (exceptList.Count >= cnt)
        {
            if (cnt == 1)
                exceptList.Clear();
            else
            {
                AudioData lastTrack = exceptList[exceptList.Count - 1];
                exceptList.Clear();
                exceptList.Add(lastTrack);
            }
        }
        
        for (int i = 0; i < audioList.Count; i++)
        {
            if (!exceptList.Contains(audioList[i]))
            {
                if (theme == "" || (audioList[i].clip.name.Length >= theme.Length) &&
                    (audioList[i].clip.name.Substring(0, theme.Length) == theme))
                {
                    weightedAudioList.Add(audioList[i]);
                }
            }
        }
        

        return weightedAudioList[Random.Range(0, weightedAudioList.Count)];
    }

    public AudioTemplate GetTemplate(Transform parent)
    {
        // Reuses the first live, idle template; otherwise clones the prefab under parent and
        // records the prefab on the clone.
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i]!=null && !pool[i].IsPlaying)
            {
                return pool[i];
            }
        }
        AudioTemplate clone = GameObject.Instantiate(audioTemplatePrefab, parent);
        clone.originalTemplate = audioTemplatePrefab;
        pool.Add(clone);

        return clone;
    }
    
    public AudioTemplate GetCollapsedTemplate(AudioData _data)
    {
        foreach (AudioTemplate audio in pool)
        {
            // Compares the template's original with _data by reference, and counts a template only
            // while it plays and its lifeTime is under collapseTime.
            if (audio != null && audio.original == _data && audio.IsPlaying && audio.lifeTime < _data.collapseTime)
            {
                return audio;
            }
        }

        return null;
    }
}
