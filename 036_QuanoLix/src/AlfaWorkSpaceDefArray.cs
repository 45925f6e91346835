using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The workspaces of the view manager, ordered by name when sorted (AlfaWorkSpaceDef compares
	/// by name).
	/// </summary>
	public class AlfaWorkSpaceDefArray : List<AlfaWorkSpaceDef>
	{
		public AlfaWorkSpaceDefArray()
		{
		}

		public AlfaWorkSpaceDefArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// The first workspace whose name matches, ignoring case; null when there is none.
		/// </summary>
		public AlfaWorkSpaceDef FindByName(string aName)
		{
			return Find(ws => ws != null && string.Equals(ws.Name, aName, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The first workspace whose Reference equals the given one; null when there is none.
		/// </summary>
		public AlfaWorkSpaceDef FindByReference(AlfaReference aRef)
		{
			return Find(ws => ws != null && ws.Reference.Equals(aRef));
		}
	}
}
