/*
 * An editor-created asset of developer match settings whose GenerateGameInstance builds a new game
 * from the listed players. It fills a rules configuration with a fixed seed or -1, asks
 * LobbyPersistence for a new game sized to the player list, adds each player and picks its coat of
 * arms, then attaches the configuration.
 */
using System;
using com.playreal.game;
using PotionExplosionDigital.Rules;
using UnityEngine;

[CreateAssetMenu(menuName = "PotionExplosionDigital/DEVConfig")]
public class DEVGameplayeConfiguration : ScriptableObject {

	[Header("General switch")]
	public Boolean USE_DEV_CONFIG = false;
	public PlayerConfiguration[] players;
    
	[Header("Online config")]
	public Boolean REPlACE_LOCAL_WITH_AI = false;
    
	[Header("Graphic output")]
	public Boolean LIMITED_GRAPHIC_OUTPUT = false;
	[HideInInspector]
	public Int32 AVAILABLE_POTIONS = 255;

	[Header("AI Management config")]
	public Boolean AUTO_GRIND = true;

	[Header("Match random config")]
	public Boolean FORCE_MATCH_RANDOM = true;
	public Int32 FORCED_MATCH_SEED = 2081953908;

	public GameInstance GenerateGameInstance() {
		// A missing list gives null, while an empty array still creates a game with zero players.
		if(players == null) {
			return null;
		}
        
		PotionExplosionDigital.Rules.PEDRulezConfiguration rulezConfiguration = new PEDRulezConfiguration();
		if(FORCE_MATCH_RANDOM) {
			rulezConfiguration.randomSeed = FORCED_MATCH_SEED;
		} else {
			rulezConfiguration.randomSeed = -1;
		}
		
		rulezConfiguration.playerNum = players.Length;
		rulezConfiguration.availablePotions = AVAILABLE_POTIONS;
        
		GameInstance gi = LobbyPersistence.CreateNewGame(players.Length);
		int potionType = 0;
        
		foreach(PlayerConfiguration pc in players) {
			PEXPlayer p = gi.AddPlayer(0, pc.typeDescription.ToString(), (int)pc.typeDescription, -1, true);
			if(pc.typeDescription == PlayerType.Description.AI_EASY || pc.typeDescription == PlayerType.Description.AI_HARD) {
				p.CoatOfArms = CoatOfArms.robot;
			} else {
				// Only non-AI players use up coat values, so a non-AI, an AI and a non-AI player
				// get 0, robot and 1.
				p.CoatOfArms = (CoatOfArms)potionType;
				potionType++;
			}
		}
        
		gi.Configuration = rulezConfiguration;
        
		return gi;
	}

	[Serializable]
	public struct PlayerConfiguration {
		public PlayerType.Description typeDescription;
		public AIPersonalityInstance personality;
	}
}
