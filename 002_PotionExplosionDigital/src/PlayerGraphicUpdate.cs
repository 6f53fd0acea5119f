using PotionExplosionDigital.Rules;
using LSA.Logic.GenericInfrastructure;

/// <summary>
/// Display update for one player: score, online status, a current-player flag and a flag to skip
/// the update.
/// </summary>
public struct PlayerGraphicUpdate {
	public int score;
	public int onlineStatus;
	public bool isCurrent;
	public bool shouldSkipUpdate;
}
