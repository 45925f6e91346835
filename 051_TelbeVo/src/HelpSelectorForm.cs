using System;
using System.Drawing;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    /// <summary>
    /// Modal dialog of the masthead's context help: a list of the views on the page, of which the
    /// user picks the one whose help he wants. The client HelpSelectorForm script sends a ShowHelp
    /// event for the chosen view (its "poid"), which the application answers with the view's
    /// ViewHelpForm. Secondary views are left out, as they have no help of their own.
    /// </summary>
    public class HelpSelectorForm : ModalDialogForm
    {
        public HelpSelectorForm(IContentProvider anOwner) : base(anOwner)
        {
            varName = "_helpSelectorForm";
            ID = varName;
        }

        protected override Size GetFrameSize()
        {
            return new Size(400, 300);
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            SetDlgCaption(Tr.Translate("Context Help"));

            GenericControl cmb = aViewDiv.CreateControl("select");
            cmb.ID = "hsCmb";
            cmb.ClassName = "ss_cmbx " + FocusMarkerClass;
            cmb.Attributes["size"] = "10";
            cmb.Style["width"] = "100%";
            cmb.SetTabIndexAttribute(tabIndex++);

            PresentationObjectArray poArray = owner.PresentationManager.GetAllPresentationObjects();
            for (int i = 0; i < poArray.Count; i++)
            {
                AlfaView view = ((IPresentationObject)poArray[i]) as AlfaView;
                if (view == null || view.IsSecondaryView)
                    continue;
                GenericControl option = cmb.CreateControl("option");
                option.Attributes["value"] = view.Id;
                option.Attributes["poid"] = view.Id;
                option.InnerText = Tr.TranslateMM(string.IsNullOrEmpty(view.Caption) ? view.Name : view.Caption);
            }
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
            WebButton okBtn = CreateButton(aFooter, DlgResOk, Tr.Translate("Help"));
            okBtn.SetPrimaryStyle();
        }

        protected override void AddEmbededScripts()
        {
            string cmd = String.Format("{0} = new HelpSelectorForm(\"{0}\", \"{1}\");", varName, ID) + Environment.NewLine;
            owner.AddContentObject("", null, cmd);
        }
    }
}
