/*
 * Defines a modal dialog with a text span and an empty select for choosing a stereotype, plus
 * Cancel and OK buttons. The constructor fixes the element id and client variable name, hides the
 * dialog and renders it at once, so the markup exists before any client code shows it.
 */
using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class StereotypeSelector : ModalDialogForm
    {
        public StereotypeSelector(IContentProvider anOwner)
            : base(anOwner)
        {
            ID = "_ssselector";
            varName = "_sselector";
            // Tab indexes for the dialog's fields start at 20000 and increase by one for each
            // field added.
            this.tabIndex = 20000;

            Style["display"] = "none";

            CreateContent(true);
        }

        protected override Size GetFrameSize()
        {
            return new Size();
        }

        public override  void CreateDlgViewControls(GenericControl aViewDiv)
        {
            SetDlgCaption(Tr.Translate("Stereotype Selector"));

            GenericControl mainDiv  = aViewDiv.CreateControl("div");
            mainDiv.AddClass("ss_content");

            GenericControl span = mainDiv.CreateControl("span");
            span.ID = "ssText";
            span.ClassName = "ss_text";
            // Fixed placeholder text in the span with id ssText.
            span.InnerText = "place holder";

            mainDiv.Controls.Add(GenericControl.CreateClearDiv());

            GenericControl cmb = mainDiv.CreateControl("select");
            cmb.ID = "ssCmb";
            cmb.ClassName = "ss_cmbx fcs";
            cmb.SetTabIndexAttribute(tabIndex++);
            cmb.CreateContent(true);
        }
        public override void CreateFooterControls(GenericControl aFooter)
        {
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
            WebButton btn = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
            btn.SetPrimaryStyle();
        }
        protected override void AddEmbededScripts()
        {
            // The literal "_sselector" on the left is also passed as the first argument through
            // varName, so the two must stay equal to the value set in the constructor.
            string scripts = "_sselector = new StereotypeSelector(\"" + varName + "\", \"" + ID + "\",\"0\");" + Environment.NewLine;
            owner.AddContentObject("",null,scripts);
        }
    }
}
