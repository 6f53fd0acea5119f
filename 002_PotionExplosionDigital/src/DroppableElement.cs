/*
 * Forwards the Unity UI drop event received by this object to ElementDropped, passing the pointer
 * data. elementId and sourceId carry the dragging source's identifiers once a drag starts.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("EvriNo/D&D/DroppableElement")]
public class DroppableElement : MonoBehaviour, IDropHandler
{
    public int elementId;
    public int sourceId;

    public Action<DroppableElement, PointerEventData> ElementDropped;

    public void OnDrop(PointerEventData eventData)
    {
        if (ElementDropped != null)
        {
            ElementDropped(this, eventData);
        }
    }
}
