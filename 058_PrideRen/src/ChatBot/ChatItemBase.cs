using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen.ChatBot
{
    /// <summary>
    /// One chat message in either direction; which fields are filled decides its Type.
    /// </summary>
    public class ChatItemBase
    {
        public enum Commands
        {
            Void,
            NavigateArtefact,
            NavigateReport,
            NavigateGraphicView,
            NavigateBusinessFunction,
            Edit,
            Create,
            StartWorkflow,
            /// Commands of their own (new values): run an action on the instance, format the answer.
            ExecuteInstance = 8, Format = 9,
        }
        /// <summary>
        /// Derived from the filled fields in the Type getter, not stored.
        /// </summary>
        public enum ItemType // item type determines what is filled
        {
            Unknown,
            /// <summary>
            /// Contains text message in messageText
            /// </summary>
            TextMessage,
            /// <summary>
            /// Contains options in options list
            /// </summary>
            Options,
            /// <summary>
            /// Defines option selection: selectedIndex
            /// </summary>
            Selection,
            /// <summary>
            /// Reflects user request for system action
            /// </summary>
            Command
        }
        public enum OptionType
        {
            Option,
            Intent

        }
        public enum Owner
        {
            Unknown,
            Bot,
            User
        }

        protected Owner itemOwner;
        protected bool bPreprocessedIntent;
        protected Commands command = Commands.Void;
        protected string messageText = "";
        protected List<Option> options = new List<Option>();
        protected AlfaReference reference = AlfaReference.Empty;
        protected AlfaReference baseReference = AlfaReference.Empty;
        /// <summary>
        /// -1 means no selection; any value of 0 or more makes the item a Selection unless a
        /// command or options are set.
        /// </summary>
        protected int selectedIndex = -1;
        protected string id = "";
        protected string responseItemId = "";
        protected string tag = "";
        protected string className = "";
        protected string stereotypeName = "";
        protected string viewName = "";
        protected List<AuxiliaryInstruction> auxInstructions = new List<AuxiliaryInstruction>();

        public ChatItemBase(Owner anOwner)
        {
            itemOwner = anOwner;
        }
        public Owner ItemOwner => itemOwner;
        /// <summary>
        /// chat message body. use for TEXT_MESSAGEs only. 
        /// </summary>
        public string MessageText { get => messageText; set => messageText = value; }
        /// <summary>
        /// various options. use for OPTIONS_MESSAGE or BOT_RESPONSE types
        /// </summary>
        public List<Option> Options => options;
        /// <summary>
        /// use for matching command, along with SELECTION_MESSAGE or COMMAND_MESSAGE types
        /// </summary>
        public Commands Command { get => command; set => command = value; }
        /// <summary>
        /// use for COMMAND_MESSAGE
        /// </summary>
        public AlfaReference Reference { get => reference; set => reference = value; }
        /// <summary>
        /// use for navigate commands where the base context should be set, too
        /// </summary>
        public AlfaReference BaseReference { get => baseReference; set => baseReference = value; }
        /// <summary>
        /// use for storing any additional information. Used e.g. in connection to bot_instructions
        /// </summary>
        public string Tag { get => tag; set => tag = value; }
        /// <summary>
        /// internal ID used  for mapping replies to chat items
        /// </summary>
        public string Id { get => id; set => id = value; }
        /// <summary>
        /// stores id of a response item the user reacted upon
        /// </summary>
        public string ResponseItemId { get => responseItemId; set => responseItemId = value; }
        /// <summary>
        /// use for SELECTION_MESSAGE along with the command
        /// </summary>
        public int SelectedIndex { get => selectedIndex; set => selectedIndex = value; }
        /// <summary>
        /// Stores the name of the Alpha Class for which the user wants to create a new business object
        /// Is used during the creation of a new business object.
        /// </summary>
        public string ClassName { get => className; set => className = value; }
        /// <summary>
        /// Stores the name of the Alpha Stereotype for which the user wants to create a new business object
        /// Is used during the creation of a new business object.
        /// </summary>
        public string StereotypeName { get => stereotypeName; set => stereotypeName = value; }
        /// <summary>
        /// Stores the name of the Alpha App Link for navigation
        /// </summary>
        public string ViewName { get => viewName; set => viewName = value; }
        /// <summary>
        /// returns type of contained item
        /// </summary>
        public ItemType Type
        {
            // Fixed priority: command, then options, then selection, then text; for example an
            // item with a command and a message counts as a Command.
            get
            {
                var result = ItemType.Unknown; // will remain unknown, if no content found            
                if (command != Commands.Void) result = ItemType.Command;
                else if (options.Count > 0) result = ItemType.Options;
                else if (selectedIndex >= 0) result = ItemType.Selection;
                else if (!String.IsNullOrEmpty(messageText)) result = ItemType.TextMessage;
                return result;
            }
        }
        /// <summary>
        /// flag, if intent was already recognised and selection was set accordingly
        /// </summary>
        public bool PreprocessedIntent { get => bPreprocessedIntent; set => bPreprocessedIntent = value; }

        public List<AuxiliaryInstruction> AuxInstructions => auxInstructions;
        
        /// <summary>
        /// Text used for debugging: the type and owner, then the field that defines the type.
        /// </summary>
        public override string ToString()
        {
            string result = Type.ToString() + " " + itemOwner.ToString();

            switch (Type)
            {
                case ItemType.Command: result += (Environment.NewLine + command.ToString()); break;
                case ItemType.Selection: result += (Environment.NewLine + selectedIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                case ItemType.TextMessage: result += (Environment.NewLine + messageText); break;
                default: break;
            }

            return result;
        }

        /// <summary>
        /// true for the user item that opens a new session; such items are not shown in the feed
        /// </summary>
        public bool HideInFeed
        {
            get
            {
                bool result = false;
                // Matches the new-session message that ChatBotClient sends during Init.
                if (itemOwner == Owner.User && messageText == ChatBotClient.NewSessionMessage)
                    result = true;
                return result;
            }
        }

        public class Option
        {
            private OptionType type;
            private string caption = "";

            public Option(string aText, OptionType aType)
            {
                caption = aText;
                type = aType;
            }

            public OptionType Type { get => type; set => type = value; }
            public string Caption { get => caption; set => caption = value; }
        }
        /// <summary>
        /// checks, whether the intent to be evoked is visible by the profile assigned to the user accessing the bot
        /// </summary>
        /// <remarks>
        /// In case the bot function navigates to a certain page, that navigation might not work due to insufficient rights, 
        /// thus we check, whether the (function) appplink is available at all.
        /// </remarks>
        /// <param name="ms">current model source</param>
        /// <param name="aFuncName">business function name</param>
        /// <returns>true, if the function might be triggered, i.e. the profile allows the usage of the applink. otherwise - false</returns>
        public static bool IsBusinessFunctionAccessible(AlfaModelSource ms, string aFuncName)
        {
            bool result = false;

            // Without a user or a current profile the function always counts as not accessible.
            var curProfile = ms.User?.CurrentProfile;
            if (curProfile != null)
            {
                GPProject prj = ms.GPManager.MainRuntimeProject;
                if (prj.PersonalInfoTopic != null) // last chance: applink is accessible via the user's personal page
                {
                    for (int i = 0; i < prj.PersonalInfoTopic.Links.Count; i++)
                    {
                        GPAppLink appLink = prj.PersonalInfoTopic.Links[i] as GPAppLink;
                        if (appLink != null && appLink.AppLinkType == GPAppLinkType.BusinessFunction && appLink.BusinessFunction == aFuncName)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                if (!result)
                {
                    // A start page is searched for applinks; any other start item is treated as a
                    // start view and searched for view links.
                    GPStartPageBase sp = GPProject.GetStartPageByProfile(ms, curProfile, prj);
                    if (sp is GPStartPage sPage)
                    {
                        var linkValue = sPage.GetAllAppLinks().Find(x => x.AppLinkType == GPAppLinkType.BusinessFunction && x.BusinessFunction == aFuncName);
                        if (linkValue != null) result = true;
                    }
                    else
                    {
                        GPStartView sView = sp as GPStartView;
                        var viewLink = sView.GetAllViewLinkDefs().Find(x => x.LinkType == GuideViewLinkDef.Type.Application && x.AppLinkDestination == GPAppLinkType.BusinessFunction && x.ObjectName == aFuncName);
                        if (viewLink != null)
                            result = true;
                        else
                        for (int i = 0; i < curProfile.AllowedGuideViews.Count; i++)
                        {
                            string vwName = curProfile.AllowedGuideViews[i];
                            // The start view was already searched above, so it is skipped here.
                            if (vwName != sView.Name)
                            {
                                var view = ms.GPManager.MainRuntimeProject.GetViewByName(vwName);
                                if (view != null)
                                {
                                    viewLink = view.GetAllViewLinkDefs().Find(x => x.LinkType == GuideViewLinkDef.Type.Application && x.AppLinkDestination == GPAppLinkType.BusinessFunction && x.ObjectName == aFuncName);
                                    if (viewLink != null)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
