using System;
using System.Collections.Generic;
using System.Linq;

using com.zenmerix;
using com.zenmerix.async;

using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;

using PEX.Nordadex.ProtoBuf;
using PotionExplosionDigital.Protobuf;

using LSA.Logic.GenericInfrastructure;

/// <summary>
/// The online side of one match, for PEXLogicBridge: the seats and history of the current game
/// (Persistence.CurrentGameDetails), whose turn it is, the players' presence and clocks, the moves played
/// here (kept as the game's history, GameState) and the server's answers turned into the bridge's events.
/// Seats are 1-based on the server (Player.id) and 0-based in the match (UserLocalId).
/// </summary>
public class PEXNetworkLogic : LogicBase, IDisposable
{
	public event Action<int[]> PlayerPresenceUpdatedEvent;
	public event Action<StatusReport> RefreshGameStatusEvent;
	public event Action<GameAbortedRequest> GameAbortedEvent;
	public event Action<IPlayerSeat, PlayerTimeoutRequest.PlayerStatus> OtherPlayerQuitGameEvent;
	public event Action<IPlayerSeat, PlayerTimeoutRequest.PlayerStatus> LocalPlayerQuitGameEvent;
	public event Action<IPlayerSeat> PlayerJoinGameEvent;
	public event Action<NetworkMessage> GameEventReceived;
	public event Action<int, bool> PlayerTurnStart;
	public event Action PlayerClockRefreshAvailable;
	public event Action LostConnection;
	public event Action RestoringConnection;
	public event Action<Cause[]> ConnectionRestored;
	public event Action ConnectionRestoredOnTimeout;

	private GameplayPlayRealReconnectionManager reconnection;
	private PlayerPresenceMonitor presence;
	private StatusReport report;
	private int activeSeat;
	private long turnStartTime;
	private int[] lastSummary;

	public PEXNetworkLogic(ServerConnection serverConnection, Persistence persistence)
		: base(serverConnection, persistence)
	{
		PlayersSeats = new List<IPlayerSeat>();
		GameState = new GameStateBase { Events = new List<IEvent>(), NextPlayers = new List<int>(), PlayerSeats = new List<IPlayerSeat>() };
	}

	public int UserLocalId { get { return UserDoWLocalId - 1; } }
	/// <summary>The user's seat (from 1): the one the game's report gives the user's account, else the connected player's.</summary>
	public int UserDoWLocalId
	{
		get
		{
			Player me = report == null ? null : report.players.Find(p => p.w_w_w_id == UserDoWUniqueId);
			return me != null ? me.id : Persistence.ConnectedPlayer == null ? 0 : Persistence.ConnectedPlayer.id;
		}
	}
	public int UserDoWUniqueId { get { return Persistence.ConnectedPlayer == null ? -1 : Persistence.ConnectedPlayer.w_w_w_id; } }
	/// <summary>The client that plays the bots and the seats left empty: the human at the lowest seat still in the game.</summary>
	public bool ImActiveClient
	{
		get
		{
			var humans = PlayersSeats.Where(s => s.DoWPlayer != null && !s.DoWPlayer.is_bot && s.Online).Select(s => s.LocalId);
			return humans.Any() && humans.Min() == UserDoWLocalId;
		}
	}
	public bool IsGameOver { get; set; }
	public bool IsConnected { get { return reconnection != null && reconnection.IsConnected; } }
	public List<IPlayerSeat> PlayersSeats { get; private set; }
	public IEnumerable<int> GetPlayersIds { get { return PlayersSeats.Select(s => s.LocalId); } }
	public GameStateBase GameState { get; private set; }

	private long GameId { get { return Persistence.CurrentGameDetails == null ? 0 : Persistence.CurrentGameDetails.game_id; } }

	public void Init()
	{
		reconnection = new GameplayPlayRealReconnectionManager(ServerConnection, Persistence);
		reconnection.GameHistory = GameState;
		reconnection.GameDisconnected += () => { if (LostConnection != null) LostConnection(); };
		reconnection.GameReconnecting += () => { if (RestoringConnection != null) RestoringConnection(); };
		reconnection.GameReconnected += reconnected;
		reconnection.Register();

		presence = new PlayerPresenceMonitor(ServerConnection, Persistence);
		presence.PresenceUpdated += () => { if (PlayerPresenceUpdatedEvent != null) PlayerPresenceUpdatedEvent(presenceStates()); };
		presence.Register();

		ServerConnection.GameAbortedEvent += serverGameAborted;
		ServerConnection.LobbyPlayerLeftGameEvent += serverPlayerLeft;
	}

	/// <summary>Asks the server for the game's report; its answer sets the seats, the history and the turn.</summary>
	public void StartListening()
	{
		ServerConnection.GameStatusReportEvent += serverGameStatusReport;
		ServerConnection.SwitchedToGameRequest(GameId);
		ServerConnection.WhatsNewPussycat(GameId);
	}

	public void Dispose()
	{
		ServerConnection.GameStatusReportEvent -= serverGameStatusReport;
		ServerConnection.GameAbortedEvent -= serverGameAborted;
		ServerConnection.LobbyPlayerLeftGameEvent -= serverPlayerLeft;
		if (reconnection != null)
			reconnection.Dispose();
		if (presence != null)
			presence.Dispose(true);
	}

	public void InitPlayerOrder(int activePlayer, int playerNum)
	{
		activeSeat = activePlayer;
		GameState.NextPlayers = Enumerable.Range(0, playerNum).Select(i => (activePlayer + i) % playerNum + 1).ToList();
		turnStartTime = DateTime.UtcNow.Ticks;
	}

	/// <summary>The history is made equal to the match's causes, in order.</summary>
	public void TrySync(List<GameEvent> history)
	{
		GameState.Events = history.Where(e => e is Cause).Select(e => (IEvent)networkEvent(e)).ToList();
	}

	/// <summary>A cause played on another device, added to the history.</summary>
	public void RegisterCause(Cause cause)
	{
		GameState.Events.Add(networkEvent(cause));
	}

	/// <summary>A cause played here: added to the history with the summary (skill tokens left, then the scores).</summary>
	public void SendCause(Cause cause, int serial, List<GameEvent> history, int[] tokensThenScores)
	{
		if (GameState.Events.Count < serial)
			GameState.Events.Add(networkEvent(cause));
		lastSummary = tokensThenScores;
	}

	/// <summary>The turn passes to the next seat in order; a bot's turn or an empty seat's is played by the active client.</summary>
	public void EndTurn(int[] tokensThenScores)
	{
		lastSummary = tokensThenScores;
		int seats = Math.Max(1, PlayersSeats.Count);
		activeSeat = (activeSeat + 1) % seats;
		turnStartTime = DateTime.UtcNow.Ticks;
		IPlayerSeat next = PlayersSeats.Find(s => s.LocalId == activeSeat + 1);
		bool playAI = ImActiveClient && next != null && (next.DoWPlayer == null || next.DoWPlayer.is_bot || !next.Online);
		if (PlayerTurnStart != null)
			PlayerTurnStart(activeSeat, playAI);
	}

	public void GameOver(PEXGraphicEventGameOver gameOver)
	{
		IsGameOver = true;
	}

	public void ConfirmGameOver()
	{
		IsGameOver = true;
	}

	public void Forfeit()
	{
		ServerConnection.GameForfeitRequest(GameId);
	}

	public void Leave()
	{
		ServerConnection.LobbyLeaveGameRequest(GameId);
	}

	public void AddBuddy(int dowUid)
	{
		ServerConnection.AddBuddy(dowUid);
	}

	public void RefreshPlayersClock()
	{
		if (PlayerClockRefreshAvailable != null)
			PlayerClockRefreshAvailable();
	}

	/// <summary>
	/// Milliseconds left in the turn (the game's time limit is in seconds) of the seat that plays now; the others
	/// have the whole time. Null with no time limit.
	/// </summary>
	public GameClock GetPlayerClock(int seat)
	{
		if (report == null || report.configuration.timeout <= 0)
			return null;
		int limit = report.configuration.timeout * 1000;
		if (seat != activeSeat)
			return new GameClock { remaining = limit };
		int elapsed = (int)TimeSpan.FromTicks(DateTime.UtcNow.Ticks - turnStartTime).TotalMilliseconds;
		return new GameClock { remaining = Math.Max(0, limit - elapsed) };
	}

	/// <summary>0 for this device's seat, otherwise the presence monitor's state of the seat's account (3 present, 1 absent).</summary>
	public int GetPlayerPresenceState(int seat)
	{
		IPlayerSeat s = PlayersSeats.Find(p => p.LocalId == seat + 1);
		if (seat == UserLocalId || s == null || s.DoWPlayer == null || presence == null)
			return 0;
		return presence.GetPlayerPresenceState(s.DoWPlayer.w_w_w_id);
	}

	public List<GameEvent> GameStateAsGameEventList()
	{
		return GameState.Events.OfType<NetworkEvent>().Select(e => (GameEvent)new Cause(e.payload.id, (int[])e.payload.parameters.Clone())).ToList();
	}

	private NetworkEvent networkEvent(GameEvent e)
	{
		return new NetworkEvent {
			PlayerLocalID = e.parameters.Length > 0 ? e.parameters[0] : UserLocalId,
			Time = DateTime.UtcNow.Ticks,
			payload = new GeneralPurposeEvent { id = e.id, parameters = (int[])e.parameters.Clone(), purpose = EventPurpose.INGAME }
		};
	}

	private int[] presenceStates()
	{
		return PlayersSeats.Select(s => GetPlayerPresenceState(s.LocalId - 1)).ToArray();
	}

	private void serverGameStatusReport(StatusReport r)
	{
		if (r.game_id != GameId)
			return;
		report = r;
		Persistence.CurrentGameDetails = r;
		PlayersSeats = r.players.ConvertAll(p => p.w_w_w_id == UserDoWUniqueId
			? (IPlayerSeat)new LocalPlayerSeat(p) : new DistantPlayerSeat(p, p.is_active && !r.left_players.Contains(p.id)));
		GameState.PlayerSeats = PlayersSeats;
		if (r.data != null && r.data.Length > 0)
			using (var stream = new System.IO.MemoryStream(r.data))
				GameState = (GameStateBase)ServerConnection.GameDataModel.Deserialize(stream, null, typeof(GameStateBase));
		reconnection.GameHistory = GameState;
		activeSeat = r.active_player - 1;
		turnStartTime = DateTime.UtcNow.Ticks;

		presence.AddToMonitorList(r.players.Where(p => !p.is_bot && p.w_w_w_id != UserDoWUniqueId).Select(p => p.w_w_w_id).ToList());
		presence.StartMonitoring();

		if (RefreshGameStatusEvent != null)
			RefreshGameStatusEvent(r);
		IPlayerSeat active = PlayersSeats.Find(s => s.LocalId == r.active_player);
		if (PlayerTurnStart != null)
			PlayerTurnStart(activeSeat, ImActiveClient && active != null && (active.DoWPlayer.is_bot || !active.Online));
	}

	private void serverGameAborted(GameAbortedRequest request)
	{
		if (request.game_id == GameId && GameAbortedEvent != null)
			GameAbortedEvent(request);
	}

	private void serverPlayerLeft(LobbyPlayerLeftGameRequest request)
	{
		if (request.game.game_id != GameId)
			return;
		IPlayerSeat seat = PlayersSeats.Find(s => s.LocalId == request.leaving_player.id);
		if (seat == null)
			return;
		seat.Online = false;
		var quit = seat.LocalId == UserDoWLocalId ? LocalPlayerQuitGameEvent : OtherPlayerQuitGameEvent;
		if (quit != null)
			quit(seat, PlayerTimeoutRequest.PlayerStatus.playerStatus_offline);
	}

	private void reconnected(ReconnectionResult result, GameStateBase history, Cause[] missed, StatusReport r)
	{
		if (result == ReconnectionResult.Successfull)
		{
			if (history != null)
				GameState = history;
			if (ConnectionRestored != null)
				ConnectionRestored(missed);
		}
		else if (result == ReconnectionResult.SuccessfullGameTimedOut)
		{
			if (ConnectionRestoredOnTimeout != null)
				ConnectionRestoredOnTimeout();
		}
		else if (LostConnection != null)
			LostConnection();
	}
}
