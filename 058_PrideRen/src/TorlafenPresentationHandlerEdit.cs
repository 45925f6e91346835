/*
 * Runs an edit session for either a single editor view or a multi-step wizard by dispatching each
 * presentation event on its type. A Start event checks the action info and opens a transaction for
 * transactional buttons. It then builds either a wizard or an editor view. Later events validate
 * the current view through CompleteEditOperation, commit or roll back, and load the instance for
 * the next record or step. Many branches rewrite e.Type and call HandleEvent again, or park a copy
 * of the event in continueEvent while a message is shown, then resume it when the matching *_Close
 * event arrives. The fields bReadOnly, bCreateMode, wizardInstance, wizardState and continueEvent
 * carry state between calls, so Start must come before any navigation or close event.
 */
using PrideRen.PresentationEventHandlers;
using QuanoLix;
using AlfaCore;
using System;

namespace PrideRen
{
    /// <summary>
    /// Edit handler layered on AlfaPresentationHandler: the cases it does not recognise fall
    /// through to the base HandleEvent.
    /// </summary>
    public class AlfaPresentationHandlerEdit : AlfaPresentationHandler
    {
        /// <summary>
        /// Set on Start to the negation of the button's Transaction flag; when true, Next/Previous
        /// throw and Editor_Close ends no transaction.
        /// </summary>
        protected bool bReadOnly = false;
        /// <summary>
        /// Instance the wizard is working on, replaced by GetInstanceForEdit on each step change
        /// and used by Wizard_Close to delete a cancelled created instance.
        /// </summary>
        protected AlfaInstance wizardInstance = null;
        /// <summary>
        /// True when Start finds that the active transaction reports the reference as new; cleared
        /// as soon as navigation leaves a step that is not a decision tree.
        /// </summary>
        protected bool bCreateMode = false;
        /// <summary>
        /// Copy of an event parked while a question or error is shown; the matching *_Close case
        /// restores it into e and sets this back to null.
        /// </summary>
        protected PresentationEvent continueEvent = null;
        protected PresentationEvent oldModalEvent = null;
        /// <summary>
        /// Becomes Continue once the user confirms a message, so the next navigation skips
        /// CheckPostConditions; it is reset to Normal after the deferred commit succeeds.
        /// </summary>
        protected WizardState wizardState = WizardState.Normal;

        /// <summary>
        /// Passes null as the base handler's second argument; on the wizard path presObject is set
        /// later by CreateObjectWizard.
        /// </summary>
        public AlfaPresentationHandlerEdit( AlfaPresentationManager aMngr ) : base( aMngr, null ) { }

        public override bool IsWizardHandler
        {
            get
            {
                // False until Start has created the wizard, since presObject is not an AlfaWizard
                // before then.
                return presObject is AlfaWizard;
            }
        }


        /// <summary>
        /// Stores e in curEvent and handles it in place: the caller reads the outcome from e.Type,
        /// e.EventMessage(s), e.Result and e.Stop after return. Several cases change e.Type and
        /// call this method again, so one call can pass through several cases.
        /// </summary>
        public override void HandleEvent( PresentationEvent e )
        {
            curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    // Start requires both ActionInfo and its Button, because the button decides
                    // whether the session is transactional.
                    if (e.ActionInfo == null) throw new PrideRenException( Tr.Translate( "ActionInfo has not been defined." ) );
                    if (e.ActionInfo.Button == null) throw new PrideRenException( Tr.Translate( "ActionInfo.Button has not been defined." ) );
                    bReadOnly = !e.ActionInfo.Button.Transaction;
                    // A transaction is only opened when the button is transactional and iTrans is
                    // zero.
                    if (!bReadOnly && iTrans == 0 )
                    {
                        StartTransactionIfAny( e );
                    }
                    PreprocessEvent( e );
                    manager.WorkflowHandler.CompleteEditInstance( e.ActionInfo.Instance );
                    if (e.ActionInfo.View == "") throw new AlfaEditorNotDefinedException();
                    // Unless the server option allows it, the Edit button is refused when the
                    // target reference equals the current user's reference, compared first by
                    // class id and then by string form.
                    if( !ms.Alias.ServerOptions.EnableChangesToOwnAuthorization && e.ActionInfo.Button != null && e.ActionInfo.Button.Name == "Edit" && ms.User != null )
                    {
                        AlfaReference ref1 = ms.User.Reference;
                        if( e.ActionInfo.Reference.ClassId == ref1.ClassId )
                        {
                            if( ref1.ToString() == e.ActionInfo.Reference.ToString() )
                                throw new PrideRenException( Tr.Translate( "The current user's permissions cannot be edited." ) );
                        }
                    }
                    // Any failure while building the wizard or editor is logged, the transaction
                    // is rolled back and the exception is rethrown, so no half-open edit session
                    // remains.
                    try
                    {
                        // Wizard path: create mode is chosen only when the active transaction says
                        // the reference is a new instance.
                        if (e.SubType == ButtonOperation.OpWizard)
                        {
							AlfaMemTransaction aSession = ms.GetActiveTransaction();
                            if( aSession != null && aSession.IsInstanceNew( e.ActionInfo.Reference ) )
                                bCreateMode = true;
                            wizardInstance = e.ActionInfo.Instance;
                            StartWizard( e );
                        }
                        else
                        {
                            // Editor path: the event is turned into Editor_Show before the view is
                            // created, so the caller receives a show request.
                            e.Type = PresentationEventType.Editor_Show;
                            CreateEditView( e );
                        }
                        // Runs after either path; the close cases later copy modalEvent back into
                        // e with e.Set(modalEvent, false).
                        SetModalEvent( e );
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug( LogSubjects.General, ex.Message, ex, false );
                        EndTransaction( false );
                        throw;
                    }
                    break;

                // Moves to the next record. The current edit is committed, a fresh transaction is
                // started, and the view is rebased on the next reference. With no next reference,
                // the event becomes Editor_Close and e.Arg must already hold a bool.
                case PresentationEventType.Editor_Next:
                    {
                        if (bReadOnly) throw new PrideRenException(Tr.Translate("System Error: Can't use Next/Previous operations in non transactional environment."));
                        AlfaView av = (AlfaView)e.Sender;
                        e.CurrentObject = av;
                        if (!av.HasNextBaseReference)
                        {
                            e.Type = PresentationEventType.Editor_Close;
                            HandleEvent( e );
                        }
                        else
                        {
                            // On a validation failure e has already been rewritten into a message
                            // event, and the transaction stays open so the user can correct the
                            // fields.
                            if (!CompleteEditOperation(e))
                            {
                                break;
                            }
                            // Commits the current record before asking for the next reference and
                            // opening a new transaction for it.
                            EndTransaction(true);
                            AlfaReference curRef = av.GetNextBaseReference();
                            StartTransaction();
                            AlfaInstanceAccessor tmpAccesor = new AlfaInstanceAccessor(ms);
                            AlfaInstance newInstance = tmpAccesor.GetInstanceForEdit(curRef, av.ViewDef.CheckRights);
                            // If the next instance cannot be loaded for edit, for example for lack
                            // of rights, the new transaction is rolled back, the event is stopped
                            // and the accessor's error is thrown.
                            if (newInstance == null)
                            {
                                EndTransaction(false);
                                e.Stop = true;
                                throw new AlfaSolutionException(Tr.Translate("Cannot edit the instance: ") + tmpAccesor.Error);
                            }
                            av.ResetBaseReference(newInstance.Reference);
                        }
                    }
                    break;

                // Same sequence as Editor_Next, but with no end-of-list check before fetching the
                // previous reference.
                case PresentationEventType.Editor_Previous:
                    {
                        if (bReadOnly) throw new PrideRenException(Tr.Translate("System Error: Can't use Next/Previous operations in non transactional environment."));
                        AlfaView av = (AlfaView)e.Sender;
                        e.CurrentObject = av;
                        if (!CompleteEditOperation(e))
                        {
                            break;
                        }
                        EndTransaction(true);
                        AlfaReference curRef = av.GetPreviousBaseReference();
                        StartTransaction();
                        AlfaInstanceAccessor tmpAccesor = new AlfaInstanceAccessor(ms);
                        AlfaInstance newInstance = tmpAccesor.GetInstanceForEdit(curRef, av.ViewDef.CheckRights);
                        if (newInstance == null)
                        {
                            EndTransaction(false);
                            e.Stop = true;
                            throw new AlfaSolutionException(Tr.Translate("Cannot edit the instance: ") + tmpAccesor.Error);
                        }
                        av.ResetBaseReference(newInstance.Reference);
                    }
                    break;

                // Reset needs no work in the editor, so the event is returned unchanged.
                case PresentationEventType.Editor_Reset:
                    break;

                // On an OK close, parks an Editor_Close continuation and turns e into a Yes/No
                // question about propagating translated strings. The answer returns as
                // Editor_TrToPrimaryMessage_Close. On a cancel, e passes through unchanged.
                case PresentationEventType.Editor_Close_CheckTrToPrimary:
                    {   
                        bool close = (bool)e.Arg;        
                        AlfaView av = (AlfaView)e.CurrentObject;
                        if (close)
                        {
                            continueEvent = new PresentationEvent(e);
                            continueEvent.CopyXmlAttributesFrom(e);
                            continueEvent.Type = PresentationEventType.Editor_Close;
                            continueEvent.Result = e.Result;
                            EventMessageArray mArr = new EventMessageArray();
                            string s = Tr.Translate( "You have changed strings that have been automatically translated.\r\n Do you want to propagate these changes and trigger the automated translation for all other languages? This is recommended only if the change was not a minor correction to the translation." );
                            mArr.Add(new EventMessage(s, MessageType.Question, MessageBoxButtons.YesNo));
                            if (mArr != null && mArr.Count > 0)
                            {
                                e.Type = PresentationEventType.Editor_TrToPrimaryMessage_Show;
                                e.EventMessages = mArr;
                            }
                        }
                    }
                    break;

                // e.Arg true means close with OK (commit) and false means cancel (roll back). The
                // modal event is copied back first, then Type and Arg are reapplied so the close
                // decision survives the copy.
                case PresentationEventType.Editor_Close:
                    {
                        bool close = (bool)e.Arg;
                        e.Set(modalEvent, false);
                        e.Type = PresentationEventType.Editor_Close;
                        e.Arg = close;
                        if (close)
                        {
                            // A read-only editor opened in one of the customize test modes closes
                            // without validation, since nothing can be saved.
                            bool isReadOnlyCustomize = bReadOnly &&
                                        (e.TestMode == AlfaViewTestMode.CustomizeEditor || e.TestMode == AlfaViewTestMode.CustomizeCustomEditor);                           
                            if (!isReadOnlyCustomize)
                            {
                                // If validation fails, the editor stays open with e rewritten as a
                                // message event, and the transaction is not ended.
                                if (!CompleteEditOperation(e))
                                {
                                    break;
                                }
                            }
                        }
                        if (!bReadOnly)
                        {
                            // Commits on OK and rolls back on cancel; a read-only session never
                            // opened a transaction here.
                            EndTransaction(close);
                        }
                        // A failure in the workflow hook becomes a Stop message. The transaction
                        // has already ended, and the rescan, license and Stop steps below are
                        // skipped.
                        try
                        {
                            manager.WorkflowHandler.AfterEditInstance( e.ActionInfo.Instance, close );
                        }
                        catch (Exception ex)
                        {
                            e.Type = PresentationEventType.Editor_Message_Show;
                            MessageType t = MessageType.Stop;
                            e.EventMessage = new EventMessage( ex.Message, t, MessageBoxButtons.OK );
                            break;
                        }
                        SaveAsRecentObject( e.ActionInfo.Reference );
                        // Post operations are kept only when the next operation is OpLicense.
                        if (e.ActionInfo.NextOperation != ButtonOperation.OpLicense) ClearPostOperation(e);
                        if (e.ActionInfo.ExecuteOnAfterEdit) ExecuteAfterEditEvent(e, close);
                        SetNeedRescan(e);
                        // On cancel LicenseState is cleared, so CompleteLicenseOperation below
                        // passes no license result on.
                        if (close) { RescanObject( e ); } else { if (LicenseState != null) { LicenseState = null; } }
                        CompleteLicenseOperation(e);
                        e.Stop = true;
                    }
                    break;

                case PresentationEventType.Editor_Message_Close:
                    break;

                // In an editable editor step of an existing instance, discards the edits by
                // rolling back and then reloading the instance. GetInstanceForEdit opens a new
                // transaction for the reload. In create mode nothing is reloaded, but a rescan is
                // still requested.
                case PresentationEventType.Wizard_Reset:
                    {
                        AlfaWizard wizard = (AlfaWizard)presObject;
                        AlfaWizardStep curStep = wizard.CurrentStep;
                        e.NeedRescan = true;
                        if (!bCreateMode && wizard.IsEditorStep && !curStep.IsReadOnly)
                        {
                            EndTransaction(false);
                            GetInstanceForEdit(e, curStep);
                            wizard.RescanObject();
                        }
                    }
                    break;

                // Closing an in-place control's wizard commits the current step when a transaction
                // is active and the step is not a decision tree. It then checks post-conditions
                // and closes with OK through Wizard_Close. If presObject is not a wizard, it goes
                // straight to the close.
                case PresentationEventType.Wizard_For_Inplace_Control_Close:
                    if (presObject is AlfaWizard wizard0)
                    {
                        AlfaWizardStep currentStep = wizard0.CurrentStep;
                        bool underTransaction = ms.GetActiveTransaction() != null &&
                            currentStep.StepType != AlfaWizardStepType.DecisionTree;
                        continueEvent = new PresentationEvent(e);
                        continueEvent.CopyXmlAttributesFrom(e);
                        if (underTransaction)
                        {
                            // On a validation failure the method returns with e already turned
                            // into a message event, so the wizard is not closed.
                            if (!CompleteEditOperation(e)) return;
                            EndTransaction( true );
                        }

                        if (!wizard0.CheckPostConditions(e))
                        {
                            break;
                        }
                    }
                    e.Type = PresentationEventType.Wizard_Close;
                    e.Arg = true;
                    HandleEvent( e );
                    break;

                // Maps each CheckTrToPrimary variant to its plain navigation type in
                // continueEvent: for example, Wizard_Back_CheckTrToPrimary reaches the final else
                // and becomes Wizard_Back. e becomes the translation question, and
                // Wizard_TrToPrimaryMessage_Close resumes the parked navigation.
                case PresentationEventType.Wizard_Forward_CheckTrToPrimary:
                case PresentationEventType.Wizard_Back_CheckTrToPrimary:
                case PresentationEventType.Wizard_NavigateToItem_CheckTrToPrimary:
                    {
                        AlfaWizard aWizard = (AlfaWizard)presObject;
                        AlfaWizardStep curStep = aWizard.CurrentStep;
                        continueEvent = new PresentationEvent(e);
                        continueEvent.CopyXmlAttributesFrom(e);
                        if (continueEvent.Type == PresentationEventType.Wizard_NavigateToItem_CheckTrToPrimary)
                            continueEvent.Type = PresentationEventType.Wizard_NavigateToItem;
                        else if (continueEvent.Type == PresentationEventType.Wizard_Forward_CheckTrToPrimary)
                            continueEvent.Type = PresentationEventType.Wizard_Forward;
                        else
                            continueEvent.Type = PresentationEventType.Wizard_Back;
                        continueEvent.Result = e.Result;
                        EventMessageArray mArr = new EventMessageArray();
                        string s = Tr.Translate( "You have changed strings that have been automatically translated.\r\n Do you want to propagate these changes and trigger the automated translation for all other languages? This is recommended only if the change was not a minor correction to the translation." );
                        mArr.Add(new EventMessage(s, MessageType.Question, MessageBoxButtons.YesNo));
                        if (mArr != null && mArr.Count > 0)
                        {
                            e.Type = PresentationEventType.Wizard_TrToPrimaryMessage_Show;
                            e.EventMessages = mArr;
                        }
                    }
                    break;

                // Main step navigation. The order is: leave the decision-tree node or clear create
                // mode, validate, commit (now or deferred), check post-conditions, run post
                // actions, then either close the wizard or load the target step's instance and
                // show it.
                case PresentationEventType.Wizard_Forward:
                case PresentationEventType.Wizard_Back:
                case PresentationEventType.Wizard_NavigateToItem:
                    {
                        ms.RightsManager.ClearShortTermHash();
                        AlfaWizard wizard = (AlfaWizard)presObject;
                        AlfaWizardStep step = wizard.CurrentStep;
                        if (e.Type == PresentationEventType.Wizard_NavigateToItem)
                        {
                            // ButtonId holds the target step index. With the current index at 2, a
                            // target of 0 becomes Wizard_Back and a target of 4 becomes
                            // Wizard_Forward. A target of -1 or 2 returns with nothing done, and a
                            // non-numeric id breaks out with e unchanged.
                            if (int.TryParse(e.ButtonId, out int stepIndex))
                            {
                                if (stepIndex == -1) return;
                                int curIndex = wizard.GetCurrentStepIndex();
                                if (curIndex == stepIndex) return;
                                if (stepIndex < curIndex) e.Type = PresentationEventType.Wizard_Back;
                                else e.Type = PresentationEventType.Wizard_Forward;
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (step.StepType == AlfaWizardStepType.DecisionTree)
                        {
                            // Inside this block ms is the DecisionTreeStateManager taken from the
                            // step's Tag; after the block, ms again refers to the inherited
                            // member.
                            DecisionTreeStateManager ms = (DecisionTreeStateManager)step.Tag;
                            ms.LeaveNode( wizardInstance, e.Type );
                            // Leaving the tree while editing an existing instance checks the
                            // unique key. On error, navigation is parked and the wizard shows the
                            // error; ActionInfo is replaced so that it carries only the message
                            // text.
                            if ( !ms.IsInTree && !bCreateMode)
                            {                        
                                wizard.CheckUniqueKey();
                                if (wizard.IsError)
                                {
                                    continueEvent = new PresentationEvent( e );
                                    continueEvent.CopyXmlAttributesFrom( e );
                                    EventMessage eMsg = new EventMessage( wizard.ErrorMessage, MessageType.Error, MessageBoxButtons.OK );
                                    e.Arg = eMsg;
                                    e.ActionInfo = new AlfaActionInfo();
                                    e.ActionInfo.Message = eMsg.Message;
                                    e.Type = PresentationEventType.Wizard_Message_Show;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Any non-decision-tree step ends create mode for both this handler
                            // and the wizard.
                            bCreateMode = false;
                            wizard.IsCreateMode = bCreateMode;
                        }
                        // The continuation is copied before validation, so a message raised below
                        // can resume this navigation through Wizard_Message_Close.
                        continueEvent = new PresentationEvent( e );
                        continueEvent.CopyXmlAttributesFrom( e );
                        // Decision-tree steps are never committed here, even when a transaction is
                        // active.
                        bool underTransaction = ms.GetActiveTransaction() != null &&
                            step.StepType != AlfaWizardStepType.DecisionTree;
                        if (underTransaction)
                        {
                            if (!CompleteEditOperation(e)) return;
                            // Without DoCheckInTransaction the step commits now, before
                            // post-conditions; with it, the commit is deferred until after the
                            // post-condition check below.
                            if (!wizard.WizardDef.DoCheckInTransaction) EndTransaction(true);
                        }

                        // After the user confirmed a message, the post-conditions have already
                        // been judged and are not checked again.
                        if (wizardState == WizardState.Continue) { }
                        else
                        { 
                            if (!wizard.CheckPostConditions( e ))
                            {
                                break;
                            }
                        }
                        // The deferred commit. A TorlafenSolutionException whose subject is a
                        // TorlafenTACondition becomes a message to the user. Any other exception
                        // propagates.
                        if (underTransaction && wizard.WizardDef.DoCheckInTransaction)
                        {
                            try
                            {
                                EndTransaction(true);
                            }
                            catch (AlfaSolutionException ex)
                            {
                                AlfaTACondition taCondition = ex.Subject as AlfaTACondition;
                                if (taCondition != null)
                                {
                                    // iTrans is incremented before the failed commit is turned
                                    // into a message.
                                    iTrans++;
                                    e.Type = PresentationEventType.Wizard_Message_Show;
                                    EventMessage eMsg = new EventMessage(Tr.TranslateMM(taCondition.Message), MessageType.Error, MessageBoxButtons.OK);
                                    // A Desirable condition becomes a Yes/No warning. A true
                                    // answer arrives in Wizard_Message_Close and resumes the
                                    // parked navigation, while any other answer keeps the user on
                                    // the step.
                                    if (taCondition.Presence == AlfaWizardCheckType.Desirable)
                                    {
                                        eMsg.MessageType = MessageType.Warning;
                                        eMsg.Caption = Tr.Translate("Warning");
                                        eMsg.Buttons = MessageBoxButtons.YesNo;
                                        eMsg.Conclusion = Tr.Translate("Would you like to proceed with the wizard (Yes) or correct the problem (No)?");
                                    }
                                    e.EventMessages = new EventMessageArray() { eMsg };
                                    break;
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                        // Reached only after a successful commit or when no deferred commit
                        // applies, so the confirmation state is cleared before the step's post
                        // actions run.
                        wizardState = WizardState.Normal;
                        wizard.ExecuteStepActions( step, AlfaWizardOperation.Next, step.PostActions );
                        manager.WorkflowHandler.CompleteWizardFirstStep();                   
                        // Moving forward past the last step closes the wizard with OK through a
                        // recursive Wizard_Close.
                        if (e.Type == PresentationEventType.Wizard_Forward && !wizard.HasNextStep())
                        {
                            e.Type = PresentationEventType.Wizard_Close;
                            e.Arg = true;
                            HandleEvent( e );
                        }
                        else
                        {
                            // PreprocessEvent may ask the wizard to close or may attach a message.
                            // Only when it does neither is the target step's instance loaded and
                            // the step shown.
                            wizard.PreprocessEvent( e);
                            if( wizard.MustClose )
                            {
                                e.Type = PresentationEventType.Wizard_Close;
                                e.Arg = true;
                                HandleEvent( e );
                            }
                            else if( e.EventMessage != null )
                            {
                                e.Type = PresentationEventType.Wizard_Message_Show;
                            }
                            else
                            {
                                AlfaWizardStep nextStep = wizard.TargetStep;
                                // For an editable target step this opens a new transaction and
                                // replaces wizardInstance.
                                if( nextStep != null ) GetInstanceForEdit( e, nextStep );
                                wizard.ExecuteEvent( e );
                            }
                        }
                    }
                    break;

                // e.Arg true means finish and commit, false means cancel and roll back. When an
                // existing instance is cancelled, the step's cancel actions are first run for
                // messages. If they return any, the close is parked and a message is shown.
                case PresentationEventType.Wizard_Close:
                    {
                        bool close = (bool)e.Arg;
                        AlfaWizard wizard = (AlfaWizard)presObject;
                        AlfaWizardStep step = wizard.CurrentStep;
                        if (!close && !wizard.IsCreateMode)
                        {
                            string prompt = e.XmlAttributes["CheckCancelStepActionPrompt"];
                            // The attribute guards against repeating this prompt. The first cancel
                            // sets it to "false", so when the close comes back from
                            // Wizard_CancelStepMessage_Close, the attribute is non-empty and the
                            // cancel actions are not evaluated again.
                            if(string.IsNullOrEmpty( prompt ) )
                            {
                                e.XmlAttributes["CheckCancelStepActionPrompt"] = "false";
                                EventMessageArray mArr = wizard.ExecuteCancelStepActions( step, step.CancelActions ); 
                                if (mArr != null && mArr.Count > 0)
                                {
                                    continueEvent = new PresentationEvent(e);
                                    continueEvent.CopyXmlAttributesFrom(e);
                                    continueEvent.Result= e.Result;
                                    e.Type = PresentationEventType.Wizard_CancelStepMessage_Show;
                                    e.XmlAttributes["DisableCloseCross"] = "true";
                                    e.EventMessages = mArr;
                                    break;
                                }
                            }
                        }
                        e.Set(modalEvent, false);
                        e.Type = PresentationEventType.Wizard_Close;
                        e.Arg = close;
                        SetNeedRescan( e );
                        ClearPostOperation( e );
                        bool wasInserting = false;
                        // A cancelled create whose instance the context no longer reports as new
                        // has been stored by a step commit. It is deleted below in its own
                        // transaction after the rollback.
                        if (!close && wizard.IsCreateMode && wizardInstance != null && !ms.Context.IsInstanceNew( wizardInstance.Reference )) wasInserting = true;
                        // The transaction is ended before OnExit, the cancel actions and the
                        // after-edit event run.
                        EndTransaction(close);
                        wizard.OnExit( close );
                        if( !close && !wizard.IsCreateMode )
                            wizard.ExecuteStepActions( step, AlfaWizardOperation.Next, step.CancelActions );
                        // The after-edit event must see the wizard's current instance, not the one
                        // Start received.
                        if (e.ActionInfo != null) e.ActionInfo.Instance = wizardInstance;
                        ExecuteAfterEditEvent( e, close );

                        // Deletion runs in a fresh committed transaction, because the session's
                        // transaction was just rolled back.
                        if ( wasInserting && wizardInstance != null ) {
                            StartTransaction();
                            ms.DeleteInstance( wizardInstance.Reference );
                            EndTransaction(true);
                        }
                        RescanObject( e );
                        if( !close ) LicenseState = null;
                        CompleteLicenseOperation(e);
                        e.Stop = true;
                    }
                    break;

                // Stores the answer to the translation question in the current view's
                // TranslateToPrimary_Current and sets Continue so post-conditions are skipped. It
                // then replays the parked navigation with its original Result and Arg.
                case PresentationEventType.Wizard_TrToPrimaryMessage_Close:
                    {
                        AlfaWizard wizard = (AlfaWizard)presObject;
                        bool cancel = (bool)e.Arg;
                        wizardState = WizardState.Continue;
                        wizard.CurrentView.TranslateToPrimary_Current = cancel;
                        if (continueEvent != null)
                        {
                            e.Set(continueEvent, true);
                            e.Result = continueEvent.Result;
                            e.Arg = continueEvent.Arg;
                            continueEvent = null;
                            HandleEvent(e);
                        }
                    }
                    break;

                // Editor counterpart of the case above: the answer goes to the view, and the
                // parked Editor_Close is replayed without changing wizardState.
                case PresentationEventType.Editor_TrToPrimaryMessage_Close:
                    {
                        AlfaView ev = (AlfaView)presObject;
                        bool cancel = (bool)e.Arg;
                        ev.TranslateToPrimary_Current = cancel;
                        if (continueEvent != null)
                        {
                            e.Set(continueEvent, true);
                            e.Result = continueEvent.Result;
                            e.Arg = continueEvent.Arg;
                            continueEvent = null;
                            HandleEvent(e);
                        }
                    }
                    break;

                // e.Arg true resumes the parked event with Continue set. In deferred-commit
                // wizards, the still-active transaction first has its post-conditions cleared, is
                // flagged RollbackTransactionIfFailed and is committed, so the resumed navigation
                // no longer finds it open.
                case PresentationEventType.Wizard_Message_Close:
                     {
                        AlfaWizard wizard = (AlfaWizard)presObject;
                        bool cancel = (bool)e.Arg;
                        if (cancel) wizardState = WizardState.Continue;
                        if (cancel && continueEvent != null)
                        {
                            e.Set(continueEvent, true);
                            continueEvent = null;
                            e.Arg = cancel;
                            if (wizard.WizardDef.DoCheckInTransaction)
                            {
                                AlfaMemTransaction transaction = ms.GetActiveTransaction();
                                if (transaction != null && !transaction.RollbackTransactionIfFailed)
                                {
                                    transaction.PostConditions.Clear();
                                    transaction.RollbackTransactionIfFailed = true;
                                    EndTransaction(cancel);
                                }
                            }
                            HandleEvent(e);
                        }
                        else
                        {
                            e.Set(continueEvent, true);
                            continueEvent = null;
                            if (e.Type == PresentationEventType.Wizard_Close) e.Type = PresentationEventType.Wizard_Forward;
                            if (wizard.IsEditorStep && !wizard.CurrentStep.IsReadOnly)
                            {
                                if (!wizard.WizardDef.DoCheckInTransaction)
                                {
                                    StartTransaction();
                                    AlfaMemTransaction transaction = ms.GetActiveTransaction();
                                    // The instance is registered again with the new transaction so
                                    // later edits are tracked, and the view is deep-rescanned to
                                    // show it.
                                    wizardInstance = transaction.RegisterInstanceForUpdate(wizardInstance);
                                    wizard.CurrentView.DeepRescan();
                                }
                            }
                        }
                    }
                    break;


                // A true answer to the cancel-step message replays the parked Wizard_Close. Its
                // copied XmlAttributes keep the prompt guard set, so the close proceeds. Any other
                // answer leaves the wizard open, with a parked close turned into Wizard_Forward.
                case PresentationEventType.Wizard_CancelStepMessage_Close:
                {
                    AlfaWizard wizard = (AlfaWizard) presObject;
                    if ((bool) e.Arg && continueEvent != null) {
                        e.Set(continueEvent, true);
                        e.CopyXmlAttributesFrom(continueEvent);
                        e.Result = continueEvent.Result;
                        continueEvent = null;
                        HandleEvent(e);
                    }
                    else {
                        e.Set(continueEvent, true);
                        e.CopyXmlAttributesFrom(continueEvent);
                        e.Result = continueEvent.Result;
                        continueEvent = null;
                        if (e.Type == PresentationEventType.Wizard_Close) e.Type = PresentationEventType.Wizard_Forward;
                    }
                    break;
                }


                default:
                    base.HandleEvent( e );
                    break;
            }
        }

        /// <summary>
        /// Prepares e to be handled as Start: New, Add and InscriptionCard become a wizard
        /// operation, and every other sub-type becomes Edit, on both the event and its ActionInfo.
        /// </summary>
        protected void CreateEditEvent(PresentationEvent e)
        {
            e.Type = PresentationEventType.Start;
            if (e.SubType == ButtonOperation.OpNew || e.SubType == ButtonOperation.OpAdd || e.SubType == ButtonOperation.OpInscriptionCard)
            {
                e.SubType = ButtonOperation.OpWizard;
                e.ActionInfo.SetOperation(ButtonOperation.OpWizard);
            }
            else
            {
                e.ActionInfo.SetOperation(ButtonOperation.Edit);
                e.SubType = ButtonOperation.Edit;
            }
        }
        /// <summary>
        /// Reads the wizard name from ActionInfo.View. For example, "X:WizA,Other" is split on
        /// commas, cut to "X:WizA", then split on ':' so GetWizardDef receives "WizA". A name with
        /// other than exactly two colon-separated parts, such as "A:B:C", is rejected.
        /// </summary>
        private void StartWizard(PresentationEvent e)
        {
            ms.RightsManager.ClearShortTermHash();
            AlfaStrArray arr = new AlfaStrArray(e.ActionInfo.View, ',');
            if (arr.Count > 1)
            {
                e.ActionInfo.View = arr[0];
            }
            arr.Set( e.ActionInfo.View, ':' );
            if (arr.Count != 2) throw new PrideRenException(string.Format(Tr.Translate("Invalid wizard name {0}"), e.ActionInfo.View));
            AlfaWizardDef wizardDef = ms.ViewManager.GetWizardDef( arr[1] );
            // A button prefix or suffix works on a copy of the definition and adds an editor step
            // at the front or end. A prefix or suffix whose edit view definition is not found is
            // skipped.
            if (!String.IsNullOrWhiteSpace(e.ActionInfo.Button.ViewPrefix) || !String.IsNullOrWhiteSpace(e.ActionInfo.Button.ViewSuffix))
            {
                AlfaWizardDef wd = new AlfaWizardDef(wizardDef);
                if (!String.IsNullOrWhiteSpace(e.ActionInfo.Button.ViewPrefix))
                {
                    AlfaViewDef vd = ms.ViewManager.GetEditViewDef(e.ActionInfo.Button.ViewPrefix);
                    if (vd != null)
                    {
                        AlfaWizardStep step = new AlfaWizardStep(e.ActionInfo.Button.ViewPrefix, AlfaWizardStepType.Editor);
                        step.Caption = vd.Caption;
                        wd.Steps.Insert(0, step);
                    }
                }
                if (!String.IsNullOrWhiteSpace(e.ActionInfo.Button.ViewSuffix))
                {
                    AlfaViewDef vd = ms.ViewManager.GetEditViewDef(e.ActionInfo.Button.ViewSuffix);
                    if (vd != null)
                    {
                        AlfaWizardStep step = new AlfaWizardStep(e.ActionInfo.Button.ViewSuffix, AlfaWizardStepType.Editor);
                        step.Caption = vd.Caption;
                        wd.Steps.Add(step);
                    }
                }
                wizardDef = wd;
            }
            if ( wizardDef == null || wizardDef.Steps.Count == 0 ) throw new PrideRenException( Tr.Translate( "The wizard does not exist or does not contain any wizard steps." ) );
            // Instance caching is switched on only while the wizard is being created, and the
            // finally block switches it off even if creation throws.
            ms.CacheInstancesTmp = true;
            try
            {
                e.Type = PresentationEventType.Wizard_Show;
                CreateObjectWizard(e, wizardDef, bCreateMode );
                // When no wizard object was created, the method returns without the first-step
                // checks.
                if( presObject == null) return;
                e.CurrentObject = presObject;
                AlfaWizard wizard = (AlfaWizard)presObject;
                AlfaWizardStep step = wizard.CurrentStep;
                // Create mode needs a first step that is a writable editor or a decision tree,
                // because the new instance has to be filled in there.
                if (bCreateMode && (step.IsReadOnly || (!step.IsEditor && !step.IsDecisionTree)))
                    throw new PrideRenException(Tr.Translate("The Create action cannot be performed in the wizard if the first step is ReadOnly."));

                // A first step that edits nothing commits the transaction opened at Start right
                // away.
                if ( step.IsReadOnly || (!step.IsEditor && !step.IsDecisionTree)) EndTransaction( true );
            }
            finally
            {
                ms.CacheInstancesTmp = false;
            }
        }
        /// <summary>
        /// Loads the instance for a wizard step and stores it in wizardInstance and
        /// ActionInfo.Instance. Writable editor steps, and decision-tree steps outside the tree
        /// when not creating, open a transaction and fetch for update. Other steps fetch read-only.
        /// In test mode nothing is loaded.
        /// </summary>
        private void GetInstanceForEdit(PresentationEvent e, AlfaWizardStep aStep)
        {
            AlfaWizard wizard = (AlfaWizard)presObject;
            if(wizard.TestMode != AlfaViewTestMode.None) return;
            bool startTransaction = aStep.IsEditor && !aStep.IsReadOnly;
            if (aStep.IsDecisionTree)
            {
                // This local ms shadows the inherited member only inside the decision-tree block;
                // the calls below use the inherited one.
                DecisionTreeStateManager ms = (DecisionTreeStateManager)aStep.Tag;
                startTransaction = !bCreateMode && !ms.IsInTree;
            }
            if (startTransaction)
            {
                StartTransaction();
                AlfaInstance newInstance = ms.GetInstanceForUpdate(aStep.BaseReference);
                if (newInstance == null )
                    throw new AlfaSolutionException( Tr.Translate( "Cannot edit the instance." ) );
                wizardInstance = newInstance;
            }
            else
            {
                AlfaInstance newInstance = ms.GetInstance( aStep.BaseReference );
                if (newInstance == null)
                    throw new AlfaSolutionException( Tr.Translate( "Cannot find the object." ) );
                wizardInstance = newInstance;               
            }
            if (e.ActionInfo != null) e.ActionInfo.Instance = wizardInstance;
        }
        /// <summary>
        /// Returns true when the current view (the editor itself or the wizard's current view) may
        /// be left. Otherwise ev is rewritten into a validation or message event and false is
        /// returned. The checks run in order: mandatory fields, unique key, exit method, pending
        /// submit message. A presObject that is neither view nor wizard throws.
        /// </summary>
        protected bool CompleteEditOperation(PresentationEvent ev)
        {
            AlfaView av = null;
            if (presObject is AlfaView ) av = (AlfaView)presObject;
            if (presObject is AlfaWizard ) av = ((AlfaWizard)presObject).CurrentView;
            if(av != null)
            {
                AlfaControlArray aUnboundCol = av.ValidateControls();
                if (aUnboundCol.Count > 0)
                {
                    ev.Type = PresentationEventType.Editor_Validation_Error;
                    ev.Result = "";
                    string tit = Tr.Translate( "The following fields are mandatory:" );
                    // With missing controls "a" then "b", Result becomes "a b", focus goes to "a",
                    // and the message lists each control's translated caption on its own line.
                    for (int i = 0; i < aUnboundCol.Count; i++)
                    {
                        string controlId = aUnboundCol[i].Id;
                        if (i == 0) ev.XmlAttributes["msg_form_close_focus"] = controlId;
                        if (ev.Result != "") ev.Result += ' ';
                        ev.Result += controlId;
                        tit += "\r\n" + Tr.TranslateMM( aUnboundCol[i].Caption );
                    }

                    if (presObject is AlfaWizard) tit += "\r\n" + Tr.Translate( "Define the fields before you proceed." );
                    else tit += "\r\n" + Tr.Translate( "Define the fields and then click the OK button." );

                    ev.EventMessage = new EventMessage( tit, MessageType.Stop, MessageBoxButtons.OK );
                    return false;
                }

                av.OnCheckUniqueKey();
                if (av.ErrorState.IsError)
                {
                    ev.Type = PresentationEventType.Editor_Message_Show;
                    ev.EventMessage = new EventMessage(av.ErrorState.Message, MessageType.Stop, MessageBoxButtons.OK);
                    ev.EventMessage.Subject = av.ErrorState.Subject;
                    return false;
                }
                av.OnExitMethod( true );
                // Any state set by the exit method stops the close, even an Ok state, which is
                // shown as an Info message.
                if (av.ErrorState.IsError || av.ErrorState.IsWarning || av.ErrorState.IsOk)
                {
                    ev.Type = PresentationEventType.Editor_Message_Show;
                    MessageType t = av.ErrorState.IsError ? MessageType.Error : (av.ErrorState.IsWarning ? MessageType.Warning : MessageType.Info);
                    ev.EventMessage = new EventMessage(av.ErrorState.Message, t, MessageBoxButtons.OK );
                    return false;
                }
                // A pending submit message is shown once and then cleared, so the next attempt can
                // pass this check.
                if( ! av.CurrentSubmitMessage.IsEmpty )
                {
                    ev.Type = PresentationEventType.Message_Show;
                    ev.EventMessages = av.CurrentSubmitMessage.ToEventMessages();
                    av.CurrentSubmitMessage.Clear();
                    return false;
                }
                // If the view now edits a different instance from ActionInfo's, ActionInfo is
                // pointed at the view's instance so later close steps use it.
                if( ev.ActionInfo != null && ev.ActionInfo.Instance != null && av.BaseInstance != null && ev.ActionInfo.Instance != av.BaseInstance)
                {
                    ev.ActionInfo.Instance = av.BaseInstance;
                }
            }
            else
            {
                if (av == null)
                {
                    AlfaException contextException = new AlfaException( Tr.Translate( "CurrentObject is neither AlfaWizard nor AlfaView" ) );
                    LogHelper.WriteDebug( LogSubjects.Presentation, "AlfaPresentationHandlerEdit.CompleteEditOperation - aView object is null", contextException, false );
                    throw contextException;
                }
            }
            return true;
        }

        /// <summary>
        /// Only a license state whose result is Valid is passed on, by setting the next operation
        /// to OpShowLicense; ev.ActionInfo must be non-null in that case.
        /// </summary>
        protected void CompleteLicenseOperation(PresentationEvent ev)
        {
            AlfaLicenseValidationState state = LicenseState;
            if ( state != null && state.Result == AlfaLicenseValidationState.Results.Valid)
            {
                ev.ActionInfo.NextOperation = ButtonOperation.OpShowLicense;
                ev.LicenseState = LicenseState;
            }
        }
    }
}
