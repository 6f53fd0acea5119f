/*
 * Integer ids for tag events: game configuration is 1, first player is 2 and end turn is 3.
 */
using PotionExplosionDigital.Rules;
using LSA.Logic.GenericInfrastructure;

public struct TagEventId {
	public const int GameConfiguration = 1;
	public const int FirstPlayer = 2;
	public const int EndTurn = 3;
}
