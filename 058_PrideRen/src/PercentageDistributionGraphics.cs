using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Percentage distribution graphic: the items' values as shares of their total, drawn as one
	/// stacked bar or as a semicircle of slices, with optional title, subtitle and legend list.
	/// PreRender lays out every position that PercentageDistributionGraphicsConverter and
	/// PercentageDistributionGraphicsControl write into the SVG.
	/// </summary>
	public class PercentageDistributionGraphics : AlfaPortfolioGraphics
	{
		#region Types
		/// <summary>How the shares are drawn (the report definition stores the name).</summary>
		public enum DistributionPresentationMode
		{
			Rectangle,
			Circle
		}

		/// <summary>Laid-out lines of one text and their bounding box.</summary>
		public class TextLayoutInfo
		{
			public List<TextMeasuring.StringRectangleObject> LabelLayout { get; set; } = new List<TextMeasuring.StringRectangleObject>();

			public RectangleF LabelBox { get; set; } = RectangleF.Empty;
		}

		/// <summary>Title or subtitle: its text, font size and colour; PreRender fills TextAttr and LayoutInfo.</summary>
		public class CaptionInfo
		{
			public string Content { get; set; } = string.Empty;
			public float FontSize { get; set; }
			public Color TextColor { get; set; } = Color.Empty;
			public TextAttributes TextAttr { get; set; }
			public TextLayoutInfo LayoutInfo { get; set; }
		}

		/// <summary>One share of the distribution with the geometry PreRender computes for it.</summary>
		public class PercentageDistributionGraphicsItem : AlfaPortfolioItem
		{
			public double Value { get; set; } = double.MinValue;
			public double Percentage { get; set; }

			public double BarStartX { get; set; }
			public double BarStartY { get; set; }
			public double BarWidth { get; set; }

			public double ArcStartX { get; set; }
			public double ArcStartY { get; set; }
			public double ArcEndX { get; set; }
			public double ArcEndY { get; set; }
			/// <summary>Sweep of the slice in degrees.</summary>
			public double Angle { get; set; }

			public RectangleF LegendIconRect { get; set; } = RectangleF.Empty;
			public TextLayoutInfo LegendLabelInfo { get; set; }
			public TextLayoutInfo LevendValueInfo { get; set; }
		}
		#endregion Types

		const float Padding = 4;
		const float DefaultCaptionFontSize = 14;

		public PercentageDistributionGraphics()
		{
			width = 200;
			height = 100;
		}

		#region Properties
		public Color TextColor { get; set; } = Color.Black;
		public Color BackgroundColor { get; set; } = Color.Empty;
		public Color BorderColor { get; set; } = Color.Empty;
		public double BorderThickness { get; set; } = 1;
		public DistributionPresentationMode PresentationMode { get; set; } = DistributionPresentationMode.Rectangle;
		public int BarHeight { get; set; } = 20;
		/// <summary>Diameter of the semicircle as a percentage of the graphic width.</summary>
		public double CircleDiameterPctOfWidth { get; set; } = 80;
		public bool ShowList { get; set; } = true;
		public int SpaceBetweelListRows { get; set; } = 2;
		public int SpaceBetweenGraphicsAndList { get; set; } = 2;
		public CaptionInfo Title { get; set; } = new CaptionInfo();
		public CaptionInfo Subtitle { get; set; } = new CaptionInfo();
		public TextAttributes LabelAttr { get; } = new TextAttributes("Arial", 10, FontStyle.Regular, Color.Black);
		public TextAttributes ValueAttr { get; } = new TextAttributes("Arial", 10, FontStyle.Bold, Color.Black);

		/// <summary>Centre of the semicircle (Circle mode), set by PreRender.</summary>
		public PointF CircleCenter { get; private set; } = PointF.Empty;
		/// <summary>Radius of the semicircle (Circle mode), set by PreRender.</summary>
		public double Radius { get; private set; }

		/// <summary>The distribution items, i.e. the PortfolioData entries of this graphic's item type.</summary>
		public IEnumerable<PercentageDistributionGraphicsItem> Items => portfolioData.OfType<PercentageDistributionGraphicsItem>();

		public override bool IsEmpty => portfolioData == null || !Items.Any(it => it.Visible && it.Value > 0);
		#endregion Properties

		/// <summary>
		/// Lays out captions, bars or slices and the legend list from top to bottom inside the
		/// border, then sets Height to the space used. Items with no positive value get no share.
		/// </summary>
		public override void PreRender()
		{
			string fontName = presObject?.ModelSource?.GuiScheme?.AppFontFamily;
			if (fontName.HasContent())
			{
				LabelAttr.Name = fontName;
				ValueAttr.Name = fontName;
			}
			else
			{
				fontName = LabelAttr.Name;
			}

			float margin = (float)Math.Max(0, BorderThickness) + Padding;
			float contentWidth = Math.Max(1, width - 2 * margin);
			float y = margin;

			List<PercentageDistributionGraphicsItem> items = Items.Where(it => it.Visible).ToList();
			double total = items.Where(it => it.Value > 0).Sum(it => it.Value);
			foreach (var item in items)
			{
				item.Percentage = total > 0 && item.Value > 0 ? item.Value * 100d / total : 0;
			}

			using (TextMeasuring tm = new TextMeasuring())
			{
				y = LayoutCaption(tm, Title, fontName, FontStyle.Bold, margin, y, contentWidth);
				y = LayoutCaption(tm, Subtitle, fontName, FontStyle.Regular, margin, y, contentWidth);

				if (PresentationMode == DistributionPresentationMode.Rectangle)
				{
					double x = margin;
					foreach (var item in items)
					{
						item.BarStartX = x;
						item.BarStartY = y;
						item.BarWidth = contentWidth * item.Percentage / 100d;
						x += item.BarWidth;
					}
					y += BarHeight;
				}
				else
				{
					double diameter = Math.Min(contentWidth, Math.Max(1, width * CircleDiameterPctOfWidth / 100d));
					Radius = diameter / 2d;
					CircleCenter = new PointF(width / 2f, (float)(y + Radius));
					// The slices run clockwise over the upper half, from the left end (180°) to the right end (0°).
					double angle = 180;
					foreach (var item in items)
					{
						double sweep = 180d * item.Percentage / 100d;
						item.Angle = sweep;
						SetArcPoint(angle, out double sx, out double sy);
						SetArcPoint(angle - sweep, out double ex, out double ey);
						item.ArcStartX = sx;
						item.ArcStartY = sy;
						item.ArcEndX = ex;
						item.ArcEndY = ey;
						angle -= sweep;
					}
					y += (float)Radius;
				}

				if (ShowList && items.Count > 0)
				{
					y += SpaceBetweenGraphicsAndList;
					using (Font labelFont = LabelAttr.CreateFont(GraphicsUnit.Pixel))
					using (StringFormat labelFormat = LabelAttr.CreateStringFormat())
					using (Font valueFont = ValueAttr.CreateFont(GraphicsUnit.Pixel))
					using (StringFormat valueFormat = ValueAttr.CreateStringFormat())
					{
						float iconSize = labelFont.Height;
						float valueWidth = Math.Min(contentWidth / 3f, tm.MeasureString("100.0%", valueFont).Width + Padding);
						float labelX = margin + iconSize + Padding;
						float labelWidth = Math.Max(1, contentWidth - iconSize - Padding - valueWidth);
						foreach (var item in items)
						{
							item.LegendIconRect = new RectangleF(margin, y, iconSize, iconSize);
							item.LegendLabelInfo = Layout(tm, item.Text, labelFont, labelFormat, new RectangleF(labelX, y, labelWidth, labelFont.Height * 3));
							string valueText = item.Percentage.ToString("0.#", CultureInfo.CurrentCulture) + "%";
							item.LevendValueInfo = Layout(tm, valueText, valueFont, valueFormat, new RectangleF(labelX + labelWidth, y, valueWidth, valueFont.Height + 1));
							float rowHeight = Math.Max(iconSize, Math.Max(item.LegendLabelInfo.LabelBox.Height, item.LevendValueInfo.LabelBox.Height));
							y += rowHeight + SpaceBetweelListRows;
						}
					}
				}
			}

			height = (int)Math.Ceiling(y + margin);
		}

		void SetArcPoint(double aDegrees, out double x, out double y)
		{
			double rad = aDegrees * Math.PI / 180d;
			x = CircleCenter.X + Radius * Math.Cos(rad);
			y = CircleCenter.Y - Radius * Math.Sin(rad);
		}

		float LayoutCaption(TextMeasuring aTm, CaptionInfo aCaption, string aFontName, FontStyle aStyle, float x, float y, float aWidth)
		{
			if (aCaption == null || !aCaption.Content.HasContent())
			{
				return y;
			}

			aCaption.TextAttr = new TextAttributes(aFontName, aCaption.FontSize > 0 ? aCaption.FontSize : DefaultCaptionFontSize, aStyle, aCaption.TextColor);
			using (Font font = aCaption.TextAttr.CreateFont(GraphicsUnit.Pixel))
			using (StringFormat format = aCaption.TextAttr.CreateStringFormat())
			{
				aCaption.LayoutInfo = Layout(aTm, aCaption.Content, font, format, new RectangleF(x, y, aWidth, font.Height * 3));
			}
			return y + aCaption.LayoutInfo.LabelBox.Height + Padding;
		}

		static TextLayoutInfo Layout(TextMeasuring aTm, string aText, Font aFont, StringFormat aFormat, RectangleF aRect)
		{
			List<TextMeasuring.StringRectangleObject> layout = aText.HasContent()
				? aTm.LayoutString(aText, aFont, aFormat, aRect)
				: new List<TextMeasuring.StringRectangleObject>();
			return new TextLayoutInfo
			{
				LabelLayout = layout,
				LabelBox = layout.Count > 0 ? TextMeasuring.GetBoundRectangle(layout) : new RectangleF(aRect.X, aRect.Y, 0, 0)
			};
		}
	}
}
