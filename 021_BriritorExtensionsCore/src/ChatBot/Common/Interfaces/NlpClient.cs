/*
 * Chooses a natural-language client from the bot configuration's provider type. Dialogflow gets a
 * client built with the model source, Azure gets one built from the configuration alone, and any
 * other type yields null, so callers must check the result. The Azure client's DetectIntent throws
 * NotSupportedException for every query.
 */
using System;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.ChatBot.Common.Interfaces
{
    public abstract class NlpClient : INlpClient
    {
        protected AlfaChatBotConfig BotConfig { get; set; }

        protected NlpClient(AlfaChatBotConfig botConfig)
        {
            this.BotConfig = botConfig;
        }

        public static NlpClient Create(AlfaModelSource ms, AlfaChatBotConfig botConfig)
        {
            var botType = botConfig.Type;
            if (botType == NlpProvider.Dialogflow)
            {
                return new DialogflowClient(ms, botConfig);
            }

            if (botType == NlpProvider.Azure)
            {
                return new AzureClient(botConfig);
            }

            return null;
        }

        /// <summary>
        /// Each subclass turns one user query into an intent response.
        /// </summary>
        public abstract DetectIntentResponse DetectIntent(string query);
    }

    public class AzureClient : NlpClient
    {
        public AzureClient(AlfaChatBotConfig botConfig) : base(botConfig)
        {
        }

        public override DetectIntentResponse DetectIntent(string query)
        {
            throw new NotSupportedException();
        }
    }
}
