// Stand-in for Unity's UnityEngine (the game engine): plain replacement so the mod can run outside the game.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
        InstanceID,
    }

    /// <summary>Base of every engine object. A destroyed object compares equal to null.</summary>
    public class Object
    {
        private string m_name = "";
        internal bool m_destroyed;
        internal bool m_dontDestroyOnLoad;

        public Object()
        {
            EngineLoop.s_objects.Add(this);
        }

        /// <summary>A component shares its GameObject's name.</summary>
        public string name
        {
            get { return NameOwner.m_name; }
            set { NameOwner.m_name = value ?? ""; }
        }

        internal virtual Object NameOwner { get { return this; } }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>
        /// The type name here is the short name (for example "Camera"); Unity prints the full name,
        /// such as "Main Camera (UnityEngine.Camera)".
        /// </summary>
        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>Destroys at once (the stand-in has no end-of-frame queue).</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) {
                return;
            }
            obj.DestroyNow();
        }

        public static void DestroyImmediate(Object obj)
        {
            Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) {
                return;
            }
            if (target is Component c && c.gameObject != null) {
                c.gameObject.m_dontDestroyOnLoad = true;
            } else {
                target.m_dontDestroyOnLoad = true;
            }
        }

        /// <summary>Live objects of type T; components and GameObjects only when active in the hierarchy.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // The sortMode argument is ignored: results always come in registration order from
            // EngineLoop.s_objects, whereas Unity sorts by instance ID when InstanceID is given.
            var result = new List<T>();
            foreach (var o in EngineLoop.s_objects.ToArray()) {
                if (o.m_destroyed || !(o is T t)) {
                    continue;
                }
                if (o is Component c && (c.gameObject == null || !c.gameObject.activeInHierarchy)) {
                    continue;
                }
                if (o is GameObject g && !g.activeInHierarchy) {
                    continue;
                }
                result.Add(t);
            }
            return result.ToArray();
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
            EngineLoop.s_objects.Remove(this);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private readonly Transform m_transform;
        private bool m_activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            EngineLoop.s_gameObjects.Add(this);
            m_transform = new Transform();
            AttachComponent(m_transform);
        }

        public Transform transform { get { return m_transform; } }

        public int layer { get; set; }

        /// <summary>
        /// This stub has no SetActive, so activeSelf stays true and only destruction makes
        /// activeInHierarchy false; in Unity, SetActive(false) also hides the object and all its
        /// children.
        /// </summary>
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) {
                    return false;
                }
                var parent = m_transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>First live GameObject with this name.</summary>
        public static GameObject Find(string name)
        {
            // Inactive GameObjects are found here too, and a name containing '/' is compared as
            // one whole name; Unity's GameObject.Find returns only active objects and treats '/'
            // as a path.
            foreach (var go in EngineLoop.s_gameObjects) {
                if (!go.m_destroyed && go.name == name) {
                    return go;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            AttachComponent(component);
            component.OnAdded();
            return component;
        }

        private void AttachComponent(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components) {
                if (!c.m_destroyed && c is T t) {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (var c in m_components) {
                if (!c.m_destroyed && c is T t) {
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        /// <summary>Self first, then the descendants depth-first through the Transform children.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            for (int i = 0; i < go.m_transform.childCount; i++) {
                Collect(go.m_transform.GetChild(i).gameObject, includeInactive, result);
            }
        }

        internal override void DestroyNow()
        {
            for (int i = m_transform.childCount - 1; i >= 0; i--) {
                m_transform.GetChild(i).gameObject.DestroyNow();
            }
            foreach (var c in m_components.ToArray()) {
                c.MarkDestroyed();
            }
            m_transform.SetParent(null, false);
            EngineLoop.s_gameObjects.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject != null ? m_gameObject.transform : null; } }

        internal override Object NameOwner { get { return m_gameObject != null ? (Object)m_gameObject : this; } }

        public T GetComponent<T>()
        {
            return m_gameObject != null ? m_gameObject.GetComponent<T>() : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject != null ? m_gameObject.GetComponentsInChildren<T>() : new T[0];
        }

        /// <summary>Called right after AddComponent attached this component.</summary>
        internal virtual void OnAdded()
        {
        }

        internal void MarkDestroyed()
        {
            base.DestroyNow();
        }

        internal override void DestroyNow()
        {
            // A Transform goes only with its GameObject.
            if (this is Transform) {
                return;
            }
            if (m_gameObject != null) {
                m_gameObject.m_components.Remove(this);
            }
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain flag: setting it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled
        {
            get { return enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy; }
        }
    }

    /// <summary>Base of user scripts. Start/Update/LateUpdate/OnGUI are found by reflection (EngineLoop).</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine);
        }
    }

    public class Transform : Component
    {
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        /// <summary>
        /// The value is stored as given and never combined with the parent's rotation, unlike
        /// Unity's world rotation.
        /// </summary>
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>World position: parent position + localPosition (rotation and scale are not applied).</summary>
        public Vector3 position
        {
            get { return (m_parent != null ? m_parent.position : Vector3.zero) + localPosition; }
            set { localPosition = value - (m_parent != null ? m_parent.position : Vector3.zero); }
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (m_parent != null) {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null) {
                parent.m_children.Add(this);
            }
            if (worldPositionStays) {
                position = world;
            }
        }

        /// <summary>Direct child with this name.</summary>
        public Transform Find(string n)
        {
            // A name containing '/' is matched against one child's whole name; Unity's
            // Transform.Find follows such a path down through descendants.
            foreach (var child in m_children) {
                if (child.gameObject != null && child.gameObject.name == n) {
                    return child;
                }
            }
            return null;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal int m_resumeFrame;
        internal double m_resumeTime;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }
    }
}
