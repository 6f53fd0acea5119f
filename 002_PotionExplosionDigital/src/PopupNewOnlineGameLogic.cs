/*
 * Adapts the new-game popup for online play. Slot 0 holds the logged-in player, with a custom coat
 * of arms keyed by their DoW id. An OnlineAdd slot offers three buttons: add an AI, request a
 * buddy, or open a slot. GameType records whether the game is an invitation game (buddies or AIs)
 * or an open one, and the OnlineAdd buttons are hidden so the two kinds don't mix. Buddies arrive
 * through AddBuddyPlayer after AddBuddyRequest is raised. AI coats of arms are recomputed from
 * slot position, and CreateGameInstance builds a game awaiting configuration with the invited
 * buddy ids.
 */
using UnityEngine;
using System.Collections.Generic;
using PEX.Extentions;
using com.zenmerix;
using System.Linq;

public class PopupNewOnlineGameLogic : PopupNewGameLogic
{
    public struct LoggedPlayerInfo {
        public string name; public int dowId;
    }
    /// <summary>
    /// Unknown until a slot fixes the kind; Invitation for buddies or AIs; Open for open opponents.
    /// </summary>
    public enum OnlineType { Unknown, Invitation, Open }

    private LoggedPlayerInfo lPlayerInfo;

    public PopupNewOnlineGameLogic(LoggedPlayerInfo loggedPlayer, PopupNewGameGraphic popupGraphic = null) : base(popupGraphic)
    {
        GameType = OnlineType.Unknown;
        lPlayerInfo = loggedPlayer;
    }

    public OnlineType GameType { get; private set; }
    public event System.Action AddBuddyRequest;

    /// <summary>
    /// Does not call base.Prepare, so no LocalPlayer slot is created and no pool value is taken.
    /// Slot 0 is LocalLoggedPlayer instead.
    /// </summary>
    public override void Prepare()
    {
        PotionConfiguration = DataManager.Instance.LastPotionConfiguration;

        Graphic.Prepare();
        (Graphic as PopupNewOnlineGameGraphic).PrepareOnlineAdditionalFeatures();

        //Add the Logged Player first
        addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.LocalLoggedPlayer));

        slots[0].PlayerName = lPlayerInfo.name;
        slots[0].DoWId = lPlayerInfo.dowId;

        // The setter raises a change with no cache id, and the following call raises it again with
        // the DoW id as cache id and no url.
        slots[0].CoatOfArms = CoatOfArms.custom;
        slots[0].LoadCustomCoatOfArms(lPlayerInfo.dowId.ToString(), null);

        Graphic.ui.signGraphic.SetDisplayedCoatOfArms(slots[0].CoatOfArms, slots[0].DoWId.ToString());

        //and append an online open slot/add-buddy option as an extra option - to be removed/updated later on
        addSlot(configureAddSlotAndUpdateGameType(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.OnlineAdd)));
    }

    /// <summary>
    /// With room left, the buddy is inserted at the current Add slot's position, FreeSlotIndex - 1.
    /// insertSlot then advances FreeSlotIndex, so FreeSlotIndex - 1 again names the Add slot, whose
    /// buttons are refreshed. Example: [Logged, Add] with FreeSlotIndex 2 gives [Logged, Buddy,
    /// Add] with FreeSlotIndex 3. When the array is full, the last slot becomes the buddy instead.
    /// </summary>
    public void AddBuddyPlayer(PlayerSlotDescriptionGraphic buddy)
    {
        if (FreeSlotIndex < slots.Length)
        {
            //If available, insert a new buddy slot right before the Add slot
            var bSlot = Graphic.InsertSlot(FreeSlotIndex - 1, AddPlayerSlotGraphic.Configuration.InvitedBuddy);
            int insIndex = insertSlot(FreeSlotIndex - 1, bSlot);

            slots[insIndex].PlayerName = buddy.PlayerName;
            slots[insIndex].LoadCustomCoatOfArms(buddy.DoWId.ToString(), buddy.PlayerInfos.customCoatOfArms);
            slots[insIndex].DoWId = buddy.DoWId;
            bSlot.SelectableAvatar = false;

            configureAddSlotAndUpdateGameType(Graphic.Slot(FreeSlotIndex - 1));
        }
        else
        {
            //Loadup the custom texture with custom CoA cache ID and url
            updateSlotConfig(Graphic.Slot(FreeSlotIndex - 1), AddPlayerSlotGraphic.Configuration.InvitedBuddy);
            slots[FreeSlotIndex - 1].PlayerName = buddy.PlayerName;
            slots[FreeSlotIndex - 1].LoadCustomCoatOfArms(buddy.DoWId.ToString(), buddy.PlayerInfos.customCoatOfArms);
            slots[FreeSlotIndex - 1].DoWId = buddy.DoWId;
        }
        GameType = OnlineType.Invitation;

        Graphic.UpdateExpectedSkillTokenCount();
    }

    //--- Extended Slot Logic Methods ---
    private AddPlayerSlotGraphic configureAddSlotAndUpdateGameType(AddPlayerSlotGraphic nSlot)
    {
        nSlot.HasAvatar = false;

        GameType = OnlineType.Unknown;
        foreach (var slot in slots)
        {
            if (slot.config == AddPlayerSlotGraphic.Configuration.OnlineOpponent)
            {
                GameType = OnlineType.Open;
                break;
            }
            else if (slot.config == AddPlayerSlotGraphic.Configuration.InvitedBuddy || slot.config == AddPlayerSlotGraphic.Configuration.LocalAI)
            {
                GameType = OnlineType.Invitation;
                break;
            }
        }

        if (GameType == OnlineType.Unknown)
        {
            foreach (var btn in nSlot.SlotUi.buttons)
                btn.gameObject.SetActive(true);
        }
        else
        {
            nSlot.SlotUi.buttons[0].gameObject.SetActive(GameType != OnlineType.Open);
            nSlot.SlotUi.buttons[1].gameObject.SetActive(GameType != OnlineType.Open);
            nSlot.SlotUi.buttons[2].gameObject.SetActive(GameType != OnlineType.Invitation);
        }
        return nSlot;
    }
    /// <summary>
    /// OnlineAdd: button 0 makes an AI, button 2 an open opponent, and button 1 only raises
    /// AddBuddyRequest and returns, leaving the slot unchanged. AI button 0 toggles between 4 and 5
    /// and changes only the label, not PlayerName. Removals pass false, so the saved local
    /// coat-of-arms order is left untouched.
    /// </summary>
    protected override void onButtonInteractionOccurred(AddPlayerSlotGraphic slot, int buttonIndex)
    {
        switch (slot.SlotConfiguration) {
            case AddPlayerSlotGraphic.Configuration.OnlineAdd:
			    //This is where we translate the configuration presented to the user into the actual type of the slot                
			    AddPlayerSlotGraphic.Configuration sslot_type = AddPlayerSlotGraphic.Configuration.LocalAI;
			    if (buttonIndex == 1)
                {
				    //Add buddy...
				    if (AddBuddyRequest != null)
						AddBuddyRequest ();
				    return;
			    }
			    else if (buttonIndex == 2)
				    sslot_type = AddPlayerSlotGraphic.Configuration.OnlineOpponent;

			    if(GameType == OnlineType.Unknown)
				    GameType = sslot_type == AddPlayerSlotGraphic.Configuration.OnlineOpponent ? OnlineType.Open : OnlineType.Invitation;

			    updateSlotConfig (slot, sslot_type);
			    if(slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.LocalPlayer && slot.Index != 0)
				    slot.SlotUi.buttons[0].gameObject.SetActive(true);
                
			    if (FreeSlotIndex < slots.Length)
				    addSlot(configureAddSlotAndUpdateGameType(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.OnlineAdd)));
                break;
            case AddPlayerSlotGraphic.Configuration.LocalAI:
                if (buttonIndex == 0) {
					if (slots[slot.Index].AIType != 4)
						slots[slot.Index].AIType = 4;
					else
						slots[slot.Index].AIType = 5;

					switch (slots [slot.Index].AIType)
					{
						case 4:
							slot.SlotUi.labels [0].text = LocalizationManager.LocalizedString ("AI_NAME_EASY");
							break;
						case 5:
							slot.SlotUi.labels [0].text = LocalizationManager.LocalizedString ("AI_NAME_HARD");
							break;
						default:
							slot.SlotUi.labels [0].text = string.Empty;
							break;
					}
                }
				else if (buttonIndex == 1)
					RemoveSlot (slot.Index, false);
				break;
            case AddPlayerSlotGraphic.Configuration.LocalPlayer:
            case AddPlayerSlotGraphic.Configuration.OnlineOpponent:
            case AddPlayerSlotGraphic.Configuration.InvitedBuddy:
                if (buttonIndex == 0)
					RemoveSlot (slot.Index, false);
				break;
		}
    }
    /// <summary>
    /// Runs the base first, then overrides its result. An open opponent gets the free-slot name and
    /// the openSlot coat of arms. An AI's pool-derived value is replaced by 4 + slot index, so an
    /// AI in slot 2 gets 6.
    /// </summary>
    protected override void updateSlotConfig(AddPlayerSlotGraphic slot, AddPlayerSlotGraphic.Configuration updatedConfig)
    {
        base.updateSlotConfig(slot, updatedConfig);

        if (slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.OnlineOpponent)
        {
            slots[slot.Index].PlayerName = LocalizationManager.LocalizedString("ONLINE_OPEN_FREESLOT");
            slots[slot.Index].CoatOfArms = CoatOfArms.openSlot;
            slot.SelectableAvatar = false;
        }
        else if(slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.InvitedBuddy)
            slot.SelectableAvatar = false;
        else if (slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.LocalAI)            
			slots [slot.Index].CoatOfArms = (CoatOfArms)(4 + slot.Index);

        (Graphic as PopupNewOnlineGameGraphic).RefreshPlayButtonState();
    }
    /// <summary>
    /// Refreshes the trailing OnlineAdd buttons because GameType can return to Unknown once the
    /// last buddy, AI or open slot is gone. AI coats of arms are then recomputed from the shifted
    /// positions.
    /// </summary>
    protected override void OnRemoveSlot(int index)
    {
        if (FreeSlotIndex < slots.Length)
        {
            if (slots[FreeSlotIndex - 1].config != AddPlayerSlotGraphic.Configuration.OnlineAdd)
                addSlot(configureAddSlotAndUpdateGameType(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.OnlineAdd)));
            else
                configureAddSlotAndUpdateGameType(Graphic.Slot(FreeSlotIndex - 1));
        }

        //Reassign CoAs to AI players to match their new position
		for (int i = 0; i < slots.Length; i++)
			if (slots [i].config == AddPlayerSlotGraphic.Configuration.LocalAI)
				slots [i].CoatOfArms = (CoatOfArms)(4 + i);
    }
    /// <summary>
    /// The player count relies on the numeric order of the Configuration members: only values of 3
    /// and up are counted.
    /// </summary>
    public override GameInstance CreateGameInstance()
    {
        int playerCount = 0;
        for (int i = 0; i < slots.Length; i++)
            if ((int)slots[i].config >= 3)
                playerCount++;

        GameInstance i_game = new GameInstance(playerCount, GameInstance.GameType.singleplayer);
        var rules = new PotionExplosionDigital.Rules.PEDRulezConfiguration();
        rules.randomSeed = System.Environment.TickCount;  //generating a random seed through the user's system time is enough
        if (PotionConfiguration == -1)
            PotionConfiguration = 63;
        rules.availablePotions = PotionConfiguration;
        rules.playerNum = playerCount;
        rules.startingPlayer = -1;
        i_game.Configuration = rules;
        i_game.ShouldResume = false;
        // Overrides the singleplayer type passed to the constructor.
        i_game.Type = GameInstance.GameType.multiplayer_waiting_configuration;

        List<int> invitedBuddys = new List<int>();

        for (int i = 0; i < slots.Length; i++)
        {
            PEXPlayer p = null;
            if (slots[i].config == AddPlayerSlotGraphic.Configuration.LocalPlayer || slots[i].config == AddPlayerSlotGraphic.Configuration.LocalLoggedPlayer)
                p = i_game.AddPlayer(slots[i].DoWId, slots[i].PlayerName, 2, -1, true);
            else if (slots[i].config == AddPlayerSlotGraphic.Configuration.LocalAI) {
    			string displayName = "AI";
				switch (slots [i].AIType)
				{
					case 4:
						displayName = LocalizationManager.LocalizedString ("AI_NAME_EASY");
						break;
					case 5:
						displayName = LocalizationManager.LocalizedString ("AI_NAME_HARD");
						break;
				}

				p = i_game.AddPlayer(0, displayName, slots[i].AIType, -1, false);
                // In invitation games each AI adds 0, so the list has one entry per AI or buddy,
                // in slot order. For example, [Logged, Buddy 1234, AI] gives [1234, 0].
                if (GameType == OnlineType.Invitation)
                    invitedBuddys.Add(0);
            }
            else if (slots[i].config == AddPlayerSlotGraphic.Configuration.OnlineOpponent)
                p = i_game.AddPlayer(i, null, 0, -1, false);
            else if (slots[i].config == AddPlayerSlotGraphic.Configuration.InvitedBuddy)
            {
                p = i_game.AddPlayer(slots[i].DoWId, slots[i].PlayerName, 1, -1, true);
                invitedBuddys.Add(slots[i].DoWId);
            }

            if (p != null)
            {
                p.CoatOfArms = slots[i].CoatOfArms;
            }
        }

        var LogicGraphic = Graphic as PopupNewOnlineGameGraphic;
        // Requires Graphic to be a PopupNewOnlineGameGraphic, which supplies the ranked flag and
        // time limit.
        i_game.PlayRealAdditionalConfigs = new PlayRealGameConfiguration {
            isRanked = LogicGraphic.IsRanked,
            timeLimitIndex = LogicGraphic.TimeLimitIndex,
            invitedBuddys = invitedBuddys.ToArray()
        };

        return i_game;
    }

    /// <summary>
    /// Returns the DoW ids of all InvitedBuddy slots, in the HashSet&lt;int&gt; form that
    /// BuddyListLogic.Show takes as its filter.
    /// </summary>
    public HashSet<int> AddedBuddysDowIds() {
        var toRet = new HashSet<int>();
        for (int loggedPlayerSlotShift = 0; loggedPlayerSlotShift < slots.Length; loggedPlayerSlotShift++)
            if (slots[loggedPlayerSlotShift].config == AddPlayerSlotGraphic.Configuration.InvitedBuddy)
                toRet.Add(slots[loggedPlayerSlotShift].DoWId);

        return toRet;
    }

    /// <summary>
    /// Empty, so avatar requests on online slots never cycle coats of arms or touch the saved
    /// order.
    /// </summary>
    protected override void onChangeAvatarInteractionOccurred(AddPlayerSlotGraphic slot)
    {
    }
}
