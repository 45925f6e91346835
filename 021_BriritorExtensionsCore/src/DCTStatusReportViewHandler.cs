/*
 * Creates a DCT status report's view from the "DCTStatusReportViewTemplate" graphic view, and
 * collects a report definition's translatable text. CreateView copies the template into a new view
 * definition named "DCTStatusReportView" and stores it on the report both as an object and as XML.
 * GetTranslatableStrings adds each non-empty caption and description, then scans the trimmed query
 * text. Any exception is logged at debug level, and whatever strings were gathered up to that
 * point are returned.
 */
using System;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using ITPlanSolution;
using Briritor.Extensions.Core.DCT;

namespace Briritor.Extensions.Core
{
    [AlfaClass("ViewHandler")]
    public class DCTStatusReportViewHandler : CustomReport_ViewHandler, ITranslatableReportTemplate
    {
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            var aGraphicViewDef = ms.ViewManager.GetGraphicViewDef("DCTStatusReportViewTemplate");
            var newReportDef = new AlfaViewDef();
            newReportDef.Set(aGraphicViewDef);
            newReportDef.Name = "DCTStatusReportView";
            // Both the view definition object and its XML form are set, so the report carries the
            // view in both representations.
            aReport.ViewDef = newReportDef;
            aReport.View = newReportDef.WriteXml();
        }

        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            var strings = new AlfaStrArray();
            DCTStatusViewReportXMLDef rdCtrlDef = new DCTStatusViewReportXMLDef();
            try
            {

                if (!string.IsNullOrEmpty(rdCtrlDef.DetailViewCaption))
                {
                    strings.Add(rdCtrlDef.DetailViewCaption);
                }

                if (!string.IsNullOrEmpty(rdCtrlDef.DetailViewDesc))
                {
                    strings.Add(rdCtrlDef.DetailViewDesc);
                }

                if (!string.IsNullOrEmpty(rdCtrlDef.ObjectViewCaption))
                {
                    strings.Add(rdCtrlDef.ObjectViewCaption);
                }

                if (!string.IsNullOrEmpty(rdCtrlDef.ObjectViewDesc))
                {
                    strings.Add(rdCtrlDef.ObjectViewDesc);
                }

                // Trim throws if Query is null; the catch below then logs it and the caption and
                // description strings already added are still returned.
                string queryText = rdCtrlDef.Query.Trim();
                if (!string.IsNullOrEmpty(queryText))
                {
                    AlfaTranslationScanner.ScanReportQuery(queryText, strings, Cntx.ModelSource);
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Report, ex.Message, ex);
            }
            return strings;
        }
    }
}
