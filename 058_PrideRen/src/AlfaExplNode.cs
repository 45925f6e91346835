/*
 * Models one node of an explorer tree, holding display data, an AlfaReference, check and expansion
 * state, a parent link and a lazily created child array. Children made through CreateNode,
 * CreateNodes and CreateInsertNode get this node as parent and its level plus one. Each child's id
 * is the parent's id, an underscore and a four-digit number from GetNextId, so ids encode the path
 * from the root. The FindNode overloads, FindNodeById, GetSelection and the check, expand and
 * count helpers all recurse depth-first, visiting a node before its children, and searches stop at
 * the first match. Static helpers split such ids back into per-level prefixes or numbers.
 */
using System;
using System.Collections;
using System.Text;
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using System.Linq;
using PrideRen.Expand;

namespace PrideRen
{
    public class AlfaExplNode : IAlfaExplNode, IComparable, IExpandDesignerTreeNode
	{
		public enum TextSpanStyles
		{
			None,
			MandatoryProperty
		}

		/// <summary>
		/// Set only by the child-creating methods and DeepCopy. Remove and Clear reset it to null,
		/// which makes the node a root for Root, IsRoot, NextNode and MakeVisible.
		/// </summary>
		private AlfaExplNode  parent;
		/// <summary>
		/// Stays null until the first child is created, so code reading it must handle null;
		/// HasSubNodes treats null and empty alike.
		/// </summary>
		private AlfaExplNodeArray nodes;
		private bool isBuild;
		/// <summary>
		/// Set to the parent's level plus one when a child is created and never recomputed. It can
		/// therefore differ from GetNodeLevel, for example on a DeepCopy, which starts at zero.
		/// </summary>
		private int level;
		private object tag;
		private bool bExpanded;
		private bool bCanBeChecked;
		private bool  bChecked;
		private bool bKeepCheck;
		private bool bHasMenu;
		private TextSpanStyles textSpanStyle;

		public TextSpanStyles TextSpanStyle
		{
			get { return textSpanStyle; }
			set { textSpanStyle = value; }
		}
		const string NODEID_LEVEL_DIVIDER = "_";

		private string type = "";
		private string text = "";
		private string comment = "";
		private AlfaReference reference = new AlfaReference();
		private int iStereotype = -1;
		private AccessRights rights = AccessRights.Read;
		private string picture = "";
		private string picture2 = "";
		private AlfaIconType pictureType = AlfaIconType.System;
		private bool bCanHaveNodes = true;
		private string view = "";
		/// <summary>
		/// Root id. The root's first child gets 0_0001, and that child's own first child gets
		/// 0_0001_0001.
		/// </summary>
		private string id = "0";

		public AlfaExplNode()
		{
		}
		public AlfaExplNode(AlfaReference aRef)
		{
			reference = aRef;
		}

		public AlfaExplNode(AlfaReference aRef, string aText)
		{
			reference = aRef;
			text = aText;
		}

		public AlfaExplNode(string aText)
		{
			text = aText;
		}

		public AlfaExplNode(AlfaRefImage aRef)
		{
			reference = aRef.Reference;
			text = aRef.Image;
		}

		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}

		public string View
		{
			get
			{
				return view;
			}
			set
			{
				view = value;
			}
		}

		public AlfaReference Reference
		{
			get
			{
				return reference;
			}
			set
			{
				reference = value;
			}
		}

		public int Stereotype
		{
			get
			{
				return iStereotype;
			}
			set
			{
				iStereotype = value;
			}
		}

		public AccessRights Rights
		{
			get
			{
				return rights;
			}
			set
			{
				rights = value;
			}
		}

		public string Picture
		{
			get
			{
				return picture;
			}
			set
			{
				picture = value;
			}
		}

		public string Icon { get; set; }
		
		public string Picture2
		{
			get
			{
				return picture2;
			}
			set
			{
				picture2 = value;
			}
		}

		public AlfaIconType PictureType
		{
			get
			{
				return pictureType;
			}
			set
			{
				pictureType = value;
			}
		}

		public bool CanHaveNodes
		{
			get
			{
				return bCanHaveNodes;
			}
			set
			{
				bCanHaveNodes = value;
			}
		}

        public bool HasSubNodes
		{
			get
			{
				if (nodes == null || nodes.Count == 0)
				{
					return false;
				}
				return true;
			}
		}

		public bool HasMenu
		{
			get
			{
				return bHasMenu;
			}
			set
			{
				bHasMenu = value;
			}
		}

		public bool? CanHaveContextMenu { get; set; }
		public bool HasRightView { get; set; }

		/// <summary>
		/// Follows parent links upward until it reaches a node without a parent; on a detached node
		/// that is the node itself.
		/// </summary>
		public IAlfaExplNode Root
		{
			get
			{
				AlfaExplNode oTmp = this;
				while (true)
				{
					if (oTmp.parent == null)
					{
						return oTmp;
					}
					oTmp = oTmp.parent;
				}
			}
		}

		public int Level
		{
			get
			{
				return level;
			}
			set
			{
				level = value;
			}
		}

		/// <remarks>Typed as the node class (the designers pass a node's parent on to their
		/// AlfaExplNode members); the interface gets the same node.</remarks>
		public AlfaExplNode Parent
		{
			get
			{
				return parent;
			}
		}

		IAlfaExplNode IAlfaExplNode.Parent => parent;

		/// <summary>
		/// Virtual means there is no real instance: the reference is empty or its InstanceId is
		/// negative.
		/// </summary>
		public bool IsVirtual
		{
			get
			{
				if (reference.IsEmpty || reference.InstanceId < 0)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Walks upward from aNode, counting aNode itself, so the result is true when this node is
		/// aNode or one of its ancestors; a null aNode gives false.
		/// </summary>
		public bool HasParent(AlfaExplNode aNode)
		{
			AlfaExplNode oTmp = (AlfaExplNode)aNode;
			while (oTmp != null)
			{
				if (oTmp == this)
				{
					return true;
				}
				oTmp = (AlfaExplNode)oTmp.Parent;
			}
			return false;
		}

		public bool IsRoot
		{
			get
			{
				if (this.parent == null)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsReference
		{
			get
			{
				if (reference.IsEmpty)
				{
					return false;
				}
				return true;
			}
		}

		public bool IsExpanded
		{
			get
			{
				return bExpanded;
			}
			set
			{
				bExpanded = value;
			}
		}

		/// <summary>
		/// Builds a new list on every call, so adding to or removing from the result does not
		/// change the tree.
		/// </summary>
		public List<IExpandDesignerTreeNode> SubNodes
		{
			get
			{
				if (Nodes == null)
				{
					return new List<IExpandDesignerTreeNode>();
				}
				return Nodes.ToList<IExpandDesignerTreeNode>();
			}
		}

		public AlfaExplNodeArray Nodes
		{
			get
			{
				return nodes;
			}
			set
			{
				nodes = value;
			}
		}
		public bool IsBuild
		{
			get
			{
				return isBuild;
			}
			set
			{
				isBuild = value;
			}
		}

		public bool CanBeChecked
		{
			get
			{
				return bCanBeChecked;
			}
			set
			{
				bCanBeChecked = value;
			}
		}

		public bool IsChecked
		{
			get
			{
				return bChecked;
			}
			set
			{
				bChecked = value;
			}
		}

		public bool KeepCheck
		{
			get
			{
				return bKeepCheck;
			}
			set
			{
				bKeepCheck = value;
			}
		}

		public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		public string Id
		{
			get
			{
				return id;
			}

			set
			{
				id = value;
			}
		}

		public void ClearNodes()
		{
			if (nodes != null)
			{
				nodes.Clear();
			};
		}

		/// <summary>
		/// Detaches this node from its parent's array; level and id keep their old values, and a
		/// root is left unchanged.
		/// </summary>
		public void Remove()
		{
			if (parent != null)
			{
				parent.Nodes.Remove(this);
				parent = null;
			}
		}

		/// <summary>
		/// Returns the following sibling by position in the parent's array, or null for a root or a
		/// last child.
		/// </summary>
		public AlfaExplNode NextNode
		{
			get
			{
				if (parent == null || !parent.HasSubNodes)
				{
					return null;
				}
				int iIndex = parent.Nodes.IndexOf(this);
				if (iIndex >= parent.nodes.Count - 1)
				{
					return null;
				}
				return parent.nodes[iIndex + 1];
			}
		}

		/// <summary>
		/// Pre-order walk that passes the reference of every checked node in this subtree to
		/// refs.Adjoin; the children of unchecked nodes are still visited.
		/// </summary>
		public void GetSelection(AlfaRefArray refs)
		{
			if (bChecked)
			{
				refs.Adjoin(reference);
			}
			if (nodes == null)
			{
				return;
			}
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].GetSelection(refs);
			}
		}

		public override string ToString()
		{
			return text;
		}

		/// <summary>
		/// A non-empty reference wins over text, so two unreferenced nodes with the same text yield
		/// the same key.
		/// </summary>
		public string GetHashKey()
		{
			var oHashKeyBuilder = new StringBuilder();

			if (!this.Reference.IsEmpty)
			{
				oHashKeyBuilder.Append(this.Reference);
			} else
			{
				oHashKeyBuilder.Append(this.Text);
			}

			return oHashKeyBuilder.ToString();
		}

		/// <summary>
		/// Orders by text using string.CompareTo, which is culture-sensitive; an argument that is
		/// not an AlfaExplNode fails the cast.
		/// </summary>
		public int CompareTo(object anObj)
		{
			return text.CompareTo(((AlfaExplNode)anObj).text);
		}

		/// <summary>
		/// Copies display and reference data and rebuilds the whole subtree, linking each copied
		/// child to its new parent. The copy itself has no parent and level 0, and its check,
		/// build, menu, icon and context-menu state stay at their defaults. Ids are carried over
		/// unchanged.
		/// </summary>
		public AlfaExplNode DeepCopy()
		{
			AlfaExplNode oNewNode=new AlfaExplNode();
			oNewNode.text=text;
			oNewNode.comment=comment;
			oNewNode.picture=picture;
			oNewNode.picture2=picture2;
			oNewNode.reference=reference;
			oNewNode.iStereotype=iStereotype;
			oNewNode.tag=tag;
			oNewNode.bExpanded=bExpanded;
			oNewNode.type=type;
			oNewNode.view=view;
			oNewNode.rights=rights;
			oNewNode.bCanHaveNodes=bCanHaveNodes;
			oNewNode.id=id;
			oNewNode.pictureType=pictureType;
			if (HasSubNodes)
			{
				oNewNode.nodes=new AlfaExplNodeArray();
				for (int a=0; a<nodes.Count; a++)
				{
					AlfaExplNode oChildCopy=nodes[a].DeepCopy();
					oNewNode.nodes.Add(oChildCopy);
					oChildCopy.parent=oNewNode;
				}
			}
			return oNewNode;
		}
			
		/// <summary>
		/// Picks one key from aNode by priority: its reference together with its Type, else its
		/// tag, else its text. It then searches this subtree with the matching FindNode overload.
		/// </summary>
		public AlfaExplNode FindEqualNode(AlfaExplNode aNode)
		{
			AlfaExplNode oFoundNode = null;

			if (!aNode.Reference.IsEmpty)
			{
				oFoundNode = FindNode(aNode.Reference, aNode.Type);
			}
			else if (aNode.Tag != null)
			{
				oFoundNode = FindNode(aNode.Tag);
			}
			else
			{
				oFoundNode = FindNode(aNode.Text);
			}

			return oFoundNode;
		}

		public AlfaExplNode FindNode(AlfaReference aRef, string aType)
		{
			// Besides exact reference equality, any two virtual references of the same class
			// match: a node with ClassId 5 and InstanceId -1 is found by a query with ClassId 5
			// and InstanceId -2. Type must also be equal.
			if (reference.Equals(aRef) ||
				(Reference.InstanceId < 0) && (aRef.InstanceId < 0) && (((AlfaReference)Reference).ClassId == ((AlfaReference)aRef).ClassId))
			{
				if (type == aType)
				{
					return this;
				}
			}
			if (!HasSubNodes)
			{
				return null;
			}
			for (int a = 0; a < nodes.Count; a++)
			{
				AlfaExplNode oNode = nodes[a].FindNode(aRef, aType);
				if (oNode != null)
				{
					return oNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches by object identity, since both operands are typed object; a node with a null tag
		/// never matches.
		/// </summary>
		public AlfaExplNode FindNode(object aTag)
		{
			if (tag != null)
			{
				if (tag == aTag)
				{
					return this;
				}
			}
			if (!HasSubNodes)
			{
				return null;
			}
			for (int a = 0; a < nodes.Count; a++)
			{
				AlfaExplNode oNode = nodes[a].FindNode(aTag);
				if (oNode != null)
				{
					return oNode;
				}
			}
			return null;
		}

		public AlfaExplNode FindNode(string aText)
		{
			if (text.Equals(aText))
			{
				return this;
			}
			if (!HasSubNodes)
			{
				return null;
			}
			for (int a = 0; a < nodes.Count; a++)
			{
				AlfaExplNode oNode = nodes[a].FindNode(aText);
				if (oNode != null)
				{
					return oNode;
				}
			}
			return null;
		}

		public AlfaExplNode FindNode(AlfaReference aRef)
		{
			if (reference.Equals(aRef))
			{
				return this;
			}
			if (!HasSubNodes)
			{
				return null;
			}
			for (int a = 0; a < nodes.Count; a++)
			{
				AlfaExplNode oNode = nodes[a].FindNode(aRef);
				if (oNode != null)
				{
					return oNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Detaches every child and resets the build, expansion and can-have-nodes flags so the
		/// node can be filled again; the emptied array is kept rather than set to null.
		/// </summary>
		public void Clear()
		{
			if (HasSubNodes)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					nodes[i].parent = null;
				}
				nodes.Clear();
			}
			isBuild = false;
			bExpanded = false;
			bCanHaveNodes = true;
		}

		public void ClearCheck()
		{
			bChecked = false;
			if (HasSubNodes)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					nodes[i].ClearCheck();
				}
			}
		}

		/// <summary>
		/// Appends one child per entry, in order, taking reference and text from the entry. Each id
		/// is computed after the Add, while the new child still carries its default id.
		/// </summary>
		public void CreateNodes(AlfaRefImageArray aRefImages)
		{
			if (nodes == null)
			{
				nodes = new AlfaExplNodeArray();
			}
			for (int i = 0; i < aRefImages.Count; i++)
			{
				AlfaExplNode oNewNode = new AlfaExplNode(aRefImages[i]);
				oNewNode.parent = this;
				oNewNode.level = this.level + 1;
				nodes.Add(oNewNode);

				oNewNode.id = GethCildNodeId();
			}
		}

		public void CreateNodes(AlfaRefArray aRefs)
		{
			if (nodes == null)
			{
				nodes = new AlfaExplNodeArray();
			}
			for (int i = 0; i < aRefs.Count; i++)
			{
				AlfaExplNode oNewNode = new AlfaExplNode(aRefs[i]);
				oNewNode.parent = this;
				oNewNode.level = this.level + 1;
				nodes.Add(oNewNode);

				oNewNode.id = GethCildNodeId();
			}
		}

		public IAlfaExplNode CreateNode(AlfaReference aRef)
		{
			if (nodes == null)
			{
				nodes = new AlfaExplNodeArray();
			}

			AlfaExplNode oNewNode = new AlfaExplNode(aRef);
			oNewNode.parent = this;
			oNewNode.level = this.level + 1;
			nodes.Add(oNewNode);

			oNewNode.id = GethCildNodeId();

			return oNewNode;
		}

		public IAlfaExplNode CreateNode(string aText)
		{
			if (nodes == null)
			{
				nodes = new AlfaExplNodeArray();
			}

			var oNewNode = new AlfaExplNode(aText);
			oNewNode.parent = this;
			oNewNode.level = this.level + 1;
			nodes.Add(oNewNode);

			oNewNode.id = GethCildNodeId();

			return oNewNode;
		}

		/// <summary>
		/// Returns one more than the highest child number found, using Count minus one as the
		/// floor. Each child id must be this node's id, an underscore and an integer, or the
		/// default id 0 of a just-added child; otherwise int.Parse throws, and nodes must not be
		/// null. Example for root 0: after the first child is added with id 0, the floor is 0 and
		/// that child parses to 0, so the result is 1 and the child becomes 0_0001. The next call
		/// sees 0001 and 0 and returns 2.
		/// </summary>
		public int GetNextId()
		{
			var nextId = 0;

			if (this.nodes.Count > 0)
			{
				nextId = this.nodes.Count - 1;
			}

			for (int i = 0; i < this.nodes.Count; i++)
			{
				int curId = int.Parse(this.nodes[i].id.Replace(id + "_", ""));
				if (curId >= nextId)
				{
					nextId = curId + 1;
				}
			}

			return nextId;
		}

		/// <summary>
		/// An index past the end appends. The number comes from the highest existing one, not from
		/// the position, so an inserted child can carry a higher number than the siblings after it.
		/// </summary>
		public IAlfaExplNode CreateInsertNode(int index, string aText)
		{
			if (nodes == null)
			{
				nodes = new AlfaExplNodeArray();
			}

			var oNewNode = new AlfaExplNode(aText);
			oNewNode.parent = this;
			oNewNode.level = this.level + 1;
			if (index <= nodes.Count - 1)
			{
				nodes.Insert(index, oNewNode);
			} else
			{
				nodes.Add(oNewNode);
			}

			oNewNode.id = GethCildNodeId();

			return oNewNode;			
		}

		public IAlfaExplNode CreateNode(AlfaRefImage aRefImage)
		{
			return CreateNode(aRefImage, -1);
		}

		public IAlfaExplNode CreateNode(AlfaRefImage aRefImage, int aStereotype)
		{
			if (nodes == null)
			{
				nodes = new AlfaExplNodeArray();
			}
			AlfaExplNode oNewNode = new AlfaExplNode(aRefImage);
			oNewNode.iStereotype = aStereotype;
			oNewNode.parent = this;
			oNewNode.level = this.level + 1;
			nodes.Add(oNewNode);

			oNewNode.id = GethCildNodeId();

			return oNewNode;
		}

		/// <summary>
		/// Pads with D4, so 7 becomes 0007; numbers from 10000 up get five digits.
		/// </summary>
		string GethCildNodeId()
		{
			var index = GetNextId();

			return id + NODEID_LEVEL_DIVIDER + index.ToString("D4");
		}

		public int GetNodeLevel()
		{
			return GetNodeIdLevel(id);
		}

		/// <summary>
		/// Counts the dividers: 0 is level 0, and 0_0001_0003 is level 2.
		/// </summary>
		public static int GetNodeIdLevel(string nodeId)
		{
			return nodeId.Split(NODEID_LEVEL_DIVIDER, StringSplitOptions.None).Length - 1;
		}

		/// <summary>
		/// Lazily yields every ancestor prefix down to the id itself: 0_0001_0003 gives 0, then
		/// 0_0001, then 0_0001_0003. A null or empty id yields nothing.
		/// </summary>
		public static IEnumerable<string> TraceNodePath(string nodeId)
		{
			if (!string.IsNullOrEmpty(nodeId))
			{
				var levels = nodeId.Split(NODEID_LEVEL_DIVIDER, StringSplitOptions.None);
				var accum = new StringBuilder();
				foreach (var level in levels)
				{
					accum.Append(level);
					yield return accum.ToString();
					accum.Append(NODEID_LEVEL_DIVIDER);
				}
			}
		}

		public static IEnumerable<int> TraceNodeIndicesByLevel(string nodePath)
		{
			if (string.IsNullOrEmpty(nodePath))
			{
				return Enumerable.Empty<int>();
			}

			// Underscore is used when it appears after the first character, otherwise a dot, so
			// 0_0001_0003 gives 0, 1, 3 and 2.5 gives 2, 5. A segment that is not an integer
			// throws FormatException, but only once the result is enumerated.
			var levelSeparator = nodePath.IndexOf(NODEID_LEVEL_DIVIDER) > 0 ? NODEID_LEVEL_DIVIDER : ".";
			return nodePath.Split(levelSeparator, StringSplitOptions.None).Select(n => int.Parse(n));
		}

		public bool IsCompleteDefined()
		{
			if (text == "" || picture == "")
			{
				return false;
			}
			return true;
		}

		public AlfaExplNode FindNodeById(string anId)
		{
			if (id == anId)
			{
				return this;
			}
			if (!HasSubNodes)
			{
				return null;
			}
			for (int i = 0; i < nodes.Count; i++)
			{
				AlfaExplNode oNode = nodes[i].FindNodeById(anId);
				if (oNode != null)
				{
					return oNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Counts descendants but not this node: a root with two children, one of which has three
		/// children, gives 2 plus 3, which is 5.
		/// </summary>
		public int GetAllNodesCount()
		{
			if (!HasSubNodes)
			{
				return 0;
			}
			int iResult = nodes.Count;
			for (int i = 0; i < nodes.Count; i++)
			{
				iResult += nodes[i].GetAllNodesCount();
			}
			return iResult;
		}

		/// <summary>
		/// The view is stored as a type, a colon and a name. An empty view returns None and leaves
		/// aViewName untouched, while a view with no colon throws PrideRenException. The part
		/// before the first colon is parsed case-insensitively as an AlfaViewType, and Enum.Parse
		/// throws on an unknown name. Everything after that colon, including any further colons,
		/// becomes aViewName.
		/// </summary>
		public AlfaViewType GetView(ref string aViewName)
		{
			if (view == "")
			{
				return AlfaViewType.None;
			}
			int i = view.IndexOf(":");
			if (i == -1)
			{
				throw new PrideRenException(Tr.Translate("Unknown View Type."));
			}

			AlfaViewType oViewType = (AlfaViewType)Enum.Parse(typeof(AlfaViewType), view.Substring(0, i), true);
			aViewName = view.Substring(i + 1);
			return oViewType;
		}
		/// <summary>
		/// Appends this node and then every descendant, in pre-order, to anArray.
		/// </summary>
		public void GetAllChildNodes(AlfaExplNodeArray anArray)
		{
			anArray.Add(this);
			if (!HasSubNodes)
			{
				return;
			}
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].GetAllChildNodes(anArray);
			}
		}

		/// <summary>
		/// Expands every ancestor up to the root but leaves this node's own expansion as it is.
		/// </summary>
		public void MakeVisible()
		{
			if (parent != null)
			{
				parent.IsExpanded = true;
				parent.MakeVisible();
			}
		}

		public void EnsureVisible()
		{
			MakeVisible();
		}

		/// <summary>
		/// Expands this node and its whole subtree; Collapse mirrors this.
		/// </summary>
		public void Expand()
		{
			IsExpanded = true;
			Nodes?.ForEach(n => n.Expand());
		}

		public void Collapse()
		{
			IsExpanded = false;
			Nodes?.ForEach(n => n.Collapse());
		}

		/// <summary>
		/// Empties the array without clearing the children's parent links or resetting any flags,
		/// unlike Clear; ClearNodes does the same.
		/// </summary>
		public void ClearSubNodes()
		{
			Nodes?.Clear();
		}
	}
}
