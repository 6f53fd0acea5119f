/*
 * Turns pointer input and drag-and-drop on storage slots into InteractionOccurred callbacks, each
 * carrying an interaction type, an index and an element id. Start attaches EventTrigger entries to
 * each drop destination and reports drops as DropReceived with the slot's array position. It also
 * adds a drag check that requires a positive fill on the matching storage graphic. Down starts a
 * press on a DefaultDragSource that the optional tap validator accepts, InOut follows whether the
 * cursor stays on it, and Up reports Tap or Released, keyed by eventId. Interactability is read
 * from and written to the slots themselves, not stored in a field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class StoragesInteractions : MonoBehaviour, IPEXInteractable
{
    public enum InteractionType
    {
        None, Pressed, Released, Tap, DropReceived
    }
    private enum CursorState
    {
        Unknown, Inside, Outside
    }

    public Action<InteractionType, int, int> InteractionOccurred;   //iType, storageIndex, receivedElementIndex

    public DropDestination[] slots;
    public IDragSource[] slotsSources;
    public SingleStorageGraphic[] gSlotsRefs;
    
    private InteractionType currentInteraction;
    public InteractionType CurrentInteraction { get { return currentInteraction; } }
    private CursorState currentCursorState;
    /// <summary>
    /// The DefaultDragSource that started the current press. InOut compares eventIds against it,
    /// and it stays null until the first press.
    /// </summary>
    private DefaultDragSource focusedSlot;

    public Func<int, bool> ValidateDragRequest;
    /// <summary>
    /// Optional check on a source's eventId. A false result stops Down from starting a press.
    /// </summary>
    public Func<int, bool> ValidateTapRequest;
	
	private void Start ()
    {
        foreach (var d in slots)
        {
            initTapInteractions(d.gameObject);

            // Finds the destination's array position by a linear scan over DestinationID. The
            // first match wins, and a drop with no match is not reported.
            d.OnDropReceived += (DropDestination dest, DroppableElement element) => {
                for (int i = 0; i < slots.Length; ++i)
                {
                    if (slots[i].DestinationID == dest.DestinationID)
                    {
                        if (InteractionOccurred != null)
                            InteractionOccurred(InteractionType.DropReceived, i, element.elementId);
                        break;
                    }
                }
            };
        }
        IDragSource dSrc;
        foreach (var s in slotsSources)
        {
            dSrc = s;
            // The eventId indexes gSlotsRefs directly, so each source's eventId must be a valid
            // position there. For example, eventId 3 checks gSlotsRefs[3].ActualFill.
            dSrc.ValidateDragRequest += (IDragSource src) =>
            {
                var dds = src as DefaultDragSource;
                if (ValidateDragRequest != null)
                    return ValidateDragRequest(dds.eventId) && gSlotsRefs[dds.eventId].ActualFill > 0;
                else
                    return gSlotsRefs[dds.eventId].ActualFill > 0;
            };
        }
    }

    /// <summary>
    /// The getter reads only slots[0].isActive and returns false when there are no slots. The
    /// setter writes every slot and every source.
    /// </summary>
    public bool IsInteractable
    {
        get
        {
            if (slots == null || slots.Length == 0)
                return false;
            return slots[0].isActive;
        }
        set
        {
            foreach (var d in slots)
                d.isActive = value;

            foreach (var s in slotsSources)
                s.IsActive = value;
        }
    }

    private void initTapInteractions(GameObject obj)
    {
        // Entries are appended to the EventTrigger already on the slot object.
        var et = obj.GetComponent<EventTrigger>();
        
        var PointerEnter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        PointerEnter.callback.AddListener((data) => { InOut(CursorState.Inside, obj, (PointerEventData)data); });
        et.triggers.Add(PointerEnter);

        var PointerExit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        PointerExit.callback.AddListener((data) => { InOut(CursorState.Outside, obj, (PointerEventData)data); });
        et.triggers.Add(PointerExit);
        
        var PointerDown = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        PointerDown.callback.AddListener((data) => { Down(obj, (PointerEventData)data); });
        et.triggers.Add(PointerDown);

        var PointerUp = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
        PointerUp.callback.AddListener((data) => { Up(obj, (PointerEventData)data); });
        et.triggers.Add(PointerUp);
        
    }

    //All the interactions are enabled only if moves play

    void InOut(CursorState cursorState, GameObject slot, PointerEventData data)
    {
        // Only acts while a press is in progress, which is when focusedSlot has been set. The slot
        // object must carry a DefaultDragSource.
        if (IsInteractable && currentInteraction == InteractionType.Pressed && slot.GetComponent<DefaultDragSource>().eventId == focusedSlot.eventId)
        {
            currentCursorState = cursorState;
        }
    }
    void Down(GameObject obj, PointerEventData data)
    {
        if (!IsInteractable)
            return;
        var dds = obj.GetComponent<DefaultDragSource>();
        // A press is refused when the validator rejects the eventId. Objects without a
        // DefaultDragSource start no press and report nothing.
        if (dds != null && ValidateTapRequest != null && !ValidateTapRequest(dds.eventId))
            return;
        if (dds != null)
        {
            currentInteraction = InteractionType.Pressed;
            currentCursorState = CursorState.Inside;
            focusedSlot = dds;
            if (InteractionOccurred != null)
                InteractionOccurred(currentInteraction, dds.eventId, -1);
        }
    }
    void Up(GameObject obj, PointerEventData data)
    {
        // A release with no press in progress is ignored, for example after a press the tap
        // validator refused.
        if (!IsInteractable || currentInteraction == InteractionType.None)
            return;

        InteractionType it = InteractionType.Released;
        if (currentCursorState == CursorState.Inside)
            it = InteractionType.Tap;

        currentInteraction = InteractionType.None;
        currentCursorState = CursorState.Unknown;
        
        // Reports the released object's eventId. Without a DefaultDragSource, the state is still
        // reset but nothing is reported.
        var dds = obj.GetComponent<DefaultDragSource>();
        if (dds != null)
        {
            if (InteractionOccurred != null)
                InteractionOccurred(it, dds.eventId, -1);
        }
    }
}
