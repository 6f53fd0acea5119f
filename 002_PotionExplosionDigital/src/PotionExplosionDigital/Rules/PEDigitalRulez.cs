using System;
using System.Collections.Generic;
using System.Text;
using LSA.Logic.GenericInfrastructure;

namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// The rules of a match. Each cause from the player whose turn it is gives its consequences,
	/// ending in a new wait point: Wait (20, the cause ids allowed next; [20] alone asks for a new
	/// potion), ActivatePotion (44, the next cause must resolve that effect) or GameOver (60). A
	/// cause the rules forbid gives TechId.INVALID and changes nothing. The same configuration and
	/// causes always give the same consequences.
	/// </summary>
	public class PEDigitalRulez
	{
		private const int VISIBLE_ROWS = 9;		// rows a pick may take
		private const int EFFECT_ROWS = 8;		// rows Lavamancing, Stickiness and Magnetical may take
		private const int MAX_LAVA_MARBLES = 5;

		private const int WAIT = (int)PECause.GameId.WaitInteractionTurn;
		private const int CHOOSE = PEConsequenceBook.IXGame.ChoosePotion;
		private const int REGULAR_PICK = (int)PECause.GameId.PickPotion;
		private const int PROFESSOR = (int)PECause.GameId.PickReplace;
		private const int BREW = PEConsequenceBook.IXPlayer.ConfigurationInfo;
		private const int DRINK = PEConsequenceBook.IXPlayer.TransferFromCompletedToExhausted;
		private const int ASSIGN = (int)PECause.InteractionId.AssignIngredient;
		private const int RESTORE = PEConsequenceBook.IXGame.CancelConfigurationInfo;
		private const int EFFECT = (int)PECause.GameId.ActivateFantasyPotion;
		private const int END_TURN = (int)PECause.GameId.EndTurn;
		private const int ACTIVATE = (int)PECause.InteractionId.ActivatePotion;
		private const int GAME_OVER = (int)PECause.GameId.GameOver;
		private const int IN_STORAGE = (int)PECause.Desctiption.MarbleInStorage;
		private const int EXPLODED = (int)PECause.Desctiption.MarbleExploded;

		private readonly PEDRulezConfiguration config;
		private PEDState state;
		private PEMatchStateSnapshot snapshot;

		public PEDigitalRulez(PEDRulezConfiguration configuration)
		{
			config = configuration;
			state = Setup(configuration);
		}

		internal PEDigitalRulez(PEDRulezConfiguration configuration, PEDState state)
		{
			config = configuration;
			this.state = state;
		}

		/// <summary>The state after the last cause (the same object until the next cause).</summary>
		public PEMatchStateSnapshot Snapshot
		{
			get
			{
				if (snapshot == null)
					snapshot = new PEMatchStateSnapshot(state.Clone());
				return snapshot;
			}
		}

		/// <summary>
		/// A fixed start (tutorial), before StartGame: the dispenser becomes the grid, and each listed
		/// player gets the top potion of each listed type on the brewing table.
		/// </summary>
		public void Prepare(PEDStartingGrid grid, PEDStartingBrewingTable[] tables)
		{
			if (state.started)
				return;
			if (grid != null)
			{
				state.tracks = new List<int>[grid.tracks.Length];
				for (int t = 0; t < grid.tracks.Length; t++)
					state.tracks[t] = new List<int>(grid.tracks[t]);
			}
			int extraCopy = PEDState.COPIES_PER_RECIPE;
			foreach (var table in tables ?? new PEDStartingBrewingTable[0])
			{
				var player = state.players[table.player];
				foreach (int type in table.potionTypes)
				{
					if (player.table.Count >= PEDState.TABLE_SIZE || type < 1 || type >= state.piles.Length)
						continue;
					uint id;
					if (state.piles[type].Count > 0)
					{
						id = state.piles[type][state.piles[type].Count - 1];
						state.piles[type].RemoveAt(state.piles[type].Count - 1);
					}
					else
					{
						// A type left out of the match: a new copy of its first recipe.
						int recipe = 0;
						while (recipe < state.db.Length && PotionInstance.FromRecipe(state.db, recipe, 0).type != type) recipe++;
						if (recipe == state.db.Length) continue;
						id = PotionInstance.FromRecipe(state.db, recipe, extraCopy++).InstanceID;
					}
					player.table.Add(NewTablePotion(id));
				}
			}
			snapshot = null;
		}

		/// <summary>
		/// Deals the starting potions to the empty table places, in seat order, and gives the first
		/// wait point. Only the first call does anything.
		/// </summary>
		public Consequence[] StartGame()
		{
			if (state.started)
				return new Consequence[0];
			var result = new List<Consequence>();
			for (int p = 0; p < state.players.Length; p++)
			{
				while (state.players[p].table.Count < PEDState.TABLE_SIZE && state.starterPool.Count > 0)
				{
					uint id = state.starterPool[0];
					state.starterPool.RemoveAt(0);
					state.players[p].table.Add(NewTablePotion(id));
					result.Add(new Consequence((int)TechId.STARTERPOTIONSLOTFILL, p, (int)id));
				}
			}
			// Potions put aside for tables that were prepared go back under their piles.
			foreach (uint id in state.starterPool)
				state.piles[PotionInstance.GetType(id)].Insert(0, id);
			state.starterPool.Clear();
			state.started = true;
			result.Add(new Consequence(WAIT, AllowedCauses(state)));
			snapshot = null;
			return result.ToArray();
		}

		public Consequence[] GenerateCauseConsequences(Cause cause)
		{
			PEDState next = state.Clone();
			List<Consequence> result = Apply(next, cause);
			if (result == null)
			{
				var refused = new List<int>();
				if (cause != null)
				{
					refused.Add(cause.id);
					refused.AddRange(cause.parameters ?? new int[0]);
				}
				return new Consequence[] { new Consequence((int)TechId.INVALID, refused.ToArray()) };
			}
			state = next;
			snapshot = null;
			return result.ToArray();
		}

		public bool IsValidCause(Cause cause)
		{
			return Apply(state.Clone(), cause) != null;
		}

		public static void PrintCause(Cause cause, StringBuilder sb)
		{
			sb.AppendFormat("{0}({1})", (PECause.Desctiption)cause.id, string.Join(",", cause.parameters));
		}

		public static void PrintCause(Cause cause)
		{
			var sb = new StringBuilder();
			PrintCause(cause, sb);
			Console.WriteLine(sb.ToString());
		}

		public static void PrintConsequence(Consequence consequence, StringBuilder sb)
		{
			sb.AppendFormat("{0}({1})", (PECause.Desctiption)consequence.id, string.Join(",", consequence.parameters));
		}

		#region Setup

		/// <summary>
		/// The seeded start: first player, dispenser (20 marbles of each colour, shuffled, dealt
		/// into 5 tracks from the bottom), potion piles (each recipe of the match's types twice,
		/// shuffled by type) and the starting potions (two per player, from random piles).
		/// </summary>
		internal static PEDState Setup(PEDRulezConfiguration config)
		{
			int playerNum = Math.Max(1, config.playerNum);
			var rng = new PEDRandom(config.randomSeed);
			var s = new PEDState();
			int seededFirst = rng.Next(playerNum);
			s.firstPlayer = config.startingPlayer >= 0 && config.startingPlayer < playerNum ? config.startingPlayer : seededFirst;
			s.activePlayer = s.firstPlayer;
			s.players = new PEDState.Player[playerNum];
			for (int p = 0; p < playerNum; p++)
				s.players[p] = new PEDState.Player();

			var marbles = new List<int>();
			for (int c = 0; c < PEDState.COLOURS; c++)
				for (int i = 0; i < PEDState.MARBLES_PER_COLOUR; i++)
					marbles.Add(c);
			rng.Shuffle(marbles);
			int perTrack = marbles.Count / PEDState.TRACKS;
			s.tracks = new List<int>[PEDState.TRACKS];
			for (int t = 0; t < PEDState.TRACKS; t++)
				s.tracks[t] = marbles.GetRange(t * perTrack, perTrack);

			s.db = config.matchPotionList ?? DataManager.PotionDB();
			int mask = config.availablePotions != 0 ? config.availablePotions : 63;
			s.piles = new List<uint>[9];
			for (int type = 0; type < s.piles.Length; type++)
				s.piles[type] = new List<uint>();
			for (int i = 0; i < s.db.Length; i++)
			{
				for (int copy = 0; copy < PEDState.COPIES_PER_RECIPE; copy++)
				{
					var potion = PotionInstance.FromRecipe(s.db, i, copy);
					if (PEPotionByteId.IsUsed(mask, potion.type))
						s.piles[potion.type].Add(potion.InstanceID);
				}
			}
			for (int type = 1; type < s.piles.Length; type++)
				rng.Shuffle(s.piles[type]);

			s.starterPool = new List<uint>();
			for (int i = 0; i < PEDState.TABLE_SIZE * playerNum; i++)
			{
				var types = new List<int>();
				for (int type = 1; type < s.piles.Length; type++)
					if (s.piles[type].Count > 0) types.Add(type);
				if (types.Count == 0) break;
				var pile = s.piles[types[rng.Next(types.Count)]];
				s.starterPool.Add(pile[pile.Count - 1]);
				pile.RemoveAt(pile.Count - 1);
			}

			s.tokenCountdown = playerNum + 2;
			return s;
		}

		private PEDState.TablePotion NewTablePotion(uint id)
		{
			return new PEDState.TablePotion { id = id, recipe = PotionInstance.FromId(state.db, id).Recipe };
		}

		#endregion

		#region Allowed causes

		/// <summary>The cause ids the active player may send now, in the order of the wait.</summary>
		internal static int[] AllowedCauses(PEDState s)
		{
			if (!s.started || s.gameOver)
				return new int[0];
			if (s.pendingEffect > 0)
				return new int[] { EFFECT };
			if (s.choosing)
				return new int[] { CHOOSE };

			var p = s.Active;
			bool marbles = s.MarbleCount > 0;
			var allowed = new List<int>();
			if (!s.regularPickDone && marbles) allowed.Add(REGULAR_PICK);
			if (!s.professorDone && marbles) allowed.Add(PROFESSOR);
			if (CanBrew(p)) allowed.Add(BREW);
			foreach (uint id in p.completed)
			{
				if (EffectUsable(s, PotionInstance.EffectOfType(PotionInstance.GetType(id))))
				{
					allowed.Add(DRINK);
					break;
				}
			}
			if (p.storage.Count > 0 && p.flask.Count < PEPlayerSnapshot.MAXFLASKSIZE) allowed.Add(ASSIGN);
			if (p.flask.Count > 0) allowed.Add(RESTORE);
			if (s.regularPickDone || !marbles) allowed.Add(END_TURN);
			return allowed.ToArray();
		}

		private static bool CanBrew(PEDState.Player p)
		{
			foreach (var potion in p.table)
				for (int c = 0; c < PEDState.COLOURS; c++)
					if (potion.Missing(c) > 0 && (p.storage.Contains(c) || p.flask.Contains(c)))
						return true;
			return false;
		}

		/// <summary>
		/// Whether an effect can do something now: Blind Love needs an opponent with a non-empty
		/// flask, Prismatic Joy a flask marble and a potion to fill, Sands of Time an exhausted
		/// potion it could use; the picks need marbles.
		/// </summary>
		private static bool EffectUsable(PEDState s, int effect)
		{
			var p = s.Active;
			switch (effect)
			{
				case 4:
					for (int i = 0; i < s.players.Length; i++)
						if (i != s.activePlayer && s.players[i].flask.Count > 0) return true;
					return false;
				case 5:
					if (p.flask.Count == 0) return false;
					foreach (var potion in p.table)
						for (int c = 0; c < PEDState.COLOURS; c++)
							if (potion.Missing(c) > 0) return true;
					return false;
				case 2:
					foreach (uint id in p.exhausted)
					{
						int e = PotionInstance.EffectOfType(PotionInstance.GetType(id));
						if (e == 2 || EffectUsable(s, e)) return true;
					}
					return false;
				default:
					return s.MarbleCount > 0;
			}
		}

		#endregion

		#region Causes

		/// <summary>Applies a cause to s; null (s then to be dropped) when the rules forbid it.</summary>
		private static List<Consequence> Apply(PEDState s, Cause cause)
		{
			if (cause == null || cause.parameters == null || cause.parameters.Length < 1)
				return null;
			int[] a = cause.parameters;
			if (a[0] != s.activePlayer || Array.IndexOf(AllowedCauses(s), cause.id) < 0)
				return null;

			var result = new List<Consequence>();
			bool done;
			switch (cause.id)
			{
				case REGULAR_PICK:
					done = a.Length == 3 && Pick(s, a[1], a[2], true, result);
					s.regularPickDone = true;
					break;
				case PROFESSOR:
					done = a.Length == 3 && Pick(s, a[1], a[2], false, result);
					s.professorDone = true;
					s.Active.professor++;
					result.Add(new Consequence((int)PECause.GameId.RegisterScore, -PEDState.PROFESSOR_POINTS, s.activePlayer));
					break;
				case BREW: done = Brew(s, a, result); break;
				case DRINK: done = Drink(s, a, result); break;
				case ASSIGN: done = a.Length == 3 && Move(s.Active.storage, s.Active.flask, a[1], a[2], PEPlayerSnapshot.MAXFLASKSIZE, (int)PECause.DecisionId.ExchangeUnsealed, result); break;
				case RESTORE: done = a.Length == 3 && Move(s.Active.flask, s.Active.storage, a[1], a[2], int.MaxValue, (int)PECause.DecisionId.ChangeIngredient, result); break;
				case EFFECT: done = Effect(s, a, result); break;
				case END_TURN: done = EndTurn(s, result); break;
				case CHOOSE: done = Choose(s, a, result); break;
				default: done = false; break;
			}
			if (!done)
				return null;

			int last = result.Count > 0 ? result[result.Count - 1].id : 0;
			if (last != ACTIVATE && last != GAME_OVER)
				result.Add(new Consequence(WAIT, AllowedCauses(s)));
			return result;
		}

		/// <summary>
		/// Takes one visible marble to the storages. With explosions, the marbles above close the
		/// gap, and when the two that meet have the same colour, that whole run explodes and is
		/// taken too, again and again.
		/// </summary>
		private static bool Pick(PEDState s, int track, int row, bool explode, List<Consequence> result)
		{
			if (track < 0 || track >= s.tracks.Length || row < 0 || row >= Math.Min(VISIBLE_ROWS, s.tracks[track].Count))
				return false;
			var t = s.tracks[track];
			int colour = t[row];
			t.RemoveAt(row);
			Collect(s, colour, 1, result);
			int meet = row;
			while (explode && meet > 0 && meet < t.Count && t[meet - 1] == t[meet])
			{
				colour = t[meet];
				int lo = meet - 1, hi = meet;
				while (lo > 0 && t[lo - 1] == colour) lo--;
				while (hi + 1 < t.Count && t[hi + 1] == colour) hi++;
				int count = hi - lo + 1;
				t.RemoveRange(lo, count);
				for (int i = 0; i < count; i++) s.Active.storage.Add(colour);
				s.Active.stats.collectedIngredientsCount += count;
				result.Add(new Consequence(EXPLODED, lo, count, colour));
				meet = lo;
			}
			return true;
		}

		private static void Collect(PEDState s, int colour, int count, List<Consequence> result)
		{
			for (int i = 0; i < count; i++) s.Active.storage.Add(colour);
			s.Active.stats.collectedIngredientsCount += count;
			result.Add(new Consequence(IN_STORAGE, colour, count));
		}

		/// <summary>Storage to flask or back: [player, qty, colour].</summary>
		private static bool Move(List<int> from, List<int> to, int qty, int colour, int limit, int consequence, List<Consequence> result)
		{
			if (qty < 1 || Count(from, colour) < qty || to.Count + qty > limit)
				return false;
			for (int i = 0; i < qty; i++)
			{
				from.Remove(colour);
				to.Add(colour);
			}
			result.Add(new Consequence(consequence, qty, colour));
			return true;
		}

		/// <summary>[player, qty, colour, source (0 storages, 1 flask), potion].</summary>
		private static bool Brew(PEDState s, int[] a, List<Consequence> result)
		{
			if (a.Length != 5)
				return false;
			int qty = a[1], colour = a[2], source = a[3];
			var potion = s.TablePotionOf(s.activePlayer, (uint)a[4]);
			if (potion == null || colour < 0 || colour >= PEDState.COLOURS || qty < 1 || qty > potion.Missing(colour))
				return false;
			List<int> from = source == PEPlayerSnapshot.BREWINGTABLE ? s.Active.storage : source == PEPlayerSnapshot.FLASK ? s.Active.flask : null;
			if (from == null || Count(from, colour) < qty)
				return false;
			for (int i = 0; i < qty; i++)
			{
				from.Remove(colour);
				potion.marbles.Add(colour);
			}
			potion.filled[colour] += qty;
			s.Active.stats.usedIngredientsCount += qty;
			result.Add(new Consequence((int)PECause.InteractionId.BrewPotion, qty, colour, source, (int)potion.id));
			CheckCompleted(s, potion, result);
			return true;
		}

		/// <summary>
		/// A full potion goes to the depot and scores; its marbles go back to the dispenser; skill
		/// tokens follow: three potions of one type, five different types.
		/// </summary>
		private static void CheckCompleted(PEDState s, PEDState.TablePotion potion, List<Consequence> result)
		{
			if (!potion.IsComplete)
				return;
			var p = s.Active;
			p.table.Remove(potion);
			p.completed.Add(potion.id);
			p.stats.collectedPotionsCount++;
			result.Add(new Consequence((int)PECause.DecisionId.IngredientBrewed, (int)potion.id));

			int type = PotionInstance.GetType(potion.id);
			var owned = new List<uint>(p.completed);
			owned.AddRange(p.exhausted);
			int sameType = 0;
			var types = new HashSet<int>();
			foreach (uint id in owned)
			{
				types.Add(PotionInstance.GetType(id));
				if (PotionInstance.GetType(id) == type) sameType++;
			}
			if (sameType >= 3 && !p.tokens.Exists(t => t[0] == (int)STDEarnCondition.NumColor && t[1] == type))
				GiveToken(s, STDEarnCondition.NumColor, type, PECause.ConsequenceId.EarnReward, result);
			if (types.Count >= 5 && !p.tokens.Exists(t => t[0] == (int)STDEarnCondition.AllKinds))
				GiveToken(s, STDEarnCondition.AllKinds, type, PECause.ConsequenceId.ExpireReward, result);

			s.ReturnMarbles(potion.marbles);
			result.Add(new Consequence((int)PECause.GameId.PurgePotionDraw));
		}

		private static void GiveToken(PEDState s, STDEarnCondition condition, int type, PECause.ConsequenceId reason, List<Consequence> result)
		{
			if (s.tokenCountdown <= 0)
				return;
			s.tokenCountdown--;
			s.Active.tokens.Add(new int[] { (int)condition, type });
			s.Active.stats.skillTokenCount++;
			result.Add(new Consequence((int)PECause.GameId.GiveSkillToken, s.activePlayer, (int)reason, type));
			result.Add(new Consequence((int)PECause.GameId.RegisterScore, PEDState.TOKEN_POINTS, s.activePlayer));
		}

		/// <summary>[player, potion]: a completed potion is drunk; its effect is the next cause.</summary>
		private static bool Drink(PEDState s, int[] a, List<Consequence> result)
		{
			if (a.Length != 2 || !s.Active.completed.Contains((uint)a[1]))
				return false;
			uint id = (uint)a[1];
			int effect = PotionInstance.EffectOfType(PotionInstance.GetType(id));
			if (!EffectUsable(s, effect))
				return false;
			s.Active.completed.Remove(id);
			s.Active.exhausted.Add(id);
			s.Active.stats.usedPotionsCount++;
			s.pendingEffect = effect;
			result.Add(new Consequence(ACTIVATE, s.activePlayer, (int)id, effect));
			return true;
		}

		/// <summary>
		/// [player, effect, data...]: resolves the effect of the potion just drunk. Without data the
		/// effect is closed unused, so a drunk potion can always be resolved.
		/// </summary>
		private static bool Effect(PEDState s, int[] a, List<Consequence> result)
		{
			if (a.Length < 2 || a[1] != s.pendingEffect)
				return false;
			s.pendingEffect = 0;
			if (a.Length == 2)
				return true;
			switch (a[1])
			{
				case 1: return a.Length == 4 && Pick(s, a[2], a[3], false, result);
				case 2: return SandsOfTime(s, a, result);
				case 3: return AbyssalDraft(s, a, result);
				case 4: return BlindLove(s, a, result);
				case 5: return PrismaticJoy(s, a, result);
				case 6: return Lavamancing(s, a, result);
				case 7: return a.Length == 5 && a[4] >= 2 && TakeRun(s, a[2], a[3], a[4], true, result);
				case 8: return a.Length == 4 && TakeRun(s, a[2], a[3], 2, false, result);
			}
			return false;
		}

		/// <summary>
		/// [.., exhaustedPotion]: that potion's effect (not another Sands of Time) is resolved once
		/// more.
		/// </summary>
		private static bool SandsOfTime(PEDState s, int[] a, List<Consequence> result)
		{
			if (a.Length != 3 || !s.Active.exhausted.Contains((uint)a[2]))
				return false;
			int effect = PotionInstance.EffectOfType(PotionInstance.GetType((uint)a[2]));
			if (effect == 2 || !EffectUsable(s, effect))
				return false;
			s.pendingEffect = effect;
			result.Add(new Consequence(ACTIVATE, s.activePlayer, a[2], effect));
			return true;
		}

		/// <summary>[.., track...]: the bottom marble of several tracks, all of different colours.</summary>
		private static bool AbyssalDraft(PEDState s, int[] a, List<Consequence> result)
		{
			var colours = new HashSet<int>();
			var tracks = new HashSet<int>();
			for (int i = 2; i < a.Length; i++)
			{
				if (a[i] < 0 || a[i] >= s.tracks.Length || s.tracks[a[i]].Count == 0 || !tracks.Add(a[i]) || !colours.Add(s.tracks[a[i]][0]))
					return false;
			}
			for (int i = 2; i < a.Length; i++)
			{
				int colour = s.tracks[a[i]][0];
				s.tracks[a[i]].RemoveAt(0);
				Collect(s, colour, 1, result);
			}
			return true;
		}

		/// <summary>[.., targetPlayer]: every marble of that opponent's flask.</summary>
		private static bool BlindLove(PEDState s, int[] a, List<Consequence> result)
		{
			if (a.Length != 3 || a[2] == s.activePlayer || a[2] < 0 || a[2] >= s.players.Length || s.players[a[2]].flask.Count == 0)
				return false;
			var flask = s.players[a[2]].flask;
			for (int c = 0; c < PEDState.COLOURS; c++)
			{
				int n = Count(flask, c);
				if (n > 0)
					Collect(s, c, n, result);
			}
			flask.Clear();
			return true;
		}

		/// <summary>
		/// [.., f1, f2, f3, (potion, n0, n1, n2, n3) x 0-2]: flask marbles f (15 = none) fill,
		/// as wildcards, n places of each recipe colour of the potions.
		/// </summary>
		private static bool PrismaticJoy(PEDState s, int[] a, List<Consequence> result)
		{
			if (a.Length < 5 || (a.Length - 5) % 5 != 0 || a.Length > 15)
				return false;
			var p = s.Active;
			var wild = new List<int>();
			var flask = new List<int>(p.flask);
			for (int i = 2; i < 5; i++)
			{
				if (a[i] == 15) continue;
				if (!flask.Remove(a[i])) return false;
				wild.Add(a[i]);
			}
			int needed = 0;
			var targets = new List<PEDState.TablePotion>();
			for (int i = 5; i < a.Length; i += 5)
			{
				var potion = s.TablePotionOf(s.activePlayer, (uint)a[i]);
				if (potion == null || targets.Contains(potion)) return false;
				for (int c = 0; c < PEDState.COLOURS; c++)
				{
					if (a[i + 1 + c] < 0 || a[i + 1 + c] > potion.Missing(c)) return false;
					needed += a[i + 1 + c];
				}
				targets.Add(potion);
			}
			if (needed != wild.Count)
				return false;

			int next = 0;
			for (int k = 0; k < targets.Count; k++)
			{
				for (int c = 0; c < PEDState.COLOURS; c++)
				{
					for (int n = 0; n < a[5 + 5 * k + 1 + c]; n++)
					{
						int marble = wild[next++];
						p.flask.Remove(marble);
						targets[k].wild[c]++;
						targets[k].marbles.Add(marble);
						p.stats.usedIngredientsCount++;
						result.Add(new Consequence((int)PECause.InteractionId.BrewPotion, 1, marble, PEPlayerSnapshot.FLASK, (int)targets[k].id, c));
					}
				}
			}
			foreach (var potion in targets)
				CheckCompleted(s, potion, result);
			return true;
		}

		/// <summary>[.., track, row...]: up to 5 marbles of one colour from one track, any rows below 8.</summary>
		private static bool Lavamancing(PEDState s, int[] a, List<Consequence> result)
		{
			if (a.Length < 4 || a.Length > 3 + MAX_LAVA_MARBLES || a[2] < 0 || a[2] >= s.tracks.Length)
				return false;
			var t = s.tracks[a[2]];
			var rows = new List<int>();
			for (int i = 3; i < a.Length; i++)
			{
				if (a[i] < 0 || a[i] >= Math.Min(EFFECT_ROWS, t.Count) || rows.Contains(a[i]) || t[a[i]] != t[a[3]])
					return false;
				rows.Add(a[i]);
			}
			int colour = t[a[3]];
			rows.Sort();
			for (int i = rows.Count - 1; i >= 0; i--)
				t.RemoveAt(rows[i]);
			Collect(s, colour, rows.Count, result);
			return true;
		}

		/// <summary>
		/// [.., track, lowRow, (length)]: adjacent marbles below row 8, all of one colour
		/// (Stickiness) or two of different colours (Magnetical).
		/// </summary>
		private static bool TakeRun(PEDState s, int track, int low, int length, bool sameColour, List<Consequence> result)
		{
			if (track < 0 || track >= s.tracks.Length || low < 0 || low + length > Math.Min(EFFECT_ROWS, s.tracks[track].Count))
				return false;
			var t = s.tracks[track];
			for (int r = low + 1; r < low + length; r++)
				if ((t[r] == t[low]) != sameColour) return false;
			var taken = t.GetRange(low, length);
			t.RemoveRange(low, length);
			if (sameColour)
				Collect(s, taken[0], length, result);
			else
				foreach (int colour in taken) Collect(s, colour, 1, result);
			return true;
		}

		/// <summary>
		/// [player]: after the regular pick, the storages' leftovers go back to the dispenser; empty
		/// table places then wait for new potions, and the turn passes.
		/// </summary>
		private static bool EndTurn(PEDState s, List<Consequence> result)
		{
			if (s.Active.storage.Count > 0)
			{
				s.ReturnMarbles(s.Active.storage);
				s.Active.storage.Clear();
				result.Add(new Consequence((int)PECause.GameId.PurgePotionDraw));
			}
			if (s.Active.table.Count < PEDState.TABLE_SIZE && s.AvailableDraw().Count > 0)
				s.choosing = true;
			else
				PassTurn(s, result);
			return true;
		}

		/// <summary>[player, potion]: one of the potions that may be chosen goes on the table.</summary>
		private static bool Choose(PEDState s, int[] a, List<Consequence> result)
		{
			uint id = a.Length == 2 ? (uint)a[1] : 0;
			if (!s.AvailableDraw().Contains(id))
				return false;
			s.piles[PotionInstance.GetType(id)].Remove(id);
			s.Active.table.Add(new PEDState.TablePotion { id = id, recipe = PotionInstance.FromId(s.db, id).Recipe });
			result.Add(new Consequence((int)TechId.STARTERPOTIONSLOTFILL, s.activePlayer, (int)id));
			if (s.Active.table.Count >= PEDState.TABLE_SIZE || s.AvailableDraw().Count == 0)
			{
				s.choosing = false;
				PassTurn(s, result);
			}
			return true;
		}

		/// <summary>
		/// The next seat plays. When the round is over (the next seat is the first player's) and
		/// the skill tokens are used up, or no potion is left to brew, the match ends.
		/// </summary>
		private static void PassTurn(PEDState s, List<Consequence> result)
		{
			int next = (s.activePlayer + 1) % s.players.Length;
			bool noPotions = s.AvailableDraw().Count == 0 && Array.TrueForAll(s.players, p => p.table.Count == 0);
			if (next == s.firstPlayer && (s.tokenCountdown <= 0 || noPotions))
			{
				s.gameOver = true;
				int[] scores = new int[s.players.Length];
				for (int p = 0; p < scores.Length; p++) scores[p] = s.Score(p).finalScore;
				result.Add(new Consequence(GAME_OVER, scores));
				return;
			}
			s.activePlayer = next;
			s.turnIndex++;
			s.regularPickDone = false;
			s.professorDone = false;
		}

		private static int Count(List<int> list, int colour)
		{
			return list.FindAll(m => m == colour).Count;
		}

		#endregion
	}
}
