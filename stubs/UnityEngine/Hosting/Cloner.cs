// Plain stand-in for the Unity engine (not the engine itself): Instantiate as a deep copy of the serialized fields, inner references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Hosting
{
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (src == null)
            {
                Object copy = (Object)Create(original.GetType());
                CopyFields(original, copy, map, 0);
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            GameObject root;
            using (Engine.DeferScope())
            {
                root = CloneTree(src, map);
                root.m_Name = src.m_Name + "(Clone)";
                foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
                    if (p.Key is Component c) CopyComponent(c, (Component)p.Value, map);
                Transform t = root.m_Transform;
                if (parent != null) t.SetParent(parent, false);
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
            }
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.m_Name, false);
            map[src] = go;
            go.layer = src.layer;
            go.m_Tag = src.m_Tag;
            go.m_Active = src.m_Active;
            Transform tr = (Transform)Create(src.m_Transform.GetType());
            tr.m_GameObject = go;
            go.m_Transform = tr;
            go.components.Add(tr);
            map[src.m_Transform] = tr;
            foreach (Component c in src.components)
            {
                if (c.destroyed || c is Transform) continue;
                Component copy = (Component)Create(c.GetType());
                copy.m_GameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.m_Transform.children)
            {
                if (child.destroyed) continue;
                GameObject cc = CloneTree(child.m_GameObject, map);
                cc.m_Transform.m_Parent = tr;
                tr.children.Add(cc.m_Transform);
            }
            foreach (Component c in go.components)
                if (!(c is Transform)) Engine.OnComponentAdded(c);
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Transform ts)
            {
                Transform td = (Transform)dst;
                td.localPosition = ts.m_LocalPosition;
                td.localRotation = ts.m_LocalRotation;
                td.localScale = ts.m_LocalScale;
            }
            if (src is Behaviour bs) ((Behaviour)dst).m_Enabled = bs.m_Enabled;
            CopyFields(src, dst, map, 0);
        }

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
        }

        /// <summary>The fields that a copy carries: the serialized ones of game types, all but [NonSerialized] of the stand-in's.</summary>
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] found)) return found;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool stub = t.Assembly == stubs;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!stub)
                    {
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!Serializable(f.FieldType)) continue;
                    }
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializableClass(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            // A list of lists, a list of arrays or an array of lists counts as serializable here.
            // Unity serializes none of these nested containers. Only an array of arrays and a
            // multi-dimensional array are turned away here, as in Unity.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Assembly == stubs) return true;
            return IsSerializableClass(t);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth + 1, f.DeclaringType.Assembly == stubs));
        }

        static object CopyValue(object v, Type declared, Dictionary<object, object> map, int depth, bool stub)
        {
            if (v == null) return stub ? null : EmptyOf(declared, depth);
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (depth > 10) return t.IsValueType ? v : null;
            if (t.IsValueType)
            {
                if (t.Assembly == stubs && t.Namespace == "UnityEngine" && !HasRefs(t)) return v;
                object copy = memberwiseClone.Invoke(v, null);
                CopyFields(v, copy, map, depth);
                return copy;
            }
            if (t.IsArray)
            {
                Array a = (Array)v;
                Type et = t.GetElementType();
                Array r = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1, stub), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList a = (IList)v;
                Type et = t.GetGenericArguments()[0];
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object e in a) r.Add(CopyValue(e, et, map, depth + 1, stub));
                return r;
            }
            if (IsSerializableClass(t) || t.Assembly == stubs)
            {
                if (map.TryGetValue(v, out object done)) return done;
                object copy = Create(t);
                map[v] = copy;
                CopyFields(v, copy, map, depth);
                return copy;
            }
            if (stub && v is ICollection && t.GetConstructor(new[] { t }) != null) return Activator.CreateInstance(t, v);
            return v;
        }

        static bool HasRefs(Type t)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && !(f.FieldType.IsValueType && f.FieldType.Assembly == stubs)) return true;
            return false;
        }

        /// <summary>What the engine's serializer makes of a field left unset: empty strings, arrays and lists, new serializable objects.</summary>
        static object EmptyOf(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (depth < 8 && !t.IsValueType && !typeof(Object).IsAssignableFrom(t) && IsSerializableClass(t))
            {
                object o = Create(t);
                FillNulls(o, depth + 1);
                return o;
            }
            return null;
        }

        static void FillNulls(object o, int depth)
        {
            foreach (FieldInfo f in Fields(o.GetType()))
                if (f.DeclaringType.Assembly != stubs && f.GetValue(o) == null) f.SetValue(o, EmptyOf(f.FieldType, depth));
        }

        /// <summary>A component made in a scene or a prefab: its unset serialized fields are empty, not null.</summary>
        internal static void FillDefaults(Component c) { FillNulls(c, 0); }
    }
}
