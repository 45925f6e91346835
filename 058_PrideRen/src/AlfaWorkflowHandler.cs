using PrideRen.PresentationEventHandlers;
using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Follows one workflow run in the presentation: it is started by an action that carries an
    /// AlfaWorkflowInfo (a workflow button, "New" for a class with a workflow) or by performing a
    /// workflow step, and the presentation manager closes it when control returns to the handler
    /// that was current when it started (Activator). A workflow started while another one runs gets
    /// its own handler, chained to the running one through PreviousHandler.
    /// The edit, create and selection handlers report to it through the Complete*/After* hooks.
    /// </summary>
    public class AlfaWorkflowHandler
    {
        private readonly AlfaPresentationManager manager;
        private bool bActive;
        private AlfaPresentationHandler activator;
        private AlfaWorkflowHandler previousHandler;
        private AlfaWorkflowInfo currentInfo;
        private AlfaWorkflow currentWorkflow;
        private AlfaWorkflowStep currentStep;
        /// <summary>
        /// Object created in this run (CompleteCreateInstance) for a workflow that starts for a new
        /// object; the workflow is created for it once its editor closes with a save.
        /// </summary>
        private AlfaReference newObject = AlfaReference.Empty;
        /// <summary>
        /// Object the workflow event was started from (the action's reference), passed as the source
        /// of a workflow created for a new object.
        /// </summary>
        private AlfaReference sourceObject = AlfaReference.Empty;
        /// <summary>
        /// True while the artifact of the current step is opened for the user (BeginStepPerforming).
        /// </summary>
        private bool bPerforming;

        public AlfaWorkflowHandler(AlfaPresentationManager aManager)
        {
            manager = aManager;
        }

        #region Properties

        /// <summary>
        /// True from the start of a workflow event until it is closed.
        /// </summary>
        public bool IsActive
        {
            get { return bActive; }
            set { bActive = value; }
        }

        /// <summary>
        /// The handler that was current when the workflow started; the workflow is closed when it
        /// becomes current again.
        /// </summary>
        public AlfaPresentationHandler Activator
        {
            get { return activator; }
            set { activator = value; }
        }

        /// <summary>
        /// The handler of the workflow that was running when this one started.
        /// </summary>
        public AlfaWorkflowHandler PreviousHandler
        {
            get { return previousHandler; }
            set { previousHandler = value; }
        }

        private AlfaModelSource ms
        {
            get { return manager.ModelSource; }
        }

        private AlfaReference UserRef
        {
            get { return ms.User != null ? ms.User.Reference : AlfaReference.Empty; }
        }

        #endregion Properties

        #region Start and close

        /// <summary>
        /// An action event starts a workflow when its button is a workflow button (its tag holds the
        /// workflow settings) or when it opens, runs or performs a workflow. Workflow settings that
        /// are only passed on with the action (to the editors of a running workflow) start none.
        /// </summary>
        public bool IsWorkflowEvent(PresentationEvent e)
        {
            if (e == null || e.Type != PresentationEventType.Action || e.ActionInfo == null)
                return false;
            if (e.ActionInfo.Button != null && e.ActionInfo.Button.Tag is AlfaWorkflowInfo)
                return true;
            ButtonOperation op = e.ActionInfo.Operation;
            return op == ButtonOperation.OpenWorkflow
                || op == ButtonOperation.Workflow_Create
                || op == ButtonOperation.WorkflowStepPerform;
        }

        /// <summary>
        /// Starts following the workflow of the event: its settings are taken from the action (and
        /// put on it, so the editors opened for it see them); performing a step reads the step
        /// named by the action's reference.
        /// </summary>
        public void CreateWorkflowEvent(PresentationEvent e)
        {
            Reset();
            AlfaWorkflowInfo info = GetWorkflowInfo(e.ActionInfo);
            if (info == null && e.ActionInfo.Operation == ButtonOperation.WorkflowStepPerform && !e.ActionInfo.Reference.IsEmpty)
            {
                var stepInfo = AlfaWorkflow.ReadStepInfo(ms, e.ActionInfo.Reference);
                InitiatePerformStepEvent(stepInfo.workflowRef, e.ActionInfo.Reference);
                e.ActionInfo.WorkflowInfo = currentInfo;
                return;
            }

            currentInfo = info;
            if (e.ActionInfo.Reference != null)
                sourceObject = e.ActionInfo.Reference;
            if (info != null)
            {
                e.ActionInfo.WorkflowInfo = info;
                if (info.Step != null)
                {
                    currentStep = info.Step;
                    currentWorkflow = info.Step.Workflow;
                }
            }
            bActive = true;
        }

        /// <summary>
        /// Starts performing a step of a running workflow: the step is read and its artifact is
        /// opened for the user until the workflow event is closed.
        /// </summary>
        public void InitiatePerformStepEvent(AlfaReference aWorkflowRef, AlfaReference aStepRef)
        {
            Reset();
            currentWorkflow = AlfaWorkflow.ReadWorkflow(ms.Context, aWorkflowRef);
            if (currentWorkflow == null)
                throw new PrideRenException(string.Format(Tr.Translate("Workflow {0} not found"), aWorkflowRef.ToString()));
            currentStep = currentWorkflow.ReadStep(aStepRef);
            if (currentStep == null)
                throw new PrideRenException(string.Format(Tr.Translate("Workflow step {0} not found"), aStepRef.ToString()));
            currentInfo = new AlfaWorkflowInfo(currentStep);
            BeginPerforming();
            bActive = true;
        }

        /// <summary>
        /// Ends the workflow event: access opened for the step is withdrawn and the handler becomes
        /// inactive. The step is recorded as performed only through AfterEditInstance.
        /// </summary>
        public void CloseWorkflowEvent(AlfaPresentationManager aManager, PresentationEvent e)
        {
            EndPerforming(false);
            bActive = false;
            activator = null;
        }

        public AlfaWorkflowStep GetCurrentStep()
        {
            return currentStep;
        }

        public AlfaWorkflowInfo GetCurrentInfo()
        {
            return currentInfo;
        }

        #endregion Start and close

        #region Hooks of the presentation handlers

        /// <summary>
        /// An object was created during the workflow: it becomes the artifact of a step that asks
        /// for a new artifact, or the object a workflow started for a new object is created for.
        /// The references concerned are added to aTouched.
        /// </summary>
        public void CompleteCreateInstance(AlfaInstance anInstance, AlfaRefArray aTouched)
        {
            if (!bActive || anInstance == null)
                return;
            AlfaReference instRef = anInstance.Reference;
            if (currentStep != null)
            {
                if (currentStep.NewArtifact && currentStep.Artifact.IsEmpty)
                {
                    currentStep.Artifact = instRef;
                    aTouched?.Add(instRef);
                    BeginPerforming();
                }
            }
            else if (currentInfo != null && currentInfo.Template != null && currentInfo.StartForNewObject)
            {
                newObject = instRef;
                aTouched?.Add(instRef);
            }
        }

        /// <summary>
        /// An object is opened for editing while performing a step: the step's artifact is made
        /// accessible for the user.
        /// </summary>
        public void CompleteEditInstance(AlfaInstance anInstance)
        {
            if (!bActive || currentStep == null || currentWorkflow == null)
                return;
            BeginPerforming();
        }

        /// <summary>
        /// The editor was left; bSaved tells whether it was closed with a save. A saved step
        /// artifact records the step as performed; a saved new object gets the workflow that was
        /// started for it.
        /// </summary>
        public void AfterEditInstance(AlfaInstance anInstance, bool bSaved)
        {
            if (!bActive)
                return;
            if (currentStep != null)
            {
                if (bSaved)
                    EndPerforming(true);
                return;
            }
            if (bSaved && currentInfo != null && currentInfo.Template != null && !newObject.IsEmpty)
            {
                AlfaReference objRef = anInstance != null ? anInstance.Reference : newObject;
                StartForNewObject(objRef);
            }
        }

        /// <summary>
        /// Objects were selected for a workflow that starts for existing objects: the workflow is
        /// started for each of them.
        /// </summary>
        public void CompleteSelection(AlfaRefArray aSelection)
        {
            if (!bActive || currentStep != null || aSelection == null)
                return;
            if (currentInfo == null || currentInfo.Template == null || currentInfo.StartForNewObject)
                return;
            for (int i = 0; i < aSelection.Count; i++)
            {
                var wf = new AlfaWorkflow(ms);
                AlfaWorkflowStep first = wf.CreateForExistingObject(currentInfo.Template, aSelection[i], UserRef, AlfaReference.Empty, true);
                currentWorkflow = wf;
                if (first != null)
                    currentStep = first;
            }
        }

        /// <summary>
        /// The first page of a wizard was completed: its object now exists, so a workflow started
        /// for a new object is created for it.
        /// </summary>
        public void CompleteWizardFirstStep()
        {
            if (!bActive || currentStep != null || newObject.IsEmpty)
                return;
            if (currentInfo != null && currentInfo.Template != null)
                StartForNewObject(newObject);
        }

        #endregion Hooks of the presentation handlers

        #region Implementation

        private static AlfaWorkflowInfo GetWorkflowInfo(AlfaActionInfo anInfo)
        {
            if (anInfo == null)
                return null;
            if (anInfo.WorkflowInfo != null)
                return anInfo.WorkflowInfo;
            if (anInfo.Button != null)
                return anInfo.Button.Tag as AlfaWorkflowInfo;
            return null;
        }

        private void StartForNewObject(AlfaReference anObjRef)
        {
            var wf = new AlfaWorkflow(ms);
            AlfaReference source = sourceObject.IsEmpty ? anObjRef : sourceObject;
            currentStep = wf.CreateForNewObject(currentInfo.Template, source, anObjRef, UserRef, AlfaReference.Empty, true);
            currentWorkflow = wf;
            newObject = AlfaReference.Empty;
        }

        private void BeginPerforming()
        {
            if (bPerforming || currentWorkflow == null || currentStep == null || currentStep.Artifact.IsEmpty)
                return;
            currentWorkflow.BeginStepPerforming(currentStep, UserRef);
            bPerforming = true;
        }

        private void EndPerforming(bool bPerformed)
        {
            if (!bPerforming)
                return;
            currentWorkflow.EndStepPerforming(currentStep, UserRef, bPerformed);
            bPerforming = false;
        }

        private void Reset()
        {
            EndPerforming(false);
            currentInfo = null;
            currentWorkflow = null;
            currentStep = null;
            newObject = AlfaReference.Empty;
            sourceObject = AlfaReference.Empty;
        }

        #endregion Implementation
    }
}
