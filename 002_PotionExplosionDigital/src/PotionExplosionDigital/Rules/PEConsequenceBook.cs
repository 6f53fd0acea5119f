namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// The same ids as PECause, as int constants, under the names the maps and the loader use.
	/// </summary>
	public static class PEConsequenceBook
	{
		public static class IXGame
		{
			public const int WaitPlayerAction = 20;
			/// <summary>Cause [player, potion]; also the first parameter of a choose-a-potion wait.</summary>
			public const int ChoosePotion = 20;
			/// <summary>Cause [player, qty, colour]: flask to storage (the UI form adds a flask slot).</summary>
			public const int CancelConfigurationInfo = 26;
			public const int PerformAction = 27;
			public const int GameOver = 60;

			public static class PerformActionOffs
			{
				public const int actionType = 1;
			}

			public static class TargetActionType
			{
				public const int ChangeRecipe = 2;
				public const int BlindLove = 4;
				public const int ComboSkill = 5;
			}
		}

		public static class IXPlayer
		{
			/// <summary>Cause [player, qty, colour, source, potion].</summary>
			public const int ConfigurationInfo = 23;
			/// <summary>Cause [player, potion]: drink a completed potion.</summary>
			public const int TransferFromCompletedToExhausted = 24;
			public const int PotionBrewed = 40;
			public const int TransferFromBrewingToDepot = 43;
			public const int DepotRecipeUpdated = 44;
		}
	}
}
