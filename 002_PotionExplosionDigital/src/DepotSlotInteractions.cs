/*
 * A depot chest turns a button click into a summary request and, once InitDragPotionActivation has
 * run, lets its potion be dragged out. DepotInteractions sets owner and index in its Awake, and
 * canInteract joins the slot's own flag with the owner's depot switch and tutorial filter. A
 * refused tap goes to InteractionFailed only while the owner asks for it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One depot chest: a tap asks to open the potion summary, a drag carries the potion towards the
/// activation landing (drag source id 3).
/// </summary>
public class DepotSlotInteractions : MonoBehaviour {
	private const int DEPOT_SOURCE = 3;

	public Button button;

	internal DepotInteractions owner;
	internal int index;
	private bool slotEnabled;

	public Func<DepotSlotInteractions, int, bool> OpenSummaryValidateRequest;
	public Action<DepotSlotInteractions, int> InteractionOccurred;
	/// <summary>
	/// A refused tap, reported only while the depot's NotifyInteractionFailure holds.
	/// </summary>
	public Action<DepotSlotInteractions, int> InteractionFailed;

	public Func<DepotSlotInteractions, int, bool> DragValidateRequest;
	public Func<DepotSlotInteractions, int, RectTransform> DragElementRequest;
	public Action<DepotSlotInteractions, int, IDragSource.DragState> DragStateChanged;
	/// <summary>
	/// The potion was dropped away from any landing.
	/// </summary>
	public Action<DepotSlotInteractions, int, DroppableElement> DragCancelled;

	public bool IsInteractable {
		set { slotEnabled = value; }
	}

	private bool canInteract {
		// With no owner the slot refuses everything, whatever its own flag says.
		get { return slotEnabled && owner != null && owner.Allows(index); }
	}

	void Start() {
		if (button != null)
			button.onClick.AddListener(tapped);
	}

	private void tapped() {
		// A missing OpenSummaryValidateRequest lets every allowed tap through.
		if (canInteract && (OpenSummaryValidateRequest == null || OpenSummaryValidateRequest(this, index))) {
			if (InteractionOccurred != null)
				InteractionOccurred(this, index);
		} else if (owner != null && owner.NotifyInteractionFailure && InteractionFailed != null)
			InteractionFailed(this, index);
	}

	/// <summary>
	/// Each call replaces the validate and element delegates but adds the begin, end and cancel
	/// handlers again.
	/// </summary>
	public void InitDragPotionActivation() {
		DefaultDragSource source = GetComponent<DefaultDragSource>();
		if (source == null)
			source = gameObject.AddComponent<DefaultDragSource>();
		source.sourceId = DEPOT_SOURCE;
		// Unlike a tap, a drag needs DragValidateRequest set: left null, every drag is refused.
		source.ValidateDragRequest = (IDragSource src) =>
			canInteract && DragValidateRequest != null && DragValidateRequest(this, index);
		source.GetDraggedElement = (IDragSource src) => DragElementRequest(this, index);
		source.OnDragBegin += (IDragSource src, Vector3 pos) => notifyDragState(IDragSource.DragState.Begin);
		// Any end other than Succeeded is reported as Cancelled.
		source.OnDragEnded += (IDragSource src, IDragSource.DragEndResult result, Vector3 pos) =>
			notifyDragState(result == IDragSource.DragEndResult.Succeeded ? IDragSource.DragState.Ended : IDragSource.DragState.Cancelled);
		source.OnDropCancelled += (IDragSource src, DroppableElement element) => {
			if (DragCancelled != null)
				DragCancelled(this, index, element);
		};
	}

	private void notifyDragState(IDragSource.DragState state) {
		if (DragStateChanged != null)
			DragStateChanged(this, index, state);
	}
}
