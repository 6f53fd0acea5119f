using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The card that opens over a depot chest: the potion, its name and effect, and the button that
/// drinks it, enabled only when the potion can be activated now.
/// </summary>
public class PotionActivationSummaryGraphic : MonoBehaviour {
	public PotionSummaryNoteGraphic summary;
	public RectTransform visibilityRoot;
	public TextMeshProUGUI nameLabel;
	public TextMeshProUGUI descriptionLabel;
	public Button activateButton;

	public bool IsVisible {
		get { return visibilityRoot.gameObject.activeSelf; }
	}

	/// <summary>
	/// The depot slot shown, -1 when hidden.
	/// </summary>
	public int Index { get; private set; }

	void Awake() {
		Index = -1;
	}

	public IEnumerator ShowPotionSummary(int potionType, int slot, bool activable, PotionActivationCondition condition) {
		LoadUpdatedContent(potionType, slot, activable, condition);
		visibilityRoot.gameObject.SetActive(true);
		yield return null;
	}

	public IEnumerator HidePotionSummary() {
		visibilityRoot.gameObject.SetActive(false);
		removeContent();
		Index = -1;
		yield return null;
	}

	public void LoadUpdatedContent(int potionType, int slot, bool activable, PotionActivationCondition condition) {
		removeContent();
		Index = slot;
		summary.Index = slot;
		RectTransform potion = Instantiate(DataManager.GraphicResources.PotionTypeBrewingTableInstance(potionType));
		potion.SetParent(summary.potionInstanceRoot);
		potion.localScale = Vector3.one;
		potion.localPosition = Vector3.zero;
		summary.Content = potion;
		nameLabel.text = DataManager.GraphicResources.PotionTypeName(potionType);
		descriptionLabel.text = DataManager.GraphicResources.PotionTypeEffectDescription(potionType);
		activateButton.interactable = activable && condition != PotionActivationCondition.CantActivate;
	}

	private void removeContent() {
		if (summary.Content != null)
			Destroy(summary.Content.gameObject);
		summary.ContentRemoved();
	}
}
