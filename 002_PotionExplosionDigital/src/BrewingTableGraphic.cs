/*
 * Drives the brewing table's visuals by forwarding game events to an array of slot graphics
 * indexed by brewing slot. StartBrewPotion loads a potion prefab by type, places it in a slot,
 * records the type for the small summary panel and hands the placed object to the highlight
 * controller. PrepareBrew and FinalizeBrew bracket brewing by toggling each slot's waiting flag.
 * The BrewPotion, BrewPotionPreview and CompletePotion coroutines run slot animations through this
 * component's StartCoroutine. The glow methods mark which slots can accept a push, and the summary
 * methods show one slot's potion details at a time.
 */
using UnityEngine;
using System.Collections;

public class BrewingTableGraphic : MonoBehaviour {
	public TableHighlightController highlightsController;

	public RectTransform[] brewingSpots;
	public Vector3 potionScale;
	public BrewingTableSlotGraphic[] slots;
	public BrewingTablePotionSummaryGraphic smallPotionSummary;
	/// <summary>
	/// Potion type last started in each slot, allocated on the first StartBrewPotion call with one
	/// entry per brewing spot; SetSmallSummaryVisible reads it.
	/// </summary>
	int[] summaryContent;

	private readonly  string potionGraphicsPrefabsFolder = "GameplayPrefabs/BrewingTable/";
	/// <summary>
	/// Pour sequence replayed by DEV_BrewPotion, one entry per call, with dev_index as the cursor.
	/// </summary>
	private int[] dev_bSeq = new int[] { 3, 2, 3, 2, 2 };
	private int dev_index = 0;

	void Start () {}

	/// <summary>
	/// This method sets the table to be ready for a 'prismatic potion' event.
	/// </summary>
	public bool IsActivePrismaticState
	{
		get {
			return slots [0].IsActivePrismaticState || slots [1].IsActivePrismaticState;
		}
		// Setting true turns the table highlight off and puts every slot into the prismatic state,
		// and setting false reverses both; the getter checks only the first two slots.
		set {
			highlightsController.Highlighted = !value;
			foreach (BrewingTableSlotGraphic aSlot in slots) {
				aSlot.IsActivePrismaticState = value;
			}
		}
	}

	public bool CanReplenish(int slotIndex)
	{
		return slots[slotIndex].IsFree;
	}

	public void StartBrewPotion(GraphicPotionInstance potionInstance)
	{
		if (summaryContent == null) {
			summaryContent = new int[brewingSpots.Length];
		}
		// A slot still holding a potion has it removed first, so PutPotion receives a free slot.
		if (slots[potionInstance.brewingSlot].IsFree == false)
		{ // In the case that a potion is still brewing, removed it
			slots[potionInstance.brewingSlot].DEV_DeletePotion();
		}
		summaryContent [potionInstance.brewingSlot] = potionInstance.potionType;
		// The prefab path is built from the potion type, so type 2 loads
		// GameplayPrefabs/BrewingTable/potion_2.
		RectTransform potionRes = Resources.Load<RectTransform> (potionGraphicsPrefabsFolder + "potion_" + potionInstance.potionType);
		RectTransform brewingPotion = slots[potionInstance.brewingSlot].PutPotion(potionRes, potionScale, potionInstance);
		highlightsController.SetPotion (potionInstance.brewingSlot, brewingPotion);
	}

	/// <summary>
	/// Retrieve the slot color maps ands get their from the slot visuals instance
	/// </summary>
	/// <returns>The slot color maps.</returns>
	public int[] GetPotionColorMap(int potionSlotIndex)
	{
		return slots[potionSlotIndex].ColorMap;
	}

	public void PrepareBrew()
	{
		foreach (BrewingTableSlotGraphic aSlot in slots) {
			aSlot.WaitingBrewInteration = true;
		}
	}
	public void PrepareBrew(int slotIndex)
	{
		slots [slotIndex].WaitingBrewInteration = true;
	}

	public IEnumerator BrewPotion(BrewIterationGraphic brewIteration)
	{
		yield return StartCoroutine( slots[brewIteration.brewingSlot].BrewPotion(brewIteration.pouredIngredient,brewIteration.pouredQuantity, false, true));
	}

	public void FinalizeBrew(int slotIndex)
	{
		slots [slotIndex].WaitingBrewInteration = false;
	}

	public void FinalizeBrew()
	{
		foreach (BrewingTableSlotGraphic aSlot in slots) {
			aSlot.WaitingBrewInteration = false;
		}
	}

	public IEnumerator BrewPotionPreview(BrewIterationGraphic brewIteration)
	{
		yield return StartCoroutine( slots[brewIteration.brewingSlot].BrewPotionPreview(brewIteration.pouredIngredient,brewIteration.pouredQuantity, false, true));
	}
		
	public IEnumerator CompletePotion(int completedPotionSlotIndex, System.Action willCompletePotionCallback = null)
	{
		// Polls once per frame until the slot finishes its current brew, so the callback and the
		// completion animation start only after the pour ends.
		while (slots[completedPotionSlotIndex].IsBrewing == true) {
			yield return null;
		}
		// Now do all the little witty stuff in order to please the 'user experience'
		if (willCompletePotionCallback != null) {
			willCompletePotionCallback();
		}
		yield return StartCoroutine( slots[completedPotionSlotIndex].CompletePotion());
	}

	public int[][,] GetCompletionState()
	{
		// Always two entries, for slots 0 and 1; a free slot yields null, otherwise the slot's own
		// completion grid.
		int[][,] result = new int[2][,];
		for (int i = 0; i < result.Length; i++) {
			if (slots [i].IsFree) {
				result [i] = null;
			} else {
				result [i] = slots [i].GetCompletionState ();
			}
		}
		return result;
	}

	public void SetPushEnabledForIngredient(int ingredient)
	{
		for (int i = 0; i < slots.Length; i++) {
			slots [i].Glow = slots [i].IsValidIngredient (ingredient);
		}
	}

	public void SetPushEnabledForSlot(int slotIndex, bool enabled = true)
	{
		// -1 means every slot; the range check below then skips it, and any other out-of-range
		// index is ignored.
		if (slotIndex == -1) {
			for (int i = 0; i < slots.Length; i++) {
				slots [i].Glow = enabled;
			}
		}
		if (slotIndex >= 0 && slotIndex < slots.Length) {
			slots [slotIndex].Glow = enabled;
		}
	}

	public void SetPushDisabledAll()
	{ // when stop glowing
		// Reuses the per-ingredient path with -1, so each slot's glow becomes whatever
		// IsValidIngredient returns for -1.
		SetPushEnabledForIngredient (-1);
	}

	public bool IsSmallSummaryVisibleOnSlot(int slotIndex)
	{
		return smallPotionSummary.IsActive && smallPotionSummary.Index == slotIndex;
	}
	public void SetSmallSummaryVisible(int slot, bool visible)
	{
		// Showing copies the slot index and its recorded potion type into the panel, while hiding
		// leaves them unchanged; the slot is touched in both cases.
		if (visible) {
			smallPotionSummary.Index = slot;
			smallPotionSummary.PotionType = summaryContent [slot];
		}
		smallPotionSummary.IsActive = visible;
		slots[slot].Touch ();
	}
	public void HideSmallSummaryVisible()
	{
		// Index -1 matches no slot, so IsSmallSummaryVisibleOnSlot returns false for all of them.
		smallPotionSummary.Index = -1;
		smallPotionSummary.IsActive = false;
	}

	public bool IsValidIngredientForSlot(int slotIndex, int ingredient)
	{
		return slots [slotIndex].IsValidIngredient (ingredient);
	}

	#region Dev methods
	public void DEV_PutNewPotion()
	{
		GraphicPotionInstance newInstance;
		newInstance = new GraphicPotionInstance();
		newInstance.brewingSlot = 0;
		newInstance.potionType = 2;
		newInstance.shortRecipe = new int[]{0, 0, 3, 3};
		newInstance.completion = new int[]{0,0,0,1};
		StartBrewPotion (newInstance);
	}
	public void DEV_BrewPotion()
	{
		// Stops once all five sequence entries are used; each call pours the next entry with
		// quantity 1 into slot 0 without waiting for the previous pour.
		if (dev_index < dev_bSeq.Length) {
			StartCoroutine(slots [0].BrewPotion (dev_bSeq [dev_index], 1, false, true));
			dev_index++;
		}
	}
	#endregion
}
