// Stands in for the Unity engine: scenes. A scene is what the builder the host registered for its build index makes.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal const int DontDestroyHandle = -1;
        internal int handle;

        public int buildIndex { get { return SceneManager.Find(handle)?.buildIndex ?? -1; } }
        public string name { get { return handle == DontDestroyHandle ? "DontDestroyOnLoad" : SceneManager.Find(handle)?.name; } }
        public bool isLoaded { get { return SceneManager.Find(handle) != null; } }
        public bool IsValid() { return handle != 0; }
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
                if (!go.destroyed && go.transform.parent == null && go.sceneHandle == handle) roots.Add(go);
            return roots.ToArray();
        }
        public bool Equals(Scene other) { return handle == other.handle; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
    }

    /// <summary>
    /// Loads scenes by running the builder the host registered for a build index (RegisterSceneBuilder). Objects
    /// created while a builder runs belong to that scene; they get Awake/OnEnable once the builder is done, like a
    /// loaded Unity scene. Loads happen at the start of the next frame. An index with no builder loads an empty scene.
    /// </summary>
    public static class SceneManager
    {
        internal sealed class LoadedScene { public int handle, buildIndex; public string name; }
        sealed class PendingLoad { public int buildIndex; public LoadSceneMode mode; public AsyncOperation op; }

        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly List<LoadedScene> loaded = new List<LoadedScene>();
        static readonly List<PendingLoad> pending = new List<PendingLoad>();
        static int nextHandle = 1, building, activeHandle;

        /// <summary>Stand-in member for the host: what loading the scene with this build index creates.</summary>
        public static void RegisterSceneBuilder(int buildIndex, Action build, string name = null)
        {
            builders[buildIndex] = build;
            names[buildIndex] = name ?? "Scene" + buildIndex;
        }

        public static Scene GetActiveScene() { return new Scene { handle = ActiveHandle() }; }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene { handle = loaded.Find(l => l.buildIndex == buildIndex)?.handle ?? 0 }; }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            pending.Add(new PendingLoad { buildIndex = sceneBuildIndex, mode = mode, op = op });
            return op;
        }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneBuildIndex, mode); }

        /// <summary>Destroys the objects of the loaded scene with this build index at once.</summary>
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(int sceneBuildIndex) { return Unload(loaded.Find(l => l.buildIndex == sceneBuildIndex)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            if (!Unload(loaded.Find(l => l.buildIndex == sceneBuildIndex))) return null;
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        // ---- stand-in internals
        internal static LoadedScene Find(int handle) { return loaded.Find(l => l.handle == handle); }
        internal static Scene SceneOf(int handle) { return new Scene { handle = handle }; }
        internal static bool IsBuilding(GameObject go) { return building != 0 && go.transform.root.gameObject.sceneHandle == building; }
        internal static int TargetHandleForNewObjects() { return building != 0 ? building : ActiveHandle(); }

        // Before any load, objects go to an "Untitled" scene, like the editor's empty scene.
        static int ActiveHandle()
        {
            if (Find(activeHandle) != null) return activeHandle;
            if (loaded.Count == 0) loaded.Add(new LoadedScene { handle = nextHandle++, buildIndex = -1, name = "Untitled" });
            return activeHandle = loaded[0].handle;
        }

        static bool Unload(LoadedScene s)
        {
            if (s == null) return false;
            foreach (GameObject go in new Scene { handle = s.handle }.GetRootGameObjects()) EngineLoop.DestroyNow(go);
            loaded.Remove(s);
            return true;
        }

        /// <summary>Called by the loop at the start of a frame: runs the builders of the requested scenes.</summary>
        internal static void ProcessPendingLoads()
        {
            foreach (PendingLoad p in pending.ToArray())
            {
                if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
                pending.Remove(p);
                if (p.mode == LoadSceneMode.Single)
                    foreach (LoadedScene s in loaded.ToArray()) Unload(s);
                LoadedScene scene = new LoadedScene
                {
                    handle = nextHandle++,
                    buildIndex = p.buildIndex,
                    name = names.TryGetValue(p.buildIndex, out string n) ? n : "Scene" + p.buildIndex
                };
                loaded.Add(scene);
                if (p.mode == LoadSceneMode.Single || Find(activeHandle) == null) activeHandle = scene.handle;
                building = scene.handle;
                try { if (builders.TryGetValue(p.buildIndex, out Action build)) build(); }
                catch (Exception e) { if (EngineLoop.RethrowExceptions) throw; Debug.LogException(e); }
                finally { building = 0; }
                foreach (GameObject go in new Scene { handle = scene.handle }.GetRootGameObjects()) EngineLoop.ActivateTree(go);
                p.op.Complete();
            }
        }

        internal static void Reset()
        {
            builders.Clear();
            names.Clear();
            loaded.Clear();
            pending.Clear();
            building = activeHandle = 0;
        }
    }
}
