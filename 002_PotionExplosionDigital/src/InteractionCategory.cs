/// <summary>
/// Three interaction kinds, restore, stock and brew, numbered 0 to 2.
/// </summary>
public enum InteractionCategory {
	Restore,
	Stock,
	Brew,
}
