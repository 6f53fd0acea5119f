/// <summary>
/// Four visual states for a dispenser slot, numbered 0 for Dull up to 3 for Highlighted.
/// </summary>
public enum DispenserSlotState {
	Dull,
	Dimmed,
	Active,
	Highlighted
}
