using PotionExplosionDigital.Rules;

/// <summary>
/// Display data for a player: name, rank, rank score, id, buddy flag and a custom coat of arms
/// string.
/// </summary>
public struct PlayerGraphicInfo {
	public string name;
	public int rank;
	public double rankScore;
	public int playerDoWId;
	public bool isBuddy;
	public string customCoatOfArms;
}
