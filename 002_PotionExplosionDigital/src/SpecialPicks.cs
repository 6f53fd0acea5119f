/*
 * Special pick kinds: None is 0, the eight potions take 1 to 8, and Professor is 99.
 */
using LSA.Logic.GenericInfrastructure;

using PotionExplosionDigital.Rules;

public enum SpecialPicks {
	None,
	Professor = 99,
	PotionOfWisdom = 1,
	ElixirOfBlindLove = 2,
	PotionOfMagneticalAttraction = 3,
	PotionOfPrismaticJoy = 4,
	AbyssalDraft = 5,
	SandsOfTime = 6,
	BalmOfUttermostStickiness = 7,
	FilterOfLavamancing = 8,
}
