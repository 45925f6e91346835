/*
 * Extends the artifact handler for assignments. On entry it snapshots the audited properties,
 * records the starting status, assignee and owning artifact, and makes the current person the
 * Creator of a new assignment. Creators also get the closed status offered. On a confirmed exit it
 * checks sub-assignment rights and dates, sends creation, reassignment or status-change mail, sets
 * the re-assigned status and change date, and saves an audit trail when audited values changed.
 * Each override calls the base method first and stops if that recorded an error.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass ("EditorHandler")]
  public class AssignmentEditorHandler: ArtifactEditorHandler
  {
    /// <summary>
    /// True when the current person is the assignment's Creator; it unlocks the closed status and
    /// suppresses status-change mail.
    /// </summary>
    private bool bIsCreator = false;

    private AlfaReference oldResp = AlfaReference.Empty;
    private AlfaReference artifactRef = AlfaReference.Empty;
    /// <summary>
    /// One-row snapshot of AssignmentManager.AuditProperties taken at entry; null when the instance
    /// could not be loaded.
    /// </summary>
    private AlfaDataSet dsCopy;

    public AssignmentEditorHandler ()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public override void OnEnterView (IAlfaView aView)
    {
      base.OnEnterView (aView);
      if (aView.ErrorState.IsError)
        return;

      try
      {
        CreateAuditCopy (aView.BaseReference);

        // Replaces the value PrepareStatusInfo left, so for a new instance oldStatus is the stored
        // status, not the definition's default.
        oldStatus = Cntx.GetStrValue (aView.BaseReference, "Status");
        oldResp = Cntx.GetRefValue (aView.BaseReference, "AssignedTo");
        artifactRef = Cntx.GetRefValue (aView.BaseReference, "BelongsTo");

        AlfaReference assignee = PersonManager.GetCurrentPerson(Cntx);
        // The relation is added before Creator is read back, so for a new assignment the current
        // person always counts as creator.
        if (Cntx.IsInstanceNew (aView.BaseReference) && !assignee.IsEmpty)
          Cntx.AddRelation (aView.BaseReference, "Creator", assignee);

        AlfaReference creator = Cntx.GetRefValue (aView.BaseReference, "Creator");
        if (assignee.Equals (creator))
          bIsCreator = true;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public override void OnGetStatusSet (IAlfaView aView, IAlfaControl aCtrl)
    {
      base.OnGetStatusSet (aView, aCtrl);
      if (aView.ErrorState.IsError)
        return;

      try
      {
        if (aCtrl.DataSet == null || aCtrl.DataSet.Count == 0)
          return;

        // Falls back to the literal "Closed" when there is no status definition; the row is added
        // only if it is missing, and the list is then re-sorted.
        string closed = "Closed";
        if (statusDef != null)
          closed = statusDef.ClosedStatus;

        if (bIsCreator && 
            aCtrl.DataSet.FindRowByValue (0, new AlfaStrValue (closed)) == null)
        {
          AlfaDataSetRow row = aCtrl.DataSet.AddEmptyRow ();
          row[0].Set (closed);
          row[0].TranslatedDatum = closed.TranslateMM ();
          aCtrl.DataSet.Sort ();
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView (IAlfaView aView, bool bRes)
    {
      base.OnExitView (aView, bRes);
      if (aView.ErrorState.IsError)
        return;

      if (bRes)
      {
        try
        {
          bool bNotifyDeputies = false;
          IAlfaControl ctrl = aView.FindControl ("NotifyDeputies");
          if (ctrl != null)
            bNotifyDeputies = (ctrl.Data == (new AlfaBoolValue (true)).ToString ());

          AlfaReference parent = Cntx.GetRefValue (aView.BaseReference, "Parent");
          // Sub-assignment checks: the user needs edit rights on the owning object, and the target
          // date may not be after the parent's. Example: parent due on the 10th and child on the
          // 12th fails and shows the parent's date.
          if (!parent.IsEmpty)
          {
            AlfaReference aRef = Cntx.GetRefValue (aView.BaseReference, "BelongsTo");
            if (!Cntx.RightsManager.HasEditRights (aRef))
              throw new AlfaSolutionException (SolTr.Translate ("You do not have the access permissions required to create an assignment for the selected object."));

            DateTime parDate = Cntx.GetDateTimeValue (parent, "TargetDate");
            DateTime par2Date = Cntx.GetDateTimeValue (aView.BaseReference, "TargetDate");
            if (parDate < par2Date)
              throw new AlfaSolutionException (SolTr.Translate ("The target date of the sub-assignment should not be later than the target date of the parent assignment.") + " " + parDate.ToShortDateString ());
          }

          AlfaReference newResp = Cntx.GetRefValue (aView.BaseReference, "AssignedTo");
          string newStatus = Cntx.GetStrValue (aView.BaseReference, "Status");

          // Set when reassignment mail is sent, so the status-change mail below is not sent as
          // well.
          bool bHandlerSend = false;
          if (Cntx.IsInstanceNew (aView.BaseReference))
          {
            AssignmentManager.SendCreationMail (Cntx, aView.BaseReference, "", bNotifyDeputies);
          }
          else if (!oldResp.Equals (newResp))
          {
            AssignmentManager.SendReassignmentMail (Cntx, aView.BaseReference);
            bHandlerSend = true;
          }

          // Changing a non-empty assignee forces the status to the definition's redefined status
          // ("Re-Assigned" without a definition), which also counts as a status change below.
          if (!oldResp.IsEmpty &&
              !oldResp.Equals (newResp))
          {
            newStatus = "Re-Assigned";
            if (statusDef != null)
              newStatus = statusDef.RedefinedStatus;
            Cntx.PutValue (aView.BaseReference, "Status", newStatus);
          }

          if (!Cntx.IsInstanceNew (aView.BaseReference) &&
              newStatus != oldStatus)
            Cntx.PutValue (aView.BaseReference, "LastChangedDate", DateTime.Today);

          // No status mail goes out for the creator's own changes or when reassignment mail was
          // already sent; the old status is passed for the message.
          if (!bHandlerSend && !bIsCreator && newStatus != oldStatus)
            AssignmentManager.SendStatusChangedMail (Cntx, aView.BaseReference, oldStatus);

          if (!Cntx.IsInstanceNew (aView.BaseReference))
          {
            // Only existing assignments are audited, and only when an audited value differs from
            // the entry snapshot.
            if (IsAssignmentModified (aView.BaseReference))
              SaveAssignmentAuditTrail (aView.BaseReference);
          }
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set (ex, AppError.Error);
        }
      }
    }

    private void CreateAuditCopy (AlfaReference aRef)
    {
      AlfaInstance objectToEdit = Cntx.GetInstance (aRef);
      if (objectToEdit == null)
        return;

      dsCopy = AlfaDataSet.CreateFromInstance (Cntx.ModelSource, objectToEdit, AssignmentManager.AuditProperties);
    }

    /// <summary>
    /// Compares each audited property with the snapshot row; a null value on either side counts as
    /// unchanged, and no snapshot means not modified.
    /// </summary>
    private bool IsAssignmentModified (AlfaReference aRef)
    {
      AlfaInstance aInstance = Cntx.GetInstance (aRef);
      if (aInstance == null || dsCopy == null)
        return false;

      AlfaStrArray columnArray = new AlfaStrArray (AssignmentManager.AuditProperties, ',');
      for (int i = 0; i < columnArray.Count; i++) {
      AlfaValue aVal1 = aInstance.GetValue (columnArray[i]);
        AlfaValue aVal2 = dsCopy.GetValue (0, columnArray[i]);
        if (aVal1 != null && aVal2 != null && !aVal1.Equals (aVal2)) 
          return true;
      }

      return false;
    }

    /// <summary>
    /// Saves the entry snapshot with the owning artifact captured at entry and the current person.
    /// </summary>
    private void SaveAssignmentAuditTrail (AlfaReference aRef)
    {
      if (dsCopy == null)
        return;

      AlfaReference cr = PersonManager.GetCurrentPerson(Cntx);
      AssignmentManager.SaveAssignmentAuditTrail (Cntx, aRef, artifactRef, cr, dsCopy);
    }
  }
}
