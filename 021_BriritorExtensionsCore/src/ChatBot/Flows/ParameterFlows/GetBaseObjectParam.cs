/*
 * Reuses the object-parameter dialogue of GetObjectParam for a base object. The inherited
 * ProcessState still dispatches on ObjParam.State, but these overrides take the class caption from
 * ClassParam.SelectedClassOrStereotype and await the BaseObject intents instead of the Object
 * ones.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetBaseObjectParam : GetObjectParam
    {
        public GetBaseObjectParam(FlowContext context, ChatResponse response) : base(context, response) { }

        protected override void AskForObject()
        {
            Response.MessageText = string.Format(
                ExtensionsTr.Tr(Constants.BotResponse.AskForObjectName),
                Context.Params.ClassParam.SelectedClassOrStereotype.Caption);

            Context.AwaitedIntent = AwaitedIntent.BaseObjectName;
        }

        /// <summary>
        /// The inherited MultipleObjectsFound calls this hook last, so a pick from the offered list
        /// is read as a base object name.
        /// </summary>
        protected override void SetAwaitedState()
        {
            Context.AwaitedIntent = AwaitedIntent.BaseObjectName;
        }

        protected override void AskForObjectKeywords()
        {
            string message = string.Format(ExtensionsTr.Tr(Constants.BotResponse.ClassObjectNotFound), Context.Params.ClassParam.SelectedClassOrStereotype.Caption, Context.Entities.ObjectCaption);
            message += ' ' + ExtensionsTr.Tr(Constants.BotResponse.AskForKeywords);

            Response.MessageText = message;
            // Routes the user's keyword reply to the base-object keywords intent rather than
            // ObjectKeywords.
            Context.AwaitedIntent = AwaitedIntent.BaseObjectKeywords;
            Context.DIEntityState = DirectInputEntityState.NotFound; // This direct input did not retrieve a value
        }
    }
}
