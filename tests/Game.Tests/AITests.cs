using System.Linq;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.AI;
using PotionExplosionDigital.Rules;
using Xunit;

public class AITests
{
	const int INVALID = 1, WAIT = 20, CHOOSE = 20, EFFECT = 27, END_TURN = 30, ACTIVATE = 44, GAME_OVER = 60;

	static PEDRulezConfiguration Config(int seed)
	{
		return new PEDRulezConfiguration { randomSeed = seed, startingPlayer = -1, playerNum = 2, availablePotions = 63, assignTokenOnTheFly = true };
	}

	// As the bridge builds its AI seats: player types 4 (easy) and 5 (hard), or a code with no personality.
	static AIEngine Seat(PEDRulezConfiguration config, int aiType)
	{
		return new AIEngine(new PEDigitalRulesSimulator(config))
		{
			personality = AIPersonalityFactory.PersonalityForAICode(aiType),
			RandomSeed = config.randomSeed
		};
	}

	// Easy against hard, asked at every wait point as the bridge does, one cause played per wait: every
	// cause is valid, a potion-effect wait gets its effect, a potion choice a choose cause, and the match
	// ends with the scores.
	[Fact]
	public void EasyAgainstHardPlaysAMatchToTheEnd()
	{
		var config = Config(11);
		var rules = new PEDigitalRulez(config);
		var seats = new[] { Seat(config, 4), Seat(config, 5) };
		Assert.NotNull(seats[0].personality);
		Assert.NotNull(seats[1].personality);
		Consequence wait = rules.StartGame().Last();
		int effects = 0, causes = 0;
		while (wait.id != GAME_OVER)
		{
			Assert.True(++causes < 3000, "the match does not end");
			var plan = seats[rules.Snapshot.ActivePlayer].GetBestPlay(rules.Snapshot);
			Cause cause = plan.actions[0];
			if (wait.id == ACTIVATE)
			{
				Assert.Equal(new[] { EFFECT, wait.parameters[2] }, new[] { cause.id, cause.parameters[1] });
				effects++;
			}
			if (wait.id == WAIT && wait.parameters.SequenceEqual(new[] { CHOOSE }))
				Assert.Equal(CHOOSE, cause.id);
			Consequence[] result = rules.GenerateCauseConsequences(cause);
			Assert.NotEqual(INVALID, result[0].id);
			wait = result.Last();
		}
		Assert.True(effects > 0);
		Assert.True(rules.Snapshot.IsGameOver);
		Assert.Equal(rules.Snapshot.SimpleScores, wait.parameters);
		Assert.True(wait.parameters.Max() > 0);
	}

	// The whole plan of a seat without a personality is valid and ends its turn, and the same seed plays
	// the same turn again.
	[Fact]
	public void APlanEndsItsTurn()
	{
		var config = Config(5);
		var rules = new PEDigitalRulez(config);
		rules.StartGame();
		for (int turn = 0; turn < 6; turn++)
		{
			int player = rules.Snapshot.ActivePlayer;
			var plan = Seat(config, 6).GetBestPlay(rules.Snapshot).actions;
			Assert.Equal(plan.Select(c => c.ToString()), Seat(config, 6).GetBestPlay(rules.Snapshot).actions.Select(c => c.ToString()));
			Assert.Contains(plan, c => c.id == END_TURN);
			foreach (var cause in plan)
				Assert.NotEqual(INVALID, rules.GenerateCauseConsequences(cause)[0].id);
			Assert.NotEqual(player, rules.Snapshot.ActivePlayer);
		}
	}
}
