using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Helpers
{
	public static class ListExtensions
	{
		/// <summary>
		/// Returns a new list and leaves both inputs unchanged: the items of One, then those of Two
		/// that One does not hold (each item once), as the dictionary Merge keeps each key once.
		/// </summary>
		public static List<T> Merge<T>(this List<T> One, List<T> Two)
		{
			return One.Concat(Two).Distinct().ToList();
		}
	}
}
