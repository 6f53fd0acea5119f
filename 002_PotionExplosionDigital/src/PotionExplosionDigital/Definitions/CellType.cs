namespace PotionExplosionDigital.Definitions
{
	/// <summary>
	/// The kind of a described cell: an array of causes that starts with POTION_EFFECT describes the effect of
	/// a potion being resolved (its next value is the effect code), as the effect cause does.
	/// </summary>
	public enum CellType
	{
		POTION_EFFECT = 27
	}
}
