using System.Text;
using System.Collections.Generic;

using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;
using PotionExplosionDigital.Rules.Utils;
using PEX;
using PEX.Extentions;

/// <summary>
/// This class creates and maintains association tables between the unique ID logic domain and the specific GUI
/// logic domain.
/// A logic cosequence requires logic IDs, which are usually the actual positions in the Unity game world (i.e. for
/// the brewing table we use indices 0-1 because there are only two elements in each brewing table).
/// On the other hand the PEDigitalRuleZ requires instances ids which are unique and don't represent the position of
/// elements on the game board.
/// 
/// This PEXLogicBridgePlayerMaps class maintains a data structure for each player that maps positions to InstanceIDs
/// </summary>
public class PEXLogicBridgePlayerMaps
{
  /// <summary>
  /// Two brewing slots; 0 marks a free slot, so an instance id of 0 cannot be stored.
  /// </summary>
  public uint[] brewingTableMap;       // local potion slot to rules instance id
  public uint[] choosingPotionMap;     // gui potion list to rules instance id
  /// <summary>
  /// 0 marks an unused depot slot, so type 0 can never be given a slot.
  /// </summary>
  public int[] depotMap;               // local depot map for local potions and opponent potions: type to local slot

  public PEXLogicBridgePlayerMaps()
  {
    brewingTableMap = new uint[2];
    choosingPotionMap = null;
    depotMap = new int[6];
  }

  /// <summary>
  /// Copies the arrays so the new maps can change without affecting the source; the rulebook
  /// reference is shared.
  /// </summary>
  public PEXLogicBridgePlayerMaps(PEXLogicBridgePlayerMaps source)
  {
    brewingTableMap = new uint[2];

    for (int i = 0; i < source.brewingTableMap.Length; i++) brewingTableMap[i] = source.brewingTableMap[i];
    if (source.choosingPotionMap != null)
    {
      choosingPotionMap = new uint[source.choosingPotionMap.Length];
      for (int i = 0; i < source.choosingPotionMap.Length; i++) choosingPotionMap[i] = source.choosingPotionMap[i];
    }
    depotMap = new int[6];
    for (int i = 0; i < source.depotMap.Length; i++) depotMap[i] = source.depotMap[i];

    Rulebook = source.Rulebook;
  }

  public PEDigitalRulez Rulebook { protected get; set; }

  /// <summary>
  /// Associate a PotionInstance real ID to a local brewing table slot position, attempting to
  /// assign the same position if previously associated.
  /// </summary>
  /// <param name="potionInstanceID">the real instance id</param>
  /// <returns>the mapped slot position (-1 if no position can be mapped)</returns>
  public virtual int StartBrewPotion(uint potionInstanceID)
  {
    // Takes the first free slot without checking whether the id is already mapped; callers try
    // ResumeBrewPotion first to avoid duplicates.
    for (int i = 0; i < brewingTableMap.Length; i++)
    {
      if (brewingTableMap[i] == 0)
      {
        brewingTableMap[i] = potionInstanceID;
        return i;
      }
    }

    return -1;
  }

  /// <summary>
  /// Associate a PotionInstance real ID to a local brewing table slot position as Update process, which NEVER
  /// alter the conditions of the brewing table.
  /// </summary>
  /// <param name="potionInstanceID">the real instance id</param>
  /// <returns>the mapped slot position (-1 if no mapping are found)</returns>
  public virtual int ResumeBrewPotion(uint potionInstanceID)
  {
    for (int i = 0; i < brewingTableMap.Length; i++)
    {
      if (brewingTableMap[i] == potionInstanceID)
        return i;
    }

    return -1;
  }

  public string BTMapDescription()
  {
    StringBuilder sb = new StringBuilder();
    for (int i = 0; i < brewingTableMap.Length; i++) sb.Append(string.Format("[{0} | {1}]", i, brewingTableMap[i]));

    return sb.ToString();
  }

  /// <summary>
  /// apply the mapping to the current cause about fields involving local indexes values
  /// </summary>
  /// <param name="c">the original Cause</param>
  public virtual void ApplyMaps(Cause c)
  {
    if (c.id == PEConsequenceBook.IXPlayer.ConfigurationInfo)
    {
      // The last parameter arrives as a brewing slot (0 or 1) and leaves as the instance id in
      // that slot; any other value is out of range.
      c.parameters[c.parameters.Length - 1] = (int)brewingTableMap[c.parameters[c.parameters.Length - 1]];
    }
    else if (c.id == PEConsequenceBook.IXGame.ChoosePotion && choosingPotionMap != null)
    {
      // Skipped while no choose list has been prepared, leaving the list index untouched.
      c.parameters[c.parameters.Length - 1] = (int)choosingPotionMap[c.parameters[c.parameters.Length - 1]];
    }
    else if (c.id == PEConsequenceBook.IXGame.CancelConfigurationInfo)
    {
      // Drops the trailing parameter; the AI maps append one for the same Cause, so the two
      // directions mirror each other.
      c.parameters = c.parameters.SubArray(0, c.parameters.Length - 1);
    }
    else if (c.id == PEConsequenceBook.IXPlayer.TransferFromCompletedToExhausted)
    {
      int depotSlot = c.parameters[c.parameters.Length - 1];
      // The depot slot only identifies a type, so the first completed potion of that type is used;
      // if none matches, 0 is sent.
      IEnumerator<uint> container = Rulebook.Snapshot.ActivePlayerSnapshot.CompletedPotions;
      uint potion = 0;

      while (container.MoveNext())
      {
        if(PotionInstance.GetType(container.Current) == depotMap[depotSlot])
        {
          potion = container.Current;
          break;
        }
      }

      c.parameters[c.parameters.Length - 1] = (int)potion;
    }
    else if (c.id == PEConsequenceBook.IXGame.PerformAction && c.parameters[PEConsequenceBook.IXGame.PerformActionOffs.actionType] == PEConsequenceBook.IXGame.TargetActionType.BlindLove)
    {
      IEnumerable<int> realOpponents = PERulesHelper.GetOpponents(Rulebook.Snapshot);

      int i = 0;

      foreach (int plindex in realOpponents)
      {
        // The index counts opponents in GetOpponents order, which skips the active player: with
        // opponents 0, 2, 3, index 1 becomes player 2.
        if (i == c.parameters[c.parameters.Length - 1])
        {
          c.parameters[c.parameters.Length - 1] = plindex;
          break;
        }

        i++;
      }
    }
    else if (c.id == PEConsequenceBook.IXGame.PerformAction && c.parameters[PEConsequenceBook.IXGame.PerformActionOffs.actionType] == PEConsequenceBook.IXGame.TargetActionType.ComboSkill)
    {
      // Parameters 5 and, when present, 10 are brewing slots for the combo; both are turned into
      // instance ids.
      c.parameters[5] = (int)brewingTableMap[c.parameters[5]];

      if (c.parameters.Length > 10)
      {
        c.parameters[10] = (int)brewingTableMap[c.parameters[10]];
      }
    }
    else if (c.id == PEConsequenceBook.IXGame.PerformAction && c.parameters[PEConsequenceBook.IXGame.PerformActionOffs.actionType] == PEConsequenceBook.IXGame.TargetActionType.ChangeRecipe)
    {
      IEnumerator<uint> container = Rulebook.Snapshot.ActivePlayerSnapshot.ExhaustedPotions;
      uint potion = 0;

      while (container.MoveNext())
      {
        int depotSlot = c.parameters[c.parameters.Length - 1];
        if (PotionInstance.GetType(container.Current) == depotMap[depotSlot])
        {
          potion = container.Current;
          break;
        }
      }

      c.parameters[c.parameters.Length - 1] = (int)potion;
    }
  }

  /// <summary>
  /// Apply the mapping to the current consequence for fields involving local indexes values by applying
  /// the right brewing slot index for this player
  /// </summary>
  /// <param name="c">the original Consequence</param>
  public virtual void ApplyMaps(Consequence c)
  {
    // For PotionBrewed with more than four parameters the id sits at index 3; otherwise it is the
    // last parameter.
    if (c.id == PEConsequenceBook.IXPlayer.PotionBrewed || c.id == PEConsequenceBook.IXPlayer.TransferFromBrewingToDepot)
    {
      int l = c.parameters.Length - 1;
      if (c.id == PEConsequenceBook.IXPlayer.PotionBrewed && c.parameters.Length > 4)
        l = 3;

      for (int i = 0; i < brewingTableMap.Length; i++)
      {
        if (brewingTableMap[i] == c.parameters[l])
        {
          c.parameters[l] = i;
          if (c.id == PEConsequenceBook.IXPlayer.TransferFromBrewingToDepot)
            brewingTableMap[i] = 0;
          return;
        }
      }
    }
    else if (c.id == PEConsequenceBook.IXPlayer.DepotRecipeUpdated)
    {
      int ptype = 0;
      // Converts the engine's ingredient code into the potion type used as depot key; unknown
      // codes leave ptype 0, which matches the first unused depot slot.
      switch (c.parameters[c.parameters.Length - 1])
      {
        // AMBER
        case 1:
          ptype = 1;
          break;

        // BLUE
        case 2:
          ptype = 6;
          break;

        // GREEN
        case 3:
          ptype = 5;
          break;

        // PINK
        case 4:
          ptype = 2;
          break;

        // PURPLE
        case 5:
          ptype = 4;
          break;

        // RED
        case 6:
          ptype = 8;
          break;

        // SILVER
        case 7:
          ptype = 7;
          break;

        // YELLOW
        case 8:
          ptype = 3;
          break;

        default:
          break;
      }

      for (int i = 0; i < depotMap.Length; i++)
      {
        if(depotMap[i] == ptype)
        {
          c.parameters[c.parameters.Length - 1] = i;
          break;
        }
      }
    }
    else if (c.id == PEConsequenceBook.IXGame.WaitPlayerAction && c.parameters[0] == PEConsequenceBook.IXGame.ChoosePotion)
    {
    }
    
  }

  public virtual void PrepareChoosingPotionMap(GraphicPotionInstance[] potionList)
  {
    choosingPotionMap = new uint[potionList.Length];

    for (int i = 0; i < choosingPotionMap.Length; i++)
    {
      choosingPotionMap[i] = (uint)potionList[i].brewingSlot;
      // After this call the list shows positions 0..n-1 while the map holds the instance ids those
      // positions stand for.
      potionList[i].brewingSlot = i;
    }
  }

  public virtual int MapToDepotSlot(int potionType)
  {
    // Returns the existing slot for a type or claims the first free one; slots fill in order of
    // first appearance, and a seventh distinct type gets -1.
    for (int i = 0; i < depotMap.Length; i++)
    {
      if (depotMap[i] == potionType)
        return i;
      if (depotMap[i] == 0)
      {
        depotMap[i] = potionType;
        return i;
      }
    }

    return -1;
  }

  public int MappedSlot(int potionType)
  {
    for (int i = 0; i < depotMap.Length; i++)
    {
      if (depotMap[i] == potionType)
        return i;
    }

    return -1;
  }

  public int DepotSlot(int slotIndex)
  {
    return depotMap[slotIndex];
  }

  public int BlindLoveTargetRealLocalIndex(int mappedIndex)
  {
    IEnumerable<int> realOpponents = PERulesHelper.GetOpponents(Rulebook.Snapshot);

    int i = 0;

    foreach (int plindex in realOpponents)
    {
      if (i == mappedIndex)
        return plindex;

      i++;
    }

    return -1;
  }

}



/// <summary>
/// Reverse translation for computer players: their causes carry engine ids and are rewritten into
/// slot indices, and a value with no match is left unchanged.
/// </summary>
public class PEXLogicBridgeAIMaps : PEXLogicBridgePlayerMaps
{
  public PEXLogicBridgeAIMaps()
  {
    brewingTableMap = new uint[2];
    choosingPotionMap = null;
    depotMap = new int[6];
  }

  public PEXLogicBridgeAIMaps(PEXLogicBridgePlayerMaps source, PEDigitalRulez rulebook = null)
  {
    brewingTableMap = new uint[2];

    for (int i = 0; i < source.brewingTableMap.Length; i++) brewingTableMap[i] = source.brewingTableMap[i];
    if(source.choosingPotionMap != null)
    {
      choosingPotionMap = new uint[source.choosingPotionMap.Length];
      for (int i = 0; i < source.choosingPotionMap.Length; i++) choosingPotionMap[i] = source.choosingPotionMap[i];
    }
    depotMap = new int[6];
    for (int i = 0; i < source.depotMap.Length; i++) depotMap[i] = source.depotMap[i];

    // Unlike the base copy, the rulebook comes from the argument, so a BlindLove cause fails if
    // none is given.
    Rulebook = rulebook;
  }

  public override int StartBrewPotion(uint potionInstanceID)
  {
    return base.StartBrewPotion(potionInstanceID);
  }

  public override int ResumeBrewPotion(uint potionInstanceID)
  {
    return base.ResumeBrewPotion(potionInstanceID);
  }

  private int findDepotSlot(int potionType)
  {
    for (int i = 0; i < depotMap.Length; ++i)
    {
      if (depotMap[i] == potionType)
        return i;
    }

    return -1;
  }

  private int findBrewingSlot(int potionId)
  {
    for (int i = 0; i < brewingTableMap.Length; ++i)
    {
      if (brewingTableMap[i] == potionId)
        return i;
    }

    return -1;
  }

  /// <summary>
  /// apply the mapping to the current cause about fields involving local indexes values
  /// </summary>
  /// <param name="c">the original Cause</param>
  public override void ApplyMaps(Cause c)
  {
    if (c.id == PEConsequenceBook.IXPlayer.ConfigurationInfo)
    {
      int potionId = c.parameters[c.parameters.Length - 1];
      int idx = findBrewingSlot(potionId);      
      if (idx != -1)
        c.parameters[c.parameters.Length - 1] = idx;
    }
    else if (c.id == PEConsequenceBook.IXGame.ChoosePotion && choosingPotionMap != null)
    {
      int inst = c.parameters[c.parameters.Length - 1];

      for( int i = 0; i < choosingPotionMap.Length; ++i )
      {
        if( choosingPotionMap[i] == inst )
        {
          c.parameters[c.parameters.Length - 1] = i;
          return;
        }
      }
    }
    else if(c.id == PEConsequenceBook.IXGame.CancelConfigurationInfo)
    {
      // Appends a placeholder so the cause has the same shape as a human one, whose last parameter
      // the base class removes.
      c.parameters = c.parameters.Append(0);
    }
    else if (c.id == PEConsequenceBook.IXPlayer.TransferFromCompletedToExhausted)
    {
      int type = PotionInstance.GetType((uint)c.parameters[c.parameters.Length - 1]);
      int slot = findDepotSlot(type);
      if (slot != -1)
        c.parameters[c.parameters.Length - 1] = slot;
    }
    else if (c.id == PEConsequenceBook.IXGame.PerformAction && c.parameters[PEConsequenceBook.IXGame.PerformActionOffs.actionType] == PEConsequenceBook.IXGame.TargetActionType.BlindLove)
    {
      IEnumerable<int> realOpponents = PERulesHelper.GetOpponents(Rulebook.Snapshot);
      int mapped = 0;
      foreach( int pl in realOpponents )
      {
        if( pl == c.parameters[c.parameters.Length - 1] )
        {
          // The inverse of the base mapping: a real player index becomes its position among the
          // opponents.
          c.parameters[c.parameters.Length - 1] = mapped;
          break;
        }

        mapped++;
      }
    }
    else if (c.id == PEConsequenceBook.IXGame.PerformAction && c.parameters[PEConsequenceBook.IXGame.PerformActionOffs.actionType] == PEConsequenceBook.IXGame.TargetActionType.ComboSkill)
    {
      int slot = findBrewingSlot(c.parameters[5]);
      if (slot != -1)
        c.parameters[5] = slot;

      if(c.parameters.Length > 10)
      {
        slot = findBrewingSlot(c.parameters[10]);
        if (slot != -1)
          c.parameters[10] = slot;
      }
    }
    else if (c.id == PEConsequenceBook.IXGame.PerformAction && c.parameters[PEConsequenceBook.IXGame.PerformActionOffs.actionType] == PEConsequenceBook.IXGame.TargetActionType.ChangeRecipe)
    {
      int type = PotionInstance.GetType((uint)c.parameters[c.parameters.Length - 1]);
      int slot = findDepotSlot(type);
      if (slot != -1)
        c.parameters[c.parameters.Length - 1] = slot;
    }
  }

  /// <summary>
  /// Apply the mapping to the current consequence for fields involving local indexes values by applying
  /// the right brewing slot index for this player
  /// </summary>
  /// <param name="c">the original Consequence</param>
  public override void ApplyMaps(Consequence c)
  {
    base.ApplyMaps(c);
  }

  public override void PrepareChoosingPotionMap(GraphicPotionInstance[] potionList)
  {
    base.PrepareChoosingPotionMap(potionList);
  }

  public override int MapToDepotSlot(int potionType)
  {
    return base.MapToDepotSlot(potionType);
  }
}
