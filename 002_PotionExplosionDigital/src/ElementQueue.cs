using System;
using System.Collections;

/// <summary>
/// Basic queue for <T> type objects
/// </summary>
public class ElementQueue<T> where T : class
{

	#region Fields

	/// <summary>
	/// The queue.
	/// </summary>
	private Queue queue;

	/// <summary>
	/// Indicates whether the queue is dequeuing or not.
	/// </summary>
	private bool dequeuing = false;

	/// <summary>
	/// Value indicating whether elements can be dequeued.
	/// </summary>
	private bool clearance;

	#endregion


	#region Lifecycle

	/// <summary>
	/// Initializes a new instance of the <see cref="ElementQueue&lt;T&gt;"/> class, with
	/// the <paramref name="dequeuingFunc"/> function submited to the
	/// <see cref="DequeueElement"/> event.
	/// </summary>
	/// <param name="dequeuingFunc">Dequeuing function submited to the event.</param>
	public ElementQueue (Action<T> dequeuingFunc, bool giveClearance = true)
	{
		// Initial capacity 10, growing by a factor of 1.5 when full.
		queue = new Queue (10, 1.5f);
		// Elements are handed to this handler as soon as there is clearance.
		DequeueElement += dequeuingFunc;
		this.clearance = giveClearance;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ElementQueue&lt;T&gt;"/> class.
	/// </summary>
	public ElementQueue ()
	{
		queue = new Queue (10, 1.5f);
		// With no handler and no clearance, elements stay queued until Next or a handler is added
		// and clearance given.
		this.clearance = false;
	}

	#endregion

	#region Events

	/// <summary>
	/// Occurs when dequeue element.
	/// </summary>
	public event Action<T> DequeueElement;

	/// <summary>
	/// Gets the size of the queue.
	/// </summary>
	/// <value>The size of the queue.</value>
	public int QueueSize {
		get {
			return this.queue.Count;
		}
	}

	#endregion

	#region Behaviour methods

	/// <summary>
	/// Enqueues element of type T.
	/// </summary>
	/// <param name="element">Element.</param>
	public void EnqueueElement (T element)
	{
		this.queue.Enqueue (element);

		// Enqueueing may deliver the element straight away, before this method returns.
		TryDequeue ();
	}

	/// <summary>
	/// Dequeue method. 
	/// Iterates through the queue while it is not empty and not locked, 
	/// calling <see cref="DequeueElement"/>.
	/// </summary>
	public void TryDequeue ()
	{
		// The dequeuing flag stops re-entry, so a handler that enqueues adds to the queue and the
		// running loop delivers it.
		if (!this.dequeuing && this.DequeueElement != null) {
			this.dequeuing = true;
			// Clearance is checked before each element, so a handler that revokes clearance stops
			// delivery after its own element.
			while (this.queue.Count > 0 && this.clearance) {
				this.DequeueElement ((T)this.queue.Dequeue ());
			}
			this.dequeuing = false;
		}
	}

	/// <summary>
	/// Pops the element at the head of the queue.
	/// </summary>
	/// <returns>The element.</returns>
	public T Next ()
	{
		if (this.queue.Count > 0) {
			return (T)this.queue.Dequeue ();
		}
		// Null on an empty queue, so a queued null element looks the same as an empty queue.
		return null;
	}

	/// <summary>
	/// Peeks at the element at the head of the queue.
	/// </summary>
	/// <returns>The element.</returns>
	public T Peek ()
	{
		if (this.queue.Count > 0) {
			return (T)this.queue.Peek ();
		}
		return null;
	}

	/// <summary>
	/// Returns true if queue holds at least 1 element, false otherwise.
	/// </summary>
	/// <returns><c>true</c>, if next was held, <c>false</c> otherwise.</returns>
	public bool HasNext ()
	{
		return this.queue.Count > 0;
	}

	/// <summary>
	/// Clears the queue.
	/// </summary>
	public void Clear ()
	{
		this.queue.Clear ();
	}

	/// <summary>
	/// Gives clearance to the queue to dequeue elements.
	/// </summary>
	public void GiveClearance ()
	{
		this.clearance = true;
		TryDequeue ();
	}

	/// <summary>
	/// Revokes clearance to the queue to dequeue elements.
	/// </summary>
	public void RevokeClearance ()
	{
		this.clearance = false;
	}

	#endregion
}
