/*
 * Handles the follow-up lookup of a context class after a class has been chosen. It reads
 * Context.Params.ContextClassParam.State while taking the displayed caption from the selected
 * ClassParam entry. A failed lookup closes the conversation, and several matches become choices
 * tagged Intent.ContextClassOrStereotypeSelected.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetContextClassOrStereotypeParam : ParameterFlow
    {
        public GetContextClassOrStereotypeParam(FlowContext context, ChatResponse response)
            : base(context, response)
        {
        }

        public override void ProcessState()
        {
            switch (Context.Params.ContextClassParam.State)
            {
                case ClassParamState.NotFound:
                    // The message names the class selected earlier, since no context class was
                    // found to name.
                    Response.MessageText = string.Format(ExtensionsTr.Tr(Constants.BotResponse.ContextClassNotFound), Context.Params.ClassParam.SelectedClassOrStereotype.Caption);
                    Response.CloseConversation = true;
                    break;
                case ClassParamState.MultipleFound:
                    this.MultipleContextClassesFound();
                    break;
            }
        }

        protected virtual void MultipleContextClassesFound()
        {
            string message = string.Format(ExtensionsTr.Tr(Constants.BotResponse.MultipleContextClassFound), Context.Params.ClassParam.SelectedClassOrStereotype.Caption);
            var constructOptions = new List<SelectionOption>();
            foreach (var option in Context.Params.ContextClassParam.Options)
            {
                constructOptions.Add(new SelectionOption(option.Caption, Intent.ContextClassOrStereotypeSelected));
            }
            // Kept on the context so a later turn can resolve the chosen caption.
            Context.SelectionOptions = constructOptions;
            Response.SetupSelectionOptions(constructOptions, message);
        }
    }
}
