/*
 * Joins integers with a separator, e.g. "-" and {3,4} give "3-4".
 */
namespace PEX.Extentions
{
	public static class StringExt
	{
		public static string ConcatenateAsSeparator(string separator, int[] values)
		{
			return string.Join(separator, values);
		}
	}
}
