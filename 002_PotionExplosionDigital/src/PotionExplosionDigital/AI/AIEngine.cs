using System.Collections;
using PotionExplosionDigital.Rules;

namespace PotionExplosionDigital.AI
{
	public class AIEngine : PEAIBackbone
	{
		public bool verboseBase;
		public bool verboseSimulation;
		public bool verboseFlow;
		public bool timeSimulations;
		public AIPersonalityInstance personality;

		private int randomSeed;

		public AIEngine(PEDigitalRulesSimulator simulator) : base(simulator)
		{
		}

		public int RandomSeed
		{
			set { randomSeed = value; }
		}

		public override ActionList GetBestPlay(PEMatchStateSnapshot snapshot)
		{
			return null;
		}

		public override IEnumerator GetBestPlay(ActionList list, PEMatchStateSnapshot state)
		{
			yield return null;
		}
	}
}
