/*
 * Controls the highlight and interactivity of dispenser slots, which Initialize supplies grouped
 * into tracks as an array of slot lists. Assigning DispenserState switches the CanvasGroup's
 * interactable flag and, for Idle and WaitingRegular, reapplies a look to every slot. In Idle each
 * slot mirrors the controller's own highlight and its content animator is frozen; in
 * WaitingRegular every slot is lit and its animator runs. ActiveProfessor and ActivePotion are
 * handled per slot in HighlightSlot, and UpdateSlot applies the current state's rule to a single
 * slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class DispenserHighlightController : BasicHighlightableObject {
	
	public CanvasGroup interactionHighlightsController;
    public DispenserState _dispenserState;
    public DispenserState DispenserState { 
        get{return _dispenserState;}
        set{
            _dispenserState = value;
            
            // The whole interaction group is non-interactable only in Idle.
            interactionHighlightsController.interactable = _dispenserState != DispenserState.Idle;

            if(_dispenserState == DispenserState.Idle) {
                SetIdleState();
            } else if(_dispenserState == DispenserState.WaitingRegular) {
                SetWaitingRegularPickState();
            }
        }
    }

    List<DispenserSlot>[] dispenserRef;
    public void Initialize(List<DispenserSlot>[] tracksRef) {
        dispenserRef = tracksRef;
        // If the state is already Idle, the idle look is applied at once; other states take effect
        // on the next DispenserState assignment.
        if(_dispenserState == DispenserState.Idle) {
            SetIdleState();
        }
    }

    public void SetIdleState() {
        // Before Initialize, dispenserRef is null and this does nothing.
        if(dispenserRef != null) {
            foreach (var track in dispenserRef)
            {
                foreach (var slot in track)
                {
                    setIdleSlot(slot);
                }
            }
        }
    }

    public void SetWaitingRegularPickState() {
        if(dispenserRef != null) {
            foreach (var track in dispenserRef)
            {
                foreach (var slot in track)
                {
                    setWaitingRegularPickSlot(slot);
                }
            }
        }
    }

    void setIdleSlot(DispenserSlot slot) {
        // Mirrors the controller's own highlight rather than forcing it off.
        slot.highlightController.Highlighted = Highlighted;
        if(slot.contentAnima != null) {
            // Speed 0 pauses the content Animator; setWaitingRegularPickSlot sets it back to 1.
            slot.contentAnima.speed = 0;
        }
    }

    void setWaitingRegularPickSlot(DispenserSlot slot) {
        slot.highlightController.Highlighted = true;
        if (slot.contentAnima != null) {
            slot.contentAnima.speed = 1;
        }
    }

    public void UpdateSlot(DispenserSlot slot) {
        if(_dispenserState == DispenserState.Idle) {
            slot.highlightController.Highlighted = Highlighted;
            setIdleSlot(slot);
        }else if(_dispenserState == DispenserState.ActivePotion) {
            slot.highlightController.Highlighted = false;
            if(slot.contentAnima != null) {
                slot.contentAnima.speed = 0;
            }
            slot.IsInteractable = false;
        }else {
            // WaitingRegular and ActiveProfessor only mirror the highlight, leaving animation and
            // interactivity as they are.
            slot.highlightController.Highlighted = Highlighted;
        }
    }

	public void HighlightSlot(DispenserSlot slot, bool enabled) {
		slot.highlightController.Highlighted = enabled;
		// In ActiveProfessor, disabling only dims the slot; in Idle and WaitingRegular only the
		// highlight flag changes in either direction.
		if((_dispenserState == DispenserState.ActiveProfessor ||
            _dispenserState == DispenserState.ActivePotion) && enabled) {
            slot.IsInteractable = true;
			if(slot.contentAnima != null) {
				slot.contentAnima.speed = 1;
			}
        } else if(_dispenserState == DispenserState.ActivePotion && !enabled) {
            slot.highlightController.Highlighted = false;
            if(slot.contentAnima != null) {
                slot.contentAnima.speed = 0;
            }
            slot.IsInteractable = false;
		}
	}

	public void Highlight(DispenserSlot[] highlights, bool enabled) {
		foreach(var h in highlights) HighlightSlot(h,enabled);
	}

    public override bool Highlighted
    {
        get
        {
            return base.Highlighted;
        }
        set
        {
            base.Highlighted = value;
            // Needs Initialize to have run, since there is no null check here; each slot goes
            // through HighlightSlot, so in ActivePotion a false value also freezes and locks every
            // slot.
            foreach (var track in dispenserRef)
            {
                foreach (var slot in track)
                {
                    HighlightSlot(slot, value);
                }
            }
        }
    }
}
