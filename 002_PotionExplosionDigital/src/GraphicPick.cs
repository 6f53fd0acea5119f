
/// <summary>
/// Plain data carriers for picks and brewing. PickSequenceGraphic wraps a GraphicPick array, built
/// from an existing array, from one pick, or as an unfilled array of a given length.
/// AdditionalPickInfo pairs storage and flask slot snapshots. BrewIterationGraphic unpacks a
/// positional int array into named fields.
/// </summary>
public class PickSequenceGraphic
{
    public GraphicPick[] sequence;

    public PickSequenceGraphic(GraphicPick[] sequence)
    {
        this.sequence = sequence;
    }
    public PickSequenceGraphic(GraphicPick monoSequence)
    {
        this.sequence = new GraphicPick[] { monoSequence };
    }
    /// <summary>
    /// Entries start at their default value, so callers fill each index before reading.
    /// </summary>
    public PickSequenceGraphic(int sequenceLenght)
    {
        this.sequence = new GraphicPick[sequenceLenght];
    }
}
public class AdditionalPickInfo
{
    public AdditionalPickInfo(StorageSlotSnapshot[] storagesSnapshot, FlaskSlotSnapshot[] flaskSnapshot)
    {
        StoragesSnap = storagesSnapshot;
        FlaskSnap = flaskSnapshot;
    }

    public StorageSlotSnapshot[] StoragesSnap { get; set; }
    public FlaskSlotSnapshot[] FlaskSnap { get; set; }
}



public struct BrewIterationGraphic
{
    /// <summary>
    /// Indices 0 to 3 are required, and a shorter array throws; for example {2,5,0,1} gives
    /// quantity 2, ingredient 5, source 0, slot 1, and replacedIngredient -1 because there is no
    /// fifth entry.
    /// </summary>
    public BrewIterationGraphic(int[] brewConsequenceParameters)
    {
        pouredQuantity = brewConsequenceParameters[0];
        pouredIngredient = brewConsequenceParameters[1];
        brewSource = brewConsequenceParameters[2];
        brewingSlot = brewConsequenceParameters[3];
        if (brewConsequenceParameters.Length > 4)
            replacedIngredient = brewConsequenceParameters[4];
        else
            replacedIngredient = -1;
    }
    public int brewSource;
    public int brewingSlot;
    public int pouredIngredient;
    public int pouredQuantity;
    public int replacedIngredient;
}
