/*
 * Lists the chatbot's intents that support deactivation, with their active state, and switches the
 * selected ones on or off. OnGetData builds the grid and tags each row with its ConfigIntent.
 * OnExecuteAction finds the intents again through those tags, so it relies on the dataset and
 * manager that OnGetData stored.
 */
using System;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    [AlfaClass("PresentationObjectHandler")]
    public class ConfChatBotRootPOHandler : AlfaExecutable
    {
        private AlfaInstArray _tempInstanceArray = new AlfaInstArray();
        private AlfaDataSet _intentsDataSet = new AlfaDataSet();
        private AlfaCustomChatBotManager _customChatbotMgr;

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void GetIntents(AlfaPresentationDataSet presentationObject)
        {
            _customChatbotMgr = new AlfaCustomChatBotManager(Cntx);
            
            _intentsDataSet = Cntx.CreateDataSet();
            _intentsDataSet.AddColumn(Helpers.ExtensionsTr.Translate("Intent Name", true), AlfaValueType.String, true);
            _intentsDataSet.AddColumn(Tr.TranslateMM("Active"), AlfaValueType.Boolean, true);

            // Intents without SupportsDeactivation are left out of the grid. Each row is backed by
            // a temporary CntxChatbotIntent instance whose reference identifies the row in
            // Selection.
            foreach (var intent in _customChatbotMgr.Intents)
            {
                if (intent.SupportsDeactivation)
                {
                    var inst = Cntx.CreateTmpInstance("CntxChatbotIntent");
                    var row = _intentsDataSet.AddEmptyRow();
                    row.Reference = inst.Reference;
                    row.Values[0].Set(Tr.TranslateMM(intent.Caption));
                    row.Values[1].Set(intent.IsActive);
                    row.Tag = intent;
                    _tempInstanceArray.Add(inst);
                }
            }

            presentationObject.DataSet = _intentsDataSet;
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet presentationObject, AlfaActionInfo anInfo)
        {
            try
            {
                foreach (AlfaReference reference in _intentsDataSet.Selection)
                {
                    var intent = _intentsDataSet.Rows.FindRowByReference(reference).Tag as ConfigIntent;
                    
                    // Any action not named "Activate" deactivates. Save runs after each intent, so
                    // when a later one fails the earlier changes have already been saved. The
                    // failure is logged and replaced by BotStatusChangeError.
                    if (anInfo.Name.Equals("Activate"))
                    {
                        intent.IsActive = true;
                        _customChatbotMgr.Save();
                    }
                    else
                    {
                        intent.IsActive = false;
                        _customChatbotMgr.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions());
                throw new Exception(Messages.Error.BotStatusChangeError);
            }
        }
    }
}
