using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

using System.Xml.Serialization;

using QuanoLix;

namespace TordaFen
{
    public partial class TorlafenWorkflow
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
        public const string LOCKSTRING = "TorlafenWorkflow";

        public TorlafenWorkflow(TorlafenModelSource aModelSource)
        {
            ms = aModelSource;
        }

        public TorlafenWorkflow(ITorlafenContext aCntx)
            : this(aCntx.ModelSource)
        {
        }

        #region Runtime Instance

        public void OnDebugEvent()
        {
        }

        public event WorkflowDebugHandler Debugger;

        protected TorlafenWorkflowTemplate _wft;

        protected TorlafenWorkflow.States state;

        public States State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        /// <summary>
        /// Finished, Withdrawn and Stopped are the end states; any other state counts as still
        /// open.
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
        protected TorlafenWorkflowCodeHandler _codeHandler;

        protected TorlafenModelSource ms;

        /// <summary>
        /// The code handler is created and initialized on first use and then reused for this run.
        /// </summary>
        public TorlafenWorkflowCodeHandler CodeHandler
        {
            get
            {
                if (_codeHandler == null)
                {
                    _codeHandler = new TorlafenWorkflowCodeHandler(this);
                    _codeHandler.Init();
                }

                return _codeHandler;
            }
        }

        protected string name = "";
        protected string caption = "";
        protected bool bAutoStart;
        protected QuanoLix.TorlafenReference reference = QuanoLix.TorlafenReference.Empty;
        protected QuanoLix.TorlafenReference parent = QuanoLix.TorlafenReference.Empty;
        protected QuanoLix.TorlafenReference artifact = QuanoLix.TorlafenReference.Empty;
        protected QuanoLix.TorlafenReference sourceArtifact = QuanoLix.TorlafenReference.Empty;
        protected QuanoLix.TorlafenReference owner = QuanoLix.TorlafenReference.Empty;
        protected QuanoLix.TorlafenReference initiator = QuanoLix.TorlafenReference.Empty;
        protected string category = "";
        protected QuanoLix.TorlafenReference runtimeTempl = QuanoLix.TorlafenReference.Empty;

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
        /// The record name is added only when exactly one matching record row is found.
        /// </summary>
        public string GetWorkflowTechImage()
        {
            string sInfo = "Workflow '" + caption + " " + reference.InstanceId.ToString() + "'";
            string stereo = "";
            string sClass = TorlafenClass.ParseClassName(Template.StartBaseClass, ref stereo);

            TorlafenSelectSql sql = new TorlafenSelectSql(sClass, artifact, "Name,ID");
            TorlafenDataSet ds = Cntx.GetDataSet(sql);
            if (ds.Count == 1)
                sInfo += " Artifact '" + ds.GetRefImage(0, " ") + "'";


            return sInfo;

        }

        public QuanoLix.TorlafenReference GetRuntimeTemplateRef()
        {
            return runtimeTempl;
        }

        /// <summary>
        /// The runtime template is read on first access and cached; Create sets it directly so no
        /// read is needed there.
        /// </summary>
        public TorlafenWorkflowTemplate Template
        {
            get
            {
                if (_wft != null)
                    return _wft;

                _wft = TorlafenWorkflowManager.ReadRunTimeTemplate(ms, runtimeTempl);

                return _wft;
            }
            set
            {
                _wft = value;
            }
        }

        public ITorlafenContext Cntx
        {
            get
            {
                return ms.Context;
            }
        }

        public TorlafenModelSource MS
        {
            get
            {
                return ms;
            }
        }



        public QuanoLix.TorlafenReference Reference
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

        public QuanoLix.TorlafenReference Artifact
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


        public QuanoLix.TorlafenReference SourceArtifact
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
        public QuanoLix.TorlafenReference Owner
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

        public QuanoLix.TorlafenReference Initiator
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

        public string Category
        {
            get
            {
                return category;
            }
        }

        #endregion

        public TorlafenWorkflowStep CreateForNewObject(TorlafenWorkflowTemplate designtimeWFT,
                                            QuanoLix.TorlafenReference aSource,
                                            QuanoLix.TorlafenReference objRef,
                                            QuanoLix.TorlafenReference userRef,
                                            QuanoLix.TorlafenReference aParentStep,
                                            bool bAutoStart)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "CreateForNewObject:" + designtimeWFT.Name);

            TorlafenWorkflowTemplate runtimeWFT = TorlafenWorkflowManager.ReadCurrentRunTimeTemplate(ms, designtimeWFT.Reference);
            if (runtimeWFT == null)
            {
                string sErr = string.Format(Tr.Translate("Runtime workflow template {0} not found"), designtimeWFT.Name);
                QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                throw new TorlafenSolutionException(sErr);
            }

            TorlafenWorkflowManager.ValidateTemplate(ms, runtimeWFT);

            if (runtimeWFT.ObjectPermission == TorlafenWorkflowTemplate.Permissions.AuthorizedUsersOnly)
            {
                if (!ms.RightsManager.HasEditRights(aSource))
                {
                    string sErr = Tr.Translate("An error has occurred during the initialization of the new workflow. You do not have the relevant access permissions for the object that you are attempting to start the workflow for.");
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new TorlafenSolutionException(sErr);
                }
            }

            TorlafenWorkflowStep wfStep = null;
            // A transaction is opened here only when the caller has none; the matching finally
            // closes only what this method opened, so an outer caller's transaction stays under
            // the caller's control.
            bool ctxWasEmpty = (ms.GetActiveTransaction() == null);
            if (ctxWasEmpty)
                ms.StartInMemoryTransaction();

            bool bOK = false;
            try
            {
                // An empty objRef means no record exists yet; a new instance of the start base
                // class is created and, when the class name carries a stereotype, that stereotype
                // is written to it.
                if (objRef.IsEmpty)
                {
                    string stereo = "";
                    string sClass = TorlafenClass.ParseClassName(runtimeWFT.StartBaseClass, ref stereo);
                    TorlafenInstance inst1 = ms.Context.CreateInstance(sClass);
                    if (inst1 != null && stereo != "")
                        ms.Context.PutValue(inst1, "Stereotype", stereo);

                    // This dereference runs even when CreateInstance returned null, so a failed
                    // create surfaces here as an exception rather than as an empty reference.
                    objRef = inst1.Reference;
                }

                this.bAutoStart = bAutoStart;
                Create(runtimeWFT, designtimeWFT.Reference, objRef, aSource, userRef, aParentStep);

                TorlafenWorkflowStepTemplate startWFST = runtimeWFT.StepTemplates.FindByName(runtimeWFT.StartStepForNewObject);
                if (startWFST == null)
                {
                    string sErr = Tr.Translate(string.Format("Workflow start step {0} not found.", runtimeWFT.StartStepForNewObject));
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new TorlafenSolutionException(sErr);
                }
                wfStep = new TorlafenWorkflowStep(this, startWFST);
                wfStep.NewArtifact = true;
                wfStep.StartStep = true;
                wfStep.State = TorlafenWorkflowStep.States.None;


                // The source record is handed to the step as its argument so that resolving the
                // step object and checking preconditions can see it.
                wfStep.arg = aSource;

                QuanoLix.ErrorState eResolve = GetStepObject(wfStep);
                if (eResolve.IsError)
                    throw new TorlafenSolutionException(eResolve.Message);

                QuanoLix.ErrorState e1 = CheckPreconditions(wfStep);
                if (e1.IsError)
                    throw new TorlafenSolutionException(e1.Message);

                bOK = true;
            }
            finally
            {
                if (ctxWasEmpty)
                    ms.EndInMemoryTransaction(bOK);
            }

            // Entering the start step runs in a second, separate transaction, so the workflow row
            // and start step set up above are committed (or rolled back) before any step entry
            // logic runs.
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

            // System steps need no user action: once postconditions hold, the step is exited at
            // once in the same call, so the returned step may already be finished.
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

            return wfStep;
        }

        public TorlafenWorkflowStep CreateForExistingObject(TorlafenWorkflowTemplate designtimeWFT,
                                            QuanoLix.TorlafenReference objRef,
                                            QuanoLix.TorlafenReference userRef,
                                            QuanoLix.TorlafenReference aParentStep,
                                            bool bAutoStart)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, "CreateForExistingObject:" + designtimeWFT.Name);
            TorlafenWorkflowTemplate runtimeWFT = TorlafenWorkflowManager.ReadCurrentRunTimeTemplate(ms, designtimeWFT.Reference);
            if (runtimeWFT == null)
            {
                string sErr = string.Format(Tr.Translate("Runtime workflow template {0} not found"), designtimeWFT.Name);
                QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                throw new TorlafenSolutionException(sErr);
            }

            TorlafenWorkflowManager.ValidateTemplate(ms, runtimeWFT);

            // With multiple instances disallowed, any run of the same design-time template on the
            // same record that is neither Finished nor Withdrawn blocks a new start; a Stopped run
            // does not block.
            if (!runtimeWFT.AllowMultipleInstances)
            {
                TorlafenSql sql = new TorlafenSql("Workflow", "", "");
                sql.Where = "(AND Template CONTAINS " + designtimeWFT.Reference.ToSqlString() +
                                    " Artifact CONTAINS " + objRef.ToSqlString() +
                                    " State NOT LIKE '" + TorlafenWorkflow.States.Finished.ToString() +
                                    "' State NOT LIKE '" + TorlafenWorkflow.States.Withdrawn.ToString() + "')";
                TorlafenDataSet ds = ms.GetDataSet(sql);

                if (ds.Count > 0)
                {
                    string sErr = Tr.Translate("A workflow has already been triggered for this asset. To understand the status of the current workflow step, go to the workflow in the workflow explorer or relevant workflow view and review the Workflow Diagram.");
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new WorkflowException(sErr);
                }
            }

            if (runtimeWFT.ObjectPermission == TorlafenWorkflowTemplate.Permissions.AuthorizedUsersOnly)
            {
                if (!ms.RightsManager.HasEditRights(objRef))
                {
                    string sErr = Tr.Translate("An error has occurred during the initialization of the new workflow. You do not have the relevant access permissions for the object that you are attempting to start the workflow for.");
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new TorlafenSolutionException(sErr);
                }
            }

            TorlafenWorkflowStep wfStep = null;
            bool ctxWasEmpty = (ms.GetActiveTransaction() == null);

            if (ctxWasEmpty)
                ms.StartInMemoryTransaction();

            bool bOK = false;

            try
            {
                this.bAutoStart = bAutoStart;
                // No source record exists on this path, so an empty source is passed and no
                // SourceArtifact relation is written.
                Create(runtimeWFT, designtimeWFT.Reference, objRef, QuanoLix.TorlafenReference.Empty, userRef, aParentStep);

                TorlafenWorkflowStepTemplate startWFST = runtimeWFT.StepTemplates.FindByName(runtimeWFT.StartStepForExistingObject);
                if (startWFST == null)
                {
                    string sErr = Tr.Translate(string.Format("Workflow start step {0} not found.", runtimeWFT.StartStepForExistingObject));
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, sErr);
                    throw new TorlafenSolutionException(sErr);
                }

                wfStep = new TorlafenWorkflowStep(this, startWFST);
                wfStep.NewArtifact = false;
                wfStep.StartStep = true;
                wfStep.State = TorlafenWorkflowStep.States.Pending;

                // Unlike the new-record path, a failure to resolve the step object is reported
                // only after preconditions pass, so a precondition error wins when both fail.
                QuanoLix.ErrorState eResolve = GetStepObject(wfStep);

                QuanoLix.ErrorState e1 = CheckPreconditions(wfStep);
                if (e1.IsError)
                {
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, e1.Message);
                    throw new TorlafenSolutionException(e1.Message);
                }
                if (eResolve.IsError)
                {
                    QuanoLix.LogHelper.WriteError(LogSubjects.Workflow, eResolve.Message);
                    throw new TorlafenSolutionException(eResolve.Message);
                }
                bOK = true;
            }
            finally
            {
                if (ctxWasEmpty)
                    ms.EndInMemoryTransaction(bOK);
            }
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

        private void Create(TorlafenWorkflowTemplate runtimeWFT, QuanoLix.TorlafenReference designtimeWFT, QuanoLix.TorlafenReference objRef, QuanoLix.TorlafenReference srcObj, QuanoLix.TorlafenReference userRef, QuanoLix.TorlafenReference aParentStep, WorkflowArguments args = null)
        {
            bool ctxWasEmpty = (ms.GetActiveTransaction() == null);
            if (ctxWasEmpty)
                ms.StartInMemoryTransaction();

            bool bOK = false;
            try
            {
                // A colon in the start base class means it carries a stereotype; the existing
                // record must have the same stereotype, otherwise starting is refused. A record
                // with no row found is not checked.
                if (runtimeWFT.StartBaseClass.Contains(":"))
                {
                    // valid base class for objects, check.
                    string stereo = "";
                    string sClass = TorlafenClass.ParseClassName(runtimeWFT.StartBaseClass, ref stereo);
                    if (ms.Context.HasProperty(sClass, "Stereotype"))
                    {
                        TorlafenSelectSql ssqlObjStereo = new TorlafenSelectSql(sClass, objRef, "Stereotype");
                        TorlafenDataSet dsObjStereo = ms.GetDataSet(ssqlObjStereo);
                        if (dsObjStereo.Count > 0)
                        {
                            string stereo2 = dsObjStereo.GetString(0, "Stereotype", false);
                            if (stereo != stereo2)
                                throw new WorkflowException(Tr.Translate("Cannot invoke the workflow for an object based on an invalid stereotype."));
                        }
                    }
                }
                TorlafenInstance instWF = ms.Context.CreateInstance("Workflow");
                if (instWF == null)
                {
                    throw new QuanoLix.TorlafenSolutionException(string.Format(Tr.Translate("Cannot create the workflow {0}."), runtimeWFT.Name));
                }

                QuanoLix.TorlafenReference wfRef = instWF.Reference;

                instWF.PutValue("Name", runtimeWFT.Name);

                // Each text is stored in the primary culture, and when the template value was a
                // translation, the original text is also kept under culture 1033.
                bool bHasTranlation = false;
                TorlafenStrValue strVal = new TorlafenStrValue(GetPrimaryCultureValue(runtimeWFT.Caption, ref bHasTranlation));
                if (bHasTranlation)
                    strVal.PutTranslation(runtimeWFT.Caption, 1033);
                instWF.PutValue("Caption", strVal);

                bHasTranlation = false;
                strVal = new TorlafenStrValue(GetPrimaryCultureValue(runtimeWFT.Comment, ref bHasTranlation));
                if (bHasTranlation)
                    strVal.PutTranslation(runtimeWFT.Comment, 1033);
                instWF.PutValue("Comment", strVal);

                bHasTranlation = false;
                strVal = new TorlafenStrValue(GetPrimaryCultureValue(runtimeWFT.TechComment, ref bHasTranlation));
                if (bHasTranlation)
                    strVal.PutTranslation(runtimeWFT.TechComment, 1033);
                instWF.PutValue("TechComment", strVal);

                instWF.PutValue("StartBaseClass", runtimeWFT.StartBaseClass);
                instWF.PutValue("State", TorlafenWorkflow.States.Running.ToString());
                instWF.PutValue("Category", runtimeWFT.Category);
                instWF.PutValue("Start", DateTime.Now);
                instWF.PutValue("AutoStart", this.bAutoStart);

                if (!srcObj.IsEmpty)
                {
                    this.sourceArtifact = srcObj;
                    ms.AddRelation(wfRef, "SourceArtifact", srcObj);
                }
                ms.AddRelation(wfRef, "Artifact", objRef);
                // Owner and Initiator both start as the starting user; the run's owner can later
                // differ, the initiator stays who started it.
                ms.AddRelation(wfRef, "Owner", userRef);
                ms.AddRelation(wfRef, "Initiator", userRef);
                ms.AddRelation(wfRef, "Template", designtimeWFT);
                ms.AddRelation(wfRef, "RuntimeTemplate", runtimeWFT.Reference);
                // ParentStep links a run started from a step of another workflow; top-level runs
                // have no such relation.
                if (!aParentStep.IsEmpty)
                    ms.AddRelation(wfRef, "ParentStep", aParentStep);

                #region Initialize properties
                // The in-memory fields are set to match the stored row so that Translate, the code
                // handler and the event entry below see the new run.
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

                // The start event is written last, so it exists only if every earlier step in this
                // transaction succeeded.
                AddEventEntry(initiator, TorlafenWorkflowEvent.Types.WorkflowStarted, DateTime.Now, "");
                bOK = true;
            }
            finally
            {
                if (ctxWasEmpty)
                    ms.EndInMemoryTransaction(bOK);
            }
        }

        public static TorlafenWorkflow ReadWorkflow(ITorlafenContext aCntx, QuanoLix.TorlafenReference aRef)
        {
            TorlafenWorkflow wf = new TorlafenWorkflow(aCntx);
            // Columns AutoStart and SourceArtifact are read only when the Workflow class defines
            // them, so older schemas still load.
            string sWFAttr = GetAttributes(aCntx.ModelSource);
            TorlafenSql sql = new TorlafenSql("Workflow", sWFAttr, "");
            sql.Where = "REFSTR = " + aRef.ToSqlString();
            TorlafenDataSet ds = aCntx.GetDataSet(sql);
            // A missing row is an error here, unlike ReadStep, which returns null.
            if (ds.Count == 0)
                throw new TorlafenSolutionException(Tr.Translate("Workflow not found"));

            wf.SetAttributes(ds, 0);
            return wf;
        }

        public static Dictionary<QuanoLix.TorlafenReference, TorlafenWorkflow> ReadWorkflows(ITorlafenContext aCntx, TorlafenRefArray aRefs)
        {
            Dictionary<QuanoLix.TorlafenReference, TorlafenWorkflow> workflows = new Dictionary<QuanoLix.TorlafenReference, TorlafenWorkflow>();
            if (aRefs == null || aRefs.Count == 0)
                return workflows;

            string sWFAttr = GetAttributes(aCntx.ModelSource);
            TorlafenSql sql = new TorlafenSql("Workflow", sWFAttr, "");
            // The reference list is passed as a parameter that the query may split into several IN
            // expressions, which keeps long lists within database limits.
            sql.Where = "REFSTR IN (" + ExtendedDataSetHelper.NonConvertableInExpressionVariableName + ")";
            string sQuery = sql.GetQuery();

            TorlafenSqlQuery query = TorlafenSqlParser.GetParser(sQuery, aCntx.ModelSource).CreateQuery(sQuery);
            string sInExpression = ExtendedDataSetHelper.GetInExpressionAsSplitString(aRefs);
            NameValueCollection parameters = new NameValueCollection();
            ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(parameters, sInExpression);
            query.ShouldSplitInOperatorExpression = ExtendedDataSetHelper.ShouldConvertInExpression;
            query.SetParameters(parameters, false);

            TorlafenDataSet ds = aCntx.ModelSource.GetDataSet(query);
            for (int i = 0; i < ds.Count; i++)
            {
                TorlafenWorkflow wf = new TorlafenWorkflow(aCntx);
                wf.SetAttributes(ds, i);
                // Keyed by reference, so duplicate input references yield one entry.
                workflows[wf.Reference] = wf;
            }
            return workflows;
        }

        public static Dictionary<QuanoLix.TorlafenReference, TorlafenWorkflowTemplate> ReadWorkflowTemplates(ITorlafenContext aCntx, TorlafenRefArray aRefs)
        {
            Dictionary<QuanoLix.TorlafenReference, TorlafenWorkflowTemplate> templates = new Dictionary<QuanoLix.TorlafenReference, TorlafenWorkflowTemplate>();
            if (aRefs == null || aRefs.Count == 0)
                return templates;

            string sSql = "SELECT T.REFSTR, T.XMLDEF \"TORLAFEN_WF_RUNTIMETEMPLATE.XmlDef\", T.TEMPLATE \"TORLAFEN_WF_RUNTIMETEMPLATE.Template\", W.OWNER \"WorkflowTemplate.Owner\" \r\n" +
                          "FROM TORLAFEN_WF_RUNTIMETEMPLATE T, WORKFLOWTEMPLATE W \r\n" +
                          "WHERE T.TEMPLATE = W.REFSTR \r\n" +
                          " AND T.REFSTR IN (" + aRefs.ToSqlInClauseString() + ") ";
            TorlafenDataSet ds = aCntx.ModelSource.GetDataSetSql(sSql);
            if (ds.Count == 0)
                return templates;

            // Row references are taken from the REFSTR column so that each template gets the
            // runtime template's reference.
            ds.SetRowReferenceFromColumn("REFSTR");
            for (int i = 0; i < ds.Count; i++)
            {
                TorlafenWorkflowTemplate wft = new TorlafenWorkflowTemplate();
                wft.Reference = ds[i].Reference;
                string sXmlDef = ds.GetString(i, "TORLAFEN_WF_RUNTIMETEMPLATE.XmlDef");
                // A template whose XML cannot be read is still returned, with only its reference
                // and owner set; the error is logged at debug level.
                try
                {
                    QuanoLix.XmlSerializableUtils.ReadXml(wft, "TorlafenWorkflowTemplate", sXmlDef);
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

        public TorlafenWorkflowStep FindStepByName(string aName)
        {
            TorlafenSql sqlFind = new TorlafenSql("WorkflowStep", "", "");
            // Matching is by name only, across all workflow steps, not just this run's; the first
            // row found is returned.
            sqlFind.Where = "Name like '" + TorlafenSql.GetSqlString(aName) + "'";
            TorlafenDataSet ds = this.Cntx.GetDataSet(sqlFind);
            if (ds.Count == 0)
                return null;

            return ReadStep(ds[0].Reference);
        }

        public TorlafenWorkflowStepArray ReadCurrentSteps(bool bOnlyPending)
        {
            TorlafenWorkflowStepArray wSteps = new TorlafenWorkflowStepArray();
            TorlafenSql sql = new TorlafenSql("WorkflowStep",
                                        "NewArtifact,StartStep,Artifact,PreviousStep," +
                                          "Name,State,LastError,SignOnUsers,SignOffUsers,Caption," +
                                          "DueDate,ReminderFrequence,SignOnUserGroups,SignOffUserGroups");

            // Without bOnlyPending, every step state listed below counts as current, in addition
            // to Pending.
            sql.Where = "(AND Workflow CONTAINS " + reference.ToSqlString() +
            " (OR State = '" + TorlafenWorkflowStep.States.Pending.ToString() + "'";

            if (!bOnlyPending)
            {
                sql.Where += " State = '" + TorlafenWorkflowStep.States.Error.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Entering.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Exiting.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Expiring.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Refusing.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Suspended.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Withdrawn.ToString() + "'";
            }
            sql.Where += "))";
            TorlafenDataSet ds = Cntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                TorlafenWorkflowStep step = new TorlafenWorkflowStep(this);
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
        public static (QuanoLix.TorlafenReference workflowRef, TorlafenWorkflowStepTemplate.Types type, string aGDBorGDV) ReadStepInfo(TorlafenModelSource ms, QuanoLix.TorlafenReference wfsRef)
        {
            TorlafenWorkflowStepTemplate.Types stepType = TorlafenWorkflowStepTemplate.Types.Unknown;
            QuanoLix.TorlafenReference workflowRef = QuanoLix.TorlafenReference.Empty;
            string GDBorGDV = "";

            TorlafenSql sql = new TorlafenSelectSql("WorkflowStep", wfsRef, "Type,Workflow");
            TorlafenDataSet ds = ms.GetDataSet(sql);
            // When no step row is found, the result is Unknown type, an empty workflow reference
            // and an empty string.
            if (TorlafenDataSet.IsNullOrEmpty(ds) == false)
            {
                TorlafenWorkflowStepTemplate.Types type2;
                string type = ds[0].GetString(0, false);
                if (Enum.TryParse<TorlafenWorkflowStepTemplate.Types>(type, out type2))
                {
                    stepType = type2;
                }

                workflowRef = ds[0].GetReference(1);
                TorlafenWorkflow wf = TorlafenWorkflow.ReadWorkflow(ms.Context, workflowRef);
                TorlafenWorkflowStep wfs = wf.ReadStep(wfsRef);
                // A step that exists but cannot be read back is reported with the locked message.
                if (wfs == null)
                {
                    throw new TorlafenSolutionException(TorlafenWorkflow.MSG_LOCKED);
                }
                // Guided data view steps report their view; all other types report their target
                // view.
                if (wfs.Template.Type == TorlafenWorkflowStepTemplate.Types.GuidedDataView)
                    GDBorGDV = wfs.Template.View;
                else
                    GDBorGDV = wfs.Template.TargetGDV;
            }

            return (workflowRef, stepType, GDBorGDV);
        }
        public static TorlafenRefArray ReadCurrentSteps(TorlafenModelSource ms, QuanoLix.TorlafenReference wfRef, bool bOnlyPending)
        {
            TorlafenSql sql = new TorlafenSql("WorkflowStep", "");

            sql.Where =
               "(AND Workflow CONTAINS " + wfRef.ToSqlString() +
               " (OR State = '" + TorlafenWorkflowStep.States.Pending.ToString() + "'";

            if (!bOnlyPending)
            {
                sql.Where += " State = '" + TorlafenWorkflowStep.States.Error.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Entering.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Exiting.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Expiring.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Refusing.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Suspended.ToString() + "'" +
                " State = '" + TorlafenWorkflowStep.States.Withdrawn.ToString() + "'";
            }
            sql.Where += "))";

            TorlafenDataSet ds = ms.GetDataSet(sql);
            TorlafenRefArray result = ds.GetRowsReferences();
            return result;
        }

        public TorlafenWorkflowStep ReadStep(QuanoLix.TorlafenReference stepRef)
        {
            TorlafenSelectSql sql = new TorlafenSelectSql("WorkflowStep", stepRef,
                                    "NewArtifact,StartStep,Artifact,PreviousStep," +
                                    "Name,State,LastError,SignOnUsers,SignOffUsers,Caption," +
                                    "DueDate,ReminderFrequence,SignOnUserGroups,SignOffUserGroups");

            TorlafenDataSet ds = Cntx.GetDataSet(sql);
            if (ds.Count == 0)
            {
                return null;
            }
            TorlafenWorkflowStep step = new TorlafenWorkflowStep(this);
            step.SetAttributes(ds, 0);
            return step;
        }

        public static string GetAttributes(TorlafenModelSource ms)
        {
            string sWFAttr = "Name,Artifact,Initiator,Owner,State,Caption,Category,RuntimeTemplate,Template";
            if (ms.Context.HasProperty("Workflow", "AutoStart"))
                sWFAttr += ",AutoStart";

            if (ms.Context.HasProperty("Workflow", "SourceArtifact"))
                sWFAttr += ",SourceArtifact";

            return sWFAttr;
        }

        public void SetAttributes(TorlafenDataSet ds, int iRow)
        {
            reference = ds[iRow].Reference;

            string state = ds.GetString(iRow, "State", false);
            // An unknown stored state is logged and leaves the previous state in place rather than
            // failing the read.
            try
            {
                this.state = (States)Enum.Parse(typeof(States), state);
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Workflow, ex.Message, ex);
            }

            TorlafenValue av = ds.GetValue(iRow, "Caption");
            if (av != null)
            {
                caption = av.ToTranslatedString();
            }
            name = ds.GetString(iRow, "Name");

            this.artifact = ds.GetReference(iRow, "Artifact");
            this.sourceArtifact = ds.GetReference(iRow, "SourceArtifact");
            this.owner = ds.GetReference(iRow, "Owner");
            this.initiator = ds.GetReference(iRow, "Initiator");

            this.runtimeTempl = ds.GetReference(iRow, "RuntimeTemplate");

            // Rows read without the AutoStart column count as not auto-started.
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
        /// The database row is updated before the in-memory state, so a failed update leaves the
        /// object unchanged.
        /// </summary>
        public void UpdateState(TorlafenWorkflow.States trgState)
        {
            TorlafenUpdateSql sql = new TorlafenUpdateSql("Workflow");
            sql.Where = "REFSTR CONTAINS " + reference.ToSqlString();
            sql.Update = "State = '" + trgState.ToString() + "'";
            ms.ExecuteCommandSql(sql);
            state = trgState;
        }

        /// <summary>
        /// E-mails go to an attached debugger first, else to the manager's collection when
        /// collecting is on, else are sent; only one of the three ever happens.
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
            else if (TorlafenWorkflowManager.CollectEMails)
            {
                TorlafenWorkflowManager.CollectedEMails.AddRange(emails);
            }
            else
            {
                TorlafenWorkflowManager.SendEMails(ms, emails);
            }
        }

        /// <summary>
        /// A translation is stored only for cultures where it differs from the template text, so
        /// untranslated cultures fall back to the base value.
        /// </summary>
        public void Translate(TorlafenInstance wfInst)
        {
            QuanoLix.TorlafenIntArray cultMan = ms.MultiCultureManager.DataCultures;
            string titl = "";

            // Only Caption and Comment get per-culture translations; TechComment does not.
            for (int i = 0; i < cultMan.Count; i++)
            {
                titl = TorlafenWorkflowManager.Translate(ms, this.Template.Caption, cultMan[i]);
                if (titl != this.Template.Caption)
                    wfInst.PutValueTranslation("Caption", titl, cultMan[i]);
                titl = TorlafenWorkflowManager.Translate(ms, this.Template.Comment, cultMan[i]);
                if (titl != this.Template.Comment)
                    wfInst.PutValueTranslation("Comment", titl, cultMan[i]);
            }
        }

        public bool HasStepEvents(QuanoLix.TorlafenReference stepRef, TorlafenWorkflowEvent.Types aType)
        {
            TorlafenSql sql = new TorlafenSql("WorkflowStep", "", "");
            sql.Where = "(AND Step = " + stepRef.ToSqlString() +
                " Message IS NOT NULL ";

            // Unknown means any event type; only events with a message are counted.
            if (aType != TorlafenWorkflowEvent.Types.Unknown)
                sql.Where += " Type = '" + aType.ToString() + "'";
            sql.Where += ")";

            TorlafenDataSet ds = Cntx.GetDataSet(sql);

            return ds.Count > 0;
        }

        public override string ToString()
        {
            return this.name;
        }
    }

}
