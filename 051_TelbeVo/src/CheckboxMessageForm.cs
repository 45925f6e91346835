/*
 * A modal dialog showing a caption, a message, one labelled checkbox and an OK button. The caller
 * sets Caption, Msg, CheckboxMsg, SubtypeForEvent and AfterLogin before the dialog content is
 * created, because CreateDlgViewControls and AddEmbededScripts read them. The subtype is written
 * on the checkbox as x-subtype, and AfterLogin goes to the client constructor as a JS boolean.
 */
using System;
using QuanoLix;
using AlfaCore;
using System.Drawing;
using PrideRen.Html;
using PrideRen;
using System.Globalization;

namespace TelbeVo
{
    public class CheckboxMessageForm : ModalDialogForm
    {
        public enum Subtypes
        {
            None,
            DisableExpandCultureWarning,
            CheckExpandConfigCultureWarning
        }

        public const string JsVarName = "js_checkboxmessageform";

        private string caption = "";
        private string msg = "";
        private string checkboxmsg = "";
        private string subtypeForEvent = "";
        private bool bAfterLogin = false;

        public CheckboxMessageForm(IContentProvider anOwner) : base(anOwner)
        {
            this.ID = "checkboxmessageform";
            varName = JsVarName;
        }

        public bool AfterLogin
        {
            get { return bAfterLogin; }
            set { bAfterLogin = value; }
        }


        public string SubtypeForEvent
        {
            get { return subtypeForEvent; }
            set { subtypeForEvent = value; }
        }
        
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string CheckboxMsg
        {
            get { return checkboxmsg; }
            set { checkboxmsg = value; }
        }
        

        public string Msg
        {
            get { return msg; }
            set { msg = value; }
        }

        /// <summary>
        /// The frame size is fixed at 500 by 200, whatever the message length.
        /// </summary>
        protected override Size GetFrameSize()
        {
            return new Size(500, 200);
        }


        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            SetDlgCaption(Caption);

            GenericControl mainTable = aViewDiv.CreateControl("table");
            GenericControl tr = mainTable.CreateControl("tr");
            GenericControl cell = tr.CreateControl("td");

            GenericControl textDiv = cell.CreateControl("div");
            textDiv.InnerText = Msg;

            GenericControl chekBoxWrap = cell.CreateControl("div");
            // A 50px top margin puts the checkbox below the message.
            chekBoxWrap.Style["margin-top"] = "50px";
            chekBoxWrap.AddClass("dshf_chkwrap");
            GenericControl webCheckBox = chekBoxWrap.CreateControl("input");
            
            webCheckBox.Attributes["type"] = "checkbox";
            webCheckBox.ID = "_cmf_chk";
            webCheckBox.SetTabIndexAttribute(tabIndex++);
            webCheckBox.Attributes["x-subtype"] = subtypeForEvent;
            
            GenericControl settingDescription = chekBoxWrap.CreateControl("label");
            // The label's for attribute points at the checkbox id, so clicking the text toggles
            // the box.
            settingDescription.Attributes["for"] = webCheckBox.ID;
            settingDescription.InnerText = checkboxmsg;

            tabIndex = webCheckBox.TabIndex;
            
            // The checkbox carries the focus marker class.
            webCheckBox.AddClass(FocusMarkerClass);
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            WebButton okBtn = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
            okBtn.SetPrimaryStyle();
        }

        protected override void AddEmbededScripts()
        {
            // Boolean ToString gives "True" or "False", so it is lowercased to form the JS literal
            // true or false.
            string script = string.Format("{0} = new CheckboxMessageForm(\"{0}\", \"{1}\", {2});", varName, ID, bAfterLogin.ToString(CultureInfo.InvariantCulture).ToLowerInvariant()) + Environment.NewLine;

            owner.AddContentObject("", null, script);
        }
        
    }
}
