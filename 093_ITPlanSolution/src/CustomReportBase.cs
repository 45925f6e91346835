/*
 * Gives reports a shared context, three rule managers and legend bookkeeping, plus helpers that
 * turn data set rows into visual attributes. The usual order is as follows. NormalizeDataSet drops
 * unwanted columns. FillBaseColumnInfo or CreateBaseColumnInfo then resolves a definition's column
 * names to indexes, with -1 meaning none. SetAdditionalAttributesFromRow next applies each row to
 * an item or line through GetRowValue, which keeps the current value whenever a cell is missing,
 * blank or unconvertible. SetLegendInfo adds one legend rectangle per distinct group/entry pair,
 * but only after legend and both dictionaries have been assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlfaCore;
using PrideRen;
using QuanoLix.Utilities;
using QuanoLix;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ITPlanSolution
{
    public class CustomReportBase : IReportContext
    {
        protected IAlfaContext cntx;

        protected AlfaPresentationObject pObject;

        /// <summary>
        /// Each manager is built in the constructor with this object as its IReportContext.
        /// </summary>
        protected ReportIndicatorRuleManager irm;
        protected ReportColorRuleManager crm;
        protected ReportSizeRuleManager srm;

        protected AlfaPOLegend legend;
        /// <summary>
        /// Keyed by group name, so each group is created once per legend.
        /// </summary>
        protected Dictionary<string, AlfaPOLegendGroup> legendGroups;
        /// <summary>
        /// Keyed by the (group, entry) pair, so the same entry name under two groups gives two
        /// separate items.
        /// </summary>
        protected Dictionary<Tuple<string, string>, AlfaPOLegendItem> legendGroupEntries;

        // some specific types of reports may wish to alter these, so provide
        // protected (direct access)
        protected AlfaReference baseRef = AlfaReference.Empty;
        protected AlfaReference contextRef = AlfaReference.Empty;

        public CustomReportBase(IAlfaContext aCntx)
        {
            cntx = aCntx;

            // The managers receive this while the constructor is still running. At that point
            // baseRef and contextRef already hold AlfaReference.Empty from their initializers, and
            // pObject is still null.
            irm = new ReportIndicatorRuleManager(aCntx, this, false);
            crm = new ReportColorRuleManager(aCntx, this);
            srm = new ReportSizeRuleManager(aCntx, this);
        }

        public IAlfaContext Cntx
        {
            get { return cntx; }
        }

        public AlfaReference BaseReference
        {
            get { return baseRef; }
            set { baseRef = value; }
        }

        public AlfaReference ContextReference
        {
            get { return contextRef; }
            set { contextRef = value; }
        }

        public AlfaPresentationObject PresentationObject
        {
            get { return pObject; }
            set { pObject = value; }
        }

        /// <summary>
        /// Returns at once while legend is null. The dictionaries are used without checks, so they
        /// must be set whenever legend is.
        /// </summary>
        public void SetLegendInfo(IColorable anItem, AlfaDataSetRow aRow, CustomReportColumnInfo anInfo)
        {
            if (legend == null)
                return;

            // get legend entries from dataset
            String groupName = GetRowValue<String>(aRow, anInfo.LegendGroupColumn, "");
            String entryName = GetRowValue<String>(aRow, anInfo.LegendEntryColumn, "");
            // Both names are needed. A row with a group but a blank entry adds nothing, not even
            // the group.
            if (!String.IsNullOrEmpty(groupName) && !String.IsNullOrEmpty(entryName))
            {
                AlfaPOLegendGroup group;
                if (!legendGroups.TryGetValue(groupName, out group))
                {
                    group = legend.CreateGroup(groupName);
                    legendGroups[groupName] = group;
                }

                AlfaPOLegendItem entry;
                Tuple<String, String> groupEntryKey = new Tuple<string, string>(groupName, entryName);
                if (!legendGroupEntries.TryGetValue(groupEntryKey, out entry))
                {
                    // The colours come from anItem the first time a pair is seen. A later row with
                    // the same pair but a different BackColor leaves the existing entry unchanged.
                    entry = group.CreateRectangle(entryName, anItem.BackColor);
                    entry.Type = AlfaPOLegendItemType.Shape;
                    entry.RectangleSize = new Size(16, 16);
                    entry.BorderColor = anItem.BorderColor;

                    legendGroupEntries[groupEntryKey] = entry;
                }
            }
        }

        /// <summary>
        /// Applies row values to an item. Each attribute keeps its current value when its index is
        /// -1, its cell is blank, or conversion fails.
        /// </summary>
        protected void SetAdditionalAttributesFromRow(DiagramItemBase anItem, AlfaDataSetRow aRow, CustomReportColumnInfo anInfo)
        {
            anItem.Image = GetRowValue<String>(aRow, anInfo.ImageColumn, anItem.Image);
            anItem.BackColor = GetRowValue<Color>(aRow, anInfo.ColorColumn, anItem.BackColor);
            anItem.View = GetRowValue<String>(aRow, anInfo.ViewColumn, anItem.View);
            anItem.Tooltip = GetRowValue<string>(aRow, anInfo.TooltipColumn, anItem.Tooltip);
            anItem.BorderWidth = GetRowValue<Single>(aRow, anInfo.BorderWidthColumn, anItem.BorderWidth);
            anItem.BorderStyle = GetRowValue<DashStyle>(aRow, anInfo.BorderStyleColumn, anItem.BorderStyle);
            anItem.BorderColor = GetRowValue<Color>(aRow, anInfo.BorderColorColumn, anItem.BorderColor);
            anItem.RoundSize = GetRowValue<int>(aRow, anInfo.BorderRoundColumn, anItem.RoundSize);
            // This depends on the RoundSize just read. A cell "0" gives Rounded true and "-1"
            // gives false. With no column, the existing RoundSize decides.
            anItem.Rounded = anItem.RoundSize >= 0;
            anItem.RelItemRef = GetRowValue<AlfaReference>(aRow, anInfo.RelItemRefColumn, anItem.RelItemRef);
        }

        protected void SetAdditionalAttributesFromRow(ReportLineInfo aLineInfo, AlfaDataSetRow aRow, CustomReportColumnInfo anInfo)
        {
            // Width converts as int, while item BorderWidth converts as Single. A cell "2.5" fails
            // here and leaves Width unchanged.
            aLineInfo.Width = GetRowValue<int>(aRow, anInfo.LineWidthColumn, aLineInfo.Width);
            aLineInfo.Style = GetRowValue<DashStyle>(aRow, anInfo.LineStyleColumn, aLineInfo.Style);
            aLineInfo.Color = GetRowValue<Color>(aRow, anInfo.LineColorColumn, aLineInfo.Color);
            aLineInfo.StartCap = GetRowValue<ReportLineCap>(aRow, anInfo.LineStartCapColumn, aLineInfo.StartCap);
            aLineInfo.EndCap = GetRowValue<ReportLineCap>(aRow, anInfo.LineEndCapColumn, aLineInfo.EndCap);
            aLineInfo.Text = GetRowValue<string>(aRow, anInfo.LineTextColumn, aLineInfo.Text);
            aLineInfo.TextColor = GetRowValue<Color>(aRow, anInfo.LineTextColorColumn, aLineInfo.TextColor);
        }

        /// <summary>
        /// Converts one cell to T using the TypeDescriptor converter for T. A negative index
        /// returns the default without touching the row. For example, T=Color with "Red" gives
        /// Color.Red, and T=int with "abc" falls back to the default.
        /// </summary>
        public T GetRowValue<T>(AlfaDataSetRow aRow, int aColIndex, T aDefaultValue)
        {
            T toReturn = aDefaultValue;
            if (aColIndex >= 0)
            {
                string val = aRow.GetString(aColIndex, true);
                if (!string.IsNullOrWhiteSpace(val))
                {
                    System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                    try
                    {
                        // ConvertFromString parses with the current culture, so a decimal cell
                        // such as "1,5" or "1.5" reads differently on different machines. Any
                        // exception is caught and yields the default.
                        toReturn = (T)tc.ConvertFromString(val);
                    }
                    catch
                    {
                        toReturn = aDefaultValue;
                    }
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Removes every column whose name contains "LevelIDNum". Run it before resolving column
        /// indexes, since each removal shifts the later indexes.
        /// </summary>
        public void NormalizeDataSet(AlfaDataSet ds)
        {
            // Walking backwards keeps the indexes of columns not yet visited valid as columns are
            // removed.
            for (int i = ds.Columns.Count - 1; i >= 0; i--)
            {
                if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
                    ds.RemoveColumn(ds.Columns[i]);
            }
        }

        public CustomReportColumnInfo CreateBaseColumnInfo(AlfaDataSet ds, ICustomReportBaseDef aDef)
        {
            CustomReportColumnInfo toRet = new CustomReportColumnInfo();
            FillBaseColumnInfo(toRet, ds, aDef);
            return toRet;
        }

        /// <summary>
        /// An empty or null name becomes -1. Any other name stores whatever GetColIndex returns,
        /// without further checks. ImageColumns is left untouched.
        /// </summary>
        public void FillBaseColumnInfo(CustomReportColumnInfo anInfo, AlfaDataSet ds, ICustomReportBaseDef aDef)
        {
            anInfo.ImageColumn = !aDef.ImageColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.ImageColumn) : -1;
            anInfo.ViewColumn = !aDef.ViewColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.ViewColumn) : -1;
            anInfo.TooltipColumn = !aDef.TooltipColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.TooltipColumn) : -1;
            anInfo.ColorColumn = !aDef.ColorColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.ColorColumn) : -1;
            anInfo.BorderWidthColumn = !aDef.BorderWidthColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.BorderWidthColumn) : -1;
            anInfo.BorderColorColumn = !aDef.BorderColorColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.BorderColorColumn) : -1;
            anInfo.BorderStyleColumn = !aDef.BorderStyleColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.BorderStyleColumn) : -1;
            anInfo.BorderRoundColumn = !aDef.BorderRoundColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.BorderRoundColumn) : -1;

            anInfo.LineWidthColumn = !aDef.LineWidthColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LineWidthColumn) : -1;
            anInfo.LineColorColumn = !aDef.LineColorColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LineColorColumn) : -1;
            anInfo.LineStyleColumn = !aDef.LineStyleColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LineStyleColumn) : -1;
            anInfo.LineStartCapColumn = !aDef.LineStartCapColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LineStartCapColumn) : -1;
            anInfo.LineEndCapColumn = !aDef.LineEndCapColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LineEndCapColumn) : -1;
            anInfo.LineTextColumn = !aDef.LineTextColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LineTextColumn) : -1;
            anInfo.LineTextColorColumn = !aDef.LineTextColorColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LineTextColorColumn) : -1;

            anInfo.LegendEntryColumn = !aDef.LegendEntryColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LegendEntryColumn) : -1;
            anInfo.LegendGroupColumn = !aDef.LegendGroupColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LegendGroupColumn) : -1;

            anInfo.FromColumn = !aDef.FromColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.FromColumn) : -1;
            anInfo.ToColumn = !aDef.ToColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.ToColumn) : -1;
            anInfo.LinkDirectionColumn = !aDef.LinkDirectionColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.LinkDirectionColumn) : -1;

            anInfo.ColumnRefColumn = !aDef.ColumnRefColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.ColumnRefColumn) : -1;
            anInfo.RowRefColumn = !aDef.RowRefColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.RowRefColumn) : -1;
            anInfo.HeaderImageColumn = !aDef.HeaderImageColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.HeaderImageColumn) : -1;
            anInfo.HeaderValueColumn = !aDef.HeaderValueColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.HeaderValueColumn) : -1;

            anInfo.RelItemRefColumn = !aDef.RelItemRefColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.RelItemRefColumn) : -1;
            anInfo.IconColumn = !aDef.IconColumn.IsEmptyOrNull() ? ds.GetColIndex(aDef.IconColumn) : -1;
        }
    }

    /// <summary>
    /// Every index starts at -1, which GetRowValue treats as "use the default". An info object that
    /// is never filled therefore leaves all attributes unchanged.
    /// </summary>
    public class CustomReportColumnInfo
    {
        public int ImageColumn = -1;
        /// <summary>
        /// This is a list rather than an index. It starts empty and no shown method fills it.
        /// </summary>
        public AlfaStrArray ImageColumns = new AlfaStrArray();
        public int ViewColumn = -1;
        public int TooltipColumn = -1;
        public int ColorColumn = -1;
        public int BorderWidthColumn = -1;
        public int BorderColorColumn = -1;
        public int BorderStyleColumn = -1;
        public int BorderRoundColumn = -1;
        public int LineWidthColumn = -1;
        public int LineColorColumn = -1;
        public int LineStyleColumn = -1;
        public int LineStartCapColumn = -1;
        public int LineEndCapColumn = -1;
        public int LineTextColumn = -1;
        public int LineTextColorColumn = -1;
        public int LegendEntryColumn = -1;
        public int LegendGroupColumn = -1;
        public int FromColumn = -1;
        public int ToColumn = -1;
        public int LinkDirectionColumn = -1;
        public int ColumnRefColumn = -1;
        public int RowRefColumn = -1;
        public int HeaderImageColumn = -1;
        public int HeaderValueColumn = -1;
        public int RelItemRefColumn = -1;
        public int IconColumn = -1;
    }
}
