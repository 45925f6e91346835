/*
 * These handlers run action-specific presentation events as a small state machine: each
 * HandleEvent switches on the event type, handles its own cases and passes every other type to the
 * inherited handler. A Start event preprocesses the action and may open a modal selector or
 * message. The matching close event first restores the event from the saved modal event, then
 * reads the user's answer from e.Arg. Semantic work runs between StartTransactionIfAny and
 * EndTransaction(true); afterwards the event is either stopped and the object rescanned, or an
 * edit event is created and the base edit handler continues. The search-editor handler keeps the
 * real sender between opening and closing its selector, so the chosen reference reaches the view,
 * selector-based object or data set.
 */
using PrideRen.PresentationEventHandlers;
using System;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{

  /// <summary>
  /// This class implements the required processing for action Create.
  /// </summary>
  public class AlfaPresentationHandlerCreate : AlfaPresentationHandlerEdit
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aMngr"></param>
    public AlfaPresentationHandlerCreate(AlfaPresentationManager aMngr) : base(aMngr)
    {
    }

    /// <summary>
    /// This function is called to handle a presentation event.
    /// </summary>
    /// <param name="e"></param>
    public override void HandleEvent(PresentationEvent e)
    {
      // The incoming event is stored before any branch runs; every HandleEvent in these classes
      // starts the same way.
      curEvent = e;
      switch (e.Type)
      {
        case PresentationEventType.Start:
        {
            // Create opens the transaction before PreprocessEvent, so preprocessing runs inside
            // it. Create has no selector or confirmation step, and PreprocessEvent must leave an
            // instance in ActionInfo.
            StartTransactionIfAny(e);
            e.ActionInfo.ExecuteOnBeforeEdit = false;
            PreprocessEvent(e);
            // Both guards throw a translated exception instead of showing a message, so a missing
            // instance aborts the whole Start event.
            if (e.ActionInfo == null)
            {
                throw new PrideRenException(Tr.Translate("ActionInfo has not been defined."));
            }
            if (e.ActionInfo.Instance == null)
            {
                throw new PrideRenException(Tr.Translate("Cannot create the instance."));
            }
            // An empty reference array is passed because creation has no selection; Duplicate
            // passes its chosen references here instead.
            manager.WorkflowHandler.CompleteCreateInstance(e.ActionInfo.Instance, new AlfaRefArray());
            // The lead language is written only when it is positive; zero or a negative value
            // leaves the instance's own value unchanged.
            if (e.ActionInfo.LeadLanguage > 0)
            {
                e.ActionInfo.Instance.PutValue("LEADLANGUAGE", e.ActionInfo.LeadLanguage);
            }
            // Without a following edit, e.Arg = true reports success, the transaction is committed
            // and the chain stops. Return, not break, is used so the base handler is never
            // reached.
            if (!e.ActionInfo.EditAfterCreate)
            {
                e.Arg = true;
                EndTransaction(true);
                e.Stop = true;
                return;
            }
            // With an edit to follow, CreateEditEvent prepares it and the same Start event then
            // goes to the inherited edit handling.
            CreateEditEvent(e);
            base.HandleEvent(e);
        }
        break;
        default:
            base.HandleEvent(e);
            break;
      }
    }
  }

  /// <summary>
  /// This class implements the processing of Duplicate action.
  /// </summary>
  public class AlfaPresentationHandlerDuplicate : AlfaPresentationHandlerEdit
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aMngr"></param>
    /// 
    public AlfaPresentationHandlerDuplicate(AlfaPresentationManager aMngr) : base(aMngr)
    {
    }
    // Handle the event.

    public override void HandleEvent(PresentationEvent e)
    {
      curEvent = e;
      switch (e.Type)
      {
        case PresentationEventType.Start:
        {
            // With no selector, the references to duplicate are already in ActionInfo.Tag and are
            // copied into e.Arg before the semantic action runs.
            PreprocessEvent(e);
            if (!e.ActionInfo.ShowSelector)
            {
                e.Arg = e.ActionInfo.Tag;
                StartTransactionIfAny(e);
                e.ActionInfo.ExecuteOnBeforeEdit = false;
                ExecuteSemanticAction(e);
                AlfaRefArray ids1 = new AlfaRefArray();
                // A new empty array is passed on this path; the Selector_Close path passes the
                // selected references.
                manager.WorkflowHandler.CompleteCreateInstance(e.ActionInfo.Instance, ids1);
                // When no edit follows, the duplicate is committed, the chain stops and the object
                // is rescanned so the new copy appears.
                if (!e.ActionInfo.AfterEdit)
                {
                    EndTransaction(true);
                    e.Stop = true;
                    RescanObject(e);
                    return;
                }
                CreateEditEvent(e);
                base.HandleEvent(e);
                break;
            }
            // With a selector, Start becomes Selector_Show and the selector view becomes the
            // current object. SetModalEvent stores this event so that Selector_Close can restore
            // it from modalEvent.
            e.Type = PresentationEventType.Selector_Show;
            CreateSelectorView(e);
            e.CurrentObject = presObject;
            SetModalEvent(e);
            break;
        }
        case PresentationEventType.Selector_Close:
        {
            // Arg and Type are saved or reset around e.Set, so the user's selection and the close
            // type survive when the state stored at Start is copied back.
            object arg = e.Arg;
            e.Set(modalEvent, false);
            e.Arg = arg;
            e.NeedRescan = false;
            e.Type = PresentationEventType.Selector_Close;
            // A cancelled or empty result (null, not an AlfaRefArray, or zero entries) ends the
            // action without opening a transaction.
            if (e.Arg == null || !(e.Arg is AlfaRefArray) || ((AlfaRefArray)e.Arg).Count == 0)
            {
                ClearPostOperation(e);
                e.Stop = true;
                break;
            }
            AlfaRefArray ids = (AlfaRefArray)e.Arg;
            // Empty references are removed after CompleteSelection. For example, a result holding
            // two empty references drops to a count of 0 and stops here.
            CompleteSelection(ids);
            ids.RemoveEmpty();
            if (ids.Count == 0)
            {
                e.Stop = true;
                ClearPostOperation(e);
                break;
            }
            // The selected references go into Tag so the semantic action sees them the same way as
            // the Tag-based Start path.
            e.ActionInfo.Tag = ids;
            e.ActionInfo.ExecuteOnBeforeEdit = false;
            e.NeedRescan = true;
            StartTransactionIfAny(e);
            ExecuteSemanticAction(e);
            // Unlike the Start path, the instance is completed with the references the user
            // picked.
            manager.WorkflowHandler.CompleteCreateInstance(e.ActionInfo.Instance, ids);
            // Check whether there are more events which must be procesed during the editing.
            if (!e.ActionInfo.AfterEdit)
            {
                EndTransaction(true);
                e.Stop = true;
                RescanObject(e);
            }
            else
            {
                CreateEditEvent(e);
                base.HandleEvent(e);
            }
            break;
        }
        default:
          base.HandleEvent(e);
          break;
      }
    }
  }

  /// <summary>
  /// This class implements the processing of Add action.
  /// </summary>
  public class AlfaPresentationHandlerAdd : AlfaPresentationHandlerEdit
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aMngr"></param>
    public AlfaPresentationHandlerAdd(AlfaPresentationManager aMngr) : base(aMngr)
    {
    }

    /// <summary>
    /// This function is called to handle a presentation event.
    /// </summary>
    /// <param name="e"></param>
    public override void HandleEvent(PresentationEvent e)
    {
      curEvent = e;
      switch (e.Type)
      {
        case PresentationEventType.Start:
        {
            PreprocessEvent(e);
            if (!e.ActionInfo.ShowSelector)
            {
                // Without a selector, the preset Tag becomes the argument. Confirmation turns
                // Start into a plain message and schedules a Message_Close, which is handled below
                // and runs the action only on yes.
                e.Arg = e.ActionInfo.Tag;
                if (e.ActionInfo.ShowConfirmation)
                {
                    e.Type = PresentationEventType.Message_Show;
                    e.EventMessage = new EventMessage(e.Message);
                    e.CreateNextEvent(PresentationEventType.Message_Close);
                    SetModalEvent(e);
                    break;
                }
                // When the button asks for an enable check, an ActionEnableException turns its
                // message into a Yes/No question. The answer returns through the Message_Close
                // case.
                if (e.ActionInfo.Button != null && e.ActionInfo.Button.EnableAction)
                {
                    try
                    {
                        EnableSemantcAction(e);
                    }
                    catch (ActionEnableException exc)
                    {
                        e.ActionInfo.Message = exc.Message;
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(exc.Message, MessageType.Question, MessageBoxButtons.YesNo);
                        SetModalEvent(e);
                        break;
                    }
                }
                StartTransactionIfAny(e);
                e.ActionInfo.ExecuteOnBeforeEdit = false;
                ExecuteSemanticAction(e);
                // Add does not call CompleteCreateInstance; with no edit to follow, it commits,
                // stops and rescans straight after the semantic action.
                if (!e.ActionInfo.AfterEdit)
                {
                    EndTransaction(true);
                    e.Stop = true;
                    RescanObject(e);
                    break;
                }
                CreateEditEvent(e);
                base.HandleEvent(e);
                break;
            }
            e.Type = PresentationEventType.Selector_Show;
            // The flag on ms is set only while the selector view is built; the finally block
            // clears it even when CreateSelectorView throws.
            ms.CacheInstancesTmp = true;
            try 
            {
                CreateSelectorView(e);
            }
            finally
            {
                ms.CacheInstancesTmp = false;
            }
            e.CurrentObject = presObject;
            SetModalEvent(e);
            break;
        }
        case PresentationEventType.Selector_Close:
        // Upload results share the selector-close path, and the type is set to Selector_Close for
        // both.
        case PresentationEventType.UploadFile_Close:
        {
            object arg = e.Arg;
            e.Set(modalEvent, false);
            e.Type = PresentationEventType.Selector_Close;
            e.Arg = arg;
            e.NeedRescan = false;
            // When files are pending, the upload result replaces the selector argument and is then
            // checked in the same way.
            if (files != null)
            {
                e.Arg = UploadFiles(e);
            }
            if (e.Arg == null || !(e.Arg is AlfaRefArray) || ((AlfaRefArray)e.Arg).Count == 0)
            {
                ClearPostOperation(e);
                e.Stop = true;
                break;
            }
            AlfaRefArray ids = (AlfaRefArray)e.Arg;
            CompleteSelection(ids);
            ids.RemoveEmpty();
            // Here e.Arg is set to false, while the earlier cancel branch leaves the argument as
            // it was.
            if (ids.Count == 0)
            {
                ClearPostOperation(e);
                e.Stop = true;
                e.Arg = false;
                break;
            }
            e.ActionInfo.Tag = ids;
            // The confirmation and enable checks run after the selection is stored in Tag, so the
            // references are still there when Message_Close executes the action.
            if (e.ActionInfo.ShowConfirmation)
            {
                e.Type = PresentationEventType.Message_Show;
                e.EventMessage = new EventMessage(e.Message);
                e.CreateNextEvent(PresentationEventType.Message_Close);
                SetModalEvent(e);
                break;
            }
            if (e.ActionInfo.Button != null && e.ActionInfo.Button.EnableAction)
            {
                try
                {
                    EnableSemantcAction(e);
                }
                catch (ActionEnableException exc)
                {
                    e.ActionInfo.Message = exc.Message;
                    e.Type = PresentationEventType.Message_Show;
                    e.EventMessage = new EventMessage(exc.Message, MessageType.Question, MessageBoxButtons.YesNo);
                    SetModalEvent(e);
                    break;
                }
            }
            StartTransactionIfAny(e);
            // The workflow handler completes the selection inside the transaction and before the
            // semantic action uses Tag.
            manager.WorkflowHandler.CompleteSelection(ids);
            ExecuteSemanticAction(e);
            // Check whether there are more events which must be procesed during the editing.
            if (!e.ActionInfo.AfterEdit)
            {
                EndTransaction(true);
                // e.Arg = true reports success after the commit and before the rescan.
                e.Arg = true;
                RescanObject(e);
                e.Stop = true;
            }
            else
            {
                CreateEditEvent(e);
                base.HandleEvent(e);
            }
            break;
        }
        case PresentationEventType.Message_Close:
        {
            // A Message_Close sent by an explorer is passed to the base handler untouched; only
            // this handler's own messages are read as yes/no answers.
            if ((e.Sender != null) && (e.Sender is AlfaPresentationExplorer))
            {
                base.HandleEvent(e);
                break;
            }
            // The answer is read before e.Set restores the modal event, and the type becomes
            // Action before any branch.
            bool yes = (bool)e.Arg;
            e.Set(modalEvent, false);
            e.Type = PresentationEventType.Action;
            // A "no" answer clears the pending post operation and stops without opening a
            // transaction.
            if (!yes)
            {
                ClearPostOperation(e);
                e.Stop = true;
                break;
            }
            StartTransactionIfAny(e);
            ExecuteSemanticAction(e);
            if (!e.ActionInfo.AfterEdit)
            {
                // yes is always true at this point, so this commits the transaction.
                EndTransaction(yes);
                RescanObject(e);
                e.Stop = true;
            }
            else
            {
                CreateEditEvent(e);
                base.HandleEvent(e);
            }
            break;
        }
        default:
          base.HandleEvent(e);
          break;
      }
    }
  }

  /// <summary>
  /// This class implements the processing of ordinary action which usually do not result in data edits.
  /// </summary>
  public class AlfaPresentationHandlerAction : AlfaPresentationHandlerEdit
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aMngr"></param>
    public AlfaPresentationHandlerAction(AlfaPresentationManager aMngr) : base(aMngr)
    {
    }

    /// <summary>
    /// This function is called to handle a presentation event.
    /// </summary>
    /// <param name="e"></param>
    public override void HandleEvent(PresentationEvent e)
    {
      curEvent = e;
      switch (e.Type)
      {
        case PresentationEventType.Start:
        {
          PreprocessEvent(e);
          // The question is asked only when the manager has no next event queued; otherwise the
          // action runs at once and the queued event is discarded.
          if ((e.ActionInfo.ShowConfirmation) && ((manager.NextEvent == null)))
          {
            e.Type = PresentationEventType.Message_Show;
            e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo);
            SetModalEvent(e);
            // For a button named Restore, the manager builds a next event from this one and the
            // current event is stopped after the question is set up.
            if (e.ActionInfo.Button != null && e.ActionInfo.Button.Name == "Restore")
            {
              manager.CreateNextEventRestore(e);
              e.Stop = true;
            }
          }
          else
          {
                // NextEvent is cleared so a leftover value cannot suppress the confirmation on a
                // later Start.
                manager.NextEvent = null;
                SetModalEvent(e);
                StartTransactionIfAny(e);
                ExecuteSemanticAction(e);
                // Check whether there are more events which must be procesed during the editing.
                if (!e.ActionInfo.IsNextOperationEdit())
                {
                    EndTransaction(true);
                    // e.Type is read after ExecuteSemanticAction. If the action switched it to
                    // AsyncOperation_Start or ResetForgotPassword_Result, the rescan is skipped
                    // here and left to the later event.
                    if (e.Type != PresentationEventType.AsyncOperation_Start && e.Type != PresentationEventType.ResetForgotPassword_Result)
                    {
                        // After that rescan the object
                        SetNeedRescan(e);
                        RescanObject(e);
                    }

                    e.Stop = true;
                    break;
                }
                CreateEditEvent(e);
                base.HandleEvent(e);
          }
          break;
        }
        // The reset request runs in its own transaction and then completes with a rescan and stop.
        case PresentationEventType.ResetForgotPassword:
        {
            PreprocessEvent(e);
            StartTransactionIfAny(e);
            ExecuteSemanticAction(e);
            EndTransaction(true);
            CompleteAsyncOperation(e);
            break;
        }
        case PresentationEventType.ResetForgotPassword_Result:
        {
            PreprocessEvent(e);
            StartTransactionIfAny(e);
            ExecuteSemanticAction(e);
            EndTransaction(true);
            // The result event completes only when the semantic action changed the type to
            // ResetForgotPassword; otherwise it neither stops nor rescans here.
            if (e.Type == PresentationEventType.ResetForgotPassword)
            {
                CompleteAsyncOperation(e);
            }
            break;
        }
        case PresentationEventType.Message_Close:
        {
          // After restoring the modal event, the type stays Message_Close and e.Arg keeps the
          // boolean answer for later handlers.
          bool yes = (bool)e.Arg;
          e.Set(modalEvent, false);
            e.Type = PresentationEventType.Message_Close;
          e.Arg = yes;
          if (yes)
          {
            StartTransactionIfAny(e);
            ExecuteSemanticAction(e);
            // Check whether there are more events which must be procesed during the editing.
            if (!e.ActionInfo.IsNextOperationEdit())
            {
              EndTransaction(true);
              SetNeedRescan(e);
              e.Stop = true;
              RescanObject(e);
            }
            else
            {
              CreateEditEvent(e);
              base.HandleEvent(e);
            }
          }
          else
          {
            ClearPostOperation(e);
            e.Stop = true;
          }
          break;
      }
        default:
          base.HandleEvent(e);
          break;
      }
    }

    /// <summary>
    /// Marks the event for rescan, rescans the object and stops the chain, in that order, matching
    /// the non-edit finish of Start.
    /// </summary>
    private void CompleteAsyncOperation(PresentationEvent e)
    {
        SetNeedRescan(e);
        RescanObject(e);
        e.Stop = true;
    }
  }

  /// <summary>
  /// This class implements the processing of Paste action.
  /// </summary>
  public class AlfaPresentationHandlerPaste : AlfaPresentationHandlerEdit
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aMngr"></param>
    public AlfaPresentationHandlerPaste(AlfaPresentationManager aMngr) : base(aMngr)
    {
    }

    public override void HandleEvent(PresentationEvent e)
    {
      curEvent = e;
      switch (e.Type)
      {
        case PresentationEventType.Start:
        {
          // The sender must be a TorlafenPresentationObject, otherwise this cast throws.
          AlfaPresentationObject po = (AlfaPresentationObject)e.Sender;
          // An empty clipboard stops the paste before preprocessing, so no transaction is opened.
          if (po.Clipboard.Count == 0)
          {
            e.Stop = true;
            break;
          }
          // The Paste subtype is set before PreprocessEvent so preprocessing sees which button
          // operation is running.
          e.SubType = ButtonOperation.Paste;
          PreprocessEvent(e);
          if ((e.ActionInfo.ShowConfirmation) && ((manager.NextEvent == null)))
          {
            e.Type = PresentationEventType.Message_Show;
            e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo);
            SetModalEvent(e);
          }
          else
          {
            // Unlike the plain action handler, paste runs the enable check first. A refusal
            // becomes a Yes/No question whose answer comes back to Message_Close.
            if ((e.ActionInfo.Button != null) && (e.ActionInfo.Button.EnableAction))
            {
              try
              {
                EnableSemantcAction(e);
              }
              catch (ActionEnableException exc)
              {
                e.ActionInfo.Message = exc.Message;
                e.Type = PresentationEventType.Message_Show;
                e.EventMessage = new EventMessage(exc.Message, MessageType.Question, MessageBoxButtons.YesNo);
                SetModalEvent(e);
                break;
              }
            }
            manager.NextEvent = null;
            SetModalEvent(e);
            StartTransactionIfAny(e);
            ExecuteSemanticAction(e);
            // Check whether there are more events which must be procesed during the editing.
            if (!e.ActionInfo.IsNextOperationEdit())
            {
              EndTransaction(true);
              // After that rescan the object
              SetNeedRescan(e);
              RescanObject(e);
              e.Stop = true;
              break;
            }
            CreateEditEvent(e);
            base.HandleEvent(e);
          }
          break;
        }
        case PresentationEventType.Message_Close:
        {
          bool yes = (bool)e.Arg;
          // As in the action handler, the restored event keeps the Message_Close type and the
          // boolean answer.
          e.Set(modalEvent, false);
          e.Type = PresentationEventType.Message_Close;
          e.Arg = yes;
          if (yes)
          {
            StartTransactionIfAny(e);
            ExecuteSemanticAction(e);
            // Check whether there are more events which must be procesed during the editing.
            if (!e.ActionInfo.IsNextOperationEdit())
            {
              EndTransaction(true);
              // After that rescan the object
              SetNeedRescan(e);
              e.Stop = true;
              RescanObject(e);
            }
            else
            {
              CreateEditEvent(e);
              base.HandleEvent(e);
            }
          }
          else
          {
            ClearPostOperation(e);
            e.Stop = true;
          }
          break;
        }
        default:
          base.HandleEvent(e);
          break;
      }
    }
  }

  /// <summary>
  /// This class handles the Control_StartEdit action triggered when the user starts editing a search
  /// interface control that uses a selector to search for the value.
  /// </summary>
  public class AlfaPresentationHandlerEditSearch : AlfaPresentationHandler 
  {
    /// <summary>
    /// Set on Start and read on Selector_Close, so it carries the real target across both events of
    /// one handler instance.
    /// </summary>
    private IPresentationObject realSender = null;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aMngr"></param>
    public AlfaPresentationHandlerEditSearch(AlfaPresentationManager aMngr) : base(aMngr, null)
    {
    }

    /// <summary>
    /// This function is called to handle a presentation event.
    /// </summary>
    /// <param name="e"></param>
    public override void HandleEvent(PresentationEvent e)
    {
      curEvent = e;
      switch (e.Type)
      {
        case PresentationEventType.Start:
        {
          realSender = e.Sender;
          //Save the original sender
          AlfaView sv = e.Sender as AlfaView;
          AlfaControl ctrl = sv.FindControlById(e.ButtonId);
          if ((object)ctrl == null) throw new PrideRenException(Tr.Translate("Cannot find selector interface control for the editor."));
          // The target becomes the control's presentation object when that is a selector-based
          // object view, or a data set opened with the Selector subtype. Otherwise it stays the
          // view.
          if ((ctrl.PresentationObject as SelectorBasedObjectView != null) || (((ctrl.PresentationObject as AlfaPresentationDataSet != null) && (e.SubType == ButtonOperation.Selector))))
          {
              realSender = ctrl.PresentationObject;
              e.Sender = ctrl.PresentationObject; // because of RegisterRescan
          }
          // The sender is replaced only for PreprocessEvent; the finally block puts the view back
          // even if preprocessing throws.
          try
          {
              PreprocessEvent(e);
          }
          finally
          {
              e.Sender = sv; // restore
          }
          e.Type = PresentationEventType.Selector_Show;
          CreateSelectorView(e);
          e.CurrentObject = presObject;
          SetModalEvent(e);
          // The event's XML attributes are copied onto the stored modal event after SetModalEvent,
          // so they are still there when the selector closes; tabindex is read from them below.
          for (int i = 0; i < e.XmlAttributes.Keys.Count; i++)
          {
              string key = e.XmlAttributes.Keys[i];
              modalEvent.XmlAttributes[key] = e.XmlAttributes[key];
          }
          break;
        }
        case PresentationEventType.Selector_Close:
        {
            object arg = e.Arg;
            e.Set(modalEvent, false);
            // tabindex is copied back from the modal event only when it is non-empty, so an empty
            // value does not overwrite the restored one.
            string tabindex = modalEvent.XmlAttributes["tabindex"];
            if (!string.IsNullOrEmpty(tabindex)) e.XmlAttributes["tabindex"] = tabindex;
            // Stop is set first, so every Selector_Close path ends the chain; the type becomes
            // Control_EditSearchClosed.
            e.Stop = true;
            e.Arg = arg;
            e.NeedRescan = false;
            e.Type = PresentationEventType.Control_EditSearchClosed;
            if (e.Arg == null || !(e.Arg is AlfaRefArray) || ((AlfaRefArray)e.Arg).Count == 0)
            {
                try
                {
                    // An explicit empty array on a data set whose view is a data workbench clears
                    // the data set's selection. A rescan is requested only when no pending event
                    // exists; other empty results just clear the post operation.
                    if (e.Arg != null && e.Arg is AlfaRefArray && realSender as AlfaPresentationDataSet != null && ((AlfaPresentationDataSet)realSender).View.IsDataWorkbench && ((AlfaRefArray)e.Arg).Count == 0)
                    {
                        ((AlfaPresentationDataSet)realSender).SetSelectorResult(e, new AlfaRefArray());
                        e.NeedRescan = (e.PendingEvent == null);
                    }
                }
                catch (System.Exception) { }  // when u.interface operation does not have the semantic action defined
                ClearPostOperation(e);
                break;
            }
            AlfaRefArray ids = (AlfaRefArray)e.Arg;
            CompleteSelection(ids);
            ids.RemoveEmpty();
            if (ids.Count == 0) {
                ClearPostOperation(e); break;
            }
            // Only the first remaining reference is used; with three selected, ids[0] is written
            // to the view or object view.
            AlfaReference selid = ids[0];
            // The checks are independent: a view gets the value for the control ButtonId, a
            // selector-based object view gets a new base reference, and a data set receives the
            // whole array.
            if (realSender as AlfaView != null) ((AlfaView)realSender).SetEditSearchValue(e.ButtonId, selid);

            if (realSender as SelectorBasedObjectView != null)
            {
              ((SelectorBasedObjectView)realSender).SetBaseReference(selid);
              e.NeedRescan = true;
            }

            AlfaPresentationDataSet ds = realSender as AlfaPresentationDataSet;
            if (ds != null)
            {
                ds.SetSelectorResult(e, ids);
                e.NeedRescan = true;
            }

          break;
        }
        default:
          // Every other event type goes to the base handler.
          try
          {
              base.HandleEvent(e);
          }
          finally
          {}
          break;
      }
    }
  }

}
