using System.Collections.Generic;
using System.Linq;

namespace PotionExplosionDigital.Rules
{
	/// <summary>A fixed dispenser for a prepared match (tutorial): tracks from the bottom (row 0) up.</summary>
	public class PEDStartingGrid
	{
		public List<int>[] tracks;

		public PEDStartingGrid(int trackCount, int trackLength)
		{
			tracks = new List<int>[trackCount];
			for (int t = 0; t < trackCount; t++)
				tracks[t] = new List<int>(trackLength);
		}

		/// <summary>One fresh enumerator per track, over its 9 visible places (as PEDispenserSnapshot.Tracks).</summary>
		public List<IEnumerator<int>> Tracks
		{
			get
			{
				var result = new List<IEnumerator<int>>(tracks.Length);
				foreach (var t in tracks)
					result.Add(t.Take(9).ToList().GetEnumerator());
				return result;
			}
		}
	}
}
