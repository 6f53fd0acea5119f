/*
 * Abstract base for objects that start drags through Unity's begin/drag/end pointer handlers.
 * Owners configure it through the public delegates: ValidateDragRequest can veto a drag,
 * GetDraggedElement supplies the object to move, and the OnDrag* callbacks report progress and
 * outcome. Subclasses implement the pointer handlers and the DragEnded/OnDragCanceled outcomes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class IDragSource : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public int sourceId;

    public Direction allowedDirections;

    public bool IsActive { get; set; }

    public Action<IDragSource, Vector3> OnDragBegin;
    public Action<IDragSource, Vector3> OnDragging;
    public Action<IDragSource, DragEndResult, Vector3> OnDragEnded;
    public Action<IDragSource, DroppableElement> OnDropCancelled;
    public Func<IDragSource, bool> ValidateDragRequest;
    /// <summary>
    /// The returned RectTransform must carry a DroppableElement, since SimpleDragSource reads one
    /// from it.
    /// </summary>
    public Func<IDragSource, RectTransform> GetDraggedElement;
    public abstract void OnBeginDrag(PointerEventData eventData);
    public abstract void OnDrag(PointerEventData eventData);
    public abstract void OnEndDrag(PointerEventData eventData);
    public abstract DragEndResult DragEnded(DroppableElement draggedElement);
    public abstract void OnDragCanceled(DroppableElement element);

    public enum Direction
    {
        Both,
        Horizontal,
        Vertical
    }

    public enum DragState
    {
        Begin,
        Continue,
        Ended,
        Cancelled
    }

    /// <summary>
    /// SimpleDragSource computes Cancelled and Succeeded arithmetically from its own state
    /// constants. Cancelled must therefore stay 0 and Succeeded 1.
    /// </summary>
    public enum DragEndResult
    {
        Cancelled,
        Succeeded,
        Unfinished

    }
}
