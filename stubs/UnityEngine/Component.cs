// Plain stand-in for the Unity engine (not the engine itself): Component, Behaviour and MonoBehaviour with Invoke and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool awoken;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject?.m_Transform; } }

        internal override string GetName() { return m_GameObject != null ? m_GameObject.m_Name : m_Name; }
        internal override void SetName(string n) { if (m_GameObject != null) m_GameObject.m_Name = n; else m_Name = n; }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public bool CompareTag(string t) { return m_GameObject.CompareTag(t); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool started;
        internal bool enabledCalled;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) { Debug.Log(message); }

        public void Invoke(string methodName, float time) { Scheduler.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { Scheduler.AddInvoke(this, methodName, time, repeatRate); }

        public void CancelInvoke() { Scheduler.CancelInvoke(this, null); }

        public void CancelInvoke(string methodName) { Scheduler.CancelInvoke(this, methodName); }

        public bool IsInvoking(string methodName) { return Scheduler.IsInvoking(this, methodName); }

        public bool IsInvoking() { return Scheduler.IsInvoking(this, null); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Scheduler.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = Messages.Find(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
                return null;
            }
            object r = m.GetParameters().Length == 1 ? m.Invoke(this, new[] { value }) : m.Invoke(this, null);
            return Scheduler.Start(this, r as IEnumerator, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Scheduler.Stop(this, routine, null, null); }

        public void StopCoroutine(IEnumerator routine) { Scheduler.Stop(this, null, routine, null); }

        public void StopCoroutine(string methodName) { Scheduler.Stop(this, null, null, methodName); }

        public void StopAllCoroutines() { Scheduler.StopAll(this); }
    }
}
