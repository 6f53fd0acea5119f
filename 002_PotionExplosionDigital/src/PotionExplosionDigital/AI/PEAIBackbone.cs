using System.Collections;
using PotionExplosionDigital.Rules;

namespace PotionExplosionDigital.AI
{
	/// <summary>
	/// Base of the computer players: they choose their moves by running candidates through the rules simulator.
	/// </summary>
	public abstract class PEAIBackbone
	{
		protected PEDigitalRulesSimulator simulator;

		protected PEAIBackbone(PEDigitalRulesSimulator simulator)
		{
			this.simulator = simulator;
		}

		/// <summary>
		/// The causes of the seat's next moves, in engine form; null while the move is still being worked out.
		/// </summary>
		public abstract ActionList GetBestPlay(PEMatchStateSnapshot snapshot);

		public abstract IEnumerator GetBestPlay(ActionList list, PEMatchStateSnapshot state);
	}
}
