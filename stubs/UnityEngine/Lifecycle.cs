// Stand-in for the engine's script lifecycle (UnityEngine): Awake/OnEnable/Start/Update/OnDisable/OnDestroy, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// The scene as the engine keeps it: root objects in creation order, every script in creation order,
    /// and the lifecycle calls on them.
    /// </summary>
    internal static class Lifecycle
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroy = new List<Object>();

        /// <summary>While the scene loads, no lifecycle call is made (the start sets serialized fields first).</summary>
        internal static bool loading;
        private static int building;

        /// <summary>
        /// Only these six messages are ever called. LateUpdate, FixedUpdate and Unity's other
        /// script messages never run under this stub.
        /// </summary>
        private enum Call { Awake, OnEnable, Start, Update, OnDisable, OnDestroy }

        private static readonly Dictionary<Type, MethodInfo[]> methods = new Dictionary<Type, MethodInfo[]>();

        private static void Invoke(MonoBehaviour b, Call call)
        {
            if (!methods.TryGetValue(b.GetType(), out MethodInfo[] found))
            {
                found = Enum.GetNames(typeof(Call)).Select(n => Find(b.GetType(), n)).ToArray();
                methods[b.GetType()] = found;
            }

            try
            {
                found[(int)call]?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            for (; type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo m = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go) =>
            go.transform.m_Children.ToArray().SelectMany(c => Subtree(c.gameObject)).Prepend(go);

        /// <summary>Brings a script's Awake/OnEnable/OnDisable state in line with its object's activity.</summary>
        internal static void Sync(MonoBehaviour b)
        {
            if (b is null || loading || building > 0 || b.m_Destroyed)
            {
                return;
            }

            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                Invoke(b, Call.Awake);
            }

            bool on = !b.m_Destroyed && b.m_Awoken && b.enabled && b.gameObject.activeInHierarchy;
            if (on != b.m_OnEnabled)
            {
                b.m_OnEnabled = on;
                Invoke(b, on ? Call.OnEnable : Call.OnDisable);
            }
        }

        internal static void SyncTree(GameObject go)
        {
            if (loading || building > 0)
            {
                return;
            }
            foreach (GameObject x in Subtree(go))
            {
                foreach (MonoBehaviour b in x.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    Sync(b);
                }
            }
        }

        /// <summary>Ends scene loading: Awake/OnEnable for the active loaded scripts, in creation order.</summary>
        internal static void EndLoad()
        {
            loading = false;
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                Sync(b);
            }
        }

        /// <summary>Start before a script's first Update, then Update for every enabled script.</summary>
        internal static void Tick()
        {
            MonoBehaviour[] all = behaviours.ToArray();
            foreach (MonoBehaviour b in all)
            {
                if (b.m_OnEnabled && !b.m_Started && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    Invoke(b, Call.Start);
                }
            }
            foreach (MonoBehaviour b in all)
            {
                if (b.m_OnEnabled && b.m_Started && !b.m_Destroyed)
                {
                    Invoke(b, Call.Update);
                }
            }
        }

        /// <summary>
        /// There is no delay argument here. Unity's Destroy(obj, t) can put the destruction off by
        /// t seconds; this stub always destroys at the end of the current frame.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is not null)
            {
                pendingDestroy.Add(obj);
            }
        }

        /// <summary>Destroys what was marked during the frame, as the engine does at its end.</summary>
        internal static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        private static void DestroyNow(Object obj)
        {
            // Destroying a Transform is silently ignored in this stub. Unity refuses it too, but
            // logs an error.
            if (obj.m_Destroyed || obj is Transform)
            {
                return;
            }

            GameObject[] gos = obj is GameObject g ? Subtree(g).ToArray() : Array.Empty<GameObject>();
            Component[] parts = obj is Component c ? new[] { c } : gos.SelectMany(x => x.m_Components).ToArray();
            foreach (MonoBehaviour b in parts.OfType<MonoBehaviour>().Where(b => b.m_OnEnabled))
            {
                b.m_OnEnabled = false;
                Invoke(b, Call.OnDisable);
            }
            foreach (MonoBehaviour b in parts.OfType<MonoBehaviour>().Where(b => b.m_Awoken))
            {
                Invoke(b, Call.OnDestroy);
            }

            if (obj is GameObject root)
            {
                if (root.transform.parent is null)
                {
                    roots.Remove(root);
                }
                else
                {
                    root.transform.parent.m_Children.Remove(root.transform);
                }
            }
            else if (obj is Component part)
            {
                part.gameObject?.m_Components.Remove(part);
            }

            obj.m_Destroyed = true;
            foreach (Object x in parts.Concat<Object>(gos))
            {
                x.m_Destroyed = true;
            }
            behaviours.RemoveAll(b => b.m_Destroyed);
        }

        /// <summary>Destroys the whole scene at once and clears all state.</summary>
        internal static void Reset()
        {
            loading = false;
            building = 0;
            foreach (GameObject root in roots.ToArray())
            {
                DestroyNow(root);
            }
            roots.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
        }

        /// <summary>
        /// Deep copy of the GameObject tree holding <paramref name="original"/>: every component is copied with
        /// its serialized fields, references into the copied tree point at the copies. Awake runs on the copy at
        /// once unless the scene is loading.
        /// </summary>
        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            building++;
            try
            {
                copy = CloneTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            finally
            {
                building--;
            }

            SyncTree(copy);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { m_Active = source.m_Active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_Components.Where(c => c is not Transform))
            {
                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(made);
                map[c] = made;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>Copies the fields the engine serializes: public or [SerializeField], of a serializable type.</summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            if (from is GameObject)
            {
                return;
            }
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), false);
                    if (serialized && !f.IsInitOnly && Serializable(f.FieldType))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        private static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsArray && Serializable(t.GetElementType())) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])) ||
            (!t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false));

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map));
                    }
                    return newList;
            }

            Type type = value.GetType();
            if (type.IsValueType)
            {
                return value;
            }
            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
