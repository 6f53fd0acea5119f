/*
 * Declares a subclass of BasicHighlightableObject that adds nothing, so it behaves exactly as its
 * base.
 */
using UnityEngine;

public class DepotHighlightsAnimatorController : BasicHighlightableObject {

}
