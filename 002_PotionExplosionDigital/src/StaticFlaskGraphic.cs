using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A display-only flask (Blind Love heist slot, opponent notifications, player details): one
/// liquid per slot, coloured by the stocked ingredient, with 15 meaning empty.
/// </summary>
public class StaticFlaskGraphic : MonoBehaviour {
	private const int EMPTY = 15;
	private const int FILL_LAYER_INDEX = 2;

	public Animator[] liquidAnimas;
	public Image[] liquids;
	public PEXColorMap colorMap;

	public void LoadSnapshots(FlaskSlotSnapshot[] snaps, bool animate) {
		foreach (FlaskSlotSnapshot s in snaps) {
			bool full = s.ingredientType != EMPTY;
			if (full && colorMap != null)
				liquids[s.slotIndex].color = colorMap.liquids[s.ingredientType].colors[0];
			liquids[s.slotIndex].gameObject.SetActive(full);
			if (animate && full)
				StartCoroutine(fill(liquidAnimas[s.slotIndex]));
			else
				liquidAnimas[s.slotIndex].Play("fill", FILL_LAYER_INDEX, full ? 1 : 0);
		}
	}

	private IEnumerator fill(Animator liquid) {
		float time = 0.5f;
		for (float delta = 0; delta < time; delta += Time.deltaTime) {
			liquid.Play("fill", FILL_LAYER_INDEX, delta / time);
			yield return null;
		}
		liquid.Play("fill", FILL_LAYER_INDEX, 1);
	}
}
