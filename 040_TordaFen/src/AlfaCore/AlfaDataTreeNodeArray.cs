using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// An array of data tree nodes.
	/// </summary>
	public class AlfaDataTreeNodeArray : AlfaObjectArray
	{
		public AlfaDataTreeNodeArray() { }

		public AlfaDataTreeNodeArray( int aSize ) : base( aSize ) { }

		public new AlfaDataTreeNode this[ int index ]
		{
			get { return (AlfaDataTreeNode)(this as ArrayList)[index]; }
			set { (this as ArrayList)[index] = value; }
		}

		public int Add( AlfaDataTreeNode aNode )
		{
			return (this as ArrayList).Add( aNode );
		}

		/// <summary>
		/// Sorts the nodes by the class id of their references.
		/// </summary>
		public void SortByClass()
		{
			(this as ArrayList).Sort( new NodeComparer( null ) );
		}

		/// <summary>
		/// Sorts the nodes by the given columns, in order.
		/// </summary>
		public void Sort( AlfaIntArray sortIndexes )
		{
			(this as ArrayList).Sort( new NodeComparer( sortIndexes ) );
		}

		public AlfaRefArray GetReferences()
		{
			AlfaRefArray res = new AlfaRefArray();
			for( int i = 0; i < this.Count; i++ )
			{
				res.Add( this[i].Reference );
			}
			return res;
		}

		/// <summary>
		/// Compares by class id when no columns are given, else column by column; an undefined
		/// value sorts first.
		/// </summary>
		private class NodeComparer : IComparer
		{
			private AlfaIntArray sortIndexes;

			public NodeComparer( AlfaIntArray aSortIndexes )
			{
				sortIndexes = aSortIndexes;
			}

			public int Compare( object obj1, object obj2 )
			{
				if( obj1 == obj2 ) return 0;
				AlfaDataTreeNode node1 = (AlfaDataTreeNode)obj1;
				AlfaDataTreeNode node2 = (AlfaDataTreeNode)obj2;
				if( node1 == null ) return -1;
				if( node2 == null ) return 1;
				if( sortIndexes == null )
				{
					return node1.Reference.ClassId.CompareTo( node2.Reference.ClassId );
				}
				for( int i = 0; i < sortIndexes.Count; i++ )
				{
					int index = sortIndexes[i];
					AlfaValue val1 = index < node1.Values.Count ? node1.Values[index] : null;
					AlfaValue val2 = index < node2.Values.Count ? node2.Values[index] : null;
					bool def1 = val1 != null && val1.Defined();
					bool def2 = val2 != null && val2.Defined();
					if( !def1 && !def2 ) continue;
					if( !def1 ) return -1;
					if( !def2 ) return 1;
					int res = val1.CompareTo( val2 );
					if( res != 0 ) return res;
				}
				return 0;
			}
		}
	}
}
