/*
 * Slot component that exposes an Index and a Refreshed flag for ISlotLogic.
 */
using UnityEngine;

public class ListSlot : MonoBehaviour, ISlotLogic {

    public int Index { get; set; }

    public bool Refreshed { get; set; }
	
}
