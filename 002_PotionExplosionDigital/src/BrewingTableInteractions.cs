using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Turns pointer events on the table's potion slots into Pressed, Released and Tap, and drops on
/// them into DropReceived, all reported through InteractionOccurred.
/// </summary>
public class BrewingTableInteractions : MonoBehaviour, IPEXInteractable {
	public enum InteractionType {
		None, Pressed, Released, Tap, DropReceived
	}
	private enum CursorState {
		Unknown, Inside, Outside
	}

	/// <summary>
	/// Pressed, Released and Tap pass -1 for source and element; DropReceived passes the dropped
	/// element's sourceId and elementId.
	/// </summary>
	public Action<InteractionType, int, int, int> InteractionOccurred; //iType, tableSlotIndex, receivedElementSourceIndex, receivedElementIndex

	public DropDestination[] slots;

	private bool interactionEnabled;
	private InteractionType currentInteraction;
	private CursorState currentCursorState;
	private int focusedSlot;

	public bool IsInteractable {
		get { return interactionEnabled; }
		set {
			interactionEnabled = value;
			foreach (DropDestination d in slots)
				d.isActive = interactionEnabled;
		}
	}

	private void Start() {
		for (int i = 0; i < slots.Length; ++i) {
			int grab = i;
			initTapInteractions(slots[i].gameObject, grab);
			slots[i].OnDropReceived += (DropDestination dest, DroppableElement element) => {
				if (InteractionOccurred != null)
					InteractionOccurred(InteractionType.DropReceived, grab, element.sourceId, element.elementId);
			};
		}
	}

	private void initTapInteractions(GameObject obj, int slotIndex) {
		var et = obj.GetComponent<EventTrigger>();
		addEntry(et, EventTriggerType.PointerEnter, () => InOut(CursorState.Inside, slotIndex));
		addEntry(et, EventTriggerType.PointerExit, () => InOut(CursorState.Outside, slotIndex));
		addEntry(et, EventTriggerType.PointerDown, () => Down(slotIndex));
		addEntry(et, EventTriggerType.PointerUp, () => Up(slotIndex));
	}

	private void addEntry(EventTrigger et, EventTriggerType type, Action action) {
		var entry = new EventTrigger.Entry { eventID = type };
		entry.callback.AddListener((data) => action());
		et.triggers.Add(entry);
	}

	void InOut(CursorState cursorState, int index) {
		if (interactionEnabled && currentInteraction == InteractionType.Pressed && index == focusedSlot)
			currentCursorState = cursorState;
	}

	void Down(int index) {
		if (!interactionEnabled)
			return;
		currentInteraction = InteractionType.Pressed;
		currentCursorState = CursorState.Inside;
		focusedSlot = index;
		if (InteractionOccurred != null)
			InteractionOccurred(currentInteraction, index, -1, -1);
	}

	void Up(int index) {
		// Only a release that follows a press counts; inside the pressed slot it is a Tap.
		if (!interactionEnabled || currentInteraction != InteractionType.Pressed)
			return;
		InteractionType it = currentCursorState == CursorState.Inside ? InteractionType.Tap : InteractionType.Released;
		currentInteraction = InteractionType.None;
		currentCursorState = CursorState.Unknown;
		if (InteractionOccurred != null)
			InteractionOccurred(it, focusedSlot, -1, -1);
	}

	/// <summary>
	/// Pushes the state to every slot even when the flag already holds that value.
	/// </summary>
	public void OverrideAllInteractable(bool interactable) {
		interactionEnabled = !interactable;
		IsInteractable = interactable;
	}
}
