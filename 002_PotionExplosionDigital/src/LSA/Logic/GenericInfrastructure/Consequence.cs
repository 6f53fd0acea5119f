using LSA.Logic.GenericInfrastructure.MatchManager;

namespace LSA.Logic.GenericInfrastructure
{
	/// <summary>
	/// What the rules answer to a cause.
	/// </summary>
	public class Consequence : GameEvent
	{
		public Consequence(int id, params int[] parameters) : base(GameEventType.CONSEQUENCE, id, parameters)
		{
		}
	}
}
