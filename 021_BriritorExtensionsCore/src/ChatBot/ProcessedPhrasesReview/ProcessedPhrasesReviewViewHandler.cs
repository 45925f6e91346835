/*
 * Builds tree-shaped data for reviewing processed chatbot phrases. OnEnterView creates a fresh
 * view model. Each OnGetPresentationData call then reads the filter values from the context object
 * and queries processed phrases joined with the user's Person record. The results become
 * AnalysisRow objects, which are written into a new tree dataset. Except for the Fallback analysis
 * type, each row gets the other phrases of its conversation as sub-rows, using one extra query per
 * row. The shared _viewModel field means OnEnterView has to run before the presentation data is
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.ChatBot;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.ProcessedPhrasesReview
{
    [AlfaClass("ViewHandler")]
    public class ProcessedPhrasesReviewViewHandler : EditorHandlerBase
    {
        /// <summary>
        /// Holds the rows of the latest search; replaced by every SearchProcessedPhrases call and
        /// read back by LoadAnalysisData.
        /// </summary>
        private ProcessedPhrasesReviewViewModel _viewModel;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView view)
        {
            _viewModel = new ProcessedPhrasesReviewViewModel();
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void SearchProcessedPhrases(AlfaPresentationDataSet presentationObject)
        {
            _viewModel.AnalysisData = new List<AnalysisRow>();
            var analysisTypeStr = Cntx.GetStrValue(presentationObject.ContextReference, "AnalysisType");
            var analysisType = GetAnalysisType(analysisTypeStr);
            var from = Cntx.GetDateTimeValue(presentationObject.ContextReference, "From");
            var to = Cntx.GetDateTimeValue(presentationObject.ContextReference, "To");
            var showAnalyzed = Cntx.GetBoolValue(presentationObject.ContextReference, "ShowAnalyzed");
            var user = Cntx.GetRefValue(presentationObject.ContextReference, "User");

            var searchResults = Search(analysisType, from, to, user, showAnalyzed);
            // Fallback results are listed flat; every other type also loads the rest of each
            // phrase's conversation as child rows.
            var getSubRows = analysisType != AnalysisType.Fallback;
            _viewModel.AnalysisData = CreateAnalysisData(searchResults, getSubRows);

            // The structure must be created first because LoadAnalysisData fills values by column
            // position.
            presentationObject.DataSet = CreateStructure();
            LoadAnalysisData(presentationObject.DataSet);
        }

        private AnalysisType GetAnalysisType(string analysisTypeStr)
        {
            // An empty filter means All. "No Response" contains a space, so it is mapped by hand.
            // Any other text must match an enum member name exactly, case included, or Enum.Parse
            // throws.
            if (string.IsNullOrEmpty(analysisTypeStr))
            {
                return AnalysisType.All;
            }
            if (analysisTypeStr.Equals("No Response"))
            {
                return AnalysisType.NoResponse;
            }
            return (AnalysisType)Enum.Parse(typeof(AnalysisType), analysisTypeStr);
        }

        private AlfaDataSet Search(AnalysisType analysisType, DateTime from, DateTime to, AlfaReference user, bool showAnalyzed)
        {
            // The class's own property list plus the user name, which the Person join makes
            // available.
            var propNames = Cntx.FindClassByName("ALFA_CHATBOT_PROCESSED_PHRASES").PropertiesNames + ",Person.USER_NAME";
            // get only 1 conversation for the Abandoned analysis-type
            AlfaSql sql;
            // Abandoned also joins the conversation table so the WHERE can test its STATE, and
            // keeps only the newest matching phrase (TIMESTAMP descending, one record).
            if (analysisType == AnalysisType.Abandoned)
            {
                sql = new AlfaSql("ALFA_CHATBOT_PROCESSED_PHRASES", propNames)
                {
                    Join = "INNERJOIN Person ON Person.REFSTR = ALFA_CHATBOT_PROCESSED_PHRASES.USER " +
                         "INNERJOIN ALFA_CHATBOTCONVERSATION ON ALFA_CHATBOTCONVERSATION.REFSTR = ALFA_CHATBOT_PROCESSED_PHRASES.CONVERSATION",
                    Sort = "TIMESTAMP",
                    SortOrder = SqlSortOrder.Descending,
                    MaxRecCount = 1
                };
            }
            else
            {
                sql = new AlfaSql("ALFA_CHATBOT_PROCESSED_PHRASES", propNames)
                {
                    Join = "INNERJOIN Person ON Person.REFSTR = ALFA_CHATBOT_PROCESSED_PHRASES.USER"
                };
            }
            
            
            sql.Where = CreateWhereClause(analysisType, from, to, user, showAnalyzed);
            return Cntx.GetDataSet(sql);
        }

        private string CreateWhereClause(AnalysisType analysisType, DateTime from, DateTime to, AlfaReference user, bool showAnalyzed)
        {
            var whereClause = string.Empty;
            // Conditions are written in prefix form: "(AND" followed by space-separated terms and
            // a closing bracket. For example, Canceled with no dates, no user and ShowAnalyzed off
            // gives "(AND INTENT='Cancel' ANALYZED=0 (OR SAMPLE IS NULL SAMPLE=0))".
            whereClause = "(AND";
            switch (analysisType)
            {
                case AnalysisType.Canceled:
                    whereClause += " INTENT='Cancel'";
                    break;
                case AnalysisType.Abandoned:
                    // for abandoned we want conversations (well, so far only one) in which (1) the conversation state is still Ongoing and...
                    // (2) the last phrase is older than the session timeout
                    var sessionTimeout = Cntx.ModelSource.WebSessionTimeout;
                    // The session timeout is treated as minutes back from the current UTC time and
                    // formatted with the en-GB general pattern. For example, a 20-minute timeout
                    // at 14:30:00 gives a limit of 14:10:00, written as dd/MM/yyyy HH:mm:ss.
                    string timeStampLimit = DateTime.UtcNow.AddMinutes(-sessionTimeout).ToString("G", new CultureInfo("en-GB"));
                    whereClause += $" ALFA_CHATBOTCONVERSATION.STATE = 'Ongoing' TIMESTAMP<'{timeStampLimit}'";
                    break;
                // Matches bot responses whose serialized Message element is empty.
                case AnalysisType.NoResponse:
                    whereClause += " BOT_RESPONSE LIKE '%<Message></Message>%'";
                    break;
                case AnalysisType.Fallback:
                    whereClause += " (OR INTENT='Fallback' FALLBACK_TRIGGERED=1)";
                    break;
            }
            // DateTime.MinValue stands for an unset date, so that bound is skipped; both bounds
            // are exclusive comparisons.
            if (from != DateTime.MinValue)
            {
                whereClause += $" TIMESTAMP>'{Cntx.GetDateSqlString(from)}'";
            }
            if (to != DateTime.MinValue)
            {
                whereClause += $" TIMESTAMP<'{Cntx.GetDateSqlString(to)}'";
            }
            // An empty user reference means phrases from all users are included.
            if (!user.IsEmpty)
            {
                whereClause += $" USER={user.ToSqlString()}";
            }
            // Unless ShowAnalyzed is set, phrases already marked analyzed are hidden.
            if (!showAnalyzed)
            {
                whereClause += " ANALYZED=0";
            }
            //Exclude samples
            whereClause += " (OR SAMPLE IS NULL SAMPLE=0)";

            whereClause += ")";

            if (whereClause.Equals("(AND)"))
            {
                return string.Empty;
            }
            return whereClause;
        }

        private AlfaDataSet CreateStructure()
        {
            var resultsDs = Cntx.CreateDataSet();
            // Tree mode lets LoadAnalysisData attach child rows under each phrase.
            resultsDs.IsTree = true;

            // Column order defines the indexes 0 to 8 that LoadAnalysisData writes to; adding or
            // moving a column means changing both places.
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.Phrase), AlfaValueType.String, true);
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.Intent), AlfaValueType.String, true);
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.NlpProvider), AlfaValueType.String, true);
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.MatchCount), AlfaValueType.Integer, true);
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.User), AlfaValueType.String, true);
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.Response), AlfaValueType.String, false);
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.FallbackTriggered), AlfaValueType.Boolean, true);
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.Analyzed), AlfaValueType.Boolean, true);
            resultsDs.AddColumn(ExtensionsTr.Tr(Columns.Timestamp), AlfaValueType.DateTime, true);

            return resultsDs;
        }

        /// <summary>
        /// Converts each result row into an AnalysisRow. The nested call passes false, so sub-rows
        /// never get sub-rows of their own and the tree is at most two levels deep.
        /// </summary>
        private List<AnalysisRow> CreateAnalysisData(AlfaDataSet ds, bool getSubRows)
        {
            var analysisData = new List<AnalysisRow>();
            for (var i = 0; i < ds.Rows.Count; i++)
            {
                var analysisRow = new AnalysisRow();
                // The dataset row's reference is the processed phrase itself; it becomes the
                // presentation row's reference, which the action handlers act on.
                analysisRow.ProcessedPhrase = ds[i].Reference;
                analysisRow.Phrase = ds.GetString(i, "ALFA_CHATBOT_PROCESSED_PHRASES.PHRASE");
                analysisRow.Intent = ds.GetString(i, "ALFA_CHATBOT_PROCESSED_PHRASES.INTENT");
                analysisRow.NlpProvider = ds.GetString(i, "ALFA_CHATBOT_PROCESSED_PHRASES.NLP_PROVIDER");
                analysisRow.MatchCount = ds.GetInt(i, "ALFA_CHATBOT_PROCESSED_PHRASES.MATCH_COUNT");
                analysisRow.UserId = ds.GetString(i, "Person.USER_NAME");
                analysisRow.Timestamp = ds.GetDate(i, "ALFA_CHATBOT_PROCESSED_PHRASES.TIMESTAMP");
                analysisRow.FallbackTriggered = ds.GetBool(i, "ALFA_CHATBOT_PROCESSED_PHRASES.FALLBACK_TRIGGERED");
                analysisRow.Response = GetBotResponseFromXml(ds.GetString(i, "ALFA_CHATBOT_PROCESSED_PHRASES.BOT_RESPONSE"));
                analysisRow.Conversation = ds.GetReference(i, "ALFA_CHATBOT_PROCESSED_PHRASES.CONVERSATION");
                analysisRow.Analyzed = ds.GetBool(i, "ALFA_CHATBOT_PROCESSED_PHRASES.ANALYZED");

                if (getSubRows)
                {
                    // The current phrase is excluded, so only its siblings in the same
                    // conversation become children.
                    var subRows = GetOtherPhrasesInConversation(analysisRow.ProcessedPhrase, analysisRow.Conversation);
                    var subRowsViewModel = CreateAnalysisData(subRows, false);
                    analysisRow.SubRows = subRowsViewModel;
                }
                
                analysisData.Add(analysisRow);
            }
            return analysisData;
        }

        /// <summary>
        /// Returns every phrase of the given conversation except phraseRef, with the same columns
        /// and Person join as the main search.
        /// </summary>
        private AlfaDataSet GetOtherPhrasesInConversation(AlfaReference phraseRef, AlfaReference convRef)
        {
            var propNames = Cntx.FindClassByName("ALFA_CHATBOT_PROCESSED_PHRASES").PropertiesNames + ",Person.USER_NAME";
            var sql = new AlfaSql("ALFA_CHATBOT_PROCESSED_PHRASES", propNames)
            {
                Join = "INNERJOIN Person ON Person.REFSTR = ALFA_CHATBOT_PROCESSED_PHRASES.USER",
                Where = $"(AND ALFA_CHATBOT_PROCESSED_PHRASES.CONVERSATION={convRef.ToSqlString()} ALFA_CHATBOT_PROCESSED_PHRASES.REFSTR " +
                    $"NOT IN ({phraseRef.ToSqlString()}))"
            };
            return Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// Copies the view model rows into the presentation dataset, with each row's SubRows as
        /// child rows of the same shape.
        /// </summary>
        private void LoadAnalysisData(AlfaDataSet presentationDataSet)
        {
            foreach (var row in _viewModel.AnalysisData)
            {
                var newRow = presentationDataSet.AddEmptyRow();
                newRow.Reference = row.ProcessedPhrase;
                newRow.Values[0].Set(row.Phrase);
                newRow.Values[1].Set(row.Intent);
                newRow.Values[2].Set(row.NlpProvider);
                newRow.Values[3].Set(row.MatchCount);
                newRow.Values[4].Set(row.UserId);
                newRow.Values[5].Set(row.Response);
                newRow.Values[6].Set(row.FallbackTriggered);
                newRow.Values[7].Set(row.Analyzed);
                newRow.Values[8].Set(row.Timestamp);

                if (row.SubRows.Count > 0)
                {
                    foreach (var subRow in row.SubRows)
                    {
                        var newSubRow = newRow.CreateSubRow();
                        newSubRow.Reference = subRow.ProcessedPhrase;
                        newSubRow.Values[0].Set(subRow.Phrase);
                        newSubRow.Values[1].Set(subRow.Intent);
                        newSubRow.Values[2].Set(subRow.NlpProvider);
                        newSubRow.Values[3].Set(subRow.MatchCount);
                        newSubRow.Values[4].Set(subRow.UserId);
                        newSubRow.Values[5].Set(subRow.Response);
                        newSubRow.Values[6].Set(subRow.FallbackTriggered);
                        newSubRow.Values[7].Set(subRow.Analyzed);
                        newSubRow.Values[8].Set(subRow.Timestamp);
                    }
                }

            }
        }

        /// <summary>
        /// Parses the stored BOT_RESPONSE XML as a bot chat item and returns its message text. When
        /// the item has options, they are appended on separate lines after the message.
        /// </summary>
        private string GetBotResponseFromXml(string botResponse)
        {
            var chatItemFromXml = new Common.Models.ChatItem(ChatItemBase.Owner.Bot);
            chatItemFromXml.ReadXml(botResponse);

            if (chatItemFromXml.Options.Count > 0)
            {
                var options = string.Join(Environment.NewLine, chatItemFromXml.Options);
                return chatItemFromXml.MessageText + Environment.NewLine + options;
            }
            return chatItemFromXml.MessageText;
        }

        /// <summary>
        /// Column captions are translated once, when the type is first used, and translated again
        /// through ExtensionsTr.Tr when the columns are added.
        /// </summary>
        internal class Columns
        {
            internal static readonly string Phrase = ExtensionsTr.Translate("Phrase", true);
            internal static readonly string Intent = ExtensionsTr.Translate("Intent", true);
            internal static readonly string NlpProvider = ExtensionsTr.Translate("Natural Language Processing Provider", true);
            internal static readonly string MatchCount = ExtensionsTr.Translate("Match Count", true);
            internal static readonly string User = ExtensionsTr.Translate("User", true);
            internal static readonly string Response = ExtensionsTr.Translate("Response", true);
            internal static readonly string FallbackTriggered = ExtensionsTr.Translate("Fallback Triggered", true);
            internal static readonly string Analyzed = ExtensionsTr.Translate("Analyzed", true);
            internal static readonly string Timestamp = ExtensionsTr.Translate("Time Stamp", true);
        }
    }

    /// <summary>
    /// Carries the search results between SearchProcessedPhrases and LoadAnalysisData; AnalysisData
    /// starts as an empty list.
    /// </summary>
    public class ProcessedPhrasesReviewViewModel
    {
        public AnalysisType AnalysisType { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public AlfaReference User { get; set; }
        public bool ShowAnalyzed { get; set; }

        public List<AnalysisRow> AnalysisData { get; set; } = new List<AnalysisRow>();
    }

    /// <summary>
    /// One processed phrase flattened for display. SubRows starts empty, so rows built without
    /// children pass LoadAnalysisData's Count check.
    /// </summary>
    public class AnalysisRow
    {
        public AlfaReference ProcessedPhrase { get; set; }

        public string Phrase { get; set; }
        public string Intent { get; set; }
        public string NlpProvider { get; set; }
        public int MatchCount { get; set; }
        public bool FallbackTriggered { get; set; }
        public string Response { get; set; }
        public string UserId { get; set; }
        public AlfaReference Conversation { get; set; }
        public bool Analyzed { get; set; }
        public DateTime Timestamp { get; set; }

        public List<AnalysisRow> SubRows { get; set; } = new List<AnalysisRow>();
    }
}
