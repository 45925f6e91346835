using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.Voice;
using MibeNor;

namespace PrideRen.ChatBot
{
    /// <summary>
    /// A runtime presentation object to communicate with chat bot service
    /// </summary>
    /// <remarks>
    /// The bot communication channel is a separate object to support isomorphic data exchange between bot runtime and client
    /// </remarks>
    public class ChatBotClient : AlfaPresentationObject
    {
        public const string CtrlId = "_chat_bot_popup";

        public const string MsgAttrName = "message";

        /// <summary>
        /// Sent as the first message of each session; such user items are hidden from the feed.
        /// </summary>
        public const string NewSessionMessage = "_start_session_";

        public const string ActionButtonName = "_chat_bot_popup";
        public const string ObjectViewTab = "_chat_bot_objviewtab";
        public const string WizardStep = "_chat_bot_wizardstep";
        public const string FacetedSearchView = "FacetedAlfaBotSearch";

        #region Private Variables
        /// <summary>
        /// Null until Init succeeds, and also when the handler is missing or inactive;
        /// IsInitialized reflects this.
        /// </summary>
        private IChatBot bot;
        private bool bHasBeenInitialised;
        private List<IConversation> conversations = new List<IConversation>();
        #endregion

        #region Constructor
        /// <summary>
        /// Standard constructor
        /// </summary> 
        public ChatBotClient(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            Id = CtrlId;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Provides access to the hostinit status of the object
        /// </summary>
        public bool IsInitialized
        {
            get 
            {
                return bot != null;
            }
        }

        /// <summary>
        /// checks, whether the speech to text service URL from configuration is present. 
        /// </summary>
        public bool CanUseSpeech2Text
        {
            get
            {
                return !string.IsNullOrEmpty(SpeechToVoiceURL);
            }
        }

        public IChatBot Bot
        {
            get
            {
                return bot;
            }
        }

        /// <summary>
        /// Adds the bot's current conversation when it differs from the last one kept, so the list
        /// holds each conversation once in a row; throws if the bot is null.
        /// </summary>
        public List<IConversation> Conversations
        {
            get
            {
                IConversation conv = bot.GetCoversation();
                bool bHasChanged = false;
                if (conversations.Count > 0)
                {
                    IConversation lastItemInConversation = conversations[conversations.Count - 1];
                    bHasChanged = conv != lastItemInConversation;
                }
                else bHasChanged = true;

                if (bHasChanged) conversations.Add(conv);

                return conversations;
            }
        }

        /// <summary>
        /// provides access to the service endpoint URL used for speech to text conversions
        /// </summary>
        public string SpeechToVoiceURL
        {
            get
            {
                string result = "";

                var usage = GetVoiceUsage();
                if (usage != null && usage.Defined)
                    result = usage.Url;

                return result;
            }
        }
        /// <summary>
        /// provides access to the service subscription key to enable protected API usage
        /// </summary>
        public string SpeechToVoiceSubscriptionKey
        {
            get
            {
                string result = "";
                var usage = GetVoiceUsage();
                if (usage != null && usage.Defined)
                    result = usage.SubsciptionKey;

                return result;
            }
        }

        /// <summary>
        /// -1 when no chat bot voice usage is defined.
        /// </summary>
        public int VoiceInputTimeout
        {
            get
            {
                int result = -1;
                var usage = GetVoiceUsage();
                if (usage != null && usage.Defined)
                    result = usage.Timeout;

                return result;
            }
        }

        /// <summary>
        /// Creates a new runtime object when the entire solution is about to appear and the application handler is available,
        /// so the plugin will be installed
        /// </summary>
        /// <param name="ms">The model source to creat the runtime object</param>
        /// <returns>ChatBotClient plugin instance</returns>
        public static ChatBotClient Create(AlfaModelSource ms)
        {
            AlfaViewDef vDef = new AlfaViewDef
            {
                Name = "ChatBotClientRuntimeViewDef"
            };
            AlfaControlDef cDef = new AlfaControlDef()
            {
                Type = "Presentation",
                SubType = "ChatBot"
            };
            vDef.Controls.Add(cDef);

            var vw = new AlfaView(ms, vDef, "chatBotClientRuntimeView");
            var ctrl = new AlfaControl(vw, cDef, ChatBotClient.CtrlId);

            vw.Controls.Add(ctrl);

            var po = new ChatBotClient(vw, ctrl);
            ctrl.PresentationObject = po;

            return po;
        }

        /// <summary>
        /// Check if the event is supposed to be sent to Chat Bot object
        /// </summary>
        /// <param name="ev">The event to check if the event is supported by the Bot object</param>
        /// <returns>true if the event is supposed to be sent to bot object, otherwise - false</returns>
        public static bool IsChatBotEvent(PresentationEvent ev)
        {
            return !String.IsNullOrEmpty(ev.XmlAttributes["chat_bot"]);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The flag is set before creating the bot, so a failed creation is not retried until
        /// Reset.
        /// </summary>
        public override void Init()
        {
            // Don't init it on the session start.
            // Only after it is used the first time, so at the command-time
            if (!bHasBeenInitialised)
            {
                bHasBeenInitialised = true;
                try
                {
                    bot = this.CreateChatBotManager();
                    if (bot != null)
                        SendTextMessageRequest(NewSessionMessage);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.System, "Unable to create chat bot object.", ex, false);
                }
            }
        }

        /// <summary>
        /// Clears the flag so Init creates a new bot and a new session.
        /// </summary>
        public void Reset()
        {
            bHasBeenInitialised = false;
            Init();
        }

        #endregion 

        #region Protected Members

        protected IChatBot CreateChatBotManager()
        {
            IChatBot conv = null;

            var extManager = new AlfaExtensionManager(ms);
            extManager.ReadXml();

            // The bot comes from an extension handler read from the extension configuration.
            conv = extManager.CreateCodeHandler<IChatBot>(
                     AlfaExtensions.AlfaInDev,
                     "SolutionManagerHandler",
                     "ChatBotManager");

            // null if the handler can't be created for whichever reason
            // or explicitly deactivated by the bool property
            if (conv != null && !conv.IsActive())
                conv = null;

            return conv;
        }
        /// <summary>
        ///    Check if the voice usage part is configured in presentation habdler and voice usage is defined
        /// </summary>
        /// <returns>The defined VoiceSupportManager.VoiceUsage instance; otherwise - null</returns>
        private VoiceSupportManager.VoiceUsage GetVoiceUsage()
        {
            VoiceSupportManager.VoiceUsage result = null;
            if (ms.VoiceSupportManager != null)
            {
                // Check if the chat bot voice usage is defined
                VoiceSupportManager.VoiceUsage defUsage = ms.VoiceSupportManager.GetUsage(VoiceSupportManager.UsageType.CHAT_BOT);
                if (defUsage != null && defUsage.Defined)
                    result = defUsage;
            }
            return result;
        }

        /// <summary>
        /// Processes actionbutton command
        /// </summary>
        /// <param name="ev">A PreentationEvent that should be processed</param>
        /// <returns>returns the chat bot response</returns>
        public ChatBotResponseForWeb ExecuteCommand(PresentationEvent ev)
        {
            ChatBotResponseForWeb result = null;

            ChatItemBase response = null; // we obtain a chat item initially, than convert it to the result
            
            string userMsg = ev.XmlAttributes[MsgAttrName];
            if (!string.IsNullOrEmpty(userMsg)) // send message to the bot
                response = SendTextMessageRequest(userMsg);
            else // selection
            {
                // Without a message, sel_index must hold an integer; a missing or non-numeric
                // value throws.
                int index = Int32.Parse(ev.XmlAttributes["sel_index"]);
                // A negative index sends nothing and gives a Void response.
                if (index > -1)
                {
                    ChatItemBase selectionItem = bot.CreateChatItem(ChatItemBase.Owner.User);
                    selectionItem.SelectedIndex = index;
                    // Ties the selection to the bot item it answers.
                    selectionItem.ResponseItemId = ev.XmlAttributes["item_id"];
                    response = bot.Request(selectionItem);
                }
            }
            // process the response
            if (response != null)
            {
                if (response.Type == ChatItemBase.ItemType.Command)
                {
                    switch (response.Command)
                    {
                        case ChatItemBase.Commands.NavigateArtefact:
                        case ChatItemBase.Commands.NavigateReport:
                        case ChatItemBase.Commands.NavigateGraphicView:
                            result = new ChatBotResponseForWeb(response.Command, response.Reference);
                            // The base reference is copied only when set, so it otherwise stays
                            // Empty.
                            if (!AlfaReference.IsNullOrEmpty(response.BaseReference))
                                result.BaseReference = response.BaseReference;
                            break;
                        case ChatItemBase.Commands.Edit:
                            result = new ChatBotResponseForWeb(ChatItemBase.Commands.Edit, response.Reference);
                            break;
                        case ChatItemBase.Commands.Create:
                            result = new ChatBotResponseForWeb(ChatItemBase.Commands.Create);
                            result.ClassName = response.ClassName;
                            result.StereotypeName = response.StereotypeName;
                            break;
                        case ChatItemBase.Commands.StartWorkflow:
                            result = new ChatBotResponseForWeb(ChatItemBase.Commands.StartWorkflow);
                            result.ClassName = response.ClassName;
                            result.StereotypeName = response.StereotypeName;
                            result.ViewName = response.ViewName;
                            result.BaseReference = response.BaseReference;
                            // Adds true when the tag is NEW, ignoring case; a null Tag would throw
                            // here.
                            result["WorkflowObject"] = response.Tag.Equals("NEW",StringComparison.InvariantCultureIgnoreCase);
                            break;
                    }
                    if (result != null)
                    {
                        // Applied after the switch, so ViewName is set for every command kind, not
                        // only StartWorkflow.
                        result.ViewName = response.ViewName;
                        result.AuxInstructions = response.AuxInstructions;
                    }
                }
                else result = new ChatBotResponseForWeb(ChatItemBase.Commands.Void);
            }
            else result = new ChatBotResponseForWeb(ChatItemBase.Commands.Void);

            return result;
        }
        /// <summary>
        /// Sends a text message to bot
        /// </summary>
        /// <param name="aMsg">message to be sent</param>
        /// <returns>bot response</returns>
        public ChatItemBase SendTextMessageRequest(string aMsg)
        {
            // Requires an initialised bot; throws when the bot is null.
            ChatItemBase result;
            // convert message into chat item
            var item = bot.CreateChatItem(ChatItemBase.Owner.User);
            item.MessageText = aMsg;
            result = bot.Request(item);
            return result;
        }

        public static AlfaReference GetReportBaseReference(PresentationEvent ev)
        {
            AlfaReference result = AlfaReference.Empty;
            // Only a chat present button supplies a base reference; otherwise Empty.
            if (ev.ActionInfo?.Operation == ButtonOperation.ChatPresent) // corresponding report button
                result = ev.Sender.BaseReference;
            return result;
        }

        public static void SaveCreationOptionToDB(AlfaModelSource ms, FacetedSearch.AdHocReportsHandling aCreationOption)
        {
            // Stored per user name under the ChatBotClient section.
            ms.POConfigurationManager.WriteToDB(ms.User.Name, "ChatBotClient", "AdHocReportingMode", aCreationOption.ToString());
        }
        public static FacetedSearch.AdHocReportsHandling ReadCreationOptionFromDB(AlfaModelSource ms)
        {
            string creDefinition = ms.POConfigurationManager.ReadFromDB(ms.User.Name, "ChatBotClient", "AdHocReportingMode");

            FacetedSearch.AdHocReportsHandling result = FacetedSearch.AdHocReportsHandling.None;
            // An unreadable or missing value leaves None, because TryParse writes the default on
            // failure.
            Enum.TryParse<FacetedSearch.AdHocReportsHandling>(creDefinition, true, out result);

            return result;
        }
        #endregion
    }
}
