/*
 * Watches a game's server connection and turns its disconnect, reconnect and status-report events
 * into the GameDisconnected, GameReconnecting and GameReconnected callbacks. Register subscribes
 * to the connection and Dispose unsubscribes, and a private state field decides which incoming
 * events are acted on. After a disconnect, a reconnect asks the server for the game status. The
 * report that comes back decides the outcome: failed, timed out, or successful with the replay
 * events not yet in GameHistory. ReSync runs that same disconnect-then-reconnect path on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RentaBex.PlayReal.Plugin;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;

using com.zenmerix.async;

using PEX.Nordadex.ProtoBuf;
using PEX.Extentions;

using PotionExplosionDigital;
using PotionExplosionDigital.Protobuf;

using LSA.Logic.GenericInfrastructure;

public class GameplayPlayRealReconnectionManager
{
    public GameplayPlayRealReconnectionManager(ServerConnection sConnection, Persistence persistence)
    {
        this.sConn = sConnection;
        // The game id is read once here, and status and switch requests send it. Later reports
        // that replace CurrentGameDetails do not change it.
        this.gameId = persistence.CurrentGameDetails.game_id;
        this.persistence = persistence;
        this.state = State.Unregistered;
    }

    public Action GameDisconnected;
    public Action GameReconnecting;
    public Action<ReconnectionResult, GameStateBase, Cause[], StatusReport> GameReconnected;       
    /// <summary>
    /// Must be non-null before a status report carrying data arrives, because its event list is
    /// filtered in place there.
    /// </summary>
    public GameStateBase GameHistory { get; set; }
    public bool IsConnected { get { return state == State.Connected; } }

    public void Register()
    {
        // Subscribes only from the Unregistered state, so repeated calls add no duplicate
        // handlers.
        if (state == State.Unregistered)
        {
            sConn.DisconnectedFromServerEvent += SC_DisconnectedFromServerEvent;
            sConn.ReconnectedToServerEvent += SC_ReconnectedToServerEvent;
            sConn.CantReconnectToServerEvent += SC_CantReconnectToServerEvent;
            sConn.GameStatusReportEvent += SC_GameStatusReportEvent;       
            sConn.EmptyGameStatusReportEvent += SC_EmptyGameStatusReportEvent;
            state = State.Connected;
        }              
    }

    public void Dispose()
    {
        if (state != State.Disposed)
        {
            sConn.DisconnectedFromServerEvent -= SC_DisconnectedFromServerEvent;
            sConn.ReconnectedToServerEvent -= SC_ReconnectedToServerEvent;
            sConn.CantReconnectToServerEvent -= SC_CantReconnectToServerEvent;
            sConn.GameStatusReportEvent -= SC_GameStatusReportEvent;
            sConn.EmptyGameStatusReportEvent -= SC_EmptyGameStatusReportEvent;
            state = State.Disposed;
        }
    }

    #region Private stuff

    #region Events from Server

    void SC_DisconnectedFromServerEvent()
    {
        // Both callbacks fire on every disconnect, and the Disconnected state is what lets the
        // next reconnect and status report be handled.
        state = State.Disconnected;
        if (GameDisconnected != null) { GameDisconnected(); }
        if (GameReconnecting != null) { GameReconnecting(); }
    }

    void SC_ReconnectedToServerEvent()
    {
        // A reconnect is ignored unless a disconnect came first. The server's answer to the status
        // request arrives through the status-report handlers below.
        if (state == State.Disconnected)
        {
            PlayRealManager.Instance.Persistence.GameType = GameType.RECONNECTABLE_GAME;
            // Ask game status
            sConn.WhatsNewPussycat(gameId);
        }
    }

    void SC_CantReconnectToServerEvent()
    {
        state = State.Disconnected;
        if (GameReconnected != null) { GameReconnected(ReconnectionResult.Failed, null, null, null); }
    }

    void SC_EmptyGameStatusReportEvent()
    {
        // An empty report counts as a timed-out game and carries no history.
        if (state == State.Disconnected) { state = State.Connected; }
        if (GameReconnected != null) { GameReconnected(ReconnectionResult.SuccessfullGameTimedOut, null, null, null); }
    }

    void SC_GameStatusReportEvent(StatusReport report)
    {
        // Only the first report after a disconnect is processed, because the state flips to
        // Connected straight away and later reports fall through.
        if (state == State.Disconnected)
        {
        	state = State.Connected;
			// If the local player timed out or forfeited, the game is reported as timed out, and
			// the report is neither stored nor replayed.
			if (report.timed_out_players.Contains(persistence.ConnectedPlayer.id) || report.forfeiters.Contains(persistence.ConnectedPlayer.id))
			{
				if (GameReconnected != null) { GameReconnected(ReconnectionResult.SuccessfullGameTimedOut, null, null, null); }
			}
			else
			{
				PlayRealManager.Instance.Persistence.CurrentGameDetails = report;
				sConn.SwitchedToGameRequest(gameId);

				byte[] gameHistory = report.data;
				if (gameHistory != null && gameHistory.Length > 0)
				{
                    using (var stream = new MemoryStream(gameHistory))
                    {
                        GameStateBase received = null;
                        received = (GameStateBase)sConn.GameDataModel.Deserialize(stream, received, typeof(GameStateBase));
                        received.CheckGameState();
                        // Both lists are cut down to REPLAY events before their counts are
                        // compared; GameHistory's existing list is trimmed in place.
                        received.Events.RemoveAll(ievent =>
                        {
                            return (ievent as NetworkEvent).payload.purpose != EventPurpose.REPLAY;
                        });
                        GameHistory.Events.RemoveAll(ievent =>
                        {
                            return (ievent as NetworkEvent).payload.purpose != EventPurpose.REPLAY;
                        });
                        printReceived(received);
						// Events past the old count are treated as new: with 5 known and 8
						// received, indexes 5 to 7 become Causes carrying copies of their
						// parameters.
						if (received.Events.Count >= GameHistory.Events.Count)
						{
							var oldEvents = GameHistory.Events.ConvertAll(e => e as NetworkEvent);
							List<Cause> news = new List<Cause>();
							for (int i = 0; i < received.Events.Count; i++)
							{
								var newEvent = received.Events[i] as NetworkEvent;
								if (i < oldEvents.Count) { continue; }//This event is known
								if (newEvent.payload.purpose == EventPurpose.REPLAY)
								{
									news.Add(new Cause(newEvent.payload.id, newEvent.payload.parameters.Duplicate()));
								}
							}
							GameHistory = received;
							// Notify
							if (GameReconnected != null) { GameReconnected(ReconnectionResult.Successfull, received, news.ToArray(), report); }
						}
						else
						{
							// A shorter received history still replaces the local one, but no new
							// causes are reported.
							GameHistory = received;
							// Notify
							if (GameReconnected != null) { GameReconnected(ReconnectionResult.Successfull, received, (new Cause[0]), report); }
						}
                    }
                }
                else
                {
                    // Without history data the report is still a success, passed on with a null
                    // game state.
                    if (GameReconnected != null) { GameReconnected(ReconnectionResult.Successfull, null, (new Cause[0]), report); }
                }	
			}
		}
    }

    void printReceived(GameStateBase received)
    {
        int i = 0;
        foreach (var ievent in received.Events)
        {
            if (ievent is NetworkEvent) 
            {
                var networkEvent = ievent as NetworkEvent;
                if (networkEvent.payload.purpose == EventPurpose.REPLAY) { continue; }
            }
        }
    }

    #endregion

    #region Internal methods

    public void ReSync()
    {
        // Setting the Disconnected state first makes the reconnect handler request a fresh status
        // report even while connected.
        SC_DisconnectedFromServerEvent();
        SC_ReconnectedToServerEvent();
    }

    #endregion

    #region enums

    /// <summary>
    /// Register acts only from Unregistered; Dispose sets Disposed, and calling it again does
    /// nothing.
    /// </summary>
    enum State
    {
        Unregistered = 0,
        Connected = 1,
        Disconnected = 2,
        Disposed = 3
    }

    #endregion

    #endregion

    #region Members

    ServerConnection sConn;
    long gameId;
    Persistence persistence;

    State state;

    #endregion
}
