/*
 * Lets the player build a subset of exactly six potions held as a bitmask, where bit n-1 stands
 * for potion n, and reports Confirm, Cancel or Close through FlowUpdateRequest. Prepare seeds the
 * mask and resets the hint box. Every toggle or randomize goes through the PotionConfiguration
 * setter, which refuses masks above six bits and refreshes the selectors and the confirm button.
 * The effect box then shows the touched potion's name, description, icon and colors, or a neutral
 * hint.
 */
using System;
using PEX;
using PEX.Extentions;
using PotionExplosionDigital.Rules;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class PopupPotionSubsetConfigGraphic : MonoBehaviour
{
	//-----UPDATES-----
	public enum FlowUpdates
	{
		Confirm,
		Cancel,
		Close
	}
	//END-----UPDATES-----

	[Serializable]
	public class UI
	{
		[Header("Potions")]
		public Animator[] potionSelectors;
		public TextMeshProUGUI	selectedPotionTitle;
		public TextMeshProUGUI	selectedPotionDescription;

		[Header("Buttons")]
		public Button				randomizeButton;
		public Button				confirmButton;

		[Header("Effect box visual content")]
		public Image				potionIcon;
		public Image				boxBorders;
		public Image[]				backgroundTriangles;

		[Header("Colors")]
		public PEXColorMap			colorMap;
		public Color 				baseEffectBoxColor;
		public Color				baseTriangleColor;
		public Color				baseTitleColor;
	}

	public UI	ui;

	public event Action<FlowUpdates> FlowUpdateRequest;

	//-----Public behaviour
	int pConfig;
	public int PotionConfiguration
	{
		get{ return pConfig; }
		set
		{
			// A mask with more than six bits is ignored, so a seventh pick leaves both the state
			// and the display unchanged.
			if(value.SetBitsCount() <= 6)
			{
				pConfig = value;
				//Validate confirm button
				ui.confirmButton.interactable = value.SetBitsCount() == 6;
				//Display selected/disabled
				for(int i=0; i<ui.potionSelectors.Length; i++)
				{
					ui.potionSelectors[i].SetBool("selected", PEPotionByteId.IsUsed(pConfig, i+1));
					// Once six are chosen, each unchosen selector shows as disabled; below six,
					// none is disabled.
					ui.potionSelectors[i].SetBool("disabled", (!PEPotionByteId.IsUsed(pConfig, i+1) && ui.confirmButton.interactable));
				}
			}
		}
	}
	
	//-----UI delegates------
	//At initialization
	public void Prepare(int starterConfiguration)
	{
		PotionConfiguration = starterConfiguration;

		ui.selectedPotionTitle.text = LocalizationManager.LocalizedString("POTION_HINT_NAME");
		ui.selectedPotionDescription.text = LocalizationManager.LocalizedString("POTION_HINT_DESCR");
		// The icon stays hidden while only the generic hint is shown.
		ui.potionIcon.gameObject.SetActive(false);
		//Default effect box colors
		paintEffectBox(-1);
	}

	public void OnPotionSelectedInteraction(int potionIndex)
	{
		//Modify selection
		int mask = 1 << (potionIndex-1);
		// Clears the potion's bit, then ORs the mask back in only if the bit was unset, which
		// toggles it. Example: potionIndex 3 gives mask 4, and config 0b0101 becomes 0b0001.
		PotionConfiguration = (PotionConfiguration & ~mask) | (Convert.ToInt32(!PEPotionByteId.IsUsed(PotionConfiguration, potionIndex)) * mask);

		//If max selection number is reached and this potion is not selected,
		//show summary
		if(!PEPotionByteId.IsUsed(PotionConfiguration, potionIndex) && PotionConfiguration.SetBitsCount() == 6)
		{
			// Reached when a seventh pick was refused: the potion is still unchosen and six are
			// already set, so the box falls back to the generic hint.
			ui.selectedPotionTitle.text = LocalizationManager.LocalizedString("POTION_HINT_NAME");
			ui.selectedPotionDescription.text = LocalizationManager.LocalizedString("POTION_HINT_DESCR");
			ui.potionIcon.gameObject.SetActive(false);
			paintEffectBox(-1);
		}
		else
		{
			// Integer Random.Range excludes its upper bound, so one of sound variants 0 to 3
			// plays.
			AudioManager.PlayParallel("home_potionChoice_" + UnityEngine.Random.Range(0, 4), "Sound");
			ui.selectedPotionTitle.text = DataManager.GraphicResources.PotionTypeName(potionIndex);
			ui.selectedPotionDescription.text = DataManager.GraphicResources.PotionTypeEffectDescription(potionIndex);
			ui.potionIcon.gameObject.SetActive(true);
			ui.potionIcon.sprite = DataManager.GraphicResources.PotionTypeIcon(potionIndex, false);
			//Paint the effect box of the right color
			paintEffectBox(potionIndex);
		}
	}

	public void OnRandomizeSubsetInteraction()
	{
		//Check that new configuration is different from the current one
		int initialConfig = PotionConfiguration;
		// Repeats until the draw differs from the starting mask; a draw the setter refuses leaves
		// the mask unchanged and just loops again.
		do
		{
			PotionConfiguration = this.shuffleRandomPotion();
		}
		while(initialConfig == PotionConfiguration);

		//Update everything with random summary
		ui.selectedPotionTitle.text = LocalizationManager.LocalizedString("POTION_RANDOM_NAME");
		ui.selectedPotionDescription.text = LocalizationManager.LocalizedString("POTION_RANDOM_DESCR");
		ui.potionIcon.gameObject.SetActive(false);
		paintEffectBox(-1);
	}

	public void ConfirmSubsetRequest()
	{
		if(FlowUpdateRequest != null)
			FlowUpdateRequest(FlowUpdates.Confirm);
	}

	public void CancelSubsetRequest()
	{
		if(FlowUpdateRequest != null)
			FlowUpdateRequest(FlowUpdates.Cancel);
	}

	public void CloseRequest()
	{
		if(FlowUpdateRequest != null)
			FlowUpdateRequest(FlowUpdates.Close);
	}

	private void paintEffectBox(int potionIndex)
	{
		// -1 picks the neutral palette; any other index n reads recipe n-1 of the color map, which
		// matches the 1-based potion numbering.
		if(potionIndex == -1)
		{
			//Default colors
			ui.boxBorders.color = ui.baseEffectBoxColor;
			foreach(var t in ui.backgroundTriangles)
				t.color = ui.baseTriangleColor;
			ui.selectedPotionTitle.color = ui.baseTitleColor;
		}
		else
		{
			ui.boxBorders.color = ui.colorMap.recipes[potionIndex-1].borderColor;
			foreach(var t in ui.backgroundTriangles)
				t.color = ui.colorMap.recipes[potionIndex-1].watermarkColor;
			ui.selectedPotionTitle.color = ui.colorMap.recipes[potionIndex-1].textColor;
		}
	}
}
