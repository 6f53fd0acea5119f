using System.Collections.Generic;
using LSA.Logic.GenericInfrastructure;

namespace PotionExplosionDigital.Rules
{
	/// <summary>Causes to be played in order (an AI plan, a tutorial script, a simulation).</summary>
	public class ActionList
	{
		public List<Cause> actions;
	}
}
