/// <summary>
/// One player's board as the screen shows it: what each depot slot holds, what each brewing-table
/// potion still misses, and the flask map of the moves made on screen. It lets the screen answer
/// its own questions (may this slot open a summary, may the flask take this ingredient) without
/// asking the rules.
/// </summary>
public class GraphicLogicState
{
	private const int INGREDIENTS = 4;

	private readonly int[][] missing;
	private readonly int[] depotType;
	private readonly int[] depotQuantity;

	public GraphicLogicState(int brewingTableSlots, int depotSlots)
	{
		missing = new int[brewingTableSlots][];
		for (int s = 0; s < missing.Length; ++s)
			missing[s] = new int[INGREDIENTS];
		depotType = new int[depotSlots];
		depotQuantity = new int[depotSlots];
	}

	public FlaskGraphicMap FlaskMap { get; set; }

	public bool DepotSlotUsed(int slot)
	{
		return depotType[slot] != 0;
	}

	public int DepotSlotContentType(int slot)
	{
		return depotType[slot];
	}

	/// <summary>
	/// The completed potions of the slot, the ones that can still be drunk.
	/// </summary>
	public int DepotSlotContentQuantity(int slot)
	{
		return depotQuantity[slot];
	}

	public void UpdateDepotMap(int slot, int potionType, int quantity)
	{
		depotType[slot] = potionType;
		depotQuantity[slot] = quantity;
	}

	public void LoadDepotSnapshot(DepotSlotSnapshot[] depot)
	{
		System.Array.Clear(depotType, 0, depotType.Length);
		System.Array.Clear(depotQuantity, 0, depotQuantity.Length);
		foreach (DepotSlotSnapshot d in depot)
			UpdateDepotMap(d.slotIndex, d.potionType, d.completedPotionCount);
	}

	/// <summary>
	/// The table now holds these potions (a slot without one needs nothing).
	/// </summary>
	public bool[] LoadBrewingTableSnapshot(GraphicPotionInstance[] potions)
	{
		foreach (int[] m in missing)
			System.Array.Clear(m, 0, m.Length);
		foreach (GraphicPotionInstance p in potions)
		{
			if (p.brewingSlot < 0 || p.brewingSlot >= missing.Length)
				continue;
			for (int i = 0; i < INGREDIENTS; ++i)
				missing[p.brewingSlot][i] = System.Math.Max(0, p.GetMissingQuantity(i));
		}
		return acceptanceMap(missing);
	}

	public bool[] UpdateBrewingTableMap(int brewingSlot, int ingredient, int quantity)
	{
		missing[brewingSlot][ingredient] = System.Math.Max(0, missing[brewingSlot][ingredient] - quantity);
		return acceptanceMap(missing);
	}

	/// <summary>
	/// The acceptance once these brews are done, leaving the table as it is: each brew step updates
	/// it when its animation plays.
	/// </summary>
	public bool[] NextFlaskAcceptanceMap(BrewIterationGraphic[] brews)
	{
		int[][] next = new int[missing.Length][];
		for (int s = 0; s < next.Length; ++s)
			next[s] = (int[])missing[s].Clone();
		foreach (BrewIterationGraphic b in brews)
		{
			int ingredient = b.replacedIngredient != -1 ? b.replacedIngredient : b.pouredIngredient;
			next[b.brewingSlot][ingredient] = System.Math.Max(0, next[b.brewingSlot][ingredient] - b.pouredQuantity);
		}
		return acceptanceMap(next);
	}

	/// <summary>
	/// The flask keeps what the table cannot use now: an ingredient still missing from a potion on
	/// the table goes to the potion instead.
	/// </summary>
	private static bool[] acceptanceMap(int[][] needs)
	{
		bool[] accepted = new bool[INGREDIENTS];
		for (int i = 0; i < INGREDIENTS; ++i)
		{
			accepted[i] = true;
			foreach (int[] m in needs)
				accepted[i] = accepted[i] && m[i] == 0;
		}
		return accepted;
	}
}
