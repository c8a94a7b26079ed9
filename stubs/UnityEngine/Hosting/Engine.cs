// Plain stand-in for the Unity engine (not the engine itself): the host's part — object registry, life cycle, frame loop, scenes and destroys.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.Hosting
{
    /// <summary>The player loop that the engine runs; a host program (or a test) drives it frame by frame.</summary>
    public static class Engine
    {
        /// <summary>Unscaled seconds that one frame lasts; fixed so that runs repeat.</summary>
        public static float FrameTime = 0.02f;

        /// <summary>The file PlayerPrefs live in: the setting PLAYERPREFS_FILE, else one in the user's data folder.</summary>
        public static string PlayerPrefsPath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string p && p.Length > 0
            ? p : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "battle-simulator", "PlayerPrefs.txt");

        /// <summary>Called with each line the game logs; by default written to standard error.</summary>
        public static Action<string> LogSink = s => Console.Error.WriteLine(s);

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> delayedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Component> deferred = new List<Component>();
        static int templateDepth, deferDepth, buildDepth;
        static bool inFixed;

        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static string pendingScene;
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        internal static Scene activeScene = new Scene("", -1);

        internal static bool TemplateMode { get { return templateDepth > 0; } }
        internal static bool InFixedStep { get { return inFixed; } }

        sealed class Scope : IDisposable
        {
            readonly Action end;
            public Scope(Action end) { this.end = end; }
            public void Dispose() { end(); }
        }

        /// <summary>While open, new GameObjects are prefab templates: in no scene, never sent messages.</summary>
        internal static IDisposable TemplateScope()
        {
            templateDepth++;
            return new Scope(() => templateDepth--);
        }

        /// <summary>While open, Awake/OnEnable wait until the whole tree is built (scene loads and Instantiate).</summary>
        internal static IDisposable DeferScope()
        {
            deferDepth++;
            return new Scope(() =>
            {
                if (--deferDepth > 0) return;
                Component[] list = deferred.ToArray();
                deferred.Clear();
                foreach (Component c in list)
                    if (!c.destroyed && c.m_GameObject.activeInHierarchy) Activate(c);
            });
        }

        // ---------------------------------------------------------------- registry

        internal static void OnCreated(GameObject go)
        {
            if (!go.isTemplate) objects.Add(go);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c.m_GameObject.isTemplate || buildDepth > 0) Cloner.FillDefaults(c);
            if (c.m_GameObject.isTemplate) return;
            if (c is Behaviour b) behaviours.Add(b);
            if (deferDepth > 0) deferred.Add(c);
            else if (c.m_GameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Messages.Send(c, "Awake", null);
                if (c.destroyed) return;
            }
            if (c is Behaviour b && b.m_Enabled && !b.enabledCalled && b.m_GameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                Messages.Send(b, "OnEnable", null);
            }
        }

        static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.enabledCalled)
            {
                b.enabledCalled = false;
                Messages.Send(b, "OnDisable", null);
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go.isTemplate) return;
            if (!active) Scheduler.StopTree(go);
            if (active && deferDepth > 0) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (active) Activate(c); else Deactivate(c);
            }
            foreach (Transform child in go.m_Transform.children.ToArray())
                if (child.m_GameObject.m_Active && !child.m_GameObject.destroyed) ActiveChanged(child.m_GameObject, active);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_GameObject == null || b.m_GameObject.isTemplate || !b.awoken || !b.m_GameObject.activeInHierarchy) return;
            if (b.m_Enabled) Activate(b); else Deactivate(b);
        }

        /// <summary>Live GameObjects of the loaded scenes (those kept across loads too), inactive ones included.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            for (int i = 0; i < objects.Count; i++)
                if (!objects[i].destroyed) yield return objects[i];
        }

        internal static List<T> FindAll<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (GameObject go in SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (!c.destroyed && c is T t) list.Add(t);
            }
            return list;
        }

        internal static IEnumerable<Object> FindObjects(Type t)
        {
            if (t == typeof(GameObject))
            {
                foreach (GameObject go in SceneObjects()) if (go.activeInHierarchy) yield return go;
                yield break;
            }
            foreach (GameObject go in SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Calls the named method on each component of go that has it; true if any had it.</summary>
        internal static bool SendMessage(GameObject go, string method, object arg, bool requireEnabled)
        {
            if (go == null || go.isTemplate) return false;
            bool any = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (requireEnabled && c is Behaviour b && !b.m_Enabled) continue;
                if (Messages.Send(c, method, arg)) any = true;
            }
            return any;
        }

        // ---------------------------------------------------------------- destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0) delayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                DestroyTree(go);
                if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
            }
            else if (obj is Transform tr)
            {
                // Destroying a Transform here destroys its whole GameObject. Unity refuses to
                // destroy a Transform component and logs an error saying to destroy the GameObject
                // instead.
                DestroyNow(tr.m_GameObject);
            }
            else if (obj is Component c)
            {
                if (!c.m_GameObject.isTemplate)
                {
                    Deactivate(c);
                    if (c.awoken) Messages.Send(c, "OnDestroy", null);
                    if (c is MonoBehaviour mb) Scheduler.Forget(mb);
                }
                c.destroyed = true;
                c.m_GameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.m_Transform.children.ToArray()) DestroyTree(child.m_GameObject);
            if (!go.isTemplate)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.destroyed) continue;
                    Deactivate(c);
                    if (c.awoken) Messages.Send(c, "OnDestroy", null);
                    if (c is MonoBehaviour mb) Scheduler.Forget(mb);
                }
            }
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        static void ProcessDestroys()
        {
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
            {
                if (delayedDestroy[i].Value <= Time.time + 1e-6f)
                {
                    if (!pendingDestroy.Contains(delayedDestroy[i].Key)) pendingDestroy.Add(delayedDestroy[i].Key);
                    delayedDestroy.RemoveAt(i);
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // ---------------------------------------------------------------- frames

        /// <summary>Runs one frame: fixed steps, Update, coroutines and Invokes, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            Time.BeginFrame(FrameTime);
            RunStarts();
            int steps = 0;
            while (Time.fixedTimeInternal + Time.fixedDeltaTime <= Time.time + 1e-5f && steps < 10)
            {
                steps++;
                Time.fixedTimeInternal += Time.fixedDeltaTime;
                inFixed = true;
                try
                {
                    Call("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                finally { inFixed = false; }
            }
            if (steps == 10) Time.fixedTimeInternal = Time.time;
            RunStarts();
            Call("Update");
            Scheduler.Tick(false);
            Call("LateUpdate");
            // OnGUI is sent once per frame here, with no GUI event behind it. Unity calls OnGUI
            // several times a frame, once for each GUI event such as layout and repaint.
            Call("OnGUI");
            Scheduler.Tick(true);
            ProcessDestroys();
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                LoadNow(s);
            }
            InputHost.EndFrame();
            Time.EndFrame();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        static bool Runs(Behaviour b)
        {
            return !b.destroyed && b.m_Enabled && b.started && b.m_GameObject.activeInHierarchy;
        }

        /// <summary>A behaviour Destroy was called on (itself or its object or a parent) never gets Start, as in the engine.</summary>
        static bool DestroyPending(Behaviour b)
        {
            if (pendingDestroy.Count == 0) return false;
            if (pendingDestroy.Contains(b)) return true;
            for (Transform t = b.m_GameObject.m_Transform; t != null; t = t.m_Parent)
                if (pendingDestroy.Contains(t.m_GameObject)) return true;
            return false;
        }

        /// <summary>Runs the Start of behaviours that have not had it: the host calls it before it hands
        /// over input between frames, as the engine starts new scripts before the frame's input.</summary>
        public static void RunPendingStarts() { RunStarts(); }

        static void RunStarts()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                Behaviour b = behaviours[i];
                if (b.destroyed || b.started || !b.awoken || !b.m_Enabled || !b.m_GameObject.activeInHierarchy || DestroyPending(b)) continue;
                b.started = true;
                object r = Messages.SendResult(b, "Start");
                if (r is System.Collections.IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
            }
        }

        static void Call(string message)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                Behaviour b = behaviours[i];
                if (Runs(b)) Messages.Send(b, message, null);
            }
        }

        // ---------------------------------------------------------------- scenes

        /// <summary>Registers the builder of a scene; build indices follow the order of registration.</summary>
        public static void RegisterScene(string name, Action build)
        {
            int i = scenes.FindIndex(p => p.Key == name);
            if (i >= 0) scenes[i] = new KeyValuePair<string, Action>(name, build);
            else scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static int SceneIndex(string name) { return scenes.FindIndex(p => p.Key == name); }

        internal static void RequestLoad(string name, AsyncOperation op)
        {
            if (SceneIndex(name) < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings", null);
                return;
            }
            pendingScene = name;
            if (op != null) pendingOps.Add(op);
        }

        /// <summary>Loads a scene at once: every object not kept across loads is destroyed, then the scene is built.</summary>
        public static void LoadNow(string name)
        {
            int index = SceneIndex(name);
            if (index < 0) throw new ArgumentException("No scene named " + name);
            foreach (GameObject go in new List<GameObject>(objects))
                if (!go.destroyed && go.m_Transform.m_Parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            pendingDestroy.RemoveAll(o => !Object.Alive(o));
            delayedDestroy.RemoveAll(p => !Object.Alive(p.Key));
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            activeScene = new Scene(name, index);
            buildDepth++;
            try
            {
                using (DeferScope()) scenes[index].Value();
            }
            finally { buildDepth--; }
            foreach (AsyncOperation op in pendingOps) op.Complete();
            pendingOps.Clear();
            foreach (Behaviour b in behaviours.ToArray())
                if (!b.destroyed && b.m_GameObject.activeInHierarchy && b is MonoBehaviour) Messages.Send(b, "OnLevelWasLoaded", index);
            SceneManager.RaiseLoaded(activeScene);
        }

        /// <summary>The name of the loaded scene.</summary>
        public static string ActiveSceneName { get { return activeScene.name; } }

        /// <summary>Destroys every object, clears time, input and pending work: a fresh engine (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in new List<GameObject>(objects))
                if (!go.destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            deferred.Clear();
            pendingScene = null;
            pendingOps.Clear();
            activeScene = new Scene("", -1);
            Scheduler.Clear();
            Physics.ResetState();
            InputHost.Clear();
            Time.Reset();
        }

        internal static void Log(string s) { LogSink?.Invoke(s); }
    }

    /// <summary>Engine messages found by name on the class and its bases, most-derived first, public or private.</summary>
    internal static class Messages
    {
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (!cache.TryGetValue(type, out Dictionary<string, MethodInfo> byName))
                cache[type] = byName = new Dictionary<string, MethodInfo>();
            if (byName.TryGetValue(name, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.GetParameters().Length > 1 || m.IsGenericMethodDefinition) continue;
                    found = m;
                    break;
                }
                if (found != null) break;
            }
            byName[name] = found;
            return found;
        }

        internal static bool Send(Component c, string name, object arg)
        {
            MethodInfo m = Find(c.GetType(), name);
            if (m == null) return false;
            Call(c, m, arg);
            return true;
        }

        internal static object SendResult(Component c, string name)
        {
            MethodInfo m = Find(c.GetType(), name);
            return m == null ? null : Call(c, m, null);
        }

        internal static object Call(object target, MethodInfo m, object arg)
        {
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) return m.Invoke(target, null);
                if (arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return null;
                return m.Invoke(target, new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
