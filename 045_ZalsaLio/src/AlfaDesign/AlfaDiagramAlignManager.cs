/*
 * Lines up, spaces out and resizes a selection of diagram objects, then hands only the changed
 * ones back to the diagram to be placed. Align measures each non-link object once and wraps it in
 * an AlfaDiagramAlignObject holding a working copy of its box. While measuring it also gathers the
 * group bounds, the total box size and the smallest and largest sizes. Position passes then shift
 * those working boxes and a size pass changes their dimensions. A final pass collects the boxes
 * flagged Modified into matching object and rectangle arrays for PlaceItems.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaDesign
{
	public class AlfaDiagramAlignManager
	{
		private AlfaDiagram diagram=null;
		private AlfaDiagramAlignOptions options = new AlfaDiagramAlignOptions();
		public AlfaDiagramAlignManager(AlfaDiagram aDiagram)
		{
			diagram = aDiagram;
		}

		public AlfaDiagramAlignOptions Options
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// updateRects is not read here; it is passed on to PlaceItems only when at least one box
		/// changed.
		/// </summary>
		public void Align(AlfaDiagramObjectArray objects, AlfaDRectArray updateRects)
		{
			// Without a diagram the call does nothing.
			if (diagram == null) return;
			ArrayList boxes = new ArrayList(objects.Count);
			AlfaDRect rect = AlfaDRect.Empty;
			AlfaDSize spaceSize = AlfaDSize.Empty;
			AlfaDSize minSize = AlfaDSize.Empty;
			AlfaDSize maxSize = AlfaDSize.Empty;
			bool found = false;
			int itemCount = 0;
			for (int i = 0; i < objects.Count; i++)
			{
				AlfaDiagramObject dO = objects[i];
				// Links take no part in any measurement and are never moved.
				if (!dO.IsLink) 
				{
					AlfaDRect box = dO.OccupiedRectangle();
					AlfaDSize boxSize = box.Size;
					boxes.Add(new AlfaDiagramAlignObject(dO, box));
					spaceSize += box.Size;
					// The first box seeds the bounds and the size extremes; later boxes widen
					// them, so the results cover all non-link items.
					if (!found) 
					{ 
						rect = box; minSize = boxSize; maxSize = boxSize;
						found = true;
					}
					else
					{
						rect |= box;
						minSize.Width = Math.Min(minSize.Width, boxSize.Width);
						minSize.Height = Math.Min(minSize.Height, boxSize.Height);
						maxSize.Width = Math.Max(maxSize.Width, boxSize.Width);
						maxSize.Height = Math.Max(maxSize.Height, boxSize.Height);
					}
					itemCount++;
				}
			}
			// With no non-link objects there is nothing to align, and PlaceItems is not called.
			if (itemCount == 0) return;
			// Free space per gap, divided by the number of gaps between items. Example: bounds 300
			// wide, boxes 50+50+50, two gaps gives 75 per step.
			AlfaDSize spaceRect = rect.Size - spaceSize;
			// Max keeps a single item from dividing by zero; with one item the bounds equal its
			// box, so the gap is zero.
			spaceRect.Width /= Math.Max(itemCount - 1, 1);
			spaceRect.Height /= Math.Max(itemCount - 1, 1);
			AlfaDPoint center = rect.Center;
			// Half the diagram's FormatSize, used as the target for CenterDiagram.
			AlfaDPoint dCenter = new AlfaDPoint(diagram.FormatSize.Width / 2, diagram.FormatSize.Height / 2);
			if (options.VerAlign != AlfaPositionAlignment.NoChange || options.HorAlign != AlfaPositionAlignment.NoChange) 
			{
				AlfaDiagramAlignObjectComparer comparer = new AlfaDiagramAlignObjectComparer(AlfaDiagramAlignCompareType.Horizontal);
				// Boxes are ordered with the horizontal comparer so that SpaceEqual places each
				// box after its neighbour in that order.
				boxes.Sort(comparer);
				for (int i = 0; i < boxes.Count; i++)
				{
					AlfaDiagramAlignObject o = (AlfaDiagramAlignObject)boxes[i];
					AlfaDSize s = new AlfaDSize(0, 0);
					// horizontal align
					switch(options.HorAlign) 
					{
						case AlfaPositionAlignment.Left:
							// Example: group left 10 and box left 40 give a shift of -30.
							s.Width = rect.Left - o.Box.Left;
							break;
						case AlfaPositionAlignment.Center:
							s.Width = center.X - o.Box.Center.X;
							break;
						case AlfaPositionAlignment.Right:
							s.Width = rect.Right - o.Box.Right;
							break;
						case AlfaPositionAlignment.CenterDiagram:
							// Every box gets the same shift, so the group moves as one block and
							// keeps its inner layout.
							s.Width = dCenter.X - center.X;
							break;
						case AlfaPositionAlignment.SpaceEqual:
							// The first box stays put. p.Box already holds the earlier box's
							// shifted position, because boxes are updated inside this loop, so
							// each box starts one gap after the last.
							if (i > 0) 
							{
								AlfaDiagramAlignObject p = (AlfaDiagramAlignObject)boxes[i - 1];
								s.Width = p.Box.Right + spaceRect.Width - o.Box.Left;
							}
							break;
					}
					// vertical align
					switch(options.VerAlign) 
					{
						case AlfaPositionAlignment.Top:
							s.Height = rect.Top - o.Box.Top;
							break;
						case AlfaPositionAlignment.Center:
							s.Height = center.Y - o.Box.Center.Y;
							break;
						case AlfaPositionAlignment.Bottom:
							s.Height = rect.Bottom - o.Box.Bottom;
							break;
						case AlfaPositionAlignment.CenterDiagram:
							s.Height = dCenter.Y - center.Y;
							break;
					}
					s.Round();
					// Only a non-zero offset marks the object, so boxes that did not move are left
					// out of PlaceItems.
					if (s.Width != 0 || s.Height != 0)
					{
						o.Box += s;
						o.Modified = true;
					}
				}
				// Vertical SpaceEqual has no case in the switch above. It gets its own pass after
				// a re-sort with the vertical comparer, and it runs after any horizontal move.
				if (options.VerAlign == AlfaPositionAlignment.SpaceEqual)
				{
					comparer.CompareType = AlfaDiagramAlignCompareType.Vertical;
					boxes.Sort(comparer);
					for (int i = 0; i < boxes.Count; i++)
					{
						AlfaDiagramAlignObject o = (AlfaDiagramAlignObject)boxes[i];
						AlfaDSize s = new AlfaDSize(0, 0);
						if (i > 0) 
						{
							AlfaDiagramAlignObject p = (AlfaDiagramAlignObject)boxes[i - 1];
							s.Height = p.Box.Bottom + spaceRect.Height - o.Box.Top;
						}
						s.Round();
						if (s.Width != 0 || s.Height != 0)
						{
							o.Box += s;
							o.Modified = true;
						}
					}
				}
			}
			if (options.WidthAlign != AlfaSizeAlignment.NoChange || options.HeightAlign 	!= AlfaSizeAlignment.NoChange)
			{
				for (int i = 0; i < boxes.Count; i++)
				{
					AlfaDiagramAlignObject o = (AlfaDiagramAlignObject)boxes[i];
					AlfaDRect box = o.Box;
					AlfaDSize size = box.Size;
					switch(options.WidthAlign) 
					{
						// minSize and maxSize come from the boxes as first measured; the moves
						// above do not change sizes.
						case AlfaSizeAlignment.Smallest:
							size.Width = minSize.Width;
							break;
						case AlfaSizeAlignment.Largest:
							size.Width = maxSize.Width;
							break;
						case AlfaSizeAlignment.UserDefined:
							size.Width = options.Width;
							break;
					}
					switch(options.HeightAlign) 
					{
						case AlfaSizeAlignment.Smallest:
							size.Height = minSize.Height;
							break;
						case AlfaSizeAlignment.Largest:
							size.Height = maxSize.Height;
							break;
						case AlfaSizeAlignment.UserDefined:
							size.Height = options.Height;
							break;
					}
					// Only boxes whose size really changed are flagged.
					if (size != box.Size) 
					{
						box.Size = size;
						o.Box = box;
						o.Modified = true;
					}
				}
			}
			AlfaDiagramObjectArray objs = new AlfaDiagramObjectArray(boxes.Count);
			AlfaDRectArray arr = new AlfaDRectArray(boxes.Count);
			for (int i = 0; i < boxes.Count; i++)
			{
				AlfaDiagramAlignObject o = (AlfaDiagramAlignObject)boxes[i];
				if (o.Modified) { objs.Add(o.Item); arr.Add(o.Box); }
			}
			if (objs.Count > 0) diagram.PlaceItems(objs, arr, updateRects);
		}
	}

	/// <summary>
	/// Working record for one object: its diagram item, a box that the passes adjust, and whether
	/// that box now differs from the one measured.
	/// </summary>
	internal class AlfaDiagramAlignObject 
	{
		internal AlfaDiagramObject item=null;
		internal bool bModified=false;
		internal AlfaDRect box = AlfaDRect.Empty;

		internal AlfaDiagramAlignObject(AlfaDiagramObject anItem, AlfaDRect aBox)
		{
			item = anItem;
			box = aBox;
		}
		
		internal bool Modified
		{
			set { bModified = value; }
			get { return bModified; }
		}

		internal AlfaDiagramObject Item
		{
			get { return item; }
		}

		internal AlfaDRect Box
		{
			get { return box; }
			set { box = value; }
		}
	}

}
