using System.Collections.Generic;
using System.Text;
using LSA.Logic.GenericInfrastructure;

namespace PotionExplosionDigital.Rules.Utils
{
	/// <summary>Questions about a configuration or a snapshot, answered as the rules do.</summary>
	public static class PERulesHelper
	{
		/// <summary>
		/// The brew causes that put the active player's ingredients into that table potion, storages
		/// first, then flask (engine form). Empty when nothing fits. usePexRules is not used: the
		/// causes are built from the snapshot alone.
		/// </summary>
		public static List<Cause> GenerateBrewCause(PEMatchStateSnapshot snapshot, uint potionInstanceId, bool usePexRules)
		{
			var result = new List<Cause>();
			var player = snapshot.ActivePlayerSnapshot;
			PEIncompletePotionSnapshot potion = System.Array.Find(player.BrewingTable, p => p.InstanceID == potionInstanceId);
			if (potion == null || System.Array.IndexOf(player.GetPossibleActionsAsCauseParamaters(), PEConsequenceBook.IXPlayer.ConfigurationInfo) < 0)
				return result;
			int[] storage = Counts(player.UnassignedIngredients);
			int[] flask = Counts(player.Flask);
			for (int colour = 0; colour < 4; colour++)
			{
				int missing = potion.GetQuantityToBeFilledForIngredient(colour);
				int fromStorage = System.Math.Min(missing, storage[colour]);
				int fromFlask = System.Math.Min(missing - fromStorage, flask[colour]);
				if (fromStorage > 0)
					result.Add(new Cause(PEConsequenceBook.IXPlayer.ConfigurationInfo, snapshot.ActivePlayer, fromStorage, colour, PEPlayerSnapshot.BREWINGTABLE, (int)potionInstanceId));
				if (fromFlask > 0)
					result.Add(new Cause(PEConsequenceBook.IXPlayer.ConfigurationInfo, snapshot.ActivePlayer, fromFlask, colour, PEPlayerSnapshot.FLASK, (int)potionInstanceId));
			}
			return result;
		}

		/// <summary>The first player the seed chooses (used when the configuration names none).</summary>
		public static int GetFirstPlayer(PEDRulezConfiguration configuration)
		{
			configuration.startingPlayer = -1;
			return PEDigitalRulez.Setup(configuration).firstPlayer;
		}

		/// <summary>The dispenser a new match of this configuration starts with.</summary>
		public static List<IEnumerator<int>> GetInitialDispenser(PEDRulezConfiguration configuration)
		{
			return new PEDispenserSnapshot(PEDigitalRulez.Setup(configuration).tracks).Tracks;
		}

		/// <summary>The players other than the active one, in seat order after it.</summary>
		public static IEnumerable<int> GetOpponents(PEMatchStateSnapshot snapshot)
		{
			int n = snapshot.Players.Length;
			for (int i = 1; i < n; i++)
				yield return (snapshot.ActivePlayer + i) % n;
		}

		/// <summary>
		/// Per colour, what is still missing; where Prismatic Joy wildcards were used, the negative
		/// of the places already filled (shown as completion).
		/// </summary>
		public static int[] GetQuantitiesToBeFilled(PEIncompletePotionSnapshot potion)
		{
			int[] result = new int[potion.Recipe.Length];
			for (int c = 0; c < result.Length; c++)
			{
				int missing = potion.GetQuantityToBeFilledForIngredient(c);
				result[c] = potion.WildcardsFor(c) > 0 ? missing - potion.Recipe[c] : missing;
			}
			return result;
		}

		/// <summary>The consequence by name; verbose adds the refused cause of a TechId.INVALID.</summary>
		public static string PrintConsequenceToString(Consequence consequence, bool verbose)
		{
			var sb = new StringBuilder();
			PEDigitalRulez.PrintConsequence(consequence, sb);
			if (verbose && consequence.id == (int)TechId.INVALID && consequence.parameters.Length > 0)
				sb.AppendFormat(": {0} refused", (PECause.Desctiption)consequence.parameters[0]);
			return sb.ToString();
		}

		private static int[] Counts(IEnumerator<int> colours)
		{
			int[] counts = new int[4];
			while (colours.MoveNext())
				counts[colours.Current]++;
			return counts;
		}
	}
}
