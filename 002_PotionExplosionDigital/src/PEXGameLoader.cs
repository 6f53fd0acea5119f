/*
 * Rebuilds a match from its stored history by replaying it through the rules engine. While it
 * replays, it keeps per-player maps between GUI positions and rules instance ids up to date. Both
 * single-argument entry points put the potion list into the configuration, create a PEDigitalRulez
 * and call the replaying LoadGame. That method queues the consequences of StartGame and feeds the
 * next stored cause back whenever a WaitPlayerAction or DepotRecipeUpdated consequence is reached.
 * Before each queued consequence is consumed, updateMaps refreshes the brewing, depot and
 * potion-choice maps and tracks the active player in gamePhase, which stays readable through
 * Phase, FirstPlayer and LoadedMaps.
 */
using System.Linq;
using System.Collections.Generic;

using LSA.Logic.GenericInfrastructure;
using LSA.Logic.GenericInfrastructure.MatchManager;
using PotionExplosionDigital.Rules;
using PotionExplosionDigital.Rules.Utils;
using PEX;
using PEX.Extentions;

/// <summary>
/// Questa classe gestisce le associazioni tra istanze di Consequence e l'effettivo comportamento del SingleGame.
/// 
/// In questa classe vengono utilizzate delle Map per collocare gli oggetti nei corretti punti di localizzazione
/// </summary>
public class PEXGameLoader
{
  /// <summary>
  /// Phase codes as int constants, with an enum of the same values for readable names; each
  /// Playing_Pn equals Playing_P0 + n, so player 2 gives 4.
  /// </summary>
  struct GamePhase
  {
    public const int Initializing = 0;
    public const int Starting = 1;
    public const int Playing_P0 = 2;
    public const int Playing_P1 = 3;
    public const int Playing_P2 = 4;
    public const int Playing_P3 = 5;
    public const int WaitingConfiguration = 11;
    public const int WaitingFirstPlayer = 12;

    public enum Description
    {
      Initializing,
      Starting,
      Playing_P0,
      Playing_P1,
      Playing_P2,
      Playing_P3,
      WaitingConfiguration = 11,
      WaitingFirstPlayer,
    }
  }

  private int gamePhase;
  private PEDRulezConfiguration config;
  private PEDigitalRulez rulebook;
  /// <summary>
  /// One bridge per player, indexed by player number; a cause's first parameter selects which
  /// bridge translates it.
  /// </summary>
  private PEXLogicBridgePlayerMaps[] playersBridgeMaps;


  public PEXGameLoader()
  {
  }

  public int Phase { get { return gamePhase; } }
  public int FirstPlayer { get; private set; }

  public PEXLogicBridgePlayerMaps[] LoadedMaps { get { return playersBridgeMaps; } }

  /// <summary>
  /// Replays the whole history and then copies the active player, the skill token countdown and the
  /// scores from the resulting snapshot.
  /// </summary>
  public PEXGameDetails GameDetails(GameInstance game)
  {
    PEDRulezConfiguration conf = game.Configuration;
    conf.matchPotionList = DataManager.PotionDB();
    game.Configuration = conf;

    PEDigitalRulez rulez = new PEDigitalRulez(game.Configuration);
    LoadGame(game, rulez);

    PEXGameDetails details = new PEXGameDetails();
    PEMatchStateSnapshot mss = rulez.Snapshot;
    details.playerNum = game.PlayerNum;
    details.activePlayer = mss.ActivePlayer;
    details.remainingSkillTokens = mss.SkillTokenCountdown;
    details.scores = mss.SimpleScores;
    details.gameConfiguration = conf;

    return details;
  }


  public PEDigitalRulez LoadGame(GameInstance game)
  {
    PEDRulezConfiguration conf = game.Configuration;
    conf.matchPotionList = DataManager.PotionDB();
    game.Configuration = conf;

    PEDigitalRulez rulez = new PEDigitalRulez(game.Configuration);
    LoadGame(game, rulez);

    return rulez;
  }


  /// <summary>
  /// Process the MachState (which represents the complete history of the game so far) to generate all the
  /// logical consequences of the previosly storied game.
  /// Along the loading of the game some important infos are directly stored inside this PEXGameLoader, most
  /// of all the current game phase.
  /// The method must return the consequence just before the one that propose further player interaction, such as
  /// PEClientInterface.WaitPlayerAction or PEClientInterface.WaitThrowDice
  /// </summary>
  /// <param name="game">GameInstance containing game history</param>
  /// <param name="rulebook">PEDigitalRulez instance that represents the game rules</param>
  /// <returns>last Consequence generated that represents the player interaction point.</returns>
  public Consequence LoadGame(GameInstance game, PEDigitalRulez rulebook)
  {
    config = game.Configuration;
    config.matchPotionList = DataManager.PotionDB();

    this.rulebook = rulebook;
    // Only CAUSE events are kept, in stored order; they are the answers replayed one per wait
    // point.
    Cause[] storedMatchState = game.MatchState.FindAll(ge => ge.type == GameEventType.CAUSE).ConvertAll(ge => ge as Cause).ToArray();
    gamePhase = GamePhase.Starting;
    
    playersBridgeMaps = new PEXLogicBridgePlayerMaps[config.playerNum];
    for (int p = 0; p < playersBridgeMaps.Length; p++)
    {
      playersBridgeMaps[p] = new PEXLogicBridgePlayerMaps();
      playersBridgeMaps[p].Rulebook = rulebook;
    }

    List<Cause> pendingCauses = new List<Cause>();
    // The queue is FIFO: generated consequences go to the end and the head is removed only after
    // its causes are processed.
    List<Consequence> pendingConsequences = new List<Consequence>(rulebook.StartGame());
    int testIndex = 0;
    bool isFirstConsequence = false;
    Consequence lastConsequence = null;

    while (pendingConsequences.Count > 0)
    {
      Consequence c = pendingConsequences[0];
      isFirstConsequence = c.id == 1;

      updateMaps(c);

      // GameOver?
      if (c.id == PEConsequenceBook.IXGame.GameOver)
      {
        lastConsequence = c;
        return lastConsequence;
      }

      // Remembers the latest interaction point, so the return value is the last one reached when
      // the queue drains.
      if (c.id == PEConsequenceBook.IXGame.WaitPlayerAction || c.id == PEConsequenceBook.IXPlayer.DepotRecipeUpdated)
      {
        lastConsequence = c;
      }

      // testIndex wait checks are required to avoid multiple issue for the same Consequence
      if ((c.id == PEConsequenceBook.IXGame.WaitPlayerAction || c.id == PEConsequenceBook.IXPlayer.DepotRecipeUpdated) && testIndex < storedMatchState.Length)
      {
        // A new Cause is built for each answer because ApplyMaps below rewrites the parameters of
        // the cause it receives. Once every stored cause is used, later wait points get no answer
        // and the queue empties.
        Cause answer = new Cause(storedMatchState[testIndex].id, storedMatchState[testIndex].parameters.Duplicate());
        testIndex++;
        pendingCauses.Add(answer);
      }

      // Process Causes
      while (pendingCauses.Count > 0)
      {
        Cause nextCause = pendingCauses[0];
        Consequence[] generatedConsequences = null;

        // apply mappings
        playersBridgeMaps[nextCause.parameters[0]].ApplyMaps(nextCause);

        // generate and store
        generatedConsequences = rulebook.GenerateCauseConsequences(nextCause);
        pendingConsequences.AddRange(generatedConsequences);

        pendingCauses.RemoveAt(0);
      }

      pendingConsequences.RemoveAt(0);
    }

    // Null when no wait or depot-recipe consequence was produced, for example if StartGame yields
    // an empty list.
    return lastConsequence;
  }


  private void updateMaps(Consequence c)
  {
    switch (c.id)
    {
      case PEConsequenceBook.IXGame.WaitPlayerAction:
        updateMapForWaitConsequence(c);
        break;
      case PEConsequenceBook.IXPlayer.TransferFromBrewingToDepot:
        {
          // The type is read before ApplyMaps, because ApplyMaps overwrites this last parameter
          // with the local brewing slot and frees that slot.
          int type = PotionInstance.GetType((uint)c.parameters[c.parameters.Length - 1]);
          playersBridgeMaps[rulebook.Snapshot.ActivePlayer].ApplyMaps(c);
          // Reserves a depot slot for the transferred type, or reuses the slot already holding it.
          playersBridgeMaps[rulebook.Snapshot.ActivePlayer].MapToDepotSlot(type);
        }
        break;

      default:
        break;
    }
  }


  private void updateMapForWaitConsequence(Consequence c)
  {
    PEMatchStateSnapshot mss = rulebook.Snapshot;

    // The first wait point maps every brewing table and fixes FirstPlayer; with active player 1
    // the phase becomes Playing_P1.
    if (gamePhase == GamePhase.Starting)
    {
      // initialize
      for (int p = 0; p < config.playerNum; p++)
        updatePlayerMapsWithBrewingTableSnapshot(p, true, mss.Players[p].BrewingTable);
      FirstPlayer = mss.ActivePlayer;
      gamePhase = GamePhase.Playing_P0 + mss.ActivePlayer;
    }

    if (gamePhase >= GamePhase.Playing_P0)
    {
      // A phase that no longer matches the active player means the turn passed, so the tables are
      // remapped for the new player.
      if (gamePhase != GamePhase.Playing_P0 + mss.ActivePlayer)
      {
        for (int p = 0; p < config.playerNum; p++)
          updatePlayerMapsWithBrewingTableSnapshot(p, true, mss.Players[p].BrewingTable);
        gamePhase = mss.ActivePlayer + GamePhase.Playing_P0;

        updatePlayerMapsOnNextPlayerSelected(mss.ActivePlayer);
      }

      // A choice wait needs a fresh index-to-instance map so that the replayed ChoosePotion answer
      // can be translated.
      if (c.parameters[0] == PEConsequenceBook.IXGame.ChoosePotion)
      {
        updateMapsPotionChooseList();
      }
    }
  }




  /// <summary>
  /// With tryResume, a potion keeps the slot it already holds and only unmapped potions take a free
  /// slot. With map [7, 0] and potions 7 and 9, potion 7 stays in slot 0 and potion 9 takes slot 1.
  /// </summary>
  private void updatePlayerMapsWithBrewingTableSnapshot(int tableOwner, bool tryResume, params PEIncompletePotionSnapshot[] potions)
  {
    GraphicPotionInstance[] gPotions = new GraphicPotionInstance[potions.Length];

    for (int i = 0; i < potions.Length; i++)
    {
      int slot;
      if (tryResume)
      {
        slot = playersBridgeMaps[tableOwner].ResumeBrewPotion(potions[i].InstanceID);
      }
      else
      {
        slot = playersBridgeMaps[tableOwner].StartBrewPotion(potions[i].InstanceID);
      }

      if (tryResume && (slot == -1))
        slot = playersBridgeMaps[tableOwner].StartBrewPotion(potions[i].InstanceID);
    }
  }

  private void updatePlayerMapsOnNextPlayerSelected(int player)
  {
    PEMatchStateSnapshot mss = rulebook.Snapshot;
    PEIncompletePotionSnapshot[] incp = mss.Players[player].BrewingTable;

    updatePlayerMapsWithBrewingTableSnapshot(player, true, incp);

    // Depot Map init: sorted by owned potions
    int[,] typeMap = new int[6, 3];
    IEnumerator<uint> completed = mss.Players[player].CompletedPotions;
    PEXLogicBridgePlayerMaps bridge = playersBridgeMaps[player];

    int slot = 0;

    while (completed.MoveNext())
    {
      int type = PotionInstance.GetType(completed.Current);    // 0-8
      // MapToDepotSlot assigns slots in first-seen order, completed potions before exhausted ones.
      int mSlot = bridge.MapToDepotSlot(type);

      if (typeMap[mSlot, 0] != type)
      {
        typeMap[mSlot, 0] = type;
        slot++;
      }

      typeMap[mSlot, 1]++;
    }

    IEnumerator<uint> exhausted = mss.Players[player].ExhaustedPotions;

    while (exhausted.MoveNext())
    {
      int type = PotionInstance.GetType(exhausted.Current);    // 0-8
      int mSlot = bridge.MapToDepotSlot(type);

      if (typeMap[mSlot, 0] != type)
      {
        typeMap[mSlot, 0] = type;
        slot++;
      }

      typeMap[mSlot, 2]++;
    }

  }

  private void updateMapsPotionChooseList()
  {
    IEnumerator<PotionInstance> potionDraw = rulebook.Snapshot.PotionStackSnapshot.AvailablePotionDraw;
    List<GraphicPotionInstance> gPotions = new List<GraphicPotionInstance>();

    while (potionDraw.MoveNext())
    {
      PotionInstance pi = potionDraw.Current;
      // brewingSlot holds the instance id only until PrepareChoosingPotionMap stores it and
      // replaces it with the list index.
      gPotions.Add( new GraphicPotionInstance()
      {
        potionType = PotionInstance.GetType(pi.InstanceID),
        brewingSlot = (int)pi.InstanceID,
        shortRecipe = pi.Recipe,
        score = PotionInstance.GetScore(pi.InstanceID)
      });
    }

    // The choice map belongs to the active player, whose bridge translates the ChoosePotion cause.
    playersBridgeMaps[rulebook.Snapshot.ActivePlayer].PrepareChoosingPotionMap(gPotions.ToArray());
  }

}
