/*
 * Shows one depot slot: a potion graphic parented under the stock point, a count label, highlight
 * state, an optional chest and optional skill tokens. SetContent installs a graphic and seeds both
 * counters and the graphic's Animator. UseStockedPotion, StockPotion and SetQuantityLabelsText
 * then move the counters and refresh the label, and EmptySlot destroys the graphic. availableCount
 * also acts as state: -1 means the slot holds nothing (IsFree), and 0 means it holds something
 * with no stock (IsDimmed).
 */
using UnityEngine;
using UnityEngine.UI;
using PEX.Extentions;
using TMPro;

public class BasicDepotSlotGraphic : MonoBehaviour {
	private RectTransform depotSlotGraphic;

	public RectTransform stockPoint;
	public RectTransform chestRoot;
	public TextMeshProUGUI depotQuantityIndicator;

	public BasicHighlightableObject highlightController;

	public RectTransform threeToken;
	public RectTransform fiveToken;

	public Image backgroundColorImage;

	private int availableCount;
	private int unavailableCount;


	/*================================= PROPERTIES ==================================*/

	public Color BackgroundColor {
		get {
			return backgroundColorImage.color;
		}
		set {
			backgroundColorImage.color = value;
		}
	}

	public bool IsFree {
		get {
			return availableCount == -1;
		}
	}

	public bool IsDimmed {
		get {
			return availableCount == 0;
		}
	}


	/*================================ METHODS =================================*/

	private void Awake () {
		// Starting at -1 makes a fresh slot report IsFree until a count is assigned.
		availableCount = -1;
	}

	public void SetContent (RectTransform depotSlotGraphic, int available, int total) {
		depotSlotGraphic.gameObject.SetRenderingLayer("game_GUI");
		
		this.depotSlotGraphic = depotSlotGraphic;
		// Reparenting and then resetting scale and position places the graphic exactly at the
		// stock point, wherever it was created.
		depotSlotGraphic.SetParent(stockPoint);
		depotSlotGraphic.localScale = Vector3.one;
		depotSlotGraphic.localPosition = Vector3.zero;

		availableCount = available;
		// For example, available 2 and total 5 leave 3 unavailable.
		unavailableCount = total - available;

		depotQuantityIndicator.text = available.ToString();
		depotSlotGraphic.gameObject.SetActive(true);

		// The slot frame is highlighted only while stock remains, but the newly placed graphic is
		// always highlighted.
		highlightController.Highlighted = available > 0;

		BasicHighlightableObject newGraphicHighlight = depotSlotGraphic.GetComponent<BasicHighlightableObject>();
		newGraphicHighlight.Highlighted = true;

		if (chestRoot != null) {
			// The chest is shown only when the total is nonzero.
			chestRoot.gameObject.SetActive(total != 0);
		}
		
		Animator depotGraphicAnima = depotSlotGraphic.GetComponent<Animator>();
		// The animator gets the same split: for 2 of 5, it receives completed 2, exhausted 3 and
		// total 5.
		depotGraphicAnima.SetInteger("completed_count", available);
		depotGraphicAnima.SetInteger("exhausted_count", total - available);
		depotGraphicAnima.SetInteger("total_count", total);
		depotGraphicAnima.SetBool("born_full", true);
	}

	public void EmptySlot(bool updateLabel = true) {
		// This marks the slot free first. When updateLabel is true, both counts are then reset to
		// 0, so the slot ends dimmed and shows "0" rather than being free.
		availableCount = -1;
		
		if (depotSlotGraphic != null) {
			GameObject.Destroy(depotSlotGraphic.gameObject);
		}

		if (updateLabel) {
			availableCount = 0;
			unavailableCount = 0;

			updateQuantityLabel();
		}

		if (chestRoot != null) {
			chestRoot.gameObject.SetActive(false);
		}

		highlightController.Highlighted = false;
	}

	public void UseStockedPotion (int[] infoSnapshot = null) {
		// Counts change only while stock remains. A snapshot replaces both counters from its
		// entries 0 and 1; otherwise one unit is taken. The label and highlight refresh in every
		// case.
		if (availableCount > 0) {
			if (infoSnapshot != null) {
				availableCount = infoSnapshot[0];
				unavailableCount = infoSnapshot[1];
			} else {
				availableCount--;
			}
		}

		updateQuantityLabel();
		highlightController.Highlighted = (availableCount > 0);
	}

	public void StockPotion () {
		// There is no upper bound here; from the free value -1, a single call gives 0.
		availableCount++;

		updateQuantityLabel();
	}

	public void SetQuantityLabelsText (int completedPotions, int exhaustePotions) {
		availableCount = completedPotions;
		unavailableCount = exhaustePotions;

		if (depotQuantityIndicator != null) {
			updateQuantityLabel();
		}
	}

	private void updateQuantityLabel () {
		depotQuantityIndicator.text = availableCount.ToString();
	}

	public void UpdateToken (bool stackToken, bool fiveKindToken) {
		threeToken.gameObject.SetActive(stackToken);

		// threeToken is always toggled, while fiveToken is optional and skipped when unassigned.
		if (fiveToken != null) {
			fiveToken.gameObject.SetActive(fiveKindToken);
		}
	}
}
