using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A list of class properties that can be searched by name.
	/// </summary>
	public class AlfaPropertyArray : List<AlfaProperty>
	{
		public AlfaPropertyArray()
		{
		}

		public AlfaPropertyArray(int aSize) : base(aSize)
		{
		}

		/// <summary>A list holding the given properties, in their order.</summary>
		public AlfaPropertyArray(IEnumerable<AlfaProperty> aProps) : base(aProps)
		{
		}

		/// <summary>The first property of that name (case-insensitive); null when there is none.</summary>
		public AlfaProperty Find(string aName)
		{
			return Find(p => string.Equals(p.Name, aName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>True when the list holds a property of that name (case-insensitive).</summary>
		public bool Contains(string aName)
		{
			return Find(aName) != null;
		}
	}
}
