// Plain stand-in for the Unity engine (not the engine itself): the coroutine and Invoke scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Hosting
{
    internal static class Scheduler
    {
        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float repeat;
            public bool cancelled;
        }

        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        internal static void Clear()
        {
            routines.Clear();
            invokes.Clear();
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            if (owner.destroyed) return;
            invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + Math.Max(0f, time), repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in invokes)
                if (e.owner == (object)owner && (method == null || e.method == method)) e.cancelled = true;
            invokes.RemoveAll(e => e.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in invokes)
                if (!e.cancelled && e.owner == (object)owner && (method == null || e.method == method)) return true;
            return false;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (owner.m_GameObject == null || owner.m_GameObject.isTemplate || !owner.m_GameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = name };
            routines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (true)
            {
                bool more;
                try { more = c.routine.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (!more || c.done)
                {
                    Finish(c);
                    return;
                }
                object y = c.routine.Current;
                c.wait = y;
                c.resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
                else if (y is WaitForSecondsRealtime wr) c.resumeAt = Time.unscaledTime + wr.seconds;
                else if (y is WaitForEndOfFrame) c.resumeFrame = Time.frameCount;
                else if (y is IEnumerator nested)
                {
                    Coroutine child = Start(c.owner, nested, null);
                    if (child == null || child.done) continue;
                    c.wait = child;
                }
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            routines.Remove(c);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.wait;
            if (w is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= c.resumeFrame;
            if (endOfFrame) return false;
            if (Time.frameCount < c.resumeFrame) return false;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt - 1e-5f;
            if (w is WaitForSecondsRealtime) return Time.unscaledTime >= c.resumeAt - 1e-5f;
            if (w is Coroutine child) return child.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            // Any other yielded value, null included, resumes on a later frame in the pass after
            // Update. Unity resumes a WaitForFixedUpdate after the next fixed step instead.
            return true;
        }

        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done) continue;
                if (!Object.Alive(c.owner) || !c.owner.m_GameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if (Ready(c, endOfFrame)) Advance(c);
            }
            if (endOfFrame) return;
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled) continue;
                if (!Object.Alive(e.owner))
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.time < e.at - 1e-5f) continue;
                if (e.repeat >= 0) e.at += Math.Max(e.repeat, 1e-4f);
                else e.cancelled = true;
                MethodInfo m = Messages.Find(e.owner.GetType(), e.method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.", e.owner);
                    e.cancelled = true;
                    continue;
                }
                Messages.Call(e.owner, m, null);
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine, IEnumerator e, string name)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.owner != (object)owner) continue;
                if ((routine != null && c == routine) || (e != null && c.routine == e) || (name != null && c.methodName == name))
                    StopWithChildren(c);
            }
        }

        static void StopWithChildren(Coroutine c)
        {
            if (c.wait is Coroutine child && !child.done) StopWithChildren(child);
            Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in routines.ToArray())
                if (c.owner == (object)owner) Finish(c);
        }

        internal static void StopTree(GameObject go)
        {
            foreach (Coroutine c in routines.ToArray())
                if (c.owner.m_GameObject != null && c.owner.m_GameObject.m_Transform.IsChildOf(go.m_Transform)) Finish(c);
        }

        /// <summary>A destroyed behaviour keeps no coroutines and no Invokes.</summary>
        internal static void Forget(MonoBehaviour owner)
        {
            StopAll(owner);
            foreach (InvokeEntry e in invokes)
                if (e.owner == (object)owner) e.cancelled = true;
        }
    }
}
