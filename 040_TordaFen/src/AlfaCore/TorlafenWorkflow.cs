/*
 * Creates, loads and queries workflow instances that carry an asset through the steps of a runtime
 * workflow template. CreateForNewObject and CreateForExistingObject find the current runtime
 * template for a design-time template and check it and the caller's rights. They then call Create,
 * which writes the Workflow row and its relations, and build the start step. That step is resolved
 * and precondition-checked in one in-memory transaction and entered in a second; a System start
 * step is then exited at once when its postconditions hold. The static readers turn Workflow rows
 * into instances through GetAttributes and SetAttributes, and the step readers query WorkflowStep
 * rows linked to this workflow's reference. Each method that writes opens an in-memory transaction
 * only when none is active, so its work joins a caller's open transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

using System.Xml.Serialization;

using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaWorkflow
    {
        /* 
         * Workflow class
         *  This class is responsible for controlling the workflow.
         * Methods:
         *   Create         - creates a new workflow on an asset. The runtime template is passed. 
         *   CreateForNewObject - creates a new workflow on an asset, by storing the new asset on the database.
         *    The runtime template is passed.
         *   CreateForExistingObject - creates a new workflow on an existing asset. The runtime template is passed.
         *   ReadWorkflow   - static method which reads a workflow row
         */
        public const string LOCKSTRING = "AlfaWorkflow";

        /// <summary>
        /// Keeps the model source; every query, relation write and the Cntx property go through it,
        /// so it must not be null.
        /// </summary>
        public AlfaWorkflow(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
        }

        /// <summary>
        /// Takes the model source from the context at once, so aCntx itself must not be null.
        /// </summary>
        public AlfaWorkflow(IAlfaContext aCntx)
            : this(aCntx.ModelSource)
        {
        }

        #region Runtime Instance

        public void OnDebugEvent()
        {
        }

        /// <summary>
        /// When any handler is attached, SendEMails hands outgoing mails to it instead of
        /// collecting or sending them.
        /// </summary>
        public event WorkflowDebugHandler Debugger;

        /// <summary>
        /// Cached runtime template: filled by Create or the Template setter, otherwise loaded from
        /// runtimeTempl on first access to Template.
        /// </summary>
        protected AlfaWorkflowTemplate _wft;

        /// <summary>
        /// Set to Running by Create, parsed from the row by SetAttributes and written to the
        /// database by UpdateState.
        /// </summary>
        protected AlfaWorkflow.States state;

        public States State
        {
            get
            {
                return state;
            }
            // Changes only the in-memory value; UpdateState is the member that also writes the
            // State column.
            set
            {
                state = value;
            }
        }

        /// <summary>
        /// Finished, Withdrawn and Stopped count as completed; every other state counts as active.
        /// The duplicate check in CreateForExistingObject excludes only Finished and Withdrawn
        /// rows, so a Stopped workflow still counts there.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return this.state == States.Finished || this.state == States.Withdrawn || this.state == States.Stopped;
            }
        }

        #endregion

        #region Design Time 
        protected AlfaWorkflowCodeHandler _codeHandler;

        protected AlfaModelSource ms;

        /// <summary>
        /// Builds the handler on first use and calls Init exactly once; Create calls
        /// OnStartWorkflow through this property, so a new workflow's handler is initialized during
        /// creation.
        /// </summary>
        public AlfaWorkflowCodeHandler CodeHandler
        {
            get
            {
                if (_codeHandler == null)
                {
                    _codeHandler = new AlfaWorkflowCodeHandler(this);
                    _codeHandler.Init();
                }

                return _codeHandler;
            }
        }

        protected string name = "";
        protected string caption = "";
        protected bool bAutoStart;
        /// <summary>
        /// Reference fields start as AlfaReference.Empty, so an instance made by a constructor has
        /// no identity, artifact or users until Create or SetAttributes fills them.
        /// </summary>
        protected QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;
        protected QuanoLix.AlfaReference parent = QuanoLix.AlfaReference.Empty;
        protected QuanoLix.AlfaReference artifact = QuanoLix.AlfaReference.Empty;
        protected QuanoLix.AlfaReference sourceArtifact = QuanoLix.AlfaReference.Empty;
        protected QuanoLix.AlfaReference owner = QuanoLix.AlfaReference.Empty;
        protected QuanoLix.AlfaReference initiator = QuanoLix.AlfaReference.Empty;
        protected string category = "";
        /// <summary>
        /// Runtime template reference; Template reads the template from it whenever the cache is
        /// empty.
        /// </summary>
        protected QuanoLix.AlfaReference runtimeTempl = QuanoLix.AlfaReference.Empty;

        protected WorkflowGraph graph;

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        /// <summary>
        /// Read-only: set from the bAutoStart argument of the Create methods, or from the AutoStart
        /// column in SetAttributes when that column exists.
        /// </summary>
        public bool AutoStart
        {
            get { return this.bAutoStart; }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Builds a display text of the caption and instance id, then appends the artifact's
        /// reference image only when the artifact query returns exactly one row; with zero or
        /// several rows the artifact part is left out.
        /// </summary>
        public string GetWorkflowTechImage()
        {
            string sInfo = "Workflow '" + caption + " " + reference.InstanceId.ToString() + "'";
            string stereo = "";
            // Only the class part is used here; the stereotype returned through ref is ignored.
            // Reading Template may load the runtime template from the database.
            string sClass = AlfaClass.ParseClassName(Template.StartBaseClass, ref stereo);

            AlfaSelectSql sql = new AlfaSelectSql(sClass, artifact, "Name,ID");
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (ds.Count == 1)
                sInfo += " Artifact '" + ds.GetRefImage(0, " ") + "'";


            return sInfo;

        }

        public QuanoLix.AlfaReference GetRuntimeTemplateRef()
        {
            return runtimeTempl;
        }

        /// <summary>
        /// Returns the cached template or reads it by runtimeTempl. A null result is cached as
        /// null, so the next access reads again.
        /// </summary>
        public AlfaWorkflowTemplate Template
        {
            get
            {
                if (_wft != null)
                    return _wft;

                _wft = AlfaWorkflowManager.ReadRunTimeTemplate(ms, runtimeTempl);

                return _wft;
            }
            set
            {
                _wft = value;
            }
        }

        /// <summary>
        /// The context is taken from the model source on every access rather than stored
        /// separately.
        /// </summary>
        public IAlfaContext Cntx
        {
            get
            {
                return ms.Context;
            }
        }

        public AlfaModelSource MS
        {
            get
            {
                return ms;
            }
        }



        public QuanoLix.AlfaReference Reference
        {
            get
            {
                return reference;
            }
            set
            {
                reference = value;
            }
        }

        public QuanoLix.AlfaReference Artifact
        {
            get
            {
                return artifact;
            }
            set
            {
                artifact = value;
            }
        }


        public QuanoLix.AlfaReference SourceArtifact
        {
            get
            {
                return sourceArtifact;
            }
            set
            {
                sourceArtifact = value;
            }
        }
        public QuanoLix.AlfaReference Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        public QuanoLix.AlfaReference Initiator
        {
            get
            {
                return initiator;
            }
            set
            {
                initiator = value;
            }
        }

        /// <summary>
        /// Read-only; it stays an empty string unless a member of this class assigns it.
        /// </summary>
        public string Category
        {
            get
            {
                return category;
            }
        }

        #endregion

        /// <summary>
        /// Starts a workflow whose artifact is objRef, or a newly created instance of the start
        /// base class when objRef is empty. aSource is recorded as the SourceArtifact and passed to
        /// the start step as its argument. Returns the start step, already exited when it is a
        /// System step whose postconditions pass.
        /// </summary>
        public AlfaWorkflowStep CreateForNewObject(AlfaWorkflowTemplate designtimeWFT,
                                            QuanoLix.AlfaReference aSource,
                                            QuanoLix.AlfaReference objRef,
                                            QuanoLix.AlfaReference userRef,
                                            QuanoLix.AlfaReference aParentStep,
                                            bool bAutoStart)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "CreateForNewObject:" + designtimeWFT.Name);

            // Resolves the runtime version that is current for the design-time template; null
            // means none exists and is reported with the design-time name.
            AlfaWorkflowTemplate runtimeWFT = AlfaWorkflowManager.ReadCurrentRunTimeTemplate(ms, designtimeWFT.Reference);
            if (runtimeWFT == null)
            {
                string sErr = string.Format(Tr.Translate("Runtime workflow template {0} not found"), designtimeWFT.Name);
                QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                throw new AlfaSolutionException(sErr);
            }

            // Validation runs before any transaction is opened, so a failing template leaves
            // nothing written.
            AlfaWorkflowManager.ValidateTemplate(ms, runtimeWFT);

            // For AuthorizedUsersOnly templates the caller needs edit rights on aSource, because
            // objRef may still be empty at this point.
            if (runtimeWFT.ObjectPermission == AlfaWorkflowTemplate.Permissions.AuthorizedUsersOnly)
            {
                if (!ms.RightsManager.HasEditRights(aSource))
                {
                    string sErr = Tr.Translate("An error has occurred during the initialization of the new workflow. You do not have the relevant access permissions for the object that you are attempting to start the workflow for.");
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new AlfaSolutionException(sErr);
                }
            }

            AlfaWorkflowStep wfStep = null;
            // Opens a transaction only when none is active; bOK stays false if anything below
            // throws, so EndInMemoryTransaction receives false. Inside a caller's transaction
            // nothing is ended here.
            bool ctxWasEmpty = (ms.GetActiveTransaction() == null);
            if (ctxWasEmpty)
                ms.StartInMemoryTransaction();

            bool bOK = false;
            try
            {
                // An empty objRef means the artifact must be created now: the class and optional
                // stereotype come from StartBaseClass, and the stereotype is written only when one
                // was parsed.
                if (objRef.IsEmpty)
                {
                    string stereo = "";
                    string sClass = AlfaClass.ParseClassName(runtimeWFT.StartBaseClass, ref stereo);
                    AlfaInstance inst1 = ms.Context.CreateInstance(sClass);
                    if (inst1 != null && stereo != "")
                        ms.Context.PutValue(inst1, "Stereotype", stereo);

                    objRef = inst1.Reference;
                }

                // Must be set before Create, which writes bAutoStart to the new Workflow row's
                // AutoStart column.
                this.bAutoStart = bAutoStart;
                // Passing aSource as srcObj makes Create add the SourceArtifact relation and set
                // sourceArtifact.
                Create(runtimeWFT, designtimeWFT.Reference, objRef, aSource, userRef, aParentStep);

                // The start step for new objects is named by StartStepForNewObject; a missing
                // template throws, so the first transaction ends with false.
                AlfaWorkflowStepTemplate startWFST = runtimeWFT.StepTemplates.FindByName(runtimeWFT.StartStepForNewObject);
                if (startWFST == null)
                {
                    string sErr = Tr.Translate(string.Format("Workflow start step {0} not found.", runtimeWFT.StartStepForNewObject));
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new AlfaSolutionException(sErr);
                }
                wfStep = new AlfaWorkflowStep(this, startWFST);
                wfStep.NewArtifact = true;
                wfStep.StartStep = true;
                // New-object start steps begin in state None, whereas CreateForExistingObject
                // starts its step as Pending.
                wfStep.State = AlfaWorkflowStep.States.None;


                wfStep.arg = aSource;

                // The step's object is resolved before preconditions are checked; an error from
                // either throws, so EnterStep is never reached.
                QuanoLix.ErrorState eResolve = GetStepObject(wfStep);
                if (eResolve.IsError)
                    throw new AlfaSolutionException(eResolve.Message);

                QuanoLix.ErrorState e1 = CheckPreconditions(wfStep);
                if (e1.IsError)
                    throw new AlfaSolutionException(e1.Message);

                bOK = true;
            }
            finally
            {
                if (ctxWasEmpty)
                    ms.EndInMemoryTransaction(bOK);
            }

            // Entering the step runs in a second transaction, so creation and resolution are ended
            // first with true and the entry is ended on its own; when the caller owns a
            // transaction both phases share it.
            ctxWasEmpty = (ms.GetActiveTransaction() == null);
            if (ctxWasEmpty)
                ms.StartInMemoryTransaction();

            bOK = false;

            try
            {
                EnterStep(wfStep);
                bOK = true;

            }
            finally
            {
                if (ctxWasEmpty)
                    ms.EndInMemoryTransaction(bOK);
            }

            // Only System steps are completed here. When postconditions fail the step stays
            // entered and is still returned.
            if ((wfStep != null) && wfStep.IsSystem)
            {
                ErrorState e = this.CheckPostconditions(wfStep);
                if (e.IsError == false)
                {
                    // End the current memory transaction and start a new one:
                    // only done if there is an open InMemoryTransaction. For Workflows created on V7, System steps were executed
                    // without a New InMemoryTransaction being called resulting in the exception being thrown. 
                    if (ms.GetActiveTransaction() != null)
                    {
                        ms.EndInMemoryTransaction(true);
                        ms.StartInMemoryTransaction();
                    }
                    ExitStep(wfStep, Tr.Translate("The workflow step of type System has been executed."), true);
                }
            }

            // Returns the start step whether or not it was exited above.
            return wfStep;
        }

        /// <summary>
        /// Starts a workflow on an existing artifact objRef without a source artifact, optionally
        /// refusing a second active workflow of the same template on it. Transactions and the
        /// System step handling follow CreateForNewObject.
        /// </summary>
        public AlfaWorkflowStep CreateForExistingObject(AlfaWorkflowTemplate designtimeWFT,
                                            QuanoLix.AlfaReference objRef,
                                            QuanoLix.AlfaReference userRef,
                                            QuanoLix.AlfaReference aParentStep,
                                            bool bAutoStart)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "CreateForExistingObject:" + designtimeWFT.Name);
            AlfaWorkflowTemplate runtimeWFT = AlfaWorkflowManager.ReadCurrentRunTimeTemplate(ms, designtimeWFT.Reference);
            if (runtimeWFT == null)
            {
                string sErr = string.Format(Tr.Translate("Runtime workflow template {0} not found"), designtimeWFT.Name);
                QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                throw new AlfaSolutionException(sErr);
            }

            AlfaWorkflowManager.ValidateTemplate(ms, runtimeWFT);

            // When only one instance is allowed, any Workflow row with the same design-time
            // template and artifact whose state is neither Finished nor Withdrawn blocks the
            // start. It throws WorkflowException before anything is written.
            if (!runtimeWFT.AllowMultipleInstances)
            {
                AlfaSql sql = new AlfaSql("Workflow", "", "");
                sql.Where = "(AND Template CONTAINS " + designtimeWFT.Reference.ToSqlString() +
                                    " Artifact CONTAINS " + objRef.ToSqlString() +
                                    " State NOT LIKE '" + AlfaWorkflow.States.Finished.ToString() +
                                    "' State NOT LIKE '" + AlfaWorkflow.States.Withdrawn.ToString() + "')";
                AlfaDataSet ds = ms.GetDataSet(sql);

                if (ds.Count > 0)
                {
                    string sErr = Tr.Translate("A workflow has already been triggered for this asset. To understand the status of the current workflow step, go to the workflow in the workflow explorer or relevant workflow view and review the Workflow Diagram.");
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new WorkflowException(sErr);
                }
            }

            // Here rights are checked on objRef itself, since the artifact already exists.
            if (runtimeWFT.ObjectPermission == AlfaWorkflowTemplate.Permissions.AuthorizedUsersOnly)
            {
                if (!ms.RightsManager.HasEditRights(objRef))
                {
                    string sErr = Tr.Translate("An error has occurred during the initialization of the new workflow. You do not have the relevant access permissions for the object that you are attempting to start the workflow for.");
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new AlfaSolutionException(sErr);
                }
            }

            AlfaWorkflowStep wfStep = null;
            bool ctxWasEmpty = (ms.GetActiveTransaction() == null);

            if (ctxWasEmpty)
                ms.StartInMemoryTransaction();

            bool bOK = false;

            try
            {
                this.bAutoStart = bAutoStart;
                // An empty source reference makes Create skip the SourceArtifact relation.
                Create(runtimeWFT, designtimeWFT.Reference, objRef, QuanoLix.AlfaReference.Empty, userRef, aParentStep);

                AlfaWorkflowStepTemplate startWFST = runtimeWFT.StepTemplates.FindByName(runtimeWFT.StartStepForExistingObject);
                if (startWFST == null)
                {
                    string sErr = Tr.Translate(string.Format("Workflow start step {0} not found.", runtimeWFT.StartStepForExistingObject));
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new AlfaSolutionException(sErr);
                }

                wfStep = new AlfaWorkflowStep(this, startWFST);
                wfStep.NewArtifact = false;
                wfStep.StartStep = true;
                // Existing-object start steps begin as Pending.
                wfStep.State = AlfaWorkflowStep.States.Pending;

                // Unlike the new-object path, preconditions run before the resolve error is
                // examined, so when both fail the precondition message is the one thrown; each is
                // logged before throwing.
                QuanoLix.ErrorState eResolve = GetStepObject(wfStep);

                QuanoLix.ErrorState e1 = CheckPreconditions(wfStep);
                if (e1.IsError)
                {
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, e1.Message);
                    throw new AlfaSolutionException(e1.Message);
                }
                if (eResolve.IsError)
                {
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, eResolve.Message);
                    throw new AlfaSolutionException(eResolve.Message);
                }
                bOK = true;
            }
            finally
            {
                if (ctxWasEmpty)
                    ms.EndInMemoryTransaction(bOK);
            }
            // Second transaction for entering the step, ended separately from the creation phase
            // as in CreateForNewObject.
            ctxWasEmpty = (ms.GetActiveTransaction() == null);

            if (ctxWasEmpty)
                ms.StartInMemoryTransaction();

            bOK = false;
            try
            {
                EnterStep(wfStep);
                bOK = true;
            }
            finally
            {
                if (ctxWasEmpty)
                    ms.EndInMemoryTransaction(bOK);
            }

            // A System start step is exited at once when its postconditions pass; otherwise it is
            // returned still entered.
            if ((wfStep != null) && wfStep.IsSystem)
            {
                QuanoLix.ErrorState e = this.CheckPostconditions(wfStep);
                if (e.IsError == false)
                {
                    // End the current memory transaction and start a new one:
                    // only done if there is an open InMemoryTransaction. For Workflows created on V7, System steps were executed
                    // without a New InMemoryTransaction being called resulting in the exception being thrown. 
                    if (ms.GetActiveTransaction() != null)
                    {
                        ms.EndInMemoryTransaction(true);
                        ms.StartInMemoryTransaction();
                    }
                    ExitStep(wfStep, Tr.Translate("The workflow step of type System has been executed."), true);
                }

            }



            return wfStep;
        }

        /// <summary>
        /// Writes the Workflow row and its relations, fills this object's fields, stores translated
        /// caption and comment, notifies the code handler and records a WorkflowStarted event, all
        /// in one transaction that joins any active one.
        /// </summary>
        private void Create(AlfaWorkflowTemplate runtimeWFT, QuanoLix.AlfaReference designtimeWFT, QuanoLix.AlfaReference objRef, QuanoLix.AlfaReference srcObj, QuanoLix.AlfaReference userRef, QuanoLix.AlfaReference aParentStep, WorkflowArguments args = null)
        {
            bool ctxWasEmpty = (ms.GetActiveTransaction() == null);
            if (ctxWasEmpty)
                ms.StartInMemoryTransaction();

            bool bOK = false;
            try
            {
                // The stereotype check runs only when StartBaseClass contains ':' and the class
                // has a Stereotype property. When the artifact row is found, its Stereotype must
                // equal the parsed one or a WorkflowException is thrown; when no row is found the
                // check is skipped.
                if (runtimeWFT.StartBaseClass.Contains(":"))
                {
                    // valid base class for objects, check.
                    string stereo = "";
                    string sClass = AlfaClass.ParseClassName(runtimeWFT.StartBaseClass, ref stereo);
                    if (ms.Context.HasProperty(sClass, "Stereotype"))
                    {
                        AlfaSelectSql ssqlObjStereo = new AlfaSelectSql(sClass, objRef, "Stereotype");
                        AlfaDataSet dsObjStereo = ms.GetDataSet(ssqlObjStereo);
                        if (dsObjStereo.Count > 0)
                        {
                            string stereo2 = dsObjStereo.GetString(0, "Stereotype", false);
                            if (stereo != stereo2)
                                throw new WorkflowException(Tr.Translate("Cannot invoke the workflow for an object based on an invalid stereotype."));
                        }
                    }
                }
                // A null instance means the Workflow row could not be created; the error names the
                // runtime template.
                AlfaInstance instWF = ms.Context.CreateInstance("Workflow");
                if (instWF == null)
                {
                    throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("Cannot create the workflow {0}."), runtimeWFT.Name));
                }

                QuanoLix.AlfaReference wfRef = instWF.Reference;

                instWF.PutValue("Name", runtimeWFT.Name);

                bool bHasTranlation = false;
                // GetPrimaryCultureValue supplies the stored text and reports through the ref flag
                // whether the template text is translatable; only then is the raw template text
                // also stored as the translation for culture 1033. Comment and TechComment follow
                // the same pattern.
                AlfaStrValue strVal = new AlfaStrValue(GetPrimaryCultureValue(runtimeWFT.Caption, ref bHasTranlation));
                if (bHasTranlation)
                    strVal.PutTranslation(runtimeWFT.Caption, 1033);
                instWF.PutValue("Caption", strVal);

                bHasTranlation = false;
                strVal = new AlfaStrValue(GetPrimaryCultureValue(runtimeWFT.Comment, ref bHasTranlation));
                if (bHasTranlation)
                    strVal.PutTranslation(runtimeWFT.Comment, 1033);
                instWF.PutValue("Comment", strVal);

                bHasTranlation = false;
                strVal = new AlfaStrValue(GetPrimaryCultureValue(runtimeWFT.TechComment, ref bHasTranlation));
                if (bHasTranlation)
                    strVal.PutTranslation(runtimeWFT.TechComment, 1033);
                instWF.PutValue("TechComment", strVal);

                instWF.PutValue("StartBaseClass", runtimeWFT.StartBaseClass);
                // Every new workflow row starts as Running, with Start set to the local current
                // time.
                instWF.PutValue("State", AlfaWorkflow.States.Running.ToString());
                instWF.PutValue("Category", runtimeWFT.Category);
                instWF.PutValue("Start", DateTime.Now);
                instWF.PutValue("AutoStart", this.bAutoStart);

                // SourceArtifact, both as relation and field, is set only when a source object is
                // given.
                if (!srcObj.IsEmpty)
                {
                    this.sourceArtifact = srcObj;
                    ms.AddRelation(wfRef, "SourceArtifact", srcObj);
                }
                ms.AddRelation(wfRef, "Artifact", objRef);
                // The starting user becomes both Owner and Initiator.
                ms.AddRelation(wfRef, "Owner", userRef);
                ms.AddRelation(wfRef, "Initiator", userRef);
                // Template points to the design-time template and RuntimeTemplate to the resolved
                // version; the duplicate check in CreateForExistingObject matches on Template.
                ms.AddRelation(wfRef, "Template", designtimeWFT);
                ms.AddRelation(wfRef, "RuntimeTemplate", runtimeWFT.Reference);
                if (!aParentStep.IsEmpty)
                    ms.AddRelation(wfRef, "ParentStep", aParentStep);

                #region Initialize properties
                // Fields are filled before Translate and OnStartWorkflow, because Translate reads
                // Template, here served from _wft without a database read, and the event entry
                // below uses initiator.
                this.Reference = wfRef;
                this.Artifact = objRef;
                this.Owner = userRef;
                this.Initiator = userRef;
                this.state = States.Running;
                this.runtimeTempl = runtimeWFT.Reference;
                this._wft = runtimeWFT;
                #endregion

                Translate(instWF);

                CodeHandler.OnStartWorkflow();

                // Records the start event for the initiator just assigned, with an empty message.
                AddEventEntry(initiator, AlfaWorkflowEvent.Types.WorkflowStarted, DateTime.Now, "");
                bOK = true;
            }
            finally
            {
                if (ctxWasEmpty)
                    ms.EndInMemoryTransaction(bOK);
            }
        }

        /// <summary>
        /// Loads one workflow by reference using the columns from GetAttributes; a missing row
        /// throws instead of returning null.
        /// </summary>
        public static AlfaWorkflow ReadWorkflow(IAlfaContext aCntx, QuanoLix.AlfaReference aRef)
        {
            AlfaWorkflow wf = new AlfaWorkflow(aCntx);
            string sWFAttr = GetAttributes(aCntx.ModelSource);
            AlfaSql sql = new AlfaSql("Workflow", sWFAttr, "");
            sql.Where = "REFSTR = " + aRef.ToSqlString();
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            if (ds.Count == 0)
                throw new AlfaSolutionException(Tr.Translate("Workflow not found"));

            wf.SetAttributes(ds, 0);
            return wf;
        }

        /// <summary>
        /// Loads many workflows in one query, keyed by their reference. Null or empty input returns
        /// an empty dictionary without a query, and references with no row are simply absent from
        /// the result.
        /// </summary>
        public static Dictionary<QuanoLix.AlfaReference, AlfaWorkflow> ReadWorkflows(IAlfaContext aCntx, AlfaRefArray aRefs)
        {
            Dictionary<QuanoLix.AlfaReference, AlfaWorkflow> workflows = new Dictionary<QuanoLix.AlfaReference, AlfaWorkflow>();
            if (aRefs == null || aRefs.Count == 0)
                return workflows;

            string sWFAttr = GetAttributes(aCntx.ModelSource);
            AlfaSql sql = new AlfaSql("Workflow", sWFAttr, "");
            // The IN list is a named parameter rather than inline text; the helper supplies the
            // split reference list and decides whether the parser may split the IN expression.
            sql.Where = "REFSTR IN (" + ExtendedDataSetHelper.NonConvertableInExpressionVariableName + ")";
            string sQuery = sql.GetQuery();

            AlfaSqlQuery query = AlfaSqlParser.GetParser(sQuery, aCntx.ModelSource).CreateQuery(sQuery);
            string sInExpression = ExtendedDataSetHelper.GetInExpressionAsSplitString(aRefs);
            NameValueCollection parameters = new NameValueCollection();
            ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(parameters, sInExpression);
            query.ShouldSplitInOperatorExpression = ExtendedDataSetHelper.ShouldConvertInExpression;
            query.SetParameters(parameters, false);

            AlfaDataSet ds = aCntx.ModelSource.GetDataSet(query);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaWorkflow wf = new AlfaWorkflow(aCntx);
                wf.SetAttributes(ds, i);
                // A repeated reference overwrites the earlier entry, so each key holds one
                // instance.
                workflows[wf.Reference] = wf;
            }
            return workflows;
        }

        /// <summary>
        /// Loads runtime templates by reference, joining each with its design-time WorkflowTemplate
        /// row to get the owner. Rows without a matching design-time template are not returned.
        /// </summary>
        public static Dictionary<QuanoLix.AlfaReference, AlfaWorkflowTemplate> ReadWorkflowTemplates(IAlfaContext aCntx, AlfaRefArray aRefs)
        {
            Dictionary<QuanoLix.AlfaReference, AlfaWorkflowTemplate> templates = new Dictionary<QuanoLix.AlfaReference, AlfaWorkflowTemplate>();
            if (aRefs == null || aRefs.Count == 0)
                return templates;

            string sSql = "SELECT T.REFSTR, T.XMLDEF \"ALFA_WF_RUNTIMETEMPLATE.XmlDef\", T.TEMPLATE \"ALFA_WF_RUNTIMETEMPLATE.Template\", W.OWNER \"WorkflowTemplate.Owner\" \r\n" +
                          "FROM ALFA_WF_RUNTIMETEMPLATE T, WORKFLOWTEMPLATE W \r\n" +
                          "WHERE T.TEMPLATE = W.REFSTR \r\n" +
                          " AND T.REFSTR IN (" + aRefs.ToSqlInClauseString() + ") ";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sSql);
            if (ds.Count == 0)
                return templates;

            // Makes ds[i].Reference come from the REFSTR column, which the template key below
            // depends on.
            ds.SetRowReferenceFromColumn("REFSTR");
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaWorkflowTemplate wft = new AlfaWorkflowTemplate();
                wft.Reference = ds[i].Reference;
                string sXmlDef = ds.GetString(i, "ALFA_WF_RUNTIMETEMPLATE.XmlDef");
                // A definition that fails to deserialize is logged at debug level only; the
                // template is still added with just its reference and owner.
                try
                {
                    QuanoLix.XmlSerializableUtils.ReadXml(wft, "AlfaWorkflowTemplate", sXmlDef);
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, ex.Message, ex);
                }
                wft.Owner = ds.GetReference(i, "WorkflowTemplate.Owner");
                templates[wft.Reference] = wft;
            }
            return templates;
        }

        /// <summary>
        /// Reads the first WorkflowStep row whose Name matches aName with LIKE and returns it
        /// through ReadStep; no match returns null.
        /// </summary>
        public AlfaWorkflowStep FindStepByName(string aName)
        {
            AlfaSql sqlFind = new AlfaSql("WorkflowStep", "", "");
            sqlFind.Where = "Name like '" + AlfaSql.GetSqlString(aName) + "'";
            AlfaDataSet ds = this.Cntx.GetDataSet(sqlFind);
            if (ds.Count == 0)
                return null;

            return ReadStep(ds[0].Reference);
        }

        /// <summary>
        /// Returns this workflow's steps that are Pending, or when bOnlyPending is false also those
        /// in Error, Entering, Exiting, Expiring, Refusing, Suspended or Withdrawn. The filter uses
        /// prefix form: with bOnlyPending true it reads (AND Workflow CONTAINS ref (OR State =
        /// 'Pending')), the final two parentheses closing OR and AND.
        /// </summary>
        public AlfaWorkflowStepArray ReadCurrentSteps(bool bOnlyPending)
        {
            AlfaWorkflowStepArray wSteps = new AlfaWorkflowStepArray();
            AlfaSql sql = new AlfaSql("WorkflowStep",
                                        "NewArtifact,StartStep,Artifact,PreviousStep," +
                                          "Name,State,LastError,SignOnUsers,SignOffUsers,Caption," +
                                          "DueDate,ReminderFrequence,SignOnUserGroups,SignOffUserGroups");

            sql.Where = "(AND Workflow CONTAINS " + reference.ToSqlString() +
            " (OR State = '" + AlfaWorkflowStep.States.Pending.ToString() + "'";

            if (!bOnlyPending)
            {
                sql.Where += " State = '" + AlfaWorkflowStep.States.Error.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Entering.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Exiting.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Expiring.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Refusing.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Suspended.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Withdrawn.ToString() + "'";
            }
            sql.Where += "))";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                // Each step is bound to this workflow instance and filled from its row.
                AlfaWorkflowStep step = new AlfaWorkflowStep(this);
                step.SetAttributes(ds, i);
                wSteps.Add(step);
            }
            return wSteps;
        }

        /// <summary>
        /// Gets step type and GDB or GDV reference from wfs reference
        /// </summary>
        /// <param name="wfsRef">Workflow Step Reference</param>
        /// <returns>Step type and GDB or GDV</returns>
        /// <exception cref="QuanoLix.TorlafenSolutionException"></exception>
        public static (QuanoLix.AlfaReference workflowRef, AlfaWorkflowStepTemplate.Types type, string aGDBorGDV) ReadStepInfo(AlfaModelSource ms, QuanoLix.AlfaReference wfsRef)
        {
            AlfaWorkflowStepTemplate.Types stepType = AlfaWorkflowStepTemplate.Types.Unknown;
            QuanoLix.AlfaReference workflowRef = QuanoLix.AlfaReference.Empty;
            string GDBorGDV = "";

            AlfaSql sql = new AlfaSelectSql("WorkflowStep", wfsRef, "Type,Workflow");
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds) == false)
            {
                AlfaWorkflowStepTemplate.Types type2;
                string type = ds[0].GetString(0, false);
                // A Type value that does not parse as an enum name leaves the step type Unknown;
                // the workflow reference and view are still filled.
                if (Enum.TryParse<AlfaWorkflowStepTemplate.Types>(type, out type2))
                {
                    stepType = type2;
                }

                workflowRef = ds[0].GetReference(1);
                AlfaWorkflow wf = AlfaWorkflow.ReadWorkflow(ms.Context, workflowRef);
                AlfaWorkflowStep wfs = wf.ReadStep(wfsRef);
                if (wfs == null)
                {
                    throw new AlfaSolutionException(AlfaWorkflow.MSG_LOCKED);
                }
                // GuidedDataView steps report their View; every other type reports TargetGDV.
                if (wfs.Template.Type == AlfaWorkflowStepTemplate.Types.GuidedDataView)
                    GDBorGDV = wfs.Template.View;
                else
                    GDBorGDV = wfs.Template.TargetGDV;
            }

            return (workflowRef, stepType, GDBorGDV);
        }
        /// <summary>
        /// Static form of ReadCurrentSteps with the same state filter, returning only step
        /// references and reading no step attributes.
        /// </summary>
        public static AlfaRefArray ReadCurrentSteps(AlfaModelSource ms, QuanoLix.AlfaReference wfRef, bool bOnlyPending)
        {
            AlfaSql sql = new AlfaSql("WorkflowStep", "");

            sql.Where =
               "(AND Workflow CONTAINS " + wfRef.ToSqlString() +
               " (OR State = '" + AlfaWorkflowStep.States.Pending.ToString() + "'";

            if (!bOnlyPending)
            {
                sql.Where += " State = '" + AlfaWorkflowStep.States.Error.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Entering.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Exiting.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Expiring.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Refusing.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Suspended.ToString() + "'" +
                " State = '" + AlfaWorkflowStep.States.Withdrawn.ToString() + "'";
            }
            sql.Where += "))";

            AlfaDataSet ds = ms.GetDataSet(sql);
            AlfaRefArray result = ds.GetRowsReferences();
            return result;
        }

        /// <summary>
        /// Reads one step with the same columns as ReadCurrentSteps; an unknown reference returns
        /// null.
        /// </summary>
        public AlfaWorkflowStep ReadStep(QuanoLix.AlfaReference stepRef)
        {
            AlfaSelectSql sql = new AlfaSelectSql("WorkflowStep", stepRef,
                                    "NewArtifact,StartStep,Artifact,PreviousStep," +
                                    "Name,State,LastError,SignOnUsers,SignOffUsers,Caption," +
                                    "DueDate,ReminderFrequence,SignOnUserGroups,SignOffUserGroups");

            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (ds.Count == 0)
            {
                return null;
            }
            AlfaWorkflowStep step = new AlfaWorkflowStep(this);
            step.SetAttributes(ds, 0);
            return step;
        }

        /// <summary>
        /// Column list for Workflow queries; AutoStart and SourceArtifact are appended only when
        /// the model defines them. With both defined the list ends in
        /// ",Template,AutoStart,SourceArtifact". SetAttributes checks for these columns before
        /// reading them.
        /// </summary>
        public static string GetAttributes(AlfaModelSource ms)
        {
            string sWFAttr = "Name,Artifact,Initiator,Owner,State,Caption,Category,RuntimeTemplate,Template";
            if (ms.Context.HasProperty("Workflow", "AutoStart"))
                sWFAttr += ",AutoStart";

            if (ms.Context.HasProperty("Workflow", "SourceArtifact"))
                sWFAttr += ",SourceArtifact";

            return sWFAttr;
        }

        /// <summary>
        /// Fills this instance from row iRow of a dataset queried with the GetAttributes columns.
        /// </summary>
        public void SetAttributes(AlfaDataSet ds, int iRow)
        {
            reference = ds[iRow].Reference;

            // A State text that is not an enum name is logged at debug level and leaves state
            // unchanged, which for a fresh instance is the enum's default value.
            string state = ds.GetString(iRow, "State", false);
            try
            {
                this.state = (States)Enum.Parse(typeof(States), state);
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, ex.Message, ex);
            }

            // Caption is replaced only when the column yields a value, and then with its
            // translated string.
            AlfaValue av = ds.GetValue(iRow, "Caption");
            if (av != null)
            {
                caption = av.ToTranslatedString();
            }
            name = ds.GetString(iRow, "Name");

            this.artifact = ds.GetReference(iRow, "Artifact");
            if (ds.Columns.Contains("SourceArtifact"))
                this.sourceArtifact = ds.GetReference(iRow, "SourceArtifact");
            this.owner = ds.GetReference(iRow, "Owner");
            this.initiator = ds.GetReference(iRow, "Initiator");

            this.runtimeTempl = ds.GetReference(iRow, "RuntimeTemplate");

            // Without an AutoStart column the flag is forced to false rather than kept.
            if (ds.Columns.Contains("AutoStart"))
            {
                this.bAutoStart = ds.GetBool(iRow, "AutoStart");
            }
            else
            {
                this.bAutoStart = false;
            }
        }

        /// <summary>
        /// Writes the new state to this workflow's row first and updates the field after; if the
        /// command throws, the in-memory state keeps its old value.
        /// </summary>
        public void UpdateState(AlfaWorkflow.States trgState)
        {
            AlfaUpdateSql sql = new AlfaUpdateSql("Workflow");
            sql.Where = "REFSTR CONTAINS " + reference.ToSqlString();
            sql.Update = "State = '" + trgState.ToString() + "'";
            ms.ExecuteCommandSql(sql);
            state = trgState;
        }

        /// <summary>
        /// Mails are handed to the Debugger handlers when any are attached, else added to the
        /// manager's collected list when collecting is on, else sent through the manager. An empty
        /// array does nothing.
        /// </summary>
        public void SendEMails(EMailInfoArray emails)
        {
            if (emails.Count == 0)
                return;
            if (Debugger != null)
            {
                WorkflowDebugArg arg1 = new WorkflowDebugArg();
                arg1.EMails = emails;
                Debugger(arg1);
            }
            else if (AlfaWorkflowManager.CollectEMails)
            {
                AlfaWorkflowManager.CollectedEMails.AddRange(emails);
            }
            else
            {
                AlfaWorkflowManager.SendEMails(ms, emails);
            }
        }

        /// <summary>
        /// For each data culture, translates the template caption and comment, and stores a
        /// translation on the instance only when it differs from the template's raw text.
        /// </summary>
        public void Translate(AlfaInstance wfInst)
        {
            QuanoLix.AlfaIntArray cultMan = ms.MultiCultureManager.DataCultures;
            string titl = "";

            for (int i = 0; i < cultMan.Count; i++)
            {
                titl = AlfaWorkflowManager.Translate(ms, this.Template.Caption, cultMan[i]);
                if (titl != this.Template.Caption)
                    wfInst.PutValueTranslation("Caption", titl, cultMan[i]);
                titl = AlfaWorkflowManager.Translate(ms, this.Template.Comment, cultMan[i]);
                if (titl != this.Template.Comment)
                    wfInst.PutValueTranslation("Comment", titl, cultMan[i]);
            }
        }

        /// <summary>
        /// The filter reads (AND Step = ref Message IS NOT NULL Type = 'type'); with Types.None the
        /// Type clause is left out. Returns true when at least one row matches.
        /// </summary>
        public bool HasStepEvents(QuanoLix.AlfaReference stepRef, AlfaWorkflowEvent.Types aType)
        {
            AlfaSql sql = new AlfaSql("WorkflowStep", "", "");
            sql.Where = "(AND Step = " + stepRef.ToSqlString() +
                " Message IS NOT NULL ";

            if (aType != AlfaWorkflowEvent.Types.None)
                sql.Where += " Type = '" + aType.ToString() + "'";
            sql.Where += ")";

            AlfaDataSet ds = Cntx.GetDataSet(sql);

            return ds.Count > 0;
        }

        /// <summary>
        /// Returns the workflow name, which is an empty string until Create sets the row's name or
        /// SetAttributes reads it.
        /// </summary>
        public override string ToString()
        {
            return this.name;
        }
    }

}
