/*
 * Models a tree of monetary types in which each node has a reference, a name, an Auto flag, an
 * untyped tag and a parent link. CreateHash indexes a tree by reference into a Hashtable.
 * MergeChildren then extends the tree and uses that table to avoid duplicating references. Copy,
 * CreateAutoTypeStructure and SortByName each walk the tree recursively. MonetaryTypeArray is the
 * typed child list, and MonetaryTypeComparer orders it by name.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class MonetaryType
	{
		private AlfaReference  reference = AlfaReference.Empty;
		private string name = "";
		private MonetaryTypeArray children = new MonetaryTypeArray();
		private bool bAuto;
		private object tag;
		private MonetaryType parent;

		public MonetaryType()
		{
		}
		public MonetaryType(string aName, AlfaReference aRef, bool anAuto)
		{
			name = aName;
			reference = aRef;
			bAuto = anAuto;
		}
		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public bool Auto
		{
			get { return bAuto; }
			set { bAuto = value; }
		}
		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}
		public MonetaryType Parent
		{
			get { return parent; }
			set { parent = value; }
		}
		public MonetaryTypeArray Children
		{
			get { return children; }
		}
		/// <summary>
		/// Sets the parent link and appends, so the new child ends up last among its siblings.
		/// </summary>
		public MonetaryType	CreateChild(string aName, AlfaReference aRef, bool anAuto)
		{
			MonetaryType child = new MonetaryType(aName, aRef, anAuto);
			child.Parent = this;
			children.Add(child);
			return child;
		}
		/// <summary>
		/// Walks the tree in pre-order. When a reference appears more than once, the first node
		/// visited keeps the entry.
		/// </summary>
		public void CreateHash(Hashtable mtHash)
		{
			if(mtHash[reference] == null)
			{
				mtHash.Add(reference, this);
			}
			for(int i=0; i<children.Count; i++)
			{	
				children[i].CreateHash(mtHash);
			}
		}
		/// <summary>
		/// Merges the children of aType into this node, matching by reference through mtHash, which
		/// should already hold this tree from CreateHash. An unknown reference gets a new node
		/// appended here and registered in the table. A known reference reuses the existing node
		/// wherever it sits in the tree, and the merge continues into that node.
		/// </summary>
		public void MergeChildren(MonetaryType aType, Hashtable mtHash)
		{
			for(int i=0; i<aType.Children.Count; i++)
			{	
				MonetaryType childType = aType.Children[i];
				MonetaryType newChild = null;
				if(mtHash[childType.Reference] == null)
				{	
					newChild = new MonetaryType(childType.Name, childType.Reference, childType.Auto);
					children.Add(newChild);
					mtHash.Add(newChild.Reference, newChild);
				}
				else
				{	
					newChild = (MonetaryType)mtHash[childType.Reference];
				}
				newChild.MergeChildren(childType, mtHash);
			}
		}
		/// <summary>
		/// Appends this node's reference first, then the descendants' references in pre-order;
		/// duplicates are kept.
		/// </summary>
		public void GetAllTypeReferences(AlfaRefArray typeRefs)
		{	
			typeRefs.Add(reference);
			for(int i=0; i<children.Count; i++)
			{	
				children[i].GetAllTypeReferences(typeRefs);
			}
		}
		/// <summary>
		/// Copies the name, reference, Auto flag and tree structure. Tag is not copied, and the
		/// root copy has no parent.
		/// </summary>
		public MonetaryType Copy()
		{
			MonetaryType mt = new MonetaryType(name, reference, bAuto);
			CopyChildren(mt);
			return mt;
		}
		public void CopyChildren(MonetaryType aTypeCopy)
		{
			for(int i=0; i<children.Count; i++)
			{	
				MonetaryType child = children[i];
				MonetaryType childCopy = aTypeCopy.CreateChild(child.name, child.reference, child.Auto);
				child.CopyChildren(childCopy);
			}
		}
		/// <summary>
		/// Builds a new tree holding only the Auto nodes, attaching each to the copy of its nearest
		/// Auto ancestor. Only the top-level call, with a null parent, returns the resulting roots;
		/// nested calls return null. Example: a non-auto R has children A (auto, with auto child B)
		/// and C (non-auto, with auto child D). This gives [A', D'], with B' under A'.
		/// </summary>
		public MonetaryTypeArray CreateAutoTypeStructure(MonetaryType aParent)
		{
			MonetaryTypeArray typeArray = null;
			MonetaryType parent = null;
			if(Auto)
			{
				if(aParent != null)
				{
					parent = aParent.CreateChild(name, reference, bAuto);
					aParent = parent;
				}
				else
				{
					parent = new MonetaryType(name, reference, bAuto);
					typeArray = new MonetaryTypeArray();
					typeArray.Add(parent);
				}
			}
			MonetaryType realParent = aParent;
			if(parent != null)
				realParent = parent;
			for(int i=0; i<children.Count; i++)
			{	
				MonetaryTypeArray subTypeArray = children[i].CreateAutoTypeStructure(realParent);
				// Roots are collected only while there is no Auto ancestor; children of an Auto
				// node are already attached to its copy.
				if(subTypeArray != null && aParent == null)
				{
					if(typeArray == null)
						typeArray = subTypeArray;
					else
						typeArray.Add(subTypeArray);
				}
			}
			return typeArray;
		}
		/// <summary>
		/// Sorts every level of the tree: the children of each node first, then each subtree.
		/// </summary>
		public void SortByName()
		{
			if(children.Count > 0)
			{
				children.SortByName();
				for(int i=0; i<children.Count; i++)
				{	
					children[i].SortByName();
				}
			}
		}
	}

	public class MonetaryTypeArray : ArrayList
	{	
		public MonetaryTypeArray()
			: base()
		{
		}
		public MonetaryTypeArray(int aSize)
			: base(aSize)
		{
		}
		public new MonetaryType this[int index]
		{
			get { return (MonetaryType)base[index]; }
			set { base[index] = value; }
		}
		public void Add(MonetaryTypeArray anArray)
		{	
			for(int i=0; i<anArray.Count; i++)
				this.Add(anArray[i]);
		}
		public void SortByName()
		{
			MonetaryTypeComparer comparer = new MonetaryTypeComparer();
			Sort(comparer);
		}
	}
	public class MonetaryTypeComparer : IComparer
    {
		public MonetaryTypeComparer()
        {
		}
		/// <summary>
		/// A null sorts before any type. Names are compared with string.CompareTo, which uses the
		/// current culture.
		/// </summary>
		public int Compare(object obj1, object obj2)
		{	
			if(obj1 == obj2) return 0;
			MonetaryType attrInfo1 = (MonetaryType)obj1;
			MonetaryType attrInfo2 = (MonetaryType)obj2;
			if(attrInfo1 == null) return -1;
			if(attrInfo2 == null) return 1;
			return attrInfo1.Name.CompareTo(attrInfo2.Name);
		}
    }
}
