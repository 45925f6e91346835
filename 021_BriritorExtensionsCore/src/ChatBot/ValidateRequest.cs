/*
 * First state of a request: a valid request moves on to DetectIntent. An invalid one gets an empty
 * bot ChatResponse and jumps straight to SaveConversation, with the flow's intent response marked
 * as not to be saved.
 */
using PrideRen.ChatBot;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using System;

namespace Briritor.Extensions.Core.ChatBot
{
    public class ValidateRequest : RequestState
    {
        public override void Handle(RequestContext reqContext)
        {
            if (this.IsRequestValid(reqContext.Request))
            {
                reqContext.ReqState = (RequestState)new DetectIntent();
            }
            else
            {
                reqContext.Response = new ChatResponse(ChatItemBase.Owner.Bot);
                reqContext.ReqState = (RequestState)new SaveConversation();
                // Sets the flag on the IntentResponse already held by the flow context, so that
                // object must not be null here.
                reqContext.FlowContext.IntentResponse.DontSave = true;
            }
        }

        private bool IsRequestValid(ChatItemBase request)
        {
            if (request.Type == ChatItemBase.ItemType.Selection)
                return true;
            // Sanitizes in place, so every later state sees the cleaned text; text that is empty
            // after cleaning makes the request invalid. Selection items skip this step.
            request.MessageText = Utilities.SanitizeQueryText(request.MessageText);
            return !string.IsNullOrEmpty(request.MessageText);
        }
    }
}
