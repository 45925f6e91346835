/*
 * Drives the dialogue that settles which business function the user means, choosing the bot's next
 * message from Context.Params.BusinessFunctionParam.State. Depending on the state, it asks for a
 * name, offers a capped list of matches, asks for keywords after a failed name lookup, or ends the
 * conversation when keywords also find nothing. Each branch also sets Context.AwaitedIntent or
 * DIEntityState, which tells the next turn how to read the user's reply.
 */
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetBusinessFunctionParam : ParameterFlow
    {
        public GetBusinessFunctionParam(FlowContext context, ChatResponse response)
            : base(context, response)
        {
        }

        public override void ProcessState()
        {
            // States without a case produce no message here.
            switch (Context.Params.BusinessFunctionParam.State)
            {
                case BusinessFunctionParamState.None:
                    this.AskForName();
                    break;
                case BusinessFunctionParamState.MultipleFound:
                    this.MultipleFound();
                    break;
                case BusinessFunctionParamState.NotFound:
                    this.AskForKeywords();
                    break;
                case BusinessFunctionParamState.NotFoundForKeywords:
                    this.NotFoundForKeywords();
                    break;
            }
        }

        protected virtual void AskForName()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.AskForBusinessFunction);
            Context.AwaitedIntent = AwaitedIntent.BusinessFunctionName;
        }

        protected virtual void MultipleFound()
        {
            var message = string.Empty;
            // When more matches exist than can be listed, the message reports both counts. For
            // example, 25 matches against a cap of 10 fills the format with 25 and 10, and only
            // the first 10 captions are offered.
            if (Context.Params.BusinessFunctionParam.TotalOptionsCount > FlowContext.MaxOptionsCount)
            {
                message = string.Format(
                    ExtensionsTr.Tr(Constants.BotResponse.MultipleBusinessFunctionsFoundMaxCountExceeded),
                    Context.Params.BusinessFunctionParam.TotalOptionsCount,
                    FlowContext.MaxOptionsCount);
            }
            else
            {
                message = ExtensionsTr.Tr(Constants.BotResponse.MultipleBusinessFunctionsFound);
            }

            var options = Context.Params.BusinessFunctionParam.Options.Take(FlowContext.MaxOptionsCount)
                        .Select(x => x.Caption)
                        .ToList();

            var constructOptions = new List<SelectionOption>();
            options.ForEach(x => constructOptions.Add(new SelectionOption(x, Intent.BusinessFunctionSelected)));
            Context.SelectionOptions = constructOptions;
            Response.SetupSelectionOptions(constructOptions, message);

            // An intent already set by an earlier step is kept; a typed name becomes the expected
            // reply only when nothing is pending.
            if (Context.AwaitedIntent == AwaitedIntent.None)
            {
                Context.AwaitedIntent = AwaitedIntent.BusinessFunctionName;
            }
        }

        protected virtual void AskForKeywords()
        {
            string message = string.Format(ExtensionsTr.Tr(Constants.BotResponse.BusinessFunctionForNameNotFound), Context.Entities.BusinessFunctionCaption) + " " + ExtensionsTr.Tr(Constants.BotResponse.AskForKeywords);
            Response.MessageText = message;
            Context.AwaitedIntent = AwaitedIntent.BusinessFunctionKeywords;
            // Marks the direct-input entity as not found, alongside the switch to awaiting
            // keywords.
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }

        protected virtual void NotFoundForKeywords()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.BusinessFunctionForKeywordsNotFound);
            // Keywords are the last fallback, so the conversation is closed instead of asking
            // again.
            Response.CloseConversation = true;
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }
    }
}
