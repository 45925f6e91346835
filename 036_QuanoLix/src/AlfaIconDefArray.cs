using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of the icons of an icon group.
	/// </summary>
	public class AlfaIconDefArray : List<AlfaIconDef>
	{
		public AlfaIconDefArray() : base(4)
		{
		}

		public AlfaIconDefArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// The first icon whose name matches, ignoring case; null when there is none.
		/// </summary>
		public AlfaIconDef FindByName(string aName)
		{
			return Find(d => d != null && string.Equals(d.Name, aName, StringComparison.InvariantCultureIgnoreCase));
		}
	}
}
