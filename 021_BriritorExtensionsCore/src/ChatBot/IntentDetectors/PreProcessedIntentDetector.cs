#region Used Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using PrideRen.ChatBot;
#endregion

namespace Briritor.Extensions.Core.ChatBot.IntentDetectors
{
    /// <summary>
    /// Matches a chat message to a stored processed phrase: first an exact phrase match, then
    /// pattern matches whose fixed parts appear in order, with the words between the parts read as
    /// typed entities.
    /// </summary>
    public class PreProcessedIntentDetector : IntentDetector
    {
        HashSet<string> _classesAndStereotypes;
        readonly ProcessedPhrasesManager _procPhrasesMgr;
        readonly Configuration.AlfaChatBotManager _chatBotMgr;
        /// <summary>
        /// This field is read by IsValidEntity, so it has to be set before each
        /// ExtractPossibleEntitySets call. It is instance state shared by every call on this
        /// detector.
        /// </summary>
        bool _spellCheck;

        public PreProcessedIntentDetector(AlfaModelSource ms)
            : base(ms)
        {
            _procPhrasesMgr = new ProcessedPhrasesManager(ms);
            _chatBotMgr = new Configuration.AlfaChatBotManager(ms.Context);
        }

        public override DetectIntentResponse DetectIntent(ChatItemBase request)
        {
            try
            {
                // Starts as the fallback response, so when no stage finds a match the caller still
                // gets a response carrying the original text.
                DetectIntentResponse result = DetectIntentResponse.CreateFallbackResponse(request.MessageText);

                // first let's try to see if there is an exact match for what the user has typed
                ProcessedPhrase exactMatch = GetExactMatch(request.MessageText);

                // if exact match was found than return from here with score 1
                if (exactMatch != null)
                {
                    result = new DetectIntentResponse(request.MessageText, exactMatch);
                }
                else // if not exact match than look for the most specifc one
                {
                    // Every pattern whose fixed parts occur in the message is returned here.
                    // Entities are extracted for each one before they are compared.
                    List<ProcessedPhrase> bestMatches = GetBestMatch(request.MessageText);

                    if (bestMatches.Count > 0)
                    {
                        foreach (ProcessedPhrase bestMatch in bestMatches)
                        {
                            // lets try without using spell checking first
                            _spellCheck = false;

                            // create the entity sets by spliting the words

                            ExtractPossibleEntitySets(request.MessageText.ToLower(), bestMatch);

                            // A second pass with spell checking runs only when the literal words
                            // matched no entity set. Exact hits are therefore always preferred
                            // over corrected ones.
                            if (bestMatch.PossibleEntitySets.Count == 0) // we didn't find the entities so lets use spell check now
                            {
                                _spellCheck = true; // start the spellchecking

                                // create the entity sets by spliting the words
                                ExtractPossibleEntitySets(request.MessageText.ToLower(), bestMatch);

                                // the spell check found more than one valid entity set so take only the one with the highest score
                                if (bestMatch.PossibleEntitySets.Count > 1)
                                {
                                    // Sorting on the negated score puts the highest score first. A
                                    // set at 0.92 is kept ahead of one at 0.85.
                                    bestMatch.PossibleEntitySets = bestMatch.PossibleEntitySets.OrderBy(x => -x.Score).Take(1).ToList();
                                }
                            }
                        }

                        IEnumerable<ProcessedPhrase> validMatches = bestMatches.Where(x => x.PossibleEntitySets.Count > 0);

                        if (validMatches.Count() > 0)
                        {
                            // The pattern with the most fixed text is treated as the most
                            // specific. Only candidates that produced at least one entity set take
                            // part.
                            int maxLength = validMatches.Max(x => x.TotalLengthOfParts);
                            List<ProcessedPhrase> matches = bestMatches
                                .Where(x => x.PossibleEntitySets.Count > 0 && x.TotalLengthOfParts == maxLength)
                                .ToList();

                            if (matches.Count == 1)
                            {
                                result = new DetectIntentResponse(request.MessageText, matches[0]);
                            }
                            else if (matches.Count > 1)
                            {
                                // When several patterns are equally long, those with an entity
                                // found without correction (score 1) win. If none has one, all of
                                // the tied matches are returned.
                                List<ProcessedPhrase> exactScoreMatch = matches.Where(x => x.PossibleEntitySets.Any(y => y.Score == 1)).ToList();

                                if (exactScoreMatch.Count == 0)
                                {
                                    result = new DetectIntentResponse(request.MessageText, matches);
                                }
                                else if (exactScoreMatch.Count == 1)
                                {
                                    result = new DetectIntentResponse(request.MessageText, exactScoreMatch[0]);
                                }
                                else
                                {
                                    result = new DetectIntentResponse(request.MessageText, exactScoreMatch);
                                }
                            }
                        }
                    }
                }

                // The intent type is set on every path out of the try block, including when the
                // fallback response is kept.
                result.IntentType = IntentType.PreProcessed;

                return result;
            }
            catch (Exception e)
            {
                // Any exception while matching, such as a failed query or a duplicate entity key,
                // ends in the fallback response rather than an error for the user.
                return DetectIntentResponse.CreateFallbackResponse(request.MessageText);
            }
        }

        /// <summary>
        /// This is to handle the cases where user is just typing the class name in the chat window
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public DetectIntentResponse DetectAnalysisIntent(string query)
        {
            // This is the same pipeline as DetectIntent, with every lookup limited to the
            // "Analyze" intent.
            try
            {
                DetectIntentResponse result = DetectIntentResponse.CreateFallbackResponse(query);

                // first let's try to see if there is an exact match for what the user has typed
                ProcessedPhrase exactMatch = GetExactMatch(query, "Analyze");

                // if exact match was found than return from here with score 1
                if (exactMatch != null)
                {
                    result = new DetectIntentResponse(query, exactMatch);
                }
                else // if not exact match than look for the most specifc one
                {
                    List<ProcessedPhrase> bestMatches = GetBestMatch(query, "Analyze");

                    if (bestMatches.Count > 0)
                    {
                        foreach (ProcessedPhrase bestMatch in bestMatches)
                        {
                            // lets try without using spell checking first
                            _spellCheck = false;

                            // create the entity sets by spliting the words

                            ExtractPossibleEntitySets(query.ToLower(), bestMatch);

                            if (bestMatch.PossibleEntitySets.Count == 0) // we didn't find the entities so lets use spell check now
                            {
                                _spellCheck = true; // start the spellchecking

                                // create the entity sets by spliting the words
                                ExtractPossibleEntitySets(query.ToLower(), bestMatch);

                                // the spell check found more than one valid entity set so take only the one with the highest score
                                if (bestMatch.PossibleEntitySets.Count > 1)
                                {
                                    bestMatch.PossibleEntitySets = bestMatch.PossibleEntitySets.OrderBy(x => -x.Score).Take(1).ToList();
                                }
                            }
                        }

                        IEnumerable<ProcessedPhrase> validMatches = bestMatches.Where(x => x.PossibleEntitySets.Count > 0);

                        if (validMatches.Count() > 0)
                        {
                            int maxLength = validMatches.Max(x => x.TotalLengthOfParts);
                            List<ProcessedPhrase> matches = bestMatches
                                .Where(x => x.PossibleEntitySets.Count > 0 && x.TotalLengthOfParts == maxLength)
                                .ToList();

                            if (matches.Count == 1)
                            {
                                result = new DetectIntentResponse(query, matches[0]);
                            }
                            else if (matches.Count > 1)
                            {
                                List<ProcessedPhrase> exactScoreMatch = matches.Where(x => x.PossibleEntitySets.Any(y => y.Score == 1)).ToList();

                                if (exactScoreMatch.Count == 0)
                                {
                                    result = new DetectIntentResponse(query, matches);
                                }
                                else if (exactScoreMatch.Count == 1)
                                {
                                    result = new DetectIntentResponse(query, exactScoreMatch[0]);
                                }
                                else
                                {
                                    result = new DetectIntentResponse(query, exactScoreMatch);
                                }
                            }
                        }
                    }
                }

                result.IntentType = IntentType.PreProcessed;

                return result;
            }
            catch (Exception e)
            {
                return DetectIntentResponse.CreateFallbackResponse(query);
            }
        }

        #region Exact Match

        /// <summary>
        /// This function selects the procesed phrase that exactly matches with the input phrase
        /// </summary>
        /// <param name="phrase"></param>
        /// <param name="intent"></param>
        /// <returns></returns>
        public ProcessedPhrase GetExactMatch(string phrase, string intent = "")
        {
            string sql = GetExactMatchQuery(phrase, false, intent);
            // Non-sample rows are tried first. Sample rows are only queried when no non-sample row
            // matches.
            AlfaDataSet result = MS.GetDataSetSql(sql); // execute the query

            // The original query could not find exact result so lets check the sample's phrase.
            // This will help to match with upper / lower case phrase. for example "DashBOARD" = with "Dashboard" 
            if (result.Count == 0)
            {
                string sampleSql = GetExactMatchQuery(phrase, true, intent);
                result = MS.GetDataSetSql(sampleSql);
            }

            if (result.Count == 0)
            {
                return null;
            }

            // When several rows match, only the first phrase returned is used.
            List<ProcessedPhrase> matchingRecs = _procPhrasesMgr.GetProcessedPhrases(result, true);

            if (matchingRecs.Count == 0)
            {
                return null;
            }
            else
            {
                return matchingRecs[0];
            }
        }

        /// <summary>
        /// This function generates the query to find exact phrase
        /// </summary>
        /// <param name="phrase"></param>
        /// <param name="intent"></param>
        /// <returns></returns>
        string GetExactMatchQuery(string phrase, bool sample, string intent = "")
        {
            // Single quotes are doubled because the text is placed inside an SQL string literal.
            string modPhrase = phrase.Replace("'", "''");

            string sql = $@"SELECT * FROM ALFA_CHATBOT_PROCESSED_PHRASES WHERE PHRASE = '{modPhrase}' AND";

            //Pick exclusively those phrases that are samples or not samples, based on the reference in the exact match function
            if (sample)
            {
                sql += @" ISNULL(SAMPLE,0)=1 AND";
            }
            else
            {
                sql += @" ISNULL(SAMPLE,0)=0 AND";
            }
            
            // With no intent given, any intent except Fallback may match. With an intent given,
            // only that intent may match.
            if (string.IsNullOrEmpty(intent))
            {
                sql += @" INTENT != 'Fallback'";
            }
            else
            {
                sql += $@" INTENT = '{intent.Replace("'", "''")}'";
            }

            return sql;
        }

        #endregion

        #region Best Match

        /// <summary>
        /// This function selects the processed phrase that best matches the input phrase
        /// </summary>
        /// <param name="phrase"></param>
        /// <param name="intent"></param>
        /// <returns></returns>
        public List<ProcessedPhrase> GetBestMatch(string phrase, string intent = "")
        {
            string sql = GetBestMatchQuery(phrase, intent);
            AlfaDataSet result = MS.GetDataSetSql(sql);
            List<ProcessedPhrase> processedPhrases = _procPhrasesMgr.GetProcessedPhrases(result, false);

            return processedPhrases;
        }

        /// <summary>
        /// This function generates the query to find best matching phrase
        /// </summary>
        /// <param name="phrase"></param>
        /// <param name="intent"></param>
        /// <returns></returns>
        string GetBestMatchQuery(string phrase, string intent = "")
        {
            string modPhrase = phrase.Replace("'", "''");

            // The message must start with PART1, followed by a space, and then contain each later
            // part in order. CONCAT turns missing parts into empty text. For parts "show" and
            // "diagram", the message must be LIKE 'show %diagram%%%%'.
            var sql = $@"SELECT * FROM ALFA_CHATBOT_PROCESSED_PHRASES A "
                                + $"WHERE '{modPhrase}' LIKE CONCAT(PART1, ' %', PART2, '%', PART3, '%', PART4, '%', PART5, '%') "
                                + $"AND CONCAT(PART1, '%', PART2, '%', PART3, '%', PART4, '%', PART5, '%') != '%%%%%' ";

            if (string.IsNullOrEmpty(intent))
            {
                sql += $@"AND INTENT != 'Fallback' ";
            }
            else
            {
                sql += $@"AND INTENT = '{intent.Replace("'", "''")}' ";
            }

            return sql;
        }

        /// <summary>
        /// This function parses parts and extracts entities out of them and assign their scores.
        /// </summary>
        /// <param name="inputPhrase"></param>
        /// <param name="procPhrase"></param>
        void ExtractPossibleEntitySets(string inputPhrase, ProcessedPhrase procPhrase)
        {
            // create a list of parts
            List<string> parts = CreatePartsArray(procPhrase);
            // create the queue of entity types that we will extract
            Queue<string> entityTypesToExtract = GetAllEntityTypesToExtract(procPhrase);

            // hold the total number of entities so we can use it in case we want to delete results where we 
            // didn't find all the entities
            int totalEntitiesToExtract = entityTypesToExtract.Count;

            Queue<string> entityTypes = new Queue<string>();
            List<EntitySet> allEntitySets = new List<EntitySet>();
            string part = String.Empty;
            string modifiedInputPhrase = inputPhrase;

            for (int i = 0; i < parts.Count; i++)
            {
                // An empty part is a slot for an entity. The next expected entity type is queued
                // to be read from the text before the next fixed part.
                if (string.IsNullOrEmpty(parts[i]))
                {
                    // push the first 
                    if (entityTypesToExtract.Count > 0)
                    {
                        entityTypes.Enqueue(entityTypesToExtract.Dequeue());
                    }
                }
                else
                {
                    if (entityTypes.Count > 0)
                    {
                        // find the word start index from the start of last part
                        string strBetween = GetStringBetween(inputPhrase, part, parts[i]);
                        // A single pending type takes the whole text. Two or more pending types
                        // need every possible split of its words.
                        if (entityTypes.Count == 1)
                        {
                            // we have only one entity type in this string so add it
                            string entityType = entityTypes.Dequeue();
                            AddEntityToAllEntitySets(entityType, strBetween, allEntitySets);
                        }
                        else
                        {
                            // call  a recursive function extract possible entity sets from this string
                            ExtractPossibleEntitySets(strBetween, entityTypes, ref allEntitySets);
                        }

                        // remove this string from the modified input phrase
                        if (strBetween.Length > 0)
                        {
                            modifiedInputPhrase = modifiedInputPhrase.Replace(strBetween, "");
                        }
                        // remove the old part
                        modifiedInputPhrase = modifiedInputPhrase.Replace(part, "");
                    }

                    // An entity type is queued after each fixed part as well, so a phrase like
                    // "open {diagram}" expects its entity after "open".
                    if (entityTypesToExtract.Count > 0)
                    {
                        entityTypes.Enqueue(entityTypesToExtract.Dequeue());
                    }

                    part = parts[i];
                }
            }

            // Entity types still pending after the last fixed part are read from the rest of the
            // remaining text.
            if (entityTypes.Count > 0)
            {
                // the rest of the queue will evaluate to string.empty
                string strBetween = GetStringBetween(modifiedInputPhrase, part, "");
                if (entityTypes.Count == 1)
                {
                    // we have only one entity type in this string so add it
                    string entityType = entityTypes.Dequeue();
                    AddEntityToAllEntitySets(entityType, strBetween, allEntitySets);
                }
                else
                {
                    // call  a recursive function extract possible entity sets from this string
                    ExtractPossibleEntitySets(strBetween, entityTypes, ref allEntitySets);
                }

                // remove this string from the modified input phrase
                if (strBetween.Length > 0)
                {
                    modifiedInputPhrase = modifiedInputPhrase.Replace(strBetween, "");
                }
            }

            // delete all entity sets where the entities we found are less than entities passed 
            allEntitySets.RemoveAll(x => x.Entities.Count < totalEntitiesToExtract);

            // remove the parts from the input phrase
            foreach (string x in parts)
            {
                if (!string.IsNullOrEmpty(x))
                {
                    modifiedInputPhrase = modifiedInputPhrase.Replace(x, "");
                }
            }

            // if we were able to remove all the parts and input phrase is empty that means we found the entities
            if (string.IsNullOrEmpty(modifiedInputPhrase.Trim()))
            {
                procPhrase.PossibleEntitySets = allEntitySets;
            }
        }

        /// <summary>
        /// This function creates the array of parts from the procPhrase
        /// </summary>
        /// <param name="procPhrase"></param>
        /// <returns></returns>
        List<string> CreatePartsArray(ProcessedPhrase procPhrase)
        {
            // Null parts become empty strings so that each null part counts as an entity slot.
            return new List<string>()
            {
                procPhrase.Part1 == null ? string.Empty : procPhrase.Part1,
                procPhrase.Part2 == null ? string.Empty : procPhrase.Part2,
                procPhrase.Part3 == null ? string.Empty : procPhrase.Part3,
                procPhrase.Part4 == null ? string.Empty : procPhrase.Part4,
                procPhrase.Part5 == null ? string.Empty : procPhrase.Part5
            };
        }

        /// <summary>
        /// This function fills entity types queue
        /// </summary>
        /// <param name="procPhrase"></param>
        /// <returns></returns>
        Queue<string> GetAllEntityTypesToExtract(ProcessedPhrase procPhrase)
        {
            // Entity types are queued in slot order 1 to 5 and skip empty types. They are taken in
            // that order as slots are met.
            Queue<string> entityTypesToExtract = new Queue<string>();

            if (!string.IsNullOrEmpty(procPhrase.Entity1Type))
            {
                entityTypesToExtract.Enqueue(procPhrase.Entity1Type);
            }
            if (!string.IsNullOrEmpty(procPhrase.Entity2Type))
            {
                entityTypesToExtract.Enqueue(procPhrase.Entity2Type);
            }
            if (!string.IsNullOrEmpty(procPhrase.Entity3Type))
            {
                entityTypesToExtract.Enqueue(procPhrase.Entity3Type);
            }
            if (!string.IsNullOrEmpty(procPhrase.Entity4Type))
            {
                entityTypesToExtract.Enqueue(procPhrase.Entity4Type);
            }
            if (!string.IsNullOrEmpty(procPhrase.Entity5Type))
            {
                entityTypesToExtract.Enqueue(procPhrase.Entity5Type);
            }

            return entityTypesToExtract;
        }

        /// <summary>
        /// This function returns the string between two string
        /// </summary>
        /// <param name="s"></param>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        string GetStringBetween(string s, string s1, string s2)
        {
            // Uses the first occurrence of s1. An empty s1 gives start 0, so the text is taken
            // from the beginning.
            var start = s.IndexOf(s1) + s1.Length;

            if (string.IsNullOrEmpty(s2))
            {
                return s.Substring(start, s.Length - start).Trim();
            }

            // The search for s2 starts after s1, so a word shared by both parts cannot give a
            // negative length.
            var end = s.IndexOf(s2, start) - start;
            return s.Substring(start, end).Trim();
        }

        /// <summary>
        /// This function add's an entity in all the possible combinations
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="entity"></param>
        /// <param name="entitySets"></param>
        void AddEntityToAllEntitySets(string entityType, string entity, List<EntitySet> entitySets)
        {
            Dictionary<string, ExtractedEntity> entityDict = new Dictionary<string, ExtractedEntity>();

            ExtractedEntity extEntity = new ExtractedEntity()
            {
                OriginalStr = entity,
                EntityValue = entity // initially we will set this value same as original string, we will replace is later when we spell check the entity
            };

            entityDict.Add(entityType, extEntity);
            EntitySet entitySet = new EntitySet(entityDict);

            // An entity that is not found, even after spelling correction when that is on, adds
            // nothing. The later count check then drops the sets.
            if (!IsValidEntitySet(entitySet))
            {
                return;
            }

            // An empty set is created so that the first entity has a set to join.
            if (entitySets.Count == 0) // first time we are adding a set. Create an empty instance of the set and
            {
                entitySets.Add(new EntitySet());
            }

            // Every existing set gets this same entity. Dictionary.Add throws if a set already
            // holds this entity type.
            entitySets.ForEach(x => x.Entities.Add(entityType, entitySet.Entities[entityType]));
        }

        /// <summary>
        /// This function recursively loops and extracts all possible entyti sets from a string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="entityType"></param>
        void ExtractPossibleEntitySets(string str, Queue<string> entityTypesToExtract, ref List<EntitySet> entitySets)
        {
            // split the string into an array of words
            string[] words = str.Split(' ');

            List<EntitySet> generatedEntitySets = new List<EntitySet>();

            // Each bucket queue is one way to split the words into consecutive groups, one group
            // per entity type.
            IEnumerable<Queue<int>> buckets = DistributeInBuckets(words.Length, entityTypesToExtract.Count);

            foreach (Queue<int> bucket in buckets)
            {
                // The queue is copied because GetExtractedEntitySet dequeues from it, and every
                // split needs the full list of types.
                Queue<string> clonedEntityTypesToExtract = new Queue<string>(entityTypesToExtract);
                EntitySet extractedEntitySet = GetExtractedEntitySet(words, bucket, clonedEntityTypesToExtract);

                if (IsValidEntitySet(extractedEntitySet))
                {
                    // Each earlier set is merged into its own copy of the new candidate, so each
                    // candidate holds the entities of one earlier set.
                    foreach (var es in entitySets.DefaultIfEmpty(new EntitySet()))
                    {
                        var mergedEntitySet = new EntitySet();
                        extractedEntitySet.Entities.ToList().ForEach(x => mergedEntitySet.Entities.Add(x.Key, x.Value));
                        es.Entities.ToList().ForEach(x => mergedEntitySet.Entities.Add(x.Key, x.Value));

                        generatedEntitySets.Add(mergedEntitySet);
                    }
                }
            }

            // The ref list is replaced, not appended to. Only candidates from this split that
            // passed the check survive.
            entitySets = generatedEntitySets;

            // Clearing tells the caller that all pending types have been handled.
            entityTypesToExtract.Clear();
        }

        /// <summary>
        /// This function returns true if possible entities are found in the
        /// possible entity set
        /// </summary>
        /// <param name="possibleEntitySet"></param>
        /// <returns></returns>
        bool IsValidEntitySet(EntitySet entitySet)
        {
            bool isValidSet = true;

            // Keys are the lowercase entity type names. A type not in this switch is accepted
            // without a lookup.
            foreach (KeyValuePair<string, ExtractedEntity> entry in entitySet.Entities)
            {
                switch (entry.Key)
                {
                    // this is a name of class or Business Definition or a Dashboard
                    case "classorstereotypecaption":

                        // get the hashset of classes and stereotypes
                        var classAndStereoHash = Utilities.GetClassAndStereotypeHashSet(MS);
                        // Once one entity fails, later entities are not checked, so their score
                        // and value stay as they were.
                        isValidSet = isValidSet ? IsValidEntity(entry.Value, classAndStereoHash) : false;
                        break;

                    case "navigationaspect":
                        // navaspect.caption is a concatenation of name of in_Class (a class name) , " : " and caption of the asp_NavAspects
                        var navAspectHash = Utilities.GetNavAspectHashSet(MS);
                        isValidSet = isValidSet ? IsValidEntity(entry.Value, navAspectHash) : false;
                        break;

                    case "editaspect":
                        // editaspect.caption is a concatenation of name of in_Class (a class name) , " : " and caption of the asp_EditAspects
                        var editAspectHash = Utilities.GetEditAspectHashSet(MS);
                        isValidSet = isValidSet ? IsValidEntity(entry.Value, editAspectHash) : false;
                        break;

                    case "diagramdefcaption":
                        var diagramHash = Utilities.GetDiagramDefHashSet(MS, _chatBotMgr.ExcludedDiagramClasses);
                        isValidSet = isValidSet ? IsValidEntity(entry.Value, diagramHash) : false;
                        break;

                    case "businessfunctioncaption":
                        var businessFunHash = Utilities.GetBusinessFunctionHashSet(MS);
                        isValidSet = isValidSet ? IsValidEntity(entry.Value, businessFunHash) : false;
                        break;

                    case "workflowtemplatecaption":
                        var workflowTempHash = Utilities.GetWorkflowTemplatesHashSet(MS);
                        isValidSet = isValidSet ? IsValidEntity(entry.Value, workflowTempHash) : false;
                        break;
                }
            }

            return isValidSet;
        }

        /// <summary>
        ///  This function returns true if the entity is valid. If spell checking is on than
        ///  the function tries to correct it if it is not found using spell checking. in case
        ///  term is corrected it sets the score in the entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="hash"></param>
        /// <returns></returns>
        bool IsValidEntity(ExtractedEntity entity, HashSet<string> hash)
        {
            // The lookup uses the hash set's own comparer on the current EntityValue.
            bool found = hash.Contains(entity.EntityValue);

            if (found)
            {
                // A score of 1 marks an uncorrected hit. DetectIntent relies on this value to
                // break ties.
                entity.Score = 1;
            }
            else if (_spellCheck)
            {
                var corrected = Utilities.SpellCheck(hash, entity.EntityValue, _chatBotMgr.FuzzinessThreshold);
                if (!string.IsNullOrEmpty(corrected.Item))
                {
                    found = true;
                    entity.EntityValue = corrected.Item;
                    entity.SpellChecked = true;
                    // The correction score is rounded to two places, for example 0.876 becomes
                    // 0.88.
                    entity.Score = Math.Round(corrected.Score, 2);
                }
            }

            return found;
        }

        /// <summary>
        /// This function extracts the entity set using words array and bucket. Bucket decides where exactly the
        /// array of words should come together
        /// </summary>
        /// <param name="words"></param>
        /// <param name="queue"></param>
        /// <param name="entitytypes"></param>
        /// <returns></returns>
        EntitySet GetExtractedEntitySet(string[] words, Queue<int> queue, Queue<string> entitytypes)
        {
            // set tho remove the last enitity we found so we can calculate the start for the next one 
            int totalFound = 0;

            Dictionary<string, ExtractedEntity> entityDictionary = new Dictionary<string, ExtractedEntity>();

            // Each bucket value is how many words the next entity takes. The words ["a","b","c"]
            // with the queue [1,2] give "a" and then "b c".
            for (int i = 0; i < words.Length; i++)
            {
                // decide which index we have to go up to extract the entity
                totalFound = totalFound + queue.Dequeue();
                string entity = String.Empty;

                for (; i < totalFound; i++)
                {
                    entity = entity + words[i] + " ";
                }
                // Steps back one so that the outer loop's increment lands on the first word of the
                // next entity.
                i--;

                // Types are taken in the same order as the bucket sizes, so the n-th group goes to
                // the n-th type.
                entityDictionary[entitytypes.Dequeue()] = new ExtractedEntity()
                {
                    OriginalStr = entity.Trim(),
                    EntityValue = entity.Trim()
                };
            }

            return new EntitySet(entityDictionary);
        }

        /// <summary>
        /// This function returns an array of indexes. This is to decide where exactly the groups of words
        /// should be broken
        /// </summary>
        /// <param name="words"></param>
        /// <param name="buckets"></param>
        /// <returns></returns>
        IEnumerable<Queue<int>> DistributeInBuckets(int words, int buckets)
        {
            List<Queue<int>> queues = new List<Queue<int>>();

            DistributeInBuckets(words, buckets, queues);

            return queues;
        }

        /// <summary>
        /// This is the recursive function that is called by DistributeInBuckets.
        /// </summary>
        /// <param name="words"></param>
        /// <param name="buckets"></param>
        /// <param name="queues"></param>
        void DistributeInBuckets(int words, int buckets, List<Queue<int>> queues)
        {
            // Recursion ends at two buckets. Larger counts fix the size of the last bucket and
            // split the remaining words among the rest.
            if (buckets == 2)
            {
                IEnumerable<Queue<int>> newQueues = DistributeInTwoBuckets(words);
                queues.AddRange(newQueues);

                return;
            }

            // Each earlier bucket must keep at least one word. With 4 words and 3 buckets, i runs
            // from 1 to 2, giving [1,2,1], [2,1,1] and [1,1,2].
            for (var i = 1; i <= words - buckets + 1; i++)
            {
                List<Queue<int>> childQueues = new List<Queue<int>>();
                DistributeInBuckets(words - i, buckets - 1, childQueues);

                foreach (Queue<int> childQueue in childQueues)
                {
                    // The size of this bucket goes to the end of each child's split, so the queue
                    // order matches the word order.
                    childQueue.Enqueue(i);
                    queues.Add(childQueue);
                }
            }
        }

        /// <summary>
        /// This function returns the queues of 2 distribution of words in buckets
        /// </summary>
        /// <param name="words"></param>
        /// <param name="buckets"></param>
        /// <returns></returns>
        IEnumerable<Queue<int>> DistributeInTwoBuckets(int words)
        {
            List<Queue<int>> queues = new List<Queue<int>>();

            // Every split gives each bucket at least one word. 3 words give [1,2] and [2,1]. With
            // 1 word there is no split, so the list is empty.
            for (var i = 1; i < words; i++)
            {
                Queue<int> queue = new Queue<int>();

                for (var j = 1; j <= 2; j++)
                {
                    if (j == 2)
                    {
                        queue.Enqueue(words - i);
                    }
                    else
                        queue.Enqueue(i);
                }

                queues.Add(queue);
            }

            return queues;
        }

        #endregion
    }
}
