using LSA.Logic.GenericInfrastructure.MatchManager;

namespace LSA.Logic.GenericInfrastructure
{
	/// <summary>
	/// A move a player asks for.
	/// </summary>
	public class Cause : GameEvent
	{
		public Cause(int id, params int[] parameters) : base(GameEventType.CAUSE, id, parameters)
		{
		}
	}
}
