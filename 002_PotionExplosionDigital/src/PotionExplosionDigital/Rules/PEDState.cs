using System.Collections.Generic;

namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// The whole state of a match, with a deep copy. Snapshots and simulations hold their own copy.
	/// </summary>
	internal class PEDState
	{
		public const int TRACKS = 5;
		public const int COLOURS = 4;
		public const int MARBLES_PER_COLOUR = 20;
		public const int TABLE_SIZE = 2;
		public const int COPIES_PER_RECIPE = 2;
		public const int TOKEN_POINTS = 4;
		public const int PROFESSOR_POINTS = 2;

		/// <summary>A potion on a brewing table and the marbles put into it.</summary>
		public class TablePotion
		{
			public uint id;
			public int[] recipe;
			public int[] filled = new int[COLOURS];	// recipe places filled with their own colour
			public int[] wild = new int[COLOURS];	// recipe places filled by a Prismatic Joy wildcard
			public List<int> marbles = new List<int>();	// the colours of the marbles inside

			public int Missing(int colour) { return recipe[colour] - filled[colour] - wild[colour]; }

			public bool IsComplete
			{
				get
				{
					for (int c = 0; c < COLOURS; c++)
						if (Missing(c) > 0) return false;
					return true;
				}
			}

			public TablePotion Clone()
			{
				return new TablePotion { id = id, recipe = recipe, filled = (int[])filled.Clone(), wild = (int[])wild.Clone(), marbles = new List<int>(marbles) };
			}
		}

		public class Player
		{
			public List<int> storage = new List<int>();		// marbles taken this turn
			public List<int> flask = new List<int>();		// at most 3, kept across turns
			public List<TablePotion> table = new List<TablePotion>();
			public List<uint> completed = new List<uint>();	// not drunk yet
			public List<uint> exhausted = new List<uint>();	// drunk
			public List<int[]> tokens = new List<int[]>();	// {STDEarnCondition, potion type}
			public int professor;
			public PlayerMatchStatistics stats = new PlayerMatchStatistics();

			public Player Clone()
			{
				var p = new Player
				{
					storage = new List<int>(storage), flask = new List<int>(flask),
					completed = new List<uint>(completed), exhausted = new List<uint>(exhausted),
					tokens = new List<int[]>(tokens), professor = professor,
					stats = new PlayerMatchStatistics
					{
						skillTokenCount = stats.skillTokenCount, collectedIngredientsCount = stats.collectedIngredientsCount,
						usedIngredientsCount = stats.usedIngredientsCount, collectedPotionsCount = stats.collectedPotionsCount,
						usedPotionsCount = stats.usedPotionsCount
					}
				};
				foreach (var t in table) p.table.Add(t.Clone());
				return p;
			}
		}

		public string[] db;
		public List<int>[] tracks;
		public List<uint>[] piles;		// by potion type (1-8): the top is the last element
		public List<uint> starterPool;	// potions put aside for the starting tables
		public Player[] players;
		public int activePlayer;
		public int firstPlayer;
		public int turnIndex;
		public int tokenCountdown;
		public bool started;
		public bool gameOver;
		public bool regularPickDone;
		public bool professorDone;
		public bool choosing;			// the turn is over, empty table places wait for new potions
		public int pendingEffect;		// a drunk potion waits for its effect cause (effect code)

		public PEDState Clone()
		{
			var s = (PEDState)MemberwiseClone();
			s.tracks = new List<int>[tracks.Length];
			for (int t = 0; t < tracks.Length; t++) s.tracks[t] = new List<int>(tracks[t]);
			s.piles = new List<uint>[piles.Length];
			for (int t = 0; t < piles.Length; t++) s.piles[t] = new List<uint>(piles[t]);
			s.starterPool = new List<uint>(starterPool);
			s.players = new Player[players.Length];
			for (int p = 0; p < players.Length; p++) s.players[p] = players[p].Clone();
			return s;
		}

		public Player Active { get { return players[activePlayer]; } }

		public int MarbleCount
		{
			get
			{
				int n = 0;
				foreach (var t in tracks) n += t.Count;
				return n;
			}
		}

		public TablePotion TablePotionOf(int player, uint id)
		{
			foreach (var t in players[player].table)
				if (t.id == id) return t;
			return null;
		}

		/// <summary>Potions that may be chosen now: the top of each type pile, by type.</summary>
		public List<uint> AvailableDraw()
		{
			var result = new List<uint>();
			for (int type = 1; type < piles.Length; type++)
				if (piles[type].Count > 0) result.Add(piles[type][piles[type].Count - 1]);
			return result;
		}

		/// <summary>Marbles go back on top of the shortest track (the first one on a tie).</summary>
		public void ReturnMarbles(IEnumerable<int> marbles)
		{
			foreach (int m in marbles)
			{
				int shortest = 0;
				for (int t = 1; t < tracks.Length; t++)
					if (tracks[t].Count < tracks[shortest].Count) shortest = t;
				tracks[shortest].Add(m);
			}
		}

		public PlayerFinalScore Score(int player)
		{
			var p = players[player];
			var potions = new List<uint>(p.completed);
			potions.AddRange(p.exhausted);
			var score = new PlayerFinalScore { completedPotionsForEachScore = new int[potions.Count], professorTokenCount = p.professor };
			for (int i = 0; i < potions.Count; i++)
			{
				score.completedPotionsForEachScore[i] = PotionInstance.GetScore(potions[i]);
				score.completedPotionsTotalScore += score.completedPotionsForEachScore[i];
			}
			foreach (var token in p.tokens)
			{
				if (token[0] == (int)STDEarnCondition.NumColor) score.skillTokenThreeInARowCount++;
				else score.skillTokenOneOfEach = true;
			}
			score.skillTokenTotalScore = TOKEN_POINTS * p.tokens.Count;
			score.professorTokenTotalScoreLost = PROFESSOR_POINTS * p.professor;
			score.finalScore = score.completedPotionsTotalScore + score.skillTokenTotalScore - score.professorTokenTotalScoreLost;
			return score;
		}
	}
}
