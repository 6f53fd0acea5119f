/*
 * Turns pointer drag events on its object into drags of a separate element. OnBeginDrag gets the
 * element from GetDraggedElement, registers it with DragContext.StartDrag and positions it. OnDrag
 * moves it with the mouse. OnEndDrag asks DragContext to end the drag, and DragContext then calls
 * back DragEnded or OnDragCanceled. The state field holds none, dragging, cancelled or ended and
 * decides which result is reported. Any event this source does not handle can be forwarded to the
 * parent hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

//An example implementation of IDragSwouce
[AddComponentMenu("EvriNo/D&D/DefaultDragSource")]
public class DefaultDragSource : IDragSource {
    /// <summary>
    /// These are the values of state: DragEnded maps dragging to Succeeded, cancelled to Cancelled,
    /// and everything else, including ended, to Unfinished.
    /// </summary>
    struct CurrentDragState {
        public const int none = 0;
        public const int dragging = 1;
        public const int cancelled = 2;
        public const int ended = 3;
    }

    /// <summary>
    /// When set, positions are converted from the mouse's viewport point into world units spanning
    /// plus or minus mainCameraSize vertically, with the horizontal span widened by the camera
    /// aspect.
    /// </summary>
    public bool useCameraOverlay;
    public int mainCameraSize = 5;
    /// <summary>
    /// A begin is refused only when the absolute delta is below the threshold on both axes, so the
    /// default of zero never refuses.
    /// </summary>
    public Vector2 fireThreshold = Vector2.zero;
    /// <summary>
    /// Copied onto the dragged element's elementId each time a drag starts.
    /// </summary>
    public int eventId;
    /// <summary>
    /// alwaysBubbleBegin forwards every begin and end event to the parent before any handling.
    /// bubbleOnFailure forwards only the refused ones, and for begin and end it applies only while
    /// alwaysBubbleBegin is off.
    /// </summary>
    public bool alwaysBubbleBegin;
    public bool bubbleOnFailure;
    RectTransform dragTarget;
    int state;

    void Start() {
        IsActive = true;
    }

    protected virtual bool IsDragRequestValid(PointerEventData evtData) {
        // With no ValidateDragRequest delegate assigned, every request is accepted.
        if (ValidateDragRequest != null) {
            return ValidateDragRequest(this);
        }
        return true;
    }

    public override void OnBeginDrag(PointerEventData eventData) {
        if (alwaysBubbleBegin) {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
        }

        // Example: with threshold (2,2), a delta of (1,3) passes because y is not below 2, while
        // (1,1) is refused.
        if (!IsActive || !IsDragRequestValid(eventData) || (Mathf.Abs(eventData.delta.x) < fireThreshold.x &&
                                                            Mathf.Abs(eventData.delta.y) < fireThreshold.y)) {
            if (!alwaysBubbleBegin && bubbleOnFailure) {
                ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
            }

            return;
        }

        // With no GetDraggedElement delegate the drag is neither started nor bubbled.
        if (GetDraggedElement != null) {
            state = CurrentDragState.dragging;

            dragTarget = GetDraggedElement(this);
            DroppableElement dropElement = dragTarget.GetComponent<DroppableElement>();
            // Subscribes before StartDrag so the drop callback can clear dragTarget; if StartDrag
            // fails the subscription is removed again.
            dropElement.ElementDropped += ElementDropped;

            // SetParent inside StartDrag keeps the world transform by default, which can change
            // localScale, so the old value is restored after reparenting.
            Vector3 cachedScale = dragTarget.localScale;

            if (DragContext.Instance.StartDrag(dropElement, this)) {
                DroppableElement dragEl = dragTarget.GetComponent<DroppableElement>();
                dragEl.elementId = eventId;
                dragEl.sourceId = sourceId;
                dragTarget.localScale = cachedScale;
                dragTarget.localEulerAngles = Vector3.zero;

                if (useCameraOverlay) {
                    // Example: with mainCameraSize 5, viewport (0.5,0.5) gives 0.5*10-5 = 0, the
                    // centre, and viewport (1,0) gives (5,-5) before x is multiplied by the aspect
                    // (5*16/9 ≈ 8.9 at 16:9).
                    Vector3 updatedCoordInitVector =
                        Camera.main.ScreenToViewportPoint(Input.mousePosition) * (float)mainCameraSize * 2
                        - Vector3.one * (float)mainCameraSize;
                    updatedCoordInitVector = new Vector3(updatedCoordInitVector.x * Camera.main.aspect,
                        updatedCoordInitVector.y, 0);
                    dragTarget.position = updatedCoordInitVector;
                } else {
                    // Puts this source's world position into the element's local position under
                    // the context.
                    dragTarget.localPosition = transform.position;
                }

                OnBeginDrag(dropElement);
                if (OnDragBegin != null) {
                    OnDragBegin(this, eventData.pressPosition);
                }
            } else {
                // StartDrag refused, for example because another drag is active, so the spawned
                // element is discarded and state is reset.
                dropElement.ElementDropped -= ElementDropped;
                Destroy(dragTarget.gameObject);
                dragTarget = null;
                state = CurrentDragState.none;
            }
        }
    }

    protected virtual void OnBeginDrag(DroppableElement element) {
    }

    public override void OnDrag(PointerEventData eventData) {
        // dragTarget is null after a refused begin or once ElementDropped ran, and the element
        // then no longer follows the mouse.
        if (dragTarget == null) {
            if (bubbleOnFailure) {
                ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.dragHandler);
            }

            return;
        }

        if (useCameraOverlay) {
            dragTarget.transform.position = Camera.main.ScreenToViewportPoint(Input.mousePosition) * (float)
                mainCameraSize * 2 - Vector3.one * (float)mainCameraSize;
            dragTarget.transform.position = new Vector3(dragTarget.transform.position.x * Camera.main.aspect, dragTarget.transform.position.y, 0);
            var mousePos = Camera.main.ScreenToViewportPoint(Input.mousePosition) *
                           (float) mainCameraSize * 2;
            mousePos -= Vector3.one * (float)mainCameraSize;
            mousePos.x *= Camera.main.aspect;
            mousePos.z = 0f;
            dragTarget.transform.position = mousePos;
        } else {
            // Without the overlay, the element follows raw screen pixel coordinates.
            dragTarget.transform.position = Input.mousePosition;
        }

        if (OnDragging != null) {
            OnDragging(this, Input.mousePosition);
        }
    }

    public override void OnEndDrag(PointerEventData eventData) {
        if (alwaysBubbleBegin) {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
        }

        // The end is processed only while dragging or after ElementDropped set ended.
        // EndCurrentDrag then picks a destination and calls back into this source.
        if (!IsActive || (state != CurrentDragState.dragging && state != CurrentDragState.ended)) {
            if (!alwaysBubbleBegin && bubbleOnFailure) {
                ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
            }

            return;
        }

        DragContext.Instance.EndCurrentDrag();
    }

    void ElementDropped(DroppableElement element, PointerEventData evtData) {
        // Clearing dragTarget stops OnDrag from moving the element. The ended state makes
        // DragEnded report Unfinished and skip destroying it.
        state = CurrentDragState.ended;
        dragTarget = null;
    }

    public override DragEndResult DragEnded(DroppableElement draggedElement) {
        DragEndResult res = state == CurrentDragState.dragging
            ? DragEndResult.Succeeded
            : state == CurrentDragState.cancelled
                ? DragEndResult.Cancelled
                : DragEndResult.Unfinished;
        if (OnDragEnded != null) {
            OnDragEnded(this, res, Input.mousePosition);
        }

        // Only an element still in the dragging state is destroyed here; ended and cancelled ones
        // are left alone.
        if (state == CurrentDragState.dragging) {
            Destroy(dragTarget.gameObject);
            dragTarget = null;
        }

        return res;
    }

    /// <summary>
    /// Reached when no destination accepted the drop. The element is destroyed, and the cancelled
    /// state makes a later DragEnded report Cancelled.
    /// </summary>
    public override void OnDragCanceled(DroppableElement element) {
        if (OnDropCancelled != null) {
            OnDropCancelled(this, element);
        }

        Destroy(element.gameObject);
        state = CurrentDragState.cancelled;
    }
}
