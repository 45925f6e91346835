/*
 * Resolves which class or stereotype the user means before a create, navigate or edit action,
 * reading Context.Params.ClassParam.State to pick the reply. The abstract base asks for a name,
 * lists matches as choices tagged Intent.ClassOrStereotypeSelected, or closes the conversation
 * when nothing matches. The NotAllowed state is left to three subclasses, one per action. Each
 * builds a combined caption from the selected class and stereotype and closes the conversation
 * with an action-specific message. Callers must create one of the subclasses, since the base is
 * abstract.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public abstract class GetClassOrStereotypeParam : ParameterFlow
    {
        public GetClassOrStereotypeParam(FlowContext context, ChatResponse response)
            : base(context, response)
        {
        }

        public override void ProcessState()
        {
            // Any state not listed falls through and leaves the response as it was.
            switch (Context.Params.ClassParam.State)
            {
                case ClassParamState.None:
                    this.AskForClassOrStereotype();
                    break;
                case ClassParamState.MultipleFound:
                    this.MultipleClassOrStereotypesFound();
                    break;
                case ClassParamState.NotFound:
                    this.ClassOrStereotypeNotFound();
                    break;
                case ClassParamState.NotAllowed:
                    this.InteractionNotAllowed();
                    break;
            }
        }

        protected virtual void AskForClassOrStereotype()
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.AskForClassOrStereotypeName));
            Context.AwaitedIntent = AwaitedIntent.ClassOrStereotypeName;
        }

        protected virtual void MultipleClassOrStereotypesFound()
        {
            var constructOptions = new List<SelectionOption>();
            foreach (var option in Context.Params.ClassParam.Options)
            {
                // Each choice is labelled with the option's class name only; the stereotype name
                // is not part of the caption.
                constructOptions.Add(new SelectionOption(option.ClassName, Intent.ClassOrStereotypeSelected));
            }
            // Storing the list on the context lets a later turn map the user's selection back to
            // these options.
            Context.SelectionOptions = constructOptions;
            Response.SetupSelectionOptions(constructOptions, "multiple found.");
        }

        protected virtual void ClassOrStereotypeNotFound()
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.ClassOrSterotypeNotFound), Context.Entities.ClassOrStereotypeCaption);
            Response.CloseConversation = true;
            // No reply is awaited; the conversation ends with the not-found message.
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }

        /// <summary>
        /// Called for the NotAllowed state; each subclass supplies the refusal for its own action.
        /// </summary>
        protected abstract void InteractionNotAllowed();
    }

    public class GetCreateClassOrStereotypeParam : GetClassOrStereotypeParam
    {
        public GetCreateClassOrStereotypeParam(FlowContext context, ChatResponse response)
            : base(context, response)
        {
        }

        protected override void InteractionNotAllowed()
        {
            // Both the class name and the stereotype name of the already selected entry feed one
            // caption, so the refusal names exactly what was chosen.
            var classOrStereotypeCaption = Utilities.GetClassAndStereotypeCombinedCaption(Context.MS, Context.Params.ClassParam.SelectedClassOrStereotype.ClassName, Context.Params.ClassParam.SelectedClassOrStereotype.StereotypeName);
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.ClassCreationNotSupportedForAlfaBot), classOrStereotypeCaption);
            Response.CloseConversation = true;
        }
    }

    public class GetNavClassOrStereotypeParam : GetClassOrStereotypeParam
    {
        public GetNavClassOrStereotypeParam(FlowContext context, ChatResponse response)
            : base(context, response)
        {
        }

        protected override void InteractionNotAllowed()
        {
            // Same pattern as the create flow, using the navigation message.
            var classOrStereotypeCaption = Utilities.GetClassAndStereotypeCombinedCaption(Context.MS, Context.Params.ClassParam.SelectedClassOrStereotype.ClassName, Context.Params.ClassParam.SelectedClassOrStereotype.StereotypeName);
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.ClassNavigationNotSupportedForAlfaBot), classOrStereotypeCaption);
            Response.CloseConversation = true;
        }
    }

    public class GetEditClassOrStereotypeParam : GetClassOrStereotypeParam
    {
        public GetEditClassOrStereotypeParam(FlowContext context, ChatResponse response)
           : base(context, response)
        {
        }

        protected override void InteractionNotAllowed()
        {
            // Same pattern again, using the editing message.
            var classOrStereotypeCaption = Utilities.GetClassAndStereotypeCombinedCaption(Context.MS, Context.Params.ClassParam.SelectedClassOrStereotype.ClassName, Context.Params.ClassParam.SelectedClassOrStereotype.StereotypeName);
            Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.ClassEditingNotSupportedForAlfaBot), classOrStereotypeCaption);
            Response.CloseConversation = true;
        }
    }
}
