// Plain stand-in for the Unity engine (not the engine itself): GameObject, its components, activity, tags, layers and lookups.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    /// <summary>
    /// GameObject registers itself with the host engine when created and reports to it only when
    /// activeInHierarchy actually changes. Components sit in an ordered list, and every component
    /// lookup skips destroyed ones. The Find methods walk the host's scene object list and keep
    /// only objects active in the hierarchy.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true;
        internal bool dontDestroyOnLoad;
        internal string m_Tag = "Untagged";
        internal bool isTemplate;

        /// <summary>
        /// A plain field with no range check; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer;

        /// <summary>A prefab loaded from Resources: in no scene, never updated or found.</summary>
        internal bool IsTemplate { get { return isTemplate; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool withTransform)
        {
            m_Name = name;
            isTemplate = Engine.TemplateMode;
            if (withTransform)
            {
                m_Transform = new Transform();
                m_Transform.m_GameObject = this;
                components.Add(m_Transform);
            }
            Engine.OnCreated(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// Any string is accepted here; Unity reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string t) { return m_Tag == t; }

        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_Active) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool before = activeInHierarchy;
            m_Active = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.ActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent r = (RequireComponent)a;
                foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            if (c is Transform rt)
            {
                // A RectTransform takes the place of the plain Transform.
                Transform old = m_Transform;
                rt.CopyFrom(old);
                components[components.IndexOf(old)] = rt;
                m_Transform = rt;
                old.destroyed = true;
                return rt;
            }
            components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < components.Count; i++)
            {
                Component c = components[i];
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public Component GetComponent(string typeName)
        {
            foreach (Component c in components)
                if (!c.destroyed && c.GetType().Name == typeName) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = Collect<T>(includeInactive, true);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return Collect<T>(false, false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(includeInactive, false); }

        T[] Collect<T>(bool includeInactive, bool first)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy || isTemplate) Walk(this, includeInactive, first, list);
            return list.ToArray();
        }

        static void Walk<T>(GameObject go, bool includeInactive, bool first, List<T> list)
        {
            foreach (Component c in go.components)
            {
                if (!c.destroyed && c is T t)
                {
                    list.Add(t);
                    if (first) return;
                }
            }
            foreach (Transform child in go.m_Transform.children)
            {
                if (child.destroyed || child.m_GameObject.destroyed) continue;
                if (!includeInactive && !child.m_GameObject.m_Active) continue;
                Walk(child.m_GameObject, includeInactive, first, list);
                if (first && list.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!go.activeInHierarchy && !go.isTemplate) continue;
                foreach (Component c in go.components)
                    if (!c.destroyed && c is T found) return found;
            }
            return default(T);
        }

        /// <summary>
        /// Includes inactive ancestors; Unity's version without includeInactive leaves them out.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            List<T> list = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                foreach (Component c in t.m_GameObject.components)
                    if (!c.destroyed && c is T found) list.Add(found);
            return list.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        public void SendMessage(string methodName, object value)
        {
            if (!Engine.SendMessage(this, methodName, value, false))
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
        }

        public void BroadcastMessage(string methodName)
        {
            // Never logs a missing receiver, unlike Unity's default RequireReceiver option.
            Engine.SendMessage(this, methodName, null, false);
            foreach (Transform child in m_Transform.children.ToArray()) child.m_GameObject.BroadcastMessage(methodName);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/');
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy || go.m_Name != path[path.Length - 1]) continue;
                Transform t = go.m_Transform;
                bool ok = true;
                for (int i = path.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.m_Parent;
                    ok = t != null && t.m_GameObject.m_Name == path[i];
                }
                if (ok && (!name.StartsWith("/") || t.m_Parent == null)) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in Engine.SceneObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type) { return Primitives.Create(type); }
    }
}
