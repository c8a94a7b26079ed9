// Plain stand-in for the Unity engine (not the engine itself): ScriptableObject, a data asset.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type t)
        {
            ScriptableObject o = (ScriptableObject)Activator.CreateInstance(t, true);
            o.m_Name = "";
            return o;
        }
    }
}
