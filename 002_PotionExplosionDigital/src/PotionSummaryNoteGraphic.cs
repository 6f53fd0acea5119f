using UnityEngine;

/// <summary>
/// The potion card of the activation summary: the depot slot it shows and the root its potion
/// graphic hangs from. A UI button hands it to PotionActivationSummaryInteractions.OnActivatePotion.
/// </summary>
public class PotionSummaryNoteGraphic : MonoBehaviour {
	public RectTransform potionInstanceRoot;

	public int Index { get; set; }

	/// <summary>
	/// The potion graphic hanging from potionInstanceRoot, null once it has been taken away.
	/// </summary>
	public RectTransform Content { get; set; }

	public void ContentRemoved() {
		Content = null;
	}
}
