// Stands in for the Unity engine: coroutines and yield instructions, run by the stand-in loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal int waitFrame;
        internal bool waitSetInEndPass;
        internal double resumeAt;
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Waits while keepWaiting is true (checked once per frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    /// <summary>A background operation (a scene load); yielding it waits until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        /// <summary>
        /// Nothing here reads this flag, so a load completes the same either way; in Unity, setting
        /// it false holds the operation at progress 0.9 with isDone false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete()
        {
            isDone = true;
            progress = 1f;
        }
    }

    /// <summary>The coroutine scheduler of the stand-in loop.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static bool inEndPass;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine until it waits for something or ends. A yielded IEnumerator runs nested, at once.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Finish(co);
                    // With EngineLoop.RethrowExceptions set, the exception leaves Start or Tick
                    // after the coroutine has been finished; Unity only logs it and ends the
                    // coroutine.
                    if (EngineLoop.RethrowExceptions) throw;
                    Debug.LogException(e);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingFor = y;
                co.waitFrame = Time.frameCount;
                co.waitSetInEndPass = inEndPass;
                if (y is WaitForSeconds w) co.resumeAt = Time.timeAsDouble + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endPass)
        {
            if (co.waitingFor is WaitForEndOfFrame) return endPass && !(co.waitSetInEndPass && co.waitFrame == Time.frameCount);
            if (endPass || Time.frameCount <= co.waitFrame) return false;
            switch (co.waitingFor)
            {
                case WaitForSeconds _: return Time.timeAsDouble + 1e-6 >= co.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Resumes the coroutines whose wait is over; the end pass serves WaitForEndOfFrame only.</summary>
        internal static void Tick(bool endPass)
        {
            inEndPass = endPass;
            try
            {
                foreach (Coroutine co in running.ToArray())
                {
                    if (co.done) continue;
                    if (!co.owner || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                    if (Ready(co, endPass)) Advance(co);
                }
            }
            finally { inEndPass = false; }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            co.stack.Clear();
            running.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == owner && ((co != null && c == co) || (routine != null && c.root == routine))) Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray()) if (ReferenceEquals(c.owner, owner)) Finish(c);
        }

        internal static void Clear() { running.Clear(); }
    }
}
