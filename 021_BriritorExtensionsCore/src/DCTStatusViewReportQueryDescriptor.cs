/*
 * Report query descriptor that copies query edits from the SQL and AQL editors into the DCT status
 * view report definition and supplies the sorted class-name list shown by the AQL editor's
 * selector.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace Briritor.Extensions.Core
{
    public class DCTStatusViewReportQueryDescriptor : ReportQueryBaseDescriptor
    {
        private readonly Briritor.Extensions.Core.DCT.DCTStatusViewReportDef _reportDef;

        /// <summary>
        /// The base change is always applied first; for either editor the new value is cast to
        /// string, and only a differing value flags the definition as changed at design time and
        /// replaces its query.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool result = base.ChangeMember(md, aVal);
            if (md.Name == "NativeSqlEditor" || md.Name == "AQLEditor")
            {
                string query = (string)aVal;
                if (query != _reportDef.Query)
                {
                    _reportDef.IsQueryChangedDesignTime = true;
                    _reportDef.Query = query;
                }
            }
            return result;
        }

        /// <summary>
        /// Only the AQL editor gets a list; every other property gets null.
        /// </summary>
        public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
        {
            if (pd.Name == "AQLEditor")
            {
                AlfaStrArray result = AlfaRunTimeEnv.ModelSource.GetAllClassNames();
                result.Remove("ArtifactAuthorized");
                // In this mode classes that cannot be found or are hidden are dropped; the loop
                // runs backwards so RemoveAt does not shift entries not yet visited.
                if (ms.ExpandManager.IsExpand)
                {
                    for (int i = result.Count - 1; i >= 0; i--)
                    {
                        AlfaClass _class = (AlfaClass)AlfaRunTimeEnv.ModelSource.FindClassByName(result[i]);
                        if (_class == null || _class.Visibility == Visibility.Hidden)
                            result.RemoveAt(i);
                    }
                }
                result.Sort();
                return result;
            }
            return null;
        }
    }
}
