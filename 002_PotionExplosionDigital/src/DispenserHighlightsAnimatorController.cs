/*
 * Stores its own highlight flag in the base, then relays it to the dispenser highlight controller,
 * so a change here lights or dims every dispenser slot.
 */
using UnityEngine;

public class DispenserHighlightsAnimatorController : BasicHighlightableObject {

    public DispenserHighlightController dispenserHighlightsController;

    public DispenserGraphic graphic;

    public override bool Highlighted
    {
        get
        {
            return base.Highlighted;
        }
        set
        {
            base.Highlighted = value;
            dispenserHighlightsController.Highlighted = value;
        }
    }
}
