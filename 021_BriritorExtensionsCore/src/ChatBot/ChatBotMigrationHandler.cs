/*
 * Groups the chat bot's migration hooks, which receive the model source at construction; the four
 * public hook methods have empty bodies. The private index step looks up the configured intent
 * named "Analyze" and acts only when that intent exists and is active. It then reports a begin and
 * an end at 100 to the tracer, and any exception is written to the tracer's error log rather than
 * thrown.
 */
using QuanoLix;
using ZendeLin;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.FacetSearch;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.Core.ChatBot
{
    public class ChatBotMigrationHandler
    {
        private readonly AlfaCore.AlfaModelSource _ms;

        public ChatBotMigrationHandler(AlfaCore.AlfaModelSource ms) => this._ms = ms;

        public void ExecuteMigrationBeforeUpdateMM(AlfaMMDesignHelper aHelper)
        {
        }

        public void ExecuteMigrationAfterUpdateMM(AlfaMMDesignHelper aHelper)
        {
        }

        public void ExecuteUpdateMMStandard(AlfaMMUpdateTracer tracer)
        {
        }

        public void ExecuteUpateMMConfig(AlfaMMUpdateTracer tracer)
        {
        }

        private void CreateSemanticSearchIndex(
          AlfaMMUpdateTracer tracer,
          AlfaCustomChatBotManager customChatBotMgr)
        {
            // List.Find returns null when no intent's name equals "Analyze" under case-sensitive
            // ordinal comparison, and the next line treats that the same as an inactive intent.
            ConfigIntent configIntent = customChatBotMgr.Intents.Find((Predicate<ConfigIntent>)(x => x.Name.Equals("Analyze")));
            if (configIntent == null || !configIntent.IsActive)
                return;
            try
            {
                tracer.ReportBegin("Creating Semantic Search Index.");
                tracer.ReportEnd(100);
            }
            catch (Exception ex)
            {
                // Joins the messages of the exception chain into one log entry, so a failure here
                // does not stop the migration run.
                tracer.WriteLogError(ExceptionExtensions.GetCombinedMessageFromExceptions(ex));
            }
        }
    }
}
