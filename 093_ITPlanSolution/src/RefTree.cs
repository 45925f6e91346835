/*
 * Builds a graph of references linked by a parent property, where a node may have several parents.
 * There are three ways to fill it. The first starts from root references and expands them level by
 * level through RefTreeNode.CreateChildNodes. The second links every row of the class in one
 * query. The third takes a data set that already holds a parent column. The nodes table maps each
 * reference to one node, so a node reached twice is reused rather than copied.
 */
using System.Collections;
using QuanoLix;

namespace ITPlanSolution
{
	public class RefTree
	{
		private AlfaCore.AlfaModelSource ms;

		private string className = "";

		private string propName = "";

		/// <summary>
		/// Keyed by the node's reference. A lookup with an unknown key returns null.
		/// </summary>
		private Hashtable nodes = new Hashtable();

		private RefTreeNodeArray rootNodes = new RefTreeNodeArray();

		/// <summary>
		/// The class name comes from the first reference's class, so all the refs are taken to be
		/// of that class. With no refs, className stays empty and a full build does nothing.
		/// </summary>
		public RefTree(AlfaCore.AlfaModelSource aMS, AlfaCore.AlfaRefArray refs, string aPropName) : base()
		{
			ms = aMS;

			if(refs.Count > 0)
			{
				AlfaCore.AlfaClass cls = ms.FindClassById(refs[0].ClassId);
				if (cls == null)
					throw (new QuanoLix.AlfaSolutionException(SolTr.Translate("Class does not exist")));

				className = cls.Name;
				propName = aPropName;

				for(int i = 0; i < refs.Count; i++)
				{
					RefTreeNode aNode = new RefTreeNode(refs[i]);
					AddRootNode(aNode);
				}
			}
		}

		public RefTree(AlfaCore.AlfaModelSource aMS, string aClassName, string aPropName)
		{
			ms = aMS;
			className = aClassName;
			propName = aPropName;
		}

		/// <summary>
		/// Builds the tree in two passes. All the nodes are created first, so a row can be linked
		/// to a parent that appears later in the data set. A row whose parent is not in the set is
		/// neither a root nor a child.
		/// </summary>
		public RefTree(AlfaCore.AlfaDataSet ds, string aParentCol, string anImageCols)
		{
			for (int j = 0; j < ds.Count; j++)
			{
				AlfaCore.AlfaRefImage refImage = ds.GetRefImage(j, anImageCols, " ");
				RefTreeNode node = new RefTreeNode(refImage.Reference, refImage.Image);
				nodes[node.Reference] = node;
				node.UserData = ds[j];

				QuanoLix.AlfaReference aParentRef = ds.GetReference(j, aParentCol);
				if (aParentRef.IsEmpty)
					rootNodes.Add(node);
			}

			for (int j = 0; j < ds.Count; j++)
			{
				RefTreeNode node = nodes[ds[j].Reference] as RefTreeNode;
				QuanoLix.AlfaReference aParentRef = ds.GetReference(j, aParentCol);
				if (!aParentRef.IsEmpty)
				{
					RefTreeNode parentNode = nodes[aParentRef] as RefTreeNode;

					if (parentNode != null)
					{
						parentNode.Children.Add(node);
						node.Parents.Add(parentNode);
					}
				}
			}
		}

		public AlfaCore.AlfaModelSource ModelSource
		{
			get { return ms; }
		}

		public string ClassName
		{
			get { return className; }
		}

		public string PropName
		{
			get { return propName; }
		}

		public RefTreeNodeArray RootNodes
		{
			get { return rootNodes; }
		}

		public void AddRootNode(RefTreeNode aNode)
		{
			rootNodes.Add(aNode);
			nodes[aNode.Reference] = aNode;
		}

		public void AddNode(RefTreeNode aNode)
		{
			nodes[aNode.Reference] = aNode;
		}

		public RefTreeNode FindNode(QuanoLix.AlfaReference aRef)
		{
			return (RefTreeNode)nodes[aRef];
		}

		/// <summary>
		/// Collects references depth-first from each root, in pre-order. A node reached through two
		/// parents is added once for each path.
		/// </summary>
		public AlfaCore.AlfaRefArray GetAllReferences()
		{
			AlfaCore.AlfaRefArray refs = new AlfaCore.AlfaRefArray();
			
			for(int i = 0; i < rootNodes.Count; i++)
			{
				rootNodes[i].GetAllChildren(refs);
			}

			return refs;
		}

		/// <summary>
		/// Builds the reference tree
		/// </summary>
		/// <param name="level">If level equals zero no cblidren nodes are created. if -1 a full depth tree is created</param>
		public void Execute(int level)
		{
			if (level == -1)
			{
				CreateFullTree();
			}
			else
			{
				for (int i = 0; i < rootNodes.Count; i++)
				{
					rootNodes[i].CreateChildNodes(this, level);
				}
			}
		}

		private void CreateFullTree()
		{
			//should only be used for single parent classes (for multi parent classes arbitrary parents are chosen)

			if (className == "")
				return;

			AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql(className, propName);
			AlfaCore.AlfaDataSet ds = ms.GetDataSet(sql);

			for(int i = 0; i < ds.Count; i++)
			{
				// Nodes that already exist, such as the roots, are kept; only new references get a
				// node.
				if (nodes[ds[i].Reference] == null)
				{
					RefTreeNode node = new RefTreeNode(ds[i].Reference);
					AddNode(node);
				}
			}

			for(int i = 0; i < ds.Count; i++)
			{
				QuanoLix.AlfaReference aRef = ds[i].Reference;
				QuanoLix.AlfaReference parentRef = ds.GetReference(i, propName);
				
				if (!parentRef.IsEmpty)
				{
					RefTreeNode node = (RefTreeNode)nodes[aRef];
					if (node != null)
					{
						// Root nodes are never attached under a parent, which keeps them at the
						// top.
						if (rootNodes.IndexOfObject(node) == -1)
						{
							RefTreeNode parent = (RefTreeNode)nodes[parentRef];
							if (parent != null)
							{
								parent.Children.Add(node);
								node.Parents.Add(parent);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Empties both the lookup table and the root list; the class and property settings stay.
		/// </summary>
		public void Clear()
		{
			nodes.Clear();
			rootNodes.Clear();
		}
	} // end class RefTree
}
