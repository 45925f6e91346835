/*
 * Shows a mandate's name and description and writes them back only when the dialog closes with OK
 * and the name passes the checks. A failed check cancels the close.
 */
using System;
using System.Windows.Forms;

using QuanoLix;

using AlfaCore;

using BellaTra;

namespace AlfaDesign
{
	/// <summary>
	/// Edits a mandate's name and description in place; the mandate panels store it after OK. OK
	/// keeps the dialog open on an empty name or on a name another mandate has: one in
	/// MandateNames (the design model's list, which holds the mandate's own old name too) or one
	/// the mandate manager knows under another reference.
	/// </summary>
	public class AlfaMandateDialog : Form
	{
		Button btnOK;
		Button btnCancel;
		TableLayoutPanel layout;
		TextBox edtName;
		TextBox edtDescription;

		AlfaMandate mandate;
		AlfaMandateManager manager;
		AlfaModelSource ms;

		public AlfaMandateDialog(AlfaMandate mandate, AlfaMandateManager manager, AlfaModelSource ms)
		{
			this.mandate = mandate;
			this.manager = manager;
			this.ms = ms;
			InitializeComponent();
			edtName.Text = mandate.Name;
			edtDescription.Text = mandate.Description;
			FormsTr.TranslateControl(this);
		}

		/// <summary>The names already taken; null when only the manager is asked.</summary>
		public AlfaStrArray MandateNames { get; set; }

		/// <summary>
		/// Reports a rejected entry by throwing; OnClosing turns the exception into an error
		/// message. The name is stored trimmed, the description as typed.
		/// </summary>
		void PutIntoMandate()
		{
			string name = edtName.Text.Trim();
			if (name.Length == 0)
			{
				edtName.Focus();
				throw new Exception(Tr.Translate("You must define a mandate name."));
			}
			// The mandate's own old name is left out because MandateNames holds it too, so keeping
			// "A" passes, while "B" already in the list fails.
			bool bTaken = name != mandate.Name && MandateNames != null && MandateNames.Contains(name);
			AlfaMandate other = manager != null ? manager.GetMandateByName(name) : null;
			// Finding the same mandate by its name is no conflict, because the Reference values
			// are compared.
			if (bTaken || (other != null && other.Reference != mandate.Reference))
			{
				edtName.Focus();
				throw new Exception(string.Format(Tr.Translate("A mandate with the name {0} already exists."), name));
			}
			// Written only after both checks, so a rejected name leaves the mandate unchanged.
			mandate.Name = name;
			mandate.Description = edtDescription.Text;
		}

		void OnClosing(object sender, FormClosingEventArgs e)
		{
			// Cancel or the close box skips the checks.
			if (DialogResult != DialogResult.OK)
				return;
			try
			{
				PutIntoMandate();
			}
			catch (Exception ex)
			{
				e.Cancel = true;
				AlfaGui.ShowError(this, ex);
			}
		}

		TextBox AddRow(string aCaption, int aRow)
		{
			Label label = new Label();
			label.Text = aCaption;
			label.AutoSize = true;
			label.Anchor = System.Windows.Forms.AnchorStyles.Left;
			TextBox box = new TextBox();
			box.Dock = DockStyle.Fill;
			layout.Controls.Add(label, 0, aRow);
			layout.Controls.Add(box, 1, aRow);
			return box;
		}

		void InitializeComponent()
		{
			this.layout = new TableLayoutPanel();
			this.layout.ColumnCount = 2;
			this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.layout.Dock = DockStyle.Fill;
			this.layout.Padding = new Padding(8);
			this.edtName = AddRow("Name", 0);
			this.edtDescription = AddRow("Description", 1);
			this.edtDescription.Multiline = true;
			this.edtDescription.Height = 80;
			this.btnOK = new Button();
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnCancel = new Button();
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Dock = DockStyle.Bottom;
			buttons.AutoSize = true;
			buttons.Controls.Add(this.btnCancel);
			buttons.Controls.Add(this.btnOK);
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(420, 190);
			this.Controls.Add(this.layout);
			this.Controls.Add(buttons);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Mandate";
			this.FormClosing += new FormClosingEventHandler(this.OnClosing);
		}
	}
}
