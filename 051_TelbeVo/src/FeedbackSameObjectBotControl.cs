/*
 * Shows, in a popup window, how much feedback of each type exists for the current view, with one
 * linked row per feedback type. The constructor reads the bot client's current data and view
 * caption once. CreateInnerView puts the output of the static CreateFeedTable into a div stretched
 * over the window. CreateFeedTable takes row titles and icons from the first configured feedback
 * service and builds one small table per data row. AddEmbededScripts creates the client-side
 * object under the name from GetJsVarName, bound to this control's ID.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.FeedbackSameObjectBot;
using PrideRen.Html;
using System;

namespace TelbeVo
{
    public class FeedbackSameObjectBotControl : AutomatedPopupWindow
    {
        public const string WindowKey = "key_vr_bot_win";

        /// <summary>
        /// Used only in the constructor, to read the data and caption shown by this window.
        /// </summary>
        private CheckFeedbackObjectBotClient bot = null;
        private AlfaCore.AlfaDataSet dsData = null;
        private string viewCaption = "";

        public FeedbackSameObjectBotControl(IContentProvider anOwner)
            : base(anOwner, AlfaGuiScheme.AutomatedWinSkinType.Default)
        {
            // The data and caption are read here, not at render time, so later changes on the bot
            // client do not reach an instance that already exists.
            bot = owner.App.CheckFeedbackObjectBot;

            AddClass("fso_bot_control");

            this.dsData = bot.CurrentData;
            this.viewCaption = bot.CurrentViewCaption;
        }

        /// <summary>
        /// Static so that CreateFeedTable callers and scripts can use the name without an instance;
        /// GetJsVarName returns the same value.
        /// </summary>
        public static string JsVarName
        {
            get { return "js_fso_bot_popup"; }
        }

        public static int OptTabIndex
        {
            get { return 10000; }
        }

        protected override void AddEmbededScripts()
        {
            string sJsVarName = GetJsVarName();

            // The global client variable gets the object built from its own name and the control
            // ID. The base class scripts are appended after this line, so they run once the
            // variable exists.
            string sScript = Environment.NewLine + sJsVarName + "= new FeedbackSameObjectBot(\"" + sJsVarName + "\",\"" + ID + "\");";

            sScript += GetEmbededScripts();

            owner.AddContentObject("", null, sScript);
        }

        protected override AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos()
        {
            AlfaGuiScheme gs = owner.App.ModelSource.GuiScheme;

            // The position comes from the GUI scheme entry for the feedback bot owner, not from
            // this class.
            AlfaGuiScheme.AutomatedHelpWindowPos res = gs.GetAutWinPos(AutomatedHelpOwner.FeedbackBot);

            return res;
        }

        protected override string GetCaptionText()
        {
            return "Feedback for Current View";
        }

        protected override string GetId()
        {
            return "_fso_bot_popup";
        }

        /// <summary>
        /// Static so it can be called without an instance; it supplies the ID of the feed div that
        /// CreateInnerView builds.
        /// </summary>
        protected static string GetFeedId()
        {
            return "_fso_bot_popup_feed";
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
            aViewParent.AddClass("fo_main");

            GenericControl table = aViewParent.CreateControl("div");
            table.ID = GetFeedId();
            table.AddClass("fso_feed_div");
            // Zero offsets on all four sides make the feed div fill its parent.
            table.Style["top"] = "0px";
            table.Style["bottom"] = "0px";
            table.Style["left"] = "0px";
            table.Style["right"] = "0px";

            GenericControl t = CreateFeedTable(owner, dsData, viewCaption);
            table.Controls.Add(t);
        }

        /// <summary>
        /// Returns a div in every case. A null dataset gives just an empty caption div, and an
        /// exception gives whatever was built before it.
        /// </summary>
        public static GenericControl CreateFeedTable(IContentProvider anOwner, AlfaDataSet dsData, string viewCaption)
        {
            GenericControl divOwner = new GenericControl(anOwner, "div");
            divOwner.ClassName = "fso_div";
            AutomatedPopupWindow.SetContToShrinkToAttributes(divOwner);

            GenericControl capDiv = divOwner.CreateControl("div");
            capDiv.ClassName = "fso_div_caption";
            try
            {
                if (dsData != null)
                {
                    string sConfPage = "ADMIN_Feedback";

                    AlfaFeedbackBotConfig cbConfig = new AlfaFeedbackBotConfig(anOwner.App.ModelSource);
                    cbConfig.Init();

                    // These enum-name defaults are replaced by page titles whenever at least one
                    // service is configured.
                    string sInput = FeedbackItemBase.AlfaFeedbackType.SpecificFeedback.ToString();
                    string sMain = FeedbackItemBase.AlfaFeedbackType.SimpleFeedback.ToString();

                    string sIcon1 = "";
                    string sIcon2 = "";

                    // Only the first service is read; any further services are ignored.
                    if ((cbConfig.Services != null) && (cbConfig.Services.Count > 0))
                    {
                        sInput = cbConfig.Services[0].SpecificFeedbackPage.Title;
                        sMain = cbConfig.Services[0].ContactUsPage.Title;

                        sIcon1 = cbConfig.Services[0].FeedbackHomePage.SpecificFeedbackIcon;
                        sIcon2 = cbConfig.Services[0].FeedbackHomePage.ContactOptionIcon;
                    }

                    string sCaption = String.Format(Tr.Translate("Feedback for {0}"), viewCaption);
                    capDiv.InnerText = sCaption;

                    // Each data row becomes a separate table inside divOwner, not a row of one
                    // shared table.
                    for (int i = 0; i < dsData.Count; i++)
                    {
                        string objectUid = "";

                        // A missing column leaves its default: an empty view id, an empty type or
                        // a total of zero.
                        if (dsData.Columns.Contains("CURRENTVIEW"))
                        {
                            objectUid = dsData.GetString(i, "CURRENTVIEW");
                        }

                        string sType = "";
                        if (dsData.Columns.Contains("A_TYPE"))
                            sType = dsData.GetString(i, "A_TYPE");

                        int iTotal = 0;
                        if (dsData.Columns.Contains("A_TOTAL"))
                            iTotal = dsData.GetInt(i, "A_TOTAL");

                        string sTopic = "";
                        string sImageSource = "";

                        // The type is compared with the enum names as strings. Any other type gets
                        // no topic and falls back to the generic icon below.
                        if (sType == FeedbackItemBase.AlfaFeedbackType.SpecificFeedback.ToString())
                        {
                            sImageSource = AlfaRunTimeEnv.GetGalleryIconFullPath(sIcon1, AlfaIconType.Small);
                            if (cbConfig != null && cbConfig.Services.Count > 0)
                                sTopic = Tr.TranslateMM(sInput);
                        }
                        else if (sType == FeedbackItemBase.AlfaFeedbackType.SimpleFeedback.ToString())
                        {
                            sImageSource = AlfaRunTimeEnv.GetGalleryIconFullPath(sIcon2, AlfaIconType.Small);
                            if (cbConfig != null && cbConfig.Services.Count > 0)
                                sTopic = Tr.TranslateMM(sMain);
                        }

                        // Covers unmatched types and services with an empty icon name.
                        if (String.IsNullOrEmpty(sImageSource))
                            sImageSource = AlfaRunTimeEnv.GetGalleryIconFullPath("Feedback", AlfaIconType.Small);

                        // For example, topic "Bug" and a view id that AlfaStrArray splits on ':'
                        // into "Form" and "Orders" give
                        // "viewcontextvals:Types=Bug&ViewType=Form&ViewName=Orders". With fewer
                        // than two parts, only the Types part is kept.
                        string anArg = "ViewContextVals:".ToLowerInvariant() + "Types=" + sTopic;

                        if (!String.IsNullOrEmpty(objectUid))
                        {
                            AlfaStrArray anAr = new AlfaStrArray(objectUid, ":");

                            if (anAr.Count > 1)
                            {
                                anArg += "&ViewType=" + anAr[0];
                                anArg += "&ViewName=" + anAr[1];
                            }
                        }

                        GenericControl tb = divOwner.CreateControl("table");
                        tb.ClassName = "fso_table_ef";

                        GenericControl tr = tb.CreateControl("tr");
                        GenericControl td = tr.CreateControl("td");
                        td.ClassName = "borderCell";
                        GenericControl img = td.CreateControl("img");
                        img.Attributes["src"] = sImageSource;
                        td.Style["width"] = "30px";

                        td = tr.CreateControl("td");
                        td.ClassName = "borderCell";
                        td.Attributes["align"] = "left";
                        GenericControl span1 = td.CreateControl("span");
                        span1.ClassName = "button-link linkBorder";
                        span1.Attributes["align"] = "left";
                        // The link opens the ADMIN_Feedback page as an object view, labelled with
                        // the quoted topic and carrying the view context argument.
                        ControlRenderingHelper.CreateAppLink(span1, anOwner.App.ModelSource, GPAppLinkType.ObjectView, sConfPage, AlfaReference.Empty,
                            "'" + sTopic + "'", true, anArg, "span-link");

                        td = tr.CreateControl("td");
                        td.ClassName = "borderCell";
                        td.Style["width"] = "120px";
                        td.Attributes["align"] = "right"; 
                        GenericControl span2 = td.CreateControl("span");
                        // The right-hand column shows the A_TOTAL count for the row.
                        span2.InnerText = String.Format(Tr.Translate("Instances: {0}"), iTotal.ToString());
                        span2.Attributes["align"] = "right";
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, at debug level. The exception is not rethrown, so
                // the caller gets a partly filled div.
                LogHelper.WriteDebug(LogSubjects.General, e.Message, null, false);
            }

            return divOwner;
        }
    }
}
