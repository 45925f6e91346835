/*
 * Builds the help bot popup window on the server. The overrides give the base popup its caption,
 * position, element id, window key and script variable. CreateInnerView fills a feed div with one
 * entry for each help content the help bot client holds. AddEmbededScripts emits the line that
 * creates the client HelpBot object under JsVarName.
 */
namespace TelbeVo
{
    using System;
    using System.Collections.Generic;
    using QuanoLix;
    using AlfaCore;
    using static QuanoLix.AlfaGuiScheme;
    using PrideRen;
    using PrideRen.HelpBot;

    /// <summary>
    /// Popup window of the help bot: one entry per context help content the help bot found for the
    /// current view (the view, presentation object or button it belongs to, the help HTML and a link
    /// to its help page). The client-side HelpBot script moves and closes the window.
    /// </summary>
    public class HelpBotControl : AutomatedPopupWindow
    {
        /// <summary>
        /// Key that GetWindowKey hands to the base popup window.
        /// </summary>
        public const string WindowKey = "key_help_bot_win";

        /// <summary>
        /// Taken from the application when the control is built; it may be null, which
        /// CreateInnerView treats like an empty list.
        /// </summary>
        private HelpBotClient helpBot = null;

        public HelpBotControl(IContentProvider anOwner) : base(anOwner, AutomatedWinSkinType.HelpBot)
        {
            helpBot = owner.App.HelpBot;

            AddClass("help_bot_control");
        }

        public static string JsVarName { get { return "js_help_bot_popup"; } }

        protected override void AddEmbededScripts()
        {
            // The client object is given its own global variable name and this control's element
            // id, so it can find both the window and itself.
            string varName = GetJsVarName();
            string aScript = Environment.NewLine + varName + "= new HelpBot(\"" + varName + "\",\"" + this.ID + "\");";
            owner.AddContentObject("", null, aScript);
        }

        protected override AutomatedHelpWindowPos GetWindowPos()
        {
            AlfaGuiScheme scheme = owner.ModelSource.GuiScheme;
            // The window position comes from the GUI scheme entry for the help bot.
            return scheme.GetAutWinPos(AutomatedHelpOwner.HelpBot);
        }

        protected override string GetCaptionText()
        {
            return Tr.Translate("Help Bot");
        }

        protected override string GetId() { return HelpBotClient.CtrlId; }

        public override string GetJsVarName() { return JsVarName; }

        protected override string GetWindowKey() { return WindowKey; }

        protected override void CreateInnerView(GenericControl aViewParent)
        {
            aViewParent.AddClass("hb_main");

            GenericControl hb_feed = aViewParent.CreateControl("div");
            // The feed's id is derived from the same id that GetId returns, with "_feed" added.
            hb_feed.ID = HelpBotClient.CtrlId + "_feed";
            hb_feed.AddClass("hb_feed_div");

            // A missing client, a null list or an empty list all give a single translated message
            // in place of entries.
            List<ContextHelpContents> contents = helpBot != null ? helpBot.HtmlContents : null;
            if (contents == null || contents.Count == 0)
            {
                GenericControl empty = hb_feed.CreateControl("span");
                empty.AddClass("hb_empty");
                empty.InnerText = Tr.Translate("No help is available for this page.");
                return;
            }

            foreach (ContextHelpContents content in contents)
            {
                GenericControl entry = hb_feed.CreateControl("div");
                entry.AddClass("hb_entry");

                // The entry names what it helps with: the button, else the class, else the view.
                string caption = !string.IsNullOrEmpty(content.ButtonCaption) ? content.ButtonCaption
                    : !string.IsNullOrEmpty(content.ClassCaption) ? content.ClassCaption
                    : content.ViewName;
                // If all three captions are empty, the entry gets no title. For example, an empty
                // button caption and a class caption "Order" give the title "Order".
                if (!string.IsNullOrEmpty(caption))
                {
                    GenericControl title = entry.CreateControl("div");
                    title.AddClass("hb_entry_title");
                    title.InnerText = Tr.TranslateMM(caption);
                }

                if (!string.IsNullOrEmpty(content.HelpContent))
                {
                    GenericControl body = entry.CreateControl("div");
                    body.AddClass("hb_entry_content");
                    // The help content is set as markup, not text, so its HTML renders as it is.
                    body.InnerHtml = content.HelpContent;
                }

                if (!string.IsNullOrEmpty(content.HelpUrl))
                {
                    GenericControl link = entry.CreateControl("a");
                    link.AddClass("hb_entry_link");
                    link.Attributes["href"] = content.HelpUrl;
                    // The help page opens in a new browsing context and leaves the application
                    // page in place.
                    link.Attributes["target"] = "_blank";
                    link.InnerText = Tr.Translate("More...");
                }
            }
        }
    }
}
