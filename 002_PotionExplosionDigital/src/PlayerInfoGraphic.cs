/// <summary>
/// Player identity for display: name, local id, type code, avatar and buddy flag.
/// </summary>
public struct PlayerInfoGraphic {
	public string name;
	public int localId;
	public int type;
	public CoatOfArms avatar;
	public bool isBuddy;
}
