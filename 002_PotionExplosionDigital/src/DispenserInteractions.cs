using System;
using UnityEngine;

/// <summary>
/// Turns a tap on a dispenser marble into InteractionOccurred(Tap, slot), where slot is the
/// marble's place at the time of the tap (rows are renumbered while marbles fall).
/// </summary>
public class DispenserInteractions : MonoBehaviour, IPEXInteractable {
	public enum InteractionType {
		None, Tap
	}

	public Action<InteractionType, SlotIndex> InteractionOccurred;

	private bool interactionEnabled;
	private SlotIndex[] filter;

	/// <summary>
	/// The filter stays until it is set again (the tutorial clears it when its chapter closes).
	/// </summary>
	public bool IsInteractable {
		get { return interactionEnabled; }
		set { interactionEnabled = value; }
	}

	/// <summary>
	/// Only the listed marbles accept taps; a row of -1 stands for the whole track.
	/// </summary>
	public SlotIndex[] InteractionFilter {
		set { filter = value; }
	}

	public void RegisterMarble(DispenserSlot slot) {
		if (slot.button != null)
			slot.button.onClick.AddListener(() => tapped(slot));
	}

	private void tapped(DispenserSlot slot) {
		if (!interactionEnabled || !slot.IsInteractable || !passesFilter(slot.index))
			return;
		if (InteractionOccurred != null)
			InteractionOccurred(InteractionType.Tap, slot.index);
	}

	private bool passesFilter(SlotIndex index) {
		if (filter == null)
			return true;
		foreach (SlotIndex f in filter) {
			if (f.track == index.track && (f.row == -1 || f.row == index.row))
				return true;
		}
		return false;
	}
}
