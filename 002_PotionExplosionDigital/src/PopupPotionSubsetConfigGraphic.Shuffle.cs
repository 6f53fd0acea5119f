using System.Collections.Generic;

public partial class PopupPotionSubsetConfigGraphic
{
	/// <summary>
	/// A random subset: six of the eight potion types, as a bit mask (bit i for potion i+1).
	/// </summary>
	private int shuffleRandomPotion()
	{
		List<int> types = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7 };
		int mask = 0;
		for (int i = 0; i < 6; i++)
		{
			int pick = UnityEngine.Random.Range(0, types.Count);
			mask |= 1 << types[pick];
			types.RemoveAt(pick);
		}
		return mask;
	}
}
