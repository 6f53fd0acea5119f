/*
 * Fills a three-position flask graphic from per-ingredient counts and reports taps through
 * SelectionRequest with this list slot's Index. LoadConfiguration expands the counts into slot
 * snapshots and passes them to a coroutine that loads them after a short delay.
 */
using System;
using System.Collections;
using UnityEngine;

public class BlindLoveResolutionFlaskSlotGraphic : ListSlot {

	public StaticFlaskGraphic graphic;

	private readonly int flaskCapacity = 3;


	public event System.Action<int> SelectionRequest;


	/*====================== CONFIGURATION METHODS ======================*/

	public void LoadConfiguration (int[] config) {
		FlaskSlotSnapshot[] flaskSnap = new FlaskSlotSnapshot[flaskCapacity];
		int j = 0;
		// Expands the counts in ingredient order and consumes the caller's array as it goes. For
		// example, {0,2,1} gives slots 0 and 1 type 1 and slot 2 type 2; units beyond three are
		// ignored.
		for (int i = 0; i < config.Length && j < flaskCapacity; i++) {
			while (config[i] > 0 && j < flaskCapacity) {
				flaskSnap[j] = new FlaskSlotSnapshot {
					slotIndex = j,
					ingredientType = i
				};
				j++;
				config[i]--;
			}
		}
		// Positions left unfilled get ingredient type 15.
		while (j < flaskCapacity) {
			flaskSnap[j] = new FlaskSlotSnapshot {
				slotIndex = j,
				ingredientType = 15
			};
			j++;
		}

		StartCoroutine(LoadConfigurationSequence(flaskSnap));
	}

	public IEnumerator LoadConfigurationSequence (FlaskSlotSnapshot[] snaps) {
		// The load is held back 0.1 seconds before the snapshots go to the graphic.
		yield return new WaitForSeconds(0.1f);

		graphic.LoadSnapshots(snaps, false);
	}

	public IEnumerator updateConfiguration (FlaskSlotSnapshot updateSnap) {
		yield return null;
	}

	public void OnSelection () {
		if (SelectionRequest != null) {
			SelectionRequest(Index);
		}
	}
}
