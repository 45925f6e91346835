/*
 * Fills the chat bot explorer tree. When asked for the root node's children, it labels the root,
 * then adds one leaf per active intent, sorted by caption. Each leaf points at a temporary
 * instance that carries the intent name. While the bot is online, intents without an Id are not
 * listed; instead they raise a warning asking the user to run setup. A failure to build the intent
 * manager is shown as an error, and no nodes are added.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Configuration;

namespace Briritor.Extensions.Core.ChatBot.Explorer
{
    [AlfaClass("ExplorerHandler")]
    public class ConfChatBotExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Collects every temporary intent instance this handler creates, across calls.
        /// </summary>
        private AlfaInstArray _tempInstanceArray = new AlfaInstArray();

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            AlfaCustomChatBotManager manager = null;
            bool intentsAdded = false;
            AlfaExplorer uiExplorer = anExplorer as AlfaExplorer;
            // Cleared first so an error or warning from an earlier expansion does not linger.
            uiExplorer.PresentationObject.ErrorState.Clear();
            try
            {
                manager = new AlfaCustomChatBotManager(this.Cntx);
            }
            catch (Exception ex)
            {
                uiExplorer.PresentationObject.ErrorState.Set(ex, AppError.Error);
                return;
            }
            #region Events, Questions and Responses
            if (aNode.Level == 0)
            {
                aNode.Text = ExtensionsTr.Translate("Intents", true);
                aNode.Reference = this.Cntx.CreateTmpInstance("CntxExplorerRoot").Reference;

                foreach (ConfigIntent intent in manager.Intents.OrderBy(x => x.Caption))
                {
                    // When the bot is offline, an intent without an Id falls through to the
                    // IsActive check and is listed like the others.
                    if (string.IsNullOrEmpty(intent.Id) && !manager.BotConfig.IsOffline)
                        intentsAdded = true;
                    else if (intent.IsActive)
                    {
                        AlfaInstance newInstance = Cntx.CreateTmpInstance("CntxChatbotIntent");
                        Cntx.PutValue(newInstance.Reference, "Name", intent.Name);
                        _tempInstanceArray.Add(newInstance);
                        IAlfaExplNode new_node = aNode.CreateNode(Tr.TranslateMM(intent.Caption));
                        new_node.Reference = newInstance.Reference;
                        new_node.CanHaveNodes = false;
                    }
                }
            }
            // intentsAdded is only set in the root branch, so expanding deeper nodes never shows
            // this warning.
            if (intentsAdded && !manager.BotConfig.IsOffline)
            {
                Exception exception = new Exception(ExtensionsTr.Translate("New intents are available. Please click the 'Setup AlfaBot' button to proceed.", true));
                uiExplorer.PresentationObject.ErrorState.Set(exception, AppError.Warning);
                intentsAdded = false;
            }
            #endregion
        }
    }
}
