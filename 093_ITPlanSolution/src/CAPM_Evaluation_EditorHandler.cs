/*
 * Edits indicator values for one object through a CapabilityEvaluationManager bound to a
 * capability map, Evaluator1 and an optional aspect. OnEnterView reads these plus Evaluator2 from
 * the view globals and builds the manager. OnGetEvaluationData asks the manager for the editable
 * grid and passes Evaluator2 along. OnExitView saves the grid held by the EvaluationTable control
 * through the same manager, under a transaction and a lock on the object.
 */
using System;
using System.Net;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class CAPM_Evaluation_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Stays null if OnEnterView failed; the later handlers then record the resulting exception
        /// in their error state.
        /// </summary>
        private CapabilityEvaluationManager evMngr;

        AlfaReference mapRef = AlfaReference.Empty;
        AlfaReference aspectRef = AlfaReference.Empty;
        AlfaReference evaluatorRef1 = AlfaReference.Empty;
        AlfaReference evaluatorRef2 = AlfaReference.Empty;

        public CAPM_Evaluation_EditorHandler()
        {
        }

        private CapabilityEvaluationManager CreateEvaluationManager()
        {
            CapabilityEvaluationManager evMngr = new CapabilityEvaluationManager(Cntx, mapRef);
            evMngr.Aspect = aspectRef;
            evMngr.Evaluator = evaluatorRef1;
            return evMngr;
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                mapRef = (AlfaReference)aView.Globals["CapabilityMap"];
                if (mapRef == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("CapabilityMap is not in the global variables."));
                }
                // Both evaluators are required; a null value for either one aborts entry.
                evaluatorRef1 = (AlfaReference)aView.Globals["Evaluator1"];
                if (evaluatorRef1 == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Evaluator1 is not in the global variables."));
                }
                evaluatorRef2 = (AlfaReference)aView.Globals["Evaluator2"];
                if (evaluatorRef2 == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Evaluator2 is not in the global variables."));
                }
                // Aspect is optional: null becomes Empty, which drops the Aspect line from the
                // header and gives the manager an Empty aspect.
                aspectRef = (AlfaReference)aView.Globals["Aspect"];
                if (aspectRef == null)
                {
                    aspectRef = AlfaReference.Empty;
                }
                aView.Caption = SolTr.Translate("Business Capability Evaluation");
                aView.CheckUniqueKey = false;
                evMngr = CreateEvaluationManager();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Header lists the object and, when present, the aspect and Evaluator1 names,
        /// HTML-encoded; on error it returns "None".
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public string OnGetHeader(IAlfaView aView)
        {
            try
            {
                string classStr = Cntx.GetClassName(aView.BaseReference.ClassId);
                string nameStr = Cntx.GetStrValue(aView.BaseReference, "Name");
                nameStr = string.Format(SolTr.Translate("Evaluation for {0}: {1}"), classStr, nameStr);
                string aspectStr = "";
                if (!aspectRef.IsEmpty)
                {
                    string aspNameStr = Cntx.GetStrValue(aspectRef, "Name");
                    aspectStr = string.Format(SolTr.Translate("Aspect: {0}"), aspNameStr);
                }
                string evalStr = Cntx.GetStrValue(evaluatorRef1, "Name");
                if (evalStr != "")
                {
                    evalStr = string.Format(SolTr.Translate("Evaluator: {0}"), evalStr);
                }
                TextAttributes attributes = new TextAttributes(Cntx.ModelSource.GuiScheme.AppFont);
                attributes.Color = Cntx.ModelSource.GuiScheme.ViewSubcaptionFontColor;
                string headerHtml = "<html>";
                headerHtml += "<body>\r\n";
                headerHtml += "<p style=\"" + attributes.ToHtmlStyleString() +
                    "\">";
                headerHtml += WebUtility.HtmlEncode(nameStr) + "\r\n";
                if (aspectStr != "")
                {
                    headerHtml += "<br/>" + WebUtility.HtmlEncode(aspectStr) + "\r\n";
                }
                if (evalStr != "")
                {
                    headerHtml += "<br/>" + WebUtility.HtmlEncode(evalStr) + "\r\n";
                }
                headerHtml += "</p>\r\n";
                headerHtml += "</body></html>";
                return headerHtml;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
                return "None";
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetEvaluationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so a null result or an exception leaves no stale grid shown.
                anObject.DataSet = null;
                AlfaDataSet dsRes = evMngr.GetDataSetForEdit(anObject.BaseReference, evaluatorRef2);
                if (dsRes == null)
                {
                    return;
                }
                anObject.DataSet = dsRes;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Only OK saves. bRes is reset so the transaction ends with false unless
            // SaveEvaluationDataSet returns normally, which includes the cases where the control
            // is missing or its grid is empty.
            if (!bRes)
            {
                return;
            }
            Cntx.StartTransaction();
            bRes = false;
            try
            {
                AlfaDataSet pDataSet = null;
                AlfaControl ctrl = (AlfaControl)aView.FindControl("EvaluationTable");
                if (ctrl == null)
                {
                    return;
                }
                // The grid is taken from the control's presentation object, which holds the rows
                // as the user edited them.
                pDataSet = ((PageableDataSetBasedPO)ctrl.PresentationObject).DataSet;
                if (pDataSet == null || pDataSet.Count == 0)
                {
                    return;
                }
                // A transaction lock keyed by the object's reference is taken before saving; a
                // concurrent save of the same object raises AlfaLockException, which is reported
                // below as a retry message.
                Cntx.SetTrLock(EvaluationManager.LockString + ' ' + aView.BaseReference);
                evMngr.SaveEvaluationDataSet(aView.BaseReference, pDataSet);
                bRes = true;
            }
            catch (AlfaLockException)
            {
                Exception e = new AlfaSolutionException(SolTr.Translate("Another user is currently changing the same data. Try to save again later, or close the dialog box by clicking the Cancel button."));
                aView.ErrorState.Set(e, AppError.Error);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
            finally
            {
                Cntx.EndTransaction(bRes);
            }
        }
    }
}
