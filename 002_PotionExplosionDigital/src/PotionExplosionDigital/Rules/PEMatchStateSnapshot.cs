namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// The state of a match at one moment. It holds its own copy of the state, so it never changes
	/// afterwards, and a simulation can start from it. Enumerators are fresh on every read.
	/// </summary>
	public class PEMatchStateSnapshot
	{
		internal readonly PEDState State;
		private PEPlayerSnapshot[] players;

		internal PEMatchStateSnapshot(PEDState state)
		{
			State = state;
			players = new PEPlayerSnapshot[state.players.Length];
			for (int p = 0; p < players.Length; p++)
				players[p] = new PEPlayerSnapshot(state, p);
			DispenserSnapshot = new PEDispenserSnapshot(state.tracks);
			PotionStackSnapshot = new PEPotionStackSnapshot(state);
		}

		public int ActivePlayer { get { return State.activePlayer; } }

		public PEPlayerSnapshot ActivePlayerSnapshot { get { return players[State.activePlayer]; } }

		public PEPlayerSnapshot[] Players { get { return (PEPlayerSnapshot[])players.Clone(); } }

		/// <summary>Current score of each player.</summary>
		public int[] SimpleScores
		{
			get
			{
				int[] scores = new int[players.Length];
				for (int p = 0; p < scores.Length; p++) scores[p] = State.Score(p).finalScore;
				return scores;
			}
		}

		/// <summary>Score breakdown of each player (final once IsGameOver).</summary>
		public PlayerFinalScore[] DetailedScores
		{
			get
			{
				var scores = new PlayerFinalScore[players.Length];
				for (int p = 0; p < scores.Length; p++) scores[p] = State.Score(p);
				return scores;
			}
		}

		/// <summary>Skill tokens left in the common supply.</summary>
		public int SkillTokenCountdown { get { return State.tokenCountdown; } }

		/// <summary>Turns played since the start.</summary>
		public int TurnIndex { get { return State.turnIndex; } }

		public bool IsGameOver { get { return State.gameOver; } }

		public PEDispenserSnapshot DispenserSnapshot { get; private set; }

		public PEPotionStackSnapshot PotionStackSnapshot { get; private set; }
	}
}
