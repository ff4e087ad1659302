// Stand-in for the Unity engine's player loop: the scene's object list, the messages (Awake,
// OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines, delayed
// destroys, scene loading and Time. The host drives it with the stand-in-only Engine calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop that the host runs in place of the engine.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> pending = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool building;
        private static string sceneToLoad;

        /// <summary>Name of the scene loaded last.</summary>
        public static string ActiveScene { get; private set; }

        /// <summary>Registers the code that builds a scene's objects, as a scene file would hold them.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            sceneBuilders[name] = builder;
        }

        /// <summary>Loads a scene at once: the old scene's objects go, then the builder runs.</summary>
        public static void LoadScene(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var go in objects.ToList())
            {
                if (go.transform.root.gameObject.isAsset)
                {
                    objects.Remove(go);
                }
                else if (go.transform.parent == null && !go.dontDestroyOnLoad && !go.destroyed)
                {
                    DestroyNow(go);
                }
            }
            objects.RemoveAll(g => g.destroyed);
            ActiveScene = name;
            building = true;
            try
            {
                sceneBuilders[name]();
            }
            finally
            {
                building = false;
            }
            var toWake = pending.ToList();
            pending.Clear();
            foreach (var c in toWake)
            {
                if (!c.destroyed && c.gameObject.InScene && c.gameObject.activeInHierarchy)
                {
                    Wake(c);
                }
            }
        }

        /// <summary>Removes every object, scene and time state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList())
            {
                if (!go.isAsset && go.transform.parent == null && !go.destroyed)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            pending.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            sceneToLoad = null;
            ActiveScene = null;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            AudioSource.Played.Clear();
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.Reset();
        }

        /// <summary>Marks a root object as a prefab asset: it is not in the scene, and only its clones run.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.isAsset = true;
            pending.RemoveAll(c => c.gameObject.transform.root.gameObject == go);
            return go;
        }

        /// <summary>Runs frames of dt seconds until that much unscaled time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += dt)
            {
                Step(dt);
            }
        }

        /// <summary>One frame: fixed steps with physics, Update, coroutines, engine components,
        /// LateUpdate, end-of-frame coroutines, destroys and a requested scene load.</summary>
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            var target = Time.time + dt * Time.timeScale;
            if (Time.timeScale > 0f)
            {
                // Nothing caps the number of fixed steps run in one frame, whereas Unity clamps a
                // frame's time to Time.maximumDeltaTime.
                while (Time.fixedTime + Time.fixedDeltaTime <= target + 1e-5f)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.time = Time.fixedTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    StartPending();
                    Broadcast("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
            }
            Time.time = target;
            Time.deltaTime = dt * Time.timeScale;
            StartPending();
            Broadcast("Update");
            RunCoroutines(false);
            foreach (var c in ActiveComponents().OfType<Behaviour>().Where(b => !(b is MonoBehaviour) && b.enabledFlag).ToList())
            {
                if (!c.destroyed)
                {
                    c.EngineUpdate();
                }
            }
            StartPending();
            Broadcast("LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            Input.EndFrame();
            if (sceneToLoad != null)
            {
                var name = sceneToLoad;
                sceneToLoad = null;
                LoadScene(name);
            }
        }

        internal static void RequestSceneLoad(string name)
        {
            sceneToLoad = name;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => g.InScene).ToList();
        }

        internal static IEnumerable<Component> ActiveComponents()
        {
            return objects.Where(g => g.InScene && g.activeInHierarchy).SelectMany(g => g.components).Where(c => !c.destroyed).ToList();
        }

        internal static IEnumerable<object> FindObjectsOfType(Type type)
        {
            if (type == typeof(GameObject))
            {
                return objects.Where(g => g.InScene && g.activeInHierarchy);
            }
            return ActiveComponents().Where(type.IsInstanceOfType);
        }

        internal static void ComponentAdded(Component c)
        {
            if (building)
            {
                pending.Add(c);
            }
            else if (c.gameObject.InScene && c.gameObject.activeInHierarchy)
            {
                Wake(c);
            }
        }

        /// <summary>Awake and OnEnable for objects made by Instantiate, once their fields are set.</summary>
        internal static void ObjectsCreated(IEnumerable<GameObject> created)
        {
            foreach (var c in created.SelectMany(g => g.components).ToList())
            {
                ComponentAdded(c);
            }
        }

        private static void Wake(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Invoke(mb, "Awake");
                }
                if (mb.enabledFlag && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.onEnableCalled = true;
                    Invoke(mb, "OnEnable");
                }
            }
            else if (c is Behaviour b && b.enabledFlag)
            {
                b.OnEngineEnable();
            }
        }

        private static void Sleep(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Invoke(mb, "OnDisable");
                }
            }
            else if (c is Behaviour b && b.enabledFlag)
            {
                b.OnEngineDisable();
            }
            else if (c is Rigidbody body)
            {
                // A body leaves the simulation while its object is inactive and comes back at rest.
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToList())
            {
                if (!c.destroyed)
                {
                    Wake(c);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToList())
            {
                if (!c.destroyed)
                {
                    Sleep(c);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.InScene || !b.gameObject.activeInHierarchy || building)
            {
                return;
            }
            if (b is MonoBehaviour mb)
            {
                if (mb.enabledFlag)
                {
                    Wake(mb);
                }
                else if (mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Invoke(mb, "OnDisable");
                }
            }
            else if (b.enabledFlag)
            {
                b.OnEngineEnable();
            }
            else
            {
                b.OnEngineDisable();
            }
        }

        private static void StartPending()
        {
            foreach (var mb in ActiveComponents().OfType<MonoBehaviour>().Where(m => m.enabledFlag && m.awoken && !m.started).ToList())
            {
                if (!mb.destroyed && mb.enabledFlag && !mb.started && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Invoke(mb, "Start");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var mb in ActiveComponents().OfType<MonoBehaviour>().ToList())
            {
                if (!mb.destroyed && mb.enabledFlag && mb.started && mb.gameObject.activeInHierarchy)
                {
                    Invoke(mb, message);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, Type argument)
        {
            var key = (type, argument == null ? name : name + ":" + argument.Name);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && (argument == null
                            ? m.GetParameters().Length == 0
                            : m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(argument)));
                }
                methods[key] = method;
            }
            return method;
        }

        /// <summary>Sends a message: calls the named method if the script has one.</summary>
        internal static void Invoke(MonoBehaviour mb, string name, object argument = null)
        {
            var method = FindMethod(mb.GetType(), name, argument?.GetType());
            if (method == null)
            {
                return;
            }
            try
            {
                var result = method.Invoke(mb, argument == null ? null : new[] { argument });
                if (result is IEnumerator routine && (name == "Start" || name.StartsWith("On")))
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void StartCoroutine(Coroutine c)
        {
            // A coroutine on an inactive object ends silently here, where Unity logs an error.
            if (!c.owner.gameObject.activeInHierarchy)
            {
                c.finished = true;
                return;
            }
            coroutines.Add(c);
            Advance(c);
        }

        private static void Advance(Coroutine c)
        {
            while (!c.finished)
            {
                var top = c.routines.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    c.routines.Clear();
                }
                if (c.finished)
                {
                    return;
                }
                if (!more)
                {
                    if (c.routines.Count > 0)
                    {
                        c.routines.Pop();
                    }
                    if (c.routines.Count == 0)
                    {
                        c.finished = true;
                        c.owner.coroutines.Remove(c);
                        return;
                    }
                    continue;
                }
                c.waitEndOfFrame = false;
                c.waitFor = null;
                c.resumeFrame = Time.frameCount + 1;
                c.resumeTime = 0f;
                // Any other yielded value, including null, WaitForFixedUpdate or an
                // AsyncOperation, resumes the routine on the next frame after Update; Unity holds
                // it for the next fixed step or until the operation is done.
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.routines.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        c.resumeTime = Time.time + wait.seconds;
                        break;
                    case WaitForEndOfFrame _:
                        c.waitEndOfFrame = true;
                        c.resumeFrame = Time.frameCount;
                        break;
                    case Coroutine other:
                        c.waitFor = other;
                        break;
                }
                return;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            coroutines.RemoveAll(c => c.finished);
            foreach (var c in coroutines.ToList())
            {
                if (c.finished || c.waitEndOfFrame != endOfFrame || Time.frameCount < c.resumeFrame)
                {
                    continue;
                }
                if (c.waitFor != null ? c.waitFor.finished : Time.time >= c.resumeTime)
                {
                    Advance(c);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            var due = destroyQueue.Where(e => e.Value <= Time.time).ToList();
            destroyQueue.RemoveAll(e => e.Value <= Time.time);
            foreach (var e in due)
            {
                if (!e.Key.destroyed)
                {
                    DestroyNow(e.Key);
                }
            }
        }

        /// <summary>OnDisable and OnDestroy, then the object is gone and equals null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = go.transform.SelfAndDescendants().ToList();
                var active = go.InScene && go.activeInHierarchy;
                foreach (var t in all)
                {
                    foreach (var c in t.gameObject.components.ToList())
                    {
                        if (!c.destroyed && active && t.gameObject.activeInHierarchy)
                        {
                            Sleep(c);
                        }
                    }
                }
                foreach (var t in all)
                {
                    foreach (var c in t.gameObject.components.ToList())
                    {
                        if (!c.destroyed && c is MonoBehaviour mb && mb.awoken)
                        {
                            Invoke(mb, "OnDestroy");
                        }
                    }
                }
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                foreach (var t in all)
                {
                    foreach (var c in t.gameObject.components)
                    {
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                }
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (!c.destroyed && c.gameObject.InScene && c.gameObject.activeInHierarchy)
                {
                    Sleep(c);
                }
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    Invoke(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// These are plain writable fields, where Unity's Time exposes time, deltaTime, fixedTime,
        /// unscaledTime and frameCount as read-only properties.
        /// </summary>
        public static float time;
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime;
        public static float timeScale = 1f;
        public static float unscaledTime;
        public static float unscaledDeltaTime;
        public static int frameCount;

        /// <summary>
        /// Returns the unscaled frame time, which only Step advances; Unity's realtimeSinceStartup
        /// reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        internal static void Reset()
        {
            time = deltaTime = fixedTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    /// <summary>
    /// This class has no members, while Unity's AsyncOperation reports isDone and progress.
    /// </summary>
    public class AsyncOperation
    {
    }

    public static class SceneManager
    {
        /// <summary>The scene changes at the end of the frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The mode is ignored, so an additive load also replaces the current scene, and the
            // whole load happens at the end of this frame rather than in the background as in
            // Unity.
            Engine.RequestSceneLoad(sceneName);
            return new AsyncOperation();
        }
    }
}
