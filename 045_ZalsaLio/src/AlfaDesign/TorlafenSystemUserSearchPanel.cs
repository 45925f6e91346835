/*
 * Builds a search bar docked at the top of a form, with a pattern text box, a combo box choosing
 * which user property to search, an Update button and a label showing the search limit. While the
 * text box or combo box has focus, the form's AcceptButton is switched to the Update button so
 * Enter runs the search, and it is put back on losing focus or on disposal. Clicking Update calls
 * the UpdatePressed hook with no arguments. The handler then reads Pattern and Property to run the
 * search.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;
using QuanoLix;
using BellaTra;

namespace AlfaDesign
{
	public class AlfaSystemUserSearchPanel : AlfaDecorPanel30
	{
		ComboBox cmbSearchProperty;
		TextBox edtSearchPattern;
		AlfaButtonControl btnUpdate;

		Label labSearchPattern;
		Label labSearchLimit;
		System.Windows.Forms.Form mainForm;
		/// <summary>
		/// Accept button to restore when the inputs lose focus or the panel is disposed.
		/// </summary>
		IButtonControl prevAcceptButton;
		/// <summary>
		/// Zero means no search limit is set. It only changes the label text.
		/// </summary>
		int maxCount;

		public AlfaSystemUserDataSetPanel.SystemUserUpdateHook UpdatePressed;

		AlfaStrArray boolProperties;

		public AlfaSystemUserSearchPanel(Form mainForm, int maxCount)
		{
			this.mainForm = mainForm;
			// Captured before any focus event so prevAcceptButton holds the form's button even if
			// the fields never gained focus.
			this.prevAcceptButton = mainForm.AcceptButton;
			this.maxCount = maxCount;

			this.InitControls();
			this.FillComboBoxes();

			// Both inputs share the same handlers, so Enter triggers Update from either of them.
			edtSearchPattern.GotFocus += this.OnGotFocus;
			cmbSearchProperty.GotFocus += this.OnGotFocus;

			edtSearchPattern.LostFocus += this.OnLostFocus;
			cmbSearchProperty.LostFocus += this.OnLostFocus;

			// Runs after InitControls so every created control is included in the translation.
			BellaTra.FormsTr.TranslateControl(this);

		}
		void OnGotFocus(Object sender, EventArgs e)
		{
			if (mainForm != null)
			{
				// Re-reads the form's current accept button on each focus gain, so a button
				// assigned after construction is the one restored.
				prevAcceptButton = mainForm.AcceptButton;
				mainForm.AcceptButton = btnUpdate;
			}
		}
		void OnLostFocus(Object sender, EventArgs e)
		{
			if (mainForm != null)
			{
				mainForm.AcceptButton = prevAcceptButton;
			}
		}
		void InitControls()
		{
			this.SuspendLayout();

			edtSearchPattern = new TextBox();
			edtSearchPattern.Location = new Point(10, 30);
			edtSearchPattern.Size = new Size(100, 20);
			edtSearchPattern.TabIndex = 0;
			Controls.Add(edtSearchPattern);

			cmbSearchProperty = new ComboBox();
			cmbSearchProperty.Location = new Point(117, 30);
			cmbSearchProperty.Size = new Size(177, 21);
			cmbSearchProperty.TabIndex = 1;
			cmbSearchProperty.DropDownStyle = ComboBoxStyle.DropDownList;
			Controls.Add(cmbSearchProperty);

			btnUpdate = new AlfaButtonControl();
			btnUpdate.BackColor = System.Drawing.SystemColors.ControlLight;
			btnUpdate.Location = new Point(310, 28);
			btnUpdate.Size = new Size(75, 22);
			btnUpdate.TabIndex = 3;
			btnUpdate.Text = "Update";
			btnUpdate.UseVisualStyleBackColor = true;
			btnUpdate.Click += new EventHandler(this.OnUpdateClicked);
			Controls.Add(btnUpdate);

			this.labSearchPattern = new Label();
			this.labSearchPattern.AutoSize = true;
			this.labSearchPattern.Location = new Point(8, 10);
			this.labSearchPattern.Size = new Size(77, 13);
			this.labSearchPattern.TabIndex = 3;
			this.labSearchPattern.Text = "Search Pattern";
			Controls.Add(this.labSearchPattern);

			labSearchLimit = new Label();
			labSearchLimit.AutoSize = true;
			// Places the label 50 px right of the button and a quarter of its height lower. With
			// the values above, that gives X = 310+75+50 = 435 and Y = 28+22/4 = 33 (integer
			// division).
			labSearchLimit.Location = new Point(btnUpdate.Location.X + btnUpdate.Size.Width + 50, btnUpdate.Location.Y + btnUpdate.Size.Height / 4);
			labSearchLimit.ForeColor = AlfaGuiScheme.CurrentScheme.CaptionBarWarningForeColor;
			// For example, a maxCount of 500 yields "The search limit has been set to 500".
			if (this.maxCount == 0)
				labSearchLimit.Text = Tr.Translate("The search limit has not been defined.");
			else
				labSearchLimit.Text = Tr.Translate("The search limit has been set to ") + maxCount.ToString();
			Controls.Add(this.labSearchLimit);

			this.Height = 90;

			this.BackColor = ColorTranslator.FromHtml("#E7ECEE");

			this.Dock = DockStyle.Top;
			this.ResumeLayout(false);

		}

		protected override void Dispose(bool disposing)
		{
			// Restores only if the Update button is still the accept button, so a button set
			// elsewhere afterwards is not overwritten.
			if (disposing && mainForm != null && mainForm.AcceptButton == btnUpdate)
				mainForm.AcceptButton = prevAcceptButton;

			base.Dispose(disposing);
		}

		void OnUpdateClicked(Object sender, EventArgs e)
		{
			// With no handler attached, a click does nothing.
			if (UpdatePressed != null)
				UpdatePressed();
		}

		void FillComboBoxes()
		{
			NamedTObject<AlfaSystemUserDataSetPanel.SearchTypes> pair = new NamedTObject<AlfaSystemUserDataSetPanel.SearchTypes>(
				Tr.Translate("Email"), AlfaSystemUserDataSetPanel.SearchTypes.EMail);
			cmbSearchProperty.Items.Add(pair);

			pair = new NamedTObject<AlfaSystemUserDataSetPanel.SearchTypes>(Tr.Translate("First Name"), AlfaSystemUserDataSetPanel.SearchTypes.FirstName);
			cmbSearchProperty.Items.Add(pair);

			pair = new NamedTObject<AlfaSystemUserDataSetPanel.SearchTypes>(Tr.Translate("Last Name"), AlfaSystemUserDataSetPanel.SearchTypes.LastName);
			cmbSearchProperty.Items.Add(pair);

			pair = new NamedTObject<AlfaSystemUserDataSetPanel.SearchTypes>(Tr.Translate("User Name"), AlfaSystemUserDataSetPanel.SearchTypes.UserName);
			cmbSearchProperty.Items.Add(pair);

			boolProperties = new AlfaStrArray();
			// Holds a single entry, the DeletionRequest search type's name as text, exposed
			// through BoolProperties.
			boolProperties.Add(AlfaUserDataSetPanel.SearchTypes.DeletionRequest.ToString());

			// Preselects the first item, Email. The list style stops free text, so Property always
			// has an item to cast.
			cmbSearchProperty.SelectedIndex = 0;
		}

		public AlfaSystemUserDataSetPanel.SearchTypes Property
		{
			get
			{
				return (cmbSearchProperty.SelectedItem as NamedTObject<AlfaSystemUserDataSetPanel.SearchTypes>).Object;
			}
		}

		public string Pattern
		{
			get
			{
				return edtSearchPattern.Text;
			}
		}

		public AlfaStrArray BoolProperties
		{
			get
			{
				return this.boolProperties;
			}
		}

		public void HighlightPattern()
		{
			// Selecting first lets the user overwrite the old pattern. Focusing also fires
			// OnGotFocus, which makes Enter press Update.
			edtSearchPattern.SelectAll();
			edtSearchPattern.Focus();
		}
	}
}
