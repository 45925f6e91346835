/*
 * Hit-testing and rendering for a presentation diagram. The position-info classes record what lies
 * under a point: a logical position, a grid cell, the object hit and its active area. The
 * converter holds a draw state built from the diagram's own, a zoom state over it, a device-pixel
 * scroll position, and a list of active areas that is rebuilt whenever the zoom changes. Bitmap
 * and metafile exports save the coordinate systems and scroll position, rescale them for
 * DevicePixelRatio, draw, then restore them in a finally block. Draw and DrawUsingScroll turn the
 * device rectangle into a logical one, widen it by one unit and render only the objects that touch
 * it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using QuanoLix;
using Newtonsoft.Json.Linq;

namespace PrideRen
{
	/// <summary>
	/// Describes one spot in the diagram. Column is cellPosition.X and Row is cellPosition.Y. A new
	/// instance has cell (0,0), so it is not Nowhere until a coordinate is set to -1.
	/// </summary>
	public class AlfaDiagramPositionInfo
	{
		protected AlfaDiagramObject item = null;
		protected AlfaItemActiveArea area = null;
		protected AlfaDPoint position = AlfaDPoint.Empty;
		protected Point cellPosition = Point.Empty;

		public AlfaDiagramPositionInfo()
		{
		}

		public AlfaDiagramPositionInfo(AlfaDiagramPositionInfo aSource)
		{
			this.position = aSource.position;
			this.cellPosition = aSource.cellPosition;
			this.item = aSource.item;
			this.area = aSource.area;
		}

		public int Row
		{
			get { return this.cellPosition.Y; }
			// This writes straight into the field, because cellPosition is a field and not a copy
			// returned by a property.
			set { this.cellPosition.Y = value; }
		}

		public int Column
		{
			get { return this.cellPosition.X; }
			set { this.cellPosition.X = value; }
		}

		public AlfaDPoint Position
		{
			get { return this.position; }
			set { this.position = value; }
		}

		public Point CellPosition
		{
			get { return this.cellPosition; }
			set { this.cellPosition = value; }
		}

		public AlfaDiagramObject Item
		{
			get { return this.item; }
			set { this.item = value; }
		}

		public AlfaItemActiveArea Area
		{
			get { return this.area; }
			set { this.area = value; }
		}

		public bool IsEmpty
		{
			get
			{
				// Only the item is checked, so an instance with an Area but no Item still counts
				// as empty; GetInfoFromPoint can produce exactly that.
				return (this.item == null);
			}
		}

		public bool IsSubmitArea
		{
			get
			{
				return (this.area != null && this.area.Submit); 
			}
		}

		public string AreaName
		{
			get
			{
				// With no area this returns an empty string rather than null.
				if (this.area == null)
					return "";
				else
					return this.area.Name;
			}
		}

		public bool Nowhere
		{
			get
			{
				// Either coordinate at -1 is enough; for example (3,-1) counts as Nowhere.
				return (this.cellPosition.X == -1 || this.cellPosition.Y == -1);
			}
		}

		public void Set(AlfaDiagramPositionInfo from)
		{
			this.cellPosition = from.cellPosition;
			this.Position = from.Position;
			this.item = from.item;
			this.area = from.area;
		}

		/// <summary>
		/// Unlike Set, this leaves item and area as they were.
		/// </summary>
		public void SetPosition(AlfaDiagramPositionInfo from)
		{
			this.cellPosition = from.cellPosition;
			this.Position = from.Position;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is AlfaDiagramPositionInfo))
				return false;
			
			AlfaDiagramPositionInfo info= (AlfaDiagramPositionInfo) obj;
			// Position and area are ignored, so two infos with the same cell and item are equal
			// even when their areas differ.
			return (this.cellPosition == info.cellPosition && this.item == info.item);
		}

		public override int GetHashCode()
		{
			// A constant keeps equal instances hashing alike whichever fields Equals compares, but
			// every instance falls into the same hash bucket.
			return 0;
		}
	}


	/// <summary>
	/// TopLeft and BottomRight are two views of one flag, so setting either one sets the other to
	/// its opposite. Enabled starts false and Rectangle starts empty.
	/// </summary>
	public class AlfaDiagramResizePositionInfo : AlfaDiagramPositionInfo
	{
		private bool bEnabled = false;
		private bool bTopLeft = true;
		private RectangleF rectangle = RectangleF.Empty;

		public AlfaDiagramResizePositionInfo(bool aTopLeft)
			: base()
		{
			this.bTopLeft = aTopLeft;
		}

		public bool TopLeft
		{
			get { return this.bTopLeft; }
			set { this.bTopLeft = value; }
		}

		public bool BottomRight
		{
			get { return !this.bTopLeft; }
			set { this.bTopLeft = !value; }
		}

		public bool Enabled
		{
			get { return this.bEnabled; }
			set { this.bEnabled = value; }
		}

		public RectangleF Rectangle
		{
			get { return this.rectangle; }
			set { this.rectangle = value; }
		}
	}

	public class AlfaDiagramLinkPositionInfo : AlfaDiagramPositionInfo
	{
		/// <summary>
		/// The link target starts as a separate empty info, and the copy constructor fills only the
		/// source (base) fields, so Target stays empty until it is assigned.
		/// </summary>
		protected AlfaDiagramPositionInfo target = new AlfaDiagramPositionInfo();

		public AlfaDiagramLinkPositionInfo()
		{
		}

		public AlfaDiagramLinkPositionInfo(AlfaDiagramPositionInfo aSource) : base(aSource)
		{
		}

		public AlfaDiagramPositionInfo Target
		{
			get { return this.target; }
			set { this.target = value; }
		}
	}

	public class PresentationDiagramConverter : ImageConverterBase
	{
		private AlfaPresentationDiagram poDiagram;
		protected AlfaDiagramZoomState zoomState;
		private AlfaDiagramDrawState state;
		protected AlfaDiagramObjectArray objectsToDraw;
		/// <summary>
		/// These three fields form a single snapshot slot written by SaveCoordinateSystemState and
		/// read by RestoreCoordinateSystemState; a second save before the restore overwrites the
		/// first.
		/// </summary>
		protected AlfaCoordinateSystem svCurr;
		protected AlfaCoordinateSystem svBase;
		protected Color backColor = Color.White;
		protected AlfaItemActiveAreaArray areas = new AlfaItemActiveAreaArray();
		/// <summary>
		/// Device-pixel offset of the visible top-left corner inside the virtual size, kept between
		/// 0 and the virtual width and height.
		/// </summary>
		protected Point currScrollPosition = new Point (0, 0);
		protected bool bAntiAliasing = true;
		/// <summary>
		/// Any value other than 1 makes ChangeCoordinateSystemStateAndDrawRect scale the extent,
		/// the rectangle and the scroll position during export.
		/// </summary>
		protected float devicePixelRatio = 1.0f;
		protected Point svCurrScrollPos = Point.Empty;
		protected bool bUpdateActiveAreas = true;

		public PresentationDiagramConverter(AlfaPresentationDiagram aPODiagram, bool updateActiveAreas = true) : base()
		{
			this.bUpdateActiveAreas = updateActiveAreas;
			this.poDiagram = aPODiagram;
			this.state = new AlfaDiagramDrawState(poDiagram.DrawState);
			this.zoomState = new AlfaDiagramZoomState(this.state);
			// Zoom factors become integer percents, so Min 0.25, Step 0.25 and Max 4 become 25, 25
			// and 400.
			this.zoomState.SetStepZooming((int)(poDiagram.Zoom.Min * 100), (int)(poDiagram.Zoom.Step * 100), (int)(poDiagram.Zoom.Max * 100));
			// Assigning through the property runs the whole zoom path, so the active areas are
			// built before the first draw; the scroll position is still (0,0) at this point.
			this.ZoomScaling = (int)(poDiagram.Zoom.Factor * 100);
		}

		public float DevicePixelRatio 
		{
			get { return this.devicePixelRatio; }
			set { this.devicePixelRatio = value; }
		}

		public AlfaDiagramObjectArray ObjectsToDraw
		{
			get { return this.objectsToDraw; }
			set { this.objectsToDraw = value; }
		}

		public bool Antialiasing
		{
			get { return this.bAntiAliasing; }
			set { this.bAntiAliasing = value; }
		}

		public Point CurrScrollPosition
		{
			get { return this.currScrollPosition; }
			set { this.currScrollPosition = value; }
		}

		public AlfaDiagramDrawState State
		{
			get { return this.state; }
		}

		public AlfaItemActiveAreaArray Areas
		{
			get { return this.areas; }
		}


		public int ZoomScaling
		{
			get { return this.zoomState.ZoomSize; }
			set
			{
				// The logical point at the top-left is taken before the zoom changes and turned
				// back into device pixels afterwards, so the same content stays in the corner,
				// clamped to the new virtual size.
				AlfaDPoint currPoint = GetTopLeftLogPoint();
				this.zoomState.SetZoomScaling(value);
				if (this.bUpdateActiveAreas)
					UpdateActiveAreas();
				AdjustSelectionArea();
				UpdateScrollState(currPoint);
			}
		}

		public void ZoomToFactor(float aFactor)
		{
			// The cast truncates, so a factor of 0.755 gives 75.
			this.ZoomScaling = (int)(aFactor * 100);
		}

		private AlfaDPoint GetTopLeftLogPoint()
		{
			// A negated scroll origin makes device (0,0) map to the scrolled corner; for example
			// scroll (200,100) gives origin (-200,-100). The origin goes back to zero afterwards
			// because the other conversions assume it is zero.
			this.state.CurrCS.Origin = new AlfaDPoint(-this.currScrollPosition.X, -this.currScrollPosition.Y);
			AlfaDPoint logPos = this.state.ToLogPoint(new Point(0, 0));
			this.state.CurrCS.Origin = new AlfaDPoint(0, 0);
			return logPos;
		}

		private void UpdateScrollState(AlfaDPoint currPos)
		{
			// Each axis is clamped to the range 0 to the virtual width or height at the current
			// zoom.
			Point devPos = this.state.ToDevPoint(currPos);
			Size virtSize = GetVirtualSize();
			if (devPos.X < 0)
				devPos.X = 0;
			if (devPos.X > virtSize.Width)
				devPos.X = virtSize.Width;

			if (devPos.Y < 0)
				devPos.Y = 0;
			if (devPos.Y > virtSize.Height)
				devPos.Y = virtSize.Height;

			this.currScrollPosition = devPos;
		}
		/// <summary>
		/// Keeps the scroll position plus the control size inside the virtual size, then floors it
		/// at zero. Example: virtual 1000x800, control 400x300, scroll (900,100): the far corner
		/// (1300,400) is clamped to X 1000, which gives (600,100). A control larger than the
		/// virtual size gives 0 on that axis.
		/// </summary>
		public void AdjustScrollPosition(Size aControlSize)
		{
			Size virtSize = GetVirtualSize();
			Point currPos = this.currScrollPosition;

			currPos.Offset(aControlSize.Width, aControlSize.Height);
			if (currPos.X > virtSize.Width)
				currPos.X = virtSize.Width;
			if (currPos.Y > virtSize.Height)
				currPos.Y = virtSize.Height;
			
			currPos.Offset(-aControlSize.Width, -aControlSize.Height);
			if (currPos.X < 0)
				currPos.X = 0;
			if (currPos.Y < 0)
				currPos.Y = 0;

			this.currScrollPosition = currPos;
		}

		public AlfaItemActiveArea GetArea(int anId)
		{
			// The search runs from the end, so when several areas match, the one added last wins;
			// null means no match.
			for (int i = this.areas.Count-1; i >= 0; i--)
			{
				AlfaItemActiveArea area = this.areas[i];
				if (area.Id == anId)
					return area;
			}

			return null;
		}

		public AlfaItemActiveArea GetArea(AlfaReference aRef)
		{
			for (int i = this.areas.Count-1; i >= 0; i--)
			{
				AlfaItemActiveArea area = this.areas[i];
				if (area.Reference.Equals(aRef))
					return area;
			}

			return null;
		}

		public AlfaItemActiveArea GetArea(AlfaItemActiveArea anArea)
		{
			// Both the reference and the rectangle must match, which finds this converter's
			// current instance of an area that may come from an earlier list.
			if (anArea == null)
				return null;

			for (int i = this.areas.Count-1; i >= 0; i--)
			{
				AlfaItemActiveArea area = this.areas[i];
				if (area.Reference.Equals(anArea.Reference) && area.Rect == anArea.Rect)
					return area;
			}

			return null;
		}

		public void DrawUsingScroll(AlfaGraphics aGraphics, Rectangle rc)
		{
			// Scrolling is applied by moving the origin; it is reset to zero at the end of the
			// method.
			this.state.CurrCS.Origin = new AlfaDPoint(-this.currScrollPosition.X, -this.currScrollPosition.Y);
			Size size = this.poDiagram.Size;
			// The page size is turned into millimetres before it is mapped to device pixels.
			size = AlfaDiagram.ConvertToMillimeter(size, this.poDiagram.FormatSizeUnit);
			AlfaDRect docRect = new AlfaDRect(new Point(0, 0), size);
			docRect = this.state.ToDevDoubleRect(docRect);
			// The extra pixel matches the +1 that GetVirtualSize adds.
			docRect.Height++;
			docRect.Width++;
			docRect.InflatedRound();
			Rectangle rcDoc = (Rectangle)docRect;
			// The background covers all of rc, so the area outside the page is painted too, but
			// only objects inside the page rectangle are drawn.
			DrawBackground(aGraphics, rc);
			Rectangle rcIntersect = Rectangle.Intersect(rcDoc, rc);
			if (rcIntersect.Width > 0 && rcIntersect.Height > 0) 
			{
				Region oldClip = aGraphics.Clip;
				aGraphics.IntersectClip(rcIntersect);
				// The logical area comes from rc, not from the intersection, and is widened by one
				// unit so that objects lying on the edge still pass Touches.
				AlfaDRect logRect = this.state.ToLogRect(rc);
				logRect.Inflate(1, 1);
				this.state.SetGraphics(aGraphics);
				DrawObjects(logRect);
				this.state.RestoreGraphics();
				// The saved clip region replaces the temporary one and is then disposed.
				aGraphics.SetClip(oldClip, System.Drawing.Drawing2D.CombineMode.Replace);
				oldClip.Dispose();
			}
			this.state.CurrCS.Origin = new AlfaDPoint(0, 0);
		}

		public void Draw(AlfaGraphics aGraphics, Rectangle rc)
		{
			// No scroll offset or clipping is used here; objects are drawn with whatever origin
			// the state currently has.
			this.state.SetGraphics(aGraphics);
			DrawBackground(aGraphics, rc);
			AlfaDRect logRect = this.state.ToLogRect(rc);
			logRect.Inflate(1, 1);
			DrawObjects(logRect);
			this.state.RestoreGraphics();
		}

		public void DrawBackground(AlfaGraphics aGraphics, Rectangle rc)
		{
			Brush brush = new SolidBrush(this.backColor);
			aGraphics.FillRectangle(brush, rc);
			brush.Dispose();
		}

		private void DrawObjects(AlfaDRect logrc)
		{
			AlfaDiagram diag = this.poDiagram?.Diagram;
			if (diag == null)
				return;
			// ObjectsToDraw, when set, limits drawing to that subset; otherwise every diagram
			// object is considered. Objects are drawn in array order, so later objects paint over
			// earlier ones.
			AlfaDiagramObjectArray objArray = this.objectsToDraw;
			if (objArray == null)
				objArray = diag.Objects;

			DiagramGraphicsRenderer renderer = new DiagramGraphicsRenderer(state);
			
			for (int i = 0; i < objArray.Count; i++)
			{
				AlfaDiagramObject obj = objArray[i];
				
				if (obj.Touches(logrc))
					renderer.DrawObject(obj.Shape);
			}
		}

		public Size GetVirtualSize()
		{
			if (this.poDiagram != null)
			{
				// Pixel-unit diagrams use the zoom state's scaled size directly; other units go
				// through millimetres and the draw state, then get one extra pixel and are rounded
				// up.
				if (this.poDiagram.FormatSizeUnit == AlfaDiagramFormatSizeUnit.Pixel)
				{
					return this.zoomState.GetZoomedSize(poDiagram.Size);
				}

				Size size = poDiagram.Size;

				size = AlfaDiagram.ConvertToMillimeter(size, poDiagram.FormatSizeUnit);

				AlfaDSize DevSize = new AlfaDSize(size);
				DevSize = state.ToDevDoubleSize(DevSize);
				DevSize.Width++;
				DevSize.Height++;

				return AlfaDSize.Ceiling(DevSize);
			}

			// With no diagram the size is zero.
			return new Size (0, 0);
		}

		public void CreateActiveAreas()
		{
			this.areas.Clear();
			if (this.poDiagram.Diagram == null)
				return;

			UpdateActiveAreas();
		}

		/// <summary>
		/// The diagram fills the list with device-space rectangles inside the virtual size, which
		/// GetInfoFromPoint tests against device points; the ref rectangle is not read afterwards.
		/// </summary>
		public void UpdateActiveAreas()
		{
			this.areas.Clear();
			AlfaDiagram diag = this.poDiagram.Diagram;
			if (diag == null)
				return;

			Size size = GetVirtualSize();
			Rectangle Rect = new Rectangle (new Point (0, 0), size);
			diag.GetActiveAreas(ref Rect, this.areas);
		}

		/// <summary>
		/// Only the first area whose Id matches is used, and only when SelectedArea is a
		/// TorlafenItemActiveArea.
		/// </summary>
		private void AdjustSelectionArea()
		{
			// This copies the rebuilt rectangle into the selection so it matches the areas at the
			// new zoom.
			if (this.poDiagram.SelectedArea == null)
				return;

			for (int i = 0; i < this.areas.Count; i++)
			{
				AlfaItemActiveArea area = this.areas[i];
				if (area.Id == this.poDiagram.SelectedArea.Id && this.poDiagram.SelectedArea is AlfaItemActiveArea)
				{
					((AlfaItemActiveArea) this.poDiagram.SelectedArea).Rect = area.Rect;
					return;
				}
			}
		}

		public bool SetAreaInFocus(AlfaItemActiveArea anArea)
		{
			if (anArea == null)
				return false;
			
			Point anAreaLoc = anArea.Rect.Location;
			// The area's device location becomes a logical point, which is shifted by two logical
			// units and made the new top-left, subject to the usual clamping.
			AlfaDPoint anAreaInLogCoord = this.state.ToLogPoint(anAreaLoc);
			anAreaInLogCoord.Offset(-2, -2); //Shift selection marker
			this.UpdateScrollState(anAreaInLogCoord);
			return true;
		}

		public AlfaDiagramPositionInfo GetInfoFromPoint(Point point)
		{
			AlfaDiagramPositionInfo info = new AlfaDiagramPositionInfo();
			// The point is treated as unscrolled device space, as is each area rectangle.
			AlfaDPoint logPt = this.state.ToLogPoint(point);
			info.Position = logPt;
			
			// The search runs from the end so that the last-added, topmost area wins.
			for (int i = this.areas.Count-1; i >= 0; i--)
			{
				AlfaItemActiveArea area = this.areas[i];
				if (area.Rect.Contains(point))
				{
					info.Area = area;
					break;
				}
			}

			if (info.Area != null)
			{
				AlfaDiagram diag = this.poDiagram.Diagram;
				if (diag != null)
				{
					AlfaDiagramObjectArray arr = diag.Objects;
					// The object is found by matching its UniqueId to the area Id, also from the
					// end. If none matches, Item stays null while Area is set. CellPosition is
					// left at (0,0).
					for (int i = arr.Count-1; i >= 0; i--)
					{
						AlfaDiagramObject obj = arr[i];
						if (obj.UniqueId == info.Area.Id)
						{
							info.Item = obj;
							break;
						}
					}
				}
			}
			
			return info;
		}

		public AlfaPOImage GetBitmapUsingScroll(Size aDevSize)
		{
			Bitmap bmp = null;
			Graphics graph = null; 
			Size sizeImage = aDevSize;
			// A zero or negative size returns a 1x1 transparent image before any state is saved.
			if (sizeImage.Width <= 0 || sizeImage.Height <= 0)
				return CreateFallbackImage();

			SaveCoordinateSystemState();

			try
			{
				// Example: 800x600 becomes 801x601, and with DevicePixelRatio 2 the bitmap becomes
				// 1602x1202.
				sizeImage.Width++;
				sizeImage.Height++;
				Rectangle rect = new Rectangle(0, 0, sizeImage.Width, sizeImage.Height);

				try
				{
					rect = ChangeCoordinateSystemStateAndDrawRect(rect);
					bmp = new Bitmap(rect.Width, rect.Height);
				}
				catch (Exception anException)
				{
					LogHelper.WriteDebug(LogSubjects.Diagram, anException.Message, anException);
					// Any failure while scaling or allocating is logged and replaced by the
					// too-large-image exception, and the finally block still restores the
					// coordinate state.
					throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
				}
				graph = Graphics.FromImage(bmp);

				if (this.bAntiAliasing)
				{
					graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				}

				graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

				AlfaGraphics g = new AlfaGraphics(graph);
				DrawUsingScroll(g, rect);
			}
			finally
			{
				if (graph != null)
					graph.Dispose();
				RestoreCoordinateSystemState();
			}
			
			return new AlfaPOImage(bmp);
		}

		private AlfaPOImage CreateFallbackImage()
		{
			Bitmap bmp = null;
			Graphics graph = null;
			try
			{
				// A 1x1 image filled with transparency stands in when there is nothing to draw.
				Rectangle rect = new (0, 0, 1, 1);

				try
				{
					bmp = new Bitmap(rect.Width, rect.Height);
				}
				catch (Exception anException)
				{
					LogHelper.WriteDebug(LogSubjects.Diagram, anException.Message, anException);
					throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
				}
				graph = Graphics.FromImage(bmp);
				using (var brush = new SolidBrush(Color.Transparent))
					graph.FillRectangle(brush, rect);
			}
			finally
			{
				graph?.Dispose();
			}
			return new AlfaPOImage(bmp);
		}

		public AlfaPOImage GetMetafileUsingScroll(Size aDevSize)
		{
			Metafile metaf = null;
			Graphics graphMetaf = null;
			Size sizeImage = aDevSize;
			IntPtr hdc = new IntPtr(0);
			// A Graphics for window handle 0 supplies the reference device context that the
			// metafile is built on.
			Graphics graph = Graphics.FromHwnd((IntPtr)0);
			if (graph == null)
				return null;
			bool previewMode = this.state.PreviewMode;
			SaveCoordinateSystemState();

			try
			{
				hdc = graph.GetHdc();
				sizeImage.Width++;
				sizeImage.Height++;
				Rectangle rect = new Rectangle(0, 0, sizeImage.Width, sizeImage.Height);
				rect = ChangeCoordinateSystemStateAndDrawRect(rect);
				// The metafile frame comes from GetMetafileScaledRectangle applied to the already
				// scaled rectangle.
				RectangleF rectMetaf = GetMetafileScaledRectangle(rect);
				metaf = new Metafile(hdc, rectMetaf, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
				graphMetaf = Graphics.FromImage(metaf);

				// Antialiasing is set here whatever the Antialiasing property says.
				graphMetaf.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				graphMetaf.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				graphMetaf.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphMetaf.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

				AlfaGraphics g = new AlfaGraphics(graphMetaf);

				// PreviewMode is forced on only while drawing and put back in the finally block.
				this.state.PreviewMode = true;
				DrawUsingScroll(g, rect);
			}
			finally
			{
				this.state.PreviewMode = previewMode;
				// The device context is released before the Graphics that lent it is disposed.
				graph.ReleaseHdc(hdc);
				graph.Dispose();

				if (graphMetaf != null)
					graphMetaf.Dispose();

				RestoreCoordinateSystemState();
			}
			return new AlfaPOImage(metaf);
		}

		public AlfaPOImage GetMetafile()
		{
			Metafile metaf = null;
			Graphics graphMetaf = null;
			IntPtr hdc = new IntPtr(0);
			// The whole virtual size is exported without scrolling, because Draw does not apply
			// the scroll offset.
			Size sizeImage = GetVirtualSize();
			Graphics graph = Graphics.FromHwnd((IntPtr)0);
			if (graph == null)
				return null;
			bool previewMode = this.state.PreviewMode;
			// IgnoreDashStyle is restored after drawing, so a change made during drawing does not
			// outlast this call.
			bool solidColors = this.state.IgnoreDashStyle;

			SaveCoordinateSystemState();

			try 
			{
				hdc = graph.GetHdc();
				sizeImage.Width++;
				sizeImage.Height++;
				Rectangle rect = new Rectangle(0, 0, sizeImage.Width, sizeImage.Height);
				rect = ChangeCoordinateSystemStateAndDrawRect(rect);
				RectangleF rectMetaf = GetMetafileScaledRectangle(rect);

				metaf = new Metafile(hdc, rectMetaf, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
				graphMetaf = Graphics.FromImage(metaf);
				if (this.bAntiAliasing)
				{
					graphMetaf.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					graphMetaf.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				}
				
				AlfaGraphics g = new AlfaGraphics(graphMetaf);
				SolidBrush brush = new SolidBrush(this.backColor);
				g.FillRectangle(brush, rect);
				brush.Dispose();

				this.state.PreviewMode = true;

				Draw(g, rect);
			}
			finally
			{
				this.state.PreviewMode = previewMode;
				this.state.IgnoreDashStyle = solidColors;
				graph.ReleaseHdc(hdc);
				graph.Dispose();
				if (graphMetaf != null)
					graphMetaf.Dispose();

				RestoreCoordinateSystemState();
			}
			return new AlfaPOImage(metaf);
		}

		public AlfaPOImage GetBitmap()
		{
			Bitmap bmp = null;
			Graphics graph = null; 
			// The whole virtual size plus one pixel is exported, unscrolled, with the background
			// painted before Draw.
			Size sizeImage = GetVirtualSize();
			SaveCoordinateSystemState();

			try
			{
				sizeImage.Width++;
				sizeImage.Height++;
				Rectangle rect = new Rectangle(0, 0, sizeImage.Width, sizeImage.Height);

				try
				{
					rect = ChangeCoordinateSystemStateAndDrawRect(rect);
					bmp = new Bitmap(rect.Width, rect.Height);
				}
				catch (Exception anException)
				{
					LogHelper.WriteDebug(LogSubjects.Diagram, anException.Message, anException);
					throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
				}
				graph = Graphics.FromImage(bmp);

				if (this.bAntiAliasing)
				{
					graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				}

				graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

				AlfaGraphics g = new AlfaGraphics(graph);

				SolidBrush brush = new SolidBrush(backColor);
				g.FillRectangle(brush, rect);
				brush.Dispose();

				Draw(g, rect);
			}
			finally
			{
				if (graph != null)
					graph.Dispose();
				RestoreCoordinateSystemState();
			}
			return new AlfaPOImage(bmp);
		}

		public string GetHtml5SvgContent(NodeImageRenderInfo anImageRenderInfo)
		{
			// An empty string is returned when the diagram or its draw state is missing.
			if (this.poDiagram == null || this.poDiagram.Diagram == null || this.poDiagram.DrawState == null)
				return "";

			Size size = this.GetVirtualSize();

			AlfaGraphics g = null;
			try
			{
				Html5SvgGraphics svgGraphics = new Html5SvgGraphics(size.Width, size.Height);
				svgGraphics.SupportFilters = false;
				svgGraphics.ImageRenderInfo = anImageRenderInfo;
				// This path draws through the diagram's own DrawState rather than this converter's
				// state, while the canvas size comes from this converter's zoom.
				svgGraphics.SetShadowSize(this.poDiagram.DrawState.ShadowSize, this.poDiagram.DrawState.DevShadowSize);
				svgGraphics.StartElementContent();

				g = new AlfaGraphics(svgGraphics);
				this.poDiagram.DrawState.SetGraphics(g);

				var diag = this.poDiagram.Diagram;
				// Image data for the referenced objects is fetched and attached to the diagram
				// before any object renders.
				var images = diag.GetReferences();
				diag.DiagramManager.GetObjectImages(images, diag);

				diag.SetObjectImages(images);

				// Every object is rendered here, with no Touches filter.
				for (int i = 0; i < diag.Objects.Count; i++)
					diag.Objects[i].RenderHtml5Svg();

				this.poDiagram.DrawState.RestoreGraphics();
				string svgElementContent = svgGraphics.EndElementContent();

				return svgGraphics.CreateFullSvgContent(svgElementContent);
			}
			finally
			{
				g?.Dispose();
			}
		}

		public JObject ConvertToJson(Action<AlfaDiagramObject, JObject> anOnConvertedObject)
		{
			JObject json = new JObject();
			if (this.poDiagram == null || this.poDiagram.Diagram == null)
				return json;

			Size size = this.GetVirtualSize();
			size.Width++;
			size.Height++;

			AlfaSvgGraphics svgGraphics = new AlfaSvgGraphics(size.Width, size.Height);
			var g = new AlfaGraphics(svgGraphics);
			try
			{
				state.SetGraphics(g);
				try
				{
					Rectangle deviceRectangle = new Rectangle(0, 0, size.Width, size.Height);
					AlfaDRect logRect = state.ToLogRect(deviceRectangle);
					logRect.Inflate(1, 1);

					// Only user items and user links that touch the area are converted; each one
					// is drawn into an emptied element list, and the first resulting element is
					// handed to the callback as JSON.
					foreach (AlfaDiagramObject obj in poDiagram.Diagram.Objects)
					{
						if (obj.Touches(logRect))
						{
							if (obj is AlfaDiagramUserItem || obj is AlfaDiagramUserLink)
							{
								svgGraphics.ClearSvgElements();
								svgGraphics.StartSemElement(AlfaReference.Empty);
								obj.Draw();

								if (svgGraphics.Elements.Count > 0)
								{
									var jObject = svgGraphics.Elements[0].ToJson();
									anOnConvertedObject(obj, jObject);
								}
							}
						}
					}

					// The shell JSON is returned separately from the per-object JSON that went to
					// the callback.
					return svgGraphics.GetSvgShellAsJson();
				}
				finally
				{
					// The graphics are restored in the inner finally, before the outer finally
					// disposes the AlfaGraphics wrapper.
					state.RestoreGraphics();
				}
			}
			finally
			{
				g?.Dispose();
			}
		}

		public AlfaPOImage GetSvgImage()
		{
			AlfaGraphics g = null;
			bool currParam = this.state.SolidColors;
			// SolidColors is forced on for this export and the previous value is restored in the
			// finally block.
			this.state.SolidColors = true;
			try
			{
				Size sizeSvg = this.GetVirtualSize();
				sizeSvg.Width++;
				sizeSvg.Height++;
				Rectangle rect = new Rectangle(0, 0, sizeSvg.Width, sizeSvg.Height);

				AlfaSvgGraphics svgGraphics = new AlfaSvgGraphics(sizeSvg.Width, sizeSvg.Height);
				g = new AlfaGraphics(svgGraphics);
				SolidBrush brush = new SolidBrush(backColor);
				g.FillRectangle(brush, rect);
				brush.Dispose();

				Draw(g, rect);
				// The image carries the SVG text together with its size, which includes the extra
				// pixel.
				return new AlfaPOImage(svgGraphics.GetSvgText(), sizeSvg);
			}
			finally
			{
				this.state.SolidColors = currParam;
				if (g != null)
					g.Dispose();
			}
		}

		protected void SaveCoordinateSystemState()
		{
			this.svCurr = new AlfaCoordinateSystem(this.state.CurrCS);
			this.svBase = new AlfaCoordinateSystem(this.state.BaseCS);
			this.svCurrScrollPos = this.currScrollPosition;
		}

		protected void RestoreCoordinateSystemState()
		{
			this.state.CurrCS.Set(this.svCurr);
			this.state.BaseCS.Set(this.svBase);
			this.currScrollPosition = this.svCurrScrollPos;
		}

		protected Rectangle ChangeCoordinateSystemStateAndDrawRect(Rectangle aRect)
		{
			if (DevicePixelRatio != 1.0f)
			{
				// Example: InitExtent 1000x500, zoom 150 and ratio 2 give an extent of 3000x1500.
				// The base coordinate system is then rebuilt from it.
				var size = new Size((int)(state.InitExtent.Width * ((float)ZoomScaling * DevicePixelRatio) / 100.0f),
					(int)((state.InitExtent.Height * ((float)ZoomScaling * this.DevicePixelRatio) / 100.0f)));
				state.CurrCS.Extent = new AlfaDSize(size);
				this.state.UpdateBaseCoordinateSystem();

				// The rectangle and the scroll position are scaled by the same ratio. Because this
				// changes the shared state, callers save it first and restore it afterwards.
				aRect = (Rectangle)new AlfaDRect((double)(aRect.X * DevicePixelRatio),
					(double)(aRect.Y * DevicePixelRatio),
					(double)(aRect.Width * DevicePixelRatio),
					(double)(aRect.Height * DevicePixelRatio));

				this.currScrollPosition = new Point((int)(this.currScrollPosition.X * DevicePixelRatio),
					(int)(this.currScrollPosition.Y * DevicePixelRatio));
			}

			// At ratio 1 the rectangle comes back unchanged and the state is left as it was.
			return aRect;
		}
	}
}
