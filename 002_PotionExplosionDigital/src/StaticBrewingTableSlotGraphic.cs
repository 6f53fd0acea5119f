/*
 * Draws one brewing-table potion as stacked liquid layers with recipe counters, a score ribbon and
 * animator-driven effects. PutPotion builds a Potion and a PotionBrewState from a
 * GraphicPotionInstance, instantiates the graphic and wires its child images to layers by
 * ElementIndex code. BrewPotion then grows a layer and recolors the stack through
 * updateBrewLevels. CompletePotion plays the finish animation, keeps a copy of the score ribbon
 * and destroys the graphic, while DeletePotion removes the graphic at once. The layer lists,
 * recipe steps and animator all belong to the current graphic and are rebuilt on each PutPotion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PEX.Extentions;

public class StaticBrewingTableSlotGraphic : MonoBehaviour, IGlowableElementGraphic {
	public RectTransform brewingPosition;
	public PEXColorMap colorMap;

	private List<int> usedLiquidsOrder;
	private Dictionary<int, int> ingredientToLevelMap;
	private Potion potion;
	private PotionBrewState potionBrewState;
	private Animator potionAnima;
	private RectTransform scoreRibbon;
	private RecipeStep[] recipeGraphics;

	public float dev_animationDuration = 1f;
	private int brewLayersCount = 3;
	private List<BrewCycle> brewQueue;

	private int triggerHashOn = Animator.StringToHash("potionBaking_on");
	private int triggerHashOff = Animator.StringToHash("potionBaking_off");
	private int baseLayerOffset;

	private bool brewingCycles;


	/*============================= PROPERTIES =============================*/

	public bool Glow {
		// Glow maps to the animator bool "pull" and reads false while no potion graphic exists.
		get {
			if (potionAnima != null) {
				return potionAnima.GetBool("pull");
			}
			return false;
		}
		set {
			if (potionAnima != null) {
				potionAnima.SetBool("pull", value);
			}
		}
	}

	public bool IsActivePrismaticState {
		get {
			if (potionAnima != null) {

				return potionAnima.GetBool("prismatic");
			}
			return false;
		}
		set {
			if (potionAnima != null) {
				potionAnima.SetBool("prismatic", value);
			}
		}
	}

	public bool IsFree {
		get {
			// Because Potion is a struct, its graphic is null before the first PutPotion, so a new
			// slot reports free.
			return potion.graphic == null;
		}
	}

	public bool IsComplete {
		get {
			return potion.isComplete;
		}
	}

	public bool IsBrewing {
		get {
			return brewingCycles || WaitingBrewInteration;
		}
	}

	public RectTransform LastPotionScoreRibbon {
		get {
			return scoreRibbon;
		}
		set {
			// Assigning a new ribbon destroys the previous ribbon object first.
			if (scoreRibbon != null) {
				Destroy(scoreRibbon.gameObject);
				scoreRibbon = null;
			}
			scoreRibbon = value;
		}
	}

	public string PotionRenderLayer {
		set {
			if (potion.graphic != null) {
				potion.graphic.gameObject.SetRenderingLayer(value);
			}
		}
	}

	public bool WaitingBrewInteration { get; set; }


	/*============================= EVENTS/SUBSCRIPTIONS =============================*/

	private void Awake () {
		ingredientToLevelMap = new Dictionary<int, int>();
		usedLiquidsOrder = new List<int>();
		brewQueue = new List<BrewCycle>();
	}

	private void Start () {
		AnimationCallbackListener aListener = GetComponent<AnimationCallbackListener>();
		if (aListener != null) {
			aListener.MarkOccurred += delegate {};
		}
	}


	/*============================= OTHER METHODS =============================*/

	public RectTransform PutPotion(RectTransform potionRef, Vector3 potionScale, GraphicPotionInstance potionInfo) {
		int[] recipe = potionInfo.shortRecipe;
		int[] completion = potionInfo.completion;

		// Recipe entries are visited in the order 0, 2, 1, 3, so the recipe can hold at most four
		// entries.
		List<int> ingredOrder = new List<int>();
		ingredOrder.Add(0);
		ingredOrder.Add(2);
		ingredOrder.Add(1);
		ingredOrder.Add(3);

		usedLiquidsOrder.Clear();
		ingredientToLevelMap.Clear();

		potion = new Potion { recipe = recipe, isComplete = false, graphic = null, score = potionInfo.score };
		potionBrewState = new PotionBrewState { surfaces = new Image[3], highestLayer = 0 };


		// For example, recipe {2,0,3,1} visits 0, 2, 1, 3 and keeps 0, 2 and 3. That gives
		// usedLiquidsOrder [0,2,3], magnitude 6 and vivacity 3.
		for (int i = 0; i < recipe.Length; i++) {
			if (recipe[ingredOrder[i]] > 0) {
				usedLiquidsOrder.Add(ingredOrder[i]);
				// The stored value is the ingredient's position in the visit order, not its layer
				// index.
				ingredientToLevelMap.Add(ingredOrder[i], i);
			}
			
			potion.magnitude += recipe[ingredOrder[i]];
		}
		potion.vivacity = usedLiquidsOrder.Count;

		potionBrewState.levelsSize = new int[potion.vivacity];
		potionBrewState.levels = new BrewLevel[potion.vivacity];
		for (int i = 0; i < usedLiquidsOrder.Count; i++) {
			potionBrewState.levels[i] = new BrewLevel(colorMap);
			// Each layer starts at the completed amount of its ingredient.
			potionBrewState.levelsSize[i] = completion[usedLiquidsOrder[i]];
		}


		RectTransform newPotionGraphic = Instantiate(potionRef);
		potion.graphic = newPotionGraphic;

		newPotionGraphic.SetParent(brewingPosition);
		newPotionGraphic.localScale = potionScale;
		newPotionGraphic.localPosition = Vector3.zero;

		potionAnima = newPotionGraphic.GetComponent<Animator>();

		recipeGraphics = new RecipeStep[usedLiquidsOrder.Count];
		ElementIndex[] elements = newPotionGraphic.GetComponentsInChildren<ElementIndex>();

		// Child ElementIndex codes choose each element's role: 0–9 belong to layer 0, 10–19 to
		// layer 1, and 20–99 to layer 2 (hidden unless three liquids are used). 100–102 are recipe
		// counters, 110 is the score text, 150–152 are surfaces, 200 is left alone, and 201 is
		// hidden below three liquids. The remainder after subtracting the base becomes the color
		// index.
		for (int i = 0; i < elements.Length; i++) {
			int elemIndex = elements[i].index;
			
			if (elemIndex < 10) {
				Image levelImg = elements[i].GetComponent<Image>();
				potionBrewState.levels[0].AddImage(levelImg, elemIndex);
			} else if (elemIndex < 20) {
					elemIndex -= 10;
					Image levelImg = elements[i].GetComponent<Image>();
					potionBrewState.levels[1].AddImage(levelImg, elemIndex);
				} else if (usedLiquidsOrder.Count > 2 && elemIndex < 100) {
						elemIndex -= 20;
						Image levelImg = elements[i].GetComponent<Image>();
						potionBrewState.levels[2].AddImage(levelImg, elemIndex);
					} else if (usedLiquidsOrder.Count < 3 && elemIndex < 100) {
							elemIndex -= 20;
							elements[i].gameObject.SetActive(false);
						}

						else if (elemIndex - 100 >= 0 && elemIndex - 100 < 3) {
							elemIndex -= 100;
							if (elemIndex < usedLiquidsOrder.Count) {
								recipeGraphics[elemIndex] = new RecipeStep {
									ingredientImage = System.Array.Find<Image>(elements[i].GetComponentsInChildren<Image>(), (Image img) => { return img.gameObject.name.Equals("icon"); }),
									requiredQuantityLabel = elements[i].GetComponentInChildren<TextMeshProUGUI>()
								};
								// The counter shows the amount still needed. For example, recipe 3
								// with completion 1 shows "2", and a counter that reaches 0 is
								// hidden.
								recipeGraphics[elemIndex].requiredQuantity = recipe[usedLiquidsOrder[elemIndex]] - completion[usedLiquidsOrder[elemIndex]];
								recipeGraphics[elemIndex].requiredQuantityLabel.text = string.Format("{0}", recipeGraphics[elemIndex].requiredQuantity);
								recipeGraphics[elemIndex].ingredientImage.sprite = DataManager.GraphicResources.RecipeIngredientSprite(usedLiquidsOrder[elemIndex]);
								if (recipeGraphics[elemIndex].requiredQuantity == 0) {
									elements[i].gameObject.SetActive(false);
								}
							} else {
								elements[i].gameObject.SetActive(false);
							}
						}

						else if (elemIndex - 100 == 10) {
							// The score ribbon is the parent of the score text element.
							scoreRibbon = elements[i].transform.parent.GetComponent<RectTransform>();
							elements[i].GetComponent<TextMeshProUGUI>().text = potion.score.ToString();
						}

						else if (elemIndex - 150 >= 0 && elemIndex - 150 < 3) {
							potionBrewState.surfaces[elemIndex - 150] = elements[i].GetComponent<Image>();
						}

						else if (elemIndex - 200 == 0) {
							continue;
						}

						else if (elemIndex - 201 == 0 && usedLiquidsOrder.Count < 3) {
							elements[i].gameObject.SetActive(false);
						}
		}

		// Each non-negative completion goes through BrewPotion without touching the recipe labels,
		// so layer colors, visibility and surfaces are set. Ingredients that are not used are
		// skipped inside BrewPotion.
		for (int i = 0; i < completion.Length; i++) {
			if (completion[i] >= 0) {
				BrewPotion(i, completion[i], false);
			}
		}

		return newPotionGraphic;
	}

	private void preparePotionAnimator(int potionType) {
		int firstTypeSpecificLayer = DataManager.GraphicResources.PotionAnimatorFirstTypeSpecificLayer;
		int potionTypePosition = potionType - 1;
		// Each potion type owns three consecutive animator layers. For example, if the first
		// type-specific layer is 4 and potionType is 2, the offset is 7 and layers 7–9 are
		// weighted fully.
		baseLayerOffset = firstTypeSpecificLayer + 3 * potionTypePosition;

		potionAnima.SetLayerWeight(baseLayerOffset, 1f);
		potionAnima.SetLayerWeight(baseLayerOffset + 1, 1f);
		potionAnima.SetLayerWeight(baseLayerOffset + 2, 1f);
	}

	public void BrewPotion (int ingredientType, int pouredQuantity, bool updateRecipe = true) {
		// Pours of an ingredient that is absent from the recipe are ignored.
		if (!usedLiquidsOrder.Contains(ingredientType)) {
			return;
		}
		
		int usedLiqIndex = usedLiquidsOrder.IndexOf(ingredientType);

		potionBrewState.levelsSize[usedLiqIndex] += pouredQuantity;
		updateBrewLevels();

		if (updateRecipe) {
			RecipeStep updateIngred = recipeGraphics[usedLiqIndex];
			updateIngred.requiredQuantity -= pouredQuantity;
			updateIngred.requiredQuantityLabel.text = string.Format("{0}", updateIngred.requiredQuantity);

			// Reaching zero fires "recipe{n}_clear", and any other value fires "update{n}". For
			// example, pouring 3 into layer 1 with 3 required fires "recipe1_clear".
			if (updateIngred.requiredQuantity == 0) {
				potionAnima.SetTrigger(string.Format("recipe{0}_clear", usedLiqIndex));
			} else {
				potionAnima.SetTrigger(string.Format("update{0}", usedLiqIndex));
			}
		}
	}

	private void updateBrewLevels () {
		// Non-empty layers are packed from the bottom. For example, sizes {2,0,1} color level 0
		// with ingredient 0 and level 1 with ingredient 2, hide level 2, and leave highLevel at 1.
		// If every size is zero, all levels are hidden.
		int lowLevel = 0;
		int highLevel = -1;
		for (int i = 0; lowLevel < potionBrewState.levels.Length && i < potionBrewState.levels.Length; lowLevel++, i++) {
			for (; i < potionBrewState.levels.Length && potionBrewState.levelsSize[i] == 0; i++) {	//advance levelsSize past 0 qty levels
			}
			if (i < potionBrewState.levels.Length) {
				potionBrewState.levels[lowLevel].SetColor(usedLiquidsOrder[i]);
				potionBrewState.levels[lowLevel].IsVisible = true;

				highLevel = lowLevel;
			} else {
				break;
			}
		}

		for (; lowLevel < potionBrewState.levels.Length; lowLevel++) {
			potionBrewState.levels[lowLevel].IsVisible = false;
		}

		// Only the surface at the top filled level is shown. When highLevel stays -1, every
		// surface is hidden.
		for (int i = 0; i < potionBrewState.surfaces.Length; i++) {
			if (potionBrewState.surfaces[i] != null) {
				potionBrewState.surfaces[i].gameObject.SetActive(i == highLevel);
			}
		}
	}

	public IEnumerator CompletePotion () {
		potion.isComplete = true;

		int idleHash = Animator.StringToHash("empty");

		// Waits for the base layer to reach its "empty" state, so the "complete" trigger fires
		// from there.
		while (potionAnima.GetCurrentAnimatorStateInfo(baseLayerOffset).shortNameHash != idleHash) {
			yield return new WaitForEndOfFrame();
		}
		
		potionAnima.SetTrigger("complete");

		bool completed = false;
		bool occurred = false;

		AnimationCallbackListener animaCalls = potion.graphic.GetComponent<AnimationCallbackListener>();
		// Animation mark 0 saves the score ribbon once, and mark 1 ends the wait below.
		animaCalls.MarkIntOccurred += delegate(int markIndex) {
			if (markIndex == 0 && !occurred) {
				occurred = true;
				saveScoreRibbon();
			} else if (markIndex == 1) {
				completed = true;
			}
		};
		
		while (!completed) {
			yield return null;
		}

		// The potion graphic goes away only after mark 1; the ribbon copy made at mark 0 stays
		// under brewingPosition.
		Destroy(potion.graphic.gameObject);
	}

	private void saveScoreRibbon () {
		// The ribbon is cloned under brewingPosition at 0.6 scale so it outlives the potion
		// graphic. For example, a brewing height of 200 and a ribbon height of 50 put it at y =
		// 200 - 30 = 170.
		Vector3 savePos = scoreRibbon.localPosition;
		RectTransform scoreGraphic = scoreRibbon;

		scoreRibbon = Instantiate(scoreGraphic);
		scoreRibbon.SetParent(brewingPosition);
		scoreRibbon.localScale = Vector3.one * 0.6f;
		scoreRibbon.pivot = brewingPosition.pivot;
		scoreRibbon.anchorMax = new Vector3(0f, brewingPosition.anchorMax.y, 0f);
		scoreRibbon.anchorMin = new Vector3(0f, brewingPosition.anchorMin.y, 0f);

		savePos.y = brewingPosition.sizeDelta.y - (scoreRibbon.sizeDelta.y * 0.6f);
		savePos.x = savePos.x * 0.6f;
		
		scoreRibbon.localPosition = savePos;

		Destroy(scoreGraphic.gameObject);
	}

	private IEnumerator stockCompletedPotion () {
		while (potionAnima.GetCurrentAnimatorStateInfo(baseLayerOffset).shortNameHash != Animator.StringToHash("stocked")) {
			yield return null;
		}
		Destroy(potion.graphic.gameObject);
	}

	public void Touch () {
		if (potionAnima != null) {
			potionAnima.SetTrigger("touch");
		}
	}

	public void DeletePotion (bool turnOffBunsen = false) {
		// A potion graphic must be present, because a free slot has no graphic to destroy. Setting
		// graphic to null afterwards makes IsFree report true.
		Destroy(potion.graphic.gameObject);
		potion.graphic = null;
	}

	/// <summary>
	/// Holds one liquid layer as parallel lists of images and their color indexes, so the whole
	/// layer can be recolored for any ingredient.
	/// </summary>
	public class BrewLevel {
		private List<Image> levelImages;
		private List<int> colorIndexes;
		private PEXColorMap cMap;
		
		public bool IsVisible {
			set {
				foreach (Image img in levelImages) {
					img.gameObject.SetActive(value);
				}
			}
		}

		
		public BrewLevel (PEXColorMap colorMap) {
			levelImages = new List<Image>();
			colorIndexes = new List<int>();
			cMap = colorMap;
		}
		
		public void AddImage (Image img, int colorIndex) {
			levelImages.Add(img);
			colorIndexes.Add(colorIndex);
		}
		
		public void SetColor (int ingredientKind) {
			for (int i = 0; i < levelImages.Count; i++) {
				// Each image takes the color at its own index from the ingredient's palette in the
				// color map.
				levelImages[i].color = cMap.liquids[ingredientKind].colors[colorIndexes[i]];
			}
		}
	}

	private class RecipeStep {
		public Image ingredientImage;
		public TextMeshProUGUI requiredQuantityLabel;
		public int requiredQuantity;
	}

	private struct BrewCycle {
		public int ingredientType;
		public int pouredQuantity;
		public bool skipAnimation;
		public bool updateRecipe;
	}

	private struct BrewLevelInc {
		public int levelIndex;
		public bool isVisible;
	}

	/// <summary>
	/// magnitude is the sum of the recipe's quantities, and vivacity is the number of distinct
	/// liquids that have a nonzero quantity.
	/// </summary>
	public struct Potion {
		public RectTransform graphic;
		public int[] recipe;
		public int magnitude;
		public int vivacity;
		public bool isComplete;
		public int score;
	}

	public struct PotionBrewState {
		public int[] levelsSize;
		public Image[] surfaces;
		public BrewLevel[] levels;
		public int highestLayer;
	}
}
