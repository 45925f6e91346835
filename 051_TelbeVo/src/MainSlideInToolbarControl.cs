/*
 * Renders the main slide-in toolbar as a hidden div containing one section div per section type,
 * each filled with a table of button cells taken from the application's MainSlideIn toolbar, and
 * registers a client script object that drives it. Create builds the control, marks fixed mode
 * from the scheme, calls CreateContent with script insertion and adds the result to mainbody as an
 * appended outer-HTML item. UpdateSection later rebuilds one section's table under the same div id
 * and sends script that updates that section's visibility and reinitialises the buttons. Per-mode
 * widths come from ModeWidth, CreateNotch adds a narrow strip only in Expanded mode without ARIA,
 * and section tables are built only when ARIA is off.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    //******************
    public class MainSlideInToolbarControl : GenericControl
    {
        /// <summary>
        /// Pixel widths read by GetWidth: SlideIn maps to 0, Expanded to 8 and Fixed to 48.
        /// </summary>
        public static readonly (int CollapsedButtonWidth,
                                int ExpandedButtonWidth,
                                int FixedWidth) ModeWidth = (0, 8, 48);

        /// <summary>
        /// Shared between the server markup and the script constructor in AddEmbededScripts, which
        /// receives both ids.
        /// </summary>
        public const string TbId = "main_slidein_toolbar";
        public const string NotchId = "main_slidein_toolbar_min";

        /// <summary>
        /// Taken from the owner's App.MainSlideIn in the constructor; CreateSectionDiv reads
        /// section counts from it.
        /// </summary>
        private MainSlideInToolbar toolbar = null;

        /// <summary>
        /// Set only by Create, so a control made directly through the constructor never gets the
        /// _fixed attribute.
        /// </summary>
        private bool bFixed = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="anOwner"></param>
        public MainSlideInToolbarControl(IContentProvider anOwner)
            : base(anOwner, "div")
        {
            toolbar = anOwner.App.MainSlideIn;

            this.AddClass("main_slide_in");

            this.Style["display"] = "none";

            // UpdateSection sets the script's SlideInTabZIndex to 24001, one above this container.
            this.Style["z-index"] = 24000.ToString(CultureInfo.InvariantCulture);
            this.ID=TbId;
        }

        /// <summary>
        /// The same name is used for the constructor script, button onload handlers and
        /// UpdateSection calls.
        /// </summary>
        public static string JsVarName
        {
            get
            {
                return "mainSlideInToolbar";
            }
        }

        /// <summary>
        /// Example: ContentBrowser gives main_slidein_toolbar_ContentBrowser; UpdateSection relies
        /// on the same id to replace a section's content.
        /// </summary>
        private static string GetSectionDivId(MainSlideInToolbar.SectionType aType)
        {
            return "main_slidein_toolbar_" + aType.ToString();
        }

        public static int GetWidth(SlideInToolbarMode aMode)
        {
            var width = 0;
            // A mode not listed here leaves width at 0.
            switch (aMode)
            {
                case SlideInToolbarMode.SlideIn:
                    width = ModeWidth.CollapsedButtonWidth;
                    break;
                case SlideInToolbarMode.Expanded:
                    width = ModeWidth.ExpandedButtonWidth;
                    break;
                case SlideInToolbarMode.Fixed:
                    width = ModeWidth.FixedWidth;
                    break;
            }
            return width;
        }

        public static string GetWidthAsStringPx(SlideInToolbarMode aMode)
        {
            // Invariant culture keeps the digits plain, for example Fixed gives 48px.
            return GetWidth(aMode).ToString(CultureInfo.InvariantCulture) + "px";
        }
        public static MainSlideInToolbarControl Create(IContentProvider anOwner)
        {
                MainSlideInToolbarControl mainSlideInTb = new MainSlideInToolbarControl(anOwner);
                
                // Must be set before CreateContent, which reads bFixed to add the _fixed
                // attribute.
                mainSlideInTb.bFixed = anOwner.GuiScheme.SlideInMode == SlideInToolbarMode.Fixed;
                mainSlideInTb.CreateContent(true);

                ContentObject mainBody = anOwner.AddContentObject("mainbody", mainSlideInTb);
                // The control's outer HTML is appended to mainbody instead of replacing it.
                mainBody.HtmlInsertType = HtmlInsertType.AddItem;
                mainBody.HtmlSourceType = HtmlSourceType.OuterHtml;

                return mainSlideInTb;
        }

        public static void CreateNotch(IContentProvider anOwner, GenericControl aParent, int top)
        {
            // Only without ARIA and in Expanded mode; otherwise nothing is added. The ARIA flag is
            // read from the parent's owner, the mode from anOwner's scheme.
            if (!aParent.Owner.UseAria && anOwner.GuiScheme.SlideInMode == SlideInToolbarMode.Expanded)
            {
                GenericControl div = aParent.CreateControl("div");
                div.ID = MainSlideInToolbarControl.NotchId;

                div.Style["width"] = "10px";
                // The caller's top offset in pixels, with the strip 10px wide and ending 16px
                // above the bottom, hidden at first.
                div.Style["top"] = top.ToString(CultureInfo.InvariantCulture)+"px";
                div.Style["bottom"] = "16px";

                div.Style["display"] = "none";

                div.AddClass("main_slide_in_notch");
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            // An attribute with an empty value marks fixed mode in the markup.
            if (bFixed)
                this.Attributes["_fixed"] = "";

            // The thirteen sections below are emitted in this order inside one wrapper div.
            GenericControl parentDiv = CreateControl("div");


            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.ContentBrowser);

            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.Evaluation);

            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.HotActions);

            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.HelpAssistanst);
            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.FeedbackBot);

            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.ReportsPool);

            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.Notifications);

            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.EventFeedback);
            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.CheckFeedbackObject);

            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.BroadcastMessage);

            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.MyLastEventFeedbackBot);
            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.RecordGuidedNavFlow);
            CreateSectionDiv(parentDiv, MainSlideInToolbar.SectionType.PlayGuidedNavFlow);

            // Passing false builds the markup without registering the client constructor script.
            if (bInsertScript)
                AddEmbededScripts();
        }
        private GenericControl CreateSectionDiv(GenericControl aParentControl, MainSlideInToolbar.SectionType aType)
        {
            GenericControl div = null;
            // The section is fetched even in ARIA mode, where CreateSectionTable returns null and
            // the div stays empty with no marker attribute.
            MainSlideInToolbar.Section section = toolbar.GetSection(aType);

            div = aParentControl.CreateControl("div");
            div.ID = GetSectionDivId(aType);

            GenericControl sectionTable = MainSlideInToolbarControl.CreateSectionTable(this.owner, aType);
            if (sectionTable != null)
            {
                div.Controls.Add(sectionTable);

                string classAttribute = "";

                // The marker is written as an attribute name with an empty value, not as a CSS
                // class; record and play guided flow share css_rbpn.
                switch (aType)
                {
                    case MainSlideInToolbar.SectionType.ContentBrowser:
                        classAttribute = "css_cb";
                        break;
                    case MainSlideInToolbar.SectionType.Evaluation:
                        classAttribute = "css_eva";
                        break;
                    case MainSlideInToolbar.SectionType.HelpAssistanst:
                        classAttribute = "css_hb";
                        break;
                    case MainSlideInToolbar.SectionType.FeedbackBot:
                        classAttribute = "css_fb";
                        break;
                    case MainSlideInToolbar.SectionType.Notifications:
                        classAttribute = "css_nt";
                        break;
                    case MainSlideInToolbar.SectionType.EventFeedback:
                        classAttribute = "css_ef";
                        break;
                    case MainSlideInToolbar.SectionType.CheckFeedbackObject:
                        classAttribute = "css_cfo";
                        break;
                    case MainSlideInToolbar.SectionType.HotActions:
                        classAttribute = "css_ha";
                        break;
                    case MainSlideInToolbar.SectionType.ReportsPool:
                        classAttribute = "css_rp";
                        break;
                    case MainSlideInToolbar.SectionType.BroadcastMessage:
                        classAttribute = "css_brm";
                        break;
                    case MainSlideInToolbar.SectionType.MyLastEventFeedbackBot:
                        classAttribute = "css_mlef";
                        break;
                    case MainSlideInToolbar.SectionType.RecordGuidedNavFlow:
                    case MainSlideInToolbar.SectionType.PlayGuidedNavFlow:
                        classAttribute = "css_rbpn";
                        break;
                }
                //
                // hide the section
                //  if no buttons are added - this also hides the slidein tab
                //      since clisapp's UpdateSlideInToolbarTabsState hides the row/section div's container
                //      if this Div is set to invisible
                //
                if (section.Count == 0)
                    div.Style["display"] = "none";
                // Set whether the section is hidden or not.
                div.Attributes[classAttribute] = "";
            }

            return div;
        }
        /// <summary>
        /// Returns null when the owner uses ARIA; both callers check for that before using the
        /// result.
        /// </summary>
        private static GenericControl CreateSectionTable(IContentProvider anOwner, MainSlideInToolbar.SectionType aType)
        {
            GenericControl tab = null;

            if (!anOwner.UseAria)
            {
                tab = new GenericControl(anOwner, "table");

                MainSlideInToolbar toolbar = anOwner.App.MainSlideIn;
                MainSlideInToolbar.Section section = toolbar.GetSection(aType);

                // One row with one cell per button, in the section's index order.
                for (int i = 0; i < section.Count; ++i)
                {
                    AlfaButton btn = section[i];

                    GenericControl tr = tab.CreateControl("tr");

                    GenericControl td = tr.CreateControl("td");

                    GenericControl div = td.CreateControl("div");
                    // Caption becomes the tooltip, and btn_id lets the script find the button.
                    div.Tooltip = btn.Caption;
                    div.Attributes["btn_id"] = btn.Id;
                    div.AddClass("msi_btn");

                    // Together these decide whether the icon gets an onload handler that shows the
                    // button's tab.
                    bool bAutoShow = false;
                    string skin_name="";

                    switch (aType)
                    {
                        case MainSlideInToolbar.SectionType.HotActions:
                            skin_name = AlfaGuiScheme.AutomatedWinSkinType.Default.ToString();
                            bAutoShow = true;
                            break;
                        case MainSlideInToolbar.SectionType.ContentBrowser:
                            skin_name = AlfaGuiScheme.AutomatedWinSkinType.ChatBot.ToString();
                            div.AddClass("msi_hb_btn");
                            break;
                        case MainSlideInToolbar.SectionType.Evaluation:
                            skin_name = AlfaGuiScheme.AutomatedWinSkinType.EventFeedback.ToString();
                            div.AddClass("msi_hb_btn");
                            break;
                        case MainSlideInToolbar.SectionType.HelpAssistanst:
                            skin_name = AlfaGuiScheme.AutomatedWinSkinType.HelpBot.ToString();
                            div.AddClass("msi_helpb_btn");
                            bool isAutoHelp = false;
                            // The Tag must be a string that parses as a boolean; a non-string or
                            // unparsable Tag leaves false and removes _au.
                            bool.TryParse(btn.Tag as string, out isAutoHelp);
                            if (isAutoHelp) div.Attributes["_au"] = "true";
                            else div.Attributes.Remove("_au");
                            bAutoShow = true;
                            break;

                        case MainSlideInToolbar.SectionType.FeedbackBot:
                            skin_name = AlfaGuiScheme.AutomatedWinSkinType.FeedbackBot.ToString();
                            div.AddClass("msi_feedbackb_btn");
                            break;

                        case MainSlideInToolbar.SectionType.ReportsPool:

                            // The skin comes from the secondary view's role; _addtotop holds
                            // AddToTop as text, for example True, and is set only with AutoShow.
                            SecondaryView sv = SecondaryView.GetFromButton(btn);
                            AlfaGuiScheme.AutomatedHelpWindowSkin skin =
                                anOwner.ModelSource.GuiScheme.GetWinSkinForSecondaryViewRow(sv.SecondaryViewDefDef.Role);
                            skin_name = skin.WinClass.ToString();

                            div.AddClass("msi_rp_btn");
                            if (sv.SecondaryViewDefDef.AutoShow)
                            {
                                div.Attributes["_au"] = "true";
                                div.Attributes["_addtotop"] = sv.AddToTop.ToString();
                            }
                            bAutoShow = true;
                            break;
                        case MainSlideInToolbar.SectionType.Notifications:
                            // skin_name stays empty here, so the auto-show flag never adds an
                            // onload handler for notifications.
                            bAutoShow = true;
                            div.AddClass("msi_nt_btn");
                            break;
                        case MainSlideInToolbar.SectionType.EventFeedback:
                            bAutoShow = true;
                            bool isAuto_ef = false;
                            bool.TryParse(btn.Tag as string, out isAuto_ef);
                            if (isAuto_ef) div.Attributes["_au"] = "true";
                            else div.Attributes.Remove("_au");
                            div.AddClass("msi_ef_btn");
                            AlfaGuiScheme.AutomatedHelpWindowSkin skinEf =
                                anOwner.ModelSource.GuiScheme.GetWinSkin(AlfaGuiScheme.AutomatedWinSkinType.EventFeedback);
                            skin_name = skinEf.WinClass.ToString();
                            break;
                        case MainSlideInToolbar.SectionType.MyLastEventFeedbackBot:
                            skin_name = AlfaGuiScheme.AutomatedWinSkinType.MyLastEventFeedbackBot.ToString();
                            div.AddClass("msi_mlef_btn");
                            break;
                        case MainSlideInToolbar.SectionType.CheckFeedbackObject:
                            bAutoShow = true;
                            bool isAuto_cfo = false;
                            bool.TryParse(btn.Tag as string, out isAuto_cfo);
                            if (isAuto_cfo) div.Attributes["_au"] = "true";
                            else div.Attributes.Remove("_au");
                            div.AddClass("msi_cfo_btn");
                            AlfaGuiScheme.AutomatedHelpWindowSkin skinCfo =
                                anOwner.ModelSource.GuiScheme.GetWinSkin(AlfaGuiScheme.AutomatedWinSkinType.CheckFeedbackObject);
                            skin_name = skinCfo.WinClass.ToString();
                            break;
                        case MainSlideInToolbar.SectionType.BroadcastMessage:
                            skin_name = AlfaGuiScheme.AutomatedWinSkinType.BroadcastMessage.ToString();
                            div.AddClass("msi_brdcmsg_btn");
                            break;
                        case MainSlideInToolbar.SectionType.RecordGuidedNavFlow:
                        case MainSlideInToolbar.SectionType.PlayGuidedNavFlow:
                            bAutoShow = true;
                            skin_name = AlfaGuiScheme.AutomatedWinSkinType.GuidedNavigation.ToString();
                            div.AddClass("msi_guidednav_btn");
                            break;
                    }

                    GenericControl img = div.CreateControl("img");
                    // The icon path comes from the button's Picture as an original-size gallery
                    // image.
                    img.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(btn.Picture, AlfaIconType.OriginalImage);

                    // Written even when empty, so each button div carries a skin_name attribute.
                    div.Attributes["skin_name"] = skin_name;

                    // Example: a HotActions button with id b1 gets onload
                    // mainSlideInToolbar.ShowButtonSlideInTab('b1'); a Notifications button gets
                    // none.
                    if (bAutoShow && !string.IsNullOrEmpty(skin_name))
                    {
                        img.Attributes["onload"] = JsVarName + ".ShowButtonSlideInTab('" + btn.Id + "')";
                    }
                }
            }

            return tab;
        }

        public static void UpdateSection(IContentProvider anOwner, MainSlideInToolbar.SectionType aType)
        {
            // Nothing happens in SlideIn mode or when the table is null under ARIA.
            if (anOwner.GuiScheme.SlideInMode != SlideInToolbarMode.SlideIn)
            {
                GenericControl tab = MainSlideInToolbarControl.CreateSectionTable(anOwner, aType);
                if (tab != null)
                {
                    string divId = MainSlideInToolbarControl.GetSectionDivId(aType);
                    // Keyed by the section div id so the new table goes to the div
                    // CreateSectionDiv made.
                    var contentObj = anOwner.AddContentObject(divId, tab);
                    MainSlideInToolbar.Section sec = anOwner.App.MainSlideIn.GetSection(aType);

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(JsVarName + ".SlideInTabZIndex = " + 24001.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ";");
                    // The boolean becomes True or False and is lowercased for script, for example
                    // UpdateSectionVisibility('main_slidein_toolbar_Notifications', true).
                    sb.AppendLine(JsVarName + ".UpdateSectionVisibility('" + divId + "', " + (sec.Count > 0).ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ");");
                    sb.AppendLine(JsVarName + ".InitButtons();");
                    string mySectionVisibilityScript = sb.ToString();
                    // Sent as a separate script-only content object after the table.
                    anOwner.AddContentObject("", null, mySectionVisibilityScript);
                }
            }
        }
        protected void AddEmbededScripts()
        {
            StringBuilder sb = new StringBuilder();

            // Passes the variable name, this control's id (TbId) and the notch id to the client
            // constructor.
            string scriptStr = string.Format("{0} = new MainSlideInToolbarControl(\"{0}\", \"{1}\", \"{2}\")", JsVarName, this.ID, NotchId);
            sb.AppendLine(scriptStr);

            this.owner.AddContentObject("", null, sb.ToString());
        }
    }
}
