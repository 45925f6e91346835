/*
 * Typed list of reflected property accessors that applies stored values to all of them at once.
 * Source values are written back in reverse order and target values in forward order, which
 * mirrors how a group command is undone and redone.
 */
using System.Collections;

namespace QuanoLix
{
	public class AlfaDiagramPropertyInfoArray : ArrayList
	{
		#region Constructors
		public AlfaDiagramPropertyInfoArray ()
		{
		}
		public AlfaDiagramPropertyInfoArray (AlfaDiagramPropertyInfoArray anArray)
		{
			// The copy constructor shares the same accessor objects; it does not clone them.
			Set (anArray);
		}
		public AlfaDiagramPropertyInfoArray (int capacity) : base (capacity)
		{
		}
		public AlfaDiagramPropertyInfo this [int index]
		{
			get { return (AlfaDiagramPropertyInfo)base [index]; }
			set { base [index] = value;	}
		}
		#endregion
		//------------------------------------------------------------------------
		public void Add (AlfaDiagramPropertyInfoArray anArray)
		{
			// Appends references to the other list's accessors, keeping any already present.
			for (int i = 0; i < anArray.Count; i++) 
			{
				this.Add (anArray [i]);
			}
		}		
		//------------------------------------------------------------------------
		public void Set (AlfaDiagramPropertyInfoArray anArray)
		{
			// Clears first, so the result matches anArray in content and order.
			this.Clear ();
			for (int i = 0; i < anArray.Count; i++) 
			{
				this.Add (anArray [i]);
			}
		}
		//------------------------------------------------------------------------
		public void SetFromSourceValue ()
		{
			// Last to first, so properties set later in a change are restored first.
			for (int i = this.Count - 1; i >= 0; i--) 
			{
				this [i].SetFromSourceValue ();
			}
		}
		//------------------------------------------------------------------------
		public void SetFromTargetValue ()
		{
			// First to last, matching the order the accessors were added.
			for (int i = 0; i < this.Count; i++) 
			{
				this [i].SetFromTargetValue ();
			}
		}		
	}
}
