using System.Globalization;

namespace PotionExplosionDigital.Rules
{
	/// <summary>
	/// A potion of the match. Recipe strings ("TcccnnnS", hex) give the type (T), the ingredient colours of
	/// the recipe's three steps (c: 0-3 yellow, blue, black, red; F for no step), the count of each step (n)
	/// and the points (S). The instance id holds type, points, recipe index and
	/// copy: type &lt;&lt; 24 | points &lt;&lt; 16 | recipe &lt;&lt; 4 | copy + 1, never 0.
	/// </summary>
	public class PotionInstance
	{
		public const int WISDOM = 1;
		public const int LOVE = 2;
		public const int MAGNET = 3;
		public const int PRISMATIC = 4;
		public const int ABYSS = 5;
		public const int SANDS = 6;
		public const int STICKINESS = 7;
		public const int LAVAMANCING = 8;

		public uint InstanceID;
		public int[] Recipe;
		public int type;

		public static int GetType(uint instanceId)
		{
			return (int)(instanceId >> 24);
		}

		public static int GetScore(uint instanceId)
		{
			return (int)((instanceId >> 16) & 0xFF);
		}

		internal static int RecipeIndex(uint instanceId)
		{
			return (int)((instanceId >> 4) & 0xFFF);
		}

		/// <summary>The potion of recipe string index recipeIndex, copy number copy (0-14).</summary>
		internal static PotionInstance FromRecipe(string[] db, int recipeIndex, int copy)
		{
			string s = db[recipeIndex];
			int type = Hex(s, 0);
			int[] recipe = new int[4];
			for (int step = 0; step < 3; step++)
				if (Hex(s, 1 + step) != 0xF)
					recipe[Hex(s, 1 + step)] += Hex(s, 4 + step);
			uint id = (uint)(type << 24 | Hex(s, 7) << 16 | recipeIndex << 4 | (copy + 1));
			return new PotionInstance { InstanceID = id, Recipe = recipe, type = type };
		}

		internal static PotionInstance FromId(string[] db, uint instanceId)
		{
			return FromRecipe(db, RecipeIndex(instanceId), (int)(instanceId & 0xF) - 1);
		}

		/// <summary>The effect code of the potions of a type (types and effects are numbered apart).</summary>
		internal static int EffectOfType(int potionType)
		{
			switch (potionType)
			{
				case WISDOM: return 1;
				case SANDS: return 2;
				case ABYSS: return 3;
				case LOVE: return 4;
				case PRISMATIC: return 5;
				case LAVAMANCING: return 6;
				case STICKINESS: return 7;
				case MAGNET: return 8;
			}
			return 0;
		}

		private static int Hex(string s, int i)
		{
			return int.Parse(s.Substring(i, 1), NumberStyles.HexNumber);
		}
	}
}
