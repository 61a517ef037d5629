/*
 * Plays one of the AudioSources under its GameObject, chosen by an index that Randomize draws and
 * Synchronize copies from another object. Play switches the object on and starts that source.
 * VolumeChange either sets the volume at once or records a target and a speed, and Update then
 * moves the volume toward the target each frame, optionally stopping the source on arrival. Every
 * accessor looks the sources up again, so an index past the current count simply yields no source.
 */
using UnityEngine;

public class AudioObject : MonoBehaviour
{
    public enum AudioType
    {
        Sound,
        Music
    }

    public AudioManager manager;
    [SerializeField] string id;
    public bool collapse;
    public float collapseTime;
    public float lifeTime;
    public AudioType audioType;

    private int activeIndex;
    private bool fading;
    private bool stopAtFadeEnd;
    private float targetVolume;
    private float fadeSpeed;

    public string ID => id;

    public void SetID(string _id)
    {
        id = _id;
    }

    private AudioSource[] Sources => GetComponentsInChildren<AudioSource>(true);

    public void Randomize()
    {
        // The integer overload excludes the upper bound, so with 3 sources the index is 0, 1 or 2.
        activeIndex = Random.Range(0, Sources.Length);
    }

    public void Synchronize(AudioObject original)
    {
        activeIndex = original.activeIndex;
    }

    public AudioSource GetActiveAudioSource()
    {
        AudioSource[] sources = Sources;
        if (activeIndex < 0 || activeIndex >= sources.Length) return null;
        return sources[activeIndex];
    }

    public bool Equal(AudioObject other)
    {
        return ID == other.ID;
    }

    public bool IsPlaying()
    {
        AudioSource source = GetActiveAudioSource();
        return source != null && source.isPlaying;
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void Play()
    {
        gameObject.SetActive(true);
        lifeTime = 0;
        AudioSource source = GetActiveAudioSource();
        if (source != null)
            source.Play();
    }

    public void SetVolume(float v)
    {
        AudioSource source = GetActiveAudioSource();
        if (source != null)
            source.volume = v;
    }

    public void VolumeChange(float target, float time, bool stopAtEnd)
    {
        AudioSource source = GetActiveAudioSource();
        if (source == null) return;

        if (time <= 0)
        {
            fading = false;
            source.volume = target;
            if (stopAtEnd)
                source.Stop();
            return;
        }

        fading = true;
        stopAtFadeEnd = stopAtEnd;
        targetVolume = target;
        // The speed is set so the whole change takes the given time: going from 1 to 0.25 over 3 s
        // gives 0.25 per second.
        fadeSpeed = Mathf.Abs(target - source.volume) / time;
    }

    void Update()
    {
        if (!fading) return;

        AudioSource source = GetActiveAudioSource();
        // A stopped or missing source ends the fade and leaves the volume where it was.
        if (source == null || !source.isPlaying)
        {
            fading = false;
            return;
        }

        source.volume = Mathf.MoveTowards(source.volume, targetVolume, fadeSpeed * Time.deltaTime);
        // Exact comparison works because MoveTowards returns the target itself once it is within
        // one step.
        if (source.volume == targetVolume)
        {
            fading = false;
            if (stopAtFadeEnd)
                source.Stop();
        }
    }
}
