using System;
using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// ForEach of the untyped model lists (AlfaObjectArray, ArrayList), as List&lt;T&gt; has it:
	/// the designers walk classes, class settings, workflow templates and diagrams this way.
	/// </summary>
	public static class ObjectListForEach
	{
		/// <summary>Calls the action for each item of the list, in order.</summary>
		public static void ForEach<T>(this IList list, Action<T> action)
		{
			for (int i = 0; i < list.Count; i++)
				action((T)list[i]);
		}
	}
}
