/*
 * Copies track enumerators into int lists and, for each pick, inserts the picked entries back into
 * such a list to count which entries land beyond index 8 (outsiders) and which further entries
 * move (sliders). The list is changed in place, so picks in a sequence build on each other, by
 * default last pick first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GraphicPickUtils {

	public static void SaveSnapshot(IEnumerator<int> track, List<int> saved) {
		saved.Clear ();
		while (track.MoveNext ()) {
			saved.Add (track.Current);
		}
	}

    /// <summary>
    /// Requires a clean snapshot (not reverse save, go from track to slot, every marble has a color)
    /// </summary>
    /// <param name="pick"></param>
    /// <param name="trackSnapshot"></param>
	public static void CalculateSinglePickSlidersAndOutsiders(GraphicPick pick, List<int> trackSnapshot) {
		// Taken before the insertion: how far the track already ran past nine entries, e.g. 10
		// entries give 1.
		var requestedTrackLenght = Mathf.Max (0, trackSnapshot.Count - 9);
		for (int m = 0; m < pick.length; m++) {
			trackSnapshot.Insert (pick.marbleIndex, pick.storageIndex);
		}
        
		if (pick.LastMarbleIndex >= 9) {
			pick.outsiders = (pick.LastMarbleIndex - 9 + 1);
		}

		if (trackSnapshot.Count >= 9) {
			// Example: 10 entries (requested 1), a pick of length 3 raises the count to 13; with
			// LastMarbleIndex 9, outsiders is 1, so 13 - 9 - 1 - 1 = 2 sliders, copied from
			// indices 10 and 11.
			var slidersLength = trackSnapshot.Count - 9 - requestedTrackLenght - pick.outsiders;
			pick.sliders = new int[slidersLength];
			for (int i = 0; i < slidersLength; i++) {
				pick.sliders [i] = trackSnapshot [9 + pick.outsiders + i];
			}
		} else {
			pick.sliders = new int[0];
		}
    }

    public static void CalculateSlidersAndOutsiders(PickSequenceGraphic fullTriggerSequence, List<int> trackSnapshot, bool reverseInsert = true) {
        if (reverseInsert)
        {
            for (int i = fullTriggerSequence.sequence.Length - 1; i >= 0; i--)
            {
                GraphicPickUtils.CalculateSinglePickSlidersAndOutsiders(fullTriggerSequence.sequence[i], trackSnapshot);
            }
        }
        else
        {
            for (int i = 0; i < fullTriggerSequence.sequence.Length; i++)
            {
                GraphicPickUtils.CalculateSinglePickSlidersAndOutsiders(fullTriggerSequence.sequence[i], trackSnapshot);
            }
        }
	}
}
