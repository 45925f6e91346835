/*
 * Renders a selector-based object view as a scrollable container. On top is an optional search
 * panel with a caption and a search edit, below it the object's right-hand view, and last a script
 * line that creates the matching client-side SBObjectView object. The constructor takes
 * identifiers from the presentation object, and CreateContent builds the child controls in page
 * order while advancing the tab counter. AddEmbededScripts then hands the client script to the
 * owner.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System.Threading;
using System.Globalization;

namespace TelbeVo
{
    public class SBObjectView : POControl
    {
        /// <summary>
        /// Same object as the one passed to the constructor, cast to its concrete type; every
        /// member below reads from it.
        /// </summary>
        protected PrideRen.SelectorBasedObjectView sbObjectView = null;
        /// <summary>
        /// Height in pixels reserved for the search panel; CreateContent adds 8 to it to offset the
        /// content view below.
        /// </summary>
        protected int panelHeight = 60;

        public SBObjectView(IContentProvider anOwner, AlfaPresentationObject anObj) : base(anOwner, anObj)
        {
            // anObj is expected to be a SelectorBasedObjectView, since its Id is read right away;
            // ID and the client variable name both take that Id, so the script built later refers
            // to this element.
            sbObjectView = anObj as PrideRen.SelectorBasedObjectView;
            base.Style["overflow"] = "auto";
            ID = sbObjectView.Id;
            varName = sbObjectView.Id;
            ClassName = "po jsobj";
        }

        protected void AddEmbededScripts()
        {
            // The thread culture is saved here and restored in the finally block, so the switch
            // made below does not carry over to later rendering on this thread, even if building
            // the script throws.
            curCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(127); //Invariant Culture
                StringBuilder sb = new StringBuilder();
                String str = "";

                // The first two script arguments are the same text, because varName and ID were
                // both set from the object's Id; the third is the inner view's Id.
                str = String.Format("{0} = new SBObjectView(\"{0}\", \"{1}\", \"{2}\");", varName, ID, sbObjectView.View.Id);
                sb.AppendLine(str);

                owner.AddContentObject("", null, sb.ToString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            int nTop = 0;
            AlfaView sview; 

            // The search panel is built only when the object reports a selector panel; otherwise
            // the right view starts at the top.
            if (sbObjectView.HasSelectorPanel())
            {
                GenericControl scont = CreateControl("div");
                scont.ClassName = "sbobjview_search_panel";

                if (!String.IsNullOrEmpty(sbObjectView.Caption))
                {
                    CreateCaptionControl(scont, sbObjectView.Caption); 
                }

                String recSelectorId = sbObjectView.Control.Id;
                EditSearch edt = new EditSearch(owner, sbObjectView.Id, recSelectorId, true, false);
                scont.Controls.Add(edt);
                edt.ID = recSelectorId;
                edt.RefImage = sbObjectView.BaseRefImage;
                edt.AddClass("sbobjview_edtsrch");
                edt.TabIndex = tabIndex++;
                edt.CreateContent(true);
                // With the panel present the right view starts at 60 + 8 = 68 px; without it nTop
                // stays 0.
                nTop += panelHeight + 8;

                ClientKeyNavHelper.EnableKeyNavigation(scont, "", Tr.Translate("Selector-Based View"));
            }

            sview = sbObjectView.RightView;
            if(sview!=null)
            {

                ViewPanel rview = new ViewPanel(owner, sview);
                this.Controls.Add(rview);
                rview.TabIndex = tabIndex++;
                // The view records the tab index given to its panel.
                sview.RuntimeTabIndex = rview.TabIndex;
                rview.CreateContent(true);
                rview.AddClass("sbobjview_content");
                rview.Style["top"] = nTop.ToString() + "px";
            }

            if (bInsertScript)
            {
                AddEmbededScripts();
            }
        }

        private void CreateCaptionControl(GenericControl aParent, String aCap)
        {
            GenericControl cap = aParent.CreateControl("div");
            cap.ClassName = "sbobjview_cap";
            GenericControl span = cap.CreateControl("span");
            span.InnerText = aCap.CleanInvalidXmlChars();
        }
    }
}
