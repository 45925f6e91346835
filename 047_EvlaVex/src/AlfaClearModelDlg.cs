/*
 * A Windows Forms dialog shows the system classes, semantic classes, enumerations and static
 * diagrams of a model source in four checked lists, and removes the checked entries when Execute
 * is clicked. The ModelSource setter must be assigned before the dialog is shown, because it
 * stores the source in the field that the Execute handler reads and it also fills the lists in
 * sorted order. For both class lists, Execute either deletes each checked class or empties its
 * instance table. It then deletes the checked enumerations and diagrams and saves the enumerations
 * and the class model. Each step catches its own exception and shows it, so later steps still run
 * after an earlier one fails.
 */
using System;
using System.Windows.Forms;
using AlfaCore;
using BellaTra;
using QuanoLix;

namespace EvlaVex
{
	#region AlfaClearModelDlg class

	/// <summary><para>The <b>AlfaClearModelDlg</b> class models the dialog that allows to clear
	/// static diagrams, enums, semantic classes and system classes in the current model source.
	/// </para></summary>
	public class AlfaClearModelDlg : Form
	{
		#region Attributes

		/// <summary><para>Model source in the dialog.</para></summary>
		private AlfaModelSource ms;

		#endregion Attributes

		#region Init

		/// <summary><para>Initializes an AlfaClearModelDlg dialog.</para></summary>
		public AlfaClearModelDlg()
		{
			// The ms field stays null until ModelSource is assigned, so Execute must not be
			// triggered before that.
			InitializeComponent();
		}

		/// <summary><para>Clean up any resources being used.</para></summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	#region InitializeComponent

		private System.Windows.Forms.Panel btnPanel;
		private System.Windows.Forms.Button btnExecute;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage pageSystemClasses;
		private System.Windows.Forms.CheckedListBox lbxSysClasses;
		private System.Windows.Forms.TabPage pageSemClasses;
		private System.Windows.Forms.CheckedListBox lbxSemClasses;
		private System.Windows.Forms.TabPage pageEnums;
		private System.Windows.Forms.CheckedListBox lbxEnums;
		private System.Windows.Forms.TabPage pageDiagrams;
		private System.Windows.Forms.CheckedListBox lbxStaticDiagrams;
		/// <summary>
		/// This one checkbox decides, for both class lists, whether a checked class is deleted or
		/// only has its instance table emptied. It has no effect on enumerations or diagrams.
		/// </summary>
		private System.Windows.Forms.CheckBox cbxDeleteClasses;

		/// <summary>
		/// InitializeComponent never assigns this field, so the null check in Dispose keeps it from
		/// being dereferenced.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaClearModelDlg));
			this.btnPanel = new System.Windows.Forms.Panel();
			this.cbxDeleteClasses = new System.Windows.Forms.CheckBox();
			this.btnExit = new System.Windows.Forms.Button();
			this.btnExecute = new System.Windows.Forms.Button();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.pageSystemClasses = new System.Windows.Forms.TabPage();
			this.lbxSysClasses = new System.Windows.Forms.CheckedListBox();
			this.pageSemClasses = new System.Windows.Forms.TabPage();
			this.lbxSemClasses = new System.Windows.Forms.CheckedListBox();
			this.pageEnums = new System.Windows.Forms.TabPage();
			this.lbxEnums = new System.Windows.Forms.CheckedListBox();
			this.pageDiagrams = new System.Windows.Forms.TabPage();
			this.lbxStaticDiagrams = new System.Windows.Forms.CheckedListBox();
			this.btnPanel.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.pageSystemClasses.SuspendLayout();
			this.pageSemClasses.SuspendLayout();
			this.pageEnums.SuspendLayout();
			this.pageDiagrams.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnPanel
			// 
			this.btnPanel.Controls.Add(this.cbxDeleteClasses);
			this.btnPanel.Controls.Add(this.btnExit);
			this.btnPanel.Controls.Add(this.btnExecute);
			this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnPanel.Location = new System.Drawing.Point(0, 463);
			this.btnPanel.Name = "btnPanel";
			this.btnPanel.Size = new System.Drawing.Size(673, 56);
			this.btnPanel.TabIndex = 1;
			// 
			// cbxDeleteClasses
			// 
			this.cbxDeleteClasses.AutoSize = true;
			this.cbxDeleteClasses.Location = new System.Drawing.Point(13, 20);
			this.cbxDeleteClasses.Name = "cbxDeleteClasses";
			this.cbxDeleteClasses.Size = new System.Drawing.Size(141, 17);
			this.cbxDeleteClasses.TabIndex = 2;
			this.cbxDeleteClasses.Text = "Delete Selected Classes";
			this.cbxDeleteClasses.UseVisualStyleBackColor = true;
			// 
			// btnExit
			// 
			this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnExit.Location = new System.Drawing.Point(580, 19);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(88, 26);
			this.btnExit.TabIndex = 1;
			this.btnExit.Text = "Exit";
			// 
			// btnExecute
			// 
			this.btnExecute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnExecute.Location = new System.Drawing.Point(477, 19);
			this.btnExecute.Name = "btnExecute";
			this.btnExecute.Size = new System.Drawing.Size(87, 26);
			this.btnExecute.TabIndex = 0;
			this.btnExecute.Text = "Execute";
			this.btnExecute.Click += new System.EventHandler(this.OnExecute);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.pageSystemClasses);
			this.tabControl.Controls.Add(this.pageSemClasses);
			this.tabControl.Controls.Add(this.pageEnums);
			this.tabControl.Controls.Add(this.pageDiagrams);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(673, 463);
			this.tabControl.TabIndex = 2;
			// 
			// pageSystemClasses
			// 
			this.pageSystemClasses.Controls.Add(this.lbxSysClasses);
			this.pageSystemClasses.Location = new System.Drawing.Point(4, 22);
			this.pageSystemClasses.Name = "pageSystemClasses";
			this.pageSystemClasses.Size = new System.Drawing.Size(665, 437);
			this.pageSystemClasses.TabIndex = 0;
			this.pageSystemClasses.Text = "System Classes";
			// 
			// lbxSysClasses
			// 
			this.lbxSysClasses.CheckOnClick = true;
			this.lbxSysClasses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbxSysClasses.Location = new System.Drawing.Point(0, 0);
			this.lbxSysClasses.Name = "lbxSysClasses";
			this.lbxSysClasses.Size = new System.Drawing.Size(665, 437);
			this.lbxSysClasses.TabIndex = 0;
			// 
			// pageSemClasses
			// 
			this.pageSemClasses.Controls.Add(this.lbxSemClasses);
			this.pageSemClasses.Location = new System.Drawing.Point(4, 22);
			this.pageSemClasses.Name = "pageSemClasses";
			this.pageSemClasses.Size = new System.Drawing.Size(665, 437);
			this.pageSemClasses.TabIndex = 1;
			this.pageSemClasses.Text = "Semantic Classes";
			// 
			// lbxSemClasses
			// 
			this.lbxSemClasses.CheckOnClick = true;
			this.lbxSemClasses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbxSemClasses.Location = new System.Drawing.Point(0, 0);
			this.lbxSemClasses.Name = "lbxSemClasses";
			this.lbxSemClasses.Size = new System.Drawing.Size(665, 437);
			this.lbxSemClasses.TabIndex = 1;
			// 
			// pageEnums
			// 
			this.pageEnums.Controls.Add(this.lbxEnums);
			this.pageEnums.Location = new System.Drawing.Point(4, 22);
			this.pageEnums.Name = "pageEnums";
			this.pageEnums.Size = new System.Drawing.Size(665, 437);
			this.pageEnums.TabIndex = 3;
			this.pageEnums.Text = "Enumerations";
			// 
			// lbxEnums
			// 
			this.lbxEnums.CheckOnClick = true;
			this.lbxEnums.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbxEnums.Location = new System.Drawing.Point(0, 0);
			this.lbxEnums.Name = "lbxEnums";
			this.lbxEnums.Size = new System.Drawing.Size(665, 437);
			this.lbxEnums.TabIndex = 2;
			// 
			// pageDiagrams
			// 
			this.pageDiagrams.Controls.Add(this.lbxStaticDiagrams);
			this.pageDiagrams.Location = new System.Drawing.Point(4, 22);
			this.pageDiagrams.Name = "pageDiagrams";
			this.pageDiagrams.Size = new System.Drawing.Size(665, 437);
			this.pageDiagrams.TabIndex = 2;
			this.pageDiagrams.Text = "Static Diagrams";
			// 
			// lbxStaticDiagrams
			// 
			this.lbxStaticDiagrams.CheckOnClick = true;
			this.lbxStaticDiagrams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbxStaticDiagrams.Location = new System.Drawing.Point(0, 0);
			this.lbxStaticDiagrams.Name = "lbxStaticDiagrams";
			this.lbxStaticDiagrams.Size = new System.Drawing.Size(665, 437);
			this.lbxStaticDiagrams.TabIndex = 1;
			// 
			// AlfaClearModelDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(673, 519);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "AlfaClearModelDlg";
			this.Text = "Clear Model";
			this.btnPanel.ResumeLayout(false);
			this.btnPanel.PerformLayout();
			this.tabControl.ResumeLayout(false);
			this.pageSystemClasses.ResumeLayout(false);
			this.pageSemClasses.ResumeLayout(false);
			this.pageEnums.ResumeLayout(false);
			this.pageDiagrams.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion InitializeComponent

	#endregion Init
		#region Public properties

		/// <summary><para>Sets the model source.</para></summary>
		public AlfaModelSource ModelSource
		{
			// The lists are never cleared here, so assigning a source a second time appends a
			// second copy of every entry.
			set
			{
				this.ms = value;

				// Populate the system class list
				AlfaStrArray classnames = ms.GetAllSubClassesNames("SYSTEMCLASS");

				classnames.Sort();
				for (int i=0; i<classnames.Count; i++)
				{
					// System classes start unchecked, while every other list starts with all
					// entries checked, so Execute touches system classes only when the user ticks
					// them.
					lbxSysClasses.Items.Add(classnames[i], false);
				}

				// Populate the semantic class list
				classnames = ms.GetAllSubClassesNames("SEMANTICCLASS");

				classnames.Sort();
				for (int i=0; i<classnames.Count; i++)
				{
					lbxSemClasses.Items.Add(classnames[i], true);
				}

				// Populate the enumeration list
				classnames = ms.EnumManager.EnumNames;

				classnames.Sort();
				for (int i=0; i<classnames.Count; i++)
				{
					lbxEnums.Items.Add(classnames[i], true);
				}

				// Populate the static diagram names list
				AlfaRefImageArray diagramRefImgs = ms.DiagramManager.GetDiagramNodes();

				diagramRefImgs.SortByImage();
				for (int i=0; i<diagramRefImgs.Count; i++)
				{
					// The items are AlfaRefImage objects rather than strings, and OnExecute casts
					// them back to read their Reference.
					lbxStaticDiagrams.Items.Add(diagramRefImgs[i], true);
				}
			}
		}

		#endregion Public properties
		#region Event handlers

		/// <summary><para>Executes the class removal.</para></summary>
		/// <param name="sender"><para>Specifies which object has raised the event.</para></param>
		/// <param name="e"><para>Specifies the event arguments.</para></param>
		private void OnExecute(object sender, EventArgs e)
		{
			// The checkbox is read once, so the whole run uses a single mode even if the box
			// changes while it executes.
			bool deleteClasses = cbxDeleteClasses.Checked;

			// Free system classes from instances (just a first attempt) or delete them
			for (int i=0; i<lbxSysClasses.CheckedItems.Count; i++)
			{
				string syscl = (string)lbxSysClasses.CheckedItems[i];
				AlfaClass sysobj = ms.FindClassByName(syscl);

				if (sysobj == null)
				{
					// A checked name with no matching class is skipped without any message.
					continue;
				}

				try
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					// Deletion wins over emptying. If the box is clear and the class has no table,
					// nothing is done for that class.
					if (deleteClasses)
					{
						ms.ExpandManager.ClassModelManager.DeleteClass(sysobj.Name);
					}
					else if(sysobj.HasTable)
					{
						ms.DB.EmptyInstanceTable(sysobj, true, true);
					}
				}
				catch (Exception ex)
				{
					// The cursor is reset before the error box is shown so the wait cursor is not
					// visible during the message. The finally block resets it again on success.
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					AlfaGui.ShowError(ex.Message);
				}
				finally
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
			}

			// Free semantic classes from instances (just a first attempt) or delete them
			for (int i=0; i<lbxSemClasses.CheckedItems.Count; i++)
			{
				string semcl = (string)lbxSemClasses.CheckedItems[i];
				AlfaClass clobj = ms.FindClassByName(semcl);

				// This loop works the same way as the system-class loop, with the null test
				// inverted instead of using continue.
				if (clobj != null)
				{
					try
					{
						System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
						if (deleteClasses)
						{
							ms.ExpandManager.ClassModelManager.DeleteClass(clobj.Name);
						}
						else if (clobj.HasTable)
						{
							ms.DB.EmptyInstanceTable(clobj, true, true);
						}
					}
					catch (Exception ex)
					{
						System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
						AlfaGui.ShowError(ex.Message);
					}
					finally
					{
						System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					}
				}
			}

			// Delete enumerations
			for (int i=0; i<lbxEnums.CheckedItems.Count; i++)
			{
				string enumstr = (string)lbxEnums.CheckedItems[i];

				// All checked enumerations are deleted first, and a single save follows. That save
				// runs even when no enumeration was checked.
				ms.EnumManager.DeleteEnum(enumstr);
			}
			// Save enumerations into the database
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				ms.EnumManager.SaveIntoDatabase();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				AlfaGui.ShowError(ex.Message);
			}
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

			// Delete static diagrams and save changes into the database
			AlfaRefArray diagrams = new AlfaRefArray();

			// The references are gathered into one array so that all the checked diagrams are
			// removed with a single DeleteDiagramNodes call.
			for (int i=0; i<lbxStaticDiagrams.CheckedItems.Count; i++)
			{
				AlfaRefImage refImag = (AlfaRefImage)lbxStaticDiagrams.CheckedItems[i];

				diagrams.Add(refImag.Reference);
			}
			try
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				ms.DiagramManager.DeleteDiagramNodes(diagrams);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				AlfaGui.ShowError(ex.Message);
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
			// Save class model into the database
			try
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				// The class model is saved last, after the class deletions. Because btnExecute
				// sets no DialogResult, the dialog stays open after Execute finishes.
				ms.ExpandManager.ClassModelManager.SaveIntoDatabase();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				AlfaGui.ShowError(ex.Message);
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}

		#endregion Event handlers
	}

	#endregion AlfaClearModelDlg class
}
