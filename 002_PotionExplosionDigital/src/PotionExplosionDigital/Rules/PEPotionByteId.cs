namespace PotionExplosionDigital.Rules
{
	/// <summary>Reads the potion-type mask of a configuration.</summary>
	public static class PEPotionByteId
	{
		public static bool IsUsed(int availablePotions, int potionType)
		{
			return potionType >= 1 && potionType <= 8 && ((availablePotions >> (potionType - 1)) & 1) != 0;
		}
	}
}
