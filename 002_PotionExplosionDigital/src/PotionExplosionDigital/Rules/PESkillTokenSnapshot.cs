namespace PotionExplosionDigital.Rules
{
	/// <summary>A skill token a player earned.</summary>
	public class PESkillTokenSnapshot
	{
		/// <summary>A STDEarnCondition value.</summary>
		public int earnCondition;
		/// <summary>The potion type of a three-of-a-type token.</summary>
		public int earnConditionPotionType;
	}
}
