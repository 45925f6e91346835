/*
 * During web application initialization, loads the chatbot configuration from the main model
 * source and, when it is not marked offline, validates it and its certificate file.
 */
using AlfaCore;
using PrideRen;

using QuanoLix;

using Briritor.Extensions.Helpers;

using Briritor.Extensions.Core.ChatBot.Configuration;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Http;
using Briritor.Extensions.Core.ChatBot.Common;

namespace Briritor.Extensions.Core
{
    [AlfaClass("ScriptHandler", "WebInit")]
    public class AlfaExtWebApplicationHandler : AlfaWebApplicationHandler
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public override void InitWebApplication(AlfaModelSource mainMS)
        {
            AlfaChatBotConfig oObj = new AlfaChatBotConfig(mainMS);

            // Validation failures do not stop initialization; they switch the shared bot globals
            // to offline mode. The constructor above runs outside this guard.
            try
            {
                if (oObj.IsOffline == false)
                {
                    oObj.Validate();
                    oObj.ValidateCertFile();
                }
                
            }
            catch (System.Exception)
            {
                BotGlobalVars.Inst.OfflineMode = true;
            }
        }
    }
}
