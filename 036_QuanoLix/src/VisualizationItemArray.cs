using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of the visualization items of the view manager.
	/// </summary>
	public partial class VisualizationItemArray : List<VisualizationItem>
	{
		public VisualizationItemArray() : base(4)
		{
		}

		public VisualizationItemArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// The first element whose name matches, ignoring case; null when there is none.
		/// </summary>
		public VisualizationItem FindByName(string aName)
		{
			return Find(d => d != null && string.Equals(d.Name, aName, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The first element whose Reference equals the given one; null when there is none.
		/// </summary>
		public VisualizationItem FindByReference(AlfaReference aRef)
		{
			return Find(d => d != null && d.Reference.Equals(aRef));
		}

		/// <summary>
		/// The item of the given name (same match as FindByName); null when there is none.
		/// </summary>
		public VisualizationItem this[string aName]
		{
			get { return FindByName(aName); }
		}
	}
}
