// Plain stand-in for the Unity engine (not the engine itself): AudioSource (play state timed by the clip's length), AudioClip, AudioChorusFilter and AudioListener; no sound is made.
using System;

namespace UnityEngine
{
    /// <summary>A blank clip: a name and a length in seconds.</summary>
    public class AudioClip : Object
    {
        public float length;
        public int frequency = 44100;
        public int channels = 2;

        internal AudioClip() { }

        /// <summary>A new blank clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.channels = channels;
            c.frequency = frequency > 0 ? frequency : 44100;
            c.length = (float)lengthSamples / c.frequency;
            return c;
        }

        public int samples { get { return (int)(length * frequency); } }
    }

    /// <summary>
    /// An audio source. Play starts the clip from the beginning; it counts as playing until the
    /// clip's length has passed in unscaled time (pitch-scaled), unless it loops. Disabling the
    /// source stops it; enabling it plays the clip again when playOnAwake is set.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool mute;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public int priority = 128;

        [NonSerialized] bool m_Playing;
        [NonSerialized] bool m_Paused;
        [NonSerialized] float m_Time;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }

        /// <summary>Whether the clip is playing (a one-shot does not count).</summary>
        public bool isPlaying { get { return m_Playing && !m_Paused; } }

        /// <summary>The play position in seconds.</summary>
        public float time
        {
            get { return m_Time; }
            set { m_Time = Math.Max(0f, value); }
        }

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled)
            {
                m_Playing = false;
                return;
            }
            m_Playing = true;
            m_Paused = false;
            m_Time = 0f;
        }

        public void Play(ulong delay) { Play(); }

        public void PlayDelayed(float delay) { Play(); }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
        }

        public void Pause()
        {
            if (m_Playing) m_Paused = true;
        }

        public void UnPause() { m_Paused = false; }

        /// <summary>Plays a clip over whatever plays; it changes neither clip nor isPlaying.</summary>
        public void PlayOneShot(AudioClip clip) { }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        /// <summary>
        /// Plays the clip once at a point: a new object "One shot audio" with an AudioSource,
        /// destroyed once the clip has played.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            float scale = Time.timeScale < 0.01f ? 0.01f : Time.timeScale;
            Object.Destroy(go, clip.length * scale);
        }

        void OnEnable()
        {
            if (playOnAwake && m_Clip != null && !m_Playing) Play();
        }

        void OnDisable()
        {
            Stop();
        }

        void Update()
        {
            if (!m_Playing || m_Paused) return;
            if (m_Clip == null)
            {
                Stop();
                return;
            }
            m_Time += Time.unscaledDeltaTime * Math.Abs(m_Pitch);
            float len = m_Clip.length;
            if (m_Time < len) return;
            if (loop && len > 0f)
            {
                m_Time %= len;
                return;
            }
            Stop();
        }
    }

    /// <summary>Chorus effect settings; no sound is processed.</summary>
    public class AudioChorusFilter : Behaviour
    {
        public float dryMix = 0.5f;
        public float wetMix1 = 0.5f;
        public float wetMix2 = 0.5f;
        public float wetMix3 = 0.5f;
        public float delay = 40f;
        public float rate = 0.8f;
        public float depth = 0.03f;
    }

    /// <summary>The listener; the global volume and pause flag are just held.</summary>
    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }
}
