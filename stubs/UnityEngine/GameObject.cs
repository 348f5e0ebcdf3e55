// Stand-in for the engine's scene tree (UnityEngine): GameObject, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A node of the scene: a name, an active flag, a Transform and components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;

        /// <summary>
        /// Every object gets a RectTransform in this stub, even outside UI. In Unity, a plain new
        /// GameObject gets an ordinary Transform.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform { m_GameObject = this };
            m_Components.Add(transform);
            Lifecycle.roots.Add(this);
        }

        public Transform transform { get; }


        public bool activeInHierarchy =>
            !m_Destroyed && m_Active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_Active != value)
            {
                m_Active = value;
                Lifecycle.SyncTree(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }

            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Lifecycle.Sync(component as MonoBehaviour);
            return component;
        }

        internal void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Lifecycle.behaviours.Add(behaviour);
            }
        }

        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Lifecycle.Subtree(this).Where(x => includeInactive || x.activeInHierarchy)
                .SelectMany(x => x.m_Components.OfType<T>()).ToArray();

    }

    /// <summary>Place of a GameObject in the tree: its parent and ordered children.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// worldPositionStays is ignored because this stub keeps no positions. In Unity, true keeps
        /// the world position when the object is reparented.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent))
            {
                return;
            }

            if (m_Parent is null)
            {
                Lifecycle.roots.Remove(m_GameObject);
            }
            else
            {
                m_Parent.m_Children.Remove(this);
            }

            m_Parent = parent;
            if (parent is null)
            {
                Lifecycle.roots.Add(m_GameObject);
            }
            else
            {
                parent.m_Children.Add(this);
            }
            Lifecycle.SyncTree(m_GameObject);
        }

        /// <summary>Finds a child by name, or a descendant by a path such as "a/b".</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current?.m_Children.FirstOrDefault(x => x.name == part);
            }
            return current;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }

    /// <summary>Transform of a UI object; keeps its anchors.</summary>
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => m_AnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => m_AnchorMax = value;
        }
    }
}
