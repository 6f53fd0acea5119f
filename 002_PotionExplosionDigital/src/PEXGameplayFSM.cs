/*
 * Runs the gameplay scene: it prepares the match and the dispenser graphics, wires a logic bridge,
 * a cause maker and the interaction handlers together, and then turns the bridge's graphic events
 * into animations and button states. Events from the bridge arrive through inputQueue into
 * graphicInputReceived, which revokes the queue's clearance for each event. Each handler gives
 * clearance back through inputQueueGiveClearance when the next event may start, either before or
 * after its animation. Player choices flow the other way: the cause maker emits causes, which are
 * buffered in outputBuffer and passed to the bridge's waiting slot one at a time. Preload must
 * finish before LoadAndStart, because the bridge is built from preloadResult.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using PEX.Extentions;

using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using FluffyUnderware.Curvy;
using PEXGameEvents = LSA.Logic.GenericInfrastructure;
using PERulez = PotionExplosionDigital.Rules;


/// <summary>
/// Scene component that owns the match lifetime. It holds the per-player graphic state and the
/// queues between logic and graphic, and it returns to the menu on exit, abort or network error.
/// </summary>
[AddComponentMenu("PEX/Core/GameplayFSM")]
public class PEXGameplayFSM : MonoBehaviour {

    [System.Serializable]
    public class UI {

        /// <summary>
        /// Developer-only references. deactivatedIfNoNordadex is switched off when LoadAndStart
        /// finds no PlayRealManager in the scene, and waitForWait is toggled on and off by
        /// applyGraphicInput.
        /// </summary>
        [System.Serializable]
        public class DEV {
            public Button dev_clearanceButton;
            public GameObject playRealSingletonRef;
            public GameObject[] deactivatedIfNoNordadex;
            public GameObject waitForWait;
            public Animator devControlsAnima;
        }

        public DEV dev;

        [Header("AdditionalGraphic")]
        public GameTurnOrderGraphic turnOrderGraphic;

        [Header("Animators")]
        public Animator playButtonAnimator;

        [Header("Popups")]
        public RectTransform abortPopupRoot;
        /// <summary>
        /// Created at runtime by the AbortGameRequest handler. Any existing popup is destroyed
        /// before a new one is made, so at most one is tracked here.
        /// </summary>
        [HideInInspector] public GenericPopup abortPopup;
        /// <summary>
        /// Set by showReconnectingPopup. While it is non-null, showReconnectingPopup creates
        /// nothing, so repeated reconnecting updates don't stack popups.
        /// </summary>
        [HideInInspector] public RectTransform reconnectionPopupRoot;

        [Header("Tutorial")]
        public TutorialManager tutorial;

        [Header("Loading exit screen")]
        public GameObject backToMenuLoadingScreen;
    }

    /// <summary>
    /// Result of Preload that is handed to the PEXLogicBridge constructor. isPreloaded is true only
    /// when preloadSavedGame restored a saved match, and only then are the events, rulebook, maps
    /// and first player filled. tutorial is set only for tutorial games.
    /// </summary>
    public struct PreloadedGame {
        public GameInstance                         instance;
        public bool                                 isPreloaded;
        //Partial data
        public List<PEXGameEvents.GameEvent>        gameStateEvents;
        public PERulez.PEDigitalRulez               rulebook;
        public PEXGameEvents.Consequence            lastConsequence;
        public PEXLogicBridgePlayerMaps             [] pMaps;
        public int                                  firstPlayer;
        public TutorialManager                      tutorial;
    }

    /// <summary>
    /// Compared with the value raised by ExitGameInteractionOccurred. Leave and gameover both leave
    /// the match, and any other value is treated as a forfeit.
    /// </summary>
    const int exitCondition_leave = 0;
    const int exitCondition_forfeit = 1;
    const int exitCondition_gameover = 2;

    private PEXFSMState         currentState;
    /// <summary>
    /// The setter calls updateCurrentState only when the value differs. That method may still leave
    /// currentState unchanged, but it always forwards the requested state to the graphic.
    /// </summary>
    public PEXFSMState          ActualState {
        get { return currentState; }
        set { if (currentState != value) { updateCurrentState(value); } }
    }

    public UI ui;

    public DEVGameplayeConfiguration DEVConfiguration;

    public PEXGameplayGraphic                   graphic;
    public PEXGameplayInteractions              interactions;

    private GameInstance                        game;
    private PEXLogicBridge                      logicBridge;
    /// <summary>
    /// Graphic events produced by the logic bridge, delivered to graphicInputReceived and gated by
    /// clearance.
    /// </summary>
    private ElementQueue<PEXGraphicEvent>       inputQueue;
    private PEXCauseMaker                       causeMaker;
    /// <summary>
    /// Causes from the cause maker that wait for the bridge's waiting slot. Its size is mirrored
    /// into interSemaphore.FutureAnimationsCount.
    /// </summary>
    private ElementQueue<PEXGameEvents.Cause>   outputBuffer;
    /// <summary>
    /// Keyed by player index from 0 to PlayerNum-1. It is filled in LoadAndStart and read through
    /// HeadOrPlayer in many event cases.
    /// </summary>
    private Dictionary<int, GraphicLogicState>  playersGraphicState;

    /// <summary>
    /// Set from the first-player flag of an id 10 event. The next id 20 event consumes it to enable
    /// interactions, but only when no tutorial is running.
    /// </summary>
    private bool shouldActivateInteractionOnNextWait;
    private InteractionSemaphore interSemaphore;

    private PreloadedGame preloadResult;

    /// <summary>
    /// Built by casting the cause maker's int build state. Only 3 and 4 have their own branch in
    /// updateGraphic, and every other value, named or not, takes the default branch.
    /// </summary>
    private enum UpdateGraphicEvents {
        Dirty = 0,
        ResolvingPotion = 3,
        ResolvingPotionWithPick = 4
    }

    /// <summary>
    /// Makes DismissTurnOrder act once: the depot is shown on the first call only.
    /// </summary>
    private bool turnOrderDismissed = false;

    //------------------------------

    private void Start() {
        // The lambda reads logicBridge when it runs, not when it is subscribed. logicBridge is
        // created later in LoadAndStart, so the graphic must not raise this request before that.
        graphic.AddAsBuddyRequest += (playerLocalId) => { logicBridge.AddPlayerAsBuddy(playerLocalId); };
    }

    /// <summary>
    /// Fills the turn-order graphic with the players rotated so the starting player comes first.
    /// startingPlayer is used unless it is -1, in which case the rules helper picks one. Example:
    /// with 4 players and first player 2, the order is players 2, 3, 0 and 1 (the index is (2+i) %
    /// 4).
    /// </summary>
    public static void LoadPlayerTurn( GameTurnOrderGraphic toGraphic ) {
        var game = LobbyPersistence.GameInstance;

        int firstPlayerId = -1;
        if ( game.Configuration.startingPlayer != -1 ) {
            firstPlayerId = game.Configuration.startingPlayer;
        }else {
            firstPlayerId = PERulez.Utils.PERulesHelper.GetFirstPlayer( game.Configuration );
        }

        PlayerInfoGraphic [] playerInfo = new PlayerInfoGraphic[ game.PlayerNum ];
        for ( int i = 0; i < playerInfo.Length; ++i ) {
            PEXPlayer player = game.GamePlayers[ (firstPlayerId + i) % game.PlayerNum ];
            playerInfo[ i ] = new PlayerInfoGraphic {
                name = player.Name,
                localId = player.LocalId,
                type = player.Type,
                avatar = player.CoatOfArms,
                isBuddy = player.IsBuddy
            };
        }

        toGraphic.LoadPlayerOrder( playerInfo );
    }

    /// <summary>
    /// Runs Preload and then LoadAndStart in sequence, the order LoadAndStart relies on.
    /// </summary>
    public IEnumerator Editor_PreLoad_Load_Start() {

        yield return StartCoroutine( Preload() );
        yield return StartCoroutine( LoadAndStart() );
    }

    /// <summary>
    /// Registers the network-error handler, resolves the game instance, preloads the dispenser
    /// graphic for offline games and sets up or removes the tutorial. It stores the outcome in
    /// preloadResult for LoadAndStart.
    /// </summary>
    public IEnumerator Preload() {

        // Online games get an error handler that also records the next screen and leaves to the
        // menu. Other games only clear and prepare for reload, and they pass true instead of
        // false.
        if (PlayRealManager.Instance != null && PlayRealManager.Instance.Persistence.GameType == RentaBex.PlayReal.Plugin.Domain.GameConfiguration.GameType.Online) {
            OnlineExceptionWatchman.SetCurrentScreen(PEXAmplitude.Screens.GAMEPLAY,
                (popupInstance) => {
                    PlayRealManagerStaticExt.ClearAndPrepareForReload();
                    PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.MAIN_MENU, PEXAmplitude.ScreenEntry.BACK_NETWORK_ERROR);
                    StartCoroutine( goToMenu() );
                }, false
            );
        } else {
            OnlineExceptionWatchman.SetCurrentScreen(PEXAmplitude.Screens.GAMEPLAY,
                (popupInstance) => {
                    PlayRealManagerStaticExt.ClearAndPrepareForReload();
                }, true
            );
        }

        // The lobby's instance wins, and the DEV configuration generates one only when the lobby
        // has none.
        game = LobbyPersistence.GameInstance;

        if ( DEVConfiguration != null && game == null ) {
            game = DEVConfiguration.GenerateGameInstance();
        }

        // The configuration is read, given the potion list from DataManager and assigned back, so
        // the stored instance carries the updated list.
        var config = game.Configuration;
        config.matchPotionList = DataManager.PotionDB();
        game.Configuration = config;

        LoadPlayerTurn(ui.turnOrderGraphic);

        // Default result for online or waiting-configuration games: nothing is preloaded and the
        // bridge gets only the instance.
        preloadResult = new PreloadedGame{ isPreloaded = false, instance = game};

        // Offline games that aren't waiting for configuration hide the clocks and build the
        // dispenser graphic from one of three sources: the saved snapshot when the game can be
        // continued, the tutorial's custom grid, or the rules' initial dispenser.
        if ( !game.IsOnline && !game.WaitingConfiguration ) {
            graphic.HideClocks( null );
            if ( game.CanBeContinue ) {
                preloadResult = preloadSavedGame( game );
                var dispenserSnap = new PEXGraphicEventDispenserSnapshot( preloadResult.rulebook.Snapshot.DispenserSnapshot.Tracks );
                yield return StartCoroutine( graphic.PreloadDispenser( dispenserSnap.Tracks ) );
            }else if( game.IsTutorial ) {
                var dispenserSnap = new PEXGraphicEventDispenserSnapshot( game.CustomStartingGrid.Tracks );
                yield return StartCoroutine( graphic.PreloadDispenser( dispenserSnap.Tracks ) );

                preloadResult = new PreloadedGame { isPreloaded = false, instance = game, tutorial = ui.tutorial };
            }else {
                var dispenserSnap = new PEXGraphicEventDispenserSnapshot( PERulez.Utils.PERulesHelper.GetInitialDispenser( config ) );
                yield return StartCoroutine( graphic.PreloadDispenser( dispenserSnap.Tracks ) );

                preloadResult = new PreloadedGame { isPreloaded = false, instance = game };
            }
        }

        // From here on, ui.tutorial being non-null is what marks a tutorial game. Elsewhere every
        // tutorial hook is guarded by that null check, so for other games the object is destroyed
        // and the field cleared.
        if ( ui.tutorial != null ) {

            if ( game.IsTutorial ) {
                ui.tutorial.Initialize();
            } else {
                Destroy( ui.tutorial.gameObject );
                ui.tutorial = null;
            }

        }

        // Waits one frame before triggering the play button animation.
        yield return null;

        ui.playButtonAnimator.SetTrigger( "inOut_bottom" );
    }

    /// <summary>
    /// Rebuilds a saved match with PEXGameLoader: a fresh rulebook loaded from the stored state,
    /// per-player maps, the first player and the last wait or activation consequence. It reads
    /// MatchState and Configuration from the game field, which Preload has set to the same instance
    /// it passes as g.
    /// </summary>
    private PreloadedGame preloadSavedGame( GameInstance g ) {
        var toRet = new PreloadedGame {
            isPreloaded = true,
            instance = g,
        };

        toRet.gameStateEvents = new List<PEXGameEvents.GameEvent>( game.MatchState );

        PEXGameLoader gameLoader = new PEXGameLoader();
        toRet.rulebook = new PERulez.PEDigitalRulez( game.Configuration );

        // The array holds the single consequence returned by LoadGame, so the backward search
        // below checks just that one.
        PEXGameEvents.Consequence[] matchEvents = new PEXGameEvents.Consequence[] { gameLoader.LoadGame( game, toRet.rulebook ) };

        toRet.pMaps = new PEXLogicBridgePlayerMaps[ game.PlayerNum ];
        for ( int playerI = 0; playerI < toRet.pMaps.Length; ++playerI ) {
            toRet.pMaps[ playerI ] = new PEXLogicBridgePlayerMaps( gameLoader.LoadedMaps[ playerI ] );
        }

        toRet.firstPlayer = gameLoader.FirstPlayer;

        // Keeps the last consequence whose id is 20 or 44. When none matches, lastConsequence
        // stays at its default value.
        for ( int i = matchEvents.Length - 1; i >= 0; --i ) {
            if ( matchEvents[ i ].id == 20 || matchEvents[ i ].id == 44 ) {
                toRet.lastConsequence = matchEvents[ i ];
                break;
            }
        }

        return toRet;
    }

    /// <summary>
    /// Hands one cause to the bridge's waiting slot and releases the input queue. The tutorial is
    /// told before and after. A cause with id 27 and second parameter 5 makes the brewing table
    /// interactable again. FutureAnimationsCount is set to the causes still buffered. Clearance is
    /// given directly, without the AppliedPEXGE notification that inputQueueGiveClearance adds.
    /// </summary>
    private void queueAvailableCause( PEXGameEvents.Cause c ) {
        if( ui.tutorial != null ) {
            ui.tutorial.PlayerInteractionWillOccur( c );
        }

        logicBridge.QueuedWaitingPlayerCause = c;
        
        if( c.id == 27 && c.parameters[1] == 5 ) {
            interactions.brewingTableInteractions.IsInteractable = true;
        }

        if ( ui.tutorial != null ) {
            ui.tutorial.PlayerInteractionOccurred( c, outputBuffer.QueueSize );
        }

        interSemaphore.FutureAnimationsCount = outputBuffer.QueueSize;
        inputQueue.GiveClearance();
    }

    /// <summary>
    /// Builds the runtime pipeline: queues, cause maker, exit, abort and reconnection handlers,
    /// per-player graphic states and the logic bridge. After a short delay it starts the game.
    /// </summary>
    public IEnumerator LoadAndStart() {
        interSemaphore = new InteractionSemaphore();

        // With WaitingStart as the target, neither transition in updateCurrentState applies, so
        // this sets only graphic.CurrentState and leaves currentState as it was.
        updateCurrentState( PEXFSMState.WaitingStart );

        PlayRealManager singleton = FindObjectOfType(typeof( PlayRealManager ) ) as PlayRealManager;

        // Without a PlayRealManager in the scene, the reference prefab is instantiated and the
        // objects listed for that case are disabled.
        if ( singleton == null ) {
            GameObject prm = GameObject.Instantiate( ui.dev.playRealSingletonRef );
            foreach ( GameObject deactivatableObj in ui.dev.deactivatedIfNoNordadex ) {
                deactivatableObj.SetActive( false );
            }
        }

        TryStartBackgroundMusic();

        // Every event the bridge enqueues is passed to graphicInputReceived, subject to the
        // queue's clearance.
        inputQueue = new ElementQueue<PEXGraphicEvent>( graphicInputReceived, true );
        outputBuffer = new ElementQueue<PEXGameEvents.Cause>();
        causeMaker = new PEXCauseMaker( interactions );
        causeMaker.CauseAvailable += queueAvailableCause;
        // Causes with an id above 1000 are handled here and are never sent to the bridge. Only
        // 1001 does something, resolving sands of time with its first parameter, and the rest are
        // dropped. All other causes are buffered. If the bridge's slot is free, the first one is
        // sent at once; otherwise the buffer waits for the next id 20 event to send it.
        causeMaker.CauseBatchAvailable += ( PEXGameEvents.Cause[] batch ) => {
            foreach ( PEXGameEvents.Cause c in batch ) {
                if ( c.id > 1000 ) {
                    if ( c.id == 1001 ) {
                        graphic.ResolveSandsOfTime( c.parameters[ 0 ] );
                    }
                } else {
                    outputBuffer.EnqueueElement( c );
                }
            }

            interSemaphore.FutureAnimationsCount = outputBuffer.QueueSize;

            if ( outputBuffer.HasNext() && logicBridge.IsWaitingSlotFree ) {
                queueAvailableCause( outputBuffer.Next() );
            }
        };

        // Casts the build state to UpdateGraphicEvents so buttons and dispenser highlights follow
        // the cause maker's current build.
        causeMaker.CurrentBuildStateChanged += ( int newBuildState ) => {
            updateGraphic( (UpdateGraphicEvents) newBuildState );
        };

        interactions.LinkInteractionsToGraphic( graphic, interSemaphore );
        // Both leave and game over tell the bridge to leave, and any other exit condition
        // forfeits. Each path records the matching menu entry before returning to the menu.
        interactions.ExitGameInteractionOccurred += ( exitCondition ) => {
            if ( exitCondition == exitCondition_leave || exitCondition == exitCondition_gameover ) {
                PEXAmplitudeSession.RegisterNextScreen( PEXAmplitude.Screens.MAIN_MENU, exitCondition == exitCondition_leave ? PEXAmplitude.ScreenEntry.BACK_GAMEPLAY_LEAVE : PEXAmplitude.ScreenEntry.BACK_GAMEPLAY_GAMEOVER );
                logicBridge.Leave();
                StartCoroutine( goToMenu() );
            } else {
                PEXAmplitudeSession.RegisterNextScreen( PEXAmplitude.Screens.MAIN_MENU, PEXAmplitude.ScreenEntry.BACK_GAMEPLAY_FORFAIT );
                logicBridge.Forfeit();
                StartCoroutine( goToMenu() );
            }
        };

        // One GraphicLogicState per player index, each built with the arguments 2 and 6.
        playersGraphicState = new Dictionary<int, GraphicLogicState>( game.GamePlayers.Length );
        for ( int i = 0; i < game.GamePlayers.Length; ++i ) {
            playersGraphicState.Add( i, new GraphicLogicState( 2, 6 ) );
        }

        // The bridge receives the preload result and the queue's enqueue method, so its animatable
        // events pass through inputQueue. Direct events reach directGraphicInputReceived without
        // waiting for clearance.
        logicBridge = new PEXLogicBridge( preloadResult, inputQueue.EnqueueElement );
        logicBridge.DirectGraphicInput += directGraphicInputReceived;

        graphic.GetUpdatedPlayerPresence = logicBridge.GetUpdatedPlayerPresence;

        // Hides any reconnection popup and replaces any existing abort popup with a warning chosen
        // by reason. Reasons other than NoMorePlayers and Timeout also clear and prepare for
        // reload. Pressing any popup button returns to the menu.
        logicBridge.AbortGameRequest += ( PEXLogicBridge.AbortReason reason ) => {
            hideReconnectionPopup();
            if( ui.abortPopup != null ) {
                Destroy( ui.abortPopup.gameObject );
                ui.abortPopup = null;
            }
            if ( reason == PEXLogicBridge.AbortReason.NoMorePlayers ) {
                ui.abortPopup = DataManager.GraphicResources.InstantiateWarningPopup( ui.abortPopupRoot, LocalizationManager.LocalizedString( "ABORT_NO_PLAYER_GAME_TITLE" ), LocalizationManager.LocalizedString( "ABORT_NO_PLAYER_GAME_MESSAGE" ), false );
            }else if ( reason == PEXLogicBridge.AbortReason.Timeout ) {
                ui.abortPopup = DataManager.GraphicResources.InstantiateWarningPopup( ui.abortPopupRoot, LocalizationManager.LocalizedString( "ABORT_TIMEOVER_GAME_TITLE" ), LocalizationManager.LocalizedString( "ABORT_TIMEOVER_GAME_MESSAGE" ), false );
            }else {
                PlayRealManagerStaticExt.ClearAndPrepareForReload();
                ui.abortPopup = DataManager.GraphicResources.InstantiateWarningPopup( ui.abortPopupRoot, LocalizationManager.LocalizedString( "POPUP_ERROR_TITLE" ), LocalizationManager.LocalizedString( "POPUP_ERROR_OFFLINE_CONTENT" ), false );
            }
            ui.abortPopup.ButtonPressed += (int bIndex) => {
                PEXAmplitudeSession.RegisterNextScreen( PEXAmplitude.Screens.MAIN_MENU, PEXAmplitude.ScreenEntry.BACK_GAMEPLAY_ABORT );
                StartCoroutine( goToMenu() );
            };
        };

        // Only the Reconnecting state shows the popup, and every other state hides it.
        logicBridge.ReconnectionStatusUpdate += ( PEXLogicBridge.ReconnectionState reconnState ) => {
            if ( reconnState == PEXLogicBridge.ReconnectionState.Reconnecting ) {
                showReconnectingPopup();
            } else {
                hideReconnectionPopup();
            }
        };

        // Waits one frame and then one second before starting play.
        yield return null;
        yield return new WaitForSeconds(1.0f);

        StartGame();
    }

    public void DismissTurnOrder() {
        if ( !turnOrderDismissed ) {
            graphic.depot.ShowDepot();
            turnOrderDismissed = true;
        }
    }

    /// <summary>
    /// Creates the reconnecting popup only when none is tracked. It is loaded from Resources, its
    /// first button is hidden, and it is parented under abortPopupRoot with zero offsets so it
    /// fills that root.
    /// </summary>
    private void showReconnectingPopup() {
        if ( ui.reconnectionPopupRoot == null ) {
            var prefab = Resources.Load<RectTransform>( "LobbyPrefabs/Popup_reconnecting" );

            var rt = Instantiate<RectTransform>( prefab );
            var abortPopup = rt.GetComponentInChildren<GenericPopup>();
            abortPopup.Message = LocalizationManager.LocalizedString( "RECONNECTION_MESSAGE" );
            abortPopup.popupButtons[ 0 ].gameObject.SetActive( false );

            rt.SetParent( ui.abortPopupRoot );
            rt.localScale = Vector3.one;
            rt.localPosition = Vector3.zero;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            ui.reconnectionPopupRoot = rt;
        }
    }

    /// <summary>
    /// Disposes the popup component and destroys the root object. It does nothing when no popup is
    /// tracked.
    /// </summary>
    private void hideReconnectionPopup() {
        if ( ui.reconnectionPopupRoot != null ) {
            var popup = ui.reconnectionPopupRoot.GetComponentInChildren<GenericPopup>();
            popup.Dispose();
            Destroy( ui.reconnectionPopupRoot.gameObject );
        }
    }

    /// <summary>
    /// Only two transitions change currentState: WaitingStart to InProgressInteractable, and any
    /// state to GameOver. Every call still sets graphic.CurrentState. Example: from WaitingStart, a
    /// request for InProgressSpectator updates only the graphic.
    /// </summary>
    private void updateCurrentState( PEXFSMState next ) {
        if ( currentState == PEXFSMState.WaitingStart && next == PEXFSMState.InProgressInteractable ) {
            currentState = next;
        }else if ( next == PEXFSMState.GameOver ) {
            currentState = next;
        }
        graphic.CurrentState = next;
    }

    /// <summary>
    /// The cause maker's helper is taken from the bridge before Play starts, so causes built during
    /// play use it.
    /// </summary>
    private void StartGame() {
        causeMaker.Helper = logicBridge.CauseMakerHelper;
        StartCoroutine( logicBridge.Play() );
    }

    #region Graphic
    /// <summary>
    /// Handles the graphic input but not animating it, but just the game state
    /// Those events are playable even during animations
    /// </summary>
    /// <param name="gEvent">The graphic event to play with the graphic gameState</param>
    private void directGraphicInputReceived( PEXGraphicEvent gEvent ) {
        // Applies a state-only event at once by its id from 101 to 108, casting it to the matching
        // event type. Ids outside that set are ignored.
        switch ( gEvent.id ) {
            case 101: {
                    PEXDirectGraphicEventPlayerClock g_event = gEvent as PEXDirectGraphicEventPlayerClock;
                    graphic.UpdateClockLabel( g_event.HeadOrPlayer, g_event.ClockMilliseconds, g_event.Pause );
                }
            break;
            case 102: {
                    PEXDirectGraphicEventPlayersInfos g_event = gEvent as PEXDirectGraphicEventPlayersInfos;
                    graphic.LoadPlayerProfilesInfos( g_event.PlayersInfosGraphic, g_event.FirstPlayer );
                }
            break;
            case 104: {
                    PEXDirectGraphicEventPlayersProfileSnapshot g_event = gEvent as PEXDirectGraphicEventPlayersProfileSnapshot;
                    graphic.UpdatePlayerProfiles( g_event.Snapshots );
                }
            break;
            case 105: {
                    PEXDirectGraphicEventPlayersPresenceStatusSnapshot g_event = gEvent as PEXDirectGraphicEventPlayersPresenceStatusSnapshot;
                    graphic.UpdatePlayersPresence( g_event.Snapshots );
                }
            break;
            case 103: {
                    PEXDirectGraphicEventProfilesDetails g_event = gEvent as PEXDirectGraphicEventProfilesDetails;
                    graphic.UpdatePlayerProfilesDetails( g_event.ProfilesDetails );
                }
            break;
            case 106: {
                    PEXDirectGraphicEventTokenAssignementSnaphot tasg_event = gEvent as PEXDirectGraphicEventTokenAssignementSnaphot;
                    graphic.UpdateRemainingTokensGraphic( tasg_event.RemainingTokens, tasg_event.RemainingTokensValue );
                    // Only the depot of the player at DisplayedPlayerIndex is redrawn, while
                    // profile tokens are updated for all players.
                    graphic.UpdateDisplayedPlayerDepotTokensGraphics( tasg_event.DepotTokens[ tasg_event.DisplayedPlayerIndex ] );
                    graphic.UpdateProfilesTokensGraphics( tasg_event.DepotTokens );
                }
            break;
            case 107: {
                    PEXDirectGraphicEventRecipesLibrarySnapshot rl_event = gEvent as PEXDirectGraphicEventRecipesLibrarySnapshot;
                    graphic.LoadRecipesLibrary( rl_event.AvailableRecipes );
                }
            break;
            case 108: {
                    // Autofill is allowed only when the bridge reports it available and no cause
                    // is buffered.
                    causeMaker.CanPerformAutofill = ( gEvent as PEXDirectGraphicEventAutofillStateUpdate ).Available && !outputBuffer.HasNext();
                }
            break;
        }
    }

    /// <summary>
    /// Handle all input that are animatable for the game grpahic
    /// These events animation order respect is guaranteed but there is never a consistency control for direct events
    /// </summary>
    /// <param name="gEvent">The graphic event to animate and change the state</param>
    private void graphicInputReceived( PEXGraphicEvent gEvent ) {
        // Revokes clearance first so the next queued event waits until this event's handler gives
        // it back. The tutorial evaluates the event before it is applied.
        inputQueue.RevokeClearance();

        if ( ui.tutorial != null ) {
            ui.tutorial.EvaluatePEXGE( gEvent );
        }

        StartCoroutine( applyGraphicInput( gEvent ) );
    }

    /// <summary>
    /// True when there is no tutorial or the tutorial doesn't ask to wait for this event to finish.
    /// A true result lets a handler release the queue before its animation.
    /// </summary>
    private bool checkTutorialClearance_Before( PEXGraphicEvent pexge ) {
        return ( ui.tutorial == null ) || ( ui.tutorial != null && !ui.tutorial.ShouldWaitPEXGECompletion(pexge) );
    }

    /// <summary>
    /// True only when a tutorial exists and it reports the event completed. Handlers then give
    /// clearance after the animation.
    /// </summary>
    private bool requestTutorialClearanceOnPEXGECompleted( PEXGraphicEvent pexge ) {
        return ui.tutorial != null && ui.tutorial.PEXGECompleted( pexge );
    }

    /// <summary>
    /// Animates one logic event by its id and decides when the queue may move on. Some handlers
    /// give clearance before their animation so later events overlap with it, others give it after.
    /// A few give none and wait for queueAvailableCause to release the queue once a player cause is
    /// sent.
    /// </summary>
    private IEnumerator applyGraphicInput( PEXGraphicEvent gEvent ) {
        interSemaphore.FutureAnimationsCount = outputBuffer.QueueSize;

        // Ids above 100 are state-only events. They are applied directly and released at once,
        // without the tutorial's AppliedPEXGE notification.
        if ( gEvent.id > 100 ) {
            directGraphicInputReceived( gEvent );
            inputQueue.GiveClearance();
            yield break;
        }

        // The waiting indicator is shown for every id except 20, 1, 44 and 22, which set it
        // themselves where needed.
        ui.dev.waitForWait.SetActive( gEvent.id != 20 && gEvent.id != 1 && gEvent.id != 44 && gEvent.id != 22 );

        switch ( gEvent.id ) {
            // Records the feedback text. Offline games first try to restore the corrupted game and
            // delete it if the restore fails. The application then quits and no clearance is
            // given.
            case 1: {
                    BridgeDEVOutput.GenericLogOutput = ( gEvent as PEXGraphicEventGenericFeedback ).TextualFeedback;
                    if ( !game.IsOnline && !logicBridge.RestoreCorruptedGame() ) {
                        logicBridge.DeleteCorruptedGame();
                    }
                    Application.Quit();
                }
                break;
            case 10: {
                    // The second parameter is read as the first player's interactable flag. The
                    // state changes only while still in WaitingStart. The avatar switch is started
                    // without waiting, and clearance is given at once.
                    bool firstPlayerInteractable = System.Convert.ToBoolean( gEvent.parameters[ 1 ] );
                    if ( currentState == PEXFSMState.WaitingStart ) {
                        updateCurrentState( firstPlayerInteractable ? PEXFSMState.InProgressInteractable : PEXFSMState.InProgressSpectator );
                    }
                    graphic.CurrentGLState = playersGraphicState[ gEvent.HeadOrPlayer ];
                    graphic.PlayerChanged( firstPlayerInteractable );
                    StartCoroutine( graphic.SwitchPlayerAvatar( gEvent.HeadOrPlayer ) );
                    shouldActivateInteractionOnNextWait = firstPlayerInteractable;
                    inputQueueGiveClearance( gEvent );
                }
                break;
            case 20: {

                    // The flag from an id 10 event enables interactions only without a tutorial.
                    // With a tutorial, the flag is cleared and interactions are left as they are.
                    if ( shouldActivateInteractionOnNextWait && ui.tutorial == null ) {
                        shouldActivateInteractionOnNextWait = false;
                        interactions.InteractionEnabled = true;
                    } else if ( ui.tutorial != null ) {
                        shouldActivateInteractionOnNextWait = false;
                    }

                    // An active potion is closed when the event carries a second parameter other
                    // than 27.
                    if ( graphic.IsAnyPotionActive && gEvent.parameters.Length > 1 && gEvent.parameters[ 1 ] != 27 ) {
                        graphic.PotionResolved();
                        interactions.DisablePotionInteractions();
                    }

                    #region Buttons state
                    // Cause ids 21, 30 and 22 are searched in parameters.Tail(), the same list
                    // later given to the cause maker as its possible causes.
                    bool canRegularPick = ( gEvent.parameters.Length > 0 && System.Array.FindIndex( gEvent.parameters.Tail(), (int cid) => { return cid == 21; } ) != -1 );
                    bool canEndTurn = ( gEvent.parameters.Length > 0 && System.Array.FindIndex( gEvent.parameters.Tail(), (int cid) => { return cid == 30; } ) != -1 );
                    bool canProfessor = gEvent.parameters.Length > 0 && System.Array.FindIndex( gEvent.parameters.Tail(), ( int cid ) => { return cid == 22; } ) != -1;

                    // End turn is off when a regular pick or autofill is possible or end turn
                    // isn't listed. While animations run or causes are buffered, the decision
                    // waits for the semaphore's green callback, which re-reads the cause maker at
                    // that moment. Otherwise end turn is on.
                    if ( canRegularPick || !canEndTurn || causeMaker.CanPerformAutofill ) {
                        graphic.SetEndTurnState( PEXGameplayGraphic.State.Off );
                    }else if ( interSemaphore.Counter > 0 || outputBuffer.HasNext() ) {
                        interSemaphore.AddGreenCallback( () => { graphic.SetEndTurnState( ( causeMaker.CanEndTurn && !causeMaker.CanPerformAutofill ) ? PEXGameplayGraphic.State.On : PEXGameplayGraphic.State.Off ); } );
                    }else {
                        graphic.SetEndTurnState( PEXGameplayGraphic.State.On );
                    }

                    // Autofill shows only with no buffered cause. If animations are running, the
                    // callback re-checks CanPerformAutofill when they end.
                    if ( causeMaker.CanPerformAutofill && !outputBuffer.HasNext() ) {
                        if ( interSemaphore.Counter > 0 ) {
                            interSemaphore.AddGreenCallback( () => { graphic.SetAutofillState( causeMaker.CanPerformAutofill ? PEXGameplayGraphic.State.On : PEXGameplayGraphic.State.Off ); } );
                        } else {
                            graphic.SetAutofillState( PEXGameplayGraphic.State.On );
                        }
                    } else {
                        graphic.SetAutofillState( PEXGameplayGraphic.State.Off );
                    }

                    graphic.SetProfessorState( canProfessor ? PEXGameplayGraphic.State.On : PEXGameplayGraphic.State.Off );

                    if ( currentState == PEXFSMState.WaitingStart ) {
                        updateCurrentState( PEXFSMState.InProgressInteractable );
                    }
                    #endregion

                    // A buffered cause goes before this wait is handled. queueAvailableCause gives
                    // the clearance, so the coroutine stops here without giving it again.
                    if ( outputBuffer.HasNext() ) {
                        //The cause to resolve before any other buffered event
                        queueAvailableCause( outputBuffer.Next() );
                        yield break;
                    }

                    {
                        PEXGraphicEventWaitPlayerInteraction pexge = gEvent as PEXGraphicEventWaitPlayerInteraction;
                        graphic.CurrentPlayerIsInteractable = pexge.IsInteractable;
                        causeMaker.CanActivateSands = pexge.CanActivateSands;
                        causeMaker.CanActivatePrismatic = pexge.CanActivatePrismatic;
                        causeMaker.CanActivateBlindLove = pexge.CanActivateBlindLove;
                    }

                    // With causes listed, the cause maker is armed for the active player, and no
                    // clearance is given here. The queue stays held until a cause reaches
                    // queueAvailableCause.
                    if ( gEvent.parameters.Length > 0 ) {
                        causeMaker.ActivePlayer = gEvent.HeadOrPlayer;
                        causeMaker.PossibleCauses = gEvent.parameters.Tail();
                    } else {
                        graphic.SetAutofillState( PEXGameplayGraphic.State.Off );
                        graphic.SetEndTurnState( PEXGameplayGraphic.State.Off );
                        causeMaker.ActivePlayer = -1;
                        causeMaker.PossibleCauses = new int[ 0 ];
                        ui.dev.waitForWait.SetActive( true );
                        inputQueueGiveClearance( gEvent );
                        yield break;
                    }

                    graphic.UpdateWorkbenchHighlights( canRegularPick, canProfessor, causeMaker.CanPerformCause( 24 ) );
                }
                break;
            case 21:
                {
                    // Switches to the new player's graphic state and turns end turn off before the
                    // avatar animation.
                    graphic.CurrentGLState = playersGraphicState[ gEvent.HeadOrPlayer ];

                    graphic.SetEndTurnState( PEXGameplayGraphic.State.Off );

                    PEXGraphicEventNextPlayerSelected pee_graphicEvent = gEvent as PEXGraphicEventNextPlayerSelected;

                    graphic.PlayerChanged( pee_graphicEvent.IsInteractable );
                    if ( currentState == PEXFSMState.WaitingStart ) {
                        updateCurrentState( pee_graphicEvent.IsInteractable ? PEXFSMState.InProgressInteractable : PEXFSMState.InProgressSpectator );
                    }

                    if ( graphic.IsShowingNotifications ) {
                        graphic.HideOpponentChoosingPotionNotification();
                    }

                    yield return StartCoroutine( graphic.SwitchPlayerAvatar( pee_graphicEvent.HeadOrPlayer ) );

                    // At start or resume, the snapshots are loaded at once and the potion
                    // activation flags are copied to the cause maker.
                    if ( pee_graphicEvent.IsStartOrResume ) {
                        graphic.LoadPlayerSnapshots( null, pee_graphicEvent.BrewingTableSnapshot, pee_graphicEvent.DepotSnapshot, pee_graphicEvent.FlaskSnapshot, pee_graphicEvent.StoragesSnapshot, pee_graphicEvent.TokensSnapshot );
                        causeMaker.CanActivateSands = pee_graphicEvent.CanActivateSands;
                        causeMaker.CanActivatePrismatic = pee_graphicEvent.CanActivatePrismatic;
                        causeMaker.CanActivateBlindLove = pee_graphicEvent.CanActivateBlindLove;
                    }

                    // For an interactable player, the table switch is animated only mid-game when
                    // the event asks for it. Otherwise the snapshots are loaded at once, then
                    // depot, table and flask interactions are enabled and the queue is released.
                    if ( pee_graphicEvent.IsInteractable ) {
                        interactions.SetInteractionEnabledOnElement( PEXGameplayInteractions.InteractableElements.Any, true );

                        if ( !pee_graphicEvent.IsStartOrResume && pee_graphicEvent.ShouldSwitchTable ) {
                            yield return StartCoroutine( graphic.SwitchPlayer( pee_graphicEvent.BrewingTableSnapshot, pee_graphicEvent.DepotSnapshot, pee_graphicEvent.FlaskSnapshot, pee_graphicEvent.StoragesSnapshot, pee_graphicEvent.TokensSnapshot ) );
                        }else {
                            graphic.LoadPlayerSnapshots( null, pee_graphicEvent.BrewingTableSnapshot, pee_graphicEvent.DepotSnapshot, pee_graphicEvent.FlaskSnapshot, pee_graphicEvent.StoragesSnapshot, pee_graphicEvent.TokensSnapshot );
                        }

                        interactions.SetInteractionEnabledOnElement( PEXGameplayInteractions.InteractableElements.Depot, true );
                        interactions.brewingTableInteractions.OverrideAllInteractable( true );
                        interactions.flaskInteractions.OverrideAllInteractable( true );

                        inputQueueGiveClearance( gEvent );
                    } else {
                        // For a spectated player, opponent-turn interactions are set and the
                        // switch animation is started without waiting before the queue is
                        // released.
                        setOpponentTurnInteractions();
                        StartCoroutine( graphic.SwitchToOpponent( pee_graphicEvent.BrewingTableSnapshot, pee_graphicEvent.DepotSnapshot, pee_graphicEvent.FlaskSnapshot, pee_graphicEvent.StoragesSnapshot ) );

                        inputQueueGiveClearance( gEvent );
                    }
                }
                break;
            case 12: {
                    // The queue is released only after the dispenser animation ends.
                    yield return StartCoroutine( graphic.UpdateDispenser( ( gEvent as PEXGraphicEventDispenserSnapshot ).Tracks ) );
                    inputQueueGiveClearance( gEvent );
                    yield break;
                }
            case 11: {
                    PEXGraphicEventPlayerBrewingTableSnapshot pexge = gEvent as PEXGraphicEventPlayerBrewingTableSnapshot;
                    // Both branches replenish the table before giving clearance. The non-starting
                    // branch first hides a visible recipes library.
                    if ( pexge.IsStartingSnapshot ) {
                        /// This is the first cause of interacting with brewingTable to refresh table object
                        /// meaning that the logic has been already processed
                        yield return StartCoroutine( graphic.ReplenishBrewingTable( pexge.Potions, playersGraphicState[ pexge.HeadOrPlayer ] ) );
                        inputQueueGiveClearance( gEvent );
                        yield break;
                    } else {
                        if ( graphic.IsRecipesLibraryVisible ) {
                            yield return StartCoroutine( graphic.HideRecipesLibrary() );
                        }
                        yield return StartCoroutine( graphic.ReplenishBrewingTable( pexge.Potions, playersGraphicState[ pexge.HeadOrPlayer ] ) );
                        inputQueueGiveClearance( gEvent );
                        yield break;
                    }
                }
            case 30: {
                    graphic.SetEndTurnState( PEXGameplayGraphic.State.Off );
                    graphic.SetAutofillState( PEXGameplayGraphic.State.Off );

                    var pexge = gEvent as PEXGraphicEventDispenserPick;

                    // The professor profile update is applied only for a professor pick that
                    // carries an update while the current player can interact. The pick animation
                    // runs in every case.
                    if ( pexge.SpecialPick == SpecialPicks.Professor && pexge.HasProfileUpdate && graphic.CurrentPlayerIsInteractable ) {
                        graphic.ProfessorUsed( pexge.HeadOrPlayer, pexge.PlayerProfileUpdate );
                        interactions.ProfessorResovled();
                    }

                    yield return StartCoroutine( graphic.ExecutePickSequence( pexge.HeadOrPlayer, pexge.PickSequence, pexge.SpecialPick, pexge.AdditionalPickInfo ) );

                    inputQueueGiveClearance( gEvent );
                }
                break;
            case 31: {
                    // Registering and later ending the Stock animation lets the semaphore defer
                    // button updates until it finishes.
                    interSemaphore.RegisterAnimation( InteractionCategory.Stock );
                    #region CheckTutorialClearance
                    bool needsClearance = true;
                    // An interactable player whose tutorial doesn't block gets the queue released
                    // before the animation. Otherwise clearance comes after it, or when the
                    // tutorial reports completion.
                    if ( graphic.CurrentPlayerIsInteractable && checkTutorialClearance_Before( gEvent ) ) {
                        needsClearance = false;
                        inputQueueGiveClearance( gEvent );
                    }

                    var pexge = gEvent as PEXGraphicEventIngredientManipulation;
                    var flaskSnap = pexge.Flask;
                    // The flask snapshot is mapped through the player's FlaskMap when one exists.
                    // Only the interaction state uses the mapped snapshot, while StockIngredient
                    // gets the raw one.
                    if ( playersGraphicState[ gEvent.HeadOrPlayer ].FlaskMap != null ) {
                        flaskSnap = playersGraphicState[ gEvent.HeadOrPlayer ].FlaskMap.MapFlaskSnapshot( pexge.Flask, true );
                    }
                    interactions.UpdateTapTapInteractionState( graphic, pexge.Storages, flaskSnap, pexge.BrewingTable );
                    yield return StartCoroutine( graphic.StockIngredient( pexge.Manipulated, pexge.Flask, pexge.HeadOrPlayer, pexge.Storages ) );

                    if ( requestTutorialClearanceOnPEXGECompleted( gEvent ) || needsClearance ) {
                        needsClearance = false;
                        inputQueueGiveClearance( gEvent );
                    }
                    #endregion
                    interSemaphore.AnimationEnded( InteractionCategory.Stock );
                }
                break;
            case 32: {
                    interSemaphore.RegisterAnimation( InteractionCategory.Restore );
                    #region CheckTutorialClearance
                    // Here the only check is interactability, with no tutorial test: interactable
                    // players release the queue before the restore animation, and spectators
                    // release it after.
                    if ( graphic.CurrentPlayerIsInteractable ) {
                        inputQueueGiveClearance( gEvent );
                    }

                    var pexge = gEvent as PEXGraphicEventIngredientManipulation;
                    var flaskSnap = pexge.Flask;
                    if ( playersGraphicState[ gEvent.HeadOrPlayer ].FlaskMap != null ) {
                        flaskSnap = playersGraphicState[ gEvent.HeadOrPlayer ].FlaskMap.MapFlaskSnapshot( pexge.Flask, true );
                    }
                    interactions.UpdateTapTapInteractionState( graphic, pexge.Storages, flaskSnap, pexge.BrewingTable );
                    yield return StartCoroutine( graphic.RestoreIngredient( pexge.Manipulated, pexge.Flask, pexge.HeadOrPlayer, pexge.Storages ) );

                    if ( !graphic.CurrentPlayerIsInteractable ) {
                        inputQueueGiveClearance( gEvent );
                    }
                    #endregion
                    interSemaphore.AnimationEnded( InteractionCategory.Restore );
                }
                break;
            case 33: {
                    // The current player sees the steal animation with parameters.Tail(3).
                    // Spectators see the opponent's love potion, built from the second parameter,
                    // the same tail and the third parameter read as a bool.
                    if ( graphic.CurrentPlayerIsInteractable ) {
                        yield return StartCoroutine( graphic.StoleIngredient( gEvent.parameters.Tail( 3 ) ) );

                        inputQueueGiveClearance( gEvent );
                    } else {
                        yield return StartCoroutine( graphic.ResolveOpponentLovePotion( gEvent.HeadOrPlayer, gEvent.parameters[ 1 ], gEvent.parameters.Tail( 3 ), System.Convert.ToBoolean( gEvent.parameters[ 2 ] ) ) );

                        inputQueueGiveClearance( gEvent );
                    }
                }
                break;
            case 40: {
                    #region CheckTutorialClearance
                    // Clearance comes before the brew when the tutorial allows it. After the brew
                    // it is given again only when the tutorial reports completion.
                    if ( checkTutorialClearance_Before( gEvent ) ) {
                        inputQueueGiveClearance( gEvent );
                    }
                    #endregion

                    var pexge = ( gEvent as PEXGraphicEventBrewingPotion );
                    var flaskSnap = pexge.Flask;
                    if ( playersGraphicState[ gEvent.HeadOrPlayer ].FlaskMap != null ) {
                        flaskSnap = playersGraphicState[ gEvent.HeadOrPlayer ].FlaskMap.MapFlaskSnapshot( pexge.Flask, true );
                    }

                    // The flask's acceptance map is set from the brew iterations before the brew
                    // animation starts.
                    graphic.flask.AcceptanceMap = graphic.CurrentGLState.NextFlaskAcceptanceMap( pexge.BrewIterations );
                    interactions.UpdateTapTapInteractionState( graphic, pexge.Storages, flaskSnap, pexge.BrewingTable );
                    yield return StartCoroutine( graphic.BrewPotions( pexge.BrewIterations ) );

                    if ( requestTutorialClearanceOnPEXGECompleted( gEvent ) ) {
                        inputQueueGiveClearance( gEvent );
                    }
                }
            break;
            case 43: {
                    #region CheckTutorialClearance
                    bool needsClearance = true;
                    // Same clearance rule as id 31. Any active potion is closed before the
                    // completed potion is animated.
                    if ( graphic.CurrentPlayerIsInteractable && checkTutorialClearance_Before( gEvent ) ) {
                        needsClearance = false;
                        inputQueueGiveClearance( gEvent );
                    }

                    if ( graphic.IsAnyPotionActive ) {
                        graphic.PotionResolved();
                        interactions.DisablePotionInteractions();
                    }

                    PEXGraphicEventPotionCompleted pexge = gEvent as PEXGraphicEventPotionCompleted;
                    yield return StartCoroutine( graphic.CompletePotion( pexge.BrewingTableSlot, pexge.HeadOrPlayer, pexge.PotionDepotSlotSnap, pexge.PlayerProfileUpdate ) );

                    if ( requestTutorialClearanceOnPEXGECompleted( gEvent ) || needsClearance ) {
                        needsClearance = false;
                        inputQueueGiveClearance( gEvent );
                    }
                    #endregion
                }
                break;
            case 44: {
                    graphic.SetEndTurnState( PEXGameplayGraphic.State.Off );
                    graphic.SetAutofillState( PEXGameplayGraphic.State.Off );

                    // The cause maker's active player is set before either branch runs.
                    causeMaker.ActivePlayer = gEvent.HeadOrPlayer;
                    PEXGraphicEventActivatePotion acpGEvent = gEvent as PEXGraphicEventActivatePotion;
                    // A notification shows an opponent's activation. Exit time is requested when
                    // the third parameter is 5 or 2, and never when it is 4. The queue is released
                    // once the animation ends.
                    if ( acpGEvent.ShowAsNotification ) {
                        setOpponentTurnInteractions();
                        ui.dev.waitForWait.SetActive( true );
                        if ( gEvent.parameters[ 2 ] == 4 ) {
                            yield return StartCoroutine( graphic.ActivateOpponentPotion( gEvent.HeadOrPlayer, potionTypeForEffect( ( gEvent as PEXGraphicEventActivatePotion ).PEPotionEffect ), null, false ) );
                        } else {
                            bool hasExitTime = gEvent.parameters[ 2 ] == 5 || gEvent.parameters[ 2 ] == 2;
                            yield return StartCoroutine( graphic.ActivateOpponentPotion( gEvent.HeadOrPlayer, potionTypeForEffect( ( gEvent as PEXGraphicEventActivatePotion ).PEPotionEffect ), null, hasExitTime ) );
                        }
                        inputQueueGiveClearance( gEvent );
                        yield break;
                    }

                    if ( graphic.IsAnyPotionActive ) {
                        graphic.PotionResolved();
                        interactions.DisablePotionInteractions();
                    }

                    // The local path maps the third parameter through potionTypeForEffect. The
                    // notification path maps PEPotionEffect instead.
                    int potionType = potionTypeForEffect( gEvent.parameters[ 2 ] );

                    // Interactions stay off during the explosion animation, and the waiting
                    // indicator is shown for that time.
                    interactions.InteractionEnabled = false;
                    ui.dev.waitForWait.SetActive( !interactions.InteractionEnabled );

                    IPotionAttivationGraphicInfo activationInfos = null;

                    // Potion types 4, 2 and 6 need extra data from their own event subclasses, and
                    // other types pass null.
                    if ( potionType == 4 ) {
                        activationInfos = new PrismaticBrewGraphicActivationAdditionalInfo( ( gEvent as PEXGraphicEventActivatePrismaticJoyPotion ).availableInteractions );
                    } else if ( potionType == 2 ) {
                        activationInfos = new BlindLoveGraphicActivationAdditionalInfo( ( gEvent as PEXGraphicEventActivateElixirOfBlindLovePotion ).opponentsFlasks );
                    } else if ( potionType == 6 ) {
                        activationInfos = new SandsOfTimeGraphicActivationAdditionalInfo( ( gEvent as PEXGraphicEventActivateSandsOfTimePotion ).depotSnapshot );
                    }

                    yield return StartCoroutine( graphic.PotionExplosion(
                        potionType,
                        gEvent.parameters[ 1 ],
                        ( gEvent as PEXGraphicEventActivatePotion ).DepotSlotStateInfo,
                        activationInfos )
                    );

                    ui.dev.waitForWait.SetActive( false );
                    interactions.ActivatePotionInteractions( potionType, activationInfos );


                    if ( potionType == 4 ) {
                        causeMaker.AdditionalPotionActivationInfo = gEvent as PEXGraphicEventActivatePrismaticJoyPotion;
                    } else if ( potionType == 2 ) {
                        causeMaker.AdditionalPotionActivationInfo = gEvent as PEXGraphicEventActivateElixirOfBlindLovePotion;
                    }

                    // Arms the cause maker with cause 27 and the effect id. No clearance is given,
                    // so the queue stays held until the player's resolving cause is queued.
                    causeMaker.PossibleCauses = new int[] { 27, gEvent.parameters[ 2 ] };
                }
                break;
            case 22: {
                    //Hide pick action buttons
                    graphic.SetEndTurnState( PEXGameplayGraphic.State.Off );
                    graphic.SetAutofillState( PEXGameplayGraphic.State.Off );

                    PEXGraphicEventWaitPlayerPotionChoice gexe = gEvent as PEXGraphicEventWaitPlayerPotionChoice;
                    GraphicPotionInstance[] potions = gexe.Potions;

                    // An opponent's choice shows a notification and then releases the queue. A
                    // local choice shows the recipes library, replenishing the table first if the
                    // library is already visible. It gives no clearance, so the queue waits for
                    // the chosen cause.
                    if ( gexe.ShowAsNotification ) {
                        setOpponentTurnInteractions();
                        ui.dev.waitForWait.SetActive( true );
                        yield return StartCoroutine( graphic.ShowOpponentChoosingPotionNotification( gEvent.HeadOrPlayer ) );
                        inputQueueGiveClearance( gEvent );
                    } else {
                        if ( graphic.IsRecipesLibraryVisible ) {
                            StartCoroutine( graphic.ReplenishBrewingTable( gexe.BrewingTableSnapshot, playersGraphicState[ gexe.HeadOrPlayer ] ) );
                        }
                        StartCoroutine( graphic.ShowRecipesLibrary( potions, true ) );
                    }

                    // Possible causes and potions are set on both paths.
                    causeMaker.ActivePlayer = gEvent.HeadOrPlayer;
                    causeMaker.PossibleCauses = gEvent.parameters.Tail();
                    causeMaker.AvailablePotions = potions;
                }
                break;
            case 50: {
                    PEXGraphicEventTokenEarned tEvent = gEvent as PEXGraphicEventTokenEarned;
                    // The earned token animates to the depot or to the profile, and the queue is
                    // released after either animation.
                    if ( tEvent.TokenToDepot ) {
                        yield return StartCoroutine( graphic.DepotTokenEarned( tEvent.RemainingTokens, tEvent.RemainingTokensValue, tEvent.Slot, tEvent.IsFiveKind ) );
                    }else {
                        yield return StartCoroutine( graphic.ProfileTokenEarned( tEvent.RemainingTokens, tEvent.RemainingTokensValue, tEvent.Slot, tEvent.IsFiveKind ) );
                    }
                    inputQueueGiveClearance( gEvent );
                }
            break;
            case 60: {
                    // Game over is always accepted by updateCurrentState. Profile interactions are
                    // disabled before the summary is shown.
                    updateCurrentState( PEXFSMState.GameOver );
                    interactions.SetInteractionEnabledOnElement( PEXGameplayInteractions.InteractableElements.Profiles, false );
                    PEXGraphicEventGameOver gameOverEvent = gEvent as PEXGraphicEventGameOver;
                    yield return StartCoroutine( graphic.ShowGameOverSummary( gameOverEvent.Results, gameOverEvent.LocalPlayers ) );
                    ui.dev.waitForWait.SetActive( false );
                    inputQueueGiveClearance( gEvent );
                }
                break;
            default:
                // Unknown ids release the queue at once so they can't stall later events.
                inputQueueGiveClearance( gEvent );
                yield break;
        }
    }

    /// <summary>
    /// Tells the tutorial the event was applied, then releases the queue. Handlers call this
    /// instead of GiveClearance so tutorial tracking stays in step.
    /// </summary>
    private void inputQueueGiveClearance( PEXGraphicEvent gEvent ) {
        if( ui.tutorial != null ) {
            ui.tutorial.AppliedPEXGE( gEvent );
        }
        inputQueue.GiveClearance();
    }

    /// <summary>
    /// Enables None first, then Profiles, ProfileDetails and ExitGame, in that order.
    /// </summary>
    private void setOpponentTurnInteractions() {
        interactions.SetInteractionEnabledOnElement( PEXGameplayInteractions.InteractableElements.None, true );
        interactions.SetInteractionEnabledOnElement( PEXGameplayInteractions.InteractableElements.Profiles, true );
        interactions.SetInteractionEnabledOnElement( PEXGameplayInteractions.InteractableElements.ProfileDetails, true );
        interactions.SetInteractionEnabledOnElement( PEXGameplayInteractions.InteractableElements.ExitGame, true );
    }

    /// <summary>
    /// Syncs the resolve-potion button, dispenser highlights and pick buttons with the cause
    /// maker's build state.
    /// </summary>
    private void updateGraphic( UpdateGraphicEvents ugEvent ) {
        switch ( ugEvent ) {
            case UpdateGraphicEvents.ResolvingPotionWithPick:
                // The bool is turned into 0 or 1 and cast to State.
                graphic.SetResolvePotionState( (PEXGameplayGraphic.State)System.Convert.ToInt32( causeMaker.CanCloseActivePotionInAdvance ) );

                graphic.DispenserHighlights( causeMaker.DispenserHighlights );
            break;
            case UpdateGraphicEvents.ResolvingPotion:
                graphic.SetResolvePotionState( (PEXGameplayGraphic.State)System.Convert.ToInt32( causeMaker.CanCloseActivePotionInAdvance ) );

                graphic.SetEndTurnState( PEXGameplayGraphic.State.Off );
                graphic.SetAutofillState( PEXGameplayGraphic.State.Off );
                break;
            default:
                // Highlights are turned off, with an argument telling whether cause 21 can still
                // be performed. The resolve button is switched off only when early closing isn't
                // allowed.
                graphic.TurnOffDispenserHighlights( causeMaker.CanPerformCause( 21 ) );

                if ( !causeMaker.CanCloseActivePotionInAdvance ) {
                    graphic.SetResolvePotionState( PEXGameplayGraphic.State.Off );
                }
                break;
        }
    }

    /// <summary>
    /// Maps a potion effect id to the potion type used by the graphic. Example: effect 2 gives 6,
    /// effect 5 gives 4, and any id outside 1 to 8 gives -1.
    /// </summary>
    private int potionTypeForEffect( int effect ) {
        int toRet = -1;

        switch ( effect ) {
            case 1:
                toRet = 1;
                break;
            case 2:
                toRet = 6;
                break;
            case 3:
                toRet = 5;
                break;
            case 4:
                toRet = 2;
                break;
            case 5:
                toRet = 4;
                break;
            case 6:
                toRet = 8;
                break;
            case 7:
                toRet = 7;
                break;
            case 8:
                toRet = 3;
                break;
            default:
                break;
        }

        return toRet;
    }
    #endregion

    /// <summary>
    /// Leaves the match for scene 1. It clears the presence callback so the graphic stops querying
    /// the bridge, then shows the loading screen and waits a frame. It reports a tutorial abort
    /// when the tutorial wasn't completed, stops the music, starts the async load, destroys the
    /// Curvy manager and disposes the bridge.
    /// </summary>
    private IEnumerator goToMenu() {
        graphic.GetUpdatedPlayerPresence = null;
        ui.backToMenuLoadingScreen.SetActive( true );
        yield return null;
        // In tutorial games ui.tutorial was kept by Preload, so reading IsCompleted here relies on
        // that.
        if ( game.IsTutorial && !ui.tutorial.IsCompleted ) {
            PEXAmplitudeSession.TutorialAbort();
        }

        AudioManager.Instance.BackgroundMusicPlay = false;

        SceneManager.LoadSceneAsync( 1 );

        CurvyGlobalManager cManager = FindObjectOfType( typeof( CurvyGlobalManager ) ) as CurvyGlobalManager;
        if ( cManager != null && cManager.gameObject != null ) {
            GameObject.Destroy( cManager.gameObject );
        }

        logicBridge.Dispose();
    }

    #region DEV dummy controls
    /// <summary>
    /// Starts the in-game theme only when music isn't already playing. goToMenu turns it off again.
    /// </summary>
    public void TryStartBackgroundMusic(){
        if(!AudioManager.Instance.BackgroundMusicPlay) {
            AudioManager.Instance.BackgroundMusicPlay = true;
            AudioManager.PlayMainMusic("theme_inGame");
        }
    }

    public void DEV_StartGame() {
    }

    /// <summary>
    /// Releases the queue without the tutorial notification that inputQueueGiveClearance sends.
    /// </summary>
    public void DEV_GiveClearance() {
        inputQueue.GiveClearance();
    }

    public void DEV_SaveGame() {
        logicBridge.SaveGame();
    }

    public void DEV_LoadNextGame() {
    }

    public void DEV_ReplaceLocalPlayerWithAI() {
        logicBridge.ReplacePlayerWithAI( -1, 4 );
    }

    public void DEV_SwitchDevControlsVisibility() {
        // Visibility is read from the current animator state's short name hash, and the bool is
        // set to the opposite.
        bool visible = ui.dev.devControlsAnima.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Visible");
        ui.dev.devControlsAnima.SetBool( "visibility", !visible );
    }

    public void DEV_SendNetworkGameOver() {
        logicBridge.DEV_NetworkGameOver();
    }

    public void Debug_printLogicFlask() {
        graphic.Debug_FlaskGraphicSnapshot();
    }

    public void Debug_printGameState() {
        logicBridge.Debug_printNetworkGameState();
    }

    public void Debug_saveGameState() {
        logicBridge.Debug_SaveGameState();
    }

    public void Debug_DoWDisconnectionSimulation() {
        OnlineExceptionWatchman.DEV_DoWDisconnectionSimulation();
    }


    #endregion
}
