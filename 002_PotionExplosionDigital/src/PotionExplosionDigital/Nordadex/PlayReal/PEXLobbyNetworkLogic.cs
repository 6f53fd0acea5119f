/*
 * Bridges the server connection's lobby messages to lobby-level events and keeps the shared
 * Persistence fields (current game details, game type, accepted-invitation list) in step with what
 * the player creates, joins, accepts, leaves or forfeits. Init subscribes to the ServerConnection
 * events once, guarded by Registered, and then asks to enter the lobby. Dispose removes those
 * subscriptions and sends an exit request unless ExitLobby already did. A private lobbyState is
 * written on most transitions, but only two values are ever read: WaitingGame, which gates
 * starting a game from status reports, and Exiting, which stops a second exit request. Incoming
 * messages are re-raised to listeners, some through EventManager.Instance.QueueEvent and some by
 * invoking the delegate directly.
 */
using System;
using System.Collections.Generic;
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix;
using GameConfiguration = com.zenmerix.async.GameConfiguration;

namespace PotionExplosionDigital.Nordadex.PlayReal{
	public class PEXLobbyNetworkLogic : LogicBase, IDisposable
	{
		/// <summary>
		/// Nothing is subscribed here, so no lobby events are raised until Init runs.
		/// </summary>
		public PEXLobbyNetworkLogic(ServerConnection serverConnection, Persistence persistence) 
			: base(serverConnection, persistence) { 
			Registered = false;
		}
		
		/// <summary>
		/// The field is never set in the constructor, so it starts at the default first member,
		/// None.
		/// </summary>
		private enum LobbyState
		{
			None,
			Connected,
			WaitingGame,
			Exiting,
			Disconnected,
			Out
		}

		public event Action<com.zenmerix.async.GameList> LobbyOpenGameListEvent;
		private LobbyState lobbyState;
		public event Action<List<com.zenmerix.async.StatusReport>> LobbyResumeGameListEvent;
		public event Action<com.zenmerix.async.GameCreatedRequest> InvitationArrivedEvent;
		public event Action<List<com.zenmerix.async.StatusReport>> InvitationQueueUpdatedEvent;
		public event Action<long, Player> InvitationAcceptedEvent;
		public event Action<long, Player> InvitationRejectedEvent;
		public event Action<com.zenmerix.async.LobbyNewPlayerRequest> LobbyNewPlayerEvent;
		public event Action<com.zenmerix.async.LobbyPlayerLeftGameRequest> LobbyPlayerLeftGameEvent;
		public event Action<com.zenmerix.async.LobbyJoinDeniedRequest> LobbyJoinDeniedEvent;
		public event Action<List<com.zenmerix.async.SmallPlayer>> OnlinePlayersListReceived;

		public event Action<IGameDetails> InvitationGameCreatedEvent;
		public event Action<IGameDetails> StartGameRequest;
		public event Action<IGameDetails> GameCreatedEvent;
		
		public event Action<int, int> ServerStatisticsUpdateEvent;
		
		public event Action LobbyEnteredEvent;
		public event Action LobbyExitedEvent;
		public event Action<bool> ReconnectionEvent;
		public event Action DisconnectedEvent;


		/// <summary>
		/// Shifts the connected player's id down by one, so id 1 gives 0 and id 3 gives 2. With no
		/// connected player it returns -1, which callers must treat as no player.
		/// </summary>
		public int CurrentGameLocalPlayerId {
			get {
				return Persistence.ConnectedPlayer == null ? -1 : (Persistence.ConnectedPlayer.id - 1);
			}
		}


		/// <summary>
		/// Returns -1 when no player is connected, otherwise the player's w_w_w_id unchanged.
		/// </summary>
		public int LoggedPlayerDoWId {
			get {
				return Persistence.ConnectedPlayer == null ? -1 : Persistence.ConnectedPlayer.w_w_w_id;
			}
		}


		/// <summary>
		/// Stops a repeated Init from adding each handler a second time. Dispose clears it, so a
		/// later Init subscribes again.
		/// </summary>
		public bool Registered { get; private set; }

		#region Public Methods
		
		/// <summary>
		/// The enter-lobby request is sent on every call, even when already registered. Entry is
		/// confirmed later through ServerConnection_LobbyEnteredEvent, not by this method.
		/// </summary>
		public void Init() {
			if(!Registered) {
				ServerConnection.LobbyEnteredEvent += ServerConnection_LobbyEnteredEvent;
				ServerConnection.LobbyExitedEvent += ServerConnection_LobbyExitedEvent;
				ServerConnection.LobbyGameListEvent += ServerConnection_LobbyGameListEvent;
				ServerConnection.GameStatusReportAllEvent += ServerConnection_GameStatusReportAllEvent;
				ServerConnection.GameCreatedEvent += ServerConnection_GameCreatedEvent;
				ServerConnection.LobbyGameCreatedEvent += ServerConnection_LobbyGameCreatedEvent;
				ServerConnection.LobbyNewPlayerEvent += ServerConnection_LobbyNewPlayerEvent;
				ServerConnection.LobbyPlayerLeftGameEvent += ServerConnection_LobbyPlayerLeftGameEvent;
				ServerConnection.LobbyJoinDeniedEvent += ServerConnection_LobbyJoinDeniedEvent;
				ServerConnection.InvitationAnsweredEvent += ServerConnection_InvitationAnsweredEvent;
				ServerConnection.GameAbortedEvent += ServerConnection_GameAbortedEvent;
				ServerConnection.LobbyPlayerListEvent += ServerConnection_LobbyPlayerListEvent;
				ServerConnection.ServerStatisticsEvent += ServerConnection_ServerStatisticsEvent;
				ServerConnection.DisconnectedFromServerEvent += ServerConnection_DisconnectedFromServerEvent;
				ServerConnection.ReconnectedToServerEvent += ServerConnection_ReconnectedToServerEvent;
				ServerConnection.CantReconnectToServerEvent += ServerConnection_CantReconnectToServerEvent;
				Registered = true;
			}

			// Any local or networked game type chosen earlier is dropped each time the lobby is
			// entered.
			Persistence.GameType = GameType.None;
			
			ServerConnection.EnterLobbyRequest();
		}
		
		/// <summary>
		/// Runs when the server confirms lobby entry. The statistics request is switched on with
		/// true here and off with false in the exit paths, so both sides must stay paired.
		/// </summary>
		void ServerConnection_LobbyEnteredEvent (com.zenmerix.async.LobbyEnteredRequest lobbyEnteredRequest)
		{
			lobbyState = LobbyState.Connected;

			ServerConnection.AskServerStatisticsRequest(true);
			
			ServerConnection.WhatsNewPussycat();
			
			if(LobbyEnteredEvent != null)
				LobbyEnteredEvent();
		}
		
		/// <summary>
		/// Statistics are switched off before the state moves to Out and listeners are told.
		/// </summary>
		void ServerConnection_LobbyExitedEvent (com.zenmerix.async.LobbyExitedRequest lobbyExitedRequest)
		{
			ServerConnection.AskServerStatisticsRequest(false);
			
			lobbyState = LobbyState.Out;
			if(LobbyExitedEvent != null)
				LobbyExitedEvent();
		}
		
		/// <summary>
		/// The creator counts as having accepted: the accepted list is reset to just the connected
		/// player's w_w_w_id. Setting WaitingGame lets a later ACCEPTED status report for the
		/// current game raise StartGameRequest.
		/// </summary>
		public void CreateInvitationGame (com.zenmerix.async.GameConfiguration gameConf, List<int> DoWIds)
		{			
			ServerConnection.CreateInvitationGame(gameConf, DoWIds);
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.InvitationAcceptedByPlayers.Add(Persistence.ConnectedPlayer.w_w_w_id);
			lobbyState = LobbyState.WaitingGame;
		}
		
		/// <summary>
		/// Persistence is left untouched here. ServerConnection_LobbyGameCreatedEvent is the
		/// handler that records a created game in Persistence.
		/// </summary>
		public void CreateOnlineGame (com.zenmerix.async.GameConfiguration gameConf, string password)
		{			
			ServerConnection.CreateOnlineGame(gameConf, password);
		}

		/// <summary>
		/// Seats are numbered from 1 in list order, so three seats get LocalId 1, 2 and 3. They are
		/// copied into a new Persistence list, so later adds or removes on the caller's list do not
		/// change it.
		/// </summary>
		public void CreateLocalGame(List<IPlayerSeat> playerSeats) {
			Persistence.GameType = GameType.Local;
			for(int i=0;i<playerSeats.Count;i++) {
				playerSeats[i].LocalId = i + 1;
			}

			Persistence.PlayerSeats = new List<IPlayerSeat>();
			Persistence.PlayerSeats.AddRange(playerSeats);
		}

		/// <summary>
		/// Persistence is set before the request so handlers that compare game_id against the
		/// current game see it. The password defaults to an empty string.
		/// </summary>
		public void JoinGame (com.zenmerix.IGameDetails gameDetails, string password="")
		{	
			Persistence.CurrentGameDetails = gameDetails;
			Persistence.GameType = GameType.Networked;
			ServerConnection.LobbyJoinGameRequest(gameDetails.game_id, password, null);
		}
		
		public void ResumeSyncGame (com.zenmerix.IGameDetails gameDetails)
		{
			Persistence.CurrentGameDetails = gameDetails;
			Persistence.GameType = GameType.Networked;
			ServerConnection.ResumeSyncGameRequest(gameDetails.game_id);
		}
		
		public void WhatsNewPussycat ()
		{
			ServerConnection.WhatsNewPussycat();
		}
		
		/// <summary>
		/// The accepted list is built from players whose id appears among the invitation's
		/// confirmations, mapped to w_w_w_id. With players of id 1, 2 and 3 and confirmations for 1
		/// and 3, it holds those two players' w_w_w_ids. The connected player's own w_w_w_id is
		/// appended after the accept is sent.
		/// </summary>
		public void AcceptInvitation (com.zenmerix.async.StatusReport invitation)
		{
			Persistence.CurrentGameDetails = invitation;
			Persistence.InvitationAcceptedByPlayers = invitation.players.FindAll((Player p) => {return invitation.invitation.confirmation.Exists((com.zenmerix.async.InvitationDetails.Confirmation c) => c.player_id == p.id);})
															.ConvertAll<int>(delegate(Player p) {return p.w_w_w_id;});
			Persistence.GameType = GameType.Networked;
			
			ServerConnection.AcceptInvitation(Persistence.CurrentGameDetails.game_id);
			Persistence.InvitationAcceptedByPlayers.Add(Persistence.ConnectedPlayer.w_w_w_id);
			lobbyState = LobbyState.WaitingGame;
		}
		
		/// <summary>
		/// Only the server is told; Persistence and lobbyState are not changed.
		/// </summary>
		public void DeclineInvitation (com.zenmerix.async.StatusReport invitation)
		{
			ServerConnection.DeclineInvitation(invitation.game_id);
		}
		
		/// <summary>
		/// Reads CurrentGameDetails, so a current game must be set before calling. It then resets
		/// the same fields as ClearPersistence and returns the state to Connected.
		/// </summary>
		public void LeaveCurrentWaitingGame ()
		{
			ServerConnection.LobbyLeaveGameRequest(Persistence.CurrentGameDetails.game_id);
			Persistence.CurrentGameDetails = null;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.None;
			lobbyState = LobbyState.Connected;
		}
		
		/// <summary>
		/// Takes the game id explicitly, so it does not depend on CurrentGameDetails being set.
		/// </summary>
		public void LeaveWaitingGame (long game_id)
		{
			ServerConnection.LobbyLeaveGameRequest(game_id);
			ClearPersistence();
			lobbyState = LobbyState.Connected;
		}
			
		/// <summary>
		/// Acts only for ONLINE game mode; in other modes Persistence and state are kept.
		/// CurrentGameDetails must be non-null, since its configuration is read first.
		/// </summary>
		public void SwitchedToGameRequest()
		{
			if(Persistence.CurrentGameDetails.configuration.game_mode == com.zenmerix.async.GameConfiguration.GameMode.ONLINE)
			{
				ServerConnection.SwitchedToGameRequest();
				ClearPersistence();
				lobbyState = LobbyState.Connected;
			}
		}

		public void UpdatePersistence (com.zenmerix.IGameDetails details)
		{			
			Persistence.CurrentGameDetails = details;
			Persistence.GameType = GameType.Networked;
		}
		
		/// <summary>
		/// Resets the three fields to the same empty values used by the leave and forfeit paths.
		/// </summary>
		public void ClearPersistence ()
		{		
			Persistence.CurrentGameDetails = null;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.None;
		}

		#endregion
		
		#region Server functions callbacks
		
		/// <summary>
		/// Looks up the inviter among the game's players by matching p.id to invited_by. If the
		/// inviter is the connected player, matched by w_w_w_id, InvitationGameCreatedEvent is
		/// queued. For any found inviter, a subscriber on InvitationArrivedEvent only switches on a
		/// WhatsNewPussycat call; that event itself is not raised here. With no inviter found,
		/// StartGameRequest is invoked directly.
		/// </summary>
		void ServerConnection_GameCreatedEvent (com.zenmerix.async.GameCreatedRequest gameCreatedRequest)
		{
			Player invited_by = gameCreatedRequest.details.players.Find((Player p) => { return p.id == gameCreatedRequest.invited_by;});
			
			if(invited_by != null)
			{
				if(invited_by.w_w_w_id == Persistence.ConnectedPlayer.w_w_w_id)
				{
					if(InvitationGameCreatedEvent != null)
						EventManager.Instance.QueueEvent<IGameDetails>(InvitationGameCreatedEvent, gameCreatedRequest.details);
				}
				
				if(InvitationArrivedEvent != null)
				{
					ServerConnection.WhatsNewPussycat();
				}
			}
			else
			{
				if(StartGameRequest != null)
				{
					StartGameRequest(gameCreatedRequest.details);
				}
			}
		}
		
		/// <summary>
		/// Records the game as current and networked and empties the accepted list before telling
		/// listeners.
		/// </summary>
		void ServerConnection_LobbyGameCreatedEvent (com.zenmerix.async.LobbyGameCreatedRequest lobbyGameCreatedRequest)
		{
			Persistence.CurrentGameDetails = lobbyGameCreatedRequest.game;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.Networked;
			if(GameCreatedEvent != null)
				GameCreatedEvent(lobbyGameCreatedRequest.game);
		}
				
		/// <summary>
		/// Splits one status report list three ways. The full list goes to
		/// LobbyResumeGameListEvent. PENDING reports with no confirmation from the connected player
		/// go to InvitationQueueUpdatedEvent. The connected player is found by w_w_w_id and
		/// compared by id. For example, if players 1 and 2 are listed, the connected player is 2,
		/// and only 1 has confirmed, the report is queued; once 2 confirms, it is dropped.
		/// </summary>
		void ServerConnection_GameStatusReportAllEvent (List<com.zenmerix.async.StatusReport> statusReports)
		{
			if(LobbyResumeGameListEvent != null)
				EventManager.Instance.QueueEvent<List<com.zenmerix.async.StatusReport>>(LobbyResumeGameListEvent, statusReports);

			List<com.zenmerix.async.StatusReport> filteredStatusReports =
				statusReports.FindAll(delegate(com.zenmerix.async.StatusReport sr) {
					return sr.status == com.zenmerix.async.GameStatus.PENDING
						&& !sr.invitation.confirmation.Exists(delegate(com.zenmerix.async.InvitationDetails.Confirmation d) {
						return d.player_id == sr.players.Find(delegate(Player p) {
							return p.w_w_w_id == Persistence.ConnectedPlayer.w_w_w_id;}).id;});});
			if(InvitationQueueUpdatedEvent != null)
				EventManager.Instance.QueueEvent<List<com.zenmerix.async.StatusReport>>(InvitationQueueUpdatedEvent, filteredStatusReports);
			
			
			// Keeps only ACCEPTED reports for the game currently held in Persistence; with no
			// current game, nothing matches.
			List<com.zenmerix.async.StatusReport> filteredStatusReportsAccepted =
				statusReports.FindAll(delegate(com.zenmerix.async.StatusReport sr) {
					return sr.status == com.zenmerix.async.GameStatus.ACCEPTED
							&& Persistence.CurrentGameDetails != null
					    	&& Persistence.CurrentGameDetails.game_id == sr.game_id;});
			if(filteredStatusReportsAccepted.Count > 0)
			{
				// The game starts only while waiting after creating or accepting an invitation. In
				// any other state, an accepted report for the current game is ignored.
				if(lobbyState == LobbyState.WaitingGame )
				{
					if(StartGameRequest != null)
						StartGameRequest(Persistence.CurrentGameDetails);
				}
			}
		}
		
		void ServerConnection_LobbyGameListEvent (com.zenmerix.async.GameList gameList)
		{
			if(LobbyOpenGameListEvent != null)
				EventManager.Instance.QueueEvent<com.zenmerix.async.GameList>(LobbyOpenGameListEvent, gameList);
		}
		
		void ServerConnection_LobbyJoinDeniedEvent (com.zenmerix.async.LobbyJoinDeniedRequest lobbyJoinDeniedRequest)
		{
			if(LobbyJoinDeniedEvent != null)
				EventManager.Instance.QueueEvent<com.zenmerix.async.LobbyJoinDeniedRequest>(LobbyJoinDeniedEvent, lobbyJoinDeniedRequest);
		}
		
		/// <summary>
		/// Both answers are queued with the game id and invitee. Only an acceptance also triggers a
		/// WhatsNewPussycat call.
		/// </summary>
		void ServerConnection_InvitationAnsweredEvent (com.zenmerix.async.InvitationAnsweredRequest invitationAnsweredRequest)
		{
			if(invitationAnsweredRequest.accept)
			{
				if(InvitationAcceptedEvent != null)
					EventManager.Instance.QueueEvent<long, Player>(InvitationAcceptedEvent, invitationAnsweredRequest.game_id, invitationAnsweredRequest.invitee);
				ServerConnection.WhatsNewPussycat();
			}
			else {
				if(InvitationRejectedEvent != null)
					EventManager.Instance.QueueEvent<long, Player>(InvitationRejectedEvent, invitationAnsweredRequest.game_id, invitationAnsweredRequest.invitee);
			}
		}
		
		void ServerConnection_LobbyNewPlayerEvent (com.zenmerix.async.LobbyNewPlayerRequest lobbyNewPlayerRequest)
		{
			EventManager.Instance.QueueEvent<com.zenmerix.async.LobbyNewPlayerRequest>(LobbyNewPlayerEvent, lobbyNewPlayerRequest);
		}
		
		/// <summary>
		/// Forwarded only for the game currently in Persistence. Departures from other games, or
		/// any departure when no game is current, are dropped.
		/// </summary>
		void ServerConnection_LobbyPlayerLeftGameEvent (com.zenmerix.async.LobbyPlayerLeftGameRequest lobbyPlayerLeftGameRequest)
		{
			if(LobbyPlayerLeftGameEvent != null
			   && Persistence.CurrentGameDetails != null
			   && lobbyPlayerLeftGameRequest.game.game_id == Persistence.CurrentGameDetails.game_id)
				EventManager.Instance.QueueEvent<com.zenmerix.async.LobbyPlayerLeftGameRequest>(LobbyPlayerLeftGameEvent, lobbyPlayerLeftGameRequest);
		}
		
		/// <summary>
		/// A result of -1 from FindAbortRequestLocalPlayerId means no abort confirmation is sent.
		/// </summary>
		void ServerConnection_GameAbortedEvent (com.zenmerix.async.GameAbortedRequest aborted)
		{
			int local_id = LobbyPersistence.FindAbortRequestLocalPlayerId(aborted.game_id, true);
			if(local_id != -1)
			{
				ConfirmAbort(aborted.game_id, local_id);
			}
		}
		
		/// <summary>
		/// Invoked directly rather than queued; arguments are passed as hosted games, then
		/// connected players.
		/// </summary>
		void ServerConnection_ServerStatisticsEvent (com.zenmerix.async.ServerStatisticsRequest stats)
		{
			if(ServerStatisticsUpdateEvent != null)
				ServerStatisticsUpdateEvent(stats.hosted_games, stats.connected_players);
		}
		
		void ServerConnection_DisconnectedFromServerEvent ()
		{
			lobbyState = LobbyState.Disconnected;
			if(DisconnectedEvent != null) {
				DisconnectedEvent();
			}
		}
		
		/// <summary>
		/// The state becomes Connected and listeners hear true before the lobby is re-entered. The
		/// re-entry then goes through ServerConnection_LobbyEnteredEvent again.
		/// </summary>
		void ServerConnection_ReconnectedToServerEvent ()
		{
			lobbyState = LobbyState.Connected;
			if(ReconnectionEvent != null)
				ReconnectionEvent(true);
			ServerConnection.EnterLobbyRequest();
		}
		
		/// <summary>
		/// The state is left as Disconnected; listeners are only told that reconnection failed.
		/// </summary>
		void ServerConnection_CantReconnectToServerEvent ()
		{
			if(ReconnectionEvent != null)
				ReconnectionEvent(false);
		}
		
		void ServerConnection_LobbyPlayerListEvent (List<com.zenmerix.async.SmallPlayer> onlinePlayersList)
		{
			if(OnlinePlayersListReceived != null)
				OnlinePlayersListReceived(onlinePlayersList);
		}

		#endregion
		
		#region Game functions callbacks
		
		/// <summary>
		/// Clears the same three Persistence fields as ClearPersistence, then calls
		/// WhatsNewPussycat after the forfeit is sent.
		/// </summary>
		public void Forfeit (long gameId)
		{
			ServerConnection.GameForfeitRequest(gameId);
			
			Persistence.CurrentGameDetails = null;
			Persistence.InvitationAcceptedByPlayers = new List<int>();
			Persistence.GameType = GameType.None;
			
			WhatsNewPussycat();
		}
		
		public void ConfirmAbort (long gameId, int localPlayerId)
		{
			ServerConnection.GameAbortedConfirmationRequest(gameId, localPlayerId);
		}

		#endregion


		#region Exit Lobby

		/// <summary>
		/// Exiting is set first so that a later Dispose does not send a second exit request.
		/// Requests are sent only when ConnectionState is at or above connected in the State
		/// ordering.
		/// </summary>
		public void ExitLobby ()
		{
			lobbyState = LobbyState.Exiting;
			if(ServerConnection.ConnectionState >= ServerConnection.State.connected)
			{
				ServerConnection.AskServerStatisticsRequest(false);
				ServerConnection.ExitLobbyRequest();
			}
		}

		#endregion


		#region IDisposable Members

		/// <summary>
		/// Handlers are removed only if Init registered them. An exit request is still sent
		/// afterwards unless ExitLobby already set Exiting.
		/// </summary>
		public void Dispose ()
		{

			if (Registered) {
				ServerConnection.LobbyEnteredEvent -= ServerConnection_LobbyEnteredEvent;
				ServerConnection.LobbyExitedEvent -= ServerConnection_LobbyExitedEvent;
				ServerConnection.LobbyGameListEvent -= ServerConnection_LobbyGameListEvent;
				ServerConnection.GameStatusReportAllEvent -= ServerConnection_GameStatusReportAllEvent;
				ServerConnection.GameCreatedEvent -= ServerConnection_GameCreatedEvent;
				ServerConnection.LobbyGameCreatedEvent -= ServerConnection_LobbyGameCreatedEvent;
				ServerConnection.LobbyJoinDeniedEvent -= ServerConnection_LobbyJoinDeniedEvent;
				ServerConnection.LobbyNewPlayerEvent -= ServerConnection_LobbyNewPlayerEvent;
				ServerConnection.LobbyPlayerLeftGameEvent -= ServerConnection_LobbyPlayerLeftGameEvent;
				ServerConnection.InvitationAnsweredEvent -= ServerConnection_InvitationAnsweredEvent;
				ServerConnection.GameAbortedEvent -= ServerConnection_GameAbortedEvent;
				ServerConnection.LobbyPlayerListEvent -= ServerConnection_LobbyPlayerListEvent;
				ServerConnection.ServerStatisticsEvent -= ServerConnection_ServerStatisticsEvent;
				ServerConnection.DisconnectedFromServerEvent -= ServerConnection_DisconnectedFromServerEvent;
				ServerConnection.ReconnectedToServerEvent -= ServerConnection_ReconnectedToServerEvent;
				ServerConnection.CantReconnectToServerEvent -= ServerConnection_CantReconnectToServerEvent;
				Registered = false;
			}

			if(lobbyState != LobbyState.Exiting) {
				lobbyState = LobbyState.Exiting;
				ServerConnection.ExitLobbyRequest();
			}
		}

		#endregion
	}
}
