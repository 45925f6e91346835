using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// A typed ArrayList of diagrams (a group's toolbox items, a presentation's diagrams). Sort()
	/// uses AlfaDiagram's own ordering.
	/// </summary>
	public class AlfaDiagramArray : ArrayList
	{
		public AlfaDiagramArray ()
		{
		}
		public AlfaDiagramArray (int capacity) : base (capacity)
		{
		}
		public AlfaDiagramArray (ICollection aCollection) : base (aCollection)
		{
		}
		public AlfaDiagram this [int index]
		{
			get { return (AlfaDiagram)base [index]; }
			set { base [index] = value; }
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The first diagram whose item name equals aName (case-insensitive), or null.
		/// </summary>
		public AlfaDiagram FindByItemName (string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaDiagram diagram = this [i];
				if (diagram != null && string.Equals (diagram.ItemName, aName, System.StringComparison.OrdinalIgnoreCase))
				{
					return diagram;
				}
			}
			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The first diagram whose qualified name (GetQualifiedName) equals aName, or null.
		/// </summary>
		public AlfaDiagram FindByQualifiedName (string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaDiagram diagram = this [i];
				if (diagram != null && diagram.GetQualifiedName () == aName)
				{
					return diagram;
				}
			}
			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The first diagram whose caption equals aCaption (case-insensitive), or null.
		/// </summary>
		public AlfaDiagram FindByCaption (string aCaption)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaDiagram diagram = this [i];
				if (diagram != null && string.Equals (diagram.Caption, aCaption, System.StringComparison.OrdinalIgnoreCase))
				{
					return diagram;
				}
			}
			return null;
		}
		//--------------------------------------------------------------------
		public void Dispose ()
		{
			// Every diagram is disposed before the list is cleared.
			for (int i = 0; i < Count; i++)
			{
				if (this [i] != null)
				{
					this [i].Dispose ();
				}
			}
			Clear ();
		}
		//--------------------------------------------------------------------
	}
}
