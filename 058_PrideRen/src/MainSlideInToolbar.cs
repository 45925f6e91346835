/*
 * Groups the slide-in toolbar's buttons into sections keyed by section type, and remembers popup
 * window rectangles by window id. The constructor creates an empty section for each of the
 * seventeen enum values, so GetSection works for any defined type. Each Add method first clears
 * its own section. It then adds a button, one per secondary view in the SecondaryViews case,
 * except when the record tool is inactive. Each new button gets a fresh id from the shared
 * counter, a translated caption, a picture from the model source's GUI scheme, and a
 * ButtonCommands string as its Name. A clicked button is found again by id through GetButtonById.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using AlfaCore;
using QuanoLix;


namespace PrideRen
{
    public class MainSlideInToolbar : Dictionary<MainSlideInToolbar.SectionType, MainSlideInToolbar.Section>
    {
        /// <summary>
        /// The first thirteen members take the implicit values 0 to 12, so the explicit 13 to 16
        /// continue the sequence without gaps or duplicates.
        /// </summary>
        public enum SectionType
        {
            ChatBot,
            ExternalVirtualAgent,
            HelpAssistanst,
            SecondaryViews,
            Notifications,
            HelpBot,
            FeedbackBot,
            BroadcastMessage,
            EventFeedback,
            CheckFeedbackObject,
            MyLastEventFeedbackBot,
            RecordGuidedNavFlow,
            PlayGuidedNavFlow,
            /// Sections of their own that the slide-in control creates and switches on (new values).
            ContentBrowser = 13, Evaluation = 14, HotActions = 15, ReportsPool = 16,
        }

        /// <summary>
        /// Remembered rectangle for one popup window, stored in popupWindowsSettings under its
        /// WinId. Rect stays Rectangle.Empty until a value is set.
        /// </summary>
        public class PopupWindowClientSettings
        {
            private string winId = "";
            private Rectangle rect = Rectangle.Empty;

            public PopupWindowClientSettings()
            {
            }

            public string WinId
            {
                get { return winId; }
                set { winId = value; }
            }

            public Rectangle Rect
            {
                get { return rect; }
                set { rect = value; }
            }
        }

        /// <summary>
        /// Ordered button list for one section. The type is fixed at construction and is read-only
        /// afterwards. The order of the list is the order that GetButtonPosForSlideInTab counts in.
        /// </summary>
        public class Section : List<AlfaButton>
        {
            private SectionType type = SectionType.Notifications;

            public Section(SectionType aType)
            {
                type = aType;
            }

            public SectionType Type
            {
                get { return type; }
            }
        }

        /// <summary>
        /// Command strings written into each button's Name, so a button's purpose can be recognised
        /// from its Name alone.
        /// </summary>
        public class ButtonCommands
        {
            public const string ShowChatBot = "chat_bot";
            public const string ShowExternalVirtualAgent = "ext_v_agent";
            public const string ShowHelpBot = "help_bot";
            public const string ShowFeedbackBot = "feedback_bot";
            public const string ShowMyLastEventFeedbackBot = "my_last_event_feedback";
            public const string ShowHelpAssistant = "help_ass";
            public const string ShowBroadcastMessage = "broadcast_msg";
            public const string ShowSecondaryView = "sec_view";
            public const string ShowEventFeedback = "event_feedback";
            public const string ShowFeedbackForObject = "check_feedback_object";

            public const string ShowGuidedNavRecord = "record_guidedNavFlow";
            public const string ShowGuidedNavPlay = "play_guidedNavFlow";
        }

        /// <summary>
        /// Taken from the app at construction. Its GuiScheme supplies the button pictures, and its
        /// UserActivityTracking decides whether the record tool is added.
        /// </summary>
        private AlfaModelSource ms = null;
        private AlfaPresentationApp app = null;

        /// <summary>
        /// Shared by every section and never reset, not even by ClearButtons, so ids stay unique
        /// for the lifetime of this object.
        /// </summary>
        private int btnIdCounter = 0;

        /// <summary>
        /// Popup rectangles by window id. Entries are added or updated by SetPopupWindowRect and
        /// are never removed here.
        /// </summary>
        private Dictionary<string, PopupWindowClientSettings> popupWindowsSettings = new Dictionary<string, PopupWindowClientSettings>();

        /// <summary>
        /// anApp must not be null, because its ModelSource is read at once. Dictionary.Add throws
        /// on a duplicate key, so each section type must be added exactly once.
        /// </summary>
        public MainSlideInToolbar(AlfaPresentationApp anApp)
        {
            app = anApp;
            ms = anApp.ModelSource;

            Section sect = new Section(SectionType.ChatBot);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.ExternalVirtualAgent);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.HelpBot);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.FeedbackBot);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.HelpAssistanst);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.SecondaryViews);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.Notifications);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.EventFeedback);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.CheckFeedbackObject);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.BroadcastMessage);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.MyLastEventFeedbackBot);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.RecordGuidedNavFlow);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.PlayGuidedNavFlow);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.ContentBrowser);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.Evaluation);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.HotActions);
            this.Add(sect.Type, sect);

            sect = new Section(SectionType.ReportsPool);
            this.Add(sect.Type, sect);
        }

        /// <summary>
        /// Stops at the first section holding at least one button; returns false only when every
        /// section is empty.
        /// </summary>
        public bool HasButtons()
        {
            Boolean res = false;

            foreach (Section sect in this.Values)
            {
                if (sect.Count > 0)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Counts the SecondaryViews and Notifications sections as one run, secondary views first.
        /// For example, with 3 secondary view buttons the second notification button gets 1 + 3 =
        /// 4. A button in neither section gives -1.
        /// </summary>
        public int GetButtonPosForSlideInTab(AlfaButton aBtn)
        {
            int res = -1;

            Section sect = this.GetSection(SectionType.SecondaryViews);
            int iPos1 = sect.IndexOf(aBtn);
            if (iPos1 < 0)
            {
                int cnt1 = sect.Count;
                sect = this.GetSection(SectionType.Notifications);
                int iPos2 = sect.IndexOf(aBtn);
                if (iPos2 >= 0)
                    res = iPos2 + cnt1;
            }
            else
            {
                // in secondaryViews section
                res = iPos1;
            }
            return res;
        }

        public string CreateBtnId()
        {
            // Post-increment makes the first id "b_0", then "b_1", and so on. The invariant
            // culture formats the number the same way under any locale.
            return "b_" + (btnIdCounter++).ToString(CultureInfo.InvariantCulture);
        }

        public Section GetSection(SectionType aType)
        {
            // The indexer throws KeyNotFoundException for a type that has no section. Since the
            // constructor adds every defined type, only undefined enum values fail here.
            Section sect = this[aType];
            return sect;
        }

        public void ClearSection(SectionType aType)
        {
            Section sect = this.GetSection(aType);
            sect.Clear();
        }

        /// <summary>
        /// Clearing first keeps at most one chat bot button. Calling this again replaces the
        /// button, and the replacement gets a new id.
        /// </summary>
        public void AddChatBotButton()
        {
            Section sect = this.GetSection(SectionType.ChatBot);
            sect.Clear();

            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.ChatBotSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Show AlfaBot.");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowChatBot;
            sect.Add(btn);
        }

        public void AddExternalVirtualAgent()
        {
            Section sect = this.GetSection(SectionType.ExternalVirtualAgent);
            sect.Clear();

            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.ExternalVirtualAgentSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Show External Virtual Agent.");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowExternalVirtualAgent;
            sect.Add(btn);
        }


        /// <summary>
        /// Showing rebuilds the button through AddHelpBotButton, so it gets a new id each time.
        /// Hiding empties the section.
        /// </summary>
        public void ShowHideHelpBotButton(bool bVisible)
        {
            if (bVisible)
            {
                this.AddHelpBotButton();
            }
            else
            {
                Section sect = this.GetSection(SectionType.HelpBot);
                sect.Clear();
            }
        }

        public void ShowHideFeedbackBotButton(bool bVisible)
        {
            if (bVisible)
            {
                this.AddFeedbackBotButton();
            }
            else
            {
                Section sect = this.GetSection(SectionType.FeedbackBot);
                sect.Clear();
            }
        }

        /// <summary>
        /// The button exists only while the bot has current data. Its Tag is "true" when the
        /// current view name differs from the Tag1 of the button already there, or when there is no
        /// button. For example, a first call for view A gives "true", a repeat for A gives "false",
        /// and a later call for B gives "true".
        /// </summary>
        public void ShowHideFeedbackObjectBotButton(FeedbackSameObjectBot.CheckFeedbackObjectBotClient bot)
        {
            if (bot != null && bot.CurrentData != null && bot.CurrentData.Count > 0)
            {
                Section sect = this.GetSection(SectionType.CheckFeedbackObject);
                string prevStr = "";
                if (sect != null && sect.Count > 0)
                    prevStr = (string)sect[0].Tag1;
                if (prevStr != bot.CurrentViewName)
                    this.AddCheckFeedbackForObject(bot.CurrentViewName, "true");
                else
                    this.AddCheckFeedbackForObject(bot.CurrentViewName, "false");

            }
            else
            {
                Section sect = this.GetSection(SectionType.CheckFeedbackObject);
                sect.Clear();
            }
        }

        /// <summary>
        /// Same show-or-clear pattern as the bot buttons. Showing replaces any existing broadcast
        /// button with a new one.
        /// </summary>
        public void ShowHideBroadcastMessageButton(bool bShow)
        {
            if (bShow)
                this.AddBroadcastMessageButton();
            else
            {
                Section sect = this.GetSection(SectionType.BroadcastMessage);
                sect.Clear();
            }
        }


        public void AddHelpBotButton()
        {
            Section sect = this.GetSection(SectionType.HelpBot);
            sect.Clear();

            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.HelpBotSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Show FAQ Bot.");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowHelpBot;
            btn.Tag = "true";
            sect.Add(btn);
        }

        public void AddFeedbackBotButton()
        {
            Section sect = this.GetSection(SectionType.FeedbackBot);
            sect.Clear();

            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.FeedbackBotSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Show Feedback Bot.");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowFeedbackBot;
            sect.Add(btn);
        }

        public void AddMyLastEventFeedbackBotButton()
        {
            Section sect = this.GetSection(SectionType.MyLastEventFeedbackBot);
            sect.Clear();

            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.MyLastEventFeedbackBotSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Show My Last Event Feedback.");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowMyLastEventFeedbackBot;
            sect.Add(btn);
        }


        /// <summary>
        /// Only one help assistant button exists at a time, so a call with a new key replaces the
        /// button made for the old key.
        /// </summary>
        public void AddHelpAssistantButton(String anEntyKey)
        {
            Section sect = this.GetSection(SectionType.HelpAssistanst);
            sect.Clear();
            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.AssistantSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Show Help Assistant.");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowHelpAssistant;
            btn.ApplyTo = anEntyKey;
            sect.Add(btn);
        }

        public void AddBroadcastMessageButton()
        {
            Section sect = this.GetSection(SectionType.BroadcastMessage);
            sect.Clear();

            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.BroadcastMessageSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Show Broadcasted Message.");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowBroadcastMessage;
            sect.Add(btn);
        }

        /// <summary>
        /// The picture comes from the event feedback window skin. If the scheme has no such skin,
        /// the button is still added, just without a picture.
        /// </summary>
        public void AddEventFeedback()
        {
            Section sect = this.GetSection(SectionType.EventFeedback);
            sect.Clear();

            AlfaButton btn = new AlfaButton();

            string pic = "";
            AlfaGuiScheme gs = ms.GuiScheme;
            AlfaGuiScheme.AutomatedHelpWindowSkin asAlert = gs.GetWinSkin(AlfaGuiScheme.AutomatedWinSkinType.EventFeedback);
            if (asAlert != null)
                pic = asAlert.ButtonPicture;

            btn.Picture = pic;
            btn.Caption = Tr.Translate("Event Feedback");
            btn.Id = CreateBtnId();
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowEventFeedback;
            btn.Tag = "true";
            sect.Add(btn);

        }

        /// <summary>
        /// Tag carries the autoShow string and Tag1 the view name. ShowHideFeedbackObjectBotButton
        /// reads the view name back to choose autoShow on its next call.
        /// </summary>
        public void AddCheckFeedbackForObject(string currentViewName, string autoShow = "true")
        {
            Section sect = this.GetSection(SectionType.CheckFeedbackObject);
            sect.Clear();

            AlfaButton btn = new AlfaButton();

            string pic = "";
            AlfaGuiScheme gs = ms.GuiScheme;
            AlfaGuiScheme.AutomatedHelpWindowSkin asAlert = gs.GetWinSkin(AlfaGuiScheme.AutomatedWinSkinType.CheckFeedbackObject);
            if (asAlert != null)
                pic = asAlert.ButtonPicture;

            btn.Picture = pic;
            btn.Caption = Tr.Translate("Feedback for Current View") ;
            btn.Id = CreateBtnId();
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowFeedbackForObject;
            btn.Tag = autoShow;
            btn.Tag1 = currentViewName;
            sect.Add(btn);

        }

        /// <summary>
        /// Adds one button per secondary view, in the view's order. Auto-shown views are stacked:
        /// each takes the running offset as AddToTop, and the offset then grows by that view's
        /// height plus 30, while other views get 0. For example, auto-shown heights 100 and 200
        /// give offsets 0 and 130.
        /// </summary>
        public void AddSecondaryViews(AlfaView aView)
        {
            Section sect = this.GetSection(SectionType.SecondaryViews);
            sect.Clear();
            int autoShowCount = 0;
            foreach (SecondaryView secv in aView.SecondaryViews)
            {
                AlfaButton btn = new AlfaButton();
                btn.Picture = GetSecondaryViewButtonImageName(secv);
                btn.Caption = Tr.TranslateMM(secv.SecondaryViewDefDef.Caption);
                btn.Id = CreateBtnId();
                btn.Name = MainSlideInToolbar.ButtonCommands.ShowSecondaryView;
                secv.AddToTop = 0;
                if (secv.SecondaryViewDefDef.AutoShow)
                {
                    secv.AddToTop = autoShowCount;
                    autoShowCount += secv.SecondaryViewDefDef.Height + 30;
                }
                // ResetSecondaryViews later reads the secondary view back from each of these
                // buttons through SecondaryView.GetFromButton.
                SecondaryView.AssignToButton(btn, secv);
                sect.Add(btn);
            }
        }

        /// <summary>
        /// The section is emptied before the recording check. Calling this after recording has
        /// stopped therefore removes the button.
        /// </summary>
        public void AddGuidedNavRecordTool()
        {
            Section sect = this.GetSection(SectionType.RecordGuidedNavFlow);
            sect.Clear();

            if (!ms.UserActivityTracking.HappyFlowRecording)
                return; // record tool not active

            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.GuidedNavigationSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Recording Guided Navigation Flow");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowGuidedNavRecord;

            sect.Add(btn);
        }


        /// <summary>
        /// Unlike the record tool, this adds its button without any check.
        /// </summary>
        public void AddGuidedNavPlayTool()
        {
            Section sect = this.GetSection(SectionType.PlayGuidedNavFlow);
            sect.Clear();

            AlfaButton btn = new AlfaButton();
            btn.Picture = ms.GuiScheme.GuidedNavigationSkin.ButtonPicture;
            btn.Id = CreateBtnId();
            btn.Caption = Tr.Translate("Playing Guided Navigation...");
            btn.Name = MainSlideInToolbar.ButtonCommands.ShowGuidedNavPlay;

            sect.Add(btn);
        }

        /// <summary>
        /// Sets View to null on the secondary view behind each button but keeps the buttons. Every
        /// button in this section is expected to carry a secondary view, as those from
        /// AddSecondaryViews do.
        /// </summary>
        public void ResetSecondaryViews()
        {
            Section sect = this.GetSection(SectionType.SecondaryViews);
            foreach (AlfaButton btn in sect)
            {
                SecondaryView secV = SecondaryView.GetFromButton(btn);
                secV.View = null;
            }
        }

        public void ResetMyLastEventFeedback()
        {
        }

        public void ResetEventFeedback()
        {
        }

        public void ResetFeedbackForObject()
        {
        }

        /// <summary>
        /// Looks up the skin by the definition's role in the primary view's GUI scheme. Returns ""
        /// when no skin matches.
        /// </summary>
        public static string GetSecondaryViewButtonImageName(SecondaryView aSecView)
        {
            string res = "";
            AlfaGuiScheme gs = aSecView.PrimaryView.ModelSource.GuiScheme;
            AlfaGuiScheme.AutomatedHelpWindowSkin h = gs.GetWinSkinForSecondaryViewRow(aSecView.SecondaryViewDefDef.Role);
            if (h != null)
                res = h.ButtonPicture;
            return res;
        }

        /// <summary>
        /// Searches every section and returns null if no button has the id. The inner break leaves
        /// only the loop over buttons, so the check after it is what ends the loop over sections.
        /// </summary>
        public AlfaButton GetButtonById(String anId)
        {
            AlfaButton res = null;

            foreach (Section sect in this.Values)
            {
                if (sect.Count > 0)
                {
                    for (int i = 0; i < sect.Count; i++)
                    {
                        AlfaButton btn = sect[i];
                        if (btn.Id == anId)
                        {
                            res = btn;
                            break;
                        }
                    }
                }
                if (res != null)
                {
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Keeps the sections themselves, so GetSection still works afterwards. Popup rectangles
        /// and the id counter are left as they are.
        /// </summary>
        public void ClearButtons()
        {
            foreach (Section sect in this.Values)
            {
                sect.Clear();
            }
        }

        /// <summary>
        /// Creates the entry on first use of a window id and overwrites its rectangle on later
        /// calls.
        /// </summary>
        public void SetPopupWindowRect(String aWinId, Rectangle rect)
        {
            PopupWindowClientSettings setts = null;
            if (this.popupWindowsSettings.ContainsKey(aWinId))
            {
                setts = this.popupWindowsSettings[aWinId];
            }
            else
            {
                setts = new PopupWindowClientSettings();
                setts.WinId = aWinId;
                this.popupWindowsSettings.Add(aWinId, setts);
            }
            setts.Rect = rect;
        }

        /// <summary>
        /// Returns Rectangle.Empty for an unknown id. IsPopupWindowRectDefined tells that case
        /// apart from a stored empty rectangle.
        /// </summary>
        public Rectangle GetPopupWindowRect(String aWinId)
        {
            PopupWindowClientSettings setts = null;
            if (this.popupWindowsSettings.ContainsKey(aWinId))
            {
                setts = popupWindowsSettings[aWinId];
            }
            return setts != null ? setts.Rect : Rectangle.Empty;
        }

        public Boolean IsPopupWindowRectDefined(String aWinId)
        {
            return popupWindowsSettings.ContainsKey(aWinId);
        }
    }
}
