/*
 * Computes the pixel rectangles for the column headers of an AlfaDataSet's column tree and records
 * cell-range updates for a data set. CreateLayout first clears every column rectangle.
 * CalculateColumnsRectangle then sizes each column from its caption and, for leaf columns, from
 * the widest cell data, and it recurses into sub-columns after giving each an equal share of the
 * parent width. Heights are then made equal level by level, from the end columns up through their
 * parents. The wider CreateLayout overload can afterwards stretch or shrink the visible non-fixed
 * end columns so that they fill a given view width. All measuring goes through the virtual
 * MeasureText.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace AlfaCore
{
    public class AlfaDataSetLayouter
    {
        protected AlfaDataSet ds;
        /// <summary>
        /// Stays null when the constructor gets a null data set, and every layout method then
        /// returns without doing anything.
        /// </summary>
        protected AlfaDataSetInfo dsInfo = null;

        public AlfaDataSetLayouter(AlfaDataSet aDS)
        {
            ds = aDS;
            if (ds != null)
                dsInfo = ds.Info;
        }

        /// <summary>
        /// Resets the rectangle of every column in Columns, which may hold columns of any level, to
        /// Rectangle.Empty.
        /// </summary>
        public void ClearLayout()
        {
            if (dsInfo != null)
                for (int i = 0; i < dsInfo.Columns.Count; i++)
                    dsInfo.Columns[i].Rectangle = Rectangle.Empty;
        }

        /// <summary>
        /// Runs the full three-argument layout first and then fits the result to aViewWidth.
        /// Neither stretching nor shrinking happens for a Fixed layout or when any column is
        /// vertical. Fixed-width columns keep their measured width, and their total is taken off
        /// the view width before the flexible columns are adjusted.
        /// </summary>
        public void CreateLayout(Graphics g, System.Drawing.Font aCapFont, System.Drawing.Font aFont, int aViewWidth, bool bFitToSize)
        {
            this.CreateLayout(g, aCapFont, aFont);

            if (dsInfo == null)
                return;

            try
            {
                if (dsInfo.Layout != AlfaDataSetLayout.Fixed && !dsInfo.HasVerticalColumns())
                {
                    AlfaDataSetColInfoArray colInfos = dsInfo.GetEndColumns();
                    int visAccWidth = 0;      //ukupna sirina svih kolona - za obracun na tacnost za racunanje novih sirina
                    int visPrevAccWidth = 0;  //ukupna sirina svih kolona - za streceovanje - ide u istoj jedinici mjere zato omjeri moraju biti jednaki (takodje ALWAYS ide sa 1) 
                    int visFixedAccWidth = 0; //Ukupna sirina FIXED width kolona
                    int newAccWidth;

                    // Only visible end columns count. Flexible ones add both their measured pixel
                    // width and their configured Width, because stretching shares out the extra
                    // space by Width and not by measured size.
                    for (int i = 0; i < colInfos.Count; i++)
                    {
                        if (colInfos[i].IsVisible)
                        {
                            if (!colInfos[i].FixedWidth)
                            {
                                visAccWidth += colInfos[i].Rectangle.Width;
                                visPrevAccWidth += colInfos[i].Width;
                            }
                            else
                                visFixedAccWidth += colInfos[i].Rectangle.Width;

                        }
                    }

                    // From here on aViewWidth means the space left for the flexible columns only.
                    aViewWidth = aViewWidth - visFixedAccWidth;

                    // The early return below still runs the finally block, so every rectangle is
                    // rescanned even when nothing was resized.
                    newAccWidth = aViewWidth - visAccWidth;
                    if (newAccWidth == 0) //slucajnost
                        return;

                    if (newAccWidth > 0) //proporcionalno sirenje
                    {
                        visAccWidth = 0;
                        // The extra space per unit of configured Width. For example, 30 spare
                        // pixels over Widths of 10 and 20 give a ratio of 1.0, so the columns grow
                        // by ceil(10) = 10 and ceil(20) = 20.
                        double lastRatio = newAccWidth * 1.0 / (visPrevAccWidth * 1.0);

                        for (int i = 0; i < colInfos.Count; i++)
                        {
                            if (!colInfos[i].FixedWidth && colInfos[i].IsVisible)
                            {
                                int colWidthInc = (int)Math.Ceiling(lastRatio * (colInfos[i].Width * 1.0));
                                int newlWidth = colInfos[i].Rectangle.Width + colWidthInc;

                                // Rounding up with Ceiling can push the running total past the
                                // view width. The column that would overflow gets the exact
                                // remainder, and the loop stops, so the columns after it keep
                                // their measured widths.
                                if ((visAccWidth + newlWidth) > aViewWidth) //rezidualni ostatak zbog preciznosti                         
                                {
                                    colInfos[i].SetRectangleWidth(aViewWidth - visAccWidth);
                                    break;
                                }
                                else
                                {
                                    colInfos[i].SetRectangleWidth(newlWidth);
                                    visAccWidth += colInfos[i].Rectangle.Width;
                                }
                            }
                        }
                    }
                    else if (bFitToSize) //proporcionalno smanjivanje
                    {
                        // Shrinking happens only when bFitToSize is set; otherwise columns wider
                        // than the view are left as they are. For example, 300 available pixels
                        // over a measured 400 give a ratio of 0.75. A 150-pixel column becomes
                        // floor(112.5) = 112, and a 250-pixel last column takes 300 - 112 = 188
                        // instead of floor(187.5) = 187.
                        double ratio = aViewWidth * 1.0 / (visAccWidth * 1.0);

                        visAccWidth = 0;
                        for (int i = 0; i < colInfos.Count; i++)
                        {
                            if (!colInfos[i].FixedWidth && colInfos[i].IsVisible)
                            {
                                int newColWidth = (int)Math.Floor(colInfos[i].Rectangle.Width * ratio);
                                if ((visAccWidth + newColWidth) > aViewWidth) //rezidualni ostatak zbog preciznosti                         
                                {
                                    colInfos[i].SetRectangleWidth(aViewWidth - visAccWidth);
                                    break;
                                }
                                else if (i == colInfos.Count - 1) //posljednja kolona
                                {
                                    // The remainder goes to the column that is at the last index
                                    // of the end-column list, so the Floor losses of the earlier
                                    // columns end up here.
                                    colInfos[i].SetRectangleWidth(aViewWidth - visAccWidth);
                                }
                                else
                                    colInfos[i].SetRectangleWidth(newColWidth);

                                visAccWidth += colInfos[i].Rectangle.Width;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early return and any exception, so the
                // column rectangles are always rescanned after the widths change.
                for (int i = 0; i < dsInfo.Columns.Count; i++)
                    dsInfo.Columns[i].RescanRectangle();
            }
        }

        /// <summary>
        /// Measures every column with fresh rectangles and then makes the header heights equal.
        /// ClearRectangle comes first because CalculateColumnsRectangle keeps the larger of the old
        /// width and the newly measured one, so stale widths would otherwise carry over.
        /// </summary>
        public void CreateLayout(Graphics g, System.Drawing.Font aCapFont, System.Drawing.Font aFont)
        {
            if (dsInfo == null)
                return;

            for (int i = 0; i < dsInfo.Columns.Count; i++)
            {
                AlfaDataSetColInfo gridCol = dsInfo.Columns[i];
                gridCol.ClearRectangle();
                this.CalculateColumnsRectangle(gridCol, g, aCapFont, aFont, dsInfo.VerMargin, dsInfo.HorzMargin);
            }

            AlfaDataSetColInfoArray endCols = dsInfo.GetEndColumns();
            // Each pass gives all columns in the current set the tallest height among them and
            // collects their distinct parents. For example, end columns of 20 and 34 pixels both
            // become 34, and then their parents are compared with one another. The loop ends when
            // a set has no parents.
            while (true)
            {
                AlfaDataSetColInfoArray parents = new AlfaDataSetColInfoArray();

                int maxHeight = 0;

                for (int x = 0; x < endCols.Count; x++)
                    maxHeight = Math.Max(maxHeight, endCols[x].Rectangle.Height);

                for (int x = 0; x < endCols.Count; x++)
                {
                    endCols[x].SetRectangleHeight(maxHeight);
                    if (endCols[x].Parent != null && parents.IndexOfObject(endCols[x].Parent) == -1)
                        parents.Add(endCols[x].Parent);
                }

                if (parents.Count == 0)
                    break;

                endCols = parents;
            }

            // Rescanning happens before invisible columns are hidden, after all heights and widths
            // are final.
            for (int i = 0; i < dsInfo.Columns.Count; i++)
                dsInfo.Columns[i].RescanRectangle();

            for (int i = 0; i < dsInfo.Columns.Count; i++)
            {
                AlfaDataSetColInfo gridCol = dsInfo.Columns[i];
                if (!gridCol.IsVisible)
                    gridCol.Hide();
            }
        }

        /// <summary>
        /// Sizes one column and, through recursion, all its sub-columns. The caption is measured
        /// with a space on each side. The height is the line height times the column's Height, plus
        /// twice the vertical margin.
        /// </summary>
        public void CalculateColumnsRectangle(AlfaDataSetColInfo aColInfo, Graphics g, System.Drawing.Font aCapFont, System.Drawing.Font aFont, int aVerMargin, int aHorzMargin)
        {           
            Size rect = this.MeasureText(g, " " + aColInfo.ShowName + " ", aCapFont, 0, false);
 
            int height = rect.Height * aColInfo.Height + (aVerMargin * 2);
            int width = rect.Width + (aHorzMargin * 2);

            // For vertical captions the axes swap. The width comes from the caption's line height,
            // or from the width already given by the parent if that is larger, and the height
            // comes from the caption's text length plus the horizontal margins.
            if (aColInfo.CaptionOrientation == TextOrientation.BottomToTop || aColInfo.CaptionOrientation == TextOrientation.TopToBottom)
            {
                height = Math.Max(height, aColInfo.Rectangle.Width);
                aColInfo.SetRectangleWidth(height);
                aColInfo.SetRectangleHeight(rect.Width + (aHorzMargin * 2));
            }
            else
            {
                // In a Fixed layout a leaf column's width is its Width times half the data font's
                // line height. For example, a 14-pixel line height gives 7 pixels per unit, so a
                // Width of 10 becomes 70. Height is set and nothing else is measured.
                if (aColInfo.Columns.Count == 0 && dsInfo.Layout == AlfaDataSetLayout.Fixed)
                {
                    int sirina = (int)(aFont.GetHeight() * 0.5f);

                    aColInfo.SetRectangleWidth(aColInfo.Width * sirina);
                    aColInfo.SetRectangleHeight(height);
                    return;
                }


                // The existing width may be the share set by a parent before this call, so a
                // sub-column is never made narrower than that share.
                width = Math.Max(aColInfo.Rectangle.Width, width);

                if (aColInfo.Columns.Count == 0)
                {
                    int w = this.GetColumnDataWidth(g, aColInfo, aFont);
                    width = Math.Max(width, w);
                }

                width = Math.Max(width, 20);

                // A MaxColWidth of -1 means no upper limit. Any other value caps the width even
                // below the 20-pixel minimum applied just before.
                if (dsInfo.MaxColWidth != -1)
                    width = Math.Min(dsInfo.MaxColWidth, width);


                aColInfo.SetRectangleHeight(height);
                aColInfo.SetRectangleWidth(width);
            }

            if (aColInfo.Columns.Count > 0)
            {
                // The parent width is split evenly with rounding up. For example, 101 pixels over
                // 2 sub-columns gives 51 each. Each share is set before the recursive call so that
                // the child keeps at least that width.
                int w = (int)Math.Ceiling((width * 1.0) / ((aColInfo.Columns.Count * 1.0)));
                for (int i = 0; i < aColInfo.Columns.Count; i++)
                {
                    aColInfo.Columns[i].SetRectangleWidth(w);
                    this.CalculateColumnsRectangle(aColInfo.Columns[i], g, aCapFont, aFont, aVerMargin, aHorzMargin);
                }
            }

        }


        /// <summary>
        /// Returns the widest measured cell text for a leaf column, or 0 when the column index is
        /// outside the data set's columns or the set has more than 1000 rows. Some value types end
        /// the scan at once and return a fixed width, which replaces anything measured before.
        /// </summary>
        private int GetColumnDataWidth(Graphics g, AlfaDataSetColInfo aColInfo, System.Drawing.Font aDSFont)
        {
            int colIndex = aColInfo.ColIndex;

            if (colIndex < 0 || colIndex >= ds.Columns.Count)
                return 0;


            if (ds.Count > 1000)//ne skenira se ako ima puno redova ocigledno da se nece vidjeti
                return 0;

            AlfaDataSetRowArray rowsHolder = new AlfaDataSetRowArray(100);

            int width = 0;


            if (aColInfo.Range != null)
                width = this.GetRangeWidth(aColInfo.Range, g);

            for (int r = 0; r < ds.Count; r++)
            {
                rowsHolder.Clear();

                // A collapsed row that has children is not measured itself. All its child rows are
                // collected and measured instead.
                if (ds[r].Rows != null && ds[r].Rows.Count > 0 && !ds[r].IsExpanded)
                {
                    ds[r].GetAllChildRows(rowsHolder);
                }
                else
                    rowsHolder.Add(ds[r]);


                for (int row = 0; row < rowsHolder.Count; row++)
                {
                    AlfaDataSetCellInfo cellInfo = rowsHolder[row].GetCellInfo(colIndex);

                    // A cell's own sub-type overrides the column's sub-type for that row only.
                    AlfaDataSetColSubType subType = aColInfo.SubType;
                    if (cellInfo != null)
                        subType = cellInfo.SubType;

                    if (cellInfo != null && cellInfo.Range != null)
                    {
                        // A cell range's width counts unless both the cell and the column are
                        // read-only.
                        if (!cellInfo.ReadOnly || !aColInfo.ReadOnly)
                        {
                            int w = GetRangeWidth(cellInfo.Range, g);
                            width = Math.Max(width, w);
                        }
                    }

                    System.Drawing.Font font = aDSFont;
                    AlfaValue val = rowsHolder[row][colIndex];

                    // A Real value in any scanned row makes the whole column 20 pixels wide, even
                    // when wider values were found earlier.
                    if (val.Type == AlfaValueType.Real)
                        return 20;

                    System.Drawing.Size size = new System.Drawing.Size(20, 0);

                    // Every CalendarWeek cell gives the same width, so the first one ends the scan
                    // with the width of the fixed sample text.
                    if (val.Type == AlfaValueType.CalendarWeek)
                    {
                        size = this.MeasureText(g, " 999-999999-0 ", font, 0, false);
                        return size.Width;
                    }

                    // Icon columns need at least 24 pixels. Icon-and-text columns measure the text
                    // with word breaks inside a 20-pixel layout width and add a 4-pixel gap.
                    if (subType == AlfaDataSetColSubType.Icon)
                        width = Math.Max(width, 24);
                    else if (subType == AlfaDataSetColSubType.IconText || subType == AlfaDataSetColSubType.TextIcon)
                    {
                        width = Math.Max(width, 24);
                        string str = " " + val.ToString() + " ";

                        if (!string.IsNullOrEmpty(str))
                        {
                            size = this.MeasureText(g, str, font, size.Width, true);
                            // The text width plus a 4-pixel gap for the icon is compared with the
                            // widest value found so far.
                            width = Math.Max(width, 4 + size.Width);
                        }
                    }
                    else
                    {
                        if (val.Defined())
                        {
                            switch (val.Type)
                            {
                                // Currency text is measured with word breaks inside a 400-pixel
                                // layout width. The other listed types are measured as a single
                                // line.
                                case AlfaValueType.Currency:
                                    try
                                    {
                                        size = this.MeasureText(g, " " + val.ToString() + " ", font, 400, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                                    }
                                    break;
                                case AlfaValueType.Picture:
                                case AlfaValueType.Integer:
                                case AlfaValueType.TimeSpan:
                                case AlfaValueType.Money:
                                case AlfaValueType.Boolean:
                                case AlfaValueType.WeekDay:
                                case AlfaValueType.Document:
                                case AlfaValueType.Guid:
                                    try
                                    {
                                        size = this.MeasureText(g, " " + val.ToString() + " ", font, 0, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                                    }
                                    break;
                                // These types, and any type not listed in this switch, keep the
                                // 20-pixel default size, as does a measurement that throws and is
                                // logged.
                                case AlfaValueType.Date:
                                case AlfaValueType.FlatMask:
                                case AlfaValueType.CalendarWeek:
                                case AlfaValueType.DateTime:
                                case AlfaValueType.Time:
                                    break;
                            }

                            // Horizontal margins are added on both sides. Tree columns also get 8
                            // pixels per level of indent, so a row at Level 2 adds 16.
                            int w = size.Width + (dsInfo.HorzMargin * 2);

                            if (aColInfo.IsTreeColumn)
                                w += (rowsHolder[row].Level * 8);

                            width = Math.Max(width, w);
                        }
                    }
                }

            }
            return width;
        }


        /// <summary>
        /// Measures the reference image text of each row of a range data set and returns the
        /// widest, using a font built from default TextAttributes. The font is created here and
        /// disposed before returning, so it is used for this measuring only.
        /// </summary>
        private int GetRangeWidth(AlfaDataSet ds, Graphics g)
        {
            int width = 0;

            QuanoLix.TextAttributes textAttributes = new QuanoLix.TextAttributes();
            System.Drawing.Font font = textAttributes.CreateFont();

            for (int i = 0; i < ds.Count; i++)
            {
                string str = ds.GetRefImage(i, "").Image;
                Size size = new Size(20, 0);

                try
                {
                    size = this.MeasureText(g, " " + str + " ", font, 20, false);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }

                int w = size.Width;
                width = Math.Max(width, w);
            }

            font.Dispose();

            return width;
        }

        /// <summary>
        /// With a zero width this is a plain single-line measure. Otherwise the heights add up once
        /// for each line, and the width is that of the widest line.
        /// </summary>
        protected virtual Size MeasureText(Graphics g, string aStr, System.Drawing.Font aFont, int aWidth, bool bWordBreak)
        {
            Size res = Size.Empty;
            SizeF measRes = SizeF.Empty;

            if (aWidth == 0)
                measRes = g.MeasureString(aStr, aFont);
            else
            {
                AlfaStrArray strArray = new AlfaStrArray();

                if (bWordBreak)
                    strArray.SetFromText(aStr);
                else
                    strArray.Add(aStr);

                // With a layout width, each entry is measured separately inside that width. Word
                // breaking splits the text into several entries first; otherwise the whole string
                // is a single entry.
                StringFormat format = StringFormat.GenericTypographic;
                format.Trimming = StringTrimming.Character;

                for (int i = 0; i < strArray.Count; i++)
                {
                    SizeF size = g.MeasureString(strArray[i], aFont, aWidth, format);
                    measRes.Height += size.Height;
                    measRes.Width = Math.Max(measRes.Width, size.Width);
                }
            }

            // Both sides are rounded up to whole pixels, so a width of 40.2 becomes 41.
            res.Width = (int)Math.Ceiling(measRes.Width);
            res.Height = (int)Math.Ceiling(measRes.Height);

            return res;
        }
    }

    /// <summary>
    /// Collects pending updates for a data set in the order they are added. Each cell-range update
    /// stores the row id, the column index and the new range data set as untyped data.
    /// </summary>
    public class AlfaDataSetUpdateInfo
    {
        public AlfaDataSetUpdateInfo(AlfaDataSet anOriginalDataSet)
        {
            this.OriginalDataSet = anOriginalDataSet;
        }

        private ICollection<UpdateElement> _updates = new List<UpdateElement>();

        public UpdateElement AddCellRangeUpdate(int aRowId, int aColumnIndex, AlfaDataSet aNewRange)
        {
            UpdateElement newElem = new UpdateElement()
            {
                Operation = UpdateOperation.UpdateCellValuesRange,
                RowId = aRowId,
                ColIndex = aColumnIndex,
                UpdateData = aNewRange
            };

            this._updates.Add(newElem);

            return newElem;
        }

        public AlfaDataSet OriginalDataSet
        {
            get;
        }

        /// <summary>
        /// Returns the internal list through AsEnumerable, so later additions also appear to anyone
        /// still holding this sequence.
        /// </summary>
        public IEnumerable<UpdateElement> Updates
        {
            get
            {
                return this._updates.AsEnumerable<UpdateElement>();
            }
        }

        public enum UpdateOperation
        {
            None,
            UpdateCellValuesRange
        }


        public class UpdateElement
        {
            public UpdateOperation Operation { get; set; }

            /// <summary>
            /// A value of -1 marks a row id or column index that is not set. Operation defaults to
            /// None.
            /// </summary>
            public int RowId { get; set; } = -1;

            public int ColIndex { get; set; } = -1;

            public object UpdateData { get; set; }
        }
    }
}
