/*
 * Loads the policy rows through the base class, then hides the New and Delete buttons when the
 * base object's Status is not empty and not listed in the editable statuses defined for
 * ComplianceControlSet.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class CMPL_PoliciesDataSet : ObjectRelationDataSet
    {
        public CMPL_PoliciesDataSet() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                base.OnGetData(anObject);
                AlfaReleaseStatusDef def = Cntx.ReleaseStatusManager.GetReleaseStatusDef("ComplianceControlSet");
                string status = Cntx.GetStrValue(anObject.BaseReference, "Status", false);
                AlfaStrArray editableStatus = new AlfaStrArray(def.EditableStatusSet, ',');
                // An empty status counts as editable; for example, with editable set "Draft,Open",
                // the status "Closed" hides both buttons and "Open" leaves them shown.
                if (status != "" && !editableStatus.Contains(status))
                {
                    // Buttons are looked up by their caption, including the "&" accelerator
                    // marker; a button that isn't found is skipped.
                    AlfaButton button = anObject.FindButtonByName("&New");
                    if (button != null)
                        button.Visible = false;

                    button = anObject.FindButtonByName("Delete");
                    if (button != null)
                        button.Visible = false;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
