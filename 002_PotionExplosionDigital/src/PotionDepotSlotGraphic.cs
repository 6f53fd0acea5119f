using UnityEngine;

/// <summary>
/// A chest of the gameplay depot: the basic slot view plus the points where a won token lands
/// ([0] three-of-a-kind, [1] five-kind, each with a child ElementIndex as the landing target).
/// </summary>
public class PotionDepotSlotGraphic : BasicDepotSlotGraphic {
	public RectTransform[] tokenPoints;
}
