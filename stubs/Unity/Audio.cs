// Stands in for the Unity engine: audio. Sources hold their values and play nothing.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>Holds a clip and settings; isPlaying stays true for the clip's length in stand-in time (or until Stop when looping).</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        [NonSerialized] bool playing, paused;
        [NonSerialized] double startedAt;
        [NonSerialized] float pausedAt;

        public bool isPlaying { get { return playing && !paused && (loop || time < (clip?.length ?? 0f)); } }
        public float time { get { return paused ? pausedAt : playing ? (float)(Time.timeAsDouble - startedAt) * Math.Abs(pitch) : 0f; } }
        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        public void Play() { playing = true; paused = false; startedAt = Time.timeAsDouble; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (playing && !paused) { pausedAt = time; paused = true; } }
    }
}
