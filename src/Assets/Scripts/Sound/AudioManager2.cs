/*
 * Plays audio from typed sets, each holding clip data and a pool of reusable templates, and runs
 * background music by theme. A play request finds the data for an ID and type, skips it under the
 * collapse rule, takes an idle template from the set's pool and sets it up with the type's volume
 * multiplier. Update drops destroyed templates and advances each playing one. About every five
 * seconds it starts a new themed track if no music template is playing. lastMusic records played
 * tracks so picks avoid repeats until the theme's tracks run out.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

public class AudioManager2 : MonoBehaviour
{
    private static AudioManager2 instance;
    public static AudioManager2 main => instance;
    
    public List<AudioList> audioSet = new List<AudioList>();
    public string backgroundMusicTheme = "default";

    private float soundVolumeMultiplier = 1;
    private float musicVolumeMultiplier = 1;
    
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }
    }

    public void PreLoadClips()
    {
        for (int i = 0; i < audioSet.Count; i++)
        for (int j = 0; j < audioSet[i].audioList.Count; j++)
            audioSet[i].audioList[j].clip.LoadAudioData();
    }
    
    void Start()
    {
        // Volume comes from PlayerData when it exists; otherwise it comes from stored prefs, with
        // defaults of 0.5 for sound and 0.25 for music.
        if (PlayerData.Instance != null)
        {
            soundVolumeMultiplier = PlayerData.Instance.Sound;
            musicVolumeMultiplier = PlayerData.Instance.Music;
        }
        else
        {
            soundVolumeMultiplier = PlayerPrefs.GetFloat("tmp_sound", 0.5f);
            musicVolumeMultiplier = PlayerPrefs.GetFloat("tmp_music", 0.25f);
        }
    }

    /// <summary>
    /// Starting at 5 makes the first music check run on the second frame, because the test is
    /// strictly greater than 5.
    /// </summary>
    private float musicChangeControlTimer = 5;
    void Update()
    {
        // Runs backwards so RemoveAt does not shift unvisited entries, and runs before the next
        // loop so that loop never reads a destroyed template.
        for (int i = audioSet.Count - 1; i >= 0; i--)
        {
            List<AudioTemplate> pool = audioSet[i].pool;
            for (int j = pool.Count - 1; j >= 0; j--)
            {
                if (pool[j] == null)
                {
                    pool.RemoveAt(j);
                }
            }
        }
        
        for (int i = 0; i < audioSet.Count; i++)
        {
            List<AudioTemplate> pool = audioSet[i].pool;
            for (int j = 0; j < pool.Count; j++)
            {
                if (pool[j].IsPlaying)
                {
                    pool[j].UpdateControl(Time.deltaTime);
                }
            }
        }

        if (musicChangeControlTimer > 5)
        {
            musicChangeControlTimer = 0;
            BackgroundMusicControl();
        }
        else
            musicChangeControlTimer += Time.deltaTime;
            
    }

    //Useful methods
    public static void PlayClick()
    {
        main.PlayAudio("click", AudioType.UI);
    }
    
    // SOUND VOLUME UPDATE
    public void UpdateVolumeSettings(float sounds, float music)
    {
        // This overload applies only when there is no PlayerData, and the parameterless one below
        // only when there is, so exactly one of them has an effect.
        if (PlayerData.Instance == null)
        {
            soundVolumeMultiplier = sounds;
            musicVolumeMultiplier = music;
            for (int i = 0; i < audioSet.Count; i++)
            {
                float volume = GetVolumeMultiplier(audioSet[i].type);
                for (int j = 0; j < audioSet[i].pool.Count; j++)
                {
                    audioSet[i].pool[j].UpdateVolume(volume);
                }
            }
        }
    }

    public void UpdateVolumeSettings()
    {
        if (PlayerData.Instance != null)
        {
            soundVolumeMultiplier = PlayerData.Instance.Sound;
            musicVolumeMultiplier = PlayerData.Instance.Music;
            for (int i = 0; i < audioSet.Count; i++)
            {
                float volume = GetVolumeMultiplier(audioSet[i].type);
                for (int j = 0; j < audioSet[i].pool.Count; j++)
                {
                    audioSet[i].pool[j].UpdateVolume(volume);
                }
            }
        }
    }

    public float GetVolumeMultiplier(AudioType type)
    {
        // Every type other than Music, UI included, uses the sound multiplier.
        if (type == AudioType.Music)
            return musicVolumeMultiplier;
        else
            return soundVolumeMultiplier;
    }
    
    public AudioTemplate PlayAudio(string id)
    {
        // Plays with the type of the first set, in list order, that holds the ID; returns null if
        // no set does.
        for (int i = 0; i < audioSet.Count; i++)
        {
            List<AudioData> dataList = audioSet[i].audioList;
            for (int j = 0; j < dataList.Count; j++)
            {
                if (dataList[j].ID == id)
                {
                    return PlayAudio(id, audioSet[i].type);
                }
            }
            
        }

        return null;
    }
    
    public AudioTemplate PlayAudio(string id, AudioType type)
    {
        AudioList set = null;
        AudioData data = GetAudioData(id, type, ref set);
        return PlayAudio(data, type, set);
    }
    
    public AudioData GetAudioData(string id, AudioType type)
    {
        AudioList set = null;
        return GetAudioData(id, type, ref set);
    }
    public AudioData GetAudioData(string id, AudioType type, ref AudioList set)
    {
        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == type)
            {
                // set ends up as the set holding the found data, which PlayAudio needs for its
                // pool; on a miss it is reset to null.
                set = audioSet[i];
                List<AudioData> dataList = audioSet[i].audioList;
                for (int j = 0; j < dataList.Count; j++)
                {
                    if (dataList[j].ID == id)
                    {
                        return dataList[j];
                    }
                }
            }
        }

        set = null;
        return null;
    }

    public AudioTemplate PlayAudio(AudioData data, AudioType type, AudioList set)
    {
        if(data == null)
            return null;
        
        // A collapsing clip is skipped while a template of it is playing and younger than
        // collapseTime.
        if (data.collapse && set.GetCollapsedTemplate(data)!=null)
            return null;
        
        // Templates taken on this path get no parent.
        AudioTemplate audio = set.GetTemplate(null);
        if (audio == null) return null;
        float volume = GetVolumeMultiplier(type);
        audio.Setup(data, volume);
        audio.Play();
        return audio;
        
    }
    
    public AudioTemplate PlayAudioInWorld(string id, AudioType type, Vector3 pos, Transform parent= null)
    {
        AudioTemplate template = PlayAudio(id, type);
        if (template != null)
        {
            template.transform.position = pos;
            // SetParent keeps the world position just assigned; a null parent moves the template
            // to the scene root.
            template.transform.SetParent(parent);
        }

        return template;
    }

    private void BackgroundMusicControl()
    {
        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == AudioType.Music)
            {
                List<AudioTemplate> musicTemplates = audioSet[i].pool;
                for (int j = 0; j < musicTemplates.Count; j++)
                {
                    // Any music template reporting IsPlaying cancels the switch.
                    if (musicTemplates[j].IsPlaying)
                        return;
                }
            }
        }

        NextMusicTrack(false);
    }

    private List<AudioData> lastMusic = new List<AudioData>();
    
    public void StartBackgroundMusicTheme(string new_theme)
    {
        if (backgroundMusicTheme == new_theme)
        {
            return;
        }
        // Clearing the history lets the new theme pick from all of its tracks.
        lastMusic.Clear();
        
        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == AudioType.Music)
            {
                List<AudioTemplate> musicTemplates = audioSet[i].pool;
                for (int j = 0; j < musicTemplates.Count; j++)
                {
                    if (musicTemplates[j].IsPlaying)
                    {
                        // Only the first playing template in each music set is faded; the next
                        // track comes from an idle template.
                        musicTemplates[j].Fade();
                        break;
                    }
                        
                }
            }
        }

        backgroundMusicTheme = new_theme;
        NextMusicTrack(false);
    }

    public void NextMusicTrack(bool checkPlayingMusic)
    {
        if (checkPlayingMusic)
        {
            for (int i = 0; i < audioSet.Count; i++)
            {
                if (audioSet[i].type == AudioType.Music)
                {
                    List<AudioTemplate> musicTemplates = audioSet[i].pool;
                    for (int j = 0; j < musicTemplates.Count; j++)
                    {
                        if (musicTemplates[j].IsPlaying)
                        {
                            // When asked, all playing music stops at once instead of fading.
                            musicTemplates[j].audioSource.Stop();
                        }
                    }
                }
            }
        }

        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == AudioType.Music)
            {
                // Only the first Music set supplies tracks, and the picked track goes into
                // lastMusic so the next pick avoids it.
                AudioData randomTrack = audioSet[i].GetRandomDataTheme(ref lastMusic, backgroundMusicTheme);
                PlayAudio(randomTrack, AudioType.Music, audioSet[i]);
                lastMusic.Add(randomTrack);
                break;
            }
        }
    }
}
