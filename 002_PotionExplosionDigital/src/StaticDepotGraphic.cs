using UnityEngine;

/// <summary>
/// A read-only depot (player details popup): each chest shows its potion thumbnail, full or
/// empty, with its counts and tokens.
/// </summary>
public class StaticDepotGraphic : MonoBehaviour {
	public BasicDepotSlotGraphic[] slots;

	public void LoadSnapshots(DepotSlotSnapshot[] snaps, DepotTokensInfo tokens) {
		foreach (DepotSlotSnapshot s in snaps) {
			BasicDepotSlotGraphic slot = slots[s.slotIndex];
			slot.EmptySlot(false);
			int total = s.completedPotionCount + s.exhaustedPotionCount;
			if (total > 0) {
				RectTransform thumb = DataManager.GraphicResources.StaticDepotPotionGraphicRef(s.potionType, s.completedPotionCount == 0);
				slot.SetContent(Instantiate(thumb), s.completedPotionCount, total);
			} else
				slot.EmptySlot();
		}
		if (tokens.slotHasToken == null)
			return;
		for (int i = 0; i < slots.Length && i < tokens.slotHasToken.Length; ++i)
			slots[i].UpdateToken(tokens.slotHasToken[i], tokens.fiveTypeToken);
	}
}
