/*
 * Defines the event objects handed to the graphics side, each a Consequence built from a numeric
 * event id plus an int parameter array. Scalar values are packed into that array in a fixed order
 * per event, with booleans stored as 0 or 1 through Convert, and read back by properties that
 * index into it. Larger data such as flask, storage, depot, brewing table or profile snapshots
 * travels in auto-properties instead. Where an event concerns a player, that index is passed
 * first, so the base class can expose it as HeadOrPlayer. A few events also have public setters,
 * so the producer can attach more state after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PotionExplosionDigital.Rules;
using PEX.Extentions;
using LSA.Logic.GenericInfrastructure;

#region core logic PEX accessories
public class PEXGraphicEvent : Consequence {

	public PEXGraphicEvent(int consequenceId, params int[] parameters) : base(consequenceId, parameters) {

	}

	/// <summary>
	/// Check this before HeadOrPlayer, which reads position 0 with no guard; events whose
	/// constructors pass only an id supply no parameters, and the dispenser snapshot passes a null
	/// array.
	/// </summary>
	public bool HasHeadOrPlayer {
		get {
			return parameters != null && parameters.Length > 0;
		}
	}

	public int HeadOrPlayer {
		get {
			return parameters [0];
		}
	}

}
    
public class PEXGraphicEventGenericFeedback : PEXGraphicEvent {

	/// <summary>
	/// Only the id is passed, so HasHeadOrPlayer is false; the message travels in TextualFeedback.
	/// </summary>
	public PEXGraphicEventGenericFeedback(string textualFeedback):base(1) {
		TextualFeedback = textualFeedback;
	}

	public string TextualFeedback {
		get;
		private set;
	}

}
    
#endregion

#region Setup And Game started Events

#region Communicate round started and players phases Events
public class PEXGraphicEventWaitPlayerInteraction : PEXGraphicEvent {

	/// <summary>
	/// The player index is merged into the caller's extra parameters through AddOnTop, while the
	/// parameterless overload passes none and leaves IsInteractable false.
	/// </summary>
	public PEXGraphicEventWaitPlayerInteraction(int player, bool interactable, params int[] parameters) : base(20, parameters.AddOnTop(player)) {
		IsInteractable = interactable;
	}

    public PEXGraphicEventWaitPlayerInteraction() : base(20) {
		IsInteractable = false;
    }

	public bool IsInteractable {
		get;
		private set;
	}

    /// <summary>
    /// Nothing in these constructors sets these flags, so they stay false unless the producer
    /// assigns them.
    /// </summary>
    public bool CanActivateSands { get; set; }
    public bool CanActivatePrismatic { get; set; }
    public bool CanActivateBlindLove { get; set; }
}
#endregion

#region Player Actions Events

#region Dispenser and Vial Managment Events

public class PEXGraphicEventDispenserSnapshot : PEXGraphicEvent {

	/// <summary>
	/// Each enumerator is read to its end into its own list, in the tracks' order, so the caller's
	/// enumerators are left exhausted.
	/// </summary>
	public PEXGraphicEventDispenserSnapshot(List<IEnumerator<int>> tracks) : base(12, null) {
        Tracks = new List<List<int>>(tracks.Count);
        foreach (var track in tracks)
        {
            var snapshot = new List<int>();
            Tracks.Add(snapshot);
            while (track.MoveNext())
            {
                snapshot.Add(track.Current);
            }
        }
	}

	public List<List<int>> Tracks {
		get;
		private set;
	}
}


public class PEXGraphicEventPlayerBrewingTableSnapshot : PEXGraphicEvent {

	/// <summary>
	/// tableOwner becomes HeadOrPlayer; IsStartingSnapshot is false unless requested.
	/// </summary>
	public PEXGraphicEventPlayerBrewingTableSnapshot(int tableOwner, GraphicPotionInstance[] potions, bool startingSnap = false)
		:base(11, tableOwner) {
        Potions = potions;
        IsStartingSnapshot = startingSnap;
	}

	public GraphicPotionInstance[] Potions {
		get;
		private set;
    }

    public bool IsStartingSnapshot
    {
        get;
        private set;
    }
}


public class PEXGraphicEventDispenserPick : PEXGraphicEvent {
    private PlayerGraphicUpdate profileUpdate;

	/// <summary>
	/// pickPerformer is stored at parameters[0]; SpecialPick defaults to None.
	/// </summary>
	public PEXGraphicEventDispenserPick(int pickPerformer, PickSequenceGraphic pickSequence, SpecialPicks specialType = SpecialPicks.None) : base(30, pickPerformer) {
		PickSequence = pickSequence;
        SpecialPick = specialType;
    }

    #region Details - to be filled even after creation

    public AdditionalPickInfo AdditionalPickInfo
    {
        get;
        set;
    }

    public bool HasProfileUpdate
    {
        get;
        private set;
    }

    /// <summary>
    /// Any assignment, null included, sets HasProfileUpdate to true and nothing resets it, so
    /// readers should test HasProfileUpdate rather than compare with null.
    /// </summary>
    public PlayerGraphicUpdate PlayerProfileUpdate
    {
        get
        {
            return profileUpdate;
        }
        set
        {
            HasProfileUpdate = true;
            profileUpdate = value;
        }
    }

    #endregion

    public PickSequenceGraphic PickSequence
    {
		get;
		private set;
	}
    
	public bool Interactable {
		get;
		private set;
	}
    

    public SpecialPicks SpecialPick
    {
        get;
        private set;
    }

}
#endregion

#region Player Brewing Flow Events

public class PEXGraphicEventBrewingPotion : PEXGraphicEvent {

    /// <summary>
    /// Wraps the single set of brew parameters in a one-element BrewIterations array, so consumers
    /// handle both constructors the same way.
    /// </summary>
    public PEXGraphicEventBrewingPotion(int player, int[] singleBrewParams, FlaskSlotSnapshot[] flask, StorageSlotSnapshot[] storages, GraphicPotionInstance[] brewingTable)
        : base(40, player) {
        BrewIterations = new BrewIterationGraphic[] { new BrewIterationGraphic(singleBrewParams) };
        Flask = flask;
        Storages = storages;
        BrewingTable = brewingTable;
	}
    
    public PEXGraphicEventBrewingPotion(int player, BrewIterationGraphic[] brews, FlaskSlotSnapshot[] flask, StorageSlotSnapshot[] storages, GraphicPotionInstance[] brewingTable)
        : base(40, player) {
        BrewIterations = brews;
        Flask = flask;
        Storages = storages;
        BrewingTable = brewingTable;
    }
   
	public BrewIterationGraphic[] BrewIterations {
		get;
		private set;
	}
    public FlaskSlotSnapshot[] Flask
    {
        get;
        private set;
    }

    public StorageSlotSnapshot[] Storages
    {
        get;
        private set;
    }

    public GraphicPotionInstance[] BrewingTable
    {
        get;
        private set;
    }
}

public class PEXGraphicEventPotionCompleted : PEXGraphicEvent {

    /// <summary>
    /// Parameters are laid out as player, tableSlot, potionType, depotSlot; the second constructor
    /// takes these two values from the given snapshot, so both overloads produce the same layout.
    /// </summary>
    public PEXGraphicEventPotionCompleted(int player, int tableSlot, int potionType, int depotSlot, int completedCount, int exhaustedCount, PlayerGraphicUpdate scoreUpdate)
        :base(43, player, tableSlot, potionType, depotSlot) {
        PotionDepotSlotSnap = new DepotSlotSnapshot() {
            slotIndex = depotSlot, potionType=potionType, completedPotionCount = completedCount,
             exhaustedPotionCount = exhaustedCount
        };
        PlayerProfileUpdate = scoreUpdate;
    }

    public PEXGraphicEventPotionCompleted(int player, int tableSlot, DepotSlotSnapshot depotSlotSnap, PlayerGraphicUpdate scoreUpdate)
        : base(43, player, tableSlot, depotSlotSnap.potionType, depotSlotSnap.slotIndex)
    {
        PotionDepotSlotSnap = depotSlotSnap;
        PlayerProfileUpdate = scoreUpdate;
    }

    public DepotSlotSnapshot PotionDepotSlotSnap
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Position 1 holds tableSlot in both constructors.
    /// </summary>
    public int BrewingTableSlot
    {
        get {
            return parameters[1];
        }
    }

    public PlayerGraphicUpdate PlayerProfileUpdate
    {
        get;
        private set;
    }

}

public class PEXGraphicEventWaitPlayerPotionChoice : PEXGraphicEvent {

    /// <summary>
    /// The ChoosePotion constant follows tableOwner as parameter 1.
    /// </summary>
    public PEXGraphicEventWaitPlayerPotionChoice(int tableOwner, bool asNotification, GraphicPotionInstance[] potions, GraphicPotionInstance[] currentTableSnap) 
        :base(22, tableOwner, PotionExplosionDigital.Rules.PEConsequenceBook.IXGame.ChoosePotion) {
        Potions = potions;
		ShowAsNotification = asNotification;
        BrewingTableSnapshot = currentTableSnap;
	}

	public GraphicPotionInstance[] Potions {
		get;
		private set;
	}

    public GraphicPotionInstance[] BrewingTableSnapshot
    {
        get;
        private set;
    }

    public bool ShowAsNotification
    {
        get;
        private set;
    }
}

public class PEXGraphicEventActivatePotion : PEXGraphicEvent {

    /// <summary>
    /// Layout: player, depotSlot, effect, completed, exhausted, notification flag. For example
    /// player 1, slot 3, effect 2, notification true and no counts gives {1, 3, 2, -1, -1, 1}; -1
    /// marks counts not supplied.
    /// </summary>
    public PEXGraphicEventActivatePotion(int player, bool asNotification, int depotSlot, int pePotionEffect, int completedPotions = -1, int exhaustedPotions = -1) 
        :base(44, player, depotSlot, pePotionEffect, completedPotions, exhaustedPotions, Convert.ToInt32(asNotification)) {

	}

	public int DepotSlot {
		get {
			return parameters[1];
		}
	}

    public int PEPotionEffect {
        get {
            return parameters[2];
        }
    }
      
	public bool ShowAsNotification {
		get {
			return Convert.ToBoolean(parameters [5]);
		}
	}

    /// <summary>
    /// Exposes positions 3 and 4 as {completed, exhausted}; the setter writes them in place and
    /// needs at least two elements.
    /// </summary>
    public int[] DepotSlotStateInfo
    {
        get {
            return parameters.SubArray(3, 2);
        }
        set {
            parameters[3] = value[0];
            parameters[4] = value[1];
        }
    }
}

public class PEXGraphicEventActivatePrismaticJoyPotion : PEXGraphicEventActivatePotion
{
    public PrismaticBrewAvailableInteractionStep[] availableInteractions;
    /// <summary>
    /// Passes the fixed effect code 5 and keeps the interaction steps in a public field.
    /// </summary>
    public PEXGraphicEventActivatePrismaticJoyPotion(int player, bool asNotification, int depotSlot, PrismaticBrewAvailableInteractionStep[] availableInteractions, int completedPotions = -1, int exhaustedPotions = -1) : base(player, asNotification, depotSlot, 5, completedPotions, exhaustedPotions)
    {
        this.availableInteractions = availableInteractions;
    }
}

public class PEXGraphicEventActivateElixirOfBlindLovePotion : PEXGraphicEventActivatePotion
{
    public int[][] opponentsFlasks;
    /// <summary>
    /// Passes the fixed effect code 4; the jagged array is kept as given.
    /// </summary>
    public PEXGraphicEventActivateElixirOfBlindLovePotion(int player, bool asNotification, int depotSlot, int[][] opponentsFlasks, int completedPotions = -1, int exhaustedPotions = -1)
        : base(player, asNotification, depotSlot, 4, completedPotions, exhaustedPotions)
    {
        this.opponentsFlasks = opponentsFlasks;
    }
}

public class PEXGraphicEventActivateSandsOfTimePotion : PEXGraphicEventActivatePotion
{
    public DepotSlotSnapshot[] depotSnapshot;
    /// <summary>
    /// Effect code 2 with counts left at -1, then the first snapshot entry whose slotIndex equals
    /// depotSlot fills them in; with no match the counts stay {-1, -1}.
    /// </summary>
    public PEXGraphicEventActivateSandsOfTimePotion(int player, bool asNotification, int depotSlot, DepotSlotSnapshot[] depotSnapshot) : base(player, asNotification, depotSlot, 2)
    {
        this.depotSnapshot = depotSnapshot;
        for (int i=0;i<depotSnapshot.Length;i++)
            if (depotSnapshot[i].slotIndex == depotSlot)
            {
                DepotSlotStateInfo = new int[] { depotSnapshot[i].completedPotionCount,  depotSnapshot[i].exhaustedPotionCount };
                break;
            }
    }
}

public class PEXGraphicEventIngredientManipulation : PEXGraphicEvent {

    /// <summary>
    /// The caller chooses the event id, which is also kept in PEXGEId; parameters become player,
    /// quantity, stockOrRestored, read back by Quantity and Manipulated.
    /// </summary>
    public PEXGraphicEventIngredientManipulation(int pexgeId, int player, FlaskSlotSnapshot[] flask, StorageSlotSnapshot[] storages, GraphicPotionInstance[] brewingTable, int stockOrRestored, int quantity) 
        :base(pexgeId, player, quantity, stockOrRestored) {
        PEXGEId = pexgeId;
        Flask = flask;
        Storages = storages;
        BrewingTable = brewingTable;
	}
    public int PEXGEId
    {
        get;
        private set;
    }

    public FlaskSlotSnapshot[] Flask
    {
        get;
        private set;
    }

    public StorageSlotSnapshot[] Storages
    {
        get;
        private set;
    }

    public GraphicPotionInstance[] BrewingTable
    {
        get;
        private set;
    }

    public int Manipulated
    {
        get {
            return parameters[2];
        }
    }

    public int Quantity
    {
        get {
            return parameters[1];
        }
    }

}
#endregion

#endregion


public class PEXGraphicEventNextPlayerSelected : PEXGraphicEvent {
    /// <summary>
    /// The three flags are stored as 0 or 1 at positions 1 to 3 and read back by the properties
    /// below.
    /// </summary>
    public PEXGraphicEventNextPlayerSelected(int player, bool interactable, bool startOrResume, bool switchTable)
		: base(21, player, Convert.ToInt32(interactable), Convert.ToInt32(startOrResume), Convert.ToInt32(switchTable)) {
	}

	public bool IsInteractable {
		get {
			return Convert.ToBoolean(parameters [1]);
		}
	}

	public bool IsStartOrResume {
		get {
			return Convert.ToBoolean(parameters [2]);	
		}
	}

    public bool ShouldSwitchTable
    {
        get {
            return Convert.ToBoolean(parameters[3]);    
        }
    }

    /// <summary>
    /// Filled in by the producer after construction; they stay false or null otherwise.
    /// </summary>
    public bool CanActivateSands { get; set; }
    public bool CanActivatePrismatic { get; set; }
    public bool CanActivateBlindLove { get; set; }
    public GraphicPotionInstance[] BrewingTableSnapshot { get; set; }
    public DepotSlotSnapshot[] DepotSnapshot { get; set; }
    public FlaskSlotSnapshot[] FlaskSnapshot { get; set; }
    public StorageSlotSnapshot[] StoragesSnapshot { get; set; }
    public DepotTokensInfo TokensSnapshot { get; set; }
}

public class PEXGraphicEventTokenEarned : PEXGraphicEvent {
    /// <summary>
    /// No parameters are passed, so HeadOrPlayer cannot be read; the value is four times the token
    /// count, e.g. 3 tokens give 12.
    /// </summary>
    public PEXGraphicEventTokenEarned(bool toDepot, int depotOrProfileSlot, bool isFiveKind, int remainingTokens)
        :base(50) {
        TokenToDepot = toDepot;
        Slot = depotOrProfileSlot;
        RemainingTokens = remainingTokens;
        RemainingTokensValue = remainingTokens * 4;
        IsFiveKind = isFiveKind;
    }

	public int RemainingTokens {
		get;
		private set;
    }

    public int RemainingTokensValue
    {
        get;
        private set;
    }

	public bool TokenToDepot {
		get;
		private set;
    }

    public int Slot
    {
        get;
        private set;
    }

    public bool IsFiveKind
    {
        get;
        private set;
    }
    
}
#endregion

#region Game Over Events

public class PEXGraphicEventGameOver : PEXGraphicEvent {
    /// <summary>
    /// Only Results and LocalPlayers are assigned here.
    /// </summary>
    public PEXGraphicEventGameOver(PlayerScoreInfoGraphic[] results, HashSet<int> localPlayers) : base(60) {
        Results = results;
        LocalPlayers = localPlayers;
	}

    public PEMatchStateSnapshot ResultsSnapshot
    {
        get;
        private set;
    }

	public PlayerScoreInfoGraphic[] Results {
		get;
		private set;
    }

    public HashSet<int> LocalPlayers
    {
        get;
        private set;
    }
}
#endregion


public class PEXDirectGraphicEventProfilesDetails : PEXGraphicEvent {
    public PEXDirectGraphicEventProfilesDetails(PlayerDetailsSnapshot[] details) :base(103) {
        ProfilesDetails = details; 
    }

    public PlayerDetailsSnapshot[] ProfilesDetails
    {
        get; private set;
    }
}

public class PEXDirectGraphicEventPlayerClock : PEXGraphicEvent
{
    /// <summary>
    /// playerIndex goes to parameters[0]; the remaining time is a long in milliseconds, kept
    /// outside the int array.
    /// </summary>
    public PEXDirectGraphicEventPlayerClock(int playerIndex, long clockRemainingMilliseconds, bool pause) : base(101, playerIndex)
    {
        ClockMilliseconds = clockRemainingMilliseconds;
        Pause = pause;
    }

    public long ClockMilliseconds
    {
        get; private set;
    }

    public bool Pause
    {
        get; private set;
    }
}

public class PEXDirectGraphicEventPlayersInfos : PEXGraphicEvent {
    /// <summary>
    /// firstPlayer defaults to -1, which HasValidFirstPlayer treats as none; FirstPlayer returns
    /// the raw value, -1 included.
    /// </summary>
    public PEXDirectGraphicEventPlayersInfos(PlayerInfoGraphic[] infos, int firstPlayer = -1) : base(102, firstPlayer)
    {
        PlayersInfosGraphic = infos;
    }

    public bool HasValidFirstPlayer
    {
        get {
            return parameters[0] != -1;
        }
    }

    public int FirstPlayer
    {
        get
        {
            return parameters[0];
        }
    }

    public PlayerInfoGraphic[] PlayersInfosGraphic
    {
        get;
        private set;
    }
}

public class PEXDirectGraphicEventPlayersProfileSnapshot : PEXGraphicEvent {
    /// <summary>
    /// scores and onlineStatus are read as parallel arrays, so onlineStatus must be at least as
    /// long as scores; entry i is current only when i equals current, so an out-of-range current
    /// marks none.
    /// </summary>
    public PEXDirectGraphicEventPlayersProfileSnapshot(int[] scores, int[] onlineStatus, int current) : base(104) {
        Snapshots = new PlayerGraphicUpdate[scores.Length];
        for (int i=0;i<Snapshots.Length;i++)
        {
            Snapshots[i] = new PlayerGraphicUpdate() { score = scores[i], onlineStatus = onlineStatus[i], isCurrent = (i == current) };
        }
    }

    /// <summary>
    /// Builds updateIndex + 1 entries; all before updateIndex get shouldSkipUpdate true and
    /// updateIndex gets a fresh entry with the data. E.g. updateIndex 2 gives three entries, 0 and
    /// 1 skipped; players after it have no entry.
    /// </summary>
    public PEXDirectGraphicEventPlayersProfileSnapshot(int updateIndex, int score, int onlineStatus, bool isCurrent) : base(104)
    {
        Snapshots = new PlayerGraphicUpdate[updateIndex+1];
        for (int p = 0; p < Snapshots.Length; p++)
        {
            Snapshots[p].shouldSkipUpdate = !(p == updateIndex);
            if (p == updateIndex)
            {
                Snapshots[p] = new PlayerGraphicUpdate() { score = score, onlineStatus = onlineStatus, isCurrent = isCurrent };
            }
        }
    }

    public PlayerGraphicUpdate[] Snapshots
    {
        get; private set;
    }
}

public class PEXDirectGraphicEventPlayersPresenceStatusSnapshot : PEXGraphicEvent {
    public PEXDirectGraphicEventPlayersPresenceStatusSnapshot(int[] status) : base(105) {
        Snapshots = status;
    }

    public int[] Snapshots
    {
        get; private set;
    }
}

public class PEXDirectGraphicEventTokenAssignementSnaphot : PEXGraphicEvent {
    /// <summary>
    /// Same rule as the token-earned event: value is four times the count, e.g. 5 gives 20.
    /// </summary>
    public PEXDirectGraphicEventTokenAssignementSnaphot(int remainingTokens, DepotTokensInfo[] playersTokens, int displayedPlayerIndex) : base(106)
    {
        RemainingTokens = remainingTokens;
        RemainingTokensValue = RemainingTokens * 4;
        DepotTokens = playersTokens;
        DisplayedPlayerIndex = displayedPlayerIndex;
    }
    public int DisplayedPlayerIndex
    {
        get;
        private set;
    }

    public int RemainingTokens
    {
        get; private set;
    }

    public int RemainingTokensValue
    {
        get;
        private set;
    }

    public DepotTokensInfo[] DepotTokens
    {
        get; private set;
    }
}

public class PEXDirectGraphicEventRecipesLibrarySnapshot : PEXGraphicEvent {
    public PEXDirectGraphicEventRecipesLibrarySnapshot(GraphicPotionInstance[] recipes) : base(107)
    {
        AvailableRecipes = recipes;
    }

    public GraphicPotionInstance[] AvailableRecipes
    {
        get; private set;
    }

}

public class PEXDirectGraphicEventAutofillStateUpdate : PEXGraphicEvent {
    /// <summary>
    /// Availability is stored as 0 or 1 at position 0.
    /// </summary>
    public PEXDirectGraphicEventAutofillStateUpdate(bool available) : base(108, Convert.ToInt32(available))
    {
    }

    public bool Available
    {
        get {
            return Convert.ToBoolean(parameters[0]);
        }
    }
}

public class PEXDirectGE_DebugFlask : PEXGraphicEvent {
    /// <summary>
    /// Pairs a flask snapshot with the event it accompanies.
    /// </summary>
    public PEXDirectGE_DebugFlask(FlaskSlotSnapshot[] flask, PEXGraphicEvent flow) : base(1001) {
        FlaskSnapshot = flask;
        AssociatedEvent = flow;
    }

    public FlaskSlotSnapshot[] FlaskSnapshot {
        get;
        private set;
    }

    public PEXGraphicEvent AssociatedEvent {
        get;
        private set;
    }
}
