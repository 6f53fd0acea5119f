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
    /// builds a scene or a prefab), with or without a constant argument: Instantiate copies them, aimed at the copied
    /// objects. Runtime listeners (AddListener) are not copied, like in Unity.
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
                copy.persistent.Add(Retarget(d, map));
            return copy;
        }

        // A call on a copied object is aimed at the copy; a call with an argument is copied with its call and argument.
        internal static Delegate Retarget(Delegate d, Dictionary<object, object> map)
        {
            object target = d.Target is ArgumentCall a ? a.CopyFor(map) : d.Target != null && map.TryGetValue(d.Target, out object t) ? t : null;
            return target == null ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method);
        }
    }

    abstract class ArgumentCall
    {
        internal abstract object CopyFor(Dictionary<object, object> map);
    }

    /// <summary>A persistent listener with a constant argument, as the inspector wires one: it calls its method with that
    /// argument, whatever the event passes.</summary>
    sealed class ArgumentCall<T> : ArgumentCall
    {
        readonly UnityAction<T> call;
        readonly T argument;

        internal ArgumentCall(UnityAction<T> call, T argument) { this.call = call; this.argument = argument; }
        public void Invoke() { call(argument); }
        public void Invoke<TValue>(TValue value) { call(argument); }

        internal override object CopyFor(Dictionary<object, object> map)
        {
            T copied = argument != null && map.TryGetValue(argument, out object c) ? (T)c : argument;
            return new ArgumentCall<T>((UnityAction<T>)UnityEventBase.Retarget(call, map), copied);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void AddPersistentListener(UnityAction call) { AddPersistent(call); }
        public void AddPersistentListener<T>(UnityAction<T> call, T argument) { AddPersistent((UnityAction)new ArgumentCall<T>(call, argument).Invoke); }
        public void Invoke() { foreach (Delegate d in Listeners()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call); }
        public void AddPersistentListener<T>(UnityAction<T> call, T argument) { AddPersistent((UnityAction<T0>)new ArgumentCall<T>(call, argument).Invoke); }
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
