/*
 * Builds the reply shown when an aspect lookup has produced more than one match. ProcessState acts
 * only on the MultipleFound state, and MultipleAspectFound turns each entry in
 * Context.Params.AspectParam.Options into a choice tagged with Intent.AspectSelected. The same
 * list is stored in Context.SelectionOptions and handed to the response, so a later step can match
 * the user's pick against what was shown.
 */
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetAspectParam : ParameterFlow
    {
        public GetAspectParam(FlowContext context, ChatResponse response)
            : base(context, response)
        {
        }

        public override void ProcessState()
        {
            // Any other aspect state leaves the response untouched.
            if (Context.Params.AspectParam.State == AspectParamState.MultipleFound)
            {
                this.MultipleAspectFound();
            }
        }

        protected virtual void MultipleAspectFound()
        {
            // An empty class name on the requested class or stereotype means the matches can span
            // different classes and stereotypes, so each caption must also say which one it
            // belongs to.
            if (string.IsNullOrEmpty(Context.Params.AspectParam.ClassOrStereotype.ClassName))
            {
                var message = string.Format(ExtensionsTr.Tr(Constants.BotResponse.MultipleAspectsFoundForDifferentStereotypes), Context.Entities.AspectCaption);
                var constructOptions = new List<SelectionOption>();
                foreach (var option in Context.Params.AspectParam.Options)
                {
                    StringBuilder caption = new StringBuilder();
                    // Options without a stereotype name are labelled as a class and the others as
                    // a stereotype, giving a caption shaped like "Class : <class caption>, Aspect
                    // : <view caption>" in translated form.
                    if(string.IsNullOrEmpty(option.StereotypeName))
                    {
                        caption.Append(Tr.TranslateMM("Class"));
                    } 
                    else 
                    {
                        caption.Append(Tr.TranslateMM(Constants.Stereotype));
                    }
                    caption.Append(" : " + Utilities.GetClassOrStereotypeCaption(Context.MS, option.ClassName, option.StereotypeName));
                    caption.Append(", " + ExtensionsTr.Tr(Constants.Aspect) + " : " + option.ViewCaption);
                    constructOptions.Add(new SelectionOption(caption.ToString(), Intent.AspectSelected));
                }
                Context.SelectionOptions = constructOptions;
                Response.SetupSelectionOptions(constructOptions, message);
            }
            else
            {
                var message = ExtensionsTr.Tr(Constants.BotResponse.MultipleAspectsFound);
                var constructOptions = new List<SelectionOption>();
                foreach (var option in Context.Params.AspectParam.Options)
                {
                    var caption = ExtensionsTr.Tr(Constants.Aspect) + " : " + option.ViewCaption;
                    constructOptions.Add(new SelectionOption(caption, Intent.AspectSelected));
                }
                Context.SelectionOptions = constructOptions;
                Response.SetupSelectionOptions(constructOptions, message);
            }
            // This is cleared in both branches, so no typed intent is pending while the choice
            // list is open.
            Context.AwaitedIntent = AwaitedIntent.None;
        }
    }
}
