/*
 * Connects a potion-game rules engine (PEDigitalRulez) to the game's graphics layer and, when
 * online, to the network. The Play coroutine starts or resumes a match, then playCycle walks a
 * queue of rulebook consequences. It turns each one into PEXGraphicEvent objects and, at every
 * wait point, collects the next causes from a local human, a local AI engine, an AI playing for an
 * online seat, or the network; each cause goes back into the rulebook and its new consequences
 * join the queue. The methods share the rulebook snapshot, the integer gamePhase (setup state or
 * whose turn was last rendered), the active bridgeSequence, the per-seat playersBridgeMaps that
 * translate rulebook ids into screen slots, and the WaitingPlayerCause slot with its inputBuffer.
 * Online, network callbacks supply the configuration and incoming causes and decide when this
 * client plays a seat on the fly. The expected order is construction, a subscriber on
 * DirectGraphicInput, Play, and then Dispose, Forfeit or Leave.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using PotionExplosionDigital.Rules;
using com.zenmerix;
using System.Text;
using PEX.Extentions;
using System;
using PotionExplosionDigital.AI;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Manager;
using PEX;
using RentaBex.PlayReal.Plugin.Domain.Players;
using RentaBex.PlayReal.Plugin.Domain;
using PEX.Nordadex.ProtoBuf;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using LSA.Logic.GenericInfrastructure;
using System.Linq;


public class PEXLogicBridge
{
    /// <summary>
    /// Values stored in gamePhase. The playing values are Playing_P0 plus a seat's local id, so
    /// with player 2 active the phase is 2 + 2 = 4 (Playing_P2). The phase therefore also records
    /// whose turn the bridge rendered last.
    /// </summary>
    private struct GamePhase
    {
        public const int Initializing = 0;
        public const int Starting = 1;
        public const int Playing_P0 = 2;
        public const int Playing_P1 = 3;
        public const int Playing_P2 = 4;
        public const int Playing_P3 = 5;
		
		public const int WaitingConfiguration = 11;
		public const int WaitingFirstPlayer = 12;

        /// <summary>
        /// Mirrors the integer constants value for value, so a phase number can be cast to a
        /// readable name.
        /// </summary>
        public enum Description
        {
            Initializing,
            Starting,
            Playing_P0,
            Playing_P1,
            Playing_P2,
            Playing_P3,
            WaitingConfiguration = 11,
            WaitingFirstPlayer = 12
        }

    }

    /// <summary>
    /// Passed to AbortGameRequest: NoMorePlayers when the server aborts a game that includes this
    /// user, Timeout when this user is reported offline or the connection comes back after a
    /// timeout, and LostConnection when the network layer drops.
    /// </summary>
    public enum AbortReason {
        NoMorePlayers,
        Timeout,
        LostConnection
    }

    /// <summary>
    /// Passed to ReconnectionStatusUpdate while the network layer restores a connection
    /// (Reconnecting) and once it is back (Success).
    /// </summary>
    public enum ReconnectionState {
        Reconnecting,
        Success
    }

    /// <summary>
    /// Bit flags combined with | and passed to updateProfiles, which tests each bit on its own. For
    /// example Score | Details is 2 | 4 = 6, which refreshes scores and details but not basic info.
    /// Adding OptDirect (8) sends the resulting events through DirectGraphicInput instead of
    /// graphicInput.
    /// </summary>
    private struct ProfilesUpdate {
        public static readonly int Basic_info = 1;
        public static readonly int Score = 2;
        public static readonly int Details = 4;
        public static readonly int OptDirect = 8;
    }

    /// <summary>
    /// Several call sites invoke DirectGraphicInput without a null check, including the start,
    /// resume and closed-game paths reached from Play, so a subscriber has to be attached before
    /// Play runs.
    /// </summary>
    public event Action<PEXGraphicEvent> DirectGraphicInput;
    public event Action<AbortReason> AbortGameRequest;
    public event Action<ReconnectionState> ReconnectionStatusUpdate;

    /// <summary>
    /// Created in Play from config. Every snapshot read in this class goes through
    /// rulebook.Snapshot, so most methods need Play to have reached that point first.
    /// </summary>
    private PEDigitalRulez rulebook;
    /// <summary>
    /// Public and replaced as a whole by Network_RefreshGameStatusEvent when an online game is
    /// still waiting for its configuration.
    /// </summary>
    public PEDRulezConfiguration config;

    /// <summary>
    /// Local ids of seats whose causes come from an AIPlayer in ais. Membership also controls
    /// masking, interactability and which seat's board is shown. Every add or remove here is paired
    /// with the same change on ais, so the two must stay in step.
    /// </summary>
    private HashSet<int> aiIdList;
    /// <summary>
    /// Bot codes decoded from the online configuration block, one per bot seat, consumed in seat
    /// order as bot entries are met in the player report.
    /// </summary>
    private int[] botConfig;

    /// <summary>
    /// History of applied causes, created in Play. Its Count also serves as the network serial:
    /// SendCause receives Count + 1, and Network_GameEventReceived drops messages whose serial is
    /// below Count.
    /// </summary>
    public List<GameEvent> gameStateEvents;

	private Dictionary<int, AIPlayer> ais;
	/// <summary>
	/// One AI seat. aiInstance stays null until initAI builds it from aiType. generatesBatch lets
	/// playCycle apply a multi-cause play through its batch path. aiRole LOCAL_REPLACEMENT makes
	/// the seat still count as interactable in generatePEXGraphicEventsForWaitConsequence.
	/// </summary>
	private class AIPlayer
	{
		public PEAIBackbone aiInstance;
		public bool generatesBatch;
		public int aiType;

		public AIRoles aiRole;
		public TutorialManager tutorialRef;
	}

    /// <summary>
    /// Wrapper built in the constructor; every graphic event produced here should go through it so
    /// the debug flask event travels alongside.
    /// </summary>
    private Action<PEXGraphicEvent> graphicInput;

	private GameInstance game;
    private PEXNetworkLogic networkLogic;
	private PEXCauseMakerHelper cMakerHelper;
    /// <summary>
    /// Created on first read. Play sets Rulebook and AutofillFunction on the backing field itself,
    /// so this getter has to have run once before Play for the field to exist.
    /// </summary>
    public PEXCauseMakerHelper CauseMakerHelper
    {
        get
        {
            if ( cMakerHelper == null )
                cMakerHelper = new PEXCauseMakerHelper();
            return cMakerHelper;
        }
    }
    private PEXGEMaker pexgeMaker;
    /// <summary>
    /// Shared by every AI engine built in initAI and by GenerateAutofill. Play turns
    /// SimulateAutomaticBrew off before any AI is created.
    /// </summary>
    private PEDigitalRulesSimulator simulator;

    private int playerWithClearance;
	/// <summary>
	/// Multi-step graphic sequence opened by a pick cause or a fantasy potion cause. While set, it
	/// consumes matching consequences until it can no longer continue; it is then finalized and set
	/// back to null. An invalid result also clears it.
	/// </summary>
	private IBridgeSequence bridgeSequence;

	/// <summary>
	/// Per-seat translation between rulebook potion ids and on-screen slots, indexed by local id.
	/// It is created in the constructor offline or in Network_RefreshGameStatusEvent online, and
	/// replaced from the loader when a saved game resumes.
	/// </summary>
	private PEXLogicBridgePlayerMaps[] playersBridgeMaps;

    private int gamePhase;
    /// <summary>
    /// True when the single handoff slot is empty. Callers check it before writing a new cause into
    /// WaitingPlayerCause.
    /// </summary>
    public bool IsWaitingSlotFree { get { return WaitingPlayerCause == null; } }
    /// <summary>
    /// One-cause handoff between input sources (UI, network) and playCycle, which takes the value
    /// at a human or remote wait point and clears it after queuing it for the rulebook.
    /// </summary>
    public Cause WaitingPlayerCause { private get; set; }
    private Consequence lastInteractionWaitTrigger;

    /// <summary>
    /// FIFO for causes that arrive while the slot is busy, or that are replayed after a
    /// reconnection; playCycle moves them into WaitingPlayerCause one at a time, in arrival order.
    /// </summary>
    private ElementQueue<Cause> inputBuffer;
    /// <summary>
    /// Reading dequeues, so each read consumes one cause and returns null when the buffer is empty;
    /// writing enqueues the value as given.
    /// </summary>
    public Cause QueuedWaitingPlayerCause
    {
        private get
        {
            if ( inputBuffer.HasNext() )
                return inputBuffer.Next();
            return null;
        }
        set
        {
            inputBuffer.EnqueueElement( value );
        }
    }

	/// <summary>
	/// State of a turn that this client plays with an AI on behalf of another online seat.
	/// playerLocalId -1 means no such turn is running. causeBuffer holds the AI's planned causes,
	/// which playCycle releases one per wait point. It is a struct held in a field, so it is
	/// updated through the field and never through a copy.
	/// </summary>
	struct OnTheFlyTurn
	{
		public bool initialized;
		public ElementQueue<Cause> causeBuffer;

		public AIPlayer aiPlayer;
		public PEAIBackbone AI { get { return aiPlayer != null ? aiPlayer.aiInstance : null; } }

		public int playerLocalId;
		public bool IsActive { get { return playerLocalId != -1; } }
		public bool HasCauseReady { get { return causeBuffer.HasNext(); } }

		/// <summary>
		/// Drops leading causes that the rulebook rejects in its current state, revalidating each
		/// new head. It keeps at least one cause while more than one is queued, and clears the
		/// queue if the last one left is invalid. Example: [x invalid, y valid, z] becomes [y, z].
		/// </summary>
		public void RemoveInvalids( PEDigitalRulez rulebook )
		{
			if ( !HasCauseReady )
				return;

			Cause cause = causeBuffer.Peek();
			bool validated = rulebook.IsValidCause( cause );
			while ( !validated && causeBuffer.QueueSize > 1 )
			{
				PEXDebug.ProdLog( "<color=#75FF69>SKIPPED invalid {0}</color>", (PECause.Desctiption) cause.id );
				causeBuffer.Next();
				cause = causeBuffer.Peek();
				validated = rulebook.IsValidCause( cause );
			}
			if ( !validated )
			{
				causeBuffer.Clear();

				PEXDebug.ProdLog( "<color=#75FF69> NO MORE VALID immediate {0}</color>", (PECause.Desctiption) cause.id );
				cause = null;
			}
		}
	}
	private OnTheFlyTurn onTheFlyTurnInstance;
	

    /// <summary>
    /// Seat that opened the match. It is set by generatePEXGraphicEventsForStartGame or taken from
    /// the loader on resume, and used by LastInteractablePlayer and in the players-info event.
    /// </summary>
    private int firstPlayer;

    /// <summary>
    /// Builds seats, AI placeholders and configuration from the preloaded instance. Offline it also
    /// creates the bridge maps; online it subscribes to the network callbacks. The rulebook itself
    /// is not created until Play.
    /// </summary>
    public PEXLogicBridge( PEXGameplayFSM.PreloadedGame preloadResult, Action<PEXGraphicEvent> graphicInput )
    {
        GameInstance inst = preloadResult.instance;
        gamePhase = GamePhase.Initializing;

        inputBuffer = new ElementQueue<Cause>();
        // A playerLocalId of -1 marks the on-the-fly turn as inactive until a network callback
        // assigns a seat.
        onTheFlyTurnInstance = new OnTheFlyTurn { causeBuffer = new ElementQueue<Cause>(), aiPlayer = null, playerLocalId = -1 };

		// The network object is always created, but its events are subscribed and it is
		// initialised only when the persistence game type is multiplayerOnline.
		networkLogic = new PEXNetworkLogic( PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence );

        // The default mask is kept unless the configured mask has exactly six bits set. It is only
        // written into config in the new-hosted-match branch below.
        int availablePotions = 63;
        if ( inst.Configuration.availablePotions.SetBitsCount() == 6 )
        {
            availablePotions = inst.Configuration.availablePotions;
        }

        // Inside this lambda, graphicInput names the constructor parameter, not the field, so the
        // call forwards to the caller's handler instead of recursing. Before forwarding, the
        // active player's flask is sent to DirectGraphicInput together with the event.
        this.graphicInput = (pexge) =>
        {
            if ( DirectGraphicInput != null )
            {
                DirectGraphicInput.Invoke( new PEXDirectGE_DebugFlask(
                    generateFlaskSnapshot( rulebook.Snapshot.ActivePlayer, null ),
                    pexge ) );
            }

            graphicInput( pexge );
        };

        game = inst;


        aiIdList = new HashSet<int>();
		ais = new Dictionary<int, AIPlayer>();
        for ( int p = 0; p < inst.GamePlayers.Length; p++ )
        {
            // Local ids are the array positions, which is what aiIdList, ais and playersBridgeMaps
            // index by until an online report reassigns them.
            inst.GamePlayers[ p ].LocalId = p;

            int avatar = inst.GamePlayers[ p ].DOW_UID;
            DataManager.GraphicResources.SetCustomCoatOfArmsAlias( avatar.ToString(), (int) p );

            // Seats of types 4 through 10 are played by an AI. The instance is built in Play
            // through initAI, once the shared simulator exists.
            if ( inst.GamePlayers[ p ].Type == 4 ||
                inst.GamePlayers[ p ].Type == 5 ||
                 inst.GamePlayers[ p ].Type == 6 ||
                inst.GamePlayers[ p ].Type == 7 ||
                inst.GamePlayers[p].Type == 8 ||
                inst.GamePlayers[p].Type == 9 ||
                inst.GamePlayers[p].Type == 10 )
            {
                aiIdList.Add( inst.GamePlayers[ p ].LocalId );
				ais.Add( p, new AIPlayer {
					aiType = inst.GamePlayers[ p ].Type,
					aiInstance = null, //created in 'initAI'
					generatesBatch = true,
					tutorialRef = preloadResult.tutorial
				} );
            }
        }
        config = inst.Configuration;

        // Three starts: a game still waiting for its configuration, a new hosted match whose
        // config is completed here, and an online guest that must wait for the host's
        // configuration. Either waiting case leaves gamePhase at WaitingConfiguration, which Play
        // polls until Network_RefreshGameStatusEvent resets it.
        if ( inst.WaitingConfiguration )
        {
			gamePhase = GamePhase.WaitingConfiguration;
        }
        else if ( inst.IsNewMatch && inst.Hosting )
        {
            config = inst.Configuration;
            config.availablePotions = availablePotions;
            config.playerNum = inst.PlayerNum;

            // A seed of -1 or 0 is replaced by Environment.TickCount, so such matches get a seed
            // from the clock.
            if ( inst.Configuration.randomSeed == -1 )
            {
                config.randomSeed = Environment.TickCount;
            }
            else if ( inst.Configuration.randomSeed == 0 )
            {
                config.randomSeed = Environment.TickCount;
            }
        }
		else if( !inst.Hosting ) // IsOnlineGuest
		{
			gamePhase = GamePhase.WaitingConfiguration;
		}

        // Online games get their maps from Network_RefreshGameStatusEvent, once the real player
        // count is known.
        if ( PlayRealManager.Instance.Persistence.GameType != RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.multiplayerOnline )
        {
			playersBridgeMaps = new PEXLogicBridgePlayerMaps[ config.playerNum ];
			for ( int i = 0; i < playersBridgeMaps.Length; i++ )
			{
				playersBridgeMaps[ i ] = new PEXLogicBridgePlayerMaps();
			}
        }

        config.matchPotionList = DataManager.PotionDB();

        // The completed configuration is written back so the instance and this bridge hold the
        // same values.
        inst.Configuration = config;

        WaitingPlayerCause = null;
        lastInteractionWaitTrigger = null;
		
		// Every handler added here is removed again in Dispose, and the two lists must stay in
		// step.
		if( PlayRealManager.Instance.Persistence.GameType == RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.multiplayerOnline )
		{
			networkLogic.Init();

			networkLogic.PlayerPresenceUpdatedEvent += Network_PlayerPresenceUpdatedEvent;
			networkLogic.RefreshGameStatusEvent += Network_RefreshGameStatusEvent;
			networkLogic.GameAbortedEvent += Network_GameAbortedEvent;
			networkLogic.OtherPlayerQuitGameEvent += Network_PlayerQuitGameEvent;
            networkLogic.LocalPlayerQuitGameEvent += Network_LocalPlayerQuitGameEvent;
            networkLogic.PlayerJoinGameEvent += Network_PlayerJoinGameEvent;

			networkLogic.GameEventReceived += Network_GameEventReceived;

			networkLogic.PlayerTurnStart += Network_PlayerTurnStart;
            networkLogic.PlayerClockRefreshAvailable += Network_PlayerClockRefreshAvailable;

			networkLogic.LostConnection += connection_LostConnection;
			networkLogic.RestoringConnection += connection_RestoringConnection;
			networkLogic.ConnectionRestored += connection_ConnectionRestored;
			networkLogic.ConnectionRestoredOnTimeout += dispayTimeout;
		}
    }

	/// <summary>
	/// Detaches every network handler and disposes the network object. Forfeit and Leave call it
	/// and then null the field, so a second call does nothing.
	/// </summary>
	public void Dispose()
	{
		if( networkLogic != null )
		{
			networkLogic.PlayerPresenceUpdatedEvent -= Network_PlayerPresenceUpdatedEvent;
			networkLogic.RefreshGameStatusEvent -= Network_RefreshGameStatusEvent;
			networkLogic.GameAbortedEvent -= Network_GameAbortedEvent;
            networkLogic.OtherPlayerQuitGameEvent -= Network_PlayerQuitGameEvent;
            networkLogic.LocalPlayerQuitGameEvent -= Network_LocalPlayerQuitGameEvent;
            networkLogic.PlayerJoinGameEvent -= Network_PlayerJoinGameEvent;

			networkLogic.GameEventReceived -= Network_GameEventReceived;

			networkLogic.PlayerTurnStart -= Network_PlayerTurnStart;
            networkLogic.PlayerClockRefreshAvailable -= Network_PlayerClockRefreshAvailable;

			networkLogic.LostConnection -= connection_LostConnection;
			networkLogic.RestoringConnection -= connection_RestoringConnection;
			networkLogic.ConnectionRestored -= connection_ConnectionRestored;
		    networkLogic.ConnectionRestoredOnTimeout -= dispayTimeout;

			networkLogic.Dispose();
		}
	}

    /// <summary>
    /// Appends one event to the history. Offline and outside tutorials, the whole match is saved
    /// again after each append.
    /// </summary>
    private void recordCause( GameEvent e )
    {
        gameStateEvents.Add( e );

        if( !game.IsOnline && !game.IsTutorial )
        {
            SaveGame();
        }
    }

    private void recordCauseRange( IEnumerable<GameEvent> ee )
    {
        gameStateEvents.AddRange( ee );

        if( !game.IsOnline && !game.IsTutorial )
        {
            SaveGame();
        }
    }

    /// <summary>
    /// Number of causes replayed after a reconnection that playCycle has still to consume. While it
    /// is above zero, remote causes are not registered again but counted down, and autofill updates
    /// for this user's own turn are withheld.
    /// </summary>
    int missingReplayIndex = 0;
    /// <summary>
    /// Set when a reconnection leaves causes to replay; once the replay count reaches zero,
    /// playCycle checks whether this client must start an on-the-fly AI turn.
    /// </summary>
    bool checkOnTheFlyAfterReplay = false;
    /// <summary>
    /// Set when network state and the local history disagree. While set, incoming game events are
    /// ignored and TrySync is attempted.
    /// </summary>
    private bool outOfSync;

    /// <summary>
    /// Coroutine that runs a whole match: it waits for configuration, builds the rulebook,
    /// simulator and AIs, then starts, resumes or prepares a tutorial, and finally hands the
    /// consequence queue to playCycle.
    /// </summary>
    public System.Collections.IEnumerator Play()
    {
		if( networkLogic != null && PlayRealManager.Instance.Persistence.GameType == RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.multiplayerOnline )
		{
			networkLogic.StartListening();
		}

        playerWithClearance = -1;
        // Online, this loop ends when Network_RefreshGameStatusEvent applies the configuration and
        // sets the phase back to Initializing.
        while ( gamePhase == GamePhase.WaitingConfiguration )
        {
            yield return null;
        }
        // Any phase other than Initializing at this point stops Play without starting a match; the
        // increment below moves it to Starting.
        if ( gamePhase != GamePhase.Initializing )
        {
            yield break;
        }
        gamePhase++;

        config.assignTokenOnTheFly = true;

        rulebook = new PEDigitalRulez( config );
		if ( simulator == null  )
			simulator = new PEDigitalRulesSimulator( config );
		simulator.SimulateAutomaticBrew = false;

        pexgeMaker = new PEXGEMaker( rulebook, graphicInput );

        // The rulebook must be set on the helpers and maps before initAI or any snapshot-based
        // graphic event runs.
        cMakerHelper.Rulebook = rulebook;
		cMakerHelper.AutofillFunction += GenerateAutofill;
		for( int i = 0; i < playersBridgeMaps.Length; i++ )
		{
			playersBridgeMaps[i].Rulebook = rulebook;
		}

		foreach( int aiId in aiIdList )
		{
			initAI( ais[aiId] );
		}

        // History starts empty on every run; on resume it is refilled from the saved match state
        // below.
        gameStateEvents = new List<GameEvent>();

        var future = new List<Consequence>();

        // Online resumes wait until the network side has rebuilt the match state and set
        // CanBeContinue.
        if( game.IsOnline && game.ShouldResume )
        {/*Siamo in modalità online e dobbiamo Resumare, aspettiamo che networkLogic abbia finito la ricostruzione dello stato di gioco!*/
            while( game.ShouldResume && !game.CanBeContinue )
            {
                yield return null;
            }
        }

		if ( game.CanBeContinue  )
        {
			/****************** ZONE DEL RESUME **********************/

			gameStateEvents.AddRange( game.MatchState );
			// ADESSO SONO NELLO STATO DI GIOCO CORRETTO, MA DEVOI TOGLIERE LE CONNSEGUENZE STORICHE
			gameStateEvents.RemoveAll( e => !( e is Cause ) );

			PEXGameLoader loader = new PEXGameLoader();
			Consequence[] lastConsequenceSet = new Consequence[] { loader.LoadGame( game, rulebook ) };
            
			for( int i = 0; i < playersBridgeMaps.Length; i++ )
			{
				playersBridgeMaps[i] = new PEXLogicBridgePlayerMaps( loader.LoadedMaps[i] );
			}
			// Example: active player 1 gives phase 1 + 2 = 3 (Playing_P1), so the first resumed
			// wait consequence is not treated as a turn change.
			gamePhase = rulebook.Snapshot.ActivePlayer + 2;
			firstPlayer = loader.FirstPlayer;

            // A single loaded consequence with id 60 takes the closed-game path, which renders the
            // final state and the game-over screen and leaves the queue empty.
            if ( lastConsequenceSet.Length == 1 && lastConsequenceSet[ 0 ].id == 60 )
            {
                //we should signal game over
                generatePEXGraphicEventsForClosedGame();
            }
            else
            {
                // Only a wait consequence or a potion activation is re-queued; if the loaded
                // consequence is neither, future stays empty and playCycle returns at once.
                for ( int i = lastConsequenceSet.Length - 1; i >= 0; i-- )
                {
                    if ( lastConsequenceSet[ i ].id == (int) PECause.GameId.WaitInteractionTurn ||
                        lastConsequenceSet[ i ].id == (int) PECause.InteractionId.ActivatePotion )
                    {
                        generatePEXGraphicEventsForResumeGame();
                        future.Add( lastConsequenceSet[ i ] );
                        break;
                    }
                }
            }

            game.ShouldResume = false;
			resuming = false;
        }
		else if( game.IsTutorial )
		{
			rulebook.Prepare( game.CustomStartingGrid, game.CustomTables );
			future.AddRange( rulebook.StartGame() );
		}
        else
        {
            future.AddRange( rulebook.StartGame() );

            registerAmplitudeMatchStart( rulebook.Snapshot );
        }

		// Online, player order is set from the snapshot, and the active client prepares an AI turn
		// for the current seat when that seat is not this user's; otherwise it only refreshes the
		// player clocks.
		if ( game.IsOnline && !outOfSync )
		{
			networkLogic.InitPlayerOrder( rulebook.Snapshot.ActivePlayer, config.playerNum );

			bool myTurn = rulebook.Snapshot.ActivePlayer == networkLogic.UserLocalId;
			//se sono il client "attivo" E NON è il mio turno in corso, sono quello che deve far iniziare il calcolo dell'IA
			if( networkLogic.ImActiveClient && !myTurn )
			{
				var currentTurnSeat = networkLogic.PlayersSeats.Find( (seat) =>
				{
					return seat.DoWPlayer.id == rulebook.Snapshot.ActivePlayer + 1;
				} );
				if( currentTurnSeat.DoWPlayer.is_bot || currentTurnSeat.DoWPlayer.hot_swapped )
				{
					prepareOnTheFlyAITurn( rulebook.Snapshot.ActivePlayer );
				}
                else
                {
                    prepareOnTheFlyAITurn( rulebook.Snapshot.ActivePlayer );
                }
			}
            else
            {
				//se siamo arrivati qui so che il gioco è fermo mentre aspetta la connessione ad un client online
				networkLogic.RefreshPlayersClock();
			}
		}
		else if ( game.IsOnline && outOfSync )
		{
			// When out of sync, the local history is offered to the network layer for
			// synchronisation instead of the normal start.
			networkLogic.TrySync( gameStateEvents );
		}

		// A fresh offline match is saved before the first wait point, so it exists on disk even
		// before any cause is recorded.
		if( !game.IsOnline && !game.IsTutorial && !game.ShouldResume )
		{
            SaveGame();
		}

		// Forwards every value the inner enumerator yields, so whatever drives Play also drives
		// playCycle frame by frame.
		IEnumerator pCycle = playCycle( future );
		while( pCycle.MoveNext() )
			yield return pCycle.Current;

        yield return null;
    }

    private bool resuming = false;

    /// <summary>
    /// Main loop. future is a FIFO of rulebook consequences. The head is rendered; at a wait point
    /// one or more causes are collected into batchCauses and applied in order, and their
    /// consequences are appended to future. The head is then removed. The loop ends when the
    /// rulebook yields no further consequences, and an offline match's save is deleted at that
    /// point.
    /// </summary>
    private IEnumerator playCycle( List<Consequence> future )
    {
		List<Cause> batchCauses = new List<Cause>();

		while ( future.Count > 0 )
		{
		    Consequence firstFutureEffect = future[ 0 ];


		    // An invalid result produces feedback only and drops any open bridge sequence, since
		    // nothing from it will be shown.
		    if ( firstFutureEffect.id == (int) TechId.INVALID )
		    {
		        pexgeMaker.GeneratesPEXGraphicEventsForInvalid( firstFutureEffect );
		        bridgeSequence = null; // a refused pick or potion started a sequence with nothing to show

		    }
		    else
		    {
		        generatesPEXGraphicEvents( firstFutureEffect );
		    }

		    bool currentIsAI = aiIdList.Contains(rulebook.Snapshot.ActivePlayer );

		    // A refused cause (INVALID) leaves the match at the wait point it was sent to.
		    bool waitsForData = ( firstFutureEffect.id == (int) PECause.GameId.WaitInteractionTurn ||
		        firstFutureEffect.id == (int) PECause.InteractionId.ActivatePotion || firstFutureEffect.id == (int) TechId.INVALID );

			// Causes come from one of three sources, checked in this order: the on-the-fly AI for
			// the seat this client plays, a local AI seat, or a human or remote player through
			// WaitingPlayerCause.
			if( waitsForData )
			{
				/*Prima di aspettare l'input dal giocatore, aggiorniamo le maschere di on-the-fly-AI */
				if( onTheFlyTurnInstance.IsActive && rulebook.Snapshot.ActivePlayer == onTheFlyTurnInstance.playerLocalId )
				{
					// A prepared on-the-fly turn builds its AI only here, once the rulebook has
					// reached that seat's wait point, so the AI plans from the right snapshot.
					if( !onTheFlyTurnInstance.initialized )
					{
						initAI( onTheFlyTurnInstance.aiPlayer );
						onTheFlyTurnInstance.initialized = true;
					}

					if( !onTheFlyTurnInstance.HasCauseReady )
					{
						//Stiamo giocando per un player che abbiamo sostituito ma il buffer di attesa
						// è vuoto, calcoliamo la giocata
						foreach( var cause in onTheFlyTurnInstance.AI.GetBestPlay(rulebook.Snapshot).actions )
						{
							onTheFlyTurnInstance.causeBuffer.EnqueueElement( cause );
						}
					}

					// Only one cause is released per wait point; the rest stay buffered for later
					// wait points of the same turn.
					if( onTheFlyTurnInstance.HasCauseReady )
					{
						var cause = onTheFlyTurnInstance.causeBuffer.Next();
						var mask = new PEXLogicBridgeAIMaps( playersBridgeMaps[rulebook.Snapshot.ActivePlayer], rulebook );
						mask.ApplyMaps( cause );
						batchCauses.Add( cause );
					}
				}
				else if( currentIsAI )
				{
					// GetBestPlay may return null while the AI is still working, so it is polled
					// once per frame until a play is ready.
					var theAI = ais[rulebook.Snapshot.ActivePlayer];
					ActionList bestPlay = theAI.aiInstance.GetBestPlay( rulebook.Snapshot );
					
					while ( bestPlay == null )
					{
						yield return null;
						bestPlay = theAI.aiInstance.GetBestPlay( rulebook.Snapshot );
					}

					batchCauses.AddRange( bestPlay.actions );
				}
				else
				{
					bool firesOnTheFlyCause = false;
					// Polled each frame: first a queued cause, then a ready on-the-fly cause, then
					// the post-replay check that may start an on-the-fly turn once the replay
					// count is zero.
					while ( WaitingPlayerCause == null && !firesOnTheFlyCause )
					{
						if( inputBuffer.HasNext() )
						{
							WaitingPlayerCause = inputBuffer.Next();
						}
						else if( onTheFlyTurnInstance.IsActive && onTheFlyTurnInstance.HasCauseReady )
						{
							firesOnTheFlyCause = true;
						}
						else if( checkOnTheFlyAfterReplay && game.IsOnline && missingReplayIndex == 0 )
						{
							checkOnTheFlyAfterReplay = false;
							//we have to check on-the-fly conditions
							bool myTurn = rulebook.Snapshot.ActivePlayer == networkLogic.UserLocalId;
							if( networkLogic.ImActiveClient && !myTurn )
							{
								if( !onTheFlyTurnInstance.HasCauseReady )
									onTheFlyAITurn( rulebook.Snapshot.ActivePlayer );
							}
						}

						yield return null;
					}

					if( firesOnTheFlyCause )
					{
						Cause firedCauseFromAI = onTheFlyTurnInstance.causeBuffer.Next();
						var mask = new PEXLogicBridgeAIMaps( playersBridgeMaps[rulebook.Snapshot.ActivePlayer], rulebook );
						mask.ApplyMaps( firedCauseFromAI );
						batchCauses.Add( firedCauseFromAI );
					}
					else
					{
						//Registriamo la Causa su Network prima che sia applicata!!
						if( game.IsOnline && PlayRealManager.Instance.Persistence.GameType == RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.multiplayerOnline &&
							(WaitingPlayerCause.parameters[0] != networkLogic.UserLocalId) )
						{
							if( missingReplayIndex == 0 )
								networkLogic.RegisterCause( WaitingPlayerCause.Duplicate() ); //REGISTRAZIONE ONLINE
							else
								missingReplayIndex--;
						}

						batchCauses.Add( WaitingPlayerCause );
						WaitingPlayerCause = null;
					}
				}
			}
			//alla fine ho 1 o piu cause da fa reagire
			while ( batchCauses.Count > 0 )
			{
				//SINGLE CAUSE FLOW
				var currentCause = batchCauses[0];

				Consequence[] newFuture = null;

				// Batch path, taken for an AI seat with generatesBatch when more than one cause is
				// queued. Intermediate consequences are only rendered, and only the last cause's
				// consequences join future. The maps are applied to a duplicate, which is rendered
				// and recorded, while the rulebook receives the original.
				if ( batchCauses.Count > 1 && aiIdList.Contains( rulebook.Snapshot.ActivePlayer ) &&
					ais[rulebook.Snapshot.ActivePlayer].generatesBatch )
				{
					newFuture = new Consequence[0];
					//otherwise we add it to the gamestate;
					PEXLogicBridgeAIMaps mask = new PEXLogicBridgeAIMaps( playersBridgeMaps[currentCause.parameters[0]], rulebook );
					Cause duplicatedCause = currentCause.Duplicate();
					mask.ApplyMaps( duplicatedCause );
					generatesPEXGraphicEvents( duplicatedCause );
					recordCause( duplicatedCause );

					Consequence[] feedbackOrValidated = rulebook.GenerateCauseConsequences( currentCause );

					var current = batchCauses[ 1 ];
					// After the current cause is applied, following causes may no longer be valid.
					// Example: [a, b, c] with b invalid: b is removed, c is checked, and [a, c]
					// goes on, so c is later applied through the single-cause path.
					bool validated = rulebook.IsValidCause( current );
					while( !validated && batchCauses.Count > 2)
					{
						PEXDebug.ProdLog( "<color=#75FF69>SKIPPED NEXT invalid {0}</color>", (PECause.Desctiption) current.id );
						batchCauses.RemoveAt( 1 );

						current = batchCauses[ 1 ];
						validated = rulebook.IsValidCause( current );
					}
					// If the last candidate left is still invalid, it is removed as well, so only
					// the current cause remains and its consequences become newFuture.
					if ( !validated )
					{
						batchCauses.RemoveAt( 1 );
						PEXDebug.ProdLog( "<color=#75FF69> NO MORE INVALID NEXTs [ last invalid was {0} ]</color>", (PECause.Desctiption) current.id );
					}

					if( bridgeSequence != null )
					{
						bridgeSequence.CauseApplied( rulebook.Snapshot );
					}

					// With another cause still pending, the current consequences are shown but not
					// queued, because the next cause continues from the updated snapshot.
					if ( batchCauses.Count > 1 )
					{
						foreach( Consequence prevIRSpill in feedbackOrValidated )
						{
							generatesPEXGraphicEvents( prevIRSpill );// analizziamo la risposta del rulebook alla Cause

							if ( prevIRSpill.id == (int) TechId.INVALID )
							{
                                pexgeMaker.GeneratesPEXGraphicEventsForInvalid( firstFutureEffect );
                            }
						}
					}
					else 
					{
						newFuture = feedbackOrValidated;
					}
				}
				else
				{
					//SINGLE CAUSE

					//this point holds for human players OR in case of only ONE ai cause to chain into the batch

					//In Online we want to send a convention string to the network
					if( game.IsOnline &&
						PlayRealManager.Instance.Persistence.GameType == RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.multiplayerOnline &&
						currentCause.parameters[0] == networkLogic.UserLocalId )
					{
						var cause = currentCause.Duplicate();
						networkLogic.SendCause( cause, gameStateEvents.Count + 1, gameStateEvents, rulebook.Snapshot.SimpleScores.AddOnTop( rulebook.Snapshot.SkillTokenCountdown ) );

                        generatesPEXGraphicEvents( cause );
					}
					else if( game.IsOnline &&
					    PlayRealManager.Instance.Persistence.GameType == RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.multiplayerOnline &&
						onTheFlyTurnInstance.IsActive && currentCause.parameters[0] == onTheFlyTurnInstance.playerLocalId /*ALTRO GIOCATORE SU ONLINE*/ )
					{
						var cause = currentCause.Duplicate();
						networkLogic.SendCause( cause, gameStateEvents.Count + 1, gameStateEvents, rulebook.Snapshot.SimpleScores.AddOnTop( rulebook.Snapshot.SkillTokenCountdown ) );

						generatesPEXGraphicEvents( currentCause );

					}
                    else
                    {
						//plain singleplayer
						//maschero
						if( aiIdList.Contains( currentCause.parameters[0] ) )
						{
							PEXLogicBridgeAIMaps mask = new PEXLogicBridgeAIMaps( playersBridgeMaps[currentCause.parameters[0]], rulebook );
							mask.ApplyMaps( currentCause );
						}

						generatesPEXGraphicEvents( currentCause );
					}

					// A duplicate is recorded, once the rules accept the cause, so that later changes
					// to it do not alter the history and a refused cause is not saved. The UI maps are
					// updated before the rulebook applies the cause.
					Cause recorded = currentCause.Duplicate();
					playersBridgeMaps[ currentCause.parameters[0] ].ApplyMaps( currentCause );
					newFuture = rulebook.GenerateCauseConsequences( currentCause );//analizziamo la risposta del rulebook alla Cause
					// GenerateCauseConsequences has to return at least one consequence; its first
					// one tells whether the rules accepted the cause.
					if( newFuture[0].id != (int) TechId.INVALID )
						recordCause( recorded );

					if( bridgeSequence != null )
					{
						bridgeSequence.CauseApplied( rulebook.Snapshot );
					}
				}

                // New consequences go to the end of future, so they are rendered after anything
                // already queued.
                future.AddRange( newFuture );
				batchCauses.RemoveAt( 0 );
			}

			future.RemoveAt( 0 ); // dalla coda delle future tolgo l'operazione che ho eseguito ora
		}

        // A finished offline match removes its save, so it cannot be resumed later.
        if( !game.IsOnline )
        {
            DataManager.DeleteMatch( game );
        }
    }

    /// <summary>
    /// Types 10 and above get a TutorialAI; types 4 to 9 get an AIEngine with the personality for
    /// that code. Both use the shared simulator and config.randomSeed. Lower types leave aiInstance
    /// null.
    /// </summary>
    private void initAI( AIPlayer aiPlayer )
    {
        if (aiPlayer.aiType >= 10)
        {
			TutorialAI tai = new TutorialAI(simulator, config.randomSeed, aiPlayer.tutorialRef);
			aiPlayer.aiInstance = tai;
        }
        else if ( aiPlayer.aiType >= 4 )
        {
			AIEngine ia = new AIEngine(simulator);
            ia.verboseBase = false;
            ia.verboseSimulation = false;
            ia.verboseFlow = false;
            ia.timeSimulations = false;

			ia.personality = AIPersonalityFactory.PersonalityForAICode( aiPlayer.aiType );
			ia.RandomSeed = config.randomSeed;
			aiPlayer.aiInstance = ia;
        }
    }

    #region generatesPEXGraphicEvents

    /// <summary>
    /// Opens a bridge sequence for a pick cause or a fantasy potion cause, and only when none is
    /// running. PotionResolutionSequence can return null for a potion that has no sequence, so it
    /// is checked before Initiate.
    /// </summary>
    private void generatesPEXGraphicEvents( Cause c )
    {
        StringBuilder printed = new StringBuilder();
        PEDigitalRulez.PrintCause( c, printed );

        switch ( c.id )
        {
            case (int) PECause.GameId.PickPotion: //( c is DispenserDraw )
            case (int) PECause.GameId.PickReplace: //( c is PickCard )
                if ( bridgeSequence == null )
                {
                    bridgeSequence = PEXBridgeStandardPickResolver.PickResolutionSequence( c.id );
                    bridgeSequence.Initiate( c, rulebook.Snapshot );
                }
                break;

            case (int)PECause.GameId.ActivateFantasyPotion: //( c is ActivatePotion )
            if ( c.id == (int) PECause.GameId.ActivateFantasyPotion )
            {
                if ( bridgeSequence == null )
                {
                    bridgeSequence = PEXBridgePotionResolver.PotionResolutionSequence( c.parameters[1] );
                    if ( bridgeSequence != null )
                    {
                        bridgeSequence.Initiate( c, rulebook.Snapshot );
                    }
                }
            }
            break;
            default:
                break;
        }
    }

    /// <summary>
    /// Routes one consequence to the UI. An open bridge sequence consumes it first, or is finalized
    /// and cleared. A dispenser refill follows where needed, then generic cases. When the game is
    /// online and another player is active, only opponent-side cases are handled and the method
    /// returns early.
    /// </summary>
    private void generatesPEXGraphicEvents( Consequence c )
    {
        StringBuilder printed = new StringBuilder();
        PEDigitalRulez.PrintConsequence( c, printed );

        if ( bridgeSequence != null )
        {
            if ( bridgeSequence.CanContinue( c ) )
            {
                bridgeSequence.Continue( c, rulebook.Snapshot );
                return;
            }
            else if ( bridgeSequence.IsSingleFinale )
            {
                // Single finale: a pick event receives the performer's storages and flask. A
                // Professor pick also carries the active player's profile update. A blind-change
                // event has its target translated into a real local id and a flag added telling
                // whether that target is local.
                PEXGraphicEvent pexge = bridgeSequence.SingleFinale();
                PEXGraphicEventDispenserPick      cardPickPexge = pexge as PEXGraphicEventDispenserPick;
                if( cardPickPexge != null )
                {
                    cardPickPexge.AdditionalPickInfo = new AdditionalPickInfo( generateStoragesSnapshot(bridgeSequence.Performer), generateFlaskSnapshot( bridgeSequence.Performer ) );
                    if ( cardPickPexge.SpecialPick == SpecialPicks.Professor )
                    {
                        var snap = rulebook.Snapshot;
                        int[] scores = snap.SimpleScores;

                        int status = 0; ;
                        if ( game.IsOnline )
                        {
                            status = networkLogic.GetPlayerPresenceState( snap.ActivePlayer );
                        }

                        PlayerGraphicUpdate update = new PlayerGraphicUpdate {
                            score = scores[snap.ActivePlayer],
                            isCurrent = true,
                            shouldSkipUpdate = false,
                            onlineStatus = status
                        };
                        cardPickPexge.PlayerProfileUpdate = update;

                        updateProfiles(ProfilesUpdate.Details );
                    }
                }
                else if ( pexge.id == (int) PECause.InteractionId.ChangeIngredientsBlindly )
                {
                    int knockedOut = LastInteractablePlayer( rulebook.Snapshot );
                    pexge.parameters[1] = playersBridgeMaps[pexge.parameters[0]].BlindLoveTargetRealLocalIndex( pexge.parameters[1] );
                    // && binds tighter than ||, so this reads as (offline, target not an AI, and
                    // equal to the last interactable player) or (online and target is this user).
                    bool challengedIsLocal = !game.IsOnline && !aiIdList.Contains( pexge.parameters[1] ) && pexge.parameters[1] == knockedOut ||
                                             game.IsOnline  && pexge.parameters[1] == networkLogic.UserLocalId;

                    pexge.parameters = pexge.parameters.Insert( Convert.ToInt32( challengedIsLocal ), 2, true );

                    updateProfiles( ProfilesUpdate.Details );
                }

                graphicInput( pexge );
            }
            else
            {
                // Multi-event finale: every event receives the same storage and flask snapshot of
                // the performer.
                PEXGraphicEvent[] pexges = bridgeSequence.Finale();
                var storageState = generateStoragesSnapshot(bridgeSequence.Performer);
                var flaskState = generateFlaskSnapshot(bridgeSequence.Performer);

                var additionalData = new AdditionalPickInfo(storageState, flaskState);

                foreach ( PEXGraphicEvent pexge in pexges )
                {
                    PEXGraphicEventDispenserPick pePick = pexge as PEXGraphicEventDispenserPick;
                    pePick.AdditionalPickInfo = additionalData;
                    graphicInput( pePick );
                }

            }
            bridgeSequence = null;
        }

        // The dispenser view is refreshed after a purge draw, and after every wait consequence
        // except those during the Starting phase.
        if ( c.id == (int) PECause.GameId.PurgePotionDraw || 
            ( c.id == (int) PECause.GameId.WaitInteractionTurn && gamePhase != GamePhase.Starting ) )
        {
            generatePEXGraphicEventsForDispenserRefill();
        }

        switch ( c.id)
        {
            case (int) TechId.STARTERPOTIONSLOTFILL: //( c is StarterPotionDraw )
                break;

            case (int) PECause.GameId.WaitInteractionTurn: //( c is WaitPlayerInteraction )
                //PEGE == WaitPlayerInteraction -> attiva le varie azioni del giocatore (Brew, Pick, Activate)
                generatePEXGraphicEventsForWaitConsequence( c );
                break;

            case ( (int)PECause.GameId.WindowShopping ):
            case ( (int)PECause.GameId.PurgeQuantity ):
                //qui sono le consequences a identificare l'evento corrente, in alto erano le causes!
                generatePEXGraphicEventsForDispenserInteraction( c );
                break;

            case (int)PECause.GameId.ResumeGame:
                break;

            // For this user's own token, the index is the mapped depot slot when the token is
            // earned and 4 otherwise. For other players the raw player index is passed. The expiry
            // flag is true for an ExpireReward consequence.
            case ( (int)PECause.GameId.GiveSkillToken ):
                int player = c.parameters[0];
                PEMatchStateSnapshot snapshot = rulebook.Snapshot;
                int skillIndex = player;
                bool localCompletion = false;

                if ( ( game.IsOnline && player == networkLogic.UserLocalId ) ||
                     ( !game.IsOnline && !aiIdList.Contains( player ) ) )
                {
                    skillIndex = ( c.parameters[1] == (int) PECause.ConsequenceId.EarnReward ? playersBridgeMaps[player].MappedSlot( c.parameters[2] ) : 4 );
                    localCompletion = true;
                }

                var gepToken = new PEXGraphicEventTokenEarned(localCompletion, skillIndex, c.parameters[1] == (int) PECause.ConsequenceId.ExpireReward, snapshot.SkillTokenCountdown );

                graphicInput( gepToken );
                updateProfiles( ProfilesUpdate.Details );
                break;
        }

		// When online and another seat is active, only opponent-side effects are handled here.
		// IngredientBrewed applies that seat's maps before its depot slot is looked up.
		if( game.IsOnline && rulebook.Snapshot.ActivePlayer != networkLogic.UserLocalId )
		{
			switch ( c.id )
			{
                case (int) PECause.InteractionId.BrewPotion:
                    {
                        updateProfiles( ProfilesUpdate.Details );
                    }
                    break;
                case (int) PECause.DecisionId.IngredientBrewed:
                    {
                        int potionType = PotionInstance.GetType( (uint) c.parameters[c.parameters.Length - 1] );
                        playersBridgeMaps[rulebook.Snapshot.ActivePlayer].ApplyMaps( c );
                        int depotIndex = playersBridgeMaps[rulebook.Snapshot.ActivePlayer].MapToDepotSlot( potionType );
                        generatePEXGraphicEventsForOnlineOpponentPotionCompletion( c.parameters[0], potionType, depotIndex );
                        updateProfiles( ProfilesUpdate.Details );
                    }
                    break;
                case (int) PECause.InteractionId.ActivatePotion:
                    {
                        generatePEXGraphicEventsForActivatePotion( c );
                    }
                    break;
                case (int) PECause.GameId.GameOver:
                    {
						networkLogic.IsGameOver = true;
						var snap = rulebook.Snapshot;

						// Every client marks the game over and shows the result, but only the
						// active client reports it to the network.
						if( networkLogic.ImActiveClient )
						{
							var gameOver = generatePEXGraphicEventsForGameOver(snap);
							networkLogic.GameOver( gameOver );
						}

                        registerAmplitudeMatchEnd(snap, PEXAmplitude.Parameters.Match.END_REASON.game_over);

						graphicInput( generatePEXGraphicEventsForGameOver(snap) );
                    }
                    break;
                default:
                    {

                    }
                    break;
            }
            return;
        }

        // Local or offline handling: ingredient exchanges send fresh flask, storage and table
        // snapshots. Brewing, activation and game over go to their own builders.
        switch ( c.id )
        {
			case ( (int)PECause.DecisionId.ExchangeUnsealed ):
                {
					var snapshot = rulebook.Snapshot;
					var gEvent = new PEXGraphicEventIngredientManipulation((int) PECause.InteractionId.ChangeIngredientsFirstPick, snapshot.ActivePlayer,
						generateFlaskSnapshot( snapshot.ActivePlayer, snapshot ),
						generateStoragesSnapshot( snapshot.ActivePlayer, snapshot ),
						generateBrewingTableSnapshot( snapshot.ActivePlayer, snapshot ),
						c.parameters[1], c.parameters[0]);
					graphicInput( gEvent );

					updateProfiles( ProfilesUpdate.Details );
				}
				break;
            case ( (int)PECause.DecisionId.ChangeIngredient ):
                {
					var snapshot = rulebook.Snapshot;
					var gEvent = new PEXGraphicEventIngredientManipulation((int) PECause.InteractionId.ChangeIngredientsSecondPick, snapshot.ActivePlayer,
						generateFlaskSnapshot( snapshot.ActivePlayer, snapshot ),
						generateStoragesSnapshot( snapshot.ActivePlayer, snapshot ),
						generateBrewingTableSnapshot( snapshot.ActivePlayer, snapshot ),
						c.parameters[1], c.parameters[0]);
					graphicInput( gEvent );

					updateProfiles( ProfilesUpdate.Details );
				}
				break;
			case (int)PECause.InteractionId.BrewPotion:
            case (int)PECause.DecisionId.IngredientBrewed:
				generatePEXGraphicEventsForBrewingTableInteraction( c );
                break;
            case (int)PECause.InteractionId.ActivatePotion:
				generatePEXGraphicEventsForActivatePotion( c );
                break;
            case (int)PECause.GameId.GameOver:
                {
					var snap = rulebook.Snapshot;
					var gameOver = generatePEXGraphicEventsForGameOver(snap);

					if ( game.IsOnline )
					{
						networkLogic.GameOver( gameOver );
					}

                    registerAmplitudeMatchEnd(snap, PEXAmplitude.Parameters.Match.END_REASON.game_over);

					graphicInput( gameOver );
                }
                break;
            default:
                {

                }
                break;
        }
    }

    private void generatesPEXGraphicEventsForInvalid( Consequence c )
    {
        graphicInput(new PEXGraphicEventGenericFeedback(PotionExplosionDigital.Rules.Utils.PERulesHelper.PrintConsequenceToString( c, true )));
    }

    #endregion

    /// <summary>
    /// Rebuilds the whole UI for a resumed match that had already ended, then shows the game-over
    /// screen. Online, it confirms the end with the network instead of sending a new result.
    /// </summary>
    private void generatePEXGraphicEventsForClosedGame( )
    {
        updateProfileData();

        updateAllProfilesScoresAndStatus( true );

        updateTokenGraphic();

        updateAllProfilesDetails();

        PEMatchStateSnapshot snap = rulebook.Snapshot;

        {
            PEXDirectGraphicEventRecipesLibrarySnapshot directGrEve = new PEXDirectGraphicEventRecipesLibrarySnapshot(
                generateRecipesLibrarySnapshot( snap ) );
            DirectGraphicInput( directGrEve );
        }

        {
            PEXGraphicEventDispenserSnapshot bc = new PEXGraphicEventDispenserSnapshot(snap.DispenserSnapshot.Tracks);
			graphicInput( bc );
        }

        // The selected-player event is filled from this user's seat online, from the active seat
        // when that seat is human, and otherwise from the last human seat before it.
        bool validationInteractability = !aiIdList.Contains( snap.ActivePlayer );

        PEXGraphicEventNextPlayerSelected nextPlyrSel = new PEXGraphicEventNextPlayerSelected(snap.ActivePlayer,
            validationInteractability, true, false );

        //INFO PER AGGIORNARE IL DISPLAY STATE
        if ( game.IsOnline ) // in realtime esso è il turno del player che mi fa sapere di avere iniziato il turno
        {
            fillPEXGraphicEventNextPlayerSelectedParameters( networkLogic.UserLocalId, nextPlyrSel );
        }
        else if ( validationInteractability )
        {
            fillPEXGraphicEventNextPlayerSelectedParameters( snap.ActivePlayer, nextPlyrSel );
        }
        else
        {
            int redirect = LastInteractablePlayer( snap );
            if ( redirect != -1 )
            {
                fillPEXGraphicEventNextPlayerSelectedParameters( redirect, nextPlyrSel );
            }
        }

        var gameOver = generatePEXGraphicEventsForGameOver(snap);

        if( game.IsOnline )
        {
            networkLogic.ConfirmGameOver();
        }

        registerAmplitudeMatchEnd( snap, PEXAmplitude.Parameters.Match.END_REASON.game_over );
        
        graphicInput( gameOver );
    }

	/// <summary>
	/// Rebuilds the whole UI for a resumed match: profiles, tokens, recipe library, dispenser, and
	/// the selected-player event. The boards come from the same seat choice as in the closed-game
	/// path.
	/// </summary>
	private void generatePEXGraphicEventsForResumeGame( )
	{
		updateProfileData();

		updateAllProfilesScoresAndStatus( true );

		updateTokenGraphic();

		updateAllProfilesDetails();

		PEMatchStateSnapshot snap = rulebook.Snapshot;

	    PEXDirectGraphicEventRecipesLibrarySnapshot directGrEve = new PEXDirectGraphicEventRecipesLibrarySnapshot(
	        generateRecipesLibrarySnapshot( snap ) );
	    DirectGraphicInput( directGrEve );

		PEXGraphicEventDispenserSnapshot bc = new PEXGraphicEventDispenserSnapshot(snap.DispenserSnapshot.Tracks);
		graphicInput( bc );

		bool validationInteractability = !aiIdList.Contains( snap.ActivePlayer );
		PEXGraphicEventNextPlayerSelected nextPlyrSel = new PEXGraphicEventNextPlayerSelected(snap.ActivePlayer,
			validationInteractability, true, false );
			
		if ( game.IsOnline ) // in realtime esso è il turno del player che mi fa sapere di avere iniziato il turno
		{
			fillPEXGraphicEventNextPlayerSelectedParameters( networkLogic.UserLocalId, nextPlyrSel );
		}
		else if ( validationInteractability )
		{
			fillPEXGraphicEventNextPlayerSelectedParameters( snap.ActivePlayer, nextPlyrSel );
		}
		else
		{
			int redirect = LastInteractablePlayer( snap );
			if ( redirect != -1 )
			{
				fillPEXGraphicEventNextPlayerSelectedParameters( redirect, nextPlyrSel );
			}
		}
		
		graphicInput( nextPlyrSel );
	}

    /// <summary>
    /// Sent once at the Starting phase. It records the first player, registers every table potion
    /// in the maps, and shows the profiles, tokens, the turn-start event with [active player,
    /// interactable as 0 or 1], one board and the dispenser.
    /// </summary>
    private void generatePEXGraphicEventsForStartGame( PEMatchStateSnapshot snap )
    {
        firstPlayer = snap.ActivePlayer;
		bool validationInteractability = !aiIdList.Contains( firstPlayer );

        PEXDirectGraphicEventRecipesLibrarySnapshot directGrEve = new PEXDirectGraphicEventRecipesLibrarySnapshot(
            generateRecipesLibrarySnapshot( snap ) );
        DirectGraphicInput( directGrEve );

		for( int i = 0; i < config.playerNum; i++ )
		{
			updatePlayerMapsWithBrewingTableSnapshot( i, true, snap.Players[ i ].BrewingTable );
		}
        
        updateProfileData();
		updateProfiles( ProfilesUpdate.Score | ProfilesUpdate.Details );
		
		updateTokenGraphic();

		graphicInput( new PEXGraphicEvent( (int) PECause.GameId.PlayerTurnStart, new int[]{ snap.ActivePlayer, Convert.ToInt32(validationInteractability) } ) );

		if( game.IsOnline )
		{
			//paasiamo il tavolo online del player associato a QUESTA istanza del gioco
			var myBrewingTable = snap.Players[networkLogic.UserLocalId].BrewingTable;
			graphicInput( generatePlayerBrewingTableSnapshotGraphicEvent( networkLogic.UserLocalId, myBrewingTable ) );
		}
		else if( validationInteractability )
		{
			var activeTable = snap.ActivePlayerSnapshot.BrewingTable;
			graphicInput( generatePlayerBrewingTableSnapshotGraphicEvent( snap.ActivePlayer, activeTable ) );
		}
		else
		{
			// Walks forward to the next non-AI seat. Example: three seats, active 0 and seat 1 AI:
			// redirect goes 1 and then 2. If every seat is AI it comes back to the active seat.
			int redirect = ( snap.ActivePlayer + 1 ) % config.playerNum;
			while( redirect != snap.ActivePlayer )
			{
				if( !aiIdList.Contains( redirect ) )
				{
					break;
				}
				redirect = ( redirect + 1 ) % config.playerNum;
			}
			var gameEvent = new PEXGraphicEventPlayerBrewingTableSnapshot( redirect, generateBrewingTableSnapshot( redirect, snap ), true );
			graphicInput( gameEvent );
		}

		graphicInput( new PEXGraphicEventDispenserSnapshot( snap.DispenserSnapshot.Tracks ) );
    }

    /// <summary>
    /// Lists the potions currently available to draw, using the raw instance id as brewingSlot.
    /// </summary>
    private GraphicPotionInstance[] generateRecipesLibrarySnapshot( PEMatchStateSnapshot snap )
    {
        var it =  snap.PotionStackSnapshot.AvailablePotionDraw;

        List< GraphicPotionInstance > toStore = new List< GraphicPotionInstance >();
        while( it.MoveNext() )
        {
            var inst = it.Current;
            toStore.Add( new GraphicPotionInstance {
                potionType = PotionInstance.GetType( inst.InstanceID ),
                brewingSlot = (int) inst.InstanceID,
                shortRecipe = inst.Recipe,
				score = PotionInstance.GetScore( inst.InstanceID )
            } );
        }

        return toStore.ToArray();
    }

    /// <summary>
    /// Handles a wait consequence. It detects a turn change by comparing gamePhase with Playing_P0
    /// plus the active seat, sends turn-change updates and end-of-turn notices, and then tells the
    /// UI which actions the active seat may take.
    /// </summary>
    private void generatePEXGraphicEventsForWaitConsequence( Consequence c )
    {
        //Profili animati
        //Possiamo distinguere tra hover-hover consecutivo e hover-idle-hover
        //con un semplice delay nelle transizioni tra giocatori all'atto di consegna dell'evento
        //in quanto se nel mentre arriva corrispondente evento di mouseMove
        //il player hover-idle viene annullato dalla trans hover-hover

        PEMatchStateSnapshot snap = rulebook.Snapshot;

        if ( gamePhase == GamePhase.Starting )
        {
            //si sta inizializzando la partita
            //provvedo all'invio di tutte le PEGE relative alle info del gioco che abbiamo sempre disponibili
            //ma che saranno visibili solo quando importanti: es il deck, i player info settings ecc ecc
            generatePEXGraphicEventsForStartGame( snap );

            // From here on, gamePhase names the seat whose turn was rendered last, and later turn
            // changes are detected against it.
            gamePhase = GamePhase.Playing_P0 + snap.ActivePlayer;
        }

        // The first parameter names what is awaited. Autofill is offered offline, or online only
        // on this user's own turn while no replayed causes remain; at game over it is switched
        // off.
        if ( c.parameters[ 0 ] != (int) PECause.GameId.GameOver )
        {
            //invio auto-fill activation only in open&notgameOver match
            if ( !game.IsOnline || game.IsOnline &&
                ( rulebook.Snapshot.ActivePlayer == networkLogic.UserLocalId && missingReplayIndex == 0 ) )
            {
                generatePEXGraphicEventAutofillStateUpdate(snap);
                //(first basic implementation) auto-fill sempre attivo con slot libero e storage
                //auto-fill variabile se ci sono azioni lecite sul deep tavolo (brewing)
            }
        }
        else
		{
			PEXDirectGraphicEventAutofillStateUpdate directgAutofill = new PEXDirectGraphicEventAutofillStateUpdate(false);
			graphicInput( directgAutofill );
		}


        // A seat counts as interactable when it is human or is an AI that replaced this user
        // locally (role LOCAL_REPLACEMENT).
        bool hasActiveAI = aiIdList.Contains( snap.ActivePlayer ) && ais[snap.ActivePlayer].aiRole == AIRoles.LOCAL_REPLACEMENT;
		bool trackIsInteractable = !aiIdList.Contains( snap.ActivePlayer ) || hasActiveAI;

        if( gamePhase >= GamePhase.Playing_P0 )
        {
			/***
			* la gamepase viene settata a Playing_PX alla prima if ( gamePhase == GamePhase.Starting ),
			* questo chiude Starting transition na tantum ed inizia il gioco effettivo
			**/
			if( gamePhase != GamePhase.Playing_P0 + snap.ActivePlayer )
			{
				if( game.IsOnline )
				{
					foreach( int id in networkLogic.GetPlayersIds )
					{
						GameClock clock = networkLogic.GetPlayerClock( id - 1 );

                        if( clock != null )
                        {
                            graphicInput( new PEXDirectGraphicEventPlayerClock( id - 1, clock.remaining, id - 1 != snap.ActivePlayer ) );
                        }
					}
				}
				for( int i = 0; i < config.playerNum; i++ )
				{
					updatePlayerMapsWithBrewingTableSnapshot( i, true, snap.Players[ i ].BrewingTable );
				}
				
				PEXDirectGraphicEventRecipesLibrarySnapshot directGrEve = new PEXDirectGraphicEventRecipesLibrarySnapshot(
					generateRecipesLibrarySnapshot( snap ) );
				graphicInput( directGrEve );

				// gamePhase has not been updated yet, so gamePhase - Playing_P0 is the seat that
				// just finished, and its board is sent when it is a local human, this online user,
				// or a local replacement AI.
				bool humanPlayerNotOnline = !aiIdList.Contains( gamePhase - GamePhase.Playing_P0 ) && !game.IsOnline;
				bool humanPlayerOnline = game.IsOnline && gamePhase - GamePhase.Playing_P0 == networkLogic.UserLocalId;
				bool hasLocalReplacementAI = hasActiveAI;

				if( humanPlayerNotOnline || humanPlayerOnline || hasLocalReplacementAI )
				{
					//provo ad inviare plance update tranne che su giocatori ai e online
					int brewingPlayerPHD = gamePhase - GamePhase.Playing_P0;
					var brewingGameEvent = new PEXGraphicEventPlayerBrewingTableSnapshot(brewingPlayerPHD, generateBrewingTableSnapshot(brewingPlayerPHD, snap), false);
					graphicInput( brewingGameEvent );
				}
			}

			if ( trackIsInteractable )
			{
				if( gamePhase != GamePhase.Playing_P0 + snap.ActivePlayer )
				{
					// Online, the seat that just finished decides the notice: this user's own
					// turn, or the on-the-fly seat, whose turn is then closed by resetting it to
					// -1, sends EndTurn with the scores.
					if( game.IsOnline && gamePhase == GamePhase.Playing_P0 + networkLogic.UserLocalId )
					{
						//mi segno che ho finito il  turno e che devo avvisare gli altri siccome prima la playing_pn traccia il personaggio che ha finito il turno precedente
						networkLogic.EndTurn( snap.SimpleScores.AddOnTop( snap.SkillTokenCountdown ) );
					}
					else if( game.IsOnline && onTheFlyTurnInstance.IsActive && gamePhase == GamePhase.Playing_P0 + onTheFlyTurnInstance.playerLocalId )
					{
						onTheFlyTurnInstance.playerLocalId = -1; //finish on the fly turn
						onTheFlyTurnInstance.aiPlayer = null;
						//mi segno che ho finito il  turno e che devo avvisare gli altri siccome prima la playing_pn traccia il personaggio che ha finito il turno precedente
						networkLogic.EndTurn( snap.SimpleScores.AddOnTop( snap.SkillTokenCountdown ) );
					}

					updateProfiles( ProfilesUpdate.Score | ProfilesUpdate.Details );

					updateTokenGraphic();

					gamePhase = snap.ActivePlayer + GamePhase.Playing_P0;

					bool validationInteractability = !aiIdList.Contains( snap.ActivePlayer ) && !game.IsOnline ||
								game.IsOnline && snap.ActivePlayer == networkLogic.UserLocalId;

					// Offline, the last human seat before the active one is used, or the active
					// seat if none is found. Online, the active seat itself is used. The event's
					// last flag is true only when that seat differs from the active one.
					int possibleSkipTurnPlayer = (snap.ActivePlayer + 1) % config.playerNum; //next player
			        if( game.IsOnline )
					{
						possibleSkipTurnPlayer = snap.ActivePlayer;
						networkLogic.RefreshPlayersClock();
					}
					else
					{
			            possibleSkipTurnPlayer = LastInteractablePlayer( snap );
						if( possibleSkipTurnPlayer == -1 )
						{
							//fallback per non fare il skip dell'UI
							possibleSkipTurnPlayer = snap.ActivePlayer;
						}
					}

					PEXGraphicEventNextPlayerSelected nextPlyrSel = new PEXGraphicEventNextPlayerSelected(snap.ActivePlayer, 
						validationInteractability, false, possibleSkipTurnPlayer != snap.ActivePlayer );

					if( validationInteractability ) //questa player activate è sempre in fase attiva
					{
						if( !game.IsOnline || snap.ActivePlayer == networkLogic.UserLocalId )
						{
							fillPEXGraphicEventNextPlayerSelectedParameters( snap.ActivePlayer, nextPlyrSel );
						}
					}
			        if( game.IsOnline )
			        {
						fillPEXGraphicEventNextPlayerSelectedParameters( networkLogic.UserLocalId, nextPlyrSel );
			        }
                    if( game.IsOnline && hasActiveAI )
                    {
                        fillPEXGraphicEventNextPlayerSelectedParameters( networkLogic.UserLocalId, nextPlyrSel );
                    }

					graphicInput( nextPlyrSel );					
				}

                // Chooses the action event. A human on their own turn gets a potion choice for a
                // WaitInteractionTurn, or otherwise an interaction event listing the allowed
                // consequences. Replacement AIs and other seats get an empty interaction event.
                PEXGraphicEvent attivaAzioniGiocatore = null;
                if ( !game.IsOnline || snap.ActivePlayer == networkLogic.UserLocalId)
                {
					if ( !hasActiveAI )
					{
                        if( c.parameters[ 0 ] == (int) PECause.GameId.WaitInteractionTurn )
                        {
                            attivaAzioniGiocatore = generateActivePlayerPotionChooseList();
                        }
                        else
                        {
                            attivaAzioniGiocatore = new PEXGraphicEventWaitPlayerInteraction( snap.ActivePlayer, true, c.parameters );

                            // When potions may be activated, the flags are set as follows.
                            // Prismatic needs a non-empty flask and a non-zero table fulfill.
                            // Blind love needs an opponent with a non-empty flask. Sands is
                            // decided below.
                            if ( Array.FindIndex( c.parameters, (possibleCause) => possibleCause == PEConsequenceBook.IXPlayer.TransferFromCompletedToExhausted ) != -1 )
                            {
                                PEXGraphicEventWaitPlayerInteraction gewi = attivaAzioniGiocatore as PEXGraphicEventWaitPlayerInteraction;
                                #region EVALUATE POTION ACTIVATION STATE
                                
                                gewi.CanActivatePrismatic = snap.ActivePlayerSnapshot.FlaskSize > 0 &&
													   snap.ActivePlayerSnapshot.BrewingTableFulfill != 0;

                                PEPlayerSnapshot[] players = snap.Players;
                                foreach( int pIx in PotionExplosionDigital.Rules.Utils.PERulesHelper.GetOpponents( snap ) )
                                {
                                    if ( players[pIx].FlaskSize > 0 )
                                    {
                                        gewi.CanActivateBlindLove = true;
                                        break;
                                    }
                                }

                                // Sands becomes true as soon as one exhausted potion would allow
                                // it: a Prismatic Joy counts when prismatic is possible, a Blind
                                // Love counts when blind love is possible, and any other type
                                // counts at once. The loop stops at the first true.
                                var potionTypeIterator = snap.ActivePlayerSnapshot.ExhaustedPotions;
                                while ( gewi.CanActivateSands == false && potionTypeIterator.MoveNext() )
                                {
                                    int type = PotionInstance.GetType( potionTypeIterator.Current );
                                    if ( type == (int) STDPotionIDs.PrismaticJoy )
                                    {
                                        gewi.CanActivateSands = gewi.CanActivatePrismatic;
                                    }
                                    else if ( type == (int) STDPotionIDs.BlindLove )
                                    {
                                        gewi.CanActivateSands = gewi.CanActivateBlindLove;
                                    }
                                    else
                                    {
                                        gewi.CanActivateSands = true;
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    else
                    {
						updateProfiles( ProfilesUpdate.Score | ProfilesUpdate.Details );

						updateTokenGraphic();

                        if( c.parameters[ 0 ] == (int) PECause.GameId.WaitInteractionTurn )
                        {
                            graphicInput( generateActivePlayerPotionChooseList() );
                        }
						
                        attivaAzioniGiocatore = new PEXGraphicEventWaitPlayerInteraction();
					}
				}
				else
				{
					updateProfiles( ProfilesUpdate.Score | ProfilesUpdate.Details );

					updateTokenGraphic();
					if( c.parameters[ 0 ] == (int) PECause.GameId.WaitInteractionTurn )
					{
						graphicInput( generateActivePlayerPotionChooseList() );
					}
					attivaAzioniGiocatore  = new PEXGraphicEventWaitPlayerInteraction();
				}

                pexgeMaker.LastInteractionTrigger = attivaAzioniGiocatore;
				graphicInput( attivaAzioniGiocatore );
            }
            else if ( !trackIsInteractable )
            {
                //update solo il profilo
                if( gamePhase != GamePhase.Playing_P0 + snap.ActivePlayer )
                {
                    updateProfiles( ProfilesUpdate.Score | ProfilesUpdate.Details );
					updateTokenGraphic();
					gamePhase = snap.ActivePlayer + GamePhase.Playing_P0;

                    PEXGraphicEventNextPlayerSelected nextPlyrSel = new PEXGraphicEventNextPlayerSelected(snap.ActivePlayer, false, false, false );
                    graphicInput( nextPlyrSel );
                }

                if ( c.parameters[ 0 ] == (int) PECause.GameId.WaitInteractionTurn )
                {
                    graphicInput( generateActivePlayerPotionChooseList() );
                }
            }

        }
    }

    /// <summary>
    /// Builds token markers for every seat. Human seats mark the mapped depot slot for each
    /// NumColor token and set fiveTypeToken for any other token; AI seats stay all false. The event
    /// also names the seat to display, found backward first and forward as a fallback.
    /// </summary>
    private void updateTokenGraphic()
    {
        PEMatchStateSnapshot snap = rulebook.Snapshot;
		DepotTokensInfo[] depotInfoTokens = new DepotTokensInfo[ config.playerNum ];
		for( int i = 0; i < depotInfoTokens.Length; i++ )
		{
			depotInfoTokens[ i ].slotHasToken = new bool[ 6 ];

			if( !aiIdList.Contains( i ) )
			{
				var tokenIterator = snap.Players[ i ].SkillTokens;
				while( tokenIterator.MoveNext() )
				{
					if( tokenIterator.Current.earnCondition == (int) STDEarnCondition.NumColor )
					{
						depotInfoTokens[ i ].slotHasToken[ playersBridgeMaps[ i ].MappedSlot( tokenIterator.Current.earnConditionPotionType ) ] = true;
					}
					else
					{
						//Tavola token
						depotInfoTokens[ i ].fiveTypeToken = true;
					}
				}
			}
		}

		int redirect = LastInteractablePlayer( snap );
		if ( redirect == -1)
		{
			redirect = NextInteractablePlayer( snap );
		}

		PEXDirectGraphicEventTokenAssignementSnaphot dgeTokenAssignement = new PEXDirectGraphicEventTokenAssignementSnaphot(snap.SkillTokenCountdown, 
                                                                                depotInfoTokens, redirect); ;
		graphicInput( dgeTokenAssignement );
    }

    /// <summary>
    /// Each set flag triggers its own refresh; OptDirect only chooses the channel and triggers
    /// nothing by itself.
    /// </summary>
    private void updateProfiles( int update )
    {
        bool isDirect = (update & ProfilesUpdate.OptDirect) > 0;
        if( ( update & ProfilesUpdate.Basic_info ) > 0)
        {
            updateProfileData(isDirect);
        }

        if ( ( update & ProfilesUpdate.Score ) > 0)
        {
            updateAllProfilesScoresAndStatus( isDirect );
        }

        if ( ( update & ProfilesUpdate.Details ) > 0)
        {
            updateAllProfilesDetails( isDirect );
        }
    }

    /// <summary>
    /// Finds a seat by local id, not by array position; when there is no match it returns an entry
    /// with localId -1.
    /// </summary>
    private PlayerInfoGraphic GetPlayerBasicProfileData(int localPlayerId)
    {
        for(int i = 0; i < game.GamePlayers.Length; i++)
        {
            if(game.GamePlayers[i].LocalId == localPlayerId)
            {
                return new PlayerInfoGraphic()
                {
                    name = game.GamePlayers[i].Name,
                    localId = game.GamePlayers[i].LocalId,
                    type = game.GamePlayers[i].Type,
                    avatar = game.GamePlayers[i].CoatOfArms
                };
            }
        }

        return new PlayerInfoGraphic() { localId = -1 };
    }
    /// <summary>
    /// Entries are stored at each player's LocalId, so the result is ordered by local id. This
    /// needs the local ids to be unique and to fall within 0 to PlayerNum - 1.
    /// </summary>
    private PlayerInfoGraphic[] GetPlayersBasicProfileData()
    {
        PlayerInfoGraphic[] datas = new PlayerInfoGraphic[game.PlayerNum];

        for ( int i = 0; i < datas.Length; i++ )
        {
            datas[game.GamePlayers[i].LocalId] = new PlayerInfoGraphic()
            {
                name = game.GamePlayers[ i ].Name,
                localId = game.GamePlayers[ i ].LocalId,
                type = game.GamePlayers[ i ].Type,
                avatar = game.GamePlayers[ i ].CoatOfArms,
                isBuddy = game.GamePlayers[ i ].IsBuddy
            };
        }

        return datas;
    }

    /// <summary>
    /// Unlike the other profile updates, this defaults to the direct channel.
    /// </summary>
    public void updateProfileData(bool useDirect = true)
    {
        if( useDirect )
        {
            DirectGraphicInput.Invoke( new PEXDirectGraphicEventPlayersInfos( GetPlayersBasicProfileData(), firstPlayer) );
        }
        else
        {
            graphicInput( new PEXDirectGraphicEventPlayersInfos( GetPlayersBasicProfileData(), firstPlayer ) );
        }
    }


    /// <summary>
    /// Builds one details entry per rulebook player, pairing index i with the basic data at local
    /// id i.
    /// </summary>
    private void updateAllProfilesDetails(bool useDirect = false)
    {
        var snap = rulebook.Snapshot;
        var players = snap.Players;
        var playerDatas = GetPlayersBasicProfileData();

        PlayerDetailsSnapshot[] details = new PlayerDetailsSnapshot[players.Length];
        for ( int i = 0; i < details.Length; i++ )
        {
            details[ i ] = new PlayerDetailsSnapshot();
            details[ i ].Name = playerDatas[ i ].name;
            details[ i ].CoatOfArms = playerDatas[ i ].avatar;
            details[ i ].IsBuddy = playerDatas[ i ].isBuddy;

            details[ i ].FlaskSnapshot = generateFlaskSnapshot( i, snap );
            details[ i ].DepotSnapshot = generateDepotSnapshot( i, snap );
            details[ i ].BrewingTableSnapshot = generateBrewingTableSnapshot( i, snap );
            details[ i ].SkillTokens = generateSkillTokensSnapshot( i, snap );
            details[ i ].ScoreDetails = generateScoreDetailSnapshot( i, snap );
        }

        PEXDirectGraphicEventProfilesDetails allDetails = new PEXDirectGraphicEventProfilesDetails( details );

        if( useDirect )
        {
            DirectGraphicInput( allDetails );
        }
        else
        {
            graphicInput( allDetails );
        }
    }

    /// <summary>
    /// Presence is 0 for every seat offline, and is read from the network layer online.
    /// </summary>
    private void updateAllProfilesScoresAndStatus( bool useDirect = false )
    {
        var snap = rulebook.Snapshot;
        var scores = snap.SimpleScores;

        int[] status = new int[scores.Length];
        for ( int i = 0; i < status.Length; i++ )
        {
            if ( !game.IsOnline )
            {
                status[ i ] = 0;
            }
            else if( game.IsOnline )
            {
                status[i] = networkLogic.GetPlayerPresenceState( i );
            }
            else
            {
                status[ i ] = 1;
            }
        }

        PEXDirectGraphicEventPlayersProfileSnapshot scoreAndStatus = new PEXDirectGraphicEventPlayersProfileSnapshot( scores, status, snap.ActivePlayer);

        if( useDirect )
        {
            DirectGraphicInput( scoreAndStatus );
        }
        else
        {
            graphicInput( scoreAndStatus );
        }
    }

    private void updateAllProfilesStatus( int[] status )
    {
        PEXDirectGraphicEventPlayersPresenceStatusSnapshot profilesPresence = new PEXDirectGraphicEventPlayersPresenceStatusSnapshot( status );

        DirectGraphicInput( profilesPresence );
    }

    /// <summary>
    /// Fills the selected-player event from one seat's state. It first registers that seat's table
    /// potions in the maps, so the board snapshot below finds their slots. The activation flags
    /// follow the same rules as in the wait-consequence handler, with opponents being every other
    /// seat.
    /// </summary>
    private void fillPEXGraphicEventNextPlayerSelectedParameters( int player, PEXGraphicEventNextPlayerSelected pexge )
    {
        PEMatchStateSnapshot snap = rulebook.Snapshot;
        PEPlayerSnapshot snapPlayer = snap.Players[player];

        var engagedtable = snapPlayer.BrewingTable;

        updatePlayerMapsWithBrewingTableSnapshot( player, true, engagedtable );

        pexge.BrewingTableSnapshot = generatePlayerBrewingTableSnapshotGraphicEvent( player, engagedtable).Potions;
        pexge.DepotSnapshot = generateDepotSnapshot( player, snap );
        pexge.FlaskSnapshot = generateFlaskSnapshot( player, snap );
        pexge.StoragesSnapshot = generateStoragesSnapshot( player, snap );
        pexge.TokensSnapshot = generateSkillTokensSnapshot( player, snap );
        pexge.CanActivatePrismatic = snapPlayer.FlaskSize > 0 && snapPlayer.BrewingTableFulfill != 0;
        PEPlayerSnapshot[] players = snap.Players;
        for (int i = 0; i < players.Length; i++)
        {
            if (i != player && players[i].FlaskSize > 0)
            {
                pexge.CanActivateBlindLove = true;
                break;
            }
        }
        var potionTypeIterator = snapPlayer.ExhaustedPotions;
        while ( pexge.CanActivateSands == false && potionTypeIterator.MoveNext() )
        {
            int type = PotionInstance.GetType( potionTypeIterator.Current );
            if ( type == (int) STDPotionIDs.PrismaticJoy )
            {
                pexge.CanActivateSands = pexge.CanActivatePrismatic;
            }
            else if ( type == (int) STDPotionIDs.BlindLove )
            {
                pexge.CanActivateSands = pexge.CanActivateBlindLove;
            }
            else
            {
                pexge.CanActivateSands = true;
            }
        }
    }

    /// <summary>
    /// Always returns three slots: filled ones in flask order, then padding entries with
    /// ingredientType 15. Example: a flask with one ingredient gives slot 0 with that ingredient
    /// and slots 1 and 2 with 15.
    /// </summary>
    private FlaskSlotSnapshot[] generateFlaskSnapshot(int player, PEMatchStateSnapshot snap = null)
    {
        if (snap == null)
            snap = rulebook.Snapshot;

        var result = snap.Players[player].Flask;
        FlaskSlotSnapshot[] fSnap = new FlaskSlotSnapshot[3];
        int ix = 0;
        while ( result.MoveNext() )
        {
            fSnap[ix] = new FlaskSlotSnapshot { slotIndex = ix, ingredientType = result.Current };
            ix++;
        }

        for ( int i = ix; i < fSnap.Length; i++ )
        {
            fSnap[i] = new FlaskSlotSnapshot { slotIndex =  i, ingredientType = 15 };
        }

        return fSnap;
    }

    /// <summary>
    /// Counts unassigned ingredients per type 0 to 3. Example: [0, 2, 2] gives fill levels 1, 0, 2,
    /// 0.
    /// </summary>
    private StorageSlotSnapshot[] generateStoragesSnapshot(int player, PEMatchStateSnapshot snap = null)
    {
        if (snap == null)
            snap = rulebook.Snapshot;

        var result = snap.Players[player].UnassignedIngredients;

        int[] indexCount = new int[4];
        while ( result.MoveNext() )
        {
            indexCount[result.Current]++;
        }

        StorageSlotSnapshot[] sSnap = new StorageSlotSnapshot[4] { new StorageSlotSnapshot { slotIndex = 0, fillLevel = indexCount[0] },
                                                                   new StorageSlotSnapshot { slotIndex = 1, fillLevel = indexCount[1] },
                                                                   new StorageSlotSnapshot { slotIndex = 2, fillLevel = indexCount[2] },
                                                                   new StorageSlotSnapshot { slotIndex = 3, fillLevel = indexCount[3] } };
        return sSnap;
    }

    /// <summary>
    /// Looks up the potion type shown in a depot slot through the maps, then counts that seat's
    /// completed and exhausted potions of that type.
    /// </summary>
    private DepotSlotSnapshot generateSingleDepotSnapshot( int player, int slotIndex, PEMatchStateSnapshot snap = null)
    {
        if( snap == null )
            snap = rulebook.Snapshot;

        var maps = playersBridgeMaps[player];

        DepotSlotSnapshot target = new DepotSlotSnapshot();

        target.slotIndex = slotIndex;
        target.potionType = maps.DepotSlot( slotIndex ); ;

        var pSnap = snap.Players[player];
        {
            var result = pSnap.CompletedPotions;
            {
                while( result.MoveNext() )
                {
                    int pType = PotionInstance.GetType( result.Current );
                    if( pType == target.potionType )
                    {
                        target.completedPotionCount++;
                    }

                }
            }

            result = pSnap.ExhaustedPotions;
            {
                while( result.MoveNext() )
                {
                    int pType = PotionInstance.GetType( result.Current );
                    if( pType == target.potionType )
                    {
                        target.exhaustedPotionCount++;
                    }

                }
            }
        }
        return target;
    }

    /// <summary>
    /// Rows are depot slots 0 to 5; the columns hold the type, the completed count and the
    /// exhausted count. Example: completed A, A, B mapped to slots 2, 2, 5 and exhausted A give
    /// slot 2 (2 completed, 1 exhausted) and slot 5 (1, 0). The result is ordered by slot, and a
    /// row with type 0 counts as empty.
    /// </summary>
    private DepotSlotSnapshot[] generateDepotSnapshot(int player, PEMatchStateSnapshot snap = null)
    {
        if ( snap == null )
            snap = rulebook.Snapshot;

        int[,] potionCountPerType = new int[ 6, 3 ];

        var result = snap.Players[player].CompletedPotions;

        var maps = playersBridgeMaps[player];

        int filled = 0;
        while ( result.MoveNext() )
        {
            int pType = PotionInstance.GetType( result.Current );

            int mappedSlot = maps.MapToDepotSlot( pType );

            if( potionCountPerType[mappedSlot, 0] != pType )
            {
                potionCountPerType[mappedSlot, 0] = pType;
                filled++;
            }

            potionCountPerType[mappedSlot, 1]++;
        }

        result = snap.Players[player].ExhaustedPotions;
        while( result.MoveNext() )
        {
            int pType = PotionInstance.GetType( result.Current );

            int mappedSlot = maps.MapToDepotSlot( pType );

            if( potionCountPerType[mappedSlot, 0] != pType )
            {
                potionCountPerType[mappedSlot, 0] = pType;
                filled++;
            }

            potionCountPerType[mappedSlot, 2]++;
        }

        DepotSlotSnapshot[] dSnap = new DepotSlotSnapshot[filled];

        int count = 0;
        for ( int slot = 0; slot < potionCountPerType.GetLength( 0 ); slot++ )
        {
            if( potionCountPerType[slot, 0] != 0 )
            {
                dSnap[count] = new DepotSlotSnapshot
                {
                    slotIndex = slot,
                    potionType = potionCountPerType[slot, 0],
                    completedPotionCount = potionCountPerType[slot, 1],
                    exhaustedPotionCount = potionCountPerType[slot, 2]
                };
                count++;
            }
        }

        return dSnap;
    }

    /// <summary>
    /// Completion is the recipe minus the remaining quantities, and negative remaining values are
    /// copied as they are. Example: recipe [2, 1, 0, 0] with remaining [1, 1, 0, 0] gives [1, 0, 0,
    /// 0].
    /// </summary>
    private GraphicPotionInstance[] generateBrewingTableSnapshot(int tableOwner, PEMatchStateSnapshot snap = null)
    {
        if ( snap == null )
            snap = rulebook.Snapshot;

        var result = snap.Players[tableOwner].BrewingTable;
        GraphicPotionInstance[] ttSnap = new GraphicPotionInstance[result.Length];
        for ( int i = 0; i < ttSnap.Length; i++ )
        {
            int resumeBrewSlot = playersBridgeMaps[tableOwner].ResumeBrewPotion( result[i].InstanceID );

            int[] rendRecipe = (int[]) result[i].Recipe.Clone();
            int[] renderFulfill = PotionExplosionDigital.Rules.Utils.PERulesHelper.GetQuantitiesToBeFilled( result[i] );
            for ( int x = 0; x < rendRecipe.Length; x++ )
            {
                if ( renderFulfill[ x ] >= 0 )
                {
                    rendRecipe[ x ] -= renderFulfill[x];
                }
                else{
                    rendRecipe[x] = renderFulfill[ x ];
                }
            }

            ttSnap[ i ] = new GraphicPotionInstance { potionType = PotionInstance.GetType( result[ i ].InstanceID ), brewingSlot = resumeBrewSlot, shortRecipe = result[ i ].Recipe,
                                                      completion = rendRecipe, score = PotionInstance.GetScore( result[ i ].InstanceID )
            };
        }

        return ttSnap;
    }

    /// <summary>
    /// Same token marking as updateTokenGraphic, but for one seat and without the AI exclusion.
    /// </summary>
    private DepotTokensInfo generateSkillTokensSnapshot(int player, PEMatchStateSnapshot snap = null)
    {
        if ( snap == null )
            snap = rulebook.Snapshot;

        DepotTokensInfo snapInfo = new DepotTokensInfo();
        snapInfo.slotHasToken = new bool[ 6 ];

        var result = snap.Players[player].SkillTokens;
        while ( result.MoveNext() )
        {
            if ( result.Current.earnCondition == (int) STDEarnCondition.NumColor )
            {
                snapInfo.slotHasToken[playersBridgeMaps[player].MappedSlot( result.Current.earnConditionPotionType )] = true;
            }
            else
            {
                //Tavola token
                snapInfo.fiveTypeToken = true;
            }
        }

        return snapInfo;
     
    }

    /// <summary>
    /// Looks up the seat by LocalId; an unknown id gives an entry with localId -1.
    /// </summary>
    private PlayerScoreInfoGraphic generateScoreDetailSnapshot(int player, PEMatchStateSnapshot snap = null)
    {
        if ( snap == null )
            snap = rulebook.Snapshot;

        for ( int i = 0; i < game.GamePlayers.Length; i++ )
        {
            PEXPlayer p = game.GamePlayers[ i ];
            if ( game.GamePlayers[ i ].LocalId == player )
            {
                PlayerScoreInfoGraphic playerScoreInfo;
                playerScoreInfo = new PlayerScoreInfoGraphic();
                PlayerFinalScore score = snap.DetailedScores[p.LocalId];

                playerScoreInfo.localId = p.LocalId;
                playerScoreInfo.name = p.Name;

                playerScoreInfo.professorTokenCount = score.professorTokenCount;
                playerScoreInfo.skillTokenOneOfEach = score.skillTokenOneOfEach;
                playerScoreInfo.skillTokensThreeInARowCount = score.skillTokenThreeInARowCount;
                playerScoreInfo.potionsScores = score.completedPotionsForEachScore;
                playerScoreInfo.finalScore = score.finalScore;
                playerScoreInfo.playerType = game.GamePlayers[i].Type;

                return playerScoreInfo;
            }
        }

        return new PlayerScoreInfoGraphic { localId = -1 }; //INVALID PLAYER ID
    }

    /// <summary>
    /// Makes sure every given table potion has a map slot. With tryResume, a potion the map does
    /// not know yet (ResumeBrewPotion returns -1) is started so later actions can find it.
    /// </summary>
    private void updatePlayerMapsWithBrewingTableSnapshot( int tableOwner, bool tryResume, params PEIncompletePotionSnapshot[] potions )
    {
        for ( int i = 0; i < potions.Length; i++ )
        {
            int mappedId = tryResume ? playersBridgeMaps[tableOwner].ResumeBrewPotion( potions[i].InstanceID ) :
                playersBridgeMaps[tableOwner].StartBrewPotion( potions[i].InstanceID );

            if ( tryResume && mappedId == -1 )
            {
                //create id in local graphic map for action resolution response
                mappedId = playersBridgeMaps[tableOwner].StartBrewPotion( potions[i].InstanceID );
            }
        }
    }

    /// <summary>
    /// Builds the same completion data as generateBrewingTableSnapshot, but from the given potions
    /// instead of a snapshot.
    /// </summary>
    private PEXGraphicEventPlayerBrewingTableSnapshot generatePlayerBrewingTableSnapshotGraphicEvent( int tableOwner, params PEIncompletePotionSnapshot[] potions )
    {
        GraphicPotionInstance[] ttSnap = new GraphicPotionInstance[potions.Length];
        for ( int i = 0; i < ttSnap.Length; i++ )
        {
            int resumeBrewSlot = playersBridgeMaps[tableOwner].ResumeBrewPotion( potions[i].InstanceID );

            int[] rendRecipe = (int[])potions[i].Recipe.Clone();
            int[] renderFulfill = PotionExplosionDigital.Rules.Utils.PERulesHelper.GetQuantitiesToBeFilled( potions[i] );
            for ( int x = 0; x < rendRecipe.Length; x++ )
            {
                if( renderFulfill[ x ] >= 0 )
                {
                    rendRecipe[ x ] -= renderFulfill[ x ];
                }
                else{
                    rendRecipe[ x ] = renderFulfill[ x ];
                }
            }

            ttSnap[i] = new GraphicPotionInstance { potionType = PotionInstance.GetType( potions[i].InstanceID ), brewingSlot = resumeBrewSlot, shortRecipe = potions[i].Recipe,
                                                      completion = rendRecipe, score = PotionInstance.GetScore( potions[ i ].InstanceID )
            };
        }

        return new PEXGraphicEventPlayerBrewingTableSnapshot( tableOwner, ttSnap, true );
    }

    private void generatePEXGraphicEventsForStarterPotionPool( Consequence c )
    {

    }

    /// <summary>
    /// Passes a dispenser consequence to the open bridge sequence, but only while the active player
    /// is the sequence's performer.
    /// </summary>
    private void generatePEXGraphicEventsForDispenserInteraction( Consequence c )
    {
        /*
		 * Durante la sequenza di azioni andiamo a vedere
		 * se la sequenza propostaci dalla bridge-sequence
		 * è compatibile con le azioni interne al giocatore,
		 * nel caso bridgi muta lo stato di transizione
		 * di(ritorna the next) e noi semplicemente rimbalziamo
		 * la sequenza
		 */
        if ( bridgeSequence != null )
        {
            if( rulebook.Snapshot.ActivePlayer == bridgeSequence.Performer )
            {
                bridgeSequence.Continue( c, rulebook.Snapshot );
            }
        }
    }

    private void generatePEXGraphicEventsForDispenserRefill()
    {
        PEXGraphicEvent mutate = new PEXGraphicEventDispenserSnapshot( rulebook.Snapshot.DispenserSnapshot.Tracks );
        graphicInput( mutate );
    }

    /// <summary>
    /// The last consequence parameter holds the potion instance id. BrewPotion sends fresh flask,
    /// storage and table snapshots. IngredientBrewed sends a completion event with the depot slot
    /// the maps assign to the potion type and the updated profile.
    /// </summary>
    private void generatePEXGraphicEventsForBrewingTableInteraction( Consequence c )
    {
        var snap = rulebook.Snapshot;
        int potionType = PotionInstance.GetType( (uint)c.parameters[c.parameters.Length - 1] );

		playersBridgeMaps[ rulebook.Snapshot.ActivePlayer ].ApplyMaps( c );

        int profileChanges = ProfilesUpdate.Details;

        if ( c.id == (int)PECause.InteractionId.BrewPotion )
        {
            graphicInput( new PEXGraphicEventBrewingPotion( snap.ActivePlayer, c.parameters, generateFlaskSnapshot( snap.ActivePlayer, snap ),
                                                            generateStoragesSnapshot( snap.ActivePlayer, snap ), generateBrewingTableSnapshot( snap.ActivePlayer, snap ) ) );
        }
        else if ( c.id == (int)PECause.DecisionId.IngredientBrewed )
        {
			var score = snap.SimpleScores;
			int status = 0;
			if ( game.IsOnline )
			{
				status = networkLogic.GetPlayerPresenceState( snap.ActivePlayer );
			}

			PlayerGraphicUpdate update = new PlayerGraphicUpdate {
				score = score[ snap.ActivePlayer ],
				isCurrent = true,
				shouldSkipUpdate = false,
				onlineStatus = status
			};

			int index = playersBridgeMaps[ snap.ActivePlayer ].MapToDepotSlot( potionType );

			graphicInput( new PEXGraphicEventPotionCompleted( snap.ActivePlayer, c.parameters[0], generateSingleDepotSnapshot( snap.ActivePlayer, index, snap ), update ) );
        }

        updateProfiles( profileChanges );
    }

    /// <summary>
    /// Completion event for an online opponent; the caller has already applied that seat's maps and
    /// worked out the depot slot.
    /// </summary>
    private void generatePEXGraphicEventsForOnlineOpponentPotionCompletion( int tableSlot, int potionType, int depotIndex )
    {
		var snap = rulebook.Snapshot;
		var score = snap.SimpleScores;
		int status = 0;

		if ( game.IsOnline )
		{
			status = networkLogic.GetPlayerPresenceState( snap.ActivePlayer );
		}

		PlayerGraphicUpdate update = new PlayerGraphicUpdate {
			score = score[ snap.ActivePlayer ],
			isCurrent = true,
			shouldSkipUpdate = false,
			onlineStatus = status
		};

		graphicInput( new PEXGraphicEventPotionCompleted( snap.ActivePlayer, tableSlot, generateSingleDepotSnapshot( snap.ActivePlayer, depotIndex, snap ), update ) );

		updateProfiles( ProfilesUpdate.Details );
	}

	/// <summary>
	/// Registers the active seat's table potions in the maps before building the event, then
	/// prepares that seat's choice map from the listed potions. Both steps are needed so a later
	/// pick resolves to the right slots.
	/// </summary>
	private PEXGraphicEventWaitPlayerPotionChoice generateActivePlayerPotionChooseList()
    {
	    PEMatchStateSnapshot snap = rulebook.Snapshot;
        var potionIterator = snap.PotionStackSnapshot.AvailablePotionDraw;

        List<GraphicPotionInstance> potionList  = new List<GraphicPotionInstance>();

        while ( potionIterator.MoveNext() )
        {
            var p = potionIterator.Current;
            potionList.Add( new GraphicPotionInstance
            {
                potionType = PotionInstance.GetType( p.InstanceID ),
                brewingSlot = (int) p.InstanceID,
                shortRecipe = p.Recipe,
				score = PotionInstance.GetScore( p.InstanceID )
            } );
        }

        bool validationInteractability = !aiIdList.Contains( snap.ActivePlayer ) && !game.IsOnline ||
            game.IsOnline && snap.ActivePlayer == networkLogic.UserLocalId;

        updatePlayerMapsWithBrewingTableSnapshot( snap.ActivePlayer, true, snap.Players[snap.ActivePlayer].BrewingTable );

		PEXGraphicEventWaitPlayerPotionChoice result = new PEXGraphicEventWaitPlayerPotionChoice(rulebook.Snapshot.ActivePlayer, 
            !validationInteractability, potionList.ToArray(), generateBrewingTableSnapshot(snap.ActivePlayer, snap));
        playersBridgeMaps[snap.ActivePlayer].PrepareChoosingPotionMap( result.Potions );
        return result;
    }

	/// <summary>
	/// AI seats replay a plain activation event and skip the maps, keeping it as
	/// LastInteractionTrigger. Otherwise the maps are applied first, and the potion effect from the
	/// last parameter chooses a specific event while the seat is interactable here, or a generic
	/// one.
	/// </summary>
	private void generatePEXGraphicEventsForActivatePotion( Consequence c )
	{		
		var snap = rulebook.Snapshot;
		bool AIPlayered = aiIdList.Contains( snap.ActivePlayer );

		if ( AIPlayered )
		{
			//reproduce same interaction firstly performed by ai
			//so UI event for interaction consistency will be equal to the firstRun

			PEXGraphicEventActivatePotion ai = new PEXGraphicEventActivatePotion( snap.ActivePlayer,
			                                                                     true, -1, c.parameters[c.parameters.Length - 1], -1, -1 );
			//we will reuse this event to store the masked flask id
			//when a FLASK_MASKER request will be performed
			pexgeMaker.LastInteractionTrigger = ai;
			graphicInput( ai );

			updateProfiles( ProfilesUpdate.Details );
			return;
		}

        // Flask Masking
        bool validationInteractability = !game.IsOnline || game.IsOnline && snap.ActivePlayer == networkLogic.UserLocalId;
        PEXGraphicEvent pexge = null;

        int potionEffect = c.parameters[c.parameters.Length - 1 ];
        playersBridgeMaps[snap.ActivePlayer].ApplyMaps( c );

        StringBuilder sb = new StringBuilder();
        PEDigitalRulez.PrintConsequence( c, sb );

        int[] dSnap = depotSnapshot( potionEffect );
        
        if ( validationInteractability && potionEffect == (int) STDPotionIDs.Potion_PJ )
        {
            PEPlayerSnapshot psnap = snap.ActivePlayerSnapshot;
            var partialIterator = psnap.BrewingTable;
            PrismaticBrewAvailableInteractionStep[] table = new PrismaticBrewAvailableInteractionStep[psnap.BrewingTableFulfill];
            for(int ix = 0; ix < partialIterator.Length; ix++)
            {
                int brewRendableIndex = playersBridgeMaps[snap.ActivePlayer].ResumeBrewPotion(partialIterator[ix].InstanceID);
                table[ix] = new PrismaticBrewAvailableInteractionStep(brewRendableIndex);

                // For each table potion, every ingredient 0 to 3 still needed is listed, with the
                // quantity still missing as freeSlotsCount.
                for(int i = 0; i < 4 ; i++)
                {
                    int countdownRecipeQuantity = partialIterator[ix].GetQuantityToBeFilledForIngredient(i);

                    if( countdownRecipeQuantity > 0 )
                    {
						table[ix].BrewingSlots.Add( new PrismaticBrewAvailableInteractionStep.GraphicPotionSlotIndex()
						{
							replacedIngredient = i,
							freeSlotsCount = countdownRecipeQuantity,

						} );
                    }
                }
            }

            pexge = new PEXGraphicEventActivatePrismaticJoyPotion(snap.ActivePlayer, !validationInteractability,
                c.parameters[c.parameters.Length - 1], table, dSnap[0], dSnap[1]);
        }
        else if ( validationInteractability && potionEffect == (int) STDPotionIDs.ElixirOfBlindLove )
        {
            // One row per opponent: indexes 0 to 3 count that opponent's flask ingredients by
            // type, and index 4 holds the opponent's id. Example: opponent 2 with flask [1, 1, 3]
            // gives [0, 2, 0, 1, 2].
            int[][] flaskState = new int[config.playerNum - 1][];

            var opponents = PotionExplosionDigital.Rules.Utils.PERulesHelper.GetOpponents( snap );
            int ix = 0;
            foreach( var op in opponents )
            {
                flaskState[ix] = new int[5];
                flaskState[ix][ 4 ] = op;

                var flaskIterator = snap.Players[op].Flask;
                while( flaskIterator.MoveNext() )
                {
                    flaskState[ix][ flaskIterator.Current ]++;
                }
                
                ix++;
            }

            pexge = new PEXGraphicEventActivateElixirOfBlindLovePotion(snap.ActivePlayer, !validationInteractability,
                c.parameters[c.parameters.Length - 1], flaskState, dSnap[0], dSnap[1]);
        }
        else if ( validationInteractability && potionEffect == (int) STDPotionIDs.SandsOfTime )
        {
            pexge = new PEXGraphicEventActivateSandsOfTimePotion( snap.ActivePlayer, !validationInteractability,
                c.parameters[ c.parameters.Length - 1 ], generateDepotSnapshot(snap.ActivePlayer) );
        }
        else
        {
            //profilation HUD update -> status animation restore
            updateProfiles( ProfilesUpdate.Details );
            pexge = new PEXGraphicEventActivatePotion( snap.ActivePlayer, !validationInteractability,
                c.parameters[ c.parameters.Length - 1 ], potionEffect, dSnap[0], dSnap[1] );
		}
        pexgeMaker.LastInteractionTrigger = pexge;
        graphicInput( pexge );
    }

    /// <summary>
    /// Maps the activated effect to its depot potion type and returns [completed, exhausted] counts
    /// of that type for the active player. When no case matches, the target stays -1.
    /// </summary>
    private int[] depotSnapshot( int potionEffect )
    {
        int targert = -1;

        switch ( potionEffect )
        {
            case (int) STDPotionIDs.Potion_PU:
                targert = (int) STDPotionIDs.PU;
                break;
            case (int) STDPotionIDs.ElixirOfBlindLove:
                targert = (int) STDPotionIDs.BlindLove;
                break;
            case (int) STDPotionIDs.Potion_PJ:
                targert = (int) STDPotionIDs.PJ;
                break;
            case (int) STDPotionIDs.Potion_MD:
                targert = (int) STDPotionIDs.MD;
                break;
            case (int) STDPotionIDs.Potion_LQ:
                targert = (int) STDPotionIDs.LQ;
                break;
            case (int) STDPotionIDs.Potion_WM:
                targert = (int) STDPotionIDs.WM;
                break;
            case (int) STDPotionIDs.Potion_VP:
                targert = (int) STDPotionIDs.VP;
                break;
            case (int) STDPotionIDs.Potion_PX:
                targert = (int) STDPotionIDs.PX;
                break;
        }

		PEMatchStateSnapshot snap = rulebook.Snapshot;

		int[] count = new int[2];

		var completedIterator = snap.ActivePlayerSnapshot.CompletedPotions;
		while ( completedIterator.MoveNext() )
		{
			int pType = PotionInstance.GetType( completedIterator.Current );
			if ( targert == pType )
			{
				count[0]++;
			}
		}

		var exhaustedIterator = snap.ActivePlayerSnapshot.ExhaustedPotions;
		while ( exhaustedIterator.MoveNext() )
		{
			int pType = PotionInstance.GetType( exhaustedIterator.Current );
			if ( targert == pType )
			{
				count[1]++;
			}
		}

        return count;
    }

    /// <summary>
    /// Builds one score entry per game player at its local id, marks every entry with the highest
    /// score as a winner (ties give several), and sorts by score from high to low. Array.Sort is
    /// not stable, so the order of tied players is not fixed.
    /// </summary>
    private PEXGraphicEventGameOver generatePEXGraphicEventsForGameOver( PEMatchStateSnapshot snap = null)
    {
        if ( snap == null )
            snap = rulebook.Snapshot;

        HashSet<int> pickableIds = new HashSet<int>();
        PlayerScoreInfoGraphic[] result = new PlayerScoreInfoGraphic[snap.Players.Length];
        PEPlayerSnapshot[] p = snap.Players;
        PlayerFinalScore[] scores = snap.DetailedScores;

        // Starts below any score, so the players with the top score win even when it is negative.
        var maxScore = int.MinValue;
		for ( int i = 0; i < game.GamePlayers.Length; i++ )
		{
			PEXPlayer gPlayer = game.GamePlayers[ i ];
			PlayerScoreInfoGraphic playerScoreInfo;
			playerScoreInfo = new PlayerScoreInfoGraphic();
			PlayerFinalScore score = scores[gPlayer.LocalId];

			playerScoreInfo.localId = gPlayer.LocalId;
			playerScoreInfo.name = gPlayer.Name;
			playerScoreInfo.coatOfArms = gPlayer.CoatOfArms;
			playerScoreInfo.professorTokenCount = score.professorTokenCount;
			playerScoreInfo.skillTokenOneOfEach = score.skillTokenOneOfEach;
			playerScoreInfo.skillTokensThreeInARowCount = score.skillTokenThreeInARowCount;
			playerScoreInfo.potionsScores = score.completedPotionsForEachScore;
			playerScoreInfo.finalScore = scores[gPlayer.LocalId].finalScore;

            if ( playerScoreInfo.finalScore > maxScore )
                maxScore = playerScoreInfo.finalScore;

			result[gPlayer.LocalId] = playerScoreInfo;

			// Type 2 seats, and the type 3 seat whose local id equals this user's, are listed as
			// pickable.
			if ( gPlayer.Type == 2 || (gPlayer.Type == 3 && networkLogic.UserLocalId == gPlayer.LocalId))
			{
				pickableIds.Add(gPlayer.LocalId);
			}

		}
			
        result.ApplyManipulationFunc( (sg) => {
            sg.isWinner = sg.finalScore == maxScore;
            return sg;
        } );
        
		Array.Sort<PlayerScoreInfoGraphic>( result, ( i1, i2 ) => { return i2.finalScore.CompareTo( i1.finalScore ); } );

        PEXGraphicEventGameOver endGame = new PEXGraphicEventGameOver(result, pickableIds);
        return endGame;
    }


    /// <summary>
    /// Online, this is always this user's seat. Offline, it steps backward from the active seat to
    /// the first non-AI seat, and passing firstPlayer spends one of TurnIndex + 1 allowed passes.
    /// Example: TurnIndex 0, firstPlayer 0, active 1, seat 0 an AI: stepping to 0 uses the only
    /// pass, so the result is -1. It also stops at -1 after a full circle.
    /// </summary>
    private int LastInteractablePlayer( PEMatchStateSnapshot snap )
    {
		if ( game.IsOnline )
		{
			return networkLogic.UserLocalId;
		}

        int interactionsCounter = snap.TurnIndex;
        int redirect = -1;
        int lastActive = snap.ActivePlayer;
        while(redirect == -1 && interactionsCounter >= 0)
        {
            lastActive--;
            if( lastActive < 0 )
            {
                lastActive = config.playerNum - 1;
            }
            if( !aiIdList.Contains( lastActive ) )
            {
                redirect = lastActive;
            }
            if( lastActive == firstPlayer )
            {
                interactionsCounter--;
            }
            if( lastActive == snap.ActivePlayer )
            {
                //purgefullfirstturn
                break;
            }
        }

        return redirect;
    }

    /// <summary>
    /// Online, this is always this user's seat. Offline, it is the first non-AI seat after the
    /// active one, or the active seat itself if all others are AI; it never returns -1.
    /// </summary>
    private int NextInteractablePlayer( PEMatchStateSnapshot snap )
    {
        if ( game.IsOnline )
        {
            return networkLogic.UserLocalId;
        }

        int candidate = ( snap.ActivePlayer + 1 ) % config.playerNum;
        while( candidate != snap.ActivePlayer )
        {
            if ( !aiIdList.Contains( candidate ) )
            {
                break;
            }
            candidate = ( candidate + 1 ) % config.playerNum;
        }

        return candidate;
    }

    /// <summary>
    /// Saves the current snapshot, the history and the configuration under the instance's identity.
    /// </summary>
    public void SaveGame()
    {

        DataManager.SaveMatch(game, rulebook.Snapshot, gameStateEvents, config);
    }

    public bool RestoreCorruptedGame()
    {
        return false;
    }

    public void DeleteCorruptedGame()
    {
        DataManager.DeleteMatch(game);
    }

    #region NetworkLogicInterface
	public void Network_PlayerPresenceUpdatedEvent( int[] presenceStatus )
	{
		updateAllProfilesStatus( presenceStatus );
	}

	/// <summary>
	/// Decodes the server configuration block. While the game waits for configuration, it also
	/// matches reported players to local seats, names the bots, and rebuilds config and the maps.
	/// It sets host or guest type and resets gamePhase to Initializing, which releases Play.
	/// </summary>
	public void Network_RefreshGameStatusEvent(StatusReport report )
    {
		int matchRndSeed = -1;
		int availablePots = -1;
		botConfig = new int[0];
		int randFirstPlayer = -1;

		// Layout: bytes 0 to 3 hold the seed and 4 to 7 the potion mask, followed by one 4-byte
		// bot code per bot, capped at min_players, and an optional int after them. Example: 20
		// bytes with min_players 2 gives (20 - 8) / 4 = 3 extra values, capped to 2 bots at bytes
		// 8 and 12; the int at 16 is read since 20 > 16. BitConverter reads in the platform byte
		// order.
		if ( report.configuration.data != null && report.configuration.data.Length >= 8 )
		{
			matchRndSeed = BitConverter.ToInt32( report.configuration.data.SubArray( 0, 4 ), 0 );
			availablePots = BitConverter.ToInt32( report.configuration.data, 4 );

			//not confirmed but supporting up to 8 bots on <game>-max_players
			var bonusDataNum = ( report.configuration.data.Length - 8 ) / 4;
			var botMaxCount = Mathf.Max( 0, Mathf.Min( bonusDataNum, report.configuration.min_players ) );

			botConfig = new int[botMaxCount];
			for ( int i = 0; i < botMaxCount; i++ )
			{
				botConfig[i] = BitConverter.ToInt32( report.configuration.data.SubArray( 8 + 4 * i, 4 ), 0 );
			}

			var offset = 8 + 4 * botMaxCount;
			if ( report.configuration.data.Length > offset )
			{
				randFirstPlayer = BitConverter.ToInt32( report.configuration.data, offset );
			}
		}

		if ( this.game.WaitingConfiguration )
		{
			// Runs whether or not the data block was present. Without it, the game has no bots.
			int[] localId = game.MatchPlayers( report.players.ConvertAll( ( p ) => p.w_w_w_id ).ToArray(), botConfig.Length );

			int fakeBotCount = 0;
			botsMap = new Dictionary<int, int>( botConfig.Length );

			var playerMap = game.MappedPlayers();
			foreach ( var remote_data in report.players )
			{
				// Entries whose w_w_w_id is 0 become bots. They take their code from botConfig in
				// report order, and are removed from the local AI lists because this client does
				// not own their turns.
				if( remote_data.w_w_w_id == 0 )
				{
					//local bot
					var p = this.game.PlayerWithLocalId( remote_data.id - 1);
					p.CoatOfArms = (CoatOfArms)(4 + p.LocalId);
                    p.Name = LocalizationManager.LocalizedString( "AI_NAME_" + ( botConfig[ fakeBotCount ] == 4 ? "EASY" : "HARD" ) );
					p.IsBuddy = true;

					botsMap.Add( p.LocalId, botConfig[ fakeBotCount ] );
					fakeBotCount++;
					// Online, a bot's turns are played by the active client, on the fly, and sent to the others.
					aiIdList.Remove( p.LocalId ); ais.Remove( p.LocalId );

				}
				else
				{
					//online player
					var p = playerMap[remote_data.w_w_w_id];
					p.LocalId = remote_data.id - 1;
					p.Name = remote_data.name;
					// The seat matching this user's local id becomes type 2 and every other
					// reported human becomes type 3; GetPlayersBasicProfileData and the game-over
					// pickable list rely on these types.
					if( p.LocalId == networkLogic.UserLocalId )
					{
						if( p.Type != 2 )
						{
							p.Type = 2;
						}
					}
					else
						p.Type = 3; //remote player
					DataManager.GraphicResources.SetCustomCoatOfArmsAlias( p.DOW_UID.ToString(), (int) p.LocalId );
				}
			}

			this.game.SortPlayerOnLocalId();
		}

		if ( this.game.WaitingConfiguration )
		{
			this.config = new PEDRulezConfiguration {
				availablePotions = availablePots,
				playerNum = report.configuration.max_players,
				startingPlayer = -1,
				randomSeed = matchRndSeed,
				matchPotionList = DataManager.PotionDB()
			};
			this.game.Configuration = this.config;

			this.playersBridgeMaps = new PEXLogicBridgePlayerMaps[this.config.playerNum];
			for ( int i = 0; i < this.playersBridgeMaps.Length; i++ )
			{
				this.playersBridgeMaps[i] = new PEXLogicBridgePlayerMaps();
			}

			// Event data already on the server for a game that is not resuming means this client
			// has missed events, so it starts out of sync.
			if ( report.data != null && report.data.Length > 0 && !this.game.ShouldResume )
			{
				outOfSync = true;
			}
            
			// With no server data and this user as the active player, this client hosts; every
			// other case is a guest.
			if ( report.data == null && report.active_player-1 == networkLogic.UserLocalId )
			{
				this.game.Type = GameInstance.GameType.multiplayer_online_host;
			}
			else
			{
				this.game.Type = GameInstance.GameType.multiplayer_online_guest;

				//i am a guest! let's wait until my first turn comes
			}

			this.gamePhase = GamePhase.Initializing;
		}
	}

	/// <summary>
	/// Acts only when this user is among the aborting players, recording the end and raising
	/// NoMorePlayers.
	/// </summary>
	public void Network_GameAbortedEvent( GameAbortedRequest abortRequest )
	{
		if ( abortRequest.aborting_player_ids.Contains( networkLogic.UserDoWLocalId ) )
		{
			registerAmplitudeMatchEnd( rulebook.Snapshot, PEXAmplitude.Parameters.Match.END_REASON.online_timeover );
			if ( AbortGameRequest != null )
			{
				AbortGameRequest( AbortReason.NoMorePlayers );
			}
		}
	}

	/// <summary>
	/// Reacts only when this user is reported offline, which ends the match as a timeout.
	/// </summary>
	public void Network_PlayerQuitGameEvent( IPlayerSeat playerSeat, PlayerTimeoutRequest.PlayerStatus playerStatus )
	{
		if( playerStatus == PlayerTimeoutRequest.PlayerStatus.playerStatus_offline
            && playerSeat.DoWPlayer.w_w_w_id == networkLogic.UserDoWUniqueId )
		{
			registerAmplitudeMatchEnd( rulebook.Snapshot, PEXAmplitude.Parameters.Match.END_REASON.online_timeover );
			dispayTimeout();
		}
	}

    public void Network_LocalPlayerQuitGameEvent(IPlayerSeat playerSeat, PlayerTimeoutRequest.PlayerStatus playerStatus)
    {
        if (playerStatus == PlayerTimeoutRequest.PlayerStatus.playerStatus_offline
            && playerSeat.DoWPlayer.w_w_w_id == networkLogic.UserDoWUniqueId)
        {
            registerAmplitudeMatchEnd(rulebook.Snapshot, PEXAmplitude.Parameters.Match.END_REASON.online_timeover);
            dispayTimeout();
        }
    }

    public void Network_PlayerJoinGameEvent(IPlayerSeat joiningPlayer)
    {
    }

	/// <summary>
	/// On the first call during a resume, the server's in-game events are copied into MatchState,
	/// and a server with no events ends the resume. A second call while still resuming marks the
	/// client out of sync. Otherwise, when playAI is set, it starts or prepares an on-the-fly AI
	/// turn for the named seat.
	/// </summary>
	public void Network_PlayerTurnStart( int playerLocalID, bool playAI )
	{
		if ( game.ShouldResume && !resuming )
		{
			resuming = true;

			foreach( var ev in networkLogic.GameState.Events )
			{
				if ( ev is PEX.Nordadex.ProtoBuf.NetworkEvent )
				{
					var netEv = ev as PEX.Nordadex.ProtoBuf.NetworkEvent;
					if ( netEv.payload.purpose == PotionExplosionDigital.Protobuf.EventPurpose.INGAME )
					{
						game.MatchState.Add( new Cause( netEv.payload.id, netEv.payload.parameters ) );
					}
				}
			}

			if ( networkLogic.GameState.Events.Count == 0 )
			{
				game.ShouldResume = false;
			}
		}
		else if ( game.ShouldResume && resuming )
		{
			outOfSync = true;
			return;
		}

		if ( gamePhase == GamePhase.WaitingFirstPlayer )
		{
			gamePhase = GamePhase.Initializing;
		}

		if ( gamePhase >= GamePhase.Playing_P0 && outOfSync )
		{
			networkLogic.TrySync( gameStateEvents );
		}
		else if ( playAI )
		{
			if ( aiIdList.Contains( playerLocalID ) )
			{
				// gestita nel backbone di logicbridge
			}
			else if ( rulebook == null || rulebook.Snapshot.ActivePlayer != playerLocalID ) // the causes before the turn are still to apply
			{
				prepareOnTheFlyAITurn( playerLocalID );
			}
			else
			{
				onTheFlyAITurn( playerLocalID );
			}
		}
	}

    /// <summary>
    /// Sends each known clock; the flag is true for every seat except the active one. Server ids
    /// are one above local ids.
    /// </summary>
    public void Network_PlayerClockRefreshAvailable()
    {
        var snap = rulebook.Snapshot;
        foreach( int id in networkLogic.GetPlayersIds)
        {
            GameClock clock = networkLogic.GetPlayerClock( id - 1 );
            if( clock !=null)
            DirectGraphicInput( new PEXDirectGraphicEventPlayerClock( id - 1, clock.remaining, id - 1 != snap.ActivePlayer ) );
        }
    }

    #endregion

	void OnApplicationPause( bool isPaused )
	{
		if ( !isPaused && game.IsOnline && !networkLogic.IsConnected && this.ReconnectionStatusUpdate != null )
		{
			ReconnectionStatusUpdate( ReconnectionState.Reconnecting );
		}
	}

	private void connection_LostConnection()
	{
		if ( AbortGameRequest != null )
		{
			AbortGameRequest( AbortReason.LostConnection );
		}
	}

	private void connection_RestoringConnection()
	{
		if ( this.ReconnectionStatusUpdate != null )
		{
			ReconnectionStatusUpdate( ReconnectionState.Reconnecting );
		}
	}

	/// <summary>
	/// Missed causes that name a seat within range are queued for replay and counted in
	/// missingReplayIndex. As the active client on another seat's turn, an AI turn is then started
	/// at once when nothing is pending, or deferred until the replay ends. outOfSync is cleared at
	/// the end.
	/// </summary>
	private void connection_ConnectionRestored( LSA.Logic.GenericInfrastructure.Cause[] missed )
    {
        if ( this.ReconnectionStatusUpdate != null )
        {
            ReconnectionStatusUpdate( ReconnectionState.Success );
        }

        foreach ( var cause in missed )
        {
            if ( !isValidPlayerCause( cause ) )
            {
                continue;
            }
            missingReplayIndex++; this.inputBuffer.EnqueueElement( cause );
        }

        bool myTurn = rulebook.Snapshot.ActivePlayer == networkLogic.UserLocalId;

        if ( networkLogic.ImActiveClient && !myTurn )
        {
            var currentTurnSeat = networkLogic.PlayersSeats.Find( ( seat ) =>
            {
                return seat.DoWPlayer.id == rulebook.Snapshot.ActivePlayer + 1;
            } );
            if ( currentTurnSeat.DoWPlayer.is_bot || currentTurnSeat.DoWPlayer.hot_swapped )
            {
                if ( missed.Length == 0 )
                {
                    onTheFlyAITurn( rulebook.Snapshot.ActivePlayer );
                }
                else
                {
                    prepareOnTheFlyAITurn( rulebook.Snapshot.ActivePlayer );
                }

            }
            else
            {
				if ( missed.Length == 0 && missingReplayIndex == 0 && !outOfSync )
				{
					onTheFlyAITurn( rulebook.Snapshot.ActivePlayer );
				}
                else
                {
                    checkOnTheFlyAfterReplay = true;
                }
			}
        }

		outOfSync = false;
    }

	private void dispayTimeout()
	{
		if ( AbortGameRequest != null )
		{
			AbortGameRequest( AbortReason.Timeout );
		}
	}

    /// <summary>
    /// Local id to bot code for online bots, filled in Network_RefreshGameStatusEvent; seats
    /// missing from it fall back to code 4.
    /// </summary>
    private Dictionary<int,int> botsMap;

    enum AIRoles
    {
		SINGLEPLAYER_AI,
        LOCAL_REPLACEMENT,//featureGamePlayer
        DISTANT_REPLACEMENT//UserAbandon
    }

	/// <summary>
	/// Assigns the on-the-fly seat without building its AI; playCycle builds it at that seat's next
	/// wait point, so planning uses the state after earlier causes have been applied.
	/// </summary>
	private void prepareOnTheFlyAITurn( int playerLocalID )
	{
		var randomOTFAI = 4;

        if ( botsMap.ContainsKey(playerLocalID) )
        {
            randomOTFAI = botsMap[playerLocalID];
        }

		AIPlayer nextAIPlayer = new AIPlayer {
			aiType = randomOTFAI,
			aiInstance = null, //initialized after stack-effects popping...
			generatesBatch = true,
			aiRole = AIRoles.DISTANT_REPLACEMENT
		};
		onTheFlyTurnInstance.aiPlayer = nextAIPlayer;
		onTheFlyTurnInstance.playerLocalId = playerLocalID;//id of the online user you're playing for
		onTheFlyTurnInstance.initialized = false;
	}

    /// <summary>
    /// Builds the AI at once and fills the buffer with its whole plan from the current snapshot;
    /// the rulebook must already be at this seat's turn.
    /// </summary>
    private void onTheFlyAITurn( int playerLocalID )
    {
        var randomOTFAI = 4;

        if ( botsMap.ContainsKey(playerLocalID) )
        {
            randomOTFAI = botsMap[playerLocalID];
        }

		AIPlayer nextAIPlayer = new AIPlayer {
			aiType = randomOTFAI,
			aiInstance = null, //initialized after stack-effects popping...
			generatesBatch = true,
			aiRole = AIRoles.DISTANT_REPLACEMENT
		};
		onTheFlyTurnInstance.aiPlayer = nextAIPlayer;
		onTheFlyTurnInstance.playerLocalId = playerLocalID;//id of the online user you're playing for
		initAI( onTheFlyTurnInstance.aiPlayer );
		onTheFlyTurnInstance.initialized = true;

		//generiamo le cause, traslate con le maschere ovviamente
		foreach ( var cause in onTheFlyTurnInstance.AI.GetBestPlay( this.rulebook.Snapshot ).actions )
		{
			onTheFlyTurnInstance.causeBuffer.EnqueueElement( cause );
		}
    }

    /// <summary>
    /// Messages with a serial below the history count are ignored as already applied, and
    /// everything is ignored while out of sync. An in-game message during setup marks the client
    /// out of sync. Otherwise the cause goes into the free slot when it names another seat and
    /// nothing is queued, or joins the buffer so arrival order is kept.
    /// </summary>
    public void Network_GameEventReceived( PEX.Nordadex.ProtoBuf.NetworkMessage m )
    {
		if( gameStateEvents != null && m.MessageSerialNumber < gameStateEvents.Count )
		{
			return; // il messaggio è già stato letto
		}

		if ( outOfSync )
		{
			return;
		}

        if ( m.payload.purpose == PotionExplosionDigital.Protobuf.EventPurpose.INGAME &&
            ( gamePhase == GamePhase.WaitingConfiguration || gamePhase == GamePhase.Initializing ) )
        {
			outOfSync = true;
			return;
        }

        if ( m.payload.purpose == PotionExplosionDigital.Protobuf.EventPurpose.INGAME &&
            gamePhase != GamePhase.WaitingConfiguration && gamePhase != GamePhase.Initializing && !outOfSync )
        {
            //caught a ingame event
            PotionExplosionDigital.Protobuf.GeneralPurposeEvent data = m.payload;
            Cause command = new Cause( data.id, data.parameters );

            if ( !isValidPlayerCause( command ) )
            {
                return;
            }

            if ( WaitingPlayerCause == null && command.parameters[0] != networkLogic.UserLocalId && !inputBuffer.HasNext() )
            {
                WaitingPlayerCause = command;
            }
            else
            {
                //we want the queue system active only to handle the userInput on a multiple-input stack
                inputBuffer.EnqueueElement( command );
            }
        }
    }


    /// <summary>
    /// Requires a first parameter naming a seat in 0 to playerNum - 1. Example with three seats: 3
    /// or -1 is rejected.
    /// </summary>
    private bool isValidPlayerCause( Cause cause )
    {
        return cause != null && cause.parameters != null && cause.parameters.Length > 0 &&
               cause.parameters[0] >= 0 && cause.parameters[0] < config.playerNum;
    }

    #region NetworkLogicInterfaceWRAPPER

    public int GetUpdatedPlayerPresence( int playerLocalId )
    {
        if ( game.IsOnline && networkLogic != null )
        {
            return networkLogic.GetPlayerPresenceState( playerLocalId );
        }
        return 0;
    }

    /// <summary>
    /// After notifying the network and detaching, the field is cleared, so later Forfeit, Leave or
    /// Dispose calls do nothing.
    /// </summary>
    public void Forfeit()
    {
        if ( networkLogic != null)
        {
            //notifico ai compagni astanti che ho mollato
            networkLogic.Forfeit();
            Dispose();
            networkLogic = null;
        }
    }

    public void Leave()
    {
        if ( networkLogic != null && game.IsOnline )
        {
            networkLogic.Leave();
            Dispose();
            networkLogic = null;
        }
    }

    #endregion

    /// <summary>
    /// With -1, this user's seat is used online and seat 0 offline. A seat already in aiIdList is
    /// left as it is. The new AI has the LOCAL_REPLACEMENT role, so its turns stay interactable on
    /// screen.
    /// </summary>
    public void ReplacePlayerWithAI( int playerLocalId = -1, int aiDifficulty = 4 )
    {
		if( playerLocalId == -1 )
		{
			playerLocalId = game.IsOnline ? networkLogic.UserLocalId : 0; //singleplayer first player
		}

        if ( aiIdList.Contains( playerLocalId ) )
        {
            return; // we're already an autoplayer!
        }

		aiIdList.Add( playerLocalId );		
		AIPlayer newAIPlayer = new AIPlayer { aiType = aiDifficulty, aiInstance = null, generatesBatch = true, aiRole = AIRoles.LOCAL_REPLACEMENT };
		ais.Add( playerLocalId, newAIPlayer );
		initAI( newAIPlayer );
	}

    /// <summary>
    /// Simulates brewing each table potion (paired with a second potion, the first one or the
    /// second for i = 0) and scores the result. It keeps the candidate with the highest score and
    /// lowest remaining need, breaking ties by potDesiredPotionID. It then adds assignments that
    /// fill the flask to three, and translates all causes through the AI maps.
    /// </summary>
    public Cause[] GenerateAutofill()
    {
        List<Cause> result = new List<Cause>();

		var snap = rulebook.Snapshot;
		var pSnap = snap.ActivePlayerSnapshot;

        PEIncompletePotionSnapshot[] tableContent = pSnap.BrewingTable;
        
        List<Cause> causeAutoFill = new List<Cause>();
        
        int score = 0, fullfillment = int.MaxValue, desiredPotionID = 0;

        PEMatchStateSnapshot guideMatchState = snap;
        for ( int i = 0; i < tableContent.Length; i++ )
        {
            List<Cause> result1 = PotionExplosionDigital.Rules.Utils.PERulesHelper.GenerateBrewCause( snap, tableContent[i].InstanceID, false );

			PotionExplosionDigital.Rules.ActionList autoFillActionChains = new ActionList{actions = new List<Cause>(result1)};

            var responseActions = simulator.SimulateActionList( snap, autoFillActionChains, false );
            int potScore = evaluateSimulationResults( responseActions );

            if ( tableContent.Length > 1 )
            {
                var resultIndependenceState = simulator.LastSimulationResultState;
                var otherPotion = ( i == 0 ) ? tableContent[1] : tableContent[0];
                List<Cause> result2 = PotionExplosionDigital.Rules.Utils.PERulesHelper.GenerateBrewCause( resultIndependenceState, otherPotion.InstanceID, false );
                var responseActions2 = simulator.SimulateActionList( resultIndependenceState, new ActionList{actions = new List<Cause>(result2)}, false );
                potScore += evaluateSimulationResults( responseActions2 );

                result1.AddRange( result2 );

            }
            int potFulfillment = int.MaxValue;
            int potDesiredPotionID = 0;
            var updtGuideState = simulator.LastSimulationResultState;

            // The remaining need is the smallest clamped sum of still-missing ingredients among
            // table potions. Example: remaining [1, 0, 2, -1] sums to 3 and [0, 0, 1, 0] to 1, so
            // 1 is kept. When BrewingTableFulfill is at most 1, the need is 0.
            if( updtGuideState.ActivePlayerSnapshot.BrewingTableFulfill <= 1 )
            {
                potFulfillment = 0;
            }
            else
            {
				foreach( var pot in updtGuideState.ActivePlayerSnapshot.BrewingTable )
				{
					var currentPotFulfillment = ArrayExt.SumValues( PotionExplosionDigital.Rules.Utils.PERulesHelper.GetQuantitiesToBeFilled( pot ).ApplyManipulationFunc( ( v ) => Mathf.Max( 0, v ) ) );
					if( currentPotFulfillment < potFulfillment )
					{
						potFulfillment = currentPotFulfillment;
						potDesiredPotionID = PotionInstance.GetScore( pot.InstanceID );
					}
				}
            }

            // A candidate needs at least one cause, a score no lower and a need no higher than the
            // best so far; exact ties on both go to the higher potDesiredPotionID.
            if ( result1.Count > 0 && potScore >= score && potFulfillment <= fullfillment )
            {
                if ( potScore == score && potFulfillment == fullfillment )
                {
                    if ( potDesiredPotionID > desiredPotionID )
                    {
                        causeAutoFill = result1; score = potScore; fullfillment = potFulfillment;
                        desiredPotionID = potDesiredPotionID;
                        guideMatchState = updtGuideState;
                    }
                }
                else
                {
                    causeAutoFill = result1; score = potScore; fullfillment = potFulfillment;
                    desiredPotionID = potDesiredPotionID;
                    guideMatchState = updtGuideState;
                }
            }
        }

        //FilterForFlask
        //fix in caso di Bis-Ciclo With-3-Load-3-Brew
        pSnap = guideMatchState.ActivePlayerSnapshot;
        // Flask filling uses the state after the chosen brew. One missing slot takes the first
        // unassigned ingredient, and few ingredients are all loaded. Otherwise types are taken in
        // turn: counts [2, 0, 1, 3] with three slots load types 0, 2 and 3.
        if ( pSnap.FlaskSize < 3 && pSnap.UnassignedIngredientsCount > 0 )
        {
            var unassignedIterator = pSnap.UnassignedIngredients;
            int toLoad = 3 - pSnap.FlaskSize;

            if ( toLoad == 1 )
            {
                unassignedIterator.MoveNext();
                causeAutoFill.Add( new Cause( (int)PECause.InteractionId.AssignIngredient, new int[]
                                    { guideMatchState.ActivePlayer, 1, unassignedIterator.Current } ) );
            }
            else if ( pSnap.UnassignedIngredientsCount <= toLoad )
            {
                for ( ; toLoad > 0 && unassignedIterator.MoveNext(); toLoad-- )
                {
                    causeAutoFill.Add( new Cause( (int)PECause.InteractionId.AssignIngredient, new int[]
                                        { guideMatchState.ActivePlayer, 1, unassignedIterator.Current } ) );
                }
            }
            else
            {
                int[] stackCount = new int[4];
                while ( unassignedIterator.MoveNext() )
                {
                    stackCount[unassignedIterator.Current]++;
                }

                int ingIterator = 0;
                while( toLoad > 0 )
                {
                    if ( stackCount[ingIterator] > 0 )
                    {
                        causeAutoFill.Add( new Cause( (int) PECause.InteractionId.AssignIngredient, new int[]
                                        { guideMatchState.ActivePlayer, 1, ingIterator } ) );
                        toLoad--;
                        stackCount[ingIterator]--;
                    }

                    ingIterator = ( ingIterator + 1 ) % stackCount.Length;
                }
            }
        }

		PEXLogicBridgeAIMaps aiMap = new PEXLogicBridgeAIMaps( playersBridgeMaps[snap.ActivePlayer], (PEDigitalRulez) null );
		for( int i = 0; i < causeAutoFill.Count; i++ )
		{
			aiMap.ApplyMaps( causeAutoFill[i] );
		}

        result.AddRange( causeAutoFill );
        return result.ToArray();
    }

	/// <summary>
	/// Adds each RegisterScore amount and the score of each brewed potion instance. Example:
	/// RegisterScore 3 plus a brewed potion scoring 4 gives 7.
	/// </summary>
	private int evaluateSimulationResults( List<Consequence> simResult )
	{
		int result = 0;

		foreach( var consequence in simResult )
		{
			if ( consequence.id == ( int )PECause.GameId.RegisterScore )
			{
				result += consequence.parameters[0];
			}
			else if ( consequence.id == (int) PECause.DecisionId.IngredientBrewed )
			{
				result += PotionInstance.GetScore( (uint)consequence.parameters[consequence.parameters.Length - 1] );
			}
		}

		return result;
	}

	/// <summary>
	/// Autofill is enabled when unassigned ingredients exist and the flask has room. Otherwise,
	/// with anything in storage or the flask, it is enabled only if some table potion has a legal
	/// brew cause; in all other cases the disabling event is sent.
	/// </summary>
	private void generatePEXGraphicEventAutofillStateUpdate( PEMatchStateSnapshot snap = null )
    {
        if ( snap == null )
            snap = rulebook.Snapshot;

        var pSnap = snap.ActivePlayerSnapshot;
        //default value removes ui stuff
        PEXDirectGraphicEventAutofillStateUpdate notSureActivateAutofillMessage = new PEXDirectGraphicEventAutofillStateUpdate(false);
        if( pSnap.UnassignedIngredientsCount > 0 && pSnap.FlaskSize < 3)
        {
            notSureActivateAutofillMessage = new PEXDirectGraphicEventAutofillStateUpdate(true);
        }
        else if ( pSnap.UnassignedIngredientsCount > 0 || pSnap.FlaskSize > 0 )
        {
            //analizziamo se ci sono azioni lecite che possono essere compiute sull'ingrediwnt account
            foreach( var brewingTablePotion in pSnap.BrewingTable )
            {
                List<Cause> result1 = PotionExplosionDigital.Rules.Utils.PERulesHelper.GenerateBrewCause( snap, brewingTablePotion.InstanceID, false );
                if ( result1.Count > 0 )
                {
                    notSureActivateAutofillMessage = new PEXDirectGraphicEventAutofillStateUpdate(true);
                    break;
                }
            }
        }

        graphicInput( notSureActivateAutofillMessage );
    }

    /// <summary>
    /// Online only: marks every seat with this local id as a buddy on the network and locally, then
    /// refreshes details through the direct channel.
    /// </summary>
    public void AddPlayerAsBuddy(int localPlayerId)
    {
        if( game.IsOnline )
        {
            for(int i = 0; i < game.PlayerNum; i++)
            {
                if(game.GamePlayers[i].LocalId == localPlayerId)
                {
					networkLogic.AddBuddy( game.GamePlayers[i].DOW_UID );
                    game.GamePlayers[i].IsBuddy = true;
					updateAllProfilesDetails( true );
                }
            }
        }
    }

    /// <summary>
    /// Builds per-seat match data for the session record. AI status comes from aiIdList, from
    /// online bot seats (using the botsMap code, or 4 when there is none), or marks remote humans
    /// as online. turnPosition counts seats after the active one: with four seats and seat 2
    /// active, seat 0 is 2, seat 3 is 1 and seat 2 is 0.
    /// </summary>
    private PEXAmplitudeMatchSession.GameData generateAmplitudeGameData(PEMatchStateSnapshot snap)
    {
        PEXAmplitudeMatchSession.GameData gameData = new PEXAmplitudeMatchSession.GameData();

        gameData.isWithInvitation = (game.PlayRealAdditionalConfigs.invitedBuddys != null) && (game.PlayRealAdditionalConfigs.invitedBuddys.Length > 0);

        PEPlayerSnapshot[] players = snap.Players;
        gameData.players = new PEXAmplitudeMatchSession.Player[players.Length];
        int localPlayerId = snap.ActivePlayer;

        for(int i = 0; i < players.Length; i++)
        {
            gameData.players[i] = new PEXAmplitudeMatchSession.Player();
            gameData.players[i].isAI = aiIdList.Contains(i);
            if(gameData.players[i].isAI)
            {
                gameData.players[i].aiType = ais[i].aiType;
            }
            else if(RentaBex.PlayReal.Plugin.Manager.PlayRealManager.Instance.Persistence.GameType == RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.multiplayerOnline &&
                  networkLogic.PlayersSeats.Find( ( seat )=>{
                      return seat.DoWPlayer.id == i + 1;
                  }).DoWPlayer.is_bot  )
            {
				gameData.players[ i ].isAI = true;
                if ( botsMap != null && botsMap.ContainsKey( i ) )
				{
					gameData.players[i].aiType = botsMap[ i ];
				}
				else{
					//assuming on-the-fly multiplayer ai behavior for guests!
					gameData.players[ i ].aiType = 4;
				}
            }
            else if( game.IsOnline && i != networkLogic.UserLocalId )
            {
                gameData.players[i].isOnline = true;
            }
            gameData.players[i].localId = i;
            gameData.players[i].turnPosition = ( players.Length + ( i - localPlayerId ) ) % players.Length;
            gameData.players[i].table = Array.ConvertAll<PEIncompletePotionSnapshot, string>(
                snap.Players[i].BrewingTable, (p) => DataManager.GraphicResources.PotionTypeEnglishName( PotionInstance.GetType( p.InstanceID )));
            // Table names are sorted so the same table always gives the same list.
            Array.Sort<string>( gameData.players[ i ].table, (s1, s2) => { return s1.CompareTo(s2);} );
        }

        return gameData;
    }

    private void registerAmplitudeMatchStart(PEMatchStateSnapshot startSituationSnap)
    {
        var gameData = generateAmplitudeGameData(startSituationSnap);

        PEXAmplitudeMatchSession.Start(game, gameData);
    }

    private void registerAmplitudeMatchEnd(PEMatchStateSnapshot endSituationSnap, PEXAmplitude.Parameters.Match.END_REASON endReason = PEXAmplitude.Parameters.Match.END_REASON.game_over)
    {
        var gameData = generateAmplitudeGameData(endSituationSnap);

        PEXAmplitudeMatchSession.End(game, gameData, endSituationSnap, endReason);
    }

    /// <summary>
    /// Sends a freshly built game-over result to the network; it does nothing offline.
    /// </summary>
    public void DEV_NetworkGameOver()
    {
        if ( game.IsOnline)
        {
            networkLogic.GameOver( generatePEXGraphicEventsForGameOver( rulebook.Snapshot ) );
        }
    }

    public FlaskSlotSnapshot[] Debug_printLogicFlask()
    {
        var snap = rulebook.Snapshot;
        return generateFlaskSnapshot( snap.ActivePlayer, snap );
    }

    public void Debug_printNetworkGameState()
    {
        int countIt = 0;
		foreach ( var eev in networkLogic.GameState.Events )
		{
            countIt++;
			if ( eev is PEX.Nordadex.ProtoBuf.NetworkEvent )
			{
				var m = eev as PEX.Nordadex.ProtoBuf.NetworkEvent;
				if ( m.payload.purpose != PotionExplosionDigital.Protobuf.EventPurpose.INGAME )
				{
					continue;
				}
			}
		}

    }

    /// <summary>
    /// Saves the bridge's history under a new id and, online, also saves the network layer's event
    /// list under a second id built from the same base.
    /// </summary>
    public void Debug_SaveGameState()
    {
        string timeId = DataManager.GenerateOfflineMatchId( config );
        game.OfflineMatchId = "DSGS_"+ timeId + "_logicBridgeGS";
        DataManager.SaveMatch(game, rulebook.Snapshot, gameStateEvents, config);


        if ( PlayRealManager.Instance.Persistence.GameType == RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.multiplayerOnline )
        {
            game.OfflineMatchId = "DSGS_"+ timeId + "_networkBridgeGS";
            DataManager.SaveMatch( game, rulebook.Snapshot, networkLogic.GameStateAsGameEventList(), config );
        }
    }
}
