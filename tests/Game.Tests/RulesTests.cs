/*
 * Tests the PEDigitalRulez rules engine directly, without any screen. Each test builds a match
 * from a configuration, or through Match from hand-made dispenser tracks and one brewing table. It
 * then feeds Causes by id and checks the ids and parameters of the returned Consequences against
 * the Snapshot. Helpers find table potions by type, brew every missing ingredient from the
 * storages and end turns while answering the engine's requests to choose a potion. Snapshot is
 * read again after each cause so that every check sees the state left by the latest call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;
using Xunit;

public class RulesTests
{
	/// <summary>
	/// These ids are used both to build Causes and to match Consequence ids. They also match the
	/// parameters of WAIT consequences, which list the causes allowed next.
	/// </summary>
	const int CHOOSE = 20, WAIT = 20, PICK = 21, PROFESSOR = 22, BREW = 23, DRINK = 24, ASSIGN = 25,
		EFFECT = 27, END_TURN = 30, IN_STORAGE = 35, EXPLODED = 36, BREWED = 40, COMPLETED = 43,
		ACTIVATE = 44, SCORE = 45, TOKEN = 50, GAME_OVER = 60;

	// Colours in turn: no two neighbours alike, and taking one never brings two alike together.
	static List<int> Filler(int count, int first = 0)
	{
		// Filler(5) gives 0,1,2,3,0 and Filler(12, 3) gives 3,0,1,2,3,…, so neighbours always
		// differ.
		return Enumerable.Range(first, count).Select(i => i % 4).ToList();
	}

	// Picking row 4 explodes the whole track in a chain: 10 yellow and 9 of each other colour.
	static List<int> Chain()
	{
		// 5 seed marbles plus 8 of each of 4 colours give 37; colour 0 has 2+8=10 and every other
		// colour 1+8=9.
		var track = new List<int> { 3, 2, 1, 0, 0 };
		for (int colour = 0; colour < 4; colour++)
			track.AddRange(Enumerable.Repeat(colour, 8));
		return track;
	}

	static PEDigitalRulez Match(int players, int first, int[] tableTypes, params List<int>[] tracks)
	{
		// The fixed seed and starting player make every Match run identical.
		var rules = new PEDigitalRulez(new PEDRulezConfiguration
		{
			randomSeed = 99, startingPlayer = first, playerNum = players, availablePotions = 255, assignTokenOnTheFly = true
		});
		// One track is filled per list passed in, in the given order, and Prepare installs the
		// single brewing table (player 0, tableTypes) before StartGame.
		var grid = new PEDStartingGrid(tracks.Length, 20);
		for (int t = 0; t < tracks.Length; t++)
			grid.tracks[t].AddRange(tracks[t]);
		rules.Prepare(grid, new[] { new PEDStartingBrewingTable(0, tableTypes) });
		rules.StartGame();
		return rules;
	}

	static Consequence[] Play(PEDigitalRulez rules, int id, params int[] parameters)
	{
		return rules.GenerateCauseConsequences(new Cause(id, parameters));
	}

	static uint OnTable(PEDigitalRulez rules, int type)
	{
		// First throws if the active player has no potion of that type on the table.
		return rules.Snapshot.ActivePlayerSnapshot.BrewingTable.First(p => PotionInstance.GetType(p.InstanceID) == type).InstanceID;
	}

	// Brews from the storages everything the potion still misses.
	static List<Consequence> BrewAll(PEDigitalRulez rules, uint potion)
	{
		var result = new List<Consequence>();
		// The snapshot is read once, so the active player and each missing count come from the
		// state before any of these brews.
		var snap = rules.Snapshot;
		var table = snap.ActivePlayerSnapshot.BrewingTable.First(p => p.InstanceID == potion);
		for (int colour = 0; colour < 4; colour++)
		{
			int missing = table.GetQuantityToBeFilledForIngredient(colour);
			if (missing > 0)
				result.AddRange(Play(rules, BREW, snap.ActivePlayer, missing, colour, 0, (int)potion));
		}
		return result;
	}

	// Ends the turn and, while the rules ask for new potions, takes one of the wanted type (or the first one).
	static Consequence[] EndTurn(PEDigitalRulez rules, params int[] wantedTypes)
	{
		int player = rules.Snapshot.ActivePlayer;
		var result = Play(rules, END_TURN, player);
		// The loop goes on while the last consequence is WAIT allowing only CHOOSE. i indexes
		// wantedTypes, and when no drawn potion has the wanted type the first drawn one is taken;
		// an empty draw makes draw[0] throw.
		for (int i = 0; result.Last().id == WAIT && result.Last().parameters.SequenceEqual(new[] { CHOOSE }); i++)
		{
			var draw = new List<PotionInstance>();
			var it = rules.Snapshot.PotionStackSnapshot.AvailablePotionDraw;
			while (it.MoveNext()) draw.Add(it.Current);
			var chosen = draw.FirstOrDefault(p => i < wantedTypes.Length && p.type == wantedTypes[i]) ?? draw[0];
			result = Play(rules, CHOOSE, player, (int)chosen.InstanceID);
		}
		return result;
	}

	[Fact]
	public void RecipesAskForAtMostThreeIngredientColours()
	{
		// A starting player of -1 lets the seed choose; with no Prepare, StartGame deals the
		// tables itself.
		var rules = new PEDigitalRulez(new PEDRulezConfiguration { randomSeed = 7, startingPlayer = -1, playerNum = 4, availablePotions = 255 });
		rules.StartGame();
		foreach (var player in rules.Snapshot.Players)
			foreach (var potion in player.BrewingTable)
			{
				Assert.InRange(potion.Recipe.Count(n => n > 0), 1, 3);
				Assert.InRange(potion.Recipe.Sum(), 4, 7);
			}
	}

	[Fact]
	public void RegularPickExplodesMeetingMarblesInAChain()
	{
		var rules = Match(2, 0, new[] { 1, 2 }, new List<int> { 1, 2, 3, 2, 1, 0, 3 }, Filler(9));

		// Picking row 2 (colour 3) of 1,2,3,2,1,0,3 brings the two 2s together, and they explode
		// from row 1. That brings the two 1s together, which explode from row 0. Storage gets
		// 1+2+2=5 marbles and 0,3 is left, a track of 2.
		var result = Play(rules, PICK, 0, 0, 2);

		Assert.Equal(new[] { IN_STORAGE, EXPLODED, EXPLODED, WAIT }, result.Select(c => c.id));
		Assert.Equal(new[] { 1, 2, 2 }, result[1].parameters);	// row, count, colour
		Assert.Equal(new[] { 0, 2, 1 }, result[2].parameters);
		Assert.DoesNotContain(PICK, result[3].parameters);
		Assert.Contains(END_TURN, result[3].parameters);
		Assert.Equal(5, rules.Snapshot.ActivePlayerSnapshot.UnassignedIngredientsCount);
		Assert.Equal(2, rules.Snapshot.DispenserSnapshot.GetTrackSize(0));
	}

	[Fact]
	public void ProfessorHelpTakesOneMarbleWithoutExplosionForTwoPoints()
	{
		var rules = Match(2, 0, new[] { 1, 2 }, new List<int> { 1, 2, 3, 2, 1, 0, 3 }, Filler(9));

		// The same pick through the professor takes only the colour 3 marble: the track goes from
		// 7 to 6, the score drops by 2, and the next WAIT allows PICK but not PROFESSOR again.
		var result = Play(rules, PROFESSOR, 0, 0, 2);

		Assert.Equal(new[] { IN_STORAGE, SCORE, WAIT }, result.Select(c => c.id));
		Assert.Equal(6, rules.Snapshot.DispenserSnapshot.GetTrackSize(0));
		Assert.Equal(-2, rules.Snapshot.SimpleScores[0]);
		Assert.Equal(1, rules.Snapshot.DetailedScores[0].professorTokenCount);
		Assert.DoesNotContain(PROFESSOR, result.Last().parameters);
		Assert.Contains(PICK, result.Last().parameters);
	}

	[Fact]
	public void BrewingFromStoragesAndFlaskCompletesAPotion()
	{
		var rules = Match(2, 0, new[] { 3, 5 }, Chain(), Filler(9));
		uint potion = OnTable(rules, 3);
		int colour = Array.FindIndex(rules.Snapshot.ActivePlayerSnapshot.BrewingTable.First(p => p.InstanceID == potion).Recipe, n => n > 0);
		Play(rules, PICK, 0, 0, 4);

		// One marble of the recipe's first colour goes into the flask. Brewing it back with source
		// 1 leaves FlaskSize 0, and BrewAll then fills the rest from the storages.
		var stocked = Play(rules, ASSIGN, 0, 1, colour);
		var fromFlask = Play(rules, BREW, 0, 1, colour, 1, (int)potion);
		var rest = BrewAll(rules, potion);

		Assert.Equal(new[] { 1, colour }, stocked[0].parameters);
		Assert.Equal(new[] { 1, colour, 1, (int)potion }, fromFlask[0].parameters);
		Assert.Equal(0, rules.Snapshot.ActivePlayerSnapshot.FlaskSize);
		Assert.Contains(rest, c => c.id == COMPLETED && c.parameters[0] == (int)potion);
		Assert.Equal(BREWED, rest[0].id);
		var player = rules.Snapshot.ActivePlayerSnapshot;
		Assert.Equal(1, player.BrewingTableFulfill);
		Assert.True(player.CompletedPotions.MoveNext());
		Assert.Equal(PotionInstance.GetScore(potion), rules.Snapshot.SimpleScores[0]);
	}

	[Fact]
	public void EndingTheTurnAsksForANewPotionThenPassesTheTurn()
	{
		var rules = Match(2, 0, new[] { 3, 5 }, Chain(), Filler(9));
		Play(rules, PICK, 0, 0, 4);
		BrewAll(rules, OnTable(rules, 3));
		// The marbles in the dispenser before the end of the turn; the leftover storage marbles
		// must return to the tracks, so the total grows by exactly leftovers.
		int marbles = Enumerable.Range(0, 2).Sum(t => rules.Snapshot.DispenserSnapshot.GetTrackSize(t));
		int leftovers = rules.Snapshot.ActivePlayerSnapshot.UnassignedIngredientsCount;

		var ask = Play(rules, END_TURN, 0);
		Assert.Equal(new[] { CHOOSE }, ask.Last().parameters);
		// The turn does not pass until a potion is chosen; after CHOOSE, player 1 is active and
		// the chosen potion sits on player 0's table.
		Assert.Equal(0, rules.Snapshot.ActivePlayer);
		Assert.Equal(marbles + leftovers, Enumerable.Range(0, 2).Sum(t => rules.Snapshot.DispenserSnapshot.GetTrackSize(t)));

		var draw = rules.Snapshot.PotionStackSnapshot.AvailablePotionDraw;
		draw.MoveNext();
		var chosen = Play(rules, CHOOSE, 0, (int)draw.Current.InstanceID);

		Assert.Equal(WAIT, chosen.Last().id);
		Assert.Contains(PICK, chosen.Last().parameters);
		Assert.Equal(1, rules.Snapshot.ActivePlayer);
		Assert.Contains(rules.Snapshot.Players[0].BrewingTable, p => p.InstanceID == draw.Current.InstanceID);
	}

	// Player 1 plays first: one marble into the flask (for Blind Love). Player 0 then fills both potions
	// (only the first for Prismatic Joy, which needs a potion left to fill) and drinks the first.
	[Theory]
	[InlineData(1, 1, new[] { 1, 1 }, new[] { IN_STORAGE, WAIT })]					// Wisdom: any marble
	[InlineData(5, 3, new[] { 1, 2, 3 }, new[] { IN_STORAGE, IN_STORAGE, IN_STORAGE, WAIT })]	// Abyssal Draft: bottoms of different colours
	[InlineData(2, 4, new[] { 1 }, new[] { IN_STORAGE, WAIT })]						// Blind Love: player 1's flask
	[InlineData(8, 6, new[] { 1, 0, 2 }, new[] { IN_STORAGE, WAIT })]					// Lavamancing: same colour, one track
	[InlineData(7, 7, new[] { 2, 1, 3 }, new[] { IN_STORAGE, WAIT })]					// Stickiness: a run of one colour
	[InlineData(3, 8, new[] { 3, 0 }, new[] { IN_STORAGE, IN_STORAGE, WAIT })]		// Magnetical: two neighbours of different colours
	[InlineData(4, 5, null, new[] { BREWED, WAIT })]								// Prismatic Joy: a flask marble as wildcard
	[InlineData(6, 2, null, new[] { ACTIVATE })]									// Sands of Time: an exhausted potion again
	public void EachPotionEffectIsResolvedByTheNextCause(int type, int effect, int[] data, int[] expected)
	{
		// Type 6 and type 4 use type 1 as the second potion, and type 1 uses type 3. The tracks
		// are Chain, three six-marble tracks, then Filler(12, 3).
		int other = type == 6 ? 1 : type == 1 ? 3 : 1;
		var rules = Match(2, 1, new[] { type, other }, Chain(), new List<int> { 0, 1, 0, 1, 2, 3 },
			new List<int> { 1, 2, 2, 2, 3, 0 }, new List<int> { 2, 3, 0, 1, 2, 3 }, Filler(12, 3));
		// Player 1 picks row 0 of track 4 and assigns one marble of colour 3, then ends the turn
		// so that player 0 plays.
		Play(rules, PICK, 1, 4, 0);
		Play(rules, ASSIGN, 1, 1, 3);
		EndTurn(rules);
		Play(rules, PICK, 0, 0, 4);
		uint drunk = OnTable(rules, type), kept = OnTable(rules, other);
		BrewAll(rules, drunk);
		if (type != 4)
			BrewAll(rules, kept);
		if (type == 6)
		{
			// For Sands of Time the kept potion is drunk and its effect resolved first, so that
			// there is a used potion to activate again.
			Play(rules, DRINK, 0, (int)kept);
			Play(rules, EFFECT, 0, 1, 1, 1);
		}
		var prismatic = type == 4 ? rules.Snapshot.ActivePlayerSnapshot.BrewingTable[0] : null;
		// For Prismatic Joy, wildcard is the first ingredient colour of table potion 0, and the
		// flask gets the next colour, (wildcard + 1) % 4.
		int wildcard = prismatic == null ? 0 : prismatic.IngredientKinds.First();
		if (type == 4)
			Play(rules, ASSIGN, 0, 1, (wildcard + 1) % 4);

		var activation = Play(rules, DRINK, 0, (int)drunk);
		// Drinking yields a single consequence (player, potion, effect), and END_TURN is refused
		// until the effect is resolved.
		Assert.Equal(new[] { 0, (int)drunk, effect }, activation.Single().parameters);
		Assert.False(rules.IsValidCause(new Cause(END_TURN, 0)));

		if (type == 4)
			data = new[] { (wildcard + 1) % 4, 15, 15, (int)kept }.Concat(Enumerable.Range(0, 4).Select(c => c == wildcard ? 1 : 0)).ToArray();
		if (type == 6)
			data = new[] { (int)kept };
		var result = Play(rules, EFFECT, new[] { 0, effect }.Concat(data).ToArray());

		Assert.Equal(expected, result.Select(c => c.id));
		if (type == 2)
			Assert.Equal(0, rules.Snapshot.Players[1].FlaskSize);
		if (type == 4)
			Assert.Equal(new[] { 1, (wildcard + 1) % 4, 1, (int)kept, wildcard }, result[0].parameters);
		if (type == 6)
			Assert.Equal(new[] { 0, (int)kept, 1 }, result.Last().parameters);
	}

	// One player, each turn one chain fills both potions: types 1,1 then 1,2 (three of a type 1), 2,2
	// (three of type 2), 3,4 then 5,6 (five types). The last token ends the match at the end of the round.
	[Fact]
	public void SkillTokensOfBothKindsEndTheMatchWithFinalScores()
	{
		// A single player with five Chain tracks picks row 4 of a different track each turn, so
		// every pick explodes a full chain.
		var rules = Match(1, 0, new[] { 1, 1 }, Chain(), Chain(), Chain(), Chain(), Chain());
		var tokens = new List<Consequence>();
		int[][] next = { new[] { 1, 2 }, new[] { 2, 2 }, new[] { 3, 4 }, new[] { 5, 6 }, new int[0] };
		Consequence[] last = null;
		for (int turn = 0; turn < 5; turn++)
		{
			Play(rules, PICK, 0, turn, 4);
			foreach (var potion in rules.Snapshot.ActivePlayerSnapshot.BrewingTable)
				tokens.AddRange(BrewAll(rules, potion.InstanceID).Where(c => c.id == TOKEN));
			last = EndTurn(rules, next[turn]);
		}

		Assert.Equal(new[] { new[] { 0, 51, 1 }, new[] { 0, 51, 2 }, new[] { 0, 52, 5 } }, tokens.Select(c => c.parameters));
		var snap = rules.Snapshot;
		var score = snap.DetailedScores[0];
		Assert.True(snap.IsGameOver);
		Assert.Equal(0, snap.SkillTokenCountdown);
		Assert.Equal(GAME_OVER, last.Last().id);
		Assert.Equal(new[] { score.finalScore }, last.Last().parameters);
		Assert.Equal(2, score.skillTokenThreeInARowCount);
		Assert.True(score.skillTokenOneOfEach);
		Assert.Equal(10, score.completedPotionsForEachScore.Length);
		// The final score is the sum of the per-potion scores plus 12, and a finished match offers
		// no further actions.
		Assert.Equal(score.completedPotionsForEachScore.Sum() + 12, score.finalScore);
		Assert.Empty(snap.ActivePlayerSnapshot.GetPossibleActionsAsCauseParamaters());
	}

	[Fact]
	public void SameSeedAndCausesGiveTheSameMatch()
	{
		// The same configuration is used for every run, with a random starting player.
		var config = new PEDRulezConfiguration { randomSeed = 12345, startingPlayer = -1, playerNum = 3, availablePotions = 0b01110111, assignTokenOnTheFly = true };
		// Logs every consequence of six turns. Each turn picks from the first non-empty track at
		// row turn % 3, so the resulting string, with the final scores appended, can be compared
		// between runs.
		string Run()
		{
			var rules = new PEDigitalRulez(config);
			var log = new List<Consequence>(rules.StartGame());
			for (int turn = 0; turn < 6; turn++)
			{
				var snap = rules.Snapshot;
				int track = Enumerable.Range(0, 5).First(t => snap.DispenserSnapshot.GetTrackSize(t) > 0);
				log.AddRange(Play(rules, PICK, snap.ActivePlayer, track, turn % 3));
				log.AddRange(EndTurn(rules));
			}
			return string.Concat(log.Select(c => c.Serialize())) + string.Join(",", rules.Snapshot.SimpleScores);
		}

		// This snapshot is taken before StartGame, so it can be compared with the helper's own
		// computation of the first player and of the initial dispenser.
		var first = new PEDigitalRulez(config).Snapshot;
		var dispenser = PotionExplosionDigital.Rules.Utils.PERulesHelper.GetInitialDispenser(config);
		Assert.Equal(Run(), Run());
		Assert.Equal(PotionExplosionDigital.Rules.Utils.PERulesHelper.GetFirstPlayer(config), first.ActivePlayer);
		for (int t = 0; t < 5; t++)
			for (int row = 0; dispenser[t].MoveNext(); row++)
				Assert.Equal(first.DispenserSnapshot.GetMarble(t, row), dispenser[t].Current);
		Assert.DoesNotContain("$1,1,", Run());
	}

	[Fact]
	public void ACauseTheRulesForbidIsRefusedAndChangesNothing()
	{
		var rules = Match(2, 0, new[] { 1, 2 }, new List<int> { 1, 2, 3, 2, 1, 0, 3 }, Filler(9));
		var before = rules.Snapshot;

		// END_TURN before any pick, and a pick by player 1 on player 0's turn, must both be
		// refused.
		var endTooSoon = Play(rules, END_TURN, 0);
		var notYourTurn = Play(rules, PICK, 1, 0, 0);

		// The INVALID consequence carries the refused cause's id and parameters.
		Assert.Equal(new[] { (int)TechId.INVALID, END_TURN, 0 }, endTooSoon.Select(c => c.id).Concat(endTooSoon[0].parameters));
		Assert.Equal((int)TechId.INVALID, notYourTurn.Single().id);
		// The same snapshot reference shows that nothing changed; track 0 still holds its 7
		// marbles.
		Assert.Same(before, rules.Snapshot);
		Assert.Equal(0, rules.Snapshot.ActivePlayer);
		Assert.Equal(7, rules.Snapshot.DispenserSnapshot.GetTrackSize(0));
	}
}
