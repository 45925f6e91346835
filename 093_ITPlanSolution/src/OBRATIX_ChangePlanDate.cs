/*
 * Edits a milestone's plan date on top of OBRATIX_Editor. It remembers PlanDate at entry. On a
 * confirmed close it records a MilestoneHistory entry with the old and new dates, the comment, the
 * milestone and, when known, the current person. For an ad hoc milestone that is not yet
 * committed, close instead copies the new PlanDate into OriginalPlanDate and writes no history.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class OBRATIX_ChangePlanDate : OBRATIX_Editor
    {
        /// <summary>
        /// Stays MinValue if entry failed, so any set PlanDate then counts as a change.
        /// </summary>
        private DateTime oldPlanDate = DateTime.MinValue;

        public OBRATIX_ChangePlanDate()
            : base()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            try
            {
                oldPlanDate = Cntx.GetDateTimeValue(aView.BaseReference, "PlanDate");

                // The PlanDate control is enabled whenever the view has one.
                IAlfaControl ctrl = aView.FindControlByProperty("PlanDate");
                if (ctrl != null)
                {
                    ctrl.Enabled = true;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        protected void OnGetCaption(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Ad hoc milestones show the caption as stored; others show it through
                // Tr.TranslateMM. An empty caption leaves the control data unset.
                string caption = Cntx.GetStrValue(aView.BaseReference, "Caption");
                if (!string.IsNullOrEmpty(caption))
                {
                    if (bAdHocMilestoneClass)
                    {
                        aCtrl.Data = caption;
                    }
                    else
                    {
                        aCtrl.Data = Tr.TranslateMM(caption);
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (!bRes)
                {
                    return;
                }

                if (!bCommited && bAdHocMilestoneClass)
                {
                    DateTime newPlanDate = Cntx.GetDateTimeValue(aView.BaseReference, "PlanDate");
                    Cntx.PutValue(aView.BaseReference, "OriginalPlanDate", newPlanDate);
                    return;
                }

                string comment = "";
                IAlfaControl ctrl = aView.FindControl("txtComment");
                if (ctrl != null)
                {
                    comment = ctrl.Data;
                }
                DateTime pd = Cntx.GetDateTimeValue(aView.BaseReference, "PlanDate");
                // History is written only when the date differs from the one read at entry. Saving
                // with the date unchanged adds no record.
                if (pd != oldPlanDate)
                {
                    AlfaInstance mh = Cntx.CreateInstance("MilestoneHistory");
                    if (mh == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The milestone history cannot be created."));
                    }

                    // Timestamp keeps the full moment of the change, while ChangeDate keeps only
                    // the day.
                    mh.PutValue("Timestamp", DateTime.Now);
                    mh.PutValue("ChangeDate", DateTime.Today);
                    mh.PutValue("OldDate", oldPlanDate);
                    mh.PutValue("NewDate", pd);
                    mh.PutValue("Comment", comment);
                    Cntx.AddRelation(mh.Reference, "Milestone", aView.BaseReference);

                    // The person link is optional. With no current person, ChangeUser stays unset.
                    AlfaReference person = PersonManager.GetCurrentPerson(Cntx);
                    if (!person.IsEmpty)
                    {
                        Cntx.AddRelation(mh.Reference, "ChangeUser", person);
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
