/*
 * Answers chat requests by running each one through a chain of request states until it reaches
 * Processed. SetContext has to run first: it creates the FlowContext over the model source, hands
 * it the shared FacetedSearch, sets the static option limit and creates the session dictionary.
 * Request seeds a RequestContext with the current conversation and the session conversations.
 * After the loop it copies the conversation, the session conversations and the faceted search back
 * onto the engine. IsActive checks the configuration flag against the current culture, and
 * FacetedSearchSubmit replaces FacetedSearch with the result of a facet search.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.FacetSearch;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Briritor.Extensions.Core.ChatBot
{
    [AlfaClass("SolutionManagerHandler", "ChatBotManager")]
    public class ChatBotEngine
      : AlfaExecutable,
        PrideRen.ChatBot.IChatBot
    {
        /// <summary>
        /// Model source taken from the context in SetContext.
        /// </summary>
        private AlfaCore.AlfaModelSource _ms

        ; private FlowContext _flowContext;
        /// <summary>
        /// SetContext hands this same instance to the flow context, and Request reads the flow
        /// context's instance back into this property after each request.
        /// </summary>
        public PrideRen.ChatBot.FacetedSearch FacetedSearch { get; set; } = new PrideRen.ChatBot.FacetedSearch();
        private PrideRen.ChatBot.ChatItemBase _response = new PrideRen.ChatBot.ChatItemBase(PrideRen.ChatBot.ChatItemBase.Owner.Bot);
        /// <summary>
        /// Created in SetContext and passed through every RequestContext, so states can read and
        /// replace the whole dictionary.
        /// </summary>
        private Dictionary<string, Conversation> _sessionConversations;
        /// <summary>
        /// Replaced after each request with whatever conversation the request context ends up
        /// holding.
        /// </summary>
        private Conversation _conversation = new Conversation();
        /// <summary>
        /// Static but held per thread, so each request in progress sees its own request text;
        /// DetectIntent reads it to spot the session start.
        /// </summary>
        internal static string OriginalRequestMessage { get => _originalRequestMessage; set => _originalRequestMessage = value; }

        /// <summary>
        /// A thread-static field starts as null on each thread. DetectIntent calls Equals on it, so
        /// Request must set it on the same thread before the state loop reaches DetectIntent.
        /// </summary>
        [ThreadStatic]
        private static string _originalRequestMessage;

        public PrideRen.ChatBot.ChatItemBase CreateChatItem(PrideRen.ChatBot.ChatItemBase.Owner anOwner)
        {
            // Builds the model ChatItem and returns it typed as the library base class.
            return (PrideRen.ChatBot.ChatItemBase)new Briritor.Extensions.Core.ChatBot.Common.Models.ChatItem(anOwner);
        }

        /// <summary>
        /// Each access builds a new AlfaChatBotConfig from the model source, so every call re-reads
        /// the configuration.
        /// </summary>
        private AlfaChatBotConfig BotConfig => new AlfaChatBotConfig(this.Cntx.ModelSource);

        public override void SetContext(AlfaCore.IAlfaContext aCntx)
        {
            base.SetContext(aCntx);
            this._ms = aCntx.ModelSource;
            this._flowContext = new FlowContext(this._ms);
            this._flowContext.FacetedSearch = this.FacetedSearch;
            // MaxOptionsCount is static, so this value applies to every FlowContext and not just
            // this engine's.
            FlowContext.MaxOptionsCount = this.BotConfig.MaxSelectionOptions;
            // A new dictionary on every SetContext call drops any session conversations held
            // before.
            this._sessionConversations = new Dictionary<string, Conversation>();
            this.ValidateReportSearchGroup();
        }

        public void DataSecurytiInfoAccepted()
        {
        }

        /// <summary>
        /// Runs a chain of checks, and the first failing check writes a log entry and stops. Only a
        /// group that exists, has an ALFA_REPORT entry and exports that class's BUSINESS_COMMENT
        /// tech name sets the static ReportSearchGroupValid flag. An empty group name returns
        /// without logging or touching the flag.
        /// </summary>
        private void ValidateReportSearchGroup()
        {
            if (string.IsNullOrEmpty(this.BotConfig.ReportSearchGroup))
                return;
            SearchGroup aSearchGroup = this.Cntx.ModelSource.SearchManager.GetSearchGroup(this.BotConfig.ReportSearchGroup);
            if (aSearchGroup == null)
            {
                FileHelper.WriteToLogHelper("The search group " + this.BotConfig.ReportSearchGroup + " does not exist.", LogSubjects.System);
            }
            else
            {
                AlfaCore.AlfaSearchEntry searchEntryByClassName = aSearchGroup.GetSearchEntryByClassName("ALFA_REPORT");
                if (searchEntryByClassName == null)
                {
                    FileHelper.WriteToLogHelper("The search group " + this.BotConfig.ReportSearchGroup + " does not have any entry for the class ALFA_REPORT.", LogSubjects.System);
                }
                else
                {
                    AlfaProperty property = this.Cntx.FindClassByName("ALFA_REPORT").GetProperty("BUSINESS_COMMENT");
                    if (!searchEntryByClassName.ExportProps.Contains(property.TechName))
                    {
                        FileHelper.WriteToLogHelper((string)$"The search group {this.BotConfig.ReportSearchGroup} needs to include {property.TechName} property in the 'ExportProps' attribute.", LogSubjects.System);
                    }
                    else
                    {
                        Briritor.Extensions.Core.ChatBot.Common.Models.FlowContext.ReportSearchGroupValid = true;
                    }
                }
            }

        }

        public bool IsActive()
        {
            // The manager is built before the flag is tested, even when the bot is switched off.
            var aCustomChatBotManager = new AlfaCustomChatBotManager((AlfaCore.IAlfaContext)this.Cntx, this.BotConfig);

            // Both parts must hold: for example, with the culture "de-DE" the bot is active only
            // if the config flag is on and "de-DE" is among SupportedLanguages.
            return this.BotConfig.IsActive && aCustomChatBotManager.SupportedLanguages.Contains(this.Cntx.ModelSource.CurrentCulture.Name);

        }

        public PrideRen.ChatBot.IConversation GetCoversation()
        {
            return (PrideRen.ChatBot.IConversation)this._conversation;
        }

        public List<PrideRen.ChatBot.IConversation> GetHistory(
          DateTime startDate)
        {
            List<PrideRen.ChatBot.IConversation> conversationList = new List<PrideRen.ChatBot.IConversation>();
            return conversationList;
        }

        public PrideRen.ChatBot.ChatItemBase Request(PrideRen.ChatBot.ChatItemBase request)
        {
            // Holds the text exactly as received. ValidateRequest later sanitizes
            // request.MessageText in place, so DetectIntent's start-session check sees the
            // unsanitized text.
            ChatBotEngine.OriginalRequestMessage = request.MessageText;
            RequestContext requestContext = new RequestContext(request, this._flowContext);
            requestContext.Conversation = this._conversation;
            requestContext.SessionConversations = this._sessionConversations;
            // Each Process call lets the current state set the next ReqState. The loop compares
            // exact types, so only an instance of Processed itself ends it.
            while (requestContext.ReqState.GetType() != typeof(Processed))
                requestContext.Process();
            this._conversation = requestContext.Conversation;
            this._sessionConversations = requestContext.SessionConversations;
            this.FacetedSearch = this._flowContext.FacetedSearch;
            return requestContext.Response;
        }

        public void FacetedSearchSubmit()
        {
            // The search result replaces the property; the flow context keeps the instance it was
            // given until a later Request copies its own instance back.
            this.FacetedSearch = new FacetSearchManager(this.Cntx).Search(this.FacetedSearch);
        }
    }
}
