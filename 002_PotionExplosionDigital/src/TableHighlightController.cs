/*
 * Mirrors the table's highlight onto potion graphics registered per brewing spot; the array is
 * sized from graphicRef.brewingSpots in Awake, and null entries are skipped. Setting Highlighted
 * pushes the flag to every registered graphic, and SetPotion syncs a new graphic only when the
 * table is lit. The ingredient and single-slot methods set individual graphics without changing
 * the table flag.
 */
using UnityEngine;

public class TableHighlightController : BasicHighlightableObject {
	
	public BrewingTableGraphic graphicRef;
	BasicHighlightableObject [] slotContents;
	
	protected override void Awake() {
		slotContents = new BasicHighlightableObject[graphicRef.brewingSpots.Length];
		base.Awake();
	}

	public void SetPotion(int index, RectTransform potionGraphicRoot) {
		slotContents[index] = potionGraphicRoot.GetComponent<BasicHighlightableObject>();
		// When the table is unlit, the new graphic keeps its own state.
		if(Highlighted) updateSlotHighlights(index);
	}

	public override bool Highlighted {
		set {
			base.Highlighted = value;
			for(int i=0;i<slotContents.Length; i++) {
				updateSlotHighlights(i);
			}
		}
		get {
			return base.Highlighted;
		}
		
	}

	void updateSlotHighlights(int slotIndex) {
		if(slotContents[slotIndex] != null) {
			slotContents[slotIndex].Highlighted = Highlighted;
		}
	}

	public void SetHighlightEnableForIngredient(bool highlightEnabled, int targetElement = -1, bool disableIfNot = true) {
		if(targetElement == -1) {
			Highlighted = highlightEnabled;
		} else {
			for(int i = 0; i < slotContents.Length; i++) {
				// Loops over the slotContents count but queries graphicRef.slots, so both are
				// expected to have the same length; without disableIfNot, non-matching graphics
				// are left unchanged.
				bool isSame = graphicRef.slots[i].IsValidIngredient(targetElement);
                if (disableIfNot || isSame)
                {
                    if (slotContents[i] != null) slotContents[i].Highlighted = isSame;
                }
			}
		}
	}

	public void SetSlotHighlightEnable(bool highlightEnabled, int slotIndex) {
		if(slotContents[slotIndex] != null) slotContents[slotIndex].Highlighted = highlightEnabled;
	}
}
