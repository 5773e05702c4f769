// Stand-in for Unity's UnityEngine: Instantiate's copy of an object tree (serialized fields copied, references
// into the copied tree remapped to the clone's own objects, then Awake/OnEnable).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original is GameObject g ? g : original is Component c ? c.m_GameObject : null;
            if (src == null) return (T)original.CloneAsset();

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject clone = CloneTree(src, map, pairs);
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, from.GetType(), map, 0);
                if (from is Behaviour fb) ((Behaviour)to).m_Enabled = fb.m_Enabled;
            }
            clone.name = src.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, worldPositionStays);
            else
            {
                t.m_LocalPosition = src.transform.position;
                t.m_LocalRotation = src.transform.rotation;
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            PlayerLoop.MarkPrefab(clone, parent != null && parent.m_GameObject.m_IsPrefab);
            PlayerLoop.Propagate(clone, true);
            return original is GameObject ? (T)(object)clone : (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(src.name);
            go.m_IsPrefab = true; // no lifecycle calls until the whole tree is copied
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            if (src.transform is RectTransform) go.AddComponent<RectTransform>();
            foreach (Component c in src.m_Components)
            {
                Component copy = c is Transform ? go.transform : go.AddComponentRaw((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.transform.m_Children)
            {
                GameObject cc = CloneTree(child.m_GameObject, map, pairs);
                cc.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cc.transform);
            }
            return go;
        }

        /// <summary>Copies the fields Unity would serialize: the engine's own, and public or [SerializeField] ones.</summary>
        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (Serialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            if (f.DeclaringType.Assembly == s_Engine) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == s_Engine) return true;
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            // Every listener in a delegate is copied, and those whose target is part of the copied
            // tree are pointed at the clone. In Unity, listeners added by code are not serialized,
            // so Instantiate does not carry them over.
            if (v is Delegate d) return Remap(d, map);
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) n.Add(CopyValue(e, map, depth));
                return n;
            }
            // Past ten nested levels, or for System types, the clone shares the original's
            // instance instead of getting a copy. Unity instead stops serializing beyond its depth
            // limit, so the clone gets default values there.
            if (depth > 10 || !SerializableType(t) || t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            if (t.IsValueType)
            {
                CopyFields(v, v, t, map, depth + 1); // v is a fresh box
                return v;
            }
            object copy;
            try { copy = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, copy, t, map, depth + 1);
            return copy;
        }

        /// <summary>Listeners aimed at objects of the copied tree are aimed at the clone's counterparts.</summary>
        static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate one in d.GetInvocationList())
            {
                object target = one.Target;
                Delegate n = one;
                if (target != null && map.TryGetValue(target, out object mapped))
                    n = Delegate.CreateDelegate(one.GetType(), mapped, one.Method);
                else if (target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute)))
                {
                    // a lambda's captured variables
                    object closure = null;
                    foreach (FieldInfo f in target.GetType().GetFields(Fields))
                    {
                        object fv = f.GetValue(target);
                        if (fv == null || !map.TryGetValue(fv, out object fm)) continue;
                        closure ??= typeof(object).GetMethod("MemberwiseClone", Fields).Invoke(target, null);
                        f.SetValue(closure, fm);
                    }
                    if (closure != null) n = Delegate.CreateDelegate(one.GetType(), closure, one.Method);
                }
                result = Delegate.Combine(result, n);
            }
            return result;
        }
    }
}
