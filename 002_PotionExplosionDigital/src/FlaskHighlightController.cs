/*
 * Highlights the contents of a flask's slots, choosing each slot by HighlightsConfiguration bit
 * flags and by whether the matching slot in flaskGraphicRef is free. Setting Highlighted stores
 * the base flag and then recomputes every slot, and the per-slot result depends on the flags and
 * on slot occupancy, not on the value assigned. The other methods set slot contents directly.
 */
using UnityEngine;

public class FlaskHighlightController : BasicHighlightableObject {
	
    public int HighlightsConfiguration { get; set; }

    public enum ConfigFlags
    {
        None = 0,
        Full = 1,
        Empty = 2,
        All = 0xF,
    }

	public FlaskGraphic flaskGraphicRef;
	public BasicHighlightableObject[] flaskSlotContents;

    public override bool Highlighted
    {
        get
        {
            return base.Highlighted;
        }
        set
        {
            base.Highlighted = value;
            UpdateHighlights();
        }
    }

    public void UpdateHighlights()
    {
        for (int i = 0; i < flaskSlotContents.Length; i++)
        {
            // Example: configuration 3 (Full and Empty) lights every slot, 2 lights only free
            // slots, 1 only occupied ones, and 0 none; All (0xF) includes both bits.
            flaskSlotContents[i].Highlighted = 
                ((HighlightsConfiguration & (int)ConfigFlags.Empty) > 0 &&
                flaskGraphicRef.slots[i].IsFree) ||
                ((HighlightsConfiguration & (int)ConfigFlags.Full) > 0 &&
                !flaskGraphicRef.slots[i].IsFree);
        }
    }

	/// <summary>
	/// Index -1 goes through Highlighted and so through the flag rules; any other index sets that
	/// one slot directly.
	/// </summary>
	public void SetHighlightEnable(bool highlightEnabled, int slotIndex = -1) {
		if(slotIndex == -1) {
			Highlighted = highlightEnabled;
		} else {
			flaskSlotContents[slotIndex].Highlighted = highlightEnabled;
		}
	}

	public void SetHighlightEnableForIngredient(bool highlightEnabled, int targetElement = -1, bool disableIfNot = true) {
		if(targetElement == -1) {
			for(int i = 0; i < flaskSlotContents.Length; i++) {
				flaskSlotContents[i].Highlighted = highlightEnabled;
			}
		} else {
			for(int i = 0; i < flaskSlotContents.Length; i++) {
                // With disableIfNot, each slot ends up lit only if it stores targetElement;
                // without it, matching slots are forced on and the others keep highlightEnabled.
                flaskSlotContents[i].Highlighted = highlightEnabled;
                bool isSame = flaskGraphicRef.slots[i].StockedType == targetElement;
                if (disableIfNot || isSame)
                {
                    flaskSlotContents[i].Highlighted = isSame;
                }
				
			}
		}
	}
}
