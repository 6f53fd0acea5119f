using System.Collections;
using UnityEngine;

/// <summary>
/// The active player's depot: one chest per potion slot, counting the completed (available) and
/// exhausted potions of each, the skill tokens won on the chests, and the depot glows.
/// </summary>
public class PotionDepotGraphic : MonoBehaviour {
	public DepotHighlightController highlightsController;
	public PotionDepotSlotGraphic[] slots;

	private int[] available;
	private int[] total;
	private int selectedSlot = -1;

	void Awake() {
		available = new int[slots.Length];
		total = new int[slots.Length];
	}

	public void ShowDepot() {
		gameObject.SetActive(true);
	}

	public IEnumerator HideDepot() {
		yield return null;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A newly completed potion: the first one puts its graphic in the chest, later ones raise the
	/// counts.
	/// </summary>
	public void StockPotion(int potionType, int slotIndex) {
		++available[slotIndex];
		++total[slotIndex];
		if (total[slotIndex] == 1)
			putContent(slotIndex, potionType);
		else {
			slots[slotIndex].SetQuantityLabelsText(available[slotIndex], total[slotIndex] - available[slotIndex]);
			slots[slotIndex].highlightController.Highlighted = true;
			highlightsController.SetQuantity(slotIndex, available[slotIndex]);
		}
	}

	/// <summary>
	/// info holds the slot's counts after the activation: {available, exhausted}.
	/// </summary>
	public void ActivatePotion(int slotIndex, int[] info) {
		slots[slotIndex].UseStockedPotion(info);
		available[slotIndex] = info[0];
		total[slotIndex] = info[0] + info[1];
		highlightsController.SetQuantity(slotIndex, available[slotIndex]);
	}

	/// <summary>
	/// Sands of Time gives an exhausted potion of the slot back.
	/// </summary>
	public void SandsOfTimePotionReuse(int slotIndex) {
		if (available[slotIndex] < total[slotIndex])
			++available[slotIndex];
		slots[slotIndex].SetQuantityLabelsText(available[slotIndex], total[slotIndex] - available[slotIndex]);
		slots[slotIndex].highlightController.Highlighted = available[slotIndex] > 0;
		highlightsController.SetQuantity(slotIndex, available[slotIndex]);
	}

	/// <summary>
	/// Only the selected chest glows until DeselectSlot brings the previous glows back.
	/// </summary>
	public void SelectSlot(int slotIndex, int potionType, bool animate) {
		if (selectedSlot == -1)
			highlightsController.SaveCurrentHighlightsState();
		selectedSlot = slotIndex;
		highlightsController.HighlightSingleSlot(slotIndex);
	}

	public void DeselectSlot(bool animate) {
		if (selectedSlot == -1)
			return;
		selectedSlot = -1;
		highlightsController.RestorePreviousHighlightsState();
	}

	public void SetSandsOfTimeState(int slotIndex, DepotSlotSnapshot[] depotSnap) {
		highlightsController.SandsOfTimeHighlight(slotIndex, depotSnap);
	}

	/// <summary>
	/// Sands of Time is resolved on the depot's chests, so the depot stays on screen whatever hid it.
	/// </summary>
	public void OverrideSandsOfTimePresence() {
		ShowDepot();
	}

	public void DisableSandsOfTimeState() {
		highlightsController.DisableSandsOfTimeHighlight();
	}

	public void LoadSnapshots(DepotSlotSnapshot[] snaps, DepotTokensInfo tokens) {
		foreach (DepotSlotSnapshot s in snaps) {
			int i = s.slotIndex;
			slots[i].EmptySlot(false);
			available[i] = s.completedPotionCount;
			total[i] = s.completedPotionCount + s.exhaustedPotionCount;
			if (total[i] > 0)
				putContent(i, s.potionType);
			else
				slots[i].EmptySlot();
		}
		UpdateTokens(tokens);
	}

	public void AssignToken(int slotIndex, bool isFiveKind) {
		RectTransform token = isFiveKind ? slots[slotIndex].fiveToken : slots[slotIndex].threeToken;
		if (token != null)
			token.gameObject.SetActive(true);
	}

	public void UpdateTokens(DepotTokensInfo tokens) {
		if (tokens.slotHasToken == null)
			return;
		for (int i = 0; i < slots.Length && i < tokens.slotHasToken.Length; ++i)
			slots[i].UpdateToken(tokens.slotHasToken[i], tokens.fiveTypeToken);
	}

	/// <summary>
	/// The last chest is shown only when a recipe may be chosen for it.
	/// </summary>
	public IEnumerator DisplayLastSlot() {
		slots[slots.Length - 1].gameObject.SetActive(true);
		yield return null;
	}

	private void putContent(int slotIndex, int potionType) {
		RectTransform graphic = Instantiate(DataManager.GraphicResources.DepotPotionGraphicRef(potionType));
		slots[slotIndex].SetContent(graphic, available[slotIndex], total[slotIndex]);
		highlightsController.PutPotion(slotIndex, graphic);
		highlightsController.SetQuantity(slotIndex, available[slotIndex]);
	}
}
