using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using PotionExplosionDigital.Rules;
using PotionExplosionDigital.Rules.Utils;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using com.zenmerix.async; //used for abandonned/lost online game events
using PEX.Extentions; // used for information in the form of list => string


/// <summary>
/// Builds and sends the match_start and match_stop events; every method here calls Amplitude
/// directly and returns nothing.
/// </summary>
public static class PEXAmplitudeMatchSession
{
    
    
    /// <summary>
    /// The players array is indexed together with per-player arrays sized by game.PlayerNum, so it
    /// must not hold more entries than that.
    /// </summary>
    public struct GameData
	{
        public Player[] players;
        public bool isWithInvitation;
    }//end struct GameData
		
	
	public struct Player
	{
        public int localId; //0, 1, ... local player id
        public int turnPosition; //0,1, ... which place in the playing order
        public bool isAI;//must match aiType
		public int aiType; //must match isAI - for AI info, -1 if human
		public bool isOnline; // just tells if player(s) is from online or local origin
    	public string[] table; // e.g: [YELLOW, RED, FREE (if it has to be filled), FREE, FREE]
    	public PlayerScoreInfoGraphic scoreDetails; //only needed at the end of the game
		
	}//end struct Player
	
	/// <summary>
	/// Starts the Match Session, to be called as soon as the game has started
	/// </summary>
	/// <param name="game">GameInstance containing what's needed</param>
	/// <param name="info">Additional, non-ultra-important data appended to the function</param>
    public static void Start (GameInstance game, GameData info) {
        
        //open dictionnary that contains the parameters
        IDictionary<string, object> extent = new Dictionary<string, object>();
        //compute online context
        bool isOnlineGame = PlayRealManager.Instance.Persistence.CurrentGameDetails != null
			&& PlayRealManager.Instance.Persistence.GameType == GameType.MULTIPLAYER;
        // The game counts as online only when the game type is multiplayer and game details are
        // present, because the session id below dereferences those details.
        if (isOnlineGame) { 
            extent.Add(PEXAmplitude.Attributes.Match.MATCH_SESSION_ID,PlayRealManager.Instance.Persistence.CurrentGameDetails.game_id.ToString());
        } else {
            //let's make it easier, in case they are used to ask about 'distinct count'
            //offline
            extent.Add(PEXAmplitude.Attributes.Match.MATCH_SESSION_ID, "offline_game");
        }//end offline
        
        //adding some specific way of collecing data
        int HumanCout = game.PlayerNum;
        // The human count starts at the total player count and is decreased once for each AI; for
        // example, 3 players with 1 AI gives 2 humans and 1 AI.
        int IACount = 0;
        //array is agnostic towards local player indexes
        int[] localStringAI = new int[HumanCout];
        for (int i=0; i<info.players.Length; i++) {
            if (info.players[i].isAI) {
                localStringAI[i]=info.players[i].aiType;
                HumanCout--;
                IACount++;
            } else {
                localStringAI[i]=-1;
            }
        }//end for
    	extent.Add(PEXAmplitude.Attributes.Match.PLAYER_COUNT_HUMAN, HumanCout);
    	extent.Add(PEXAmplitude.Attributes.Match.PLAYER_COUNT_AI, IACount);
    	extent.Add(PEXAmplitude.Attributes.Match.IS_ONLINE,isOnlineGame);
    	// Online games split by whether they came from an invitation, and offline games split by
    	// human count, so exactly one human means single player.
    	string ModeString = ((PEXAmplitude.Parameters.Match.MODE) 
                              (isOnlineGame?
                               (info.isWithInvitation? 
                                PEXAmplitude.Parameters.Match.MODE.online_invitation:
                                PEXAmplitude.Parameters.Match.MODE.online_open)
                              :(HumanCout==1?
                                PEXAmplitude.Parameters.Match.MODE.offline_singleplayer:
                                PEXAmplitude.Parameters.Match.MODE.offline_passAndPlay
                               )
                              )
        ).ToString();
    	extent.Add(PEXAmplitude.Attributes.Match.MODE, ModeString);
    	// The skill token pool is two more than the player count, for example 4 for a 2-player
    	// match.
    	extent.Add(PEXAmplitude.Attributes.Match.SKILLTOKENS_POOL, game.PlayerNum+2);
		// The order matches potion byte ids 1 to 8, so names[i-1] is the potion with id i.
		string[] names={"PotionOfWisdom", 
                        "ElixirOfBlindLove", 
                        "PotionOfMagneticaAttraction",
                        "PotionOfPrismaticJoy",
                        "AbyssalDraft",
                        "SandsOfTime",
            			"BalmOfUttermostStickness",
            			"FilterOfLavamancing"};
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		for (int i=1; i<=8; i++) {
			if (PEPotionByteId.IsUsed(game.Configuration.availablePotions,i)) { 
				if (result.Length>0) result.Append(",");
				result.Append(names[i-1]);
			}
		}
    	
    	extent.Add(PEXAmplitude.Attributes.Match.POTIONS_POOL, result.ToString());
    	// Pass-and-play players start with different potions, so no single starting hand or seat
    	// is reported for it.
    	if (HumanCout==1 || isOnlineGame) {
    	    //PassAndPlay: players start with different potions - hence no difficult data to provide to amplitude
					Player player = Array.Find(info.players,p => !p.isAI && !p.isOnline);
    		    //we suppose we always are the first player, since the players is hardcoded
    			extent.Add(PEXAmplitude.Attributes.Match.POTIONS_START, player.table);
    			// This uses the first local non-AI player; if none exists, Array.Find returns a
    			// default Player and the table is null.
    			extent.Add(PEXAmplitude.Attributes.Match.PLAYER_ORDER, player.turnPosition);
    	} else {
    			extent.Add(PEXAmplitude.Attributes.Match.POTIONS_START, "not_applicable");
    			extent.Add(PEXAmplitude.Attributes.Match.PLAYER_ORDER, "not_applicable");
    	}
		extent.Add(PEXAmplitude.Attributes.Match.PLAYER_AI_DIFFICULTY, localStringAI.CommaSeparatedPrint());
		if (isOnlineGame) {
    	    // The time limit is taken from the configured limits by index, so that index must fall
    	    // inside the TimeLimits array.
    	    extent.Add(PEXAmplitude.Attributes.Match.TIMER_DURATION, DataManager.GameConfiguration.TimeLimits[game.PlayRealAdditionalConfigs.timeLimitIndex]);
    	}
    	
    	//sending the event
    	Amplitude.Instance.logEvent(PEXAmplitude.Events.MATCH_START, extent);
    }
	
	/// <summary>
	/// Ends the Match Session, to be called as soon as the game is over
	/// </summary>
	/// <param name="game">GameInstance containing what's needed</param>
	/// <param name="info">Additional, non-ultra-important data appended to the function</param>
	/// <param name="endReason">Adds an enum to specify what happens, when it's path is determined by player action (such as due to an online game being completed), updated by the caller if necessary</param>
    public static void End (GameInstance game, GameData info, PotionExplosionDigital.Rules.PEMatchStateSnapshot endGameSnap,  PEXAmplitude.Parameters.Match.END_REASON endReason = PEXAmplitude.Parameters.Match.END_REASON.game_over)
	{
        IDictionary<string, object> extent = new Dictionary<string, object>();
        //computing online context
        StatusReport isOnlineReport = PlayRealManager.Instance.Persistence.CurrentGameDetails as StatusReport; //null when no status report is available
        // Unlike Start, this does not require game details to be present, but the session id
        // further down still reads them.
        bool isOnlineGame = PlayRealManager.Instance.Persistence.GameType == GameType.MULTIPLAYER;
        bool hasOnlineReport = isOnlineReport != null;

        PotionExplosionDigital.Rules.PlayerFinalScore[] scores = endGameSnap.DetailedScores;
        
        int HumanCout = game.PlayerNum;
        int IACount = 0;
        int[] localStringAI = new int[HumanCout];
        int GlobalTokenCount = 0;
        int GlobalCollectedIngredients = 0;
        int GlobalUsedIngredients = 0;
        int GlobalCollectedPotions = 0;
        int GlobalUsedPotions = 0;
        int MyScore = 0;
        int[] finalScores = new int[HumanCout];

        // fill out AI info
        for (int i=0; i<info.players.Length; i++) {
            //finding out scores for the other outcome reasons
            finalScores[info.players[i].turnPosition]=scores[info.players[i].localId].finalScore;
            if (info.players[i].isAI) {
                localStringAI[i]=info.players[i].aiType;
                HumanCout--;
                IACount++;
            } else {
                //dirty, but these bool dupplicates help understand the tests
                bool IWasTimed = PlayRealManager.Instance.Persistence.ConnectedPlayer != null && PlayRealManager.Instance.Persistence.ConnectedPlayer.id == info.players[i].localId+1;
                if (isOnlineGame) { 
                    // Humans who timed out or forfeited are dropped from the human count, so it
                    // reflects only the players who finished.
                    if ((hasOnlineReport && (isOnlineReport.timed_out_players.Contains(info.players[i].localId + 1) ||
                         isOnlineReport.forfeiters.Contains(info.players[i].localId + 1))) ||
                        (IWasTimed && endReason == PEXAmplitude.Parameters.Match.END_REASON.online_timeover)){    
                        //else did not complete
                        HumanCout--;
                    }
                }
                PotionExplosionDigital.Rules.PlayerMatchStatistics stats = endGameSnap.Players[info.players[i].localId].Statistics;
                localStringAI[i]=-1;
                // Offline, every human's statistics are added up and MyScore ends up as the last
                // human's score; online, only the connected player's own data is used.
                if (!isOnlineGame || (isOnlineGame && IWasTimed)) { 
                    MyScore = finalScores[info.players[i].turnPosition];
                    
                    GlobalTokenCount += stats.skillTokenCount;
                    GlobalCollectedIngredients += stats.collectedIngredientsCount;
                    GlobalUsedIngredients += stats.usedIngredientsCount;
                    GlobalCollectedPotions += stats.collectedPotionsCount;
                    GlobalUsedPotions += stats.usedPotionsCount;
                }
            }//end else info.players[i].aiType
        }//end for

    	string ModeString = ((PEXAmplitude.Parameters.Match.MODE) 
                              (isOnlineGame? 
                               (hasOnlineReport && isOnlineReport.invitation!=null? 
                                PEXAmplitude.Parameters.Match.MODE.online_invitation:
                                PEXAmplitude.Parameters.Match.MODE.online_open)
                              :(HumanCout==1? 
                                PEXAmplitude.Parameters.Match.MODE.offline_singleplayer:
                                PEXAmplitude.Parameters.Match.MODE.offline_passAndPlay
                               )
                              )
        ).ToString();
    	
    	//We don't count the end of a *simple* online game as an endings in itself because of the followup screens- consider them as a unique postgame event
        if (isOnlineGame && PlayRealManager.Instance.Persistence.CurrentGameDetails != null) {
            extent.Add(PEXAmplitude.Attributes.Match.MATCH_SESSION_ID,PlayRealManager.Instance.Persistence.CurrentGameDetails.game_id.ToString());
        } else {
            //let's make it easier, in case they are used to ask about 'distinct count'
            //offline
            extent.Add(PEXAmplitude.Attributes.Match.MATCH_SESSION_ID, "offline_game");
        }//end offline
    	extent.Add(PEXAmplitude.Attributes.Match.PLAYER_COUNT_HUMAN, HumanCout);
    	// The end reason is added as an enum value, leaving it to the SDK to turn it into a
    	// string.
    	extent.Add(PEXAmplitude.Attributes.Match.END_REASON, endReason);
    	
    	extent.Add(PEXAmplitude.Attributes.Match.MODE, ModeString); //string
    	if (HumanCout==1 || isOnlineGame) {
    		extent.Add(PEXAmplitude.Attributes.Match.PLAYER_SCORE, MyScore); //float
    	} else {
    		//offline passandplay game
    		extent.Add(PEXAmplitude.Attributes.Match.PLAYER_SCORE, -1); //blank = -1
    	}
    	// This sends an int array ordered by turn position.
    	extent.Add(PEXAmplitude.Attributes.Match.PLAYER_SCORE_ALL, finalScores);
		extent.Add(PEXAmplitude.Attributes.Match.SKILLTOKENS_ACQUIRED, GlobalTokenCount);
    	extent.Add(PEXAmplitude.Attributes.Match.GAME_TURN, endGameSnap.TurnIndex); //float
    	extent.Add(PEXAmplitude.Attributes.Match.INGREDIENTS_COLLECTED, GlobalCollectedIngredients); //float
    	extent.Add(PEXAmplitude.Attributes.Match.INGREDIENTS_SPENT, GlobalUsedIngredients); //float
    	extent.Add(PEXAmplitude.Attributes.Match.POTIONS_USED, GlobalUsedPotions); //float
    	extent.Add(PEXAmplitude.Attributes.Match.POTIONS_COLLECTED, GlobalCollectedPotions); //float
		extent.Add(PEXAmplitude.Attributes.Match.PLAYER_AI_DIFFICULTY, localStringAI.CommaSeparatedPrint());
	
		//sending the event
		Amplitude.Instance.logEvent(PEXAmplitude.Events.MATCH_STOP, extent);
    }//end static void End (GameInstance game, GameData info)
	
	/// <summary>
	/// Deletes the PotionExplosion offline game.
	/// </summary>
	/// <param name="game">Game to delete</param>
	public static void DeleteOffline(GameInstance game)
	{
        IDictionary<string, object> extent = new Dictionary<string, object>();
        PEXGameLoader loader = new PEXGameLoader();
        PEXGameDetails gameDetails = loader.GameDetails(game);
        
        // firstPlayer is computed but never used below.
        int firstPlayer = PERulesHelper.GetFirstPlayer(game.Configuration);
        int HumanCout = game.PlayerNum;
        
        int IACount = 0;
        int[] localStringAI = new int[HumanCout];
        int MyScore = 0;
        int[] finalScores = gameDetails.scores;
        for (int i=0; i<game.GamePlayers.Length; i++) {
            PEXPlayer player = game.GamePlayers[i];
            //AI player types
            if (player.Type >= 4 && player.Type <= 5) {
                localStringAI[i]=player.Type;
                HumanCout--;
                IACount++;
            } else {
                // For a single-player game this is the one human's score; with several humans, the
                // last human's score wins but is then replaced by -1.
                MyScore = gameDetails.scores[i];
                localStringAI[i]=-1;
            }
        }//end for
    	
    	string ModeString = ((PEXAmplitude.Parameters.Match.MODE)
                              (HumanCout==1?
                               PEXAmplitude.Parameters.Match.MODE.offline_singleplayer:
                               PEXAmplitude.Parameters.Match.MODE.offline_passAndPlay
                              )
        ).ToString();
    	
        //offline
        extent.Add(PEXAmplitude.Attributes.Match.MATCH_SESSION_ID, "offline_game");
    	extent.Add(PEXAmplitude.Attributes.Match.PLAYER_COUNT_HUMAN, HumanCout);
    	extent.Add(PEXAmplitude.Attributes.Match.END_REASON, PEXAmplitude.Parameters.Match.END_REASON.offline_delete);
    	
    	extent.Add(PEXAmplitude.Attributes.Match.MODE, ModeString); //string
    	if (HumanCout==1) {
    		extent.Add(PEXAmplitude.Attributes.Match.PLAYER_SCORE, MyScore); //float
    	} else {
    		//offline passandplay game
    		extent.Add(PEXAmplitude.Attributes.Match.PLAYER_SCORE, -1); //blank = -1
    	}
    	extent.Add(PEXAmplitude.Attributes.Match.PLAYER_SCORE_ALL, finalScores);
    	extent.Add(PEXAmplitude.Attributes.Match.PLAYER_AI_DIFFICULTY, localStringAI.CommaSeparatedPrint());
	
		//sending the event
		Amplitude.Instance.logEvent(PEXAmplitude.Events.MATCH_STOP, extent);
	}//end static void DeleteOffline(GameInstance game)

	/// <summary>
	/// Forfeits an online PotionExplosion game.
	/// </summary>
	/// <param name="game">abandoned game</param>
	/// <param name="report">report information about the game</param>
	public static void ForfeitOnline(GameInstance game, StatusReport report)
	{
        IDictionary<string, object> extent = new Dictionary<string, object>();
		// Counts the humans still in the game, which is all players minus those who left and those
		// who timed out.
		int HumanCout = report.players.Count - report.left_players.Count - report.timed_out_players.Count;
		
		string ModeString = ((PEXAmplitude.Parameters.Match.MODE) (report.invitation!=null? PEXAmplitude.Parameters.Match.MODE.online_invitation: PEXAmplitude.Parameters.Match.MODE.online_open)).ToString();
		
		//forfeiting online game

		extent.Add(PEXAmplitude.Attributes.Match.MATCH_SESSION_ID,report.game_id.ToString());
		extent.Add(PEXAmplitude.Attributes.Match.END_REASON, PEXAmplitude.Parameters.Match.END_REASON.online_forfeit);
		extent.Add(PEXAmplitude.Attributes.Match.MODE, ModeString); //string
		extent.Add(PEXAmplitude.Attributes.Match.PLAYER_COUNT_HUMAN, HumanCout);
		//sending the event
		Amplitude.Instance.logEvent(PEXAmplitude.Events.MATCH_STOP, extent);
	}//end static void ForfeitOnline(GameInstance game, StatusReport report)	
	

}//end class PEXAmplitudeMatchSession
