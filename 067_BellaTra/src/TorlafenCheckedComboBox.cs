/*
 * Shows a read-only summary of an AlfaDataSet's selected items next to a button that opens a
 * checked-list popup. Each button click creates a new popup just below the text box in screen
 * coordinates and hands it the data set. When that popup closes with OK, SelectionChanged is
 * raised and the summary is rebuilt from the data set's SelectedIndexes. Setting DataSet also
 * rebuilds the summary.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoLix;
using AlfaWin;
using AlfaCore;

namespace BellaTra
{
	public class AlfaCheckedComboBox : System.Windows.Forms.Panel
	{
		private GridEnabledButton btnSearch;
		/// <summary>
		/// The most recently opened popup; PopWindowClosed reads its DialogResult.
		/// </summary>
		private AlfaCheckedComboBoxPopUp popWindow;
		private GridEnabledTextBox txtBox;

		private AlfaDataSet ds;

		public EventHandler SelectionChanged;

        private bool bShowSelectedStrings = true;
        private System.Windows.Forms.ImageList imageList;
        private System.ComponentModel.IContainer components;


        public AlfaCheckedComboBox()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            this.DoubleBuffered = true;
        }

        public bool ShowSelectedStrings
        {
            set { this.bShowSelectedStrings = value; }
            get { return this.bShowSelectedStrings; }
        }

        public System.Windows.Forms.Control GridControl
        {
            set 
            { 
                this.txtBox.GridControl = value; 
                this.btnSearch.GridControl = value;
            }
            get { return this.txtBox.GridControl; }
        }


        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaCheckedComboBox));
            this.btnSearch = new GridEnabledButton();
            this.txtBox = new GridEnabledTextBox();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // txtBox
            // 
            this.txtBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.txtBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.txtBox.Location = new System.Drawing.Point(0, 0);
            this.txtBox.Name = "txtBox";
            this.txtBox.ReadOnly = true;
            this.txtBox.Size = new System.Drawing.Size(228, 20);
            this.txtBox.TabIndex = 0;
            this.txtBox.TabStop = true;
            this.txtBox.Text = "";
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearch.BackColor = System.Drawing.Color.White;
            this.btnSearch.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnSearch.Image = ((System.Drawing.Image)(resources.GetObject("btnSearch.Image")));
            this.btnSearch.Location = new System.Drawing.Point(228, 0);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(20, 20);
            this.btnSearch.TabIndex = 1;
            this.btnSearch.TabStop = true;
            this.btnSearch.Click += new System.EventHandler(this.ShowChdList);
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size(15, 15);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // TorlafenCheckedComboBox
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.txtBox);
            this.Name = "AlfaCheckedComboBox";
            this.Size = new System.Drawing.Size(248, 24);
            this.ResumeLayout(false);

        }
		#endregion

		public void ShowChdList(object sender,EventArgs e)
		{
			this.popWindow = new AlfaCheckedComboBoxPopUp();
			// The popup's top-left corner is the text box's screen position moved down by the text
			// box's height, so it opens directly beneath it.
			this.popWindow.Location = new System.Drawing.Point(this.PointToScreen(this.txtBox.Location).X,this.PointToScreen(this.txtBox.Location).Y + this.txtBox.Height);
			this.popWindow.btnSearchLoc = this.btnSearch.Location;
			this.popWindow.Closed +=new EventHandler(PopWindowClosed);
			this.popWindow.ParentWidth = this.Width;
			this.popWindow.ParentLocation = this.PointToScreen(this.txtBox.Location);
			this.popWindow.DataSet = this.ds;
			this.popWindow.Show();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public AlfaIntArray SelectedIndexes
		{
			get
			{
				return ds.SelectedIndexes;
			}
		}

        /// <summary>
        /// The background is read from and written to the text box, not the panel.
        /// </summary>
        public override Color BackColor
        {
            get { return this.txtBox.BackColor; }
            set { this.txtBox.BackColor = value; }
        }

		public AlfaDataSet DataSet
		{
			get
			{
				return this.ds;
			}
			set
			{
				this.ds = value;
				SetControlText();
			}
		}
		private void PopWindowClosed(object sender,EventArgs e)
		{
			if(this.popWindow.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				// Listeners run before the text is refreshed, so they still see the old summary.
				// Any result other than OK changes nothing.
				if(this.SelectionChanged != null) this.SelectionChanged(this,e);
				SetControlText();
			}
		}
		private void SetControlText()
		{
			if(this.ds != null)
			{
				int nSelected = this.ds.SelectedIndexes.Count;
				if(nSelected > 0)
				{
					// With ShowSelectedStrings on, the selected items' image texts are joined with
					// ", ", so indexes [2, 5] with texts "Red" and "Blue" give "Red, Blue".
					// Otherwise only counts are shown: 2 of 10 items gives "2 selected item(s)
					// from 10." when the format is left untranslated.
					if(bShowSelectedStrings)
					{
					    string strSel = "";
					    for(int i=0;i< this.ds.SelectedIndexes.Count;i++)
					    {
						    int nIndex = this.ds.SelectedIndexes[i];
						    string s = this.ds.GetRefImage(nIndex," ",true,null).Image;
						    if(strSel != "")
							    strSel += ", ";
						    strSel += s;
					    }
					    this.txtBox.Text = strSel;
					}
					else
					{
						this.txtBox.Text = string.Format(Tr.Translate("{0} selected item(s) from {1}."),nSelected,this.ds.Count);
					}
				}
				else
				{
					// When nothing is selected, the total item count is shown instead.
					this.txtBox.Text = string.Format(Tr.Translate("{0} item(s) are available."),this.ds.Count);
				}
			}
			else
			{
				this.txtBox.Text = Tr.Translate("No items are available.");
			}
		}
	}
}
