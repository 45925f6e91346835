/*
 * Editor handler for an aspect indicators report. On entering the view it builds the report
 * definition from XML in the view's "ReportDef" global and sets a caption. On each
 * presentation-data request it builds the report and keeps it in a field. When the view is
 * confirmed, OnExitView passes the table's edited rows back to that stored report, so presentation
 * data must be requested before exit for anything to be saved.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class AspectIndicatorsReport_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Stays null when no definition XML was supplied. OnGetEvaluationData then returns an
        /// empty presentation.
        /// </summary>
        AspectIndicatorsReportDef reportDef;
        /// <summary>
        /// Set by OnGetEvaluationData and used by OnExitView to write evaluations back.
        /// </summary>
        AspectIndicatorsReport report;

        #region OnEnterView
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                string strReportDef = ((aView.Globals["ReportDef"]) as string);
                if (!string.IsNullOrEmpty(strReportDef))
                {
                    reportDef = new AspectIndicatorsReportDef();
                    reportDef.ReadXml(strReportDef);
                    //Force report parameters to be suitable for standard reports (not assistant!)
                    reportDef.SingleObject = true;
                    // These fixed values override whatever the XML held, so an assistant-style
                    // layout stored in the definition is ignored here.
                    reportDef.ReportLayout = AspectIndicatorsReportDef.ReportLayoutType.Compact;
                    reportDef.CommentVisible = true;
                    reportDef.LastUpdateVisible = true;
                    reportDef.ShowAsIcon = false;
                }

                string name = "";
                string captionFormat = "";
                // The caption branch is chosen in order. Object-leading reports name the base
                // object. Reports grouped by indicator type name the base reference as an aspect.
                // Reports grouped by aspect look up the indicator type, and a failed lookup leaves
                // the name empty.
                if (reportDef.ObjectLeading)
                {
                    name = Cntx.GetInstanceImage(aView.BaseReference);
                    captionFormat = SolTr.Translate("Aspect Indicators for Object '{0}'");
                }
                else if (reportDef.IndicatorGrouping == AspectIndicatorsReportDef.IndicatorGroupingType.ByIndicatorType)
                {
                    name = Cntx.GetInstanceImage(aView.BaseReference);
                    captionFormat = SolTr.Translate("Aspect Indicators for Aspect '{0}'");
                }
                else if (reportDef.IndicatorGrouping == AspectIndicatorsReportDef.IndicatorGroupingType.ByAspect)
                {
                    IndicatorType indType = new EvaluationManager(Cntx).GetIndicatorType(aView.BaseReference);
                    if (indType != null)
                    {
                        name = indType.Name;
                        captionFormat = SolTr.Translate("Aspect Indicators for Indicator Type '{0}'");
                    }
                }
                // With an empty name the view keeps its default caption, rather than showing a
                // format string with an empty placeholder.
                if (!string.IsNullOrEmpty(name))
                {
                    aView.Caption = string.Format(captionFormat, name);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region OnGetPresentationData
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetEvaluationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The dataset is cleared first, so a missing definition or a thrown exception
                // leaves no stale data from an earlier call.
                anObject.DataSet = null;
                if (reportDef == null)
                    return;
                // A new report is created on every request and replaces the stored one, so
                // OnExitView always updates the most recently displayed report.
                report = new AspectIndicatorsReport(Cntx, reportDef);
                anObject.DataSet = report.CreateReport(anObject.BaseReference, anObject.ContextReference, anObject, false);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region OnExitView
        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled view writes nothing back.
            if (!bRes)
                return;
            try
            {
                if (report == null)
                    return;
                AlfaDataSet ds = null;
                AlfaControl ctrl = (AlfaControl)aView.FindControl("EvaluationTable");
                if (ctrl == null)
                    return;
                // Only a control of type "Presentation" carries a presentation dataset. For any
                // other control type ds stays null and the method returns.
                if (ctrl.ControlDef.Type == "Presentation")
                    ds = ((AlfaPresentationDataSet)ctrl.PresentationObject).DataSet;
                if (ds == null || ds.Count == 0)
                    return;
                report.UpdateEvaluation(ds);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
    }
}
