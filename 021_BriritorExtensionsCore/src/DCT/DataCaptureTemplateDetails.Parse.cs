using System.Collections.Generic;
using System.Linq;
using AlfaCore;

namespace Briritor.Extensions.Core.DCT
{
    public partial class DataCaptureTemplateDetails
    {
        /// <summary>
        /// The class, stereotype and role type of a role column's name: "Class:RoleType" or
        /// "Class:Stereotype:RoleType" (as the property details name role rows).
        /// </summary>
        public static RoleInfo ParseRoleTypeFromName(string name)
        {
            string[] parts = (name ?? string.Empty).Split(':');
            return new RoleInfo
            {
                RefClass = parts[0],
                RefClassSterteotype = parts.Length > 2 ? parts[1] : string.Empty,
                RoleType = parts.Length > 1 ? parts[parts.Length - 1] : string.Empty
            };
        }

        /// <summary>
        /// The classes and stereotypes of a reference column's ReferenceClassStereotype entries
        /// ("Class:Stereotype", or a stereotype alone, whose class is left empty).
        /// </summary>
        public static List<RefClassStereotypeInfo> ParseReferenceClassStereotype(string[] referenceClassStereotype)
        {
            var list = new List<RefClassStereotypeInfo>();
            foreach (string entry in (referenceClassStereotype ?? new string[0]).Where(e => !string.IsNullOrWhiteSpace(e)))
            {
                int pos = entry.IndexOf(':');
                list.Add(pos < 0
                    ? new RefClassStereotypeInfo { RefClass = string.Empty, RefClassSterteotype = entry.Trim() }
                    : new RefClassStereotypeInfo { RefClass = entry.Substring(0, pos).Trim(), RefClassSterteotype = entry.Substring(pos + 1).Trim() });
            }
            return list;
        }

        /// <summary>
        /// The name of a lifecycle status's date column, as the lifecycle end date's
        /// "LifeCycle_EndDate".
        /// </summary>
        public static string GenerateTimeStatusColumnName(string status)
        {
            return "LifeCycle_" + status;
        }

        /// <summary>The caption of a lifecycle status's date column, as "Lifecycle End Date".</summary>
        public static string GenerateTimeStatusColumnCaption(string status)
        {
            return "Lifecycle " + status;
        }

        /// <summary>
        /// The caption of an indicator type's column in a culture: its evaluation type and name,
        /// translated, as its key "EvaluationType:Name" joins them.
        /// </summary>
        public static string GenerateIndicatorCaptionColumnName(DCTIndicatorType indicator, int culture)
        {
            return Tr.TranslateMM(indicator.EvaluationTypeName, culture) + ": " + Tr.TranslateMM(indicator.Name, culture);
        }
    }
}
