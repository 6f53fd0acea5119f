using System.Collections.Generic;
using System.Text;

namespace PotionExplosionDigital.Rules
{
	/// <summary>A potion on a brewing table and how far it is filled.</summary>
	public class PEIncompletePotionSnapshot
	{
		private readonly int[] filled;
		private readonly int[] wild;

		internal PEIncompletePotionSnapshot(PEDState.TablePotion potion)
		{
			InstanceID = potion.id;
			Recipe = (int[])potion.recipe.Clone();
			filled = (int[])potion.filled.Clone();
			wild = (int[])potion.wild.Clone();
		}

		public uint InstanceID { get; private set; }

		/// <summary>Ingredients needed, by colour.</summary>
		public int[] Recipe { get; private set; }

		/// <summary>How many places of that colour are still empty.</summary>
		public int GetQuantityToBeFilledForIngredient(int colour)
		{
			return Recipe[colour] - filled[colour] - wild[colour];
		}

		/// <summary>Places of that colour filled by a Prismatic Joy wildcard.</summary>
		internal int WildcardsFor(int colour)
		{
			return wild[colour];
		}

		/// <summary>The colours the recipe uses.</summary>
		public IEnumerable<int> IngredientKinds
		{
			get
			{
				for (int c = 0; c < Recipe.Length; c++)
					if (Recipe[c] > 0) yield return c;
			}
		}

		public string LongDescription()
		{
			var sb = new StringBuilder();
			sb.AppendFormat("{0} #{1} ({2} pts):", (PEPotionType.Description)PotionInstance.GetType(InstanceID), InstanceID, PotionInstance.GetScore(InstanceID));
			foreach (int c in IngredientKinds)
				sb.AppendFormat(" {0} {1}/{2}", (PEIngredientType.Description)c, Recipe[c] - GetQuantityToBeFilledForIngredient(c), Recipe[c]);
			return sb.ToString();
		}
	}
}
