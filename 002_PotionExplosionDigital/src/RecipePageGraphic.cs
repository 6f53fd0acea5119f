/*
 * Drives the UI of one recipe page. The IsActive setter swaps the active and inactive roots and
 * turns the selection toggle on or off with them. Write-only setters fill the label, icon,
 * colours, score and ingredient slots from DataManager.GraphicResources and colorMap. Animator
 * triggers and a bool play the press, confirm, in and out transitions.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class RecipePageGraphic {
	public RectTransform activeRecipeRoot;
	public RectTransform currentRecipePageRoot;
	public RectTransform inactiveRecipeRoot;
	public Toggle selector;
	public TextMeshProUGUI potionTypeLabel;
	public TextMeshProUGUI potionTypeEffectLabel;
	public Image potionTypeIcon;
	public PEXColorMap colorMap;
	public Image[] colouredImages;
	public TextMeshProUGUI scoreLabel;
	public TextMeshProUGUI[] recipeLabels;
	public Image[] recipeImages;
	public RectTransform[] recipeIngredientRoot;
	public Animator anima;

	public int Index { get; set; }

	public bool IsActive {
		set {
			activeRecipeRoot.gameObject.SetActive(value);
			currentRecipePageRoot.gameObject.SetActive(value);
			inactiveRecipeRoot.gameObject.SetActive(!value);
			// An inactive page also gets its toggle disabled, so it cannot be selected.
			IsSelectable = value;
		}
	}

	public bool IsSelectable {
		get { return selector.enabled; }
		set { selector.enabled = value; }
	}

	public bool IsSelected => selector.isOn;

	public virtual int PotionType {
		set {
			potionTypeLabel.text = DataManager.GraphicResources.PotionTypeName(value);
			potionTypeIcon.sprite = DataManager.GraphicResources.PotionTypeIcon(value, false);
			potionTypeEffectLabel.text = DataManager.GraphicResources.PotionTypeEffectDescription(value);

			if(colouredImages != null && colorMap != null) {
				// Potion types are 1-based here, so type 1 reads colorMap.recipes[0]; the first
				// coloured image takes the border colour and every later one takes the watermark
				// colour.
				potionTypeLabel.color = colorMap.recipes[value - 1].textColor;
				colouredImages[0].color = colorMap.recipes[value - 1].borderColor;
				int i;
				for(i = 1; i < colouredImages.Length; i++) {
					colouredImages[i].color = colorMap.recipes[value - 1].watermarkColor;
				}
			}
		}
	}

	public int PotionScore {
		set {
			scoreLabel.text = value.ToString();
		}
	}

	public int[] Recipe {
		set {
			int i;
			int j = 0;
			// Non-zero counts are packed into consecutive slots while the sprite follows the
			// ingredient index: {0,2,0,1} shows slot 0 as "2" with sprite 1 and slot 1 as "1" with
			// sprite 3.
			for(i = 0; i < value.Length; i++) {
					if(value[i] > 0) {
					recipeIngredientRoot[j].gameObject.SetActive(true);
					recipeLabels[j].text = value[i].ToString();
					recipeImages[j].sprite = DataManager.GraphicResources.RecipeIngredientSprite(i);
					j++;
				}
			}
			// Hides every slot left over after the packing.
			for(; j < recipeIngredientRoot.Length; j++) {
				recipeIngredientRoot[j].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// True while animator layer 0 is in either the "Disabled 0" or the "Confirmed" state.
	/// </summary>
	public bool IsDisableGraphicState =>
		anima.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Disabled 0") ||
		anima.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Confirmed");

	public void ToggleInteraction() {
		anima.SetBool("Pressed_bool", selector.isOn);
	}

	public void ConfirmSelection() {
		selector.isOn = false;
		anima.SetTrigger("confirm");
	}

	public void BringIn() {
		anima.SetTrigger("in");
	}

	public void PutOut() {
		anima.SetTrigger("out");
	}
}
