/*
 * Runs one edit session over either a single editor view or a multi-step wizard. Start opens the
 * view or wizard, plus a transaction when the button is transactional. Next and Previous commit
 * the current record and load another. Close and Cancel validate, then commit or roll back and set
 * the follow-up navigation. Wizard movement events commit editable steps and check
 * post-conditions. HandleEvent is the single entry point: it often rewrites e.Type and calls
 * itself, while continueEvent, wizardState, bCreateMode and wizardInstance carry state from one
 * event to the next.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DataActionRules;
using PrideRen.DesignSupport;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor;
using MibeNor.Model;
using MibeNor.Model.Response;
using ObveVo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen.PresentationEventHandlers
{
    /// <summary>
    /// EditObject event handler
    /// </summary>
    public class AlfaPresentationHandlerEdit : AlfaPresentationHandler
    {
        /// <summary>
        /// Same manager object that is passed to the base constructor, kept with its concrete type;
        /// in this class it is used only to build the logout model in the Close path.
        /// </summary>
        private AlfaPresentationManager _aMngr;
        /// <summary>
        /// Wizard read only mode
        /// </summary>
        protected bool bReadOnly;

        /// <summary>
        /// edit instance
        /// </summary>
        protected AlfaInstance wizardInstance;

        /// <summary>
        /// using for wizard steps, that apply to new objects
        /// </summary>
        protected bool bCreateMode;

        /// <summary>
        /// current event
        /// </summary>
        protected PresentationEvent continueEvent;

        /// <summary>
        /// save source(create new ...) event
        /// </summary>
        protected PresentationEvent oldModalEvent;

        /// <summary>
        /// state seq
        /// </summary>
        protected WizardState wizardState;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="aMngr"></param>
        public AlfaPresentationHandlerEdit(AlfaPresentationManager aMngr) : base(aMngr)
        {
            _aMngr = aMngr;
        }

        /// <summary>
        ///  flag: is handler working over wizard
        /// </summary>
        public override bool IsWizardHandler
        {
            // DS_CellNavigation branches on this to decide which popup to remove after the base
            // handling.
            get { return presObject is AlfaWizard; }
        }

        /// <summary>
        /// Rescans data quality and indicators only for a top-level view, meaning one whose Parent
        /// is null. Any exception is written to the debug log and swallowed, so a failed rescan
        /// does not abort the edit that triggered it.
        /// </summary>
        private void ExecuteRescanDataQualityRulesBaseObjectAfterEdition(AlfaView aView)
        {
            try
            {
                // A null view is ignored rather than treated as an error.
                if (aView == null) return;
                if (aView.Parent == null)
                {
                    if (!(aView.Activator is AlfaPresentationDataSet childView) ||
                        childView == null)
                    {
                        AlfaPresentationDataSet presentationDataSet = aView.Activator as AlfaPresentationDataSet;
                        RescanDataQualityAndIndicatorsForPresentationObject(presentationDataSet);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its message and is not rethrown.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Startup, ex.Message, ex);
            }
        }

        /// <summary>
        /// Uses the same view and parent guards as the data-quality variant but rescans flex
        /// indicators. This happens only when the view has a non-empty base reference, and any
        /// failure is logged and swallowed.
        /// </summary>
        private void ExecuteRescanIndicatorsFlexBaseObjectAfterEdition(AlfaView aView)
        {
            try
            {
                if (aView == null) return;
                if (aView.Parent == null)
                {
                    if (!(aView.Activator is AlfaPresentationDataSet childView) || childView == null)
                    {
                        if (!AlfaReference.IsNullOrEmpty(aView.BaseReference))
                        {
                            aView.RescanIndicatorsFlexBaseObject();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Startup, ex.Message, ex);
            }
        }

        /// <summary>
        /// handle event
        /// </summary>
        /// <param name="e"></param>
        public override void HandleEvent(PresentationEvent e)
        {
            // Recorded before dispatch. The recursive HandleEvent calls below pass the same e
            // object, so curEvent still points to it after a case rewrites e.Type.
            curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    {
                        // Start needs both ActionInfo and Button, because the read-only state of
                        // the whole session is taken from Button.Transaction.
                        if (e.ActionInfo == null)
                            throw new PrideRenException(Tr.Translate("ActionInfo has not been defined."));
                        if (e.ActionInfo.Button == null)
                            throw new PrideRenException(Tr.Translate("ActionInfo.Button has not been defined."));
                        // A button without Transaction opens the session read-only. No transaction
                        // is started, Close skips data action rules and the commit, and
                        // Next/Previous are refused.
                        bReadOnly = !e.ActionInfo.Button.Transaction;

                        // A transaction is started only when iTrans is zero, so a Start that
                        // arrives while one is open reuses it.
                        if (!bReadOnly && iTrans == 0)
                            StartTransactionIfAny(e);

                        PreprocessEvent(e);

                        manager.WorkflowHandler.CompleteEditInstance(e.ActionInfo.Instance);            // Workflow service hook

                        // An editor must be named either by the View string or by a ViewDef. An
                        // empty View with no ViewDef cannot be opened.
                        if ((e.ActionInfo.View == "") && (e.ActionInfo.ViewDef == null))
                            throw new AlfaEditorNotDefinedException();

                        // Unless the alias server options allow it, pressing Edit on the signed-in
                        // user's own object is refused. The class ids and the reference texts must
                        // both match for the block to apply.
                        if (!ms.Alias.ServerOptions.EnableChangesToOwnAuthorization &&
                            e.ActionInfo.Button != null &&
                            e.ActionInfo.Button.Name == "Edit" &&
                            ms.User != null)
                        {
                            AlfaReference refUser = ms.User.Reference;
                            if (e.ActionInfo.Reference.ClassId == refUser.ClassId &&
                                refUser.ToString() == e.ActionInfo.Reference.ToString())
                            {
                                throw new PrideRenException(AlfaCore.Tr.Translate("The current user's permissions cannot be edited."));
                            }
                        }


                        // Any failure while opening the view or wizard rolls back the transaction
                        // (commit flag false) and rethrows, so a failed Start does not leave an
                        // open transaction.
                        try
                        {
                            // Setting opens a wizard over the instance. When the active
                            // transaction reports the reference as new, the wizard runs in create
                            // mode, which requires an editable first step and deletes the object
                            // on cancel.
                            if (e.SubType == ButtonOperation.Setting)
                            {
                                AlfaMemTransaction tr = ms.GetActiveTransaction();
                                if (tr != null && tr.IsInstanceNew(e.ActionInfo.Reference))
                                    bCreateMode = true;
                                wizardInstance = e.ActionInfo.Instance;
                                StartWizard(e);
                            }

                            else if (e.SubType == ButtonOperation.Customize)
                            {
                                // Customize opens the wizard in a test mode, in which
                                // GetInstanceForEdit loads no instances.
                                e.TestMode = AlfaViewTestMode.CustomizeWizard;
                                StartWizard(e);
                            }
                            else
                            {
                                // Every other subtype shows a plain editor view.
                                e.Type = PresentationEventType.Editor_Show;
                                CreateEditView(e);
                            }

                            // Stores the opening event. Close, Cancel and the wizard completion
                            // later copy it back into e with e.Set(modalEvent, false).
                            SetModalEvent(e);
                        }
                        catch (Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Startup, ex.Message, ex);
                            EndTransaction(false, false);
                            throw;
                        }
                        return;
                    }

                case PresentationEventType.Editor_Next:
                    {
                        // Moving between records commits one transaction and opens the next, so
                        // these operations need a transactional session.
                        if (bReadOnly)
                            throw new PrideRenException(Tr.Translate("System Error: Can't use Next/Previous operations in non transactional environment."));
                        AlfaView aView = (AlfaView)e.Sender;
                        e.CurrentObject = aView;
                        // At the last record Next behaves like OK: the event is re-dispatched as
                        // Editor_Close, which validates, commits and closes.
                        if (!aView.HasNextBaseReference)
                        {
                            e.Type = PresentationEventType.Editor_Close;
                            HandleEvent(e);
                            return;
                        }
                        // If validation fails, e has already been rewritten into a
                        // validation-error or message event, and the current transaction stays
                        // open so the user can correct the record.
                        if (!CompleteEditOperation(e))
                            return;

                        // The order matters. The current record is committed, the next reference
                        // is read from the view, and only then is a fresh transaction opened to
                        // load that record for update.
                        EndTransaction(true, false);
                        AlfaReference refNext = aView.GetNextBaseReference();
                        StartTransaction();

                        AlfaInstanceAccessor ia = new AlfaInstanceAccessor(ms);
                        // The view definition's CheckRights decides whether access rights are
                        // checked when the instance is loaded for edit.
                        AlfaInstance instNext = ia.GetInstanceForEdit(refNext, aView.ViewDef.CheckRights);
                        // If the load fails, the fresh transaction is rolled back and the event is
                        // stopped before the error text, including ia.Error, is thrown.
                        if (instNext == null)
                        {
                            EndTransaction(false, false);
                            e.Stop = true;
                            throw new QuanoLix.AlfaSolutionException(Tr.Translate("Cannot edit the instance: ") + ia.Error);
                        }
                        // Rebinds the same view to the newly loaded instance instead of creating a
                        // new view.
                        aView.ResetBaseReference(instNext.Reference);
                        return;
                    }

                case PresentationEventType.Editor_Previous:
                    {
                        if (bReadOnly)
                            throw new PrideRenException(Tr.Translate("System Error: Can't use Next/Previous operations in non transactional environment."));
                        AlfaView aView = (AlfaView)e.Sender;
                        e.CurrentObject = aView;
                        // Unlike Next, there is no boundary check on the previous reference here.
                        // Otherwise the same validate, commit, reload and rebind sequence runs.
                        if (!CompleteEditOperation(e))
                            return;

                        EndTransaction(true, false);
                        AlfaReference refPrev = aView.GetPreviousBaseReference();
                        StartTransaction();

                        AlfaInstanceAccessor ia = new AlfaInstanceAccessor(ms);
                        AlfaInstance instPrev = ia.GetInstanceForEdit(refPrev, aView.ViewDef.CheckRights);

                        if (instPrev == null)
                        {
                            EndTransaction(false, false);
                            e.Stop = true;
                            throw new QuanoLix.AlfaSolutionException(Tr.Translate("Cannot edit the instance: ") + ia.Error);
                        }
                        aView.ResetBaseReference(instPrev.Reference);
                        return;
                    }

                case PresentationEventType.Editor_Close_CheckTrToPrimary:
                    {
                        // e.Arg tells whether automatically translated strings were changed. When
                        // it is false, no question is asked and the switch ends without closing.
                        bool isChanged = (bool)e.Arg;
                        AlfaView aView = (AlfaView)e.CurrentObject;
                        if (!isChanged)
                            break;

                        // Parks a copy of the event, typed as Editor_Close with the original
                        // payload and result. Editor_TrToPrimaryMessage_Close replays it once the
                        // user has answered the question.
                        continueEvent = new PresentationEvent(e);
                        continueEvent.CopyEventPayload(e);
                        continueEvent.Type = PresentationEventType.Editor_Close;
                        continueEvent.Result = e.Result;

                        EventMessageArray emAray = new EventMessageArray();
                        string msg = Tr.Translate("You have changed strings that have been automatically translated.\r\n Do you want to propagate these changes and trigger the automated translation for all other languages? This is recommended only if the change was not a minor correction to the translation.");
                        emAray.Add(new EventMessage(msg, MessageType.Question, MessageBoxButtons.YesNo, ""));

                        if (emAray != null && emAray.Count > 0)
                        {
                            // e is turned into a yes/no question dialog and the handler returns;
                            // the editor stays open until the answer arrives.
                            e.Type = PresentationEventType.Editor_TrToPrimaryMessage_Show;
                            e.EventMessages = emAray;
                            return;
                        }
                        break;
                    }

                case PresentationEventType.Editor_Close:
                case PresentationEventType.Editor_Cancel:
                    {
                        // Read before e is overwritten with the modal event data, because the
                        // popup that has to be removed is the one that sent Close.
                        string senderId = e.SenderId;
                        bool isClose = e.Type == PresentationEventType.Editor_Close;
                        bool isFromGdv = false;

                        // A contextInfo payload value of "GDV" enables the guided data view
                        // navigation further down; any other value, or no contextInfo, leaves it
                        // off.
                        if (e.EventPayload["contextInfo"] is JToken contextInfo)
                        {
                            var value = contextInfo.Value<string>();
                            isFromGdv = value == "GDV";
                        }
                        // A pending event on the modal event is dropped on Cancel and kept on
                        // Close. For example, Cancel with a pending event sets it to null, while
                        // Close leaves it unchanged.
                        modalEvent.PendingEvent = !isClose && modalEvent.PendingEvent != null ? null : modalEvent.PendingEvent;
                        // e takes over the modal event's data and is then normalised to
                        // Editor_Close, with Arg true when changes are kept and false when they
                        // are discarded.
                        e.Set(modalEvent, false);
                        e.Type = PresentationEventType.Editor_Close;
                        e.Arg = isClose;
                        if (isClose)
                        {
                            // Control values are copied into the instance before validation, so
                            // the checks see what the user typed.
                            manager.PutControlValues(CurrentEditorView, e);

                            // A read-only editor opened for customizing skips validation. In all
                            // other Close cases, a failed CompleteEditOperation returns with e
                            // already turned into the error message, and nothing is committed.
                            var isCustomizeMode = bReadOnly && (e.TestMode == AlfaViewTestMode.CustomizeEditor || e.TestMode == AlfaViewTestMode.CustomizeCustomEditor);
                            if (!isCustomizeMode && !CompleteEditOperation(e))
                                return;
                        }

                        // A read-only session has no transaction, so data action rules, commit and
                        // rescans are all skipped.
                        if (!bReadOnly)
                        {
                            // Data action rules are attached to the transaction before
                            // EndTransaction so that the commit can carry them. On Cancel nothing
                            // is attached.
                            SetDataActionRulesExecInfoInTransaction(
                                isClose,
                                e.ActionInfo.ClassOperationEndInfo
                                );

                            // Commits on Close and rolls back on Cancel. The second argument is
                            // true here, unlike in the Next/Previous and wizard-close paths.
                            EndTransaction(isClose, true);

                            if (isClose)
                            {
                                // Data quality and indicators are rescanned only after a commit,
                                // since a rollback changes nothing stored.
                                RescanDataQualityAndIndicatorsForBaseObject();
                            }
                        }

                        // If the workflow hook fails, e becomes a stop message and the switch is
                        // left. That skips the recent-object entry, post-operation clearing,
                        // after-edit event, license handling and popup removal.
                        try
                        {
                            manager.WorkflowHandler.AfterEditInstance(e.ActionInfo.Instance, isClose);                  // Workflow service hook
                        }
                        catch (Exception ex)
                        {
                            e.Type = PresentationEventType.Editor_Message_Show;
                            MessageType mt = MessageType.Stop;
                            e.EventMessage = new EventMessage(ex.Message, mt, MessageBoxButtons.OK, "");
                            break;
                        }

                        SaveAsRecentObject(e.ActionInfo.Reference);

                        // The post operation is kept only when the next operation is Open; every
                        // other next operation clears it.
                        if (e.ActionInfo.NextOperation != ButtonOperation.Open)
                            ClearPostOperation(e);

                        if (e.ActionInfo.ExecuteOnAfterEdit)
                        {
                            ExecuteAfterEditEvent(e, isClose);
                        }

                        SetNeedRescan(e);

                        if (LicenseState != null)
                            LicenseState = null;

                        CompleteLicenseOperation(e);
                        // The popup of the editor that sent the event is removed from the client.
                        e.ResponseParts.Add(new RemovePopupModel { SenderId = senderId });

                        e.Stop = true;

                        // A cancelled edit ends with event type None. A closed one keeps
                        // Editor_Close unless the edited object is a bookmark or a folder, which
                        // turns it into RecreatePageModel.
                        if (!isClose)
                        {
                            e.Type = PresentationEventType.None;
                        }
                        else
                        {
                            CheckNeedRecreatePageModel(e);
                        }

                        // After a Close that came from a guided data view, and when the editor
                        // names an optional guided data view, the next operation becomes Navigate.
                        // The target is normally that guided data view.
                        if (isClose && isFromGdv && !CurrentEditorView.OptionalGuidedDataView.IsEmptyOrNull())
                        {
                            e.ActionInfo.NextOperation = ButtonOperation.Navigate;
                            if (manager.WorkflowHandler.IsActive)
                            {
                                var step = manager.WorkflowHandler.GetCurrentStep();
                                var workflow = manager.WorkflowHandler.GetCurrentInfo();
                                // The fallback to the guided data view applies if any one of these
                                // holds: there is no step, the step template has no target GDV,
                                // the step is not for a new artifact, there is no workflow info,
                                // or the workflow was not started for a new object.
                                if (step == null || step.Template.TargetGDV.IsEmptyOrNull() || !step.NewArtifact || workflow == null || !workflow.StartForNewObject)
                                {
                                    e.ActionInfo.View = AlfaObjectDef.CreateViewLink(AlfaViewType.GuidedDataView, CurrentEditorView.OptionalGuidedDataView);
                                    return;
                                }

                                // Otherwise navigation goes to the content area of the workflow
                                // step class, showing the current step, and the workflow handler
                                // is deactivated.
                                var contentArea = ms.Solution.GetClassContentArea(AlfaWorkflowStep.CLASS_NAME);
                                e.ActionInfo.View = AlfaObjectDef.CreateViewLink(AlfaViewType.ContentArea, contentArea);
                                e.ActionInfo.Reference = step.Reference;
                                manager.WorkflowHandler.IsActive = false;

                                return;
                            }
                            e.ActionInfo.View = AlfaObjectDef.CreateViewLink(AlfaViewType.GuidedDataView, CurrentEditorView.OptionalGuidedDataView);
                            return;
                        }

                        // When editing was opened from the masthead with the New button, the modal
                        // event's action info is reused, and post-navigation to the object is
                        // requested.
                        if (isClose && (ModalEvent.Sender is AlfaMastheadClient))
                        {
                            if ("New".Equals(modalEvent.ActionInfo?.Button?.Name))
                            {
                                e.ActionInfo = modalEvent.ActionInfo;
                                e.ActionInfo.PostNavigation = true;
                            }
                        }

                        // For the start-assistant button, any type other than Editor_Close builds
                        // the logout model. For example, a cancel has set e.Type to None above,
                        // and a bookmark close has set RecreatePageModel.
                        if (e.ActionInfo.Name == DesignContextDefinitions.StartAssistantButtonName)
                        {
                            if(e.Type != PresentationEventType.Editor_Close)
                            {
                                _aMngr.CreateLogoutModel(e);
                                return;
                            }
                        }
                        break;
                    }

                case PresentationEventType.Editor_Message_Close:
                    {
                        // Closing a message only sends an empty response; the session, transaction
                        // and parked events are left untouched.
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        return;
                    }

                case PresentationEventType.Wizard_Reset:
                    {
                        AlfaWizard wizard = (AlfaWizard)presObject;
                        AlfaWizardStep step = wizard.CurrentStep;
                        // Reset always asks for a rescan. Only an editable step of an existing
                        // object also reloads its instance.
                        e.NeedRescan = true;
                        if (bCreateMode || !wizard.IsEditorStep || step.IsReadOnly)
                            break;

                        // Pending changes of the step are discarded before GetInstanceForEdit
                        // reads the instance again in a new transaction.
                        EndTransaction(false, false);

                        GetInstanceForEdit(e, step);

                        wizard.RescanObject();
                        return;
                    }

                case PresentationEventType.Wizard_For_Inplace_Control_Close:
                    {
                        AlfaWizard aWizard = presObject as AlfaWizard;
                        if (aWizard != null)
                        {
                            var step = aWizard.CurrentStep;
                            // Values are saved only when a transaction is active and the current
                            // step is not a decision tree.
                            bool needSaveVal = ms.GetActiveTransaction() != null && step.StepType != AlfaWizardStepType.DecisionTree;
                            // Parked here so that a later message-close event can resume the
                            // close.
                            continueEvent = new PresentationEvent(e);
                            continueEvent.CopyEventPayload(e);
                            if (needSaveVal)
                            {
                                if (!CompleteEditOperation(e))
                                    return;

                                EndTransaction(true, false);
                            }

                            // If the post-conditions fail, e carries their outcome and the wizard
                            // stays open.
                            if (!aWizard.CheckPostConditions(e))
                                return;
                        }
                        // Finishes through the regular Wizard_Close path, with Arg true meaning
                        // finish rather than cancel.
                        e.Type = PresentationEventType.Wizard_Close;
                        e.Arg = true;
                        HandleEvent(e);
                        return;
                    }
                case PresentationEventType.Wizard_Forward_CheckTrToPrimary:
                case PresentationEventType.Wizard_Back_CheckTrToPrimary:
                case PresentationEventType.Wizard_NavigateToItem_CheckTrToPrimary:
                    {
                        var aWizard = (AlfaWizard)presObject;
                        AlfaWizardStep step = aWizard.CurrentStep;

                        continueEvent = new PresentationEvent(e);
                        continueEvent.CopyEventPayload(e);

                        // Maps each check event to the movement it guards. For example,
                        // Wizard_Back_CheckTrToPrimary falls to the last branch and becomes
                        // Wizard_Back.
                        if (continueEvent.Type == PresentationEventType.Wizard_NavigateToItem_CheckTrToPrimary)
                            continueEvent.Type = PresentationEventType.Wizard_NavigateToItem;
                        else if (continueEvent.Type == PresentationEventType.Wizard_Forward_CheckTrToPrimary)
                            continueEvent.Type = PresentationEventType.Wizard_Forward;
                        else
                            continueEvent.Type = PresentationEventType.Wizard_Back;

                        continueEvent.Result = e.Result;

                        EventMessageArray emAray = new EventMessageArray();
                        string msg = Tr.Translate("You have changed strings that have been automatically translated.\r\n Do you want to propagate these changes and trigger the automated translation for all other languages? This is recommended only if the change was not a minor correction to the translation.");
                        emAray.Add(new EventMessage(msg, MessageType.Question, MessageBoxButtons.YesNo, ""));

                        if (emAray != null && emAray.Count > 0)
                        {
                            // Wizard_TrToPrimaryMessage_Close sets wizardState to Continue and
                            // replays the parked movement once the user answers.
                            e.Type = PresentationEventType.Wizard_TrToPrimaryMessage_Show;
                            e.EventMessages = emAray;
                            return;
                        }
                        break;
                    }

                case PresentationEventType.Wizard_Forward:                                      // Go next
                case PresentationEventType.Wizard_Back:                                         // Go back
                case PresentationEventType.Wizard_NavigateToItem:                               // Navigate through steps
                    {
                        var senderId = e.SenderId;
                        ms.RightsManager.ClearShortTermHash();
                        AlfaWizard wizard = (AlfaWizard)presObject;
                        // The return value is checked, although the shown implementation never
                        // returns false.
                        if (!PreprocessWizardMovementEvent(wizard, e))
                            return;

                        AlfaWizardStep step = wizard.CurrentStep;
                        // For NavigateToItem, ButtonId holds the target step index. On step 3, for
                        // example, "1" becomes Wizard_Back and "5" becomes Wizard_Forward. The
                        // values "-1" and "3", or a non-numeric id, end handling without any
                        // response part.
                        if (e.Type == PresentationEventType.Wizard_NavigateToItem)
                        {
                            int n;
                            if (Int32.TryParse(e.ButtonId, out n))
                            {
                                if (n == -1) return;
                                int cur = wizard.GetCurrentStepIndex();
                                if (cur == n) return;
                                if (n < cur) e.Type = PresentationEventType.Wizard_Back;
                                else e.Type = PresentationEventType.Wizard_Forward;
                            }
                            else
                                return;
                        }

                        // Leaving a decision-tree node updates its state manager. When this takes
                        // an existing object out of the tree, the unique key is checked before
                        // anything is committed.
                        if (step.StepType == AlfaWizardStepType.DecisionTree)
                        {
                            DecisionTreeStateManager stateMgr = (DecisionTreeStateManager)step.Tag;
                            stateMgr.LeaveNode(wizardInstance, e.Type);
                            if (!stateMgr.IsInTree          // for the second time into the DT
                                && !bCreateMode)
                            {
                                wizard.CheckUniqueKey();
                                if (wizard.IsError)
                                {
                                    // The movement is parked so that Wizard_Message_Close can
                                    // replay it after the error has been acknowledged.
                                    continueEvent = new PresentationEvent(e);
                                    continueEvent.CopyEventPayload(e);
                                    EventMessage em2 = new EventMessage(wizard.ErrorMessage, MessageType.Error, MessageBoxButtons.OK, "");
                                    e.Arg = em2;
                                    e.ActionInfo = new AlfaActionInfo();
                                    e.ActionInfo.Message = em2.Message;
                                    e.Type = PresentationEventType.Wizard_Message_Show;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Any step other than a decision tree ends create mode for the rest of
                            // the wizard, both here and on the wizard itself.
                            bCreateMode = false;
                            wizard.IsCreateMode = bCreateMode;
                        }

                        continueEvent = new PresentationEvent(e);
                        continueEvent.CopyEventPayload(e);

                        // Decision-tree steps and sessions without an active transaction skip
                        // validation and commit.
                        bool needSaveVal = ms.GetActiveTransaction() != null && step.StepType != AlfaWizardStepType.DecisionTree;
                        if (needSaveVal)
                        {
                            if (!CompleteEditOperation(e))
                                return;

                            bool isEditStep = wizard.IsEditorStep;

                            // Without DoCheckInTransaction the step's changes are committed at
                            // once. With it, the commit waits until after the post-condition check
                            // below.
                            if (!wizard.WizardDef.DoCheckInTransaction)
                            {
                                EndTransaction(true, isEditStep);
                            }

                            // The rescan follows the validation and any immediate commit, so it
                            // reflects the step that was just left.
                            RescanDataQualityAndIndicatorsForBaseObject();
                        }

                        // Once the user has confirmed a message, wizardState is Continue and the
                        // post-conditions are not checked a second time.
                        if (wizardState != WizardState.Continue && !wizard.CheckPostConditions(e))
                            return;

                        // With DoCheckInTransaction the commit waits until after the
                        // post-condition check, so a failing TorlafenTACondition surfaces here as
                        // a TorlafenSolutionException instead of at the earlier EndTransaction.
                        if (needSaveVal && wizard.WizardDef.DoCheckInTransaction)
                        {
                            try
                            {
                                bool isEditStep = wizard.IsEditorStep;
                                EndTransaction(true, isEditStep);
                            }
                            catch (AlfaSolutionException alEx)
                            {
                                // Only a failing post-condition is turned into a message. Any
                                // other solution exception, or one without a condition subject, is
                                // rethrown.
                                AlfaTACondition postCondition = alEx.Subject as AlfaTACondition;
                                if (postCondition != null)
                                {
                                    iTrans++; //so that the EndTransaction will be called again when the Wizard_Message_Close fires

                                    e.Type = PresentationEventType.Wizard_Message_Show;
                                    EventMessage msg = new EventMessage(Tr.TranslateMM(postCondition.Message), MessageType.Error, MessageBoxButtons.OK);

                                    // A Desirable condition becomes a Yes/No warning that lets the
                                    // user go on. Every other presence stays a blocking error with
                                    // only OK.
                                    if (postCondition.Presence == AlfaWizardCheckType.Desirable)
                                    {
                                        msg.MessageType = MessageType.Warning;
                                        msg.Caption = Tr.Translate("Warning");
                                        msg.Buttons = MessageBoxButtons.YesNo;
                                        msg.Conclusion = Tr.Translate("Would you like to proceed with the wizard (Yes) or correct the problem (No)?");
                                    }

                                    e.EventMessages = new EventMessageArray();
                                    e.EventMessages.Add(msg);
                                    // Leaves the switch with the message. The movement parked
                                    // above in continueEvent is replayed by Wizard_Message_Close
                                    // if the user chooses to proceed.
                                    break;
                                }

                                throw;
                            }
                        }

                        // Reset after a successful move, so the next movement checks
                        // post-conditions again.
                        wizardState = WizardState.Normal;

                        // The post actions of the step being left run only after its data has been
                        // committed and checked.
                        wizard.ExecuteStepActions(step, AlfaWizardOperation.Next, step.PostActions);        // execute event actions

                        manager.WorkflowHandler.CompleteWizardFirstStep();                                // Workflow service hook
                        
                        // If no steps are left, act as if the users clicked the Finish button and close the wizard
                        // Fixes: TORLAFEN-2830
                        if (e.Type == PresentationEventType.Wizard_Forward && !wizard.HasNextStep())
                        {
                            e.Type = PresentationEventType.Wizard_Close;
                            e.Arg = true;
                            HandleEvent(e);
                            return;
                        }
 
                        // Preprocessing can make the wizard close or produce a message, and both
                        // are checked before the next step is entered.
                        wizard.PreprocessEvent(e);

                        if (wizard.MustClose)
                        {
                            e.Type = PresentationEventType.Wizard_Close;
                            e.Arg = true;
                            HandleEvent(e);
                            return;
                        }

                        if (e.EventMessage != null)
                        {
                            e.Type = PresentationEventType.Wizard_Message_Show;
                            return;
                        }

                        // The target step's instance is loaded in a new transaction when the step
                        // is editable, and is only read otherwise.
                        var nextStep = wizard.TargetStep;
                        if (nextStep != null)
                        {
                            GetInstanceForEdit(e, nextStep);
                        }
                        wizard.ExecuteEvent(e);

                        // The whole dialog model is rebuilt from the wizard and sent along with
                        // the removal of the sender's popup.
                        var allresults = manager.GetModelFactory<EditDialogFactory>().Create(this.presObject);
                        e.ResponseParts.Add(allresults);
                        e.ResponseParts.Add(new RemovePopupModel { SenderId = senderId });
                        return;
                    }

                case PresentationEventType.Wizard_Cancel:
                    {
                        // Cancel finishes as a close without commit. Masthead New post-navigation
                        // follows only when the object can still be found after the cancel.
                        CompleteWizardOpteration(e, false);

                        AlfaMastheadClient masthead = ModalEvent.Sender as AlfaMastheadClient;
                        if (masthead == null)
                            break;

                        if ("New".Equals(modalEvent.ActionInfo?.Button?.Name) && masthead.ModelSource.GetActualInstance(modalEvent.ActionInfo.Reference) != null)
                        {
                            e.ActionInfo = modalEvent.ActionInfo;
                            e.ActionInfo.PostNavigation = true;
                        }
                        break;
                    }

                case PresentationEventType.Wizard_Close:
                    {
                        // Arg is true for Finish and false for cancel. Both run
                        // CompleteWizardOpteration, but masthead post-navigation follows only
                        // Finish.
                        bool isClose = (bool)e.Arg;
                        CompleteWizardOpteration(e, isClose);
                        if (!isClose)
                            break;

                        AlfaMastheadClient masthead = ModalEvent.Sender as AlfaMastheadClient;
                        if (masthead == null)
                        {
                            break;
                        }

                        if ("New".Equals(modalEvent.ActionInfo?.Button?.Name))
                        {
                            e.ActionInfo = modalEvent.ActionInfo;
                            e.ActionInfo.PostNavigation = true;
                        }

                        break;
                    }

                case PresentationEventType.Wizard_TrToPrimaryMessage_Close:
                    {
                        AlfaWizard aWizard = (AlfaWizard)presObject;
                        bool response = (bool)e.Arg;
                        // Continue makes the replayed movement skip the post-condition check,
                        // because the user has already answered.
                        wizardState = WizardState.Continue;
                        aWizard.CurrentView.TranslateToPrimary_Current = response;  // update elements set

                        // The parked movement is copied back into e with its result and argument,
                        // then cleared before the re-dispatch so it cannot be replayed twice.
                        if (continueEvent != null)
                        {
                            e.Set(continueEvent, true);
                            e.Result = continueEvent.Result;
                            e.Arg = continueEvent.Arg;
                            continueEvent = null;
                            HandleEvent(e);
                        }
                        return;
                    }

                case PresentationEventType.Editor_TrToPrimaryMessage_Close:
                    {
                        // Works like the wizard variant but leaves wizardState alone. The replayed
                        // event is the parked Editor_Close.
                        AlfaView aView = (AlfaView)presObject;
                        bool response = (bool)e.Arg;
                        aView.TranslateToPrimary_Current = response;  // update elements set
                        if (continueEvent != null)
                        {
                            e.Set(continueEvent, true);
                            e.Result = continueEvent.Result;
                            e.Arg = continueEvent.Arg;
                            continueEvent = null;
                            HandleEvent(e);
                        }
                        return;
                    }

                case PresentationEventType.Wizard_Message_Close:
                    {
                        AlfaWizard wizard = (AlfaWizard)presObject;
                        // Arg holds the user's answer. True, meaning OK or Yes, resumes the parked
                        // movement.
                        bool response = (bool)e.Arg;

                        if (response)
                            wizardState = WizardState.Continue;
                           
                        if (response && continueEvent != null)
                        {
                            e.Set(continueEvent, true);
                            continueEvent = null;
                            e.Arg = response;

                            // With DoCheckInTransaction the transaction whose commit failed on a
                            // post-condition is still open, because iTrans was raised for it. If
                            // its RollbackTransactionIfFailed is off, the conditions are cleared
                            // and it is committed before the movement is replayed.
                            if (wizard.WizardDef.DoCheckInTransaction)
                            {
                                AlfaMemTransaction tr = ms.GetActiveTransaction();
                                if (tr != null && !tr.RollbackTransactionIfFailed)
                                {
                                    tr.PostConditions.Clear();
                                    tr.RollbackTransactionIfFailed = true;
                                    EndTransaction(response, false);
                                }
                            }

                            HandleEvent(e);
                            return;
                        }

                        // On No, the parked event is restored but not handled, so the wizard stays
                        // on its step. A parked Wizard_Close is turned into Wizard_Forward, and
                        // only an empty response is sent.
                        e.Set(continueEvent, true);
                        continueEvent = null;
                        if (e.Type == PresentationEventType.Wizard_Close)
                            e.Type = PresentationEventType.Wizard_Forward;

                        // When an editable step was already committed outside
                        // DoCheckInTransaction, a new transaction is started and the instance is
                        // re-registered for update, so the user can go on correcting the step.
                        if (wizard.IsEditorStep && !wizard.CurrentStep.IsReadOnly && !wizard.WizardDef.DoCheckInTransaction)
                        {
                            StartTransaction();
                            AlfaMemTransaction tr = ms.GetActiveTransaction();
                            wizardInstance = tr.RegisterInstanceForUpdate(wizardInstance);
                            wizard.CurrentView.DeepRescan();                    // to put instance into view
                        }

                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        return;
                    }

                case PresentationEventType.Wizard_CancelStepMessage_Close:
                    {
                        AlfaWizard wizard = (AlfaWizard)presObject;

                        // On Yes, the cancel parked by CompleteWizardOpteration is re-dispatched
                        // with its payload and result.
                        if ((bool)e.Arg && continueEvent != null)
                        {
                            e.Set(continueEvent, true);
                            e.CopyEventPayload(continueEvent);
                            e.Result = continueEvent.Result;
                            continueEvent = null;
                            HandleEvent(e);
                            return;
                        }

                        // Otherwise the wizard stays open, the restored type is switched from
                        // Wizard_Close to Wizard_Forward, and an empty response is sent.
                        e.Set(continueEvent, true);
                        e.CopyEventPayload(continueEvent);
                        e.Result = continueEvent.Result;
                        continueEvent = null;
                        if (e.Type == PresentationEventType.Wizard_Close)
                            e.Type = PresentationEventType.Wizard_Forward;

                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        return;
                    }

                case PresentationEventType.DS_CellNavigation:
                    {
                        // Inside a wizard, the base handles the navigation first. A popup is then
                        // removed only when the sender is a dataset with a wizard parent, and the
                        // id used is that dataset view's.
                        if (IsWizardHandler)
                        {
                            e.Stop = true;
                            base.HandleEvent(e);
                            string senderId = e.SenderId;
                            if (e.Sender != null)
                            {
                                AlfaPresentationDataSet ds = e.Sender as AlfaPresentationDataSet;
                                if (ds != null &&
                                    ds.HasWizardParent())
                                {
                                    senderId = ds.View.Id;
                                    e.ResponseParts.Add(new RemovePopupModel { SenderId = senderId });
                                }
                            }
                            return;
                        }
                        // Outside a wizard, the presented object's popup is removed, if there is
                        // one, before the base handling.
                        e.Stop = true;
                        if (this.presObject != null)
                            e.ResponseParts.Add(new RemovePopupModel { SenderId = this.presObject.Id });

                        base.HandleEvent(e);
                        return;
                    }

                case PresentationEventType.Editor_Reset:
                    // Editor_Reset leaves the switch without any change or response part.
                    break;

                default:
                    {
                        base.HandleEvent(e);                                        // base handling
                        break;
                    }
            }
        }

        /// <summary>
        /// Acts only on a committing close that has end info. It collects the data actions for the
        /// class and operation of the end info. When at least one exists, the active transaction's
        /// execution list is replaced by a single entry whose base object is the edited instance.
        /// </summary>
        private void SetDataActionRulesExecInfoInTransaction(
            bool bRes,
            ClassOperationEndInfo endInfo)
        {
            if (bRes && endInfo != null)
            {
                List<DataAction> dataActions = ms.DataActionManager.GetDataActionsForClassOperation(
                    endInfo?.Class.Name,
                    endInfo?.Operation.Name
                    );

                if (dataActions.Count > 0)
                {
                    DataActionRulesExecutionInfo ei = new DataActionRulesExecutionInfo()
                    {
                        DataActions = dataActions,
                        BaseObject = endInfo.Instance.Reference
                    };

                    // A new list is assigned, so any entries already on the transaction are
                    // replaced rather than extended.
                    ms.GetActiveTransaction().DataActionRulesExecInfos =
                        new List<DataActionRulesExecutionInfo>() { ei };
                }
            }
        }

        /// <summary>
        /// Pre actions (save cell values)
        /// </summary>
        /// <param name="wizard"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        protected bool PreprocessWizardMovementEvent(AlfaWizard wizard, PresentationEvent e)
        {
            // Copies the current step's control values into the instance only when the wizard asks
            // for it. The method returns true in every case.
            if (wizard.ShouldSaveValues)
            {
                manager.PutControlValues(wizard.CurrentView, e);
            }
            return true;
        }

        /// <summary>
        /// Init CreateEditView method base on PresentationEvent
        /// </summary>
        /// <param name="e"></param>
        protected void CreateEditEvent(PresentationEvent e)
        {
            // Turns e into a Start event whose subtype toggles. Edit becomes Setting, which opens
            // a wizard, and any other subtype becomes Edit. For example, Setting becomes Edit and
            // Edit becomes Setting.
            e.Type = PresentationEventType.Start;
            if (e.SubType == ButtonOperation.Edit)
            {
                e.SubType = ButtonOperation.Setting;
                e.ActionInfo.SetOperation(ButtonOperation.Setting);
            }
            else
            {
                e.ActionInfo.SetOperation(ButtonOperation.Edit);
                e.SubType = ButtonOperation.Edit;
            }
        }

        private void StartWizard(PresentationEvent e)
        {
            ms.RightsManager.ClearShortTermHash();
            string wizName = string.Empty;
            // The View text may hold "view,wizard", and the part after the comma names the wizard.
            // For example, "A,B" leaves View as "A" and sets wizName to "B".
            AlfaStrArray strArray = new AlfaStrArray(e.ActionInfo.View, ',');
            if (strArray.Count > 1)
            {
                e.ActionInfo.View = strArray[0];
                wizName = strArray[1];
            }

            // A colon form must have exactly two parts, and the second part is the wizard name.
            // For example, "A:B" gives "B" and "A:B:C" throws. With no separator, the whole View
            // is the name.
            if (e.ActionInfo.View.Contains(':'))
            {
                strArray.Set(e.ActionInfo.View, ':');
                if (strArray.Count != 2)
                    throw new PrideRenException(String.Format(Tr.Translate("Invalid wizard name {0}"), e.ActionInfo.View));
                wizName = strArray[1];
            }
            else if (string.IsNullOrEmpty(wizName))
                wizName = e.ActionInfo.View;

            AlfaWizardDef wizardDef = ms.ViewManager.GetWizardDef(wizName);
            if (wizardDef == null)
                throw new PrideRenException(String.Format(Tr.Translate("Invalid wizard name {0}"), e.ActionInfo.View));

            // Views named by the button's prefix or suffix become extra editor steps, placed first
            // and last, in a new definition built from the one that was found. A name without an
            // edit view definition is skipped.
            if (!string.IsNullOrWhiteSpace(e.ActionInfo.Button.ViewPrefix) || !string.IsNullOrWhiteSpace(e.ActionInfo.Button.ViewSuffix))
            {
                AlfaWizardDef wd = new AlfaWizardDef(wizardDef);

                if (!string.IsNullOrWhiteSpace(e.ActionInfo.Button.ViewPrefix))
                {
                    AlfaViewDef aEidtView = ms.ViewManager.GetEditViewDef(e.ActionInfo.Button.ViewPrefix);
                    if (aEidtView != null)
                    {
                        AlfaWizardStep step = new AlfaWizardStep(e.ActionInfo.Button.ViewPrefix, AlfaWizardStepType.Editor);
                        step.Caption = aEidtView.Caption;
                        wd.Steps.Insert(0, step);
                    }
                }

                if (!string.IsNullOrWhiteSpace(e.ActionInfo.Button.ViewSuffix))
                {
                    AlfaViewDef aEidtView = ms.ViewManager.GetEditViewDef(e.ActionInfo.Button.ViewSuffix);
                    if (aEidtView != null)
                    {
                        AlfaWizardStep step = new AlfaWizardStep(e.ActionInfo.Button.ViewSuffix, AlfaWizardStepType.Editor);
                        step.Caption = aEidtView.Caption;
                        wd.Steps.Add(step);
                    }
                }

                wizardDef = wd;
            }

            // A wizard without steps cannot be shown and is rejected.
            if (wizardDef == null || wizardDef.Steps.Count == 0)
                throw new PrideRenException(Tr.Translate("The wizard does not exist or does not contain any wizard steps."));

            // Temporary instance caching is on only while the wizard is built. The finally block
            // turns it off again, even when creation throws.
            ms.CacheInstancesTmp = true;

            try
            {
                e.Type = PresentationEventType.Wizard_Show;
                CreateObjectWizard(e, wizardDef, bCreateMode);
                // If CreateObjectWizard leaves presObject null, no wizard model is sent.
                if (presObject == null)
                    return;
                e.CurrentObject = presObject;
                AlfaWizardStep step0 = ((AlfaWizard)presObject).CurrentStep;
                // Create mode requires an editable first step: an editor or a decision tree that
                // is not read-only.
                if (bCreateMode)
                {
                    if (step0.IsReadOnly || (!step0.IsEditor && !step0.IsDecisionTree))
                        throw new PrideRenException(Tr.Translate("The Create action cannot be performed in the wizard if the first step is ReadOnly."));
                }

                // A first step that cannot write commits the transaction opened by Start right
                // away.
                if (step0.IsReadOnly || (!step0.IsEditor && !step0.IsDecisionTree))
                    EndTransaction(true, false);

                var allresults = manager.GetModelFactory<EditDialogFactory>().Create(e.CurrentObject);
                e.ResponseParts.Add(allresults);
            }
            finally
            {
                ms.CacheInstancesTmp = false;
            }
        }

        private void GetInstanceForEdit(PresentationEvent e, AlfaWizardStep aStep)
        {
            // Customize and other test modes load no instance.
            if (((AlfaWizard)presObject).TestMode != AlfaViewTestMode.None)
                return;
            // A step is editable when it is an editor and not read-only. A decision tree is
            // editable only for an existing object that has left the tree, for example with
            // bCreateMode false and IsInTree false.
            bool bEditStep = aStep.IsEditor && !aStep.IsReadOnly;
            if (aStep.IsDecisionTree)
            {
                DecisionTreeStateManager rs = (DecisionTreeStateManager)aStep.Tag;
                bEditStep = !bCreateMode && (!rs.IsInTree);
            }
            // An editable step loads its instance for update inside a newly started transaction.
            // Other steps read it without one. A missing instance throws in both cases.
            if ( bEditStep )
            {
                StartTransaction();
                AlfaInstance inst = ms.GetInstanceForUpdate(aStep.BaseReference);
                if (inst == null)
                    throw new AlfaSolutionException(Tr.Translate("Cannot edit the instance."));
                wizardInstance = inst;
            }
            else
            {
                AlfaInstance inst = ms.GetInstance(aStep.BaseReference);
                if (inst == null)
                    throw new AlfaSolutionException(Tr.Translate("Cannot find the object."));
                wizardInstance = inst;
            }
            // The loaded instance is also handed to the event's action info, so the close and
            // after-edit paths work with the same object.
            if (e.ActionInfo != null)
                e.ActionInfo.Instance = wizardInstance;
        }

        /// <summary>
        /// Current editor view
        /// </summary>
        protected AlfaView CurrentEditorView
        {
            get
            {
                // Returns the view itself, the wizard's current step view, or null for any other
                // presented object. CompleteEditOperation throws on the null case.
                return presObject switch
                {
                    AlfaView x => x,
                    AlfaWizard y => y.CurrentView,
                    _ => null,
                };
            }
        }

        /// <summary>
        /// Complet edit operation
        /// </summary>
        /// <param name="ev">Presentation event</param>
        /// <returns></returns>
        protected bool CompleteEditOperation(PresentationEvent ev)
        {
            // Runs the checks in a fixed order: mandatory fields, field format (plain editors
            // only), unique key, exit method, and submit messages. It stops at the first failure,
            // rewrites ev into the message to show, and returns false.
            AlfaView aView = CurrentEditorView;
            if (aView != null)
            {
                AlfaControlArray arr = aView.ValidateControls();
                if (arr.Count > 0)
                {
                    ev.Type = PresentationEventType.Editor_Validation_Error;
                    // Result collects the failing control ids separated by spaces, and the first
                    // id receives focus. For example, ids a and b give Result "a b" with focus on
                    // "a".
                    ev.Result = "";

                    string res = Tr.Translate("The following fields are mandatory:");
                    for (int iRes = 0; iRes < arr.Count; iRes++)
                    {
                        string id = arr[iRes].Id;
                        if (iRes == 0)
                            ev.XmlAttributes["msg_form_close_focus"] = id;
                        if (ev.Result != "")
                            ev.Result += " ";
                        ev.Result += id;
                        res += "\r\n" + Tr.TranslateMM(arr[iRes].Caption);
                    }
                    // The final hint depends on where the user must act: a wizard step, or the
                    // editor's OK button.
                    if (presObject is AlfaWizard)
                        res += "\r\n" + Tr.Translate("Define the fields before you proceed.");
                    else
                        res += "\r\n" + Tr.Translate("Define the fields and then click the OK button.");

                    ev.EventMessage = new EventMessage(res, MessageType.Stop, MessageBoxButtons.OK, "");
                    return false;
                }

                // Formats are checked only when the presented object is itself an editor view, so
                // wizard steps skip this check.
                if (presObject as AlfaView != null && ((AlfaView)presObject).IsEditor)
                {
                    arr = aView.ValidateControlFormat();
                    if (arr.Count > 0)
                    {
                        ev.Type = PresentationEventType.Editor_Validation_Error;
                        ev.Result = "";

                        string res = Tr.Translate(AlfaError.UI_FIELD_INCORRECT_FORMAT);
                        for (int iRes = 0; iRes < arr.Count; iRes++)
                        {
                            string id = arr[iRes].Id;
                            if (iRes == 0)
                                ev.XmlAttributes["msg_form_close_focus"] = id;
                            if (ev.Result != "")
                                ev.Result += " ";
                            ev.Result += id;
                            res += "\r\n" + Tr.TranslateMM(arr[iRes].Caption); ;
                        }

                        res += "\r\n" + Tr.Translate(AlfaError.UI_REVIEW_EDITOR_FIELD_CONTENT);
                        ev.EventMessage = new EventMessage(res, MessageType.Stop, MessageBoxButtons.OK, "");
                        return false;
                    }
                }

                // A unique-key error shows a stop message and passes the error's subject on to the
                // event message.
                aView.OnCheckUniqueKey();
                if (aView.ErrorState.IsError)
                {
                    ev.Type = PresentationEventType.Editor_Message_Show;
                    ev.EventMessage = new EventMessage(aView.ErrorState.Message, MessageType.Stop, MessageBoxButtons.OK, "");
                    ev.EventMessage.Subject = aView.ErrorState.Subject;
                    return false;
                }

                // OnExitMethod(true) can set an error, warning or OK state. Any of the three, OK
                // included, stops completion and is shown as a Stop, Warning or Info message.
                aView.OnExitMethod(true);
                if (aView.ErrorState.IsError || aView.ErrorState.IsWarning || aView.ErrorState.IsOk )
                {
                    ev.Type = PresentationEventType.Editor_Message_Show;
                    MessageType mt = (aView.ErrorState.IsError) ? MessageType.Stop : ((aView.ErrorState.IsWarning) ? MessageType.Warning : MessageType.Info);
                    ev.EventMessage = new EventMessage(aView.ErrorState.Message, mt, MessageBoxButtons.OK, "");
                    return false;
                }

                // Submit messages are moved into the event and then cleared, so each one is shown
                // only once.
                if (!aView.CurrentSubmitMessage.IsEmpty)
                {
                    ev.Type = PresentationEventType.Message_Show;
                    ev.EventMessages = aView.CurrentSubmitMessage.ToEventMessages();
                    aView.CurrentSubmitMessage.Clear();
                    return false;
                }

                // Make sure that instance in the view is the same as in the ActionInfo object
                if (ev.ActionInfo != null && ev.ActionInfo.Instance != null && aView.BaseInstance != null && ev.ActionInfo.Instance != aView.BaseInstance)
                    ev.ActionInfo.Instance = aView.BaseInstance;
            }
            else if (aView == null)
            {
                // Without a view nothing can be validated, so the method logs and throws instead
                // of returning false.
                AlfaException ex = new AlfaException(Tr.Translate("CurrentObject is neither AlfaWizard nor AlfaView"));
                LogHelper.WriteDebug(LogSubjects.Application, "AlfaPresentationHandlerEdit.CompleteEditOperation - aView object is null", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Complet license operation
        /// </summary>
        /// <param name="ev"></param>
        protected void CompleteLicenseOperation(PresentationEvent ev)
        {
            // Only an Incomplete license result switches the next operation to ExpirationProblem
            // and hands the state to the event. A null state changes nothing.
            if (LicenseState?.Result == AlfaLicenseValidationState.Results.Incomplete)
            {
                ev.ActionInfo.NextOperation = ButtonOperation.ExpirationProblem;
                ev.LicenseState = LicenseState;
            }

        }

        private void CompleteWizardOpteration(PresentationEvent e, bool isClose)
        {
            string senderId = e.SenderId;
            AlfaWizard aWiz = (AlfaWizard)presObject;
            AlfaWizardStep aStep = aWiz.CurrentStep;

            if (!isClose &&             // user clicked Cancel button
                !aWiz.IsCreateMode &&
                e.EventPayload != null && // If wizards cancel was triggered not by pressing the Cancel button or track back problem appear
                !(e.EventPayload["skipStepActionPrompt"]?.Value<bool>() ?? false))
            {
                e.EventPayload["skipStepActionPrompt"] = JToken.FromObject(true); // To prevent this part of code from beceing executed infinitley
                // If the cancel step actions return messages, the cancel is parked and e becomes
                // Wizard_CancelStepMessage_Show. Wizard_CancelStepMessage_Close replays the cancel
                // when the answer is Yes.
                var messages = aWiz.ExecuteCancelStepActions(aStep, aStep.CancelActions);
                if (messages != null && messages.Count > 0)
                {
                    continueEvent = new PresentationEvent(e);
                    continueEvent.Result = e.Result;
                    e.Type = PresentationEventType.Wizard_CancelStepMessage_Show;
                    e.EventMessages = messages;
                    return;
                }
            }

            // From this point the wizard really closes: e takes the modal event's data and becomes
            // Wizard_Close, with Arg as the finish flag.
            e.Set(modalEvent, false);
            e.Type = PresentationEventType.Wizard_Close;
            e.Arg = isClose;

            // Set flag to rescan whole page is something was changed in DB
            SetNeedRescan(e);

            ClearPostOperation(e);

            bool removenewInstance = false;

            // First decide about instance removal
            if (!isClose && aWiz.IsCreateMode && wizardInstance != null && !ms.Context.IsInstanceNew(wizardInstance.Reference))
            {
                // A cancelled create whose instance the context no longer reports as new is marked
                // here, and the instance is deleted after the wizard has closed.
                removenewInstance = true;
            }

            // Commits on finish and rolls back on cancel before the wizard's OnExit runs.
            EndTransaction(isClose, false);
            aWiz.OnExit(isClose);

            // Cancel actions of the current step run here only when an existing object is being
            // edited.
            if (!isClose && !aWiz.IsCreateMode)
            {
                aWiz.ExecuteStepActions(aStep, AlfaWizardOperation.Next, aStep.CancelActions);        // execute event actions
            }

            if (e.ActionInfo != null)
                e.ActionInfo.Instance = wizardInstance;

            // The after-edit event receives the wizard instance that was just placed in the action
            // info.
            ExecuteAfterEditEvent(e, isClose);

            // The deletion runs in its own transaction, which is committed at once.
            if (removenewInstance && wizardInstance != null)
            {
                StartTransaction();
                ms.DeleteInstance(wizardInstance.Reference);
                EndTransaction(true, false);
            }
            RescanObject(e);

            // The license state is cleared only on cancel, so a finish can still report an
            // Incomplete license.
            if (!isClose && LicenseState != null)
                LicenseState = null;

            CompleteLicenseOperation(e);

            // After a cancelled instance has been deleted, the page model is not rebuilt.
            if (!removenewInstance)
                CheckNeedRecreatePageModel(e);

            e.Stop = true;
            e.ResponseParts.Add(new RemovePopupModel { SenderId = senderId });
        }

        private void CheckNeedRecreatePageModel(PresentationEvent e)
        {
            // Bookmark and folder class names, compared case-insensitively, switch e to
            // RecreatePageModel. Any other class, or no instance, leaves e.Type unchanged.
            bool needRecreate = false;
            if (e.ActionInfo?.Instance != null)
            {
                AlfaInstance inst = e.ActionInfo?.Instance;
                if (string.Equals(inst.Class.Name, AppBookMark.BookmarkClass, StringComparison.OrdinalIgnoreCase) || string.Equals(inst.Class.Name, AppBookMark.FolderClass, StringComparison.OrdinalIgnoreCase))
                {
                    needRecreate = true;
                }
            }

            if (needRecreate)
            {
                e.Type = PresentationEventType.RecreatePageModel;
            }
        }

    }
}
