/*
 * Drives the chat dialogue that resolves an object parameter, choosing what to say from
 * ObjParam.State as it stands when ProcessState runs. Each branch that produces output writes
 * Response text. All of them except the final keyword failure also set Context.AwaitedIntent, so
 * the next user reply is read as a name or as keywords. The protected virtual hooks let subclasses
 * change the captions and awaited intents while keeping this dispatch.
 */
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetObjectParam : ParameterFlow
    {
        public GetObjectParam(FlowContext context, ChatResponse response) : base(context, response) { }

        public override void ProcessState()
        {
            switch (Context.Params.ObjParam.State)
            {
                case ObjectParamState.MultipleFound: { MultipleObjectsFound(); break; }
                case ObjectParamState.NotFound: { AskForObjectKeywords(); break; }
                case ObjectParamState.NotFoundForKeywords: { NotFoundForKeywords(); break; }
                // Found, ClassNotFound and KeywordsNotProvided leave Response and Context
                // untouched here.
                case ObjectParamState.KeywordsNotProvided:
                case ObjectParamState.ClassNotFound:
                case ObjectParamState.Found:
                    break;
                case ObjectParamState.None: { AskForObject(); break; }
                default: break;
            }
        }

        protected virtual void AskForObject()
        {
            Response.MessageText = string.Format(
                ExtensionsTr.Tr(Constants.BotResponse.AskForObjectName),
                Context.Params.ObjParam.ClassOrStereotype.Caption);

            Context.AwaitedIntent = AwaitedIntent.ObjectName;
        }

        protected virtual void MultipleObjectsFound()
        {
            string message;
            // Falls back to a translated generic plural when the class has no plural caption.
            string objectPluralCaption = string.IsNullOrEmpty(Context.Params.ObjParam.ClassOrStereotype.CaptionPlural) ? Tr.TranslateMM("objects") : Context.Params.ObjParam.ClassOrStereotype.CaptionPlural;
            // Example: if MaxOptionsCount were 10 and 25 objects matched, the message would cite
            // 25 matches and 10 shown. With 10 or fewer matches, the navigate message is used
            // instead.
            if (Context.Params.ObjParam.TotalOptionsCount > FlowContext.MaxOptionsCount)
            {
                message = string.Format(
                    ExtensionsTr.Tr(Constants.BotResponse.MultipleObjectsFoundMaxCountExceeded),
                    Context.Params.ObjParam.TotalOptionsCount,
                    objectPluralCaption,
                    FlowContext.MaxOptionsCount);
            }
            else
            {
                message = string.Format(
                   ExtensionsTr.Tr(Constants.BotResponse.MultipleObjectsFoundToNavigate),
                   objectPluralCaption);
            }

            List<SelectionOption> options = [];

            // Only the first MaxOptionsCount options are passed on. Each result of
            // Utilities.GetObjRefImages becomes a SelectionOption tied to Intent.ObjectSelected.
            Utilities.GetObjRefImages(
                    Context.MS,
                    Context.Params.ObjParam.Options.Take(FlowContext.MaxOptionsCount))
                .ForEach(x => options.Add(new SelectionOption(x, Intent.ObjectSelected)));

            // The same list is stored in Context.SelectionOptions as well as sent in the response.
            Context.SelectionOptions = options;
            Response.SetupSelectionOptions(options, message);
            SetAwaitedState();
        }

        /// <summary>
        /// Hook called at the end of MultipleObjectsFound. Subclasses override it to await a
        /// different intent.
        /// </summary>
        protected virtual void SetAwaitedState()
        {
            Context.AwaitedIntent = AwaitedIntent.ObjectName;
        }

        protected virtual void AskForObjectKeywords()
        {
            string message = string.Format(ExtensionsTr.Tr(Constants.BotResponse.ClassObjectNotFound), Context.Params.ObjParam.ClassOrStereotype.Caption, Context.Entities.ObjectCaption);
            message += ' ' + ExtensionsTr.Tr(Constants.BotResponse.AskForKeywords);

            Response.MessageText = message;
            Context.AwaitedIntent = AwaitedIntent.ObjectKeywords;
            Context.DIEntityState = DirectInputEntityState.NotFound; // This direct input did not retrieve a value
        }

        protected virtual void NotFoundForKeywords()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.ObjectForKeywordsNotFound);
            // Ends the conversation. No awaited intent is set, so a failed keyword search is not
            // followed by another prompt here.
            Response.CloseConversation = true;
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }
    }
}
