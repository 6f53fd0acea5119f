using System.Collections.Generic;

namespace PotionExplosionDigital.Rules
{
	/// <summary>One player's boards at one moment. Enumerators are fresh on every read.</summary>
	public class PEPlayerSnapshot
	{
		/// <summary>Brew source: the storages (this turn's marbles).</summary>
		public const int BREWINGTABLE = 0;
		/// <summary>Brew source: the flask.</summary>
		public const int FLASK = 1;
		public const int MAXFLASKSIZE = 3;

		private readonly PEDState state;
		private readonly PEDState.Player player;

		internal PEPlayerSnapshot(PEDState state, int localId)
		{
			this.state = state;
			LocalId = localId;
			player = state.players[localId];
			BrewingTable = new PEIncompletePotionSnapshot[player.table.Count];
			for (int i = 0; i < BrewingTable.Length; i++)
				BrewingTable[i] = new PEIncompletePotionSnapshot(player.table[i]);
		}

		public int LocalId { get; private set; }

		/// <summary>Colours of the marbles in the flask.</summary>
		public IEnumerator<int> Flask { get { return player.flask.GetEnumerator(); } }

		public int FlaskSize { get { return player.flask.Count; } }

		/// <summary>Colours of this turn's marbles in the storages, by colour.</summary>
		public IEnumerator<int> UnassignedIngredients
		{
			get
			{
				var sorted = new List<int>(player.storage);
				sorted.Sort();
				return sorted.GetEnumerator();
			}
		}

		public int UnassignedIngredientsCount { get { return player.storage.Count; } }

		public PEIncompletePotionSnapshot[] BrewingTable { get; private set; }

		public int BrewingTableFulfill { get { return BrewingTable.Length; } }

		public IEnumerator<uint> CompletedPotions { get { return player.completed.GetEnumerator(); } }

		public IEnumerator<uint> ExhaustedPotions { get { return player.exhausted.GetEnumerator(); } }

		public IEnumerator<PESkillTokenSnapshot> SkillTokens
		{
			get
			{
				var tokens = new List<PESkillTokenSnapshot>();
				foreach (var t in player.tokens)
					tokens.Add(new PESkillTokenSnapshot { earnCondition = t[0], earnConditionPotionType = t[1] });
				return tokens.GetEnumerator();
			}
		}

		public PlayerMatchStatistics Statistics
		{
			get
			{
				var s = player.stats;
				return new PlayerMatchStatistics
				{
					skillTokenCount = s.skillTokenCount, collectedIngredientsCount = s.collectedIngredientsCount,
					usedIngredientsCount = s.usedIngredientsCount, collectedPotionsCount = s.collectedPotionsCount,
					usedPotionsCount = s.usedPotionsCount
				};
			}
		}

		/// <summary>The cause ids this player may send now (none when it is not this player's turn).</summary>
		public int[] GetPossibleActionsAsCauseParamaters()
		{
			return state.activePlayer == LocalId ? PEDigitalRulez.AllowedCauses(state) : new int[0];
		}
	}
}
