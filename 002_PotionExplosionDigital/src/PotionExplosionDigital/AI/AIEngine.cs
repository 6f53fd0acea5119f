using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;
using PotionExplosionDigital.Rules.Utils;
using UnityEngine;

namespace PotionExplosionDigital.AI
{
	/// <summary>
	/// The computer player: a greedy search over one turn. Each choice (potions to drink and the data
	/// of their effects, professor help, the regular pick, brewing, the flask, new potions) is tried
	/// on the rules simulator and the state it leads to is valued. The whole rest of the turn, up to
	/// its end and the choice of new potions, is returned at once; every cause of it passed the
	/// simulation in order. The same RandomSeed and state always give the same play.
	/// </summary>
	public class AIEngine : PEAIBackbone
	{
		private const int CHOOSE = PEConsequenceBook.IXGame.ChoosePotion;
		private const int PICK = (int)PECause.GameId.PickPotion;
		private const int PROFESSOR = (int)PECause.GameId.PickReplace;
		private const int DRINK = PEConsequenceBook.IXPlayer.TransferFromCompletedToExhausted;
		private const int ASSIGN = (int)PECause.InteractionId.AssignIngredient;
		private const int EFFECT = (int)PECause.GameId.ActivateFantasyPotion;
		private const int END_TURN = (int)PECause.GameId.EndTurn;
		private const int VISIBLE_ROWS = 9, EFFECT_ROWS = 8, MAX_LAVA = 5, NO_MARBLE = 15, COLOURS = 4;
		// Points of a skill token: the scale of the personality's maluses.
		private const float TOKEN_VALUE = 4f;

		public bool verboseBase;
		public bool verboseSimulation;
		public bool verboseFlow;
		public bool timeSimulations;
		public AIPersonalityInstance personality;

		private int randomSeed;
		private uint rng;
		private int me;
		private AIPersonalityInstance defaults;

		public AIEngine(PEDigitalRulesSimulator simulator) : base(simulator)
		{
		}

		public int RandomSeed
		{
			set { randomSeed = value; }
		}

		/// <summary>A plan so far: its causes and the state they lead to.</summary>
		private class Line
		{
			public List<Cause> causes = new List<Cause>();
			public PEMatchStateSnapshot state;
		}

		/// <summary>The personality, or the field defaults of one when the AI code has none.</summary>
		private AIPersonalityInstance P
		{
			get
			{
				if (personality != null)
					return personality;
				if (defaults == null)
					defaults = ScriptableObject.CreateInstance<AIPersonalityInstance>();
				return defaults;
			}
		}

		/// <summary>The rest of the active seat's turn; never null (the plan is worked out at once).</summary>
		public override ActionList GetBestPlay(PEMatchStateSnapshot snapshot)
		{
			var watch = Stopwatch.StartNew();
			bool autoBrew = simulator.SimulateAutomaticBrew;
			simulator.SimulateAutomaticBrew = false;
			try
			{
				me = snapshot.ActivePlayer;
				rng = (uint)(randomSeed * 31 + snapshot.TurnIndex * 7919 + me * 104729) ^ 0x9E3779B9u;
				if (rng == 0) rng = 1;
				var plan = PlanTurn(snapshot);
				if (verboseBase || verboseFlow)
					UnityEngine.Debug.Log(string.Format("AI {0} plays {1}", me, string.Join(" ", plan.ConvertAll(c => (PECause.Desctiption)c.id + "(" + string.Join(",", c.parameters) + ")"))));
				if (timeSimulations)
					UnityEngine.Debug.Log(string.Format("AI {0} thought {1} ms", me, watch.ElapsedMilliseconds));
				return new ActionList { actions = plan };
			}
			finally
			{
				simulator.SimulateAutomaticBrew = autoBrew;
			}
		}

		public override IEnumerator GetBestPlay(ActionList list, PEMatchStateSnapshot state)
		{
			list.actions = GetBestPlay(state).actions;
			yield break;
		}

		#region Turn

		private List<Cause> PlanTurn(PEMatchStateSnapshot snapshot)
		{
			var l = new Line { state = snapshot };
			for (int guard = 0; guard < 16; guard++)
			{
				int[] allowed = Allowed(l.state);
				if (l.state.ActivePlayer != me || allowed.Length == 0)
					break;
				if (allowed.Length == 1 && allowed[0] == EFFECT)
				{
					l = BestEffect(l);
					continue;
				}
				if (allowed.Length == 1 && allowed[0] == CHOOSE)
				{
					var chosen = Play(l, ChooseCause(l.state));
					if (chosen == null)
						break;
					l = chosen;
					continue;
				}
				bool regularDone = Array.IndexOf(allowed, PICK) < 0;
				l = BrewAll(l);
				if (!regularDone)
				{
					l = DrinkPhase(l, true);
					if (P.profBeforeRegular)
						l = ProfessorPhase(l);
					l = RegularPick(l);
				}
				if (regularDone || !P.alwaysEndTurnAfterRegularPick)
				{
					l = DrinkPhase(l, false);
					if (!P.profBeforeRegular)
						l = ProfessorPhase(l);
				}
				l = Finish(l);
				var ended = Play(l, new Cause(END_TURN, me));
				if (ended == null)
					break;
				l = ended;
			}
			return l.causes;
		}

		/// <summary>
		/// The regular pick (compulsory), brewed and stored. With stopSearchWhenWeReachGoal the search
		/// ends at the first pick that completes a potion; aiTargetGoal sets how close to the best
		/// value the (randomly) chosen pick must be.
		/// </summary>
		private Line RegularPick(Line l)
		{
			if (Array.IndexOf(Allowed(l.state), PICK) < 0)
				return l;
			var picks = VisiblePicks(l.state, PICK, VISIBLE_ROWS);
			Shuffle(picks);
			// With simulateRegularsOnlyIfExploding the picks likely to explode come first, and the
			// others are tried only when none of those gains anything.
			var groups = new List<List<Cause>> { picks };
			if (P.simulateRegularsOnlyIfExploding)
			{
				groups.Insert(0, picks.FindAll(c => ExplodeChance(l.state, c.parameters[1], c.parameters[2]) >= P.ignoredActionThreshold));
				picks.RemoveAll(groups[0].Contains);
			}
			float baseline = Value(Finish(l).state), max = float.MinValue;
			int completedBefore = Count(l.state.Players[me].CompletedPotions);
			var lines = new List<Line>();
			var values = new List<float>();
			bool goal = false;
			foreach (var group in groups)
			{
				if (goal || max > baseline)
					break;
				foreach (var pick in group)
				{
					var n = Play(l, pick);
					if (n == null)
						continue;
					n = Finish(n);
					lines.Add(n);
					values.Add(Value(n.state));
					max = Math.Max(max, values[values.Count - 1]);
					goal = P.stopSearchWhenWeReachGoal && Count(n.state.Players[me].CompletedPotions) > completedBefore;
					if (goal)
						break;
				}
			}
			if (lines.Count == 0)
				return l;
			// The difficulty: any pick within aiTargetGoal of the best one (1 = only the best).
			float min = float.MaxValue;
			foreach (float v in values) min = Math.Min(min, v);
			float threshold = max - (1f - P.aiTargetGoal) * (max - min);
			var good = new List<Line>();
			for (int i = 0; i < lines.Count; i++)
				if (values[i] >= threshold) good.Add(lines[i]);
			return good[Next(good.Count)];
		}

		/// <summary>Professor help, when a pick gains more than its malus.</summary>
		private Line ProfessorPhase(Line l)
		{
			if (!P.canProf || Array.IndexOf(Allowed(l.state), PROFESSOR) < 0)
				return l;
			var picks = VisiblePicks(l.state, PROFESSOR, VISIBLE_ROWS);
			Shuffle(picks);
			if (picks.Count > P.maxProfActionLists)
				picks.RemoveRange(Math.Max(0, P.maxProfActionLists), picks.Count - Math.Max(0, P.maxProfActionLists));
			return Best(l, picks, Value(Finish(l).state) + P.profMalus * TOKEN_VALUE) ?? l;
		}

		/// <summary>
		/// Drinks completed potions, best first, while one gains more than potionMalus. Before the
		/// regular pick only the types that drink before it; after it, not those that drink only
		/// with it.
		/// </summary>
		private Line DrinkPhase(Line l, bool beforeRegular)
		{
			if (!P.canDrink)
				return l;
			for (int guard = 0; guard < 8 && Array.IndexOf(Allowed(l.state), DRINK) >= 0; guard++)
			{
				var drinks = new List<Cause>();
				var it = l.state.Players[me].CompletedPotions;
				var completed = new List<uint>();
				while (it.MoveNext()) completed.Add(it.Current);
				foreach (int type in RankedTypes())
				{
					uint id = completed.Find(p => PotionInstance.GetType(p) == type);
					var f = Flavour(type);
					if (id != 0 && (f == null || !(f.neverUse || (beforeRegular ? !f.drinkBeforeRegular : f.drinkOnlyWithRegular))))
						drinks.Add(new Cause(DRINK, me, (int)id));
				}
				var best = Best(l, drinks, Value(Finish(l).state) + P.potionMalus * TOKEN_VALUE);
				if (best == null)
					break;
				l = BrewAll(best);
			}
			return l;
		}

		/// <summary>Brews, then fills the flask with what is left: the end of every candidate line.</summary>
		private Line Finish(Line l)
		{
			l = BrewAll(l);
			while (l.state.ActivePlayerSnapshot.FlaskSize < PEPlayerSnapshot.MAXFLASKSIZE)
			{
				int[] storage = Counts(l.state.ActivePlayerSnapshot.UnassignedIngredients);
				int colour = 0;
				for (int c = 1; c < COLOURS; c++)
					if (storage[c] > storage[colour]) colour = c;
				var n = storage[colour] > 0 ? Play(l, new Cause(ASSIGN, me, 1, colour)) : null;
				if (n == null)
					break;
				l = n;
			}
			return l;
		}

		/// <summary>Everything that fits goes into the table potions, the fullest potion first.</summary>
		private Line BrewAll(Line l)
		{
			for (bool brewed = true; brewed;)
			{
				brewed = false;
				var table = new List<PEIncompletePotionSnapshot>(l.state.ActivePlayerSnapshot.BrewingTable);
				table.Sort((a, b) => Missing(a).CompareTo(Missing(b)));
				foreach (var potion in table)
				{
					foreach (var brew in PERulesHelper.GenerateBrewCause(l.state, potion.InstanceID, false))
					{
						var n = Play(l, brew);
						if (n == null)
							break;
						l = n;
						brewed = true;
					}
					if (brewed)
						break;
				}
			}
			return l;
		}

		#endregion

		#region Potion effects

		/// <summary>
		/// Resolves the effect waiting on l (the one the rules accept), with the data that leads to the
		/// best state; without useful data the effect is closed unused.
		/// </summary>
		private Line BestEffect(Line l)
		{
			int effect = 0;
			for (int e = 1; e <= 8 && effect == 0; e++)
				if (Play(l, new Cause(EFFECT, me, e)) != null) effect = e;
			if (effect == 0)
				return l;
			var candidates = new List<Cause>();
			foreach (var data in EffectData(l.state, effect))
			{
				var p = new int[data.Length + 2];
				p[0] = me;
				p[1] = effect;
				data.CopyTo(p, 2);
				candidates.Add(new Cause(EFFECT, p));
			}
			Shuffle(candidates);
			if (candidates.Count > P.maxActionListsPerPotion)
				candidates.RemoveRange(Math.Max(1, P.maxActionListsPerPotion), candidates.Count - Math.Max(1, P.maxActionListsPerPotion));
			var unused = Play(l, new Cause(EFFECT, me, effect));
			return Best(l, candidates, unused != null ? Value(Finish(unused).state) : float.MinValue) ?? unused ?? l;
		}

		/// <summary>The data (after [player, effect]) worth trying for an effect (§ layouts of the rules).</summary>
		private List<int[]> EffectData(PEMatchStateSnapshot s, int effect)
		{
			var result = new List<int[]>();
			var d = s.DispenserSnapshot;
			var ps = s.Players[me];
			switch (effect)
			{
				case 1:
					foreach (var c in VisiblePicks(s, 0, VISIBLE_ROWS)) result.Add(new[] { c.parameters[1], c.parameters[2] });
					break;
				case 2:
					var it = ps.ExhaustedPotions;
					while (it.MoveNext()) result.Add(new[] { (int)it.Current });
					break;
				case 3:
					for (int mask = 1; mask < 32; mask++)
					{
						var tracks = new List<int>();
						int colours = 0;
						for (int t = 0; t < 5; t++)
						{
							if ((mask >> t & 1) == 0) continue;
							int colour = d.GetMarble(t, 0);
							if (colour < 0 || (colours >> colour & 1) != 0) { tracks = null; break; }
							colours |= 1 << colour;
							tracks.Add(t);
						}
						if (tracks != null) result.Add(tracks.ToArray());
					}
					break;
				case 4:
					foreach (int o in PERulesHelper.GetOpponents(s))
						if (s.Players[o].FlaskSize > 0) result.Add(new[] { o });
					break;
				case 5:
					result.AddRange(PrismaticData(ps));
					break;
				case 6:
					for (int t = 0; t < 5; t++)
						for (int colour = 0; colour < COLOURS; colour++)
						{
							var data = new List<int> { t };
							for (int r = 0; r < Math.Min(EFFECT_ROWS, d.GetTrackSize(t)) && data.Count <= MAX_LAVA; r++)
								if (d.GetMarble(t, r) == colour) data.Add(r);
							if (data.Count > 1) result.Add(data.ToArray());
						}
					break;
				case 7:
					for (int t = 0; t < 5; t++)
						for (int low = 0; low < Math.Min(EFFECT_ROWS, d.GetTrackSize(t)); low++)
							for (int len = 2; low + len <= Math.Min(EFFECT_ROWS, d.GetTrackSize(t)) && d.GetMarble(t, low + len - 1) == d.GetMarble(t, low); len++)
								result.Add(new[] { t, low, len });
					break;
				case 8:
					for (int t = 0; t < 5; t++)
						for (int low = 0; low + 2 <= Math.Min(EFFECT_ROWS, d.GetTrackSize(t)); low++)
							if (d.GetMarble(t, low) != d.GetMarble(t, low + 1)) result.Add(new[] { t, low });
					break;
			}
			return result;
		}

		/// <summary>
		/// Prismatic Joy: every flask marble that fits becomes a wildcard, filling first one potion
		/// then the other (both orders are tried), the colours most missing first.
		/// </summary>
		private List<int[]> PrismaticData(PEPlayerSnapshot ps)
		{
			var result = new List<int[]>();
			var flask = new List<int>();
			var it = ps.Flask;
			while (it.MoveNext()) flask.Add(it.Current);
			var table = ps.BrewingTable;
			for (int first = 0; first < table.Length; first++)
			{
				var data = new List<int>();
				var targets = new List<int>();
				int used = 0;
				for (int k = 0; k < table.Length; k++)
				{
					var potion = table[(first + k) % table.Length];
					var counts = new int[COLOURS];
					for (bool placed = true; placed && used < flask.Count;)
					{
						placed = false;
						int colour = -1;
						for (int c = 0; c < COLOURS; c++)
						{
							int left = potion.GetQuantityToBeFilledForIngredient(c) - counts[c];
							if (left > 0 && (colour < 0 || left > potion.GetQuantityToBeFilledForIngredient(colour) - counts[colour])) colour = c;
						}
						if (colour >= 0) { counts[colour]++; used++; placed = true; }
					}
					if (counts[0] + counts[1] + counts[2] + counts[3] == 0)
						continue;
					targets.Add((int)potion.InstanceID);
					targets.AddRange(counts);
				}
				if (used == 0)
					continue;
				for (int i = 0; i < 3; i++)
					data.Add(i < used ? flask[i] : NO_MARBLE);
				data.AddRange(targets);
				result.Add(data.ToArray());
			}
			return result;
		}

		#endregion

		#region Potion choice

		/// <summary>
		/// A new potion for the table, valued with the personality's weights of the moment (points,
		/// effect, same type as owned ones, a new type); alwaysPick and neverPick win over them.
		/// </summary>
		private Cause ChooseCause(PEMatchStateSnapshot s)
		{
			var owned = new int[9];
			var ps = s.Players[me];
			foreach (var it in new[] { ps.CompletedPotions, ps.ExhaustedPotions })
				while (it.MoveNext()) owned[PotionInstance.GetType(it.Current)]++;
			foreach (var potion in ps.BrewingTable)
				owned[PotionInstance.GetType(potion.InstanceID)]++;
			float sw = P.GetScoreWeight(s), ew = P.GetEffectWeight(s), same = P.GetSameWeight(s), diff = P.GetDifferentWeight(s);
			PotionInstance best = null;
			float bestValue = float.MinValue;
			var draw = s.PotionStackSnapshot.AvailablePotionDraw;
			while (draw.MoveNext())
			{
				var p = draw.Current;
				var f = Flavour(p.type);
				int marbles = p.Recipe[0] + p.Recipe[1] + p.Recipe[2] + p.Recipe[3];
				// Points per marble; toward three of a type, or toward five types.
				float v = 2f * sw * PotionInstance.GetScore(p.InstanceID) / Math.Max(1, marbles)
					+ ew * (f != null ? f.effectBias : 1) / AIPersonalityInstance.PotionFlavour.MAX_EFFECT_WEIGHT
					+ same * (owned[p.type] < 3 ? owned[p.type] / 2f : 0f) + diff * (owned[p.type] == 0 ? 1f : 0f);
				if (f != null && f.alwaysPick) v += 100f;
				if (f != null && f.neverPick) v -= 100f;
				if (v > bestValue)
				{
					bestValue = v;
					best = p;
				}
			}
			return new Cause(CHOOSE, me, best != null ? (int)best.InstanceID : 0);
		}

		#endregion

		#region Valuation and helpers

		/// <summary>
		/// How good a state is for this seat: its score, the filled part of its table potions (at
		/// most half their points), flask marbles (more when a table potion needs them), and
		/// completed potions still to drink.
		/// </summary>
		private float Value(PEMatchStateSnapshot s)
		{
			var ps = s.Players[me];
			float v = s.SimpleScores[me];
			var need = new int[COLOURS];
			foreach (var potion in ps.BrewingTable)
			{
				int total = potion.Recipe[0] + potion.Recipe[1] + potion.Recipe[2] + potion.Recipe[3];
				v += 0.5f * PotionInstance.GetScore(potion.InstanceID) * (total - Missing(potion)) / Math.Max(1, total);
				for (int c = 0; c < COLOURS; c++) need[c] += potion.GetQuantityToBeFilledForIngredient(c);
			}
			var flask = ps.Flask;
			while (flask.MoveNext())
				v += need[flask.Current]-- > 0 ? 0.5f : 0.2f;
			v += Count(ps.CompletedPotions) * 1f;
			return v;
		}

		/// <summary>The chance that taking (track, row) explodes: 1 or 0 when the marble above is visible, a colour's chance when it is not.</summary>
		private static float ExplodeChance(PEMatchStateSnapshot s, int track, int row)
		{
			var d = s.DispenserSnapshot;
			if (row == 0 || row + 1 >= d.GetTrackSize(track))
				return 0f;
			if (row + 1 >= VISIBLE_ROWS)
				return 1f / COLOURS;
			return d.GetMarble(track, row - 1) == d.GetMarble(track, row + 1) ? 1f : 0f;
		}

		/// <summary>
		/// The candidate (with the effect it leads to resolved: a drunk potion, Sands of Time) whose
		/// line ends best, if better than bar.
		/// </summary>
		private Line Best(Line l, List<Cause> candidates, float bar)
		{
			Line best = null;
			foreach (var c in candidates)
			{
				var n = Play(l, c);
				if (n != null && Allowed(n.state).Length == 1 && Allowed(n.state)[0] == EFFECT)
					n = BestEffect(n);
				if (n == null)
					continue;
				float v = Value(Finish(n).state);
				if (v > bar)
				{
					bar = v;
					best = n;
				}
			}
			return best;
		}

		/// <summary>Plays one cause after the line in the simulator; null when the rules refuse it.</summary>
		private Line Play(Line l, Cause cause)
		{
			if (l == null)
				return null;
			var result = simulator.SimulateActionList(l.state, new ActionList { actions = new List<Cause> { cause } }, true);
			if (result.Count > 0 && result[0].id == (int)TechId.INVALID)
				return null;
			if (verboseSimulation)
				UnityEngine.Debug.Log(string.Format("AI {0} tried {1}({2})", me, (PECause.Desctiption)cause.id, string.Join(",", cause.parameters)));
			var n = new Line { state = simulator.LastSimulationResultState };
			n.causes.AddRange(l.causes);
			n.causes.Add(cause);
			return n;
		}

		private List<Cause> VisiblePicks(PEMatchStateSnapshot s, int id, int rows)
		{
			var result = new List<Cause>();
			for (int t = 0; t < s.DispenserSnapshot.Tracks.Count; t++)
				for (int r = 0; r < Math.Min(rows, s.DispenserSnapshot.GetTrackSize(t)); r++)
					result.Add(new Cause(id, me, t, r));
			return result;
		}

		private static int[] Allowed(PEMatchStateSnapshot s)
		{
			return s.ActivePlayerSnapshot.GetPossibleActionsAsCauseParamaters();
		}

		private AIPersonalityInstance.PotionFlavour Flavour(int type)
		{
			if (P.potionPreferences != null)
				foreach (var f in P.potionPreferences)
					if (f != null && (int)f.pType == type) return f;
			return null;
		}

		/// <summary>The personality's ranking of the potion types, then any type it leaves out.</summary>
		private List<int> RankedTypes()
		{
			var result = new List<int>();
			if (P.potionPreferences != null && Array.TrueForAll(P.potionPreferences, f => f != null))
				foreach (int type in P.GetRankedPotionTypes())
					if (!result.Contains(type)) result.Add(type);
			for (int type = 1; type <= 8; type++)
				if (!result.Contains(type)) result.Add(type);
			return result;
		}

		private static int Missing(PEIncompletePotionSnapshot potion)
		{
			int n = 0;
			for (int c = 0; c < COLOURS; c++) n += potion.GetQuantityToBeFilledForIngredient(c);
			return n;
		}

		private static int[] Counts(IEnumerator<int> colours)
		{
			var counts = new int[COLOURS];
			while (colours.MoveNext()) counts[colours.Current]++;
			return counts;
		}

		private static int Count<T>(IEnumerator<T> it)
		{
			int n = 0;
			while (it.MoveNext()) n++;
			return n;
		}

		/// <summary>The AI's own random numbers (xorshift), seeded from RandomSeed, the turn and the seat.</summary>
		private int Next(int bound)
		{
			rng ^= rng << 13;
			rng ^= rng >> 17;
			rng ^= rng << 5;
			return (int)(rng % (uint)bound);
		}

		private void Shuffle<T>(List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = Next(i + 1);
				T tmp = list[i]; list[i] = list[j]; list[j] = tmp;
			}
		}

		#endregion
	}
}
