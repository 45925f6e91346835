/*
 * Divides a laid-out diagram into printable pages by computing page boundary offsets along each
 * axis. The base class cuts the diagram into equal page-sized steps, while the leaf-node subclass
 * places cuts so they fall just after groups of overlapping item intervals where that wastes
 * little page space. The tree subclass first loads node rectangles from lanes into the shared
 * interval lists and dictionaries, then groups whole lanes into pages along one axis and cuts the
 * other axis with the overlap-aware offsets. Callers read page counts from Split and page geometry
 * from the offsets or GetPageInfo.
 */
using QuanoLix;
using AlfaCore;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.Web;

namespace PrideRen
{
    /// <summary>
    /// Holds the page-splitting state shared by every subclass: diagram size, boundary offsets per
    /// axis, and the per-axis item intervals that subclasses fill and read.
    /// </summary>
    public class DiagramSplitBase
	{
		/// <summary>
		/// Consulted only by FindMaxClosedPosition, which asks it for an item's parent ids.
		/// </summary>
		protected IDiagramSplitOwner owner;

		protected Size diagramSize = Size.Empty;
		/// <summary>
		/// Page boundaries along each axis, starting at 0; page k spans offsets[k] to offsets[k+1],
		/// so the page count is Count - 1.
		/// </summary>
		protected AlfaRealArray horOffsets = new AlfaRealArray();
        protected AlfaRealArray verOffsets = new AlfaRealArray();

		/// <summary>
		/// Per-axis item intervals as (start, end, item id); CalculateOffsets sorts them in place.
		/// </summary>
		protected List<Tuple<double, double, int>> horList = new List<Tuple<double, double, int>>();
		protected List<Tuple<double, double, int>> verList = new List<Tuple<double, double, int>>();

		/// <summary>
		/// Maps an item id to its (start, end, node object) on that axis, so parents can be looked
		/// up by id.
		/// </summary>
		protected Dictionary<int, Tuple<double, double, object>> horDict = new Dictionary<int, Tuple<double, double, object>>();
		protected Dictionary<int, Tuple<double, double, object>> verDict = new Dictionary<int, Tuple<double, double, object>>();

        public DiagramSplitBase(IDiagramSplitOwner anOwner)
		{
			owner = anOwner;
		}

        public Size DiagramSize { get => diagramSize; set => diagramSize = value; }
        public AlfaRealArray HorOffsets => horOffsets;
        public AlfaRealArray VerOffsets => verOffsets;

        public List<Tuple<double, double, int>> HorList => horList;

		public List<Tuple<double, double, int>> VerList=> verList;

		public Dictionary<int, Tuple<double, double, object>> HorDict => horDict;

		public Dictionary<int, Tuple<double, double, object>> VerDict => verDict;

        protected virtual void Clear()
		{
			horOffsets.Clear();
			verOffsets.Clear();
		}

		/// <summary>
		/// Returns columns and rows. Offsets are appended, not reset, so they must be empty before
		/// the call.
		/// </summary>
		public virtual Size Split(Size aLogPageSize)
		{
			CreateDefaultHorOffsets(aLogPageSize);
			CreateDefaultVerOffsets(aLogPageSize);
			return new Size((int)horOffsets.Count -1, (int)verOffsets.Count -1);
		}

		/// <summary>
		/// Divides with rounding up. Example: width 250 and page 100 give 2 with remainder 50, so
		/// count 3 and offsets 0, 100, 200, 300, and the last page reaches past the diagram. A zero
		/// page width throws DivideByZeroException.
		/// </summary>
		protected void CreateDefaultHorOffsets(Size aLogPageSize)
		{
            var count = diagramSize.Width / aLogPageSize.Width;
			if(diagramSize.Width % aLogPageSize.Width != 0)
				count++;

			double length = 0;
			horOffsets.Add(0);
            for (var i = 0; i < count; i++)
			{
				length += aLogPageSize.Width;
				horOffsets.Add(length);
			}
		}

        protected void CreateDefaultVerOffsets(Size aLogPageSize)
        {
            var count = diagramSize.Height / aLogPageSize.Height;
            if (diagramSize.Height % aLogPageSize.Height != 0)
				count++;

			double length = 0;
			verOffsets.Add(0);
            for (var i = 0; i < count; i++)
			{
				length += aLogPageSize.Height;
				verOffsets.Add(length);
			}
        }
    }

    /// <summary>
    /// Cuts each axis from the item intervals instead of at fixed steps, so pages tend to end
    /// between items rather than through them.
    /// </summary>
    public class DiagramSplitLeafNode : DiagramSplitBase
    {

		public DiagramSplitLeafNode(IDiagramSplitOwner anOwner) : base(anOwner) { }

        /// <summary>
        /// Also empties the interval lists and dictionaries, which the base Clear leaves untouched.
        /// </summary>
        protected override void Clear()
        {
            base.Clear();

            horList.Clear();
            verList.Clear();

            horDict.Clear();
            verDict.Clear();
        }

        public override Size Split(Size aLogPageSize)
		{
			int yCount = 1;
 			SplitOverlap(aLogPageSize);
			int xCount = horOffsets.Count -1;
			yCount = verOffsets.Count -1;
 			return new Size(xCount, yCount);
		}

		protected void SplitOverlap(Size aLogPageSize)
		{
			CalculateOffsets(diagramSize.Width, aLogPageSize.Width, horList, horOffsets, horDict);
			CalculateOffsets(diagramSize.Height, aLogPageSize.Height, verList, verOffsets, verDict);
		}

		/// <summary>
		/// Works in two passes: merge the sorted intervals into groups of overlapping items, then
		/// walk the groups and append one boundary each time a group does not fit on the current
		/// page. When no intervals are given, only the 0 offset is added, giving zero pages
		/// whatever the full length is.
		/// </summary>
		protected void CalculateOffsets(double aFullLength, double aSideLength, List<Tuple<double, double, int>> aList, AlfaRealArray offsets, Dictionary<int, Tuple<double, double, object>> dict)
		{
			aList.Sort(new StartEndComparer());
			var groups = new List<Tuple<double, double, AlfaIntArray>>();
			double start = double.MaxValue;
			double end = double.MinValue;

			AlfaIntArray items = new AlfaIntArray();
            for (int i = 0; i < aList.Count; i++)
			{
				var interval = aList[i];
				var startPos = interval.Item1;
				var endPos = interval.Item2;
				// The first interval opens a group; a later one joins when it touches or overlaps
				// the running span, and touching counts as overlap. Since the list is sorted by
				// start, a gap always starts a new group.
				if ((start == double.MaxValue) || ((start <= endPos) && (end >= startPos)))
				{
					if (start > startPos)
						start = startPos;
					if (end < endPos)
						end = endPos;
					items.Add(interval.Item3);
				}
				else
				{
					var group = new Tuple<double, double, AlfaIntArray>(start, end, items);
					groups.Add(group);
					start = startPos;
					end = endPos;
					items = new AlfaIntArray();
					items.Add(interval.Item3);
				}
			}

			// Flushes the last open group, which the loop never adds itself.
			if (start != double.MaxValue)
			{
				var group = new Tuple<double, double, AlfaIntArray>(start, end, items);
				groups.Add(group);
			}

			double offset = 0;
			double maxGroupEnd = double.MinValue;
			int grInd = 0;
			// A cut may move back from the page edge by at most 10% of the page length, so each
			// page stays at least 90% used.
			double maxIntervalCoverage = 0.9;
			offsets.Add(offset);
			while(grInd < groups.Count)
			{
				var gr = groups[grInd];
				double endCurGroup = gr.Item2;

				// The whole group fits before the page edge, so its end becomes the candidate cut
				// and the walk moves on.
				if(endCurGroup <= offset + aSideLength)
				{
					maxGroupEnd = endCurGroup;
					grInd++;
					continue;
				}

				// The group crosses the page edge; first try to cut at the end of the groups that
				// did fit.
				var currentPosition = offset + aSideLength;
				if(maxGroupEnd != double.MinValue)
				{
					if(grInd > 0)
					{
						var startCurGroup = groups[grInd].Item1;
						var prevGroup = groups[grInd - 1].Item3;
						// Pushes the candidate forward to the furthest parent of the previous
						// group's items that still ends before both the page edge and this group's
						// start.
						maxGroupEnd = FindMaxClosedPosition(prevGroup, maxGroupEnd, currentPosition, startCurGroup, dict, true);
					}
						
					// Example: page 100, offset 0, candidate 95 gives (100 - 95) / 100 = 0.05,
					// within 0.1, so the cut goes at 95. A candidate of 80 gives 0.2 and is
					// dropped.
					if((currentPosition - maxGroupEnd) / aSideLength <= 1 - maxIntervalCoverage)
					{
						offset = maxGroupEnd;
						offsets.Add(offset);	
					}
					else
						maxGroupEnd = double.MinValue;
				}

				// No usable cut before this group, so look for one inside it using its items'
				// parents, bounded by the page edge and the next group's start; failing that, cut
				// straight at the page edge.
				if(maxGroupEnd == double.MinValue)
				{
					var curGroup = groups[grInd].Item3;	
					double nextStartGroup = double.MaxValue;
					if(grInd < groups.Count - 1)
					{
						var nextGroup = groups[grInd + 1];
						nextStartGroup = nextGroup.Item1;
					}
						
					maxGroupEnd = FindMaxClosedPosition(curGroup, maxGroupEnd, currentPosition, nextStartGroup, dict, false);
					if(maxGroupEnd == double.MinValue)
						offset += aSideLength;
					else if((currentPosition - maxGroupEnd) / aSideLength <= 1 - maxIntervalCoverage)
						offset = maxGroupEnd;
					else
						offset += aSideLength;
					offsets.Add(offset);
				}
				// grInd is not advanced here, so the same group is tested again against the page
				// that starts at the new offset. Every pass moves the offset forward, so the loop
				// ends.
				maxGroupEnd = double.MinValue;
			}

			// The loop only exits right after a group fit, so this closes the last page at the
			// larger of the full length and that group's end. If that passes the current page
			// edge, one extra boundary is put at the edge first.
			if(maxGroupEnd != double.MinValue)
			{
				var lastOffset = Math.Max(aFullLength, maxGroupEnd);
				if(lastOffset > offset + aSideLength)
					offsets.Add(offset + aSideLength);
				offsets.Add(lastOffset);
			}
		}

		/// <summary>
		/// Returns the largest end of any qualifying parent, or aMaxEnd unchanged when none
		/// qualifies. For each item it scans the ids the owner returns and stops that item's scan
		/// at the first one whose end reaches the page end or the next group's start. Ids absent
		/// from dict are skipped.
		/// </summary>
		protected double FindMaxClosedPosition(AlfaIntArray groupItems, double aMaxEnd, double aSideEnd, double aNextStart, Dictionary<int, Tuple<double, double, object>> dict, bool bIgnoreItem)
		{
            for (int i = 0; i < groupItems.Count; i++)
			{
				var item = groupItems[i];
                if (dict.TryGetValue(item, out var tuple))
				{
					var node = tuple.Item3;
                    var par = owner.GetParents(node);
					int pposition = 0;
					// With bIgnoreItem set, the first returned entry is skipped.
					if(bIgnoreItem)
						pposition = 1;
                    for(int j = pposition; j < par.Count; j++)
					{
						var node2 = par[j];
                        if (dict.TryGetValue(node2, out var tuple2))
						{
							var lookPos1 = tuple2.Item2;
							if((lookPos1 >= aSideEnd) || (lookPos1 >= aNextStart))
								break;
							else if(lookPos1 > aMaxEnd)
								aMaxEnd = lookPos1;
						}
					}
				}
			}

			return aMaxEnd;
		}

		/// <summary>
		/// Orders by start, then by end, both ascending, which the grouping pass in
		/// CalculateOffsets depends on.
		/// </summary>
		protected class StartEndComparer : IComparer<Tuple<double, double, int>>
		{
			public int Compare(Tuple<double, double, int> x, Tuple<double, double, int> y)
			{
				if (x.Item1 < y.Item1)
					return -1;
				if (x.Item1 > y.Item1)
					return 1;
				if (x.Item2 < y.Item2)
					return -1;
				if (x.Item2 > y.Item2)
					return 1;
				return 0;
			}
		}
	}

	/// <summary>
	/// Pages a diagram laid out in lanes: along the lane axis pages hold whole lanes where
	/// possible, and the cross axis is cut by CalculateOffsets. Vertical picks which axis the lanes
	/// run along.
	/// </summary>
	public class TreeDiagramSplit : DiagramSplitLeafNode
	{
		/// <summary>
		/// Pages along the lane axis as (start, length, payload); the payload is an id-to-node
		/// dictionary for lane-based pages and null when the axis was cut by offsets.
		/// </summary>
		protected List<Tuple<double, double, object>> pages = new List<Tuple<double, double, object>>();

        public List<TreeLane> Lanes { get; set; }

        public float Indent { get; set; }

        public bool Vertical { get; set; }

        public TreeDiagramSplit(IDiagramSplitOwner anOwner) : base(anOwner) { }

		/// <summary>
		/// Must run before Split, which reads the lists and dictionaries filled here. A node id
		/// already in horDict is skipped, so duplicates across lanes are stored once.
		/// </summary>
		public void FillInitialMaps()
		{
            for (int i = 0; i < Lanes.Count; i++)
			{
				var lane = Lanes[i];
                for (int j = 0; j < lane.Nodes.Count; j++)
				{
					var node = lane.Nodes[j];
					Tuple<double, double, object> tuple;
					if (!horDict.TryGetValue(node.Id, out tuple))
					{
						var rect = node.BoundRect;
						tuple = new Tuple<double, double, object>(rect.Left, rect.Right, node);
						horDict.Add(node.Id, tuple);

						tuple = new Tuple<double, double, object>(rect.Top, rect.Bottom, node);
						verDict.Add(node.Id, tuple);

						var intTuple = new Tuple<double, double, int>(rect.Left, rect.Right, node.Id);
						horList.Add(intTuple);

						intTuple = new Tuple<double, double, int>(rect.Top, rect.Bottom, node.Id);
						verList.Add(intTuple);
					}
				}
			}
		}

		/// <summary>
		/// Combines the lane-axis page at one index with the offset-based page at the other; for
		/// example, when not vertical, column aCol comes from pages and row aRow spans
		/// verOffsets[aRow] to verOffsets[aRow + 1]. Indices must be below the counts Split
		/// returned.
		/// </summary>
		public Tuple<AlfaDPoint, AlfaDSize, object> GetPageInfo(int aRow, int aCol)
		{
			if (!Vertical)
			{
				var tuple = pages[aCol];
				var pos = new AlfaDPoint(tuple.Item1, verOffsets[aRow]);
				var sz = new AlfaDSize(tuple.Item2, verOffsets[aRow + 1] - pos.Y);
				return new Tuple<AlfaDPoint, AlfaDSize, object>(pos, sz, tuple.Item3);
			}

			var tuple2 = pages[aRow];
			var pos2 = new AlfaDPoint(horOffsets[aCol], tuple2.Item1);
			var sz2 = new AlfaDSize(horOffsets[aCol + 1] - pos2.X, tuple2.Item2);
			return new Tuple<AlfaDPoint, AlfaDSize, object>(pos2, sz2, tuple2.Item3);
		}

        /// <summary>
        /// Returns the same (columns, rows) shape as the base classes, with the lane-page count on
        /// the lane axis.
        /// </summary>
        public override Size Split(Size aLogPageSize)
        {
            if (!Vertical)
			{
				CalculateHorPageLanes(aLogPageSize);
				CalculateOffsets(diagramSize.Height, aLogPageSize.Height, verList, verOffsets, verDict);
				return new Size(pages.Count, (int)verOffsets.Count - 1);
			}

			CalculateVerPageLanes(aLogPageSize);
			CalculateOffsets(diagramSize.Width, aLogPageSize.Width, horList, horOffsets, horDict);
			return new Size((int)horOffsets.Count - 1, pages.Count);
        }

		/// <summary>
		/// sideSize leaves room for Indent on each page.
		/// </summary>
		protected void CalculateHorPageLanes(Size aLogPageSize)
		{
			var sideSize = aLogPageSize.Width - Indent;
			bool bNaturalSplit = true;
			// Lane grouping is used only when every lane together with the next one fits in
			// sideSize, and the last lane fits by its own width. This guarantees the greedy loop
			// below always moves forward.
			for (int i = 0; i < Lanes.Count; i++)
			{
				var lane = Lanes[i];
				TreeLane lane2 = null;
				if(i < Lanes.Count - 1)
					lane2 = Lanes[i + 1];
				double width = lane.Rectangle.Width;
				if (lane2 != null)
					width = lane2.Rectangle.Right - lane.Rectangle.X;
				if (width > sideSize)
				{
					bNaturalSplit = false;
					break;
				}
			}

            // Otherwise the width is cut by CalculateOffsets with the full page width, and each
            // span becomes a page with no node payload.
            if (!bNaturalSplit)
			{
				CalculateOffsets(diagramSize.Width, aLogPageSize.Width, horList, horOffsets, horDict);
                for (int i = 0; i < horOffsets.Count - 1; i++)
				{
					var tuple = new Tuple<double, double, object>(horOffsets[i], horOffsets[i + 1] - horOffsets[i], null);
					pages.Add(tuple);
                }
				return;
			}

			AlfaRealArray rightLimits = new AlfaRealArray();
            List<AlfaIntArray> lanesByPage =new List<AlfaIntArray>();
            AlfaIntArray lanes = new AlfaIntArray();
			AlfaRealArray indents = new AlfaRealArray();
			rightLimits.Clear();
			int ind = 0;
			double rightLimit = 0;
			double nextIndent = 0;
			// Greedy packing: lanes are added until one would pass sideSize from the page start,
			// then the page is closed with length covered width + Indent. Example: sideSize 100
			// and lanes [0,40], [40,80], [80,130] give page (0, 80 + Indent) holding lanes 0 and
			// 1, then page (40, 90 + Indent) holding lanes 1 and 2.
			while (ind < Lanes.Count)
			{
				var lane = Lanes[ind];
				var laneWidth = lane.Rectangle.Right - rightLimit;
				if (laneWidth > sideSize)
				{
					rightLimits.Add(rightLimit);
					lanesByPage.Add(lanes);
					indents.Add(nextIndent + Indent);
					lanes = new AlfaIntArray();
					nextIndent = 0;
					// Steps back one lane so the last lane of a page is repeated at the start of
					// the next one.
					if(ind > 0)
						ind--;
					rightLimit = Lanes[ind].Rectangle.Left;
					continue;
				}

				nextIndent = lane.Rectangle.Right - rightLimit;
				lanes.Add(ind);
				ind++;
			}

			// Closes the final page, which the loop itself never records.
			if(lanes.Count > 0)
			{
				rightLimits.Add(rightLimit);
				lanesByPage.Add(lanes);
				indents.Add(nextIndent + Indent);
			}

            for (int i = 0; i < lanesByPage.Count; i++)
			{
				lanes = lanesByPage[i];
				rightLimit = rightLimits[i];
				nextIndent = indents[i];

				// dict.Add throws ArgumentException when two nodes in the lanes of one page share
				// an id.
				var dict = new Dictionary<int, POTreeNode>();
                for (int j = 0; j < lanes.Count; j++)
				{
					var laneInd = lanes[j];
                    var lane = Lanes[laneInd];
					foreach(var node in lane.Nodes)
					{
						dict.Add(node.Id, node);
					}
				}

				var tuple = new Tuple<double, double, object>(rightLimit, nextIndent, dict);
				pages.Add(tuple);
			}
		}

		/// <summary>
		/// Same algorithm as CalculateHorPageLanes, using heights, Top and Bottom, and the vertical
		/// offsets.
		/// </summary>
		protected void CalculateVerPageLanes(Size aLogPageSize)
		{
			var sideSize = aLogPageSize.Height - Indent;
			bool bNaturalSplit = true;
			for (int i = 0; i < Lanes.Count; i++)
			{
				var lane = Lanes[i];
				TreeLane lane2 = null;
				if(i < Lanes.Count - 1)
					lane2 = Lanes[i + 1];
				double height = lane.Rectangle.Height;
				if (lane2 != null)
					height = lane2.Rectangle.Bottom - lane.Rectangle.Y;
				if (height > sideSize)
				{
					bNaturalSplit = false;
					break;
				}
			}

            if (!bNaturalSplit)
			{
				CalculateOffsets(diagramSize.Height, aLogPageSize.Height, verList, verOffsets, verDict);
                for (int i = 0; i < verOffsets.Count - 1; i++)
                {
					var tuple = new Tuple<double, double, object>(verOffsets[i], verOffsets[i + 1] - verOffsets[i], null);
					pages.Add(tuple);
                }
				return;
			}

			AlfaRealArray rightLimits = new AlfaRealArray();
            List<AlfaIntArray> lanesByPage =new List<AlfaIntArray>();
            AlfaIntArray lanes = new AlfaIntArray();
			AlfaRealArray indents = new AlfaRealArray();
			rightLimits.Clear();
			int ind = 0;
			double rightLimit = 0;
			double nextIndent = 0;
			while (ind < Lanes.Count)
			{
				var lane = Lanes[ind];
				var laneHeight = lane.Rectangle.Bottom - rightLimit;
				if (laneHeight > sideSize)
				{
					rightLimits.Add(rightLimit);
					lanesByPage.Add(lanes);
					indents.Add(nextIndent + Indent);
					lanes = new AlfaIntArray();
					nextIndent = 0;
					if(ind > 0)
						ind--;
					rightLimit = Lanes[ind].Rectangle.Top;
					continue;
				}

				nextIndent = lane.Rectangle.Bottom - rightLimit;
				lanes.Add(ind);
				ind++;
			}

			if(lanes.Count > 0)
			{
				rightLimits.Add(rightLimit);
				lanesByPage.Add(lanes);
				indents.Add(nextIndent + Indent);
			}

            for (int i = 0; i < lanesByPage.Count; i++)
			{
				lanes = lanesByPage[i];
				rightLimit = rightLimits[i];
				nextIndent = indents[i];

				var dict = new Dictionary<int, POTreeNode>();
                for (int j = 0; j < lanes.Count; j++)
				{
					var laneInd = lanes[j];
                    var lane = Lanes[laneInd];
					foreach(var node in lane.Nodes)
					{
						dict.Add(node.Id, node);
					}
				}

				var tuple = new Tuple<double, double, object>(rightLimit, nextIndent, dict);
				pages.Add(tuple);
			}
		}
	}
}
