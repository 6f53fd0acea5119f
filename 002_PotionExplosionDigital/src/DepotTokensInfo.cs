/// <summary>
/// Per-slot token flags for a depot, plus one separate five-type token flag.
/// </summary>
public struct DepotTokensInfo {
	public bool[] slotHasToken;
	public bool fiveTypeToken;
}
