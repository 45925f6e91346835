/*
 * Holds all one chat request needs as it passes through request states: the incoming item, the bot
 * response, flow contexts, the detected intent and conversations.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class RequestContext
    {
        public ChatItem Request { get; set; }
        public ChatResponse Response { get; set; } = new ChatResponse(PrideRen.ChatBot.ChatItemBase.Owner.Bot);
        public FlowContext FlowContext { get; set; }
        public FlowContext SavedContext { get; set; }
        public DetectIntentResponse IntentResponse { get; set; }
        public RequestState ReqState { get; set; }
        public Conversation Conversation { get; set; }
        public Dictionary<string, Conversation> SessionConversations { get; set; }

        /// <summary>
        /// The request must be a ChatItem, or the cast throws InvalidCastException. Processing
        /// begins in the ValidateRequest state.
        /// </summary>
        public RequestContext(PrideRen.ChatBot.ChatItemBase request, FlowContext flowContext)
        {
            this.Request = (ChatItem)request;
            FlowContext = flowContext;
            Response = new ChatResponse(PrideRen.ChatBot.ChatItemBase.Owner.Bot);
            this.ReqState = new ValidateRequest();
        }

        /// <summary>
        /// Delegates to whatever state ReqState holds at the time of the call.
        /// </summary>
        public void Process()
        {
            this.ReqState.Handle(this);
        }
    }
}
