/*
 * Drives the on-screen state of one brewing slot. PutPotion instantiates a potion prefab under
 * brewingPosition, gives each ingredient in the recipe its own animator layer starting at
 * firstBrewLayer, and wires child elements by their ElementIndex values. It then replays any prior
 * progress. BrewPotion and BrewPotionPreview queue BrewCycle entries, and whichever call finds
 * brewingCycles false drains the queue one stirBrewCycle at a time. previews records quantities
 * already shown by a preview, so a later real pour animates only the excess. CompletePotion waits
 * for the idle state, triggers completion, moves the score ribbon out on an animation mark and
 * destroys the graphic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PEX.Extentions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BrewingTableSlotGraphic : MonoBehaviour, IGlowableElementGraphic
{
	/// <summary>
	/// One recipe widget per ingredient in use. Its array position equals the ingredient's layer
	/// minus firstBrewLayer, and requiredQuantity is what still has to be poured.
	/// </summary>
	private class RecipeStep
	{
		public Image ingredientImage;

		public int iconIndex;

		public TextMeshProUGUI requiredQuantityLabel;

		public int requiredQuantity;
	}

	/// <summary>
	/// magnitude is the sum of all recipe quantities, and vivacity is the number of ingredients
	/// with a quantity above zero. A null graphic means the slot is free.
	/// </summary>
	public struct Potion
	{
		public RectTransform graphic;

		public int[] recipe;

		public int magnitude;

		public int vivacity;

		public bool isComplete;

		public int score;
	}

	/// <summary>
	/// layersWeights holds the fill of each brew layer as a normalized animation time, surfaces
	/// holds the top-surface images, and highestLayer is the highest step index filled so far.
	/// </summary>
	public struct PotionBrewState
	{
		public Animator anima;

		public float[] layersWeights;

		public Image[] surfaces;

		public int highestLayer;
	}

	/// <summary>
	/// One queued pour, processed in arrival order by stirBrewCycle.
	/// </summary>
	private struct BrewCycle
	{
		public int ingredientType;

		public int pouredQuantity;

		public bool skipAnimation;

		public bool updateRecipe;
	}

	/// <summary>
	/// Start and end normalized time of one animator layer over a single brew cycle.
	/// </summary>
	private struct BrewLayerInc
	{
		public int layerIndex;

		public float startWeight;

		public float endWeight;
	}

	public float dev_animationDuration = 1f;

	[FormerlySerializedAs("startPosition")]
	public RectTransform brewingPosition;

	public Animator bunsenAnima;

	public PEXColorMap colorMap;

	private Image[] liquids;

	/// <summary>
	/// Maps an ingredient kind to its animator layer. Subtracting firstBrewLayer gives the shared
	/// index into recipeGraphics, previews and layersWeights.
	/// </summary>
	private Dictionary<int, int> ingredientsToLayerMap;

	private Potion potion;

	private PotionBrewState potionBrewState;

	private Animator potionAnima;

	private Animator prismaticPressAnimator;

	private RectTransform scoreRibbon;

	private RecipeStep[] recipeGraphics;

	private List<BrewCycle> brewQueue;

	/// <summary>
	/// First of the three type-specific animator layers enabled by preparePotionAnimator.
	/// CompletePotion polls the state on this layer.
	/// </summary>
	private int baseLayerOffset;

	/// <summary>
	/// Animator layer of the first brew step; brewLayersCount consecutive layers follow it.
	/// </summary>
	private int firstBrewLayer = 4;

	private int brewLayersCount = 3;

	private int triggerHashOn = Animator.StringToHash("potionBaking_on");

	private int triggerHashOff = Animator.StringToHash("potionBaking_off");

	private int bunsenBooleanHash = Animator.StringToHash("active");

	private int stateHashOn = Animator.StringToHash("on");

	private int stateHashOff = Animator.StringToHash("bunsen_off");

	/// <summary>
	/// Per step, the quantity already shown by BrewPotionPreview but not yet consumed by
	/// BrewPotion.
	/// </summary>
	private int[] previews;

	/// <summary>
	/// True while one coroutine is draining brewQueue; other calls made during that time only
	/// enqueue.
	/// </summary>
	private bool brewingCycles;

	/// <summary>
	/// Mirrors the animator bool "pull" and reads false when no potion is present.
	/// </summary>
	public bool Glow
	{
		get
		{
			if (potionAnima != null)
			{
				return potionAnima.GetBool("pull");
			}
			return false;
		}
		set
		{
			if (potionAnima != null)
			{
				potionAnima.SetBool("pull", value);
			}
		}
	}

	public bool IsActivePrismaticState
	{
		get
		{
			if (potionAnima != null)
			{
				return potionAnima.GetBool("prismatic");
			}
			return false;
		}
		// Swaps every recipe icon between its prismatic and plain sprite before setting the
		// animator bool, so recipeGraphics must already have been built by PutPotion.
		set
		{
			if (!(potionAnima != null))
			{
				return;
			}
			for (int i = 0; i < recipeGraphics.Length; i++)
			{
				if (value)
				{
					recipeGraphics[i].ingredientImage.sprite = DataManager.GraphicResources.RecipeIngredientPrismaticSprite(recipeGraphics[i].iconIndex);
				}
				else
				{
					recipeGraphics[i].ingredientImage.sprite = DataManager.GraphicResources.RecipeIngredientSprite(recipeGraphics[i].iconIndex);
				}
			}
			potionAnima.SetBool("prismatic", value);
		}
	}

	public bool IsFree => potion.graphic == null;

	public bool IsComplete => potion.isComplete;

	public RectTransform LastPotionScoreRibbon
	{
		get
		{
			return scoreRibbon;
		}
		// Destroys the previous ribbon's GameObject before storing the new one, so only one ribbon
		// is kept per slot.
		set
		{
			if (scoreRibbon != null)
			{
				UnityEngine.Object.Destroy(scoreRibbon.gameObject);
				scoreRibbon = null;
			}
			scoreRibbon = value;
		}
	}

	/// <summary>
	/// Returns the recipe array itself, so changes made by the caller affect this potion.
	/// </summary>
	public int[] ColorMap => potion.recipe;

	public string PotionRenderLayer
	{
		set
		{
			if (potion.graphic != null)
			{
				potion.graphic.gameObject.SetRenderingLayer(value);
			}
		}
	}

	private void Awake()
	{
		ingredientsToLayerMap = new Dictionary<int, int>();
		brewQueue = new List<BrewCycle>();
	}

	private void Start()
	{
		DropDestination dropDestination = GetComponent<DropDestination>();
		if (dropDestination != null)
		{
			// A drag is accepted only when IsValidIngredient passes for the dragged element's id.
			dropDestination.DropValidationFunction += (DropDestination dest, DroppableElement element) => IsValidIngredient(element.elementId);
		}
		AnimationCallbackListener callbackListener = GetComponent<AnimationCallbackListener>();
		if (callbackListener != null)
		{
			callbackListener.MarkOccurred += delegate
			{
			};
		}
	}

	/// <summary>
	/// Passes only for an ingredient that is in the recipe, has a layer, and still needs more than
	/// zero. For example, with recipe {2,0,1,0}, kind 1 fails because recipe[1] is 0.
	/// </summary>
	public bool IsValidIngredient(int ingredientKind)
	{
		if (potion.recipe != null && ingredientKind != -1 && ingredientKind < potion.recipe.Length && potion.recipe[ingredientKind] > 0 && ingredientsToLayerMap.ContainsKey(ingredientKind))
		{
			return recipeGraphics[ingredientsToLayerMap[ingredientKind] - firstBrewLayer].requiredQuantity > 0;
		}
		return false;
	}

	public bool HasAtLeastOneIngredient
	{
		// True while the bunsen is active, which it becomes after a replayed pour or a finished
		// stir. Otherwise it is true only for a completed potion.
		get
		{
			if (!bunsenAnima.GetBool(bunsenBooleanHash))
			{
				return potion.isComplete;
			}
			return true;
		}
	}

	/// <summary>
	/// Each row is one recipe step: column 0 holds the ingredient kind and column 1 the quantity
	/// still required.
	/// </summary>
	public int[,] GetCompletionState()
	{
		int[,] completionState = new int[recipeGraphics.Length, 2];
		foreach (int key in ingredientsToLayerMap.Keys)
		{
			int stepIndex = ingredientsToLayerMap[key] - firstBrewLayer;
			RecipeStep recipeStep = recipeGraphics[stepIndex];
			completionState[stepIndex, 0] = key;
			completionState[stepIndex, 1] = recipeStep.requiredQuantity;
		}
		return completionState;
	}

	/// <summary>
	/// Assumes shortRecipe has at most four entries, because each index is looked up through
	/// ingredientOrder. With recipe {2,0,1,3}, the visit order 0,2,1,3 assigns layers 4, 5 and 6 to
	/// kinds 0, 2 and 3, giving magnitude 6, vivacity 3 and usedIngredients [0,2,3].
	/// </summary>
	public RectTransform PutPotion(RectTransform potionRef, Vector3 potionScale, GraphicPotionInstance potionInfo)
	{
		if (bunsenAnima != null)
		{
			// The bunsen starts off and is switched on below only if earlier progress is replayed.
			bunsenAnima.SetBool(bunsenBooleanHash, value: false);
		}
		int[] shortRecipe = potionInfo.shortRecipe;
		int[] completion = potionInfo.completion;
		// Layers are handed out in the order 0, 2, 1, 3 rather than in numeric order.
		List<int> ingredientOrder = new List<int>();
		ingredientOrder.Add(0);
		ingredientOrder.Add(2);
		ingredientOrder.Add(1);
		ingredientOrder.Add(3);
		List<int> usedIngredients = new List<int>();
		potion = new Potion
		{
			recipe = shortRecipe,
			isComplete = false,
			graphic = null,
			score = potionInfo.score
		};
		// Three entries, matching brewLayersCount.
		potionBrewState = new PotionBrewState
		{
			layersWeights = new float[3],
			surfaces = new Image[3],
			highestLayer = 0
		};
		ingredientsToLayerMap.Clear();
		int orderIndex = 0;
		int layer = firstBrewLayer;
		for (; orderIndex < shortRecipe.Length; orderIndex++)
		{
			if (shortRecipe[ingredientOrder[orderIndex]] > 0)
			{
				ingredientsToLayerMap.Add(ingredientOrder[orderIndex], layer);
				usedIngredients.Add(ingredientOrder[orderIndex]);
				layer++;
			}
			potion.magnitude += shortRecipe[ingredientOrder[orderIndex]];
		}
		potion.vivacity = usedIngredients.Count;
		previews = new int[potion.vivacity];
		RectTransform potionGraphic = (potion.graphic = UnityEngine.Object.Instantiate(potionRef));
		potionGraphic.SetParent(brewingPosition);
		potionGraphic.localScale = potionScale;
		potionGraphic.localPosition = Vector3.zero;
		potionAnima = potionGraphic.GetComponent<Animator>();
		preparePotionAnimator(potionInfo.potionType);
		recipeGraphics = new RecipeStep[usedIngredients.Count];
		// Child roles by ElementIndex: 0–9, 10–19 and 20–99 take palette colors of the first,
		// second and third ingredient, and 20–99 are hidden when there are fewer than three.
		// 100–102 are recipe steps, 110 is the score label, 150–152 are surfaces, 200 is the brew
		// animator, 201 is hidden below three ingredients, and 300 is the prismatic press.
		ElementIndex[] indexedElements = potionGraphic.GetComponentsInChildren<ElementIndex>(includeInactive: true);
		for (int i = 0; i < indexedElements.Length; i++)
		{
			int index = indexedElements[i].index;
			if (index < 10)
			{
				indexedElements[i].GetComponent<Image>().color = colorMap.liquids[usedIngredients[0]].colors[index];
				continue;
			}
			// This branch reads usedIngredients[1], so a prefab with 10–19 elements needs a recipe
			// with at least two ingredients.
			if (index < 20)
			{
				index -= 10;
				indexedElements[i].GetComponent<Image>().color = colorMap.liquids[usedIngredients[1]].colors[index];
				continue;
			}
			if (usedIngredients.Count > 2 && index < 100)
			{
				index -= 20;
				indexedElements[i].GetComponent<Image>().color = colorMap.liquids[usedIngredients[2]].colors[index];
				continue;
			}
			if (usedIngredients.Count < 3 && index < 100)
			{
				index -= 20;
				indexedElements[i].gameObject.SetActive(value: false);
				continue;
			}
			if (index - 100 >= 0 && index - 100 < 3)
			{
				index -= 100;
				if (index < usedIngredients.Count)
				{
					recipeGraphics[index] = new RecipeStep
					{
						ingredientImage = Array.Find(indexedElements[i].GetComponentsInChildren<Image>(), (Image img) => img.gameObject.name.Equals("icon")),
						requiredQuantityLabel = indexedElements[i].GetComponentInChildren<TextMeshProUGUI>()
					};
					// Subtracts the progress already made. For example, a recipe of 3 with 1
					// completed shows 2, and a step needing 0 has its widget hidden.
					recipeGraphics[index].requiredQuantity = shortRecipe[usedIngredients[index]] - completion[usedIngredients[index]];
					recipeGraphics[index].requiredQuantityLabel.text = $"{recipeGraphics[index].requiredQuantity}";
					recipeGraphics[index].iconIndex = usedIngredients[index];
					recipeGraphics[index].ingredientImage.sprite = DataManager.GraphicResources.RecipeIngredientSprite(usedIngredients[index]);
					if (recipeGraphics[index].requiredQuantity == 0)
					{
						indexedElements[i].gameObject.SetActive(value: false);
					}
				}
				else
				{
					indexedElements[i].gameObject.SetActive(value: false);
				}
				continue;
			}
			if (index - 100 == 10)
			{
				// The ribbon is the label's parent, which saveScoreRibbon later moves out of the
				// potion.
				scoreRibbon = indexedElements[i].transform.parent.GetComponent<RectTransform>();
				indexedElements[i].GetComponent<TextMeshProUGUI>().text = potion.score.ToString();
				continue;
			}
			if (index - 150 >= 0 && index - 150 < 3)
			{
				potionBrewState.surfaces[index - 150] = indexedElements[i].GetComponent<Image>();
				continue;
			}
			if (index - 200 == 0)
			{
				potionBrewState.anima = indexedElements[i].GetComponent<Animator>();
				continue;
			}
			if (index - 201 == 0)
			{
				if (usedIngredients.Count < 3)
				{
					indexedElements[i].gameObject.SetActive(value: false);
				}
				continue;
			}
			if (index == 300)
			{
				prismaticPressAnimator = indexedElements[i].GetComponent<Animator>();
			}
		}
		// Replays earlier pours with no animation and no recipe update, because the remaining
		// quantities above already subtract completion. The first call starts draining the queue,
		// and the later ones only enqueue.
		for (int j = 0; j < completion.Length; j++)
		{
			if (completion[j] > 0)
			{
				StartCoroutine(BrewPotion(j, completion[j], skipAnimation: true, updateRecipe: false));
				if (bunsenAnima != null)
				{
					bunsenAnima.SetBool(bunsenBooleanHash, value: true);
				}
			}
		}
		return potionGraphic;
	}

	/// <summary>
	/// Each potion type owns three consecutive layers. For example, with a first type-specific
	/// layer of 10, type 2 (types start at 1) gets weight 1 on layers 13, 14 and 15.
	/// </summary>
	private void preparePotionAnimator(int potionType)
	{
		int potionAnimatorFirstTypeSpecificLayer = DataManager.GraphicResources.PotionAnimatorFirstTypeSpecificLayer;
		int typeIndex = potionType - 1;
		baseLayerOffset = potionAnimatorFirstTypeSpecificLayer + 3 * typeIndex;
		potionAnima.SetLayerWeight(baseLayerOffset, 1f);
		potionAnima.SetLayerWeight(baseLayerOffset + 1, 1f);
		potionAnima.SetLayerWeight(baseLayerOffset + 2, 1f);
	}

	public bool IsBrewing
	{
		get
		{
			if (!brewingCycles)
			{
				return WaitingBrewInteration;
			}
			return true;
		}
	}

	public bool WaitingBrewInteration { get; set; }

	/// <summary>
	/// Ingredients without a layer are ignored. A pending preview absorbs the pour first: with a
	/// preview of 2, a pour of 3 animates only 1 and clears the preview, while a pour of 2 returns
	/// with nothing queued, because the preview already updated the recipe.
	/// </summary>
	public IEnumerator BrewPotion(int ingredientType, int pouredQuantity, bool skipAnimation = false, bool updateRecipe = true)
	{
		if (!ingredientsToLayerMap.ContainsKey(ingredientType))
		{
			yield break;
		}
		int weightIndex = ingredientsToLayerMap[ingredientType] - firstBrewLayer;
		if (previews[weightIndex] > 0)
		{
			previews[weightIndex] -= pouredQuantity;
			if (previews[weightIndex] < 0)
			{
				pouredQuantity = Mathf.Abs(previews[weightIndex]);
				previews[weightIndex] = 0;
			}
			else
			{
				yield break;
			}
		}
		brewQueue.Add(new BrewCycle
		{
			ingredientType = ingredientType,
			pouredQuantity = pouredQuantity,
			skipAnimation = skipAnimation,
			updateRecipe = updateRecipe
		});
		if (updateRecipe)
		{
			RecipeStep rStep = recipeGraphics[weightIndex];
			rStep.requiredQuantity -= pouredQuantity;
			rStep.requiredQuantityLabel.text = $"{rStep.requiredQuantity}";
			if (rStep.requiredQuantity == 0)
			{
				// When a step reaches zero the "recipeN_clear" trigger fires; otherwise "updateN"
				// fires, where N is the step index.
				potionAnima.SetTrigger("recipe" + weightIndex + "_clear");
			}
			else
			{
				potionAnima.SetTrigger("update" + weightIndex);
			}
		}
		if (!brewingCycles)
		{
			brewingCycles = true;
			while (brewQueue.Count > 0)
			{
				// The head is removed only after its cycle finishes, so cycles run one after
				// another in queue order.
				yield return StartCoroutine(stirBrewCycle(brewQueue[0]));
				brewQueue.RemoveAt(0);
			}
			brewingCycles = false;
		}
	}

	public IEnumerator BrewPotionPreview(int ingredientType, int pouredQuantity, bool skipAnimation = false, bool updateRecipe = true)
	{
		// The ingredient must have a layer, because the dictionary indexer throws for an unknown
		// key.
		int weightIndex = ingredientsToLayerMap[ingredientType] - firstBrewLayer;
		previews[weightIndex] += pouredQuantity;
		brewQueue.Add(new BrewCycle
		{
			ingredientType = ingredientType,
			pouredQuantity = pouredQuantity,
			skipAnimation = skipAnimation,
			updateRecipe = updateRecipe
		});
		if (updateRecipe)
		{
			RecipeStep rStep = recipeGraphics[weightIndex];
			rStep.requiredQuantity -= pouredQuantity;
			rStep.requiredQuantityLabel.text = $"{rStep.requiredQuantity}";
			if (rStep.requiredQuantity == 0)
			{
				potionAnima.SetTrigger("recipe" + weightIndex + "_clear");
			}
			else
			{
				potionAnima.SetTrigger("update" + weightIndex);
			}
		}
		if (!brewingCycles)
		{
			brewingCycles = true;
			while (brewQueue.Count > 0)
			{
				yield return StartCoroutine(stirBrewCycle(brewQueue[0]));
				brewQueue.RemoveAt(0);
			}
			brewingCycles = false;
		}
	}

	private IEnumerator stirBrewCycle(BrewCycle bc)
	{
		if (IsFree)
		{
			yield break;
		}
		// Each step may fill up to (step+1)/vivacity in total. With vivacity 3, an ingredient on
		// step 1 with a recipe quantity of 2 and a pour of 1 gives a step size of 1/6 and a cap of
		// 2/3.
		int layer = ingredientsToLayerMap[bc.ingredientType];
		float maxLayerRelativeSize = 1f / (float)potion.vivacity;
		if (layer - firstBrewLayer > potionBrewState.highestLayer)
		{
			potionBrewState.highestLayer = layer - firstBrewLayer;
			potionBrewState.surfaces[potionBrewState.highestLayer].enabled = true;
		}
		// Hides surfaces below the highest step, and surfaces above it that sit at the same
		// height, so only one top surface shows at each level.
		for (int i = potionBrewState.layersWeights.Length - 1; i >= 0; i--)
		{
			if (i < potionBrewState.highestLayer)
			{
				potionBrewState.surfaces[i].enabled = false;
			}
			else if (i > potionBrewState.highestLayer && potionBrewState.layersWeights[i] == potionBrewState.layersWeights[potionBrewState.highestLayer])
			{
				potionBrewState.surfaces[i].enabled = false;
			}
		}
		// The poured step and every step above it rise together; only the poured step is capped.
		// This keeps upper layers stacked on top of lower ones.
		BrewLayerInc[] incs = new BrewLayerInc[brewLayersCount - (layer - firstBrewLayer)];
		incs[0] = new BrewLayerInc
		{
			layerIndex = layer
		};
		float step = maxLayerRelativeSize / (float)potion.recipe[bc.ingredientType];
		float maxLayerAbsoluteSize = maxLayerRelativeSize + (float)(layer - firstBrewLayer) * maxLayerRelativeSize;
		incs[0].startWeight = potionBrewState.layersWeights[layer - firstBrewLayer];
		incs[0].endWeight = Mathf.Min(incs[0].startWeight + step * (float)bc.pouredQuantity, maxLayerAbsoluteSize);
		for (int i = 1; i < incs.Length; i++)
		{
			incs[i] = new BrewLayerInc
			{
				layerIndex = layer + i,
				startWeight = potionBrewState.layersWeights[layer - firstBrewLayer + i]
			};
			incs[i].endWeight = incs[i].startWeight + step * (float)bc.pouredQuantity;
		}
		for (int i = 0; i < incs.Length; i++)
		{
			int wIndex = incs[i].layerIndex - firstBrewLayer;
			// Stirs fast during the fill and settles to a resting speed afterwards.
			potionBrewState.anima.SetFloat("stir_speed_" + wIndex, 2.5f);
		}
		float time = dev_animationDuration;
		float delta = 0f;
		if (!bc.skipAnimation)
		{
			PEXGameplayAudio.Instance.PlayPotionIncrease();
			// Scrubs the "fill" state's normalized time from the start weight to the end weight
			// over dev_animationDuration, using frame time.
			while (Mathf.Clamp(delta / time, 0f, 1f) != 1f)
			{
				foreach (BrewLayerInc layerBrew in incs)
				{
					if (potionBrewState.anima != null)
					{
						potionBrewState.anima.Play("fill", layerBrew.layerIndex, Mathf.Lerp(layerBrew.startWeight, layerBrew.endWeight, delta / time));
					}
				}
				delta += Time.deltaTime;
				yield return null;
			}
		}
		foreach (BrewLayerInc layerBrew in incs)
		{
			if (potionBrewState.anima != null)
			{
				potionBrewState.anima.Play("fill", layerBrew.layerIndex, layerBrew.endWeight);
			}
			// Snaps each layer to its end weight and stores it, so skipped and animated cycles end
			// in the same state.
			potionBrewState.layersWeights[layerBrew.layerIndex - firstBrewLayer] = layerBrew.endWeight;
		}
		for (int i = 0; i < incs.Length; i++)
		{
			if (potionBrewState.anima == null)
			{
				if (bunsenAnima != null)
				{
					bunsenAnima.SetBool(bunsenBooleanHash, value: false);
				}
				yield break;
			}
			int wIndex = incs[i].layerIndex - firstBrewLayer;
			// The resting speed is 0.7 plus 0.2 times the step index (step 2 gives 1.1). A layer
			// no higher than the one below copies that layer's speed, so layers at the same height
			// stir together.
			if (i > 0)
			{
				if (potionBrewState.layersWeights[wIndex] > potionBrewState.layersWeights[wIndex - 1])
				{
					potionBrewState.anima.SetFloat("stir_speed_" + wIndex, 0.7f + 0.2f * (float)wIndex);
				}
				else
				{
					potionBrewState.anima.SetFloat("stir_speed_" + wIndex, potionBrewState.anima.GetFloat("stir_speed_" + (wIndex - 1)));
				}
			}
			else
			{
				potionBrewState.anima.SetFloat("stir_speed_" + wIndex, 0.7f + 0.2f * (float)wIndex);
			}
		}
		// Relights the bunsen only when it is currently in its off state.
		if (bunsenAnima != null && bunsenAnima.GetCurrentAnimatorStateInfo(0).shortNameHash == stateHashOff)
		{
			bunsenAnima.SetBool(bunsenBooleanHash, value: true);
		}
	}

	public IEnumerator CompletePotion()
	{
		int idleHash = Animator.StringToHash("empty");
		potion.isComplete = true;
		// Completion waits until the type-specific layer is back in its "empty" state.
		while (potionAnima.GetCurrentAnimatorStateInfo(baseLayerOffset).shortNameHash != idleHash)
		{
			yield return new WaitForEndOfFrame();
		}
		potionAnima.SetTrigger("complete");
		bunsenAnima.SetBool(bunsenBooleanHash, value: false);
		bool completed = false;
		bool occurred = false;
		AnimationCallbackListener animaCalls = potion.graphic.GetComponent<AnimationCallbackListener>();
		// Mark 0 moves the ribbon out once, before the potion is destroyed; mark 1 ends the wait.
		animaCalls.MarkIntOccurred += delegate(int markIndex)
		{
			if (markIndex == 0 && !occurred)
			{
				occurred = true;
				saveScoreRibbon();
			}
			else if (markIndex == 1)
			{
				completed = true;
			}
		};
		while (!completed)
		{
			yield return null;
		}
		UnityEngine.Object.Destroy(potion.graphic.gameObject);
	}

	/// <summary>
	/// Clones the ribbon under brewingPosition at 0.6 scale and anchors it to the left edge. Its y
	/// is set to the slot height minus the scaled ribbon height and its x is scaled by 0.6. The
	/// original inside the potion graphic is then destroyed.
	/// </summary>
	private void saveScoreRibbon()
	{
		Vector3 localPosition = scoreRibbon.localPosition;
		RectTransform originalRibbon = scoreRibbon;
		scoreRibbon = UnityEngine.Object.Instantiate(originalRibbon);
		scoreRibbon.SetParent(brewingPosition);
		scoreRibbon.localScale = Vector3.one * 0.6f;
		scoreRibbon.pivot = brewingPosition.pivot;
		scoreRibbon.anchorMax = new Vector3(0f, brewingPosition.anchorMax.y, 0f);
		scoreRibbon.anchorMin = new Vector3(0f, brewingPosition.anchorMin.y, 0f);
		localPosition.y = brewingPosition.sizeDelta.y - scoreRibbon.sizeDelta.y * 0.6f;
		localPosition.x *= 0.6f;
		scoreRibbon.localPosition = localPosition;
		UnityEngine.Object.Destroy(originalRibbon.gameObject);
	}

	/// <summary>
	/// Destroys the potion once its type-specific layer reaches the "stocked" state.
	/// </summary>
	private IEnumerator stockCompletedPotion()
	{
		int stockedPotionHash = Animator.StringToHash("stocked");
		while (potionAnima.GetCurrentAnimatorStateInfo(baseLayerOffset).shortNameHash != stockedPotionHash)
		{
			yield return null;
		}
		UnityEngine.Object.Destroy(potion.graphic.gameObject);
	}

	public void Touch()
	{
		if (potionAnima != null)
		{
			potionAnima.SetTrigger("touch");
		}
	}

	/// <summary>
	/// Sets the bool "active_N" on the prismatic press; this does nothing when the prefab has no
	/// element 300.
	/// </summary>
	public void SetGlowOnRecipeLabelEnabled(int labelIndex, bool enabled)
	{
		if (prismaticPressAnimator != null)
		{
			prismaticPressAnimator.SetBool("active_" + labelIndex, enabled);
		}
	}

	/// <summary>
	/// Triggers completion without setting isComplete.
	/// </summary>
	public void DEV_CompletePotion()
	{
		potionAnima.SetTrigger("complete");
		StartCoroutine(stockCompletedPotion());
	}

	public void DEV_DeletePotion(bool turnOffBunsen = false)
	{
		if (turnOffBunsen)
		{
			bunsenAnima.SetBool(bunsenBooleanHash, value: false);
		}
		// Clearing graphic makes IsFree true again.
		UnityEngine.Object.Destroy(potion.graphic.gameObject);
		potion.graphic = null;
	}
}
