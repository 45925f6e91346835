/*
 * Guides the user to one diagram, driven by Context.Params.DiagramParam.State. With no state yet,
 * it offers three ways in: naming a master object, a diagram, or a diagram definition. The chosen
 * route then prompts for the matching name, lists capped matches, falls back to keywords, and
 * closes the conversation when even keywords fail. Each prompt sets Context.AwaitedIntent so the
 * next turn knows how to read the reply. Separate public handlers cover a failed master object
 * lookup, a failed definition lookup, and a missing custom report or view.
 */
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetDiagramParam : ParameterFlow
    {
        public GetDiagramParam(FlowContext context, ChatResponse response)
            : base(context, response)
        {
        }

        public override void ProcessState()
        {
            switch (Context.Params.DiagramParam.State)
            {
                case DiagramParameterState.None:
                    this.AskWhatInfoUserWantsToProvide();
                    break;
                case DiagramParameterState.AskDiagramName:
                    this.AskForDiagram();
                    break;
                case DiagramParameterState.AskDiagramDefName:
                    this.AskForDiagramDef();
                    break;
                case DiagramParameterState.MultipleFound:
                    this.MultipleDiagramsFound();
                    break;
                case DiagramParameterState.NotFound:
                    this.AskForKeywords();
                    break;
                case DiagramParameterState.NotFoundForKeywords:
                    this.NotFoundForKeywords();
                    break;
                // A missing report and a missing view share one message built from the selected
                // diagram's caption.
                case DiagramParameterState.ReportNotFound:
                case DiagramParameterState.ViewNotFound:
                    CustomDiagramReportNotFound();
                    break;
            }
        }

        protected virtual void AskWhatInfoUserWantsToProvide()
        {
            // Each choice carries its own intent, so the selection identifies which kind of
            // information the user will give next.
            var options = new List<SelectionOption>();
            options.Add(new SelectionOption(ExtensionsTr.Tr(Constants.BotResponse.ActionDiagramMasterObject), Intent.WantToProvideMasterObj));
            options.Add(new SelectionOption(ExtensionsTr.Tr(Constants.BotResponse.ActionDiagramName), Intent.WantToProvideDiagramName));
            options.Add(new SelectionOption(ExtensionsTr.Tr(Constants.BotResponse.ActionDiagramDefinition), Intent.WantToProvideDiagrramDefName));
            Context.SelectionOptions = options;
            Response.SetupSelectionOptions(options, ExtensionsTr.Tr(Constants.BotResponse.SelectAction));
            Context.AwaitedIntent = AwaitedIntent.IntentSelection;
        }

        public virtual void AskForDiagram()
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.AskForDiagram));
            Context.AwaitedIntent = AwaitedIntent.DiagramName;
        }

        public virtual void AskForDiagramDef()
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.AskForDiagramDef));
            Context.AwaitedIntent = AwaitedIntent.DiagramDefName;
        }

        protected virtual void MultipleDiagramsFound()
        {
            var message = string.Empty;
            // Same capping as the other flows: with 40 matches and a cap of 10, the message
            // carries 40 and 10, and only ten captions are listed.
            if (Context.Params.DiagramParam.TotalOptionsCount > FlowContext.MaxOptionsCount)
            {
                message = string.Format(
                    ExtensionsTr.Tr(Constants.BotResponse.MultipleDiagramsFoundMaxCountExceeded),
                    Context.Params.DiagramParam.TotalOptionsCount,
                    FlowContext.MaxOptionsCount);
            }
            else
            {
                message = ExtensionsTr.Tr(Constants.BotResponse.MultipleDiagramsFound);
            }
            var options = new List<SelectionOption>();
            // The cap applies to the caption sequence returned by Utilities, not to the raw option
            // list.
            var selectedOptions = Utilities.GetDiagramCaptions(Context.MS, Context.Params.DiagramParam.Options)
                                           .Take(FlowContext.MaxOptionsCount);

            foreach (var option in selectedOptions)
            {
                options.Add(new SelectionOption(option, Intent.DiagramSelected));
            }

            Context.SelectionOptions = options;
            Response.SetupSelectionOptions(options, message);
            // This always sets the awaited intent to a diagram name, replacing whatever was
            // pending.
            Context.AwaitedIntent = AwaitedIntent.DiagramName;
        }

        public virtual void AskForKeywords()
        {
            string message;
            if (!string.IsNullOrEmpty(Context.Entities.DiagramDefCaption))
            {
                message = ExtensionsTr.Translate("I could not find any ", true);
                message += Context.Entities.DiagramDefCaption;
            }
            else
            {
                message = ExtensionsTr.Translate("I could not find a diagram", true);
            }

            if (!string.IsNullOrEmpty(Context.Entities.DiagramCaption))
            {
                message += ExtensionsTr.Translate(" called ", true);
                message += Context.Entities.DiagramCaption;
            }

            if (Context.Params.ObjParam != null)
            {
                message += ExtensionsTr.Translate(" for the ", true);
                message += Context.Params.ObjParam.SelectedObject.Caption;
            }

            message = message + ". " + ExtensionsTr.Tr(Constants.BotResponse.AskForKeywords);

            Response.MessageText = message;
            // Keywords are awaited under ObjectKeywords rather than under a diagram-specific
            // intent.
            this.Context.AwaitedIntent = AwaitedIntent.ObjectKeywords;
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }

        public virtual void NotFoundForKeywords()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.DiagramForKeywordsNotFound);
            // Keywords are the last fallback, so the conversation closes.
            Response.CloseConversation = true;
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }

        /// <summary>
        /// Requires ObjParam and its selected object to be set, since the message reads the
        /// object's caption.
        /// </summary>
        public virtual void NotFoundForMasterObj()
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.DiagramForMasterObjNotFound), Context.Params.ObjParam.SelectedObject.Caption);
            Response.CloseConversation = true;
            Context.DIEntityState = DirectInputEntityState.NotFound;
            Context.AwaitedIntent = AwaitedIntent.None;
        }

        /// <summary>
        /// Reports that no diagram matched the requested definition and clears the awaited intent
        /// before closing.
        /// </summary>
        public virtual void NotFoundForDefinition()
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.DiagramForDefinitionNotFound), Context.Entities.DiagramDefCaption);
            Response.CloseConversation = true;
            Context.DIEntityState = DirectInputEntityState.NotFound;
            this.Context.AwaitedIntent = AwaitedIntent.None;

        }
        /// <summary>
        /// Reached from the ReportNotFound and ViewNotFound states. The caption comes from the
        /// selected diagram, so one must already be chosen.
        /// </summary>
        public virtual void CustomDiagramReportNotFound()
        {
            var caption = Utilities.GetDiagramCaption(Context.MS, Context.Params.DiagramParam.SelectedDiagram);
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.CustomDiagramReportNotFound), caption);
            Response.CloseConversation = true;
        }
    }
}
