namespace PotionExplosionStandalone.Enums
{
	/// <summary>Pick and potion-effect ids, the same values as PotionExplosionDigital.Rules.PECause.</summary>
	public enum LogicMessageType
	{
		RegularPick = 21,
		ProfessorPick = 22,
		PotionEffectCause = 27,
		MarbleInStorageConsequence = 35,	// [colour, count]
		MarbleExplodedConsequence = 36		// [row, count, colour]
	}

	public enum PickParams { Performer = 0, Track = 1, Marble = 2 }

	public enum StorageParams { StorageIndex = 0, Count = 1 }

	public enum PotionEffectParams { Performer = 0, PotionEffect = 1 }

	/// <summary>Potion effect codes.</summary>
	public enum PotionEffectCause
	{
		AffectByWisdom = 1,
		AffectByExplosivity = 2,	// Sands of Time
		AffectByAbyss = 3,
		AffectByLove = 4,
		AffectByMetallic = 5,		// Prismatic Joy
		AffectByLavamancy = 6,
		AffectByUttermostSticky = 7,
		AffectByMagneticalAttraction = 8
	}
}
