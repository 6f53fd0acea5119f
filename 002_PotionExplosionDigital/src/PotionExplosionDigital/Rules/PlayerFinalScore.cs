namespace PotionExplosionDigital.Rules
{
	/// <summary>A player's score and where it comes from.</summary>
	public class PlayerFinalScore
	{
		public int[] completedPotionsForEachScore;
		public int completedPotionsTotalScore;
		public int skillTokenThreeInARowCount;
		public bool skillTokenOneOfEach;
		public int skillTokenTotalScore;
		public int professorTokenCount;
		/// <summary>Points lost to professor help (a positive number).</summary>
		public int professorTokenTotalScoreLost;
		public int finalScore;
	}
}
