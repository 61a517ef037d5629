/*
 * Drives one pooled sound source. Setup picks a clip, a random one from randomData when that has
 * any and otherwise data.clip, and sets the volume to data.volume times the given volume.
 * UpdateControl, fed each frame's delta time, advances lifeTime and any fade in progress. Fade
 * lowers the volume at a speed that reaches zero one second from the current level, for example
 * 0.6 per second from 0.6, and then stops the source.
 */
using UnityEngine;

public class AudioTemplate : MonoBehaviour
{
    private const float FADE_TIME = 1f;

    public AudioSource audioSource;
    public AudioTemplate originalTemplate;
    public AudioData original;
    public float lifeTime;

    private bool fading;
    private float fadeSpeed;

    public bool IsPlaying => audioSource.isPlaying;

    public void Setup(AudioData data, float volume)
    {
        AudioClip clip = data.clip;
        if (data.randomData != null && data.randomData.clips.Count > 0)
            clip = data.randomData.clips[Random.Range(0, data.randomData.clips.Count)];

        audioSource.clip = clip;
        audioSource.volume = data.volume * volume;
        original = data;
        lifeTime = 0;
        fading = false;
    }

    public void Play()
    {
        audioSource.Play();
    }

    public void UpdateControl(float deltaTime)
    {
        lifeTime += deltaTime;
        if (!fading) return;

        audioSource.volume = Mathf.MoveTowards(audioSource.volume, 0, fadeSpeed * deltaTime);
        if (audioSource.volume <= 0)
        {
            fading = false;
            audioSource.Stop();
        }
    }

    public void UpdateVolume(float volume)
    {
        if (original != null)
            audioSource.volume = original.volume * volume;
    }

    public void Fade()
    {
        fading = true;
        fadeSpeed = audioSource.volume / FADE_TIME;
    }
}
