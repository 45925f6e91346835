using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaReportManager
    {
        /// <summary>Template (view handler) of the custom pivot table reports.</summary>
        private const string CustomPivotTableTemplateName = "CustomPivotTable";

        /// <summary>Element that holds a pivot table definition in the XmlDef of the report's pivot control.</summary>
        private const string CustomPivotTableDefTag = "CustomPivotTableDef";

        /// <summary>The pivot component the pivot table definitions are written for (attribute "Component").</summary>
        private const string PivotGridComponent = "PivotGrid";

        /// <summary>
        /// A custom pivot table report (template CustomPivotTable) whose pivot definition, held by
        /// the HtmlView presentation control of its view, was not written for the PivotGrid
        /// component: it still shows the Active Analysis component.
        /// </summary>
        public static bool IsCustomPivotTableReportWithActiveAnalysisComponent(AlfaReport aReport)
        {
            if (aReport == null || aReport.Template != CustomPivotTableTemplateName || aReport.ViewDef == null)
                return false;
            foreach (AlfaControlDef controlDef in aReport.ViewDef.TraverseControlDefs())
            {
                if (controlDef.Type != "Presentation" || controlDef.SubType != "HtmlView" || string.IsNullOrEmpty(controlDef.XmlDef))
                    continue;
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(controlDef.XmlDef);
                }
                catch (XmlException)
                {
                    continue;
                }
                XmlElement def = doc.DocumentElement?.Name == CustomPivotTableDefTag
                    ? doc.DocumentElement
                    : doc.GetElementsByTagName(CustomPivotTableDefTag)[0] as XmlElement;
                if (def != null)
                    return def.GetAttribute("Component") != PivotGridComponent;
            }
            return false;
        }
    }
}
