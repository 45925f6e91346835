/*
 * Builds a plain-text transcript of a stored chatbot conversation when its editor view opens. The
 * conversation XML and the user's name are read through references on the view's base object, and
 * the XML is parsed into a Conversation. The items are then walked in order, each prefixed with
 * the user name or a translated bot label. Options an item offers are listed under it, and the
 * finished text is written to the stxtConversation control.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.ChatBot;
using System;

namespace Briritor.Extensions.Core.ChatBot.ProcessedPhrasesReview
{
    [AlfaClass("EditorHandler")]
    public class ChatBotConversationEditorHandler : AlfaExecutable
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView view)
        {
            var convRef = Cntx.GetRefValue(view.BaseReference, "CONVERSATION");
            
            var xml = Cntx.GetStrValue(convRef, "XML");
            var userName = Cntx.GetStrValue(Cntx.GetRefValue(view.BaseReference, "USER"), "USER_NAME");
            var conversation = new Common.Models.Conversation();
            conversation.ReadXml(xml);

            var convFormatted = new System.Text.StringBuilder();
            for (var i = 0; i < conversation.Count; i++)
            {
                var chatItem = conversation[i]; 
                // Any owner other than User gets the translated bot label.
                if (chatItem.ItemOwner == ChatItemBase.Owner.User)
                {
                    convFormatted.Append(userName + " : ");
                }
                else
                {
                    convFormatted.Append(Tr.TranslateMM("AlfaBot") + " : ");
                }

                if (!string.IsNullOrEmpty(chatItem.MessageText))
                {
                    convFormatted.Append(chatItem.MessageText).Append(Environment.NewLine);
                }
                if (chatItem.Options.Count > 0)
                {
                    chatItem.Options.ForEach(x => convFormatted.Append($" - " + x.Caption).Append(Environment.NewLine));
                }
                else if (chatItem.SelectedIndex >= 0)
                {
                    var prevChatItem = conversation[i - 1];
                    convFormatted.Append(prevChatItem.Options[chatItem.SelectedIndex].Caption).Append(Environment.NewLine);
                }                
            }

            var stxtConversation = view.FindControl("stxtConversation");
            stxtConversation.Data = convFormatted.ToString();            
        }
    }
}
