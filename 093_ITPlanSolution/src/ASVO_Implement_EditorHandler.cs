/*
 * Fills the controls of a single-entry editor view from properties of the view's base object and
 * writes implementer data back when the dialog is confirmed. Each OnGetControlData handler reads
 * one property. Reviewer and implementer controls get the name of the user that the stored
 * reference points to. Original, proposed change and review comment are wrapped in a small HTML
 * table when the control's subtype is "EmbeddedHtml". The implemented change falls back to the
 * proposed change while it is empty. Every handler catches its exceptions and records them in the
 * view's error state instead of letting them reach the caller.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class ASVO_Implement_EditorHandler : AlfaExecutable
  {
    #region Constructor

    public ASVO_Implement_EditorHandler()
      : base()
    {
    }

    #endregion

    #region Handler methods

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetReviewer(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // An empty REVIEWER reference means no reviewer is set, and the control's Data is then
        // left as it was.
        AlfaReference rRef = this.Cntx.GetRefValue(aView.BaseReference, "REVIEWER");
        if (!rRef.IsEmpty)
        {
          // ReadUser can return null, for example when the reference does not resolve to a user,
          // and the control is then not filled.
          AlfaUser user = this.Cntx.ModelSource.UserManager.ReadUser(rRef);
          if (user != null)
          {
            aCtrl.Data = user.Name;
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are recorded on the view with AppError.Error and are not rethrown.
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Method referenced in EditorView's 'collDisplay' system method.
    /// </summary>
    /// <param name="aView">EditorView which raised the event.</param>
    /// <param name="aCtrl">AlfaControl that is being filled. So this AlfaControl is being displayed.</param>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetImplementer(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference rRef = this.Cntx.GetRefValue(aView.BaseReference, "IMPLEMENTER");
        if (!rRef.IsEmpty)
        {
          AlfaUser user = this.Cntx.ModelSource.UserManager.ReadUser(rRef);
          if (user != null)
          {
            aCtrl.Data = user.Name;
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Method referenced in EditorView's 'collExit' system method. For use in a
    /// standard editor where we only edit one entry at a time.
    /// </summary>
    /// <param name="aView">EditorView that raised the event.</param>
    /// <param name="bRes">True when the dialog's OK button is clicked, False when the dialog's Cancel button is clicked.</param>
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, Boolean bRes)
    {
      // Cancel leaves the base object unchanged.
      if (!bRes)
      {
        return;
      }

      try
      {
        // Date and implementer are stamped on every confirmation, whether or not the text changed.
        // These writes and the three clears below happen before the length check, so a text that
        // is too long still leaves them in place.
        this.Cntx.PutValue(aView.BaseReference, "IMPLEMENTATION_DATE", DateTime.Now);
        this.Cntx.PutValue(aView.BaseReference, "IMPLEMENTER", this.Cntx.ModelSource.User.Reference);
        this.Cntx.ClearValue(aView.BaseReference, "AUTOMATICALLY_IMPLEMENTED");
        this.Cntx.ClearValue(aView.BaseReference, "CHANGESET_ID");
        this.Cntx.ClearValue(aView.BaseReference, "WORK_ITEM_ID");

        String implementedChange = "";
        // If the view has no "ImplementedChange" control, IMPLEMENTED_CHANGE keeps its stored
        // value.
        IAlfaControl ctrlObj1 = aView.FindControl("ImplementedChange");
        if (ctrlObj1 != null)
        {
          implementedChange = ctrlObj1.Data;
          // A 600-character text is accepted and a 601-character text throws. The exception is
          // caught below and shown on the view.
          if (implementedChange.Length > 600)
          {
            throw new Exception(SolTr.Translate("The implemented change exceeds 600 characters."));
          }

          this.Cntx.PutValue(aView.BaseReference, "IMPLEMENTED_CHANGE", implementedChange);
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetOriginal(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        String original = this.Cntx.GetStrValue(aView.BaseReference, "ORIGINAL");
        // SubType is only reachable through the AlfaControl cast. Any other control type makes the
        // cast throw, and the catch below records that error.
        if (((AlfaControl)aCtrl).SubType == "EmbeddedHtml")
        {
          aCtrl.Data = "<dummy><table class=\"htmlviewtxt\"><tr><td>" + original + "</td></tr></table></dummy>";
        }
        else
        {
          aCtrl.Data = original;
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetProposedChange(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        String proposedChange = this.Cntx.GetStrValue(aView.BaseReference, "PROPOSED_CHANGE");
        if (((AlfaControl) aCtrl).SubType == "EmbeddedHtml")
        {
          aCtrl.Data = "<dummy><table class=\"htmlviewtxt\"><tr><td>" + proposedChange + "</td></tr></table></dummy>";
        }
        else
        {
          aCtrl.Data = proposedChange;
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetImplementedChange(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        String implementedChange = this.Cntx.GetStrValue(aView.BaseReference, "IMPLEMENTED_CHANGE");
        // Both null and "" trigger the fallback, so an entry that has never been implemented shows
        // the proposed text for the implementer to start from.
        if (String.IsNullOrEmpty(implementedChange))
        {
          implementedChange = this.Cntx.GetStrValue(aView.BaseReference, "PROPOSED_CHANGE");
        }
        aCtrl.Data = implementedChange;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetReviewComment(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        String reviewComment = this.Cntx.GetStrValue(aView.BaseReference, "REVIEW_COMMENT");
        if (((AlfaControl)aCtrl).SubType == "EmbeddedHtml")
        {
          aCtrl.Data = "<dummy><table class=\"htmlviewtxt\"><tr><td>" + reviewComment + "</td></tr></table></dummy>";
        }
        else
        {
          aCtrl.Data = reviewComment;
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
    #endregion
  }
}
