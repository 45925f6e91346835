using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of the guided data view definitions of the view manager.
	/// </summary>
	public class GuidedDataViewDefArray : List<GuidedDataViewDef>
	{
		public GuidedDataViewDefArray() : base(4)
		{
		}

		public GuidedDataViewDefArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// The first element whose name matches, ignoring case; null when there is none.
		/// </summary>
		public GuidedDataViewDef FindByName(string aName)
		{
			return Find(d => d != null && string.Equals(d.Name, aName, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The first element whose Reference equals the given one; null when there is none.
		/// </summary>
		public GuidedDataViewDef FindByReference(AlfaReference aRef)
		{
			return Find(d => d != null && d.Reference.Equals(aRef));
		}
	}
}
