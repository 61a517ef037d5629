// Stand-in for Unity: Animator (parameters only, no playback), AnimationClip, AnimationCurve, Renderer, silent audio
// (AudioClip, AudioSource), and the editor's AnimationUtility for AnimationCurvesTool.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float speed, normalizedTime;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] internal float normalizedTime;
        public bool applyRootMotion;

        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
        public void SetTrigger(string name) => parameters[name] = true;
        /// <summary>
        /// Always reports speed 1 and the internal normalizedTime, whatever the layer; Unity
        /// reports the state actually playing on that layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { speed = 1, normalizedTime = normalizedTime };
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    // Linear between keys, clamped outside them.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Length - 1].value;
        }
    }

    public class AnimationClip : Object
    {
        internal readonly List<(UnityEditor.EditorCurveBinding binding, AnimationCurve curve)> curves = new List<(UnityEditor.EditorCurveBinding, AnimationCurve)>();
        /// <summary>
        /// Fixed at 1 and writable here; in Unity, length is read-only and comes from the clip's
        /// content.
        /// </summary>
        public float length = 1;
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.binding.path == relativePath && c.binding.propertyName == propertyName);
            curves.Add((new UnityEditor.EditorCurveBinding { path = relativePath, type = type, propertyName = propertyName }, curve));
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
        /// <summary>
        /// Always true, without loading anything.
        /// </summary>
        public bool LoadAudioData() => true;
    }

    // Silent: isPlaying from Play until the clip's length has passed in game time (looping: until Stop).
    public class AudioSource : Behaviour
    {
        [NonSerialized] bool playing;
        [NonSerialized] float startTime;
        public AudioClip clip;
        public float volume = 1;
        public bool loop;

        public bool isPlaying => playing && gameObject.activeInHierarchy && clip != null && (loop || Time.time - startTime < clip.length);
        /// <summary>
        /// Keeps growing past the clip's end and while looping; in Unity, time is the playback
        /// position within the clip.
        /// </summary>
        public float time => playing ? Time.time - startTime : 0;
        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }
        public void Stop() => playing = false;
    }
}

namespace UnityEditor
{
    public struct EditorCurveBinding
    {
        public string path, propertyName;
        public Type type;
    }

    public static class AnimationUtility
    {
        public static EditorCurveBinding[] GetCurveBindings(UnityEngine.AnimationClip clip) => clip.curves.ConvertAll(c => c.binding).ToArray();
        public static UnityEngine.AnimationCurve GetEditorCurve(UnityEngine.AnimationClip clip, EditorCurveBinding binding)
            => clip.curves.Find(c => c.binding.path == binding.path && c.binding.propertyName == binding.propertyName).curve;
    }
}
