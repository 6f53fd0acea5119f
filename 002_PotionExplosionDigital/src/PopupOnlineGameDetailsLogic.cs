/*
 * Drives the details popup for one online game, turning a local GameInstance and server reports
 * into the title, signed avatar, confirm/delete buttons and one slot per player. Prepare must run
 * first: it stores the game, caches the typed graphic, sets the opening state, builds the slots
 * and registers a presence callback. Later, UpdateGameDetails applies configuration bytes, active
 * player, scores and readiness from an IGameDetails, while LoadPlayers, RemovePlayer and
 * ConfirmBuddyParticipation reconcile the GameInstance players and the slots. The State setter
 * recomputes which buttons are offered. Dispose deregisters the presence callback and clears the
 * slots.
 */
using System;
using System.Collections.Generic;

using RentaBex.PlayReal.Plugin.Manager;
using com.zenmerix;
using com.zenmerix.async;
using PotionExplosionDigital.Rules;
using PEX.Extentions;


/// <summary>
/// Extends the new-game popup logic, reusing its slots array, FreeSlotIndex, Graphic and slot
/// helpers for an online game whose players come from the server.
/// </summary>
public class PopupOnlineGameDetailsLogic : PopupNewGameLogic
{
    /// <summary>
    /// Declared here, but nothing in this class raises it.
    /// </summary>
    public event System.Action AddBuddyRequest;
    /// <summary>
    /// Raised from onConfirmRequest when the graphic reports its confirm button.
    /// </summary>
    public event System.Action ConfirmRequest;
    public event System.Action DeleteRequest;

    /// <summary>
    /// Lifecycle of the game as seen from this popup; the transition setters below move only from
    /// Creating or Joinable to WaitingOtherPlayers, and from WaitingOtherPlayers to CanStart.
    /// </summary>
    public enum GameState
    {
        Unknown,
        Creating,
        Joinable,
        WaitingOtherPlayers,
        CanStart,
        InProgress
    }

    private GameState _state;
    public GameState State {
        get { return _state; }
        // Every assignment, even of the current value, recomputes the button flags, so callers
        // reassign State after IsInvitationGame changes. Deletion is offered only in Unknown,
        // WaitingOtherPlayers and InProgress, and never for invitation games. Minimizing is always
        // offered for invitation games; otherwise it is blocked in WaitingOtherPlayers and
        // CanStart.
        private set
        {
            _state = value;

            // Update graphic components
            ((PopupOnlineGameDetailsGraphic)Graphic).CanBeDeleted = 
                _state != GameState.Joinable && _state != GameState.Creating && _state != GameState.CanStart && !IsInvitationGame;

            ((PopupOnlineGameDetailsGraphic)Graphic).CanBeMinimized = IsInvitationGame || (_state != GameState.WaitingOtherPlayers &&
                !(_state == GameState.CanStart));
        }
    }

    /// <summary>
    /// Set by Prepare; LoadPlayers, RemovePlayer and ConfirmBuddyParticipation add, remove and
    /// rename its players.
    /// </summary>
    public GameInstance GameInstance { get; private set; }
    /// <summary>
    /// Last report given to UpdateGameDetails; the presence callback replays it, so it may still be
    /// null if no report has arrived yet.
    /// </summary>
    public IGameDetails GameDetails { get; private set; }
    /// <summary>
    /// Same object as Graphic, cast once in Prepare; it stays null until Prepare runs.
    /// </summary>
    private PopupOnlineGameDetailsGraphic dGraphic;

    /// <summary>
    /// Connected user's online id from Prepare; LoadPlayers and pexPlayer use it to spot the local
    /// player.
    /// </summary>
    private int localPlayerDoWId;
    /// <summary>
    /// Handle returned by RegisterDisplay, needed by Dispose to deregister the callback.
    /// </summary>
    private int presenceDisplaySerial;

    /// <summary>
    /// InProgress also counts as startable, so resumed games get the scores and token display in
    /// UpdateGameDetails.
    /// </summary>
    public bool CanStart {
        get { return State == GameState.CanStart || State == GameState.InProgress; }
        // The assigned value is not read: any assignment moves WaitingOtherPlayers to CanStart and
        // relabels the confirm button, and in every other state it does nothing.
        set {
            if (State == GameState.WaitingOtherPlayers)
            {
                State = GameState.CanStart;
                dGraphic.SetConfirmButtonLabel(LocalizationManager.LocalizedString("ONLINE_RESUME_BTN_CONFIRM"));
            }
        }
    }
    public bool IsCreated {
        get { return State != GameState.Creating; }
        set
        {
            // Only a true value in Creating has effect; the label then switches from the
            // creating-game message to the waiting-players message.
            if (State == GameState.Creating && value)
            {
                State = GameState.WaitingOtherPlayers;
                dGraphic.SetWaitingLabelValue(LocalizationManager.LocalizedString("ONLINE_OPENGAME_TEXT_WAITINGPLAYERS"));
            }
        }
    }
    public bool IsJoined
    {
        get { return State != GameState.Joinable; }
        set
        {
            // Only a true value in Joinable has effect, moving the game to WaitingOtherPlayers
            // just as IsCreated does.
            if (State == GameState.Joinable && value)
            {
                State = GameState.WaitingOtherPlayers;
                dGraphic.SetWaitingLabelValue(LocalizationManager.LocalizedString("ONLINE_OPENGAME_TEXT_WAITINGPLAYERS"));
            }
        }
    }
    /// <summary>
    /// Prepare derives it from the invited buddies in the game configuration, and UpdateGameDetails
    /// overwrites it with whether the report carries an invitation.
    /// </summary>
    public bool IsInvitationGame { get; set; }
    
    // CTOR
    public PopupOnlineGameDetailsLogic(PopupOnlineGameDetailsGraphic popupGraphic = null) : base(popupGraphic) {
        // Runs the State setter, so the graphic passed to the base constructor must already be a
        // PopupOnlineGameDetailsGraphic.
        State = GameState.Unknown;
    }

    /// <summary>
    /// The parameterless override does nothing; this popup is prepared through the overload that
    /// takes a game.
    /// </summary>
    public override void Prepare()
    {
    }

    /// <summary>
    /// Order matters: Graphic.Prepare runs before slots are added, and IsInvitationGame is computed
    /// before State is assigned because the State setter reads it.
    /// </summary>
    public void Prepare(GameInstance game, GameState openingState, int localPlayerDoWId)
    {
        this.localPlayerDoWId = localPlayerDoWId;
        GameInstance = game;
        Graphic.Prepare();
        //Common game configuration
        PlayRealGameConfiguration gameProperties = game.PlayRealAdditionalConfigs;
        dGraphic = (PopupOnlineGameDetailsGraphic)Graphic;

        IsInvitationGame = gameProperties.invitedBuddys != null && gameProperties.invitedBuddys.Length > 0;

        // Intialize game state
        State = openingState;

        // Resumed games take the resume title and all others the new-game title, whatever the
        // opening state.
        dGraphic.Title = LocalizationManager.LocalizedString(game.ShouldResume ? "ONLINE_RESUME_TITLE" : "ONLINE_NEWGAME_TITLE");

        // Prepare graphic state and elements with which the player interacts 
        if (openingState == GameState.Creating)
        {
            dGraphic.SetWaitingLabelValue(LocalizationManager.LocalizedString("ONLINE_LOADING_CREATING_GAME"));
        } 
        else if (openingState == GameState.Joinable)
        {
            dGraphic.SetConfirmButtonLabel(LocalizationManager.LocalizedString("ONLINE_OPENGAME_BTN_JOIN"));
        } 
        else if (game.ShouldResume)
        {
            // Creating and Joinable keep priority over resuming; any other opening state becomes
            // InProgress for a resumed game, so the CanStart branch below uses the first player as
            // the signed avatar.
            State = GameState.InProgress;
            dGraphic.SetConfirmButtonLabel(LocalizationManager.LocalizedString("ONLINE_RESUME_BTN_CONFIRM"));
        } 
        else if (openingState == GameState.WaitingOtherPlayers)
        {
            dGraphic.SetWaitingLabelValue(LocalizationManager.LocalizedString("ONLINE_OPENGAME_TEXT_WAITINGPLAYERS"));
        }
        else
        {
            // Reached for Unknown, CanStart and InProgress openings of games that are not resumed,
            // showing the generic error text.
            dGraphic.SetWaitingLabelValue(LocalizationManager.LocalizedString("DOW_GENERICERROR"));
        }

        // current signed user is considered as the host
        if (CanStart)
        {
            // When the game can start, the first entry of GamePlayers is treated as the host; an
            // empty first seat falls back to the invitation emblem.
            PEXPlayer host = game.GamePlayers[0];

            if (host != null)
            {
                Graphic.SetSignAvatar(host.CustomCoatOfArms, host.DOW_UID.ToString());
            }
            else
            {
                Graphic.ui.signGraphic.SetDisplayedCoatOfArms(CoatOfArms.invitation, string.Empty);
            }
        }
        else
        {
            // Before the game can start, the sign shows the invitation emblem for invitation games
            // and the placeholder emblem otherwise.
            Graphic.ui.signGraphic.SetDisplayedCoatOfArms(IsInvitationGame ? CoatOfArms.invitation : CoatOfArms.placeholder, null);
        }

        dGraphic.PrepareDetailsAdditionalFeatures(gameProperties.isRanked, 
            game.Configuration.availablePotions, game.PlayerNum + 2);

        // Handlers are attached on every Prepare call; onConfirmRequest and onDeleteRequest
        // forward them to this class's events.
        dGraphic.ConfirmRequest += onConfirmRequest;
        dGraphic.DeleteRequest += onDeleteRequest;

        // Initialize and prepare participants
        foreach (PEXPlayer player in game.GamePlayers)
        {
            if (player == null)
            {
                // An empty seat in GamePlayers still gets a local-player slot so slot indices
                // follow the player array order.
                addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.LocalPlayer));
            }
            else if (player.Type == PlayerType.Human_Local)
            {
                // The signed-in local human gets the logged-player slot with its presence forced
                // to Online.
                configureLoggedPlayerSlot(player, addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.LocalLoggedPlayer)));
            } 
            else if (player.Type == PlayerType.AI_HARD || player.Type == PlayerType.AI_EASY) 
            {
                configureAIPlayerSlot(player, addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.LocalAI)));
            }
            else if (player.Type == PlayerType.Placeholder)
            {
                // Open seats and online or invited humans share the OnlineOpponent slot type;
                // configureOnlinePlayerSlot tells them apart by player type.
                configureOnlinePlayerSlot(player, addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.OnlineOpponent)));
            }
            else if (player.Type == PlayerType.Human_Online || player.Type == PlayerType.Pending_invite)
            {
                configureOnlinePlayerSlot(player, addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.OnlineOpponent)));
            }
            else
            {
                configurePlayerSlot(player, addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.OnlineOpponent)));
            }
        }

        if (LobbyPersistence.PresenceMonitor != null)
        {
            // The callback refreshes the view from the stored GameDetails only while the popup is
            // visible, so presence changes of hidden popups are ignored.
            presenceDisplaySerial = ((PlayerPresenceLobbyMonitor)LobbyPersistence.PresenceMonitor)
                .RegisterDisplay(() => {
                    if (Graphic.IsVisible)
                    {
                        UpdateGameDetails(GameDetails);
                    }
                });

            // Starts watching the presence of every player id the game knows.
            LobbyPersistence.PresenceMonitor.AddToMonitorList(game.DoWIdArray);
        }
    }

    /// <summary>
    /// Applies a server report; a null or non-StatusReport argument skips the configuration bytes
    /// and takes the simpler slot refresh at the end.
    /// </summary>
    public void UpdateGameDetails(IGameDetails details)
    {

        // Update game configuration record
        GameDetails = details;
        int randomSeed = -1;
        int availablePotions = -1;

        if (details != null && details.configuration.data != null)
        {
            // Configuration data holds two ints: the random seed in bytes 0 to 3 and the available
            // potions in bytes 4 to 7, read in the machine byte order BitConverter uses.
            randomSeed = BitConverter.ToInt32(details.configuration.data.SubArray(0, 4), 0);
            availablePotions = BitConverter.ToInt32(details.configuration.data, sizeof(int));
            PotionConfiguration = availablePotions;
            // Configuration is read, changed and written back as a whole, so the new seed and
            // potions reach the GameInstance.
            PEDRulezConfiguration gameConfig = GameInstance.Configuration;

            gameConfig.randomSeed = randomSeed;
            gameConfig.availablePotions = availablePotions;
            GameInstance.Configuration = gameConfig;

            dGraphic.SetRemainingTime(details.configuration.timeout);
        }

        // Prepare players
        StatusReport srport = details as StatusReport;

        if (srport != null)
        {
            // game needs to be confirmed if an invitation has been sent
            IsInvitationGame = srport.invitation != null;
            // Reassigning the same value reruns the setter so the button flags follow the updated
            // IsInvitationGame.
            State = State; // udpdate GraphicStatus Interactibility

            // find active player which status contains the current one
            Player myself = srport.players.Find(p => p.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id);
            // Index of the report player whose id equals active_player; -1 if none matches.
            int activeIndex = srport.players.FindIndex(p => p.id == srport.active_player);

            // In a finished game whose outcome the local user has not seen, the local user's slot
            // is highlighted instead of the last active player.
            if (srport.status == GameStatus.Finished && srport.outcome_not_seen.Contains(myself.id))
            {
                activeIndex = srport.players.FindIndex(p => p.Equals(myself));
            }

            // Starts at int.MinValue so that, when no active player is found, no slot is marked
            // active below.
            int activeDoWID = int.MinValue;

            if (activeIndex != -1)
            {
                activeDoWID = srport.players[activeIndex].w_w_w_id;
                Graphic.SetSignAvatar(DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(srport.players[activeIndex]), srport.players[activeIndex].w_w_w_id.ToString());
            }
            else
            {
                if (IsInvitationGame && !CanStart)
                {
                    Graphic.ui.signGraphic.SetDisplayedCoatOfArms(CoatOfArms.invitation, null);
                }
                else if (srport.invitation != null)
                {
                    // Reached when no active player matches and an invitation exists, including
                    // invitation games that can start; this branch reads srport.invitation.invited_by.
                    var host = srport.players.Find(p => p.id == srport.invitation.invited_by);
                    Graphic.SetSignAvatar(DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(host), host.w_w_w_id.ToString());
                }
                else
                {
                    Graphic.ui.signGraphic.SetDisplayedCoatOfArms(CoatOfArms.placeholder, null);
                }
            }

            // In a startable game the first int of summary_data is shown as the remaining tokens;
            // the check ensures at least four bytes exist.
            if (CanStart && srport.summary_data != null && srport.summary_data.Length >= sizeof(int))
            {
                Graphic.ui.signGraphic
                    .UpdateRemainingTokens(BitConverter.ToInt32(srport.summary_data, 0));
            }

            // Only slots with an indexEntry are refreshed; the rest are skipped.
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i].indexEntry != null)
                {
                    var slotGraphic = (OnlineDetailsPlayerSlotGraphic)Graphic.Slot(i);
                    // A slot is active when its DoWId equals the active player's id found above.
                    slotGraphic.IsActivePlayer = slots[i].DoWId == activeDoWID;
                    if (LobbyPersistence.PresenceMonitor != null)
                    {
                        slotGraphic.PresenceStatus = (PlayerProfileSlotGraphic.OnlineStatus)LobbyPersistence.PresenceMonitor.GetPlayerPresenceState(slots[i].DoWId);
                    }

                    if (CanStart)
                    {
                        // Scores follow the token count, one int per slot: slot i reads bytes
                        // (i+1)*4 to (i+1)*4+3, so it needs a length of at least i*4+8. For
                        // example, slot 2 reads bytes 12 to 15 and needs 16 bytes; shorter data
                        // shows a score of 0.
                        if(srport.summary_data != null && srport.summary_data.Length > 0 && i*sizeof(int) + 2*sizeof(int) <= srport.summary_data.Length)
                            slotGraphic.SetScore = BitConverter.ToInt32(srport.summary_data, (i + 1) * sizeof(int));
                        else slotGraphic.SetScore = 0;
                    }
                    else 
                    {
                        // update other players confirmation
                        var currentPlayer = srport.players.Find(p => p.w_w_w_id == slots[i].DoWId);
                        // Bots never need to confirm, so their slots always show as ready.
                        if (currentPlayer != null && currentPlayer.is_bot)
                        {
                            slotGraphic.IsReadyToPlay = true;
                        }
                        else
                        {
                            // Readiness comes from the invitation's confirmation list when there is
                            // one, matching the slot's DoWId to a report player id.
                            slotGraphic.IsReadyToPlay = currentPlayer != null && (srport.invitation == null || srport.invitation.confirmation.Find(c => c.player_id == currentPlayer.id) != null);
                            if (slotGraphic.IsReadyToPlay)
                            {
                                // Confirmed players get the name from the report shown in their
                                // slot.
                                slotGraphic.OnPlayerNameChanged(currentPlayer.name);
                            }
                        }
                    }
                }
            }
        } 
        else
        {
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i].indexEntry != null)
                {
                    var slotGraphic = (OnlineDetailsPlayerSlotGraphic)Graphic.Slot(i);
                    slotGraphic.IsActivePlayer = false;
                    // Without a status report, nobody is shown ready in an invitation game;
                    // otherwise every slot except open ones counts as ready.
                    slotGraphic.IsReadyToPlay = IsInvitationGame ? false : slots[i].CoatOfArms != CoatOfArms.openSlot;
                    if (LobbyPersistence.PresenceMonitor != null)
                    {
                        slotGraphic.PresenceStatus = (PlayerProfileSlotGraphic.OnlineStatus)LobbyPersistence.PresenceMonitor.GetPlayerPresenceState(slots[i].DoWId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends an OnlineOpponent slot showing the waiting text and the open-slot emblem, with an
    /// avatar the user cannot select.
    /// </summary>
    void addWaitingPlayerSlot()
    {
        int openSlotIndex = addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.OnlineOpponent));
        slots[openSlotIndex].PlayerName = LocalizationManager.LocalizedString("ONLINE_OPEN_TEXT_WAITINGPLAYER");
        slots[openSlotIndex].CoatOfArms = CoatOfArms.openSlot;
        Graphic.Slot(openSlotIndex).SelectableAvatar = false;
    }

    /// <summary>
    /// Relies on Prepare having set dGraphic; deregistering with the stored serial stops the
    /// presence callback from touching this popup after it is gone.
    /// </summary>
    public override void Dispose() 
    {
        if(LobbyPersistence.PresenceMonitor != null)
        {
            ((PlayerPresenceLobbyMonitor)LobbyPersistence.PresenceMonitor).DeregisterDisplay(presenceDisplaySerial);
        }

        // remove event handlers
        dGraphic.Dispose();
        RemoveAllSlots();
    }


    /// <summary>
    /// Forwards the graphic's confirm click to ConfirmRequest; the null check covers the case with
    /// no subscribers.
    /// </summary>
    private void onConfirmRequest()
    {
        if (ConfirmRequest != null)
        {
            ConfirmRequest.Invoke();
        }
    }

    private void onDeleteRequest()
    {
        if (DeleteRequest != null)
        {
            DeleteRequest.Invoke();
        }
    }

    /// <summary>
    /// The custom emblem is loaded by the player's id with no URL, unlike the other slot setups
    /// that pass the player's download URL.
    /// </summary>
    void configureLoggedPlayerSlot(PEXPlayer loggedPlayer, int index)
    {
        // in online match we tie the online id of the player with its unique player index
        slots[index].PlayerName = loggedPlayer.Name;
        slots[index].DoWId = loggedPlayer.DOW_UID;

        if (loggedPlayer.CoatOfArms == CoatOfArms.custom)
        {
            slots[index].LoadCustomCoatOfArms(loggedPlayer.DOW_UID.ToString(), null);
        }
        else
        {
            slots[index].CoatOfArms = loggedPlayer.CoatOfArms;
        }

        if (LobbyPersistence.PresenceMonitor != null)
        {
            var slotGraphic = (OnlineDetailsPlayerSlotGraphic)Graphic.Slot(index);
            slotGraphic.PresenceStatus = PlayerProfileSlotGraphic.OnlineStatus.Online;
        }
    }

    /// <summary>
    /// The emblem is stored before the custom check, so a custom slot keeps CoatOfArms.custom while
    /// its image is loaded from the player's URL.
    /// </summary>
    void configurePlayerSlot(PEXPlayer player, int index)
    {
        // in online match we tie the online id of the player with its unique player index
        slots[index].PlayerName = player.Name;
        slots[index].DoWId = player.DOW_UID;
        slots[index].CoatOfArms = player.CoatOfArms;

        if (player.CoatOfArms == CoatOfArms.custom)
        {
            slots[index].LoadCustomCoatOfArms(player.DOW_UID.ToString(), player.CustomCoatOfArms);
        }

        if (LobbyPersistence.PresenceMonitor != null)
        {
            var slotGraphic = (OnlineDetailsPlayerSlotGraphic)Graphic.Slot(index);
            slotGraphic.PresenceStatus = (PlayerProfileSlotGraphic.OnlineStatus)LobbyPersistence.PresenceMonitor.GetPlayerPresenceState(slots[index].DoWId);
        }
    }

    /// <summary>
    /// AI slots copy name, id and emblem only; no presence status is set for them.
    /// </summary>
    void configureAIPlayerSlot(PEXPlayer aiPlayer, int index)
    {
        slots[index].PlayerName = aiPlayer.Name;
        slots[index].DoWId = aiPlayer.DOW_UID;
        slots[index].CoatOfArms = aiPlayer.CoatOfArms;
    }
    
    void configureOnlinePlayerSlot(PEXPlayer guest, int index)
    {
        // Open seats show the waiting text and open-slot emblem, and this method assigns them no
        // DoWId.
        if (guest.Type == PlayerType.Placeholder)
        {
            slots[index].PlayerName = LocalizationManager.LocalizedString("ONLINE_OPEN_TEXT_WAITINGPLAYER");
            slots[index].CoatOfArms = CoatOfArms.openSlot;
        }
        else if (guest.Type == PlayerType.Pending_invite)
        {
            // Invited players not yet confirmed show their name inside the localized
            // invitation-waiting template.
            slots[index].PlayerName = string.Format(
                LocalizationManager.LocalizedString("ONLINE_INVITATION_TEXT_WAITINGPLAYER"),
                guest.Name);

            slots[index].DoWId = guest.DOW_UID;
            slots[index].CoatOfArms = guest.CoatOfArms;

            if (guest.CoatOfArms == CoatOfArms.custom)
            {
                slots[index].LoadCustomCoatOfArms(guest.DOW_UID.ToString(), guest.CustomCoatOfArms);
            }
        }
        else
        {
            slots[index].PlayerName = guest.Name;
            slots[index].DoWId = guest.DOW_UID;
            slots[index].CoatOfArms = guest.CoatOfArms;

            if (guest.CoatOfArms == CoatOfArms.custom)
            {
                slots[index].LoadCustomCoatOfArms(guest.DOW_UID.ToString(), guest.CustomCoatOfArms);
            }
        }
    }

    /// <summary>
    /// Every slot configuration is listed but none takes an action, so slot button presses are
    /// ignored in this popup.
    /// </summary>
    protected override void onButtonInteractionOccurred(AddPlayerSlotGraphic slot, int buttonIndex)
    {
        switch (slot.SlotConfiguration)
        {
            case AddPlayerSlotGraphic.Configuration.Empty:
                break;
            case AddPlayerSlotGraphic.Configuration.Add:
                break;
            case AddPlayerSlotGraphic.Configuration.OnlineAdd:
                break;
            case AddPlayerSlotGraphic.Configuration.LocalPlayer:
                break;
            case AddPlayerSlotGraphic.Configuration.LocalLoggedPlayer:
                break;
            case AddPlayerSlotGraphic.Configuration.LocalAI:
                break;
            case AddPlayerSlotGraphic.Configuration.OnlineOpponent:
                break;
            case AddPlayerSlotGraphic.Configuration.InvitedBuddy:
                break;
        }
    }

    /// <summary>
    /// Overridden with an empty body, so removing a slot here runs no extra per-slot work.
    /// </summary>
    protected override void OnRemoveSlot(int index) { }

    /// <summary>
    /// Reconciles the slots and GameInstance with a full player list from the server: matched slots
    /// are refreshed, unmatched slots removed, unseen players added, and open slots appended up to
    /// PlayerNum.
    /// </summary>
    public void LoadPlayers(List<Player> players)
    {
        foreach (var p in players)
        {
            p.LogMessage();
        }

        foreach (var slot in slots)
        {
            slot.LogMessage();
        }

        if(LobbyPersistence.PresenceMonitor != null)
        {
            LobbyPersistence.PresenceMonitor.AddToMonitorList(
            players.ConvertAll(p => p.w_w_w_id));
        }

        // verify if a player slot has to be removed
        HashSet<int> served = new HashSet<int>();
        // Only filled slots below FreeSlotIndex are checked; the bound is reread on every pass, so
        // it follows removals.
        for(int i = 0; i < slots.Length && i< FreeSlotIndex; i++)
        {
            int playerMatchIndex = players.FindIndex(p => p.w_w_w_id == slots[i].DoWId);

            if (playerMatchIndex != -1)
            {
                // Ids recorded here mark players that already have a slot, so the second pass adds
                // only newcomers.
                served.Add(players[playerMatchIndex].w_w_w_id);
                PEXPlayer matchingPlayer = Array.Find(GameInstance.GamePlayers, p => p != null && p.DOW_UID == slots[i].DoWId);

                if (matchingPlayer != null)
                {
                    // An invited player whose server name differs from the slot name has accepted;
                    // the name and avatar then come from the server player.
                    if (matchingPlayer.Type == PlayerType.Pending_invite && !slots[i].PlayerName.Equals(players[playerMatchIndex].name))
                    {
                        slots[i].PlayerName = players[playerMatchIndex].name;

                        if (players[playerMatchIndex].avatar != null)
                        {
                            slots[i].CoatOfArms = CoatOfArms.custom;
                            Graphic.UpdateSlotCustomAvatar(i, players[playerMatchIndex].avatar.image, players[playerMatchIndex].w_w_w_id.ToString());
                        }
                    }
                    // update coat of arms if a default one has been loaded
                    else if (players[playerMatchIndex].avatar != null && slots[i].CoatOfArms != CoatOfArms.custom)
                    {
                        slots[i].CoatOfArms = CoatOfArms.custom;
                        Graphic.UpdateSlotCustomAvatar(i, players[playerMatchIndex].avatar.image, players[playerMatchIndex].w_w_w_id.ToString());
                    }

                    if (LobbyPersistence.PresenceMonitor != null)
                    {
                        var slotGraphic = (OnlineDetailsPlayerSlotGraphic)Graphic.Slot(i);
                        slotGraphic.PresenceStatus = (PlayerProfileSlotGraphic.OnlineStatus)LobbyPersistence.PresenceMonitor.GetPlayerPresenceState(slots[i].DoWId);
                    }
                }
            }
            else
            {
                // A slot whose id is missing from the list is dropped from both the game and the
                // view; i is then decremented so the same index is examined again.
                GameInstance.RemovePlayer(slots[i].DoWId);
                RemoveSlot(i, true);
                i--;
            }
        }

        // If every listed player already had a slot, no new slot is added.
        if (served.Count < players.Count)
        {
            List<Player> newPlayersSet = players.FindAll(p => !served.Contains(p.w_w_w_id));
            foreach (var p in newPlayersSet)
            {
                PEXPlayer addedPlayer = pexPlayer(p);
                GameInstance.AddPlayer(addedPlayer);
                // The newcomer matching the local user's id gets the logged-player slot and a
                // custom emblem; all others become online opponents.
                if (addedPlayer.DOW_UID == localPlayerDoWId)
                {
                    addedPlayer.CoatOfArms = CoatOfArms.custom;
                    configureLoggedPlayerSlot(addedPlayer, addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.LocalLoggedPlayer)));
                }
                else
                {
                    configurePlayerSlot(addedPlayer, addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.OnlineOpponent)));
                }
            }
        }

        // Pads with waiting slots until FreeSlotIndex reaches PlayerNum; for example, 3 filled
        // slots in a 4-player game add one open slot.
        while (FreeSlotIndex < GameInstance.PlayerNum)
        {
            addWaitingPlayerSlot();
        }
    }

    /// <summary>
    /// Builds a local player record from a server player; buddies and the local user are flagged as
    /// buddies, and players without an avatar get the placeholder emblem.
    /// </summary>
    PEXPlayer pexPlayer(Player dowPlayer, int playerType = PlayerType.Human_Online)
    {
        bool buddy = LobbyPersistence.IsBuddy(dowPlayer.w_w_w_id) || dowPlayer.w_w_w_id == localPlayerDoWId;
        PEXPlayer player = new PEXPlayer(dowPlayer.w_w_w_id, dowPlayer.name, playerType, -1, buddy);

        if (dowPlayer.avatar != null)
        {
            player.CoatOfArms = CoatOfArms.custom;
            player.CustomCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(dowPlayer);
        }
        else
        {
            player.CoatOfArms = CoatOfArms.placeholder;
        }

        return player;
    }

    /// <summary>
    /// Removes the first filled slot holding that id and puts one open slot in its place, so the
    /// slot count is kept; an id with no slot changes nothing.
    /// </summary>
    public void RemovePlayer(int playerId)
    {
        for (int i = 0; i < slots.Length && i < FreeSlotIndex; i++)
        {
            if (slots[i].DoWId == playerId)
            {
                GameInstance.RemovePlayer(playerId);
                RemoveSlot(i, true);
                // add only one slot to replace the one that has been removed
                addWaitingPlayerSlot();
                break;
            }
        }
    }

    /// <summary>
    /// Promotes the first game player with the server player's id to Human_Online, renames it and
    /// updates only the first slot with that id; the avatar, when present, is swapped through the
    /// graphic.
    /// </summary>
    public void ConfirmBuddyParticipation(Player dowPlayer)
    {
        foreach (PEXPlayer p in GameInstance.GamePlayers)
        {
            if (p != null && p.DOW_UID == dowPlayer.w_w_w_id)
            {
                p.Type = PlayerType.Human_Online;
                p.Name = dowPlayer.name;

                for (int i = 0; i < slots.Length; i++)
                {
                    if (slots[i].DoWId == dowPlayer.w_w_w_id)
                    {
                        slots[i].PlayerName = p.Name;

                        if (dowPlayer.avatar != null)
                        {
                            p.CoatOfArms = CoatOfArms.custom;
                            p.CustomCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(dowPlayer);

                            Graphic.UpdateSlotCustomAvatar(i, p.CustomCoatOfArms, dowPlayer.w_w_w_id.ToString());
                        }
                        else
                        {
                            slots[i].CoatOfArms = CoatOfArms.placeholder;
                            p.CoatOfArms = CoatOfArms.placeholder;
                        }

                        break;
                    }
                }

                break;
            }
        }
    } 
}
