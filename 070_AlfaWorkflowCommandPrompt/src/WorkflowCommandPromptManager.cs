/*
 * A command-line tool that runs workflow maintenance actions chosen by options. Each of Auto,
 * Check, StepClosure, DeleteFinished and RescanResponsibility takes either * or a comma-separated
 * list of workflow names, and that text is passed unchanged to the matching WorkflowManager
 * method. Init registers the options, ParseCommandLineArguments adjusts the login values and
 * console logging after the base parse, and Execute loads workflows from the database before
 * running the selected actions in a fixed order.
 */
using QuanoLix;
using AlfaInterfaceCommon;
using AlfaCore;
using System;

namespace AlfaWorkflowCommandPrompt
{
    class WorkflowCommandPromptManager : AlfaInterfaceCommon.AlfaInterface
    {
        //Parameters

        private const string AUTO = "Auto";
        private const string CHECK = "Check";
        private const string STEPCLOSURE = "StepClosure";
        private const string DELETEFINISHED = "DeleteFinished";
        private const string RESCANRESPONSIBILITY = "RescanResponsibility";

        public WorkflowCommandPromptManager(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override void Init()
        {
            // Every option here is registered with the same false flag, and Execute skips any
            // option whose value is missing or empty.
            arguments.AddHelpArgument(AUTO, "<*|comma separated list of workflow names>", false);
            arguments.AddHelpArgument(CHECK, "<*|comma separated list of workflow names>", false);
            arguments.AddHelpArgument(STEPCLOSURE, "<*|comma separated list of workflow names>", false);
            arguments.AddHelpArgument(DELETEFINISHED, "<*|comma separated list of workflow names>", false);
            arguments.AddHelpArgument(RESCANRESPONSIBILITY, "<*|comma separated list of workflow names> -RescanMode <*|ResetDelegation,ReapplyStepDelegation,SkipDelegatedSteps>", false);

            base.Init();
        }

        public override bool ParseCommandLineArguments(String[] args)
        {
            if (!base.ParseCommandLineArguments(args))
                return false;

            // A username given without alfaloginname is reused as the login name, so -username x
            // yields alfaloginname x. The password is copied only in this case, so an explicit
            // alfaloginname is left as it is.
            if (arguments.ResultArguments["username"] != null &&
                arguments.ResultArguments["alfaloginname"] == null)
            {
                arguments.ResultArguments.Add("alfaloginname", arguments.ResultArguments["username"]);
                if (arguments.ResultArguments["password"] != null)
                    arguments.ResultArguments.Add("alfaloginpassword", arguments.ResultArguments["password"]);
            }

            // Console echo of the log is on only in verbose mode.
            logWriter.WriteConsole = logWriter.IsVerboseMode;

            return true;
        }

        public override int Execute()
        {
            // Workflows are loaded once, before any action, and every action below then works
            // through this same WorkflowManager.
            ms.WorkflowManager.ReadFromDatabase();

            // Result keys are looked up in lower case, so each option constant is lowered to
            // match. Several options may be given in one run, and they are applied in the order
            // below.
            string workflows = arguments.ResultArguments[AUTO.ToLowerInvariant()];
            if (!String.IsNullOrEmpty(workflows))
                ms.WorkflowManager.StartAutomaticalWorkflows(workflows);

            workflows = arguments.ResultArguments[CHECK.ToLowerInvariant()];
            if (!String.IsNullOrEmpty(workflows))
                ms.WorkflowManager.CheckPerformance(workflows);

            workflows = arguments.ResultArguments[STEPCLOSURE.ToLowerInvariant()];
            if (!String.IsNullOrEmpty(workflows))
                ms.WorkflowManager.AutoCloseStep(workflows);

            workflows = arguments.ResultArguments[DELETEFINISHED.ToLowerInvariant()];
            if (!String.IsNullOrEmpty(workflows))
                ms.WorkflowManager.DeleteFinished(workflows);

            workflows = arguments.ResultArguments[RESCANRESPONSIBILITY.ToLowerInvariant()];
            if (!String.IsNullOrEmpty(workflows))
            {
                // Without a RescanMode value the mode stays ReapplyStepDelegation. A value that
                // does not parse as a WorkflowRescanModes name stops the run with an exception
                // carrying the translated message and that value.
                WorkflowRescanModes mode = WorkflowRescanModes.ReapplyStepDelegation;

                string modeStr = arguments.ResultArguments["RescanMode"];
                if (modeStr != null && !Enum.TryParse(modeStr, out mode))
                    throw new AlfaSystemException(Tr.Translate("Invalid parameter value: ") + modeStr);

                ms.WorkflowManager.RescanResponsibility(workflows, mode);
            }

            // Returns 0 once every selected action has finished, and this method reports no other
            // status.
            return 0;
        }
    }
}
