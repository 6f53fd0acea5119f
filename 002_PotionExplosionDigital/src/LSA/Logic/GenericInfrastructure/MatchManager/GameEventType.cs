/*
 * Tags each GameEvent as cause or consequence; Serialize writes this number into every saved
 * record.
 */
namespace LSA.Logic.GenericInfrastructure.MatchManager
{
	public enum GameEventType
	{
		CAUSE = 0,
		CONSEQUENCE = 1
	}
}
