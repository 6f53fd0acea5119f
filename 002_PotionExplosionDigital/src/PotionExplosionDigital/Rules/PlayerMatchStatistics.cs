namespace PotionExplosionDigital.Rules
{
	/// <summary>What a player did during the match (analytics).</summary>
	public class PlayerMatchStatistics
	{
		public int skillTokenCount;
		public int collectedIngredientsCount;
		public int usedIngredientsCount;
		public int collectedPotionsCount;
		public int usedPotionsCount;
	}
}
