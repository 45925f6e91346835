/*
 * Reads two meta-model files chosen by the user and shows their object lists side by side, one tab
 * per object type, with each view scheme's items available in an extra tab. OnCompare reads both
 * files, builds the left and right lists with GetObjectLists, and pairs them by position into
 * ObjectsTabPages. A page's details event comes back to OnOpenObjectDetails, which looks the
 * scheme up in both model sources kept from the last compare. The hide flags are static, so they
 * outlast the dialog, and changing any of them rescans every open page.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign.MMMerge
{
	/// <summary>
	/// Compares two configurations object type by object type ("Compare Configurations..." of the
	/// developer studio): two meta-model files, read as the merge and replace commands read them,
	/// each into a model source of its own (the tab pages clear the view schemes' PO
	/// configurations of the objects they compare, so the running model is not compared in
	/// place). Each object type gets an
	/// ObjectsTabPage that pairs the objects by name; a double click on a view scheme opens its
	/// items side by side (ViewSchemeDetailsTabPage). The hide flags are shared by all pages and
	/// take effect on the next rescan.
	/// </summary>
	public class MMMergeDlg : AlfaResizeableForm
	{
		/// <summary>Pairs whose object stands only on the left are not listed.</summary>
		public static bool HideLeftOnly;
		/// <summary>Pairs whose object stands only on the right are not listed.</summary>
		public static bool HideRightOnly;
		/// <summary>Pairs with identical content are not listed.</summary>
		public static bool HideIdentical;

		/// <summary>
		/// Set by OnCompare and read by OnOpenObjectDetails; they stay null until a compare
		/// succeeds.
		/// </summary>
		AlfaModelSource leftMS;
		AlfaModelSource rightMS;
		AlfaMetaModel leftMM;
		AlfaMetaModel rightMM;

		private System.ComponentModel.Container components = null;
		private Panel topPanel;
		private Label leftLabel;
		private TextBox leftTextBox;
		private Button leftBrowseBtn;
		private Label rightLabel;
		private TextBox rightTextBox;
		private Button rightBrowseBtn;
		private Button compareBtn;
		private CheckBox hideLeftOnlyCheckBox;
		private CheckBox hideRightOnlyCheckBox;
		private CheckBox hideIdenticalCheckBox;
		private TabControl tabControl;

		public MMMergeDlg()
		{
			InitializeComponent();

			hideLeftOnlyCheckBox.Checked = HideLeftOnly;
			hideRightOnlyCheckBox.Checked = HideRightOnly;
			hideIdenticalCheckBox.Checked = HideIdentical;

			FormsTr.TranslateControl(this);
		}

		/// <summary>
		/// The object lists a configuration is compared by, one tab each: tab name and the list of
		/// the model source (the assemblies are those the meta-model file carries).
		/// </summary>
		public static NamedTObject<IList>[] GetObjectLists(AlfaModelSource aMS, AlfaMetaModel aMM)
		{
			// OnCompare pairs the left and right arrays by index, so this order must be the same
			// on every call. A null meta-model gives a null Assemblies list.
			return new NamedTObject<IList>[] {
				new NamedTObject<IList>("Classes", aMS.Classes),
				new NamedTObject<IList>("Enums", aMS.EnumManager.Enums),
				new NamedTObject<IList>("ViewSchemes", aMS.ViewManager.ViewSchemes),
				new NamedTObject<IList>("Views", aMS.ViewManager.Views),
				new NamedTObject<IList>("EditViews", aMS.ViewManager.EditViews),
				new NamedTObject<IList>("CustomEditors", aMS.ViewManager.CustomEditors),
				new NamedTObject<IList>("Reports", aMS.ReportManager.Reports),
				new NamedTObject<IList>("Workflows", aMS.WorkflowManager.DesignTimeTemplates),
				new NamedTObject<IList>("Assemblies", aMM != null ? aMM.Assemblies : null)
			};
		}

		private static AlfaMetaModel ReadMetaModel(string aFileName)
		{
			AlfaMetaModel mm = new AlfaMetaModel(new AlfaModelSource(true));
			mm.ReadXml(aFileName);
			return mm;
		}

		private void OnCompare(object sender, EventArgs e)
		{
			try
			{
				// A path of only spaces counts as missing; the exception reaches the catch below
				// and is shown like any read error.
				if (leftTextBox.Text.Trim().Length == 0 || rightTextBox.Text.Trim().Length == 0)
					throw new Exception(Tr.Translate("Please select the two configuration files to compare."));

				// The catch also restores the cursor, so a failed read does not leave the wait
				// cursor showing.
				Cursor = Cursors.WaitCursor;
				// The left file is read first. If the right file then fails, the left fields are
				// already replaced, but the old tabs stay because the Clear below is not reached.
				leftMM = ReadMetaModel(leftTextBox.Text.Trim());
				leftMS = leftMM.ModelSource;
				rightMM = ReadMetaModel(rightTextBox.Text.Trim());
				rightMS = rightMM.ModelSource;

				// This also removes any detail tabs opened for the previous pair of files.
				tabControl.TabPages.Clear();
				NamedTObject<IList>[] leftLists = GetObjectLists(leftMS, leftMM);
				NamedTObject<IList>[] rightLists = GetObjectLists(rightMS, rightMM);
				for (int i = 0; i < leftLists.Length; i++)
				{
					// Index i refers to the same object type on both sides, because both arrays
					// come from GetObjectLists.
					ObjectsTabPage page = new ObjectsTabPage(leftLists[i].Name, leftLists[i].Object, rightLists[i].Object);
					page.OnOpenObjectDetails += new MergeHandler(OnOpenObjectDetails);
					AddPage(page, page.Text);
				}
				Cursor = Cursors.Default;
			}
			catch (Exception ex)
			{
				Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
			}
		}

		private void AddPage(Control aPage, string aCaption)
		{
			TabPage tab = new TabPage(aCaption);
			aPage.Dock = DockStyle.Fill;
			tab.Controls.Add(aPage);
			tabControl.TabPages.Add(tab);
		}

		private void OnOpenObjectDetails(string objType, string objName)
		{
			try
			{
				// Only view schemes have a details page; a double click on any other type does
				// nothing.
				if (objType != "ViewScheme")
					return;
				AlfaViewScheme leftVS = leftMS.ViewManager.ViewSchemes.FindByName(objName);
				AlfaViewScheme rightVS = rightMS.ViewManager.ViewSchemes.FindByName(objName);
				// The details compare the items of both schemes; an object on one side only has none.
				if (leftVS == null || rightVS == null)
					return;
				// Every request adds a new tab named after the scheme, even if that scheme is
				// already open, and then selects it.
				AddPage(new ViewSchemeDetailsTabPage(leftVS, rightVS), objName);
				tabControl.SelectedIndex = tabControl.TabPages.Count - 1;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnHideChanged(object sender, EventArgs e)
		{
			// The statics are set before the rescans, so each page reads the new flags as it
			// rebuilds.
			HideLeftOnly = hideLeftOnlyCheckBox.Checked;
			HideRightOnly = hideRightOnlyCheckBox.Checked;
			HideIdentical = hideIdenticalCheckBox.Checked;
			for (int i = 0; i < tabControl.TabPages.Count; i++)
			{
				// AddPage puts exactly one control in each tab, so Controls[0] is that page; empty
				// tabs are skipped.
				if (tabControl.TabPages[i].Controls.Count == 0)
					continue;
				Control page = tabControl.TabPages[i].Controls[0];
				if (page is ObjectsTabPage)
					((ObjectsTabPage)page).Rescan();
				else if (page is ViewSchemeDetailsTabPage)
					((ViewSchemeDetailsTabPage)page).Rescan();
			}
		}

		private void OnBrowseLeft(object sender, EventArgs e)
		{
			SelectFile(leftTextBox);
		}

		private void OnBrowseRight(object sender, EventArgs e)
		{
			SelectFile(rightTextBox);
		}

		private void SelectFile(TextBox aTextBox)
		{
			using (OpenFileDialog fileDlg = new OpenFileDialog())
			{
				// Only XML files are offered, which are the files ReadMetaModel reads.
				fileDlg.Filter = "XML Files (*.xml)|*.xml";
				if (fileDlg.ShowDialog(this) == DialogResult.OK)
					aTextBox.Text = fileDlg.FileName;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.topPanel = new System.Windows.Forms.Panel();
			this.leftLabel = new System.Windows.Forms.Label();
			this.leftTextBox = new System.Windows.Forms.TextBox();
			this.leftBrowseBtn = new System.Windows.Forms.Button();
			this.rightLabel = new System.Windows.Forms.Label();
			this.rightTextBox = new System.Windows.Forms.TextBox();
			this.rightBrowseBtn = new System.Windows.Forms.Button();
			this.compareBtn = new System.Windows.Forms.Button();
			this.hideLeftOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this.hideRightOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this.hideIdenticalCheckBox = new System.Windows.Forms.CheckBox();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// topPanel
			// 
			this.topPanel.Controls.Add(this.leftLabel);
			this.topPanel.Controls.Add(this.leftTextBox);
			this.topPanel.Controls.Add(this.leftBrowseBtn);
			this.topPanel.Controls.Add(this.rightLabel);
			this.topPanel.Controls.Add(this.rightTextBox);
			this.topPanel.Controls.Add(this.rightBrowseBtn);
			this.topPanel.Controls.Add(this.compareBtn);
			this.topPanel.Controls.Add(this.hideLeftOnlyCheckBox);
			this.topPanel.Controls.Add(this.hideRightOnlyCheckBox);
			this.topPanel.Controls.Add(this.hideIdenticalCheckBox);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(800, 96);
			// 
			// leftLabel
			// 
			this.leftLabel.AutoSize = true;
			this.leftLabel.Location = new System.Drawing.Point(12, 12);
			this.leftLabel.Name = "leftLabel";
			this.leftLabel.Text = "Left";
			// 
			// leftTextBox
			// 
			this.leftTextBox.Location = new System.Drawing.Point(60, 9);
			this.leftTextBox.Name = "leftTextBox";
			this.leftTextBox.Size = new System.Drawing.Size(600, 20);
			// 
			// leftBrowseBtn
			// 
			this.leftBrowseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.leftBrowseBtn.Location = new System.Drawing.Point(666, 7);
			this.leftBrowseBtn.Name = "leftBrowseBtn";
			this.leftBrowseBtn.Size = new System.Drawing.Size(30, 23);
			this.leftBrowseBtn.Text = "...";
			this.leftBrowseBtn.Click += new System.EventHandler(this.OnBrowseLeft);
			// 
			// rightLabel
			// 
			this.rightLabel.AutoSize = true;
			this.rightLabel.Location = new System.Drawing.Point(12, 39);
			this.rightLabel.Name = "rightLabel";
			this.rightLabel.Text = "Right";
			// 
			// rightTextBox
			// 
			this.rightTextBox.Location = new System.Drawing.Point(60, 36);
			this.rightTextBox.Name = "rightTextBox";
			this.rightTextBox.Size = new System.Drawing.Size(600, 20);
			// 
			// rightBrowseBtn
			// 
			this.rightBrowseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.rightBrowseBtn.Location = new System.Drawing.Point(666, 34);
			this.rightBrowseBtn.Name = "rightBrowseBtn";
			this.rightBrowseBtn.Size = new System.Drawing.Size(30, 23);
			this.rightBrowseBtn.Text = "...";
			this.rightBrowseBtn.Click += new System.EventHandler(this.OnBrowseRight);
			// 
			// compareBtn
			// 
			this.compareBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.compareBtn.Location = new System.Drawing.Point(702, 34);
			this.compareBtn.Name = "compareBtn";
			this.compareBtn.Size = new System.Drawing.Size(86, 23);
			this.compareBtn.Text = "Compare";
			this.compareBtn.Click += new System.EventHandler(this.OnCompare);
			// 
			// hideLeftOnlyCheckBox
			// 
			this.hideLeftOnlyCheckBox.AutoSize = true;
			this.hideLeftOnlyCheckBox.Location = new System.Drawing.Point(12, 68);
			this.hideLeftOnlyCheckBox.Name = "hideLeftOnlyCheckBox";
			this.hideLeftOnlyCheckBox.Text = "Hide Left Only";
			this.hideLeftOnlyCheckBox.CheckedChanged += new System.EventHandler(this.OnHideChanged);
			// 
			// hideRightOnlyCheckBox
			// 
			this.hideRightOnlyCheckBox.AutoSize = true;
			this.hideRightOnlyCheckBox.Location = new System.Drawing.Point(160, 68);
			this.hideRightOnlyCheckBox.Name = "hideRightOnlyCheckBox";
			this.hideRightOnlyCheckBox.Text = "Hide Right Only";
			this.hideRightOnlyCheckBox.CheckedChanged += new System.EventHandler(this.OnHideChanged);
			// 
			// hideIdenticalCheckBox
			// 
			this.hideIdenticalCheckBox.AutoSize = true;
			this.hideIdenticalCheckBox.Location = new System.Drawing.Point(310, 68);
			this.hideIdenticalCheckBox.Name = "hideIdenticalCheckBox";
			this.hideIdenticalCheckBox.Text = "Hide Identical";
			this.hideIdenticalCheckBox.CheckedChanged += new System.EventHandler(this.OnHideChanged);
			// 
			// tabControl
			// 
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			// 
			// MMMergeDlg
			// 
			this.ClientSize = new System.Drawing.Size(800, 560);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.topPanel);
			this.Name = "MMMergeDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Compare Configurations";
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
