/*
 * Backs the dialog that shifts the dates of the objects listed in the view's Objects reference
 * array. On entering, it enables the architecture and milestone check boxes or hides them,
 * depending on whether the first object is of class Project. It also caches that object's name and
 * dates as display strings, which OnGetObjectProperty hands to the matching controls. On a
 * confirmed exit it validates the chosen method and its values, then shifts each editable object
 * with a ProjectManager. The shift is either a fixed years/months/days amount or the gap between
 * the new start date and the object's own start. Every handler reports exceptions through the
 * view's ErrorState rather than letting them escape.
 */
using System;
using System.Text;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class PRJ_Shift_EditorHandler : ShiftTime_EditorHandler
    {
        /// <summary>
        /// Display name of the first object. It stays empty when the Objects array or its dataset
        /// has no rows.
        /// </summary>
        private string objName = "";
        /// <summary>
        /// Short-date strings of the first object's start and end; each stays empty when that date
        /// is unset (DateTime.MinValue). OnExitView declares DateTime locals with the same names,
        /// which hide these fields there.
        /// </summary>
        private string objStart = "";
        private string objEnd = "";

        public PRJ_Shift_EditorHandler()
        { }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            try
            {
                // Only the first referenced object decides the control layout and the displayed
                // values; an empty array leaves the controls untouched and the fields empty.
                AlfaRefArray objArray = Cntx.GetRefArrayValue(aView.BaseReference, "Objects");
                if (objArray.Count == 0)
                    return;

                string classname = Cntx.GetClassName(objArray[0]);

                IAlfaControl ctrl = aView.FindControl("cbxArchitecture");
                // For Project objects the check box is enabled; for any other class it is hidden,
                // not merely disabled, and EnableControls never restores visibility.
                if (classname == "Project")
                {
                    if (ctrl != null)
                        ctrl.Enabled = true;
                }
                else
                {
                    if (ctrl != null)
                        ctrl.Visible = false;
                }
                ctrl = aView.FindControl("cbxMilestones");
                if (classname == "Project")
                {
                    if (ctrl != null)
                        ctrl.Enabled = true;
                }
                else
                {
                    if (ctrl != null)
                        ctrl.Visible = false;
                }

                AlfaDataSet aDS = Cntx.GetDataSet(objArray, "Name,StartDate,EndDate", "");
                if (aDS.Count == 0)
                    return;

                // Row 0 alone supplies the displayed values, even when several objects are being
                // shifted.
                objName = aDS.GetString(0, "Name");

                DateTime aDate = aDS.GetDate(0, "StartDate");
                // DateTime.MinValue marks an unset date, in which case the field keeps its empty
                // string.
                if (aDate != DateTime.MinValue)
                    objStart = aDate.ToShortDateString();
                
                aDate = aDS.GetDate(0, "EndDate");
                if (aDate != DateTime.MinValue)
                    objEnd = aDate.ToShortDateString();

                // Pre-fills the view's StartDate with the first object's start as a short-date
                // string, or with an empty string when it has none.
                Cntx.PutValue(aView.BaseReference, "StartDate", objStart);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjectProperty(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Matches on control name; any other control gets no data from this handler.
                switch (aCtrl.Name)
                {
                    case "objName":
                        aCtrl.Data = objName;
                        break;
                    case "objStart":
                        aCtrl.Data = objStart;
                        break;
                    case "objEnd":
                        aCtrl.Data = objEnd;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // bRes false means the dialog was left without confirming, so nothing is validated
                // or shifted.
                if (!bRes)
                    return;

                AlfaRefArray objArray = Cntx.GetRefArrayValue(aView.BaseReference, "Objects");
                AlfaDataSet aDS = Cntx.GetDataSet(objArray, "StartDate,EndDate", "");
                string method = Cntx.GetStrValue(aView.BaseReference, "Type");
                // All validation runs before the loop, so invalid input raises an exception and no
                // object is shifted at all.
                if (method == "")
                    throw new AlfaSolutionException(SolTr.Translate("You must select a method to shift the dates."));
                int yrs = Cntx.GetIntValue(aView.BaseReference, "Years");
                int mth = Cntx.GetIntValue(aView.BaseReference, "Months");
                int day = Cntx.GetIntValue(aView.BaseReference, "Days");
                DateTime startDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");

                // SHIFTAMOUNT needs at least one amount field, while every other method needs a
                // target start date instead.
                if (method == ObjectLifeCycleManager.SHIFTAMOUNT)
                {
                    // int.MinValue is treated as an empty field. Each filled field is capped by
                    // absolute value, so negative shifts pass: -25 years is accepted, 26 is
                    // rejected.
                    if (yrs == int.MinValue && mth == int.MinValue && day == int.MinValue)
                        throw new AlfaSolutionException(SolTr.Translate("You must enter a value in the Years, Months, or Days fields."));
                    if (yrs != int.MinValue && Math.Abs(yrs) > 25)
                        throw new AlfaSolutionException(SolTr.Translate("The maximum number allowed in the Years field is 25."));
                    if (mth != int.MinValue && Math.Abs(mth) > 100)
                        throw new AlfaSolutionException(SolTr.Translate("The maximum number allowed in the Months field is 100."));
                    if (day != int.MinValue && Math.Abs(day) > 1000)
                        throw new AlfaSolutionException(SolTr.Translate("The maximum number allowed in the Days field is 1000."));
                }
                else if (startDate == DateTime.MinValue)
                    throw new AlfaSolutionException(SolTr.Translate("You must define a new start date."));

                for (int i = 0; i < aDS.Count; i++)
                {
                    // Objects the user may not edit, and objects missing a start or end date, are
                    // skipped without failing the whole run.
                    if (!Cntx.RightsManager.HasEditRights(aDS[i].Reference))
                        continue;

                    DateTime objStart = aDS.GetDate(i, "StartDate");
                    DateTime objEnd = aDS.GetDate(i, "EndDate");

                    if (objStart == DateTime.MinValue || objEnd == DateTime.MinValue)
                        continue;

                    // A new ProjectManager is built and initialised for every object that gets
                    // shifted.
                    ProjectManager manager = new ProjectManager(Cntx);
                    manager.Init();
                    
                    // Both flags are read from the view on each iteration and applied alike to
                    // every object.
                    bool bArchitecture = Cntx.GetBoolValue(aView.BaseReference, "SchiftToBeArchitecture");
                    bool bMilestones = Cntx.GetBoolValue(aView.BaseReference, "ShiftMilestoneDates");
                    if (method == ObjectLifeCycleManager.SHIFTAMOUNT)
                        manager.ShiftItem(aDS[i].Reference, yrs, mth, day, bArchitecture, bMilestones);
                    else
                    {
                        // The shift is the day count from the object's current start to the new
                        // start, truncated toward zero by the int cast. For example, start 1 March
                        // with new start 11 March gives 10, and a new start of 21 February gives
                        // -8. Years and months are passed as 0.
                        TimeSpan anInterval = startDate.Subtract(objStart);
                        manager.ShiftItem(aDS[i].Reference, 0, 0, (int)anInterval.TotalDays, bArchitecture, bMilestones);
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Re-enables both check boxes after the base logic; only Enabled changes, so a box hidden
        /// in OnEnterView stays hidden.
        /// </summary>
        protected override void EnableControls(IAlfaView aView)
        {
            base.EnableControls(aView);

            IAlfaControl ctrl = aView.FindControl("cbxArchitecture");
            if (ctrl != null)
                ctrl.Enabled = true;
            ctrl = aView.FindControl("cbxMilestones");
            if (ctrl != null)
                ctrl.Enabled = true;
        }
    }
}
