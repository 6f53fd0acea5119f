namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// The match's random numbers: a 32-bit xorshift seeded from the configuration, so every
	/// client and every reload draws the same numbers.
	/// </summary>
	internal class PEDRandom
	{
		private uint state;

		public PEDRandom(int seed)
		{
			state = (uint)seed ^ 0x9E3779B9u;
			if (state == 0) state = 0x6D2B79F5u;
		}

		public int Next(int bound)
		{
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return (int)(state % (uint)bound);
		}

		public void Shuffle<T>(System.Collections.Generic.List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = Next(i + 1);
				T tmp = list[i]; list[i] = list[j]; list[j] = tmp;
			}
		}
	}
}
