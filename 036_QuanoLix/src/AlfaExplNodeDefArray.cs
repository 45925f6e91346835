using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of the node definitions of an explorer.
	/// </summary>
	public class AlfaExplNodeDefArray : List<AlfaExplNodeDef>
	{
		public AlfaExplNodeDefArray() : base(4)
		{
		}

		public AlfaExplNodeDefArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// The node definition of the given class, ignoring case; null when there is none.
		/// </summary>
		public AlfaExplNodeDef FindByClass(string aClassName)
		{
			return Find(d => d != null && string.Equals(d.ClassName, aClassName, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The node definition of the given class (ignoring case) and node type; null when there is none.
		/// </summary>
		public AlfaExplNodeDef FindByClassAndType(string aClassName, string aType)
		{
			return Find(d => d != null && string.Equals(d.ClassName, aClassName, StringComparison.InvariantCultureIgnoreCase) && d.Type == (aType ?? ""));
		}
	}
}
