// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component and the
// scripts' base classes). Unity itself can't be had here: this is a plain stand-in that lets the
// game's scripts run, with Unity's null, the hierarchy and the lifecycle that Host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = string.Empty;

        // Unity's null: a destroyed object compares equal to null and converts to false.
        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// Destruction happens at once: OnDisable and OnDestroy run inside this call and the object
        /// equals null straight away, whereas Unity delays the destruction until after the current
        /// Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
                return;
            if (obj is GameObject go)
                Host.DestroyGameObject(go);
            else if (obj is Component c)
                Host.DestroyComponent(c);
            else
                obj.destroyed = true;
        }

        /// <summary>
        /// For an object that has a parent, this stub moves its root into the kept scene, whereas
        /// Unity applies DontDestroyOnLoad only to root objects and logs a warning otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.sceneHandle = SceneManager.DontDestroyOnLoadHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>The active and enabled ones in the loaded scenes.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Host.AllGameObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                found.AddRange(go.components.OfType<T>().Where(c => !(c is Behaviour b && !b.enabled)));
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        bool m_activeSelf = true;

        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
            sceneHandle = SceneManager.HandleForNewObject();
            Host.Created(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy => !destroyed && m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            m_activeSelf = value;
            Host.Sync(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T));
            component.gameObject = this;
            if (component is Transform replacement)
            {
                // A RectTransform takes the place of the plain Transform, keeping the hierarchy.
                Transform old = transform;
                replacement.CopyFrom(old);
                components[0] = replacement;
                return component;
            }
            components.Add(component);
            if (component is MonoBehaviour mb)
                Host.Added(mb);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t)
                    return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            list.AddRange(t.gameObject.components.OfType<T>());
            foreach (var child in t.children)
                Collect(child, list, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                if (this is MonoBehaviour mb)
                    Host.Sync(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // No Awake or OnEnable is called on the new instance here, unlike Unity, which calls
            // them during CreateInstance.
            T instance = (T)Activator.CreateInstance(typeof(T));
            instance.name = typeof(T).Name;
            return instance;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position;
        public Vector3 localScale = Vector3.one;

        public Transform parent => m_parent;

        public Transform root => m_parent == null ? this : m_parent.root;

        // Positions are kept in world space, so a move of the parent does not carry its children.
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            // worldPositionStays is ignored and the world position always stays, whereas Unity
            // with false keeps the local position, so the object moves with its new parent's
            // placement.
            if (m_parent == newParent)
                return;
            // An object taken out of a hierarchy stays in the scene it was in.
            int sceneHandle = root.gameObject.sceneHandle;
            m_parent?.children.RemoveAll(x => ReferenceEquals(x, this));
            m_parent = newParent;
            m_parent?.children.Add(this);
            gameObject.sceneHandle = sceneHandle;
            Host.Sync(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            // On a root object this stub does nothing, unlike Unity, which reorders the root
            // objects of the scene.
            if (m_parent == null)
                return;
            m_parent.children.RemoveAll(x => ReferenceEquals(x, this));
            m_parent.children.Insert(Math.Min(index, m_parent.children.Count), this);
        }

        internal void CopyFrom(Transform old)
        {
            position = old.position;
            localScale = old.localScale;
            m_parent = old.m_parent;
            if (m_parent != null)
                m_parent.children[m_parent.children.IndexOf(old)] = this;
            foreach (var child in old.children)
            {
                child.m_parent = this;
                children.Add(child);
            }
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }
}
