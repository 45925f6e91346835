/*
 * Estimates the width and height that a data set table needs before it is exported to a Word
 * document through Syncfusion DocIO, and also turns bitmaps and model icons into encoded bytes,
 * parses HTML color strings, and finds or replaces child entities in DocIO paragraphs. Text is
 * measured with a Graphics taken from a throwaway 10x10 bitmap. Callers first build a layout,
 * through CreateDataSetLayout or CalculateEndColumnWidth, and take its end columns. Those columns
 * then feed GetPageWidthForDataSet and GetPageHeightForDataSet. Height estimation runs from
 * GetColumnsHeight and GetRowsHeight through GetHeightByHorizontalValues and
 * GetHeightByVerticalValues down to GetHeightOfString, which counts wrapped lines.
 */
namespace AlfaCore.AlfaBinaryExport
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Imaging;

	using DLS = Syncfusion.DocIO.DLS;
	
	using QuanoLix;

	static internal class Utility
	{
		public const int defaultRowHeightMultiplier = 18;

		/// <summary>
		/// Lays the data set out at its natural width and returns true when the page would have to
		/// shrink the table below the allowed ratio. For example, a page width of 500, columns
		/// totalling 1000 and a ratio of 0.6 give 0.5 &lt; 0.6, so the result is true.
		/// </summary>
		internal static bool NeedsBiggerPage(AlfaDataSet aDs, System.Drawing.Font aFont
			, float aPageWidth, float aMaxCompressionRatio)
		{
			CreateDataSetLayout(aDs, aFont, aFont);

			if(aDs.Info == null)
				aDs.CreateDefaultInfo();

			AlfaDataSetColInfoArray endColumns = aDs.Info.GetEndColumns();
			int totalWidth = 0;
			for (int i = 0; i < endColumns.Count; ++i)
				totalWidth += endColumns[i].Rectangle.Width;	

			// A layout with no column width yields false.
			if (totalWidth == 0)
				return false;
			if (aPageWidth / (totalWidth * 1.0) < aMaxCompressionRatio)
				return true;
			return false;
		}

		internal static void  CreateDataSetLayout(AlfaDataSet aDs, System.Drawing.Font aCapFont, System.Drawing.Font aFont)
		{
			CreateDataSetLayout(aDs, aCapFont, aFont, -1, false);
		}

		internal static void CreateDataSetLayout(AlfaDataSet aDs, System.Drawing.Font aCapFont, System.Drawing.Font aFont, int iViewWidth, bool bSquize)
		{
			using Bitmap b = new Bitmap(10, 10);
			using Graphics g = Graphics.FromImage(b);
			// A view width of -1 means an unconstrained layout. Any other value fits the layout to
			// that width, squeezing it when bSquize is set.
			if (iViewWidth == -1)
				aDs.CreateLayout(g, aCapFont, aFont);
			else
				aDs.CreateLayout(g, aCapFont, aFont, iViewWidth, bSquize);
		}

		internal static float CalculateRowNumberColumnWidth(int aRowCount, System.Drawing.Font aFont)
		{
			using Bitmap b = new Bitmap(10, 10);
			using Graphics g = Graphics.FromImage(b);
			return CalculateRowNumberColumnWidth(aRowCount, aFont, g);
		}
		
		private static float CalculateRowNumberColumnWidth( int aRowCount, System.Drawing.Font aFont, Graphics g)
		{
			// Sizes the row-number column from the digits of the row count, so 1500 rows measures
			// the text "1500". One unit is added and the result is truncated to a whole number.
			return (int)Math.Truncate(g.MeasureString(aRowCount.ToString(), aFont).Width + 1);
		}

		internal static void CalculateEndColumnWidth(AlfaDataSet aDataSet, Font aFont, int aPageWidth,
			ref AlfaDataSetColInfoArray endColumns)
		{
			if (aDataSet.Info == null)
				aDataSet.CreateDefaultInfo();


			if ((aDataSet != null) && (aDataSet.Info != null) && (aDataSet.Info.Columns.Count > 0))
			{
				using Bitmap b = new Bitmap(10, 10);
				using Graphics g = Graphics.FromImage(b);
							
				// The row-number column takes its share first, and the layout is then squeezed
				// into the width that is left. When the data set has no columns, endColumns is
				// left as the caller passed it.
				if(aDataSet.Info.ShowRowNumbers)
					aPageWidth -= (int) CalculateRowNumberColumnWidth(aDataSet.Count, aFont, g);

					aDataSet.CreateLayout(g, aFont, aFont, aPageWidth, true);
					endColumns = aDataSet.Info.GetEndColumns();
			}//if (aDataSet != null ...
		}

		internal static float GetPageWidthForDataSet(AlfaDataSet ds, TableMetaInfo metaInfo, int maxPageSizeDimension, PageMargins aMargins, System.Drawing.Font aFont, ref AlfaDataSetColInfoArray endColumns)
		{
			float width = 0;
			for (int i = 0; i < endColumns.Count; i++)
			{
				float colWidth = endColumns[i].Rectangle.Width;
				width += colWidth;
			}
			// When the columns overflow the usable page (maximum size minus horizontal margins),
			// the layout is rebuilt as Resizable and squeezed to that width. The usable width is
			// returned and endColumns is replaced. With a maximum of 1000, margins of 100 and
			// columns of 1200, the result is 900.
			if (width > maxPageSizeDimension - aMargins.Horizontal)
			{
				int oldWidth = (int)(maxPageSizeDimension-aMargins.Horizontal);
				AlfaDataSetLayout oldDsLayout = ds.Info.Layout;
				ds.Info.Layout = AlfaDataSetLayout.Resizable;
				CreateDataSetLayout(ds, aFont, aFont, (int)(maxPageSizeDimension - aMargins.Horizontal), true);
				endColumns = ds.Info.GetEndColumns();
				width = oldWidth;
				// Restores the caller's layout mode, so only the column widths returned through
				// endColumns reflect the temporary Resizable layout.
				ds.Info.Layout = oldDsLayout;
			}
			return width;
		}

		internal static float GetPageHeightForDataSet(	AlfaDataSet ds, TableMetaInfo metaInfo, PageMargins aMargins, System.Drawing.Font aFont, int maxPageSizeDimension, float lineSpacing
			, ref AlfaDataSetColInfoArray endColumns)
		{
			return GetPageHeightForDataSet(	ds, metaInfo, aMargins, aFont, maxPageSizeDimension, lineSpacing
				, ref endColumns, 0f);
		}

		internal static float GetPageHeightForDataSet(	AlfaDataSet ds, TableMetaInfo metaInfo, PageMargins aMargins, System.Drawing.Font aFont
			, int maxPageSizeDimension, float lineSpacing
			, ref AlfaDataSetColInfoArray endColumns
			, float additionHeight)
		{
			float totalHeight = 0;

			float padding = 2; // Default padding when there is no meta info
			if (metaInfo != null)
			{
				// Uses the mean of the left and right cell padding. GetHeightByHorizontalValues
				// applies it both as side margins and as top and bottom padding.
				padding = (metaInfo.CellPadding.Left + metaInfo.CellPadding.Right) / 2f;
			}

			float[] colWidths = new float[endColumns.Count];
			for (int i = 0; i < endColumns.Count; i++)
			{
				// Rectangle widths are whole numbers here, so the scaling uses integer arithmetic:
				// a width of 100 becomes 9600 / 72 = 133.
				colWidths[i] = endColumns[i].Rectangle.Width * 96/ 72; // NOTE: TorlafenDataSetColInfo.Rectangle uses 72 dpi, while DocIO uses 96 dpi, so we have to scale
			}

			// In order to calculate the height for the different rows, we need to create a horizontal array of strings.
			// To do this, we don't need to worry about nested tables since they are merged into seperate rows, but we do
			// need to consider cell and row spanning.
			// Instead of having a horizontal and vertical version of the method, we rotate the rows so they are horizontal
			// since that is what the method accepts.

			// Get height for columns, we can use the same method as with rows.
			totalHeight += GetColumnsHeight(endColumns, aFont, padding, lineSpacing);

			PageMargins defaultDocMargins = PageMargins.GetDefaultWordMargins();
			// Rows are measured against the scaled widths in colWidths. Each row is at least the
			// data set's configured RowHeight.
			totalHeight += GetRowsHeight(ds.Rows, endColumns, aFont, padding, colWidths, lineSpacing, ds.Info.RowHeight);

			int additionalHeight = 2;
			if (metaInfo != null)
			{
				// Allows for the header border twice and the outer border once, rounded up: 0.5 *
				// 2 + 0.75 = 1.75 gives 2.
				additionalHeight = (int)(Math.Ceiling(metaInfo.Borders.HeaderBorder.LineWidth * 2 + metaInfo.Borders.TableOuterBorder.LineWidth));
			}
			// Caps the estimate at the page height minus the default Word vertical margins, one
			// line spacing and the caller's additional height.
			totalHeight = Math.Min(totalHeight + additionalHeight, maxPageSizeDimension - defaultDocMargins.Vertical - lineSpacing - additionHeight);
			return totalHeight;
		}

		private static float GetRowsHeight(AlfaDataSetRowArray rows, AlfaDataSetColInfoArray endColumns
			, Font aFont, float cellPadding, float[] cellWidths, float lineSpacing, float rowHeight)
		{
			float height = 0;
			for (int i = 0; i < rows.Count; i++)
			{
				// Row values are read by end column position, so value j of each row is measured
				// against the width of end column j.
				AlfaDataSetRow dataRow = rows[i];
				string[] horizontalValues = new string[endColumns.Count];
				for (int j = 0; j < endColumns.Count; j++)
				{
					string strVal = dataRow[j].ToString();
					horizontalValues[j] = strVal;
				}
				float rowHeightEstimate = GetHeightByHorizontalValues(horizontalValues, aFont, cellPadding, cellWidths, lineSpacing);
				height += Math.Max(rowHeightEstimate, rowHeight);
			}
			return height;
		}

		private static float GetColumnsHeight(AlfaDataSetColInfoArray columns, Font aFont, float cellPadding, float lineSpacing)
		{
			if (columns.Count == 0)
				return 0; 

			float height = 0;
			string[] horizontalValues = new string[columns.Count];
			float[] horiontalWidths = new float[columns.Count];
			for (int i = 0; i < columns.Count; i++)
			{
				AlfaDataSetColInfo column = columns[i];
				// Vertical captions run along the column's height, so that height serves as the
				// width available for wrapping.
				if (column.CaptionOrientation == TextOrientation.BottomToTop || column.CaptionOrientation == TextOrientation.TopToBottom)
				{
					horiontalWidths[i] = column.Rectangle.Height;
				}
				else
				{
					horiontalWidths[i] = column.Rectangle.Width;
				}
				// This caption width is scaled in float, unlike the integer scaling used for the
				// row cell widths.
				horiontalWidths[i] = horiontalWidths[i] * 96F/ 72F; // NOTE: TorlafenDataSetColInfo.Rectangle uses 72 dpi, while DocIO uses 96 dpi, so we have to scale
				horizontalValues[i] = column.ShowName;
			}
			float colHeight = GetHeightByHorizontalValues(horizontalValues, aFont, cellPadding, horiontalWidths, lineSpacing);
			// The caption row is never lower than the first column's rectangle height.
			height += Math.Max(colHeight, columns[0].Rectangle.Height);
			// Adds one more caption level for each parent above the first column, following only
			// that column's chain. The recursion stops at a column without a parent.
			if (columns[0].Parent != null)
			{
				AlfaDataSetColInfoArray parentCols = new AlfaDataSetColInfoArray(1);
				parentCols.Add(columns[0].Parent);
				height += GetColumnsHeight(parentCols, aFont, cellPadding, lineSpacing);
			}
			return height;
		}

		internal static float GetHeightByHorizontalValues(string[] strVals, System.Drawing.Font tableFont, float cellPadding, float[] cellWidths, float lineSpacing)
		{
			float maxHeight = 0;
			using Bitmap b = new Bitmap(10, 10);
			using Graphics g = Graphics.FromImage(b);
			// Each cell is split at newline characters and its pieces are stacked. The tallest
			// cell sets the row height.
			for (int i = 0; i < strVals.Length; i++)
			{
				string[] subStrings = strVals[i].Split('\n');
				float width = cellWidths[i];
				float height = GetHeightByVerticalValues(g, subStrings, width, tableFont, cellPadding, lineSpacing);
				maxHeight = Math.Max(maxHeight, height);	// Take maximum height of current row			
			}

			maxHeight += (2 * cellPadding); // Top + bottom padding.

			return maxHeight;
		}
	
		static private float GetHeightByVerticalValues(Graphics g, string[] subStrings, float width, System.Drawing.Font tableFont, float cellPadding, float lineSpacing)
		{
			float height = 0;
			for (int i = 0; i < subStrings.Length; i++)
			{
				string currentString = subStrings[i];
				// A blank line still takes one line of height because it is measured as ".".
				if(String.IsNullOrEmpty(currentString) == true)
					currentString = ".";		// If an empty string is sent to GetHeightOfString the method returns a wrong value.

				height += GetHeightOfString(g, currentString, 0, width, tableFont, cellPadding, lineSpacing);
			}
			return height;
		}

		static private float GetHeightOfString(Graphics g, string strValue, float leftOffset, float widthToFill, System.Drawing.Font aFont, float extraSideMargins, float lineSpacing)
		{
			var textSizeAct = g.MeasureString(strValue, aFont);
			float height = 0f;
			
			// Counts wrapped lines as the text width plus both side margins and the offset,
			// divided by the width to fill. A fraction rounds up: text 250 with margins 2 in width
			// 100 gives 2.54, which becomes 3 lines. An exact 2.0 stays 2.
			float lines = ((textSizeAct.Width + (extraSideMargins*2) + leftOffset) / widthToFill);

			if (lines - (float)Math.Truncate(lines) != 0)
			{
				lines++;
				lines = (float)Math.Truncate(lines);
			}

			// N lines take N font heights plus N - 1 gaps of line spacing.
			height += (aFont.Height * lines + (lineSpacing*(lines-1)));
			return height;
		}

		static internal byte[] GetImageBytes(Bitmap bmp)
		{
			return GetImageBytes(bmp, ImageFormat.Jpeg);
		}
		
		static internal byte[] GetImageBytes(Bitmap bmp, ImageFormat anImageFormat)
		{
			using MemoryStream ms = new MemoryStream(64 + (bmp.Size.Width * bmp.Size.Height * 4));
			bmp.Save(ms, anImageFormat);
			ms.Position = 0;
			return ms.ToArray();
		}

		static internal byte[] GetImageBytes(AlfaModelSource aMS, AlfaDataSetColSubType subType, string iconName)
		{
			return GetImageBytes(aMS, subType, iconName, ImageFormat.Jpeg);
		}
		
		static internal byte[] GetImageBytes(AlfaModelSource ms, AlfaDataSetColSubType subType, string iconName, ImageFormat anImageFormat)
		{
			byte[] res = null;
			using Bitmap bmp = GetIcon(ms, iconName, subType);
			if (bmp != null)				
				res = GetImageBytes(bmp, anImageFormat);
			return res;
		}

		internal static Color GetColorFromHtml(string aHtmlColorStr)
		{
			// An unparseable color string is logged at debug level and returns Color.Empty instead
			// of throwing.
			try { return System.Drawing.ColorTranslator.FromHtml(aHtmlColorStr); }
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
				return Color.Empty;
			}
		}

		static internal Bitmap GetIcon(AlfaModelSource ms, string anIconName, AlfaDataSetColSubType subType)
		{
			return GetIcon(ms, anIconName, subType.ToString());
		}

		static public Bitmap GetIcon(AlfaModelSource ms, string anIconName, string subType)
		{
			// A name such as "LargeIcon:Save" overrides subType with "LargeIcon" and looks up
			// "Save". Empty parts are dropped, so ":Save" keeps the given subType and the full
			// name.
			string[] parts = anIconName.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 1)
			{
				subType = parts[0];
				anIconName = parts[1];
			}

			Bitmap r = null;
			AlfaIcon icon = null;
			// Any subtype not listed leaves icon null, and the method returns null.
			switch (subType)
			{
				case "Icon":
				case "IconSmall":
				case "SmallIcon":
					icon = ms.IconManager.GetIcon(anIconName, AlfaIconType.Small);
					break;
				case "IconLarge":
				case "LargeIcon":
					icon = ms.IconManager.GetIcon(anIconName, AlfaIconType.Large);
					break;
				case "IconFree":
				case "FreeIcon":
					icon = ms.IconManager.GetIcon(anIconName, AlfaIconType.Free);
					break;
			}
			if (icon != null)
				r = new Bitmap(icon.Image);
			return r;
		}
	}
	
	static internal class WordUtility
	{
		static internal int GetBookmarkEntityPosition(DLS.WParagraph cPar, DLS.EntityType entType, string aBookmarkName)
		{
			return GetEntityPosition(cPar, entType, -1, aBookmarkName);
		}

		static internal int GetBookmarkEntityPosition(DLS.WParagraph cPar, DLS.EntityType entType, int iOffset, string aBookmarkName)
		{
			return GetEntityPosition(cPar, entType, iOffset, aBookmarkName);
		}

		static internal int GetEntityPosition(DLS.WParagraph cPar, DLS.EntityType entType)
		{
			return GetEntityPosition(cPar, entType, -1, null);
		}
	
		static internal int GetEntityPosition(DLS.WParagraph cPar, DLS.EntityType entType, int iOffset)
		{
			return GetEntityPosition(cPar, entType, iOffset, null);
		}

		static private int GetEntityPosition(DLS.WParagraph cPar, DLS.EntityType entType, int iOffset, string anEntityName)
		{
			int res = -1;
			if (cPar.ChildEntities == null)
				return res;

			// iOffset is the index of the previous match, so the search resumes just after it. The
			// default of -1 starts at index 0.
			iOffset++;
			for (int i = iOffset; i < cPar.ChildEntities.Count; i++)
			{
				DLS.Entity entInfo = cPar.ChildEntities[i];
				if (entInfo.EntityType == entType)
				{
					// A name is compared only for bookmark starts and ends. With any other entity
					// type, a non-null name skips every candidate and the result stays -1.
					if (anEntityName != null)
					{
						bool bOK = false;
						if (entType == DLS.EntityType.BookmarkStart)
						{
							if (((DLS.BookmarkStart)entInfo).Name == anEntityName)
								bOK = true;
						}
						else if (entType == DLS.EntityType.BookmarkEnd)
						{
							if (((DLS.BookmarkEnd)entInfo).Name == anEntityName)
								bOK = true;
						}
						if (!bOK)
							continue;
						res = i;
						break;
					}

					res = i;
					break;
				}
			}
			return res;
		}
		
		static internal void ReplaceInParagraph(DLS.WParagraph aPar, DLS.IEntity entity)
		{
			int pos = -1;
			for (int i = 0; i < aPar.ChildEntities.Count; i++)
			{
				DLS.Entity entInfo = aPar.ChildEntities[i];
				if (entInfo.EntityType == entity.EntityType)
				{
					// Form fields match by name, and every other entity matches only by reference.
					// Only the first match is used.
					if (entity is DLS.WFormField)
					{
						DLS.WFormField srcFF = (DLS.WFormField)entity;
						DLS.WFormField nextFF = (DLS.WFormField)entInfo;
						if (srcFF.Name != nextFF.Name)
							continue;
						pos = i;
						break;
					}
					else if (entInfo == entity)
					{
						pos = i;
						break;
					}
				}
			}
			if (pos != -1)
			{
				// The new entity takes the removed entity's index, which keeps its place among the
				// paragraph's children. Nothing changes when no entity matches.
				aPar.ChildEntities.RemoveAt(pos);
				aPar.ChildEntities.Insert(pos, entity);
			}
		}

		static internal DLS.WCharacterFormat CloneCharacterFormat(DLS.WCharacterFormat source)
		{
			// Builds a new format bound to the source's document and copies only the properties
			// listed below.
			return new Syncfusion.DocIO.DLS.WCharacterFormat(source.Document)
			{
				AllCaps = source.AllCaps,
				Bidi = source.Bidi,
				Bold = source.Bold,
				BoldBidi = source.BoldBidi,
				CharacterSpacing = source.CharacterSpacing,
				DoubleStrike = source.DoubleStrike,
				Emboss = source.Emboss,
				Engrave = source.Engrave,
				Font = source.Font,
				FontName = source.FontName,
				FontNameBidi = source.FontNameBidi,
				FontSize = source.FontSize,
				FontSizeBidi = source.FontSizeBidi,
				Hidden = source.Hidden,
				HighlightColor = source.HighlightColor,
				Italic = source.Italic,
				ItalicBidi = source.ItalicBidi,
				OutLine = source.OutLine,
				Position = source.Position,
				Shadow = source.Shadow,
				SmallCaps = source.SmallCaps,
				Strikeout = source.Strikeout,
				SubSuperScript = source.SubSuperScript,
				TextBackgroundColor = source.TextBackgroundColor,
				TextColor = source.TextColor,
				UnderlineStyle = source.UnderlineStyle
			};
		}
	}
}
