/*
 * Shows a modal link-selector dialog built from the dataset in the triggering event's action info.
 * Each dataset row becomes a table row. Rows named "-" render as blank spacers. Every other row
 * gets a span whose torlafen_view attribute holds view-navigation XML for Application.aspx, built
 * from the row's reference and its VIEW column. The event's NewTab value goes both into the links
 * and into the client NavigationSelectorForm object.
 */
using System;
using System.Drawing;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System.Web;

namespace TelbeVo
{
    public class NavigationSelectorForm : ModalDialogForm
    {
        private PresentationEvent ev = null;

        public NavigationSelectorForm(IContentProvider anOwner, PresentationEvent anEvent)
           : base(anOwner)
        {
            // The event must be stored before CreateContent(true) runs, because
            // CreateNavigationLinks and AddEmbededScripts both read it.
            ev = anEvent;
            ID = "_navSelectorForm";
            // The client variable name is the fixed ID, so the script assigns to
            // "_navSelectorForm".
            varName = ID;
            CreateContent(true);
        }

        protected override void AddEmbededScripts()
        {
            string emb = String.Format("{0} = new NavigationSelectorForm(\"{0}\", \"{1}\", \"{2}\");", varName, ID, ev.NewTab) + Environment.NewLine;
            owner.AddContentObject("", null, emb);
        }

        protected override Size GetFrameSize()
        {
            // The dialog frame is fixed at 700 by 500 pixels.
            return new Size(700, 500);
        }
        public override void CreateFooterControls(GenericControl aFooter)
        {
            // Cancel is the only footer button.
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            SetDlgCaption(Tr.Translate("Link Selector"));
            GenericControl viewFrm = aViewDiv.CreateControl("div");
            viewFrm.ClassName = "navsel_cnt";

            CreateNavigationLinks(viewFrm);
        }
        private void CreateNavigationLinks(GenericControl rbFrame)
        {
            GenericControl tbl = rbFrame.CreateControl("table");
            tbl.Style["width"] = "100%";
            GenericControl col = tbl.CreateControl("col");
            col.Attributes["width"] = "100%";

            AlfaDataSet ds = ev.ActionInfo.DataSet;
            for (int i = 0; i < ds.Count; i++)
            {
                GenericControl tr = tbl.CreateControl("tr");
                GenericControl td = tr.CreateControl("td");
                td.Style["vertical-align"] = "middle";      // Otherwise linked text with icon will be aligned to bottom of icon.
                string caption = ds.GetString(i, "NAME");
                // A caption of exactly "-" renders a non-breaking space and no link.
                if (caption == "-")
                    td.InnerHtml = "&nbsp;";
                else
                {
                    string view = ds.GetString(i, "VIEW");
                    AlfaActionInfo linkAi = new AlfaActionInfo();
                    linkAi.Reference = ds[i].Reference;
                    linkAi.View = view;
                    string viewXml = ControlRenderingHelper.CreateViewNavigationLink(owner, "Application.aspx", linkAi, ev.NewTab, null);
                    GenericControl spn = td.CreateControl("span");
                    spn.ClassName = "ext_link";
                    spn.Attributes["torlafen_view"] = viewXml;
                    // Invalid XML characters are stripped from the caption before it is set as
                    // text.
                    spn.InnerText = caption.CleanInvalidXmlChars();
                    // The tab index goes up once per link, so the tab order follows the dataset
                    // rows; spacer rows take none.
                    spn.SetTabIndexAttribute(tabIndex++);
                }
            }
        }
    }
}
