using System.Collections.Generic;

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

		/// <summary>One fresh enumerator per track.</summary>
		public List<IEnumerator<int>> Tracks
		{
			get
			{
				var result = new List<IEnumerator<int>>(tracks.Length);
				foreach (var t in tracks)
					result.Add(new List<int>(t).GetEnumerator());
				return result;
			}
		}
	}
}
