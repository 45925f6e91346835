/*
 * One node of a header tree. It carries the spans the cell covers, the positions GridHeader
 * computes for it, and links to its parent, its children and its owning header. Its endwise length
 * comes from its leaf descendants unless SingleRegionForBothSpans makes EndwiseSpan count
 * directly, and GridHeader uses that length to place and size merged regions. CompareTo orders
 * cells by AbsolutePosition for sorting within a level, while GetCopy and SetHierarchicalPositions
 * serve the repeating pattern, which is deep-copied for each repeat and numbered by path.
 */
using System;
using AlfaCore;

namespace BellaTra
{
	public class GridHeaderCell : IComparable
	{
		private GridHeaderCell parent;
		private GridHeaderCellArray children = new GridHeaderCellArray();
		/// <summary>
		/// Number of levels the cell covers across the header; both spans are clamped to at least 1
		/// by their setters.
		/// </summary>
		private int crossSpan = 1;
		private int endwiseSpan = 1;
		private int level;
		private int absPosition;
		private int positionInLevel;
        /// <summary>
        /// Stays -1 until AdjustCellsPosition records the unshifted position.
        /// </summary>
        private int dataPosition = -1;
		private GridCell headerCoordinates = new GridCell(0,0); 
		private GridHeader header;
        private bool bRepeating;
        private bool bSingleRegionForBothSpans;
		/// <summary>
		/// Stays null until SetHierarchicalPositions builds the index path.
		/// </summary>
		private int[] hierarchicalPos = null;
		private object tag;

		internal GridHeaderCell(GridHeader aHeader, GridHeaderCell aParent)
		{
			parent = aParent;
			header = aHeader;
		}
		
		internal GridHeader Header
		{
			get {return header;}
		}
		
		public GridHeaderCellArray Children
		{
			get {return children;}
		}
		
		public int CrossSpan
		{
			get { return crossSpan; }
			set { crossSpan = Math.Max(1,value);}
		}
		
		public int EndwiseSpan
		{
			get { return endwiseSpan; }
			set { endwiseSpan = Math.Max(1,value);}
		}

        public bool SingleRegionForBothSpans
        {
            get { return bSingleRegionForBothSpans; }
            set { bSingleRegionForBothSpans = value; }
        }

		public int Level
		{
			get {return level;}
			set {level = value;}
		}

        public int DataPosition
        {
            get { return dataPosition; }
            set { dataPosition = value; }
        }

		public int AbsolutePosition
		{
			get {return absPosition;}
			set {absPosition = value;}
		}

		public int PositionInLevel
		{
			get {return positionInLevel;}
			set {positionInLevel = value;}
		}

		public GridCell HeaderCoordinates
		{
			get {return headerCoordinates;}
			set {headerCoordinates = value;}
		}

        public bool Repeating
		{
			get {return bRepeating;}
			set {bRepeating = value;}
		}

        public GridHeaderCell Parent
		{
			get {return parent;}
		}
		
		public object Tag
		{
			get {return tag;}
			set {tag = value;}
		}

		public bool HasChildren
		{
			get {return children.Count > 0;}
		}
		
		public int[] HierarchicalPos
		{
			get {return hierarchicalPos;}
			set {hierarchicalPos = value;}
		}

		/// <summary>
		/// Only the parent link is set; the previous parent's Children list and the header
		/// reference are left as they are.
		/// </summary>
		public void AddChild(GridHeaderCell aChild)
		{
			aChild.parent = this;
			children.Add(aChild);
		}

		// COMPARABLE:
		///////////////
		public int CompareTo(object obj)
		{
			// Only AbsolutePosition is compared, so cells at the same position compare as equal.
			if (!(obj is GridHeaderCell))
				throw new System.Exception (Tr.Translate("Invalid object in Grid Header Cell Array parameter."));
			GridHeaderCell aCell = (GridHeaderCell)obj;
			int rc = 0;
			if (AbsolutePosition < aCell.AbsolutePosition)
				rc = -1;
			if (AbsolutePosition > aCell.AbsolutePosition)
				rc = 1;
			return rc;
		}

		// Get the endwise span (horizontal headers).
		public int GetEndwiseLengthInCells()
		{
			// For example, a cell whose two children hold 1 and 3 leaves has a length of 4, and a
			// leaf counts as 1. EndwiseSpan matters only with SingleRegionForBothSpans.
			int rc = 1;
			if (SingleRegionForBothSpans)
				rc = EndwiseSpan;
			else
			{
				GridHeaderCellArray temp = new GridHeaderCellArray();
				GetLastLevelDescendents(temp);
				rc = Math.Max(1,temp.Count);
			}
			return rc;
		}
		
		// Creates a list of the last level children.
		public void GetLastLevelDescendents(GridHeaderCellArray desc)
		{
			// Leaves are appended depth-first in child order, and the cell itself is never added.
			for (int i = 0; i < children.Count; i++)
			{
				GridHeaderCell aCell = children[i];
				if (aCell.children.Count == 0)
					desc.Add(aCell);
				else
					aCell.GetLastLevelDescendents(desc);
				
			}
		}
		
		public void GetLevelsCount(ref int levelsCount)
		{
			// Only the first child is followed, so deeper branches elsewhere do not raise the
			// count.
			levelsCount  += crossSpan;
			if (HasChildren)
				children[0].GetLevelsCount(ref levelsCount);
		}
		
		internal static GridHeaderCell GetCopy(GridHeaderCell aNewParent, GridHeaderCell toCopy)
		{
			// Deep-copies the subtree; the copy's children get the copy as parent, but the top
			// copy is not added to aNewParent's list here.
			GridHeaderCell copy = new GridHeaderCell(toCopy.header, aNewParent);
			copy.CopyMembers(toCopy);
			for (int i = 0; i < toCopy.children.Count; i++)
			{
				GridHeaderCell aCell = (GridHeaderCell)toCopy.children[i];
				GridHeaderCell aCopy = GridHeaderCell.GetCopy(copy,aCell);
				copy.children.Add(aCopy);
			}
			return copy;
		}

		private void CopyMembers(GridHeaderCell aCell)
		{
			// dataPosition and tag are not copied and stay at defaults.
			crossSpan = aCell.crossSpan;
			endwiseSpan = aCell.endwiseSpan;
			bSingleRegionForBothSpans = aCell.bSingleRegionForBothSpans;
			level = aCell.level;
			absPosition = aCell.absPosition;
			positionInLevel = aCell.positionInLevel;
			headerCoordinates = new GridCell(aCell.headerCoordinates.Col, aCell.headerCoordinates.Row);
			bRepeating = aCell.bRepeating;
			// The array reference is shared with the source; SetHierarchicalPositions later
			// replaces it with a new array rather than writing into it.
			hierarchicalPos = aCell.hierarchicalPos;
		}
		internal void SetHierarchicalPositions(GridHeaderCell aParent, int pos)
		{
			// The path is the parent's path plus pos, so root pos 2 gives [2] and its horizontal
			// children get [2,0] and [2,1]. The parent's path must already be set.
			int length = aParent == null ? 1 : aParent.hierarchicalPos.Length + 1;
			hierarchicalPos = new int[length];
			if (aParent != null)
				for (int i = 0; i < aParent.hierarchicalPos.Length; i++)
					hierarchicalPos[i] = aParent.hierarchicalPos[i];
			hierarchicalPos[length - 1] = pos;
			if (header is VerticalGridHeader)
			{
				// Vertical children are numbered from the last one, so with three children the
				// last gets 0 and the first gets 2.
				for (int i = children.Count - 1; i >= 0; i--)
				{
					GridHeaderCell aCell = children[i];
					int aPos = children.Count - 1 - i;
					aCell.SetHierarchicalPositions(this, aPos);
				}
			}
			else
			{
				for (int i = 0; i < children.Count; i++)
				{
					GridHeaderCell aCell = children[i];
					aCell.SetHierarchicalPositions(this,i);
				}
			}
		}
	}
}
