/*
 * Two editor handlers keep the chatbot configuration in step with edits made in a view to an
 * intent's response or training phrase. When the view opens for a record that is not new, each
 * handler remembers the text as it was. When the view closes with bRes true, it reads intent, text
 * and IsNew from the view's base object and calls AlfaCustomChatBotManager to add the text or to
 * replace the remembered text. The phrase handler also sanitizes the phrase and mirrors the change
 * in ProcessedPhrasesManager. OnEnterView must run before OnExitView; otherwise an edit passes a
 * null old value.
 */
using Briritor.Extensions.Core.ChatBot.IntentDetectors;
using AlfaCore;
using PrideRen;
using System;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    [AlfaClass("EditorHandler")]
    public class IntentResponseEditorHandler: AlfaExecutable
    {
        /// <summary>
        /// Text as it was when the view opened; stays null for a new record and is passed to
        /// EditResponse as the old value.
        /// </summary>
        private string _currentResponse;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView view)
        {
            if (!this.Cntx.GetBoolValue(view.BaseReference, "IsNew"))
            {
                _currentResponse = this.Cntx.GetStrValue(view.BaseReference, "Response");
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView view, System.Boolean bRes)
        {
            // When bRes is false, nothing is written to the chatbot configuration.
            if(!bRes)
            {
                return;
            }

            string response = this.Cntx.GetStrValue(view.BaseReference, "Response");
            string intent = this.Cntx.GetStrValue(view.BaseReference, "Intent");
            bool isNew = this.Cntx.GetBoolValue(view.BaseReference, "IsNew");

            AlfaCustomChatBotManager customChatBotMgr = new AlfaCustomChatBotManager(Cntx);

            if (isNew)
            {
                customChatBotMgr.AddResponse(intent, response);
            }
            else
            {
                customChatBotMgr.EditResponse(intent, _currentResponse, response);
            }
            
        }
    }

    [AlfaClass("EditorHandler")]
    public class IntentTrainingPhraseEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Phrase as stored when the view opened, unsanitized; used as the old value in both the
        /// edit and the sample delete.
        /// </summary>
        private string _currentPhrase;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView view)
        {
            if (!this.Cntx.GetBoolValue(view.BaseReference, "IsNew"))
            {
                _currentPhrase = this.Cntx.GetStrValue(view.BaseReference, "Phrase");
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView view, System.Boolean bRes)
        {
            if (!bRes)
            {
                return;
            }

            string intent = this.Cntx.GetStrValue(view.BaseReference, "Intent");
            string phrase = this.Cntx.GetStrValue(view.BaseReference, "Phrase");
            bool isNew = this.Cntx.GetBoolValue(view.BaseReference, "IsNew");

            AlfaCustomChatBotManager customChatBotMgr = new AlfaCustomChatBotManager(Cntx);
            ProcessedPhrasesManager processedPhrasesMgr = new ProcessedPhrasesManager(Cntx.ModelSource);
            // Sanitized before either store receives it, so the manager and the processed-phrase
            // samples hold the same text.
            phrase = Common.Utilities.SanitizeTrainingPhrase(phrase);

            if (isNew)
            {
                
                customChatBotMgr.AddTrainingPhrase(intent, phrase);
                processedPhrasesMgr.InsertSampleProcessedPhrase(intent, phrase);
            }
            else
            {
                customChatBotMgr.EditTrainingPhrase(intent, _currentPhrase, phrase);
                // The old sample is removed by intent and pre-edit text before the new one is
                // inserted, so one sample is swapped for another instead of being added.
                processedPhrasesMgr.DeleteSamplePhrase(intent, _currentPhrase);
                processedPhrasesMgr.InsertSampleProcessedPhrase(intent, phrase);
            }
        }
    }

}
