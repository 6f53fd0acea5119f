using System.Collections.Generic;

namespace PotionExplosionDigital.Rules
{
	/// <summary>The potions not yet on a table: what can be chosen now and the starting pool.</summary>
	public class PEPotionStackSnapshot
	{
		private readonly PEDState state;

		internal PEPotionStackSnapshot(PEDState state)
		{
			this.state = state;
		}

		/// <summary>The potions a player may choose now: the top potion of each type.</summary>
		public IEnumerator<PotionInstance> AvailablePotionDraw
		{
			get
			{
				var list = new List<PotionInstance>();
				foreach (uint id in state.AvailableDraw())
					list.Add(PotionInstance.FromId(state.db, id));
				return list.GetEnumerator();
			}
		}

		/// <summary>Potions put aside for the starting tables (empty once the match started).</summary>
		public IEnumerator<uint> StarterPotionPool { get { return state.starterPool.GetEnumerator(); } }

		public int StarterPotionPoolSize { get { return state.starterPool.Count; } }
	}
}
