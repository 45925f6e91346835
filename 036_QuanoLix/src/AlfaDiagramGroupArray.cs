using System;
using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// A typed ArrayList of diagram groups (the groups of a diagram manager). Sort() uses the
	/// groups' own ordering (by name), and FindByName matches names exactly, like
	/// AlfaDiagramGroup.Equals.
	/// </summary>
	public class AlfaDiagramGroupArray : ArrayList
	{
		public AlfaDiagramGroupArray()
		{
		}
		public AlfaDiagramGroupArray(int capacity) : base(capacity)
		{
		}
		/// <summary>
		/// A shallow copy: the new list holds the same group instances.
		/// </summary>
		public AlfaDiagramGroupArray(ICollection aCollection) : base(aCollection)
		{
		}
		public AlfaDiagramGroup this[int index]
		{
			get { return (AlfaDiagramGroup)base[index]; }
			set { base[index] = value; }
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The first group named aName (ordinal, case-sensitive), or null.
		/// </summary>
		public AlfaDiagramGroup FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaDiagramGroup group = this[i];
				if (group != null && string.Equals(group.Name, aName, StringComparison.Ordinal))
				{
					return group;
				}
			}
			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Every group is disposed before the list is cleared.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaDiagramGroup group = this[i];
				if (group != null)
				{
					group.Dispose();
				}
			}
			Clear();
		}
		//--------------------------------------------------------------------
	}
}
