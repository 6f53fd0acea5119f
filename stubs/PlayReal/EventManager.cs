// Stand-in for the backend SDK's main-thread event queue (RentaBex.Common.Plugin.Manager.Event.EventManager):
// a delegate and its arguments are stored, and invoked on the next update of a PlayRealManager.
using System;
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Manager.Event
{
    public class EventManager
    {
        public static EventManager Instance { get; } = new EventManager();

        readonly Queue<Action> queue = new Queue<Action>();

        public void QueueEvent(Action handler) { if (handler != null) queue.Enqueue(handler); }
        public void QueueEvent<T>(Action<T> handler, T arg) { if (handler != null) queue.Enqueue(() => handler(arg)); }
        public void QueueEvent<T1, T2>(Action<T1, T2> handler, T1 arg1, T2 arg2) { if (handler != null) queue.Enqueue(() => handler(arg1, arg2)); }

        /// <summary>Invokes what was queued before this call; what they queue waits for the next update.</summary>
        internal void Update()
        {
            for (int n = queue.Count; n > 0 && queue.Count > 0; n--) queue.Dequeue()();
        }
    }
}
