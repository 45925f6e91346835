/*
 * Holds the configurable dataset column names for portfolio connectors and saves them as XML
 * attributes. Each property stores a chosen column name; when it is unset, GetColumnName returns
 * the matching Def constant. So the constants serve both as lookup keys and as default column
 * names. WriteXml writes only the properties that are set, as attributes named like the
 * properties. ReadXml reads those same attribute names back, so unset values stay out of the XML
 * and come back unset.
 */
using System;
using System.Xml;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    public class PortfolioReportConnectorsDef
    {
        #region Consts
        /// <summary>
        /// Each constant is both the key passed to GetColumnName and the column name used when the
        /// matching property is unset. Changing one changes the default column that a dataset must
        /// provide.
        /// </summary>
        public const string DefStartRefColumn = "A_STARTREF";
        public const string DefEndRefColumn = "A_ENDREF";
        public const string DefLineStyleColumn = "A_LINESTYLE";
        public const string DefWeightColumn = "A_LINEWEIGHT";
        public const string DefLineColorColumn = "A_LINECOLOR";
        public const string DefStartArrowStyleColumn = "A_STARTARROWSTYLE";
        public const string DefEndArrowStyleColumn = "A_ENDARROWSTYLE";
        public const string DefTooltipColumn = "A_TOOLTIP";
        public const string DefLinkRefColumn = "A_LINKREF";
        public const string DefViewColumn = "A_VIEW";
        public const string DefLegendGroupColumn = "A_LEGENDGROUP";
        public const string DefLegendTextColumn = "A_LEGENDTEXT";

        public const string DefCaptionColumn = "A_CAPTION";
        public const string DefCaptionForeColorColumn = "A_CAPTIONFORECOLOR";
        public const string DefCaptionBackColorColumn = "A_CAPTIONBACKCOLOR";
        public const string DefCaptionBorderColorColumn = "A_CAPTIONBORDERCOLOR";

        /// <summary>
        /// The element name that WriteXml uses; ReadXml does not check it.
        /// </summary>
        public const string XMLTAG = "PortfolioReportConnectorsDef";
        #endregion

        #region properties
        /// <summary>
        /// Each property is empty by default, which means the Def constant is used. A value read
        /// from XML replaces it as it stands, without trimming.
        /// </summary>
        public string StartRefColumn { get; set; } = String.Empty;
        public string EndRefColumn { get; set; } = String.Empty;
        public string LineStyleColumn { get; set; } = String.Empty;
        public string WeightColumn { get; set; } = String.Empty;
        public string LineColorColumn { get; set; } = String.Empty;
        public string StartArrowStyleColumn { get; set; } = String.Empty;
        public string EndArrowStyleColumn { get; set; } = String.Empty;
        public string TooltipColumn { get; set; } = String.Empty;
        public string LinkRefColumn { get; set; } = String.Empty;
        public string ViewColumn { get; set; } = String.Empty;
        public string LegendGroupColumn { get; set; } = String.Empty;
        public string LegendTextColumn { get; set; } = String.Empty;
        public string CaptionColumn { get; set; } = String.Empty;
        public string CaptionForeColorColumn { get; set; } = String.Empty;
        public string CaptionBackColorColumn { get; set; } = String.Empty;
        public string CaptionBorderColorColumn { get; set; } = String.Empty;
        #endregion

        #region methods
        /// <summary>
        /// Maps a Def constant to the configured name, or to the constant itself when that property
        /// is unset. Example: with StartRefColumn empty, GetColumnName(DefStartRefColumn) gives
        /// A_STARTREF; with it set to FROM_ID, it gives FROM_ID. A string that is not one of the
        /// sixteen constants returns String.Empty.
        /// </summary>
        public string GetColumnName(string aColumnType)
        {
            switch (aColumnType)
            {
                case DefStartRefColumn:
                    return this.StartRefColumn.IsEmptyOrNull() ? DefStartRefColumn : this.StartRefColumn;
                case DefEndRefColumn:
                    return this.EndRefColumn.IsEmptyOrNull() ? DefEndRefColumn : this.EndRefColumn;
                case DefLineStyleColumn:
                    return this.LineStyleColumn.IsEmptyOrNull() ? DefLineStyleColumn : this.LineStyleColumn;
                case DefWeightColumn:
                    return this.WeightColumn.IsEmptyOrNull() ? DefWeightColumn : this.WeightColumn;
                case DefLineColorColumn:
                    return this.LineColorColumn.IsEmptyOrNull() ? DefLineColorColumn : this.LineColorColumn;
                case DefStartArrowStyleColumn:
                    return this.StartArrowStyleColumn.IsEmptyOrNull() ? DefStartArrowStyleColumn : this.StartArrowStyleColumn;
                case DefEndArrowStyleColumn:
                    return this.EndArrowStyleColumn.IsEmptyOrNull() ? DefEndArrowStyleColumn : this.EndArrowStyleColumn;
                case DefTooltipColumn:
                    return this.TooltipColumn.IsEmptyOrNull() ? DefTooltipColumn : this.TooltipColumn;
                case DefLinkRefColumn:
                    return this.LinkRefColumn.IsEmptyOrNull() ? DefLinkRefColumn : this.LinkRefColumn;
                case DefViewColumn:
                    return this.ViewColumn.IsEmptyOrNull() ? DefViewColumn : this.ViewColumn;
                case DefLegendGroupColumn:
                    return this.LegendGroupColumn.IsEmptyOrNull() ? DefLegendGroupColumn : this.LegendGroupColumn;
                case DefLegendTextColumn:
                    return this.LegendTextColumn.IsEmptyOrNull() ? DefLegendTextColumn : this.LegendTextColumn;
                case DefCaptionColumn:
                    return this.CaptionColumn.IsEmptyOrNull() ? DefCaptionColumn : this.CaptionColumn;
                case DefCaptionForeColorColumn:
                    return this.CaptionForeColorColumn.IsEmptyOrNull() ? DefCaptionForeColorColumn : this.CaptionForeColorColumn;
                case DefCaptionBackColorColumn:
                    return this.CaptionBackColorColumn.IsEmptyOrNull() ? DefCaptionBackColorColumn : this.CaptionBackColorColumn;
                case DefCaptionBorderColorColumn:
                    return this.CaptionBorderColorColumn.IsEmptyOrNull() ? DefCaptionBorderColorColumn : this.CaptionBorderColorColumn;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Reads only the attributes of the current element, by index; child content is not read
        /// and the reader does not move past the element. A missing attribute leaves its property
        /// as it was, and unknown attribute names are ignored.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                // When the element has attributes, the loop ends with the reader on the last one,
                // not on the element.
                reader.MoveToAttribute(i);
                // Attribute names are the property names, the same names WriteXml emits.
                switch (reader.Name)
                {
                    case "StartRefColumn":
                        StartRefColumn = reader.Value;
                        break;
                    case "EndRefColumn":
                        EndRefColumn = reader.Value;
                        break;
                    case "LineStyleColumn":
                        LineStyleColumn = reader.Value;
                        break;
                    case "WeightColumn":
                        WeightColumn = reader.Value;
                        break;
                    case "LineColorColumn":
                        LineColorColumn = reader.Value;
                        break;
                    case "StartArrowStyleColumn":
                        StartArrowStyleColumn = reader.Value;
                        break;
                    case "EndArrowStyleColumn":
                        EndArrowStyleColumn = reader.Value;
                        break;
                    case "TooltipColumn":
                        TooltipColumn = reader.Value;
                        break;
                    case "LinkRefColumn":
                        LinkRefColumn = reader.Value;
                        break;
                    case "ViewColumn":
                        ViewColumn = reader.Value;
                        break;
                    case "LegendGroupColumn":
                        LegendGroupColumn = reader.Value;
                        break;
                    case "LegendTextColumn":
                        LegendTextColumn = reader.Value;
                        break;
                    case "CaptionColumn":
                        CaptionColumn = reader.Value;
                        break;
                    case "CaptionForeColorColumn":
                        CaptionForeColorColumn = reader.Value;
                        break;
                    case "CaptionBackColorColumn":
                        CaptionBackColorColumn = reader.Value;
                        break;
                    case "CaptionBorderColorColumn":
                        CaptionBorderColorColumn = reader.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one element with an attribute for each set property and no child content.
        /// Example: with only StartRefColumn = FROM_ID and LineColorColumn = CLR set, the element
        /// has just those two attributes. Reading it back restores both and leaves the other
        /// fourteen unset, so GetColumnName gives their defaults.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            if (!StartRefColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("StartRefColumn", StartRefColumn);
            if (!EndRefColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("EndRefColumn", EndRefColumn);
            if (!LineStyleColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("LineStyleColumn", LineStyleColumn);
            if (!WeightColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("WeightColumn", WeightColumn);
            if (!LineColorColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("LineColorColumn", LineColorColumn);
            if (!StartArrowStyleColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("StartArrowStyleColumn", StartArrowStyleColumn);
            if (!EndArrowStyleColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("EndArrowStyleColumn", EndArrowStyleColumn);
            if (!TooltipColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("TooltipColumn", TooltipColumn);
            if (!LinkRefColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("LinkRefColumn", LinkRefColumn);
            if (!ViewColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("ViewColumn", ViewColumn);
            if (!LegendGroupColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("LegendGroupColumn", LegendGroupColumn);
            if (!LegendTextColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("LegendTextColumn", LegendTextColumn);
            if (!CaptionColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("CaptionColumn", CaptionColumn);
            if (!CaptionForeColorColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("CaptionForeColorColumn", CaptionForeColorColumn);
            if (!CaptionBackColorColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("CaptionBackColorColumn", CaptionBackColorColumn);
            if (!CaptionBorderColorColumn.IsEmptyOrNull())
                xmlWriter.WriteAttributeString("CaptionBorderColorColumn", CaptionBorderColorColumn);
            xmlWriter.WriteEndElement();
        }
        #endregion
    }
}
