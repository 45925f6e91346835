/*
 * Lets the user reorder the predicate weights of a value node and saves the result when the view
 * closes. OnEnterView builds the weight data set once and holds it in weightDS. The presentation
 * handler hands that same instance to the grid, the up and down buttons reorder it in place
 * through the ValueManager, and OnExitView writes it back only on a confirmed close.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class VMND_WeightsEditor : AlfaExecutable
    {
        ValueManager vm;
        /// <summary>
        /// Shared by all handlers; if OnEnterView failed it stays null, and the later handlers
        /// report the resulting exception.
        /// </summary>
        AlfaDataSet weightDS;

        public VMND_WeightsEditor()
            : base()
        {
        }

        #region Event Handlers

        /// <summary>
        /// [EditorHandler] OnEnterView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                vm = SolutionFactory.CreateValueManager(Cntx);
                weightDS = vm.CreatePredicateDataSet(aView.BaseReference);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnGetPresentationData event handler method 
        /// </summary>
        /// <param name="anObj">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObj)
        {
            try
            {
                anObj.DataSet = weightDS;
            }
            catch (Exception ex)
            {
                anObj.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// [EditorHandler] [Control] OnButtonClick event handler method 
        /// </summary>
        /// <param name="aView">Control's owner PresentationObject</param>
        /// <param name="aBtn">Inspected Control</param>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnUpButtonClick(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                IAlfaControl ctrl = aView.FindControl("dsWeights");
                if (ctrl == null)
                    return;

                // A move happens only with exactly one selected row, and not for a row whose
                // reference is empty.
                if (weightDS.SelectedIndexes.Count != 1)
                    return;
                int index = weightDS.SelectedIndexes[0];
                if (weightDS[index].Reference.IsEmpty)
                    return;
                int toIndex = 0;
                // From the first row the move wraps to the last; otherwise it targets two rows up.
                // Example: with six rows, index 0 goes to 5 and index 4 goes to 2.
                if (index == 0)
                    toIndex = weightDS.Count - 1;
                else
                    toIndex = index - 2;
                vm.SwapTails(weightDS, index, toIndex);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// [EditorHandler] [Control] OnButtonClick event handler method 
        /// </summary>
        /// <param name="aView">Control's owner PresentationObject</param>
        /// <param name="aBtn">Inspected Control</param>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnDownButtonClick(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                IAlfaControl ctrl = aView.FindControl("dsWeights");
                if (ctrl == null)
                    return;

                if (weightDS.SelectedIndexes.Count != 1)
                    return;
                int index = weightDS.SelectedIndexes[0];
                if (weightDS[index].Reference.IsEmpty)
                    return;
                int toIndex = 0;
                // Mirror of the up button: the last row wraps to the first; otherwise the target
                // is two rows down. Example: with six rows, index 5 goes to 0 and index 1 goes to
                // 3.
                if (index == weightDS.Count - 1)
                    toIndex = 0;
                else
                    toIndex = index + 2;
                vm.SwapTails(weightDS, index, toIndex);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// [EditorHandler] OnExitView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="bRes"> operation result</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // Only a confirmed close saves the new order; cancelling leaves the stored weights
                // unchanged.
                if (bRes)
                    vm.UpdateWeights(aView.BaseReference, weightDS);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion Event Handlers
    }
}
