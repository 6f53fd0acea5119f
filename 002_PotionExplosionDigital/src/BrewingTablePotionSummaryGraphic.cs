/*
 * Shows one potion type in a small panel: setting PotionType fills the name, the effect text, an
 * optional icon and the recipe colours from shared graphic resources, and IsActive shows or hides
 * the root object. Index stores which slot the panel describes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BrewingTablePotionSummaryGraphic : MonoBehaviour {

	public RectTransform root;
	public TextMeshProUGUI potionTypeLabel;
	public TextMeshProUGUI potionTypeEffectLabel;
	public Image potionTypeIcon;
	public PEXColorMap colorMap;
	public Image[] colouredImages;

	public int Index { get; set; }
	public bool IsActive {
		get {
			return root.gameObject.activeSelf;
		}
		set {
			root.gameObject.SetActive (value);
		}
	}

	public virtual int PotionType {
		set {
			// Potion name
			potionTypeLabel.text = DataManager.GraphicResources.PotionTypeName(value);
			// Potion icon
			if (potionTypeIcon != null) {
				potionTypeIcon.sprite = DataManager.GraphicResources.PotionTypeIcon(value);
			}
			// Potion effect
			potionTypeEffectLabel.text = DataManager.GraphicResources.PotionTypeEffectDescription (value);
			// And their corresponding color
			if (colouredImages != null && colorMap != null) {
				// Colour recipes are indexed from zero while potion types start at one, so type 1
				// uses recipes[0]; the first coloured image takes the border colour and the rest
				// take the watermark colour.
				potionTypeLabel.color = colorMap.recipes [value - 1].textColor;
				colouredImages [0].color = colorMap.recipes [value - 1].borderColor;
				for (int i = 1; i < colouredImages.Length; ++i) {
					colouredImages [i].color = colorMap.recipes [value - 1].watermarkColor;
				}
			}
		}
	}
}
