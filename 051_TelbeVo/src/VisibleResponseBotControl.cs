/*
 * Builds an automated popup that lists event results as an HTML feed, and exposes the static
 * CreateFeedTable builder so other controls can render the same feed. The constructors take the
 * client from owner.App. CreateInnerView places a div stretched over the popup body and fills it
 * from CreateFeedTable. AddEmbededScripts emits the script that creates the browser-side object
 * under a fixed variable name. CreateFeedTable walks either the client's current events or today's
 * events, reads each event and its result through the model's event manager, caches both on the
 * client, and sorts rows into three tables by event state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Web;

using QuanoLix;
using AlfaCore;
using AlfaCore.Events;

using PrideRen.Html;
using PrideRen.VisibleResponseBot;

namespace TelbeVo
{
    #region Event Feedback Bot Control
    /// <summary>
    /// Event feedback popup window
    /// </summary>
    public class VisibleResponseBotControl : AutomatedPopupWindow
    {
        /// <summary>
        /// Key handed to the base class through GetWindowKey.
        /// </summary>
        public const string WindowKey = "key_vr_bot_win";
        /// <summary>
        /// Set in both constructors. CreateInnerView passes it to CreateFeedTable, which reads its
        /// source hash and writes its event and result caches.
        /// </summary>
        protected VisibleResponseClient bot = null;

        /// <summary>
        /// Only read in this class. While false, CreateInnerView renders the current events hash
        /// rather than today's.
        /// </summary>
        protected bool bShowTodaysEvents = false;
        public bool ShowTodaysEvents { get { return bShowTodaysEvents; } }

        /// <summary>
        /// Default class constructor
        /// </summary>
        public VisibleResponseBotControl(IContentProvider anOwner)
            : base(anOwner, AlfaGuiScheme.AutomatedWinSkinType.AutomatedHelpAssistant)
        {
            // The client is read before any view is built, because CreateInnerView hands it to
            // CreateFeedTable.
            bot = owner.App.VisibleResponseBot;
            AddClass("vr_bot_control");
        }

        /// <summary>
        /// Same setup as the first constructor, but with a skin chosen by the caller instead of the
        /// help-assistant skin.
        /// </summary>
        public VisibleResponseBotControl(IContentProvider anOwner, AlfaGuiScheme.AutomatedWinSkinType skintype)
            : base(anOwner, skintype)
        {
            bot = owner.App.VisibleResponseBot;
            AddClass("vr_bot_control");
        }

        /// <summary>
        /// AddEmbededScripts assigns the browser object to this name. CreateFeedTable also uses it
        /// as the target of download clicks when it lists the current events.
        /// </summary>
        public static string JsVarName { get { return "js_vr_bot_popup"; } }
        public static int OptTabIndex { get { return 10000; } }

        protected override void AddEmbededScripts()
        {
            string strVarName = GetJsVarName();
            // Produces a line such as js_vr_bot_popup= new
            // VisibleResponseBot("js_vr_bot_popup","<ID>"); so the browser object receives both
            // its own variable name and the element ID, and the base window's scripts are appended
            // after it.
            string str = Environment.NewLine + strVarName + "= new VisibleResponseBot(\"" + strVarName + "\",\"" + ID + "\");";
            str += GetEmbededScripts();

            // The combined script goes to the owner as a content object with an empty name and no
            // control attached.
            owner.AddContentObject("", null, str);
        }

        protected override AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos()
        {
            AlfaGuiScheme sh = owner.App.ModelSource.GuiScheme;
            // The position is the GUI scheme's entry for AutomatedHelpOwner.Default, not a value
            // of this popup's own.
            AlfaGuiScheme.AutomatedHelpWindowPos WndPos = sh.GetAutWinPos(AutomatedHelpOwner.Default);

            return WndPos;
        }

        protected override string GetCaptionText()
        {
            return "Event Feedback";
        }


        protected override string GetId() { return "_vr_bot_popup"; }
        protected static string GetFeedId() { return "_vr_bot_popup_feed"; }

        public override string GetJsVarName()
        {
            return JsVarName;
        }

        protected override string GetWindowKey()
        {
            return WindowKey;
        }

        /// <summary>
        /// Fills the popup body with a feed div pinned to all four edges of the parent, holding the
        /// block built by CreateFeedTable.
        /// </summary>
        protected override void CreateInnerView(GenericControl aViewParent)
        {
            aViewParent.AddClass("vr_main");

            GenericControl divContent = aViewParent.CreateControl("div");
            divContent.ID = GetFeedId();
            divContent.AddClass("vr_feed_div");

            // Zero offsets on every side stretch the feed div over the whole parent.
            divContent.Style["top"] = "0px";
            divContent.Style["bottom"] = "0px";
            divContent.Style["left"] = "0px";
            divContent.Style["right"] = "0px";

            int nOptTabIndex = OptTabIndex + 101;

            // ShowTodaysEvents chooses the source hash. In the current-events case,
            // CreateFeedTable also sets bot.EventsShown.
            GenericControl feed = CreateFeedTable(owner, bot, ShowTodaysEvents);
            divContent.Controls.Add(feed);
            // The base window's shrink attributes are applied to the feed block after it has been
            // attached to the div.
            AutomatedPopupWindow.SetContToShrinkToAttributes(feed);
        }



        /// <summary>
        /// Static so other controls can build the same feed. bAllTodaysEvents selects both the
        /// source hash and the script object that handles download clicks. The outer div is
        /// returned even when the hash is null or enumeration stops partway, and it keeps whatever
        /// rows were already added.
        /// </summary>
        public static GenericControl CreateFeedTable(IContentProvider anOwner, VisibleResponseClient bot, bool bAllTodaysEvents = false)
        {
            GenericControl divMainContent = new GenericControl(anOwner, "div");
            divMainContent.ClassName = "vr_div";

            // Tables are created in a fixed order, so finished results render first, then executed
            // and other states, then errors, whatever order the hash yields.
            GenericControl tableOK = divMainContent.CreateControl("table");
            tableOK.ClassName = "vr_table_ef";

            GenericControl tableNew = divMainContent.CreateControl("table");
            tableNew.ClassName = "vr_table_ef";

            GenericControl tableErr = divMainContent.CreateControl("table");
            tableErr.ClassName = "vr_table_ef";

            // Each flag turns true at the first row placed in its table, so only that row gets the
            // status icon; later rows get an img with an empty src.
            bool bOk = false;
            bool bNew = false;
            bool bErr = false;

            // Icon paths are resolved once before the loop and reused for every row.
            string errImg = AlfaRunTimeEnv.GetGalleryIconFullPath("Error", AlfaIconType.Small);
            string warnImg = AlfaRunTimeEnv.GetGalleryIconFullPath("Warning1", AlfaIconType.Small);
            string okImg = AlfaRunTimeEnv.GetGalleryIconFullPath("OK2", AlfaIconType.Small);
            string dlImg = AlfaRunTimeEnv.GetGalleryIconFullPath("DlFileDownloadDarkGrey", AlfaIconType.Small);
            string linkImg = AlfaRunTimeEnv.GetGalleryIconFullPath("Link", AlfaIconType.Small);

            Hashtable ht = null;
            string strJsSourceVar = "";
            if (bAllTodaysEvents)
            {
                // Today's view reads TodaysEventsHash and routes download clicks to
                // MyLastEventFeedbackBotControl's script object.
                ht = bot.TodaysEventsHash;
                strJsSourceVar = MyLastEventFeedbackBotControl.JsVarName;
            }
            else
            {
                // Listing the current events marks them as shown on the client before the hash is
                // read.
                bot.EventsShown = true;
                ht = bot.EventsHash;
                strJsSourceVar = VisibleResponseBotControl.JsVarName;
            }

            // Counts results that have a template and a type other than None. It only decides
            // whether the user-events link is added.
            int nUserEventsCount = 0;

            // Allows at most one database reload of the event manager per call.
            bool bInitEventManager = false;

            // Any exception outside the per-result catch ends the whole loop, but the tables built
            // so far are still returned and the link check still runs.
            try
            {
                if (ht != null)
                {
                    // A result whose key belongs to this class gets an object-view link built from
                    // the key itself.
                    AlfaClass evResClass = anOwner.App.ModelSource.FindClassByName("ALFA_OFFLINE_EXECUTION_RESULTS");

                    IDictionaryEnumerator e = ht.GetEnumerator();
                    while (e.MoveNext())
                    {
                        DictionaryEntry entry = (DictionaryEntry)e.Current;
                        // Keys are result references and values are event references. Null or
                        // empty strings become TorlafenReference.Empty instead of being parsed.
                        string id = (string)entry.Key;
                        string evid = (string)entry.Value;

                        EventResultInfo rcd = null;

                        AlfaReference key = AlfaReference.Empty;
                        if (!string.IsNullOrEmpty(id)) key = new AlfaReference(id);
                        AlfaReference keyEvt = AlfaReference.Empty;
                        if (!string.IsNullOrEmpty(evid)) keyEvt = new AlfaReference(evid);

                        // Entries whose event cannot be read are skipped before anything is
                        // cached.
                        Event evt = anOwner.App.ModelSource.EventManager.ReadEvent(keyEvt);
                        if (evt != null)
                        {
                            // inicializa la estructura global de eventos si aun no ha sido inicializada y esta vacia
                            if (!bInitEventManager && (anOwner.App.ModelSource.EventManager.EventTemplates.Count == 0))
                            {
                                // The reload runs only while templates are empty, and the flag
                                // stops a second reload even if the template list stays empty.
                                bInitEventManager = true;
                                anOwner.App.ModelSource.EventManager.ReadFromDatabase();
                            }

                            // Both object caches are written whichever source hash is being
                            // walked, keyed by the event's reference.
                            bot.EventObjectsHash[evt.Reference] = evt;
                            bot.TodaysEventObjectsHash[evt.Reference] = evt;
                        }
                        else continue;

                        try
                        {
                            rcd = anOwner.App.ModelSource.EventManager.GetResultInfo(evt);
                            bot.EventResultsHash[evt.Reference] = rcd;
                            bot.TodaysEventResultsHash[evt.Reference] = rcd;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Presentation, "GetResultInfo error: " + ex.Message, null, false);

                            // The null result is still stored in both result caches, so every
                            // readable event has an entry there, and then the row is skipped.
                            bot.EventResultsHash[evt.Reference] = rcd;
                            bot.TodaysEventResultsHash[evt.Reference] = rcd;
                            continue;
                        }

                        // A null result without an exception is cached as well but produces no
                        // row.
                        if (rcd == null)
                            continue;

                        if ((rcd.EventTemplate != null) && (rcd.EventType != EventTypes.None))
                        {
                            nUserEventsCount++;
                        }

                        #region Create Results Table

                        string strMessage = rcd.Message;

                        GenericControl trOK = null;

                        string be = "";
                        if (evt != null)
                            be = evt.Name;

                        string img = "";

                        // ERROR goes to the error table, FINISHED to the OK table, and Executed to
                        // the new table with the warning icon. Any other state also goes to the
                        // new table but never sets an icon.
                        if ((rcd.EventState == EventStates.ERROR) || (rcd.EventState == EventStates.ERROR))
                        {
                            if (!bErr)
                            {
                                img = errImg;
                                bErr = true;
                            }

                            trOK = tableErr.CreateControl("tr");
                        }
                        else if (rcd.EventState == EventStates.FINISHED)
                        {
                            if (!bOk)
                            {
                                img = okImg;
                                bOk = true;
                            }

                            trOK = tableOK.CreateControl("tr");
                        }
                        else if (rcd.EventState == EventStates.Executed)
                        {
                            if (!bNew)
                            {
                                img = warnImg;
                                bNew = true;
                            }

                            trOK = tableNew.CreateControl("tr");
                        }
                        else
                        {
                            trOK = tableNew.CreateControl("tr");
                        }

                        // The first cell holds the status icon at a fixed 30px width.
                        GenericControl td0 = trOK.CreateControl("td");
                        td0.ClassName = "borderCell";

                        GenericControl imgOk = td0.CreateControl("img");
                        imgOk.Attributes["src"] = img;
                        td0.Style["width"] = "30px";

                        //Creating the description
                        td0 = trOK.CreateControl("td");
                        td0.ClassName = "borderCell";

                        GenericControl divDesc = td0.CreateControl("div");

                        // The right-hand cell, 100px wide, collects the navigation link, the file
                        // download icon and the log icon, in that order.
                        GenericControl tdDl = trOK.CreateControl("td");
                        tdDl.ClassName = "borderCell";
                        tdDl.Style["width"] = "100px";

                        if (rcd.CanNavigate)
                        {
                            // Keys in the offline results class link to an object view of the key
                            // using NavigationPath. Otherwise a path shaped like type:target links
                            // with the parsed type and the event reference.
                            if (evResClass.Id == key.ClassId)
                            {
                                GenericControl spDl = tdDl.CreateControl("span");
                                ControlRenderingHelper.CreateAppLinkImg(spDl, anOwner.App.ModelSource, GPAppLinkType.ObjectView, rcd.NavigationPath, key, rcd.NavigationCaption,
                                linkImg, true, "");
                            }
                            else if (rcd.NavigationPath.Contains(":"))
                            {
                                // Only the pieces before the first colon and between the first and
                                // second colon are used. For example, "ObjectView:Orders:x" yields
                                // type ObjectView and target Orders.
                                string[] str = rcd.NavigationPath.Split(':');
                                GPAppLinkType nLinkType;
                                // Parsing ignores case, and a name that is not a link type adds no
                                // link.
                                if (Enum.TryParse<GPAppLinkType>(str[0], true, out nLinkType))
                                {
                                    GenericControl spDl = tdDl.CreateControl("span");
                                    ControlRenderingHelper.CreateAppLinkImg(spDl, anOwner.App.ModelSource, nLinkType, str[1], keyEvt, rcd.NavigationCaption,
                                        linkImg, true, "");
                                }
                            }
                        }

                        if (rcd.CanDownloadFile)
                        {
                            GenericControl divDl = tdDl.CreateControl("span");

                            GenericControl tdDlAnch;

                            tdDlAnch = divDl;

                            tdDlAnch = tdDlAnch.CreateControl("img");
                            tdDlAnch.Attributes["src"] = dlImg;
                            // DownloadPath is JavaScript-string-encoded because it sits inside a
                            // single-quoted handler argument. The call goes to whichever object
                            // strJsSourceVar names.
                            tdDlAnch.Attributes["onclick"] = strJsSourceVar + ".DownloadFile(event, '" + HttpUtility.JavaScriptStringEncode(rcd.DownloadPath) + "')";
                            tdDlAnch.Attributes["align"] = "right";
                            tdDlAnch.Attributes["alt"] = rcd.DownloadCaption;
                            tdDlAnch.Attributes["title"] = rcd.DownloadCaption;
                        }

                        if (rcd.HasLog)
                        {
                            GenericControl divLog = tdDl.CreateControl("span");

                            GenericControl tdDlAnch;

                            tdDlAnch = divLog;
                            GenericControl tdIconAnch = tdDlAnch.CreateControl("img");
                            tdIconAnch.Attributes["src"] = dlImg;
                            // The log icon reuses the download image and passes the event
                            // reference, not a path, to DownloadLog.
                            tdIconAnch.Attributes["onclick"] = strJsSourceVar + ".DownloadLog(event, '" + HttpUtility.JavaScriptStringEncode(keyEvt.ToString()) + "')";
                            tdIconAnch.Attributes["align"] = "right";
                            tdIconAnch.Attributes["alt"] = rcd.LogCaption;
                            tdIconAnch.Attributes["title"] = rcd.LogCaption;
                        }

                        //Creating the feedback string 
                        bool bLenAbbrv = anOwner.App.ModelSource.User.UserSettings.MaxTextLenDsCells > 0;
                        // Abbreviation applies only when MaxTextLenDsCells is positive, and the
                        // cut length is that setting plus 3. With a setting of 50, a 60-character
                        // message shows its first 53 characters, then "..." and a Show More link;
                        // a 53-character message shows in full.
                        int iFieldValLen = anOwner.App.ModelSource.User.UserSettings.MaxTextLenDsCells + 3;
                        if (bLenAbbrv && (rcd.Message.Length > iFieldValLen))
                        {
                            GenericControl divViewText = divDesc.CreateControl("span");
                            divViewText.InnerText = rcd.Message.Substring(0, iFieldValLen) + "...";
                            divViewText.ClassName = "span-text";

                            GenericControl divViewLink = divDesc.CreateControl("a");
                            divViewLink.ClassName = "button-link linkBorder";
                            divViewLink.Style["color"] = ColorTranslator.ToHtml(anOwner.App.ModelSource.GuiScheme.LinkForeColor);
                            divViewLink.Attributes["href"] = "#";
                            divViewLink.Attributes["target"] = "_blank";
                            divViewLink.InnerText = Tr.Translate("Show More");
                            // The full message is kept HTML-encoded in a-message, with a
                            // translated heading in a-title.
                            divViewLink.Attributes["a-message"] = AlfaHtmlUtility.HtmlEncodeText(rcd.Message);
                            divViewLink.Attributes["a-title"] = Tr.Translate("Event Message");
                        }
                        else
                        {
                            GenericControl divViewText = divDesc.CreateControl("span");
                            divViewText.InnerText = rcd.Message;
                            divViewText.ClassName = "span-text";
                        }

                        // The Extended Message link is added only for ERROR results whose
                        // ErrorMessage is non-empty and differs from the message already shown.
                        if (((rcd.EventState == EventStates.ERROR) || (rcd.EventState == EventStates.ERROR)) &&
                            !String.IsNullOrEmpty(rcd.ErrorMessage) && (rcd.ErrorMessage != rcd.Message))
                        {
                            GenericControl divViewText = divDesc.CreateControl("span");
                            divViewText.InnerText = "...";

                            GenericControl divViewLink = divDesc.CreateControl("a");
                            divViewLink.ClassName = "button-link linkBorder";
                            divViewLink.Style["color"] = ColorTranslator.ToHtml(anOwner.App.ModelSource.GuiScheme.LinkForeColor);
                            divViewLink.Attributes["href"] = "#";
                            divViewLink.Attributes["target"] = "_blank";
                            divViewLink.InnerText = Tr.Translate("Extended Message");
                            divViewLink.Attributes["a-title"] = Tr.Translate("Event Message Details");
                            // Extraer el contenido del body html
                            string strErr = rcd.ErrorMessage;
                            string strBody = "";
                            try
                            {
                                // Only the inner part of a body element is kept, and the tags must
                                // be exactly "<body>" and "</body>". For
                                // "<html><body>Failed</body></html>", start is 6 and end is 18.
                                // Cutting at 18 and then dropping the first 12 characters leaves
                                // "Failed".
                                int start = strErr.IndexOf("<body>");
                                int end = strErr.IndexOf("</body>");
                                if (start >= 0 && end > start)
                                {
                                    strBody = strErr.Substring(0, end);
                                    strBody = strBody.Substring(start + "<body>".Length);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, null, false);
                                strBody = "";
                            }

                            // When no body element is found, or its content is empty, the whole
                            // error text is used instead.
                            if (String.IsNullOrEmpty(strBody)) strBody = strErr;
                            divViewLink.Attributes["a-message"] = strBody;
                        }
                        #endregion Create Results Table
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are written only to the debug log, and the partial feed is kept.
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, null, false);
            }

            // The link table is appended after the three result tables, and only if at least one
            // counted result exists. It opens the USER_Events object view with an empty reference.
            if (nUserEventsCount > 0)
            {
                GenericControl tableUEvLink = divMainContent.CreateControl("table");
                tableUEvLink.ClassName = "vr_table_ef_link";

                GenericControl tr = tableUEvLink.CreateControl("tr");
                GenericControl td = tr.CreateControl("td");
                td.Attributes["align"] = "right";
                GenericControl spUserEva = td.CreateControl("span");
                spUserEva.Attributes["align"] = "right";
                string s1 = "USER_Events";
                ControlRenderingHelper.CreateAppLink(spUserEva, anOwner.App.ModelSource, GPAppLinkType.ObjectView, s1, AlfaReference.Empty,
                Tr.Translate("Open User Events View"), true, "", "span-event-link");

                spUserEva.ClassName = "button-link linkBorder span-text";
            }

            return divMainContent;
        }

        #endregion Event Feedback Bot Control

    }
}
