// Stands in for the Unity engine: Object.Instantiate, a copy made the way Unity's serializer does it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Copies an object: a GameObject tree gets new GameObjects with new components; the fields that Unity serializes
    /// (public or [SerializeField] in game scripts, all but [NonSerialized] in engine types) are copied, nested
    /// [Serializable] classes (and the engine's own classes), arrays and lists copied deep, and references into the copied
    /// tree pointed at the copies.
    /// Other fields keep their constructor values.
    /// </summary>
    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Messages.Send(copy, "Awake", null); Messages.Send(copy, "OnEnable", null); }
                return copy;
            }

            EngineLoop.suppressAwake++;
            GameObject root;
            try
            {
                root = CreateTree(source, map);
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
                root.name = source.name + "(Clone)";
                if (parent != null)
                {
                    root.transform.parentTransform = parent;
                    parent.children.Add(root.transform);
                    if (worldPositionStays) { root.transform.position = source.transform.position; root.transform.rotation = source.transform.rotation; }
                }
            }
            finally { EngineLoop.suppressAwake--; }
            if (root.activeInHierarchy) EngineLoop.HierarchyActivationChanged(root, true);
            return (Object)map[original];
        }

        static GameObject CreateTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.activeSelfFlag = source.activeSelfFlag;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component cc;
                if (c is Transform) cc = c is RectTransform ? copy.AddComponent(typeof(RectTransform)) : copy.transform;
                else { cc = (Component)New(c.GetType()); copy.Attach(cc); }
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CreateTree(child.gameObject, map);
                cc.transform.parentTransform = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool engine = t.Assembly == EngineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
                    object v = CopyValue(f.GetValue(from), engine, map);
                    if (v != Skip) f.SetValue(to, v);
                }
            }
        }

        static object CopyValue(object v, bool engine, Dictionary<object, object> map)
        {
            // A null field of a [Serializable] class stays null in the copy here, while Unity's
            // serializer, which has no null for such classes, gives the copy a new default
            // instance.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (v is UnityEventBase e) return e.CopyFor(map);
            Type t = v.GetType();
            if (t.IsValueType && t.Assembly == EngineAssembly) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object x = CopyValue(a.GetValue(i), engine, map); copy.SetValue(x == Skip ? null : x, i); }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) { object x = CopyValue(item, engine, map); copy.Add(x == Skip ? null : x); }
                return copy;
            }
            if ((t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == EngineAssembly) && !(v is IDictionary))
            {
                // Identical references map to one copy, so two fields sharing one [Serializable]
                // object still share one object in the clone; Unity's serializer keeps no such
                // identity without [SerializeReference] and gives each field its own copy.
                if (map.TryGetValue(v, out object done)) return done;
                object copy = t.IsValueType ? v : New(t);
                if (!t.IsValueType) map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return engine ? v : Skip;
        }
    }
}
