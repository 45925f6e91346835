using System;

namespace QuanoLix.Dev
{
	/// <summary>
	/// String helpers of the developer tools (the UI theme editor compares property names with
	/// them).
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Ordinal comparison that ignores case; two nulls are equal, a null and a string are not.
		/// </summary>
		public static bool EqualsIgnoreCase(this string aStr, string anOther)
		{
			return string.Equals(aStr, anOther, StringComparison.OrdinalIgnoreCase);
		}
	}
}
