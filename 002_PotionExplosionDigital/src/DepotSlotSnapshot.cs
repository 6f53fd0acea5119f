/// <summary>
/// Depot state for one slot: its index, potion type, and completed and exhausted potion counts.
/// </summary>
public struct DepotSlotSnapshot {
	public int slotIndex;

	public int potionType;

	public int completedPotionCount;
	public int exhaustedPotionCount;
}
