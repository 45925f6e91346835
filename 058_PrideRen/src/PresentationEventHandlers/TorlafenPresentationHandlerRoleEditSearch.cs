/*
 * Lets a button in an editor view pick or create the object for a role. On Start, the handler
 * finds the button's control and may redirect the sender to the control's own presentation object.
 * For an insert it opens an editor on the role's instance inside a transaction; otherwise it opens
 * a selector dialog. Editor_Close checks the edit with CompleteEditOperation, notifies the
 * workflow handler, refreshes the role value in the view and ends the transaction with the user's
 * result. The selector close events take the chosen references from Arg, validate them through
 * SelectionValidationHelper and write them into whichever object started the search. realSender
 * carries that object from Start to the close events.
 */
namespace PrideRen.PresentationEventHandlers
{
    using QuanoLix;
    using AlfaCore;
    using MibeNor;
    using System;

    /// <summary>
    /// This event handler is in charge of handling a choice of information about a Role with Editor.
    /// Its main event method is called only when the related GUI button is pressed.
    /// </summary>
    /// <seealso cref="PrideRen.PresentationEventHandlers.TorlafenPresentationHandler" />
    public class AlfaPresentationHandlerRoleEditSearch : AlfaPresentationHandler
    {
        /// <summary>
        /// Set on Start and read by the close events. It keeps the redirected object, while
        /// e.Sender is reset to the editor view after preprocessing.
        /// </summary>
        private IPresentationObject realSender;
        private readonly SelectionValidationHelper _selectionValidationHelper;

        public AlfaPresentationHandlerRoleEditSearch(AlfaPresentationManager aMngr, SelectionValidationHelper selectionValidationHelper) : base(aMngr)
        {
            _selectionValidationHelper = selectionValidationHelper;
        }

        /// <summary>
        /// Checks that an editing dialog in which a selection has been made, is consistent and does not contain errors.
        /// Once editing has been completed, creates a new event to control the closure of the dialog.
        /// </summary>
        protected bool CompleteEditOperation(PresentationEvent ev)
        {
            // Returns false at the first failing check and leaves ev describing the message to
            // show. The checks run in this order: mandatory controls, unique key, exit method
            // state, pending submit messages. It returns true only when all of them pass.
            AlfaControlArray ctlArr;
            AlfaView aView = null;
            if (presObject is AlfaView)
            {
                aView = (AlfaView)presObject;
            }
            // The wizard test comes second, so for a wizard the view checked is the one of its
            // current step.
            if (presObject is AlfaWizard)
            {
                aView = ((AlfaWizard)(presObject)).CurrentView;
            }
            if (aView != null)
            {
                // Each control reported here adds its Id to ev.Result, separated by single spaces,
                // and its caption as a new message line. For controls with ids A and B, the result
                // is "A B".
                ctlArr = aView.ValidateControls();
                if (ctlArr.Count > 0)
                {
                    ev.Type = PresentationEventType.Editor_Validation_Error;
                    ev.Result = "";
                    string strErr = Tr.Translate("The following fields are mandatory:");
                    for (int iWeb = 0; iWeb < ctlArr.Count; iWeb++)
                    {
                        if (ev.Result != "")
                        {
                            ev.Result = ev.Result + " ";
                        }
                        ev.Result = ev.Result + ctlArr[iWeb].Id;
                        strErr = strErr + "\r\n" + Tr.TranslateMM(ctlArr[iWeb].Caption);
                    }
                    // The closing hint differs because a wizard moves on to another step, while a
                    // view is confirmed with OK.
                    if (presObject is AlfaWizard)
                    {
                        strErr = strErr + "\r\n" + Tr.Translate("Define the fields before you proceed.");
                    }
                    else
                    {
                        strErr = strErr + "\r\n" + Tr.Translate("Define the fields and then click the OK button.");
                    }

                    ev.EventMessage = new EventMessage(strErr, MessageType.Stop, QuanoLix.MessageBoxButtons.OK);
                    return false;
                }
                // The unique key check runs only once all mandatory fields are filled. Its error
                // is shown with the error subject attached.
                aView.OnCheckUniqueKey();
                if (aView.ErrorState.IsError)
                {
                    ev.Type = PresentationEventType.Editor_Message_Show;
                    ev.EventMessage = new EventMessage(aView.ErrorState.Message, MessageType.Stop, QuanoLix.MessageBoxButtons.OK);
                    ev.EventMessage.Subject = aView.ErrorState.Subject;
                    return false;
                }
                // Any error, warning or OK state left by OnExitMethod(true) is shown and blocks
                // completion. The message type is Stop, Warning or Info, in that priority.
                aView.OnExitMethod(true);
                if (aView.ErrorState.IsError || aView.ErrorState.IsWarning || aView.ErrorState.IsOk)
                {
                    ev.Type = PresentationEventType.Editor_Message_Show;

                    MessageType mt = aView.ErrorState.IsError ? MessageType.Stop : aView.ErrorState.IsWarning ? MessageType.Warning : MessageType.Info;
                    ev.EventMessage = new EventMessage(aView.ErrorState.Message, mt, QuanoLix.MessageBoxButtons.OK);
                    return false;
                }
                // Submit messages are moved into the event and then cleared from the view, so the
                // same messages are not shown again on the next attempt.
                if (!aView.CurrentSubmitMessage.IsEmpty)
                {
                    ev.Type = PresentationEventType.Message_Show;
                    ev.EventMessages = aView.CurrentSubmitMessage.ToEventMessages();
                    aView.CurrentSubmitMessage.Clear();
                    return false;
                }
                // When the view now works on a different base instance, the action info is pointed
                // at the view's instance so later steps use the edited one.
                if (ev.ActionInfo != null && ev.ActionInfo.Instance != null
                    && aView.BaseInstance != null && ev.ActionInfo.Instance != aView.BaseInstance)
                {
                    ev.ActionInfo.Instance = aView.BaseInstance;
                }
            }
            else if (aView == null)
            {
                // Reached when presObject is neither a view nor a wizard, or is a wizard whose
                // CurrentView is null. The error is logged and then thrown.
                AlfaCore.AlfaException strErr = new AlfaCore.AlfaException(
                    Tr.Translate("CurrentObject is neither AlfaWizard nor AlfaView"));
                LogHelper.WriteDebug(LogSubjects.General, "AlfaPresentationHandlerRoleEditSearch.CompleteEditOperation - aView object is null", strErr);
                throw strErr;
            }
            return true;
        }

        public override void HandleEvent(PresentationEvent e)
        {
            this.curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    {
                        realSender = e.Sender;
                        AlfaView aViewRoleEdit = e.Sender as AlfaView;
                        // A control that cannot be found for e.ButtonId is treated as an error
                        // rather than an ignored click.
                        AlfaControl ctrl = aViewRoleEdit.FindControlById(e.ButtonId);
                        if (ctrl == null)
                        {
                            throw new PrideRenException(Tr.Translate("Cannot find interface control to search for role in editor."));
                        }

                        // Redirection to the control's own object happens for selector based
                        // views, and for data sets only when the sub-type is Edit.
                        if (ctrl.PresentationObject is SelectorBasedObjectView || (e.SubType == ButtonOperation.Edit && ctrl.PresentationObject is AlfaPresentationDataSet))
                        {
                            realSender = ctrl.PresentationObject;
                            e.Sender = ctrl.PresentationObject;
                        }
                        // Insert opens an editor on the instance of the control's role. When the
                        // role reference is null or empty, nothing is opened and the case just
                        // breaks.
                        if (e.SubType == ButtonOperation.Operation_Insert)
                        {
                            QuanoLix.AlfaReference role = ctrl.GetRoleEditorSearch_Role();
                            if (!QuanoLix.AlfaReference.IsNullOrEmpty(role))
                            {
                                e.ActionInfo = new AlfaActionInfo();
                                e.ActionInfo.Reference = (QuanoLix.AlfaReference)role;
                                e.ActionInfo.Instance = ms.GetInstance((AlfaReference)role);
                                e.ActionInfo.Button = new AlfaButton(ButtonOperation.Operation_Insert);
                                e.ActionInfo.Button.Transaction = true;
                                // A transaction is started only when iTrans is zero, so an already
                                // open one is reused.
                                if (iTrans == 0)
                                {
                                    this.StartTransactionIfAny(e);
                                }

                                try
                                {
                                    this.PreprocessEvent(e);
                                }
                                finally
                                {
                                    // The finally restores the editor view as sender even if
                                    // preprocessing throws, because the sender may have been
                                    // redirected above.
                                    e.Sender = aViewRoleEdit;
                                }
                                manager.WorkflowHandler.CompleteEditInstance(e.ActionInfo.Instance);
                                try
                                {
                                    e.Type = PresentationEventType.Editor_Show;
                                    this.CreateEditView(e);
                                    e.CurrentObject = presObject;
                                    this.SetModalEvent(e);
                                }
                                catch (Exception ex)
                                {
                                    // If the editor cannot be created, the transaction is ended
                                    // with false before the exception is rethrown.
                                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                                    this.EndTransaction(false, false);
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Any sub-type other than insert opens a selector dialog instead,
                                // with the same restore of the sender after preprocessing.
                                this.PreprocessEvent(e);
                            }
                            finally
                            {
                                e.Sender = aViewRoleEdit;
                            }
                            e.Type = PresentationEventType.Selector_Show;
                            this.CreateSelectorView(e);
                            e.CurrentObject = presObject;
                            this.SetModalEvent(e);
                            return;
                        }
                        break;
                    }

                case PresentationEventType.Editor_Close:
                    {
                        // Arg holds the editor result. When it is true but validation fails, the
                        // method returns with the message event set, and the transaction is left
                        // open.
                        bool bRes = (bool)e.Arg;
                        e.Set(modalEvent, false);
                        e.Type = PresentationEventType.Control_RoleEditSearchEditorClosed;
                        e.Arg = bRes;
                        if (bRes && !this.CompleteEditOperation(e))
                        {
                            return;
                        }

                        manager.WorkflowHandler.AfterEditInstance(e.ActionInfo.Instance, bRes);
                        this.SaveAsRecentObject(e.ActionInfo.Reference);
                        // The post operation is kept only when the next operation is a rescan.
                        if (e.ActionInfo.NextOperation != ButtonOperation.Operation_Rescan)
                        {
                            this.ClearPostOperation(e);
                        }

                        this.ExecuteAfterEditEvent(e, bRes);
                        e.NeedRescan = false;
                        // Only a view sender gets its role field refreshed, and only on OK.
                        if (bRes && realSender is AlfaView)
                        {
                            AlfaView aView = realSender as AlfaView;
                            var role = aView.FindControlById(e.ButtonId).GetRoleEditorSearch_Role();
                            aView.RefreshRoleEditSearchValue(e.ButtonId);
                        }
                        // EndTransaction receives the editor result, so OK and Cancel end the
                        // transaction differently.
                        this.EndTransaction(bRes, false);
                        e.NeedRescan = false;
                        e.Stop = true;
                        return;
                    }

                case PresentationEventType.Selector_Close:
                case PresentationEventType.Selector_Cancel:
                    {
                        // Only Selector_Close counts as confirmed. A cancel that still carries
                        // references writes them back too, but skips validation.
                        bool bRes = e.Type == PresentationEventType.Selector_Close;
                        object Arg = e.Arg;
                        e.Set(modalEvent, false);
                        e.Stop = true;
                        e.Arg = Arg;
                        e.NeedRescan = false;
                        e.Type = PresentationEventType.Control_RoleEditSearchClosed;
                        // Arg must be a non-empty reference array; anything else clears the post
                        // operation and ends the case.
                        if (e.Arg == null || !(e.Arg is AlfaRefArray) || ((AlfaRefArray)(e.Arg)).Count == 0)
                        {
                            this.ClearPostOperation(e);
                            return;
                        }

                        AlfaRefArray arArr = (AlfaRefArray)(e.Arg);
                        // CompleteSelection runs before RemoveEmpty, and the count is checked
                        // again afterwards, since every reference may turn out empty.
                        CompleteSelection(arArr);
                        arArr.RemoveEmpty();
                        if (arArr.Count == 0)
                        {
                            this.ClearPostOperation(e);
                            return;
                        }

                        // View and selector based senders receive only this first reference, while
                        // a data set receives the whole array.
                        AlfaReference cSel = arArr[0];
                        if (bRes)
                        {
                            if (!_selectionValidationHelper.ValidateSelection(e, arArr, realSender))
                            {
                                _selectionValidationHelper.CreateValidationMessageEvent(e);
                                this.SetModalEvent(e);
                                this.ClearPostOperation(e);
                                return;
                            }
                        }
                        // The three sender checks are separate ifs, so a sender matching more than
                        // one type gets each update.
                        if (realSender is AlfaView)
                        {
                            (realSender as AlfaView).SetRoleEditSearchValue(e.ButtonId, (AlfaReference)cSel);
                        }
                        if (realSender is SelectorBasedObjectView)
                        {
                            (realSender as SelectorBasedObjectView).SetBaseReference(cSel);
                            e.NeedRescan = true;
                        }

                        // For a data set, a rescan is requested only when the event has no pending
                        // event.
                        if (realSender is AlfaPresentationDataSet realSenderDS)
                        {
                            ((AlfaPresentationDataSet)(realSenderDS)).SetSelectorResult(e, arArr);
                            e.NeedRescan = e.NeedRescan = e.PendingEvent == null;
                        }
                        break;
                    }
                default:
                    {
                        base.HandleEvent(e);
                        break;
                    }
            }
        }
    }
}
