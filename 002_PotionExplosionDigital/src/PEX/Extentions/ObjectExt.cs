using UnityEngine;

namespace PEX.Extentions
{
	public static class ObjectExt
	{
		/// <summary>Debug print of any value (its ToString) to the log.</summary>
		public static void LogMessage(this object o)
		{
			Debug.Log(o);
		}
	}
}
