/*
 * Drives the chatbot configuration root view: it decides which setup buttons appear and handles
 * their clicks through the custom chatbot manager. OnEnterView creates the manager that every
 * click handler uses, so it must run first. Click handlers do not throw. They report success
 * through the submit message and failure through the view's error state, and most of them log the
 * exception details.
 */
using System;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;
using PrideRen;
using TranslationTr2Manager = AlfaCore.Tr;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    [AlfaClass("ViewHandler")]
    public class ConfChatBotRootViewHandler : EditorHandlerBase
    {
        private AlfaCustomChatBotManager _customChatbotMgr;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView view)
        {
            _customChatbotMgr = new AlfaCustomChatBotManager(Cntx);
            var configModel = new AlfaVoiceIntegrationConfig(Cntx.ModelSource);
            
            var setupBotBtn = view.FindControl("btnSetupChatbot");
            var setupBotLabel = view.FindControl("lblSetupChatBot");
            var configModeBtn = view.FindControl("btnConfigMode");
            var configModeLabel = view.FindControl("lblConfigMode");
            
            // Setup is offered only when new intents are available and the bot is not offline. The
            // config-mode button and label are shown exactly when setup is hidden, so exactly one
            // of the two is visible.
            setupBotBtn.Visible = _customChatbotMgr.AreNewIntentsAvailable() && !_customChatbotMgr.BotConfig.IsOffline;
            setupBotLabel.Visible = setupBotBtn.Visible;

            configModeBtn.Visible = !setupBotBtn.Visible;
            configModeLabel.Visible = configModeBtn.Visible;

            // The caption names the action to take, so it offers to turn config mode off while it
            // is on.
            configModeBtn.Caption = _customChatbotMgr.ConfigMode
                ? ExtensionsTr.Tr(UI.TurnConfigModeOff)
                : ExtensionsTr.Tr(UI.TurnConfigModeOn);
            
            var updateEntitiesBtn = view.FindControl("btnUpdateClassAndStereotypes");
            var updateEntitiesLabel = view.FindControl("lblUpdateEntities");
            var createVoiceEndpointBtn = view.FindControl("btnCreateVoiceEndpoint");
            var createVoiceEndpointLabel = view.FindControl("lblCreateEndpoint");
            // Entity update needs only an online bot. The voice endpoint button needs an active
            // voice integration config and a non-empty speech subscription key.
            updateEntitiesBtn.Visible = !_customChatbotMgr.BotConfig.IsOffline;
            updateEntitiesLabel.Visible = !_customChatbotMgr.BotConfig.IsOffline;
            var showCreateEndpoint = configModel.IsActive && !string.IsNullOrEmpty(configModel.AzureSpeechSubscriptionKey);
            createVoiceEndpointBtn.Visible = showCreateEndpoint;
            createVoiceEndpointLabel.Visible = showCreateEndpoint;
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void UpdateEntities(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // The Dialogflow not-found error is caught first so it yields BotNotInSync; any
                // other error yields BotUpdateError.
                _customChatbotMgr.UpdateEntities();
                view.CurrentSubmitMessage.SetInfo(ExtensionsTr.Tr(Messages.Info.ChatBotEntitiesUpdated));
            }
            catch (NLP.Dialogflow.Error.NotFoundException ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions());
                view.ErrorState.SetError(Messages.Error.BotNotInSync);
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions());
                view.ErrorState.SetError(Messages.Error.BotUpdateError);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void SetupBot(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // Config mode is switched on only after setup succeeds; if SetupBot throws, the
                // mode is left as it was.
                _customChatbotMgr.SetupBot();
                _customChatbotMgr.SetConfigModeOn();
                view.CurrentSubmitMessage.SetInfo(ExtensionsTr.Tr(Messages.Info.ChatBotSetupCompleted));
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions());
                view.ErrorState.SetError(Messages.Error.BotSetupError);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void ToggleConfigMode(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // The message is chosen from the mode read after toggling. Unlike the other
                // handlers, a failure shows the raw combined exception message and is not logged.
                _customChatbotMgr.ToggleConfigMode();
                var result = _customChatbotMgr.ConfigMode
                    ? ExtensionsTr.Tr(Messages.Info.ConfigModeTurnedOn)
                    : ExtensionsTr.Tr(Messages.Info.ConfigModeTurnedOff);
                view.CurrentSubmitMessage.SetInfo(result);
            }
            catch (Exception ex)
            {
                view.ErrorState.SetError(ex.GetCombinedMessageFromExceptions());
            }
        }
        
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void CreateViewEndpoint(IAlfaView view, IAlfaControl ctrl)
        {
            try
            {
                // Only registers an event named CreateVoiceEndpoint, with every other argument
                // empty, null or default. The endpoint itself is not created here, which is why
                // the message says it was queued.
                Cntx.ModelSource.EventManager.RegisterEvent("CreateVoiceEndpoint", null, null, null, null, "", default, 0,
                    false, default(EventTriggerTypes), "", "", (DatabaseTablesUsage)null, null);
                var message = ExtensionsTr.Translate("An event has been queued for the creation of a voice endpoint.", true);
                view.CurrentSubmitMessage.SetInfo(message);
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions());
                view.ErrorState.SetError(ExtensionsTr.Tr(Messages.Error.CreateVoiceEndpointError));
            }
        }
        
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Gives the edit a fresh temporary CntxChatbotUserWarning instance rather than an
            // existing object.
            anInfo.Instance = Cntx.CreateTmpInstance("CntxChatbotUserWarning");
        }
    }
}
