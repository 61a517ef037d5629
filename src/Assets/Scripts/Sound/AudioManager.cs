/*
 * Plays sounds by cloning template AudioObjects from the sounds list into a reusable pool. A play
 * request looks up the template by ID and may be dropped by the collapse check. It then takes an
 * idle matching clone or makes one, randomizes the template, copies it onto the clone, scales the
 * volume by the player's sound or music setting and plays it. Update adds playing time to each
 * pooled clone so the collapse check can tell how recently a sound started. Background music is
 * tracked in currentMusic and cross-faded through volume ramps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class AudioManager : MonoBehaviour
{
    private static AudioManager instance;
    public static AudioManager Instance => instance;

    public List<AudioObject> sounds = new List<AudioObject>();
    public List<AudioObject> audioPool = new List<AudioObject>();
    public float autoBlandingSec = 1;
    
    private GameObject clones_root;

    private AudioObject currentMusic = null;
    
    /// <summary>
    /// A second manager removes only this component and skips setup; the first links every template
    /// to itself and deactivates it so the templates stay silent.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            Destroy(this);
            return;
        }

        foreach (AudioObject obj in sounds)
        {
            obj.manager = this;
            obj.Deactivate();
        }
    }
    
    void Update()
    {
        for (int i = 0; i < audioPool.Count; i++)
        {
            if(audioPool[i] == null) continue;
            // Only playing clones age; lifeTime is what NeedCollapse compares against
            // collapseTime.
            if (audioPool[i].IsPlaying())
                audioPool[i].lifeTime += Time.deltaTime;
        }
    }
    
    /// <summary>
    /// The static entry points do nothing when no manager exists.
    /// </summary>
    public static void PlayAudio(string _id)
    {
        if(Instance != null)
            Instance.PlayAudioByID(_id);
    }
    
    public static void PlayAudio(string _id, float delay)
    {
        if(Instance != null)
            Instance.StartTimer(delay, () =>
            {
                Instance.PlayAudioByID(_id);
            }); 
    }

    public static void PlayAudio(string _id, Vector3 point)
    {
        if(Instance != null)
            Instance.PlayAudioInPoint(_id, point);
    }
    
    public static void PlayAudio(string _id, Vector3 point, float delay)
    {
        if(Instance != null)
            Instance.StartTimer(delay, () =>
            {
                Instance.PlayAudioInPoint(_id, point);
            }); 
    }
    
    public void PlayAudioByID(string _id)
    {
        AudioObject original = sounds.GetItemByID(_id);

        if (original == null)
        {
            return;
        }

        if (NeedCollapse(original)) return;

        AudioObject audio = GetAudioFromPool(original);
        
        // Randomize runs on the template just before the clone is synchronized from it.
        original.Randomize();
        
        audio.Synchronize(original);
        UpdateAudioVolume(audio, original);
        audio.Play();
    }
    
    public void PlayAudioInPoint(string _id, Vector3 point)
    {
        AudioObject original = sounds.GetItemByID(_id);
        
        if (original == null)
        {
            return;
        }
        
        if (NeedCollapse(original)) return;
        
        AudioObject audio = GetAudioFromPool(original);
        
        original.Randomize();
        
        audio.Synchronize(original);
        UpdateAudioVolume(audio, original);
        audio.transform.position = point;
        audio.Play();
    }

    /// <summary>
    /// Besides dropping destroyed clones from the pool, this deactivates the GameObject of every
    /// clone that is not playing.
    /// </summary>
    private void CheckNullreferences()
    {
        List<AudioObject> clearList = new List<AudioObject>();
        for (int i = 0; i < audioPool.Count; i++)
        {
            if (audioPool[i] == null)
            {
                clearList.Add(audioPool[i]);
                continue;
            }

            if (!audioPool[i].IsPlaying())
            {
                audioPool[i].gameObject.SetActive(false);
            }

        }

        for (int i = 0; i < clearList.Count; i++)
        {
            audioPool.Remove(clearList[i]);
        }
    }

    private AudioObject GetAudioFromPool(AudioObject original)
    {
        // Cleans the pool first so the loop below never touches a destroyed clone.
        CheckNullreferences();
        foreach (AudioObject audio in audioPool)
        {
            if (audio.Equal(original) && !audio.IsPlaying())
            {
                return audio;
            }
        }

        // The parent for clones is created on the first miss and created again if it has been
        // destroyed.
        if (clones_root == null)
        {
            clones_root = new GameObject();
            clones_root.name = "AudioPool";
            clones_root.transform.position = Vector3.zero;
        }
        AudioObject clone = Instantiate(original, clones_root.transform);
        clone.SetID(original.ID);
        audioPool.Add(clone);
        return clone;
    }

    private bool NeedCollapse(AudioObject original)
    {
        // Collapse blocks a new play while an equal clone is playing and has run for less than
        // collapseTime seconds; with collapseTime 0.1, repeats within 0.1 s are dropped.
        if (!original.collapse) return false;
        
        foreach (AudioObject audio in audioPool)
        {
            if(audio == null) continue;
            
            if (audio.Equal(original) && audio.IsPlaying() && audio.lifeTime < original.collapseTime)
            {
                return true;
            }
        }

        return false;
    }

    private void UpdateAudioVolume(AudioObject audio, AudioObject original)
    {
        AudioSource originalSource = original.GetActiveAudioSource();
        AudioSource conditionSource = audio.GetActiveAudioSource();
        
        if(originalSource == null || conditionSource == null) return;
        
        // Volume is the template's volume times the player setting, e.g. 0.8 * 0.5 = 0.4; other
        // types keep whatever volume the clone already has.
        switch (audio.audioType)
        {
            case AudioObject.AudioType.Sound:
                conditionSource.volume = originalSource.volume * PlayerData.Instance.Sound;
                break;
            case AudioObject.AudioType.Music:
                conditionSource.volume = originalSource.volume * PlayerData.Instance.Music;
                break;
        }
    }

    private void UpdateAudioVolume(AudioObject audio)
    {
        // Finds the template matching this clone and skips clones that have none.
        AudioObject original = sounds.GetEqualItem(audio);
        
        if (original != null)
            UpdateAudioVolume(audio, original);
    }

    public void UpdateVolume(AudioObject.AudioType audioType)
    {
        foreach (AudioObject audio in audioPool)
        {
            if (audio.audioType == audioType)
            {
                UpdateAudioVolume(audio);
            }
        }
    }

    public Coroutine StartTimer(float time, UnityAction action)
    {
        if (time <= 0 || action == null)
        {
            return null;
        }

        return StartCoroutine(Timer_Coroutine(time, action));
    }
    
    private IEnumerator Timer_Coroutine(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        if (action != null)
            action();
    }

    public static void PlayMusic(string _id)
    {
        if (Instance != null)
            Instance.PlayBackgroundMusic(_id);
    }
    
    public static void PlayMusic(string _id, float lastTrackFadeTime = 2, float volumeUpTime = 2)
    {
        if (Instance != null)
            Instance.PlayBackgroundMusic(_id, lastTrackFadeTime, volumeUpTime);
    }
    
    public static void StopMusic(float lastTrackFadeTime = 2)
    {
        if (Instance != null)
        {
            if(Instance.currentMusic!=null)
                Instance.currentMusic.VolumeChange(0, lastTrackFadeTime, true);
        }
    }

    public void PlayBackgroundMusic(string _id, float lastTrackFadeTime = 2, float volumeUpTime = 2)
    { 
        {
            // Asking for the track that is already playing does nothing; otherwise the old track
            // fades to zero over lastTrackFadeTime while the new one ramps up.
            if (currentMusic != null && currentMusic.IsPlaying() && currentMusic.ID == _id) return;
            if(currentMusic!=null)
                currentMusic.VolumeChange(0, lastTrackFadeTime, true);

            currentMusic = PlayAudioSmooth(_id, volumeUpTime);
        }
    }

    public AudioObject PlayAudioSmooth(string _id, float time = 2)
    {
        AudioObject original = sounds.GetItemByID(_id);
        
        if (original == null)
        {
            return null;
        }
        
        // Unlike the one-shot paths, this one makes no collapse check.
        AudioObject audio = GetAudioFromPool(original);
        
        original.Randomize();
        
        audio.Synchronize(original);
        // Starts silent and ramps to the setting-scaled volume over time seconds.
        audio.SetVolume(0);
        audio.VolumeChange(CustomizedOriginalVolume(audio), time, false);
        audio.Play();
        return audio;
    }

    public float CustomizedOriginalVolume(AudioObject audio)
    {
        if (audio == null) return 0;

        AudioObject original = sounds.GetEqualItem(audio);
        if(original == null) return 0;
        
        AudioSource originalSource = original.GetActiveAudioSource();
        if(originalSource == null) return 0;
        
        // 0.5 is returned only for a type that is neither Sound nor Music.
        float targetVolume = 0.5f;
        switch (audio.audioType)
        {
            case AudioObject.AudioType.Sound:
                targetVolume = originalSource.volume * PlayerData.Instance.Sound;
                break;
            case AudioObject.AudioType.Music:
                targetVolume = originalSource.volume * PlayerData.Instance.Music;
                break;
        }

        return targetVolume;
    }

    public void MusicVolumeToPercent(float targetPercent, float time)
    {
        if (currentMusic == null) return;
        // targetPercent is a fraction of the scaled volume: 0.5 takes music set to 0.4 down to
        // 0.2.
        currentMusic.VolumeChange(CustomizedOriginalVolume(currentMusic) * targetPercent, time, false);
    }

    public void MusicRecoverVolume()
    {
        if (currentMusic == null) return;
        // Ramps back to the full scaled volume over a fixed 2 seconds.
        currentMusic.VolumeChange(CustomizedOriginalVolume(currentMusic) , 2, false);
    }
}
