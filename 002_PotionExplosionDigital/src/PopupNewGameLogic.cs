/*
 * Runs the local new-game popup as a fixed array of up to four player slots, each mirroring one
 * graphic slot in a SlotLogic value. Prepare creates the local player slot and a trailing Add
 * slot. Pressing a button on the Add slot turns it into a player or AI and appends a new Add slot
 * while there is room. Removing a slot shifts later entries left and renumbers them. Coats of arms
 * come from a pool of base values: slots take from its front, AIs store base + 4, and values are
 * returned on removal or cycling. The resulting order is saved so the next popup starts from it.
 * CreateGameInstance turns the filled slots into a single-player game.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PEX.Extentions;

public class PopupNewGameLogic
{
    public static int MaxSlotCount { get { return 4; } }
    /// <summary>
    /// Because SlotLogic is a value type, an assignment through slots[i].X changes the array entry,
    /// while changes made to a copy of the entry are lost.
    /// </summary>
    protected struct SlotLogic
    {
        private string pName;
        public CoatOfArms coa;
        private int aiType;
        private int did;

        /// <summary>
        /// Subscribes the graphic slot's handlers, so later PlayerName and CoatOfArms assignments
        /// redraw that slot. AIType and DoWId start at -1.
        /// </summary>
        public SlotLogic(AddPlayerSlotGraphic slot)
        {
            did = -1;
            indexEntry = slot;
            config = slot.SlotConfiguration;
            pName = null;
            aiType = -1;
            coa = CoatOfArms.placeholder;

            // A struct constructor must assign every field, including the event backing fields,
            // before += may be used on them.
            PlayerNameChanged = null;
            CoatOfArmsChanged = null;

            PlayerNameChanged += new System.Action<string>(slot.OnPlayerNameChanged);
            CoatOfArmsChanged += new System.Action<CoatOfArms, string, string>(slot.OnCoatOfArmsChanged);
        }

        public event System.Action<string> PlayerNameChanged;
        public event System.Action<CoatOfArms, string, string> CoatOfArmsChanged;

        public ISlotLogic indexEntry;
        public AddPlayerSlotGraphic.Configuration config;

        public string PlayerName { 
            get { return pName; }
            set { 
                pName = value;
                if (PlayerNameChanged != null)
                    PlayerNameChanged(pName);
            }
        }
        /// <summary>
        /// Raises the change event with a null cache id and url. LoadCustomCoatOfArms is the path
        /// that passes them.
        /// </summary>
        public CoatOfArms CoatOfArms { 
            get { return coa; }
            set { 
                coa = value;
                if (CoatOfArmsChanged != null)
                    CoatOfArmsChanged(CoatOfArms, null, null);
            }
        }
        public int AIType { 
            get { return aiType; }
            set { aiType = value; }
        }
        public int DoWId { 
            get { return did; }
            set { did = value; } 
        }

        /// <summary>
        /// Built with the default constructor, so no events are subscribed. The Empty config is
        /// what RemoveSlot uses to find the first free position.
        /// </summary>
        public static SlotLogic Empty { get {
            SlotLogic e = new SlotLogic();
            e.indexEntry = null;
            e.config = AddPlayerSlotGraphic.Configuration.Empty;
            e.pName = null;
            e.aiType = -1;
            e.did = -1;
            return e;
        } }

        public void LoadCustomCoatOfArms(string coaCacheId, string downloadURL) {
            coa = CoatOfArms.custom;
            if (CoatOfArmsChanged != null)
                CoatOfArmsChanged(CoatOfArms, coaCacheId, downloadURL);
        }
    }

    /// <summary>
    /// Entry i belongs to the graphic slot whose Index is i.
    /// </summary>
    protected SlotLogic[] slots;
    protected int playerCount;
    public PopupNewGameGraphic Graphic { get; set; }
    /// <summary>
    /// Next unused array position. Occupied slots are kept contiguous, so it also counts them.
    /// </summary>
    public int FreeSlotIndex { get; private set; }

    /// <summary>
    /// Ordered pool of base coat-of-arms values not held by any slot. The first value goes to the
    /// next player or AI.
    /// </summary>
    private List<CoatOfArms> eligibleCoatOfArms;

    public PopupNewGameLogic(PopupNewGameGraphic popupGraphic = null)
    {
        Graphic = popupGraphic;
        slots = new SlotLogic[MaxSlotCount];
        FreeSlotIndex = 0;
        playerCount = 0;

        //Initialize the array slots with empty slots
        for (var i = 0; i < slots.Length; i++)
            slots[i] = SlotLogic.Empty;

        //Load the last used CoA configuration; Local Players should use CoAs 0-3, Local AIs should use 4-7.
		eligibleCoatOfArms = new List<CoatOfArms>(DataManager.GraphicResources.GetLastCoatOfArmsConfiguration(4));
    }
    /// <summary>
    /// Proxies the graphic's potion selector, so Graphic must be set before any access.
    /// </summary>
    public int PotionConfiguration {
        get { return Graphic.ui.potionSubsetSnap.PotionConfiguration; }
        set { Graphic.ui.potionSubsetSnap.PotionConfiguration = value; }
    }

    /// <summary>
    /// addSlot must run before updateSlotConfig, because updateSlotConfig reads slots[slot.Index]
    /// and takes the first pool value for the player. The Add slot is appended afterwards at
    /// position 1.
    /// </summary>
    public virtual void Prepare()
    {
        Graphic.Prepare();

        PotionConfiguration = DataManager.Instance.LastPotionConfiguration;

        Graphic.ui.signGraphic.SetDisplayedCoatOfArms(eligibleCoatOfArms[0], null);

        var localPlayerSlot = Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.LocalPlayer);
        addSlot(localPlayerSlot);
        updateSlotConfig(localPlayerSlot, AddPlayerSlotGraphic.Configuration.LocalPlayer);

        RectTransform RT = localPlayerSlot.SlotUi.inputField.GetComponent<RectTransform>();
        RT.offsetMax = new Vector2(-42, RT.offsetMax.y);
        addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.Add));

        // The remembered offline name is looked up by the coat of arms just assigned to slot 0.
        slots[0].PlayerName = DataManager.Instance.GetLastTimeOfflineUsernameConfiguration((int)slots[0].CoatOfArms);
    }

    // --- General management of the slot list methods ---
    //Minor utility method operating the slot adding sequence; CALL THIS RATHER THAN ALTERING slots DIRECTLY
    protected int insertSlot(int index, AddPlayerSlotGraphic slot) {
        slot.Index = index;
        this.slots = slots.Insert(new SlotLogic(slot), index);
        linkSlotInteractions(slot);

        if (slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.Add)
            slot.HasAvatar = false;
        else
            slot.SelectableAvatar = true;

        FreeSlotIndex++;

        return index;
    }
    /// <summary>
    /// Writes at FreeSlotIndex and returns that index. For example, after Prepare FreeSlotIndex is
    /// 2, so the next call fills entry 2 and returns 2. Callers check FreeSlotIndex &lt;
    /// slots.Length first, since a full array would throw.
    /// </summary>
    protected int addSlot(AddPlayerSlotGraphic slot)
    {
        slot.Index = FreeSlotIndex;
        slots[FreeSlotIndex] = new SlotLogic(slot);
        linkSlotInteractions(slot);        
        Graphic.UpdateExpectedSkillTokenCount();

        if (slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.Add)
            slot.HasAvatar = false;
        else
            slot.SelectableAvatar = true;

        FreeSlotIndex++;
        return FreeSlotIndex - 1;
    }
    /// <summary>
    /// For an AI, sets the easy type (4) and its localized name, and takes the first pool value +
    /// 4. For example, a pool front of 2 gives coat of arms 6. For a local player, takes the first
    /// pool value as is and restores the name remembered for it. Add and Empty slots stay without
    /// an avatar.
    /// </summary>
    protected virtual void updateSlotConfig(AddPlayerSlotGraphic slot, AddPlayerSlotGraphic.Configuration updatedConfig)
    {
        slot.SlotConfiguration = updatedConfig;
        slots[slot.Index].config = slot.SlotConfiguration;
        linkSlotInteractions(slot);

        //Set Player specific data
        if (slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.LocalAI)
        {
            slots[slot.Index].AIType = 4;
            slots[slot.Index].PlayerName = LocalizationManager.LocalizedString("AI_NAME_EASY");
            slot.SlotUi.labels[0].text = slots[slot.Index].PlayerName;

            slots[slot.Index].CoatOfArms = eligibleCoatOfArms.GetAndRemoveAt(0) + 4;
            slot.SelectableAvatar = true;
        }
        else if (slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.LocalPlayer)
        {
            slots[slot.Index].CoatOfArms = eligibleCoatOfArms.GetAndRemoveAt(0);
            slots[slot.Index].PlayerName = DataManager.Instance.GetLastTimeOfflineUsernameConfiguration((int)slots[slot.Index].CoatOfArms);
            slot.SelectableAvatar = true;
        }

        //Set visual data
        if (slot.SlotConfiguration != AddPlayerSlotGraphic.Configuration.Add &&
            slot.SlotConfiguration != AddPlayerSlotGraphic.Configuration.Empty)
        {
            slot.HasAvatar = true;
        }

        Graphic.CheckInputFieldsForPlayability();
        Graphic.UpdateExpectedSkillTokenCount();
    }
    /// <summary>
    /// Ensures a trailing Add slot after a removal. With four filled slots, removing one leaves
    /// FreeSlotIndex 3 and a non-Add entry 2, so a new Add slot is created at 3.
    /// </summary>
    protected virtual void OnRemoveSlot(int index)
    {
        if (FreeSlotIndex < slots.Length && slots[FreeSlotIndex-1].config != AddPlayerSlotGraphic.Configuration.Add)        
            addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.Add));
    }
    /// <summary>
    /// A removed player or AI returns its base value to the front of the pool, so the next slot
    /// reuses it first. Example: [P, AI, Add, Empty] minus entry 1 gives [P, Add, Empty, Empty].
    /// The Add slot is renumbered to 1, and the loop stops at the Empty entry 2, setting
    /// FreeSlotIndex to 2.
    /// </summary>
    public void RemoveSlot(int index, bool updateCoAConfig = true) {
        if (slots[index].config == AddPlayerSlotGraphic.Configuration.LocalPlayer || slots[index].config == AddPlayerSlotGraphic.Configuration.LocalAI) {
            bool localPlayer = slots[index].config == AddPlayerSlotGraphic.Configuration.LocalPlayer;
            eligibleCoatOfArms.Insert(0, slots[index].CoatOfArms - (localPlayer ? 0 : 4));
        }

        Graphic.RemoveSlot(index);
        slots.RemoveAndShift(index, SlotLogic.Empty);

        int i;
        for (i = index; i < slots.Length; i++)
        {
            if (slots[i].config != AddPlayerSlotGraphic.Configuration.Empty)
                slots[i].indexEntry.Index = i;
            else
            {
                FreeSlotIndex = i;
                break;
            }
        }

        if (updateCoAConfig)
            updateSavedCoAConfiguration();

        Graphic.UpdateExpectedSkillTokenCount();
        OnRemoveSlot(index);
    }
    /// <summary>
    /// Going from last to first means no removal shifts a slot that has not been removed yet.
    /// </summary>
    public void RemoveAllSlots()
    {
        for (int i = slots.Length - 1; i >= 0; i--)
        {
            Graphic.RemoveSlot(i);
            slots.RemoveAndShift(i, SlotLogic.Empty);
        }
    }

    // --- Slot interaction management ---
    //Method in charge of linking user interactions with the current logic
    private void linkSlotInteractions(AddPlayerSlotGraphic slot)
    {
        slot.SlotUi.InputFieldInteractionOccurred += (i) => { onInputFieldInteractionOccurred(slot, i); };
        slot.SlotUi.ButtonInteractionOccurred += (bIndex) => { onButtonInteractionOccurred(slot, bIndex); };
        if (!slot.HasAvatarChangeListener)
        {
            slot.AvatarChangeRequest += onChangeAvatarInteractionOccurred;
        }
    }
    /// <summary>
    /// Typed names are remembered per coat of arms, so the name follows that coat of arms rather
    /// than the slot position.
    /// </summary>
    private void onInputFieldInteractionOccurred(AddPlayerSlotGraphic slot, UnityEngine.UI.InputField i)
    {
        slots[slot.Index].PlayerName = i.text;
        DataManager.Instance.SetLastTimeOfflineUsernameConfiguration((int)slots[slot.Index].CoatOfArms, i.text);
        Graphic.CheckInputFieldsForPlayability();
    }
    /// <summary>
    /// On the Add slot, button 0 makes a local player and any other button makes an AI. Players not
    /// in slot 0 then show their remove button. On an AI slot, button 0 toggles easy (4) and hard
    /// (5), and button 1 removes it. On a player slot, button 0 removes it.
    /// </summary>
    protected virtual void onButtonInteractionOccurred(AddPlayerSlotGraphic slot, int buttonIndex)
    {
        switch (slot.SlotConfiguration)
        {
            case AddPlayerSlotGraphic.Configuration.Add:
                //This is where we translate the configuration presented to the user ([player] or [player - computer]) into the actual type of the slot
                updateSlotConfig(slot, (AddPlayerSlotGraphic.Configuration)(buttonIndex == 0 ? AddPlayerSlotGraphic.Configuration.LocalPlayer : AddPlayerSlotGraphic.Configuration.LocalAI));
                if (slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.LocalPlayer && slot.Index != 0)
                    slot.SlotUi.buttons[0].gameObject.SetActive(true);

                if (FreeSlotIndex < slots.Length)
                    addSlot(Graphic.AddSlot(AddPlayerSlotGraphic.Configuration.Add));
                break;
            case AddPlayerSlotGraphic.Configuration.LocalAI:
                if (buttonIndex == 0) {
                	if (slots[slot.Index].AIType != 4) {
                		slots[slot.Index].AIType = 4;
                		slots[slot.Index].PlayerName = LocalizationManager.LocalizedString("AI_NAME_EASY");
                	} else {
                		slots[slot.Index].AIType = 5;
                		slots[slot.Index].PlayerName = LocalizationManager.LocalizedString("AI_NAME_HARD");
                	}
                }
				else if (buttonIndex == 1)
					RemoveSlot (slot.Index);
				break;
			case AddPlayerSlotGraphic.Configuration.LocalPlayer:
				if (buttonIndex == 0)
					RemoveSlot (slot.Index);
				break;
		}
	}
	/// <summary>
	/// Cycles through the pool. A player holding 1 with pool [2, 3] ends up with 2, and the pool
	/// becomes [3, 1]. For a local player, the name stored under the new value moves to the old key
	/// and the current name is stored under the new one, so the shown name stays. Slot 0 also
	/// updates the sign graphic.
	/// </summary>
	protected virtual void onChangeAvatarInteractionOccurred(AddPlayerSlotGraphic slot) {
		bool localPlayer = slot.SlotConfiguration == AddPlayerSlotGraphic.Configuration.LocalPlayer;
        CoatOfArms oldCoA = slots[slot.Index].CoatOfArms - (localPlayer ? 0 : 4);
        //Put the current coat of arms back at the end of the pool...
        eligibleCoatOfArms.Add(oldCoA);

        //...and take the next one from the front
        slots[slot.Index].CoatOfArms = eligibleCoatOfArms.GetAndRemoveAt(0) + (localPlayer ? 0 : 4);

		if (localPlayer) {
			DataManager.Instance.SetLastTimeOfflineUsernameConfiguration((int)oldCoA, DataManager.Instance.GetLastTimeOfflineUsernameConfiguration((int)slots[slot.Index].CoatOfArms));
			DataManager.Instance.SetLastTimeOfflineUsernameConfiguration((int)slots[slot.Index].CoatOfArms, slots[slot.Index].PlayerName);
		}

		updateSavedCoAConfiguration();

        //if we are the local player, we need to show him/her the special coat of arms
        if (slot.Index == 0) {
            Graphic.ui.signGraphic.SetDisplayedCoatOfArms(slots[slot.Index].CoatOfArms, null);
        }
    }

    // --- API to request a game to be created as configured by the client with this LOGIC ---
    public virtual GameInstance CreateGameInstance()
    {
        int playerCount = 0;
        for (int i = 0; i < slots.Length; i++)
            if (slots[i].config == AddPlayerSlotGraphic.Configuration.LocalPlayer ||
                slots[i].config == AddPlayerSlotGraphic.Configuration.LocalAI)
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

        for (int i = 0; i < slots.Length; i++)
        {
            PEXPlayer p = null;
            if (slots[i].config == AddPlayerSlotGraphic.Configuration.LocalPlayer)
                p = i_game.AddPlayer(0, slots[i].PlayerName, 2, i, false);
            else if (slots[i].config == AddPlayerSlotGraphic.Configuration.LocalAI)
                p = i_game.AddPlayer(i, slots[i].PlayerName, slots[i].AIType, i, false);
            //transfer extra config data
            if (p != null)
            {
                p.CoatOfArms = slots[i].CoatOfArms;
            }
        }

        // The match id is derived from the finished rules, random seed included.
        string offline_match_id = DataManager.GenerateOfflineMatchId(rules);
        i_game.OfflineMatchId = offline_match_id;

        return i_game;
    }
    public virtual void Dispose()
    {
        RemoveAllSlots();
    }

    // --- Saving the coat of arms configuration so that it can be recalled later on ---
    private void updateSavedCoAConfiguration() {
        List<CoatOfArms> orderedCoatOfArmsConfiguration = new List<CoatOfArms>();

        for (int i = 0; i < slots.Length; i++) {
            switch(slots[i].config) {
                case AddPlayerSlotGraphic.Configuration.LocalAI:
                    orderedCoatOfArmsConfiguration.Add(slots[i].CoatOfArms - 4);
                    break;
                case AddPlayerSlotGraphic.Configuration.LocalPlayer:
                    orderedCoatOfArmsConfiguration.Add(slots[i].CoatOfArms);
                    break;
            }
        }
        for (int i = 0; i < eligibleCoatOfArms.Count; i++) {
            orderedCoatOfArmsConfiguration.Add(eligibleCoatOfArms[i]);
        }

		DataManager.GraphicResources.SaveLastCoatOfArmsConfiguration(orderedCoatOfArmsConfiguration.ToArray());
	}
}
