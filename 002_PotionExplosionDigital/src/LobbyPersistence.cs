/*
 * Keeps lobby state in one lazily created object shared by static accessors: the game currently
 * loaded, the ongoing and open game lists, an invitation queue, a buddy-list cache and pending
 * abort requests. Callers replace whole lists with the Update...List methods, patch single entries
 * by game_id with the Update...Details methods, and read entries back by index. The ongoing list
 * is re-sorted on every list replacement and every details update, so an index passed to
 * GetOngoingGame refers to the sorted order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.zenmerix;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Manager;

public class LobbyPersistence {
	/// <summary>
	/// Links a game id to the local player id that asked to abort it, for later lookup by game id.
	/// </summary>
	public class AbortRequest {
		public long gameId;
		public int playerInGameLocalId;
	}

	static LobbyPersistence _instance;
	GameInstance game;
	List<IGameDetails> openGames = new List<IGameDetails>();
	List<StatusReport> ongoingGames = new List<StatusReport>();
	/// <summary>
	/// Stays null until the first AddInvitation call or a set through Invitations, so readers of
	/// this field must handle null.
	/// </summary>
	List<IGameDetails> invitations;
	List<AbortRequest> abortsList = new List<AbortRequest>();

	private LobbyPersistence() {
		game = null;
	}

	public static LobbyPersistence Instance {
		get {
			// The single instance is created on the first read of this property.
			if (_instance == null) _instance = new LobbyPersistence();
			return _instance;			
		}
	}

	public static GameInstance GameInstance {
		get {
			return Instance.game;
		}
	}

	public static int OpenGamesCount {
		get {
			return Instance.openGames.Count;
		}
	}

	public static int OngoingGamesCount {
		get {
			return Instance.ongoingGames.Count;
		}
	}

	public static List<PlayerGraphicInfo> BuddyListCache {
		get;
		set;
	}

	public static int InvitationsQueueLength {
		get {
			if(Instance.invitations == null) {
				return 0;
			}
			return Instance.invitations.Count;
		}
	}

	public static List<IGameDetails> Invitations {
		get {
			return Instance.invitations;
		}
		set {
			Instance.invitations = value;
		}
	}

	public static List<AbortRequest> AbortRequestList {
		get {
			return Instance.abortsList;
		}
	}

	public static bool IsBuddy(int playerDoWId) {
		if(BuddyListCache == null) {
			return false;
		}

		// A null cache counts as "not a buddy"; otherwise true when any cached entry has the same
		// playerDoWId.
		return BuddyListCache.FindIndex(delegate(PlayerGraphicInfo p) { return p.playerDoWId == playerDoWId;}) != -1;
	}

	public static GameInstance CreateNewGame(int playerNum) {
		// Replaces any game already held; the previous instance is no longer referenced here.
		Instance.game = new GameInstance(playerNum, GameInstance.GameType.singleplayer);
		return _instance.game;
	}

	public static GameInstance LoadGame(GameInstance gameInstance) {
		Instance.game = gameInstance;

        // Each player's DOW_UID, as a string, becomes the coat-of-arms alias for that player's
        // array index, so the player at index 2 is registered under seat 2.
        for (int playerIndex = 0; playerIndex < gameInstance.GamePlayers.Length; playerIndex++)
        {
            DataManager.GraphicResources.SetCustomCoatOfArmsAlias(gameInstance.GamePlayers[playerIndex].DOW_UID.ToString(), playerIndex);
        }
		return _instance.game;
	}

	public static void UnloadCurrentGame() {
		Instance.game = null;
	}

	public static bool UpdateOngoingGameDetails(IGameDetails gameDetails) {
		if(gameDetails == null) {
			return false;
		}

		// Details whose game_id is not already listed are not added, but the list is still
		// re-sorted and false is returned.
		int index = Instance.ongoingGames.FindIndex(delegate(StatusReport d) { return d.game_id == gameDetails.game_id; });
		if(index != -1) {
			_instance.ongoingGames[index] = gameDetails as StatusReport;
		}

		sortOngoingGameList();
		return index!=-1;
	}

	public static void UpdateOngoingGameList(List<StatusReport> ongoingGames) {
		if(ongoingGames == null) {
			Instance.ongoingGames.Clear();
		}
		else {
			// The stored list is a copy of the caller's list, so sorting it does not reorder the
			// caller's list.
			Instance.ongoingGames = new List<StatusReport>(ongoingGames);
			sortOngoingGameList();
		}
	}

	static void sortOngoingGameList() {
		int my_w_w_w_id = PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id;
		// Sort order: games whose active player is missing from their own player list go last;
		// among the rest, games where the connected player is the active one come first; ties go
		// to the newest game_created_at first. With A (my turn, older) and B (another player's
		// turn, newer), A comes before B.
		Instance.ongoingGames.Sort(
			delegate ( StatusReport sr1, StatusReport sr2 ) 
			{
				var player1 = sr1.players.Find( delegate (Player p) { return p.id == sr1.active_player; });
				var player2 = sr2.players.Find( delegate (Player p) { return p.id == sr2.active_player; });

				if(player1 == null && player2 == null) {
					// Arguments are swapped to give descending creation time.
					return sr2.game_created_at.CompareTo(sr1.game_created_at);
				}
				else if(player1 == null) {
					return 1;
				}
				else if(player2 == null) {
					return -1;
				}
				else {
					// player's game takes priority in the list
					bool myGame1 = player1.w_w_w_id == my_w_w_w_id;
					bool myGame2 = player2.w_w_w_id == my_w_w_w_id;
					if(myGame1 != myGame2) {
						return myGame1?-1:1;
					}
					else {
						return sr2.game_created_at.CompareTo(sr1.game_created_at);
					}
				}
			});


	}

	public static StatusReport GetOngoingGame(int gameIndex) {
		var list = Instance.ongoingGames;

		// An out-of-range index gives null instead of throwing.
		if(gameIndex >= 0 && gameIndex < list.Count) {
			return list[gameIndex];
		}
		else {
			return null;
		}
	}

	public static GameInstance ResumeGame(int gameIndex) {
		return _instance.game;
	}

	public static GameInstance ResumeNextGame(int gameIndex) {
		return _instance.game;
	}

	public static GameInstance ResumePreviousGame(int gameIndex) {
		return _instance.game;
	}

	public static bool UpdateOpenGameDetails(IGameDetails gameDetails) {
		int index = Instance.openGames.FindIndex(delegate(IGameDetails d) { return d.game_id == gameDetails.game_id; });
		if(index != -1) {
			// Unlike the ongoing list, the open list is not re-sorted, so it keeps the order the
			// server list arrived in.
			Instance.openGames[index] = gameDetails;
		}
		return index!=-1;
	}

	public static void UpdateOpenGameList(List<IGameDetails> openGames) {
		// Clearing first means a null argument leaves an empty list rather than the old one.
		Instance.openGames.Clear();
		if(openGames != null) {
			_instance.openGames = new List<IGameDetails>(openGames);
		}
	}
	
	public static IGameDetails GetOpenGame(int gameIndex) {
		var list = Instance.openGames;
		
		if(gameIndex >= 0 && gameIndex < list.Count) {
			return list[gameIndex];
		}
		else {
			return null;
		}
	}
	
	public static bool AddInvitation(GameCreatedRequest invitationContent)
	{
		if(Instance.invitations == null)
		{
			IGameDetails gameDetails = invitationContent.details;
			_instance.invitations = new List<IGameDetails>(); 
			_instance.invitations.Add(gameDetails);
			return true;
		}
		else
		{
			// A repeat invitation for a known game_id replaces the old entry and moves it to the
			// back of the queue, returning false; new invitations return true.
			int index = _instance.invitations.FindIndex(delegate(IGameDetails sr) { return sr.game_id == invitationContent.details.game_id; });
			if(index == -1)
			{
				_instance.invitations.Add((IGameDetails)invitationContent.details);
				return true;
			}else{
				_instance.invitations.RemoveAt(index);
				_instance.invitations.Add((IGameDetails)invitationContent.details);
				return false;
			}
			
		}

	}

	public static IGameDetails GetInvitation(long gameId = -1)
	{

		// With an id, only a matching entry is returned, or null if none matches; with the default
		// -1, the front of the queue is returned.
		if(gameId != -1 && Instance.invitations != null && _instance.invitations.Count > 0)
		{
				foreach(StatusReport v in _instance.invitations)
				{
					if(v.game_id == gameId )
					return v;
				}
		}
		else if(Instance.invitations != null && _instance.invitations.Count > 0)
		{
				
					return _instance.invitations[0];
				
		}
		return null;
	}

	public static void RemoveInvitation(long gameId)
	{
		if(Instance.invitations != null && _instance.invitations.Count > 0)
		{
			// Does nothing when no invitation has that game_id.
			int index = _instance.invitations.FindIndex(delegate(IGameDetails sr) { return sr.game_id == gameId; });
			if(index != -1)
			{
				_instance.invitations.RemoveAt(index);
			}
		}
	}

	public static void FileAbortRequest(long gameId, int localPlayerId) {
		// Duplicates are not checked, so the same game can have several requests; lookups find the
		// earliest one filed.
		Instance.abortsList.Add(new AbortRequest() { gameId = gameId, playerInGameLocalId = localPlayerId  });
	}

	public static int FindAbortRequestLocalPlayerId(long gameId, bool deleteAfter) {
		// Returns -1 when no request exists; with deleteAfter set, only that earliest match is
		// removed.
		int indexAbortRequest = Instance.abortsList.FindIndex(delegate(AbortRequest ar) { return ar.gameId == gameId; });
		if(indexAbortRequest != -1) {
			var ar = _instance.abortsList[indexAbortRequest];
			if(deleteAfter) {
				_instance.abortsList.RemoveAt(indexAbortRequest);
			}
			return ar.playerInGameLocalId;
		}
		else {
			return -1;
		}
	}

	public static PlayerPresenceMonitor PresenceMonitor { get; set; }
}
