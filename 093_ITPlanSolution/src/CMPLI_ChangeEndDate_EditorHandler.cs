/*
 * This handler edits the end date of the instance referenced by BASE. On entry it stores the
 * edited object and that BASE reference in fields. It then counts the Assignment rows whose
 * BelongsTo contains the BASE reference and writes the count into AssignmentsCount. A confirmed
 * exit takes the base instance for update, moves it from the retired status to approved if needed,
 * and passes the new end date and reminder flag to the compliance manager.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class CMPLI_ChangeEndDate_EditorHandler : AlfaExecutable
  {
    private ComplianceManager cmplMan;
    /// <summary>
    /// Both references are set in OnEnterView and used again in OnExitView, so entry must run
    /// first.
    /// </summary>
    private AlfaReference tmpRef = AlfaReference.Empty;
    private AlfaReference cmplSetRef = AlfaReference.Empty;

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
      try
      {
        cmplMan = SolutionFactory.CreateComplianceManager(Cntx);
        tmpRef = aView.BaseReference;
        cmplSetRef = Cntx.GetRefValue(tmpRef, "BASE");

        AlfaSql sql = new AlfaSql("Assignment", "");
        // ToSqlString turns the reference into its SQL form so it can be spliced into the
        // condition.
        sql.Where = "BelongsTo CONTAINS " + cmplSetRef.ToSqlString();
        AlfaDataSet data = Cntx.GetDataSet(sql);

        Cntx.PutValue(tmpRef, "AssignmentsCount", data.Count);
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }

    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public virtual void OnExitView(IAlfaView aView, bool bRes)
    {
      if (! bRes) return;

      try
      {
        Cntx.GetInstanceForUpdate(cmplSetRef);
        // Only an exact match with the retired status set counts. In that case the instance is set
        // back to approved and the AmendInstance flag is recorded on the edited object.
        bool amendInstance = Cntx.GetStrValue(cmplSetRef, "Status", false) == cmplMan.CMPLIStatusDef.RetiredStatusSet;
        if (amendInstance)
        {
          Cntx.PutValue(cmplSetRef, "Status", cmplMan.CMPLIStatusDef.ApprovedStatus);
          Cntx.PutValue(tmpRef, "AmendInstance", true);
        }

        DateTime enddate = Cntx.GetDateTimeValue(tmpRef, "NewEndDate");
        bool sendReminder = Cntx.GetBoolValue(tmpRef, "SendReminder");
        // When the instance was just reopened, no reminder is sent, whatever the SendReminder
        // check box says.
        sendReminder = sendReminder && !amendInstance;

        cmplMan.ChangeCSInstanceEndDate(cmplSetRef, enddate, sendReminder);

      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }
  }
	
	
}
