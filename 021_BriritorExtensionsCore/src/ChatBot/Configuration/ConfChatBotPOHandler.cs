/*
 * Lists an intent's training phrases and responses in a grid, and routes the grid's add, edit,
 * delete and sync actions to the custom chatbot manager. OnGetData runs first. It resolves the
 * intent from the view's base instance, creates the manager and sets the button states. It then
 * builds a dataset whose shape depends on which kinds of utterance the intent has. Each row is
 * backed by a temporary context instance holding the intent name and text, and later handlers read
 * those fields rather than the row values. OnBeforeEdit, OnDelete and OnExecuteAction reuse the
 * manager and intent stored by OnGetData, so they expect it to have run.
 */
using System;
using System.Linq;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    [AlfaClass("PresentationObjectHandler")]
    public class ConfChatBotPOHandler : AlfaExecutable
    {
        /// <summary>
        /// Class and field names of the temporary instances behind training-phrase rows. OnDelete
        /// reads Intent and Phrase back from them, and IsNew separates entries added through the
        /// editor from listed ones.
        /// </summary>
        const string CNTX_CHATBOT_TRAININGPHRASE_CLASS = "CntxChatbotTrainingPhrase";
        const string CNTX_CHATBOT_TRAININGPHRASE_CLASS_INTENT = "Intent";
        const string CNTX_CHATBOT_TRAININGPHRASE_CLASS_PHRASE = "Phrase";
        const string CNTX_CHATBOT_TRAININGPHRASE_CLASS_UTTERANCE = "Utterance";
        const string CNTX_CHATBOT_TRAININGPHRASE_CLASS_ISNEW = "IsNew";

        /// <summary>
        /// Same for response rows, whose text is kept in the Response field.
        /// </summary>
        const string CNTX_CHATBOT_RESPONSE_CLASS = "CntxChatbotResponse";
        const string CNTX_CHATBOT_RESPONSE_CLASS_INTENT = "Intent";
        const string CNTX_CHATBOT_RESPONSE_CLASS_RESPONSE = "Response";
        const string CNTX_CHATBOT_RESPONSE_CLASS_ISNEW = "IsNew";

        const string CNTX_CHATBOT_INTENT_CLASS_NAME = "Name";

        /// <summary>
        /// Dataset captions. They are translated when used as column headers. The training phrase
        /// and response captions are also written untranslated as the labels of the two parent rows
        /// in tree mode.
        /// </summary>
        const string DS_COLUMN_TRAININGPHRASE = "Training Phrase";
        const string DS_COLUMN_UTTERANCE = "Utterance";
        const string DS_COLUMN_RESPONSE = "Response";
        const string DS_COLUMN_SYNCHRONIZED = "Synchronized";
        const string DS_COLUMN_RESERVED = "Reserved";
        
        /// <summary>
        /// Temporary instances created for listed rows and for new entries are appended here and
        /// held for the handler's lifetime.
        /// </summary>
        private AlfaInstArray _tempInstanceArray = new AlfaInstArray();
        private AlfaDataSet _utterancesDataSet = new AlfaDataSet();
        /// <summary>
        /// Created in OnGetData and shared by the later event handlers; its ConfigMode drives both
        /// the button states and whether rows are enabled.
        /// </summary>
        private AlfaCustomChatBotManager _customChatbotMgr;
        private ConfigIntent _intent;
        private string _intentName;
        /// <summary>
        /// Parent rows, used only when the intent has both training phrases and responses;
        /// otherwise rows are added directly to the dataset.
        /// </summary>
        private AlfaDataSetRow _trainingPhrasesRow;
        private AlfaDataSetRow _responsesRow;

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void GetIntentTrainingPhrases(AlfaPresentationDataSet presentationObject)
        {
            // The name lookup uses Equals, so it is case-sensitive, and SingleOrDefault throws if
            // two intents share the name.
            _intentName = Cntx.GetStrValue(presentationObject.View.BaseReference, CNTX_CHATBOT_INTENT_CLASS_NAME);
            _customChatbotMgr = new AlfaCustomChatBotManager(Cntx);
            _intent = _customChatbotMgr.Intents.SingleOrDefault(x => x.Name.Equals(_intentName));
            // Must come after the intent lookup, because it reads the intent's HasTrainingPhrases
            // and HasResponses.
            EnableButtons(presentationObject);
            _utterancesDataSet = Cntx.CreateDataSet();

            // Three layouts are possible. Both kinds give a four-column tree with "Training
            // Phrase" and "Response" parent rows. Phrases only give four flat columns: phrase,
            // utterance, synchronized, reserved. Any other case, including an intent with neither
            // kind, gives three flat columns: response, synchronized, reserved.
            if (_intent.HasTrainingPhrases && _intent.HasResponses)
            {
                _utterancesDataSet.IsTree = true;
                // The first, unnamed column holds the parent labels and, in child rows, the phrase
                // or response text.
                _utterancesDataSet.AddColumn("", AlfaValueType.String, false);
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_UTTERANCE, true), AlfaValueType.String, true);
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_SYNCHRONIZED, true), AlfaValueType.Boolean, true);
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_RESERVED, true), AlfaValueType.Boolean, true);
                _trainingPhrasesRow = _utterancesDataSet.AddEmptyRow();
                _trainingPhrasesRow.Values[0].Set(DS_COLUMN_TRAININGPHRASE);
            
                AddTrainingPhrases();
            
                // The responses parent row is added after all phrase rows, so it appears below the
                // training phrases.
                _responsesRow = _utterancesDataSet.AddEmptyRow();
                _responsesRow.Values[0].Set(DS_COLUMN_RESPONSE);
                AddResponses();
            }
            else if (_intent.HasTrainingPhrases)
            {
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_TRAININGPHRASE, true), AlfaValueType.String, true);
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_UTTERANCE, true), AlfaValueType.String, true);
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_SYNCHRONIZED, true), AlfaValueType.Boolean, true);
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_RESERVED, true), AlfaValueType.Boolean, true);
                AddTrainingPhrases();
            }
            else
            {
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_RESPONSE, true), AlfaValueType.String, true);
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_SYNCHRONIZED, true), AlfaValueType.Boolean, true);
                _utterancesDataSet.AddColumn(Helpers.ExtensionsTr.Translate(DS_COLUMN_RESERVED, true), AlfaValueType.Boolean, true);
                AddResponses();
            }

            presentationObject.DataSet = _utterancesDataSet;
        }

        /// <summary>
        /// Adds one row per training phrase, sorted by text. Its fixed column positions 0 to 3 fit
        /// both four-column layouts, which are the only ones in which this is called.
        /// </summary>
        private void AddTrainingPhrases()
        {
            foreach (var obj in _intent.TrainingPhrases.OrderBy(x => x.Text))
            {
                var inst = Cntx.CreateTmpInstance(CNTX_CHATBOT_TRAININGPHRASE_CLASS);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_TRAININGPHRASE_CLASS_INTENT, _intentName);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_TRAININGPHRASE_CLASS_PHRASE, obj.Text);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_TRAININGPHRASE_CLASS_UTTERANCE, obj.Utterance);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_TRAININGPHRASE_CLASS_ISNEW, false);

                var row = GetNewTrainingPhraseRow();
                row.Reference = inst.Reference;
                row.Values[0].Set(obj.Text);
                row.Values[1].Set(obj.Utterance);
                row.Values[2].Set(obj.Synchronized);
                // The Reserved column is true for Private-type entries, and the type name also
                // becomes the row category.
                row.Values[3].Set(obj.Type == ChatBotManagerType.Private);
                row.Category = obj.Type.ToString();
                // Rows are editable only while config mode is on.
                row.IsEnabled = _customChatbotMgr.ConfigMode;
                
                _tempInstanceArray.Add(inst);
            }
        }

        private AlfaDataSetRow GetNewTrainingPhraseRow()
        {
            // In tree mode new rows become children of the training-phrase parent row; otherwise
            // they are flat rows of the dataset.
            var parentRow = _intent.HasTrainingPhrases && _intent.HasResponses ? _trainingPhrasesRow : null;
            return parentRow != null ? parentRow.CreateSubRow() : _utterancesDataSet.AddEmptyRow();
        }

        private void AddResponses()
        {
            foreach (var obj in _intent.Responses.OrderBy(x => x.Text))
            {
                var inst = Cntx.CreateTmpInstance(CNTX_CHATBOT_RESPONSE_CLASS);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_RESPONSE_CLASS_INTENT, _intentName);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_RESPONSE_CLASS_RESPONSE, obj.Text);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_RESPONSE_CLASS_ISNEW, false);

                // Column positions depend on the layout. In the four-column tree, response text
                // shares column 0 with the label, and synchronized and reserved are at 2 and 3. In
                // the three-column response-only layout they are at 1 and 2. AddResponses is never
                // called with the phrase-only layout, so a count of 4 here means tree mode.
                int synchIndex = _utterancesDataSet.Columns.Count == 4 ? 2 : 1;
                int reservedIndex = _utterancesDataSet.Columns.Count == 4 ? 3 : 2;

                var row = GetNewResponseRow();
                row.Reference = inst.Reference;
                row.Values[0].Set(obj.Text);
                row.Values[synchIndex].Set(obj.Synchronized);
                row.Values[reservedIndex].Set(obj.Type == ChatBotManagerType.Private);
                row.Category = obj.Type.ToString();
                row.IsEnabled = _customChatbotMgr.ConfigMode;

                _tempInstanceArray.Add(inst);
            }
        }

        private AlfaDataSetRow GetNewResponseRow()
        {
            var parentRow = _intent.HasTrainingPhrases && _intent.HasResponses ? _responsesRow : null;
            return parentRow != null ? parentRow.CreateSubRow() : _utterancesDataSet.AddEmptyRow();
        }

        /// <summary>
        /// New, Edit and Delete follow config mode. Synchronize also requires the bot not to be
        /// offline. Each add button is shown only when the intent supports that kind of utterance.
        /// </summary>
        public void EnableButtons(AlfaPresentationDataSet presentationObject)
        {
            var addPhraseBtn = presentationObject.FindButtonByName("&New");
            var editBtn = presentationObject.FindButtonByName("Edit");
            var deleteBtn = presentationObject.FindButtonByName("Delete");
            var synchBtn = presentationObject.FindButtonByName("Synchronize");

            addPhraseBtn.Enabled = _customChatbotMgr.ConfigMode;
            editBtn.Enabled = _customChatbotMgr.ConfigMode;
            deleteBtn.Enabled = _customChatbotMgr.ConfigMode;
            
            synchBtn.Enabled = _customChatbotMgr.ConfigMode && !_customChatbotMgr.BotConfig.IsOffline;
            synchBtn.Enabled = _customChatbotMgr.ConfigMode && !_customChatbotMgr.BotConfig.IsOffline;
            
            var newTrainingPhraseBtn = presentationObject.FindButtonByName("AddTrainingPhrase");
            var newResponseBtn = presentationObject.FindButtonByName("AddResponse");
            
            newTrainingPhraseBtn.Visible = _intent.HasTrainingPhrases;
            newResponseBtn.Visible = _intent.HasResponses;
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // For the two add actions, an empty instance flagged IsNew is created and the action
            // is pointed at it; for other actions the reference is the selected row's.
            if (anInfo.Name.Equals("AddTrainingPhrase"))
            {
                var inst = Cntx.CreateTmpInstance(CNTX_CHATBOT_TRAININGPHRASE_CLASS);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_TRAININGPHRASE_CLASS_INTENT, _intentName);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_TRAININGPHRASE_CLASS_ISNEW, true);
                anInfo.Reference = inst.Reference;
                _tempInstanceArray.Add(inst);
            }
            else if (anInfo.Name.Equals("AddResponse"))
            {
                var inst = Cntx.CreateTmpInstance(CNTX_CHATBOT_RESPONSE_CLASS);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_RESPONSE_CLASS_INTENT, _intentName);
                Cntx.PutValue(inst.Reference, CNTX_CHATBOT_RESPONSE_CLASS_ISNEW, true);
                anInfo.Reference = inst.Reference;
                _tempInstanceArray.Add(inst);
            }

            // The editor is chosen by the reference's class: the training-phrase class opens the
            // phrase editor, and any other class opens the response editor.
            if (Cntx.FindClassById(anInfo.Reference.ClassId).Name.Equals(CNTX_CHATBOT_TRAININGPHRASE_CLASS))
            {
                anInfo.View = "CONF_ChatbotTrainingPhraseEditor";
            }
            else
            {
                anInfo.View = "CONF_ChatbotResponseEditor";
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDelete(AlfaPresentationDataSet presentationObject, AlfaActionInfo anInfo)
        {
            // Intent and text come from the temporary instance's fields, not from the grid. A
            // training phrase is removed both from the processed sample phrases store and from the
            // manager; a response only from the manager. Any class other than the training-phrase
            // class is treated as a response.
            if (Cntx.FindClassById(anInfo.Reference.ClassId).Name.Equals(CNTX_CHATBOT_TRAININGPHRASE_CLASS))
            {
                var intentName = Cntx.GetStrValue(anInfo.Reference, CNTX_CHATBOT_TRAININGPHRASE_CLASS_INTENT);
                var  phrase = Cntx.GetStrValue(anInfo.Reference, CNTX_CHATBOT_TRAININGPHRASE_CLASS_PHRASE);
       
                var phrasesManager = new IntentDetectors.ProcessedPhrasesManager(Cntx.ModelSource);
                phrasesManager.DeleteSamplePhrase(intentName, phrase);
                _customChatbotMgr.DeleteTainingPhrase(intentName, phrase);
            }
            else
            {
                var intentName = Cntx.GetStrValue(anInfo.Reference, CNTX_CHATBOT_RESPONSE_CLASS_INTENT);
                var  response = Cntx.GetStrValue(anInfo.Reference, CNTX_CHATBOT_RESPONSE_CLASS_RESPONSE);
                _customChatbotMgr.DeleteResponse(intentName, response);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet presentationObject, AlfaActionInfo anInfo)
        {
            // Sends the whole in-memory intent to the manager, whatever action was run. The
            // Dialogflow not-found error is caught before the general one so it maps to
            // BotNotInSync. Both paths log the details and rethrow a new exception carrying only
            // the message constant.
            try
            {
                _customChatbotMgr.UpdateIntent(_intent);
            }
            catch (NLP.Dialogflow.Error.NotFoundException ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions());
                throw new Exception(Messages.Error.BotNotInSync);
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions());
                throw new Exception(Messages.Error.BotSyncError);
            }
        }
    }
}
