/*
 * Picks the intent detection state for a request. The special start-session text is answered
 * directly with a preprocessed Welcome intent that is not saved, and the request then goes to
 * UpdateContext. Any other request is routed to one detection state in a fixed order of
 * precedence.
 */
using PrideRen.ChatBot;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;

namespace Briritor.Extensions.Core.ChatBot
{
    public class DetectIntent : RequestState
    {
        public override void Handle(RequestContext reqContext)
        {
            AlfaCustomChatBotManager customChatBotManager = new AlfaCustomChatBotManager(reqContext.FlowContext.MS.Context);
            // Compares the original text captured by ChatBotEngine.Request, not the sanitized
            // MessageText.
            if (ChatBotEngine.OriginalRequestMessage.Equals("_start_session_"))
            {
                DetectIntentResponse detectIntentResponse = new DetectIntentResponse();
                detectIntentResponse.QueryText = reqContext.Request.MessageText;
                detectIntentResponse.Intent = Intent.Welcome;
                detectIntentResponse.NlpProvider = NlpProvider.System;
                detectIntentResponse.IntentType = IntentType.PreProcessed;
                // DontSave marks the welcome exchange so it is not stored with the conversation.
                detectIntentResponse.DontSave = true;
                reqContext.IntentResponse = detectIntentResponse;
                reqContext.ReqState = (RequestState)new UpdateContext();
            }
            else
            {
                // The first match wins: a selection, then a pending name or keyword prompt with
                // non-empty text, then offline mode, then config mode (NLP), and otherwise the
                // preprocessed detector. For example, an offline bot awaiting an ObjectName with
                // empty text skips the direct state and goes to DetectPreProcessedIntentOffline.
                if (reqContext.Request.Type == ChatItemBase.ItemType.Selection)
                    reqContext.ReqState = (RequestState)new DetectSelectionIntent();
                else if (this.AwaitingDirectInputIntent(reqContext.FlowContext) && !string.IsNullOrEmpty(reqContext.Request.MessageText))
                    reqContext.ReqState = (RequestState)new DetectDirectIntent();
                else if (customChatBotManager.BotConfig.IsOffline)
                    reqContext.ReqState = (RequestState)new DetectPreProcessedIntentOffline();
                else if (customChatBotManager.ConfigMode)
                    reqContext.ReqState = (RequestState)new DetectNlpIntent();
                else
                    reqContext.ReqState = (RequestState)new DetectPreProcessedIntent();
            }
        }
    }
}
