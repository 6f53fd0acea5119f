/*
 * Drives the online lobby screen as a state machine. A single State field decides which popup is
 * in focus, and popup callbacks and the network events that touch a popup check it before acting,
 * so input meant for another popup is dropped. Enter resets the state to Lobby and calls Init.
 * Init wires the popup and error callbacks once, then calls register, which builds a
 * PEXLobbyNetworkLogic, subscribes its events and starts a presence monitor. Network events update
 * LobbyPersistence and refresh the graphic, while user actions move between new-game setup, game
 * details, invitations and filters through animator triggers on flow. Leaving goes through
 * Deregister and then Exit, with ExitCondition_Back from the lobby or ExitCondition_StartGame once
 * a game is handed to gameplay.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Manager;
using PotionExplosionDigital;
using PotionExplosionDigital.Nordadex.PlayReal;
using PEX.Extentions;
using PotionExplosionDigital.Rules;
using PotionExplosionDigital.Rules.Utils;

public class PEXOnlineLobbyFSSM : PEXFSSM
{
    /// <summary>
    /// Popup graphics assigned in the Inspector. reconnectionPopupRoot is set at run time to
    /// whichever reconnection or connection-error popup is showing, so that later handlers can
    /// dispose and destroy it.
    /// </summary>
    [Serializable]
    public class UI
    {
        [Header("Popups")]
        public PopupNewOnlineGameGraphic newGameConfiguration;
        public PopupPotionSubsetConfigGraphic potionSubsetConfiguration;
        public PopupOnlineGameDetailsGraphic onlineGameDetails;
        public PopupAddBuddyGraphic addBuddyGraphic;
        public PopupInvitationGraphic invitationReceivedPopup;
        public PopupFiltersGraphic filtersPopup;

        [HideInInspector]
        public RectTransform reconnectionPopupRoot = null;
    }

    /// <summary>
    /// Per-popup logic objects created on demand. A new newGameConfiguration or onlineGameDetails
    /// disposes the previous one first, and buddyList is replaced each time the add-buddy popup
    /// opens.
    /// </summary>
    private class FlowAdditionalLogic
    {
        public PopupNewOnlineGameLogic newGameConfiguration;
        public PopupOnlineGameDetailsLogic onlineGameDetails;
        public BuddyListLogic buddyList;
    }

    /// <summary>
    /// Which popup or prompt holds focus. Handlers compare against it: lobby events that update the
    /// details popup act only in GameDetails_waiting, and PromptForfeitGame makes them and the
    /// Android back button do nothing while the forfeit question is open.
    /// </summary>
    private enum State
    {
        Lobby,
        GameDetails,
        GameDetails_waiting,
        NewGameConfiguration,
        NewGameConfiguration_potions,
        NewGameConfiguration_addBuddy,
        BuddyList,
        Invitations,
        Filters,
        PromptForfeitGame,
        WarningPopup,
        Reconnection,
        Reconnection_failure
    }

    /// <summary>
    /// Values passed to Exit. State.Lobby converts to 0, so the exits taken from the lobby state
    /// report ExitCondition_Back.
    /// </summary>
    public const int ExitCondition_StartGame = 1;
    public const int ExitCondition_Back = 0;

    [Header("UI")]
    public UI ui = null;
    public PEXOnlineLobbyGraphic graphic = null;

    /// <summary>
    /// Holds the logic for the popups that are currently built; it is created once in Init and kept
    /// across entries.
    /// </summary>
    private FlowAdditionalLogic flowLogic = null;
    private State state = State.Lobby;

    /// <summary>
    /// True only while disconnectedEvent runs. Both flow-update methods check it so that the Close
    /// forced by that handler takes their network-reconnected branch instead of the normal close.
    /// </summary>
    private bool disconnecting = false;
    /// <summary>
    /// initDone limits Init's callback wiring to one pass per instance. registrationDone is reset
    /// by Deregister, so the next Enter builds a fresh network logic.
    /// </summary>
    private bool initDone = false;
    private bool registrationDone = false;
    /// <summary>
    /// Handle of the polling coroutine started on lobby entry. Null means none is running, which
    /// prevents a second one from being started.
    /// </summary>
    private Coroutine personalGamesUpdater = null;

    /// <summary>
    /// Null outside a registration: it is created in register and cleared at the end of Deregister.
    /// </summary>
    private PEXLobbyNetworkLogic lobbyLogic = null;

    /// <summary>
    /// Join-denied causes mapped to localization keys. A cause not present here falls back to
    /// DOW_GENERICERROR when the denial is shown.
    /// </summary>
    private Dictionary<LobbyJoinDeniedRequest.JoinError, string> lobbyJoinErrorMsg;

    public PEXOnlineLobbyFSSM() : base()
    {
        // Each listed cause maps to exactly one key; Add would throw if a cause were listed twice.
        lobbyJoinErrorMsg = new Dictionary<LobbyJoinDeniedRequest.JoinError, string>();
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.SERVER_ERROR, "LOBBYJOIN_DENIED_SERVERERROR");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.CANNOT_JOIN_RANKED, "LOBBYJOIN_DENIED_INSUFFICIENTKARMA");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.MAX_PLAYERS, "LOBBYJOIN_DENIED_TOOMANYGAMES");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.GAME_FULL, "LOBBYJOIN_DENIED_GAMEFULL");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.PLAYER_IGNORED, "LOBBYJOIN_DENIED_IGNORED");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.BAD_PASSWORD, "LOBBYJOIN_DENIED_PSWMISMATCH");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.BAD_GAME_ID, "LOBBYJOIN_DENIED_UNKNOWNGAME");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.PLAYER_IN_GAME, "LOBBYJOIN_DENIED_PLAYERDUPLICATE");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.ACCESS_RIGHT, "LOBBYJOIN_DENIED_ACCESSDENIED");
        lobbyJoinErrorMsg.Add(LobbyJoinDeniedRequest.JoinError.NOT_ENOUGH_RANK, "LOBBYJOIN_DENIED_INSUFFICIENTRANK");
    }
    
    /// <summary>
    /// Every entry returns focus to the lobby. Init skips its one-time wiring on later entries but
    /// still registers again if Deregister ran on the last exit.
    /// </summary>
    public override void Enter(int enterCondition)
    {
        state = State.Lobby;
        Init();
    }

    /// <summary>
    /// Fires the open trigger, then waits one frame before filling the potion subset popup with the
    /// configuration held by the new-game logic.
    /// </summary>
    private IEnumerator lazyConfig()
    {
        flow.SetTrigger("ACTION_openPotionSubset");
        yield return null;
        ui.potionSubsetConfiguration.Prepare(flowLogic.newGameConfiguration.PotionConfiguration);
    }

    private void Init()
    {
        // Popup and error callbacks are added only once. Without the flag, every Enter would stack
        // another subscription and each popup request would be handled several times.
        if (!initDone)
        {
            // On an unrecoverable network error the lobby returns to state Lobby, deregisters,
            // exits with 0 (ExitCondition_Back), disposes the popup, clears the manager and
            // reloads scene 1. If PlayRealManager.Instance is null, the state is left at
            // Reconnection_failure and nothing else happens.
            OnlineExceptionWatchman.SetCurrentScreen(PEXAmplitude.Screens.ONLINE_LOBBY, new Action<GenericPopup>(delegate (GenericPopup popupInstance)
            {
                state = State.Reconnection_failure;
                if (PlayRealManager.Instance != null)
                {
                    PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.MAIN_MENU, PEXAmplitude.ScreenEntry.BACK_NETWORK_ERROR);
                    state = State.Lobby;
                    Deregister();
                    Exit(Convert.ToInt32(state));
                    popupInstance.Dispose();
                    PlayRealManagerStaticExt.ClearAndPrepareForReload();
                    SceneManager.LoadSceneAsync(1);
                }
            }), false);
            // When another popup appears while a reconnection popup exists, the old one is
            // disposed and destroyed. The new popup then becomes reconnectionPopupRoot, so
            // reconnectionEvent removes it later.
            OnlineExceptionWatchman.SetPopupDisplayedCallback(new Action<GenericPopup>(delegate (GenericPopup popupInstance)
            {
                if (ui.reconnectionPopupRoot != null)
                {
                    ui.reconnectionPopupRoot.GetComponentInChildren<GenericPopup>().Dispose();
                    Destroy(ui.reconnectionPopupRoot.gameObject);
                    ui.reconnectionPopupRoot = popupInstance.GetComponent<RectTransform>();
                }
            }));
            graphic.Init();
            // Selecting a slot in any list opens that game's details; the list index argument is
            // not used.
            graphic.SelectGameRequest += delegate (int list, OnlineGameListSlot gameSlot)
            {
                openOnlineMatchDetails(gameSlot);
            };

            flowLogic = new FlowAdditionalLogic();

            ui.newGameConfiguration.FlowUpdateRequest += new Action<PopupNewGameGraphic.FlowUpdates>(flowUpdateOnlineNewGame);
            // Close or Cancel drops the edited subset, while Confirm stores it both as the
            // remembered last configuration and in the new-game logic. Either way focus returns to
            // NewGameConfiguration. Requests arriving in any other state are ignored.
            ui.potionSubsetConfiguration.FlowUpdateRequest += delegate (PopupPotionSubsetConfigGraphic.FlowUpdates requiredFlowState)
            {
                if ((requiredFlowState == PopupPotionSubsetConfigGraphic.FlowUpdates.Close ||
                     requiredFlowState == PopupPotionSubsetConfigGraphic.FlowUpdates.Cancel) &&
                     state == State.NewGameConfiguration_potions)
                {
                    state = State.NewGameConfiguration;
                    flow.SetTrigger("ACTION_closePotionSubset");
                }
                else if (requiredFlowState == PopupPotionSubsetConfigGraphic.FlowUpdates.Confirm &&
                     state == State.NewGameConfiguration_potions)
                {
                    DataManager.Instance.LastPotionConfiguration = ui.potionSubsetConfiguration.PotionConfiguration;
                    flowLogic.newGameConfiguration.PotionConfiguration = ui.potionSubsetConfiguration.PotionConfiguration;
                    state = State.NewGameConfiguration;
                    flow.SetTrigger("ACTION_closePotionSubset");
                }
            };
            // Confirm adds the last selected buddy to the game being configured, and Cancel only
            // closes. Both act only while the add-buddy popup holds focus.
            ui.addBuddyGraphic.FlowUpdateRequest += delegate (PopupAddBuddyGraphic.FlowUpdates requiredFlowState)
            {
                if (requiredFlowState == PopupAddBuddyGraphic.FlowUpdates.Cancel &&
                    state == State.NewGameConfiguration_addBuddy)
                {
                    state = State.NewGameConfiguration;
                    flow.SetTrigger("ACTION_closeBuddyList");
                }
                else
                if (requiredFlowState == PopupAddBuddyGraphic.FlowUpdates.Confirm &&
                    state == State.NewGameConfiguration_addBuddy)
                {
                    flowLogic.newGameConfiguration.AddBuddyPlayer(ui.addBuddyGraphic.LastSelectedBuddy);
                    state = State.NewGameConfiguration;
                    flow.SetTrigger("ACTION_closeBuddyList");
                }
            };
            ui.onlineGameDetails.FlowUpdateRequest += new Action<PopupNewGameGraphic.FlowUpdates>(flowUpdateOnlineGameDetails);
            // The connected player's custom coat image is fetched only when that player has an
            // avatar.
            Player localLoggedPlayerInfo = PlayRealManager.Instance.Persistence.ConnectedPlayer;

            if (localLoggedPlayerInfo.avatar != null)
            {
                StartCoroutine(DataManager.GraphicResources.UpdateCustomCoatOfArmsImage(localLoggedPlayerInfo, localLoggedPlayerInfo.w_w_w_id.ToString()));
            }
            initDone = true;  
        }

        // Runs on every Enter, after the one-time wiring, because Deregister tears down the
        // network side on each exit.
        register();
    }

    private void register()
    {
        if (!registrationDone)
        {
            // Each registration gets a new network logic with logging turned off. All handlers are
            // attached before lobbyLogic.Init is called.
            lobbyLogic = new PEXLobbyNetworkLogic(PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence);
            lobbyLogic.LogEnabled = false;
            lobbyLogic.LobbyEnteredEvent += LobbyLogic_LobbyEntered;
            lobbyLogic.LobbyExitedEvent += LobbyLogic_LobbyExited;
            lobbyLogic.LobbyOpenGameListEvent += LobbyGameLogic_LobbyOpenGameListEvent;
            lobbyLogic.LobbyResumeGameListEvent += LobbyGameLogic_LobbyResumeGameListEvent;
            lobbyLogic.LobbyNewPlayerEvent += LobbyGameLogic_LobbyNewPlayerEvent;
            lobbyLogic.LobbyPlayerLeftGameEvent += LobbyGameLogic_LobbyPlayerLeftGameEvent;
            lobbyLogic.LobbyJoinDeniedEvent += LobbyGameLogic_LobbyJoinDeniedEvent;
            lobbyLogic.InvitationQueueUpdatedEvent += LobbyGameLogic_InvitationQueueUpdatedEvent;
            lobbyLogic.InvitationArrivedEvent += LobbyGameLogic_InvitationArrivedEvent;
            lobbyLogic.InvitationAcceptedEvent += LobbyGameLogic_InvitationAcceptedEvent;
            lobbyLogic.InvitationRejectedEvent += LobbyGameLogic_InvitationRejectedEvent;
            lobbyLogic.GameCreatedEvent += gameCreatedEventReceived;
            lobbyLogic.InvitationGameCreatedEvent += invitationGameCreatedEventReceived;
            lobbyLogic.StartGameRequest += startGameRequestReceived;
            lobbyLogic.OnlinePlayersListReceived += LobbyGameLogic_OnlinePlayerStats;
            // Only the game count from the statistics is passed to the graphic.
            lobbyLogic.ServerStatisticsUpdateEvent += (games, players) => graphic.RefreshOnlineGamesStatistics(games);
            lobbyLogic.DisconnectedEvent += disconnectedEvent;
            lobbyLogic.ReconnectionEvent += reconnectionEvent;
            lobbyLogic.Init();

            // A presence monitor left over from an earlier registration is disposed first, so only
            // the one bound to this connection stays in LobbyPersistence.
            if (LobbyPersistence.PresenceMonitor != null)
            {
                LobbyPersistence.PresenceMonitor.Dispose(true);
            }
            LobbyPersistence.PresenceMonitor = new PlayerPresenceLobbyMonitor(lobbyLogic.ServerConnection, lobbyLogic.Persistence);
            LobbyPersistence.PresenceMonitor.Register();
            LobbyPersistence.PresenceMonitor.StartMonitoring();

            // This subscription is removed again in Deregister.
            PEXAndroidBackButtonManager.Instance.BackButtonPressed += AndroidBackCallback;

            registrationDone = true;
        }
    }

    #region MENU FLOW
    /// <summary>
    /// Acts only while the new-game popup has focus. The disconnect case must be tested before the
    /// plain Close case, because both match Close. It logs a network-reconnected entry and clears
    /// lobby persistence instead of logging an abort.
    /// </summary>
    private void flowUpdateOnlineNewGame(PopupNewGameGraphic.FlowUpdates requiredFlowState) 
    {
        if ((state == State.NewGameConfiguration) && (requiredFlowState == PopupNewGameGraphic.FlowUpdates.Close) && disconnecting)
        {
            PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY, PEXAmplitude.ScreenEntry.BACK_NETWORK_RECONNECTED);
            flow.SetTrigger("ACTION_back");
            state = State.Lobby;
            lobbyLogic.ClearPersistence();
        }
        else
        if ((requiredFlowState == PopupNewGameGraphic.FlowUpdates.PotionConfiguration) &&
            (state == State.NewGameConfiguration))
        {
            // Focus moves to the potions substate before the coroutine starts, so the subset
            // popup's callbacks are accepted.
            state = State.NewGameConfiguration_potions;
            StartCoroutine(lazyConfig());
        }
        else
        if ((requiredFlowState == PopupNewGameGraphic.FlowUpdates.StartGame) &&
            (state == State.NewGameConfiguration))
        {
            PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY_WAITING_PLAYERS, PEXAmplitude.ScreenEntry.ONLINE_CREATE_NEW_GAME);
            flow.SetTrigger("ACTION_back");
            // State returns to Lobby here. createNewOnlineGame then moves it to
            // GameDetails_waiting through openOnlineMatchDetails.
            state = State.Lobby;
            createNewOnlineGame(flowLogic.newGameConfiguration.CreateGameInstance());
        }
        else if ((requiredFlowState == PopupNewGameGraphic.FlowUpdates.Close) &&
                 (state == State.NewGameConfiguration))
        {
            PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY, PEXAmplitude.ScreenEntry.BACK_ABORT);
            flow.SetTrigger("ACTION_back");
            state = State.Lobby;
        }
    }

    private void flowUpdateOnlineGameDetails(PopupNewGameGraphic.FlowUpdates requiredFlowState) 
    {
        // Disconnect case. After this block the state is Lobby, so the next check no longer
        // matches and the details are not written back.
        if (((state == State.GameDetails) ||( state == State.GameDetails_waiting)) &&
            (requiredFlowState == PopupNewGameGraphic.FlowUpdates.Close) && disconnecting)
        {
            PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY, PEXAmplitude.ScreenEntry.BACK_NETWORK_RECONNECTED);
            flow.SetTrigger("ACTION_back");
            state = State.Lobby;
            lobbyLogic.ClearPersistence();
        }
        // Normal close of the details popup. The latest details go to the ongoing list if
        // UpdateOngoingGameDetails finds the game there, otherwise to the open list, and only the
        // list that changed is redrawn.
        if ((requiredFlowState == PopupNewGameGraphic.FlowUpdates.Close) &&
            (state == State.GameDetails_waiting))
        {
            if (flowLogic.onlineGameDetails.GameDetails != null)
            {
                if (!LobbyPersistence.UpdateOngoingGameDetails(flowLogic.onlineGameDetails.GameDetails))
                {
                    LobbyPersistence.UpdateOpenGameDetails(flowLogic.onlineGameDetails.GameDetails);
                    graphic.RefreshOpenGameList();
                }
                else
                {
                    graphic.RefreshOngoingGameList();
                }
            }
            lobbyLogic.ClearPersistence();
            flow.SetTrigger("ACTION_back");
            state = State.Lobby;
        }
    }

    /// <summary>
    /// Called from outside to keep the state in step with the buddy list view; leaving that view
    /// always returns to Lobby.
    /// </summary>
    public void FlowBuddyList(bool entering)
    {
        state = entering ? State.BuddyList : State.Lobby;
    }

    /// <summary>
    /// Handles the details popup's delete request. If the player has joined a game that cannot
    /// start yet and is not an invitation, the player simply leaves it. Otherwise a forfeit prompt
    /// opens under PromptForfeitGame.
    /// </summary>
    private void forfaitFocused()
    {
        if ((state == State.GameDetails || state == State.GameDetails_waiting))
        {
            IGameDetails gd = flowLogic.onlineGameDetails.GameDetails;
            bool isInvitation = gd is StatusReport && (gd as StatusReport).invitation != null;
            if (!flowLogic.onlineGameDetails.CanStart && flowLogic.onlineGameDetails.IsJoined && !isInvitation)
            {
                PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY, PEXAmplitude.ScreenEntry.BACK_ONLINE_LEAVE_WAITING);
                state = State.Lobby;
                lobbyLogic.LeaveWaitingGame(gd.game_id);
                // The cached details drop the local player, so the redrawn open list no longer
                // shows them in that game.
                gd.players.RemoveAll(p => p.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id);
                LobbyPersistence.UpdateOpenGameDetails(gd);
                graphic.RefreshOpenGameList();
                flow.SetTrigger("ACTION_back");
            }
            else
            {
                // Remembered so that dismissing the prompt restores the details state it came
                // from.
                State prevState = state;
                if (prevState != State.GameDetails_waiting && prevState != State.GameDetails)
                {
                    prevState = State.GameDetails_waiting;
                }
                this.state = State.PromptForfeitGame;
                GenericPopup deletePopup = DataManager.GraphicResources.InstantiateWarningPopup(GetComponent<RectTransform>(), LocalizationManager.LocalizedString("POPUP_ONLINE_FORFEITGAME_TITLE"), LocalizationManager.LocalizedString("POPUP_ONLINE_FORFEITGAME_CONTENT"), true);
                // Button 0 confirms. An abort request is filed with the local player's seat id,
                // the forfeit is sent, and the popup returns to the lobby. Any other button only
                // closes the prompt after the state has been restored.
                deletePopup.ButtonPressed += (int bIndex) =>
                {
                    this.state = prevState;
                    switch (bIndex)
                    {
                        case 0:
                            {
                                PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY, PEXAmplitude.ScreenEntry.BACK_ONLINE_FORFEIT);
                                PEXAmplitudeMatchSession.ForfeitOnline(flowLogic.onlineGameDetails.GameInstance, gd as StatusReport);
                                this.state = State.Lobby;
                                // The local player is looked up by id to get the seat id that
                                // FileAbortRequest needs.
                                var player = gd.players.Find(p => p.w_w_w_id == lobbyLogic.LoggedPlayerDoWId);
                                LobbyPersistence.FileAbortRequest(gd.game_id, player.id);
                                lobbyLogic.Forfeit(gd.game_id);
                                flow.SetTrigger("ACTION_back");
                                deletePopup.Dispose();
                            }
                            break;
                        case 1:
                        default:
                            {
                                deletePopup.Dispose();
                            }
                            break;
                    }
                };
                // The Android back button counts as dismissal, never as confirmation.
                deletePopup.AndroidBackPressed += () =>
                {
                    this.state = prevState;
                    deletePopup.Dispose();
                };
            }
        }
    }

    /// <summary>
    /// A StatusReport means an ongoing game or an invitation, which is started or resumed. An open
    /// game already in CanStart also starts. Any other open game is joined with an empty password
    /// and marked joined; it starts later, once startGameRequestReceived sets CanStart. With no
    /// details at all, as for a game being created, only CanStart starts it.
    /// </summary>
    private void confirmFocused()
    {
        if (flowLogic.onlineGameDetails.GameDetails != null)
        {
            StatusReport status = flowLogic.onlineGameDetails.GameDetails as StatusReport;

            //resume of going game or start of open game
            if (status != null || flowLogic.onlineGameDetails.State == PopupOnlineGameDetailsLogic.GameState.CanStart)
            {
                startFocusedGame();
            }
            else
            {
                //simple join of a waiting game
                PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY_WAITING_PLAYERS, PEXAmplitude.ScreenEntry.ONLINE_JOIN);

                string password = string.Empty;
                lobbyLogic.JoinGame(flowLogic.onlineGameDetails.GameDetails, password);
                // Marked joined locally, so a later delete request leaves the game instead of
                // prompting for a forfeit.
                flowLogic.onlineGameDetails.IsJoined = true;
            }
        }
        else
        //start a waiting game
        if (flowLogic.onlineGameDetails.State == PopupOnlineGameDetailsLogic.GameState.CanStart)
        {
            startFocusedGame();
        }
    }

    /// <summary>
    /// Packs one 4-byte block per player: first the Type of each AI_EASY or AI_HARD player in array
    /// order, then zero blocks. For example, four players with one AI_HARD give its Type block plus
    /// three zero blocks, 16 bytes in all. createGameInstance reads these blocks back from offset
    /// 8, in the order in which bots appear.
    /// </summary>
    private byte[] getAIbyteConfiguration(PEXPlayer[] players)
    {
        byte[] ret = new byte[0];

        foreach (PEXPlayer pl in players)
        {
            switch (pl.Type)
            {
                case (int)(PlayerType.AI_EASY):
                case (int)(PlayerType.AI_HARD):
                    ret = ret.MergeToNew(BitConverter.GetBytes(pl.Type));
                    break;
                default:
                    break;
            }
        }

        // Padding starts after the AI blocks already written. Since there can be no more AI
        // players than players, the result is always exactly players.Length blocks.
        for (int i = ret.Length / 4; i < players.Length; ++i)
        {
            ret = ret.MergeToNew(new byte[4]);
        }

        return ret;
    }
#endregion

    #region  LOBBY CALLS
    private void createNewOnlineGame(GameInstance candidate)
    {

        // Seat index of the first player from the rules helper. It is stored one-based in the
        // configuration below.
        int firstPlayer = PERulesHelper.GetFirstPlayer(candidate.Configuration);

        GameConfiguration configuration = new GameConfiguration();
        configuration.name = PlayRealManager.Instance.Persistence.ConnectedPlayer.name;
        configuration.rated = candidate.PlayRealAdditionalConfigs.isRanked;
        // Minimum and maximum are both the configured count, so the game waits until exactly that
        // many seats are filled.
        configuration.min_players = candidate.PlayerNum;
        configuration.max_players = candidate.PlayerNum;
        configuration.game_mode = GameConfiguration.GameMode.collaborative;
        // timeLimitIndex must be a valid index into the shared TimeLimits table.
        configuration.timeout = DataManager.GameConfiguration.TimeLimits[candidate.PlayRealAdditionalConfigs.timeLimitIndex];
        configuration.first_player = firstPlayer + 1; //start from position 1
        // The data holds the random seed at offset 0, the available potions at offset 4, the AI
        // blocks from offset 8 and the multiplayer version last. startFocusedGame reads offsets 0
        // and 4 back as 4-byte integers.
        configuration.data = BitConverter.GetBytes(candidate.Configuration.randomSeed).
                                            MergeToNew(
                                            BitConverter.GetBytes(candidate.Configuration.availablePotions)).
                                            MergeToNew(
                                            getAIbyteConfiguration(candidate.GamePlayers)).
                                            MergeToNew(
                                            BitConverter.GetBytes(DataManager.GameConfiguration.MultiplayerVersion));
        // With no invited buddies (null or empty), a game is created with an empty password.
        // Otherwise an invitation game is created for the buddy ids.
        if (candidate.PlayRealAdditionalConfigs.invitedBuddys == null || candidate.PlayRealAdditionalConfigs.invitedBuddys.Length == 0)
        {
           lobbyLogic.CreateOnlineGame(configuration, String.Empty);
        }
        else
        {
            lobbyLogic.CreateInvitationGame(configuration, new List<int>(candidate.PlayRealAdditionalConfigs.invitedBuddys));
        }
        // Opens the details popup with no server details yet, so it starts in the Creating state
        // until the creation or start events fill it in.
        openOnlineMatchDetails(candidate, null);
    }

    /// <summary>
    /// Builds a display GameInstance with one seat per configuration.min_players. Each seat covered
    /// by details.players is filled according to its kind: local player, hot-swapped player shown
    /// as easy AI, bot whose level comes from the data blocks, invited player, or ordinary online
    /// player. The remaining seats become placeholders with id -1 and the open-slot coat.
    /// </summary>
    private GameInstance createGameInstance(IGameDetails details)
    {
        GameInstance game = new GameInstance((int)details.configuration.min_players, GameInstance.GameType.singleplayer);
        // The constructor is given singleplayer, but the type is overwritten right away with the
        // waiting-configuration multiplayer type.
        game.Type = GameInstance.GameType.multiplayer_waiting_configuration;

        StatusReport currentStatus = details as StatusReport;

        game.PlayRealAdditionalConfigs = new PlayRealGameConfiguration(){isRanked = details.configuration.rated};
        // Any StatusReport marks the game for resuming; an invitation report turns this back off
        // below.
        game.ShouldResume = currentStatus != null ? true : false;

        // Counts the bots seen so far, so the nth bot reads the nth AI block: the first at offset
        // 8, the second at offset 12.
        int aiBytesIndex = 0;
        for (int i = 0; i < game.PlayerNum; ++i)
        {
            if (i < details.players.Count)
            {
                Player player = details.players[i];
                if (player.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id)
                {
                    PEXPlayer loggedPlayer = game.AddPlayer(player.w_w_w_id, player.name, PlayerType.Human_Local, player.id, true);
                    loggedPlayer.CoatOfArms = CoatOfArms.custom;
                    loggedPlayer.CustomCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(player);
                }
                else
                if (player.hot_swapped)
                {
                    PEXPlayer pexPlayer = game.AddPlayer(player.w_w_w_id, player.name, PlayerType.AI_EASY, player.id, true);

                    if (player.avatar != null)
                    {
                        pexPlayer.CoatOfArms = CoatOfArms.custom;
                        pexPlayer.CustomCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(player);
                    }
                    else
                    {
                        pexPlayer.CoatOfArms = CoatOfArms.robot;
                    }
                }
                else
                if (player.is_bot)
                {
                    string name = String.Empty;
                    int aiLevel;
                    try
                    {
                        // The index advances even when the read fails. On
                        // ArgumentOutOfRangeException the bot is treated as easy.
                        aiLevel = BitConverter.ToInt32(details.configuration.data, 8 + 4 * aiBytesIndex++);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        Debug.LogWarning("Catched missing AI configuration for online game");
                        aiLevel = (int)PlayerType.AI_EASY;
                    }

                    // Any level other than AI_HARD, a zero padding block included, gets the easy
                    // name.
                    switch (aiLevel)
                    {
                        case (int)PlayerType.AI_EASY:
                        default:
                            name = LocalizationManager.LocalizedString("AI_NAME_EASY");
                            break;
                        case (int)PlayerType.AI_HARD:
                            name = LocalizationManager.LocalizedString("AI_NAME_HARD");
                            break;
                    }

                    PEXPlayer pexPlayer = game.AddPlayer(player.w_w_w_id, name, aiLevel, player.id, true);
                    // Bots get coats starting from `dragon_ai`, offset by seat id. For example, seat id 1
                    // gives `dragon_ai` and seat id 2 gives the coat after it.
                    pexPlayer.CoatOfArms = (CoatOfArms)((int)CoatOfArms.dragon_ai + (int)player.id - 1);
                }
                else
                if (currentStatus != null && currentStatus.status == GameStatus.invitation)
                {
                    // Invitations are never resumed. The inviter and players whose confirmation is
                    // accepted appear as online humans. Players whose confirmation is not
                    // accepted, or who have none, appear as pending invites.
                    game.ShouldResume = false;

                    InvitationDetails.Confirmation confirmation = currentStatus.invitation.confirmation.Find(c => c.player_id == player.id);
                    PEXPlayer pexPlayer = null;
                    if (currentStatus.invitation.invited_by == player.id)
                    {
                        bool isFriend = LobbyPersistence.IsBuddy(player.w_w_w_id);
                        pexPlayer = game.AddPlayer(player.w_w_w_id, player.name, PlayerType.Human_Online, player.id, isFriend);
                        pexPlayer.CoatOfArms = CoatOfArms.placeholder;
                    }
                    else
                    if (confirmation != null)
                    {
                        if (confirmation.accepted)
                        {
                            bool isFriend = LobbyPersistence.IsBuddy(player.w_w_w_id);
                            pexPlayer = game.AddPlayer(player.w_w_w_id, player.name, PlayerType.Human_Online, player.id, isFriend);
                            pexPlayer.CoatOfArms = CoatOfArms.placeholder;
                        }
                        else
                        {
                            bool isFriend = LobbyPersistence.IsBuddy(player.w_w_w_id);
                            pexPlayer = game.AddPlayer(player.w_w_w_id, player.name, PlayerType.Pending_invite, player.id, isFriend);
                            pexPlayer.CoatOfArms = CoatOfArms.placeholder;
                        }
                    }
                    else
                    {
                        bool isFriend = LobbyPersistence.IsBuddy(player.w_w_w_id);
                        pexPlayer = game.AddPlayer(player.w_w_w_id, player.name, PlayerType.Pending_invite, player.id, isFriend);
                        pexPlayer.CoatOfArms = CoatOfArms.placeholder;
                    }

                    // An avatar replaces the placeholder coat in every invitation case.
                    if (player.avatar != null)
                    {
                        pexPlayer.CustomCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(player);
                        pexPlayer.CoatOfArms = CoatOfArms.custom;
                    }
                }
                else
                {
                    bool isFriend = LobbyPersistence.IsBuddy(player.w_w_w_id);
                    PEXPlayer pexPlayer = game.AddPlayer(player.w_w_w_id, player.name, PlayerType.Human_Online, player.id, isFriend);
                    
                    if (player.avatar != null)
                    {
                        pexPlayer.CustomCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(player);
                        pexPlayer.CoatOfArms = CoatOfArms.custom;
                    }
                    else
                    {
                        pexPlayer.CoatOfArms = CoatOfArms.placeholder;
                    }
                }
            }
            else
            {
                // Seats past the listed players are open slots waiting for someone to join.
                PEXPlayer openSlot = game.AddPlayer(-1, LocalizationManager.LocalizedString("ONLINE_OPEN_TEXT_WAITINGPLAYER"), PlayerType.Placeholder, 0, false);
                openSlot.CoatOfArms = CoatOfArms.openSlot;
            }
        }

        return game;
    }

    /// <summary>
    /// Opens the details for a list slot, building a fresh GameInstance from the slot's details.
    /// </summary>
    private void openOnlineMatchDetails(OnlineGameListSlot slot)
    {
        IGameDetails gameToDetail = slot.GameDetails;

        openOnlineMatchDetails(createGameInstance(gameToDetail), gameToDetail);
    }

    private void openOnlineMatchDetails(GameInstance game, IGameDetails details)
    {
        // Replaces any previous details logic, so the handlers of an earlier game are disposed.
        // The starting state is picked as follows: null details give Creating; a game listing the
        // local player gives WaitingOtherPlayers and is marked joined; an open game without the
        // local player is Joinable; a StatusReport without the local player stays
        // WaitingOtherPlayers.
        state = State.GameDetails_waiting;

        if (flowLogic.onlineGameDetails != null)
        {
            flowLogic.onlineGameDetails.Dispose();
        }
        flowLogic.onlineGameDetails = new PopupOnlineGameDetailsLogic(ui.onlineGameDetails);
        flowLogic.onlineGameDetails.DeleteRequest += forfaitFocused;
        flowLogic.onlineGameDetails.ConfirmRequest += confirmFocused;

        PopupOnlineGameDetailsLogic.GameState detailState = PopupOnlineGameDetailsLogic.GameState.Creating;
        if (details != null)
        {
            if (details.players != null && LobbyPersistence.PresenceMonitor != null)
            {
                // Every listed player's id is added to the presence monitor's list.
                LobbyPersistence.PresenceMonitor.AddToMonitorList(details.players.ConvertAll(p => p.w_w_w_id));
            }

            detailState = PopupOnlineGameDetailsLogic.GameState.WaitingOtherPlayers;
            if (details.players != null && details.players.FindIndex(p => p.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id) != -1)
            {
                flowLogic.onlineGameDetails.IsJoined = true;
            }
            else
            {
                if (!(details is StatusReport))
                {
                    detailState = PopupOnlineGameDetailsLogic.GameState.Joinable;
                }
            }
        }

        // Prepare runs before UpdateGameDetails, and the open trigger fires last, once the popup
        // has its data.
        flowLogic.onlineGameDetails.Prepare(game, detailState, lobbyLogic.LoggedPlayerDoWId);
        flowLogic.onlineGameDetails.UpdateGameDetails(details);
        flow.SetTrigger("ACTION_openPublicMatchDetails");
    }
    #endregion

    #region  LOBBY EVENTS
    /// <summary>
    /// The refresh coroutine is started only once per registration; Deregister stops it and clears
    /// the handle.
    /// </summary>
    private void LobbyLogic_LobbyEntered()
    {
        if (personalGamesUpdater == null)
        {
            personalGamesUpdater = StartCoroutine(MyGamesRefreshRoutine());
        }
    }

    private void LobbyLogic_LobbyExited()
    {

    }

    /// <summary>
    /// Calls WhatsNewPussycat every 10 seconds for as long as the coroutine runs. It ends only when
    /// Deregister calls StopCoroutine.
    /// </summary>
    private IEnumerator MyGamesRefreshRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(10f);
            // Skips the call once lobbyLogic has been cleared.
            if (lobbyLogic != null)
            {
                lobbyLogic.WhatsNewPussycat();
            }
        }
    }

    private void LobbyGameLogic_LobbyOpenGameListEvent(GameList gameList)
    {
        // Replaces the cached open list with the server's list and redraws it.
        List<IGameDetails> games = gameList.games.ConvertAll<IGameDetails>(delegate(GameDetails sr) { return sr; });
        LobbyPersistence.UpdateOpenGameList(games);
        graphic.RefreshOpenGameList();
    }

    private void LobbyGameLogic_LobbyResumeGameListEvent(List<StatusReport> statusReports)
    {
        // If the details popup shows a game found in the report list, that popup's details are
        // refreshed. A game still unstarted while the popup waits for other players becomes
        // startable, and another poll is sent.
        if (state == State.GameDetails_waiting && flowLogic.onlineGameDetails.GameDetails != null)
        {
            StatusReport doubleCheckDetails = statusReports.Find(sr => flowLogic.onlineGameDetails.GameDetails.game_id == sr.game_id);
            if (doubleCheckDetails != null)
            {
                if (flowLogic.onlineGameDetails.State == PopupOnlineGameDetailsLogic.GameState.WaitingOtherPlayers && 
                    doubleCheckDetails.status == GameStatus.unstarted)
                {
                    flowLogic.onlineGameDetails.CanStart = true;
                    lobbyLogic.WhatsNewPussycat();
                }
                flowLogic.onlineGameDetails.UpdateGameDetails(doubleCheckDetails);
            }
        }
        LobbyPersistence.UpdateOngoingGameList(statusReports);
        // Abort requests are confirmed automatically for the local player's seat in each game. One
        // extra poll follows, so the list reflects the confirmations.
        List<StatusReport> abortRequests = statusReports.FindAll(sr => sr.status == GameStatus.abort_requested);
        foreach (StatusReport abortSR in abortRequests)
        {
            lobbyLogic.ConfirmAbort(abortSR.game_id, abortSR.players.Find(p => p.w_w_w_id == lobbyLogic.LoggedPlayerDoWId).id);
        }
        graphic.RefreshOngoingGameList();
        if (abortRequests.Count > 0)
        {
            lobbyLogic.WhatsNewPussycat();
        }
    }

    private void LobbyGameLogic_LobbyNewPlayerEvent(LobbyNewPlayerRequest lobbyNewPlayerRequest)
    {
        // Only the game shown in a waiting details popup is updated. Its players are reloaded
        // before its details.
        if (state == State.GameDetails_waiting && flowLogic.onlineGameDetails.GameDetails.game_id == lobbyNewPlayerRequest.game.game_id)
        {
            flowLogic.onlineGameDetails.LoadPlayers(lobbyNewPlayerRequest.game.players);
            flowLogic.onlineGameDetails.UpdateGameDetails(lobbyNewPlayerRequest.game);
        }
    }

    private void LobbyGameLogic_LobbyPlayerLeftGameEvent(LobbyPlayerLeftGameRequest leavingPlayer)
    {
        // Uses the same game match as for a new player, but first removes the leaving player by
        // id.
        if (state == State.GameDetails_waiting && flowLogic.onlineGameDetails.GameDetails != null &&
            flowLogic.onlineGameDetails.GameDetails.game_id == leavingPlayer.game.game_id)
        {
            flowLogic.onlineGameDetails.RemovePlayer(leavingPlayer.leaving_player.w_w_w_id);
            flowLogic.onlineGameDetails.UpdateGameDetails(leavingPlayer.game);
        }
    }

    private void LobbyGameLogic_LobbyJoinDeniedEvent(LobbyJoinDeniedRequest lobbyJoinDeniedRequest)
    {
        // Closes any open popup before showing the error, unless the focus is already on the
        // lobby. WarningPopup holds focus until a button returns it to Lobby.
        if (state != State.Lobby)
        {
            flow.SetTrigger("ACTION_back");
        }
        state = State.WarningPopup;

        string messageKey = "DOW_GENERICERROR";
        // TryGetValue writes null to messageKey on a miss, which is why the generic key is set
        // again. Only mapped messages are formatted with the cause, so their text can insert the
        // cause's name at a {0} placeholder; the generic text is shown as it is.
        bool keyFound = lobbyJoinErrorMsg.TryGetValue(lobbyJoinDeniedRequest.cause, out messageKey);
        if (!keyFound)
        {
            messageKey = "DOW_GENERICERROR";
        }
        messageKey = LocalizationManager.LocalizedString(messageKey);
        if (keyFound)
        {
            messageKey = string.Format(messageKey, lobbyJoinDeniedRequest.cause);
        }

        GenericPopup errorPopup = DataManager.GraphicResources.InstantiateWarningPopup(graphic.GetComponent<RectTransform>(), LocalizationManager.LocalizedString("POPUP_ERROR_TITLE"), messageKey, false);
        errorPopup.ButtonPressed += delegate (int bIndex)
        {
            state = State.Lobby;
            errorPopup.Dispose();
        };
    }

    private void LobbyGameLogic_InvitationQueueUpdatedEvent(List<StatusReport> invitationLists)
    {
        // Replaces the cached invitations with the server queue and updates the badge count.
        LobbyPersistence.Invitations = invitationLists.ConvertAll<IGameDetails>(delegate(StatusReport sr) { return sr; });
        graphic.SetInvitesNotification(LobbyPersistence.InvitationsQueueLength);
    }

    private void LobbyGameLogic_InvitationArrivedEvent(GameCreatedRequest invitationContent)
    {
        IGameDetails details = invitationContent.details;
        // Adds a single arrived invitation and updates the badge.
        LobbyPersistence.AddInvitation(invitationContent);
        graphic.SetInvitesNotification(LobbyPersistence.InvitationsQueueLength);
    }

    private void LobbyGameLogic_InvitationAcceptedEvent(long gameId, Player player)
    {
        // If the details popup is waiting, the acceptance is applied only when it matches the game
        // shown. In the lobby, only the local player's own acceptance matters: it opens that
        // invitation's details, which completes an accept sent from the invitations popup.
        if (state == State.GameDetails_waiting && flowLogic.onlineGameDetails != null)
        {
            if (flowLogic.onlineGameDetails.GameDetails.game_id == gameId)
            {
                flowLogic.onlineGameDetails.ConfirmBuddyParticipation(player);
            }
        }
        else
        if (state == State.Lobby)
        {
            if (player.w_w_w_id == lobbyLogic.Persistence.ConnectedPlayer.w_w_w_id)
            {
                var invitation = LobbyPersistence.GetInvitation(gameId);
                openOnlineMatchDetails(createGameInstance(invitation), invitation);
            }
        }
    }

    private void LobbyGameLogic_InvitationRejectedEvent(long gameId, Player player)
    {
        // A rejection of the game shown closes its details and shows a warning; dismissing it
        // returns to the lobby and polls again. In the lobby a rejection only triggers a poll, and
        // in any other state it is ignored.
        if (state == State.GameDetails_waiting && flowLogic.onlineGameDetails != null && flowLogic.onlineGameDetails.GameDetails.game_id == gameId)
        {
            flow.SetTrigger("ACTION_back");
            state = State.WarningPopup;
            GenericPopup warningPopup = graphic.GetWarningPopup(LocalizationManager.LocalizedString("REJECTED_INVITE_TITLE"), LocalizationManager.LocalizedString("REJECTED_INVITE_MESSAGE"));
            warningPopup.ButtonPressed += delegate (int bIndex)
            {
                state = State.Lobby;
                warningPopup.Dispose();
                lobbyLogic.WhatsNewPussycat();
            };
        }
        else
        if (state == State.Lobby)
        {
            lobbyLogic.WhatsNewPussycat();
        }
    }

    private void LobbyGameLogic_OnlinePlayerStats(List<SmallPlayer> onlinePlayersList)
    {
        // Only the number of players online is shown.
        graphic.RefreshOnlinePlayerStatistics(onlinePlayersList.Count);
    }

    private void invitationGameCreatedEventReceived(IGameDetails details)
    {
        // Marks the game shown in a waiting details popup as created and passes the server details
        // to it; gameCreatedEventReceived does the same.
        if (state == State.GameDetails_waiting)
        {
            flowLogic.onlineGameDetails.IsCreated = true;
            flowLogic.onlineGameDetails.UpdateGameDetails(details);  
        }
    }

    private void gameCreatedEventReceived(IGameDetails details)
    {
        if (state == State.GameDetails_waiting)
        {
            flowLogic.onlineGameDetails.IsCreated = true;
            flowLogic.onlineGameDetails.UpdateGameDetails(details);
        }
    }

    private void startGameRequestReceived(IGameDetails details)
    {       
        // The server reports that the game can start. Persistence is updated first, then the
        // details popup becomes startable. A popup still in Creating is also marked created and
        // given the server's player list. The open list is redrawn afterwards.
        if (state == State.GameDetails_waiting)
        {
            lobbyLogic.UpdatePersistence(details);

            if (flowLogic.onlineGameDetails.State == PopupOnlineGameDetailsLogic.GameState.WaitingOtherPlayers)
            {
                flowLogic.onlineGameDetails.UpdateGameDetails(details);// because we are a player, something has changed
                flowLogic.onlineGameDetails.CanStart = true;
            }
            else
            {
                if (flowLogic.onlineGameDetails.State == PopupOnlineGameDetailsLogic.GameState.Creating)
                {
                    flowLogic.onlineGameDetails.IsCreated = true;
                    flowLogic.onlineGameDetails.LoadPlayers(details.players);
                }

                flowLogic.onlineGameDetails.UpdateGameDetails(details);
                flowLogic.onlineGameDetails.CanStart = true;
                
            }
            graphic.RefreshOpenGameList();
        }
    } 

    private void disconnectedEvent()
    {
        // A repeated disconnect event while one is being handled does nothing.
        if (disconnecting)
        {
            return;
        }
        disconnecting = true;

        if (state == State.Invitations)
        {
            ui.invitationReceivedPopup.OnClosePopup();
        }
        // With disconnecting set, these forced Close calls take their network branch and return to
        // Lobby when their popup has focus; in any other state they change nothing.
        flowUpdateOnlineGameDetails(PopupNewGameGraphic.FlowUpdates.Close);
        flowUpdateOnlineNewGame(PopupNewGameGraphic.FlowUpdates.Close);
        lobbyLogic.ClearPersistence();

        // Only one reconnection popup is built. Its first button is hidden so it cannot be
        // dismissed, and the zero offsets stretch it over this object's transform.
        if (ui.reconnectionPopupRoot == null)
        {
            RectTransform disconnectPopupPrefab = Resources.Load<RectTransform>("LobbyPrefabs/Popup_reconnecting");
            ui.reconnectionPopupRoot = Instantiate<RectTransform>(disconnectPopupPrefab);
            GenericPopup warningPopup = ui.reconnectionPopupRoot.GetComponentInChildren<GenericPopup>();
            warningPopup.Message = LocalizationManager.LocalizedString("RECONNECTION_MESSAGE");
            warningPopup.popupButtons[0].gameObject.SetActive(false);

            ui.reconnectionPopupRoot.SetParent(this.transform);
            ui.reconnectionPopupRoot.localScale = Vector3.one;
            ui.reconnectionPopupRoot.localPosition = Vector3.zero;
            ui.reconnectionPopupRoot.offsetMin = Vector2.zero;
            ui.reconnectionPopupRoot.offsetMax = Vector2.zero;

        }

        // Cleared right away, so the flag only affects the calls made above.
        disconnecting = false;
    }

    /// <summary>
    /// The reconnection popup is removed in both outcomes. On success, only Reconnection_failure is
    /// reset to Lobby and other states are kept. On failure, an error popup becomes
    /// reconnectionPopupRoot; its button logs a network-error return, clears the manager and
    /// reloads scene 1.
    /// </summary>
    private void reconnectionEvent(bool reconnected)
    {
        if (ui.reconnectionPopupRoot != null)
        {
            ui.reconnectionPopupRoot.GetComponentInChildren<GenericPopup>().Dispose();
            Destroy(ui.reconnectionPopupRoot.gameObject);
        }

        if (reconnected)
        {
            if (state != State.Lobby)
            {
                if (state == State.Reconnection_failure)
                {
                    state = State.Lobby;
                }
            }
        }
        else
        {
            state = State.Reconnection_failure;
            GenericPopup popupConnectionError = graphic.GetWarningPopup(LocalizationManager.LocalizedString("POPUP_ERROR_TITLE"), LocalizationManager.LocalizedString("DOW_ERROR_NOCONNECTION"));
            ui.reconnectionPopupRoot = popupConnectionError.GetComponent<RectTransform>();
            popupConnectionError.ButtonPressed += delegate (int bIndex)
            {
                PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.MAIN_MENU, PEXAmplitude.ScreenEntry.BACK_NETWORK_ERROR);
                PlayRealManagerStaticExt.ClearAndPrepareForReload();
                SceneManager.LoadSceneAsync(1);
            };
        }
    }
    #endregion

    public void Back()
    {
        // In the lobby, Back exits only if an Exit handler is set, deregistering first and passing
        // state Lobby, which is 0 (ExitCondition_Back). From the invitations popup it returns
        // focus and unsubscribes; in other states it does nothing.
        if (state == State.Lobby && Exit != null)
        {
            PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.MAIN_MENU, PEXAmplitude.ScreenEntry.BACK);
            Deregister();
            Exit((int)state);
        }
        else if (state == State.Invitations)
        {
            state = State.Lobby;
            // A new delegate built on the same method and target removes the earlier subscription,
            // because delegates compare by target and method.
            ui.invitationReceivedPopup.FlowUpdateRequest -= new Action<PopupInvitationGraphic.FlowUpdates>(invitationPopupFlowUpdateRequest);
        }
    }

    #region Interactions
    public void InteractionOccurredCreateNewGame()
    {
        // Only from the lobby. Any previous configuration logic is disposed, then a new one is
        // bound to the popup with the local player's name and id. Prepare runs before the open
        // trigger.
        if (state == State.Lobby)
        {
            PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY_NEW_GAME, PEXAmplitude.ScreenEntry.ONLINE_CONFIGURE_NEW_GAME);
            state = State.NewGameConfiguration;
            if (flowLogic.newGameConfiguration != null)
            {
                flowLogic.newGameConfiguration.Dispose();
            }
            flowLogic.newGameConfiguration = new PopupNewOnlineGameLogic(new PopupNewOnlineGameLogic.LoggedPlayerInfo()
            {
                name = PlayRealManager.Instance.Persistence.ConnectedPlayer.name,
                dowId = PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id
            },
            ui.newGameConfiguration);
            flowLogic.newGameConfiguration.AddBuddyRequest += newGameAddBuddyRequest;
            flowLogic.newGameConfiguration.Prepare();
            flow.SetTrigger("ACTION_openNewGameConfig");
        }
    }

    public void InteractionOccurredOpenFilters(bool active)
    {
        // Opening needs active and Lobby. While the popup is open, any call closes it, whatever
        // active is. The change handler is subscribed only while the popup is shown.
        if (active && state == State.Lobby)
        {
            state = State.Filters;
            ui.filtersPopup.FiltersValuesChanged += filterValueChanged;
            ui.filtersPopup.Show(graphic.FiltersRankedValue, graphic.FiltersTimeSpanValue);
        }
        else if (state == State.Filters)
        {
            ui.filtersPopup.FiltersValuesChanged -= filterValueChanged;
            state = State.Lobby;
            ui.filtersPopup.Hide();
        }
    }

    public void InteractionOccurredOpenInvites(bool active)
    {
        // Opens only while the queue holds at least one invitation. While the popup is open, a
        // call closes it through OnClosePopup; the state is not changed here.
        if (active && state == State.Lobby && LobbyPersistence.InvitationsQueueLength > 0)
        {
            state = State.Invitations;
            ui.invitationReceivedPopup.FlowUpdateRequest += new Action<PopupInvitationGraphic.FlowUpdates>(invitationPopupFlowUpdateRequest);
            ui.invitationReceivedPopup.Prepare(LobbyPersistence.GetInvitation(-1L));
        }
        else if (state == State.Invitations)
        {
            ui.invitationReceivedPopup.OnClosePopup();
        }
    }

    private void invitationPopupFlowUpdateRequest(PopupInvitationGraphic.FlowUpdates fUpdate)
    {
        // Cancel drops the invitation locally, updates the badge and declines it on the server.
        // Accept only sends the acceptance; the details open later in the acceptance handler, once
        // focus is back on Lobby. Every update, other kinds included, returns focus to Lobby and
        // unsubscribes.
        if (state == State.Invitations)
        {
            if (fUpdate == PopupInvitationGraphic.FlowUpdates.Cancel)
            {
                LobbyPersistence.RemoveInvitation((ui.invitationReceivedPopup.DisplayedInvitation as StatusReport).game_id);
                graphic.SetInvitesNotification(LobbyPersistence.InvitationsQueueLength);
                lobbyLogic.DeclineInvitation(ui.invitationReceivedPopup.DisplayedInvitation as StatusReport);
            }
            else
            if (fUpdate == PopupInvitationGraphic.FlowUpdates.Accept)
            {
                lobbyLogic.AcceptInvitation(ui.invitationReceivedPopup.DisplayedInvitation as StatusReport);
            }

            state = State.Lobby;
            ui.invitationReceivedPopup.FlowUpdateRequest -= new Action<PopupInvitationGraphic.FlowUpdates>(invitationPopupFlowUpdateRequest);
        }
    }

    private void newGameAddBuddyRequest()
    {
        if (state == State.NewGameConfiguration)
        {
            state = State.NewGameConfiguration_addBuddy;
            // A new buddy list logic is bound each time, and the list is shown with the buddy ids
            // already added to the game.
            flowLogic.buddyList = new BuddyListLogic(ui.addBuddyGraphic.ui.graphic);
            ui.addBuddyGraphic.Prepare();
            flowLogic.buddyList.Show(flowLogic.newGameConfiguration.AddedBuddysDowIds());
            flow.SetTrigger("ACTION_openBuddyList");
        }
    }

    private void filterValueChanged(int rankedFilterValue, int timeSpanFilterValue)
    {
        // The list and the filter label are redrawn only when at least one value changed.
        bool dirty = false;
        if (graphic.FiltersRankedValue != rankedFilterValue)
        {
            graphic.FiltersRankedValue = rankedFilterValue;
            dirty = true;
        }
        if (graphic.FiltersTimeSpanValue != timeSpanFilterValue)
        {
            graphic.FiltersTimeSpanValue = timeSpanFilterValue;
            dirty = true;
        }

        if (dirty)
        {
            graphic.RefreshOpenGameList();
            graphic.RefreshFilterDescriptionLabel();
        }
    }
    #endregion

    #region Game Flow
    private void startFocusedGame()
    {
        // Prepares the game shown and hands it to gameplay. The invitation is then removed,
        // persistence is updated and the seats are matched to the server players before loading.
        GameInstance game = flowLogic.onlineGameDetails.GameInstance;
        // A seed of -1 is replaced by the seed and potions stored in the first 8 bytes of the
        // server data, the layout written by createNewOnlineGame. It is skipped when there are no
        // details or no data.
        if (game.Configuration.randomSeed == -1)
        {
            IGameDetails details = flowLogic.onlineGameDetails.GameDetails;
            if (details != null)
            {
                if(details.configuration.data != null)
                {
                    PEDRulezConfiguration cfg = game.Configuration;
                    cfg.randomSeed = BitConverter.ToInt32(details.configuration.data.SubArray(0, 4), 0);
                    cfg.availablePotions = BitConverter.ToInt32(details.configuration.data, 4);
                    game.Configuration = cfg;
                }
            }
        }

        // Removal runs for every start, not only for invitations, and the badge count is refreshed
        // after it.
        LobbyPersistence.RemoveInvitation(flowLogic.onlineGameDetails.GameDetails.game_id);
        graphic.SetInvitesNotification(LobbyPersistence.InvitationsQueueLength);

        lobbyLogic.UpdatePersistence(flowLogic.onlineGameDetails.GameDetails);
        matchGameToDetailsPlayers(game, flowLogic.onlineGameDetails.GameDetails);

        // Both branches set the same type and match id. Only a resumed game calls ResumeSyncGame
        // before CurrentGameLocalPlayerId is read.
        if (game.ShouldResume)
        {
            game.Type = GameInstance.GameType.multiplayer_waiting_configuration;
            lobbyLogic.ResumeSyncGame(flowLogic.onlineGameDetails.GameDetails);
            game.PlayerMatchId = lobbyLogic.CurrentGameLocalPlayerId;
        }
        else
        {
            game.Type = GameInstance.GameType.multiplayer_waiting_configuration;
            game.PlayerMatchId = lobbyLogic.CurrentGameLocalPlayerId;
        }

        loadGameplay(game);
    }

    private void matchGameToDetailsPlayers(GameInstance game, IGameDetails details)
    {
        // Overwrites seat i with server player i, using i as the in-game id. The local player
        // becomes Human_Local and counts as a friend; others are friends only if they are buddies.
        int currentPlayerDowId = PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id;

        for (int i = 0; i < details.players.Count; ++i)
        {
            Player player = details.players[i];

            int playerType = player.w_w_w_id == currentPlayerDowId ? PlayerType.Human_Local : PlayerType.Human_Online;
            bool isFriend = (LobbyPersistence.IsBuddy(player.w_w_w_id) || player.w_w_w_id == currentPlayerDowId);

            PEXPlayer pexPlayer;

            // A w_w_w_id of 0 keeps the seat's existing name and coat, so bots built by
            // createGameInstance keep theirs. Other players are given the dragon coat first, then
            // their avatar or the placeholder coat.
            if (player.w_w_w_id != 0)
            {
                pexPlayer = game.ReplacePlayer(i, player.w_w_w_id, player.name, playerType, i, isFriend, CoatOfArms.dragon);
            }
            else
            {
                pexPlayer = game.ReplacePlayer(i, player.w_w_w_id, game.GamePlayers[i].Name, playerType, i, true, game.GamePlayers[i].CoatOfArms);
            }

            if (player.w_w_w_id != 0)
            {
                if (player.avatar != null)
                {
                    pexPlayer.CustomCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(player);
                    pexPlayer.CoatOfArms = CoatOfArms.custom;
                }
                else
                {
                    pexPlayer.CoatOfArms = CoatOfArms.placeholder;
                }
            }
        }
    }
    #endregion

    #region Utility
    private void Deregister()
    {
        // Undoes the lobby data first: invitations are cleared with the badge, the polling
        // coroutine is stopped, the ongoing list is emptied and the back-button handler is
        // removed.
        if (LobbyPersistence.Invitations != null)
        {
            LobbyPersistence.Invitations.Clear();
            graphic.SetInvitesNotification(LobbyPersistence.InvitationsQueueLength);
        }

        if (personalGamesUpdater != null)
        {
            StopCoroutine(personalGamesUpdater);
            personalGamesUpdater = null;
        }
        LobbyPersistence.UpdateOngoingGameList(null);
        graphic.RefreshOngoingGameList();

        PEXAndroidBackButtonManager.Instance.BackButtonPressed -= AndroidBackCallback;

        // Only when a registration exists. The presence monitor is disposed, handlers are
        // unsubscribed, the lobby is left and the logic disposed. Resetting registrationDone lets
        // the next Enter register again, while Init's popup wiring is kept.
        if (lobbyLogic != null)
        {
            LobbyPersistence.PresenceMonitor.Dispose(true);
            LobbyPersistence.PresenceMonitor = null;

            lobbyLogic.LobbyEnteredEvent -= LobbyLogic_LobbyEntered;
            lobbyLogic.LobbyExitedEvent -= LobbyLogic_LobbyExited;
            lobbyLogic.LobbyOpenGameListEvent -= LobbyGameLogic_LobbyOpenGameListEvent;
            lobbyLogic.LobbyResumeGameListEvent -= LobbyGameLogic_LobbyResumeGameListEvent;
            lobbyLogic.InvitationQueueUpdatedEvent -= LobbyGameLogic_InvitationQueueUpdatedEvent;
            lobbyLogic.InvitationArrivedEvent -= LobbyGameLogic_InvitationArrivedEvent;
            lobbyLogic.InvitationAcceptedEvent -= LobbyGameLogic_InvitationAcceptedEvent;
            lobbyLogic.InvitationRejectedEvent -= LobbyGameLogic_InvitationRejectedEvent;
            lobbyLogic.LobbyNewPlayerEvent -= LobbyGameLogic_LobbyNewPlayerEvent;
            lobbyLogic.LobbyPlayerLeftGameEvent -= LobbyGameLogic_LobbyPlayerLeftGameEvent;
            lobbyLogic.LobbyJoinDeniedEvent -= LobbyGameLogic_LobbyJoinDeniedEvent;
            lobbyLogic.GameCreatedEvent -= gameCreatedEventReceived;
            lobbyLogic.InvitationGameCreatedEvent -= invitationGameCreatedEventReceived;
            lobbyLogic.StartGameRequest -= startGameRequestReceived;
            lobbyLogic.DisconnectedEvent -= disconnectedEvent;
            lobbyLogic.ReconnectionEvent -= reconnectionEvent;
            lobbyLogic.ExitLobby();
            lobbyLogic.Dispose();
            registrationDone = false;
            lobbyLogic = null;
        }
    }

    private void AndroidBackCallback()
    {
        // Maps the hardware back button to the close action of the popup in focus. Filters close
        // by turning their toggle off, and details close only when the popup can be minimized.
        // States not listed, such as warnings and reconnection, ignore the button.
        switch (state)
        {
            case State.Lobby:
                Back();
                break;
            case State.Invitations:
                InteractionOccurredOpenInvites(false);
                break;
            case State.Filters:
                ui.filtersPopup.filtersToggle.isOn = false;
                break;
            case State.GameDetails:
            case State.GameDetails_waiting:
                if (ui.onlineGameDetails.CanBeMinimized)
                {
                    ui.onlineGameDetails.CloseRequest();
                }
                break;
            case State.NewGameConfiguration:
                ui.newGameConfiguration.CloseRequest();
                break;
            case State.NewGameConfiguration_potions:
                ui.potionSubsetConfiguration.CancelSubsetRequest();
                break;
            case State.NewGameConfiguration_addBuddy:
                ui.addBuddyGraphic.CancelRequest();
                break;
            case State.PromptForfeitGame:
                //could not go back, just answer
                break;

        }
    }

    private void loadGameplay(GameInstance game)
    {
        // Logs a continue or start entry depending on ShouldResume and gives the game to
        // LobbyPersistence. The lobby is then torn down before exiting with
        // ExitCondition_StartGame.
        PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.GAMEPLAY, game.ShouldResume ? PEXAmplitude.ScreenEntry.ONLINE_CONTINUE_GAME : PEXAmplitude.ScreenEntry.ONLINE_START_GAME);
        LobbyPersistence.LoadGame(game);
        Deregister();
        Exit(PEXOnlineLobbyFSSM.ExitCondition_StartGame);
    }
    #endregion
}
