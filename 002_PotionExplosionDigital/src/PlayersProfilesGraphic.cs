using UnityEngine;

/// <summary>
/// The row of player profile cards.
/// </summary>
public class PlayersProfilesGraphic : MonoBehaviour {
	public PlayerProfileSlotGraphic[] slots;

	public PlayerProfileSlotGraphic this[int index] {
		get { return slots[index]; }
	}

	public int PlayerNum {
		get { return slots.Length; }
	}
}
