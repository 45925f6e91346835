/*
 * Builds a custom speech recognition endpoint from the application model and records it as the
 * active voice endpoint for one locale. Execute, run as an export handler step, picks a
 * timestamped temp file and drives a fixed sequence: write training text, upload it as a dataset,
 * train a model on a base model, deploy an endpoint, then store the endpoint's URLs and mark it
 * active in the voice data. After each remote creation step, a polling loop sleeps for a
 * configured number of seconds until the service reports Succeeded or Failed. Training text comes
 * from intent phrases, with placeholder templates expanded from class and stereotype captions,
 * database rows, reports, diagrams and workflows, and cut down until the file is under the size
 * limit. The managers, configuration, voice data and speech client are created lazily from the
 * shared context and reused for the whole run.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;
using Briritor.Extensions.Helpers;
using AlfaCore;
using AlfaCore.Voice;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Briritor.Extensions.Core.ChatBot.Speech.ADIF
{
    [AlfaClassAttribute("ADIF_ExportHandler")]
    public class AlfaBotVoiceEndpointCreationHandler : AlfaExecutable
    {
        /// <summary>
        /// Fixed locale used for the dataset upload, the base model lookup and the search for the
        /// currently active endpoint, so all three steps agree on one locale.
        /// </summary>
        private string Locale => "en-US";
        private AlfaChatBotManager _chatBotMgr;
        /// <summary>
        /// Created from the execution context on first use and reused; it supplies the list of
        /// diagram classes that are left out of the training data.
        /// </summary>
        private AlfaChatBotManager ChatBotMgr
        {
            get
            {
                if (_chatBotMgr == null)
                {
                    _chatBotMgr = new AlfaChatBotManager(this.Cntx);
                }
                return _chatBotMgr;
            }
        }
        private AlfaCustomChatBotManager _customChatBotMgr;
        /// <summary>
        /// Supplies the intents whose training phrases seed the training file; built on first use
        /// and reused.
        /// </summary>
        private AlfaCustomChatBotManager CustChatBotMgr
        {
            get
            {
                if (_customChatBotMgr == null)
                {
                    _customChatBotMgr = new AlfaCustomChatBotManager(this.Cntx);
                }
                return _customChatBotMgr;
            }
        }
        private AlfaVoiceIntegrationConfig _voiceConfig;
        /// <summary>
        /// Supplies the deployment mode flag read by endpoint creation and activation, and is
        /// passed to the default speech client when that client is built.
        /// </summary>
        private AlfaVoiceIntegrationConfig VoiceConfig
        {
            get
            {
                if (_voiceConfig == null)
                {
                    _voiceConfig = new AlfaVoiceIntegrationConfig(this.Cntx.ModelSource);
                }
                return _voiceConfig;
            }
        }
        private AlfaVoiceIntegrationData _voiceData;
        /// <summary>
        /// Shared store for base models, endpoints and polling intervals. The same instance is
        /// saved after a base model id is resolved and whenever endpoints change, so every edit in
        /// one run goes through this object.
        /// </summary>
        private AlfaVoiceIntegrationData VoiceData
        {
            get
            {
                if (_voiceData == null)
                {
                    _voiceData = new AlfaVoiceIntegrationData(this.Cntx.ModelSource);
                }
                return _voiceData;
            }
        }
        private IAzureSpeechClient _speechClient;
        /// <summary>
        /// Reading it builds a client from the voice configuration if none was set. The setter lets
        /// a different client be assigned before Execute runs, and that client then serves every
        /// remote call in the run.
        /// </summary>
        public IAzureSpeechClient SpeechClient
        {
            get
            {
                if (_speechClient == null)
                {
                    _speechClient = new AzureSpeechClient(VoiceConfig);
                }
                return _speechClient;
            }
            set
            {
                _speechClient = value;
            }
        }
        /// <summary>
        /// Set at the start of Execute from the export and used by every log call, so the other
        /// methods expect Execute to have run first.
        /// </summary>
        public ADIF_LogWriter _logWriter { get; private set; }
        [AlfaMethodAttribute("ADIF_ExportHandler", "OnProcess")]
        public void Execute(ADIF_Export export, ADIF_ExportEntry anEntry)
        {
            _logWriter = export.LogWriter;
            // The UTC timestamp down to milliseconds gives each run its own file name in the
            // temporary folder.
            var trainingDataFilePath = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, "voicetrainingdata_" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".txt");
            StartVoiceEndpointCreationProcess(trainingDataFilePath);
        }
        /// <summary>
        /// The steps must run in this order because each needs the previous one's id: the model is
        /// trained on the dataset id, and the endpoint is deployed from the model. The
        /// VoiceEndpoint object collects the locale and the three ids, then the URLs, and is added
        /// to the stored endpoints only in the last step, so a failure earlier leaves the endpoint
        /// list without the new entry.
        /// </summary>
        private void StartVoiceEndpointCreationProcess(string trainingDataFilePath)
        {
            FileHelper.WriteLogs($"Creating dataset.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
            var dataset = CreateDataset(trainingDataFilePath);
            VoiceEndpoint endpoint = new VoiceEndpoint();
            endpoint.Locale = dataset.Locale;
            endpoint.DatasetId = dataset.Id;
            var createdModel = CreateModel(dataset);
            endpoint.ModelId = createdModel.Id;
            var createdEndpoint = CreateEndpoint(createdModel);
            endpoint.Id = createdEndpoint.Id;
            SaveEndpointUrlData(endpoint);
            ActivateVoiceEndpoint(endpoint);
        }
        /// <summary>
        /// The file is fully written before the upload, and the method returns only after the
        /// dataset reaches Succeeded, so model training never starts on an unfinished dataset.
        /// </summary>
        private AzureSpeechDataset CreateDataset(string trainingDataFilePath)
        {
            WriteTrainingData(trainingDataFilePath);
            AzureSpeechDataset dataset = SpeechClient.CreateDataset(trainingDataFilePath, this.Locale);
            FileHelper.WriteLogs($"Dataset created. Id: {dataset.Id}.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
            WaitForCreateDatasetCompletion(dataset);
            return dataset;
        }
        /// <summary>
        /// Polls with no limit on attempts: Succeeded ends the loop, Failed throws a translated
        /// error, and any other status sleeps and checks again.
        /// </summary>
        private void WaitForCreateDatasetCompletion(AzureSpeechDataset ds)
        {
            while (true)
            {
                string status = CheckDatasetStatus(ds.Id);
                FileHelper.WriteLogs($"Dataset status - {status}.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
                if (status == AzureSpeechOperationStatus.Succeeded.ToString())
                {
                    break;
                }
                else if (status == AzureSpeechOperationStatus.Failed.ToString())
                {
                    throw new Exception(ExtensionsTr.Translate("Creation of dataset failed.", true));
                }
                // The setting is in seconds; a value of 30 waits 30000 ms between status checks.
                Thread.Sleep(VoiceData.Settings.CreateDatasetRetryAfter * 1000);
            }
        }
        private string CheckDatasetStatus(string id)
        {
            string status = SpeechClient.GetDatasetStatus(id);
            return status;
        }
        /// <summary>
        /// The model is trained from the chosen base model's locale and id plus the new dataset id,
        /// then polled until training finishes.
        /// </summary>
        private AzureSpeechModel CreateModel(AzureSpeechDataset ds)
        {
            FileHelper.WriteLogs($"Creating model.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
            var baseModel = GetBaseModel();
            AzureSpeechModel model = SpeechClient.CreateModel(baseModel.Locale, baseModel.Id, ds.Id);
            FileHelper.WriteLogs($"Model created. Id: {model.Id}.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
            WaitForCreateModelCompletion(model);
            return model;
        }
        /// <summary>
        /// Picks the newest base model for the locale that has, or can be given, a service id.
        /// Ordering by negated Version sorts descending, so versions 1, 3, 2 are tried as 3, 2, 1.
        /// An entry without an id is matched against the service's model list by name and locale;
        /// if found, its id is stored and the voice data saved, otherwise the next older version is
        /// tried. The first usable entry is returned.
        /// </summary>
        private VoiceBaseModel GetBaseModel()
        {
            var allVersions = VoiceData.BaseModels.Where(x => x.Locale == this.Locale).OrderBy(x => -x.Version).ToList();
            if (allVersions.Count == 0)
            {
                throw new Exception("Base Model entry for locale " + this.Locale + " not found in XML object AlfaChatBotManager.");
            }
            VoiceBaseModel baseModel = null; 
            foreach (var model in allVersions)
            {
                if (string.IsNullOrEmpty(model.Id))
                {
                    // SingleOrDefault throws if more than one service model matches, so the stored
                    // name must select at most one service model for the locale.
                    var serverModel = GetModels().SingleOrDefault(x => x.Name.Contains(model.Name) && x.Locale == model.Locale);
                    if (serverModel == null) continue; 
                    model.Id = serverModel.Id;
                    VoiceData.Save();
                }
                baseModel = model; break;
            }
            if (baseModel == null)
            {
                // Reached only when no entry had or could resolve an id; the message names the
                // last entry in the sorted list, which is the lowest version.
                throw new Exception($"Base Model {allVersions[allVersions.Count-1].Name} not found.");
            }
            return baseModel;
        }
        private List<AzureSpeechModel> _models;
        /// <summary>
        /// The service's model list is fetched once per handler instance and reused for every base
        /// model lookup in the loop above.
        /// </summary>
        private List<AzureSpeechModel> GetModels()
        {
            if (_models == null)
            {
                _models = SpeechClient.GetModels();
            }
            return _models;
        }
        /// <summary>
        /// Same polling pattern as for datasets, waiting CreateModelRetryAfter seconds between
        /// checks.
        /// </summary>
        private void WaitForCreateModelCompletion(AzureSpeechModel model)
        {
            while (true)
            {
                string status = CheckModelStatus(model.Id);
                FileHelper.WriteLogs($"Model status - {status}.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
                if (status == AzureSpeechOperationStatus.Succeeded.ToString())
                {
                    break;
                }
                else if (status == AzureSpeechOperationStatus.Failed.ToString())
                {
                    throw new Exception(ExtensionsTr.Translate("Creation of model failed.", true));
                }
                Thread.Sleep(VoiceData.Settings.CreateModelRetryAfter * 1000);
            }
        }
        private string CheckModelStatus(string id)
        {
            string status = SpeechClient.GetModelStatus(id);
            return status;
        }
        /// <summary>
        /// Creates the endpoint according to the deployment mode, then blocks until the service
        /// reports it succeeded or failed.
        /// </summary>
        private AzureSpeechEndpoint CreateEndpoint(AzureSpeechModel model)
        {
            FileHelper.WriteLogs($"Creating endpoint.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
            AzureSpeechEndpoint endpoint = CreateEndpointBasedOnConfig(model);
            FileHelper.WriteLogs($"Endpoint created. Id: {endpoint.Id}.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
            WaitForCreateEndpointCompletion(endpoint);
            return endpoint;
        }

        /// <summary>
        /// With uninterrupted deployment the new endpoint is created while the old one stays live;
        /// the old one is removed only in ActivateVoiceEndpoint, after the new one has succeeded.
        /// Otherwise the current active endpoint is deactivated and deleted before creation, so the
        /// locale has no working endpoint until the new one is ready.
        /// </summary>
        private AzureSpeechEndpoint CreateEndpointBasedOnConfig(AzureSpeechModel model)
        {
            AzureSpeechEndpoint ret;
            if (VoiceConfig.UnInterruptedEndpointDeployment)
            {
                try
                {
                    ret = SpeechClient.CreateEndpoint(model);
                }
                catch (EndpointQuotaViolationException)
                {
                    throw;
                }
            }
            else
            {
                DeactivateOldEndpoint();
                return SpeechClient.CreateEndpoint(model);
            }
            return ret;
        }

        /// <summary>
        /// Looks for the single active endpoint of this locale; SingleOrDefault throws if the
        /// stored data holds more than one. The flag is cleared and saved before the remote delete,
        /// so the stored data already shows the endpoint inactive even if the delete call throws.
        /// </summary>
        private void DeactivateOldEndpoint()
        {
            var currentEndpoint = VoiceData.Endpoints.SingleOrDefault(x => x.Locale == this.Locale && x.IsActive);
            if (currentEndpoint != null)
            {
                currentEndpoint.IsActive = false;
                VoiceData.Save();
                SpeechClient.DeleteEndpoint(currentEndpoint.Id);
            }
        }
        /// <summary>
        /// Same polling pattern, waiting CreateEndpointRetryAfter seconds between checks.
        /// </summary>
        private void WaitForCreateEndpointCompletion(AzureSpeechEndpoint endpoint)
        {
            while (true)
            {
                string status = CheckEndpointStatus(endpoint.Id);
                FileHelper.WriteLogs($"Endpoint status - {status}.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
                if (status == AzureSpeechOperationStatus.Succeeded.ToString())
                {
                    break;
                }
                else if (status == AzureSpeechOperationStatus.Failed.ToString())
                {
                    throw new Exception(ExtensionsTr.Translate("Creation of endpoint failed.", true));
                }
                Thread.Sleep(VoiceData.Settings.CreateEndpointRetryAfter * 1000);
            }
        }
        private string CheckEndpointStatus(string id)
        {
            string status = SpeechClient.GetEndpointStatus(id);
            return status;
        }
        /// <summary>
        /// Reads the deployed endpoint back from the service and attaches two URLs: the interactive
        /// URL under the Training usage type and the dictation URL under Dictation. The list
        /// changes only in memory here; it is persisted by the save in ActivateVoiceEndpoint.
        /// </summary>
        private void SaveEndpointUrlData(VoiceEndpoint endpoint)
        {            
            FileHelper.WriteLogs($"Saving endpoint urls info.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
            var apimEndpoint = SpeechClient.GetEndpoint(endpoint.Id);           
            VoiceEndpointUrl endpointUrl = new VoiceEndpointUrl(VoiceSupportManager.UsageType.Training, apimEndpoint.HttpRestInteractiveUrl);
            endpoint.Urls.Add(endpointUrl);
            endpointUrl = new VoiceEndpointUrl(VoiceSupportManager.UsageType.Dictation, apimEndpoint.HttpRestDictationUrl);
            endpoint.Urls.Add(endpointUrl);
        }
        /// <summary>
        /// The new endpoint is flagged active, appended to the stored endpoints and saved in one
        /// step, after any removal of the previous endpoint.
        /// </summary>
        private void ActivateVoiceEndpoint(VoiceEndpoint endpoint)
        {
            FileHelper.WriteLogs($"Activating endpoint.", _logWriter, QuanoLix.AlfaLogEntryType.INFO);
            if (VoiceConfig.UnInterruptedEndpointDeployment)
            {
                //In case of Uninterruptive Deployment - Deactivate endpoint for 
                //current locale before activating new endpoint
                DeactivateOldEndpoint();
            }
            endpoint.IsActive = true;
            VoiceData.Endpoints.Add(endpoint);
            VoiceData.Save();
        }
        /// <summary>
        /// Caches filled by WriteTrainingData and read by the template expansion methods; they hold
        /// the captions, table names and workflow names for the current run.
        /// </summary>
        List<ClassOrStereotype> _classOrStereotypes = new List<ClassOrStereotype>();
        List<string> _navCaptions = new List<string>();
        List<string> _editCaptions = new List<string>();
        List<DiagramInfo> _diagramData = new List<DiagramInfo>();
        /// <summary>
        /// Each flag starts true and is cleared when a template expansion uses that kind of
        /// caption, so CreateTrainingData does not also append the bare captions. Nothing sets a
        /// flag back to true, so a flag cleared in one pass of the size loop stays cleared in later
        /// passes.
        /// </summary>
        private bool _addClassOrStereotypeCaptions = true;
        private bool _addNavAspectCaptions = true;
        private bool _addEditAspectCaptions = true;
        private bool _addReportCaptions = true;
        private bool _addDiagramCaptions = true;
        private bool _addWorkflowCaptions = true;
        HashSet<string> _workflowData;
        /// <summary>
        /// Model data is gathered first because the expansion methods read those caches. Phrases
        /// without "@" go straight into the training lines; phrases with "@" are kept as intent
        /// name and template pairs on a stack and expanded later.
        /// </summary>
        public void WriteTrainingData(string trainingDataFilePath)
        {
            FileHelper.WriteLogs("Creating training file.", this._logWriter, QuanoLix.AlfaLogEntryType.INFO);
            _classOrStereotypes = GetClassOrStereotypeData();
            (_navCaptions, _editCaptions) = Utilities.GetAspectEntitiesCaptions(this.Cntx.ModelSource);
            _diagramData = GetDiagramData();
            _workflowData = Utilities.GetWorkflowTemplatesHashSet(this.Cntx.ModelSource);

            List<string> trainingData = new List<string>();
            Stack<Tuple<string, string>> templates = new Stack<Tuple<string, string>>();
            foreach (var intent in CustChatBotMgr.Intents)
            {
                foreach (var phrase in intent.TrainingPhrases)
                {
                    if (!string.IsNullOrEmpty(phrase.Utterance))
                    {
                        if (phrase.Utterance.IndexOf("@") == -1)
                        {
                            trainingData.Add(phrase.Utterance);
                        }
                        else
                        {
                            // The duplicate check compares the exact template text across all
                            // intents, so when two intents share a phrase the first one found
                            // keeps it.
                            var existingTemplate = templates.SingleOrDefault(x => x.Item2.Equals(phrase.Utterance));
                            if (existingTemplate == null)
                            {
                                var template = new Tuple<string, string>(intent.Name, phrase.Utterance);
                                templates.Push(template);
                            }
                        }
                    }
                }
            }
        
            //Remove duplicates
            while (true)
            {
                // Each pass re-expands every remaining template and rewrites the whole file: plain
                // phrases first, then the expanded lines with duplicates removed. Plain phrases
                // are written as collected and are not deduplicated.
                List<string> ut = CreateTrainingData(templates);
                List<string> allLines = new List<string>(trainingData);
                allLines.AddRange(ut.Distinct());
                        
                //Control file size to be within the limits
                using (FileStream fs = File.Create(trainingDataFilePath))
                using (StreamWriter streamWriter = new StreamWriter(fs, Encoding.UTF8))
                {
                    foreach (string line in allLines)
                    {
                        // Each line is followed by the writer's newline, giving one utterance per
                        // line in UTF-8.
                        streamWriter.Write(line);
                        streamWriter.WriteLine();
                    }
                }

                FileInfo f = new FileInfo(trainingDataFilePath);
                // The check uses whole megabytes of 1,000,000 bytes with integer division:
                // 199,999,999 bytes gives 199 and ends the loop, while 200,000,000 bytes gives 200
                // and triggers another pass.
                if (f.Length / (1000 * 1000) < 200) break;

                // Pop removes the most recently pushed template, which is the last templated
                // phrase found in intent order, and the loop rebuilds the file without it. If the
                // stack is empty while the file is still too large, Pop throws
                // InvalidOperationException.
                var removedTemplate = templates.Pop();
                FileHelper.WriteLogs($"ChatBot Speech Info: The utterance {removedTemplate} has been skipped as training file has exceeded 200 MB.", this._logWriter, QuanoLix.AlfaLogEntryType.INFO);

            }
            FileHelper.WriteLogs("Training file created.", this._logWriter, QuanoLix.AlfaLogEntryType.INFO);
        }
        /// <summary>
        /// Lists every subclass of "Artifact" that has a table; classes without a table are
        /// skipped. A class without stereotypes gives one entry with its translated caption. A
        /// class with stereotypes gives one entry per stereotype, carrying the stereotype caption
        /// and name, all pointing at the class's table so rows can later be filtered by stereotype.
        /// </summary>
        private List<ClassOrStereotype> GetClassOrStereotypeData()
        {
            var ret = new List<ClassOrStereotype>();
            List<string> classNames = this.Cntx.ModelSource.GetAllSubClassesNames("Artifact");
            foreach (var className in classNames)
            {
                var currentClass = this.Cntx.ModelSource.FindClassByName(className);
                if (currentClass.HasTable)
                {
                    if (!currentClass.HasStereotypes)
                    {
                        ClassOrStereotype tableAndStereotype = new ClassOrStereotype()
                        {
                            Caption = Tr.TranslateMM(currentClass.Caption),
                            TableName = currentClass.DBTableName
                        };
                        ret.Add(tableAndStereotype);
                    }
                    else
                    {
                        foreach (AlfaStereotype stereotype in currentClass.Stereotypes)
                        {
                            ClassOrStereotype tableAndStereotype = new ClassOrStereotype()
                            {
                                Caption = Tr.TranslateMM(stereotype.Caption),
                                TableName = currentClass.DBTableName,
                                StereotypeName = stereotype.Name
                            };
                            ret.Add(tableAndStereotype);
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// A diagram definition with no class of the same name is read from REPORTDIAGRAM and
        /// identified by its translated definition caption. Otherwise the owner class's table and
        /// caption are used, unless the chatbot manager lists that class as excluded, in which case
        /// the definition is skipped.
        /// </summary>
        private List<DiagramInfo> GetDiagramData()
        {
            var ret = new List<DiagramInfo>();
            foreach (var diagramDef in this.Cntx.ModelSource.DiagramManager.DiagramDefs)
            {
                var ownerClass = this.Cntx.ModelSource.FindClassByName(diagramDef.Name);
                if (ownerClass == null)
                {
                    DiagramInfo diagramTableAndDef = new DiagramInfo()
                    {
                        DefCaption = Tr.TranslateMM(diagramDef.Caption),
                        TableName = "REPORTDIAGRAM"
                    };
                    ret.Add(diagramTableAndDef);
                }
                else
                {
                    if (!ChatBotMgr.ExcludedDiagramClasses.Contains(ownerClass.Name))
                    {
                        DiagramInfo diagramTableAndDef = new DiagramInfo()
                        {
                            DefCaption = Tr.TranslateMM(ownerClass.Caption),
                            TableName = ownerClass.DBTableName
                        };
                        ret.Add(diagramTableAndDef);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Expands each template according to its intent; intents not listed produce no lines.
        /// Enumerating a Stack runs from the most recently pushed template to the oldest. After
        /// expansion, each caption group whose flag is still true is appended as bare lines.
        /// </summary>
        private List<string> CreateTrainingData(Stack<Tuple<string, string>> templates)
        {
            var ret = new List<string>();
            foreach (var template in templates)
            {
                var intentName = template.Item1;
                switch (intentName)
                {
                    case "Welcome":
                    case "ConfirmYes":
                    case "ConfirmNo":
                    case "Cancel":
                    case "Help":
                    case "ProvideKeywords":
                        // These intents need no entity lookup, so the template text is used
                        // unchanged, placeholders included.
                        ret.Add(template.Item2);
                        break;
                    case "ProvideClassOrStereotypeName":
                    case "CreateArtifact":
                        List<string> utterances1 = ReplaceClassOrStereotypeEntity(new List<string>() { template.Item2 });
                        ret.AddRange(utterances1);
                        break;
                    case "NavigateToArtifact":
                        List<string> utterances2 = ReplaceClassOrStereotypeAndObjectEntities(new List<string>() { template.Item2 });
                        // Runs on the output of the object step, so only lines that still contain
                        // "@navigationaspect" are kept; lines without it are not carried through.
                        utterances2 = ReplaceNavAspectEntity(utterances2);
                        ret.AddRange(utterances2);
                        break;
                    case "EditArtifact":
                        List<string> utterances3 = ReplaceClassOrStereotypeAndObjectEntities(new List<string>() { template.Item2 });
                        utterances3 = ReplaceEditAspectEntity(utterances3);
                        ret.AddRange(utterances3);
                        break;
                    case "NavigateToReport":
                        // Report captions are filled in first, then class and object placeholders;
                        // the second step keeps only lines that still contain "@classorstereotype"
                        // or "@object".
                        List<string> utterances4 = ReplaceReportEntity(new List<string>() { template.Item2 });
                        utterances4 = ReplaceClassOrStereotypeAndObjectEntities(utterances4);
                        ret.AddRange(utterances4);
                        break;
                    case "NavigateToDiagram":
                        List<string> utterances5 = ReplaceDiagramAndDiagramDefEntities(new List<string>() { template.Item2 });
                        // The diagram step expands every template, and this step then keeps only
                        // lines still holding a class or object placeholder.
                        utterances5 = ReplaceClassOrStereotypeAndObjectEntities(utterances5);
                        ret.AddRange(utterances5);
                        break;
                    case "ProvideObjectName":
                        List<string> utterances6 = ReplaceClassOrStereotypeAndObjectEntities(new List<string>() { template.Item2 });
                        ret.AddRange(utterances6);
                        break;                   
                    case "StartWorkflow":
                        List<string> utterances8 = ReplaceClassOrStereotypeAndWorkflowEntity(new List<string>() { template.Item2 });
                        ret.AddRange(utterances8);
                        break;
                    default:
                        break;
                }
            }
            if (_addClassOrStereotypeCaptions)
            {
                AddClassOrStereotypeCaptions(ret);
            }
            if (_addNavAspectCaptions)
            {
                AddNavAspectCaptions(ret);
            }
            if (_addEditAspectCaptions)
            {
                AddEditAspectCaptions(ret);
            }
            if (_addReportCaptions)
            {
                AddReportCaptions(ret);
            }
            if (_addDiagramCaptions)
            {
                AddDiagramCaptions(ret);
            }
            if (_addWorkflowCaptions)
            {
                AddWorkflowCaptions(ret);
            }
            return ret;
        }
        /// <summary>
        /// A template containing "@" becomes one line per class or stereotype caption. It is
        /// lowercased first so the lowercase placeholder is found; the inserted caption keeps its
        /// own case. With three captions one template gives three lines, and templates without "@"
        /// pass through unchanged.
        /// </summary>
        private List<string> ReplaceClassOrStereotypeEntity(List<string> utteranceTemplates)
        {
            var ret = new List<string>();
            foreach (string template in utteranceTemplates)
            {
                if (!template.Contains("@"))
                {
                    ret.Add(template);
                }
                else
                {
                    _addClassOrStereotypeCaptions = false;
                    foreach (var classOrStereotype in _classOrStereotypes)
                    {
                        string utterance = template.ToLower().Replace("@classorstereotype", classOrStereotype.Caption);
                        ret.Add(utterance);
                    }
                }
            }
            return ret;
        }
        private List<string> ReplaceClassOrStereotypeAndObjectEntities(List<string> utteranceTemplates)
        {
            var ret = new List<string>();
            // The name column is resolved once for the current culture and reused for every table
            // queried below.
            string objectColumnName = Utilities.GetColumnNameForCulture(this.Cntx.ModelSource, "NAME");
            foreach (string template in utteranceTemplates)
            {
                if (template.Contains("@classorstereotype") || template.Contains("@object"))
                {
                    foreach (var classOrStereotype in _classOrStereotypes)
                    {
                        if (!template.Contains("@object"))
                        {
                            _addClassOrStereotypeCaptions = false;
                            string utterance = template.ToLower().Replace("@classorstereotype", classOrStereotype.Caption);
                            ret.Add(utterance);
                        }
                        else
                        {
                            if (template.Contains("@classorstereotype"))
                            {
                                _addClassOrStereotypeCaptions = false;
                            }
                            string sql = "SELECT DISTINCT " + objectColumnName + " FROM " + classOrStereotype.TableName;
                            if (!string.IsNullOrEmpty(classOrStereotype.StereotypeName))
                            {
                                // Single quotes are doubled so the stereotype name stays inside
                                // the SQL string literal.
                                sql += " WHERE STEREOTYPE='" + classOrStereotype.StereotypeName.Replace("'", "''") + "'";
                            }
                            var rows = this.Cntx.ModelSource.GetDataSetSql(sql);
                            for (int i = 0; i < rows.Count; i++)
                            {
                                var obj = rows.Rows[i].Values[0].Datum;
                                if (obj != null)
                                {
                                    string captionColumnValue = obj.ToString();
                                    string utterance = template.ToLower().Replace("@classorstereotype", classOrStereotype.Caption).Replace("@object", captionColumnValue);
                                    ret.Add(utterance);
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
        private List<string> ReplaceReportEntity(List<string> utteranceTemplates)
        {
            var ret = new List<string>();
            foreach (string template in utteranceTemplates)
            {
                if (template.Contains("@report"))
                {
                    _addReportCaptions = false;
                    string captionColumnName = Utilities.GetColumnNameForCulture(this.Cntx.ModelSource, "CAPTION");
                    string sql = "SELECT DISTINCT " + captionColumnName + " FROM ALFA_REPORT";
                    var result = this.Cntx.ModelSource.GetDataSetSql(sql);
                    for (int i = 0; i < result.Count; i++)
                    {
                        var datum = result.Rows[i].Values[0].Datum;
                        if (datum == null) continue;
                        string captionColumnValue = Tr.TranslateMM(datum.ToString());
                        string utterance = template.ToLower().Replace("@report", captionColumnValue);
                        ret.Add(utterance);
                    }
                }
            }
            return ret;
        }
        private List<string> ReplaceNavAspectEntity(List<string> utteranceTemplates)
        {
            var ret = new List<string>();
            foreach (string template in utteranceTemplates)
            {
                if (template.Contains("@navigationaspect"))
                {
                    _addNavAspectCaptions = false;
                    foreach (var navCaption in _navCaptions)
                    {
                        string utterance = template.ToLower().Replace("@navigationaspect", navCaption);
                        ret.Add(utterance);
                    }
                }
            }
            return ret;
        }
        private List<string> ReplaceEditAspectEntity(List<string> utteranceTemplates)
        {
            var ret = new List<string>();
            foreach (string template in utteranceTemplates)
            {
                if (template.Contains("@editaspect"))
                {
                    _addEditAspectCaptions = false;
                    foreach (var editCaption in _editCaptions)
                    {
                        string utterance = template.ToLower().Replace("@editaspect", editCaption);
                        ret.Add(utterance);
                    }
                }
            }
            return ret;
        }
        private List<string> ReplaceDiagramAndDiagramDefEntities(List<string> utteranceTemplates)
        {
            var ret = new List<string>();
            string objectColumnName = Utilities.GetColumnNameForCulture(this.Cntx.ModelSource, "NAME");
            string diagramDefCaptionColumnName = Utilities.GetColumnNameForCulture(this.Cntx.ModelSource, "DIAGRAMDEF_CAPTION");
            foreach (string template in utteranceTemplates)
            {
                _addDiagramCaptions = false;
                foreach (var diagramInfo in _diagramData)
                {
                    string sql = "SELECT DISTINCT " + objectColumnName + " FROM " + diagramInfo.TableName;
                    if (diagramInfo.TableName.Equals("REPORTDIAGRAM"))
                    {
                        // For REPORTDIAGRAM the rows are limited to those of this definition
                        // caption, with single quotes doubled to keep the caption inside the
                        // literal.
                        sql += $" WHERE {diagramDefCaptionColumnName}='{diagramInfo.DefCaption?.Replace("'", "''")}'";
                    }
                    var rows = this.Cntx.ModelSource.GetDataSetSql(sql);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var obj = rows.Rows[i].Values[0].Datum;
                        if (obj != null)
                        {
                            string diagramColumnValue = obj.ToString();
                            string utterance = template.ToLower().Replace("@diagramdef", diagramInfo.DefCaption).Replace("@diagram", diagramColumnValue);
                            ret.Add(utterance);
                        }
                    }
                }
            }
            return ret;
        }
        private List<string> ReplaceClassOrStereotypeAndWorkflowEntity(List<string> utteranceTemplates)
        {
            var ret = new List<string>();
            foreach (string template in utteranceTemplates)
            {
                foreach (var classOrStereotype in _classOrStereotypes)
                {
                    if (!template.Contains("@workflow"))
                    {
                        _addClassOrStereotypeCaptions = false;
                        string utterance = template.ToLower().Replace("@classorstereotype", classOrStereotype.Caption);
                        ret.Add(utterance);
                    }
                    else
                    {
                        if (!template.Contains("@classorstereotype"))
                        {
                            _addWorkflowCaptions = false;                           
                        }
                        _addClassOrStereotypeCaptions = false;
                        foreach (string workflowTemplate in _workflowData)
                        {
                            string utterance = template.ToLower().Replace("@classorstereotype", classOrStereotype.Caption).Replace("@workflow", workflowTemplate);
                            ret.Add(utterance);
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Appends each class or stereotype caption as its own line; used only when no template
        /// consumed these captions.
        /// </summary>
        private void AddClassOrStereotypeCaptions(List<string> utterances)
        {
            foreach (var classOrStereotype in _classOrStereotypes)
            {
                utterances.Add(classOrStereotype.Caption);
            }
        }
        /// <summary>
        /// Appends each navigation caption as its own line when no navigation template was
        /// expanded.
        /// </summary>
        private void AddNavAspectCaptions(List<string> utterances)
        {
            foreach (var navCaption in _navCaptions)
            {
                utterances.Add(navCaption);
            }
        }
        /// <summary>
        /// Appends each edit caption as its own line when no edit template was expanded.
        /// </summary>
        private void AddEditAspectCaptions(List<string> utterances)
        {
            foreach (var editCaption in _editCaptions)
            {
                utterances.Add(editCaption);
            }
        }
        /// <summary>
        /// Runs the same distinct caption query as ReplaceReportEntity and appends each translated
        /// report caption as a separate line.
        /// </summary>
        private void AddReportCaptions(List<string> utterances)
        {
            string captionColumnName = Utilities.GetColumnNameForCulture(this.Cntx.ModelSource, "CAPTION");
            string sql = "SELECT DISTINCT " + captionColumnName + " FROM ALFA_REPORT";
            var result = this.Cntx.ModelSource.GetDataSetSql(sql);
            for (int i = 0; i < result.Count; i++)
            {
                string captionColumnValue = Tr.TranslateMM(result.Rows[i].Values[0].Datum.ToString());
                utterances.Add(captionColumnValue);
            }
        }
        /// <summary>
        /// Appends the row names of every diagram source using the same queries as
        /// ReplaceDiagramAndDiagramDefEntities, then every definition caption, each on its own
        /// line.
        /// </summary>
        private void AddDiagramCaptions(List<string> utterances)
        {
            string objectColumnName = Utilities.GetColumnNameForCulture(this.Cntx.ModelSource, "NAME");
            string diagramDefCaptionColumnName = Utilities.GetColumnNameForCulture(this.Cntx.ModelSource, "DIAGRAMDEF_CAPTION");
            foreach (var diagramInfo in _diagramData)
            {
                string sql = "SELECT DISTINCT " + objectColumnName + " FROM " + diagramInfo.TableName;
                if (diagramInfo.TableName.Equals("REPORTDIAGRAM"))
                {
                    sql += $" WHERE {diagramDefCaptionColumnName}='{diagramInfo.DefCaption?.Replace("'", "''")}'";
                }
                var rows = this.Cntx.ModelSource.GetDataSetSql(sql);
                for (int i = 0; i < rows.Count; i++)
                {
                    var obj = rows.Rows[i].Values[0].Datum;
                    if (obj != null)
                    {
                        string diagramColumnValue = obj.ToString();
                        utterances.Add(diagramColumnValue);
                    }
                }
            }
            foreach (var diagramInfo in _diagramData)
            {
                utterances.Add(diagramInfo.DefCaption);
            }
        }
        /// <summary>
        /// Appends each workflow name from the hash set as its own line, so no name appears twice
        /// from this source.
        /// </summary>
        private void AddWorkflowCaptions(List<string> utterances)
        {
            foreach (string workflowTemplate in _workflowData)
            {
                utterances.Add(workflowTemplate);
            }
        }

    }
}
