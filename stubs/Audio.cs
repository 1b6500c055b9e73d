// Stand-in for the Unity engine's audio: not the real engine. Nothing is heard; sources record what they were told
// to play in AudioSource.history, and the mixer keeps the values set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A blank clip: only its length is real.
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public float length { get; set; } = 1f;

        public static AudioClip CreateBlank(string name, float length = 1f) => new AudioClip { name = name, length = length };
    }

    // One thing a source was told to do: Play, PlayOneShot, PlayScheduled or Stop, at a dspTime.
    public sealed class AudioRecord
    {
        public readonly string source, method, clip;
        public readonly double time;
        public readonly bool loop;
        public readonly float pitch;

        internal AudioRecord(string source, string method, string clip, double time, bool loop, float pitch)
        {
            this.source = source; this.method = method; this.clip = clip; this.time = time; this.loop = loop; this.pitch = pitch;
        }

        public override string ToString() =>
            $"{source}: {method}{(clip != null ? " " + clip : "")}{(loop ? " (loop)" : "")}{(pitch != 1f ? $" (pitch {pitch:0.##})" : "")}";
    }

    public static class AudioSettings
    {
        public static double dspTime => Time.time;
    }

    public sealed class AudioSource : Behaviour
    {
        public static readonly List<AudioRecord> history = new List<AudioRecord>();

        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_Pitch = 1f;
        [NonSerialized] bool _playing;
        [NonSerialized] double _startTime;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }

        // Playing from the start time until the clip's length (scaled by pitch) has passed, or until Stop when looping.
        public bool isPlaying => _playing && m_Clip != null && AudioSettings.dspTime >= _startTime
            && (m_Loop || m_Pitch == 0f || AudioSettings.dspTime < _startTime + m_Clip.length / Mathf.Abs(m_Pitch));

        public void Play() => Begin("Play", AudioSettings.dspTime);
        public void PlayScheduled(double time) => Begin("PlayScheduled", time);

        public void PlayOneShot(AudioClip clip)
        {
            if (CanPlay()) Record("PlayOneShot", clip, AudioSettings.dspTime);
        }

        public void Stop()
        {
            if (!_playing) return;
            _playing = false;
            Record("Stop", m_Clip, AudioSettings.dspTime);
        }

        void Begin(string method, double time)
        {
            if (!CanPlay()) return;
            _playing = true;
            _startTime = time;
            Record(method, m_Clip, time);
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        void Record(string method, AudioClip played, double time) =>
            history.Add(new AudioRecord(name, method, played != null ? played.name : null, time, m_Loop, m_Pitch));
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixer : Object
    {
        [NonSerialized] readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
