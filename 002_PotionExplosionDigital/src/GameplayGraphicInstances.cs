/*
 * Holds plain data for the view layer: a potion on a brewing slot with its per-ingredient recipe
 * and completion counts, and a pick of consecutive marbles on one track.
 */
using System;

public struct GraphicPotionInstance
{
    public int brewingSlot;
    public int potionType;
    public int score;
    public int[] shortRecipe;
    public int[] completion;

    public int GetMissingQuantity(int ingredient)
    {
        // Completion is taken by absolute value, so a recipe count of 3 with completion 1 or -1
        // leaves 2 missing.
        return shortRecipe[ingredient] - Math.Abs(completion[ingredient]);
    }

    public override string ToString()
    {
        return "ptype:" + potionType;
    }
}

public class GraphicPick
{
    public int trackIndex;

    public int marbleIndex;

    public int length;

    public int LastMarbleIndex {
        get { return marbleIndex + length - 1; }
    }

    public int storageIndex;

    public int[] sliders;

    public int outsiders;
}
