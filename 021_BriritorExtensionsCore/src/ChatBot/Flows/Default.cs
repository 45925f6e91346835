/*
 * Answers intents that need no parameters with one closing message. The message comes from the
 * recognised intent's text or, for preprocessed intents, from a configured response chosen at
 * random.
 */
using System;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;

namespace Briritor.Extensions.Core.ChatBot.Flows;

public class Default : Flow
{
    public Default(FlowContext context) : base(context) { }

    public override ChatResponse Execute()
    {
        string text = Context.IntentResponseText;
        if (Context.IntentType == IntentType.PreProcessed)
        {
            var alfaCustomChatBotManager = new AlfaCustomChatBotManager(Context.MS.Context);
            // Single throws unless exactly one configured intent has the intent's name.
            var configIntent = alfaCustomChatBotManager.Intents.Single(x => x.Name == Context.Intent.ToString());
            if (configIntent.Responses.Count > 0)
            {
                // Next(count) returns 0 to count-1, so with 3 responses index 0, 1 or 2 may be
                // picked; with none the intent's own text stays.
                int index = new Random().Next(configIntent.Responses.Count);
                text = configIntent.Responses[index].Text;
            }
        }

        Response.MessageText = text;
        Response.CloseConversation = true;
        return Response;
    }
}
