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
		/// <summary>The definitions of this array that anOther does not hold, in this array's order.</summary>
		public AlfaWorkSpaceDefArray Difference(AlfaWorkSpaceDefArray anOther)
		{
			AlfaWorkSpaceDefArray res = new AlfaWorkSpaceDefArray();
			foreach (AlfaWorkSpaceDef def in this)
			{
				if (anOther == null || !anOther.Contains(def))
					res.Add(def);
			}
			return res;
		}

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
