namespace PE.Component.Data
{
	/// <summary>
	/// Older names of the effect codes (debug AI): they go where a potion-effect cause holds its
	/// effect, so they take the values of PEPotionEffect.
	/// </summary>
	public static class PEPotion
	{
		public const int WISDOM = (int)PotionExplosionDigital.Rules.PEPotionEffect.Desctiption.WisdomPick;
		public const int SANDS = (int)PotionExplosionDigital.Rules.PEPotionEffect.Desctiption.SandsOfTime;
	}
}
