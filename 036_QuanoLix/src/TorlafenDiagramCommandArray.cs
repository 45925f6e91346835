/*
 * Typed list of diagram commands that gives indexed access without casts, a nullable last element
 * and disposal of every element it holds.
 */
using System.Collections;

namespace QuanoLix
{
	public class AlfaDiagramCommandArray : ArrayList
	{
		public AlfaDiagramCommandArray ()
		{
		}
		public AlfaDiagramCommandArray (int capacity) : base (capacity)
		{
		}
		public AlfaDiagramCommand this [int index]
		{
			get { return (AlfaDiagramCommand)base [index]; }
			set { base [index] = value;	}
		}
		/// <summary>
		/// Returns the most recent command, or null when the list is empty.
		/// </summary>
		public AlfaDiagramCommand Last
		{
			get
			{
				if (Count > 0)
				{
					return this [Count - 1];
				}
				return null;
			}
		}
		//--------------------------------------------------------------------
		public void Dispose ()
		{
			// Disposes each command in order, then empties the list so no disposed command can be
			// reached through it.
			for (int i = 0; i < Count; i++) 
			{
				this [i].Dispose ();
			}
			Clear ();
		}
		//--------------------------------------------------------------------
	}
}
