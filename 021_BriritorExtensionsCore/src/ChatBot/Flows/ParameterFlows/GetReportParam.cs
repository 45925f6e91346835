/*
 * Drives the chat dialogue that resolves a report parameter by dispatching on ReportParam.State.
 * Depending on the state, it asks for a report name, offers a capped list of matching report
 * captions, or asks for keywords after a name lookup fails. When keywords also find nothing, it
 * closes the conversation. Found and KeywordsNotProvided produce no output. Unlike the object
 * flow, the multiple-match branch keeps any intent already awaited and sets ReportName only when
 * none is.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetReportParam : ParameterFlow
    {
        public GetReportParam(FlowContext context, ChatResponse response) : base(context, response) { }

        public override void ProcessState()
        {
            switch (Context.Params.ReportParam.State)
            {
                case ReportParamState.MultipleFound: { MultipleReportsFound(); break; }
                case ReportParamState.NotFound: { AskForReportKeywords(); break; }
                case ReportParamState.NotFoundForKeywords: { NotFoundForKeywords(); break; }
                case ReportParamState.KeywordsNotProvided:
                case ReportParamState.Found:
                    break;
                case ReportParamState.None: { AskForReport(); break; }
                default: break;
            }
        }

        protected virtual void AskForReport()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.AskForReportName);
            Context.AwaitedIntent = AwaitedIntent.ReportName;
        }

        protected virtual void MultipleReportsFound()
        {
            string message = string.Empty;
            // Example: if MaxOptionsCount were 10 and 25 reports matched, the count-exceeded text
            // would be formatted with 25 and 10. At 10 or fewer matches, the plain multiple-found
            // text is used.
            if (Context.Params.ReportParam.TotalOptionsCount > FlowContext.MaxOptionsCount)
            {
                message = string.Format(
                    ExtensionsTr.Tr(Constants.BotResponse.MultipleReportsFoundMaxCountExceeded),
                    Context.Params.ReportParam.TotalOptionsCount,
                    FlowContext.MaxOptionsCount);
            }
            else
            {
                message = ExtensionsTr.Tr(Constants.BotResponse.MultipleReportsFound);
            }

            // Reports are offered by caption only and truncated to MaxOptionsCount. Picking one
            // fires Intent.ReportSelected.
            List<string> reportNames = Context.Params.ReportParam.Options.Take(FlowContext.MaxOptionsCount).Select(x => x.Caption).ToList();

            List<SelectionOption> options = [];
            reportNames.ForEach(x => options.Add(new SelectionOption(x, Intent.ReportSelected)));

            Context.SelectionOptions = options;
            Response.SetupSelectionOptions(options, message);
            
            // An intent already awaited from an earlier turn is kept. ReportName is set only when
            // nothing is awaited.
            if (Context.AwaitedIntent == AwaitedIntent.None)
            {
                Context.AwaitedIntent = AwaitedIntent.ReportName;
            }
        }

        protected virtual void AskForReportKeywords()
        {
            // Names the report caption the user gave in the not-found text, then appends the
            // keyword request after a space.
            string message = string.Format(ExtensionsTr.Tr(Constants.BotResponse.ReportForNameNotFound), Context.Entities.ReportCaption)
                + ' '
                + ExtensionsTr.Tr(Constants.BotResponse.AskForKeywords);

            Response.MessageText = message;
            Context.AwaitedIntent = AwaitedIntent.ReportKeywords;
            Context.DIEntityState = DirectInputEntityState.NotFound; // This direct input did not retrieve a value
        }

        protected virtual void NotFoundForKeywords()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.ReportForKeywordsNotFound);
            // Terminal outcome: the conversation closes and no further intent is awaited.
            Response.CloseConversation = true;
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }
    }
}
