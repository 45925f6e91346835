/*
 * Turns rows of a connections dataset into trend lines that link portfolio items. CreateContext
 * must run first. It resolves each connector column name from the report def to a dataset column
 * index once, returns null when either reference column is absent, and keeps the caller's item
 * dictionary. CreateTrendLine is then called once per row with that context. It looks up the start
 * and end items by reference and fills style, arrows, width, colours, tooltip, link reference,
 * view, legend and caption from the optional columns, using fixed defaults where a column is
 * missing or a value cannot be used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Utilities;

namespace ITPlanSolution
{
    internal class PortfolioReportConnectionsAddOn
    {
        #region private / internal members
        /// <summary>
        /// Dataset column indexes; a negative value means the column was not found, and the
        /// matching trend-line property then takes its default.
        /// </summary>
        int iStartRefColumn;
        int iEndRefColumn;
        int iLineStyleColumn;
        int iWeightColumn;
        int iLineColorColumn;
        int iStartArrowStyleColumn;
        int iEndArrowStyleColumn;
        int iTooltipColumn;
        int iLinkRefColumn;
        /// <summary>
        /// Set when the link column name is REFSTR and the dataset has no such column; the row's
        /// own reference then becomes the link.
        /// </summary>
        bool bUseRowRefAsLinkRef;
        int iViewColumn;
        int iLegendGroupColumn;
        int iLegendTextColumn;
        int iCaptionColumn;
        int iCaptionForeColorColumn;
        int iCaptionBackColorColumn;
        int iCaptionBorderColorColumn;
        /// <summary>
        /// Items keyed by reference, held as the caller's dictionary rather than a copy; lookups
        /// rely on AlfaReference equality.
        /// </summary>
        IDictionary<AlfaReference, AlfaPortfolioItem> items;
        #endregion

        #region constructors
        /// <summary>
        /// Private, so instances come only from CreateContext, which fills every index.
        /// </summary>
        private PortfolioReportConnectionsAddOn()
        {
        }
        #endregion

        #region static methods
        internal static PortfolioReportConnectionsAddOn CreateContext(AlfaDataSet ds, PortfolioReportConnectorsDef reportDef,
            IDictionary<AlfaReference, AlfaPortfolioItem> anItems)
        {
            /// check mandatory columns
            PortfolioReportConnectionsAddOn context = new PortfolioReportConnectionsAddOn() { items = anItems};
            // Start and end references are the only required columns. For example, an unset
            // EndRefColumn on a dataset without A_ENDREF makes this method return null.
            context.iStartRefColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefStartRefColumn));
            if (context.iStartRefColumn < 0)
                return null;
            context.iEndRefColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefEndRefColumn));
            if (context.iEndRefColumn < 0)
                return null;
            context.iLineStyleColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefLineStyleColumn));
            context.iWeightColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefWeightColumn));
            context.iLineColorColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefLineColorColumn));
            context.iStartArrowStyleColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefStartArrowStyleColumn));
            context.iEndArrowStyleColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefEndArrowStyleColumn));
            context.iTooltipColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefTooltipColumn));
            var linkColName = reportDef.GetColumnName(PortfolioReportConnectorsDef.DefLinkRefColumn);
            context.iLinkRefColumn = ds.GetColIndex(linkColName);
            // Example: LinkRefColumn set to refstr, with no REFSTR column in the dataset, gives a
            // negative index and sets the flag to true. If the dataset does have REFSTR, its index
            // is used and the flag stays false. An unset LinkRefColumn resolves to A_LINKREF, so
            // the flag is false.
            context.bUseRowRefAsLinkRef = context.iLinkRefColumn < 0 && "REFSTR".Equals(linkColName, StringComparison.InvariantCultureIgnoreCase);
            context.iViewColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefViewColumn));
            context.iLegendGroupColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefLegendGroupColumn));
            context.iLegendTextColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefLegendTextColumn));
            context.iCaptionColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefCaptionColumn));
            context.iCaptionForeColorColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefCaptionForeColorColumn));
            context.iCaptionBackColorColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefCaptionBackColorColumn));
            context.iCaptionBorderColorColumn = ds.GetColIndex(reportDef.GetColumnName(PortfolioReportConnectorsDef.DefCaptionBorderColorColumn));

            return context;
        }
        #endregion

        #region Internal Methods
        internal AlfaPortfolioTrendLine CreateTrendLine(AlfaDataSetRow aRow)
        {
            // A row with an empty start or end reference, or whose two ends are not both in the
            // item dictionary, yields null instead of a line.
            AlfaReference startRef = aRow.GetReference(this.iStartRefColumn);
            if (AlfaReference.IsNullOrEmpty(startRef))
                return null;
            AlfaReference endRef = aRow.GetReference(this.iEndRefColumn);
            if (AlfaReference.IsNullOrEmpty(endRef))
                return null;

            AlfaPortfolioItem startItem, endItem;
            if (!items.TryGetValue(startRef, out startItem) || !items.TryGetValue(endRef, out endItem))
                return null;

            // This local helper captures aRow. A missing column, or a value read as Color.Empty,
            // gives the supplied default. With a default of Color.Empty, as for the caption
            // border, an unset border stays empty.
            Color getColorValueWithDefault(int aColIndex, Color aDefColor)
            {
                if (aColIndex < 0)
                    return aDefColor;
                Color c = aRow.GetColorValueSafe(aColIndex);
                return (c == Color.Empty) ? aDefColor : c;
            };

            DashStyle lineStyle;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric text. So Dash
            // or 1 gives DashStyle.Dash, while dash falls back to Solid; the arrow styles below
            // parse the same way.
            if (iLineStyleColumn < 0 || !Enum.TryParse(aRow.GetString(this.iLineStyleColumn, false), out lineStyle))
                lineStyle = DashStyle.Solid;

            AlfaSvgLinkArrowStyle startArrowStyle;
            if (iStartArrowStyleColumn < 0 || !Enum.TryParse(aRow.GetString(this.iStartArrowStyleColumn, false), out startArrowStyle))
                startArrowStyle = AlfaSvgLinkArrowStyle.None;

            AlfaSvgLinkArrowStyle endArrowStyle;
            if (iEndArrowStyleColumn < 0 || !Enum.TryParse(aRow.GetString(this.iEndArrowStyleColumn, false), out endArrowStyle))
                endArrowStyle = AlfaSvgLinkArrowStyle.None;

            // Double.MinValue marks a missing weight column. A read that yields Double.MinValue is
            // treated the same way and becomes width 1, while a stored 0 stays 0.
            double weight = iWeightColumn < 0 ? Double.MinValue : aRow.GetValueAsDoubleSafe(iWeightColumn);
            if (weight == Double.MinValue)
                weight = 1;

            // Caption falls back to an empty string, while tooltip, view and legend texts fall
            // back to null. The link reference takes the row reference when bUseRowRefAsLinkRef is
            // set, then the link column, then AlfaReference.Empty. Line and caption text colours
            // default to black and the caption background to white.
            var trenLine = new AlfaPortfolioTrendLine()
            {
                StartItem = startItem,
                EndItem = endItem,
                EndLineArrowStyle = endArrowStyle,
                StartLineArrowStyle = startArrowStyle,
                LineColor = getColorValueWithDefault(iLineColorColumn, Color.Black),
                LineStyle = lineStyle,
                LineWidth = weight,
                ToolTip = iTooltipColumn >= 0 ? aRow.GetString(iTooltipColumn, true) : null,
                Reference = bUseRowRefAsLinkRef ? aRow.Reference : iLinkRefColumn >= 0 ? aRow.GetReference(iLinkRefColumn) : AlfaReference.Empty,
                View = iViewColumn >= 0 ? aRow.GetString(iViewColumn,false) : null,
                LegendGroup = iLegendGroupColumn >= 0 ? aRow.GetString(iLegendGroupColumn, true) : null,
                LegendText = iLegendTextColumn >= 0 ? aRow.GetString(iLegendTextColumn, true) : null,

                Caption = iCaptionColumn < 0 ? String.Empty : aRow.GetString(iCaptionColumn, true),
                CaptionForeColor = getColorValueWithDefault(iCaptionForeColorColumn, Color.Black),
                CaptionBackColor = getColorValueWithDefault(iCaptionBackColorColumn, Color.White),
                CaptionBorderColor = getColorValueWithDefault(iCaptionBorderColorColumn, Color.Empty),
            };
            return trenLine;
        }
        #endregion
    }
}
