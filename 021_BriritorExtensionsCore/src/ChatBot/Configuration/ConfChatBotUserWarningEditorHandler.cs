/*
 * Edits the chatbot's user warning. OnEnterView copies the manager's warning settings into the
 * view's base instance, and the controls edit that instance. OnExitView copies the values back and
 * saves only when the view is confirmed. Later handlers reuse the manager created in OnEnterView,
 * so it must run first.
 */
using System;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using TranslationTr2Manager = AlfaCore.Tr;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    [AlfaClass("EditorHandler")]
    public class ConfChatBotUserWarningEditorHandler : AlfaExecutable
    {
        private AlfaCustomChatBotManager _customChatBotMgr;
        
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView view)
        {
            _customChatBotMgr = new AlfaCustomChatBotManager(Cntx);
            Cntx.PutValue(view.BaseReference, "ShowWarning", _customChatBotMgr.UserWarning.ShowWarning);
            Cntx.PutValue(view.BaseReference, "Header", _customChatBotMgr.UserWarning.HeaderText);
            Cntx.PutValue(view.BaseReference, "Text1", _customChatBotMgr.UserWarning.Text1);
            Cntx.PutValue(view.BaseReference, "Text2", _customChatBotMgr.UserWarning.Text2);
            Cntx.PutValue(view.BaseReference, "LinkText", _customChatBotMgr.UserWarning.LinkText);
            Cntx.PutValue(view.BaseReference, "LinkUrl", _customChatBotMgr.UserWarning.LinkUrl);
        }

        /// <summary>
        /// The header control's data comes from the manager's saved header, not from the base
        /// instance. The header, both text fields and the two link fields are enabled together only
        /// when ShowWarning is set on the instance, and disabled together otherwise.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetHeaderText(IAlfaView view, IAlfaControl ctrl)
        {
            var showWarning = Cntx.GetBoolValue(view.BaseReference, "ShowWarning");
            var text1 = view.FindControl("mText1");
            var text2 = view.FindControl("mText2");
            var linkText = view.FindControl("txtHyperlinkText");
            var linkUrl = view.FindControl("txtHyperlinkUrl");
            
            ctrl.Data = _customChatBotMgr.UserWarning.HeaderText;

            if (!showWarning)
            {
                ctrl.Enabled = false;
                text1.Enabled = false;
                text2.Enabled = false;
                linkText.Enabled = false;
                linkUrl.Enabled = false;
            }
            else
            {
                ctrl.Enabled = true;
                text1.Enabled = true;
                text2.Enabled = true;
                linkText.Enabled = true;
                linkUrl.Enabled = true;  
            }
            
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView view, Boolean res)
        {
            // A false res means the edit was cancelled, so nothing is written and the manager's
            // settings stay as they were.
            if (!res)
                return;

            var showWarning = Cntx.GetBoolValue(view.BaseReference, "ShowWarning");
            var header = Cntx.GetStrValue(view.BaseReference, "Header");
            var ptext1 = Cntx.GetStrValue(view.BaseReference, "Text1");
            var ptext2 = Cntx.GetStrValue(view.BaseReference, "Text2");
            var linkText = Cntx.GetStrValue(view.BaseReference, "LinkText");
            var linkUrl = Cntx.GetStrValue(view.BaseReference, "LinkUrl");

            // All six values overwrite the manager's warning settings, and Save then persists
            // them.
            _customChatBotMgr.UserWarning.ShowWarning = showWarning;
            _customChatBotMgr.UserWarning.HeaderText = header;
            _customChatBotMgr.UserWarning.Text1 = ptext1;
            _customChatBotMgr.UserWarning.Text2 = ptext2;
            _customChatBotMgr.UserWarning.LinkText = linkText;
            _customChatBotMgr.UserWarning.LinkUrl = linkUrl;
            _customChatBotMgr.Save();
        }
    }
}
