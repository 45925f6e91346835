/*
 * Shows a weights report and recomputes weights on request. OnGetData reads the Stereotype of the
 * context object and stores the report data set built for it. The RecomputeNodeWeights action runs
 * ComputeWeights and reports the outcome through anInfo.Message.
 */
using System;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;
using ZendeLin;
using ITPlanSolution;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class VMND_WeightsReport : AlfaSolutionPresentationObject
    {
        /// <summary>
        /// Created lazily in OnGetData and reused by OnExecuteAction, which does not create it, so
        /// the report must be loaded before the recompute action runs.
        /// </summary>
        private ValueManager vm = null;

        public VMND_WeightsReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (vm == null)
                    vm = SolutionFactory.CreateValueManager(Cntx);

                // 20.9.2012;26906
                string stereotype = Cntx.GetStrValue(anObject.ContextReference, "Stereotype");
                ((PageableDataSetBasedPO)anObject).DataSet = vm.CreateWeightsReportDataSet(stereotype);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // 26091
                if (anInfo.Name == "RecomputeNodeWeights")
                {
                    AlfaRefArray incompleteReferences = vm.ComputeWeights();

                    // ComputeWeights returns the references it could not complete. An empty array
                    // gives the success message and any entry gives the incomplete-trees message;
                    // either way the page is refreshed.
                    if (incompleteReferences.Count == 0)
                        anInfo.Message = SolTr.Translate("The calculation was successful.");
                    else
                        anInfo.Message = SolTr.Translate("Incomplete subordinate trees have been identified.");

                    // 26442 Hack: Refresh the whole page to see results ... For some unknown reason ButtonOperation.None is not accepted even though ...
                    anInfo.NextOperation = ButtonOperation.Refresh;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
