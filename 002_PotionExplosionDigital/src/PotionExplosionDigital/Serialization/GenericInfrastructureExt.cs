/*
 * Parses one comma-separated event record back into a Cause, a Consequence or a plain GameEvent,
 * choosing the class by the record's leading type number.
 */
using System;
using LSA.Logic.GenericInfrastructure;
using LSA.Logic.GenericInfrastructure.MatchManager;

namespace PotionExplosionDigital.Serialization
{
	public static class GenericInfrastructureExt
	{
		/// <summary>
		/// Reads back one record written by GameEvent.Serialize().
		/// </summary>
		public static GameEvent DeserializePEGameEvent(string serialized)
		{
			// Leading and trailing '$' and trailing commas are stripped, so "$1,21,0,3,$" yields
			// type 1, id 21, parameters [0, 3].
			string[] fields = serialized.TrimStart('$').TrimEnd('$', ',').Split(',');
			GameEventType type = (GameEventType)int.Parse(fields[0]);
			int id = int.Parse(fields[1]);
			int[] parameters = new int[fields.Length - 2];
			for (int i = 0; i < parameters.Length; i++)
				parameters[i] = int.Parse(fields[i + 2]);

			if (type == GameEventType.CAUSE)
				return new Cause(id, parameters);
			if (type == GameEventType.CONSEQUENCE)
				return new Consequence(id, parameters);
			return new GameEvent(type, id, parameters);
		}
	}
}
