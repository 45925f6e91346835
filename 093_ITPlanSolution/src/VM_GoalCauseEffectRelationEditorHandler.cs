/*
 * Supports the editor of a cause-effect relation between two goals: it shows both goals as text
 * and fills the Type and Strength pick lists. Each list is a fixed set of codes, and the record's
 * current value is selected by its position in that set.
 */
using System;

using AlfaCore;
using QuanoLix;

using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// EditorHandler class VM_GoalCauseEffectRelationEditorHandler 
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class VM_GoalCauseEffectRelationEditorHandler : AlfaExecutable
    {
        public VM_GoalCauseEffectRelationEditorHandler()
            : base()
        {
        }
        #region Event Handlers

        /// <summary>
        /// [EditorHandler] OnEnterView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference refXGoal = Cntx.GetRefValue(aView.BaseReference, "XGoal");
                // Each goal is shown as its ID and Name joined by a space; a form that lacks the
                // XGoal or YGoal control throws, and the catch reports that on the view.
                aView.FindControl("XGoal").Data = Cntx.GetInstanceImage(refXGoal, "ID,Name", " ");
                AlfaReference refYGoal = Cntx.GetRefValue(aView.BaseReference, "YGoal");
                aView.FindControl("YGoal").Data = Cntx.GetInstanceImage(refYGoal, "ID,Name", " ");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnGetControlData event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="aCtrl"> - control property is being inspected</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetGoalCauseEffectRelationType(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Fixed codes; the value stored in Type must match one of them exactly to be
                // selected.
                AlfaStrArray allValues = new AlfaStrArray("Inhibit,Support", ',');
                AlfaDataSet ds = Cntx.CreateStringDataSet(allValues, false, false, false);
                string curValue = Cntx.GetStrValue(aView.BaseReference, "Type");
                // Selection is by index because the data set rows follow the array order; a stored
                // value outside the list leaves nothing selected. Example: Support is at index 1,
                // so row 1 is selected.
                int index = allValues.IndexOf(curValue);
                if (index >= 0)
                    ds.Select(index, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }


        /// <summary>
        /// [EditorHandler] OnGetControlData event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="aCtrl"> - control property is being inspected</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetGoalCauseEffectRelationStrength(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Same pattern for Strength: Strong, Medium and Weak map to rows 0, 1 and 2.
                AlfaStrArray allValues = new AlfaStrArray("Strong,Medium,Weak", ',');
                AlfaDataSet ds = Cntx.CreateStringDataSet(allValues, false, false, false);
                string curValue = Cntx.GetStrValue(aView.BaseReference, "Strength");
                int index = allValues.IndexOf(curValue);
                if (index >= 0)
                    ds.Select(index, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion Event Handlers
    }
}
