/*
 * Edits the definition of a capture-artifact report through a property grid and saves it back into
 * the report view's root control. OnEnterView checks that the view exists and has a root control,
 * then loads the definition; OnExitView serializes it into that control's XmlDef and notifies the
 * designer. The loaded definition is the only state shared between the handlers.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ITPlanSolution;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class CaptureArtifactReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Set by OnEnterView; stays null when entry failed, which makes OnExitView skip saving.
        /// </summary>
        private CaptureArtifactReportDef reportDef;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // InitBase fills the inherited alfaReport and reportDesigner used by every handler
                // below.
                InitBase(aView);
                AlfaViewDef viewDef = alfaReport.ViewDef;
                if (viewDef == null)
                    throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
                if (CaptureArtifactReport.GetRootControlDef(viewDef) == null)
                    throw new AlfaSolutionException(SolTr.Translate("The view is incorrectly designed."));
                // A view without a stored definition starts from a new empty one.
                reportDef = CaptureArtifactReport.ReadReportDef(viewDef) ?? new CaptureArtifactReportDef();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                anObject.SelectedObject = null;

                AlfaObjDescriptor objDescriptor = new CaptureArtifactReportDescriptor(anObject, reportDef);
                anObject.SelectedObject = objDescriptor;
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled view discards the edits; each missing piece below ends the save silently
            // instead of raising an error.
            if (!bRes)
                return;

            try
            {
                if (reportDef == null)
                    return;
                AlfaViewDef viewDef = alfaReport.ViewDef;
                if (viewDef == null)
                    return;
                AlfaControlDef rootControlDef = CaptureArtifactReport.GetRootControlDef(viewDef);
                if (rootControlDef == null)
                    return;
                // The whole definition replaces the control's XML before the designer is told the
                // report changed.
                rootControlDef.XmlDef = XmlSerializableUtils.WriteXml(reportDef);
                reportDesigner.SetChanges(alfaReport);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
