using UnityEngine;
using System.Collections.Generic;

using com.zenmerix.@async;

using System;
using com.zenmerix;
using UnityEngine.UI;
using PEX;
using PEX.Extentions;
using UnityEngine.SceneManagement;
using PotionExplosionDigital.Rules;
using PotionExplosionDigital.Nordadex.PlayReal;
using RentaBex.Common.Plugin.Utils.Extensions;
using RentaBex.PlayReal.Plugin.Data.Avatars;
using RentaBex.PlayReal.Plugin.Domain;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Manager;
using EvriNo.Utils;

public class PEXLobbyFSM : MonoBehaviour {

	#region classes
	[System.Serializable]
	public class UI {

		public RectTransform openGamesScrollViewContent;
		public RectTransform inProgressGamesScrollViewContent;
		public RectTransform savedGameSlotRef;

		public Toggle localGameSwitch;

		public List<SavedGameSlotGraphic> openGames;
		public List<SavedGameSlotGraphic> inProgressGames;

		[Header("Popups")]
		public PopupWaitOtherPlayers popupWaitingOnlineGame;
		public GenericPopup popupConfigureNewGame;
		public GenericPopup popupError;
        public PopupPlayersLobby playersLobbyPopup;

        //fringe
        [Header("DEV")]
        public DEV dev;
        [System.Serializable]
        public class DEV {
            public Text loggedUserDescription;
            public Image loggedUserAvatar;            
        }
    }
	#endregion



	// ################################################ 
	#region PUBLIC VARIABLES

	// ------------------------------------------------ 
	// bundled UI elements
	[Header("UI")]
	public UI ui;
	#endregion



	// ################################################ 
	#region FRINGE
	[Header ("DEV variables")]
	[Range (2, 4)]
	public int dev_onlineGamePlayerNum = 2;
	[Range (0, 7)]
	[Tooltip ("0. 30 minutes\n1. 1 hour\n2. 2 hours\n3. 1 day\n4. 3 days\n5. 1 week\n6. 2 weeks\n7. 4 weeks")]
	public int dev_onlineGameDurationIndex = 1;
	#endregion



	// ################################################ 
	#region INTERNAL VARIABLES
	private PEXLobbyNetworkLogic lobbyLogic;
	private PEXLobbyPlayersNetworkLogic playersLogic;
	#endregion



	// ################################################ 
	#region MonoBehaviour

	// Use this for initialization
	void Start () {
		Init ();
	}

	public static bool IsDestroyed = false;

    #endregion



    // ################################################ 
    #region initialization
    void Init () {
        // The flag is static, so it outlives the scene. It is reset here so that a reloaded lobby
        // accepts refreshes again.
        IsDestroyed = false;
		// ++++++++++++++++++++++++++++++++++++++++++++++++
		// check logged in and retrieve
		Player loggedUser = PlayRealManager.Instance.Persistence.ConnectedPlayer;
		ui.dev.loggedUserDescription.text = loggedUser.name;

		// check if user has admin or dev rights
		foreach(com.zenmerix.AccessRights.Right right in loggedUser.rights.rights){
		}


		// ++++++++++++++++++++++++++++++++++++++++++++++++
		// this initializes logic for lobby and DoW networking
		lobbyLogic = new PEXLobbyNetworkLogic (PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence);
		lobbyLogic.LogEnabled = PlayRealManager.Instance.LogLogicEnabled;
		lobbyLogic.LobbyEnteredEvent += LobbyLogic_LobbyEntered;
		lobbyLogic.LobbyExitedEvent += LobbyLogic_LobbyExited;
		lobbyLogic.LobbyOpenGameListEvent += LobbyGameLogic_LobbyOpenGameListEvent;
		lobbyLogic.LobbyResumeGameListEvent += LobbyGameLogic_LobbyResumeGameListEvent;
		lobbyLogic.LobbyNewPlayerEvent += LobbyGameLogic_LobbyNewPlayerEvent;
		lobbyLogic.LobbyJoinDeniedEvent += LobbyGameLogic_LobbyJoinDeniedEvent;
		// All of these handlers must be removed again in Deregister, one for one.
		lobbyLogic.StartGameRequest += StartGame;

        // this does login, fetches open games and resume games info
        lobbyLogic.Init ();

        // just once per session, looks for purchased items (like cards packs) adds them to player's inventory
        lobbyLogic.WhatsNewPussycat();
	}

	private void LobbyLogic_LobbyEntered () {
		// ++++++++++++++++++++++++++++++++++++++++++++++++
		// here initializes the player network logic
		// and update main lobby Buddy List popup accordingly

		// add player logic
		if(playersLogic == null){
			playersLogic = new PEXLobbyPlayersNetworkLogic (PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence);
			playersLogic.Init ();
			// register for callbacks
			playersLogic.BuddyStateChanged += delegate(Player buddy){
				// reload from scratch the online players and buddy list
				loadOnlinePlayersListToLobby();
			};
			ui.playersLobbyPopup.onlinePlayersGraphic.AddBuddyRequest += delegate(int buddyDoWId) {
				playersLogic.AddBuddy (buddyDoWId);
			};
		}
	}

	private void LobbyLogic_LobbyExited () {
	}

	#endregion



	// ################################################ 
	#region Open and Resume Games
	void LobbyGameLogic_LobbyOpenGameListEvent(GameList gameList){
		// ++++++++++++++++++++++++++++++++++++++++++++++++
		// updates the open games in the lobby

		// build a list of IGameDetails
		List<IGameDetails> gameDetailList = gameList.games.ConvertAll<IGameDetails>(
            delegate(GameDetails sr) {
			return sr;
		});

		// update the UI
		RefreshGameList (gameDetailList, ui.openGames, ui.openGamesScrollViewContent);
	}

	void LobbyGameLogic_LobbyResumeGameListEvent(List<StatusReport> statusReports){
		// ++++++++++++++++++++++++++++++++++++++++++++++++
		// updates saved games - those ongoing games waiting for our turn

		// store all status reports,
		// will replace saved game with same game ID, no dupes
		LobbyPersistence.UpdateOngoingGameList (statusReports);
		// Slot indices follow the order of the persisted list, which the update above has just
		// merged.
		RefreshOngoingGameList ();
	}

	void RefreshOngoingGameList () {
		// List events can still arrive after this lobby has handed off to gameplay. This flag
		// stops those late events from touching destroyed UI objects.
		if (IsDestroyed) return;
		// ++++++++++++++++++++++++++++++++++++++++++++++++
		// UI update saved games
		ui.inProgressGames.ForEach((SavedGameSlotGraphic gi) => { gi.Refreshed = false; });

		// for each ongoing game, refresh its slot
		for(int i = 0; i < LobbyPersistence.OngoingGamesCount; i++){
			RefreshOngoingGameSlot (i);
		}

		// hides gameItems not refreshed
		List<SavedGameSlotGraphic> itemsToDisable = ui.inProgressGames.FindAll ((SavedGameSlotGraphic gi) => { return gi.Refreshed == false; });
		itemsToDisable.ForEach ((SavedGameSlotGraphic gi) => {
			gi.gameObject.SetActive (false);
		});
		// destroy leftover that are too many
		while (itemsToDisable.Count > 5) {
			// The hidden slots beyond five are destroyed from the end of the list, so at most five
			// spare slots stay pooled for reuse. With eight unused slots, three are destroyed and
			// five kept hidden.
			SavedGameSlotGraphic extra = itemsToDisable.GetAndRemoveLast();
			ui.inProgressGames.Remove(extra);
			Destroy (extra.gameObject);
		}

	}

	void RefreshGameList (List<IGameDetails> listGameDetails, List<SavedGameSlotGraphic> gameItems, RectTransform contentRoot) {
		if (IsDestroyed) return;
		// ++++++++++++++++++++++++++++++++++++++++++++++++
		// update the UI according to the input game list

		gameItems.ForEach((SavedGameSlotGraphic gi) => { gi.Refreshed = false; });

		foreach (IGameDetails gd in listGameDetails) {
			RefreshGameItem (gd, gameItems, contentRoot);
		}
		
		// hides gameItems not refreshed
		List<SavedGameSlotGraphic> itemsToDisable = gameItems.FindAll ((SavedGameSlotGraphic gi) => { return gi.Refreshed == false; });
		itemsToDisable.ForEach ((SavedGameSlotGraphic gi) => {
			gi.gameObject.SetActive (false);
		});
	}

	void RefreshOngoingGameSlot (int slotIndex) {
		StatusReport game = LobbyPersistence.GetOngoingGame(slotIndex);

		// check game status, this is a SUPER optional sanity check
        // hide game if it's gone/finished
        if (game.status != GameStatus.started) {
            return;
		}

		// search for a decent slot
		SavedGameSlotGraphic newGameItem = ui.inProgressGames.Find((SavedGameSlotGraphic g) => { return g.GameDetails.game_id == game.game_id; });
		if (newGameItem == null) { // no matching ID, we may create a new game item in the UI
			newGameItem = ui.inProgressGames.Find((SavedGameSlotGraphic g) => { return g.gameObject.activeSelf == false; });
		}

		if (newGameItem == null) { // no available slot, we don't have slots anymore so create a new one
			newGameItem = createSavedGameSlot(slotIndex, ui.inProgressGamesScrollViewContent);
			ui.inProgressGames.Add (newGameItem);
			newGameItem.ContinueGameRequest += JoinGameAtSlot;
		}

		// now update save game item (new one or recycled/refreshed)
        newGameItem.gameObject.SetActive(true);
        newGameItem.Refreshed = true;
        newGameItem.SavedGameName = game.configuration.name;
        newGameItem.GameDetails = game;
        // hide cross for ongoing games
        newGameItem.deleteGameButton.gameObject.SetActive(false);

        // info on resumable Games
        // Status of game: “created”, “started”, “finished”, or “deleted”...
        if (game.status == GameStatus.started) {
            // player details
            Player p_turn = game.players.Find(p => { return p.id == game.next_player_ids.First(); });
            // Each label is built by type: bots get the "BOT - " prefix, active players show their
            // name and id, and inactive players get the "inactive - " prefix.
            newGameItem.Players = game.players.ConvertAll<string>(p => { return p.is_bot ? "BOT - " + p.name : (p.is_active ? p.name + " [" + p.id + "]" : "inactive - " + p.name); }).ToArray();

			// whose turn is it?
			Player currentPlayer = game.players.Find(p => { return p.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id; });
			if (game.forfeiters.Contains(currentPlayer.id)) {
				newGameItem.Status = "You've FORFEITED the game";
                // uninvited from this game
                newGameItem.gameObject.SetActive(false);
            } else if (p_turn.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id) {
				newGameItem.Status = "Your turn";
			} else {
				newGameItem.Status = string.Format("{0}'s turn", p_turn.name);
			}


            // FRINGE ID followed by forfeiters
            newGameItem.OtherInfo = game.game_id.ToString() + " [ ";
            foreach (int forfeiterID in game.forfeiters) {
                newGameItem.OtherInfo += forfeiterID.ToString() + ",";
            }
            // Drops the last character, which is the trailing comma after the final forfeiter.
            // With no forfeiters it drops the space after "[", so an ID of 42 shows as "42 [ ]"
            // with no forfeiters and "42 [ 7,9 ]" with two.
            newGameItem.OtherInfo = newGameItem.OtherInfo.Substring(0, newGameItem.OtherInfo.Length - 1) + " ]";

        } else { // not ongoing game but still in the list?

            // FRINGE - invited while logged in and waiting for the game
            newGameItem.OtherInfo = game.status.ToString();
			// Clearing Refreshed marks this slot as unused, so the sweep after the loop hides it
			// even though it was just filled.
			newGameItem.Refreshed = false;
		}
	}

	void RefreshGameItem (IGameDetails gameDetails, List<SavedGameSlotGraphic> gameItems, RectTransform contentRoot) {
		// search for a decent slot
		SavedGameSlotGraphic newGameItem = gameItems.Find((SavedGameSlotGraphic g) => { return g.GameDetails.game_id == gameDetails.game_id; });
		if (newGameItem == null) { // no same ID
			newGameItem = gameItems.Find((SavedGameSlotGraphic g) => { return g.gameObject.activeSelf == false; });
		}
		if (newGameItem == null) { // no available slot, we don't have any more :(
			// create a new one
			newGameItem = createSavedGameSlot(gameItems.Count, contentRoot);
			gameItems.Add (newGameItem);

			newGameItem.ContinueGameRequest += JoinGameAtSlot;
		}
		// done finding slot

		// now update saved game item
        StatusReport statusReport = gameDetails as StatusReport;
        newGameItem.gameObject.SetActive(true);
        newGameItem.Refreshed = true;
        newGameItem.SavedGameName = gameDetails.configuration.name;
        newGameItem.GameDetails = gameDetails;
        // hide cross for ongoing games
        newGameItem.deleteGameButton.gameObject.SetActive(false);

        // info on resumable Games
        // Status of game: “created”, “started”, “finished”, or “deleted”...
        if (statusReport != null) {
			if (statusReport.status == GameStatus.started) {
				// player details
				Player p_turn = statusReport.players.Find(p => { return p.id == statusReport.next_player_ids.First(); });
				newGameItem.Players = statusReport.players.ConvertAll<string>(p => { return p.is_bot ? "BOT - " + p.name : (p.is_active ? p.name + " [" + p.id + "]" : "inactive - " + p.name); }).ToArray();

				// whose turn is it?
				Player currentPlayer = statusReport.players.Find(p => { return p.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id; });
				if (statusReport.forfeiters.Contains(currentPlayer.id)) {
					newGameItem.Status = "You've FORFEITED the game";
					// uninvited from this game
					newGameItem.gameObject.SetActive (false);
				} else if (p_turn.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id) {
					newGameItem.Status = "Your turn";
				} else {
					newGameItem.Status = string.Format("{0}'s turn", p_turn.name);
				}


				// FRINGE ID followed by forfeiters
				newGameItem.OtherInfo = statusReport.game_id.ToString() + " [ ";
				foreach(int forfeiterID in statusReport.forfeiters){
					newGameItem.OtherInfo += forfeiterID.ToString() + ",";
				}
				// Same trimming as the ongoing list: the last character is the trailing comma, or
				// the space after "[" when there are no forfeiters.
				newGameItem.OtherInfo = newGameItem.OtherInfo.Substring(0,newGameItem.OtherInfo.Length-1) + " ]";

			} else { // not ongoing game but still in the list?

				// FRINGE - invited while logged in and waiting for the game
				newGameItem.OtherInfo = statusReport.status.ToString();
				newGameItem.Refreshed = false;
			}
        } else { // open game

            // game info
            TimeSpan duration = TimeSpan.FromSeconds(gameDetails.configuration.timeout);
            newGameItem.Status = string.Format("{0} / player", duration.ToStringExtended());
            newGameItem.Players = gameDetails.players.ConvertAll<string>(p => { return p.is_bot ? "BOT - " + p.name : (p.is_active ? p.name + " [" + p.id + "]" : "inactive - " + p.name); }).ToArray();
            // Open games can only be joined, so the shared continue button is relabelled. Recycled
            // slots keep this label.
            newGameItem.continueGameButton.GetComponentInChildren<Text>().text = "Join";

        }
	}
	#endregion



	#region create game
	SavedGameSlotGraphic createSavedGameSlot(int index, RectTransform contentRoot){
		// create a copy of the slot template
		RectTransform copy = Instantiate(ui.savedGameSlotRef);
		SavedGameSlotGraphic savedgameGraphic = copy.GetComponent<SavedGameSlotGraphic>();
		savedgameGraphic.Index = index;

		// set parent and scale (no local scaling once as parent)
		copy.SetParent(contentRoot);
		// The scale is reset after parenting, because SetParent keeps the world scale by default,
		// which can leave the copy scaled under the content root.
		copy.localScale = Vector3.one;

		return savedgameGraphic;
	}

	public void ConfigureNewGame () {
		ui.popupConfigureNewGame.Show ();
	}
	private void WaitForGame (GameConfiguration gameConf, List<Player> players = null) {
		// The popup is sized to max_players only once. Later calls only update the player list.
		if(ui.popupWaitingOnlineGame.NeedsConfiguration){
			ui.popupWaitingOnlineGame.Configure (gameConf.max_players);
		}
		if(players != null){
			ui.popupWaitingOnlineGame.LoadPlayers(players);
		} else {
			ui.popupWaitingOnlineGame.AddPlayer(PlayRealManager.Instance.Persistence.ConnectedPlayer.name, PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id);
		}

		if(ui.popupWaitingOnlineGame.IsVisible == false){
			ui.popupWaitingOnlineGame.Show ();
		}
	}
	public void CreateGame () {
		if(ui.popupConfigureNewGame.IsVisible) ui.popupConfigureNewGame.Hide();

		// == 
		// local game, only host create players eventually
		// join waiting for other players
		if(ui.localGameSwitch.isOn) {

			// create player seats
			List<IPlayerSeat> seat_list = new List<IPlayerSeat>();
			// A quick local game always has two seats. Seat 0 is the connected player, and seat 1
			// is a local player with local id 1.
			for(int i=0; i<2; i++){
				LocalPlayerSeat seat = null;
				if(i==0) { // host creates itself as player
					seat = new LocalPlayerSeat(PlayRealManager.Instance.Persistence.ConnectedPlayer);
				} else {
					seat = new LocalPlayerSeat(i, "Local_Player_"+i);
				}
				seat_list.Add(seat);
			}

			// configure lobby logic for local game players and send request to server
			lobbyLogic.CreateLocalGame (seat_list);

			GameInstance game = LobbyPersistence.CreateNewGame(seat_list.Count);
			PEDRulezConfiguration gconf = game.Configuration;
			gconf.availablePotions = 190;
			gconf.matchPotionList = DataManager.PotionDB();
			// The seed is the current tick count, so every local game deals differently.
			gconf.randomSeed = Environment.TickCount;
			game.Configuration = gconf;
			foreach (IPlayerSeat seat in seat_list) {
                // add player to game serialized in preferences
                // ++ AVATAR
                if(seat.DoWPlayer != null) {
                    game.AddPlayer(seat.DoWPlayer.id, seat.DoWPlayer.name, (int)Avatar.Type.Wizard, -1, false);
                } else {
                    game.AddPlayer(seat.LocalId, seat.Name, (int)Avatar.Type.Wizard, -1, false);
                }
			}
            // go straight to game
            loadGameplay();
		}
		// ==
		// online game, host creates and last creates the UI dialog
		// for all to see how many are within, in the game
		else {
			// hardcoded - later use UI panel to display spots used
			int[] timeouts = new int[]{1800, 3600, 7200, 86400, 259200, 604800, 1209600, 2419200};
			GameConfiguration conf = new GameConfiguration();
			conf.name = PlayRealManager.Instance.Persistence.ConnectedPlayer.name + "'s Quick game";
	        conf.rated = false;
	        conf.min_players = dev_onlineGamePlayerNum;
	        conf.max_players = dev_onlineGamePlayerNum;
			conf.game_mode = GameConfiguration.GameMode.play;
	        // The index picks a timeout in seconds, one per entry of the inspector's tooltip: 1800 is
	        // 30 minutes and 2419200 is 4 weeks.
	        conf.timeout = timeouts[dev_onlineGameDurationIndex];
            conf.first_player = 0;
			// The payload is the four bytes of the tick-count seed followed by the four bytes of
			// 190, in the machine's byte order. This carries the same two values the local path
			// sets as randomSeed and availablePotions.
			conf.data = BitConverter.GetBytes(Environment.TickCount).MergeToNew(BitConverter.GetBytes(190));

			// login, create and show waiting for other popup
			lobbyLogic.CreateOnlineGame (conf, string.Empty);
			WaitForGame (conf);
		}
	}

	private void LobbyGameLogic_LobbyNewPlayerEvent (LobbyNewPlayerRequest lobbyNewPlayerRequest) {
		if (IsDestroyed) return;

		// while waiting, any player entering the list will update it
		WaitForGame(lobbyNewPlayerRequest.game.configuration, lobbyNewPlayerRequest.game.players);
	}
	private void LobbyGameLogic_LobbyJoinDeniedEvent (LobbyJoinDeniedRequest lobbyJoinDeniedRequest) {
		ui.popupError.Show (
			"Join Denied",
			lobbyJoinDeniedRequest.cause.ToString()
			);
	}

	public void CloseWaitPopup (bool isQuit) {
		if(isQuit){
			// once invited, your name is on the list of people in this game,
			// so you can't join any other games until you leave it:
			// request to leave the current waiting game 
            lobbyLogic.LeaveCurrentWaitingGame();
		} else {
            // not quitting: the player remains registered in the waiting game
		}
		ui.popupWaitingOnlineGame.Hide ();
	}

	public void ClosePopup (GenericPopup popup) {
		popup.Hide ();
	}
	#endregion



	#region game logic gateway
	void JoinGameAtSlot (SavedGameSlotGraphic slot) {
		// Creating the game record first resets the stored game before either path runs, whether
		// it resumes or joins.
		GameInstance game = LobbyPersistence.CreateNewGame(slot.GameDetails.players.Count);
        StatusReport sr = slot.GameDetails as StatusReport;
		if(sr != null) { // start from ongoing game
            // Ongoing games go through StartGame, which checks the status again before resuming.
            StartGame(slot.GameDetails);
        } else { // start from open game
			IGameDetails lD = slot.GameDetails;
            game.Type = GameInstance.GameType.multiplayer_waiting_configuration;
            lobbyLogic.JoinGame(lD, string.Empty);
			// wait for game sync will set the game players on all clients involved
			WaitForGame(lD.configuration, lD.players);
		}
    }

	private void StartGame (IGameDetails details) {

        // world saving
        GameInstance game = LobbyPersistence.CreateNewGame(details.players.Count);


		StatusReport stats = details as StatusReport;
		if(stats != null) { // start from ongoing game

            // check game status again 
            if(stats.status == GameStatus.started) {
                game.Type = GameInstance.GameType.multiplayer_waiting_configuration;
                lobbyLogic.ResumeSyncGame(details);
                // This must be read after ResumeSyncGame, which sets the current game for the
                // lobby logic.
                game.PlayerMatchId = lobbyLogic.CurrentGameLocalPlayerId;
                game.ShouldResume = true;
                game.AddPlayersPlaceholders();
                loadGameplay();
            }
		} else {
            // lobby logic keeps the "current game id" in its own prefs
            game.Type = GameInstance.GameType.multiplayer_waiting_configuration;
			game.PlayerMatchId = lobbyLogic.CurrentGameLocalPlayerId;
			// add game players placeholders and jump to gameplay
			game.AddPlayersPlaceholders();
			loadGameplay();
        }
	}
    #endregion



    // ################################################ 
    // this deregistration and disposal is to nullify, clean and stop all
    // those callbacks that would normally prevent the lobbyLogic from being disposed
    private void Deregister () {
        lobbyLogic.LobbyEnteredEvent -= LobbyLogic_LobbyEntered;
        lobbyLogic.LobbyExitedEvent -= LobbyLogic_LobbyExited;
        lobbyLogic.LobbyOpenGameListEvent -= LobbyGameLogic_LobbyOpenGameListEvent;
        lobbyLogic.LobbyResumeGameListEvent -= LobbyGameLogic_LobbyResumeGameListEvent;
        lobbyLogic.LobbyNewPlayerEvent -= LobbyGameLogic_LobbyNewPlayerEvent;
        lobbyLogic.LobbyJoinDeniedEvent -= LobbyGameLogic_LobbyJoinDeniedEvent;
        lobbyLogic.StartGameRequest -= StartGame;
        // The lobby is exited before Dispose, while the connection is still usable.
        lobbyLogic.ExitLobby();
        lobbyLogic.Dispose();
        if(playersLogic != null) playersLogic.Dispose();
    }

    private void loadGameplay () {
        // Events are unhooked and the logic disposed before the scene load, so no network callback
        // reaches this lobby while the gameplay scene is starting.
        Deregister();
        DeviceInfo.RatioCategory currRatioCat = DeviceInfo.ScreenRatioCategory;
        switch(currRatioCat) {
            case DeviceInfo.RatioCategory.r916: // phone ui designs
                // Build index 5 holds the layout for the 9:16 screen ratio; every other ratio
                // loads index 4. Reordering the build settings changes which scene loads.
                SceneManager.LoadSceneAsync(5);
                break;
            default:
                SceneManager.LoadSceneAsync(4);
                break;
        }
    }



    // ################################################ 
    // BuddyList managing
    void PlayerLogic_BuddyListReceived(List<Player> buddyList){
		// buddy list has been updated, refresh it on screen
	}
	public void ShowBuddyList(){
		loadBuddyListToLobby ();
		loadOnlinePlayersListToLobby ();
        ui.playersLobbyPopup.Show(0);
	}
    #region online players
    void loadBuddyListToLobby(){
		// The array is sized from BuddyListCount, so the enumerator must yield no more entries
		// than that count, or the write below runs out of bounds.
		PlayerGraphicInfo[] playerGIArray = new PlayerGraphicInfo[playersLogic.BuddyListCount];
		var playerEnum = playersLogic.BuddyList;
		int i = 0;
		while(playerEnum.MoveNext ()){
			playerGIArray[i] = new PlayerGraphicInfo (){name = playerEnum.Current.name, rank = playerEnum.Current.rank, playerDoWId = playerEnum.Current.w_w_w_id };
			i++;
		}

		ui.playersLobbyPopup.buddyListGraphic.LoadBuddyList (playerGIArray, null);
	}
	void loadOnlinePlayersListToLobby(){
	}
    #endregion
}
