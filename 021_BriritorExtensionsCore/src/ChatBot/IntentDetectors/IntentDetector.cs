/*
 * Chooses and builds the intent detector the chat bot uses, and defines the base type that keeps
 * the model source passed in. Create returns an NlpIntentDetector when configMode is true and a
 * PreProcessedIntentDetector otherwise. CreateNlpClient always returns the NLP-backed one.
 * NlpIntentDetector builds its INlpClient once in its constructor and passes only the request's
 * message text to it on each DetectIntent call.
 */
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common.Interfaces;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using PrideRen.ChatBot;

namespace Briritor.Extensions.Core.ChatBot.IntentDetectors
{
    public abstract class IntentDetector : IIntentDetector
    {
        public AlfaModelSource MS { get; }

        protected IntentDetector(AlfaModelSource ms)
        {
            MS = ms;
        }

        public static IIntentDetector Create(AlfaModelSource ms, AlfaChatBotConfig botConfig, bool configMode)
        {
            if (configMode)
            {
                return new NlpIntentDetector(ms, botConfig);
            }

            return new PreProcessedIntentDetector(ms);
        }

        public static IIntentDetector CreateNlpClient(AlfaModelSource ms, AlfaChatBotConfig botConfig)
        {
            return new NlpIntentDetector(ms, botConfig);
        }

        public abstract DetectIntentResponse DetectIntent(ChatItemBase request);
    }

    public class NlpIntentDetector : IntentDetector
    {

        private AlfaChatBotConfig _botConfig;
        private INlpClient _client;

        public NlpIntentDetector(AlfaModelSource ms, AlfaChatBotConfig botConfig) : base(ms)
        {
            _botConfig = botConfig;
            // The client is created once per detector and reused by every DetectIntent call.
            _client = NlpClient.Create(ms, _botConfig);
        }

        public override DetectIntentResponse DetectIntent(ChatItemBase request)
        {
            return _client.DetectIntent(request.MessageText);
        }
    }
}
