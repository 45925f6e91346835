/*
 * Test dialog for the full-text search manager of the runtime model source. It lists the search
 * groups of type Sql, builds an index for the chosen group, and runs a pattern search over it,
 * showing one hit at a time as HTML in an embedded browser. Group names appear translated in the
 * combo box, and groupNames maps each one back to the native name that the search manager calls
 * need. A search stores its result and a zero-based hit position, which Next and Previous move and
 * ShowDocument renders. Create Index and Search are enabled only when the manager is active and
 * has a group; Next and Previous are enabled only when a search returns several hits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;
using QuanoLix;

namespace EvlaVex
{
	#region TorlafenSearchManagerDlg
	public class AlfaSearchManagerDlg : Form
	{
		/// <summary>
		/// Model source passed to the constructor; only ShowDocument uses it, while the other
		/// handlers read AlfaRunTimeEnv.ModelSource.
		/// </summary>
		AlfaModelSource ms;
		Label label1;
		ComboBox cmbGroups;
		Button btnCreateIndex;
		GroupBox groupBox1;
		Button btnSearch;
		TextBox edtPattern;
		Label label2;
		private WebBrowser browser;
		/// <summary>
		/// Zero-based index of the hit being shown; the label displays this value plus one.
		/// </summary>
		int hitPos;

		private Button btnNext;
		private Button btnPrevious;
		AlfaSearchResult searchRes;
		private Label labResult;
		/// <summary>
		/// Maps translated display names to native group names; OnLoad fills it.
		/// </summary>
		Dictionary<string, string> groupNames = new Dictionary<string, string>();
		public AlfaSearchManagerDlg(AlfaModelSource aMS)
		{
			ms = aMS;
			InitializeComponent();
		}

		/// <summary>
		/// Returns the native name for a translated one; a missing key or an empty stored value
		/// falls back to the given name unchanged.
		/// </summary>
		public string GetNativeSearchGroupName(string nameTr) //the native name of the group is needed for the search group method
		{
			string nameOrg = "";
			groupNames.TryGetValue(nameTr, out nameOrg);
			if (String.IsNullOrEmpty(nameOrg))
				nameOrg = nameTr;
			return nameOrg;
		}	

		void OnLoad(object sender, System.EventArgs e)
		{
			btnCreateIndex.Enabled = false;
			btnSearch.Enabled = false;
			btnNext.Enabled = false;
			btnPrevious.Enabled = false;
			AlfaModelSource ams = AlfaRunTimeEnv.ModelSource;
			if (ams.SearchManager == null || !ams.SearchManager.IsActive)
			{
				labResult.Text = Tr.Translate("Search Manager is inactive");
				return;
			}
			AlfaStrArray searchGroups = ams.SearchManager.GetSearchGroupNamesByType("Sql", "");
			groupNames.Clear();
			for (int i = 0; i < searchGroups.Count; i++)
			{
				string nameOrg = searchGroups[i];
				string nameTr = Tr.TranslateMM(nameOrg);
				// When two native names translate to the same text, the first one keeps the
				// mapping, but both still appear in the combo box.
				if (!groupNames.ContainsKey(nameTr))
					groupNames.Add(nameTr, nameOrg);
				cmbGroups.Items.Add(nameTr);
			}
			if (searchGroups.Count > 0)
			{
				cmbGroups.SelectedIndex = 0; //search group to be searched
				btnSearch.Enabled = true;
				btnCreateIndex.Enabled = true;
			}
			else
				labResult.Text = "The Search Manager does not contain any search group definitions.";
			return;
		}

		void OnCreateIndex(object sender, System.EventArgs e)
		{
			// Clears any earlier hits and their navigation state before indexing.
			DisposeSearchResult();
			if (cmbGroups.SelectedIndex == -1) return;

			AlfaModelSource ams = AlfaRunTimeEnv.ModelSource;

			Cursor = Cursors.WaitCursor; //this.Cursor (of the form) so that child forms do not interfere
			try
			{
				DateTime n1 = DateTime.Now;
				string groupName = (string)cmbGroups.SelectedItem;
				groupName = GetNativeSearchGroupName(groupName);

				ams.SearchManager.CreateGroupIndex(ams, groupName);

				// The label shows the time the index build took, as a TimeSpan.
				labResult.Text = "Index has been created: " + (DateTime.Now - n1).ToString();
				Cursor = Cursors.Default;
			}
			catch (Exception ex)
			{
				// The cursor is reset before the error box appears, so it does not stay busy after
				// a failure.
				Cursor = Cursors.Default;
				AlfaGui.ShowError(ex.Message);
				return;
			}
		}

		void OnSearch(object sender, System.EventArgs e)
		{
			DisposeSearchResult();
			if (cmbGroups.SelectedIndex == -1) return;

			string searchGroupName = (string)cmbGroups.SelectedItem;
			searchGroupName = GetNativeSearchGroupName(searchGroupName);
			AlfaModelSource ams = AlfaRunTimeEnv.ModelSource;
			if (ams.SearchManager == null || !ams.SearchManager.IsActive)
			{
				labResult.Text = Tr.Translate("Search Manager is inactive");
				return;
			}

			// State is reset before searching, so a failed or empty search leaves no hit to
			// navigate.
			searchRes = null;
			hitPos = 0;
			btnPrevious.Enabled = false;
			btnNext.Enabled = false;
			labResult.Text = "Searching...";
			// Repaints at once so the Searching text is visible while the search call blocks.
			this.Refresh();
			string query = GetQuery();
			// A blank or whitespace-only pattern returns here without running a search.
			if (query == "") return;
			Cursor = Cursors.WaitCursor;
			DateTime n1 = DateTime.Now;
			try
			{
				searchRes = AlfaRunTimeEnv.ModelSource.SearchManager.SearchGroup(ams, searchGroupName, query, 0, 3);
				Cursor = Cursors.Default;
			}
			catch (Exception ex)
			{
				Cursor = Cursors.Default;
				AlfaGui.ShowError(ex.Message);
				return;
			}
			// A null result is reported as zero hits.
			if (searchRes == null)
			{
				labResult.Text = String.Format("Found {0} in {1}", 0, DateTime.Now - n1);
				return;
			}			
			int nHits = searchRes.Count;
			labResult.Text = String.Format("Found {0} in {1}", nHits, DateTime.Now - n1);
			this.Refresh();
			// The first hit is shown at once, and Next is enabled only when a second hit exists.
			if (nHits > 0)
			{
				hitPos = 0;
				if (nHits > 1)
					btnNext.Enabled = true;
				ShowDocument();
			}
		}


		string GetQuery()
		{
			string q = edtPattern.Text.Trim();
			if (q == "") return "";
			return q;
		}

		private void ShowDocument()
		{
			// Renders the hit at hitPos of searchRes, so both values must come from the same
			// search.
			string html = ms.SearchManager.GetDocumentHtml(ms, searchRes, hitPos);
			browser.DocumentText = html;
		}

		private void OnPrevious(object sender, EventArgs e)
		{
			// Previous is disabled on reaching the first hit, and Next is re-enabled whenever a
			// later hit exists.
			hitPos--;
			labResult.Text = String.Format("{0} of {1}", hitPos + 1, searchRes.Count);
			if (hitPos == 0)
				btnPrevious.Enabled = false;
			if (hitPos < searchRes.Count - 1)
				btnNext.Enabled = true;
			ShowDocument();
		}

		private void OnNext(object sender, EventArgs e)
		{
			// With three hits and hitPos 1, Next sets hitPos to 2, shows 3 of 3, disables Next and
			// enables Previous.
			hitPos++;
			labResult.Text = String.Format("{0} of {1}", hitPos + 1, searchRes.Count);
			if (hitPos == searchRes.Count - 1)
				btnNext.Enabled = false;
			if (hitPos > 0)
				btnPrevious.Enabled = true;
			ShowDocument();
		}

		void DisposeSearchResult()
		{
			// The reset only runs when a result is held, so the label keeps its text when there
			// was no result.
			if (searchRes != null)
			{
				searchRes = null;
				btnPrevious.Enabled = false;
				btnNext.Enabled = false;
				labResult.Text = "";
			}
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only an explicit dispose releases the designer components; the base form is disposed
			// in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Form Designer support.
		/// Do not change the contents of this method with the code editor.
		/// </summary>
		IContainer components;
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaSearchManagerDlg));
			this.label1 = new Label();
			this.cmbGroups = new ComboBox();
			this.btnCreateIndex = new Button();
			this.groupBox1 = new GroupBox();
			this.browser = new WebBrowser();
			this.btnNext = new Button();
			this.btnPrevious = new Button();
			this.labResult = new Label();
			this.btnSearch = new Button();
			this.edtPattern = new TextBox();
			this.label2 = new Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(106, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = Tr.Translate("Search Object Name");
			// 
			// cmbGroups
			// 
			this.cmbGroups.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbGroups.FlatStyle = FlatStyle.Popup;
			this.cmbGroups.FormattingEnabled = true;
			this.cmbGroups.Location = new System.Drawing.Point(15, 44);
			this.cmbGroups.Name = "cmbGroups";
			this.cmbGroups.Size = new System.Drawing.Size(363, 21);
			this.cmbGroups.TabIndex = 1;
			// 
			// btnCreateIndex
			// 
			this.btnCreateIndex.Location = new System.Drawing.Point(396, 42);
			this.btnCreateIndex.Name = "btnCreateIndex";
			this.btnCreateIndex.Size = new System.Drawing.Size(85, 23);
			this.btnCreateIndex.TabIndex = 2;
			this.btnCreateIndex.Text = Tr.Translate("Create Index");
			this.btnCreateIndex.UseVisualStyleBackColor = true;
			this.btnCreateIndex.Click += new EventHandler(OnCreateIndex);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.groupBox1.Controls.Add(this.browser);
			this.groupBox1.Controls.Add(this.btnNext);
			this.groupBox1.Controls.Add(this.btnPrevious);
			this.groupBox1.Controls.Add(this.labResult);
			this.groupBox1.Controls.Add(this.btnSearch);
			this.groupBox1.Controls.Add(this.edtPattern);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Location = new System.Drawing.Point(15, 93);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(645, 356);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = Tr.Translate("Test Search");
			// 
			// browser
			// 
			this.browser.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.browser.Location = new System.Drawing.Point(6, 97);
			this.browser.MinimumSize = new Size(20, 20);
			this.browser.Name = "browser";
			this.browser.Size = new System.Drawing.Size(633, 253);
			this.browser.TabIndex = 12;
			// 
			// btnNext
			// 
			this.btnNext.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnNext.Enabled = false;
			this.btnNext.Location = new System.Drawing.Point(614, 57);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(25, 23);
			this.btnNext.TabIndex = 11;
			this.btnNext.Text = ">";
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new EventHandler(OnNext);
			// 
			// btnPrevious
			// 
			this.btnPrevious.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnPrevious.Enabled = false;
			this.btnPrevious.Location = new System.Drawing.Point(564, 57);
			this.btnPrevious.Name = "btnPrevious";
			this.btnPrevious.Size = new System.Drawing.Size(25, 23);
			this.btnPrevious.TabIndex = 10;
			this.btnPrevious.Text = "<";
			this.btnPrevious.UseVisualStyleBackColor = true;
			this.btnPrevious.Click += new EventHandler(OnPrevious);
			// 
			// labResult
			// 
			this.labResult.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.labResult.BackColor = Color.WhiteSmoke;
			this.labResult.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.labResult.ForeColor = Color.DarkRed;
			this.labResult.Location = new System.Drawing.Point(101, 57);
			this.labResult.Name = "labResult";
			this.labResult.Size = new System.Drawing.Size(457, 23);
			this.labResult.TabIndex = 6;
			this.labResult.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// btnSearch
			// 
			this.btnSearch.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnSearch.Location = new System.Drawing.Point(564, 28);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(75, 23);
			this.btnSearch.TabIndex = 2;
			this.btnSearch.Text = Tr.Translate("Search");
			this.btnSearch.UseVisualStyleBackColor = true;
			this.btnSearch.Click += new EventHandler(OnSearch);
			// 
			// edtPattern
			// 
			this.edtPattern.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.edtPattern.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.edtPattern.Location = new System.Drawing.Point(101, 31);
			this.edtPattern.Name = "edtPattern";
			this.edtPattern.Size = new System.Drawing.Size(457, 20);
			this.edtPattern.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(17, 31);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(78, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = Tr.Translate("Search Pattern");
			// 
			// TorlafenSearchManagerDlg
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(692, 473);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnCreateIndex);
			this.Controls.Add(this.cmbGroups);
			this.Controls.Add(this.label1);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(700, 500);
			this.Name = "AlfaSearchManagerDlg";
			this.Text = Tr.Translate("Full-Text Search Manager");
			this.Load += new EventHandler(OnLoad);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
	#endregion
}
