using System;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using BellaTra;
using ZendeLin;

namespace AlfaDesign
{
	/// <summary>
	/// Lets users tick model tags: all tags the model's objects carry (rescanned into
	/// ExpandManager.MetaModelTags, as the web tag editor PropGridMMTagEditorHandler does) plus the
	/// tags handed in, those handed in ticked. "Add Tag" adds a new tag to the model's tag list;
	/// "Refresh" rescans the model. After OK, Checked holds the ticked tags in list order.
	/// </summary>
	public class MMTagEditor : AlfaResizeableForm
	{
		AlfaModelSource ms;
		AlfaStrArray checkedTags;

		private System.ComponentModel.Container components = null;
		private ToolStrip toolStrip1;
		private ToolStripButton btnRefresh;
		private ToolStripSeparator sepAdd;
		private ToolStripTextBox txtNewTag;
		private ToolStripButton btnAdd;
		private CheckedListBox tagList;
		private Panel panel1;
		private Button OkBtn;
		private Button closeBtn;

		public MMTagEditor(AlfaModelSource aMS, AlfaStrArray aCheckedTags)
		{
			InitializeComponent();

			this.ms = aMS;
			this.checkedTags = new AlfaStrArray();
			if (aCheckedTags != null)
				this.checkedTags.Adjoin(aCheckedTags);

			Rescan();
			FormsTr.TranslateControl(this);
		}

		/// <summary>The ticked tags; after OK the ones ticked at closing, else those handed in.</summary>
		public AlfaStrArray Checked
		{
			get { return checkedTags; }
		}

		/// <summary>Hides "Refresh" and "Add Tag": only the tags the model already carries can be ticked.</summary>
		public void SetRefreshAndAddMenusNotVisible()
		{
			btnRefresh.Visible = false;
			sepAdd.Visible = false;
			txtNewTag.Visible = false;
			btnAdd.Visible = false;
		}

		/// <summary>
		/// The tags to list: the model's tags and the ticked ones it lacks (a tag typed into a
		/// comma list may be carried by no object yet), sorted.
		/// </summary>
		public static AlfaStrArray GetTagList(AlfaStrArray aModelTags, AlfaStrArray aCheckedTags)
		{
			AlfaStrArray tags = new AlfaStrArray();
			tags.Adjoin(aModelTags);
			tags.Adjoin(aCheckedTags);
			tags.Sort();
			return tags;
		}

		private void Rescan()
		{
			AlfaStrArray ticked = CurrentTicks();
			// Clearing first makes the rescan the only source, so tags no longer used drop out.
			ms.ExpandManager.MetaModelTags.Clear();
			AlfaMMDesignManager.RescanTags(ms, ms.ExpandManager.MetaModelTags);
			FillList(ticked);
		}

		private void FillList(AlfaStrArray aTicked)
		{
			AlfaStrArray tags = GetTagList(ms.ExpandManager.MetaModelTags, aTicked);
			tagList.BeginUpdate();
			tagList.Items.Clear();
			for (int i = 0; i < tags.Count; i++)
				tagList.Items.Add(tags[i], aTicked.Contains(tags[i]));
			tagList.EndUpdate();
		}

		/// <summary>The ticks of the list; before the list is filled, the tags handed in.</summary>
		private AlfaStrArray CurrentTicks()
		{
			if (tagList.Items.Count == 0)
				return checkedTags;
			AlfaStrArray ticked = new AlfaStrArray();
			for (int i = 0; i < tagList.Items.Count; i++)
			{
				if (tagList.GetItemChecked(i))
					ticked.Add((string)tagList.Items[i]);
			}
			return ticked;
		}

		private void OnRefresh(object sender, EventArgs e)
		{
			try
			{
				Rescan();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnAddTag(object sender, EventArgs e)
		{
			string newTag = txtNewTag.Text.Trim();
			if (newTag.Length == 0)
			{
				AlfaGui.ShowError(Tr.Translate("Please enter tag name."));
				return;
			}
			if (ms.ExpandManager.MetaModelTags.Contains(newTag))
			{
				AlfaGui.ShowError(Tr.Translate("Tag already exists"));
				return;
			}
			txtNewTag.Text = "";
			ms.ExpandManager.MetaModelTags.Add(newTag);
			ms.ExpandManager.MetaModelTags.Sort();
			FillList(CurrentTicks());
		}

		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
				checkedTags = CurrentTicks();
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
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnRefresh = new System.Windows.Forms.ToolStripButton();
			this.sepAdd = new System.Windows.Forms.ToolStripSeparator();
			this.txtNewTag = new System.Windows.Forms.ToolStripTextBox();
			this.btnAdd = new System.Windows.Forms.ToolStripButton();
			this.tagList = new System.Windows.Forms.CheckedListBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.OkBtn = new System.Windows.Forms.Button();
			this.closeBtn = new System.Windows.Forms.Button();
			this.toolStrip1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRefresh,
            this.sepAdd,
            this.txtNewTag,
            this.btnAdd});
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.TabIndex = 0;
			// 
			// btnRefresh
			// 
			this.btnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.Click += new System.EventHandler(this.OnRefresh);
			// 
			// sepAdd
			// 
			this.sepAdd.Name = "sepAdd";
			// 
			// txtNewTag
			// 
			this.txtNewTag.Name = "txtNewTag";
			this.txtNewTag.Size = new System.Drawing.Size(150, 25);
			// 
			// btnAdd
			// 
			this.btnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Text = "Add Tag";
			this.btnAdd.Click += new System.EventHandler(this.OnAddTag);
			// 
			// tagList
			// 
			this.tagList.CheckOnClick = true;
			this.tagList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tagList.Name = "tagList";
			this.tagList.TabIndex = 1;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.closeBtn);
			this.panel1.Controls.Add(this.OkBtn);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(334, 44);
			this.panel1.TabIndex = 2;
			// 
			// OkBtn
			// 
			this.OkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.OkBtn.Location = new System.Drawing.Point(175, 9);
			this.OkBtn.Name = "OkBtn";
			this.OkBtn.Size = new System.Drawing.Size(75, 23);
			this.OkBtn.TabIndex = 0;
			this.OkBtn.Text = "OK";
			// 
			// closeBtn
			// 
			this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.closeBtn.Location = new System.Drawing.Point(256, 9);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Size = new System.Drawing.Size(75, 23);
			this.closeBtn.TabIndex = 1;
			this.closeBtn.Text = "Cancel";
			// 
			// MMTagEditor
			// 
			this.AcceptButton = this.OkBtn;
			this.CancelButton = this.closeBtn;
			this.ClientSize = new System.Drawing.Size(334, 360);
			this.Controls.Add(this.tagList);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.panel1);
			this.Name = "MMTagEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Tags";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
