using System;
using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// A typed ArrayList of diagram object actions (the create actions an object provider offers,
	/// the standard position actions of a diagram).
	/// </summary>
	public class AlfaDiagramObjectActionArray : ArrayList
	{
		public AlfaDiagramObjectActionArray()
		{
		}
		public AlfaDiagramObjectActionArray(int capacity) : base(capacity)
		{
		}
		public AlfaDiagramObjectActionArray(ICollection aCollection) : base(aCollection)
		{
		}
		public AlfaDiagramObjectAction this[int index]
		{
			get { return (AlfaDiagramObjectAction)base[index]; }
			set { base[index] = value; }
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The first action whose Name equals aName (ordinal, case-sensitive), or null.
		/// </summary>
		public AlfaDiagramObjectAction FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaDiagramObjectAction action = this[i];
				if (action != null && string.Equals(action.Name, aName, StringComparison.Ordinal))
				{
					return action;
				}
			}
			return null;
		}
		//--------------------------------------------------------------------
	}
}
