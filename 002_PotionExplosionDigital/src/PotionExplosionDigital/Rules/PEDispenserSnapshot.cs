using System.Collections.Generic;
using System.Linq;

namespace PotionExplosionDigital.Rules
{
	/// <summary>The dispenser's tracks, each from the bottom (row 0) up.</summary>
	public class PEDispenserSnapshot
	{
		private readonly List<int>[] tracks;

		internal PEDispenserSnapshot(List<int>[] tracks)
		{
			this.tracks = tracks;
		}

		/// <summary>
		/// One fresh enumerator per track, over its 9 visible places: the screen draws these, and the marbles
		/// above them slide in as marbles below are taken.
		/// </summary>
		public List<IEnumerator<int>> Tracks
		{
			get
			{
				var result = new List<IEnumerator<int>>(tracks.Length);
				foreach (var t in tracks)
					result.Add(t.Take(9).GetEnumerator());
				return result;
			}
		}

		public int GetTrackSize(int track)
		{
			return track >= 0 && track < tracks.Length ? tracks[track].Count : 0;
		}

		/// <summary>The colour at that place, or -1 when there is no marble there.</summary>
		public int GetMarble(int track, int row)
		{
			return row >= 0 && row < GetTrackSize(track) ? tracks[track][row] : -1;
		}

		public int GetMarble(SlotIndex slot)
		{
			return GetMarble(slot.track, slot.row);
		}
	}
}
