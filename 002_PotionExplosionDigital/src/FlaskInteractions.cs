/*
 * Turns pointer input and drag-and-drop on a row of flask slots into InteractionOccurred
 * callbacks, each carrying an interaction type, a slot index and an element id. Start wires four
 * things: each DropDestination's drop, reported as Stock; each drag source's successful drag end,
 * reported as Restore; drag validation on the slot graphics; and EventTrigger pointer entries that
 * drive Down, InOut and Up. Down records the pressed slot with the cursor Inside, and InOut tracks
 * whether the cursor stays on that slot. Up reports Tap if it stayed, otherwise Released.
 * IsInteractable gates this and also switches the slots and sources themselves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class FlaskInteractions : MonoBehaviour, IPEXInteractable
{
    public enum InteractionType
    {
        None, Stock, Restore, Pressed, Released, Tap
    }
    private enum CursorState
    {
        Unknown, Inside, Outside
    }

    /// <summary>
    /// Pressed, Released and Tap pass -1 as the element index, and Restore passes the drag source's
    /// eventId.
    /// </summary>
    public Action<InteractionType, int, int> InteractionOccurred;	//iType, flaskSlotIndex, receivedElementIndex

    public DropDestination[] slots;
    public IDragSource[] slotsSources;
    public FlaskSlotGraphic[] gSlotsRefs;

    private bool interactionEnabled;
    /// <summary>
    /// The setter pushes the flag to every drop destination and drag source, so both arrays must be
    /// assigned before it is set.
    /// </summary>
    public bool IsInteractable
    {
        get
        {
            return interactionEnabled;
        }
        set
        {
            interactionEnabled = value;
            foreach (DropDestination d in slots)
                d.isActive = interactionEnabled;

            foreach (IDragSource s in slotsSources)
                s.IsActive = interactionEnabled;
        }
    }

    /// <summary>
    /// Optional external check on a drag source's eventId. When present, its result is ANDed with
    /// the slot graphic being occupied and unlocked.
    /// </summary>
    public Func<int, bool> ValidateDragRequest;
    
    private InteractionType currentInteraction;
    public InteractionType CurrentInteraction { get { return currentInteraction; } }
    private CursorState currentCursorState;
    /// <summary>
    /// Index of the slot that started the current press. InOut only changes the cursor state for
    /// this slot.
    /// </summary>
    private int focusedSlot = 0;

    public bool IsPrismaticActive { get; set; }

    /// <summary>
    /// Maps the id returned by DropDestination.Register to the slot's array position, so a drop can
    /// be reported by index.
    /// </summary>
    private Dictionary<uint, int> ddMap;
	
	private void Start ()
    {
        ddMap = new Dictionary<uint, int>();
        for (int i = 0; i < slots.Length; ++i)
        {
            initTapInteractions(slots[i].gameObject, i);
            
            // A duplicate id from Register would make Dictionary.Add throw.
            ddMap.Add(slots[i].Register(), i);

            slots[i].OnDropReceived += dropReceivedOnSlot;
        }
        for (int i = 0; i < slotsSources.Length; ++i)
        {
            // Each source is used as a DefaultDragSource for its OnDragEnded event and its
            // eventId.
            var dds = slotsSources[i] as DefaultDragSource;
            // A per-iteration copy, so each lambda keeps its own slot index instead of the shared
            // loop variable.
            int grab = i;
            dds.OnDragEnded += (IDragSource s, IDragSource.DragEndResult r, Vector3 p) => { 
            // Only a drag that ends with Succeeded is reported. Any other result is silently
            // ignored.
            if (InteractionOccurred != null && r == IDragSource.DragEndResult.Succeeded)
                    InteractionOccurred(InteractionType.Restore, grab, dds.eventId); 
            };
        }
        
        for(int i=0; i<gSlotsRefs.Length; ++i)
        {
            int grab = i;
            // Slot graphics without a DefaultDragSource get no drag validation.
            var ds = gSlotsRefs[i].GetComponent<IDragSource>() as DefaultDragSource;
            if (ds != null)
            {
                ds.ValidateDragRequest += (IDragSource src) =>
                {
                    // Without an external validator, only emptiness is checked, so a locked but
                    // occupied slot can still be dragged.
                    if (ValidateDragRequest != null)
                        return ValidateDragRequest(ds.eventId) && !gSlotsRefs[grab].IsFree && !gSlotsRefs[grab].IsLocked;
                    else
                        return !gSlotsRefs[grab].IsFree;
                };                
            }
        }        
	}

    private void dropReceivedOnSlot(DropDestination dropDest, DroppableElement dElement)
    {
        // Looks up the slot index through ddMap. For example, if the slot at position 2 registered
        // id 7, a drop on it reports Stock for slot 2.
        if(InteractionOccurred != null)
            InteractionOccurred(InteractionType.Stock, ddMap[dropDest.DestinationID], dElement.elementId);
    }

    private void initTapInteractions(GameObject obj, int slotIndex)
    {
        // Entries are appended to the EventTrigger already on the slot object, so existing
        // triggers stay in place.
        var et = obj.GetComponent<EventTrigger>();
        
        var PointerEnter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        PointerEnter.callback.AddListener((data) => { InOut(CursorState.Inside, obj, slotIndex); });
        et.triggers.Add(PointerEnter);

        var PointerExit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        PointerExit.callback.AddListener((data) => { InOut(CursorState.Outside, obj, slotIndex); });
        et.triggers.Add(PointerExit);
        
        var PointerDown = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        PointerDown.callback.AddListener((data) => { Down(obj, slotIndex); });
        et.triggers.Add(PointerDown);

        var PointerUp = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
        PointerUp.callback.AddListener((data) => { Up(obj, slotIndex); });
        et.triggers.Add(PointerUp);
        
    }

    //All the interactions are enabled only if moves play
    //Not necessary to check if current phase is battle, as the external controller will take care of this

    void InOut(CursorState cursorState, GameObject slot, int index)
    {
        // Enter and exit only matter during a press on the focused slot. Hovering over other slots
        // changes nothing.
        if (IsInteractable && currentInteraction == InteractionType.Pressed && index == focusedSlot)
        {
            currentCursorState = cursorState;
        }
    }
    void Down(GameObject obj, int index)
    {
        if (!IsInteractable)
            return;
        // A locked slot cannot start a press, so nothing is reported for it.
        if (gSlotsRefs[index].IsLocked)
            return;
        
        currentInteraction = InteractionType.Pressed;
        currentCursorState = CursorState.Inside;
        focusedSlot = index;
        if (InteractionOccurred != null)
            InteractionOccurred(currentInteraction, index, -1);
    }
    void Up(GameObject obj, int index)
    {
        if (!IsInteractable)
            return;

        // Example: press slot 1, leave it (InOut sets Outside), then release, and Released is
        // reported. Release without leaving gives Tap.
        InteractionType it = InteractionType.Released;
        if (currentCursorState == CursorState.Inside)
            it = InteractionType.Tap;
        
        // State is reset before reporting, so a handler sees no press in progress.
        currentInteraction = InteractionType.None;
        currentCursorState = CursorState.Unknown;

        //final interaction
        if (InteractionOccurred != null)
            InteractionOccurred(it, index, -1);
    }

    /// <summary>
    /// Goes through the property so the value reaches every slot and source. The setter overwrites
    /// the field assigned just before.
    /// </summary>
    public void OverrideAllInteractable(bool interactable)
    {
        interactionEnabled = !interactable;
        IsInteractable = interactable;
    }
}
