using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of the explorer definitions of the view manager.
	/// </summary>
	public class AlfaExplorerDefArray : List<AlfaExplorerDef>
	{
		public AlfaExplorerDefArray() : base(4)
		{
		}

		public AlfaExplorerDefArray(int aSize) : base(aSize)
		{
		}

		/// <summary>Sorts the explorers by name, ignoring case.</summary>
		public void SortByName()
		{
			Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The first element whose name matches, ignoring case; null when there is none.
		/// </summary>
		public AlfaExplorerDef FindByName(string aName)
		{
			return Find(d => d != null && string.Equals(d.Name, aName, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The first element whose Reference equals the given one; null when there is none.
		/// </summary>
		public AlfaExplorerDef FindByReference(AlfaReference aRef)
		{
			return Find(d => d != null && d.Reference.Equals(aRef));
		}
	}
}
