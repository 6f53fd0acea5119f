namespace PotionExplosionDigital.Rules
{
	/// <summary>The potion types a player starts with on the brewing table in a prepared match.</summary>
	public class PEDStartingBrewingTable
	{
		public int player;
		public int[] potionTypes;

		public PEDStartingBrewingTable(int player, int[] potionTypes)
		{
			this.player = player;
			this.potionTypes = potionTypes;
		}
	}
}
