/*
 * Stores chatbot phrases in the ALFA_CHATBOT_PROCESSED_PHRASES class and reads them back, with
 * each phrase split into up to five literal parts and up to five entity slots. SaveProcessedPhrase
 * is the entry point for live conversations. It either increments the match count of the rows an
 * exact match came from, or builds a new row through CreateProcessedPhrase and SplitPhrase. Sample
 * rows come from the training phrases of configured intents: their @placeholder words are replaced
 * with sample values, and the result is saved with SAMPLE set and a match count of zero. New rows
 * are linked to the phrases they matched through the NLPPREPROCESSINGBASEPHRASES relation, and
 * DeletePhrase follows that link recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using QuanoLix;
using AlfaCore;
using PrideRen.ChatBot;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;


namespace Briritor.Extensions.Core.ChatBot.IntentDetectors
{
    public class ProcessedPhrasesManager
    {
        #region Fields

        /// <summary>
        /// Model source used for the reads, writes, relations and transactions here; its Context
        /// also feeds the chatbot configuration manager.
        /// </summary>
        private readonly AlfaModelSource _ms;

        #endregion Fields

        public ProcessedPhrasesManager(AlfaModelSource ms)
        {
            this._ms = ms;
        }

        #region Methods
        /// <summary>
        /// Maps each row to a ProcessedPhrase stamped with the given exactMatch flag. It then keeps
        /// only the first row for each distinct combination of the five parts and five entity
        /// types, so rows that differ only in phrase text or entity values collapse into one, and
        /// the earliest row in the data set survives.
        /// </summary>
        public List<ProcessedPhrase> GetProcessedPhrases(AlfaDataSet ds, bool exactMatch)
        {
            List<ProcessedPhrase> processedPhrasesRetVal = new List<ProcessedPhrase>();

            for (int i = 0; i < ds.Count; i++)
            {
                // Enum.Parse is case-insensitive here and throws when NLP_PROVIDER is empty or not
                // a provider name, which aborts the whole list.
                ProcessedPhrase processedPhrase = new ProcessedPhrase()
                {
                    Reference = new AlfaReference(ds.GetString(i, "REFSTR")),
                    ExactMatch = exactMatch,
                    Phrase = ds.GetString(i, "PHRASE"),

                    Part1 = ds.GetString(i, "PART1"),
                    Entity1 = ds.GetString(i, "ENTITY1"),

                    Part2 = ds.GetString(i, "PART2"),
                    Entity2 = ds.GetString(i, "ENTITY2"),

                    Part3 = ds.GetString(i, "PART3"),
                    Entity3 = ds.GetString(i, "ENTITY3"),

                    Part4 = ds.GetString(i, "PART4"),
                    Entity4 = ds.GetString(i, "ENTITY4"),

                    Part5 = ds.GetString(i, "PART5"),
                    Entity5 = ds.GetString(i, "ENTITY5"),

                    Entity1Type = ds.GetString(i, "ENTITY1_TYPE"),
                    Entity2Type = ds.GetString(i, "ENTITY2_TYPE"),
                    Entity3Type = ds.GetString(i, "ENTITY3_TYPE"),
                    Entity4Type = ds.GetString(i, "ENTITY4_TYPE"),
                    Entity5Type = ds.GetString(i, "ENTITY5_TYPE"),

                    NlpProvider = (NlpProvider)Enum.Parse(typeof(NlpProvider), ds.GetString(i, "NLP_PROVIDER"), true),

                    NlpResponse = ds.GetString(i, "NLP_RESPONSE")
                };

                string sample = ds.GetString(i, "SAMPLE");

                // SAMPLE is optional; an empty value leaves Sample at its default, while a
                // non-empty value must read as True or False, or Convert.ToBoolean throws.
                if (!string.IsNullOrEmpty(sample))
                {
                    processedPhrase.Sample = Convert.ToBoolean(sample);
                }

                processedPhrasesRetVal.Add(processedPhrase);

            }

            // The key is an anonymous type, so the ten members are compared by value, and null and
            // empty string count as different values.
            return processedPhrasesRetVal.GroupBy(x => new
            {
                x.Part1,
                x.Part2,
                x.Part3,
                x.Part4,
                x.Part5,
                x.Entity1Type,
                x.Entity2Type,
                x.Entity3Type,
                x.Entity4Type,
                x.Entity5Type
            }).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// Seeds sample rows for the training phrases of each configured intent. A phrase is
        /// skipped when its generated query text is already stored as a sample row.
        /// </summary>
        public void InsertSampleProcessedPhrases()
        {
            AlfaSql alfaSql = new AlfaSql("ALFA_CHATBOT_PROCESSED_PHRASES", "PHRASE")
            {
                Where = $"SAMPLE=1"
            };

            AlfaDataSet ds = _ms.GetDataSet(alfaSql);

            // Case-insensitive, so an existing sample 'Show X' also blocks the generated 'show x'.
            HashSet<string> sampleTrainingphrases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < ds.Rows.Count; i++)
            {
                // Only the PHRASE column was requested, so the first value of each row is the
                // phrase text.
                string phrase = ds.Rows[i].Values[0].ToString();
                sampleTrainingphrases.Add(phrase);
            }

            AlfaCustomChatBotManager custom = new AlfaCustomChatBotManager(_ms.Context);

            foreach (ConfigIntent intent in custom.Intents)
            {
                foreach (ConfigTrainingPhrase tp in intent.TrainingPhrases)
                {
                    var detectIntentResponse = CreateSampleIntentResponse(intent.Name, tp.Text);

                    if (!sampleTrainingphrases.Contains(detectIntentResponse.QueryText))
                    {
                        // Passes an empty conversation reference, a fresh bot-owned response and
                        // fallback false; the trailing true marks the row as a sample, so
                        // MATCH_COUNT starts at 0.
                        SaveProcessedPhraseToDB(detectIntentResponse.QueryText, new ChatResponse(ChatItemBase.Owner.Bot), new AlfaReference(), false, detectIntentResponse, true);

                    }

                }

            }

        }

        /// <summary>
        /// Unlike the bulk method, this inserts without checking whether the same sample already
        /// exists.
        /// </summary>
        public void InsertSampleProcessedPhrase(string intentName, string trainingPhrase)
        {
            var detectIntentResponse = CreateSampleIntentResponse(intentName, trainingPhrase);
            SaveProcessedPhraseToDB(detectIntentResponse.QueryText, new ChatResponse(ChatItemBase.Owner.Bot), new AlfaReference(), false, detectIntentResponse, true);
        }

        /// <summary>
        /// Regenerates the query text exactly as insertion produced it so that the same intent and
        /// training phrase find the stored sample. Each matching sample row is then deleted
        /// together with the phrases derived from it.
        /// </summary>
        public void DeleteSamplePhrase(string intent, string phrase)
        {
            var detectIntentResponse = CreateSampleIntentResponse(intent, phrase);

            // Single quotes are doubled so that a phrase with an apostrophe stays one string
            // literal inside the prefix-style (AND a b) filter.
            AlfaSql alfaSql = new AlfaSql("ALFA_CHATBOT_PROCESSED_PHRASES", "")
            {
                Where = $"(AND PHRASE='{detectIntentResponse.QueryText?.Replace("'", "''")}' SAMPLE=1)"
            };

            var ds = _ms.GetDataSet(alfaSql);

            for (int i = 0; i < ds.Rows.Count; i++)
            {
                DeletePhrase(ds[i].Reference);
            }
        }

        /// <summary>
        /// Nothing is saved when detection offered alternative intent options or the response has
        /// DontSave set. A non-sample exact match only increments MATCH_COUNT on its source rows.
        /// Anything else, including an exact match on a sample row, becomes a new row with
        /// MATCH_COUNT 1.
        /// </summary>
        public void SaveProcessedPhrase(ChatItemBase request, ChatResponse response, AlfaReference convRef, bool fallbackTriggered, FlowContext flowContext)
        {

            if (flowContext.IntentResponseOptions.Count > 0 || flowContext.IntentResponse.DontSave)
            {
                return;
            }

            if (flowContext.IntentResponse.ExactMatch && !flowContext.IntentResponse.Sample)
            {
                UpdateMatchCount(flowContext.IntentResponse.ReferenceProcessedPhrases);
            }
            else
            {
                SaveProcessedPhraseToDB(request.MessageText, response, convRef, fallbackTriggered, flowContext.IntentResponse);
            }

            }

        /// <summary>
        /// Builds an IN list from the references, so two references a and b give WHERE REFSTR IN
        /// (a,b). One native statement then increments all of them.
        /// </summary>
        private void UpdateMatchCount(List<ProcessedPhrase> refProcPhrases)
        {
            string whereStr = "(";

            whereStr += string.Join(",", refProcPhrases.Select(x => x.Reference.ToSqlString()));

            whereStr += ")";

            string sql = $"UPDATE ALFA_CHATBOT_PROCESSED_PHRASES SET MATCH_COUNT = MATCH_COUNT + 1 WHERE REFSTR IN {whereStr}";

            _ms.ExecuteNativeSqlDirect(sql);

        }


        #endregion Methods

        #region SaveToDB

        /// <summary>
        /// Writes one row inside a transaction. isOk becomes true only after every value and
        /// relation is set, so an exception ends the transaction with false and still propagates to
        /// the caller.
        /// </summary>
        private void SaveProcessedPhraseToDB(string inputText, ChatResponse response, AlfaReference convRef, bool fallbackTriggered, DetectIntentResponse intentResponse, bool sample = false)
        {

            // The transaction starts before the try block, so EndTransaction is reached only once
            // StartTransaction has returned.
            _ms.Context.StartTransaction();
            bool isOk = false;
            try
            {
                ProcessedPhrase processedPhrase = CreateProcessedPhrase(inputText, intentResponse);

                var ppClass = _ms.FindClassByName("ALFA_CHATBOT_PROCESSED_PHRASES");
                var newPP = _ms.CreateInstance(ppClass);

                int? matchCount;
                // Samples start at 0, while a real phrase starts at 1, counting the occurrence
                // being saved.
                if (sample)
                {
                    matchCount = 0;
                }
                else
                {
                    matchCount = 1;
                }

                string botResponseXml = response.GetXml();


                newPP.PutValue("PHRASE", processedPhrase.Phrase);

                newPP.PutValue("PART1", processedPhrase.Part1);
                newPP.PutValue("ENTITY1", processedPhrase.Entity1);

                newPP.PutValue("PART2", processedPhrase.Part2);
                newPP.PutValue("ENTITY2", processedPhrase.Entity2);

                newPP.PutValue("PART3", processedPhrase.Part3);
                newPP.PutValue("ENTITY3", processedPhrase.Entity3);

                newPP.PutValue("PART4", processedPhrase.Part4);
                newPP.PutValue("ENTITY4", processedPhrase.Entity4);

                newPP.PutValue("PART5", processedPhrase.Part5);
                newPP.PutValue("ENTITY5", processedPhrase.Entity5);

                newPP.PutValue("ENTITY1_TYPE", processedPhrase.Entity1Type);
                newPP.PutValue("ENTITY2_TYPE", processedPhrase.Entity2Type);
                newPP.PutValue("ENTITY3_TYPE", processedPhrase.Entity3Type);
                newPP.PutValue("ENTITY4_TYPE", processedPhrase.Entity4Type);
                newPP.PutValue("ENTITY5_TYPE", processedPhrase.Entity5Type);
                newPP.PutValue("NLP_PROVIDER", processedPhrase.NlpProvider);

                newPP.PutValue("NLP_RESPONSE", processedPhrase.NlpResponse);

                newPP.PutValue("INTENT", intentResponse.Intent.ToString());

                newPP.PutValue("MATCH_COUNT", matchCount);

                newPP.PutValue("TIMESTAMP", DateTime.UtcNow);
                newPP.PutValue("USER", _ms.User.Reference);
                newPP.PutValue("CONVERSATION", convRef);
                newPP.PutValue("BOT_RESPONSE", botResponseXml);
                newPP.PutValue("FALLBACK_TRIGGERED", fallbackTriggered);
                newPP.PutValue("SAMPLE", sample);

                // The new row is the FROMREF and each matched phrase is the TOREF; DeletePhrase
                // relies on this direction to find rows derived from a phrase.
                foreach (ProcessedPhrase pp in intentResponse.ReferenceProcessedPhrases)
                {
                    _ms.AddRelation(newPP.Reference, "NLPPREPROCESSINGBASEPHRASES", pp.Reference);
                }

                isOk = true;
            }
            finally
            {
                _ms.Context.EndTransaction(isOk);
            }

        }

        #endregion SaveToDB

        #region CreateProcessedPhrase
        private DetectIntentResponse CreateSampleIntentResponse(string intentName, string trainingPhrase)
        {
            DetectIntentResponse intentResponse = new DetectIntentResponse
            {
                Sample = true,
                NlpProvider = NlpProvider.System,
                Intent = (Intent)Enum.Parse(typeof(Intent), intentName)
            };

            string phrase = trainingPhrase.ToLower();

            // Keys are placeholder words as written in training phrases; values are entity names.
            // Those names fetch the sample value, serve as parameter keys, and equal the keys
            // SplitPhrase assigns to the same entities.
            var entitiesWithSampleVal = new Dictionary<string, string>()
          {
               {"@classorstereotype", "classorstereotypecaption"},
               {"@object", "objectcaption"},
               {"@report", "reportcaption"},
               {"@subject", "subjectcaption"},
               {"@businessfunction", "businessfunctioncaption"},
               {"@navigationaspect", "navigationaspect"},
               {"@editaspect", "editaspect"},
               {"@diagram", "diagramcaption"},
               {"@diagramdef", "diagramdefcaption"},
               {"@keywords", "keywords"},
               {"@workflow", "workflowtemplatecaption"}

          };

            Dictionary<string, ExtractedEntity> entities = new Dictionary<string, ExtractedEntity>();

            // Splits on single spaces only, so a placeholder with punctuation attached, such as
            // '@object?', is not a whole word here and stays unreplaced.
            string[] words = phrase.Split(' ');

            foreach (KeyValuePair<string, string> pair in entitiesWithSampleVal)
            {
                if (words.Contains(pair.Key))
                {
                    string entityValue = Common.Utilities.GetChatBotEntitySampleValue(pair.Value);
                    // For '@object' the pattern is @\bobject\b, so '@objects' is left alone and
                    // every '@object' occurrence receives the same sample value.
                    string pattern = "@\\b" + pair.Key.Replace("@", "") + "\\b";
                    phrase = Regex.Replace(phrase, pattern, entityValue);
                    ExtractedEntity extractedEntity = new ExtractedEntity()
                    {
                        EntityValue = entityValue
                    };
                    // The names in the table are distinct, so each entity is added once.
                    entities.Add(pair.Value, extractedEntity);
                }

            }

            intentResponse.QueryText = phrase;

            intentResponse.AddParameters(entities);

            AlfaCustomChatBotManager custom = new AlfaCustomChatBotManager(_ms.Context);
            ConfigIntent intentAux = custom.Intents.Find(x => x.Name.Equals(intentName));

            // Only the first configured response becomes the sample's response text.
            if (intentAux.HasResponses && (intentAux.Responses.Count > 0))
            {
                intentResponse.ResponseText = intentAux.Responses[0].Text;
            }

            return intentResponse;
        }

        /// <summary>
        /// Phrase holds the lowercased input, or the lowercased query text when the input is empty.
        /// Parts and entities come from a text that may differ: for Azure the query text unchanged,
        /// otherwise the lowercased spell-checked text if present, otherwise the lowercased phrase.
        /// </summary>
        private ProcessedPhrase CreateProcessedPhrase(string inputText, DetectIntentResponse intentResponse)
        {
            var phrase = string.IsNullOrEmpty(inputText) ? intentResponse.QueryText.ToLowerInvariant() : inputText.ToLowerInvariant();

            string textToBeSanitized;

            if (intentResponse.NlpProvider == NlpProvider.Azure)
            {
                textToBeSanitized = intentResponse.QueryText;
            }
            else if (!string.IsNullOrEmpty(intentResponse.SpellCheckedText))
            {
                textToBeSanitized = intentResponse.SpellCheckedText.ToLowerInvariant();
            }
            else
            {
                textToBeSanitized = phrase;
            }

            var phraseAndEntities = SplitPhrase(textToBeSanitized, intentResponse);

            List<string> phraseParts = phraseAndEntities.Item1;

            Dictionary<string, string> phraseEntities = phraseAndEntities.Item2;

            ProcessedPhrase processedPhrase = new ProcessedPhrase
            {
                Phrase = phrase
            };

            // Only the first five parts are stored; later parts are dropped.
            for (int i = 0; i < phraseParts.Count; i++)
            {

                switch (i + 1)
                {
                    case 1:
                        processedPhrase.Part1 = phraseParts[i];
                        break;
                    case 2:
                        processedPhrase.Part2 = phraseParts[i];
                        break;
                    case 3:
                        processedPhrase.Part3 = phraseParts[i];
                        break;
                    case 4:
                        processedPhrase.Part4 = phraseParts[i];
                        break;
                    case 5:
                        processedPhrase.Part5 = phraseParts[i];
                        break;
                }

            }

            // Entity slots are numbered in the dictionary's enumeration order, and a sixth or
            // later entity is dropped.
            int j = 1;

            foreach (var entity in phraseEntities)
            {
                switch (j)
                {
                    case 1:
                        processedPhrase.Entity1 = phraseEntities[entity.Key];
                        processedPhrase.Entity1Type = entity.Key;
                        break;
                    case 2:
                        processedPhrase.Entity2 = phraseEntities[entity.Key];
                        processedPhrase.Entity2Type = entity.Key;
                        break;
                    case 3:
                        processedPhrase.Entity3 = phraseEntities[entity.Key];
                        processedPhrase.Entity3Type = entity.Key;
                        break;
                    case 4:
                        processedPhrase.Entity4 = phraseEntities[entity.Key];
                        processedPhrase.Entity4Type = entity.Key;
                        break;
                    case 5:
                        processedPhrase.Entity5 = phraseEntities[entity.Key];
                        processedPhrase.Entity5Type = entity.Key;
                        break;
                }
                j = j + 1;
            }

            processedPhrase.NlpProvider = intentResponse.NlpProvider;

            // For the System provider the response object itself is serialized to JSON, with enums
            // written as names; other providers store RawResponse as given.
            if (intentResponse.NlpProvider == NlpProvider.System)
            {
                processedPhrase.NlpResponse = JsonConvert.SerializeObject(intentResponse, new StringEnumConverter());
            }
            else
            {
                processedPhrase.NlpResponse = intentResponse.RawResponse;
            }

            return processedPhrase;
        }

        private Tuple<List<string>, Dictionary<string, string>> SplitPhrase(string phrase, DetectIntentResponse intentResponse)
        {
            var phraseParts = new List<string>();
            var phraseEntities = new Dictionary<string, string>();

            Dictionary<string, string> entityValues = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(intentResponse.Parameters.ClassOrStereotypeCaption))
            {
                entityValues["classorstereotypecaption"] =
                    intentResponse.Parameters.ClassOrStereotypeCaption.ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.ObjectCaption))
            {
                entityValues["objectcaption"] = intentResponse.Parameters.ObjectCaption.ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.NavigationAspect))
            {
                entityValues["navigationaspect"] =
                    intentResponse.Parameters.NavigationAspect.ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.EditAspect))
            {
                entityValues["editaspect"] = intentResponse.Parameters.EditAspect.ToLowerInvariant();
            }

            // Keywords are joined with commas into one value and matched as a single piece of
            // text.
            if (intentResponse.Parameters.Keywords.Count > 0)
            {
                entityValues["keywords"] = string.Join(",", intentResponse.Parameters.Keywords)
                    .ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.ReportCaption))
            {
                entityValues["reportcaption"] = intentResponse.Parameters.ReportCaption.ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.SubjectCaption))
            {
                entityValues["subjectcaption"] = intentResponse.Parameters.SubjectCaption.ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.BusinessFunctionCaption))
            {
                entityValues["businessfunctioncaption"] =
                    intentResponse.Parameters.BusinessFunctionCaption.ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.DiagramCaption))
            {
                entityValues["diagramcaption"] = intentResponse.Parameters.DiagramCaption.ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.DiagramDefCaption))
            {
                entityValues["diagramdefcaption"] = intentResponse.Parameters.DiagramDefCaption.ToLowerInvariant();
            }

            if (!string.IsNullOrEmpty(intentResponse.Parameters.WorkflowTemplateCaption))
            {
                entityValues["workflowtemplatecaption"] = intentResponse.Parameters.WorkflowTemplateCaption.ToLowerInvariant();
            }

            // When no entity values exist this loop is skipped, and the phrase is split without
            // being sanitized.
            foreach (var entityValue in entityValues)
            {
                // The sanitized value is placed between word boundaries as a pattern, and only its
                // first match is replaced. The phrase is sanitized again on each pass, after
                // earlier markers were already inserted.
                Regex regex = new Regex("\\b" + Common.Utilities.SanitizeTrainingPhrase(entityValue.Value) + "\\b");
                phrase = regex.Replace(Common.Utilities.SanitizeTrainingPhrase(phrase), "@" + entityValue.Key, 1);
            }


            // The capturing group makes Regex.Split keep each marker as its own element. Empty
            // strings produced by a marker at the start or end are filtered out.
            var delimiters = "(@\\w+)";
            var matches = Regex.Split(phrase, delimiters).Where(x => x != string.Empty).ToArray();
            for (int i = 0; i < matches.Count(); i++)
            {
                var text = matches[i];
                // Whitespace-only pieces between two adjacent markers add no part.
                if (!string.IsNullOrEmpty(text.Trim()))
                {
                    if (text.StartsWith("@"))
                    {
                        // A leading entity gets an empty part in front of it, so the list still
                        // reads part, entity, part.
                        if (i == 0)
                        {
                            phraseParts.Add("");
                        }

                        var entityName = text.Replace("@", "");
                        // The marker name is the entityValues key that produced it, so the stored
                        // value is the lowercased parameter value rather than the sanitized text.
                        phraseEntities.Add(entityName, entityValues[entityName]);

                        // When two entities are separated only by whitespace, the second has no
                        // part before it, so an empty part stands for that gap. For example, 'show
                        // @objectcaption @reportcaption' gives parts ['show ', ''] and two
                        // entities.
                        if (phraseEntities.Count == phraseParts.Count + 1)
                        {
                            phraseParts.Add("");
                        }
                    }
                    else
                    {
                        phraseParts.Add(text);
                    }

                }
            }

            return new Tuple<List<string>, Dictionary<string, string>>(phraseParts, phraseEntities);
        }

        /// <summary>
        /// Deletes a phrase only after first deleting, depth first, each phrase whose
        /// NLPPREPROCESSINGBASEPHRASES relation points to it, meaning rows saved from matches
        /// against it.
        /// </summary>
        private void DeletePhrase(AlfaReference phraseRef)
        {
            // The reference is written into this native query against RELATIONS through
            // ToSqlString.
            string sql = $"SELECT * FROM RELATIONS WHERE TOREF={phraseRef.ToSqlString()} AND PROPERTY='NLPPREPROCESSINGBASEPHRASES'";

            AlfaDataSet basePhrasesRels = _ms.GetDataSetSql(sql);

            for (int i = 0; i < basePhrasesRels.Rows.Count; i++)
            {
                AlfaReference basePhrase = basePhrasesRels.GetReference(i, "FROMREF");

                this.DeletePhrase(basePhrase);

            }

            _ms.DeleteInstance(phraseRef);
            
        }

        #endregion CreateProcessedPhrase

    }

}
