using UnityEngine;
using PotionExplosionDigital.Rules;

/// <summary>
/// The tutorial match's set-up, which the menu calls to start the tutorial.
/// </summary>
public partial class TutorialManager : MonoBehaviour {
	public static void LoadTutorialGame()
	{
		var game = LobbyPersistence.CreateNewGame(2);
		game.IsTutorial = true;

		var player = game.AddPlayer(0, LocalizationManager.LocalizedString("TUTORIAL_NAME_HUMAN"), 2, 0, true);
		var ai = game.AddPlayer(1, LocalizationManager.LocalizedString("TUTORIAL_NAME_AI"), 10, 1, true);
		player.CoatOfArms = CoatOfArms.unicorn;
		ai.CoatOfArms = CoatOfArms.tutorial;

		PEDRulezConfiguration config;
		config = new PEDRulezConfiguration();
		config.playerNum = 2;
		config.startingPlayer = 0;
		config.assignTokenOnTheFly = true;
		config.randomSeed      = 1319178882;
		// Bit flags for six potions, 1|2|4|8|16|32 = 63.
		config.availablePotions = 1 | 2 | 4 | 8 | 16 | 32;
		config.matchPotionList = DataManager.PotionDB();
		var grid = new PEDStartingGrid(5, 16);
		grid.tracks[0].AddRange(new int[]{0,0,2,3,1,2,3,1,1,0,0,2,3,3,2,0});
		grid.tracks[1].AddRange(new int[]{2,2,3,0,1,1,3,3,0,1,1,1,0,2,3,2});
		grid.tracks[2].AddRange(new int[]{2,1,1,1,2,3,3,1,0,2,3,3,1,0,2,0});
		grid.tracks[3].AddRange(new int[]{2,3,0,1,3,3,1,0,1,1,2,0,0,2,2,3});
		grid.tracks[4].AddRange(new int[]{2,3,1,0,0,0,0,1,2,3,3,3,2,0,1,2});
		game.CustomStartingGrid = grid;
		game.CustomTables = new[]{
			new PEDStartingBrewingTable(0, new int[]{1, 3}),
			new PEDStartingBrewingTable(1, new int[]{4, 1}),
		};
		game.Configuration = config;
	}
}
