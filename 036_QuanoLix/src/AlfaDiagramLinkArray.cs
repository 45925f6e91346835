using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// A typed ArrayList of links (a node's inputs and outputs, collected group links). The
	/// indexer casts, and GetEnumerator hands out a fail-fast IAlfaDiagramLinkEnumerator.
	/// </summary>
	public class AlfaDiagramLinkArray : ArrayList
	{
		public AlfaDiagramLinkArray ()
		{
		}
		public AlfaDiagramLinkArray (int capacity) : base (capacity)
		{
		}
		public AlfaDiagramLink this [int index]
		{
			get { return (AlfaDiagramLink)base [index]; }
			set { base [index] = value; }
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Adds the link only when this very instance is not in the list yet.
		/// </summary>
		public void Adjoin (AlfaDiagramLink aLink)
		{
			for (int i = 0; i < Count; i++)
			{
				if (ReferenceEquals (base [i], aLink))
				{
					return;
				}
			}
			Add (aLink);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The first link that stands for an object of the class aClassId, or null.
		/// </summary>
		public AlfaDiagramLink FindByObjClassId (int aClassId)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaDiagramLink link = this [i];
				if (link != null && link.ObjRef != null && link.ObjRef.ClassId == aClassId)
				{
					return link;
				}
			}
			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Moves the links that stand for objects of the class of the first link into pool (which
		/// is cleared first); returns that class id, 0 when the array is empty.
		/// </summary>
		public int ExtractObjectsByClass (AlfaDiagramLinkArray pool)
		{
			if (Count == 0)
			{
				return 0;
			}
			int classId = this [0].ObjRef.ClassId;
			pool.Clear ();
			for (int i = Count - 1; i >= 0; i--)
			{
				if (classId == this [i].ObjRef.ClassId)
				{
					pool.Add (this [i]);
					RemoveAt (i);
				}
			}
			return classId;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The enumerator is typed for IAlfaDiagramNode.Inputs/Outputs and throws once the list's
		/// Count changes.
		/// </summary>
		public override IEnumerator GetEnumerator ()
		{
			return new AlfaDiagramLinkEnumeratorSimple (this);
		}
		//--------------------------------------------------------------------
	}
}
