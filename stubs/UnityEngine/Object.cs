// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour): plain objects kept in the engine's scene list, with Unity's null after Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; a destroyed object compares equal to null, as in Unity.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;

        [NonSerialized] private string objectName = string.Empty;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // ToString gives only the name here; Unity's also appends the type in parentheses, as
            // in "Cube (UnityEngine.GameObject)".
            return name;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, null, null, parent, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation, null, true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation, parent, true);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
            {
                Engine.ScheduleDestroy(obj, t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // On a child object this marks the child's root as kept. Unity keeps only root
                // objects and components on them, and for a child it warns and does nothing.
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : class
        {
            return Engine.FindObjectsOfType(typeof(T)).FirstOrDefault() as T;
        }

        public static T[] FindObjectsOfType<T>() where T : class
        {
            return Engine.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }
    }

    /// <summary>
    /// A scene object: a transform, its components, a tag, a layer and an active flag.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfFlag = true;
        [NonSerialized] internal bool dontDestroyOnLoad;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] private Transform transformComponent;

        /// <summary>
        /// Any string is accepted as a tag in this stub. Unity's tag setter throws for a tag that
        /// is not defined in the tag manager.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transformComponent = new Transform();
            Attach(transformComponent);
            Engine.Register(this);
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            transformComponent = transform;
            Attach(transformComponent);
            Engine.Register(this);
        }

        public Transform transform { get { return transformComponent; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelfFlag)
                    {
                        return false;
                    }
                }
                return !destroyed;
            }
        }

        /// <summary>True when the object belongs to a loaded scene, not to a prefab asset.</summary>
        internal bool InScene { get { return !destroyed && !transform.root.gameObject.isAsset; } }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            var before = transform.SelfAndDescendants().Where(t => t.gameObject.activeInHierarchy).ToList();
            activeSelfFlag = value;
            if (!InScene)
            {
                return;
            }
            if (value)
            {
                foreach (var t in transform.SelfAndDescendants())
                {
                    if (t.gameObject.activeInHierarchy && !before.Contains(t))
                    {
                        Engine.Activate(t.gameObject);
                    }
                }
            }
            else
            {
                foreach (var t in before)
                {
                    Engine.Deactivate(t.gameObject);
                }
            }
        }

        public bool CompareTag(string value)
        {
            // Compares strings only. Unity logs an error when the tag is not defined.
            return tag == value;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            c.name = name;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (var required in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
            {
                foreach (var r in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
                {
                    if (r != null && GetComponent(r) == null)
                    {
                        AddComponent(r);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            return GetComponent(typeof(T)) as T;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public T[] GetComponents<T>() where T : class
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            return transform.FindInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            return transform.FindAllInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>() where T : class
        {
            return transform.FindInParent<T>();
        }

        public void SendMessage(string methodName)
        {
            foreach (var c in components.ToList())
            {
                if (c is MonoBehaviour mb && !c.destroyed)
                {
                    Engine.Invoke(mb, methodName);
                }
            }
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws an
            // exception.
            return Engine.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        /// <summary>An active object by name, or by a path from its root such as "Canvas/Panel".</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split(new[] { '/' }, 2);
            foreach (var go in Engine.SceneObjects().Where(g => g.activeInHierarchy && g.name == parts[0]))
            {
                var found = parts.Length == 1 ? go.transform : go.transform.parent == null ? go.transform.Find(parts[1]) : null;
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

    }

    /// <summary>
    /// A part of a game object; its tag and name are the object's.
    /// </summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            // While there is an owner, the getter ignores what this setter stores, so renaming a
            // component changes nothing. In Unity it renames the game object and all its
            // components.
            set { base.name = value; }
        }

        public bool CompareTag(string value)
        {
            return owner.tag == value;
        }

        /// <summary>The engine's own per-frame work for its built-in components.</summary>
        internal virtual void EngineUpdate()
        {
        }

        public T GetComponent<T>() where T : class
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>() where T : class
        {
            return owner.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName)
        {
            owner.SendMessage(methodName);
        }
    }

    /// <summary>
    /// A component that can be switched off; a disabled behaviour gets no updates.
    /// </summary>
    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && owner.activeInHierarchy; } }

        /// <summary>Called by the engine when the behaviour starts or stops running.</summary>
        internal virtual void OnEngineEnable()
        {
        }

        internal virtual void OnEngineDisable()
        {
        }
    }

    /// <summary>
    /// A script: the engine sends it Awake, OnEnable, Start, the updates and the other messages,
    /// and runs its coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
        [NonSerialized] internal bool onEnableCalled;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            Engine.StartCoroutine(c);
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines)
            {
                c.finished = true;
            }
            coroutines.Clear();
        }

    }

    /// <summary>
    /// A running coroutine; it ends when its routine ends or its owner stops it.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal bool finished;
        internal float resumeTime;
        internal int resumeFrame;
        internal bool waitEndOfFrame;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
