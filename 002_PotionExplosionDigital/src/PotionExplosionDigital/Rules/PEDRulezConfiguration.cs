namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// What a match is set up from. The same configuration and the same causes always give the
	/// same match.
	/// </summary>
	public struct PEDRulezConfiguration
	{
		/// <summary>Seed of every random choice of the match (-1 = not chosen yet).</summary>
		public int randomSeed;
		/// <summary>First player; -1 (or out of range) lets the seed choose.</summary>
		public int startingPlayer;
		public int playerNum;
		/// <summary>Bit (type - 1) set = that potion type is in the match.</summary>
		public int availablePotions;
		/// <summary>The recipe strings (DataManager.PotionDB()); not saved.</summary>
		public string[] matchPotionList;
		/// <summary>Skill tokens are given as soon as they are earned.</summary>
		public bool assignTokenOnTheFly;

		/// <summary>
		/// One save-file record: "R,seed,startingPlayer,playerNum,availablePotions,tokensOnTheFly". It follows the
		/// instance record, whose closing '$' the reader gives back as its first character.
		/// </summary>
		public string Serialize()
		{
			return string.Format("R,{0},{1},{2},{3},{4}", randomSeed, startingPlayer, playerNum, availablePotions, assignTokenOnTheFly ? 1 : 0);
		}
	}
}
