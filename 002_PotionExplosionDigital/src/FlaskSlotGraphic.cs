using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One flask slot: shows the stocked ingredient (15 = empty), is the drop target for stocking and,
/// through the DefaultDragSource on the same object, the drag source of its content.
/// </summary>
public class FlaskSlotGraphic : MonoBehaviour, IGlowableElementGraphic {
	private const int EMPTY = 15;
	private const int FLASK_SOURCE = 1;
	private const int DEPOT_SOURCE = 3;

	public Animator anima;
	public Animator liquidAnima;
	public Image liquidImage;
	public PEXColorMap colorMap;
	public RectTransform draggableElementRef;
	public RectTransform draggableIngredientRef;
	public Vector3 splineDrawStart;

	private DefaultDragSource dragSrc;
	private int stockedType = EMPTY;

	public bool IsFree {
		get { return stockedType == EMPTY; }
	}

	public bool IsLocked { get; set; }

	public int StockedType {
		get { return stockedType; }
	}

	/// <summary>
	/// Per ingredient, whether it may be stocked now; null accepts every ingredient.
	/// </summary>
	public bool[] AcceptanceMap { get; set; }

	public bool IsPrismaticStateActive {
		set { anima.SetBool("prismatic", value); }
	}

	public bool Push {
		get { return anima.GetBool("push"); }
		set { anima.SetBool("push", value); }
	}

	public bool Glow {
		get { return anima.GetBool("pull"); }
		set { anima.SetBool("pull", value); }
	}

	void Awake() {
		dragSrc = GetComponent<DefaultDragSource>();
	}

	void Start() {
		DropDestination destination = GetComponent<DropDestination>();
		if (destination != null) {
			destination.DropValidationFunction += (DropDestination dest, DroppableElement element) =>
				element != null && ValidationFunction(element.sourceId, element.elementId);
		}
		if (dragSrc != null)
			initDragFeedbacks();
	}

	private void initDragFeedbacks() {
		dragSrc.GetDraggedElement += (IDragSource src) => DraggableIngredientInstance(true);
		dragSrc.OnDragBegin += (IDragSource src, Vector3 pos) => { Push = true; };

		// The landing target under the drag glows while the drag hovers it.
		IGlowableElementGraphic glowing = null;
		Action<IGlowableElementGraphic> setGlowing = (IGlowableElementGraphic g) => {
			if (glowing != null && glowing != g)
				glowing.Glow = false;
			glowing = g;
			if (glowing != null)
				glowing.Glow = true;
		};
		dragSrc.OnDragging += (IDragSource src, Vector3 pos) => {
			DropDestination dest = DragContext.Instance.CheckCurrentLandingTarget();
			setGlowing(dest != null ? dest.GetComponent<IGlowableElementGraphic>() : null);
		};
		dragSrc.OnDragEnded += (IDragSource src, IDragSource.DragEndResult result, Vector3 pos) => {
			Push = false;
			setGlowing(null);
		};
		dragSrc.OnDropCancelled += (IDragSource src, DroppableElement element) => {
			Push = false;
			setGlowing(null);
		};
	}

	/// <summary>
	/// Refuses drops from the flask itself and from the depot; source -1 asks about the ingredient
	/// alone.
	/// </summary>
	public bool ValidationFunction(int source, int ingredient) {
		if (source == FLASK_SOURCE || source == DEPOT_SOURCE || ingredient < 0 || !IsFree || IsLocked)
			return false;
		return AcceptanceMap == null || (ingredient < AcceptanceMap.Length && AcceptanceMap[ingredient]);
	}

	/// <summary>
	/// The drag source reports the stocked ingredient as its event id, so a drag out of the slot
	/// carries it.
	/// </summary>
	public void StockIngredient(int type) {
		stockedType = type;
		if (dragSrc != null)
			dragSrc.eventId = type;
		if (liquidImage != null && colorMap != null && type != EMPTY)
			liquidImage.color = colorMap.liquids[type].colors[0];
	}

	public void PourContent() {
		StockIngredient(EMPTY);
	}

	/// <summary>
	/// A copy of the content to move around: a DraggableIngredient carrying the stocked
	/// ingredient, with an ElementIndex holding this slot's place in the flask. asDragged plays
	/// the copy's drag animation.
	/// </summary>
	public RectTransform DraggableIngredientInstance(bool asDragged) {
		RectTransform instance = Instantiate(draggableElementRef) as RectTransform;
		DraggableIngredient element = instance.GetComponent<DraggableIngredient>();
		element.elementId = stockedType;
		element.sourceId = FLASK_SOURCE;

		element.ingredientInstance = Instantiate(draggableIngredientRef) as RectTransform;
		element.ingredientInstance.SetParent(instance);
		element.ingredientInstance.localPosition = Vector3.zero;
		element.ingredientInstance.localScale = Vector3.one;
		if (asDragged)
			element.ingredientInstance.GetComponent<Animator>().SetTrigger("drag");

		FlaskGraphic flask = GetComponentInParent<FlaskGraphic>();
		ElementIndex slotIndex = instance.gameObject.AddComponent<ElementIndex>();
		slotIndex.index = flask != null ? Array.IndexOf(flask.slots, this) : -1;
		return instance;
	}
}
