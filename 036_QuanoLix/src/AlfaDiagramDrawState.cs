using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace QuanoLix
{
	/// <summary>
	/// Drawing state of a diagram: the graphics target the shapes draw on, the base and current
	/// coordinate systems (logical diagram units to device pixels, zoom and scrolling), and the
	/// render settings (shadows, solid colours, smoothing) the shapes read while drawing.
	/// Logical units are millimetres unless the diagram uses pixel units.
	/// </summary>
	public partial class AlfaDiagramDrawState
	{
		/// <summary>Screen pixels per millimetre at 96 dpi.</summary>
		public const double DefPXMM = 96.0 / 25.4;

		private readonly object owner;
		private readonly AlfaDiagramOptions options;
		private readonly AlfaGuiScheme guiScheme;
		private AlfaGraphics graphics;
		private readonly Stack<AlfaGraphics> graphicsStack = new Stack<AlfaGraphics>();
		private Bitmap measureBitmap;
		private Graphics measureGraphics;
		private int measureCount;
		private AlfaCoordinateSystem baseCS = new AlfaCoordinateSystem();
		private AlfaCoordinateSystem currCS = new AlfaCoordinateSystem();
		private int shadowSize = 2;

		/// <summary>
		/// anOwner is the control that shows the diagram (null when drawing off screen); options
		/// give the shadow size.
		/// </summary>
		public AlfaDiagramDrawState(object anOwner, AlfaDiagramOptions anOptions, AlfaGuiScheme aGuiScheme)
		{
			owner = anOwner;
			options = anOptions;
			guiScheme = aGuiScheme;
			if (options != null)
				shadowSize = options.ShadowSize;
			SetInitialState();
		}

		/// <summary>Copies the settings and coordinate systems of aState; the graphics target is not shared.</summary>
		public AlfaDiagramDrawState(AlfaDiagramDrawState aState)
		{
			owner = aState.owner;
			options = aState.options;
			guiScheme = aState.guiScheme;
			shadowSize = aState.shadowSize;
			baseCS = new AlfaCoordinateSystem(aState.baseCS);
			currCS = new AlfaCoordinateSystem(aState.currCS);
			InitExtent = aState.InitExtent;
			DefWinOrigin = aState.DefWinOrigin;
			PixelUnits = aState.PixelUnits;
			SolidColors = aState.SolidColors;
			IgnoreDashStyle = aState.IgnoreDashStyle;
			PreviewMode = aState.PreviewMode;
			UsePenWidthForTexts = aState.UsePenWidthForTexts;
			SmoothingLength = aState.SmoothingLength;
			DesignRenderType = aState.DesignRenderType;
			NavigationElement = new NavigationElementDef(aState.NavigationElement);
		}

		/// <summary>Size and look of the navigation marker drawn on nodes that open another diagram.</summary>
		public class NavigationElementDef
		{
			public NavigationElementDef()
			{
			}

			public NavigationElementDef(NavigationElementDef aDef)
			{
				if (aDef == null)
					return;
				Size = aDef.Size;
				Indent = aDef.Indent;
				Color = aDef.Color;
			}

			/// <summary>Width and height in logical units.</summary>
			public AlfaDSize Size { get; set; } = new AlfaDSize(4.0, 4.0);
			/// <summary>Distance from the node's top right corner in logical units.</summary>
			public double Indent { get; set; } = 1.0;
			public Color Color { get; set; } = Color.SteelBlue;
		}

		#region Properties

		public object Owner { get { return owner; } }
		public AlfaDiagramOptions Options { get { return options; } }
		public AlfaGuiScheme GuiScheme { get { return guiScheme; } }

		public AlfaGraphics Graphics
		{
			get { return graphics; }
			set { graphics = value; }
		}

		public AlfaCoordinateSystem BaseCS { get { return baseCS; } }
		public AlfaCoordinateSystem CurrCS { get { return currCS; } }

		/// <summary>Device extent of 100 logical units at zoom 1.</summary>
		public Size InitExtent { get; set; }

		/// <summary>Logical point shown at the device origin when the view is reset.</summary>
		public Point DefWinOrigin { get; set; } = new Point(0, 0);

		/// <summary>True when logical units are pixels instead of millimetres.</summary>
		public bool PixelUnits { get; private set; }

		public bool SolidColors { get; set; }
		public bool IgnoreDashStyle { get; set; }
		public bool PreviewMode { get; set; }
		public bool UsePenWidthForTexts { get; set; }
		/// <summary>Length (logical units) of the rounded corners of smoothed lines; 0 draws sharp corners.</summary>
		public double SmoothingLength { get; set; }
		public AlfaDiagramDesignRenderType DesignRenderType { get; set; }
		public NavigationElementDef NavigationElement { get; set; } = new NavigationElementDef();

		/// <summary>The objects currently selected on the diagram.</summary>
		public AlfaDiagramObjectArray Selected { get; } = new AlfaDiagramObjectArray();

		/// <summary>True when the diagram is shown read-only (show mode) instead of being edited.</summary>
		public bool ShowMode { get; set; }
		/// <summary>Whether the model source's culture reads right to left (the web diagram sets it from the session).</summary>
		public bool RightToLeftCulture { get; set; }

		/// <summary>Shadow offset in logical units.</summary>
		public int ShadowSize
		{
			get { return shadowSize; }
			set { shadowSize = value; }
		}

		/// <summary>Shadow offset in device pixels.</summary>
		public int DevShadowSize
		{
			get { return ToDevXSize(shadowSize); }
		}

		/// <summary>Current scale relative to the initial one (1 = 100 %).</summary>
		public double ZoomFactor
		{
			get
			{
				if (InitExtent.Width == 0)
					return 1.0;
				return currCS.ScaleX * 100.0 / InitExtent.Width;
			}
		}

		#endregion

		#region State

		/// <summary>
		/// Resets both coordinate systems to zoom 1 with DefWinOrigin at the device origin.
		/// </summary>
		public void SetInitialState(bool aPixelUnits = false)
		{
			PixelUnits = aPixelUnits;
			double ext = aPixelUnits ? 100.0 : 100.0 * DefPXMM;
			InitExtent = new Size((int)Math.Round(ext), (int)Math.Round(ext));
			currCS.Origin = new AlfaDPoint(0, 0);
			currCS.WinOrigin = new AlfaDPoint(DefWinOrigin);
			currCS.WinExtent = new AlfaDSize(100, 100);
			currCS.Extent = new AlfaDSize(ext, ext);
			UpdateBaseCoordinateSystem();
		}

		/// <summary>The initial state of the first (V1) diagram format: millimetres, window origin at 0,0.</summary>
		public void SetStandardV1InitialState()
		{
			DefWinOrigin = new Point(0, 0);
			SetInitialState(false);
		}

		/// <summary>The base system takes the current scale and window origin, without the scroll offset.</summary>
		public void UpdateBaseCoordinateSystem()
		{
			baseCS.Set(currCS);
			baseCS.Origin = new AlfaDPoint(0, 0);
		}

		/// <summary>Draws on aGraphics until RestoreGraphics gives back the previous target.</summary>
		public void SetGraphics(AlfaGraphics aGraphics)
		{
			graphicsStack.Push(graphics);
			graphics = aGraphics;
		}

		public void RestoreGraphics()
		{
			graphics = graphicsStack.Count > 0 ? graphicsStack.Pop() : null;
		}

		public Html5SvgGraphics GetHtml5SvgGraphics()
		{
			return graphics != null ? graphics.Html5SvgGraphics : null;
		}

		/// <summary>
		/// A graphics to measure texts with: the screen graphics when drawing on one, else a graphics
		/// of a 1x1 bitmap. Every call must be paired with ReleaseMeasureGraphics.
		/// </summary>
		public Graphics GetMeasureGraphics()
		{
			if (graphics != null && graphics.Graphics != null)
				return graphics.Graphics;
			if (measureGraphics == null)
			{
				measureBitmap = new Bitmap(1, 1);
				measureGraphics = System.Drawing.Graphics.FromImage(measureBitmap);
			}
			measureCount++;
			return measureGraphics;
		}

		public void ReleaseMeasureGraphics()
		{
			if (measureGraphics == null || --measureCount > 0)
				return;
			measureCount = 0;
			measureGraphics.Dispose();
			measureGraphics = null;
			measureBitmap.Dispose();
			measureBitmap = null;
		}

		#endregion

		#region Conversions

		public AlfaDPoint ToDevDoublePoint(AlfaDPoint aPoint)
		{
			return currCS.ToDev(aPoint);
		}

		public Point ToDevPoint(AlfaDPoint aPoint)
		{
			AlfaDPoint p = currCS.ToDev(aPoint);
			return new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
		}

		public AlfaDPoint ToLogPoint(AlfaDPoint aDevPoint)
		{
			return currCS.ToLog(aDevPoint);
		}

		public AlfaDRect ToDevDoubleRect(AlfaDRect aRect)
		{
			AlfaDPoint p1 = currCS.ToDev(aRect.TopLeft);
			AlfaDPoint p2 = currCS.ToDev(aRect.BottomRight);
			return AlfaDRect.FromLTRB(p1.X, p1.Y, p2.X, p2.Y);
		}

		public Rectangle ToDevRect(AlfaDRect aRect)
		{
			AlfaDRect r = ToDevDoubleRect(aRect);
			int left = (int)Math.Round(r.Left), top = (int)Math.Round(r.Top);
			return new Rectangle(left, top, (int)Math.Round(r.Right) - left, (int)Math.Round(r.Bottom) - top);
		}

		public AlfaDRect ToLogRect(AlfaDRect aDevRect)
		{
			AlfaDPoint p1 = currCS.ToLog(aDevRect.TopLeft);
			AlfaDPoint p2 = currCS.ToLog(aDevRect.BottomRight);
			return AlfaDRect.FromLTRB(p1.X, p1.Y, p2.X, p2.Y);
		}

		public AlfaDRect ToLogRect(Rectangle aDevRect)
		{
			return ToLogRect(new AlfaDRect(aDevRect.X, aDevRect.Y, aDevRect.Width, aDevRect.Height));
		}

		public AlfaDSize ToDevDoubleSize(AlfaDSize aSize)
		{
			return new AlfaDSize(aSize.Width * currCS.ScaleX, aSize.Height * currCS.ScaleY);
		}

		public Size ToDevSize(AlfaDSize aSize)
		{
			return new Size(ToDevXSize(aSize.Width), ToDevYSize(aSize.Height));
		}

		public AlfaDSize ToLogSize(AlfaDSize aDevSize)
		{
			return new AlfaDSize(ToLogXSize(aDevSize.Width), ToLogYSize(aDevSize.Height));
		}

		public int ToDevXSize(double aLogSize)
		{
			return (int)Math.Round(aLogSize * currCS.ScaleX);
		}

		public int ToDevYSize(double aLogSize)
		{
			return (int)Math.Round(aLogSize * currCS.ScaleY);
		}

		public double ToLogXSize(double aDevSize)
		{
			double s = currCS.ScaleX;
			return s == 0 ? aDevSize : aDevSize / s;
		}

		public double ToLogYSize(double aDevSize)
		{
			double s = currCS.ScaleY;
			return s == 0 ? aDevSize : aDevSize / s;
		}

		/// <summary>Device pen width for a width given in logical units; never thinner than one pixel.</summary>
		public double GetPenWidth(double aLogWidth)
		{
			return Math.Max(1.0, aLogWidth * currCS.ScaleX);
		}

		/// <summary>Logical width of a pen aDevWidth pixels wide (at least one pixel).</summary>
		public double GetLogPenWidth(double aDevWidth)
		{
			return ToLogXSize(Math.Max(1.0, aDevWidth));
		}

		#endregion

		#region Drawing helpers

		/// <summary>A font for aTextAttr scaled to the current zoom; the caller disposes it.</summary>
		public Font CreateFont(TextAttributes aTextAttr)
		{
			Font font = aTextAttr.CreateFont();
			double zoom = ZoomFactor;
			if (zoom <= 0 || Math.Abs(zoom - 1.0) < 0.0001)
				return font;
			Font scaled = new Font(font.FontFamily, (float)(font.Size * zoom), font.Style, font.Unit);
			font.Dispose();
			return scaled;
		}

		public StringFormat CreateStringFormat(TextAttributes aTextAttr)
		{
			return aTextAttr.CreateStringFormat();
		}

		public Pen CreatePen(Color aColor, double aLogWidth)
		{
			return new Pen(aColor, (float)GetPenWidth(aLogWidth));
		}

		/// <summary>
		/// A pen of aPenAttr's colour and dash style, its logical width scaled to the device; the
		/// dash style is dropped with IgnoreDashStyle (Custom is drawn solid).
		/// </summary>
		public Pen CreatePen(PenAttributes aPenAttr)
		{
			Pen pen = CreatePen(aPenAttr.Color, aPenAttr.Width);
			DashStyle style = aPenAttr.Style;
			if (IgnoreDashStyle || style == DashStyle.Custom)
				style = DashStyle.Solid;
			pen.DashStyle = style;
			return pen;
		}

		/// <summary>
		/// Rectangles (logical units) of the background that removed or moved objects leave behind
		/// and that have to be redrawn.
		/// </summary>
		public AlfaDRectArray BackRectangles { get; } = new AlfaDRectArray(8);

		/// <summary>
		/// Gradient colours for aColor: light start, the colour itself in the middle, dark end.
		/// With SolidColors all three are aColor.
		/// </summary>
		public DiagramShapeBackBrushDef GetBackBrushDef(DiagramShapeBackBrushType aType, Color aColor)
		{
			DiagramShapeBackBrushDef def = new DiagramShapeBackBrushDef();
			if (SolidColors || aType == DiagramShapeBackBrushType.Solid)
			{
				def.StartColor = aColor;
				def.MiddleColor = aColor;
				def.EndColor = aColor;
				return def;
			}
			def.StartColor = Blend(aColor, Color.White, 0.6);
			def.MiddleColor = aColor;
			def.EndColor = Blend(aColor, Color.Black, 0.3);
			return def;
		}

		private static Color Blend(Color aColor, Color aTarget, double aPart)
		{
			return Color.FromArgb(aColor.A,
				(int)Math.Round(aColor.R + (aTarget.R - aColor.R) * aPart),
				(int)Math.Round(aColor.G + (aTarget.G - aColor.G) * aPart),
				(int)Math.Round(aColor.B + (aTarget.B - aColor.B) * aPart));
		}

		/// <summary>
		/// Device rectangle of the navigation marker in the top right corner of aBox; empty when the
		/// node is too small to carry it.
		/// </summary>
		public Rectangle GetNavigationElementRectangle(AlfaDRect aBox, bool aCircle)
		{
			NavigationElementDef def = NavigationElement;
			if (aBox.Width < def.Size.Width + 2 * def.Indent || aBox.Height < def.Size.Height + 2 * def.Indent)
				return Rectangle.Empty;
			AlfaDRect logRect = new AlfaDRect(aBox.Right - def.Indent - def.Size.Width, aBox.Top + def.Indent, def.Size.Width, def.Size.Height);
			Rectangle rc = ToDevRect(logRect);
			if (aCircle)
			{
				int d = Math.Min(rc.Width, rc.Height);
				rc = new Rectangle(rc.X, rc.Y, d, d);
			}
			return rc;
		}

		/// <summary>The arrow (triangle pointing right) drawn inside the navigation rectangle; null when it is empty.</summary>
		public Point[] GetNavigationElementPoints(Rectangle aRect)
		{
			if (aRect.Width <= 0 || aRect.Height <= 0)
				return null;
			int dx = aRect.Width / 4, dy = aRect.Height / 4;
			return new Point[]
			{
				new Point(aRect.Left + dx, aRect.Top + dy),
				new Point(aRect.Right - dx, aRect.Top + aRect.Height / 2),
				new Point(aRect.Left + dx, aRect.Bottom - dy)
			};
		}

		public Color GetNavigationElementColor()
		{
			return NavigationElement.Color;
		}

		#endregion
	}
}
