/*
 * Models a match and its players. GameInstance holds a fixed-size array of player slots, a rules
 * configuration, and a list of game events recorded for the match. Slots are filled in order by
 * the add methods, by placeholder insertion, or by MatchPlayers, which reconciles the slots with a
 * list of wanted ids and bots. GameInstance and PEXPlayer each have a comma-separated text form,
 * and the GameInstance form is the game type followed by each player's fields.
 */
using PEX.Extentions;

public class GameInstance {
    public enum GameType { singleplayer = 0, multiplayer_pass = 1, multiplayer_waiting_configuration = 2, multiplayer_online_host = 3, multiplayer_online_guest = 4 };
    /// <summary>
    /// Its length is fixed at playerNum. Slots may be null, and the add methods fill the first null
    /// slot.
    /// </summary>
    PEXPlayer[] activePlayers;
    public GameInstance(int playerNum, GameType matchType = GameType.singleplayer) {
        Type = matchType;
        PlayerNum = playerNum;
        activePlayers = new PEXPlayer[playerNum];
        // A value of -1 marks the seed and starting player as not yet chosen, and CanBeContinue
        // and IsNewMatch check randomSeed against it.
        Configuration = new PotionExplosionDigital.Rules.PEDRulezConfiguration() {
            randomSeed = -1,
            startingPlayer = -1,
            playerNum = playerNum
        };
        MatchState = new System.Collections.Generic.List<LSA.Logic.GenericInfrastructure.GameEvent>();
    }

    public GameType Type {
        get;
        set;
    }

    public int PlayerNum {
        get;
        private set;
    }

    public bool IsReplay {
        get;set;
    }

    public PEXPlayer[] GamePlayers {
        get {
            return activePlayers;
        }
    }

    public System.Collections.Generic.List<int> DoWIdArray
    {
        get
        {
            System.Collections.Generic.List<int> outPutList = new System.Collections.Generic.List<int>();
            for (int i = 0; i < activePlayers.Length; i++)
            {
                if (activePlayers[i] != null)
                {
                    // Null slots are skipped, but a placeholder slot contributes its -1 id.
                    outPutList.Add( activePlayers[i].DOW_UID);
                }
            }

            return outPutList;
        }
    }
    public PotionExplosionDigital.Rules.PEDRulezConfiguration Configuration {
        get;
        set;
    }

    public System.Collections.Generic.List<LSA.Logic.GenericInfrastructure.GameEvent> MatchState {
        get;
        private set;
    }

    public PlayRealGameConfiguration PlayRealAdditionalConfigs {
        get;
        set;
    }

    public PEXGameDetails GameDetails {
        get;
        set;
    }

    public int PlayerMatchId { get; set; }

    public string OfflineMatchId { get; set; }

    public bool CanBeContinue {
        get {
            // Needs recorded events and a chosen seed; IsNewMatch is its exact negation.
            return MatchState != null && MatchState.Count > 0 && ( Configuration.randomSeed != -1);
        }
    }

    public bool IsNewMatch {
        get {
            return MatchState == null || MatchState.Count == 0 || ( Configuration.randomSeed == -1);
        }
    }

    public bool Hosting {
        get {
            // True for every type except the online guest, including singleplayer and
            // pass-and-play.
            return Type != GameType.multiplayer_online_guest;
        }
    }

    public bool WaitingConfiguration {
        get {
            return Type == GameType.multiplayer_waiting_configuration;
        }
    }

    public bool IsOnline {
        get {
            return Type == GameType.multiplayer_online_guest || Type == GameType.multiplayer_online_host;
        }
    }

    public bool ShouldResume { get; set; }

    public string StringIdentifier { get; set; }
    public PotionExplosionDigital.Rules.PEDStartingGrid CustomStartingGrid { get; set; }
    public PotionExplosionDigital.Rules.PEDStartingBrewingTable[] CustomTables { get; set; }
    public bool IsTutorial { get; set; }
    /// <summary>
    /// Returns null and adds nothing when every slot is occupied.
    /// </summary>
    public PEXPlayer AddPlayer(int playerUID, string playerName, int playerType, int localId = -1
        , bool isBuddy = false) {
        for (int i = 0; i < activePlayers.Length; i++) {
            if (activePlayers[i] == null) {
                activePlayers[i] = new PEXPlayer(playerUID, playerName, playerType, localId, isBuddy);
                return activePlayers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// When every slot is occupied, the player is not added and nothing signals it.
    /// </summary>
    public void AddPlayer(PEXPlayer p) {
        for (int i = 0; i < activePlayers.Length; i++) {
            if (activePlayers[i] == null) {
                activePlayers[i] = p;
                break;
            }
        }
    }

    public void RemovePlayer(int playerUID) {
        for (int i = 0; i < activePlayers.Length; i++) {
            // Only the first slot with a matching id is removed.
            if (activePlayers[i] != null && activePlayers[i].DOW_UID == playerUID) {
                activePlayers.RemoveAndShift(i);
                break;
            }
        }
    }

    public void ClearPlayers() {
        for (int i = 0; i < activePlayers.Length; i++) {
            activePlayers[i] = null;
        }
    }

    public void AddPlayersPlaceholders() {
        for (int i = 0; i < activePlayers.Length; i++) {
            if (activePlayers[i] == null) {
                // Each read of Placeholder builds a new instance with id -1 and no name, so filled
                // slots never share an object.
                activePlayers[i] = PEXPlayer.Placeholder;
            }
        }
    }

    /// <summary>
    /// replaceAtIndex must lie between 0 and PlayerNum-1, or the array access throws
    /// IndexOutOfRangeException.
    /// </summary>
    public PEXPlayer ReplacePlayer(int replaceAtIndex, int playerUID, string playerName, int playerType, int localId
        , bool isBuddy, CoatOfArms coa = CoatOfArms.dragon) {
        activePlayers[replaceAtIndex] = new PEXPlayer(playerUID, playerName, playerType, localId, isBuddy) {
            CoatOfArms = coa
        };
        return activePlayers[replaceAtIndex];
    }

    public void ReplaceEmptyOrPlaceholder(int playerUID, string playerName, int playerType, int localId, bool isBuddy) {
        for (int i = 0; i < activePlayers.Length; i++) {
            // Fills only the first null or placeholder slot and does nothing when there is none.
            if (activePlayers[i] == null || activePlayers[i].Type == PlayerType.Placeholder) {
                activePlayers[i] = new PEXPlayer(playerUID, playerName, playerType, localId, isBuddy);
                break;
            }
        }
    }

    /// <summary>
    /// Example: slots with ids [5,0,7], wanted [5,9] and one bot give ids {5,9}. Slot 5 is wanted,
    /// so 5 leaves ids. Slot 0 is kept as the bot, leaving botCount 0. Slot 7 is cleared. Id 9 is
    /// added into the freed slot and [9] is returned.
    /// </summary>
    public int[] MatchPlayers(int[] playerUID, int botCount) {
        System.Collections.Generic.HashSet<int> ids = new System.Collections.Generic.HashSet<int>(playerUID);

        if (botCount > 0) {
            // Id 0 marks bots here, so when bots are requested it is not treated as a wanted
            // player to add.
            ids.Remove(0);
        }

        for (int i = 0; i < activePlayers.Length; i++) {
            if (activePlayers[i] != null) {
                bool isContained = false;
                for (int j = 0; !isContained && j < playerUID.Length; j++) {
                    isContained = playerUID[j] == activePlayers[i].DOW_UID;
                }

                if (!isContained && botCount > 0 && activePlayers[i].DOW_UID == 0) {
                    botCount--;
                } else if (!isContained) {
                    activePlayers[i] = null;
                } else {
                    ids.Remove(activePlayers[i].DOW_UID);
                }
            }
        }

        int[] newPlayersArray = new int[ids.Count];
        if (ids.Count > 0) {
            foreach (int id in ids) {
                // New ids get the placeholder type but keep their real id. If no slot is free the
                // player is not added, yet the id is still in the returned array.
                AddPlayer(id, "Player", PlayerType.Placeholder);
            }

            ids.CopyTo(newPlayersArray);
        }

        return newPlayersArray;
    }

    public void SortPlayerOnLocalId() {
        // Every slot must be non-null, since the comparison reads LocalId on both players.
        System.Array.Sort(activePlayers, (p0, p1) => p0.LocalId.CompareTo(p1.LocalId));
    }

    public System.Collections.Generic.Dictionary<int, PEXPlayer> MappedPlayers() {
        System.Collections.Generic.Dictionary<int, PEXPlayer> players =
            new System.Collections.Generic.Dictionary<int, PEXPlayer>();
        for (int i = 0; i < activePlayers.Length; i++) {
            // Skips bot id 0. On a duplicate id the first slot wins, so several -1 placeholders
            // yield a single entry.
            if (activePlayers[i] != null && activePlayers[i].DOW_UID != 0 &&
                !players.ContainsKey(activePlayers[i].DOW_UID)) {
                players.Add(activePlayers[i].DOW_UID, activePlayers[i]);
            }
        }

        return players;
    }

    public PEXPlayer PlayerWithLocalId(int localId) {
        // Every slot must be non-null. Returns the first match or null.
        return System.Array.Find(activePlayers, p => p.LocalId == localId);
    }
    /// <summary>
    /// Use DEV_Deserialize() to get back serialized instance.
    /// </summary>
    public string DEV_Serialize() {
        System.Text.StringBuilder returnString = new System.Text.StringBuilder();

        // Output is the type, then each player's five comma-terminated fields, then a closing '$'.
        // Every slot must be non-null.
        returnString.AppendFormat("{0},", (int)Type);
        foreach (var player in activePlayers) {
            returnString.Append(player.DEV_Serialize());
        }

        returnString.Append("$");

        return returnString.ToString();
    }

    public static GameInstance DEV_Deserialize(string serialized) {
        string[] serComponents = serialized.Split(',');
        // A leading '$' on the first field is stripped before the type is parsed.
        if (serComponents[0][0] == '$') {
            serComponents[0] = serComponents[0].Substring(1);
        }

        // A trailing comma yields an empty last field, which is dropped so the field count stays a
        // multiple of the player layout plus one.
        if (string.IsNullOrEmpty(serComponents.Last())) {
            serComponents = serComponents.CutLast();
        }

        int playerComponents = 4; //For serialization not containing CoA
        int playerCount = (serComponents.Length - 1) / playerComponents;
        // After the game type, 2 to 4 players take 8, 12 or 16 fields in the four-field layout and
        // 10, 15 or 20 in the five-field one, so the count tells them apart (a player's name may be
        // a number). Example: 11 fields give (11-1)/5 = 2 players.
        if ((serComponents.Length - 1) % 5 == 0) {
            playerComponents = 5;
            playerCount = (serComponents.Length - 1) / playerComponents;
        }

        GameInstance gi = new GameInstance(playerCount, (GameType)(int.Parse(serComponents[0])));
        for (int i = 0; i < playerCount; i++) {
            gi.AddPlayer(PEXPlayer.DEV_Deserialize(serComponents.SubArray(1 + i * playerComponents,
                playerComponents)));
        }

        return gi;
    }
}

public class PEXPlayer {
    public PEXPlayer(int uid, string playerName, int playerType, int localId = -1, bool isBuddy = false) {
        Name = playerName;
        DOW_UID = uid;
        Type = playerType;
        LocalId = localId;
        IsBuddy = isBuddy;
        CustomCoatOfArms = null;
    }

    public string Name {
        get;
        set;
    }

    public int DOW_UID {
        get;
        private set;
    }

    public int Type {
        get;
        set;
    }

    public int LocalId {
        get;
        set;
    }

    public CoatOfArms CoatOfArms {
        get;
        set;
    }

    public bool IsBuddy {
        get; set;
    }
    /// <summary>
    /// Dynamic coat of arms identifier may be require for robots in online mode
    /// </summary>
    public string CustomCoatOfArms {
        get;
        set;
    }

    public static PEXPlayer Placeholder {
        get {
            return new PEXPlayer(-1, null, PlayerType.Placeholder);
        }
    }

    /// <summary>
    /// The only way to change DOW_UID after construction.
    /// </summary>
    public void ToBot(int botUniqueId) {
        DOW_UID = botUniqueId;
    }

    public override string ToString() {
        return string.Format("PEXPlayer[{0}@{1} (DoW id:{2}|local:{3})]", Name, (PlayerType.Description)Type, DOW_UID,
            LocalId);
    }

    /// <summary>
    /// Serializes this instance. Use Deserialize() to get back an object.
    /// </summary>
    public string DEV_Serialize() {
        // Escaping the name turns any comma into %2C so it cannot split the fields; a null name is
        // written as empty. Fields are name, id, type, local id and coat of arms.
        return System.Uri.EscapeDataString(Name ?? "") + "," + DOW_UID + "," + Type + "," + LocalId + "," + ((int)CoatOfArms) + ",";
    }

    public static PEXPlayer DEV_Deserialize(string serialized) {
        string[] serComponents = serialized.Split(',');
        return DEV_Deserialize(serComponents);
    }

    public static PEXPlayer DEV_Deserialize(string[] serializedComponents) {
        // Fewer than four fields yields null.
        if (serializedComponents.Length < 4) {
            return null;
        }

        PEXPlayer newPlayer = new PEXPlayer(int.Parse(serializedComponents[1]), System.Uri.UnescapeDataString(serializedComponents[0]),
            int.Parse(serializedComponents[2])) {
            LocalId = int.Parse(serializedComponents[3])
        };
        // The coat of arms field is optional. IsBuddy and CustomCoatOfArms are not restored and
        // keep their constructor defaults.
        if (serializedComponents.Length > 4) {
            newPlayer.CoatOfArms = (CoatOfArms)int.Parse(serializedComponents[4]);
        }

        // The stored name of an AI player is replaced by the localized name for its difficulty.
        if (newPlayer.Type == PlayerType.AI_EASY) {
            newPlayer.Name = LocalizationManager.LocalizedString("AI_NAME_EASY");
        } else if (newPlayer.Type == PlayerType.AI_HARD) {
            newPlayer.Name = LocalizationManager.LocalizedString("AI_NAME_HARD");
        }

        return newPlayer;
    }
}
