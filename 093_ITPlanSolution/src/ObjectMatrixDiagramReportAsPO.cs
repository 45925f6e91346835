/*
 * Handles a matrix or diagram presentation object placed directly in a view, without building a
 * view of its own. On its first data request it parses a MatrixDiagramReportDef from the control's
 * XmlDef, and on every request it builds, lays out and renders a new report. Unlike the view
 * handler, it has no bExecute gate, and its EnableButtons does nothing. OnExecuteAction uses the
 * reportDef that OnGetData sets.
 */
using System;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using ZendeLin;
using ObdaLix;
using ITPlan.ReportHandlers.ObjectMatrix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectMatrixDiagramReportAsPO : AlfaCore.AlfaExecutable
    {
        public override void SetContext(IAlfaContext aCntx)
        {
            base.SetContext(aCntx);
        }

        /// <summary>
        /// Called only when initialized is false. It reads the definition once and adds the view
        /// menu that ExecuteViewMenuAction later serves.
        /// </summary>
        void Init(PrideRen.AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef = new MatrixDiagramReportDef(Cntx.ModelSource);
            reportDef.ReadXml(anObject.Control.XmlDef);

            ObjectMatrixDiagramViewHelper.CreateViewMenuIfNeeded(anObject, reportDef);

            initialized = true;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(PrideRen.AlfaPresentationObject anObject)
        {
            try
            {
                DiagramViewManager.CreateSaveSilverlightButton(anObject);

                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaCore.AlfaReport.BASEARTIFACTSELECTOR);

                if (!initialized)
                    Init(anObject, baseRef);

                AlfaCore.AlfaReport alfaReport = (AlfaCore.AlfaReport)((QuanoLix.AlfaPresentationDef)anObject.View.ViewDef).OwnerTag;

                // When the report applies to a class but no base artifact is selected, the method
                // returns before building anything.
                if (alfaReport != null && !string.IsNullOrEmpty(alfaReport.ApplyToClass) && baseRef.IsEmpty)
                    return;

                EnableButtons(anObject);

                // Rebuilt on every call. Rendering goes to a new diagram or to the matrix,
                // depending on the presentation's type.
                report = new MatrixDiagramReport(Cntx, reportDef);
                report.CreateReport(baseRef, anObject.ContextReference, anObject);
                report.LayoutReport();

                if (anObject is AlfaPresentationDiagram)
                {
                    AlfaDiagram diagram = ((AlfaPresentationDiagram)anObject).CreateDiagram();
                    diagram.State.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
                    diagram.State.SetInitialState();
                    diagram.State.UsePenWidthForTexts = false;
                    diagram.BaseReference = baseRef;
                    report.RenderToDiagram(diagram);
                    if (diagram != null)
                    {
                        diagram.Dirty = true;
                        diagram.SuppressRescan = true;
                        diagram.Rescan();
                    }

                    ((AlfaPresentationDiagram)anObject).Diagram = diagram;
                }
                else if (anObject is PrideRen.AlfaMatrix)
                {
                    report.RenderToMatrix((PrideRen.AlfaMatrix)anObject);
                }

                if (reportDef.ShowLegend)
                    report.CreateLegend(anObject);
                }
            catch (Exception ex)
            {
                // Errors appear on the caption bar instead of propagating.
                anObject.CaptionBarException = ex;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Saving the XML only works on a diagram presentation; any other type throws here,
                // and the error goes to ErrorState. Every action, this one included, then goes to
                // the view helper.
                if (anInfo.Name == "GenerateSLXML")
                {
                    DiagramViewManager.SaveSilverlightXML((AlfaPresentationDiagram)anObject);
                }

                ObjectMatrixDiagramViewHelper.ExecuteViewMenuAction(anObject, anInfo, reportDef);
            }

            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Empty here, so the call from OnGetData has no effect.
        /// </summary>
        private void EnableButtons(PrideRen.AlfaPresentationObject anObject)
        {
        }

        MatrixDiagramReportDef reportDef = null;
        MatrixDiagramReport report = null;
        bool initialized = false;
        AlfaReference selectedObject = AlfaReference.Empty;
        AlfaRefArray selectedObjects = new AlfaRefArray();
    }
}
