/*
 * Drag source that moves a DroppableElement with the pointer. On begin drag it asks DragContext to
 * start a drag, then tags and places the element and reports through the IDragSource callbacks.
 * The element's drop event marks the drag as ended. OnEndDrag hands control to DragContext, and
 * DragEnded turns the internal state into a DragEndResult.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("EvriNo/D&D/SimpleDragSource")]
public class SimpleDragSource : IDragSource
{
    /// <summary>
    /// Half the height, in world units, used when mapping the pointer into world space for the
    /// camera-overlay mode.
    /// </summary>
    public int mainCameraSize = 5;
    public bool useCameraOverlay;

    public int eventId;

    private RectTransform dragTarget;

    private int state;

    /// <summary>
    /// The values are ordered so that DragEnded can subtract cancelled to get a DragEndResult: 2
    /// gives Cancelled and 3 gives Succeeded.
    /// </summary>
    private struct CurrentDragState
    {
        public const int none = 0;
        public const int dragging = 1;
        public const int cancelled = 2;
        public const int ended = 3;
    }

    void Start()
    {
        this.IsActive = true;
    }

    override public void OnBeginDrag(PointerEventData eventData)
    {
        bool isValid = true;
        // The validator runs even when the source is inactive, but either check failing stops the
        // drag.
        if (ValidateDragRequest != null)
        {
            isValid = ValidateDragRequest(this);
        }
        if (!IsActive || !isValid)
        {
            return;
        }

        // Without GetDraggedElement there is nothing to drag, and the state stays unchanged.
        if (GetDraggedElement != null)
        {
            state = CurrentDragState.dragging;

            this.dragTarget = GetDraggedElement(this);
            DroppableElement go = dragTarget.GetComponent<DroppableElement>();
            // Subscribed before StartDrag; detached again below when the context refuses the
            // drag.
            go.ElementDropped += this.ElementDropped;

            if (DragContext.Instance.StartDrag(go, this))
            {
                DroppableElement droppableElem = dragTarget.GetComponent<DroppableElement>();
                droppableElem.elementId = this.eventId;
                droppableElem.sourceId = this.sourceId;

                dragTarget.localScale = Vector3.one;
                dragTarget.localEulerAngles = Vector3.zero;

                if (useCameraOverlay)
                {
                    // Maps the pointer from viewport space 0..1 to -size..size. With size 5, the
                    // screen centre (0.5, 0.5) becomes (0, 0) and the top-right corner (1, 1)
                    // becomes (5, 5) before x is scaled by the aspect ratio.
                    Vector3 vp = Camera.main.ScreenToViewportPoint(Input.mousePosition) * mainCameraSize * 2f - Vector3.one * mainCameraSize;
                    vp = new Vector3(vp.x * Camera.main.aspect, vp.y, 0f);
                    dragTarget.position = vp;
                }
                else
                {
                    dragTarget.localPosition = Input.mousePosition;
                }


                // The subclass hook runs before the OnDragBegin callback, so listeners see the
                // element after the subclass has set it up.
                OnBeginDrag(go);

                if (OnDragBegin != null)
                {
                    OnDragBegin(this, eventData.pressPosition);
                }
                
            }
            else
            {
                go.ElementDropped -= this.ElementDropped;
                // A refused drag destroys the element returned by GetDraggedElement, so that
                // delegate must return an object this source may discard.
                Destroy(dragTarget.gameObject);
                dragTarget = null;
                state = CurrentDragState.none;
            }
        }
    }
    protected virtual void OnBeginDrag(DroppableElement element) {}

    override public void OnDrag(PointerEventData eventData)
    {
        // After a drop, ElementDropped clears dragTarget, so later pointer moves no longer move
        // anything.
        if (this.dragTarget == null)
        {
            return;
        }

        if (useCameraOverlay)
        {
			Vector3 vp = Camera.main.ScreenToViewportPoint(Input.mousePosition) * mainCameraSize * 2f - Vector3.one * mainCameraSize;
			vp.x *= Camera.main.aspect;
			vp.z = 0f;
			this.dragTarget.transform.position = vp;
        }
        else
        {
            this.dragTarget.transform.position = Input.mousePosition;
        }

        if (OnDragging != null)
        {
            OnDragging(this, Input.mousePosition);
        }
    }

    override public void OnEndDrag(PointerEventData eventData)
    {
		// Only drags this source actually started, whether still dragging or already dropped, are
		// handed to DragContext.
		if (!IsActive || (state != CurrentDragState.dragging && state != CurrentDragState.ended))
		{
			return;
		}

		DragContext.Instance.EndCurrentDrag();
    }

    void ElementDropped(DroppableElement element, PointerEventData evtData)
    {
        // Raised by the element's own OnDrop. Marking the state as ended lets DragEnded report
        // Succeeded.
        state = CurrentDragState.ended;
        dragTarget = null;
    }

	override public DragEndResult DragEnded(DroppableElement draggedElement)
	{
        // Example: state dragging gives Unfinished, cancelled (2) gives 2 - 2 = 0 = Cancelled, and
        // ended (3) gives 1 = Succeeded.
        DragEndResult result = (state == CurrentDragState.dragging) ? DragEndResult.Unfinished : (DragEndResult)(state - CurrentDragState.cancelled);
		if (OnDragEnded != null)
		{
            OnDragEnded(this, result, Input.mousePosition);
		}

        // A drag still in progress at its end was not dropped anywhere, so the element is
        // destroyed here.
        if (state == CurrentDragState.dragging)
        {
            Destroy(dragTarget.gameObject);
            dragTarget = null;
        }

		return result;
	}

	override public void OnDragCanceled(DroppableElement element)
	{
		if (OnDropCancelled != null)
        {
            OnDropCancelled(this, element);
        }

        // The element is destroyed after listeners run, and its destruction is deferred to the
        // frame end, so OnDropCancelled can still use it.
        Destroy(element.gameObject);
        state = CurrentDragState.cancelled;
	}
}
