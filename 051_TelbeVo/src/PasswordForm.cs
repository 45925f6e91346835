/*
 * Modal dialog for changing a password, with three password fields (current, new, confirmation) in
 * a one-column table, each under its own label row, and Cancel and OK buttons in the footer. The
 * fixed IDs _cpf_oldpwd, _cpf_newpwd and _cpf_reppwd and the variable js_passwordform link the
 * markup to the client script. OldPassEmpty and AfterLogin are read only when the controls and the
 * script are created, so they must be set before that.
 */
using System;
using System.Web;
using System.Web.UI;
using PrideRen.Html;
using QuanoLix;
using AlfaCore;
using System.Drawing;
using PrideRen;
using QuanoLix.Utilities;
using System.Globalization;

namespace TelbeVo
{
	public class PasswordForm : ModalDialogForm
	{
        public const string JsVarName = "js_passwordform";
        private bool bAfterLogin = false;
        private bool bOldPassEmpty = false;

        public PasswordForm(IContentProvider anOwner)
            : base(anOwner)
        {
            ID = "passwordform";
            varName = JsVarName;
        }

		/// <summary>
		/// When true, the current-password field is rendered disabled.
		/// </summary>
		public bool OldPassEmpty
		{
			get { return bOldPassEmpty; }
			set { bOldPassEmpty = value; }
		}

		/// <summary>
		/// Passed to the client PasswordForm constructor as its third argument.
		/// </summary>
		public bool AfterLogin
		{
			get { return bAfterLogin; }
			set { bAfterLogin = value; }
		}

		protected override Size GetFrameSize()
		{
            // Fixed frame size in pixels, width 360 by height 290.
            return new Size(360, 290);
		}

		public override void CreateDlgViewControls(GenericControl aViewDiv)
		{
			SetDlgCaption(Tr.Translate("Change password"));

			GenericControl tbl = aViewDiv.CreateControl("table");

			GenericControl tr = tbl.CreateControl("tr");
            GenericControl td = tr.CreateControl("td");
            td.InnerText = Tr.Translate("Current password");

			tr = tbl.CreateControl("tr");
            td = tr.CreateControl("td");

            // Each field is added to its cell before its content is created, and the dialog's tab
            // index is then read back from the edit.
            Edit edit = new Edit(owner);
            td.Controls.Add(edit);
            edit.ID = "_cpf_oldpwd";
			edit.Placeholder = AlfaCore.Tr.Translate("Please enter the old password");
			edit.Type = Edit.EditType.Password;
			edit.TabIndex = tabIndex++;
			edit.CreateContent(false);
            tabIndex = edit.TabIndex;

            edit.AddClass(FocusMarkerClass);

            if (bOldPassEmpty)
                edit.Disabled = true;

			tr = tbl.CreateControl("tr");
            td = tr.CreateControl("td");
            td.InnerText = Tr.Translate("New password");

			tr = tbl.CreateControl("tr");
            td = tr.CreateControl("td");

            edit = new Edit(owner);
            td.Controls.Add(edit);
            edit.ID = "_cpf_newpwd";
			edit.Placeholder = AlfaCore.Tr.Translate("Please enter the new password");
			edit.Type = Edit.EditType.Password;
			edit.TabIndex = tabIndex++;
			edit.CreateContent(false);
            tabIndex = edit.TabIndex;

            edit.AddClass(FocusMarkerClass);

			tr = tbl.CreateControl("tr");
            td = tr.CreateControl("td");
            td.InnerText = Tr.Translate("Confirm New Password");

			tr = tbl.CreateControl("tr");
            td = tr.CreateControl("td");

            edit = new Edit(owner);
            td.Controls.Add(edit);
            edit.ID = "_cpf_reppwd";
			edit.Placeholder = AlfaCore.Tr.Translate("Please reenter the new password");
			edit.Type = Edit.EditType.Password;
			edit.TabIndex = tabIndex++;
			edit.CreateContent(false);
            tabIndex = edit.TabIndex;

            edit.AddClass(FocusMarkerClass);
		}

		public override void CreateFooterControls(GenericControl aFooter)
		{
            // Cancel is created before OK, and only OK gets the primary style.
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
			WebButton btnOk = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
			btnOk.SetPrimaryStyle();
		}

        protected override void AddEmbededScripts()
        {
            // bool.ToString gives "True" or "False", so it is lower-cased to form a JavaScript
            // literal, e.g. js_passwordform = new PasswordForm("js_passwordform", "passwordform",
            // true);
            string sCreateScript = string.Format("{0} = new PasswordForm(\"{0}\", \"{1}\", {2});", new string[]{
					varName, ID, bAfterLogin.ToString(CultureInfo.InvariantCulture).ToLowerInvariant()
				}) + Environment.NewLine;

            owner.AddContentObject("", null, sCreateScript);
        }
	}
}
