/*
 * Drives the chat dialogue that resolves a workflow parameter from WorkflowParam.State. None asks
 * for a workflow name, and MultipleFound offers up to MaxOptionsCount workflow captions. NotFound
 * ends the conversation at once, with no keyword step as in the object and report flows. Any other
 * state falls through the switch without output. The not-found text depends on whether a class is
 * selected and whether the user supplied a workflow caption.
 */
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetWorkflowParam : ParameterFlow
    {
        public GetWorkflowParam(FlowContext context, ChatResponse response) : base(context, response) { }

        public override void ProcessState()
        {
            switch (Context.Params.WorkflowParam.State)
            {
                case WorkflowParamState.None: { AskForName(); break; }
                case WorkflowParamState.MultipleFound: { MultipleFound(); break; }
                case WorkflowParamState.NotFound: { NotFound(); break; }
            }
        }

        protected virtual void AskForName()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.AskForWorkflow);
            Context.AwaitedIntent = AwaitedIntent.WorkflowName;
        }

        protected virtual void MultipleFound()
        {
            string message = string.Empty;
            // Example: if MaxOptionsCount were 10 and 25 workflows matched, the count-exceeded
            // text would cite 25 and 10. Otherwise the plain multiple-found message is used.
            if (Context.Params.WorkflowParam.TotalOptionsCount > FlowContext.MaxOptionsCount)
            {
                message = string.Format(
                    ExtensionsTr.Tr(Constants.BotResponse.MultipleWorkflowsFoundMaxCountExceeded),
                    Context.Params.WorkflowParam.TotalOptionsCount,
                    FlowContext.MaxOptionsCount);
            }
            else
            {
                message = ExtensionsTr.Tr(Constants.BotResponse.MultipleWorkflowsFound);
            }

            // Workflows are offered by caption only, truncated to MaxOptionsCount, and each fires
            // Intent.WorkflowSelected when picked.
            List<string> workflowNames = Context.Params.WorkflowParam.Options.Take(FlowContext.MaxOptionsCount).Select(x => x.Caption).ToList();

            List<SelectionOption> options = [];
            workflowNames.ForEach(x => options.Add(new SelectionOption(x, Intent.WorkflowSelected)));

            Context.SelectionOptions = options;
            Response.SetupSelectionOptions(options, message);

            // An intent already awaited is left alone. WorkflowName is the default only when
            // nothing is awaited.
            if (Context.AwaitedIntent == AwaitedIntent.None)
            {
                Context.AwaitedIntent = AwaitedIntent.WorkflowName;
            }
        }

        protected virtual void NotFound()
        {
            // Chooses one of three texts. With a class selected and no caption, only the class is
            // named. With a class and a caption, both are named. With no class, only the caption
            // is named, even when it is empty.
            if (Context.Params.ClassParam.SelectedClassOrStereotype != null)
            {
                if (string.IsNullOrEmpty(Context.Entities.WorkflowCaption))
                {
                    Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.WorkflowForClassNotFound), Context.Params.ClassParam.SelectedClassOrStereotype.Caption);
                }
                else
                {
                    Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.WorkflowForNameAndClassNotFound), Context.Entities.WorkflowCaption, Context.Params.ClassParam.SelectedClassOrStereotype.Caption);
                }
            }
            else
            {
                Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.WorkflowForNameNotFound), Context.Entities.WorkflowCaption);
            }

            // Every not-found path closes the conversation, so the user is not asked again here.
            Response.CloseConversation = true;
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }
    }
}
