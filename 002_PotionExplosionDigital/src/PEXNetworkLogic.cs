using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using com.zenmerix;
using com.zenmerix.async;

using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Domain.Message;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;

using PEX.Nordadex.ProtoBuf;
using PotionExplosionDigital.Protobuf;

using LSA.Logic.GenericInfrastructure;

/// <summary>
/// The online side of one match, for PEXLogicBridge: the seats of the current game (Persistence.CurrentGameDetails),
/// whose turn it is, the players' presence and clocks, and the match's causes kept as the game's history (GameState),
/// which goes to the server with each move. The server's answers are turned into the bridge's events; a lost
/// connection is followed by GameplayPlayRealReconnectionManager.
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
	private int account;
	private int activeSeat;
	private List<GameClock> clocks;
	private byte[] summary;

	public PEXNetworkLogic(ServerConnection serverConnection, Persistence persistence)
		: base(serverConnection, persistence)
	{
		PlayersSeats = new List<IPlayerSeat>();
		GameState = new GameStateBase { Events = new List<IEvent>(), NextPlayers = new List<int>(), PlayerSeats = PlayersSeats };
	}

	public int UserLocalId { get { return UserDoWLocalId - 1; } }
	/// <summary>The user's seat (from 1) in the game's report; 0 before the report.</summary>
	public int UserDoWLocalId
	{
		get
		{
			Player me = report == null ? null : report.players.Find(p => p.w_w_w_id == account);
			return me == null ? 0 : me.id;
		}
	}
	/// <summary>The user's account, as it was when the match began (a lost connection clears Persistence's).</summary>
	public int UserDoWUniqueId { get { return account; } }
	/// <summary>
	/// True when this client plays the turn now running for a seat nobody plays (a bot, or a player who left or
	/// forfeited): the client of the lowest seat of the humans still in the game.
	/// </summary>
	public bool ImActiveClient
	{
		get
		{
			IPlayerSeat turn = seat(activeSeat);
			var humans = PlayersSeats.Where(played).Select(s => s.LocalId);
			return turn != null && !played(turn) && humans.Any() && humans.Min() == UserDoWLocalId;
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
		account = Persistence.ConnectedPlayer.w_w_w_id;
		reconnection = new GameplayPlayRealReconnectionManager(ServerConnection, Persistence);
		reconnection.GameHistory = GameState;
		reconnection.GameReconnecting += () => { if (RestoringConnection != null) RestoringConnection(); };
		reconnection.GameReconnected += reconnected;
		reconnection.Register();

		presence = new PlayerPresenceMonitor(ServerConnection, Persistence);
		presence.PresenceUpdated += () => { if (PlayerPresenceUpdatedEvent != null) PlayerPresenceUpdatedEvent(PlayersSeats.Select(s => GetPlayerPresenceState(s.LocalId - 1)).ToArray()); };
		presence.Register();

		ServerConnection.GameAbortedEvent += serverGameAborted;
		ServerConnection.LobbyPlayerLeftGameEvent += serverPlayerLeft;
		ServerConnection.GameMessageEvent += serverGameMessage;
		ServerConnection.PlayerTurnEvent += serverPlayerTurn;
		ServerConnection.GameClocksEvent += serverGameClocks;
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
		ServerConnection.GameMessageEvent -= serverGameMessage;
		ServerConnection.PlayerTurnEvent -= serverPlayerTurn;
		ServerConnection.GameClocksEvent -= serverGameClocks;
		if (reconnection != null)
			reconnection.Dispose();
		if (presence != null)
			presence.Dispose(true);
	}

	public void InitPlayerOrder(int activePlayer, int playerNum)
	{
		activeSeat = activePlayer;
		GameState.NextPlayers = Enumerable.Range(0, playerNum).Select(i => (activePlayer + i) % playerNum + 1).ToList();
	}

	/// <summary>The history is made the match's causes, in order, then the server is asked for the ones missing here.</summary>
	public void TrySync(List<GameEvent> history)
	{
		setHistory(history);
		reconnection.ReSync();
	}

	/// <summary>A cause played on another device, added to the history.</summary>
	public void RegisterCause(Cause cause)
	{
		GameState.Events.Add(networkEvent(cause));
	}

	/// <summary>
	/// A cause played here goes to the others, numbered <paramref name="serial"/>, with the history (the causes
	/// applied before it, then it) and the summary (skill tokens left, then the scores).
	/// </summary>
	public void SendCause(Cause cause, int serial, List<GameEvent> history, int[] tokensThenScores)
	{
		setHistory(history);
		GameState.Events.Add(networkEvent(cause));
		summary = bytes(tokensThenScores);
		ServerConnection.SendGameMessage(GameId, new NetworkMessage(payload(cause), serial), historyData(), summary);
	}

	/// <summary>The turn ends; the server gives it to the next seat and tells every player (PlayerTurnStart).</summary>
	public void EndTurn(int[] tokensThenScores)
	{
		summary = bytes(tokensThenScores);
		ServerConnection.EndTurnRequest(GameId, historyData(), summary);
	}

	/// <summary>The server records the end: the history and the summary, skill tokens left then the final scores.</summary>
	public void GameOver(PEXGraphicEventGameOver gameOver)
	{
		IsGameOver = true;
		int tokens = summary == null ? 0 : BitConverter.ToInt32(summary, 0);
		int[] scores = gameOver.Results.OrderBy(r => r.localId).Select(r => r.finalScore).ToArray();
		ServerConnection.GameOverRequest(GameId, historyData(), bytes(new[] { tokens }.Concat(scores).ToArray()));
	}

	/// <summary>The user has seen the result.</summary>
	public void ConfirmGameOver()
	{
		IsGameOver = true;
		ServerConnection.GameOutcomeSeenRequest(GameId);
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

	/// <summary>Asks the server for the clocks; PlayerClockRefreshAvailable tells when they are in.</summary>
	public void RefreshPlayersClock()
	{
		ServerConnection.GameClocksRequest(GameId);
	}

	/// <summary>Milliseconds left to the seat, as the server last told; null with no time limit.</summary>
	public GameClock GetPlayerClock(int seat)
	{
		return clocks != null && seat >= 0 && seat < clocks.Count ? clocks[seat] : null;
	}

	/// <summary>0 for this device's seat, otherwise the presence monitor's state of the seat's account (3 present, 1 absent).</summary>
	public int GetPlayerPresenceState(int seat)
	{
		IPlayerSeat s = this.seat(seat);
		if (seat == UserLocalId || s == null || presence == null)
			return 0;
		return presence.GetPlayerPresenceState(s.DoWPlayer.w_w_w_id);
	}

	public List<GameEvent> GameStateAsGameEventList()
	{
		return GameState.Events.OfType<NetworkEvent>().Select(e => (GameEvent)new Cause(e.payload.id, (int[])e.payload.parameters.Clone())).ToList();
	}

	private IPlayerSeat seat(int index)
	{
		return PlayersSeats.Find(s => s.LocalId == index + 1);
	}

	private static bool played(IPlayerSeat s)
	{
		return !s.DoWPlayer.is_bot && s.Online;
	}

	private void setHistory(List<GameEvent> history)
	{
		GameState.Events.Clear();
		GameState.Events.AddRange(history.OfType<Cause>().Select(c => (IEvent)networkEvent(c)));
	}

	private static GeneralPurposeEvent payload(GameEvent e)
	{
		return new GeneralPurposeEvent { id = e.id, parameters = (int[])e.parameters.Clone(), purpose = EventPurpose.INGAME };
	}

	private static NetworkEvent networkEvent(GameEvent e)
	{
		return new NetworkEvent { PlayerLocalID = e.parameters[0], Time = DateTime.UtcNow.Ticks, payload = payload(e) };
	}

	private byte[] historyData()
	{
		var stream = new MemoryStream();
		ServerConnection.GameDataModel.Serialize(stream, GameState);
		return stream.ToArray();
	}

	private static byte[] bytes(int[] values)
	{
		return values.SelectMany(BitConverter.GetBytes).ToArray();
	}

	/// <summary>The seats of the report; the first report of the game also gives the history and the turn.</summary>
	private void serverGameStatusReport(StatusReport r)
	{
		if (r.game_id != GameId)
			return;
		bool first = report == null;
		readReport(r);
		if (!first)
			return;
		if (r.data != null && r.data.Length > 0)
			using (var stream = new MemoryStream(r.data))
				GameState = (GameStateBase)ServerConnection.GameDataModel.Deserialize(stream, null, typeof(GameStateBase));
		GameState.PlayerSeats = PlayersSeats;
		reconnection.GameHistory = GameState;
		monitorPresence();

		if (RefreshGameStatusEvent != null)
			RefreshGameStatusEvent(r);
		if (PlayerTurnStart != null)
			PlayerTurnStart(activeSeat, ImActiveClient);
	}

	private void readReport(StatusReport r)
	{
		report = r;
		Persistence.CurrentGameDetails = r;
		PlayersSeats.Clear();
		PlayersSeats.AddRange(r.players.ConvertAll(p => p.w_w_w_id == account
			? (IPlayerSeat)new LocalPlayerSeat(p) : new DistantPlayerSeat(p, p.is_active && !r.left_players.Contains(p.id) && !r.forfeiters.Contains(p.id))));
		activeSeat = r.active_player - 1;
	}

	private void monitorPresence()
	{
		presence.AddToMonitorList(report.players.Where(p => !p.is_bot && p.w_w_w_id != account).Select(p => p.w_w_w_id).ToList());
		presence.StartMonitoring();
	}

	private void serverGameMessage(long gameId, IMessage message)
	{
		if (gameId == GameId && message is NetworkMessage && GameEventReceived != null)
			GameEventReceived((NetworkMessage)message);
	}

	private void serverPlayerTurn(long gameId, int seatId)
	{
		if (gameId != GameId)
			return;
		activeSeat = seatId - 1;
		if (PlayerTurnStart != null)
			PlayerTurnStart(activeSeat, ImActiveClient);
	}

	private void serverGameClocks(long gameId, List<GameClock> seatClocks)
	{
		if (gameId != GameId)
			return;
		clocks = seatClocks;
		if (PlayerClockRefreshAvailable != null)
			PlayerClockRefreshAvailable();
	}

	private void serverGameAborted(GameAbortedRequest request)
	{
		if (request.game_id == GameId && GameAbortedEvent != null)
			GameAbortedEvent(request);
	}

	/// <summary>A player who left (or forfeited) no longer plays the seat: the active client's AI does, from now if it has the turn.</summary>
	private void serverPlayerLeft(LobbyPlayerLeftGameRequest request)
	{
		if (request.game.game_id != GameId)
			return;
		IPlayerSeat left = seat(request.leaving_player.id - 1);
		if (left == null)
			return;
		left.Online = false;
		var quit = left.LocalId == UserDoWLocalId ? LocalPlayerQuitGameEvent : OtherPlayerQuitGameEvent;
		if (quit != null)
			quit(left, PlayerTimeoutRequest.PlayerStatus.playerStatus_offline);
		if (left.LocalId == activeSeat + 1 && PlayerTurnStart != null)
			PlayerTurnStart(activeSeat, ImActiveClient);
	}

	/// <summary>
	/// After a drop (or a TrySync): the seats, the turn, the history and the causes missed meanwhile; or the user's
	/// time ran out; or no connection (LostConnection: the match cannot go on). A drop itself only says
	/// RestoringConnection, as the SDK reconnects by itself.
	/// </summary>
	private void reconnected(ReconnectionResult result, GameStateBase history, Cause[] missed, StatusReport r)
	{
		if (result == ReconnectionResult.Successfull)
		{
			if (r != null)
				readReport(r);
			if (history != null)
			{
				GameState = history;
				GameState.PlayerSeats = PlayersSeats;
			}
			monitorPresence();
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
