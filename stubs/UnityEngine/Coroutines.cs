// Plain stand-in for the Unity engine (not the engine itself): the yield instructions and AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Yield instructions and AsyncOperation; Coroutine and the wait types keep their state in
    /// internal fields.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object wait;
        internal float resumeAt;
        internal int resumeFrame;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// Only 0 or 1 here; Unity also reports partial progress.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public bool allowSceneActivation = true;
        internal void Complete() { m_Done = true; }
    }
}
