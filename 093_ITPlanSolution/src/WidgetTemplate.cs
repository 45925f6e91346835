/*
 * Defines the design-time property grid for widget reports. WidgetTemplate only carries attribute
 * metadata that the grid reads: labels, getter names, the Common group and custom editors. The
 * descriptors bind WidgetReportDef, its field definitions and picture queries to those templates.
 * Edits pass through ChangeMember, where the base applies the value first and these overrides then
 * adjust dependent state such as size or member visibility. GetNextDescriptor lets the grid open
 * nested style objects.
 */
using System;
using System.ComponentModel;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Has no behaviour of its own. Each AlfaDMember attribute maps a grid label to a getter name
    /// on the edited object, and WidgetReportDescriptor names this class as its template.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class WidgetTemplate
    {
        private const String CommonGroupName = "Common"; 
        [AlfaDMember("Value Column Name", "ValueColumnName", Group = CommonGroupName)]
        public String ValueColumnName;
        [AlfaDMember("Picture Name Column", "PictureNameColumnName", Group = CommonGroupName)]
        public String PictureNameColumnName;
        [AlfaDMember("Font Size Column", "FontSizeColumnName", Group = CommonGroupName)]
        public String FontSizeColumnName;
        [AlfaDMember("Font Color Column", "FontColorColumnName", Group = CommonGroupName)]
        public String FontColorColumnName;
        [AlfaDMember("Object Reference Column", "ObjRefColumnName", Group = CommonGroupName)]
        public String ObjRefColumnName;
        [AlfaDMember("Object View Column", "ViewColumnName", Group = CommonGroupName)]
        public String ViewColumnName;
        [AlfaDMember("Tooltip Column", "ToolTipColumnName", Group = CommonGroupName)]
        public String ToolTipColumnName;
        /// <summary>
        /// Cannot be typed in directly. The value is picked through the custom web or Windows
        /// selector, and a pick triggers the size update in WidgetReportDescriptor.ChangeMember.
        /// </summary>
        [AlfaDMember("Widget Source", "SourceWidgetName", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.Custom, EditorWeb = "WidgetSourceSelector", EditorWin = "ITPlanDesign.WidgetSourceSelector,ITPlanDesign", Group = CommonGroupName)]
        public Int32 sourceWidgetName;
        [AlfaDMember("Width", "Width", Group = CommonGroupName)]
        public Int32 width;
        [AlfaDMember("Height", "Height", Group = CommonGroupName)]
        public Int32 height;
        /// <summary>
        /// Edited as a nested object through ControlStyleTemplate rather than as a plain value.
        /// </summary>
        [AlfaDMember("Style", "Style", DesignTemplate = "ZendeLin.ControlStyleTemplate,ZendeLin", Group = CommonGroupName)]
        public Int32 style;
    }

    public class WidgetReportDescriptor : AlfaObjDescriptor
    {
        public WidgetReportDescriptor(IAlfaPropertyGrid aGrid, WidgetReportDef anObject)
            : base(aGrid, anObject, "Report Description", "ITPlanSolution.WidgetTemplate,ITPlan")
        {
        }

        /// <summary>
        /// When the grid expands the member whose getter is Style, returns a ControlStyleDescriptor
        /// over the report's Style object with this descriptor as parent; other members fall back
        /// to the base.
        /// </summary>
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            if ("Style".Equals(attr.Getter))
                return new ControlStyleDescriptor(grid, ((WidgetReportDef)BaseObject).Style, this);

            return base.GetNextDescriptor(attr);
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
        {
            // The base applies the new value first, so rep.SourceWidgetName below already holds
            // the chosen widget; the base result is returned as it is.
            Boolean result = base.ChangeMember(md, aVal);

            if ("SourceWidgetName".Equals(md.Name))
            {
                var rep = (WidgetReportDef)BaseObject;

                var sourceWidget = grid.ModelSource.ViewManager.GetWidgetDef(rep.SourceWidgetName);

                // Only positive source dimensions overwrite the report's, so a source view with
                // width 0 and height 300 changes only Height.
                if (sourceWidget != null)
                {
                    if (sourceWidget.ViewDef.Width > 0)
                    {
                        rep.Width = sourceWidget.ViewDef.Width;
                    }
                    if (sourceWidget.ViewDef.Height > 0)
                    {
                        rep.Height = sourceWidget.ViewDef.Height;
                    }
                }
                else
                {
                    // An unknown source is cleared and the report falls back to a 50 by 50 size.
                    rep.SourceWidgetName = string.Empty;
                    rep.Width = 50;
                    rep.Height = 50;
                }

                rep.IsSourceChanged = true;
            }

            return result;
        }
    }

    public class WidgetFieldReportDescriptor : ReportQueryBaseDescriptor
    {
        /// <summary>
        /// Changing either of these members can alter which other members are shown.
        /// </summary>
        static private readonly string[] fieldsVisibilityAffectedBy = { "ContentType", "FormatType" };
        static private readonly string[] fieldsWithEnumerations = { "ContentType", "FormatType" };
        static private readonly string[] queryRelatedFields = { "Query", "AQLEditor", "NativeSqlEditor", "FormatType" };

        public WidgetFieldReportDescriptor(IAlfaPropertyGrid aGrid, WidgetReportDef.WidgetFieldDef anObject)
            : base(aGrid, anObject, "Report Description", "ITPlanSolution.WidgetFieldTemplate,ITPlan")
        {
            SetMemberEnabled("Name", false);

            SetFieldsVisibility();
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
        {
            Boolean result = base.ChangeMember(md, aVal);

            // Visibility is recomputed only when the base accepted the change, and the refresh
            // makes newly shown or hidden members appear in the grid.
            if (result && fieldsVisibilityAffectedBy.Contains(md.Name))
            { 
                SetFieldsVisibility();
                grid.Refresh();
            }

            return result;
        }

        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            if ("DesignTimeFieldStyle".Equals(attr.Getter))
                return new ControlStyleDescriptor(grid, ((WidgetReportDef.WidgetFieldDef)BaseObject).DesignTimeFieldStyle, this);

            return base.GetNextDescriptor(attr);
        }

        private void SetFieldsVisibility()
        {
            var field = (WidgetReportDef.WidgetFieldDef)BaseObject;
            bool isQueryResult = field.ContentType == WidgetReportDef.WidgetFieldDef.WidgetFieldContentType.QueryResult;
            SetMemberVisible(queryRelatedFields, isQueryResult);
            SetMemberVisible("StaticTextContent", !isQueryResult);

            // Decimals needs both a query result and a number format; QueryResult with FormatType
            // None hides it.
            SetMemberVisible("Decimals", isQueryResult && field.FormatType != WidgetReportDef.WidgetFieldDef.WidgetFieldNumberFormatType.None);

            // The base's CheckQueryVisibility runs only for query results, after the query members
            // were made visible above.
            if (isQueryResult)
                CheckQueryVisibility();
        }
    }

    public class PictureQueryDescriptor : ReportQueryBaseDescriptor
    {
        public PictureQueryDescriptor(IAlfaPropertyGrid aGrid, ReportQueryDef anObject)
            : base(aGrid, anObject)
        {
            // Name is read-only here as well; everything else is handled by the base descriptor.
            SetMemberEnabled("Name", false);
        }
    }

}
