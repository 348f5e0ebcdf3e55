// Stand-in for the engine's object model (UnityEngine): Object, Component, Behaviour, MonoBehaviour.
namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine holds. A destroyed object compares equal to null, as in the engine.
    /// </summary>
    public class Object
    {
        private string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : m_Name;
            set
            {
                if (this is Component c && c.gameObject is not null)
                {
                    c.gameObject.name = value;
                }
                else
                {
                    m_Name = value;
                }
            }
        }

        /// <summary>Destroys a GameObject (with its children) or a component at the end of the frame.</summary>
        public static void Destroy(Object obj) => Lifecycle.Destroy(obj);

        /// <summary>Deep copy of a GameObject tree (or of a component's GameObject), as the engine does.</summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Lifecycle.Clone(original);

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static bool operator ==(Object a, Object b) =>
            IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        private static bool IsNull(Object obj) => obj is null || obj.m_Destroyed;
    }

    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    Lifecycle.Sync(this as MonoBehaviour);
                }
            }
        }
    }

    /// <summary>
    /// Script component: its Awake, OnEnable, Start, Update, OnDisable and OnDestroy methods (any access)
    /// are called by the frame loop as the engine calls them.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_OnEnabled;
        internal bool m_Started;
    }
}
