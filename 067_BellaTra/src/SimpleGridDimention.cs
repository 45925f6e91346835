/*
 * Models one axis of a grid. It tracks element lengths (defLength plus per-element overrides in
 * sized), leading header elements, a frozen block, the scroll position (firstScroll plus a pixel
 * scrollOffset inside it) and the selection. GetDistance sums lengths; GetStart and GetRealStart
 * build on it, and the segment properties turn the state into pixel ranges clipped to
 * clientLength. The scroll methods compute a pixel delta and hand it to Move, which snaps it by
 * CurrentScrollMode, finds the new first element through GetElementFromPos, updates FirstScroll
 * and ScrollOffset and returns the distance actually moved. SetScrollInfo must run before
 * ScrollThumbTrack because it sets scrollScale.
 */
using System;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using AlfaWin;

namespace BellaTra
{
	public class SimpleGridDimention
	{
		/// <summary>
		/// Pixel length of the visible client area on this axis; the Visible segments are cut at
		/// it.
		/// </summary>
		protected int clientLength;
		protected int count;
		/// <summary>
		/// Length of every element without an entry in sized; the setter keeps it at least
		/// minLength.
		/// </summary>
		protected int defLength = 30;
		protected int minLength = 4;
		/// <summary>
		/// Elements 0..headersElCount-1 are headers, laid out from position 0 and never scrolled.
		/// </summary>
		protected int headersElCount;
		/// <summary>
		/// First scrollable element on screen; SetFirstScroll keeps it at or after headersElCount +
		/// frozen.Count.
		/// </summary>
		protected int firstScroll;
		/// <summary>
		/// Pixels of firstScroll hidden before the scroll area begins, kept within
		/// 0..GetLength(firstScroll).
		/// </summary>
		protected int scrollOffset;
		protected int scrollStep = 1;
		/// <summary>
		/// Fixed maximum of the scroll bar; SetScrollInfo maps pixel positions into 0..scrollRange.
		/// </summary>
		protected int scrollRange = 1000;
		protected GridScrollMode scrollMode;
		/// <summary>
		/// Mode actually in effect; Smart is never stored here and is resolved to Element or Pixel.
		/// </summary>
		protected GridScrollMode currentScrollMode;
		/// <summary>
		/// Pixels per scroll-bar unit, written by SetScrollInfo and read by ScrollThumbTrack.
		/// </summary>
		protected double scrollScale;
		protected bool bGridInHeader;
		protected bool bGridFrame;
		protected bool bDrawGrid = true;
		protected Color gridColor = SystemColors.ControlDarkDark;
		protected GridLinesStyle gridStyle = GridLinesStyle.Dotted;
		/// <summary>
		/// Lengths keyed by element index, kept only for elements whose length differs from
		/// defLength.
		/// </summary>
		protected GridIndexedValueArray sized = new GridIndexedValueArray();
		protected AlfaIntArray selected = new AlfaIntArray();
		/// <summary>
		/// Distance in pixels from an element edge within which GetResizeAction reports Resize.
		/// </summary>
		protected int resizeThreshold = 3;
		protected GridSelectionType selectionType;
		protected bool bAllowResize = true;
		protected GridHeaderType headerType = GridHeaderType.Button;
		protected GridHighlighting highlighting;
		protected Color highlightingColor = Color.PowderBlue;
		/// <summary>
		/// Block of elements after the headers with its own FirstScroll and ScrollOffset, drawn
		/// between the headers and the scrolled part.
		/// </summary>
		protected GridFixed frozen = new GridFixed();
		protected bool bFocusInFrozen = false;

		public SimpleGridDimention()
		{
			frozen.Start = headersElCount;
			frozen.FirstScroll = Math.Max(frozen.Start, frozen.FirstScroll);
		}
		public int ClientLength 
		{ 
			get { return clientLength; }
			set { clientLength = value; }
		}
		public int Count 
		{ 
			get { return count; }
			set { SetCount(value); }
		}

		public int HeadersElCount
		{
			get { return headersElCount; }
			set { SetHeadersElCount(value); }
		}
		public int DefLength 
		{ 
			get { return defLength; } 
			set { defLength = Math.Max(value, minLength); }
		}
		public int MinLength
		{
			get { return minLength; } 
			set { minLength = Math.Max(0, value); }
		}
		public int FirstScroll 
		{ 
			get { return firstScroll; }
			set { SetFirstScroll(value); }
		}
		public GridScrollMode ScrollMode
		{
			get { return scrollMode; }
			set 
			{
				scrollMode = value;
				// Smart starts in Element mode; AdjustScrollMode and the scroll methods may switch
				// it to Pixel later.
				currentScrollMode = value == GridScrollMode.Smart ? GridScrollMode.Element : value;
			}
		}
		public GridScrollMode CurrentScrollMode
		{
			get { return currentScrollMode; }
			set { currentScrollMode = value; }
		}
		public int ScrollOffset 
		{
			get { return scrollOffset; }
			set { SetScrollOffset(value); }
		}
		public int ScrollStep 
		{
			get { return scrollStep; }
			set { scrollStep = Math.Max(1, value); }
		}
		public bool DrawGrid 
		{ 
			get { return bDrawGrid; }
			set { bDrawGrid = value; }
		}
		public AlfaIntArray Selected 
		{
			get { return selected; }
		}
		public int SelCount 
		{
			get { return selected.Count; }
		}
		public Color GridColor 
		{
			get { return gridColor; }
			set { gridColor = value; } 
		}
		public GridLinesStyle GridStyle 
		{
			get { return gridStyle; }
			set { gridStyle = value; } 
		}
		public bool GridInHeader 
		{
			get { return bGridInHeader; }
			set { bGridInHeader = value; }
		}
		public bool GridFrame 
		{
			get { return bGridFrame; }
			set { bGridFrame = value; }
		}
		public int ResizeThreshold
		{
			get { return resizeThreshold; }
			set { resizeThreshold = Math.Max(1, value); }
		}
		public GridSelectionType SelectionType
		{
			get { return selectionType; }
			set 
			{ 
				selectionType = value;
				// None drops the whole selection; Single keeps only the first entry, detaching the
				// rest from the end.
				if(selectionType == GridSelectionType.None)
					selected.Clear();
				else if(selectionType == GridSelectionType.Single && selected.Count != 0)
					for(int i = selected.Count - 1; i >= 1; i--)
						selected.DetachAt(i);
			}
		}
		public bool AllowResize
		{
			get { return bAllowResize; }
			set { bAllowResize = value; }
		}
		public GridHeaderType HeaderType
		{
			get { return headerType; }
			set { headerType = value; }
		}
		public GridHighlighting Highlighting
		{
			get { return highlighting; }
			set { highlighting = value; }
		}
		public Color HighlightingColor
		{
			get { return highlightingColor; }
			set { highlightingColor = value; }
		}
		public GridFixed Frozen 
		{
			get { return frozen; }
		}
		public bool FocusInFrozen 
		{
			get { return bFocusInFrozen; }
			set { bFocusInFrozen = value; }
		}

		public int ScrollStartElement 
		{ 
			get { return headersElCount + frozen.Count; } 
		}
		public GridSegment HeadersSegment 
		{ 
			get { return new GridSegment(0, GetDistance (0, headersElCount)); }
		}
		/// <summary>
		/// Starts after the headers and spans from frozen.FirstScroll to the end of the block,
		/// minus the frozen offset. Example: block 2..4, FirstScroll 3, defLength 30, offset 10
		/// gives GetDistance(3,5) 60 minus 10 = 50.
		/// </summary>
		public GridSegment FrozenSegment 
		{ 
			get  
			{ 
				GridSegment seg = frozen.Count == 0 
					? new GridSegment(0L, 0L)
					: new GridSegment(HeadersSegment.Length, GetDistance(frozen.FirstScroll, frozen.Start + frozen.Count) - frozen.ScrollOffset);

				return seg;
			}
		}
		public GridSegment VisibleFrozenSegment
		{
			get
			{
				GridSegment seg = FrozenSegment;

				// Clipped to the client: empty if it starts past clientLength, otherwise cut
				// there. Example: start 100, length 80, client 150 gives length 50.
				if(seg.Start >= clientLength)
					seg.Length = 0;
				else
					seg.Length = Math.Min(seg.Length, clientLength - seg.Start);

				return seg;
			}
		}
		public GridSegment FixedSegment 
		{ 
			get 
			{ 
				GridSegment seg = HeadersSegment;
				seg.Length += FrozenSegment.Length;

				return seg;
			}
		}
		public GridSegment VisibleFixedSegment
		{ 
			get 
			{
				GridSegment seg = FixedSegment;

				if(seg.Start >= clientLength)
					seg.Length = 0L;
				else
					seg.Length = Math.Min(seg.Length, clientLength - seg.Start);

				return seg;
			}
		}
		/// <summary>
		/// Whole frozen block at its screen start, ignoring how much of it is scrolled away.
		/// </summary>
		public GridSegment WholeFrozenSegment 
		{ 
			get { return new GridSegment(GetRealStart (frozen.Start), GetDistance(frozen.Start, frozen.Start + frozen.Count)); }
		}
		/// <summary>
		/// GetRealStart(firstScroll) equals the visible fixed length minus scrollOffset, so adding
		/// scrollOffset starts the segment right after the visible fixed part; the length is the
		/// content from firstScroll on, minus the hidden part.
		/// </summary>
		public GridSegment ScrollSegment 
		{ 
			get { return new GridSegment(GetRealStart(firstScroll) + scrollOffset, GetDistance(firstScroll, count) - scrollOffset); }
		}
		public GridSegment VisibleScrollSegment 
		{ 
			get 
			{
				GridSegment seg = ScrollSegment;

				if(seg.Start >= clientLength)
					seg.Length = 0;
				else
					seg.Length = Math.Min(seg.Length, clientLength - seg.Start);

				return seg;
			}
		}
		/// <summary>
		/// Same start as ScrollSegment but reaching to the client end whatever the content; it
		/// serves as the page size for scrolling.
		/// </summary>
		public GridSegment ScrollableWindowSegment
		{
			get 
			{ 
				GridSegment seg = ScrollSegment;
				
				if(seg.Start >= clientLength)
					seg.Length = 0;
				else
					seg.Length = clientLength - seg.Start;
				
				return seg;
			}
		}
		/// <summary>
		/// In scroll coordinates: GetStart of the first scrollable element is 0, and the length is
		/// the total of all scrollable elements.
		/// </summary>
		public GridSegment WholeScrollSegment 
		{ 
			get { return new GridSegment(GetStart(ScrollStartElement), GetDistance(ScrollStartElement, count)); }
		}
		
		public GridSegment VisibleSegment 
		{
			get 
			{
				GridSegment seg = HeadersSegment;
				seg.Length += VisibleFrozenSegment.Length + VisibleScrollSegment.Length;
				seg.Length = Math.Min(seg.Length, clientLength - seg.Start);
				return seg;
			}
		}
		
		public GridSegment ClientSegment 
		{ 
			get { return new GridSegment(0, ClientLength); }
		}

		/// <summary>
		/// Starts before the end of the visible fixed part by the length already scrolled past, so
		/// lines drawn from there fall on element edges. Example: fixed 100, two hidden elements of
		/// 30 and offset 10 give len 70 and start 30.
		/// </summary>
		public GridSegment SegmentForScrollGridLines 
		{ 
			get 
			{ 
				long len = GetDistance(ScrollStartElement, firstScroll) + scrollOffset;
				return new GridSegment(VisibleFixedSegment.Length - len, len + VisibleSegment.Length - VisibleFixedSegment.Length);
			}
		}

		public int FixedCount
		{
			get { return headersElCount + frozen.Count; }
		}
		/// <summary>
		/// Position of the scroll edge in scroll coordinates, where 0 is the start of the first
		/// scrollable element; it is 0 when firstScroll is past the last element.
		/// </summary>
		public long ScrollOrigin 
		{
			get
			{
				if(firstScroll >= count)
					return 0;

				return GetStart(firstScroll) + scrollOffset;
			}
		}
		public int FrozenCount 
		{
			get { return frozen.Count; }
			// Re-anchors the block right after the headers and moves FirstScroll to the first
			// element after it, which SetFirstScroll then clamps.
			set 
			{ 
				frozen.Count = value;
				frozen.Start = headersElCount;
				frozen.FirstScroll = Math.Max(frozen.Start, frozen.FirstScroll);
				FirstScroll = frozen.Start + frozen.Count;
			}
		}

		public int GetLength(int elNum)
		{
			// Find evidently yields Int32.MaxValue for an index with no override, which maps to
			// defLength.
			int sz = sized.Find(elNum);
			
			return sz == Int32.MaxValue ? defLength : sz;
		}
		/// <summary>
		/// Raises values below minLength, and a value equal to defLength removes the override so
		/// sized stays sparse. Example: minLength 4, SetLength(5, 2) stores 4.
		/// </summary>
		public void SetLength(int elNum, int newLength)
		{
			newLength = Math.Max(minLength, newLength);

			if(sized.Contains(elNum) && newLength == defLength)
				sized.Remove(elNum);
			else if(newLength != defLength)
				sized.Add(elNum, newLength);
		}
		public bool InHeader(int elNum)
		{
			return elNum < headersElCount;
		}
		public bool InFrozen(int elNum)
		{
			return frozen.Contains(elNum);
		}
		/// <summary>
		/// Screen start and full length of the element, not clipped to the client.
		/// </summary>
		public virtual GridSegment GetElementSegment(int elNum)
		{
			return new GridSegment(GetRealStart(elNum), GetLength(elNum));
		}
		public bool IsSelected(int elNum)
		{
			return selected.IndexOf(elNum) != -1;
		}
		/// <summary>
		/// Toggles elNum, and in Single mode replaces any earlier selection. In Single mode it
		/// returns the element that was selected before, even when that same element is toggled
		/// off; otherwise it returns -1.
		/// </summary>
		public int Select(int elNum)
		{
			int prevSel = -1;

			if(selectionType == GridSelectionType.None)
				return prevSel;

			if(selectionType == GridSelectionType.Single && selected.Count != 0)
			{
				prevSel = selected[0];
			}

			if(IsSelected(elNum))
				selected.Detach(elNum);
			else 
			{
				if(selectionType == GridSelectionType.Single)
					selected.Clear();

				selected.Add(elNum);
			}

			return prevSel;
		}
		
		/// <summary>
		/// Throws when the new count is below the header count; any real change discards all custom
		/// lengths and the selection. firstScroll is pulled back to the last element (but not into
		/// the headers) if it now lies beyond the end.
		/// </summary>
		public void SetCount(int newCount)
		{
			if(newCount == count)
				return;

			if(newCount < headersElCount)
				throw new Exception(Tr.Translate("New count is less than header elements count."));

			sized.Clear();
			selected.Clear();

			count = newCount;
			if(firstScroll >= count) 
			{
				firstScroll = Math.Max(count - 1, headersElCount);
				scrollOffset = 0;
			}
		}
		public void SetHeadersElCount(int newCount)
		{
			// Throws when the header count would exceed Count; otherwise keeps firstScroll out of
			// the headers and resets the offset.
			if(newCount > count)
				throw new Exception(Tr.Translate("The number of header elements exceeds the total number of elements."));

			headersElCount = newCount;
			firstScroll = Math.Max(firstScroll, headersElCount);
			scrollOffset = 0;
		}

		public void SetFirstScroll(int newVal)
		{
			// Clamps into the scrollable range, keeping a positive offset only up to the new
			// element's length.
			firstScroll = Math.Max(newVal, headersElCount + frozen.Count);
			scrollOffset = scrollOffset > 0 ? Math.Min(scrollOffset, GetLength(firstScroll)) : 0;
		}
		public void SetScrollOffset(int newVal)
		{
			scrollOffset = Math.Min(Math.Max(newVal, 0), GetLength(firstScroll));
		}

		/// <summary>
		/// Header positions are measured from 0 and all other positions from ScrollStartElement.
		/// Example: 1 header, 2 frozen, defLength 30 gives GetStart(5) = GetDistance(3,5) = 60.
		/// </summary>
		public long GetStart(int elNum)
		{
			int start = InHeader(elNum) ? 0 : headersElCount + frozen.Count;

			return GetDistance(start, elNum);
		}
		/// <summary>
		/// Screen coordinate. A frozen element is placed relative to frozen.FirstScroll at the
		/// header end, shifted by the frozen offset; a scrolled element is mapped from scroll
		/// coordinates past the headers and visible frozen part. Example: headers 40, visible
		/// frozen 50, ScrollOrigin 70, GetStart 120 gives 140.
		/// </summary>
		public long GetRealStart(int elNum)
		{
			if(InHeader(elNum))
				return GetStart(elNum);

			if(frozen.Contains(elNum))
			{
				long realStart;
				long headersLen = HeadersSegment.Length;

				if(elNum <= frozen.FirstScroll)
					realStart = headersLen - GetDistance(frozen.FirstScroll, elNum) - frozen.ScrollOffset;
				else
					realStart = headersLen + GetDistance(frozen.FirstScroll, elNum) - frozen.ScrollOffset;

				return realStart;
			}

			return GetStart(elNum) - ScrollOrigin + HeadersSegment.Length + VisibleFrozenSegment.Length;
		}

		/// <summary>
		/// Sums the lengths of elements in [min, max) whatever the argument order: overrides are
		/// added as stored and every other element counts defLength. The loop stops at the first
		/// key at or past the upper bound, so it relies on sized keys being ascending. Example: 2
		/// to 5 with defLength 30 and override {3:50} gives 50 + 2*30 = 110.
		/// </summary>
		public long GetDistance(int from, int to)
		{
			if(from == to)
				return 0;

			long distance = 0;

			int len = Math.Abs(from - to);
			int elWithSpecLength = 0;

			int i, j;
			if(from < to)
			{
				i = from;
				j = to;
			}
			else
			{
				i = to;
				j = from;
			}

			for(int k = 0; k < sized.Count; k++)
			{
				if((int)sized.GetKey(k) >= i) 
				{
					if((int)sized.GetKey(k) >= j)
						break;
					else 
					{
						distance += (int)sized.GetByIndex(k);
						elWithSpecLength++;
					}
				}
			}

			distance += defLength * ((long)len - elWithSpecLength);
			return distance;
		}

		/// <summary>
		/// Hidden pixels of an element that is currently first in the frozen block or in the scroll
		/// area, else 0.
		/// </summary>
		public long GetOffset(int elNum)
		{
			if(frozen.Contains(elNum) && frozen.FirstScroll == elNum)
				return frozen.ScrollOffset;

			if(elNum == FirstScroll)
				return ScrollOffset;

			return 0;
		}

		/// <summary>
		/// Maps the scroll content onto 0..scrollRange and leaves nMax at 0 when nothing can
		/// scroll. Example: scrollIn 200 and rest 800 give scale 1.0 and nPos 200; a 300-pixel
		/// window gives nPage 300, which is capped at 950.
		/// </summary>
		public void SetScrollInfo(ref SCROLLINFO info)
		{
			AdjustScrollMode();

			info.nMax = 0;
			if(count <= headersElCount)
				return;

			long scrollIn = GetStart(firstScroll) + ScrollOffset;
			long scrollRightRest = GetScrollRestRight();

			if((scrollIn + scrollRightRest) == 0)
				return;

			long winLength = scrollIn + scrollRightRest;

			info.nMin = 0;
			info.nMax = scrollRange;

			scrollScale = (double)winLength / scrollRange;
			info.nPos = (int)(scrollIn / scrollScale + 0.5);
					
			info.nPage = (uint)Math.Min(Math.Max(1, (uint)(ScrollableWindowSegment.Length / scrollScale)), scrollRange - scrollRange / 20);
		
		}

		/// <summary>
		/// Distance still scrollable toward the end; the last element (Element mode) or one step
		/// (Pixel mode) must stay in view. Example: whole 1000, origin 200, last 30 gives 770.
		/// </summary>
		public long GetScrollRestRight()
		{
			GridSegment seg = WholeScrollSegment;
			long scrollIn = ScrollOrigin;
			int lenLast;

			if(CurrentScrollMode == GridScrollMode.Element)
				lenLast = GetLength(count - 1);
			else
				lenLast = ScrollStep;

			return Math.Max(0, seg.Length - scrollIn - lenLast);
		}
		
		/// <summary>
		/// A positive toMove moves the origin back toward the start and a negative one moves it
		/// forward. Returns the pixels actually moved in the same sign convention, or 0 when the
		/// target falls outside the scrollable elements.
		/// </summary>
		public long Move(long toMove)
		{
			if(toMove == 0)
				return 0;

			bool isMoveLeft = toMove < 0;

			if(CurrentScrollMode == GridScrollMode.Pixel)
				toMove = AdjustScrollToStep(toMove);

			long newScrollIn = ScrollOrigin - toMove;
			
			// The origin may not pass the point where only the last step or the last element
			// remains.
			if(CurrentScrollMode == GridScrollMode.Pixel)
			{
				if(newScrollIn > WholeScrollSegment.Length - ScrollStep)
					newScrollIn = WholeScrollSegment.Length - scrollStep;
			}
			else 
			{
				int lenLast = GetLength(count - 1);
				if(newScrollIn > WholeScrollSegment.Length - lenLast)
					newScrollIn = WholeScrollSegment.Length - lenLast;
			}

			newScrollIn = Math.Max(newScrollIn, 0);

			int elPos;

			int newFirstScroll = GetElementFromPos(newScrollIn, out elPos);

			if(newFirstScroll < HeadersElCount + frozen.Count || newFirstScroll >= count)
				return 0;

			// Pixel mode: when advancing, a remainder shorter than one step is skipped by jumping
			// to the next element; when going back, an offset under one step is dropped.
			if(CurrentScrollMode == GridScrollMode.Pixel)
			{
				if(isMoveLeft) 
				{
					if(newFirstScroll < count - 1 && GetLength(newFirstScroll) - elPos < scrollStep)
					{
						newFirstScroll++;
						elPos = 0;
					}
				} 
				else 
				{
					if(elPos < scrollStep)
						elPos = 0;
				}
			}
			// Element mode rounds a partial position to an element edge: more than half of the
			// element goes to the next one. Example: length 30, elPos 20 gives the next element;
			// elPos 10 stays.
			if(CurrentScrollMode == GridScrollMode.Element)
			{
				if(elPos != 0)
				{
					if(isMoveLeft)
						newFirstScroll = elPos > GetLength(newFirstScroll)/2 
							? Math.Min(newFirstScroll + 1, count - 1) 
							: newFirstScroll;
					else
						newFirstScroll = elPos > GetLength(newFirstScroll)/2
							? Math.Min(newFirstScroll + 1, count - 1) 
							: newFirstScroll;
					elPos = 0;
				}
			}

			// Computed from the old and new positions before FirstScroll changes, so it reflects
			// the move after snapping.
			toMove = GetStart(FirstScroll) + ScrollOffset - GetStart(newFirstScroll) - elPos;
			
			// FirstScroll is set first because SetScrollOffset clamps against the length of the
			// new first element.
			FirstScroll = newFirstScroll;
			ScrollOffset = elPos;

			return toMove;
		}
		/// <summary>
		/// Only in Smart mode with no partial offset: it picks Pixel when the first element or its
		/// predecessor is longer than the scroll window, since element steps would then skip
		/// content, and Element otherwise.
		/// </summary>
		public void AdjustScrollMode()
		{
			if(ScrollMode == GridScrollMode.Smart && ScrollOffset == 0)
			{
				if(GetLength(FirstScroll) > ScrollableWindowSegment.Length)
					CurrentScrollMode = GridScrollMode.Pixel;
				else if(FirstScroll > ScrollStartElement)
				{
					if(GetLength(FirstScroll - 1) > ScrollableWindowSegment.Length)
						CurrentScrollMode = GridScrollMode.Pixel;
					else 
						CurrentScrollMode = GridScrollMode.Element;
				}
				else
					CurrentScrollMode = GridScrollMode.Element;
			}
		}

		/// <summary>
		/// Binary search in scroll coordinates for the element containing pos, with offset set to
		/// pos inside it. Returns -1 when nothing is scrollable, the first scrollable element for
		/// pos &lt;= 0, and the last element, with offset capped at its length, for pos at or past
		/// its start. Example: one header, defLength 30, pos 75 gives element 3, offset 15.
		/// </summary>
		public int GetElementFromPos(long pos, out int offset)
		{
			offset = 0;
			if(count <= HeadersElCount + frozen.Count)
				return -1;

			if(pos <= 0)
				return HeadersElCount + frozen.Count;

			int start = 0, end = count - 1;
			
			long distEnd = GetStart(end);
			long lengthEnd = GetLength(end);
			if(pos >= distEnd) 
			{
				start = end;
				offset = (int)Math.Min(lengthEnd, pos - distEnd);
				return start;
			}

			int left  = HeadersElCount + frozen.Count;
			int right = end;
			int mid   = left + (right - left) / 2;

			for(;;)
			{
				long distMid = GetStart(mid);

				if(distMid == pos)
				{
					start = mid;
					break;
				}

				long distRight = GetDistance(mid, right);

				if(distRight + distMid == pos)
				{
					start = right;
					break;
				}

				if(pos > distMid && pos < (distRight + distMid))
				{
					if(right - mid == 1) 
					{
						start = mid;
						offset = (int)(pos - distMid);
						break;
					}
					left = mid;
					mid = left + (right - left) / 2;
				}
				else 
				{
					right = mid;
					mid = left + (right - left) / 2;
				}
			}

			return start;
		}

		/// <summary>
		/// Rounds the magnitude to the nearest multiple of ScrollStep, with halves rounded up, and
		/// keeps the sign. Example: step 10 and -47 give 40 + 10, so -50.
		/// </summary>
		public long AdjustScrollToStep(long toScroll)
		{
			if(toScroll == 0)
				return 0;

			int sign = (int)(toScroll/Math.Abs(toScroll));
			long whole = (long)Math.Abs(toScroll)/ScrollStep*ScrollStep;
			int rest = (double)(Math.Abs(toScroll)%ScrollStep)/ScrollStep < 0.5 ? 0 : ScrollStep;
			return sign * (whole + rest);
		}

		public long ScrollLineLeft()
		{
			// A Smart axis returns to Element mode once the previous element fits in the visible
			// scroll area.
			if(CurrentScrollMode == GridScrollMode.Pixel 
				&& ScrollMode == GridScrollMode.Smart 
				&& ScrollOffset == 0
				&& FirstScroll > ScrollStartElement)
			if(GetLength(FirstScroll - 1) <= VisibleScrollSegment.Length)
					CurrentScrollMode = GridScrollMode.Element;

			if(CurrentScrollMode == GridScrollMode.Element 
				&& FirstScroll <= HeadersElCount + Frozen.Count)
				return 0;

			// Moves by the previous element's length or by one step.
			long toMove = CurrentScrollMode == GridScrollMode.Element 
				? GetLength(FirstScroll - 1) 
				: ScrollStep;

			toMove = Move(toMove);

			return toMove;
		}

		public long ScrollLineRight()
		{
			// A Smart axis returns to Element mode once the current first element fits in the
			// visible scroll area.
			if(CurrentScrollMode == GridScrollMode.Pixel
				&& ScrollMode == GridScrollMode.Smart 
				&& ScrollOffset == 0)
					if(GetLength(FirstScroll) <= VisibleScrollSegment.Length)
						CurrentScrollMode = GridScrollMode.Element;
							
			if(CurrentScrollMode == GridScrollMode.Element 
				&& FirstScroll >= Count - 1)
				return 0;

			long toMove = CurrentScrollMode == GridScrollMode.Element 
				? GetLength(FirstScroll) 
				: ScrollStep;

			toMove = Move(-toMove);

			return toMove;
		}

		public long ScrollPageLeft()
		{
			// Page scrolling always uses Element mode on a Smart axis.
			if(CurrentScrollMode == GridScrollMode.Pixel && ScrollMode == GridScrollMode.Smart)
				CurrentScrollMode = GridScrollMode.Element;

			long toMove;

			int win = (int)ScrollableWindowSegment.Length;
			if(CurrentScrollMode == GridScrollMode.Pixel)
				toMove = (int)AdjustScrollToStep(win);
			else 
			{
				// Adds whole preceding elements, starting from the current offset, while they fit
				// in the window; one that alone does not fit is still moved past. Example: window
				// 100, offset 0, preceding 30, 30, 50 gives 60.
				int start = HeadersElCount + frozen.Count;
				toMove = ScrollOffset;
				for(int i = FirstScroll - 1; i >= start; i--)
				{
					int l = GetLength(i);
					if(toMove + l > win)
					{
						if(i != FirstScroll - 1)
							break;
						
						toMove += l;
						break;
					}

					toMove += l;
				}
			}
			
			toMove = Move(toMove);

			return toMove;
		}

		public long ScrollPageRight()
		{
			if(CurrentScrollMode == GridScrollMode.Pixel && ScrollMode == GridScrollMode.Smart)
				CurrentScrollMode = GridScrollMode.Element;

			long toMove;

			int win = (int)ScrollableWindowSegment.Length;
			if(CurrentScrollMode == GridScrollMode.Pixel)
				toMove = (int)AdjustScrollToStep(win);
			else 
			{
				// Adds the visible part of FirstScroll and then the following elements while they
				// fit; an oversized first element is still moved past.
				toMove = 0;
				for(int i = FirstScroll; i < count; i++)
				{
					int l = GetLength(i);
					if(i == FirstScroll)
						l -= ScrollOffset;

					if(toMove + l > win)
					{
						if(i != FirstScroll)
							break;
						
						toMove += l;
						break;
					}

					toMove += l;
				}
			}
			
			toMove = Move(-toMove);

			return toMove;	
		}

		public long ScrollThumbTrack(int newPos)
		{
			if(CurrentScrollMode == GridScrollMode.Pixel && ScrollMode == GridScrollMode.Smart)
				CurrentScrollMode = GridScrollMode.Element;

			// Converts the bar position to pixels with scrollScale from the last SetScrollInfo.
			// Example: scale 2.0 and position 150 give 300.
			int newScrollIn = (int)(newPos * scrollScale);
			int scrollIn = (int)ScrollOrigin;
			if(newScrollIn == scrollIn)
				return 0;

			long toMove = scrollIn - newScrollIn;
			
			if(CurrentScrollMode == GridScrollMode.Pixel)
				toMove = (int)AdjustScrollToStep(toMove);

			toMove = Move(toMove);
			
			// In Element mode a leftover offset is folded into the returned distance and cleared,
			// so the first element ends aligned.
			if(CurrentScrollMode == GridScrollMode.Element && ScrollOffset != 0 && toMove != 0)
			{
				toMove += ScrollOffset;
				ScrollOffset = 0;
			}

			return toMove;
		}
		
		public GridAction GetResizeAction(int pos)
		{
			if(!bAllowResize)
				return GridAction.None;

			int totalOffset = 0;
			int offset;

			GridSegment seg = new GridSegment(0, 0);
			VisibleElementsIterator it = new VisibleElementsIterator(this);

			int el;
			// Sums the visible lengths to get each right edge; pos strictly within ResizeThreshold
			// of an edge means Resize. The last element gets no margin to the right. Example:
			// threshold 3 and edge 90 accept 88..92, or 88..89 for the last element.
			while((el = it.GetNext(ref seg, out offset)) >= 0)
			{
				totalOffset += GetLength(el) - offset;
				if(pos > (totalOffset - ResizeThreshold) && pos < (totalOffset + (el < count - 1 ? ResizeThreshold : 0)))
					return GridAction.Resize;
			}

			return GridAction.None;
		}
		
		public int FromPoint(int pos)
		{
			GridSegment seg = new GridSegment(0, 0);
			VisibleElementsIterator it = new VisibleElementsIterator(this);

			int offset;
			int el;
			while((el = it.GetNext(ref seg, out offset)) >= 0)
			{
				// The iterator's segment includes the hidden offset, so it is trimmed to the
				// visible part before the hit test.
				seg.Start += offset;
				seg.Length -= offset;
				if(seg.Contains(pos))
					return el;
			}

			return -1;
		}

		public bool IsVisible(int elNum)
		{
			return GetElementVisibleSegment(elNum).Length > 0;
		}

		public GridSegment GetElementVisibleSegment(int elNum)
		{
			GridSegment seg = new GridSegment(0, 0);
			VisibleElementsIterator it = new VisibleElementsIterator(this);

			int offset;
			int el;
			while((el = it.GetNext(ref seg, out offset)) >= 0)
			{
				if(el != elNum)
					continue;
				
				// Also cuts the part past clientLength; an element that is not on screen gives an
				// empty segment.
				int hidden = (int)(seg.Start + seg.Length) - clientLength;
				seg.Start += offset;
				seg.Length -= offset + (hidden > 0 ? hidden : 0);

				return seg;
			}

			return new GridSegment(0, 0);
		}

		/// <summary>
		/// Picks the element whose edge is being dragged: a hit in the left half of an element
		/// picks the previous one. For a partly hidden first element, a hit before its last
		/// minLength pixels picks the last frozen or header element instead. Returns -1 when pos
		/// hits nothing.
		/// </summary>
		public int GetResized(int pos)
		{
			int resizedCol = FromPoint(pos);
			
			if(resizedCol >= 0)
			{
				GridSegment seg = GetElementSegment(resizedCol);
				int curStart = (int)seg.Start;
				int curEnd = (int)(curStart + seg.Length);

				if(frozen.Contains(resizedCol) && resizedCol == frozen.FirstScroll && frozen.ScrollOffset != 0)
				{
					if(pos < curEnd - minLength)
						resizedCol = headersElCount - 1;
				}
				else if(resizedCol == FirstScroll && ScrollOffset != 0) 
				{
					if(pos < curEnd - minLength)
						resizedCol = frozen.Count > 0 ? frozen.Start + frozen.Count - 1 : headersElCount - 1;
				} 
				else 
				{
					int bm = pos - curStart;
					int em = curEnd - pos;
					if(bm < em && resizedCol > 0)
						resizedCol--;
				}
			}
			
			return resizedCol;
		}
		public int GetStartResize(int pos, ref GridSegment seg)
		{
			seg.Start = 0;
			seg.Length = 0;

			int resizedCol = GetResized(pos);

			if(resizedCol < 0)
				return -1;

			// Adding the offset moves a partly hidden first element's start to the start of its
			// visible part.
			int resizedColStart = (int)GetRealStart(resizedCol);
			if(frozen.Contains(resizedCol) && resizedCol == frozen.FirstScroll)
				resizedColStart += frozen.ScrollOffset;
			else if(resizedCol == FirstScroll)
				resizedColStart += ScrollOffset;

			// The new edge may range from minLength past that start to the client end.
			seg.Start = resizedColStart + minLength;
			seg.Length = Math.Max(0, ClientLength - resizedColStart - minLength);

			return resizedCol;
		}
		
		public bool ResetFrozen()
		{
			// Unfreezes the block and moves scrolling back to frozen.FirstScroll if a block
			// existed; returns true if there was a frozen block or a nonzero offset.
			bool bHasScroll = frozen.Count > 0;
			firstScroll = frozen.Count != 0 ? frozen.FirstScroll : firstScroll;
			if(scrollOffset > 0)
				bHasScroll = true;
			scrollOffset = 0;
			frozen.Reset();

			return bHasScroll;
		}
		
		/// <summary>
		/// Returns a distance in Move's convention: positive for elements before FirstScroll (or
		/// FirstScroll itself when offset), negative for elements past the right edge, 0 for
		/// headers or fully visible ones.
		/// </summary>
		public int MakeVisible(int elNum)
		{
			if(InHeader(elNum))
				return 0;

			GridSegment v = GetElementVisibleSegment(elNum);
			if(v.Length == GetLength(elNum))
				return 0;

			if(elNum == FirstScroll)
				return ScrollOffset;
			
			if(elNum < FirstScroll)
				return (int)GetDistance(elNum, FirstScroll) + ScrollOffset;

			int diff = GetLength(elNum);
			// hidden is how far the end spills past the client, or the start only when the element
			// is at least as long as the scroll area. Whole elements from FirstScroll are summed
			// until the sum exceeds it. Example: hidden 40, elements 30, 30 give -60.
			int hidden = (int)GetRealStart(elNum) + (diff >= VisibleScrollSegment.Length ? 0 : diff) - ClientLength;

			int toScroll = 0;
			if(hidden > 0)
				for(int i = FirstScroll; i < count; i++)
				{
					toScroll += GetLength(i);
					if(i == FirstScroll)
						toScroll -= ScrollOffset;

					if(toScroll <= hidden)
						continue; 
					else
						break;
				}

			return - toScroll;
		}
		
		public void Insert(int pos)
		{
			// Header positions are ignored. Otherwise sized is asked to make room at pos, and
			// selected indexes at or after pos shift up by one.
			if(InHeader(pos))
				return;
			
			count++;
			sized.MakePlaceForElement(pos);

			for(int i = 0; i < selected.Count; i++)
				if(selected[i] >= pos)
					selected[i] += 1;

			// firstScroll follows an insert before it so the view stays on the same element.
			if(pos <= firstScroll)
				firstScroll++;
		}
		public void Delete(int elNum)
		{
			if(InHeader(elNum))
				return;

			// The element's override and selection go, later selected indexes shift down, and
			// firstScroll is clamped to the new last element.
			count--;
			sized.RemoveElement(elNum);
			selected.Detach(elNum);
			for(int i = 0; i < selected.Count; i++)
				if(selected[i] > elNum)
					selected[i] -= 1;
			firstScroll = Math.Min(firstScroll, count - 1);
		}
		
		/// <summary>
		/// Scales every element, headers included, so the lengths fill clientLength: all but the
		/// last are truncated after scaling and the last gets the remainder. Example: client 100
		/// and 30, 30, 30 give 33, 33, 34.
		/// </summary>
		public void AdjustElementsToClient()
		{
			scrollOffset = 0;

			// рассчитать сумму всех длин
			int allLength = 0;
			for(int i = 0; i < count; i++)
			{
				int len = GetLength(i);
				allLength += len;
			}
			
			if(allLength > 0 && ClientLength > 0)
			{
				// если сумма = 0 то ничего не корректировать
				// если клиент = 0 то ничего не корректировать
				double ratio = (double)ClientLength / allLength;

				// скорректировать все длины
				allLength = 0;
				for(int i = 0; i < count; i++)
				{
					if(i < count - 1)
					{
						int len = GetLength(i);
						len = (int)(len * ratio);
						SetLength(i, len);
						allLength += len;
					}
					else
					{
						// последний
						int len = Math.Max(0, ClientLength - allLength);
						SetLength(i, len);
					}
				}
			}
		}
	}

	/// <summary>
	/// Yields every element in index order with cumulative starts from 0 and no offset, then -1.
	/// </summary>
	public class AllElementsIterator : GridElementsIterator
	{
		public AllElementsIterator(SimpleGridDimention aDimention)
			: base (aDimention)
		{
			pos = 0;
		}
		
		public override int GetNext(ref GridSegment seg, out int offset)
		{
			offset = GetOffset(pos);
			
			if(pos == dimention.Count)
				return -1;

			seg.Start = sum;
			seg.Length = dimention.GetLength(pos);
            sum += (int)seg.Length;
			
			int el = pos;
			pos++;

			return el;
		}

		public override int GetOffset(int pos)
		{
			return 0;
		}
	}

	/// <summary>
	/// Yields elements in screen order: the headers, then the frozen block from frozen.FirstScroll,
	/// then the elements from FirstScroll on, stopping once the visible length reaches the client
	/// end.
	/// </summary>
	public class VisibleElementsIterator : GridElementsIterator
	{
		public VisibleElementsIterator(SimpleGridDimention aDimention)
			: base (aDimention)
		{
		}

		public override int GetNext(ref GridSegment seg, out int offset)
		{
			// Computed before the end check so the out parameter is set even when -1 is returned.
			offset = GetOffset(pos);
			
			if(sum >= dimention.ClientLength || pos == dimention.Count)
				return -1;

			// The segment starts before sum by the hidden offset, while sum advances only by the
			// visible part.
			seg.Start = sum - offset;
			seg.Length = dimention.GetLength(pos);
			sum += (int)seg.Length - offset;

			int el = pos;
            pos++;
			
			// After the last header, jumps to the first visible frozen element, or to FirstScroll
			// when nothing is frozen.
			if(pos == dimention.HeadersElCount) 
			{	
				if(dimention.Frozen.Count != 0)
					pos = dimention.Frozen.FirstScroll;
				else 
					pos = dimention.FirstScroll;
			}
			// After the last frozen element, jumps to FirstScroll.
			if(dimention.Frozen.Count != 0 && pos == dimention.Frozen.Start + dimention.Frozen.Count)
				pos = dimention.FirstScroll;

			return el;
		}

		public override int GetOffset(int pos)
		{
			int offset = 0;

			if(dimention.Frozen.Count != 0 && pos == dimention.Frozen.FirstScroll)
				offset = dimention.Frozen.ScrollOffset;

			// Checked after the frozen case, so the main scroll offset wins if both refer to the
			// same index.
			if(pos == dimention.FirstScroll)
				offset = dimention.ScrollOffset;

			return offset;
		}
	}

}
