using System.Collections.Generic;
using LSA.Logic.GenericInfrastructure;

namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// Plays causes on a copy of a snapshot, leaving the match alone (AI, autofill).
	/// </summary>
	public class PEDigitalRulesSimulator
	{
		private readonly PEDRulezConfiguration config;

		public PEDigitalRulesSimulator(PEDRulezConfiguration configuration)
		{
			config = configuration;
		}

		/// <summary>
		/// When set, after the causes every ingredient the player has is brewed into the table
		/// potions where it fits (PERulesHelper.GenerateBrewCause).
		/// </summary>
		public bool SimulateAutomaticBrew { get; set; }

		/// <summary>The state after the last simulation.</summary>
		public PEMatchStateSnapshot LastSimulationResultState { get; private set; }

		/// <summary>
		/// The consequences of the causes, played in order from start. A refused cause gives its
		/// TechId.INVALID consequence; with stopOnInvalid the simulation ends there, otherwise the
		/// next causes are still played.
		/// </summary>
		public List<Consequence> SimulateActionList(PEMatchStateSnapshot start, ActionList actions, bool stopOnInvalid)
		{
			var rules = new PEDigitalRulez(config, start.State.Clone());
			var result = new List<Consequence>();
			foreach (Cause cause in actions != null && actions.actions != null ? actions.actions : new List<Cause>())
			{
				Consequence[] consequences = rules.GenerateCauseConsequences(cause);
				result.AddRange(consequences);
				if (stopOnInvalid && consequences.Length == 1 && consequences[0].id == (int)TechId.INVALID)
					break;
			}
			if (SimulateAutomaticBrew)
			{
				foreach (var potion in rules.Snapshot.ActivePlayerSnapshot.BrewingTable)
					foreach (Cause brew in Utils.PERulesHelper.GenerateBrewCause(rules.Snapshot, potion.InstanceID, false))
						result.AddRange(rules.GenerateCauseConsequences(brew));
			}
			LastSimulationResultState = rules.Snapshot;
			return result;
		}
	}
}
