/*
 * Configures the object evaluation editor for service levels. Entry stores the Model reference,
 * clears the aspect, builds the caption from the translated class caption and turns off the unique
 * key check. CreateEvaluationManager later passes modelRef and aspectRef to a
 * ServiceLevelEvaluationManager, so entry must come first. OnGetHeader builds an HTML header from
 * the class caption, Function.Name, an optional aspect name and the trimmed description.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BMSVC_ServiceLevesEditorHandler: ObjectEvaluationEditorHandler
    {
        /// <summary>
        /// Captured at entry and read only when the evaluation manager is created.
        /// </summary>
        private AlfaReference modelRef = AlfaReference.Empty;

        public BMSVC_ServiceLevesEditorHandler()
        {
        }

        #region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                modelRef = Cntx.GetRefValue(aView.BaseReference, "Model");
                // The inherited aspect is reset, so each entry starts with no aspect in both the
                // header and the manager.
                aspectRef = AlfaReference.Empty;
                string className = Cntx.ModelSource.GetClassAndStereotypeName(aView.BaseReference);
                aView.Caption = String.Format(SolTr.Translate("Service Levels for {0}"), CommonUtil.GetClassTrCaption(Cntx, className));
                aView.CheckUniqueKey = false;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public override string OnGetHeader(IAlfaView aView)
        {
            try
            {
                string className = Cntx.ModelSource.GetClassAndStereotypeName(aView.BaseReference);
                // The dotted path reads the Name of the instance that the Function reference
                // points to.
                string offeringName = Cntx.GetStrValue(aView.BaseReference, "Function.Name");

                string header = String.Format(SolTr.Translate("Service Levels for {0}: {1}"),
                    CommonUtil.GetClassTrCaption(Cntx, className), offeringName);
                //We want to display the aspect name in addition to the service/task  name and description.        
                string aspectStr = "";
                // Without an aspect the aspect text stays empty, and GetHeaderHtml receives "".
                if (!aspectRef.IsEmpty)
                {
                    //we are only interested in the name of the aspects that are in the variants.
                    string aspectName = Cntx.GetStrValue(aspectRef, "Name");
                    aspectStr = String.Format(SolTr.Translate("Aspect: {0}"), aspectName);
                }

                string description = Cntx.GetStrValue(aView.BaseReference, "Description").Trim();
                return GetHeaderHtml(header, description, aspectStr);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
                // On failure the text "None" is returned as the header after the error is
                // recorded.
                return "None";
            }
        }

        #endregion

        protected override EvaluationManager CreateEvaluationManager()
        {
            // The aspect is taken at creation time, so the manager gets the aspectRef value
            // current at that moment.
            return new ServiceLevelEvaluationManager(Cntx, modelRef) { Aspect = aspectRef };
        }
    }
}
