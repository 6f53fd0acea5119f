/*
 * Copies a Cause by rebuilding it from its id and duplicated parameters.
 */
using UnityEngine;
using LSA.Logic.GenericInfrastructure;

namespace PEX.Extentions
{
	public static class CauseExt
	{
		public static Cause Duplicate(this Cause c)
		{
			return new Cause(c.id, c.parameters.Duplicate());
		}
	}
}
