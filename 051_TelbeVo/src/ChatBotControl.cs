/*
 * A popup window that shows a chat bot conversation, with a message input, a send button and, when
 * speech is available, a microphone button. The constructor takes the application's chat bot
 * client and its conversation list. CreateInnerView stacks optional data-security info at the top,
 * the feed in the middle and a 30px prompt row at the bottom. The feed builders are static so
 * UpdateFeed can rebuild the feed without a control instance. It replaces the element whose id
 * comes from GetFeedId and asks the client object to rebind option handlers and scroll.
 * AddEmbededScripts creates the client ChatBot object and passes it the speech-to-voice settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrideRen;
using PrideRen.ChatBot;

using PrideRen.Html;
using QuanoLix;
using System.Globalization;
using AlfaCore;

namespace TelbeVo
{
    public class ChatBotControl : AutomatedPopupWindow
    {
        public const string WindowKey = "key_chat_bot_win";

        public static string JsVarName
        {
            get { return "js_chat_bot_popup"; }
        }

        /// <summary>
        /// Base tab index for option links in the feed. The prompt controls start 100 higher, at
        /// 10100.
        /// </summary>
        public static int OptTabIndex
        {
            get { return 10000; }
        }

        private string initialText;
        public string InitialText
        {
            get { return initialText; }
            set { initialText = value; }
        }

        ChatBotClient chatBot = null;
        List<IConversation> conv = null;

        public ChatBotControl(IContentProvider anOwner) : base(anOwner, AlfaGuiScheme.AutomatedWinSkinType.ChatBot)
        {
            chatBot = owner.App.ChatBot;

            AddClass("chat_bot_control");
            conv = chatBot.Conversations;
        }

        protected override void AddEmbededScripts()
        {
            string varN = GetJsVarName();
            // The script starts with a line break, constructs the client object, appends the base
            // class scripts, then sets the speech properties. The timeout is written as
            // VoiceInputTimeout times 1000, so 5 becomes 5000. The URL and key are written inside
            // double-quoted literals as they are.
            StringBuilder sb = new StringBuilder(Environment.NewLine + varN + "= new ChatBot(\"" + varN + "\",\"" + ID + "\");");
                                        
            sb.AppendLine(GetEmbededScripts());

            sb.AppendLine(Environment.NewLine + varN + ".Speech2VoiceUrl = \"" + owner.App.ChatBot.SpeechToVoiceURL + "\";");
            sb.AppendLine(Environment.NewLine + varN + ".Speech2VoiceSubsKey = \"" + owner.App.ChatBot.SpeechToVoiceSubscriptionKey+"\";");
            sb.AppendLine(Environment.NewLine + varN + ".Speech2VoiceTimeout = " + (owner.App.ChatBot.VoiceInputTimeout*1000).ToString(CultureInfo.InvariantCulture) + ";");
            string script = sb.ToString();
            owner.AddContentObject("", null, script);
        }

        protected override AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos()
        {
            AlfaGuiScheme gui = owner.ModelSource.GuiScheme;
            AlfaGuiScheme.AutomatedHelpWindowPos aiwp = gui.GetAutWinPos(AutomatedHelpOwner.Default);
            return aiwp;
        }

        protected override string GetCaptionText()
        {
            return "AlfaBot";
        }

        protected override string GetId()
        {
            return "_chat_bot_popup";
        }

        /// <summary>
        /// Fixed id shared by the feed div in CreateInnerView and the replacement in UpdateFeed.
        /// </summary>
        protected static string GetFeedId()
        {
            return "_chat_bot_popup_feed";
        }

        public override string GetJsVarName()
        {
            return JsVarName;
        }

        protected override string GetWindowKey()
        {
            return WindowKey;
        }

        protected override void CreateInnerView(GenericControl aViewParent)
        {
            aViewParent.AddClass("cb_main");
            // When data-security info exists for this use case, its control takes the top and the
            // feed starts 60px down. Otherwise the feed starts at 0px. The feed's bottom stays
            // 30px to leave room for the prompt row.
            int topOffset = 0;
            ThirdPartyServiceDataSecurityInfo info = ThirdPartyServiceDataSecurityInfo.ReadFromDb(owner.ModelSource, ThirdPartyServiceDataSecurityInfo.UseCaseType.AlfaBot);
            if (info != null)
            {
                topOffset = 60;
                ThirdPartyServiceDataSecurityInfoControl chatBotInfoControl = new ThirdPartyServiceDataSecurityInfoControl(owner, info);
                chatBotInfoControl.CreateContent(true);
                aViewParent.Controls.Add(chatBotInfoControl);
            }
           


            GenericControl chatFeedDiv = aViewParent.CreateControl("div");
            chatFeedDiv.ID = GetFeedId();
            chatFeedDiv.AddClass("cb_feed_div");
            chatFeedDiv.Style["top"] = topOffset.ToString(CultureInfo.InvariantCulture) + "px";
            chatFeedDiv.Style["bottom"] = "30px";
            chatFeedDiv.Style["left"] = "0px";
            chatFeedDiv.Style["right"] = "0px";
            GenericControl feedTable = CreateFeedTable(owner, conv);
            chatFeedDiv.Controls.Add(feedTable);

            string promptId = "prompt" + this.ID;


            GenericControl promptDiv = aViewParent.CreateControl("div");
            promptDiv.AddClass("cb_promt_div");
            promptDiv.ID = promptId;
            promptDiv.Style["left"] = "0px";
            promptDiv.Style["right"] = "0px";
            promptDiv.Style["bottom"] = "0px";
            promptDiv.Style["height"] = "30px";

            GenericControl inputFrame = promptDiv.CreateControl("div");
            inputFrame.AddClass("cb_input_frame");

            // Speech needs both the owner's text-to-speech flag and the client's speech-to-text
            // support. The input frame's right edge leaves 60px for two buttons or 30px for the
            // send button alone.
            bool bUseSpeech = owner.Text2SpeechEnabled && chatBot.CanUseSpeech2Text;
            inputFrame.Style["right"] = bUseSpeech ? "60px" : "30px"; 

            // The edit takes 10100, and the buttons get the next index, 10101.
            int nTabInd = OptTabIndex + 100;
            Edit edFreeText = new Edit(aViewParent.Owner);
            inputFrame.Controls.Add(edFreeText);
            edFreeText.ID = promptId + "_edt";
            edFreeText.Placeholder = Tr.Translate("Type a message");
            edFreeText.Text = initialText;
            edFreeText.CreateContent(true);
            edFreeText.SetTabIndexAttribute(nTabInd++);
            
            GenericControl btnDiv = promptDiv.CreateControl("div");
            btnDiv.AddClass("cb_btn_cnt");

            GenericControl mBtn = null;
            GenericControl mImg = null;

            if (bUseSpeech)
            {
                mBtn = btnDiv.CreateControl("div");//Microphone
                mBtn.AddClass("cb_btn");
                mBtn.SetTabIndexAttribute(nTabInd);
                mImg = mBtn.CreateControl("img");
                mImg.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("Microphone", AlfaIconType.Small);
                
            }

            // The send button is always created, and _snd marks it for the client script.
            mBtn = btnDiv.CreateControl("div");
            mBtn.AddClass("cb_btn");
            mBtn.SetTabIndexAttribute(nTabInd);
            mImg = mBtn.CreateControl("img");
            mImg.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("AlfaBotSend", AlfaIconType.Small);
            mBtn.Attributes["_snd"] = "true";
            
        }

        /// <summary>
        /// Walks every item of every conversation in order and skips items flagged HideInFeed. The
        /// last flag is true only for the final item of the final conversation. An empty list gives
        /// an empty table.
        /// </summary>
        public static GenericControl CreateFeedTable(IContentProvider anOwner, List<IConversation> conv)
        {
            GenericControl mainTable = new GenericControl(anOwner, "table");
            if (conv.Count > 0)
            {
                for (int i = 0; i < conv.Count; i++)
                {
                    IConversation crcv = conv[i];
                    for (int j = 0; j < crcv.Count; j++)
                    {
                        ChatItemBase item = crcv[j];
                        if(item.HideInFeed == false)
                            CreateChatItem(mainTable, item, i == conv.Count-1 && j == crcv.Count - 1);
                    }
                    
                }
            }
            return mainTable;
        }

        /// <summary>
        /// One feed row per item, marked ci plus either ci_usr for user items or ci_bot otherwise.
        /// The inner table gets up to three rows: the message text if not empty, the chosen option
        /// if SelectedIndex is not -1, and the option list if any.
        /// </summary>
        private static void CreateChatItem(GenericControl mainTable, ChatItemBase item, bool bLast)
        {
           
            GenericControl feedRow = mainTable.CreateControl("tr");
            GenericControl feedCell = feedRow.CreateControl("td");
            feedCell.Attributes["ci"] = "";
            string usrOrBot = item.ItemOwner == ChatItemBase.Owner.User ? "ci_usr" : "ci_bot";
            
            feedCell.Attributes[usrOrBot] = "";

            GenericControl conteinerDiv = feedCell.CreateControl("div");
            GenericControl internalDiv = conteinerDiv.CreateControl("table");

            int nTabInd = OptTabIndex;

            GenericControl internalFeedCell = null;
            

            
            if (string.IsNullOrEmpty(item.MessageText) == false)
            {
                internalFeedCell = CreateCellForEnty(internalDiv);
                internalFeedCell.InnerText = item.MessageText;
            }

            if (item.SelectedIndex != -1)
            {
                internalFeedCell = CreateCellForEnty(internalDiv);
                // Shown one-based, so SelectedIndex 0 displays "1".
                internalFeedCell.InnerText = (item.SelectedIndex+1).ToString(CultureInfo.InvariantCulture);
            }
            
            if (item.Options.Count > 0)
            {
                internalFeedCell = CreateCellForEnty(internalDiv);
                GenericControl optionTable = internalFeedCell.CreateControl("table");
                optionTable.AddClass("cb_sel_table");
                
                // Each link carries its option index in sel_ind and the item's id in item_id. Its
                // cell is marked _opt or _int by option type, and other types get no mark. Tab
                // indices restart at 10000 for every item.
                for (int k = 0; k < item.Options.Count; k++)
                {
                    ChatItemBase.Option currOption = item.Options[k];
                    GenericControl optionRow = optionTable.CreateControl("tr");
                    GenericControl optionCell = optionRow.CreateControl("td");
                    GenericControl selectDiv = optionCell.CreateControl("span");
                    selectDiv.AddClass("cb_sel_link");
                    switch (currOption.Type)
                    {
                        case ChatItemBase.OptionType.Option:
                            optionCell.Attributes["_opt"] = "";
                            break;
                        case ChatItemBase.OptionType.Intent:
                            optionCell.Attributes["_int"] = "";
                            break;
                    }
                    selectDiv.Attributes["sel_ind"] = k.ToString(CultureInfo.InvariantCulture);
                    selectDiv.Attributes["item_id"] = item.Id;
                    selectDiv.InnerText = currOption.Caption;
                    selectDiv.SetTabIndexAttribute(nTabInd++);
                }

            }
            
        }

        private static GenericControl CreateCellForEnty(GenericControl aParentTable)
        {
           
            GenericControl tcr = aParentTable.CreateControl("tr");
            GenericControl tc = tcr.CreateControl("td");

            return tc;
        }
        

        /// <summary>
        /// Sends the rebuilt table to replace the feed element, then a script that rebinds option
        /// handlers and adjusts scrolling.
        /// </summary>
        public static void UpdateFeed(IContentProvider anOwner, ChatBotClient bot)
        {
            GenericControl feedTable = CreateFeedTable(anOwner, bot.Conversations);
            anOwner.AddContentObject(GetFeedId(), feedTable, "");
            anOwner.AddContentObject("", null, JsVarName + ".AsssignHandlersToOptions();"+JsVarName+ ".AdjustScroll()");
        }
    }
}
