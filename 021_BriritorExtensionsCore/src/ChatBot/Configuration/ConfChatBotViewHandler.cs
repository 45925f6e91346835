/*
 * Shows the numbered guidelines of one intent. OnEnterView finds the intent by the view's Name
 * value using the standard chatbot manager, and the control-data handler formats that intent's
 * guidelines.
 */
using System;
using System.Linq;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using TranslationTr2Manager = AlfaCore.Tr;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    [AlfaClass("ViewHandler")]
    public class ConfChatBotViewHandler : EditorHandlerBase
    {
        private string _intentName;
        private AlfaChatBotManager _chatbotMgr;
        private ConfigIntent _intent;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView view)
        {
            _intentName = Cntx.GetStrValue(view.BaseReference, "Name");
            _chatbotMgr = new AlfaChatBotManager(Cntx);
            _intent = _chatbotMgr.Intents.SingleOrDefault(x => x.Name.Equals(_intentName));
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetIntentGuidelines(IAlfaView view, IAlfaControl ctrl)
        {
            var guidelines = new System.Text.StringBuilder();

            // Each guideline is translated and prefixed with its one-based position, and each ends
            // with a newline. For example, two guidelines give "1. A" and "2. B", each followed by
            // a newline, and an empty list gives an empty string.
            for (var i = 0; i < _intent.Guidelines.Count; i++)
            {
                guidelines.Append((i + 1) + ". ");
                guidelines.Append(TranslationTr2Manager.TranslateMM(_intent.Guidelines[i])).Append(System.Environment.NewLine);
            }

            ctrl.Data = guidelines.ToString();
        }
    }
}
