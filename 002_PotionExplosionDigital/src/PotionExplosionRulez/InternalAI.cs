namespace PotionExplosionRulez
{
	/// <summary>
	/// AI codes that have a personality: they equal the player types that reach
	/// AIPersonalityFactory (4 easy, 5 hard, 10 tutorial).
	/// </summary>
	public enum InternalAI
	{
		THEDIRTYPLACE = 4,
		THEUNDERBELLY = 5,
		TheNightmareRoom01 = 10
	}
}
