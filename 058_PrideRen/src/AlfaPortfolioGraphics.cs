/*
 * Defines a portfolio bubble chart over items that each have an X value, a Y value, a power, a
 * color and a reference, drawn against labelled X and Y zones. PreRender fills in missing item
 * colors from the color map. It also spreads items that share the same position and power onto
 * rings by writing XRenderValue and YRenderValue. CalculateChartBox reads those render values, and
 * CalculateFullBox adds margins around the resulting box. The legend methods turn items and trend
 * lines into legend groups, and CreateXaml writes the same data as a Visifire chart XAML string.
 * The GDI+ measuring helpers estimate legend row wrapping with Verdana at 10 pixels.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing; 
using System.Text; 
using System.Drawing.Drawing2D;
using System.Xml;
using System.Net;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;
using QuanoLix;
using AlfaCore;
using System.Linq;

namespace PrideRen
{
	public class AlfaPortfolioGraphics : AlfaSvgChartBusinessGraphics, IWebExportAware
	{
		/// <summary>
		/// Chart items. IsEmpty, every layout step and the XAML data points read this array.
		/// </summary>
		protected AlfaPortfolioItemArray					portfolioData = new AlfaPortfolioItemArray();
		/// <summary>
		/// Labels for the X zones, split on commas into three by default. The zone count sets the
		/// grid interval in CreateXaml and the bubble step in CalculateChartBox.
		/// </summary>
		protected AlfaStrArray								xZones = new AlfaStrArray("low,medium,high", ',');
		protected AlfaStrArray								yZones = new AlfaStrArray("low,medium,high", ',');
		protected string									        xAxisName = "";
		protected string									        yAxisName = "";
		protected string									        powerAxisName = "";
		/// <summary>
		/// Axis range in data units. CreateXaml emits an axis and any data points only when the
		/// maximum is strictly greater than the minimum.
		/// </summary>
		protected double									       minX;
		protected double									       maxX = 100;
		protected double									       minY;
		protected double									       maxY = 100;
		protected double									       minPower = 1;
		protected double									       maxPower = 1;
		protected bool										quadrantLayout;
		protected bool										bGridLines;
		protected Color										gridColor = Color.Gray;
		protected bool										bAutoPowerNumbering = true;
		/// <summary>
		/// Jagged array indexed as [yZone][xZone]. GetZoneColor falls back to a gray checkerboard
		/// for any null row or any index out of range.
		/// </summary>
		protected Color[] []								zoneColors;
		protected AlfaPortfolioLineArray					          lines;
		protected bool										bShowSymbols;
		protected bool										bShowSymbolsInLegend;
		/// <summary>
		/// Placed between an item's SymbolInside and a space before its text when symbols are shown
		/// in the legend.
		/// </summary>
		protected string									        symbolDelimiter = ".";
		protected AlfaStrArray								bubbleSizeLegendText = new AlfaStrArray();
		protected Color										defaultBackColor = Color.Empty;
		/// <summary>
		/// Gets or sets the color of the selection outline
		/// </summary>
		public Color SelectionOutlineColor { get; set; } = Color.Gray;
    /// <summary>
    /// Gets or sets the width of the selection outline
    /// </summary>
    public double SelectionOutlineWidth { get; set; } = 5;
					/// <summary>
		/// Gets or sets the trending lines
		/// </summary>
		public IList<AlfaPortfolioTrendLine> TrendLines { get; set; }= new List<AlfaPortfolioTrendLine>();
		//---
		public AlfaPortfolioGraphics() : base()
		{
			// The default size is 800 by 600. GetSize may scale it up for large item counts.
			legendItemType = LegendItemType.GradientCircle;
			width = 800;
			height = 600;
		}
		//---
		public string PowerAxisName
		{
			get { return			powerAxisName; 
			}
			set { powerAxisName	= value; }
		}
		//---
		public Color  DefaultBackColor
		{
			get { return			defaultBackColor; }
			set { defaultBackColor	= value; }
		}
		//---
		public AlfaStrArray  BubbleSizeLegendText
		{
			get { return bubbleSizeLegendText; }
			set { bubbleSizeLegendText = value; }
		}
		//---
		public string SymbolDelimiter
		{
			get { return			symbolDelimiter; }
			set { symbolDelimiter	= value; }
		}
		//---
		public bool ShowSymbolsInLegend
		{
			get { return			bShowSymbolsInLegend; }
			set { bShowSymbolsInLegend	= value; }
		}
		//---
		public bool ShowSymbols
		{
			get { return          bShowSymbols; }
			set { bShowSymbols	= value; }
		}
		//---
		public bool AutoPowerNumbering
		{
			get { return          bAutoPowerNumbering; }
			set { bAutoPowerNumbering	= value; }
		}
		//---
		public Color GridColor
		{
			get { return			gridColor; }
			set { gridColor			= value; }
		}
		//---
		public AlfaPortfolioLineArray Lines
		{
			get { return			lines; }
			set { lines				= value; }
		}
		//---
		public bool GrindLines
		{
			get { return			bGridLines; }
			set { bGridLines		= value; }
		}
		//---
		public Color [][] ZoneColors
		{
			get { return			zoneColors; }
			set { zoneColors		= value; }
		}
		//---
		public override bool IsEmpty
		{
			get 
			{ 
				// The chart counts as empty when it has no items or when either zone list has no
				// labels.
				return (portfolioData == null || portfolioData.Count == 0 || xZones.Count == 0 || yZones.Count == 0); 
			}
		}
		//---
		public override bool IsRefEmpty
		{
			get 
			{ 
				// True when the chart is empty or when no item has a non-empty Reference.
				if (IsEmpty)
				{
					return true;
				}
				for (int i=0; i<portfolioData.Count; i++)
				{
					if (!portfolioData[i].Reference.IsEmpty)
					{
						return false;
					}
				}
				return true; 
			}
		}
		//---
		public AlfaPortfolioItemArray PortfolioData
		{
			get { return portfolioData;		}
			set { portfolioData = value; }
		}
		//---
		public AlfaStrArray XZones
		{
			get { return xZones;	}
			set { xZones = value; }
		}
		//---
		public AlfaStrArray YZones
		{
			get { return yZones;	}
			set { yZones = value; }
		}
		//---
		public bool QuadrantLayout
		{
			get { return			quadrantLayout; }
			set { quadrantLayout	= value; }
		}
		//---
		public double MinPower
		{
			get { return              minPower; }
			set { minPower  = value; }
		}
		//---
		public double MaxPower
		{
			get { return                maxPower; }
			set { maxPower  = value; }
		}
		//---
		public double MinX
	    {
			get { return minX; }
			set { minX = value; }
		}
		//---
		public double MaxX
		{
			get { return maxX; }
			set { maxX = value; }
		}
		//---
		public double MinY
		{
			get { return minY; }
			set { minY = value; }
		}
		//---
		public double MaxY
		{
			get { return maxY; }
			set { maxY = value; }
		}
		//---
		public string XAxisName
		{
			get { return xAxisName;  }
			set { xAxisName	= value; }
		}
		//---
		public string YAxisName
		{
			get { return yAxisName;  }
			set { yAxisName = value; }
		}
		//---
		protected override string GetSelectedItemId()
		{
			// Returns the Id of the first item whose Reference equals Selection, or an empty
			// string when none matches.
			for (int i=0; i<portfolioData.Count; i++)
			{
				AlfaPortfolioItem item = portfolioData[i];
				if (item.Reference.Equals(Selection))
				{
					return item.Id;
				}
			}
			return "";
		}
		//---
		protected double SizeRatio
		{
			get 
			{
				// Scales with the square root of the item count beyond ten, but only when the
				// legend is drawn inside the chart. For example, 40 items give sqrt(4) = 2 and 20
				// items give about 1.414. With an external legend, or with ten items or fewer, the
				// ratio is 1.
				double ratio = 1;
				if (!RenderSettings.ExternalLegend)
				{
					if (portfolioData.Count>10)
					{
						ratio *= portfolioData.Count / 10.0;
						ratio = Math.Sqrt(ratio);
					}
				}
				return ratio;
			}
		}
		//---
		protected double MaxMinRatio
		{
			get 
			{ 
				// The count is the larger of the two zone counts, with a minimum of 1. With no X
				// zones the method returns 30 unchanged.
				double max = 30;
				int count = 1;
				if (count < xZones.Count)
				{
					count = xZones.Count;
				}
				if (count < yZones.Count)
				{
					count = yZones.Count;
				}
				if (xZones.Count < 1)
				{
					return max;
				}
          
				// Example: 3 zones, SizeRatio 1 and zoom 1 give 30/3 = 10. At zoom 2 the next
				// steps add 10*1*3, giving 40. Ten zones at zoom 1 give 3.
				max /= count;
				max *= SizeRatio * SizeRatio;
				max += max * (zoomFactor - 1) * 3;
				// The lower bound of 2 applies when many zones shrink the value, for example 20
				// zones at zoom 1 give 1.5.
				if (max < 2)
				{
					max = 2;
				}
				return max;
			}
		}
		//---
		protected override Size GetPreferredSizeForWebExport()
		{
			return new Size(this.Width, this.Height);
		}
		//---
		protected override Size GetSize()
		{
			Size size = base.GetSize();
			// The count test is above 7, but SizeRatio is still 1 up to 10 items, so the size
			// grows only past 10 items with an internal legend. Example: 800x600 with 40 items
			// becomes 1600x1200, rounded to the nearest pixel by the + 0.5.
			if (portfolioData.Count > 7)
			{
				double ratio = SizeRatio;
				size.Width  = (int)(size.Width  * ratio + 0.5);
				size.Height = (int)(size.Height * ratio + 0.5);
			}
			return size;
		}
		//---
		protected override double GetBottomMargin()
		{
			double margin = base.GetBottomMargin();
			if (RenderSettings.ExternalLegend)
			{
				return margin;
			}
			// With an internal legend the base margin is replaced by 72 scaled by SizeRatio, for
			// example 144 for 40 items.
			return 72 * this.SizeRatio;
		}
		//---
		private Color GetObjectColor(AlfaReference aRef)
		{
			return Color.Empty;
		}
		//---
		public override void PreRender()
		{
			// Holds the items already positioned. An item found here has already been placed as
			// part of an earlier group and does not start a new one.
			ArrayList tmpArray = new ArrayList();
			// The sorting and grouping work on a separate array built from portfolioData, sorted
			// by power.
			AlfaPortfolioItemArray tmpPortfolio = new AlfaPortfolioItemArray(portfolioData);
			tmpPortfolio.SortByPower(false);
			// Gathers non-empty references so the color map can load all of their colors in one
			// call before items are colored.
			RefHashArray items = new RefHashArray();
			for (int i=0; i<tmpPortfolio.Count; i++)
			{
				AlfaPortfolioItem item = tmpPortfolio[i];
				if (!item.Reference.IsEmpty)
				{
					items.Adjoin(item.Reference);
				}
			}

			ObjectColorMap colorMap = this.GetColorMap();
			colorMap.LoadColors(items.RefArray);

			for (int i=0; i<tmpPortfolio.Count; i++)
			{
				AlfaPortfolioItem item = tmpPortfolio[i];

				// An explicitly set item color is kept. Only Color.Empty is replaced from the map.
				if (item.Color == Color.Empty)
				{
					item.Color = colorMap.GetObjectColor(item.Reference);
				}

				// The group is every other item with exactly equal XValue, YValue and Power, using
				// double equality. The first item of the group keeps its render values, and only
				// the others are moved onto rings.
				if (tmpArray.IndexOf(item) == -1)
				{
					tmpArray.Insert(0, item);
					ArrayList ar = new ArrayList();
					for (int j=0; j<tmpPortfolio.Count; j++)
					{
						if (i != j)
						{
							AlfaPortfolioItem item2 = tmpPortfolio[j];
							if (item2.XValue == item.XValue &&
								item2.YValue == item.YValue &&
								item2.Power  == item.Power)
							{
								ar.Add(item2);
							}
						}
					}

					// Ring radii are 1.5% of the X range and 3% of the Y range, divided by the
					// zoom factor. Example: ranges 0..100 at zoom 1 give dX = 1.5 and dY = 3.
					double	dX		 = (maxX-minX) / 100 * (1.5 / this.ZoomFactor);
					double	dY		 = (maxY-minY) / 100 * (3.0 / this.ZoomFactor);
					// The first ring holds at most 8 items, or fewer when the group is smaller.
					int		count	 = 8;
					int		pos      = 0;
					int		layer    = 1;

					if (ar.Count < count)
					{
						count = ar.Count;
					}
					for (int j=0; j<ar.Count; j++)
					{
						AlfaPortfolioItem		item2= (AlfaPortfolioItem)ar[j];
						// Angles start at the top (pi/2) and step by 2*pi/count. Example: 3
						// duplicates with dX = 1.5 and dY = 3 get offsets (0, 3), (-1.30, -1.5)
						// and (1.30, -1.5).
						double			val_x = dX * layer * Math.Cos(Math.PI/2 + 2 * Math.PI * pos / count);
						double			val_y = dY * layer * Math.Sin(Math.PI/2 + 2 * Math.PI * pos / count);
						item2.XRenderValue = val_x;
						item2.YRenderValue = val_y;
						pos ++;
						if (pos == count)
						{
							pos = 0;
							// When a ring is full, the next one holds 1.5 times as many (8, 12,
							// 18, ...), capped at the items left, at radius layer times dX and dY.
							// Example: 10 duplicates put 8 on ring 1 and the remaining 2 on ring
							// 2, at angles 90 and 270 degrees.
							count = count + count/2;
							if (ar.Count-(j+1) < count)
							{
								count = ar.Count-(j+1);
							}
							layer ++;
						}
						tmpArray.Insert(0, item2);
					}
				}
			}
			// Numbering runs after positioning and works on portfolioData, not on the sorted
			// array.
			if (this.bAutoPowerNumbering && portfolioData != null)
			{
				portfolioData.SetAutoNumber();
			}						
		}
  //---
  protected RectangleF CalculateChartBox()
  {
   // With no items the box is just the axis range.
   if (portfolioData.Count < 1)
   {
     return new RectangleF((float)minX, (float)minY, (float)(maxX-minX), (float)(maxY-minY));
   }
   // The bubble half-extent is a quarter of the range, or a quarter of one zone when there is more
   // than one zone. Example: range 0..100 with 3 zones gives 100/3/4, about 8.33.
   double step_x = (maxX-minX) / 4;
   if (this.xZones.Count>1)
   {
     step_x = ((maxX-minX) / this.xZones.Count) / 4;
   }
   double step_y = (maxY-minY) / 4;
   if (this.yZones.Count>1)
   {
     step_y = ((maxY-minY) / this.yZones.Count) / 4;
   }
   double left   = minX;
   double right  = maxX;
   double top    = minY;
   double bottom = maxY;
   // Bubble extents are scaled relative to the largest power, so only the most powerful item
   // reaches the full step.
   double maxPw  = this.portfolioData[0].Power;
   for (int j=0; j<portfolioData.Count; j++)
   {
     AlfaPortfolioItem item = this.portfolioData[j];
     if (item.Power > maxPw)
     {
       maxPw = item.Power;
     }
   }
   for (int j=0; j<portfolioData.Count; j++)
   {
     AlfaPortfolioItem item = this.portfolioData[j];
     // Only items whose data values lie inside the axis range widen the box. The widening is
     // measured from XRenderValue and YRenderValue. If every power is 0, then Power/maxPw is NaN,
     // every comparison fails and the box stays at the axis range.
     if (item.XValue >= minX &&
       item.XValue <= maxX &&
       item.YValue >= minY &&
       item.YValue <= maxY)
     {
       double delta = step_x * (item.Power / maxPw);
       if (left > item.XRenderValue-delta) left = item.XRenderValue-delta;
       if (right < item.XRenderValue+delta) right = item.XRenderValue+delta;
       delta = step_y * (item.Power / maxPw);
       if (top > item.YRenderValue-delta) top = item.YRenderValue-delta;
       if (bottom < item.YRenderValue+delta) bottom = item.YRenderValue+delta;
     }
   }
   return new RectangleF((float)left, (float)top, (float)(right-left), (float)(bottom-top));
  }
  //---
  protected RectangleF CalculateFullBox()
  {
   RectangleF box = CalculateChartBox();
   float top    = box.Top;
   float left   = box.Left;
   float bottom = box.Bottom;
   float right  = box.Right;
   // Example for a 100x100 box in quadrant layout with both axis names set: 5 is added above, 6.67
   // + 8.33 = 15 below and 5.56 on the left, and nothing on the right.
   top -= box.Height / 20;
   if (this.quadrantLayout)
   {
     bottom += box.Height / 15;
   }
   else
   {
     right += box.Width / 30;
   }
   if (this.xAxisName != "")
   {
     bottom += box.Height / 12;
   }
   if (this.yAxisName != "")
   {
     left -= box.Width / 18;
   }
   return new RectangleF(left, top, right - left, bottom - top);
  }
  //--- 
  protected Color GetZoneColor(int yZone, int xZone)
  {
   // The default is a checkerboard. Cells where xZone + yZone is even get gray 250, and odd cells
   // get 243. So (0,0) is 250 and (0,1) is 243.
   int base_color = 250;
   int delta      = (xZone+yZone) % 2;
   Color cclr = Color.FromArgb(base_color-7*delta, base_color-7*delta, base_color-7*delta);
   if (this.zoneColors != null)
   {
     if (yZone >= 0 && yZone < zoneColors.Length)
     {
       Color [] cclrs = zoneColors[yZone];
       if (cclrs != null)
       {
         if (xZone >= 0 && xZone < cclrs.Length)
         {
           cclr = cclrs[xZone];
         }
       }
     }
   }
   return cclr;
  }
		//---
		public override AlfaPOLegendItemArray GetLegendItems()
		{
			// One legend entry per item in data order, using the item's color. With symbols on,
			// SymbolInside "3", delimiter "." and text "Sales" give "3. Sales".
			AlfaPOLegendItemArray items = new AlfaPOLegendItemArray();
      for (int j=0; j<portfolioData.Count; j++)
      {
       AlfaPortfolioItem item = (AlfaPortfolioItem)this.portfolioData[j];
       string 			 text = item.Text;
       if (this.bShowSymbolsInLegend)
       {
        text = item.SymbolInside + this.symbolDelimiter + " " + text;
       }
       AlfaPOLegendItem legendItem = new AlfaPOLegendItem(text, item.Color);
       items.Add(legendItem);
      }
      return items;
		}
		//---
  private AlfaPOLegendItem CreateLegentItem(AlfaPOLegendGroup aLegendGroup, AlfaPortfolioItem anItem)
  {
			// Items whose shape source is Icon and that have an icon become icon entries. All
			// others become a 16x16 shape of the item's shape and border with the caption beside
			// it.
			string text = this.bShowSymbolsInLegend ? anItem.SymbolInside + this.symbolDelimiter + " " + anItem.Text : anItem.Text;
			if (anItem.ShapeSource == AlfaPortfolioItem.ItemShapeSource.Icon && anItem.ItemIcon != null)
			{
				return aLegendGroup.CreateIcon(anItem.ItemIcon.picName, anItem.ItemIcon.picType, text);
			}
       AlfaPOLegendItem legendItem  = aLegendGroup.CreateRectangle(text, anItem.Color);
       legendItem.Type				= AlfaPOLegendItemType.ShapeWithCaption;
       legendItem.RectangleSize		= new Size(16, 16);
       legendItem.Shape				= anItem.Shape;
       legendItem.BorderColor		= anItem.BorderColor;
			return legendItem;
		}
    //---
    public override AlfaPOLegendGroup CreateDefaultLegend(AlfaPOLegend aLegend)
    {
			// The unnamed default group switches to two columns above 4 items. Only this group is
			// returned.
			AlfaPOLegendGroup group = aLegend.CreateGroup(string.Empty);
			if (this.portfolioData.Count > 0)
			{
				if (this.portfolioData.Count > 4)
				{
					group.ColumnCount = 2;
				}
				foreach (AlfaPortfolioItem item in this.portfolioData)
				{
					this.CreateLegentItem(group, item);
				}
			}
			// A snapshot of the existing groups, taken before any trend-line groups are created.
			// GroupBy yields each group name once, so a name is not created twice within this
			// loop.
			AlfaPOLegendGroup[] groups = aLegend.Groups.Cast<AlfaPOLegendGroup>().ToArray();
			// Only trend lines with both a group name and legend text appear. Lines that share a
			// group name go into the existing group with that Text, or into a new group created
			// for that name.
			foreach (var trendLineLegendGroup in TrendLines.Where(tl => !StringExtensions.IsEmptyOrNull(tl.LegendGroup) && !StringExtensions.IsEmptyOrNull(tl.LegendText)).GroupBy(tl => tl.LegendGroup))
			{
				AlfaPOLegendGroup legendGroup = groups.FirstOrDefault(gr => gr.Text == trendLineLegendGroup.Key) ?? aLegend.CreateGroup(trendLineLegendGroup.Key);
				foreach (var tLine in trendLineLegendGroup)
				{
					legendGroup.CreateArcImage(tLine, tLine.LegendText, Color.Empty, legendGroup.BackgroundColor, Color.Empty);
				}
			}
			return group;
		}
  //---
  public override string CreateXaml(int aWidth, int aHeight)
  {
		// Reset here and set again below when any emitted point carries a reference or a view.
		bContainsNavigatable = false;
			bool noData = true;
			// An X or Y value of double.MinValue marks a missing value. If no item has both
			// values, no XAML is produced.
			for (int i=0; i<portfolioData.Count; i++)
			{
				AlfaPortfolioItem item = portfolioData[i];
				if (item.XValue != double.MinValue && item.YValue != double.MinValue)
				{ // есть данные
					noData = false;
					break;
				}
			}
			if (noData)
			{
				return "";
			}
			//***
			string portfolioType = "Portfolio";
			if (quadrantLayout)
			{
				portfolioType = "Quadrant";
			}
			//***
			StringBuilder xaml = new StringBuilder();
      // The chart is drawn 10 pixels narrower and 4 pixels shorter than requested. Text goes
      // through HtmlEncode for attribute safety, and numbers go through XmlConvert so formatting
      // does not depend on culture.
      xaml.Append(@"<vc:Chart xmlns:vc=""clr-namespace:Visifire.Charts;assembly=SLVisifire.Charts"" " + 
			            @"Width=""" + (aWidth-10).ToString() + 
									  @""" Height=""" + (aHeight-4).ToString() + 
            @""" Theme=""Theme1"" " +
            @"BorderBrush=""Gray"" LightingEnabled=""False"" " +
            @"ShadowEnabled=""False"" " + 
            @"Watermark=""False"" " + 
						@"Padding=""20""" +
            @" PortfolioType=""" + portfolioType + @""">");
			// title
			xaml.Append("<vc:Chart.Titles>");
			xaml.Append( @"<vc:Title Padding=""5"" Text=""" + WebUtility.HtmlEncode(Header) + "\" Margin=\"0,5,0,5\"/>");
			xaml.Append("</vc:Chart.Titles>");
			// zones : x - axis
			xaml.Append("<vc:Chart.XZones>");
			for (int i=0; i<xZones.Count; i++)
			{
				xaml.Append(@"<vc:ContentString Content=""" + WebUtility.HtmlEncode(xZones[i]) + @"""/>");
			}
			xaml.Append("</vc:Chart.XZones>");
			// zones : y - axis
			xaml.Append("<vc:Chart.YZones>");
			for (int i=0; i<yZones.Count; i++)
			{
				xaml.Append(@"<vc:ContentString Content=""" + WebUtility.HtmlEncode(yZones[i]) + @"""/>");
			}
			xaml.Append("</vc:Chart.YZones>");
			// y - axis
			xaml.Append("<vc:Chart.AxesY>");
			if (this.maxY > this.minY)
			{
				xaml.Append(@"<vc:Axis AxisType=""Primary"" " + 
					@"AxisMinimum=""" + XmlConvert.ToString(this.minY)+ @""" " +
					@"AxisMaximum=""" + XmlConvert.ToString(this.maxY)+ @""" " +
					@"LineColor=""Transparent"" " +
					@"Title=""" + WebUtility.HtmlEncode(yAxisName) + @""" " +
					@">");
				// labels
				xaml.Append("<vc:Axis.AxisLabels>");
				xaml.Append(@"<vc:AxisLabels Angle=""-90"" />");
				xaml.Append("</vc:Axis.AxisLabels>");
				// grids
				if (this.yZones.Count > 0)
				{
					// The grid interval is one zone height. Example: 0..100 with 3 zones gives
					// 33.333...
					double append = (this.maxY - this.minY) / this.yZones.Count;
					xaml.Append("<vc:Axis.Grids>");
					xaml.Append(@"<vc:ChartGrid Interval=""" + XmlConvert.ToString(append) + @"""/>");
					xaml.Append("</vc:Axis.Grids>");
				}

				xaml.Append("</vc:Axis>");
			}
			xaml.Append("</vc:Chart.AxesY>");
			// x - axis
			xaml.Append("<vc:Chart.AxesX>");
			if (this.maxX > this.minX)
			{
				xaml.Append(@"<vc:Axis AxisType=""Primary"" " + 
					@"AxisMinimum=""" + XmlConvert.ToString(this.minX)+ @""" " +
					@"AxisMaximum=""" + XmlConvert.ToString(this.maxX)+ @""" " +
					@"ScrollBarScale=""1"" LineColor=""Transparent"" Title="""">");
				if (this.xZones.Count > 0)
				{
					double append = (this.maxX - this.minX) / this.xZones.Count;
					xaml.Append("<vc:Axis.Grids>");
					xaml.Append(@"<vc:ChartGrid Interval=""" + XmlConvert.ToString(append) + @"""/>");
					xaml.Append("</vc:Axis.Grids>");
				}
				xaml.Append("</vc:Axis>");
			}
			// A secondary X axis fixed to 0..1 carries the X axis title. The primary X axis is
			// emitted with an empty Title.
			xaml.Append(@"<vc:Axis AxisType= ""Secondary"" " + 
				@"LineColor=""Transparent"" " +
				@"Title=""" + WebUtility.HtmlEncode(xAxisName) + @""" " +
				@"AxisMinimum=""0"" AxisMaximum=""1""/>");
			xaml.Append("</vc:Chart.AxesX>");
			// background
			xaml.Append("<vc:Chart.PlotArea>");
			xaml.Append("<vc:PlotArea>");
			xaml.Append("<vc:PlotArea.Background>");
			xaml.Append(	  @"<LinearGradientBrush StartPoint=""0.5,1.0"" EndPoint=""0.5,0"">");
			xaml.Append(@"<GradientStop Color=""#DAE2ED"" Offset=""0"" />");
			xaml.Append(@"<GradientStop Color=""#F8F9FD"" Offset=""1.0"" />");
			xaml.Append("</LinearGradientBrush>");
			xaml.Append("</vc:PlotArea.Background>");
			xaml.Append("</vc:PlotArea>");
			xaml.Append("</vc:Chart.PlotArea>");
			// legend
      if (this.bShowLegend)
      {
       xaml.Append("<vc:Chart.Legends>");
       xaml.Append("<vc:Legend Name=\"Objects\" ");
       xaml.Append("HorizontalAlignment=\"Left\" VerticalAlignment=\"Bottom\" ");
       xaml.Append(" BorderColor=\"Transparent\" ShadowEnabled=\"false\" ");
       xaml.Append("Padding=\"3\" EntryMargin=\"5\" LabelMargin=\"5\" FontFamily=\"Verdana\" FontSize=\"10\" ");
       xaml.Append("/>");
       xaml.Append("</vc:Chart.Legends>");
      }
			xaml.Append("<vc:Chart.Series>");
			xaml.Append("<vc:DataSeries ");
      if (this.bShowLegend)
      {
			  xaml.Append("Legend=\"Objects\" ");
      }
			xaml.Append(" ShowInLegend=\"false\" " +
				@"MarkerSize=""10"" MarkerScale=""2"" LegendText="""" RenderAs=""Bubble"" " +
        @"AxisYType=""Primary""" +
				">");
      xaml.Append("<vc:DataSeries.DataPoints>");
			// Points are written only when both ranges are valid. Otherwise the DataPoints element
			// stays empty.
			if (this.maxY > this.minY && this.maxX > this.minX)
			{
				AlfaPortfolioItemArray items = new AlfaPortfolioItemArray(this.portfolioData);
				items.SortByPower(false);
				for (int i=0; i<items.Count; i++)
				{
					AlfaPortfolioItem item = items[i];
					if (item.XValue != double.MinValue && item.YValue != double.MinValue)
					{
						string text    = WebUtility.HtmlEncode(item.Text);
						string tooltip = WebUtility.HtmlEncode(item.ToolTip);
						string power   = "";
						// A power of double.MinValue is written as an empty ZValue.
						if (item.Power != double.MinValue)
							power = XmlConvert.ToString(item.Power);
            // When the chart legend is off, no point shows in it. When it is on, each item's own
            // ShowInLegend flag decides.
            bool sinlegend = this.bShowLegend;
            if (this.bShowLegend)
            {
                sinlegend = item.ShowInLegend;
            }

            xaml.Append("<vc:DataPoint ");
						if (item.Color != Color.Empty)
						{
							xaml.Append(" Color = \"" + AlfaColorTranslator.ToSilverlight(item.Color) + "\"");
						}
						string userdata = "";
						// UserData lists "alfaref=" plus the reference and then the view, joined
						// by "&". An item with only a view "v1" gives just "v1". Items with
						// neither get an empty value.
						if (!item.Reference.IsEmpty || !string.IsNullOrEmpty(item.View))
						{
							this.bContainsNavigatable = true;
							AlfaStrArray arr = new AlfaStrArray();
							if (!item.Reference.IsEmpty)
							{
								arr.Add("alfaref=" + item.Reference.ToString());
							}
							if (!string.IsNullOrEmpty(item.View))
							{
								arr.Add(item.View);
							}
							userdata = arr.ToString("&");
						}
						xaml.Append(@" UserData=""" + WebUtility.HtmlEncode(userdata) + @"""");
						xaml.Append(@" XValue=""" + XmlConvert.ToString(item.XValue) + @"""");
						xaml.Append(@" YValue=""" + XmlConvert.ToString(item.YValue) + @"""");
						xaml.Append(@" ZValue=""" + power + @"""");
						xaml.Append(@" LegendText=""" + text + @"""");
						xaml.Append(@" ToolTipText=""" + tooltip + @"""");
						xaml.Append(@" ShowInLegend=""" + XmlConvert.ToString(sinlegend) + @""""); 
						xaml.Append("/>");
					}
				}
			}
			xaml.Append("</vc:DataSeries.DataPoints>");
			xaml.Append("</vc:DataSeries>");
			xaml.Append("</vc:Chart.Series>");
			xaml.Append("</vc:Chart>");
			return xaml.ToString();
		}
//--------------
  private int GetLegendHeight(int aWidth)
  {
    // Estimates the legend height for a chart of aWidth by laying out entries left to right. The
    // 100x100 bitmap only provides a Graphics for MeasureString.
    Bitmap				bm		= null;
    System.Drawing.Graphics	nullGraphics = null;
    int	returnVal = 0;
    Font myFont = new Font("Verdana", 10, GraphicsUnit.Pixel);
    StringFormat stringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
    stringFormat.FormatFlags |= StringFormatFlags.NoClip;
    stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
    stringFormat.Trimming = StringTrimming.EllipsisCharacter;
    int xOffset   = 10; 
    int offset    = 5;
    int margine3 =  5;
    int style     = 20;
    int		plus = 3;
    // Example: aWidth 800 gives x = 28, textWidth = 744 and chartWidth = 800 - 28 - 41 = 731.
    int		x	 = style + plus + offset;
    int maxX = x;     
    int textWidth = aWidth-x*2;     
    int chartWidth = aWidth-x;     
    chartWidth -= style * 2 + 1;     
    try
    {
      bm = new Bitmap(100, 100);
      if (bm == null)
      {
        return returnVal;
      }
      nullGraphics = System.Drawing.Graphics.FromImage(bm);
      if (nullGraphics == null)
      {
        return returnVal;
      }
      AlfaPortfolioItemArray items = new AlfaPortfolioItemArray(this.portfolioData);
      items.SortByPower(false);
      for (int i=0; i<items.Count; i++)
      {
        AlfaPortfolioItem item = items[i]; 
        if (item.Text != "")
        {
          Size textSize = Size.Ceiling( nullGraphics.MeasureString(item.Text,
            myFont, textWidth, stringFormat));
          // Each entry takes 30 plus its text width. With 100-pixel texts at width 800, five
          // entries bring maxX to 678. The sixth would reach 808, which is at least 731, so a row
          // of text height + 10 is added. The first row is never counted.
          if (maxX + (xOffset + margine3 + offset * 2 + textSize.Width) >= chartWidth)
          {
            returnVal += (textSize.Height + offset * 2);
            maxX = x;
          }
          maxX += xOffset + margine3 + offset * 2 + textSize.Width;
        }
      }
    }
    finally
    {
      if (nullGraphics != null)
      {
        nullGraphics.Dispose();
      }
      if (bm != null)
      {
        bm.Dispose();
      }
      // The font is disposed on every path. The stringFormat clone is not disposed here.
      myFont.Dispose();
    } 
    return returnVal;
  }
  //--------------
  private int GetYZoneTextWidth()
  {
    Bitmap				bm		= null;
    System.Drawing.Graphics	nullGraphics = null;
    int	ret = 0;

    Font myFont = new Font("Verdana", 10, GraphicsUnit.Pixel);
    StringFormat stringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
    stringFormat.FormatFlags |= StringFormatFlags.NoClip;
    stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
    stringFormat.Trimming = StringTrimming.EllipsisCharacter;
		// A very large layout width, so a zone label is measured on a single line.
		int width = 100000;
    try
    {
      bm = new Bitmap(100, 100);
      if (bm == null)
      {
        return ret;
      }
      nullGraphics = System.Drawing.Graphics.FromImage(bm);
      if (nullGraphics == null)
      {
        return ret;
      }
      for (int i=0; i<yZones.Count; i++)
      {
        string txt = yZones[i];
				if (txt != "")
				{
					Size textSize = Size.Ceiling( nullGraphics.MeasureString(txt, myFont, width, stringFormat));
					ret = Math.Max(ret, textSize.Width);
				}
      }
			// The result is the widest non-empty Y zone label times the number of zones. Empty
			// labels still count toward the multiplier.
			ret = ret*yZones.Count;
    }
    finally
    {
      if (nullGraphics != null)
      {
        nullGraphics.Dispose();
      }
      if (bm != null)
      {
        bm.Dispose();
      }
			myFont.Dispose();
    } 
    return ret;
  }
  //---
  private void RemovePointsFromLegend(int aWidth, int aMaxHeight)
  {
    // Uses the same wrapping model as GetLegendHeight, walking items in power order. Once the
    // accumulated height exceeds aMaxHeight, the current item and every later one get ShowInLegend
    // = false.
    Bitmap				bm		= null;
    System.Drawing.Graphics	nullGraphics = null;
    int	height = 0;

    Font myFont = new Font("Verdana", 10, GraphicsUnit.Pixel);
    StringFormat stringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
    stringFormat.FormatFlags |= StringFormatFlags.NoClip;
    stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
    stringFormat.Trimming = StringTrimming.EllipsisCharacter;

		int xOffset = 10; 
		int offset = 5;
		int margine3 = 5;
		int style = 20;
		int plus = 3;
		int maxX = style + plus + offset;
		int textWidth = aWidth-maxX*2;
		int chartWidth = aWidth-maxX;
		chartWidth -= style * 2 + 1; 
    try
    {
      bm = new Bitmap(100, 100);
      if (bm == null)
      {
        return;
      }
      nullGraphics = System.Drawing.Graphics.FromImage(bm);
      if (nullGraphics == null)
      {
        return;
      }
      AlfaPortfolioItemArray items = new AlfaPortfolioItemArray(this.portfolioData);
      items.SortByPower(false);
      for (int i=0; i<items.Count; i++)
      {
        AlfaPortfolioItem item = items[i];
         // Items after the overflow point are hidden without being measured.
         if (height > aMaxHeight)
				{
				  item.ShowInLegend = false;
        }
        else
        {
          // Items with empty text take no width, but they can still be hidden by the checks before
          // and after.
          if (item.Text != "")
          {
            Size textSize = Size.Ceiling( nullGraphics.MeasureString(item.Text,
              myFont, textWidth, stringFormat));
            if (maxX + (xOffset + margine3 + offset * 2 + textSize.Width) >= chartWidth)
            {
              height += (textSize.Height + offset * 2);
              maxX = style + plus + offset;
            }
            maxX += xOffset + margine3 + offset * 2 + textSize.Width;
         }
         // The item whose wrap pushed the height past aMaxHeight is hidden too, not only the items
         // after it.
         if (height > aMaxHeight)
         {
           item.ShowInLegend = false;
         }
       }
      }
    }
    finally
    {
      if (nullGraphics != null)
      {
        nullGraphics.Dispose();
      }
      if (bm != null)
      {
        bm.Dispose();
      }
      myFont.Dispose();
    } 
  }
 }
}
