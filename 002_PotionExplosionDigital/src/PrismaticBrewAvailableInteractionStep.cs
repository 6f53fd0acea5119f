using System.Collections.Generic;

/// <summary>
/// For one brewing-table potion, the recipe colours a Prismatic Joy wildcard may still fill, and
/// how many of each.
/// </summary>
public class PrismaticBrewAvailableInteractionStep
{
	public class GraphicPotionSlotIndex
	{
		public int replacedIngredient;
		public int freeSlotsCount;
	}

	public int brewingTableSlotIndex;
	public List<GraphicPotionSlotIndex> BrewingSlots;

	public PrismaticBrewAvailableInteractionStep(int brewingTableSlotIndex)
	{
		this.brewingTableSlotIndex = brewingTableSlotIndex;
		BrewingSlots = new List<GraphicPotionSlotIndex>();
	}

	public int AvailableInteractionCount
	{
		get
		{
			int count = 0;
			foreach (var slot in BrewingSlots)
				count += slot.freeSlotsCount;
			return count;
		}
	}
}
