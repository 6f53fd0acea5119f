namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// The ids of the causes a player sends and of the consequences the rules answer, grouped by
	/// role. One id has one value under every name it goes by (PEConsequenceBook,
	/// PotionExplosionStandalone.Enums, the graphic event ids it mirrors).
	/// </summary>
	public static class PECause
	{
		public enum GameId
		{
			PlayerTurnStart = 10,
			PurgePotionDraw = 12,		// consequence: the dispenser changed
			ResumeGame = 13,
			WaitInteractionTurn = 20,	// consequence: the causes allowed next; [20] alone = choose a potion
			PickPotion = 21,			// cause [player, track, row]: regular pick
			PickReplace = 22,			// cause [player, track, row]: professor help
			ActivateFantasyPotion = 27,	// cause [player, effect, data...]
			EndTurn = 30,				// cause [player]
			WindowShopping = 35,		// = MarbleInStorage
			PurgeQuantity = 36,			// = MarbleExploded
			RegisterScore = 45,			// consequence [points, player] for points not from potions
			GiveSkillToken = 50,		// consequence [player, reason, potionType]
			GameOver = 60				// consequence [final score of each player]
		}

		public enum InteractionId
		{
			BrewPotion = 40,			// consequence [qty, colour, source, potion, (replacedColour)]
			AssignIngredient = 25,		// cause [player, qty, colour]: storage to flask
			ChangeIngredientsFirstPick = 31,
			ChangeIngredientsSecondPick = 32,
			ChangeIngredientsBlindly = 33,
			ActivatePotion = 44			// consequence [player, potion, effect]: waits for the effect cause
		}

		public enum DecisionId
		{
			ExchangeUnsealed = 41,		// consequence [qty, colour]: storage to flask
			ChangeIngredient = 42,		// consequence [qty, colour]: flask to storage
			IngredientBrewed = 43		// consequence [potion]: potion completed
		}

		public enum ConsequenceId
		{
			EarnReward = 51,			// skill token for three potions of one type
			ExpireReward = 52			// skill token for five different types
		}

		/// <summary>Every id by name, for printing and for inspector fields.</summary>
		public enum Desctiption
		{
			INVALID = 1,
			STARTERPOTIONSLOTFILL = 2,
			PlayerTurnStart = 10,
			PurgePotionDraw = 12,
			ResumeGame = 13,
			WaitInteractionTurn = 20,
			PickPotion = 21,
			PickReplace = 22,
			BrewIngredients = 23,
			DrinkPotion = 24,
			AssignIngredient = 25,
			RestoreIngredient = 26,
			ActivateFantasyPotion = 27,
			EndTurn = 30,
			ChangeIngredientsFirstPick = 31,
			ChangeIngredientsSecondPick = 32,
			ChangeIngredientsBlindly = 33,
			MarbleInStorage = 35,
			MarbleExploded = 36,
			BrewPotion = 40,
			ExchangeUnsealed = 41,
			ChangeIngredient = 42,
			IngredientBrewed = 43,
			ActivatePotion = 44,
			RegisterScore = 45,
			GiveSkillToken = 50,
			EarnReward = 51,
			ExpireReward = 52,
			GameOver = 60
		}
	}
}
