using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// A typed ArrayList of object shapes (the child shapes of a container shape, in drawing
	/// order). The indexer casts.
	/// </summary>
	public class AlfaDiagramObjectShapeArray : ArrayList
	{
		public AlfaDiagramObjectShapeArray ()
		{
		}
		public new AlfaDiagramObjectShape this [int index]
		{
			get { return (AlfaDiagramObjectShape)base [index]; }
			set { base [index] = value; }
		}
		//--------------------------------------------------------------------
	}
}
