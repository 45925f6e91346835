using System;
using System.Drawing;
using AlfaCore;

namespace TelbeVo
{
    /// <summary>
    /// Modal dialog that searches the help: a text field for the words and a result area. The client
    /// HelpSearchForm script sends the words as the "pat" element of a SearchHelp event; the
    /// application answers by replacing the result div ("hlpsrch__resdiv") with a table of the help
    /// pages found and calling InitResult, or by calling SetMessage when nothing is found, both on
    /// the global "js_helpsearchwordform".
    /// </summary>
    public class HelpSearchForm : ModalDialogForm
    {
        public const string JsVarName = "js_helpsearchwordform";
        public const string ResultDivId = "hlpsrch__resdiv";

        public HelpSearchForm(IContentProvider anOwner) : base(anOwner)
        {
            varName = JsVarName;
            ID = "hlpsrch_form";
        }

        protected override Size GetFrameSize()
        {
            return new Size(500, 400);
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            SetDlgCaption(Tr.Translate("Search Help"));

            GenericControl anInput = aViewDiv.CreateControl("input");
            anInput.ID = "hlpsrch_pat";
            anInput.ClassName = FocusMarkerClass;
            anInput.Attributes["type"] = "text";
            anInput.Attributes["data-element"] = "pat";
            anInput.Style["width"] = "100%";
            anInput.SetTabIndexAttribute(tabIndex++);
            aViewDiv.Controls.Add(CreateClearDiv());

            GenericControl aMessage = aViewDiv.CreateControl("span");
            aMessage.ID = "hlpsrch_msg";
            aMessage.Style["display"] = "none";
            aViewDiv.Controls.Add(CreateClearDiv());

            GenericControl aResult = aViewDiv.CreateControl("div");
            aResult.ID = ResultDivId;
            aResult.Style["overflow"] = "auto";
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Close"));
            WebButton searchBtn = CreateButton(aFooter, DlgResOk, Tr.Translate("Search"));
            searchBtn.SetPrimaryStyle();
        }

        protected override void AddEmbededScripts()
        {
            string cmd = String.Format("{0} = new HelpSearchForm(\"{0}\", \"{1}\");", varName, ID) + Environment.NewLine;
            owner.AddContentObject("", null, cmd);
        }
    }
}
