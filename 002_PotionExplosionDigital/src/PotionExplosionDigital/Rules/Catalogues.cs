namespace PotionExplosionDigital.Rules
{
	/// <summary>Technical consequence ids.</summary>
	public enum TechId
	{
		/// <summary>The answer to a cause the rules forbid: [causeId, causeParameters...].</summary>
		INVALID = 1,
		/// <summary>[player, potion]: a starting potion put on a brewing table.</summary>
		STARTERPOTIONSLOTFILL = 2
	}

	/// <summary>Potion types (1-8) and the effect codes (Potion_*) of their potions.</summary>
	public enum STDPotionIDs
	{
		PU = 1, BlindLove = 2, MD = 3, PrismaticJoy = 4, PJ = 4, WM = 5, PX = 6, VP = 7, LQ = 8,
		Potion_PU = 1, SandsOfTime = 2, Potion_PX = 2, Potion_WM = 3, ElixirOfBlindLove = 4,
		Potion_PJ = 5, Potion_LQ = 6, Potion_VP = 7, Potion_MD = 8
	}

	/// <summary>Why a skill token was earned.</summary>
	public enum STDEarnCondition
	{
		NumColor = 0,	// three potions of one type
		AllKinds = 1	// five potions of different types
	}

	public static class PEPotionType
	{
		public enum Description
		{
			PotionOfWisdom = 1, ElixirOfBlindLove = 2, PotionOfMagneticalAttraction = 3, PotionOfPrismaticJoy = 4,
			AbyssalDraft = 5, SandsOfTime = 6, BalmOfUttermostStickiness = 7, FilterOfLavamancing = 8
		}
	}

	public static class PEPotionEffect
	{
		public enum Desctiption
		{
			WisdomPick = 1, SandsOfTime = 2, AbyssalDraft = 3, BlindLove = 4,
			PrismaticBrew = 5, Lavamancing = 6, UttermostStickiness = 7, MagneticalAttraction = 8
		}
	}

	public static class PEIngredientType
	{
		public enum Description { Yellow = 0, Blue = 1, Black = 2, Red = 3 }
	}

	/// <summary>Older names of the cause ids (debug AI).</summary>
	public static class PEAutoPilotInput
	{
		public const int DRAW_POTION = 20;
		public const int PICK_SIMULATED_SOLO = 21;
		public const int PROFESSOR_PICK = 22;
		public const int BREW = 23;
		public const int ACTIVATE = 24;
		public const int CUP = 25;
	}

	/// <summary>Older names of the cause and consequence ids (debug AI).</summary>
	public static class PEProtoEnum
	{
		public static class PERequest
		{
			public const int BREW_REQUESTf = 23;
			public const int ACTIVATE_POTIONf = 24;
			public const int CUP_REQUESTf = 25;
			public const int POTION_EFFECTf = 27;
			public const int END_TURNf = 30;
			public const int BREW_RESULTf = 43;
			public const int USE_OBJECTIVEf = 45;
		}
	}
}
