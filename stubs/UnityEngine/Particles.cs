// Plain stand-in for the Unity engine (not the engine itself): ParticleSystem (play state and emission switch only, no particles), Cloth, Joint and CharacterJoint.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A particle system without particles: it keeps its settings and whether it plays. Playing
    /// lasts duration + startLifetime seconds of scaled time unless it loops; Stop ends it.
    /// Play and Stop act on the child systems too, as in the engine.
    /// </summary>
    public class ParticleSystem : Component
    {
        [SerializeField] bool m_Loop = true;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] float m_Duration = 5f;
        [SerializeField] float m_StartLifetime = 5f;
        [SerializeField] float m_RateOverTime = 10f;

        [NonSerialized] bool m_Playing;
        [NonSerialized] bool m_Paused;
        [NonSerialized] float m_StartTime;
        [NonSerialized] int m_Emitted;

        /// <summary>The emission settings; a copy still writes through to its system.</summary>
        public struct EmissionModule
        {
            internal ParticleSystem system;

            internal EmissionModule(ParticleSystem s) { system = s; }

            public bool enabled
            {
                get { return system != null && system.m_EmissionEnabled; }
                set { if (system != null) system.m_EmissionEnabled = value; }
            }

            public float rateOverTimeMultiplier
            {
                get { return system != null ? system.m_RateOverTime : 0f; }
                set { if (system != null) system.m_RateOverTime = value; }
            }
        }

        /// <summary>The main settings; a copy still writes through to its system.</summary>
        public struct MainModule
        {
            internal ParticleSystem system;

            internal MainModule(ParticleSystem s) { system = s; }

            public bool loop
            {
                get { return system != null && system.m_Loop; }
                set { if (system != null) system.m_Loop = value; }
            }

            public bool playOnAwake
            {
                get { return system != null && system.m_PlayOnAwake; }
                set { if (system != null) system.m_PlayOnAwake = value; }
            }

            public float duration
            {
                get { return system != null ? system.m_Duration : 0f; }
                set { if (system != null) system.m_Duration = value; }
            }

            public float startLifetimeMultiplier
            {
                get { return system != null ? system.m_StartLifetime : 0f; }
                set { if (system != null) system.m_StartLifetime = value; }
            }
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public MainModule main { get { return new MainModule(this); } }

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float duration { get { return m_Duration; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }

        /// <summary>No particles are simulated.</summary>
        public int particleCount { get { return 0; } }

        /// <summary>How many particles Emit was asked for in all (a count only).</summary>
        internal int emittedCount { get { return m_Emitted; } }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (m_Loop) return true;
                if (Time.time - m_StartTime <= m_Duration + m_StartLifetime) return true;
                m_Playing = false;
                return false;
            }
        }

        public bool isPaused { get { return m_Playing && m_Paused; } }
        public bool isStopped { get { return !isPlaying && !isPaused; } }
        public bool isEmitting { get { return isPlaying && m_EmissionEnabled && (m_Loop || Time.time - m_StartTime <= m_Duration); } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                if (!p.m_Playing || !p.isPlaying || p.m_Paused)
                {
                    if (!p.m_Paused) p.m_StartTime = Time.time;
                    p.m_Playing = true;
                    p.m_Paused = false;
                }
            }
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p.m_Playing = false;
                p.m_Paused = false;
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
                if (p.m_Playing) p.m_Paused = true;
        }

        public void Clear() { }

        public void Clear(bool withChildren) { }

        /// <summary>Counts the particles asked for; none are made.</summary>
        public void Emit(int count)
        {
            if (count > 0) m_Emitted += count;
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || m_GameObject == null)
                return new[] { this };
            return m_GameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        void Awake()
        {
            if (m_PlayOnAwake) Play(false);
        }
    }

    /// <summary>Cloth settings; nothing is simulated.</summary>
    public class Cloth : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Vector3 randomAcceleration;
        public Vector3 externalAcceleration;
        public float damping;
        public bool useGravity = true;
    }

    /// <summary>A joint's settings; bodies are not held together (no joint solver).</summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public Vector3 axis = new Vector3(1, 0, 0);
        public bool autoConfigureConnectedAnchor = true;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
        public bool enableCollision;
        public bool enablePreprocessing = true;
    }

    public class CharacterJoint : Joint
    {
        public Vector3 swingAxis = new Vector3(0, 1, 0);
        public bool enableProjection;
    }
}
