/*
 * Dialog that gathers two file paths, a transformation file and an ARIS XML input file, and runs
 * an ArisTransformer on the model source assigned through ModelSource. Both browse buttons go
 * through one shared file-picker routine. That routine remembers the folder of the last pick in
 * DefaultPath and uses FilterString as its dialog filter. Start checks that both files exist,
 * passes the complete-import checkbox on to the transformer, and reports either success or the
 * exception message. ModelSource must be assigned before Start is pressed, because the dialog
 * itself never sets it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using QuanoLix;
using AlfaCore;
using BellaTra;
using ZentaTro.ArisImport;

namespace EvlaVex
{
	public class ArisImportDlg : Form
	{		

		#region Properties
		/// <summary>
		/// Model source handed to the transformer on Start; it is only set from outside, through
		/// ModelSource.
		/// </summary>
		AlfaModelSource ms;

	
		public AlfaModelSource ModelSource 
		{
			get 
			{
				return ms;
			}
			set
			{
				ms = value;
			}
		}

	
		public string TransformationFile 
		{
			get 
			{
				return transformationFile.Text;
			}
			set 
			{
				transformationFile.Text = value;
			}
		}

		/// <summary>
		/// Filter for the file dialog; if it is empty, the first browse replaces it with an XML
		/// filter.
		/// </summary>
		string filterString = "";
		public string FilterString
		{
			get
			{
				return filterString;
			}
			set
			{
				filterString = value;
			}
		}
		/// <summary>
		/// Folder the file dialogs open in; an empty or nonexistent path is replaced by the current
		/// directory, and each successful pick moves it to the chosen file's folder.
		/// </summary>
		string defaultPath = "";
		public string DefaultPath
		{
			get
			{
				return defaultPath;
			}
			set
			{
				defaultPath = value;
			}
		}
		#endregion

		#region data
		private System.ComponentModel.Container components;
		Button startBtn;
		Button exitBtn;
		CheckBox completeImportChB;
		Button transFileChooseBtn;
		TextBox transformationFile;
		Label label1;
		Button arisInputFileChooseBtn;
		TextBox arisInputFile;
		Label label2;
		string transFileCaption = "Transformation File";
		string arisInputFileCaption = "Aris Input XML File";
		string browseButtonCaption = "...";
		#endregion

		#region constructor/destructor
		public ArisImportDlg()
		{
			InitializeComponent();
		}
		#endregion

		#region Windows Form Designer generated code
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
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{ 
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArisImportDlg));
			this.startBtn = new System.Windows.Forms.Button();
			this.exitBtn = new System.Windows.Forms.Button();
			this.completeImportChB = new System.Windows.Forms.CheckBox();
			this.transFileChooseBtn = new System.Windows.Forms.Button();
			this.transformationFile = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.arisInputFileChooseBtn = new System.Windows.Forms.Button();
			this.arisInputFile = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// startBtn
			// 
			this.startBtn.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.startBtn.Location = new System.Drawing.Point(259, 197);
			this.startBtn.Name = "startBtn";
			this.startBtn.Size = new System.Drawing.Size(104, 24);
			this.startBtn.TabIndex = 3;
			this.startBtn.Text = "Start";
			this.startBtn.Click += new EventHandler(this.startBtn_Click);
			// 
			// exitBtn
			// 
			this.exitBtn.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.exitBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.exitBtn.Location = new System.Drawing.Point(369, 197);
			this.exitBtn.Name = "exitBtn";
			this.exitBtn.Size = new System.Drawing.Size(104, 24);
			this.exitBtn.TabIndex = 4;
			this.exitBtn.Text = "Close";
			// 
			// completeImportChB
			// 
			this.completeImportChB.Location = new System.Drawing.Point(8, 107);
			this.completeImportChB.Name = "completeImportChB";
			this.completeImportChB.Size = new System.Drawing.Size(421, 56);
			this.completeImportChB.TabIndex = 5;
			this.completeImportChB.Text = "Complete Import (including removal of all undefined ARIS objects from previous im" +
				"ports)";
			// 
			// transFileChooseBtn
			// 
			this.transFileChooseBtn.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.transFileChooseBtn.Location = new System.Drawing.Point(442, 27);
			this.transFileChooseBtn.Name = "transFileChooseBtn";
			this.transFileChooseBtn.Size = new System.Drawing.Size(29, 20);
			this.transFileChooseBtn.TabIndex = 7;
			this.transFileChooseBtn.Text = "...";
			this.transFileChooseBtn.Click += new EventHandler(this.OnTransFileChooseButtonClick);
			// 
			// transformationFile
			// 
			this.transformationFile.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.transformationFile.Location = new System.Drawing.Point(8, 27);
			this.transformationFile.Name = "transformationFile";
			this.transformationFile.Size = new System.Drawing.Size(428, 20);
			this.transformationFile.TabIndex = 6;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 13);
			this.label1.TabIndex = 8;
			this.label1.Text = "Transformation File";
			// 
			// arisInputFileChooseBtn
			// 
			this.arisInputFileChooseBtn.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.arisInputFileChooseBtn.Location = new System.Drawing.Point(442, 81);
			this.arisInputFileChooseBtn.Name = "arisInputFileChooseBtn";
			this.arisInputFileChooseBtn.Size = new System.Drawing.Size(29, 20);
			this.arisInputFileChooseBtn.TabIndex = 10;
			this.arisInputFileChooseBtn.Text = "...";
			this.arisInputFileChooseBtn.Click += new EventHandler(this.arisInputFileChooseBtn_Click);
			// 
			// arisInputFile
			// 
			this.arisInputFile.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.arisInputFile.Location = new System.Drawing.Point(8, 82);
			this.arisInputFile.Name = "arisInputFile";
			this.arisInputFile.Size = new System.Drawing.Size(428, 20);
			this.arisInputFile.TabIndex = 9;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(5, 65);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(51, 13);
			this.label2.TabIndex = 11;
			this.label2.Text = "ARIS File";
			// 
			// ArisImportDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(485, 239);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.arisInputFileChooseBtn);
			this.Controls.Add(this.arisInputFile);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.transFileChooseBtn);
			this.Controls.Add(this.transformationFile);
			this.Controls.Add(this.completeImportChB);
			this.Controls.Add(this.exitBtn);
			this.Controls.Add(this.startBtn);
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.Name = "ArisImportDlg";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "ARIS XML -> Briritor Converter";
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event Handlers

		private void OnLoad(object sender, System.EventArgs e)
		{
			// OnBrowseButtonClick compares against the Name values set here, so both text boxes
			// get open dialogs; if these captions changed without that check changing too, the
			// boxes would get save dialogs.
			transformationFile.Name = this.transFileCaption;
			transFileChooseBtn.Name = browseButtonCaption;
			arisInputFile.Name = this.arisInputFileCaption;
			arisInputFileChooseBtn.Name = browseButtonCaption;
		}

		/// <summary>
		/// Returns false for an empty string, and otherwise whether the directory exists.
		/// </summary>
		bool CheckDir(string path)
		{
			if(path == "")
				return false;
			DirectoryInfo di = new DirectoryInfo(path);
			if(di.Exists)
				return true;
			else
				return false;		
		}
		void OnBrowseButtonClick(TextBox currTxtBox)
		{
			if(!CheckDir(defaultPath))
				defaultPath =System.IO.Directory.GetCurrentDirectory();
			if(filterString == "")
				filterString = "XML FILES (*.xml)|*.XML";
			FileDialog fileDialog = null;
			// Text boxes named with one of the two captions get an OpenFileDialog, and any other
			// text box gets a SaveFileDialog.
			if(currTxtBox.Name == transFileCaption || currTxtBox.Name == arisInputFileCaption)
			{
				fileDialog = new OpenFileDialog();
			}
			else
			{
				fileDialog = new SaveFileDialog();
			}
			fileDialog.Title = "Choose file";
			fileDialog.InitialDirectory = defaultPath;
			fileDialog.Filter = filterString;
			// Cancelling leaves both the text box and DefaultPath unchanged.
			if (fileDialog.ShowDialog () != DialogResult.OK)
			{
				fileDialog.Dispose();
				return;
			}
			string fileName = fileDialog.FileName;
			//check path
			AlfaStrArray arr = new AlfaStrArray(fileName, new char[] { '\\' });
			// The array is built from the file name with a backslash separator; with more than one
			// part, the last part is dropped and the rest rejoined with backslashes, so the next
			// dialog starts in the picked file's folder.
			if (arr.Count > 1)
			{
				arr.RemoveAt(arr.Count - 1);
				defaultPath = arr.ToString("\\");
			}
			currTxtBox.Text = fileName;
			fileDialog.Dispose();
		

		}

		private void OnTransFileChooseButtonClick(object sender, System.EventArgs e)
		{
			OnBrowseButtonClick(transformationFile);
		}


		private void arisInputFileChooseBtn_Click(object sender, System.EventArgs e)
		{
			OnBrowseButtonClick(arisInputFile);
		}

		private void startBtn_Click(object sender, System.EventArgs e)
		{
			// Both paths must name existing files; the first check that fails shows an error and
			// stops before any transformation starts.
			if(transformationFile.Text == null || !System.IO.File.Exists(transformationFile.Text))
			{
				AlfaGui.ShowError("Choose valid transformation file!");
				return;
			}
			if (arisInputFile.Text == null || !System.IO.File.Exists(arisInputFile.Text))
			{
				AlfaGui.ShowError("Choose valid aris input file!");
				return;
			}
			ArisTransformer arisTransformer = new ArisTransformer(ms, transformationFile.Text, arisInputFile.Text);
			// The checkbox state decides whether objects from earlier imports that this import
			// does not define are removed.
			arisTransformer.RemoveNotImportingObjects = completeImportChB.Checked;
			try
			{				
				// Any exception thrown during the transformation is shown as an error, and the
				// completion message is then skipped.
				arisTransformer.StartTransformation();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
				return;
			}
			AlfaGui.ShowInfo(Tr.Translate("Import from ARIS is completed."));		
		}		
		#endregion
	}
}
