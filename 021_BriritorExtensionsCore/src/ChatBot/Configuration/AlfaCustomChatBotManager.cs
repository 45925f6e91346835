/*
 * Keeps a customisable chat-bot definition (intents with training phrases and responses, plus
 * entity types) and keeps it in step with a Dialogflow agent. Construction parses the stored XML
 * definition, then merges in the reserved intents of an AlfaChatBotManager, which is also the
 * source of the entity types to create and of excluded diagram classes. SetupBot restores the
 * agent, creates entity types from model captions, copies remote intent IDs back, pushes all
 * intents and trains. The edit methods change the in-memory lists, mark items unsynchronized and
 * call Save. ToXml writes the definition back in the layout ReadXml parses.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public class AlfaCustomChatBotManager : ChatBotManager
    {
        /// <summary>
        /// Used both as the stored object name to look up and as the root element name, so reading
        /// and writing stay paired.
        /// </summary>
        private const string CustomChatBotManager = "AlfaCustomChatBotManager";
        /// <summary>
        /// Built-in manager whose intents are merged in, whose entity types drive creation, and
        /// whose sync flags are updated alongside this one; it stays null when no stored definition
        /// exists.
        /// </summary>
        private readonly AlfaChatBotManager _chatBotMgr;
        public bool ConfigMode { get; set; }
        public string SupportedLanguages { get; set; }
        public List<ConfigIntent> Intents { get; set; } = new List<ConfigIntent>();
        public List<ConfigEntityType> EntityTypes { get; set; } = new List<ConfigEntityType>();
        public UserWarningMessage UserWarning { get; set; } = new UserWarningMessage();

        /// <summary>
        /// Lazily created on first use of NlpClient; reset only by creating a new manager.
        /// </summary>
        private DialogflowClient _nlpClient;
        private DialogflowClient NlpClient
        {
            get
            {
                if (_nlpClient == null)
                {
                    // When the bot is inactive or offline no client is built and null is returned;
                    // because the null check repeats, a later access tries again once the config
                    // allows it.
                    if(BotConfig.IsActive && !BotConfig.IsOffline)
                    {
                        // The cert file is checked before the client is constructed with it.
                        BotConfig.ValidateCertFile();
                        _nlpClient = new DialogflowClient(_cntx.ModelSource, BotConfig);
                    }
                }
                return _nlpClient;
            }
        }

        public AlfaCustomChatBotManager(IAlfaContext cntx) : base(cntx)
        {
            // With no stored definition, the lists stay empty and nothing is merged.
            _xmlObject = CommonUtils.GetXmlObject(_cntx, CustomChatBotManager);
            if (_xmlObject != null)
            {
                // Reading comes before the merge, because CombineXmlObjects looks up
                // already-stored intents by name to avoid adding them twice.
                ReadXml(_xmlObject.XmlDef);
                _chatBotMgr = new AlfaChatBotManager(cntx);
                CombineXmlObjects();
            }
        }

        public AlfaCustomChatBotManager(IAlfaContext cntx, AlfaChatBotConfig config) : base(cntx, config)
        {
            // Same sequence as the single-argument constructor, with an explicit config passed to
            // the base.
            _xmlObject = CommonUtils.GetXmlObject(_cntx, CustomChatBotManager);
            if (_xmlObject != null)
            {
                ReadXml(_xmlObject.XmlDef);
                _chatBotMgr = new AlfaChatBotManager(cntx);
                CombineXmlObjects();
            }
        }

        protected override void ReadXml(XmlReader reader)
        {
            // The starting depth marks where this element ends, so the loop stops at its matching
            // end tag and not at a nested one.
            int startDepth = reader.Depth;
            if (reader.IsEmptyElement) { return; }
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, CustomChatBotManager, StringComparison.OrdinalIgnoreCase))
                        {
                            // Convert.ToBoolean returns false for a missing attribute, so
                            // ConfigMode defaults to off.
                            ConfigMode = Convert.ToBoolean(reader.GetAttribute("ConfigMode"));
                            SupportedLanguages = reader.GetAttribute("SupportedLanguages");
                            if(string.IsNullOrEmpty(SupportedLanguages))
                            {
                                // A comma-separated list of English culture codes used whenever
                                // the attribute is absent or empty.
                                SupportedLanguages = "en-US,en-GB,en-AU,en-CA,en-NZ,en-IE,en-ZA,en-JM,en-029,en-BZ,en-TT,en-ZW,en-PH,en-IN,en-MY,en-SG";
                            }
                            // Puts the reader back on the element after attribute access, so the
                            // next Read continues into its children.
                            reader.MoveToElement();
                        }
                        else if (string.Equals(reader.Name, "Intent", StringComparison.OrdinalIgnoreCase))
                        {
                            // Each nested Intent or EntityType element is handed to its own
                            // parser; other elements, such as the Intents and EntityTypes
                            // wrappers, are passed over.
                            ReadIntent(reader);
                        }
                        else if (string.Equals(reader.Name, "EntityType", StringComparison.OrdinalIgnoreCase))
                        {
                            ReadEntityType(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the end tag at the starting depth finishes parsing; nested end tags
                        // fall through.
                        if (reader.Depth == startDepth) { return; }
                        break;
                }
            }
        }

        private void ReadIntent(XmlReader reader)
        {
            // Intents read from the stored definition are tagged as Custom.
            ConfigIntent intent = new ConfigIntent(ChatBotManagerType.Custom);
            intent.ReadXml(reader);
            Intents.Add(intent);
        }

        private void ReadEntityType(XmlReader reader)
        {
            ConfigEntityType entityType = new ConfigEntityType();
            entityType.ReadXml(reader);
            EntityTypes.Add(entityType);
        }

        private void CombineXmlObjects()
        {
            // Names match exactly and case-sensitively. A reserved intent missing from the stored
            // list is added with just its name and caption; an existing one keeps its stored Id
            // and items.
            foreach (ConfigIntent reservedIntent in _chatBotMgr.Intents)
            {
                ConfigIntent intent = Intents.Find(x => x.Name.Equals(reservedIntent.Name));
                if (intent == null)
                {
                    intent = new ConfigIntent(ChatBotManagerType.Custom);
                    intent.Name = reservedIntent.Name;
                    intent.Caption = reservedIntent.Caption;
                    Intents.Add(intent);
                }
                // Behaviour flags, guidelines and validation rules always come from the reserved
                // intent and replace any stored values.
                intent.HasTrainingPhrases = reservedIntent.HasTrainingPhrases;
                intent.HasResponses = reservedIntent.HasResponses;
                intent.IsFallback = reservedIntent.IsFallback;
                intent.SupportsDeactivation = reservedIntent.SupportsDeactivation;
                intent.Guidelines = reservedIntent.Guidelines;

                // Reserved phrases and responses are appended after the stored ones. If those
                // items carry Type Private, WriteTrainingPhrases and WriteResponses skip them, so
                // a save does not carry them into the XML.
                intent.TrainingPhrases.AddRange(reservedIntent.TrainingPhrases);
                intent.Responses.AddRange(reservedIntent.Responses);
                intent.PhraseValidationRules = reservedIntent.PhraseValidationRules;
            }
            // Save is called at the end of every construction that finds a stored definition.
            Save();
        }

        public bool AreNewIntentsAvailable()
        {
            // An intent with no Id has never been matched to a remote intent; SetupBot fills Ids
            // in.
            return Intents.Any(x => string.IsNullOrEmpty(x.Id));
        }

        public bool IsBotOutOfSync()
        {
            // Entity types are checked first. Because of the short-circuit, the intent listing is
            // not requested when entity types already differ.
            return IsAnyEntityTypeOutOfSync() || IsAnyIntentOutOfSync();
        }

        public bool IsAnyIntentOutOfSync()
        {
            // Check only one instead of looping throw all.
            List<NlpIntent> nlpIntents = NlpClient.ListIntents();
            // An agent with no intents counts as out of sync, e.g. right after the agent has been
            // wiped.
            if(nlpIntents.Count == 0) { return true; }
            string intentName = nlpIntents[0].Name;
            string intentId = nlpIntents[0].Id;
            // Only the first remote intent is compared: exact-case name lookup, then an exact Id
            // comparison. An unknown name or a different Id both count as out of sync.
            ConfigIntent intent = Intents.Find(x => x.Name.Equals(intentName));
            if (intent == null || !string.Equals(intent.Id, intentId))
            {
                return true;
            }
            return false;
        }

        public bool IsAnyEntityTypeOutOfSync()
        {
            // Check only one instead of looping throw all.
            List<NlpEntityType> nlpEntityTypes = NlpClient.ListEntityTypes();
            if (nlpEntityTypes.Count == 0) { return true; }
            string entityTypeName = nlpEntityTypes[0].Name;
            string entityTypetId = nlpEntityTypes[0].Id;
            // Unlike the intent check, entity type names are compared case-insensitively; Ids
            // still have to match exactly.
            ConfigEntityType entityType = EntityTypes.Find(x => x.Name.ToLower().Equals(entityTypeName.ToLower()));
            if (entityType == null || !string.Equals(entityType.Id, entityTypetId))
            {
                return true;
            }
            return false;
        }

        public void SetupBot()
        {
            // Order matters: the agent is restored first, entity types are created so their Ids
            // are recorded, remote intent Ids are copied before intents are pushed (UpdateIntents
            // builds resource names from them), the new Ids are saved, and training runs last on
            // the final content.
            NlpClient.RestoreAgent();
            CreateEntities();
            UpdateIntentIds();
            UpdateIntents();
            Save();
            NlpClient.Train();
        }

        private void CreateEntities()
        {
            // Loops over the built-in manager's entity types, not this manager's. Each name picks
            // a builder case-insensitively, and names outside the five handled here are ignored.
            foreach (ConfigEntityType entityType in _chatBotMgr.EntityTypes)
            {
                if (entityType.Name.ToLower().Equals("classorstereotypecaption"))
                {
                    // Each created type's returned Id is stored under its name through
                    // UpdateEntityTypeId, which adds the entry if it is not yet in EntityTypes.
                    NlpEntityType nlpEntityType = CreateClassOrStereotypeCaptionsEnityType();
                    string entityTypeId = NlpClient.CreateEntityType(nlpEntityType);
                    UpdateEntityTypeId(nlpEntityType.Name, entityTypeId);
                }
                else if (entityType.Name.ToLower().Equals("navigationaspect"))
                {
                    (NlpEntityType nlpNavEntityType, NlpEntityType nlpEditEntityType) = CreateAspectEntityTypes();
                    string nlpEntityTypeId = NlpClient.CreateEntityType(nlpNavEntityType);
                    UpdateEntityTypeId(nlpNavEntityType.Name, nlpEntityTypeId);
                    nlpEntityTypeId = NlpClient.CreateEntityType(nlpEditEntityType);
                    UpdateEntityTypeId(nlpEditEntityType.Name, nlpEntityTypeId);
                }
                else if (entityType.Name.ToLower().Equals("diagramdefcaption"))
                {
                    NlpEntityType nlpEntityType = CreateDiagramDefEntityType();
                    string entityTypeId = NlpClient.CreateEntityType(nlpEntityType);
                    UpdateEntityTypeId(nlpEntityType.Name, entityTypeId);
                }
                else if (entityType.Name.ToLower().Equals("businessfunctioncaption"))
                {
                    NlpEntityType nlpEntityType = CreateBusinessFunctionEntityType();
                    string entityTypeId = NlpClient.CreateEntityType(nlpEntityType);
                    UpdateEntityTypeId(nlpEntityType.Name, entityTypeId);
                }
                else if (entityType.Name.ToLower().Equals("workflowtemplatecaption"))
                {
                    NlpEntityType nlpEntityType = CreateWorkflowTemplateEntityType();
                    string entityTypeId = NlpClient.CreateEntityType(nlpEntityType);
                    UpdateEntityTypeId(nlpEntityType.Name, entityTypeId);
                }
            }
        }

        private NlpEntityType CreateClassOrStereotypeCaptionsEnityType()
        {
            NlpEntityType nlpEntityType = new NlpEntityType();
            nlpEntityType.Name = "classorstereotypecaption";
            // Duplicate captions are removed before entities are built, so each value appears
            // once.
            IEnumerable<string> captions = Utilities.GetClassOrStereotypeCaptions(_cntx.ModelSource).Distinct();
            foreach (string caption in captions)
            {
                // Each entity's value is the caption as shown, with one synonym: the caption
                // passed through SanitizeNonAlfaNumChars, so input without punctuation still
                // matches.
                NlpEntity entity = new NlpEntity
                {
                    Value = caption,
                    Synonyms = new List<string> { Utilities.SanitizeNonAlfaNumChars(caption) }
                };
                nlpEntityType.Entities.Add(entity);
            }
            return nlpEntityType;
        }

        /// <returns>Tuple of Navigation and Edit entity types</returns>
        private (NlpEntityType, NlpEntityType) CreateAspectEntityTypes()
        {
            List<String> navCaptions = new List<string>();
            List<String> editCaptions = new List<string>();
            NlpEntityType navNlpEntityType = new NlpEntityType("navigationaspect");
            NlpEntityType editNlpEntityType = new NlpEntityType("editaspect");
            (navCaptions, editCaptions) = Utilities.GetAspectEntitiesCaptions(_cntx.ModelSource);
            // Each list is de-duplicated on its own, so one caption can appear in both types.
            foreach (string caption in navCaptions.Distinct())
            {
                NlpEntity entity = new NlpEntity
                {
                    Value = caption,
                    Synonyms = new List<string> { Utilities.SanitizeNonAlfaNumChars(caption) }
                };
                navNlpEntityType.Entities.Add(entity);
            }
            foreach (string caption in editCaptions.Distinct())
            {
                NlpEntity entity = new NlpEntity
                {
                    Value = caption,
                    Synonyms = new List<string> { Utilities.SanitizeNonAlfaNumChars(caption) }
                };
                editNlpEntityType.Entities.Add(entity);
            }
            return (navNlpEntityType, editNlpEntityType);
        }

        private NlpEntityType CreateDiagramDefEntityType()
        {
            NlpEntityType nlpEntityType = new NlpEntityType();
            nlpEntityType.Name = "diagramdefcaption";
            // Diagram classes listed as excluded by the built-in manager are passed along to the
            // caption lookup; no Distinct is applied here.
            IEnumerable<string> captions = Utilities.GetDiagramDefHashSet(_cntx.ModelSource, _chatBotMgr.ExcludedDiagramClasses);
            foreach (string caption in captions)
            {
                NlpEntity entity = new NlpEntity()
                {
                    Value = caption,
                    Synonyms = new List<string> { Utilities.SanitizeNonAlfaNumChars(caption) }
                };
                nlpEntityType.Entities.Add(entity);
            }
            return nlpEntityType;
        }

        private NlpEntityType CreateBusinessFunctionEntityType()
        {
            NlpEntityType nlpEntityType = new NlpEntityType();
            nlpEntityType.Name = "businessfunctioncaption";
            List<String> captions = new List<String>();
            foreach(AlfaBFunction function in _cntx.ModelSource.ViewManager.BusinessFunctions)
            {
                // Captions are translated through Tr.TranslateMM before use, and duplicates are
                // not removed.
                captions.Add(Tr.TranslateMM(function.Caption));
            }
            foreach (string caption in captions)
            {
                NlpEntity entity = new NlpEntity()
                {
                    Value = caption,
                    Synonyms = new List<string> { Utilities.SanitizeNonAlfaNumChars(caption) }
                };
                nlpEntityType.Entities.Add(entity);
            }
            return nlpEntityType;
        }


        private NlpEntityType CreateWorkflowTemplateEntityType()
        {
            NlpEntityType nlpEntityType = new NlpEntityType();
            nlpEntityType.Name = "workflowtemplatecaption";
            List<String> captions = new List<String>();
            // Templates are fetched for the current model user, with the default use-case value.
            List<AlfaWorkflowTemplate> workflowTemplates = AlfaWorkflowManager.GetUserWorkflowTemplates(
                _cntx.ModelSource, _cntx.ModelSource.User, default(MMUseCaseManager.UseCases));
            foreach (AlfaWorkflowTemplate workflowTemplate in workflowTemplates)
            {
                // Only active templates that can be started by hand become entities; for example,
                // an active template with ManualStart false is left out.
                if (workflowTemplate.IsActive && workflowTemplate.ManualStart)
                {
                    captions.Add(Tr.TranslateMM(workflowTemplate.Caption));
                }
            }
            foreach (string caption in captions)
            {
                NlpEntity entity = new NlpEntity()
                {
                    Value = caption,
                    Synonyms = new List<string> { Utilities.SanitizeNonAlfaNumChars(caption) }
                };
                nlpEntityType.Entities.Add(entity);
            }
            return nlpEntityType;
        }

        private void UpdateIntentIds()
        {
            // Fetches the current remote intent list and hands it to the overload.
            List<NlpIntent> nlpIntents = NlpClient.ListIntents();
            UpdateIntentIds(nlpIntents);
        }


        /// <summary>
        /// Finds and updates the intent ID for each intents in configuration.
        /// </summary>
        private void UpdateIntentIds(List<NlpIntent> nlpIntents)
        {
            foreach (ConfigIntent intent in Intents)
            {
                // Each configured intent is matched by exact-case name, so every configured intent
                // is expected to exist in the restored agent under the same name.
                string intentId = nlpIntents.Find(x => x.Name.Equals(intent.Name)).Id;
                intent.Id = intentId;
            }
        }

        private void UpdateIntents()
        {
            // Every configured intent is sent in one batch call, not one at a time.
            List<NlpIntent> nlpIntents = new List<NlpIntent>();
            foreach (ConfigIntent intent in Intents)
            {
                NlpIntent nlpIntent = new NlpIntent
                {
                    Id = intent.Id,
                    Name = intent.Name,
                    DialogflowName = $"projects/{BotConfig.ProjectId}/agent/intents/{intent.Id}",
                    IsFallback = intent.IsFallback
                };
                foreach (ConfigTrainingPhrase trainingPhrase in intent.TrainingPhrases)
                {
                    nlpIntent.AddTrainingPhrase(trainingPhrase.Text);
                }
                foreach (ConfigResponse response in intent.Responses)
                {
                    nlpIntent.Responses.Add(response.Text);
                }
                nlpIntents.Add(nlpIntent);
            }
            NlpClient.UpdateIntents(nlpIntents);
            // Flags are set only after the batch call returns, so a call that throws leaves items
            // marked unsynchronized.
            UpdateAllSyncFlags();
        }

        private void UpdateAllSyncFlags()
        {
            // The built-in manager's flags are updated first, then this manager's phrases and
            // responses, followed by Save.
            _chatBotMgr.UpdateAllSyncFlags();

            // Set all the training phrases and responses of every intent to Synchronized.
            foreach (ConfigIntent intent in Intents)
            {
                foreach (ConfigTrainingPhrase trainingPhrase in intent.TrainingPhrases)
                {
                    trainingPhrase.Synchronized = true;
                }
                foreach (ConfigResponse response in intent.Responses)
                {
                    response.Synchronized = true;
                }
            }

            Save();
        }

        public void UpdateEntities()
        {
            // Both aspect types come from one builder, so they are built at most once and shared
            // by the navigationaspect and editaspect entries.
            NlpEntityType navAspectEntityType = null;
            NlpEntityType editAspectEntityType = null;
            // Unlike CreateEntities, this loop uses this manager's recorded EntityTypes, because
            // an update needs the stored remote Id.
            foreach (ConfigEntityType entityType in EntityTypes)
            {
                if (entityType.Name.ToLower().Equals("classorstereotypecaption"))
                {
                    NlpEntityType nlpEntityTypeToUpdate = CreateClassOrStereotypeCaptionsEnityType();
                    // The rebuilt type gets the stored Id, so the remote type is replaced rather
                    // than duplicated.
                    nlpEntityTypeToUpdate.Id = entityType.Id;
                    NlpClient.UpdateEntityType(nlpEntityTypeToUpdate);
                }
                else if (entityType.Name.ToLower().Equals("navigationaspect"))
                {
                    // If the edit entry came first, both types already exist and are reused here.
                    if (navAspectEntityType == null)
                    {
                        (navAspectEntityType, editAspectEntityType) = CreateAspectEntityTypes();
                    }
                    navAspectEntityType.Id = entityType.Id;
                    NlpClient.UpdateEntityType(navAspectEntityType);
                }
                else if (entityType.Name.ToLower().Equals("editaspect"))
                {
                    if (editAspectEntityType == null)
                    {
                        (navAspectEntityType, editAspectEntityType) = CreateAspectEntityTypes();
                    }
                    editAspectEntityType.Id = entityType.Id;
                    NlpClient.UpdateEntityType(editAspectEntityType);
                }
                else if (entityType.Name.ToLower().Equals("diagramdefcaption"))
                {
                    NlpEntityType nlpEntityType = CreateDiagramDefEntityType();
                    nlpEntityType.Id = entityType.Id;
                    NlpClient.UpdateEntityType(nlpEntityType);
                }                
                else if (entityType.Name.ToLower().Equals("businessfunctioncaption"))
                {
                    NlpEntityType nlpEntityType = CreateBusinessFunctionEntityType();
                    nlpEntityType.Id = entityType.Id;
                    NlpClient.UpdateEntityType(nlpEntityType);
                }
                else if (entityType.Name.ToLower().Equals("workflowtemplatecaption"))
                {
                    NlpEntityType nlpEntityType = CreateWorkflowTemplateEntityType();
                    nlpEntityType.Id = entityType.Id;
                    NlpClient.UpdateEntityType(nlpEntityType);
                }
            }
            // Training runs once, after all entity types have been updated.
            NlpClient.Train();
        }     

        public void ToggleConfigMode()
        {
            // Every mode change calls Save at once, so the stored ConfigMode attribute follows the
            // in-memory value.
            ConfigMode = !ConfigMode;
            Save();
        }

        public void SetConfigModeOn()
        {
            ConfigMode = true;
            Save();
        }

        private void UpdateEntityTypeId(string entityTypeName, string entityTypeId)
        {
            // Case-insensitive lookup, matching the names produced by the builders; an unknown
            // name adds a new entry, and a known one only gets its Id replaced.
            ConfigEntityType matchedEntityType = EntityTypes.Find(x => x.Name.ToLower().Equals(entityTypeName.ToLower()));
            if (matchedEntityType == null)
            {
                ConfigEntityType entityType = new ConfigEntityType
                {
                    Name = entityTypeName,
                    Id = entityTypeId
                };
                EntityTypes.Add(entityType);
            }
            else
            {
                matchedEntityType.Id = entityTypeId;
            }            
        }

        public void AddTrainingPhrase(string intentName, string phrase)
        {
            // Validation runs before any change, so a rejected phrase leaves the intent untouched.
            // The intent name must exist, since both lookups use exact-case names.
            ValidateTrainingPhrase(intentName, phrase);
            ConfigIntent configIntent = Intents.Find(x => x.Name.Equals(intentName));
            // New phrases start unsynchronized until UpdateIntent or UpdateIntents pushes them.
            ConfigTrainingPhrase trainingPhrase = new ConfigTrainingPhrase(ChatBotManagerType.Custom)
            {
                Text = phrase,
                Synchronized = false
            };
            configIntent.TrainingPhrases.Add(trainingPhrase);
            Save();
        }

        private void ValidateTrainingPhrase(string intentName, string phrase)
        {
            ConfigIntent configIntent = Intents.Find(x => x.Name.Equals(intentName));
            // Each rule counts regex matches in the trimmed phrase and requires MinCount <= count
            // <= MaxCount. For example, with MinCount 1 and MaxCount 1, a phrase with two matches
            // gives count 2 and throws.
            foreach (ValidationRule rule in configIntent.PhraseValidationRules)
            {
                int count = System.Text.RegularExpressions.Regex.Matches(phrase.Trim(), rule.Pattern).Count;
                if (count < rule.MinCount || count > rule.MaxCount)
                {
                    // The rule's own message is translated and put into the standard validation
                    // error text.
                    throw new Exception(string.Format(Messages.Error.PhraseValidationCheckFailed,
                        Tr.TranslateMM(rule.Message)));
                }
            }
        }

        public void EditTrainingPhrase(string intentName, string oldPhrase, string newPhrase)
        {
            ValidateTrainingPhrase(intentName, newPhrase);
            ConfigIntent configIntent = Intents.Find(x => x.Name.Equals(intentName));
            // Only the first phrase with exactly the old text is changed; the new text is
            // validated first.
            ConfigTrainingPhrase trainingPhrase = configIntent.TrainingPhrases
                .Find(x => x.Text.Equals(oldPhrase));
            trainingPhrase.Text = newPhrase;
            trainingPhrase.Synchronized = false;
            Save();
        }

        public void DeleteTainingPhrase(string intentName, string phrase)
        {
            ConfigIntent configIntent = Intents.Find(x => x.Name.Equals(intentName));
            // Removes every phrase with exactly this text, so duplicates are all deleted; no match
            // leaves the list as it was.
            configIntent.TrainingPhrases.RemoveAll(x => x.Text.Equals(phrase));
            Save();
        }

        public void AddResponse(string intentName, string response)
        {
            ConfigIntent configIntent = Intents.Find(x => x.Name.Equals(intentName));
            // Responses are not validated and start unsynchronized.
            ConfigResponse configResponse = new ConfigResponse(ChatBotManagerType.Custom)
            {
                Text = response,
                Synchronized = false
            };
            configIntent.Responses.Add(configResponse);
            Save();
        }

        public void EditResponse(string intentName, string oldResponse, string newResponse)
        {
            ConfigIntent configIntent = Intents.Find(x => x.Name.Equals(intentName));
            // Only the first exact-text match is edited and marked unsynchronized.
            ConfigResponse configResponse = configIntent.Responses
                .Find(x => x.Text.Equals(oldResponse));
            configResponse.Text = newResponse;
            configResponse.Synchronized = false;
            Save();
        }

        public void DeleteResponse(string intentName, string response)
        {
            ConfigIntent configIntent = Intents.Find(x => x.Name.Equals(intentName));
            // Every response with exactly this text is removed.
            configIntent.Responses.RemoveAll(x => x.Text.Equals(response));
            Save();
        }

        public void UpdateIntent(ConfigIntent configIntent)
        {
            // Pushes one intent by its stored Id, then retrains and marks its items as
            // synchronized.
            NlpIntent nlpIntent = new NlpIntent
            {
                Id = configIntent.Id,
                Name = configIntent.Name,
                IsFallback = configIntent.IsFallback
            };
            foreach (ConfigTrainingPhrase trainingPhrase in configIntent.TrainingPhrases)
            {
                nlpIntent.AddTrainingPhrase(trainingPhrase.Text);
            }
            foreach (ConfigResponse response in configIntent.Responses)
            {
                nlpIntent.Responses.Add(response.Text);
            }
            NlpClient.UpdateIntent(nlpIntent);
            NlpClient.Train();
            // Flags are set only after the update and training calls return.
            UpdateSyncFlag(configIntent);
        }

        public void UpdateSyncFlag(ConfigIntent configIntent)
        {
            foreach (ConfigTrainingPhrase trainingPhrase in configIntent.TrainingPhrases)
            {
                trainingPhrase.Synchronized = true;
            }
            foreach (ConfigResponse response in configIntent.Responses)
            {
                response.Synchronized = true;
            }
            Save();
            // Both managers are saved, since the built-in manager contributes items to this
            // intent.
            _chatBotMgr.Save();
        }

        public string GetRandomFallbackResponse()
        {
            // Looks up the intent named exactly Fallback; SingleOrDefault throws if more than one
            // intent has that name.
            ConfigIntent configIntent = Intents.SingleOrDefault(x => x.Name.Equals("Fallback"));
            // Fallback response is default if there's no response.
            if (configIntent == null || configIntent.Responses.Count == 0) { return string.Empty; }
            Random rnd = new Random();
            // Next excludes its upper bound, so three responses give an index of 0, 1 or 2.
            int responseIndex = rnd.Next(0, configIntent.Responses.Count);
            return configIntent.Responses[responseIndex].Text;
        }

        #region XML

        public override string ToXml()
        {
            using (System.IO.StringWriter sw = new System.IO.StringWriter())
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    // Indented output is used for the stored definition.
                    writer.Formatting = Formatting.Indented;
                    WriteXml(writer);
                }
                // The text is read after the writer's using block ends, so everything it buffered
                // has been flushed into the StringWriter.
                return sw.ToString();
            }
        }

        private void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement(CustomChatBotManager);
            // Booleans are written in lowercase, a form Convert.ToBoolean in ReadXml accepts.
            writer.WriteAttributeString("ConfigMode", ConfigMode.ToString().ToLower());
            writer.WriteAttributeString("SupportedLanguages", SupportedLanguages);
            WriteIntents(writer);
            WriteEntityTypes(writer);
        }

        private void WriteIntents(XmlTextWriter writer)
        {
            writer.WriteStartElement("Intents");
            foreach (ConfigIntent intent in Intents)
            {
                writer.WriteStartElement("Intent");
                writer.WriteAttributeString("Name", intent.Name);
                writer.WriteAttributeString("Caption", intent.Caption);
                // New intents are written with their current Id, which may be empty until SetupBot
                // assigns one.
                writer.WriteAttributeString("Id", intent.Id);
                writer.WriteAttributeString("IsActive", intent.IsActive.ToString().ToLower());
                WriteTrainingPhrases(writer, intent.TrainingPhrases);
                WriteResponses(writer, intent.Responses);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteTrainingPhrases(XmlTextWriter writer, List<ConfigTrainingPhrase> trainingPhrases)
        {
            writer.WriteStartElement("TrainingPhrases");
            foreach (ConfigTrainingPhrase trainingPhrase in trainingPhrases)
            {
                // Do not write other' TrainingPhrase items.
                if (trainingPhrase.Type == ChatBotManagerType.Private) { continue; }
                writer.WriteStartElement("Phrase");
                // Each phrase keeps its Synchronized flag, so pending edits are still known after
                // a reload.
                writer.WriteAttributeString("Synchronized", trainingPhrase.Synchronized.ToString().ToLower());
                writer.WriteString(trainingPhrase.Text);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteResponses(XmlTextWriter writer, List<ConfigResponse> responses)
        {
            writer.WriteStartElement("Responses");
            foreach (ConfigResponse response in responses)
            {
                // Do not write other' Response items.
                if (response.Type == ChatBotManagerType.Private) { continue; }
                writer.WriteStartElement("Response");
                writer.WriteAttributeString("Synchronized", response.Synchronized.ToString().ToLower());
                writer.WriteString(response.Text);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteEntityTypes(XmlTextWriter writer)
        {
            writer.WriteStartElement("EntityTypes");
            foreach (ConfigEntityType entityType in EntityTypes)
            {
                writer.WriteStartElement("EntityType");
                // Only the name and remote Id are written; entity values are rebuilt from the
                // model on every create or update.
                writer.WriteAttributeString("Name", entityType.Name);
                writer.WriteAttributeString("Id", entityType.Id);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion

    }
}
