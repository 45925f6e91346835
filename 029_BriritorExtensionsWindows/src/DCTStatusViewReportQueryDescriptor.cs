/*
 * Feeds a DCT status view report's query through a property grid and writes edits back to the
 * report definition. ChangeMember lets the base apply a change first, then copies a changed editor
 * text into the definition. GetObjectsForSelector builds the class list for the AQL editor.
 */
using System;
using System.Collections.Generic;
using ITPlanSolution;
using PrideRen;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Core.DCT;

namespace Briritor.Extensions.Windows
{
    public class DCTStatusViewReportQueryDescriptor : ReportQueryBaseDescriptor
    {
        private readonly DCTStatusViewReportDef _reportDef;

        /// <summary>
        /// The grid edits a query object holding the definition's query; a changed query is written
        /// back to the definition (ChangeMember).
        /// </summary>
        public DCTStatusViewReportQueryDescriptor(DCTStatusViewReportDef reportDef, IAlfaPropertyGrid aGrid)
            : base(aGrid, new ReportQueryDef { Query = reportDef.Query })
        {
            _reportDef = reportDef;
        }
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // The base result is returned unchanged whatever the write-back does.
            bool b = base.ChangeMember(md, aVal);
            if (md.Name == "NativeSqlEditor" || md.Name == "AQLEditor")
            {
                String strAql = (String)aVal;

                // Only differing text sets IsQueryChangedDesignTime, so re-entering the same query
                // leaves the flag alone.
                if (strAql != _reportDef.Query)
                {
                    _reportDef.IsQueryChangedDesignTime = true;
                    _reportDef.Query = strAql;
                }
            }
            return b;
        }

        public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
        {
            if (pd.Name == "AQLEditor")
            {
                AlfaStrArray arrClasses = AlfaRunTimeEnv.ModelSource.GetAllClassNames();
                arrClasses.Remove("ArtifactAuthorized");
                if (ms.ExpandManager.IsExpand)
                {
                    // Walking backwards keeps RemoveAt from shifting unvisited entries; with three
                    // names, removing index 2 leaves indices 0 and 1 in place.
                    for (Int32 i = arrClasses.Count - 1; i >= 0; i--)
                    {
                        AlfaClass ac = AlfaRunTimeEnv.ModelSource.FindClassByName(arrClasses[i]);
                        // Names with no class or a non-Visible class are dropped.
                        if (ac == null || ac.Visibility != Visibility.Visible)
                        {
                            arrClasses.RemoveAt(i);
                        }
                    }
                }
                arrClasses.Sort();
                return arrClasses;
            }
            // Selectors other than AQLEditor get null, not an empty list.
            return null;
        }
    }
}
