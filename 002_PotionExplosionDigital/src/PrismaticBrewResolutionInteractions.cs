/*
 * Turns pointer and drag-and-drop input on a grid of potion recipe slots into events indexed by
 * potion and slot. Start wires each slot's drop, glow and pointer callbacks. ConfigureInteractions
 * then loads each slot's ingredient and remaining quantity and enables slots that still need
 * something. Drops and taps pass through sendInteraction, which CanBrew can veto. Callers report
 * an accepted placement with ConfirmInteraction, which counts the slot down and disables it at
 * zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class PrismaticBrewResolutionInteractions : MonoBehaviour, IPEXInteractable {

    public enum InteractionType {
        None,
        Pressed,
        Released,
        Tap
    }

    private enum CursorState {
        Unknown,
        Inside,
        Outside
    }

	private InteractionType currentInteraction;
	private CursorState currentCursorState;
	private int focusedSlot;

    /// <summary>
    /// State of one recipe slot: the ingredient it expects and how many more placements it accepts
    /// before ConfirmInteraction turns it off.
    /// </summary>
    private struct BuildProgress
    {
        public int ingredient;
        public int remainingQuantity;
    }

    /* ********************** */
    /*   IPEXINTERACTABLE     */
    /* ********************** */

    public bool IsInteractable { get; set; }
    /// <summary>
    /// When set and returning false, drops and taps are dropped before any event fires; presses and
    /// releases are not affected.
    /// </summary>
    public Func<bool> CanBrew { get; set; }

    [Serializable] public struct PotionSlots
    {
        public DropDestination[] slots;
    }
	
    public PotionSlots[] potions;

    /// <summary>
    /// Rows are potions and columns are slot positions; the column count comes from the first
    /// potion's slot array.
    /// </summary>
    private BuildProgress[,] progress;

	void Start() {
		for(int i = 0; i < potions.Length; i++) {
			var potion = potions[i];
			// Per-iteration copy, so the delegates below capture this potion's index rather than
			// the final value of the loop variable.
			int potionSlotIndex = i;
			for(int j = 0; j < potion.slots.Length; j++) {
				initTapInteractions(potion.slots[j].gameObject, potionSlotIndex, j);
			}
			for(int j = 0; j < potion.slots.Length; j++) {
				var slot = potion.slots[j];
				slot.OnDropReceived += delegate(DropDestination dest, DroppableElement element) {
					// The slot's position is found again by DestinationID, so the event reports
					// the index within this potion's slot array.
					for(int k = 0; k < potion.slots.Length; k++) {
						if(potion.slots[k].DestinationID == dest.DestinationID) {
                            ElementIndex flaskSlotPosition = element.GetComponent<ElementIndex>();
                            sendInteraction(potionSlotIndex, k, element.elementId, flaskSlotPosition != null ? flaskSlotPosition.index : -1, false);
							break;
						}
					}
				};
				// Only glowable destinations can ask for highlighting; each request is translated
				// into potion and slot indexes for DragGlowRequest.
				if(slot is GlowableDropDestination) {
					(slot as GlowableDropDestination).GlowRequest += delegate(DropDestination dest, bool glowEnabled) {
						for(int k = 0; k < potion.slots.Length; k++) {
							if(potion.slots[k].DestinationID == dest.DestinationID) {
								if(DragGlowRequest != null) {
				          			DragGlowRequest(potionSlotIndex, k, glowEnabled);
				          		}
								break;
							}
						}
					};
				}
			}
		}
	}

    public event Action<int, int, bool> DragGlowRequest;
	public event Action<int, int, int, int> DropInteractionOccurred;
  public event Action<int, int, int> TapInteractionOccurred;
  public event Action<int, int> PressInteractionOccurred;
  public event Action<int, int> ReleaseInteractionOccurred;

    private void sendInteraction(int potionSlotIndex, int slotIndex, int droppedIngredient, int sourceFlaskSlotIndex, bool isTap)
    {
        if (CanBrew != null && !CanBrew())
	        return;

	    // Drops and taps go to separate events; a drop with no drop listener raises nothing, not
	    // the tap event.
	    if (DropInteractionOccurred != null && !isTap)
            DropInteractionOccurred(potionSlotIndex, slotIndex, droppedIngredient, sourceFlaskSlotIndex);
        else if (TapInteractionOccurred != null && isTap)
            TapInteractionOccurred(potionSlotIndex, slotIndex, progress[potionSlotIndex, slotIndex].ingredient);
    }

	public int ReplacedIngredient(int potionSlot, int recipeSlot)
    {
        return progress[potionSlot, recipeSlot].ingredient;
    }

	/// <summary>
	/// Example: with 2 remaining, the first confirmation leaves 1 and the slot stays active; the
	/// second leaves 0 and disables it.
	/// </summary>
	public void ConfirmInteraction(int potionSlotIndex, int slotIndex) {
        progress[potionSlotIndex, slotIndex].remainingQuantity--;
        if (progress[potionSlotIndex, slotIndex].remainingQuantity == 0)
        {
            potions[potionSlotIndex].slots[slotIndex].isActive = false;
        }
	}

    /// <summary>
    /// Each potionsCompletion entry has one row per slot, with the ingredient in column 0 and the
    /// quantity in column 1. For example, {{3,2},{5,0}} enables slot 0 for ingredient 3 twice,
    /// disables slot 1, and disables any later slots.
    /// </summary>
    public void ConfigureInteractions(int[][,] potionsCompletion)
    {
        progress = new BuildProgress[potions.Length, potions[0].slots.Length];

        for (int i = 0; i < potions.Length; ++i)
        {
            int[,] currentPotionCompletion = potionsCompletion[i];

            if (currentPotionCompletion != null)
            {
                for (int j = 0; j < potions[i].slots.Length; ++j)
                {
                    if (j < currentPotionCompletion.GetLength(0))
                    {
                        progress[i, j] = new BuildProgress() { ingredient = currentPotionCompletion[j, 0], remainingQuantity = currentPotionCompletion[j, 1] };

                        potions[i].slots[j].isActive = currentPotionCompletion[j, 1] > 0;
                    }
                    else
                    {
                        potions[i].slots[j].isActive = false;
                    }
                }
            }
            else
            {
                // A null entry turns off every slot of that potion and leaves its progress at
                // default values.
                for (int j = 0; j < potions[i].slots.Length; ++j)
                {
                    potions[i].slots[j].isActive = false;
                }
            }
        }
    }

    public void UpdateInteractionsConfiguration(int[][,] potionsCompletion)
    {
    }

    public void DisableInteractions()
    {
        for (int i = 0; i < potions.Length; ++i)
        {
            for (int j = 0; j < potions[i].slots.Length; ++j)
            {
                potions[i].slots[j].isActive = false;
            }
        }
    }

    private void initTapInteractions(GameObject obj, int potionSlotIndex, int slotIndex) {
	   // Each slot object needs an EventTrigger; four entries are appended to its existing
	   // triggers.
	   var trigger = obj.GetComponent<EventTrigger>();

	   //InOut
	   var inOut = new EventTrigger.Entry();
	   inOut.eventID = EventTriggerType.PointerEnter;
	   inOut.callback.AddListener((data) => InOut(PrismaticBrewResolutionInteractions.CursorState.Inside, obj, slotIndex));
	   trigger.triggers.Add(inOut);

	   var out_ = new EventTrigger.Entry();
	   out_.eventID = EventTriggerType.PointerExit;
	   out_.callback.AddListener((data) => InOut(PrismaticBrewResolutionInteractions.CursorState.Outside, obj, slotIndex));
	   trigger.triggers.Add(out_);

	   //DownUp
	   var down = new EventTrigger.Entry();
	   down.eventID = EventTriggerType.PointerDown;
	   down.callback.AddListener((data) => Down(obj, potionSlotIndex, slotIndex));
	   trigger.triggers.Add(down);

	   var up = new EventTrigger.Entry();
	   up.eventID = EventTriggerType.PointerUp;
	   up.callback.AddListener((data) => Up(obj, potionSlotIndex, slotIndex));
	   trigger.triggers.Add(up);
	}

	void InOut(CursorState cursorState, GameObject slot, int index) {
		// Cursor movement counts only during a press and only for the pressed slot index, so
		// leaving and re-entering that slot before release still counts as a tap.
		if(IsInteractable && currentInteraction == InteractionType.Pressed && index == focusedSlot) {
			currentCursorState = cursorState;
		}
	}

    void Down(GameObject obj, int potionIndex, int index) {
        // Inactive slots ignore presses, including slots whose quantity has run out.
        if (!IsInteractable || !potions[potionIndex].slots[index].isActive) {
            return;
        }

		currentInteraction = InteractionType.Pressed;
		currentCursorState = CursorState.Inside;
		focusedSlot = index;

		if(PressInteractionOccurred != null) {
      PressInteractionOccurred(potionIndex, index);
		}
    }

    void Up(GameObject obj, int potionIndex, int slotIndex) {
        if (!IsInteractable || !potions[potionIndex].slots[slotIndex].isActive)
        {
            return;
        }

        var gestureResolved = InteractionType.Released;

		// End interaction
		if(currentCursorState == CursorState.Inside) {
			gestureResolved = InteractionType.Tap;
		}

		// Prepare for new interaction
		currentInteraction = InteractionType.None;
		currentCursorState = CursorState.Unknown;

		if(gestureResolved == InteractionType.Tap) {
            sendInteraction(potionIndex, slotIndex, -1, -1, true);
        }

      // Fires after any tap handling, whether or not the gesture was a tap.
      if(ReleaseInteractionOccurred != null) {
        ReleaseInteractionOccurred(potionIndex, slotIndex);
      }
	}
}
