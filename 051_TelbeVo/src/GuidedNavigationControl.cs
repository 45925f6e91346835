/*
 * Builds a popup window that shows one step of a guided navigation tour, taken from the
 * application's guided navigation client. The constructor caches that client. CreateInnerView
 * places a feed div around the table that CreateFeedTable builds. UpdateFeed later rebuilds that
 * table and sends it under the same feed id. It follows this with script calls on the client-side
 * object that AddEmbededScripts creates under the name GetJsVarName returns. The feed id and the
 * script variable name must therefore stay the same across these methods.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using PrideRen.Html;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TelbeVo
{
    public class GuidedNavigationControl : AutomatedPopupWindow
    {
        public const string WindowKey               = "key_guided_nav_win";
        private PrideRen.GuidedNavigation.GuidedNavigationClient _anGuidedNavClient = null;

        public GuidedNavigationControl(IContentProvider anOwner)
            : base(anOwner, QuanoLix.AlfaGuiScheme.AutomatedWinSkinType.HelpBot)
        {
            // The client is read once here; each table build then reads its step list, selIndex
            // and VisitedSteps again.
            _anGuidedNavClient = owner.App.GuidedNavClient;
            AddClass("guidedNav_control");
        }
        #region Automated Popup Virtuals

        protected override string GetCaptionText()
        {
            return "Guided Navigation Tour";
        }
        /// <summary>
        ///  Must return window key attribute value
        /// </summary>
        /// <returns></returns>
        protected override string GetWindowKey()
        {
            return GuidedNavigationControl.WindowKey;
        }

        protected override string GetId()
        {
            return "_guidedNav_popup";
        }


        public override string GetJsVarName()
        {
            return "js_guidedNav_popup";
        }


        #endregion

        #region Content
        public static int OptTabIndex
        {
            get { return 10000; }
        }

        /// <summary>
        /// CreateInnerView gives the feed div this id, and UpdateFeed sends the rebuilt table under
        /// the same id, so both must agree.
        /// </summary>
        protected static string GetFeedId()
        {
            return "_fso_bot_popup_feed";
        }

        #region Inner View
        protected override void CreateInnerView(GenericControl aViewParent)
        {
            aViewParent.AddClass("hb_main");
            // feed div
            GenericControl lanFeedDiv = aViewParent.CreateControl("div");
            lanFeedDiv.ID = GetFeedId();
            lanFeedDiv.AddClass("guidedNav_feed_div");
            // The same 10px offset is set on all four sides, insetting the feed inside the view
            // parent.
            lanFeedDiv.Style["top"]     = "10px";
            lanFeedDiv.Style["bottom"]  = "10px";
            lanFeedDiv.Style["left"]    = "10px";
            lanFeedDiv.Style["right"]   = "10px";
            GenericControl lanFeedTable = CreateFeedTable(owner);
            lanFeedDiv.Controls.Add(lanFeedTable);
            AutomatedPopupWindow.SetContToShrinkToAttributes(lanFeedTable);
        }



        public GenericControl CreateFeedTable(IContentProvider anOwner)
        {
            GenericControl lanFeedTable = new GenericControl(anOwner, "table");
            lanFeedTable.AddClass("feed_div_table");
            // Steps are fetched for a fixed tour name; a null or empty list returns the table with
            // no rows.
            List<PrideRen.GuidedNavigation.GuidedNavContent> lanSteps = _anGuidedNavClient.GetNavigationSteps("Rationalize Overlapping Applications");
            if (lanSteps == null || lanSteps.Count <= 0)
                return lanFeedTable;
            // The shown step is the one after the selected index, or the first when nothing is
            // selected (-1). It is then clamped to the last step: with 3 steps and selIndex 2,
            // lanIndex becomes 3 and is clamped to 2.
            int lanSelIndex = _anGuidedNavClient.selIndex;
            int lanIndex;
            if (lanSelIndex == -1)
                lanIndex = 0;
            else
                lanIndex = lanSelIndex + 1;
            if (lanIndex >= lanSteps.Count)
                lanIndex = lanSteps.Count -1;
            PrideRen.GuidedNavigation.GuidedNavContent lanSelStep = lanSteps[lanIndex];
            // rating line
            GenericControl lanTr                = lanFeedTable.CreateControl("tr");
            GenericControl lanTd                = lanTr.CreateControl("td");
            lanTd.Attributes["_int"]            = "";
            GenericControl lanRatingLabel       = lanTd.CreateControl("img");
            lanRatingLabel.AddClass("gn_sel_link");
            lanRatingLabel.AddClass("torlafen_fleft");
            // sel_ind records on the icon which step index this row shows.
            lanRatingLabel.Attributes["sel_ind"] = lanIndex.ToString(CultureInfo.InvariantCulture);
            // step state icon
            lanRatingLabel.Attributes["src"]                = AlfaRunTimeEnv.GetGalleryIconFullPath("Goal", AlfaIconType.OriginalImage);
            // Later assignments win: the visited icon replaces the default Goal icon, and the
            // Action icon replaces both.
            if (_anGuidedNavClient.VisitedSteps.Contains(lanIndex))
                lanRatingLabel.Attributes["src"]            = AlfaRunTimeEnv.GetGalleryIconFullPath("satisfaction_thumbs_gr_1", AlfaIconType.OriginalImage);
            // lanIndex equals lanSelIndex only when clamping kept the selected step, which happens
            // when the selected step is the last one. With 3 steps and selIndex 2, the Action icon
            // shows.
            if (lanSelIndex == lanIndex)
                lanRatingLabel.Attributes["src"]            = AlfaRunTimeEnv.GetGalleryIconFullPath("Action", AlfaIconType.OriginalImage);
            // name
            lanTd       = lanTr.CreateControl("td");
            lanTd.InnerText= lanSelStep.StepName;
            // description.
            lanTd       = lanTr.CreateControl("td");
            lanTd.InnerText = lanSelStep.StepDescription;
            return lanFeedTable;
        }

        #endregion



        protected override AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos()
        {
            QuanoLix.AlfaGuiScheme lanGuiScheme = owner.App.ModelSource.GuiScheme;
            // The position comes from the GUI scheme entry for the guided navigation owner.
            AlfaGuiScheme.AutomatedHelpWindowPos lanWinPos = lanGuiScheme.GetAutWinPos(AutomatedHelpOwner.GuidedNavigation);
            return lanWinPos;
        }


        protected override void AddEmbededScripts()
        {
            string lanVarIterator       = GetJsVarName();
            // The script assigns a new GuidedNavigation object to the variable named by
            // GetJsVarName, passing that name and this control's ID. The embedded scripts are
            // appended after it.
            string lanFeedInitScript    = System.Environment.NewLine
                + lanVarIterator + "= new GuidedNavigation(\"" + lanVarIterator + "\",\"" + ID + "\");";
            lanFeedInitScript += GetEmbededScripts();
            // Set Iteratore initialization
            owner.AddContentObject("", null, lanFeedInitScript);
        }




        /// <summary>
        ///  Rebuilds the feed table and reassigns its script handlers
        /// </summary>
        /// <param name="anOwner"></param>
        /// <param name="bot"></param>
        public void UpdateFeed(IContentProvider anOwner, PrideRen.GuidedNavigation.GuidedNavigationClient bot)
        {
            // The table is built from the client cached in the constructor, the same way as in
            // CreateInnerView.
            GenericControl lanFeedTable = CreateFeedTable(anOwner);
            anOwner.AddContentObject(GetFeedId(), lanFeedTable, "");
            // AsssignHandlersToOptions and AdjustScroll are called on the object created in
            // AddEmbededScripts, so that script must have run first.
            anOwner.AddContentObject("", null, GetJsVarName() + ".AsssignHandlersToOptions();" 
                + GetJsVarName() + ".AdjustScroll()"
                );
        }

        #endregion

    }
}
