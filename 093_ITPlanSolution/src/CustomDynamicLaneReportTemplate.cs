/*
 * Links a property grid to a DynamicLaneReportDef through a set of marked fields.
 * CustomDynamicLaneReportTemplate's fields carry only attribute metadata: a display label, a
 * member name string and a group ("Common" or "Data"). None of the shown code reads their values.
 * CustomDynamicLaneReportDescriptor hands the def and the template's type name to its base class.
 * Every edit goes through the base ChangeMember unchanged.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System.ComponentModel;

namespace ITPlanSolution
{
    /// <summary>
    /// The second attribute argument is a separate string and can differ from the field name. For
    /// example, ItemPadding maps to "ItemPaddingDesign" and ShowIndicatorIcon maps to
    /// "ShowIndicator". Descriptors match members by that string, so renaming a field alone changes
    /// nothing they look up.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class CustomDynamicLaneReportTemplate
    {
        // common
        [AlfaDMember("Item Lane Color", "ItemLaneColor", Group = "Common")]
        public int ItemLaneColor;

        [AlfaDMember("Link Lane Color", "LinkLaneColor", Group = "Common")]
        public int LinkLaneColor;

        [AlfaDMember("Link Color", "LinkColor", Group = "Common")]
        public int LinkColor;

        [AlfaDMember("Link Text Color", "LinkTextColor", Group = "Common")]
        public int LinkTextColor;

        [AlfaDMember("Item Lane Width", "ItemLaneWidth", Group = "Common")]
        public int ItemLaneWidth;

        [AlfaDMember("Link Lane Width", "LinkLaneWidth", Group = "Common")]
        public int LinkLaneWidth;

        [AlfaDMember("Caption Font Size", "CaptionFontSize", Group = "Common")]
        public int CaptionFontSize;

        [AlfaDMember("Item Vertical Alignment", "Alignment", Group = "Common")]
        public int Alignment;

        [AlfaDMember("Caption Background Color", "CaptionBackColor", Group = "Common")]
        public int CaptionBackColor;

        [AlfaDMember("Item Spacing", "ItemSpacing", Group = "Common")]
        public bool ItemSpacing;

        /// <summary>
        /// This is the only field here that names a further design template, given as a
        /// "Type,Assembly" string.
        /// </summary>
        [AlfaDMember("Item Padding", "ItemPaddingDesign", Group = "Common", DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin")]
        public string ItemPadding;

        [AlfaDMember("Item Height", "ItemHeight", Group = "Common")]
        public bool ItemHeight;

        [AlfaDMember("Show Class Icon", "ShowClassIcon", Group = "Common")]
        public bool ShowClassIcon;

        [AlfaDMember("Show Indicator", "ShowIndicator", Group = "Common")]
        public bool ShowIndicatorIcon;

        [AlfaDMember("Show Multiple Indicators", "ShowMultipleIndicators", Group = "Common")]
        public bool ShowMultipleIndicators;

        [AlfaDMember("Indicator Fill Policy", "FillPolicy", Group = "Common")]
        public IndicatorFillPolicy FillPolicy;

        [AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
        public int ShowLegend;

        // Data
        [AlfaDMember("Image Column", "ImageColumn", Group = "Data")]
        public int ImageColumn;

        /// <summary>
        /// Several "Data" member names match members of ICustomReportBaseDef that
        /// FillBaseColumnInfo resolves to column indexes, such as TooltipColumn and
        /// LegendEntryColumn.
        /// </summary>
        [AlfaDMember("Tooltip Column", "TooltipColumn", Group = "Data")]
        public int TooltipColumn;

        [AlfaDMember("View Column", "ViewColumn", Group = "Data")]
        public int ViewColumn;

        [AlfaDMember("Color Column", "ColorColumn", Group = "Data")]
        public int ColorColumn;

        [AlfaDMember("Border Width Column", "BorderWidthColumn", Group = "Data")]
        public int BorderWidthColumn;

        [AlfaDMember("Border Color Column", "BorderColorColumn", Group = "Data")]
        public int BorderColorColumn;

        [AlfaDMember("Border Style Column", "BorderStyleColumn", Group = "Data")]
        public int BorderStyleColumn;

        [AlfaDMember("Border Round Column", "BorderRoundColumn", Group = "Data")]
        public int BorderRoundColumn;

        /// <summary>
        /// The label says "Link" but the member string says "Line". The member string is the one
        /// that matches the column-info names, so keep it as is.
        /// </summary>
        [AlfaDMember("Link Width Column", "LineWidthColumn", Group = "Data")]
        public int LineWidthColumn;

        [AlfaDMember("Link Color Column", "LineColorColumn", Group = "Data")]
        public int LineColorColumn;

        [AlfaDMember("Link Style Column", "LineStyleColumn", Group = "Data")]
        public int LineStyleColumn;

        [AlfaDMember("Link Start Cap Column", "LineStartCapColumn", Group = "Data")]
        public int LineStartCapColumn;

        [AlfaDMember("Link End Cap Column", "LineEndCapColumn", Group = "Data")]
        public int LineEndCapColumn;

        [AlfaDMember("Link Text Column", "LineTextColumn", Group = "Data")]
        public int LineTextColumn;

        [AlfaDMember("Link Text Color Column", "LineTextColorColumn", Group = "Data")]
        public int LineTextColorColumn;

        /// <summary>
        /// ToColumn is the only link-endpoint member here. FromColumn, which CustomReportColumnInfo
        /// also carries, has no entry in this template.
        /// </summary>
        [AlfaDMember("Link To Column", "ToColumn", Group = "Data")]
        public int ToColumn;

        [AlfaDMember("Link Direction Column", "LinkDirectionColumn", Group = "Data")]
        public int LinkDirectionColumn;

        [AlfaDMember("Legend Group Column", "LegendGroupColumn", Group = "Data")]
        public int LegendGroupColumn;

        [AlfaDMember("Legend Entry Column", "LegendEntryColumn", Group = "Data")]
        public int LegendEntryColumn;
    }

    public class CustomDynamicLaneReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The last argument is the template's assembly-qualified name, so renaming the class,
        /// namespace or assembly means updating this literal. "Report Description" is the title
        /// passed along with it.
        /// </summary>
        public CustomDynamicLaneReportDescriptor(IAlfaPropertyGrid aGrid, DynamicLaneReportDef anObject) : base(aGrid, anObject, "Report Description", "ITPlanSolution.CustomDynamicLaneReportTemplate,ITPlan")
        {
        }

        /// <summary>
        /// Returns exactly what the base returns. This override is where reactions to edits would
        /// go, in the way EditableClassViewFieldOptionsDescriptor refreshes visibility in its own
        /// override.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }
    }

}
