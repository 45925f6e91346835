/*
 * Turns a list of report parameter infos into two forms: a two-column data set of name and type
 * for display, and generic attributes keyed by parameter name. Both show the name with one leading
 * ':' or '@' removed by GetShownName. GetAttributeType maps each value type to an attribute type.
 */
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// A report's query parameters (AlfaReport.GetQueryParamerterInfos) for the report parameter editor.
    /// </summary>
    public static class ReportParamInfoExtensions
    {
        /// <summary>
        /// One row per parameter: its name (shown without the ':' or '@' sign) and its type.
        /// </summary>
        public static AlfaDataSet GetReportParamUIDataSet(this List<AlfaReportParamInfo> paramInfos)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, true);
            ds.AddColumn("Type", AlfaValueType.String, false);
            ds.Info = new AlfaDataSetInfo();
            // Captions are translated and tied to the columns by index: 0 for Name and 1 for Type.
            ds.Info.CreateColInfo(Tr.Translate("Parameter Name"), 0);
            ds.Info.CreateColInfo(Tr.Translate("Parameter Type"), 1);
            foreach (AlfaReportParamInfo paramInfo in paramInfos)
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                // The cell keeps the full parameter name as its value and shows the stripped name
                // as its translated datum.
                row.Values[0].Set(paramInfo.ParamName).TranslatedDatum = GetShownName(paramInfo.ParamName);
                // The type shows as the enum member's name, such as Integer.
                row.Values[1].Set(paramInfo.ParamType.ToString());
            }
            return ds;
        }

        /// <summary>
        /// One attribute per parameter, under its name, of the attribute type of its value type
        /// (text for the types without one of their own).
        /// </summary>
        public static GenericAttributeDictionary GetReportParams(this List<AlfaReportParamInfo> paramInfos)
        {
            GenericAttributeDictionary attrs = new GenericAttributeDictionary();
            foreach (AlfaReportParamInfo paramInfo in paramInfos)
            {
                // A name that appears twice is added once; the first occurrence wins.
                if (attrs.ContainsKey(paramInfo.ParamName))
                    continue;
                GenericAttribute attr = new GenericAttribute(GetShownName(paramInfo.ParamName), GetAttributeType(paramInfo.ParamType));
                // The caption is the stripped name, while the tech name and the key keep the
                // original, prefix included.
                attr.TechName = paramInfo.ParamName;
                attrs.Add(paramInfo.ParamName, attr);
            }
            return attrs;
        }

        private static string GetShownName(string paramName)
        {
            // Only one leading sign is removed: ':id' becomes 'id', '@@x' becomes '@x', and other
            // names stay as they are.
            return paramName.StartsWith(":") || paramName.StartsWith("@") ? paramName.Substring(1) : paramName;
        }

        private static AttributeType GetAttributeType(AlfaValueType valueType)
        {
            switch (valueType)
            {
                case AlfaValueType.Integer:
                    return AttributeType.Integer;
                case AlfaValueType.Real:
                // Real and Numeric both map to Real; String and any other value type not listed
                // fall to String.
                case AlfaValueType.Numeric:
                    return AttributeType.Real;
                case AlfaValueType.Boolean:
                    return AttributeType.Boolean;
                case AlfaValueType.Date:
                    return AttributeType.Date;
                case AlfaValueType.DateTime:
                    return AttributeType.DateTime;
                case AlfaValueType.Reference:
                    return AttributeType.atSingleReference;
                default:
                    return AttributeType.String;
            }
        }
    }
}
