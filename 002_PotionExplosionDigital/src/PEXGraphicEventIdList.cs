/*
 * Integer identifiers for graphic events, grouped by tens: setup snapshots in the 10s, waits and
 * turn changes in the 20s, ingredient moves in the 30s, potions in the 40s, tokens at 50 and game
 * over at 60. A nested group of direct events starts at 100. Each group has a Description enum
 * whose numbers equal its constants, so an id can be cast to get a readable name.
 */
using LSA.Logic.GenericInfrastructure;

public struct PEXGraphicEventIdList {
	public const int None = 0;
	public const int GenericFeedback = 1;

	public const int FirstPlayerSelected = 10;
	public const int PlayerBrewingTableSnapshot = 11;
	public const int DispenserSnapshot = 12;
	public const int PlayerDepotSnapshot = 13;

	public const int WaitPlayerInteraction = 20;
	public const int NextPlayerSelected = 21;
	public const int WaitPlayerPotionChoice = 22;

	public const int DispenserPick = 30;
	public const int StockingIngredient = 31;
	public const int RestoreIngredient = 32;
	public const int StoleIngredient = 33;

	public const int BrewingPotion = 40;
	/// <summary>
	/// No ids are assigned to 41 or 42, so PotionCompleted follows BrewingPotion at 43.
	/// </summary>
	public const int PotionCompleted = 43;
	public const int ActivatePotion = 44;

	public const int TokenEarned = 50;

	public const int GameOver = 60;


	public enum Description {
		None = 0,
		GenericFeedback = 1,

		FirstPlayerSelected = 10,
		PlayerBrewingTableSnapshot = 11,
		DispenserSnapshot = 12,
		PlayerDepotSnapshot = 13,

		WaitPlayerInteraction = 20,
		NextPlayerSelected = 21,
		WaitPlayerPotionChoice = 22,

		DispenserPick = 30,
		StockingIngredient = 31,
		RestoreIngredient = 32,
		StoleIngredient = 33,

		BrewingPotion = 40,
		PotionCompleted = 43,
		ActivatePotion = 44,

		TokenEarned = 50,

		GameOver = 60
	}

	/// <summary>
	/// Direct ids start at 100, above every outer constant, so the two ranges cannot collide.
	/// Debug_Flask sits apart at 1001.
	/// </summary>
	public struct DirectEvent {
		public const int Direct = 100;
		public const int PlayerClock = 101;
		public const int PlayersInfos = 102;
		public const int PlayersDetailedInfos = 103;
		public const int PlayersProfileSnapshot = 104;
		public const int PlayersPresenceSnapshot = 105;
		public const int TokenAssignementSnaphot = 106;
		public const int RecipesLibrarySnapshot = 107;
		public const int AutofillStateUpdate = 108;

		public const int Debug_Flask= 1001;

		/// <summary>
		/// These names carry a Direct_ prefix and some differ from the constants, such as
		/// Direct_AutofillState for 108, so match them by number rather than by name.
		/// </summary>
		public enum Description {
			Direct = 100,
			Direct_PlayerClock = 101,
			Direct_PlayersInfos = 102,
			Direct_PlayersDetailedInfoss = 103,
			Direct_PlayersProfileSnapshot = 104,
			Direct_PlayersPresenceSnapshot = 105,
			Direct_TokenAssignementSnaphot = 106,
			Direct_RecipesLibrarySnapshot = 107,
			Direct_AutofillState = 108,

			Direct_Debug_Flask = 1001
		}
	}
}
