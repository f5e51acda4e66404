// Stand-in for the Unity engine: Instantiate (copying a GameObject with its components and children)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class Engine
    {
        /// <summary>A copy of an asset (shallow), or of a GameObject with its components and children (fields copied,
        /// references into the copied hierarchy pointed at the copies), then woken like a new object.</summary>
        internal static Object Clone(Object original, Transform parent, KeyValuePair<Vector3, Quaternion>? placement)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = original as Component;
            GameObject source = comp != null ? comp.gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = original is Material ? new Material((Material)original) : original.CloneRaw();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (placement.HasValue || parent == null)
            {
                t.localPosition = placement.HasValue ? placement.Value.Key : source.transform.position;
                t.localRotation = placement.HasValue ? placement.Value.Value : source.transform.rotation;
            }
            List<GameObject> list = new List<GameObject>();
            Subtree(clone, list);
            foreach (GameObject g in list) { g.mIsAsset = false; Objects.Add(g); }
            if (parent != null) t.SetParent(parent, placement.HasValue);
            HierarchyChanged(clone, false);
            return comp != null ? map[comp] : clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, true);
            go.mActiveSelf = src.mActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.mComponents)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.mGameObject = go;
                Behaviour bc = c as Behaviour;
                if (bc != null) ((Behaviour)n).enabled = bc.enabled;
                go.mComponents.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.mChildren)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.mParent = go.transform;
                go.transform.mChildren.Add(cc.transform);
            }
            return go;
        }

        static readonly MethodInfo sMemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Copies the fields the component's own classes declare. Delegates and dictionaries/sets/queues keep the
        /// new component's fresh values; arrays and lists are copied; serializable plain objects are copied shallowly.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                // Every declared field is copied here, including private fields without
                // SerializeField. Unity copies only the fields it serializes, so in a Unity clone
                // the other fields keep the values the new instance starts with.
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (f.IsInitOnly && !ft.IsValueType) continue;
                    if (typeof(Delegate).IsAssignableFrom(ft)) continue;
                    object v = f.GetValue(from);
                    if (v == null || ft.IsValueType || v is string) { f.SetValue(to, v); continue; }
                    if (v is Object) { f.SetValue(to, Remap(v, map)); continue; }
                    Array array = v as Array;
                    if (array != null)
                    {
                        Array a = (Array)array.Clone();
                        if (array.Rank == 1) for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
                        f.SetValue(to, a);
                        continue;
                    }
                    if (v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        IList list = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object item in (IList)v) list.Add(Remap(item, map));
                        f.SetValue(to, list);
                        continue;
                    }
                    if (v is IEnumerable || v is IEnumerator) continue;
                    // A [Serializable] object is copied shallowly here, so the copy shares its
                    // nested objects. Unity serializes it, which copies those nested serializable
                    // objects too. A plain object that is not serializable is shared here, but
                    // Unity leaves that field at the new instance's own value.
                    if (v.GetType().IsDefined(typeof(SerializableAttribute), false)) f.SetValue(to, sMemberwiseClone.Invoke(v, null));
                    else f.SetValue(to, v);
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            Object to;
            if (ReferenceEquals(o, null) && v != null && v.GetType().IsClass && v.GetType().Assembly != typeof(string).Assembly && v.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = sMemberwiseClone.Invoke(v, null);
                foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(copy, Remap(f.GetValue(v), map));
                }
                return copy;
            }
            return !ReferenceEquals(o, null) && map.TryGetValue(o, out to) ? to : v;
        }
    }
}
