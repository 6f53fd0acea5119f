// Stand-in for the backend SDK's connection (RentaBex.PlayReal.Plugin.Network.ServerConnection): the requests
// the game sends and the events it listens for. Requests go to the in-process server (PlayRealServer.cs);
// answers are queued here and raised on the main thread by PlayRealManager's Update (Pump).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using com.zenmerix;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Domain.Message;

namespace RentaBex.PlayReal.Plugin.Network
{
    public partial class ServerConnection : IDisposable
    {
        public enum State { disconnected, connecting, connected, authenticated }

        readonly Queue<Action> inbox = new Queue<Action>();
        internal int accountId;                       // 0 while nobody is logged in
        internal string login, passHash;              // kept to re-authenticate after a lost connection
        internal bool inLobby, presenceSubscribed;
        internal long lastGameId;
        internal long inGame;                         // the game switched to since login: its moves reach this client
        internal readonly HashSet<int> watched = new HashSet<int>();
        int outage;                                   // updates left before a lost link is back (0: none pending)

        public ServerConnection() { Server.Shared.clients.Add(this); }

        public State ConnectionState { get; private set; }
        public bool IsDisposed { get; private set; }
        /// <summary>Reads the game history (GameStateBase) of StatusReport.data.</summary>
        public GameDataTypeModel GameDataModel { get; } = new GameDataTypeModel();

        public event Action ConnectedToServerEvent, DisconnectedFromServerEvent, ReconnectedToServerEvent,
                            CantReconnectToServerEvent, DisconnectedFromDowServer, EmptyGameStatusReportEvent;
        public event Action<AsyncConnectedRequest> AsyncConnectedEvent;
        public event Action<AsyncConnectionErrorRequest> AsyncConnectionErrorEvent;
        public event Action<LobbyEnteredRequest> LobbyEnteredEvent;
        public event Action<LobbyExitedRequest> LobbyExitedEvent;
        public event Action<GameList> LobbyGameListEvent;
        public event Action<List<SmallPlayer>> LobbyPlayerListEvent;
        public event Action<ServerStatisticsRequest> ServerStatisticsEvent;
        public event Action<List<StatusReport>> GameStatusReportAllEvent;
        public event Action<StatusReport> GameStatusReportEvent;
        public event Action<GameCreatedRequest> GameCreatedEvent;
        public event Action<LobbyGameCreatedRequest> LobbyGameCreatedEvent;
        public event Action<LobbyNewPlayerRequest> LobbyNewPlayerEvent;
        public event Action<LobbyPlayerLeftGameRequest> LobbyPlayerLeftGameEvent;
        public event Action<LobbyJoinDeniedRequest> LobbyJoinDeniedEvent;
        public event Action<InvitationAnsweredRequest> InvitationAnsweredEvent;
        public event Action<GameAbortedRequest> GameAbortedEvent;
        public event Action<AsyncBuddyListContentRequest> AsyncBuddyListContentEvent;
        public event Action<AsyncBuddyAddedRequest> AsyncBuddyAddedEvent;
        public event Action<AsyncBuddyPresencePartialUpdateRequest> AsyncBuddyPresencePartialUpdateEvent;
        /// <summary>A move another player of the game sent (game id, message).</summary>
        public event Action<long, IMessage> GameMessageEvent;
        /// <summary>A turn starts (game id, seat id from 1), for every player of the game.</summary>
        public event Action<long, int> PlayerTurnEvent;
        /// <summary>The time left to each seat (game id, one clock a seat in seat order), answering GameClocksRequest.</summary>
        public event Action<long, List<GameClock>> GameClocksEvent;

        // ---- connection and accounts
        public void Connect()
        {
            if (IsDisposed) throw new ObjectDisposedException("ServerConnection");
            ConnectionState = State.connected;
            Post(() => ConnectedToServerEvent?.Invoke());
        }

        /// <summary>The password is the hash the game keeps (uppercase hex MD5).</summary>
        public void AuthenticatePreviousUser(string name, string md5Password, Session session, com.zenmerix.game.push.Devices.Type deviceType, byte[] deviceToken)
        {
            Server.Shared.Login(this, name, md5Password);
        }

        /// <summary>The password is in clear; it is hashed like the game does before it is checked.</summary>
        public void AuthenticateUser(string name, string password, Session session, com.zenmerix.game.push.Devices.Type deviceType, byte[] deviceToken)
        {
            string hash = password == null ? null
                : BitConverter.ToString(MD5.HashData(Encoding.ASCII.GetBytes(password))).Replace("-", string.Empty);
            Server.Shared.Login(this, name, hash);
        }

        public void Disconnect()
        {
            if (ConnectionState == State.disconnected) return;
            outage = 0;
            Server.Shared.Logout(this);
            ConnectionState = State.disconnected;
            Post(() => DisconnectedFromServerEvent?.Invoke());
        }

        /// <summary>Closes the connection for good; pending answers are dropped. Safe to call twice.</summary>
        public void Dispose()
        {
            if (IsDisposed) return;
            Server.Shared.Logout(this);
            Server.Shared.clients.Remove(this);
            ConnectionState = State.disconnected;
            inbox.Clear();
            IsDisposed = true;
        }

        /// <summary>
        /// Stand-in member (the network's part): the link drops and the server forgets the login. With
        /// <paramref name="reconnect"/> the SDK logs in again by itself after <paramref name="updates"/> updates
        /// (AsyncConnectedEvent, then ReconnectedToServerEvent); what the server sent meanwhile is lost. Otherwise it
        /// gives up (CantReconnectToServerEvent, then DisconnectedFromDowServer).
        /// </summary>
        public void LoseConnection(bool reconnect, int updates = 1)
        {
            if (ConnectionState < State.connected) return;
            bool loggedIn = accountId != 0;
            Server.Shared.Logout(this);
            ConnectionState = State.connecting;
            Post(() => DisconnectedFromServerEvent?.Invoke());
            if (reconnect && loggedIn)
            {
                outage = Math.Max(1, updates);
                return;
            }
            ConnectionState = State.disconnected;
            Post(() => CantReconnectToServerEvent?.Invoke());
            Post(() => DisconnectedFromDowServer?.Invoke());
        }

        // ---- lobby and games
        public void EnterLobbyRequest() { Server.Shared.EnterLobby(this); }
        public void ExitLobbyRequest() { Server.Shared.ExitLobby(this); }
        public void AskServerStatisticsRequest(bool subscribe) { if (subscribe) Server.Shared.Statistics(this); }
        public void WhatsNewPussycat() { Server.Shared.Reports(this); }
        public void WhatsNewPussycat(long gameId) { Server.Shared.Report(this, gameId); }
        public void CreateOnlineGame(GameConfiguration conf, string password) { Server.Shared.Create(this, conf, password, null); }
        public void CreateInvitationGame(GameConfiguration conf, List<int> invitedAccountIds) { Server.Shared.Create(this, conf, null, invitedAccountIds); }
        public void LobbyJoinGameRequest(long gameId, string password, object joinData = null) { Server.Shared.Join(this, gameId, password); }
        public void LobbyLeaveGameRequest(long gameId) { Server.Shared.Leave(this, gameId); }
        public void AcceptInvitation(long gameId) { Server.Shared.Answer(this, gameId, true); }
        public void DeclineInvitation(long gameId) { Server.Shared.Answer(this, gameId, false); }
        public void ResumeSyncGameRequest(long gameId) { Server.Shared.Start(this, gameId); }
        public void SwitchedToGameRequest(long gameId) { Server.Shared.Start(this, gameId); }
        /// <summary>Switches to the game this client last created, joined or accepted.</summary>
        public void SwitchedToGameRequest() { Server.Shared.Start(this, lastGameId); }
        public void GameForfeitRequest(long gameId) { Server.Shared.Forfeit(this, gameId); }
        public void GameAbortedConfirmationRequest(long gameId, int seatId) { Server.Shared.ConfirmAbort(this, gameId, seatId); }

        // ---- a running game: moves, turns, clocks, its end. gameData is the game's history (the protobuf of a
        // GameStateBase, given back as StatusReport.data), summaryData its summary ints (StatusReport.summary_data).
        public void SendGameMessage(long gameId, IMessage message, byte[] gameData, byte[] summaryData) { Server.Shared.Move(this, gameId, message, gameData, summaryData); }
        public void EndTurnRequest(long gameId, byte[] gameData, byte[] summaryData) { Server.Shared.EndTurn(this, gameId, gameData, summaryData); }
        public void GameClocksRequest(long gameId) { Server.Shared.Clocks(this, gameId); }
        public void GameOverRequest(long gameId, byte[] gameData, byte[] summaryData) { Server.Shared.GameOver(this, gameId, gameData, summaryData); }
        /// <summary>The player has seen the game's result (it leaves StatusReport.outcome_not_seen).</summary>
        public void GameOutcomeSeenRequest(long gameId) { Server.Shared.OutcomeSeen(this, gameId); }

        // ---- buddies and presence
        public void AsyncBuddyListRequest() { Server.Shared.Buddies(this); }
        public void AddBuddy(int accountId) { Server.Shared.AddBuddy(this, accountId); }
        public void RemoveBuddy(int accountId) { Server.Shared.RemoveBuddy(this, accountId); }
        public void SubscribePresenceServiceRequest() { presenceSubscribed = true; Server.Shared.SendPresence(this, new List<int>(watched)); }
        public void UnsubscribePresenceServiceRequest() { presenceSubscribed = false; }
        public void RegisterPresenceRequest(List<int> accountIds) { watched.UnionWith(accountIds); Server.Shared.SendPresence(this, accountIds); }
        public void UnregisterPresenceRequest(List<int> accountIds) { watched.ExceptWith(accountIds); }

        // ---- main-thread delivery
        void Post(Action answer) { if (!IsDisposed) inbox.Enqueue(answer); }

        /// <summary>Raises the answers that arrived before this call (later ones wait for the next frame).</summary>
        internal void Pump()
        {
            for (int n = inbox.Count; n > 0 && inbox.Count > 0; n--) inbox.Dequeue()();
            if (outage > 0 && --outage == 0 && !IsDisposed)
            {
                ConnectionState = State.connected;
                Server.Shared.Login(this, login, passHash);
                Post(() => ReconnectedToServerEvent?.Invoke());
            }
        }
    }
}
