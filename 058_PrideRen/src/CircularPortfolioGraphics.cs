/*
 * Lays out a circular portfolio chart. The circle is split into angular sectors, each sized in
 * proportion to its positive Value, and concentric shells divide the radius by value. Each item is
 * placed in polar coordinates: its XValue sets the distance from the centre and its YValue the
 * angle inside its category's sector. PreRender runs the steps in a fixed order: InitLayout sizes
 * the plot area, fills default values, sorts shells and indexes sectors by Id. SetItemColors then
 * assigns colours, and LayoutSectors computes angles and searches caption layouts for the largest
 * circle the captions leave free. That radius, less 10, becomes plotRadius, which LayoutShells and
 * LayoutItems scale into; Sector, Shell and CaptionInfo keep this computed state between passes.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace PrideRen
{
	/// <summary>
	/// Angles are in degrees from the positive x axis. Vertical offsets for angles between 0 and
	/// 180 are subtracted from the centre's Y, so 90 points up on a screen whose Y grows downward.
	/// Layout coordinates are relative to the plot area, whose top-left is (0,0).
	/// </summary>
	public class CircularPortfolioGraphics : AlfaPortfolioGraphics
	{
		/// <summary>
		/// One angular slice of the circle, holding its inputs together with the angles and caption
		/// layouts that LayoutSectors writes into it.
		/// </summary>
		public class Sector
		{
			public string Id = "";
			public string Caption = "";
			/// <summary>
			/// A negative Value marks the sector as unset. When every sector is unset,
			/// SetPortfolioValues splits 360 equally among them. A sector whose Value stays at or
			/// below zero gets zero angle, and its items are hidden.
			/// </summary>
			public double Value = -1;
			public AlfaReference Reference = AlfaReference.Empty;
			public Color Color = Color.Empty;
			public string View = "";
			public string Tooltip = "";
            /// <summary>
            /// These four angles are degrees written by LayoutSectors. Each sector's StartAngle
            /// equals the previous sector's EndAngle, and the first starts at 0.
            /// </summary>
            public double AngleSize;
            public double BisectorAngle;
            public double StartAngle;
            public double EndAngle;

            /// <summary>
            /// StdInfo is the standard caption layout. TwoLinesInfo is the two-line alternative,
            /// built only for sectors whose choice is still open. SelectedInfo is the layout
            /// finally used, and stays null until that choice is made.
            /// </summary>
            public CaptionInfo StdInfo = new CaptionInfo();

            public CaptionInfo TwoLinesInfo; 
            public CaptionInfo SelectedInfo;
            
        }

        /// <summary>
        /// Layout of one caption. Rects holds the line rectangles and CapRect their bounding box.
        /// MinDistance is the distance from the plot centre to the nearest corner or edge of any
        /// line rectangle, which the radius search maximises.
        /// </summary>
        public class CaptionInfo
        {
            public string Caption = "";
            public AlfaDRect CapRect = AlfaDRect.Empty;
            public List<TextMeasuring.StringRectangleObject> Rects = new List<TextMeasuring.StringRectangleObject>();
            public double MinDistance;
        }
		/// <summary>
		/// One concentric ring whose Value is its outer boundary on the X scale. After sorting, the
		/// first shell only marks the inner boundary and never gets a width or caption layout.
		/// </summary>
		public class Shell
		{
			public string Caption = "";
			public double MinValue = -1;
			public double MaxValue = -1;
			public AlfaReference Reference = AlfaReference.Empty;
			public string View = "";
			public string Tooltip = "";
			public double StartPosition;
			public double Width;
			/// <summary>
			/// double.MinValue marks a shell without a value; SetPortfolioValues removes such
			/// shells before sorting.
			/// </summary>
			public double Value = double.MinValue;
			public Color Color = Color.Empty;
			public CaptionInfo Info = new CaptionInfo();
		}

		private List<Sector> sectors = new List<Sector>();
		private List<Shell> shells = new List<Shell>();
		/// <summary>
		/// Maps each sector Id to its sector, so LayoutItems can find an item's sector from its
		/// Category.
		/// </summary>
		private Dictionary<string, Sector> sectorDict = new Dictionary<string, Sector>();
		
		/// <summary>
		/// Circle radius chosen by LayoutSectors as the best minimum caption distance; PreRender
		/// derives plotRadius from it.
		/// </summary>
		private double radius = 100;

		private double plotSectorLineExtension;

		/// <summary>
		/// Control size less four margins in each dimension, and never smaller than 30 by 30.
		/// </summary>
		private Size		plotArea = Size.Empty;
		private int			plotMargins = 5;
		/// <summary>
		/// Outer radius in pixels onto which shell and item positions are scaled; PreRender
		/// overwrites it with radius - 10.
		/// </summary>
		private double		plotRadius = 90;

		private double minItemSize = 8;
		private double maxItemSize = 24;

		private AlfaDPoint	center = AlfaDPoint.Empty;

		private TextAttributes captionAttr = new TextAttributes("Arial", 12, FontStyle.Regular, Color.Gray);
		private TextAttributes axisAttr = new TextAttributes("Arial", 10, FontStyle.Regular, Color.Black);
		private TextAttributes itemAttr = new TextAttributes("Arial", 10, FontStyle.Regular, Color.Gray);

		private bool bDrawShellGrid = true;
		private bool bDrawSectorGrid = true;
		private bool bShowItemLabel = true;
		private bool bLeftItemLeftLabel = true;

		private Color plotAreaBackColor = Color.White;
		private	Color plotAreaBorderColor = Color.LightGray;
		private	Color defaultShellColor = Color.White;

        /// <summary>
        /// A single centred, ellipsis-trimmed format shared by every text layout call in this
        /// class.
        /// </summary>
        private StringFormat stdFormat;


        public CircularPortfolioGraphics()
		{
			gridColor = Color.DimGray;

            stdFormat = StringFormat.GenericTypographic;
            stdFormat.Alignment = StringAlignment.Center;
            stdFormat.Trimming = StringTrimming.EllipsisCharacter;

			bSupportSvgExport = true;
		}

		/// <summary>
		/// The chart counts as empty when there is no portfolio data, whatever sectors or shells
		/// are set.
		/// </summary>
		public override bool IsEmpty { get { return portfolioData == null || portfolioData.Count == 0; } }

		//------------------------------------------------------------------------

		public double MinItemSize { set { minItemSize = value; } get { return minItemSize; } }
		public double MaxItemSize { set { maxItemSize = value; } get { return maxItemSize; } }

		public Color DefaultShellColor { set { defaultShellColor = value; } get { return defaultShellColor; } }

		public Color PlotAreaBackColor { set { plotAreaBackColor = value; } get { return plotAreaBackColor; } }
		public Color PlotAreaBorderColor { set { plotAreaBorderColor = value; } get { return plotAreaBorderColor; } }

		public bool ShowItemLabel { set { bShowItemLabel = value; } get { return bShowItemLabel; } }

		public bool DrawSectorGrid { set { bDrawSectorGrid = value; } get { return bDrawSectorGrid; } }
		public bool DrawShellGrid { set { bDrawShellGrid = value; } get { return bDrawShellGrid; } }

		public bool LeftItemLeftLabel { set { bLeftItemLeftLabel = value; } get { return bLeftItemLeftLabel; } }

		public TextAttributes CaptionAttr
		{
			get { return captionAttr; }
		}

		public TextAttributes AxisAttr { get { return axisAttr; } }

		public TextAttributes ItemAttr { get { return itemAttr; } }

		public List<Sector> Sectors { get { return sectors; } }
		public List<Shell> Shells { get { return shells; } }

		//------------------------------------------------------------------------

		public double PlotRadius { get { return plotRadius; } }

		public double PlotSectorLineExtension { set { plotSectorLineExtension = value; } get { return plotSectorLineExtension; } }

		public double Radius { get { return radius; } }

		public int PlotMargins { get { return plotMargins; } }
		public Size PlotArea { get { return plotArea; } }
        public AlfaDPoint Center { get { return center; } }
        
		private void InitLayout()
		{
			// Example: a width of 400 and height of 300 with margins of 5 give a 380 by 280 plot
			// area.
			plotArea = new Size(width - plotMargins*4, height - plotMargins*4);
			if (plotArea.Width < 30)
				plotArea.Width = 30;

			if (plotArea.Height < 30)
				plotArea.Height = 30;

			if (minItemSize < 2)
				minItemSize = 2;

			// Caps the smallest item at a third of the plot width; the next check then raises
			// maxItemSize to at least that value.
			if (minItemSize > plotArea.Width / 3)
				minItemSize = Math.Floor((double)plotArea.Width / 3);

			if (maxItemSize < minItemSize)
				maxItemSize = minItemSize;

			// center is in plot-area coordinates, not control coordinates.
			center = new AlfaDPoint(plotArea.Width / 2.0, plotArea.Height / 2.0);

			captionAttr.Name = GuiScheme.AppFont.Name;
			axisAttr.Name = GuiScheme.AppFont.Name;
			ItemAttr.Name = GuiScheme.AppFont.Name;

            // Runs here so that sector values and the minX/maxX range are ready before
            // LayoutSectors and LayoutItems read them.
            SetPortfolioValues();

            CreateSectorDictionary();
		}

        /// <summary>
        /// Fills missing sector values and sets the Y range from the sum of positive sector values.
        /// It then sets the X range from the shell values.
        /// </summary>
        private void SetPortfolioValues()
        {
            // All returns true on an empty list too, and the loop then assigns nothing. Example:
            // four unset sectors each get 90.
            if (sectors.All(sec => sec.Value < 0))
            {
                double value = 360.0 / sectors.Count;
                value = Math.Round(value, 8, MidpointRounding.AwayFromZero);
                foreach (var sector in sectors)
                    sector.Value = value;
            }

            minY = 0;
            // Only positive values are counted, matching the sum LayoutSectors uses to size
            // angles.
            maxY = sectors.Sum(sec => sec.Value > 0 ? sec.Value : 0);

            for (int j = shells.Count - 1; j >= 0; j--)
            {
                if (shells[j].Value == double.MinValue)
                    shells.RemoveAt(j);
            }

            // With no shells, minX and maxX keep whatever they held before, and LayoutItems clamps
            // against those values.
            if (shells.Count == 0) return;

            // Sorts by ascending Value. The double.MinValue branches cannot match, because such
            // shells were just removed.
            shells.Sort((s1, s2) => s2.Value != s1.Value ? (s1.Value == double.MinValue ? -1 : (s2.Value == double.MinValue ? -1 : (s1.Value < s2.Value ? -1 : 1 ))) : 0);

            minX = shells.Min(sh => sh.Value);
            maxX = shells.Max(sh => sh.Value);

            // The power range is recomputed from the data only while it is still degenerate, so a
            // range set earlier stays in place.
            if (minPower == maxPower)
                portfolioData.CalculateMinMaxPower(out minPower, out maxPower);
        }

        
 
        /// <summary>
        /// Gives each sector with an empty Id the smallest number string, counting from "1", that
        /// is not already in the dictionary, then indexes every sector. A later sector with an Id
        /// already present replaces the earlier entry. Example: Ids "2", "", "" become "2", "1",
        /// "3".
        /// </summary>
        private void CreateSectorDictionary()
		{
			sectorDict.Clear();
			int id = 1;
			foreach(Sector sec in sectors)
			{
				string secId = sec.Id; 
				if(secId == "")
				{
					Sector newSec;
					do
					{
						secId = id.ToString(CultureInfo.InvariantCulture);
						newSec = null;
						sectorDict.TryGetValue(secId, out newSec);
						id++;
					} while (newSec != null);
					sec.Id = secId;
				}

				sectorDict[secId] = sec;
			}
		}
        
        
        /// <summary>
        /// Hides items whose Category is empty or names no sector with a positive Value. Each
        /// remaining item gets a position relative to the plot centre, plus a size. Items that pass
        /// keep their Visible value unchanged.
        /// </summary>
        public void LayoutItems()
        {
            for (int j = 0; j < portfolioData.Count; j++)
            {
                AlfaPortfolioItem item = portfolioData[j];
				if(item.Category == "")
				{
					item.Visible = false;
					continue;
				}

				Sector sec;
				sectorDict.TryGetValue(item.Category, out sec);

				if(sec == null || sec.Value <= 0)
				{
					item.Visible = false;
					continue;
				}
				
                // XValue is clamped to the shell range and sets the distance from the centre.
                // YValue is clamped to 0 to the sector Value and sets the angle.
                double value1 = item.XValue;
                double value2 = item.YValue;
                if (value1 < minX)
                    value1 = minX;
                if (value1 > maxX)
                    value1 = maxX;
                
                if (value2 < 0)
                    value2 = 0;
                if (value2 > sec.Value)
                    value2 = sec.Value;

                // Linear mapping onto the plot radius. If maxX equals minX every item sits at the centre.
                double R = maxX > minX ? plotRadius * (value1 - minX) / (maxX - minX) : 0;

                // The angle inside the sector is proportional to YValue over the sector Value.
                double angle = sec.AngleSize * value2 / sec.Value;
                
                item.XRenderValue = R * Math.Cos(AlfaMath.To2PiInterval((sec.StartAngle + angle) * Math.PI / 180.0));
                // Adding 180 degrees negates the sine, so positive angles go upward on screen.
                // Example: StartAngle 90, AngleSize 90, Value 10, YValue 5 and R 50 give 135
                // degrees and the point (-35.36, -35.36).
                item.YRenderValue = R * Math.Sin(AlfaMath.To2PiInterval((sec.StartAngle + angle + 180) * Math.PI / 180.0));

                // Size is linear in Power. Example: sizes 8 and 24 with Power halfway between
                // minPower and maxPower give 16; equal powers give 8 for every item.
                item.PowerRenderValue = minItemSize;
                if (minPower < maxPower)
                    item.PowerRenderValue = minItemSize + (item.Power - minPower) / (maxPower - minPower) * (maxItemSize - minItemSize);
            }
        }



        /// <summary>
        /// Turns shell values into rings along plotRadius, then lays out their captions. Example:
        /// values 0, 5 and 10 with plotRadius 80 give shell 1 start 0 width 40 and shell 2 start 40
        /// width 40. Nothing is laid out when maxX equals minX.
        /// </summary>
        public void LayoutShells()
        {
            double range = maxX - minX;
            if (range == 0)
                return;

            double startPos = 0;
            double prevX = minX;
            for (int j = 1; j < shells.Count; j++)
            {
                Shell shell = shells[j];
                double r = shell.Value - prevX;

                double width = plotRadius * r / range;

                shell.StartPosition = startPos;
                shell.Width = width;
                startPos += width;
                prevX = shell.Value;
            }

            // The TextMeasuring instance and font are created for this call and disposed in the
            // finally block.
            TextMeasuring textMeasuring = CreateTextMeasuring();
            Font font = axisAttr.CreateFont(GraphicsUnit.Pixel);

            try
            {
                // Captions get a 2 px indent on each side. Shells 4 px wide or less get no caption
                // layout and keep their previous Info.
                int indent = 2;
                for (int i = 1; i < shells.Count; i++)
                {
                    Shell shell = shells[i];
                    if (String.IsNullOrEmpty(shell.Caption) || shell.Width <= indent * 2.0)
                        continue;

                    // The layout box is the ring width less both indents, and two font lines high.
                    AlfaDRect rect = new AlfaDRect(0, 0, shell.Width - (indent * 2), (double)(font.Height * 2));

                    shell.Info.Rects = textMeasuring.LayoutString(shell.Caption, font, stdFormat, rect);

                    var bound = TextMeasuring.GetBoundRectangle(shell.Info.Rects);
                    shell.Info.CapRect = new AlfaDRect(bound.X, bound.Y, bound.Width, bound.Height);
                }
            }
            finally
            {
                font.Dispose();
                textMeasuring.Dispose();
            }
		}


        /// <summary>
        /// Creates a fresh TextMeasuring with fixed options; each caller owns and disposes it.
        /// </summary>
        private TextMeasuring CreateTextMeasuring()
        {
            return new TextMeasuring
                       {
                           CenterForSmallOnly = true,
                           EllipsisLayout = true,
                           BaseLinePosition = false,
                           ExtendLastLine = true,
                           UseFontHeight = true
                       };
        }


        /// <summary>
        /// Sizes sector angles, then chooses a one-line or two-line caption for each open sector so
        /// that the circle left free by captions is as large as possible. It stores that circle in
        /// radius. Finally it places each caption just outside the circle on its sector's bisector.
        /// </summary>
        public void LayoutSectors()
        {
            // InitLayout keeps plotArea at least 30 by 30, so this returns only if called before
            // it, and radius then keeps its previous value.
            if(plotArea.Width <= 0 || plotArea.Height <= 0) return;
            if (sectors.Count == 0) return;
            
            TextMeasuring textMeasuring = CreateTextMeasuring();
            
            // Example: values 1, 1 and 2 give angles of 90, 90 and 180, and sectors at or below
            // zero get 0. If the sum is zero, AngleSize keeps its earlier values.
            double sum = sectors.Sum(sec => sec.Value > 0 ? sec.Value : 0);
            if(sum > 0)
            {
                foreach (Sector sec in sectors)
                {
                    double angleSize = 0;
                    if (sec.Value > 0)
                    {
                        angleSize = 360 * sec.Value / sum;
                        angleSize = Math.Round(angleSize, 8, MidpointRounding.AwayFromZero);
                    }

                    sec.AngleSize = angleSize;
                }
            }
            
            // Clears caption state from a previous pass. StdInfo is reused, so its Rects are
            // cleared rather than replaced.
            foreach (Sector sec in sectors)
            {
                sec.StdInfo.Rects.Clear();
                sec.SelectedInfo = null;
                sec.TwoLinesInfo = null;
            }
            
            Font font = captionAttr.CreateFont(GraphicsUnit.Pixel);

			try 
			{
				// Sectors follow one another counter-clockwise from 0 in list order.
				double startAngle = 0;
				foreach (Sector sec in sectors)
				{
					double endAngle = startAngle + sec.AngleSize;
					double bisectorAngle = startAngle + (sec.AngleSize / 2);
					
					sec.StartAngle = startAngle;
					sec.EndAngle = endAngle;
					sec.BisectorAngle = bisectorAngle;
					startAngle = endAngle;
					
					// A blank caption is final at once, with no line rectangles.
					if(string.IsNullOrWhiteSpace(sec.Caption))
					{
						sec.SelectedInfo = sec.StdInfo;
						continue;
					}
					
					SetSectorStdInfo(sec, textMeasuring, font);
				}
				
				
				// Baseline score: the smallest MinDistance of the standard layouts pushed to the
				// plot edge, capped by half the smaller plot side. A combination below must beat
				// it strictly to be chosen.
				double min = Math.Min((double)plotArea.Width / 2, (double)plotArea.Height / 2);
				foreach (Sector sec in sectors)
				{
					if (!string.IsNullOrWhiteSpace(sec.Caption))
					{
						SetBasicSectorInfo(sec, sec.StdInfo, center);
						min = Math.Min(sec.StdInfo.MinDistance, min);
					}
				}
				
				// Only sectors whose choice is still open get a two-line alternative, which is
				// also pushed to the edge to get its MinDistance.
				foreach (Sector sec in sectors)
				{
					if (sec.SelectedInfo != null)
						continue;
					
					sec.TwoLinesInfo = new CaptionInfo();
					sec.TwoLinesInfo.Caption = sec.Caption;
					sec.TwoLinesInfo.Rects = textMeasuring.SplitToMinWidthTwoLines(sec.Caption, font);
					var bound2Lines = TextMeasuring.GetBoundRectangle(sec.TwoLinesInfo.Rects);
					var capRectTwoLines = new AlfaDRect(bound2Lines.X, bound2Lines.Y, bound2Lines.Width, bound2Lines.Height);
					sec.TwoLinesInfo.CapRect = capRectTwoLines;
					SetBasicSectorInfo(sec, sec.TwoLinesInfo, center);
				}
				
				// Each entry is -1 for a fixed sector, 0 for the standard layout and 1 for the
				// two-line layout.
				int[] initCouple = null;
				int count = sectors.Count(s => s.SelectedInfo == null);
				initCouple = GetInitCouple(sectors);
				
				// With 10 or more open sectors, count becomes 0 and a single pass with j = 1 sets
				// only the last open sector to two lines. Otherwise j runs from 1 to 2^count,
				// covering every pattern; the top value's digits below its leading 1 are all
				// zeros, which is the all-standard case.
				if (count >= 10)
					count = 0;
				
				int number = (int)Math.Pow(2, count);
				
				int j = 0;
				int[] couple = initCouple.Clone() as int[];
				double res = min;
				// A pattern's score is the smallest MinDistance over all sectors, capped by half
				// the smaller plot side. The highest score wins, and ties keep the earlier
				// pattern.
				while (j < number)
				{
					j++;
					SetCurrCouple(j, initCouple);
					
					min = Math.Min((double)plotArea.Width / 2, (double)plotArea.Height / 2);
					CaptionInfo info = null;
					for (int k = 0; k < sectors.Count; k++)
					{
						Sector sec = sectors[k];
						
						switch (initCouple[k])
						{
							case 0:
								info = sec.StdInfo;
								break;
							case 1:
								info = sec.TwoLinesInfo;
								break;
							case -1:
								info = sec.SelectedInfo;
								break;
						}
						
						min = Math.Min(info.MinDistance, min);
					}
					if (min > res)
					{
						res = min;
						couple = initCouple.Clone() as int[];
					}
				}
				
				// The circle of this radius around center stays clear of the nearest chosen
				// caption as laid out at the plot edge.
				radius = res;
				
				// Copies the winning choice into SelectedInfo; fixed sectors already have it.
				for (int l = 0; l < sectors.Count; l++)
				{
					Sector sec = sectors[l];
					switch (couple[l])
					{
						case -1:
							continue;
						case 0:								
							sec.SelectedInfo = sec.StdInfo;
							break;
						case 1:								
							sec.SelectedInfo = sec.TwoLinesInfo;
							break;
					}
				}
				
				// Moves each chosen caption in from the plot edge so it touches the circle of
				// radius along its bisector.
				foreach (Sector sec in sectors)
				{
					if (sec.SelectedInfo == null || sec.SelectedInfo.Rects.Count == 0)
						continue;
					
					// A single line is centred vertically on the bisector point.
					if (sec.SelectedInfo.Rects.Count == 1)
					{
						var r = sec.SelectedInfo.Rects[0].Rectangle;
						AlfaDRect capRect = new AlfaDRect(r.X, r.Y, r.Width, r.Height);
						AlfaDRect sectorRect = GetSectorRectangle(sec.BisectorAngle, capRect, center, radius, VerAlignment.Center);
						sectorRect.Round8();
						sec.SelectedInfo.Rects[0].Rectangle = sectorRect;
						sec.SelectedInfo.CapRect = sectorRect;
					}
					else
					{
						// The first line is placed with its bottom at the bisector point, and the
						// second is moved by the same offset to keep the line spacing. If that
						// puts the second line inside the circle, the pair is placed again
						// starting from the second line, top-aligned, and the first line follows
						// it.
						var r0 = sec.SelectedInfo.Rects[0].Rectangle;
						AlfaDRect capRect0 = new AlfaDRect(r0.X, r0.Y, r0.Width, r0.Height);
						AlfaDRect sectorRect0 = GetSectorRectangle(sec.BisectorAngle, capRect0, center, radius, VerAlignment.Bottom);
						sectorRect0.Round8();
						
						var r1 = sec.SelectedInfo.Rects[1].Rectangle;
						AlfaDRect capRect1 = new AlfaDRect(r1.X, r1.Y, r1.Width, r1.Height);
						capRect1.Offset(sectorRect0.X - r0.X, sectorRect0.Y - r0.Y);
						AlfaDRect sectorRect1 = new AlfaDRect(capRect1);
						
						if (GetMinDistance(center, sectorRect1) < radius)
						{
							capRect1 = new AlfaDRect(r1.X, r1.Y, r1.Width, r1.Height);
							sectorRect1 = GetSectorRectangle(sec.BisectorAngle, capRect1, center, radius, VerAlignment.Top);
							sectorRect1.Round8();
							capRect0 = new AlfaDRect(r0.X, r0.Y, r0.Width, r0.Height);
							capRect0.Offset(sectorRect1.X - r1.X, sectorRect1.Y - r1.Y);
							sectorRect0 = new AlfaDRect(capRect0);
						}
						
						sec.SelectedInfo.Rects[0].Rectangle = sectorRect0;
						sec.SelectedInfo.Rects[1].Rectangle = sectorRect1;
						
						var boundRect = TextMeasuring.GetBoundRectangle(sec.SelectedInfo.Rects);
						sec.SelectedInfo.CapRect = new AlfaDRect(boundRect.X, boundRect.Y, boundRect.Width, boundRect.Height);
					}
					
					// Runs last, so clipping sees the final caption position.
					AlignSectorCaptionInfo(sec.SelectedInfo, textMeasuring, font);
				}
			}
			finally
			{
				font.Dispose();
				textMeasuring.Dispose();
			}
        }
        
        
        
        /// <summary>
        /// If CapRect extends beyond the plot area, trims it to the area and lays the caption out
        /// again inside the trimmed box. Captions fully inside are left as they are. Example: X -5
        /// with width 40 becomes X 0 with width 35. A box trimmed to zero width keeps its old line
        /// rectangles.
        /// </summary>
        private void AlignSectorCaptionInfo(CaptionInfo anInfo, TextMeasuring tm, Font aFont)
        {
            bool isOff = false;
            AlfaDRect rect = anInfo.CapRect;
            if (rect.Left < 0 || rect.Right > plotArea.Width || rect.Top < 0 || rect.Bottom > plotArea.Height)
                isOff = true;

            if (isOff)
            {
                if (rect.X < 0)
                {
                    rect.Width += rect.X;
                    rect.X = 0;
                }
                if (rect.Right > plotArea.Width)
                    rect.Width += -(rect.Right - plotArea.Width);
                if (rect.Width < 0)
                    rect.Width = 0;
                if (rect.Y < 0)
                {
                    rect.Height += rect.Y;
                    rect.Y = 0;
                }
                if (rect.Bottom > plotArea.Height)
                    rect.Height += -(rect.Bottom - plotArea.Height);
                if (rect.Height < 0)
                    rect.Height = 0;

                rect.Round8();
                anInfo.CapRect = rect;

                if (rect.Width > 0)
                    anInfo.Rects = tm.LayoutString(anInfo.Caption, aFont, stdFormat, rect);
            }
        }
        
        
        /// <summary>
        /// Marks sectors whose SelectedInfo is already set as -1 and all others as 0.
        /// </summary>
        private int[] GetInitCouple(List<Sector> sectors)
        {
            int[] couple = new int[sectors.Count];
            for (int i = 0; i < sectors.Count; i++)
            {
                if (sectors[i].SelectedInfo != null)
                    couple[i] = -1;
                else
                    couple[i] = 0;
            }

            return couple;
        }
        
        
        /// <summary>
        /// Writes the binary digits of the value, lowest first, into open positions from the last
        /// sector backwards, skipping fixed positions without using a digit. Example: 5 ("101")
        /// with [0, -1, 0, 0] gives [1, -1, 0, 1]. Open positions beyond the digits keep their
        /// values, which are still 0 because the search passes increasing values.
        /// </summary>
        private void SetCurrCouple(int aCurrCoupleValue, int[] currCouple)
        {
            string binaryValue = Convert.ToString(aCurrCoupleValue, 2);
    
            int j = binaryValue.Length - 1;
            for (int i = currCouple.Length - 1; i >= 0; i--)
            {
                if (j < 0)
                    break;

                if (currCouple[i] == -1)
                    continue;

                switch (binaryValue[j])
                {
                    case '0':
                        currCouple[i] = 0;
                        break;
                    case '1':
                        currCouple[i] = 1;
                        break;
                }

                j--;
            }
        }

        /// <summary>
        /// Builds the standard caption layout and decides whether the sector's choice is final.
        /// Captions with a line break are split into two lines and fixed. So are captions wider
        /// than a third of the plot width while the bisector lies within 30 degrees of horizontal.
        /// A single line is fixed unless it contains one of TextMeasuring.LastChars, which leaves
        /// it open for the two-line search.
        /// </summary>
        private void SetSectorStdInfo(Sector aSector, TextMeasuring tm, Font aFont)
        {
            if (string.IsNullOrWhiteSpace(aSector.Caption))
                return;

            double minTangent = 0.16666666666666666;
            // The bisector is taken as a fraction of a half turn, in the range 0 to 1. The
            // comparison with 1/6 treats the bisector as near the horizontal axis when that value
            // is below 1/6, and also when it is above 5/6.
            double canAngle = (aSector.BisectorAngle % 180.0) / 180.0;
            bool haveVertical = false;
            if (canAngle < minTangent || 1 - canAngle < minTangent)
                haveVertical = true;

            // Example: a 300 px wide plot area allows captions up to 100 px wide.
            double capMaxWidth = (double)plotArea.Width / 3;
            
            AlfaDRect capRect;
            
            if (aSector.Caption.Contains('\n'))
            {
                aSector.StdInfo.Rects = tm.SplitToMinWidthTwoLines(aSector.Caption, aFont);
                var bound = TextMeasuring.GetBoundRectangle(aSector.StdInfo.Rects);
                capRect = new AlfaDRect(bound.X, bound.Y, bound.Width, bound.Height);
                aSector.StdInfo.CapRect = capRect;
                aSector.StdInfo.Caption = aSector.Caption;
                aSector.SelectedInfo = aSector.StdInfo;
            }
            else 
            {
                var size = tm.MeasureString(aSector.Caption, aFont);
                if (haveVertical && (size.Width > capMaxWidth))
                {
                    aSector.StdInfo.Rects = tm.SplitToMinWidthTwoLines(aSector.Caption, aFont);
                    var bound = TextMeasuring.GetBoundRectangle(aSector.StdInfo.Rects);
                    capRect = new AlfaDRect(bound.X, bound.Y, bound.Width, bound.Height);
                    aSector.StdInfo.CapRect = capRect;
                    aSector.StdInfo.Caption = aSector.Caption;
                    aSector.SelectedInfo = aSector.StdInfo;
                }
                else
                {
                    capRect = new AlfaDRect(0, 0, size.Width, size.Height);
                    aSector.StdInfo.CapRect = capRect;
                    var strRect = new TextMeasuring.StringRectangleObject(aSector.Caption, capRect);
                    aSector.StdInfo.Rects.Add(strRect);
                    aSector.StdInfo.Caption = aSector.Caption;
                    if (aSector.Caption.LastIndexOfAny(TextMeasuring.LastChars) == -1)
                        aSector.SelectedInfo = aSector.StdInfo;
                }
            }

            // Near the horizontal axis, a layout still wider than the limit is laid out again in a
            // box of that width, and its bounds are taken again.
            if (haveVertical && (capRect.Width > capMaxWidth))
            {
                capRect.Width = capMaxWidth;

                aSector.StdInfo.Rects = tm.LayoutString(aSector.StdInfo.Caption, aFont, stdFormat, capRect);
                var bound = TextMeasuring.GetBoundRectangle(aSector.StdInfo.Rects);
                capRect = new AlfaDRect(bound.X, bound.Y, bound.Width, bound.Height);
                aSector.StdInfo.CapRect = capRect;
            }
        }
        
        
        /// <summary>
        /// Moves the caption to the plot edge where the bisector ray from aCenter meets it, then
        /// records its MinDistance. In each quadrant, val and val2 are the ray lengths to the
        /// vertical and horizontal edges after allowing for half the caption size. The shorter one
        /// is reached first, so the caption is pinned to that edge. Example: plot 200 by 100,
        /// centre (100, 50), caption 40 by 10, bisector 45: val 113.1 and val2 63.6, so the caption
        /// lands at x 125, y 0.
        /// </summary>
        private void SetBasicSectorInfo(Sector aSector, CaptionInfo anInfo, AlfaDPoint aCenter)
        {
            AlfaDRect capRect = anInfo.CapRect;

            double alpha = aSector.BisectorAngle;

            double sinX, cosY;
            double xcord = 0, ycord = 0;

            #region корректировка размеров

            // This clamp affects only the local copy used to compute coordinates; CapRect is read
            // again below before the offset is applied.
            if (plotArea.Width - capRect.Width < 0)
                capRect.Width = (float)(plotArea.Width - 1);
            if (plotArea.Height - capRect.Height < 0)
                capRect.Height = (float)(plotArea.Height - 1);

            #endregion

            #region определение координат подписи

            AlfaDSize offset;

            if (alpha == 0.0)
            {
                xcord = plotArea.Width - capRect.Width;
                ycord = aCenter.Y - (capRect.Height / 2.0);
            }
            else if (alpha > 0 && alpha < 90.0)
            {
                double radAlpha = alpha * Math.PI / 180.0;

                double val = (plotArea.Width - capRect.Width) / 2.0 / Math.Cos(radAlpha);
                double val2 = (plotArea.Height - capRect.Height) / 2.0 / Math.Sin(radAlpha);
                if (val < val2)
                {
                    sinX = val * Math.Sin(radAlpha);
                    xcord = plotArea.Width - capRect.Width;
                    ycord = aCenter.Y - sinX - (capRect.Height / 2.0);
                }
                else
                {
                    cosY = val2 * Math.Cos(radAlpha);
                    xcord = aCenter.X + cosY - (capRect.Width / 2.0);
                    ycord = 0;
                }
            }
            else if (alpha == 90.0)
            {
                xcord = aCenter.X - (capRect.Width / 2.0);
                ycord = 0;
            }
            else if (alpha > 90.0 && alpha < 180.0)
            {
                double radAlpha = (180.0 - alpha) * Math.PI / 180.0;

                double val = (plotArea.Width - capRect.Width) / 2.0 / Math.Cos(radAlpha);
                double val2 = (plotArea.Height - capRect.Height) / 2.0 / Math.Sin(radAlpha);
                if (val < val2)
                {
                    sinX = val * Math.Sin(radAlpha);
                    xcord = 0;
                    ycord = aCenter.Y - sinX - (capRect.Height / 2.0);
                }
                else
                {
                    cosY = val2 * Math.Cos(radAlpha);
                    xcord = aCenter.X - cosY - (capRect.Width / 2.0);
                    ycord = 0;
                }
            }
            else if (alpha == 180.0)
            {
                xcord = 0;
                ycord = aCenter.Y - (capRect.Height / 2.0);
            }
            else if (alpha > 180.0 && alpha < 270.0)
            {
                double radAlpha = (alpha - 180) * Math.PI / 180.0;

                double val = (plotArea.Width - capRect.Width) / 2.0 / Math.Cos(radAlpha);
                double val2 = (plotArea.Height - capRect.Height) / 2.0 / Math.Sin(radAlpha);
                if (val < val2)
                {
                    sinX = val * Math.Sin(radAlpha);
                    xcord = 0;
                    ycord = aCenter.Y + sinX - (capRect.Height / 2.0);
                }
                else
                {
                    cosY = val2 * Math.Cos(radAlpha);
                    xcord = aCenter.X - cosY - (capRect.Width / 2.0);
                    ycord = plotArea.Height - capRect.Height;
                }
            }
            else if (alpha == 270.0)
            {
                xcord = aCenter.X - (capRect.Width / 2.0);
                ycord = plotArea.Height - capRect.Height;
            }
            else if (alpha > 270.0 && alpha < 360.0)
            {
                double radAlpha = (360 - alpha) * Math.PI / 180.0;

                double val = (plotArea.Width - capRect.Width) / 2.0 / Math.Cos(radAlpha);
                double val2 = (plotArea.Height - capRect.Height) / 2.0 / Math.Sin(radAlpha);
                if (val < val2)
                {
                    sinX = val * Math.Sin(radAlpha);
                    xcord = plotArea.Width - capRect.Width;
                    ycord = aCenter.Y + sinX - (capRect.Height / 2.0);
                }
                else
                {
                    cosY = val2 * Math.Cos(radAlpha);
                    xcord = aCenter.X + cosY - (capRect.Width / 2.0);
                    ycord = plotArea.Height - capRect.Height;
                }
            }

            // Only negative coordinates are clamped here; the far edges are handled by the
            // placement above.
            if (xcord < 0) xcord = 0;
            if (ycord < 0) ycord = 0;
            
            #endregion
            
            // The same offset moves the bounding box and every line rectangle, so the lines keep
            // their relative positions.
            offset = new AlfaDSize(xcord - capRect.X, ycord - capRect.Y);
            capRect = anInfo.CapRect;
            capRect.Offset(offset.Width, offset.Height);
            anInfo.CapRect = capRect;

            OffsetInfoRectangles(anInfo, offset);
            anInfo.MinDistance = GetMinDistance(aCenter, anInfo);
        }

        private void OffsetInfoRectangles(CaptionInfo anInfo, AlfaDSize anOffset)
        {
            // The offset is rounded by Round8 and then narrowed to float, because RectangleF
            // stores floats.
            anOffset.Round8();
            foreach (TextMeasuring.StringRectangleObject strRect in anInfo.Rects)
            {
                RectangleF rect = strRect.Rectangle;
                rect.Offset((float)anOffset.Width, (float)anOffset.Height);
                strRect.Rectangle = rect;
            }
        }

        /// <summary>
        /// Smallest distance over all line rectangles; with no rectangles the result is
        /// double.MaxValue.
        /// </summary>
        private double GetMinDistance(AlfaDPoint aPoint, CaptionInfo anInfo)
        {
            double res = double.MaxValue;
            foreach (TextMeasuring.StringRectangleObject strRect in anInfo.Rects)
            {
                RectangleF rect = strRect.Rectangle;
                AlfaDRect alfaRect = new AlfaDRect(rect.X, rect.Y, rect.Width, rect.Height);
                res = Math.Min(GetMinDistance(aPoint, alfaRect), res);
            }

            return res;
        }

        /// <summary>
        /// Distance from the point to the rectangle outline: the four corners, plus the
        /// perpendicular distance to an edge whenever the point lies within that edge's span. A
        /// point inside the rectangle gets its distance to the nearest edge, not zero. Example: the
        /// point (0,0) and a rectangle spanning x 3 to 7 and y -1 to 1 give 3.
        /// </summary>
        private double GetMinDistance(AlfaDPoint aPoint, AlfaDRect aRect)
        {
            double res = double.MaxValue;

            res = Math.Min(AlfaDPoint.Distance(aPoint, aRect.TopLeft), res);
            res = Math.Min(AlfaDPoint.Distance(aPoint, aRect.TopRight), res);
            res = Math.Min(AlfaDPoint.Distance(aPoint, aRect.BottomLeft), res);
            res = Math.Min(AlfaDPoint.Distance(aPoint, aRect.BottomRight), res);

            if (aPoint.X >= aRect.Left && aPoint.X <= aRect.Right)
            {
                res = Math.Min(Math.Abs(aPoint.Y - aRect.Top), res);
                res = Math.Min(Math.Abs(aPoint.Y - aRect.Bottom), res);
            }

            if (aPoint.Y >= aRect.Top && aPoint.Y <= aRect.Bottom)
            {
                res = Math.Min(Math.Abs(aPoint.X - aRect.Left), res);
                res = Math.Min(Math.Abs(aPoint.X - aRect.Right), res);
            }

            return res;
        }

        /// <summary>
        /// Returns aCapRect moved, at unchanged size, to sit just outside the circle of aRadius
        /// around aCenter along aBisectorAngle. The caption goes above the circle in the upper
        /// quadrants and below it in the lower ones. aVAlign sets which part of the caption height
        /// lines up with the bisector point; between 0 and 180 the deltaY values for Top and Bottom
        /// are swapped.
        /// </summary>
        private AlfaDRect GetSectorRectangle(double aBisectorAngle, AlfaDRect aCapRect, AlfaDPoint aCenter, double aRadius, VerAlignment aVAlign)
        {
            double xcord = 0, ycord = 0, deltaY = 0;

            switch (aVAlign)
            {
                case VerAlignment.Center:
                    deltaY = aCapRect.Height / 2;
                    break;
                case VerAlignment.Top:
                    deltaY = 0;
                    break;
                case VerAlignment.Bottom:
                    deltaY = aCapRect.Height;
                    break;
            }

            if (aBisectorAngle == 0.0)
            {
                xcord = aCenter.X + aRadius;
                ycord = aCenter.Y - deltaY;
            }
            else if (aBisectorAngle > 0 && aBisectorAngle < 90.0)
            {
                switch (aVAlign)
                {
                    case VerAlignment.Top:
                        deltaY = aCapRect.Height;
                        break;
                    case VerAlignment.Bottom:
                        deltaY = 0;
                        break;
                }

                double radAlpha = aBisectorAngle * Math.PI / 180.0;
                // temp is the horizontal shift: half the caption width less deltaY times the
                // cotangent of the angle. When R times that cotangent is smaller than temp, the
                // caption keeps the full radius with no shift. Otherwise GetCenterSide gives the
                // length x along the bisector.
                double offsetX = deltaY * Math.Tan(Math.PI / 2 - radAlpha);
                double temp = aCapRect.Width / 2 - offsetX;
                double tempWithX = aRadius * Math.Tan(Math.PI / 2 - radAlpha);
                double x = aRadius;
                if (tempWithX < temp)
                    temp = 0;
                else
                    x = GetCenterSide(aRadius, temp, radAlpha);
                xcord = aCenter.X + x * Math.Cos(radAlpha) - temp;
                ycord = aCenter.Y - x * Math.Sin(radAlpha) - aCapRect.Height;
            }
            else if (aBisectorAngle == 90.0)
            {
                xcord = aCenter.X - aCapRect.Width / 2;
                ycord = aCenter.Y - aRadius - aCapRect.Height;
            }
            else if (aBisectorAngle > 90.0 && aBisectorAngle < 180.0)
            {
                switch (aVAlign)
                {
                    case VerAlignment.Top:
                        deltaY = aCapRect.Height;
                        break;
                    case VerAlignment.Bottom:
                        deltaY = 0;
                        break;
                }

                double radAlpha = (180.0 - aBisectorAngle) * Math.PI / 180.0;
                double offsetX = deltaY * Math.Tan(Math.PI / 2 - radAlpha);
                double temp = aCapRect.Width / 2 - offsetX;
                double tempWithX = aRadius * Math.Tan(Math.PI / 2 - radAlpha);
                double x = aRadius;
                if (tempWithX < temp)
                    temp = 0;
                else
                    x = GetCenterSide(aRadius, temp, radAlpha);
                xcord = aCenter.X - x * Math.Cos(radAlpha) + temp - aCapRect.Width;
                ycord = aCenter.Y - x * Math.Sin(radAlpha) - aCapRect.Height;
            }
            else if (aBisectorAngle == 180.0)
            {
                xcord = aCenter.X - aRadius - aCapRect.Width;
                ycord = aCenter.Y - deltaY;
            }
            else if (aBisectorAngle > 180.0 && aBisectorAngle < 270.0)
            {
                double radAlpha = (aBisectorAngle - 180.0) * Math.PI / 180.0;
                double offsetX = deltaY * Math.Tan(Math.PI / 2 - radAlpha);
                double temp = aCapRect.Width / 2 - offsetX;
                double tempWithX = aRadius * Math.Tan(Math.PI / 2 - radAlpha);
                double x = aRadius;
                if (tempWithX < temp)
                    temp = 0;
                else
                    x = GetCenterSide(aRadius, temp, radAlpha);
                xcord = aCenter.X - x * Math.Cos(radAlpha) + temp - aCapRect.Width;
                ycord = aCenter.Y + x * Math.Sin(radAlpha);
            }
            else if (aBisectorAngle == 270.0)
            {
                xcord = aCenter.X - aCapRect.Width / 2;
                ycord = aCenter.Y + aRadius;
            }
            else if (aBisectorAngle > 270.0 && aBisectorAngle < 360.0)
            {
                double radAlpha = (360 - aBisectorAngle) * Math.PI / 180.0;
                double offsetX = deltaY * Math.Tan(Math.PI / 2 - radAlpha);
                double temp = aCapRect.Width / 2 - offsetX;
                double tempWithX = aRadius * Math.Tan(Math.PI / 2 - radAlpha);
                double x = aRadius;
                if (tempWithX < temp)
                    temp = 0;
                else
                    x = GetCenterSide(aRadius, temp, radAlpha);
                xcord = aCenter.X + x * Math.Cos(radAlpha) - temp;
                ycord = aCenter.Y + x * Math.Sin(radAlpha);
            }

            aCapRect.X = xcord;
            aCapRect.Y = ycord;

            return aCapRect;
        }

        /// <summary>
        /// Solves a triangle by the law of sines, with sides aRadius and aTangentWidth and anAngle
        /// opposite aRadius, and returns the third side. It returns 0 when no such triangle exists
        /// because the sine ratio exceeds 1. When aTangentWidth exceeds aRadius, the obtuse second
        /// angle is used. Example: 100, 50 and 90 degrees give angles of 30 and 60 and a result of
        /// 86.6.
        /// </summary>
        private double GetCenterSide(double aRadius, double aTangentWidth, double anAngle)
        {
            double temp = aTangentWidth * Math.Sin(anAngle) / aRadius;
            if (temp > 1.0)
                return 0.0;

            double angleVertex = Math.PI / 2;
            if (temp < 1.0)
            {
                angleVertex = Math.Asin(temp);
                if (aRadius < aTangentWidth)
                    angleVertex = Math.PI - angleVertex;
            }

            double angle = Math.PI - anAngle - angleVertex;
            return aRadius * Math.Sin(angle) / Math.Sin(anAngle);
        }

		/// <summary>
		/// InitLayout sets plotArea, center, values and the sector index that every later step
		/// reads. LayoutSectors sets radius, which gives plotRadius, and only then can LayoutShells
		/// and LayoutItems scale to plotRadius.
		/// </summary>
		public override void PreRender()
		{
			InitLayout();
			SetItemColors();
			LayoutSectors();			
			// Leaves a 10 px gap between the plot circle and the nearest caption.
			plotRadius = radius - 10;
			LayoutShells();
			LayoutItems();
		}
		
		
		
		/// <summary>
		/// Loads the colour map with every non-empty item reference; only items without an explicit
		/// colour take the mapped colour.
		/// </summary>
		private void SetItemColors()
		{
			RefHashArray refs = new RefHashArray();
			foreach (AlfaPortfolioItem it in portfolioData)
			{
				if(!it.Reference.IsEmpty)
					refs.Adjoin(it.Reference);
			}
			
			ObjectColorMap map = GetColorMap();
			map.LoadColors(refs.RefArray);
			foreach (AlfaPortfolioItem it in portfolioData)
			{
				if(it.Color == Color.Empty)
					it.Color = map.GetObjectColor(it.Reference);
			}
		}
		

		/// <summary>
		/// Adds one margin on each side, so the result is still two margins smaller than the
		/// control in each dimension.
		/// </summary>
		public Size GetExtendedPlotArea()
		{
			return new Size(plotArea.Width + plotMargins*2, plotArea.Height + plotMargins*2);
		}
	}
}
