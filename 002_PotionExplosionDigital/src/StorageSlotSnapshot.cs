/// <summary>
/// Storage slot index paired with that slot's current fill level.
/// </summary>
public struct StorageSlotSnapshot {
	public int slotIndex;
	public int fillLevel;
}
