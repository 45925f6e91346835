/*
 * Maps command-line keys to workflow maintenance actions. WorkflowFactory picks a Workflow
 * subclass from the parsed argument keys. Each subclass's Start hands the full argument set to one
 * WorkflowAdmin operation: automatic start, performance check, deletion of finished workflows,
 * lock release, step lock release, responsibility rescan or step auto-closure. The caller gets the
 * Workflow from the factory and then calls Start.
 */
using AlfaCore;
using PrideRen;

namespace BradaNex
{
    public abstract class Workflow
    {
        public WorkflowAdmin _workflowAdmin;
        public AlfaInterfaceArguments _arguments;

        /// <summary>
        /// Each subclass implements this as a single call to one WorkflowAdmin method, passing
        /// along the stored arguments unchanged.
        /// </summary>
        public abstract void Start();
        /// <summary>
        /// Every instance builds its own WorkflowAdmin from the model source, so no admin object is
        /// shared between workflows.
        /// </summary>
        public Workflow(AlfaModelSource ms, AlfaInterfaceArguments arguments)
        {
            this._workflowAdmin = new WorkflowAdmin(ms);
            this._arguments = arguments;
        }

    }

    public class AutoWorkflow : Workflow
    {
        public AutoWorkflow(AlfaModelSource ms, AlfaInterfaceArguments arguments) : base(ms, arguments) { }
        public override void Start()
        {
            _workflowAdmin.StartAutomaticalWorkflows(_arguments);
        }
    }

    public class CheckWorkflow : Workflow
    {
        public CheckWorkflow(AlfaModelSource ms, AlfaInterfaceArguments arguments) : base(ms, arguments) { }
        public override void Start()
        {
            _workflowAdmin.CheckPerformance(_arguments);
        }
    }

    public class DeleteFinishedWorkflow : Workflow
    {
        public DeleteFinishedWorkflow(AlfaModelSource ms, AlfaInterfaceArguments arguments) : base(ms, arguments) { }
        public override void Start()
        {
            _workflowAdmin.DeleteFinished(_arguments);
        }
    }

    public class ReleaseLockWorkflow : Workflow
    {
        public ReleaseLockWorkflow(AlfaModelSource ms, AlfaInterfaceArguments arguments) : base(ms, arguments) { }
        public override void Start()
        {
            _workflowAdmin.ReleaseWorkflowLock(_arguments);
        }
    }

    public class RescanResponsibilityWorkflow : Workflow
    {
        public RescanResponsibilityWorkflow(AlfaModelSource ms, AlfaInterfaceArguments arguments) : base(ms, arguments) { }
        public override void Start()
        {
            _workflowAdmin.RescanResponsibility(_arguments);
        }
    }

    public class StepClosureWorkflow : Workflow
    {
        public StepClosureWorkflow(AlfaModelSource ms, AlfaInterfaceArguments arguments) : base(ms, arguments) { }
        public override void Start()
        {
            _workflowAdmin.AutoCloseStep(_arguments);
        }
    }

    public class WorkflowStepReleaseLockWorkflow : Workflow
    {
        public WorkflowStepReleaseLockWorkflow(AlfaModelSource ms, AlfaInterfaceArguments arguments) : base(ms, arguments) { }
        public override void Start()
        {
            _workflowAdmin.ReleaseWorkflowStepLock(_arguments);
        }
    }

    public class WorkflowFactory
    {
        /// <summary>
        /// Returns the workflow for the recognised action key, or null when no key matches. Unknown
        /// keys are ignored.
        /// </summary>
        public static Workflow GetWorkFlow(AlfaModelSource ms, AlfaInterfaceArguments arguments)
        {
            Workflow wo = null;
            // Each matching key overwrites wo, so the last recognised key in enumeration order
            // wins. For example, with keys "check" then "auto" an AutoWorkflow is returned, and
            // the CheckWorkflow already built is discarded.
            foreach (string key in arguments.ResultArguments.Keys)
            {
                // String switch cases compare ordinally, so "Auto" or "AUTO" matches no case.
                switch (key)
                {
                    case "auto":
                        wo = new AutoWorkflow(ms, arguments);
                        break;
                    case "check":
                        wo = new CheckWorkflow(ms, arguments);
                        break;
                    case "deletefinished":
                        wo = new DeleteFinishedWorkflow(ms, arguments);
                        break;
                    case "releaselock":
                        wo = new ReleaseLockWorkflow(ms, arguments);
                        break;
                    case "rescanresponsibility":
                        wo = new RescanResponsibilityWorkflow(ms, arguments);
                        break;
                    case "stepclosure":
                        wo = new StepClosureWorkflow(ms, arguments);
                        break;
                    case "sreleaselock":
                        wo = new WorkflowStepReleaseLockWorkflow(ms, arguments);
                        break;
                }
            }
            // Null comes back when there were no keys or none matched, so callers must check
            // before calling Start.
            return wo;
        }
    }
}
