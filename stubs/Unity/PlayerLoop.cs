// Stands in for the Unity engine: the player loop (frames, messages, destruction) that the host and the tests step, and Time.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in entry point for the host and the tests: one Step() is one frame. Time moves by FrameTime per frame,
    /// so a run never sleeps. Order in a frame: scene loads, Start, Update, coroutines and Invoke, LateUpdate,
    /// end-of-frame coroutines, destruction.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> behaviours = new List<Component>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        internal static int suppressAwake;

        /// <summary>Seconds of stand-in time per frame.</summary>
        public static float FrameTime { get; set; } = 1f / 60f;
        /// <summary>True when the game called Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>When true, an exception thrown by a game script is rethrown instead of logged (Unity logs it and goes on).</summary>
        public static bool RethrowExceptions { get; set; }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.Advance(FrameTime);
            SceneManager.ProcessPendingLoads();
            foreach (Component c in behaviours.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                if (Messages.Send(mb, "Start", null) is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
            // No FixedUpdate is ever sent in this stub, while Unity calls FixedUpdate on scripts
            // that define it, on its own fixed physics timestep.
            Broadcast("Update");
            Coroutines.Tick(false);
            Broadcast("LateUpdate");
            Coroutines.Tick(true);
            ProcessDestroys();
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        /// <summary>Steps until the condition holds (checked before each frame); false if maxFrames passed first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Destroys every object and clears time, scenes, scene builders, registered assets, a pressed key and the prefs cache.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            Coroutines.Clear();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.ClearCache();
            Time.Reset();
            QuitRequested = false;
            suppressAwake = 0;
            Input.pressedFrame = -1;
        }

        /// <summary>Sends OnApplicationPause(paused) to every live script, like a mobile going to background.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (Component c in behaviours.ToArray()) if (!c.destroyed) Messages.Send(c, "OnApplicationPause", paused);
        }

        static void Broadcast(string message)
        {
            foreach (Component c in behaviours.ToArray())
                if (c is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled) Messages.Send(mb, message, null);
        }

        // ---- registry
        internal static void Register(GameObject go)
        {
            go.sceneHandle = SceneManager.TargetHandleForNewObjects();
            objects.Add(go);
        }
        internal static void Unregister(GameObject go) { objects.Remove(go); }
        internal static IEnumerable<GameObject> AllGameObjects() { return objects.ToArray(); }
        internal static IEnumerable<Object> LiveObjectsOfType(Type type, bool includeInactive)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- lifecycle
        static bool Deferred(GameObject go) { return go.isAsset || suppressAwake > 0 || SceneManager.IsBuilding(go); }

        internal static void ComponentAdded(Component c)
        {
            if (!Deferred(c.gameObject) && c.gameObject.activeInHierarchy) Awaken(c);
        }

        static void Awaken(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            behaviours.Add(c);
            Messages.Send(c, "Awake", null);
            if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) SendEnable(b, true);
        }

        static void SendEnable(Behaviour b, bool enable)
        {
            if (b.onEnableSent == enable) return;
            b.onEnableSent = enable;
            Messages.Send(b, enable ? "OnEnable" : "OnDisable", null);
        }

        /// <summary>Wakes every component of an active tree that has not woken yet (after a scene or prefab is built).</summary>
        internal static void ActivateTree(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!c.awoken) Awaken(c);
                else if (c is Behaviour b && b.enabled && !c.destroyed) SendEnable(b, true);
            }
            foreach (Transform child in go.transform.children.ToArray()) ActivateTree(child.gameObject);
        }

        internal static void HierarchyActivationChanged(GameObject go, bool active)
        {
            if (active)
            {
                if (!Deferred(go)) ActivateTree(go);
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b) SendEnable(b, false);
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) HierarchyActivationChanged(child.gameObject, false);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.awoken || !b.gameObject.activeInHierarchy) return;
            SendEnable(b, b.enabled);
        }

        // ---- destruction
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + delay));
        }

        static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, double> p in pendingDestroys.ToArray())
            {
                if (p.Value > Time.timeAsDouble + 1e-6) continue;
                pendingDestroys.Remove(p);
                if (!p.Key.destroyed) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                HierarchyActivationChanged(go, false);
                DestroyTree(go);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b) SendEnable(b, false);
                if (c.awoken) Messages.Send(c, "OnDestroy", null);
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                c.gameObject?.components.Remove(c);
                behaviours.Remove(c);
                c.MarkDestroyed();
            }
            else
            {
                Messages.Send(obj, "OnDisable", null);
                Messages.Send(obj, "OnDestroy", null);
                obj.MarkDestroyed();
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                if (c.awoken && !(c is Transform)) Messages.Send(c, "OnDestroy", null);
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                behaviours.Remove(c);
                c.MarkDestroyed();
            }
            go.MarkDestroyed();
            objects.Remove(go);
        }
    }

    /// <summary>Stand-in time: moves by a fixed step per frame.</summary>
    public static class Time
    {
        static double now, unscaledNow;
        static float lastDelta;
        public static float timeScale { get; set; } = 1f;
        public static float time { get { return (float)now; } }
        public static double timeAsDouble { get { return now; } }
        public static float deltaTime { get { return lastDelta; } }
        /// <summary>
        /// This is the sum of the unscaled fixed steps, not wall-clock seconds as in Unity, so it
        /// stands still between frames and during any work done inside a frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaledNow; } }
        public static int frameCount { get; private set; }

        /// <summary>
        /// Each frame moves time by exactly one fixed step, whatever the real duration of the
        /// frame, while Unity advances by the real time that elapsed.
        /// </summary>
        internal static void Advance(float step)
        {
            frameCount++;
            lastDelta = step * timeScale;
            unscaledNow += step;
            now += lastDelta;
        }
        internal static void Reset() { now = unscaledNow = 0; lastDelta = 0; frameCount = 0; timeScale = 1f; }
    }

    /// <summary>Calls the engine messages (Awake, Start, Update...) on scripts by reflection, private ones included, like Unity.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount = -1)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && (argCount < 0 || m.GetParameters().Length == argCount)) { found = m; break; }
                if (found != null) break;
            }
            cache[key] = found;
            return found;
        }

        /// <summary>Calls the message if the object has it; an exception is logged (or rethrown on request), like Unity.</summary>
        internal static object Send(Object target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            object[] args = null;
            if (arg != null)
            {
                MethodInfo withArg = Find(target.GetType(), name, 1);
                if (withArg != null) { m = withArg; args = new[] { arg }; }
            }
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                if (EngineLoop.RethrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void SendToObject(GameObject go, string name)
        {
            foreach (Component c in go.components.ToArray()) if (!c.destroyed && c.awoken) Send(c, name, null);
        }
    }
}
