using System;
using System.Drawing;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    /// <summary>
    /// Modal dialog with the help of one view: a link to the help page of each control of the view
    /// that has a help index. The view's own help page is ViewHelpUrl; a view whose controls have no
    /// help of their own gives an empty form (IsEmpty), and the caller opens ViewHelpUrl instead.
    /// The parent id is the client id of the element the help was asked from.
    /// </summary>
    public class ViewHelpForm : ModalDialogForm
    {
        private AlfaView view = null;
        private string parentId = "";
        private string viewHelpUrl = "";
        private bool bEmpty = true;

        public ViewHelpForm(IContentProvider anOwner, AlfaView aView, string aParentId) : base(anOwner)
        {
            view = aView;
            parentId = aParentId ?? "";
            varName = "_viewHelpForm";
            ID = varName;

            AlfaModelSource ms = owner.ModelSource;
            viewHelpUrl = AlfaHelpManager.GetHelpFile(ms, view.HelpFile ?? "", view.ViewDef.HelpIndex ?? "");
        }

        /// <summary>
        /// True when no control of the view has a help page; set by CreateContent.
        /// </summary>
        public bool IsEmpty
        {
            get { return bEmpty; }
        }

        /// <summary>
        /// The URL of the view's own help page, "" when it has none.
        /// </summary>
        public string ViewHelpUrl
        {
            get { return viewHelpUrl; }
        }

        protected override Size GetFrameSize()
        {
            return new Size(400, 300);
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            SetDlgCaption(Tr.Translate("Help") + " - " + Tr.TranslateMM(view.Caption));
            if (parentId != "")
                Attributes["parentid"] = parentId;

            AlfaModelSource ms = owner.ModelSource;
            GenericControl list = aViewDiv.CreateControl("div");
            list.AddClass("vh_list");

            bEmpty = true;
            for (int i = 0; i < view.Controls.Count; i++)
            {
                AlfaControl ctrl = view.Controls[i];
                if (ctrl.ControlDef == null || string.IsNullOrEmpty(ctrl.ControlDef.HelpIndex))
                    continue;
                string url = AlfaHelpManager.GetHelpFile(ms, view.HelpFile ?? "", ctrl.ControlDef.HelpIndex);
                if (string.IsNullOrEmpty(url))
                    continue;

                GenericControl link = list.CreateControl("a");
                link.AddClass("vh_link");
                link.Attributes["href"] = url;
                link.Attributes["target"] = "_blank";
                link.SetTabIndexAttribute(tabIndex++);
                link.InnerText = Tr.TranslateMM(string.IsNullOrEmpty(ctrl.Caption) ? ctrl.Name : ctrl.Caption);
                list.Controls.Add(CreateClearDiv());
                bEmpty = false;
            }

            if (!string.IsNullOrEmpty(viewHelpUrl))
            {
                GenericControl link = list.CreateControl("a");
                link.AddClass("vh_link vh_view");
                link.Attributes["href"] = viewHelpUrl;
                link.Attributes["target"] = "_blank";
                link.SetTabIndexAttribute(tabIndex++);
                link.InnerText = Tr.Translate("Help for this view");
            }
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            WebButton closeBtn = CreateButton(aFooter, DlgResCancel, Tr.Translate("Close"));
            closeBtn.SetPrimaryStyle();
        }

        protected override void AddEmbededScripts()
        {
            string cmd = String.Format("{0} = new ViewHelpForm(\"{0}\", \"{1}\");", varName, ID) + Environment.NewLine;
            owner.AddContentObject("", null, cmd);
        }
    }
}
