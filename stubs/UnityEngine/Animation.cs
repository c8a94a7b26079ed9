// Plain stand-in for the Unity engine (not the engine itself): Animator (parameters, layers, rule-driven animation events), legacy Animation, AnimationState, AnimationClip, AnimationCurve, Keyframe and WrapMode.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    /// <summary>
    /// One animation event of an Animator, stated as data (the clips themselves are blank art):
    /// when the parameter named <see cref="parameter"/> is set to a new value matching
    /// <see cref="value"/>, <see cref="eventName"/> is sent
    /// to the object's scripts after <see cref="delay"/> seconds of the animator's scaled time.
    /// With <see cref="repeat"/> it is sent again every <see cref="delay"/> seconds while the
    /// parameter keeps a matching value. A pending event is dropped when the parameter stops
    /// matching before it is due (the animation state was left before its event).
    /// Value forms: "true" / "false" (bools and triggers), a number ("1", "0.5"; compared as numbers),
    /// "!x" = any value but x, "&gt;x" / "&lt;x" = numerically greater / less than x.
    /// Example: parameter "IsShooting", value "true", eventName "OnShoot", delay 0.8, repeat false.
    /// A rule with a <see cref="path"/> also moves that child: its local rotation turns by
    /// <see cref="rotation"/> (Euler degrees) and sweeps back to rest through <see cref="duration"/> seconds —
    /// the motion a clip would give the bones, so that a swung weapon touches what it hits anew.
    /// A rule with a <see cref="layer"/> belongs to a clip of that layer: it holds only while the
    /// layer's weight is above 0 (e.g. the reload of the weapon the character holds).
    /// </summary>
    [Serializable]
    public class AnimatorEventRule
    {
        public string parameter = "";
        public string value = "true";
        public string eventName = "";
        public float delay;
        public bool repeat;
        public string path = "";
        public Vector3 rotation;
        public float duration;
        public string layer = "";

        public AnimatorEventRule() { }

        public AnimatorEventRule(string parameter, string value, string eventName, float delay, bool repeat = false)
        {
            this.parameter = parameter;
            this.value = value;
            this.eventName = eventName;
            this.delay = delay;
            this.repeat = repeat;
        }

        /// <summary>Whether a parameter holding <paramref name="v"/> satisfies this rule.</summary>
        internal bool Matches(float v)
        {
            string s = (value ?? "").Trim();
            if (s.Length == 0) return false;
            if (s == "*") return true;
            if (s[0] == '!') return !Equal(v, s.Substring(1).Trim());
            if (s[0] == '>') { float f; return TryNumber(s.Substring(1).Trim(), out f) && v > f; }
            if (s[0] == '<') { float f; return TryNumber(s.Substring(1).Trim(), out f) && v < f; }
            return Equal(v, s);
        }

        static bool Equal(float v, string s)
        {
            float f;
            if (!TryNumber(s, out f)) return false;
            return Math.Abs(v - f) < 1e-4f;
        }

        static bool TryNumber(string s, out float f)
        {
            if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase)) { f = 1f; return true; }
            if (string.Equals(s, "false", StringComparison.OrdinalIgnoreCase)) { f = 0f; return true; }
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
        }
    }

    /// <summary>
    /// The Animator: holds parameters (bool / int / float / trigger, by name or by
    /// <see cref="StringToHash"/>), layer weights and speed. There is no pose: clips are blank art.
    /// Animation events come from <see cref="eventRules"/> and are sent from the animator's own
    /// Update with Time.deltaTime × speed, to every script on the object (disabled ones skipped),
    /// unless <see cref="fireEvents"/> is off.
    /// </summary>
    public class Animator : Behaviour
    {
        /// <summary>Names of the controller's layers; index 0 is the base layer.</summary>
        public List<string> layers = new List<string>();
        /// <summary>Default weights by layer index (missing entries: 1 for the base layer, 0 for others).</summary>
        public List<float> layerWeights = new List<float>();
        /// <summary>The animation events, as data (see AnimatorEventRule).</summary>
        public List<AnimatorEventRule> eventRules = new List<AnimatorEventRule>();

        [SerializeField] bool m_FireEvents = true;
        [SerializeField] float m_Speed = 1f;

        public bool fireEvents { get { return m_FireEvents; } set { m_FireEvents = value; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public bool applyRootMotion { get; set; }
        public bool hasBoundPlayables { get { return false; } }

        [NonSerialized] Dictionary<int, float> m_Values = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, float> m_Weights = new Dictionary<int, float>();
        [NonSerialized] List<Pending> m_Pending = new List<Pending>();
        [NonSerialized] List<Pending> m_Due = new List<Pending>();
        [NonSerialized] HashSet<int> m_Triggers;
        [NonSerialized] List<Pose> m_Poses = new List<Pose>();

        sealed class Pose
        {
            public Transform bone;
            public Quaternion rest;
            public Vector3 rotation;
            public float duration;
            public float remaining;
        }

        static readonly Dictionary<string, int> s_Hashes = new Dictionary<string, int>();

        sealed class Pending
        {
            public AnimatorEventRule rule;
            public int hash;
            public float remaining;
        }

        /// <summary>A fixed 32-bit hash of the name (FNV-1a over its UTF-16 code units).</summary>
        public static int StringToHash(string name)
        {
            if (name == null) name = "";
            lock (s_Hashes)
            {
                int h;
                if (s_Hashes.TryGetValue(name, out h)) return h;
                unchecked
                {
                    uint x = 2166136261u;
                    foreach (char c in name)
                    {
                        x ^= c;
                        x *= 16777619u;
                    }
                    h = (int)x;
                }
                s_Hashes[name] = h;
                return h;
            }
        }

        // ---- parameters ----

        public void SetBool(string name, bool value) { Set(StringToHash(name), value ? 1f : 0f); }
        public void SetBool(int id, bool value) { Set(id, value ? 1f : 0f); }
        public bool GetBool(string name) { return Get(StringToHash(name)) != 0f; }
        public bool GetBool(int id) { return Get(id) != 0f; }

        public void SetInteger(string name, int value) { Set(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Set(id, value); }
        public int GetInteger(string name) { return (int)Get(StringToHash(name)); }
        public int GetInteger(int id) { return (int)Get(id); }

        public void SetFloat(string name, float value) { Set(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Set(id, value); }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { Set(StringToHash(name), value); }
        public float GetFloat(string name) { return Get(StringToHash(name)); }
        public float GetFloat(int id) { return Get(id); }

        /// <summary>A trigger is a bool that is set true; it is cleared when an event rule on it fires, or by ResetTrigger.</summary>
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            if (m_Triggers == null) m_Triggers = new HashSet<int>();
            m_Triggers.Add(id);
            Set(id, 1f);
        }
        public void ResetTrigger(string name) { Set(StringToHash(name), 0f); }
        public void ResetTrigger(int id) { Set(id, 0f); }

        float Get(int id)
        {
            float v;
            return Values.TryGetValue(id, out v) ? v : 0f;
        }

        Dictionary<int, float> Values { get { return m_Values ?? (m_Values = new Dictionary<int, float>()); } }
        List<Pending> PendingList { get { return m_Pending ?? (m_Pending = new List<Pending>()); } }

        void Set(int id, float value)
        {
            float old = Get(id);
            Values[id] = value;
            if (eventRules == null || eventRules.Count == 0) return;

            List<Pending> pending = PendingList;
            // Pending events whose state was left are dropped.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                if (pending[i].hash == id && !pending[i].rule.Matches(value))
                    pending.RemoveAt(i);
            }
            // Rules that newly match schedule their event.
            foreach (AnimatorEventRule rule in eventRules)
            {
                if (rule == null || (string.IsNullOrEmpty(rule.eventName) && string.IsNullOrEmpty(rule.path)) || string.IsNullOrEmpty(rule.parameter)) continue;
                if (StringToHash(rule.parameter) != id) continue;
                // A new matching value is a new state (e.g. another attack), whose event comes again.
                if (!rule.Matches(value) || value == old || (rule.repeat && rule.Matches(old))) continue;
                if (!string.IsNullOrEmpty(rule.layer) && GetLayerWeight(GetLayerIndex(rule.layer)) <= 0f) continue;
                pending.Add(new Pending { rule = rule, hash = id, remaining = Math.Max(0f, rule.delay) });
            }
        }

        // ---- layers ----

        public int layerCount { get { return Math.Max(1, layers != null ? layers.Count : 0); } }

        /// <summary>The index of the named layer, or -1 when the controller has no such layer.</summary>
        public int GetLayerIndex(string layerName)
        {
            if (layers == null) return -1;
            return layers.IndexOf(layerName);
        }

        public string GetLayerName(int layerIndex)
        {
            if (layers == null || layerIndex < 0 || layerIndex >= layers.Count) return null;
            return layers[layerIndex];
        }

        /// <summary>Sets a layer's weight; an invalid index (e.g. -1 from GetLayerIndex) is ignored.</summary>
        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) return;
            if (m_Weights == null) m_Weights = new Dictionary<int, float>();
            m_Weights[layerIndex] = weight;
        }

        public float GetLayerWeight(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) return 0f;
            float w;
            if (m_Weights != null && m_Weights.TryGetValue(layerIndex, out w)) return w;
            if (layerWeights != null && layerIndex < layerWeights.Count) return layerWeights[layerIndex];
            return layerIndex == 0 ? 1f : 0f;
        }

        // ---- events ----

        void Update()
        {
            if (m_Poses != null)
                for (int i = m_Poses.Count - 1; i >= 0; i--)
                {
                    Pose pose = m_Poses[i];
                    pose.remaining -= Time.deltaTime * m_Speed;
                    if (pose.remaining > 0f && Alive(pose.bone))
                    {
                        // The bone sweeps back to its rest pose through the pose's time, as a swing does.
                        pose.bone.localRotation = pose.rest * Quaternion.Euler(pose.rotation * (pose.remaining / pose.duration));
                        continue;
                    }
                    if (Alive(pose.bone)) pose.bone.localRotation = pose.rest;
                    m_Poses.RemoveAt(i);
                }
            List<Pending> pending = m_Pending;
            if (pending == null || pending.Count == 0) return;
            float dt = Time.deltaTime * m_Speed;
            if (m_Due == null) m_Due = new List<Pending>();
            m_Due.Clear();
            for (int i = 0; i < pending.Count; i++)
            {
                Pending p = pending[i];
                p.remaining -= dt;
                if (p.remaining <= 0f) m_Due.Add(p);
            }
            if (m_Due.Count == 0) return;

            // Due events leave the list first (a repeating one is put back), then are sent, so the
            // scripts may set parameters freely while they run.
            List<Pending> due = new List<Pending>(m_Due);
            m_Due.Clear();
            foreach (Pending p in due)
            {
                pending.Remove(p);
                if (p.rule.repeat && p.rule.delay > 0f)
                {
                    p.remaining += p.rule.delay;
                    if (p.remaining <= 0f) p.remaining = p.rule.delay;
                    pending.Add(p);
                }
            }
            foreach (Pending p in due)
            {
                if (!Alive(this) || m_GameObject == null) return;
                // The state may have been left by an event sent just before.
                if (!p.rule.Matches(Get(p.hash)))
                {
                    pending.Remove(p);
                    continue;
                }
                // A trigger is used up by the event it starts.
                if (m_Triggers != null && m_Triggers.Contains(p.hash)) Set(p.hash, 0f);
                if (!string.IsNullOrEmpty(p.rule.path)) StartPose(p.rule);
                if (!m_FireEvents || string.IsNullOrEmpty(p.rule.eventName)) continue;
                Engine.SendMessage(m_GameObject, p.rule.eventName, null, true);
            }
        }

        void StartPose(AnimatorEventRule rule)
        {
            Transform bone = transform.Find(rule.path);
            if (bone == null) return;
            if (m_Poses == null) m_Poses = new List<Pose>();
            Pose pose = m_Poses.Find(x => x.bone == bone);
            if (pose == null) m_Poses.Add(pose = new Pose { bone = bone, rest = bone.localRotation });
            pose.rotation = rule.rotation;
            pose.duration = pose.remaining = Math.Max(rule.duration, 1e-3f);
            bone.localRotation = pose.rest * Quaternion.Euler(rule.rotation);
        }

        /// <summary>Pending events are cleared when the animator is disabled (its states restart); moved bones go back.</summary>
        void OnDisable()
        {
            if (m_Pending != null) m_Pending.Clear();
            if (m_Poses == null) return;
            foreach (Pose pose in m_Poses)
                if (Alive(pose.bone)) pose.bone.localRotation = pose.rest;
            m_Poses.Clear();
        }
    }

    /// <summary>A blank clip: a name and a length in seconds.</summary>
    public class AnimationClip : Object
    {
        public float length;
        public float frameRate = 30f;
        public WrapMode wrapMode = WrapMode.Default;
        public bool legacy = true;

        public AnimationClip() { }
    }

    /// <summary>The playing state of one clip of a legacy Animation.</summary>
    public class AnimationState
    {
        internal Animation owner;
        internal AnimationClip m_Clip;
        internal string m_Name;

        public bool enabled;
        public float weight = 1f;
        public float speed = 1f;
        public float time;
        public WrapMode wrapMode = WrapMode.Default;

        public AnimationClip clip { get { return m_Clip; } }
        public string name { get { return m_Name; } set { m_Name = value; } }
        public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }

        /// <summary>time / length (0 for a clip of no length).</summary>
        public float normalizedTime
        {
            get { float l = length; return l > 0f ? time / l : 0f; }
            set { time = value * length; }
        }
    }

    /// <summary>
    /// Legacy Animation: a list of clips by name, the default <see cref="clip"/>, Play/Stop. A
    /// playing state's time advances in Update (scaled time × state speed); a Once/Default clip
    /// stops at its end, Loop wraps, PingPong bounces, ClampForever holds the last frame.
    /// </summary>
    public class Animation : Behaviour, IEnumerable<AnimationState>
    {
        [SerializeField] AnimationClip m_Clip;
        public List<AnimationClip> clips = new List<AnimationClip>();
        public bool playAutomatically = true;
        public WrapMode wrapMode = WrapMode.Default;
        public bool animatePhysics;

        [NonSerialized] List<AnimationState> m_States;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States) if (s.enabled) return true;
                return false;
            }
        }

        public int GetClipCount() { return States.Count; }

        List<AnimationState> States
        {
            get
            {
                if (m_States == null) m_States = new List<AnimationState>();
                // Clips listed (or set as default) since the last look get a state.
                if (m_Clip != null) Ensure(m_Clip, m_Clip.name);
                if (clips != null) foreach (AnimationClip c in clips) if (c != null) Ensure(c, c.name);
                return m_States;
            }
        }

        AnimationState Ensure(AnimationClip c, string stateName)
        {
            foreach (AnimationState s in m_States)
                if (s.m_Name == stateName) return s;
            AnimationState st = new AnimationState { owner = this, m_Clip = c, m_Name = stateName };
            st.wrapMode = wrapMode != WrapMode.Default ? wrapMode : c.wrapMode;
            m_States.Add(st);
            return st;
        }

        /// <summary>The state of the named clip, or null when the animation has no such clip.</summary>
        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in States) if (s.m_Name == name) return s;
                return null;
            }
        }

        public void AddClip(AnimationClip newClip, string newName)
        {
            if (newClip == null) return;
            if (clips == null) clips = new List<AnimationClip>();
            if (!clips.Contains(newClip)) clips.Add(newClip);
            if (m_States == null) m_States = new List<AnimationState>();
            Ensure(newClip, newName);
        }

        /// <summary>Plays the default clip; false when there is none.</summary>
        public bool Play()
        {
            if (m_Clip == null) return false;
            return Play(m_Clip.name);
        }

        /// <summary>Plays the named clip from its start, stopping the others; false when absent.</summary>
        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            if (target == null) return false;
            foreach (AnimationState s in States)
            {
                if (s != target) { s.enabled = false; s.time = 0f; }
            }
            if (!target.enabled) target.time = 0f;
            target.enabled = true;
            return true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public void Stop()
        {
            foreach (AnimationState s in States) { s.enabled = false; s.time = 0f; }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null) { s.enabled = false; s.time = 0f; }
        }

        /// <summary>Applies the current states to the object: nothing to do for blank clips.</summary>
        public void Sample() { }

        public IEnumerator<AnimationState> GetEnumerator() { return States.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        void Start()
        {
            if (playAutomatically && m_Clip != null && !isPlaying) Play();
        }

        void Update()
        {
            if (m_States == null) return;
            float dt = Time.deltaTime;
            foreach (AnimationState s in m_States)
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                float len = s.length;
                WrapMode mode = s.wrapMode;
                if (mode == WrapMode.Default) mode = wrapMode;
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong)
                {
                    // The time keeps growing; a looping state never ends.
                    continue;
                }
                if (mode == WrapMode.ClampForever)
                {
                    if (s.time > len) s.time = len;
                    continue;
                }
                if (s.time >= len)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// A curve through keyframes, clamped before the first and after the last key. Between two
    /// keys it is the cubic Hermite curve with the keys' tangents (a key made with
    /// Keyframe(time, value) has flat tangents, so the curve eases in and out of each key).
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        public AnimationCurve() { keys = new Keyframe[0]; }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys != null ? (Keyframe[])keys.Clone() : new Keyframe[0];
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public int length { get { return keys != null ? keys.Length : 0; } }

        public Keyframe this[int index] { get { return keys[index]; } }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

        public int AddKey(Keyframe key)
        {
            List<Keyframe> list = new List<Keyframe>(keys ?? new Keyframe[0]);
            int i = 0;
            while (i < list.Count && list[i].time < key.time) i++;
            if (i < list.Count && list[i].time == key.time) return -1;
            list.Insert(i, key);
            keys = list.ToArray();
            return i;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (keys.Length == 1 || time <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (i < keys.Length - 1 && keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float s = (time - a.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            float m0 = a.outTangent, m1 = b.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return a.value; // stepped key
            return h00 * a.value + h10 * dt * m0 + h01 * b.value + h11 * dt * m1;
        }
    }
}
