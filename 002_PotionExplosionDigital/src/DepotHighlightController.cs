/*
 * Drives the depot's highlight glows: one professor object and a row of chest slots, each of which
 * may hold a potion graphic registered through PutPotion. Setting Highlighted stores a main flag
 * and pushes it to every chest and its contents, unless PreventAnimatorOverride is set.
 * SaveCurrentHighlightsState sets that flag before taking a snapshot, so later Highlighted writes
 * cannot disturb the saved look. RestorePreviousHighlightsState then copies the snapshot back and
 * keeps the flag only if asked to. A sands-of-time mode lights only the non-empty slots other than
 * the sands slot, and DisableSandsOfTimeHighlight leaves it by forcing one state or by reapplying
 * the main flag.
 */
using UnityEngine;

public class DepotHighlightController : BasicHighlightableObject {
	
	public BasicHighlightableObject professor;
	public BasicHighlightableObject[] chests;
	/// <summary>
	/// Parallel to chests and allocated in Awake; a null entry means no highlightable potion
	/// graphic is registered for that slot.
	/// </summary>
	BasicHighlightableObject[] chestsContents;
	/// <summary>
	/// Per-slot count, set to 1 by PutPotion and overwritten by SetQuantity; allocated with chests
	/// in Awake.
	/// </summary>
	int[] chestsContentsQuantity;

    //Anima highlights when prevented can remain on same state
    public bool PreventAnimatorOverride { get; set; }

    //Sands of time is special case which overrides almost all normal depot highlights
    bool isSandsOfTimeHighlightActive = false;
    /// <summary>
    /// Read-only view of the sands mode, which is set by SandsOfTimeHighlight, cleared by
    /// DisableSandsOfTimeHighlight, or brought back from a snapshot on restore.
    /// </summary>
    public bool IsSandsOfTimeActive { 
        get{return isSandsOfTimeHighlightActive; }
    }

	/// <summary>
	/// Snapshot of every highlight the controller owns; column 0 of slotsHighlightStates holds the
	/// chest state and column 1 the contents state, which stays false for an empty slot.
	/// </summary>
	private class DepotHighlightsState {
        public bool mainHighlightState;
		public bool professorHighlightState;
        public bool isSandsOfTimeHighlightActive;
        public bool [,] slotsHighlightStates;

		public DepotHighlightsState(DepotHighlightController toSave) {
			Save(toSave);
		}
		public void Save(DepotHighlightController toSave) {
			if(toSave != null) {
                mainHighlightState = toSave.Highlighted;
				professorHighlightState = toSave.professor.Highlighted;
				isSandsOfTimeHighlightActive = toSave.isSandsOfTimeHighlightActive;
				slotsHighlightStates = new bool[toSave.chests.Length,2];
				for(int i=0;i<slotsHighlightStates.GetLength(0); i++) {
					slotsHighlightStates[i,0] = toSave.chests[i].Highlighted;
					if(toSave.chestsContents[i] != null) slotsHighlightStates[i,1] = toSave.chestsContents[i].Highlighted;
				}
			}
		}

		public void Restore(DepotHighlightController toRestore) {
			// slotsHighlightStates is null only when Save got a null controller; in that case
			// nothing is restored.
			if(slotsHighlightStates != null) {
                // Writes the backing field directly, so the setter's early return under
                // PreventAnimatorOverride and its push to all slots are both skipped; the loop
                // below sets each slot on its own.
                toRestore._highlighted = mainHighlightState;
				toRestore.professor.Highlighted = professorHighlightState;
				toRestore.isSandsOfTimeHighlightActive = isSandsOfTimeHighlightActive;
				// Uses the current contents for the null checks, so a slot that was empty when
				// saved but filled since gets the saved false, e.g. [i,1] = false turns the new
				// graphic off.
				for(int i=0;i<slotsHighlightStates.GetLength(0); i++) {
					toRestore.chests[i].Highlighted = slotsHighlightStates[i,0];
					if(toRestore.chestsContents[i] != null) toRestore.chestsContents[i].Highlighted = slotsHighlightStates[i,1];
				}
			}
		}
	}
	
	DepotHighlightsState save;
    bool _highlighted;
    public override bool Highlighted
    {
        get { return _highlighted; }
        set
        {
            // While prevented, even the main flag is left unchanged, not only the slots.
            if (PreventAnimatorOverride) return;
            _highlighted = value;
            for (int i = 0; i < chests.Length; i++)
            {
                updateSlotHighlights(i);
            }
        }
    }

	/// <summary>
	/// Copies the main flag to one chest and, if present, its contents.
	/// </summary>
	void updateSlotHighlights(int slotIndex) {
        chests[slotIndex].Highlighted = _highlighted;
		if(chestsContents[slotIndex] != null) {
			chestsContents[slotIndex].Highlighted = _highlighted;
		}
    }
	
	
	/// <summary>
	/// Arrays are sized from the inspector-assigned chests before the base Awake runs, so chests
	/// must be filled before Awake.
	/// </summary>
	protected override void Awake() {
		chestsContents = new BasicHighlightableObject[chests.Length];
		chestsContentsQuantity = new int[chests.Length];
		base.Awake();
	}

	/// <summary>
	/// The graphic root must carry a BasicHighlightableObject, or the slot stays treated as empty;
	/// the slot is lit whatever the main flag is.
	/// </summary>
	public void PutPotion(int index, RectTransform potionGraphicRoot) {
		chestsContents[index] = potionGraphicRoot.GetComponent<BasicHighlightableObject>();
		chestsContentsQuantity[index] = 1;
		SlotHighlightEnabled(index, true);
	}

	/// <summary>
	/// Reapplies the main flag to this slot, so a slot lit on its own falls back to _highlighted.
	/// </summary>
	public void SetQuantity(int index, int quantity) {
		chestsContentsQuantity[index] = quantity;
		updateSlotHighlights(index);
	}

	public void SetProfessorHighlightEnabled(bool enabled) {
		professor.Highlighted = enabled;
	}

	/// <summary>
	/// Lights every slot and sets the professor, but leaves the main flag unchanged.
	/// </summary>
	public void HighlightAllSlot(bool professorState) {
		professor.Highlighted = professorState;
		for(int i=0;i<chests.Length; i++) {
			SlotHighlightEnabled(i,true);
		}
	}

	public void TurnOffAllSlots(bool professorState = false) {
		professor.Highlighted = professorState;
		for(int i=0;i<chests.Length; i++) {
			SlotHighlightEnabled(i,false);
		}
	}

	/// <summary>
	/// With four chests and slotIndex 2, only slot 2 is lit and slots 0, 1 and 3 go dark; an index
	/// outside the range turns all of them off.
	/// </summary>
	public void HighlightSingleSlot(int slotIndex) {
		professor.Highlighted = false;//always turn off professor
		for(int i=0;i<chests.Length; i++) {
			SlotHighlightEnabled(i, i==slotIndex);
		}
	}

	public void SlotHighlightEnabled(int slotIndex, bool enabled) {
		chests[slotIndex].Highlighted = enabled;
		if(chestsContents[slotIndex] != null) {
			chestsContents[slotIndex].Highlighted = enabled;
		}
	}

    //When is sands OT time activated we should disable glows in free chests
    //and active in non-empty ones (not including the sands slot itself)
    public void SandsOfTimeHighlight(int sandsSlotIndex, DepotSlotSnapshot [] depotSnap) {
        
        isSandsOfTimeHighlightActive = true;
        professor.Highlighted = false;//always turn off professor

        // Slots are addressed by each snapshot entry's slotIndex field, not by the loop index.
        for (int i = 0; i < depotSnap.Length; i++) {
            if (depotSnap[i].slotIndex != sandsSlotIndex &&
                depotSnap[i].exhaustedPotionCount > 0) {
                chests[depotSnap[i].slotIndex].Highlighted = true;
                // A slot whose snapshot reports exhausted potions is expected to have a registered
                // graphic here.
                chestsContents[depotSnap[i].slotIndex].Highlighted = true;
            } else {
                chests[depotSnap[i].slotIndex].Highlighted = false;
                if (chestsContents[depotSnap[i].slotIndex] != null) chestsContents[depotSnap[i].slotIndex].Highlighted = false;
            }
        }

        // Second pass darkens the chest of every slot with no registered graphic, including slots
        // the snapshot did not list.
        for (int i = 0; i < chestsContents.Length; i++) {
            if (chestsContents[i] == null) {
                chests[i].Highlighted = false;
            }
        }

    }

    public void DisableSandsOfTimeHighlight(bool overrideSlotsState = false, bool enabled = false) {
        // Does nothing unless sands mode is on; with overrideSlotsState every slot is forced to
        // enabled, otherwise each slot goes back to the main flag.
        if (isSandsOfTimeHighlightActive) {
            if (overrideSlotsState) {
                for (int i = 0; i < chests.Length; i++) {
                    SlotHighlightEnabled(i,enabled);
                }
            } else {
                for (int i = 0; i < chests.Length; i++) {
                    updateSlotHighlights(i);
                }
            }
            isSandsOfTimeHighlightActive = false;
        } 
    }

	public override void SaveCurrentHighlightsState() {
        // Set before the snapshot so that animator-driven Highlighted writes are ignored until
        // restore.
        PreventAnimatorOverride = true;
		save = new DepotHighlightsState(this);
	}

	public void RestorePreviousHighlightsState(bool keepPrevent) {
        // Evaluates to keepPrevent.
        PreventAnimatorOverride = false || keepPrevent;
		// The snapshot is kept after restoring, so repeated restores reapply the same state; with
		// no save, only the prevent flag changes.
		if(save != null) save.Restore(this);
	}
    /// <summary>
    /// Restores and always clears PreventAnimatorOverride.
    /// </summary>
    public override void RestorePreviousHighlightsState()
    {
        RestorePreviousHighlightsState(false);
    }
}
