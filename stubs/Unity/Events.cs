// Stands in for the Unity engine: UnityEvent and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// Listeners of an event. "Persistent" listeners stand for the ones wired in the editor (the host adds them when it
    /// builds a scene or a prefab): Instantiate copies them, aimed at the copied objects. Runtime listeners (AddListener)
    /// are not copied, like in Unity.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> persistent = new List<Delegate>();
        [NonSerialized] internal List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners() { runtime.Clear(); }

        protected void Add(Delegate d) { runtime.Add(d); }
        protected void AddPersistent(Delegate d) { persistent.Add(d); }
        protected void Remove(Delegate d) { int i = runtime.LastIndexOf(d); if (i >= 0) runtime.RemoveAt(i); }
        // Persistent listeners first, then runtime ones; a listener added or removed during the call takes effect next time.
        protected List<Delegate> Listeners()
        {
            List<Delegate> all = new List<Delegate>(persistent);
            all.AddRange(runtime);
            return all;
        }

        internal UnityEventBase CopyFor(Dictionary<object, object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate d in persistent)
            {
                Delegate c = d;
                if (d.Target != null && map.TryGetValue(d.Target, out object target)) c = Delegate.CreateDelegate(d.GetType(), target, d.Method);
                copy.persistent.Add(c);
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void AddPersistentListener(UnityAction call) { AddPersistent(call); }
        public void Invoke() { foreach (Delegate d in Listeners()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in Listeners()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void AddPersistentListener(UnityAction<T0, T1> call) { AddPersistent(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (Delegate d in Listeners()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void AddPersistentListener(UnityAction<T0, T1, T2> call) { AddPersistent(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (Delegate d in Listeners()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
    }
}
