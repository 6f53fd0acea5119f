using System;
using UnityEngine;

/// <summary>
/// Gates the depot chests: the whole depot, a tutorial filter of allowed slots, and whether a
/// refused tap is reported.
/// </summary>
public class DepotInteractions : MonoBehaviour, IPEXInteractable {
	public DepotSlotInteractions[] slots;

	private bool interactionEnabled;
	private int[] filter;

	public bool NotifyInteractionFailure { get; set; }

	/// <summary>
	/// Any assignment sets every chest to the same value; the filter stays until it is set again
	/// (the tutorial clears it when its chapter closes).
	/// </summary>
	public bool IsInteractable {
		get { return interactionEnabled; }
		set {
			interactionEnabled = value;
			foreach (DepotSlotInteractions s in slots)
				s.IsInteractable = value;
		}
	}

	public int[] InteractionFilter {
		set { filter = value; }
	}

	void Awake() {
		for (int i = 0; i < slots.Length; ++i) {
			slots[i].owner = this;
			slots[i].index = i;
		}
	}

	internal bool Allows(int slotIndex) {
		return interactionEnabled && (filter == null || Array.IndexOf(filter, slotIndex) != -1);
	}
}
