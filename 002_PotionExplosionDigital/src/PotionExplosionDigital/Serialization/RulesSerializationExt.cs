using PotionExplosionDigital.Rules;

namespace PotionExplosionDigital.Serialization
{
	public static class RulesSerializationExt
	{
		/// <summary>
		/// Reads back the record written by PEDRulezConfiguration.Serialize(). The recipe list is
		/// not saved: callers set matchPotionList again.
		/// </summary>
		public static PEDRulezConfiguration DeserializePERulesConfiguration(string serialized)
		{
			string[] f = serialized.TrimStart('$').TrimEnd('$', ',').Split(',');
			return new PEDRulezConfiguration
			{
				randomSeed = int.Parse(f[1]),
				startingPlayer = int.Parse(f[2]),
				playerNum = int.Parse(f[3]),
				availablePotions = int.Parse(f[4]),
				assignTokenOnTheFly = f.Length > 5 && f[5] == "1"
			};
		}
	}
}
