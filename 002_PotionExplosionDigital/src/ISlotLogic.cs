/// <summary>
/// Slot that exposes a settable index and a settable refreshed flag.
/// </summary>
public interface ISlotLogic {
	int Index { get; set; }
	bool Refreshed { get; set; }
}
