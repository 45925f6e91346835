/*
 * Defines a node of a reference graph and a typed list of such nodes. Each node keeps its
 * reference, a display image, optional user data, and lists of its parents and children.
 * CreateChildNodes queries the tree's class for rows whose property matches this node's reference.
 * It links each match in both directions, registers new nodes with the tree and recurses with one
 * level fewer. The other methods walk the parent or child links.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class RefTreeNode
	{
		private QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;

		private string image = "";

		private object userData;

		private RefTreeNodeArray parents = new RefTreeNodeArray();

		private RefTreeNodeArray children = new RefTreeNodeArray();

		public RefTreeNode()
		{
		}

		public RefTreeNode(QuanoLix.AlfaReference aRef)
		{
			reference = aRef;
		}

		public RefTreeNode(QuanoLix.AlfaReference aRef, string anImage)
		{
			reference = aRef;
			image  = anImage;
		}

		public QuanoLix.AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		public string Image
		{
			get { return image; }
			set { image  = value; }
		}

		public object UserData
		{
			get
			{
				return userData;
			}
			set
			{
				userData = value;
			}
		}

		public RefTreeNodeArray Parents
		{
			get { return parents; }
		}

		public RefTreeNodeArray Children
		{
			get { return children; }
		}

		public void GetAllParents(AlfaCore.AlfaRefArray refs)
		{
			// Each ancestor is inserted at the front, so for the chain A, B, C called on C the
			// result is A, B, C.
			refs.Insert(0, reference);

			for(int i = 0; i < parents.Count; i++)
			{
				parents[i].GetAllParents(refs);
			}
		}

		public void GetAllChildren(AlfaCore.AlfaRefArray refs)
		{
			refs.Add(reference);

			for(int i = 0; i < children.Count; i++)
			{
				children[i].GetAllChildren(refs);
			}
		}

		public void CreateChildNodes(RefTree aTree, int level)
		{
			// A level of zero stops the expansion, so Execute(1) adds only direct children.
			if (level == 0)
				return;

			AlfaCore.AlfaSql oSql = new AlfaCore.AlfaSql(aTree.ClassName, "");
			oSql.Where = aTree.PropName + " ContainsOR '" + reference?.ToString() + "'";
			
			AlfaCore.AlfaRefArray refs = aTree.ModelSource.GetDataSet(oSql).GetRowsReferences();
			refs.RemoveDuplications();

			for (int j = 0; j < refs.Count; j++)
			{
				// An existing node is reused and linked only if it is not already a child, so the
				// links are not doubled.
				RefTreeNode node = aTree.FindNode(refs[j]);

				if (node == null)
				{
					node = new RefTreeNode(refs[j]);

					children.Add(node);
					node.parents.Add(this);

					aTree.AddNode(node);
				}
				else if (!children.Contains(node))
				{
					children.Add(node);
					node.parents.Add(this);
				}

				// Recursion also runs for reused nodes, so their children are expanded to the
				// remaining depth.
				node.CreateChildNodes(aTree, level - 1);
			}
		}

		public bool HasAsParent(QuanoLix.AlfaReference aRef)
		{
			// The node itself counts as a match, and each parent path is then searched.
			if(reference.Equals(aRef))
				return true;

			for(int i = 0; i < parents.Count; i++)
			{
				if(parents[i].HasAsParent(aRef))
					return true;
			}

			return false;
		}

		public bool HasAsChild(QuanoLix.AlfaReference aRef)
		{
			// The node itself counts as a match, and each child path is then searched.
			if(reference.Equals(aRef))
				return true;

			for(int i = 0; i < children.Count; i++)
			{
				if(children[i].HasAsChild(aRef))
					return true;
			}

			return false;
		}
	} // end class RefTreeNode

	public class RefTreeNodeArray : QuanoLix.AlfaObjectArray
	{
		public RefTreeNodeArray():base(4)
		{
		}

		public RefTreeNode this[ int index ]
		{
			get
			{
				// Casts the stored item back to a node, so storing any other type makes this
				// getter throw.
				return ((RefTreeNode)(((ArrayList)this)[ index ]));
			}

			set
			{
				((ArrayList)this)[ index ] = value;
			}
		}
	} // end class RefTreeNodeArray
}
