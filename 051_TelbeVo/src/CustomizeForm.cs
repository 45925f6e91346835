/*
 * Shows an AlfaView inside a modal dialog with Cancel and OK buttons, where OK gets the primary
 * style. The frame takes the view's width and its height plus 70, so a 400-pixel view yields a
 * 470-pixel frame. The client object is created under the _customizeForm variable, which also
 * serves as the ID.
 */
using System;
using System.Web.UI.HtmlControls;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class CustomizeForm: ModalDialogForm
    {
        private AlfaView view = null;


        public CustomizeForm(IContentProvider anOwner, AlfaView aView) : base(anOwner)
        {
            this.view = aView;
            this.varName   = "_customizeForm";
            this.ID = this.varName;
        }

        
        protected override System.Drawing.Size GetFrameSize()
        {
            return new System.Drawing.Size(this.view.Width, this.view.Height+70);
        }
        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            ViewPanel vp = new ViewPanel(this.owner, this.view);
            // Takes the next tab index and continues from the panel's TabIndex after rendering, so
            // later controls follow it in tab order.
            vp.TabIndex = this.tabIndex++;
            vp.CreateContent(true);
            this.tabIndex = vp.TabIndex;
            aViewDiv.Controls.Add(vp);
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
            WebButton okButton = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
            okButton.SetPrimaryStyle();
        }


        protected override void AddEmbededScripts()
        {
            // Emits, e.g., _customizeForm = new CustomizeForm("_customizeForm", "_customizeForm");
            string cmd = String.Format("{0} = new CustomizeForm(\"{0}\", \"{1}\");", this.varName, this.ID) + Environment.NewLine;
            owner.AddContentObject("", null, cmd);
        }
    }
}
