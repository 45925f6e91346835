/*
 * Provides a dialog where the user edits C# script text, keeps a list of DLL paths as references,
 * and runs the script against the model source passed to the constructor. Execute hands the text
 * and the listed paths to AlfaMMDesignManager.ExecuteScript. An in-memory log writer is attached
 * to the model context only while the script runs. The toolbar loads and saves the editor text as
 * .cs files, and the load handler fills the editor with a starter script.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using BellaTra;

namespace AlfaDesign
{
    public class ScriptForm : Form
    {
        private IContainer components;
        private TextBox edtCode;
        private Button btnExecute;
        private Button btnExit;
        private ToolStrip toolBar1;
        private ImageList imageList1;
        private ToolStripButton Open;
        private ToolStripButton Save;
        private ListBox lbxReferences;
        private Button btnAddReference;
        private Button btnRemove;
        private Label label1;
        /// <summary>
        /// Model source that is passed to the script executor and whose context holds the log
        /// writer during a run.
        /// </summary>
        private AlfaModelSource ms;

        public ScriptForm(AlfaModelSource aMS)
        {
            InitializeComponent();

            ms = aMS;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScriptForm));
            edtCode = new TextBox();
            btnExecute = new Button();
            btnExit = new Button();
            toolBar1 = new ToolStrip();
            Open = new System.Windows.Forms.ToolStripButton();
            Save = new System.Windows.Forms.ToolStripButton();
            imageList1 = new ImageList(this.components);
            lbxReferences = new ListBox();
            btnAddReference = new Button();
            btnRemove = new Button();
            label1 = new Label();
            SuspendLayout();

            //
            // edtCode
            //
            edtCode.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            edtCode.Location = new Point(16, 136);
            edtCode.Multiline = true;
            edtCode.Name = "edtCode";
            edtCode.ScrollBars = ScrollBars.Both;
            edtCode.Size = new Size(640, 336);
            edtCode.TabIndex = 0;
            //
            // btnExecute
            //
            btnExecute.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnExecute.Location = new Point(504, 488);
            btnExecute.Name = "btnExecute";
            btnExecute.Size = new Size(75, 23);
            btnExecute.TabIndex = 2;
            btnExecute.Text = "Execute";
            btnExecute.Click += new EventHandler(OnExecuteCode);
            //
            // btnExit
            //
            btnExit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnExit.DialogResult = DialogResult.Cancel;
            btnExit.Location = new Point(584, 488);
            btnExit.Name = "btnExit";
            btnExit.Size = new Size(75, 23);
            btnExit.TabIndex = 3;
            btnExit.Text = "Close";
            //
            // toolBar1
            //
            ToolStripItemCollection toolBar1Items = toolBar1.Items;
            ToolStripItem[] toolBar1Items_items = new ToolStripItem[] { 
                                                                          Open, 
                                                                          Save};
            toolBar1Items.AddRange(toolBar1Items_items);
            toolBar1.ImageList = imageList1;
            toolBar1.Location = new Point(0, 0);
            toolBar1.Name = "toolBar1";
            toolBar1.ShowItemToolTips = true;
            toolBar1.Size = new Size(672, 28);
            toolBar1.TabIndex = 4;
            toolBar1.ItemClicked += new ToolStripItemClickedEventHandler(OnButtonClick);
            //
            // Open
            //
            Open.ImageIndex = 0;
            Open.Name = "Open";
            Open.Tag = "Open";
            Open.ToolTipText = "Open File";
            //
            // Save
            //
            Save.ImageIndex = 1;
            Save.Name = "Save";
            Save.Tag = "Save";
            Save.ToolTipText = "Save to File";
            //
            // imageList1
            //
            imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            imageList1.TransparentColor = System.Drawing.Color.Transparent;
            imageList1.Images.SetKeyName(0, "");
            imageList1.Images.SetKeyName(1, "");
            //
            // lbxReferences
            //
            lbxReferences.Location = new Point(16, 56);
            lbxReferences.Name = "lbxReferences";
            lbxReferences.Size = new Size(560, 69);
            lbxReferences.TabIndex = 5;
            //
            // btnAddReference
            //
            btnAddReference.Location = new Point(584, 56);
            btnAddReference.Name = "btnAddReference";
            btnAddReference.Size = new Size(75, 23);
            btnAddReference.TabIndex = 6;
            btnAddReference.Text = "Add...";
            btnAddReference.Click += new EventHandler(OnAddReference);
            //
            // btnRemove
            //
            btnRemove.Location = new Point(584, 104);
            btnRemove.Name = "btnRemove";
            btnRemove.Size = new Size(75, 23);
            btnRemove.TabIndex = 7;
            btnRemove.Text = "Remove";
            btnRemove.Click += new EventHandler(OnRemoveReference);
            //
            // label1
            //
            label1.AutoSize = true;
            label1.Location = new Point(16, 32);
            label1.Name = "label1";
            label1.Size = new Size(62, 13);
            label1.TabIndex = 8;
            label1.Text = "References";
            //
            // ScriptForm
            //
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(672, 525);
            Controls.Add(label1);
            Controls.Add(btnRemove);
            Controls.Add(btnAddReference);
            Controls.Add(lbxReferences);
            Controls.Add(btnExit);
            Controls.Add(btnExecute);
            Controls.Add(edtCode);
            Controls.Add(toolBar1);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "ScriptForm";
            Text = "Execute Script";
            Load += new EventHandler(OnLoad);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Runs when the form loads and replaces whatever the editor held with the starter script.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            // Starting template: class Script in namespace TorlafenScript, derived from
            // TorlafenExecutable, with an empty ExecuteScript method to fill in.
            edtCode.Text = "using System;\r\n" +
                "using QuanoLix;\r\n" +
                "using AlfaCore;\r\n" +
                "using PrideRen;\r\n" +
                "using BellaTra;\r\n\r\n" +
                "namespace AlfaScript\r\n" +
                "{     public class Script : AlfaExecutable\r\n" +
                "     {\r\n" +
                "          public void ExecuteScript()\r\n" +
                "          {\r\n" +
                "          }\r\n" +
                "     }\r\n" +
                "}";
        }

        /// <summary>
        /// Collects the editor text and every listed reference path, in list order, and runs the
        /// script. Failures and log output are reported in separate dialogs.
        /// </summary>
        private void OnExecuteCode(object sender, EventArgs e)
        {
            // Simple cursor
            Cursor.Current = Cursors.WaitCursor;

            // Log Writer
            AlfaLogWriter logWriter = new AlfaLogWriter();
            // The writer is attached before the try, so the finally block can always read it back
            // and detach it.
            logWriter.OpenInMemory(1024);
            ms.Context.LogWriter = logWriter;

            // Execute Script
            try
            {
                string script = edtCode.Text;
                AlfaStrArray references = new AlfaStrArray();
                for (int i = 0; i < lbxReferences.Items.Count; i++)
                {
                    references.Add(lbxReferences.Items[i] as string);
                }
                AlfaMMDesignManager.ExecuteScript(ms, script, references);
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                string messages = "";
                // For a wrapped failure, the inner exception's message and stack trace come first,
                // followed by the outer exception's.
                if (ex.InnerException != null)
                {
                    messages += ex.InnerException.Message + "\r\n" +
                        ex.InnerException.StackTrace + "\r\n";
                }
                messages += ex.Message + "\r\n" + ex.StackTrace;
                AlfaGui.ShowText(Tr.Translate("Runtime Error"), ref messages, true);
            }
            finally
            {
                // Restore the cursor
                Cursor.Current = Cursors.Default;

                // Close log
                string log = logWriter.CloseInMemory();
                // The log dialog appears only when the run wrote something; an empty log shows
                // nothing, even after an error.
                if (log != "")
                {
                    AlfaTextDlg dlg = new AlfaTextDlg();
                    dlg.Content = log;
                    dlg.ShowDialog();
                    dlg.Dispose();
                }
                // Detaching the writer leaves the shared context without a log writer after every
                // run, whether it succeeded or failed.
                ms.Context.LogWriter = null;
            }
        }

        /// <summary>
        /// Toolbar items are dispatched by their Tag string; an item whose tag is neither value, or
        /// is null, does nothing.
        /// </summary>
        private void OnButtonClick(object sender, ToolStripItemClickedEventArgs e)
        {
            string tag = (string)e.ClickedItem.Tag;
            switch (tag)
            {
                case "Open":
                    OpenFile();
                    break;
                case "Save":
                    SaveFile();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces the whole editor text with the chosen file's contents. A read error is shown as
        /// a message and leaves the editor unchanged.
        /// </summary>
        private void OpenFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "C# Files (*.cs)|*.cs";
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                dlg.Dispose();
                return;
            }
            dlg.Dispose();
            try
            {
                FileInfo fi = new FileInfo(dlg.FileName);
                using (StreamReader sr = new StreamReader(fi.OpenRead()))
                {
                    edtCode.Text = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Writes the editor text to the chosen file and overwrites any existing one; cancelling
        /// the dialog writes nothing.
        /// </summary>
        private void SaveFile()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "C# Files (*.cs)|*.cs";
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                dlg.Dispose();
                return;
            }
            dlg.Dispose();
            try
            {
                FileInfo fi = new FileInfo(dlg.FileName);
                using (StreamWriter sw = new StreamWriter(fi.Create()))
                {
                    sw.Write(edtCode.Text);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        private void OnAddReference(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "DLL Files (*.dll)|*.dll";
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                dlg.Dispose();
                return;
            }
            dlg.Dispose();

            // Paths are appended in the order chosen, and the same DLL can be added more than
            // once.
            lbxReferences.Items.Add(dlg.FileName);
        }

        private void OnRemoveReference(object sender, EventArgs e)
        {
            int index = lbxReferences.SelectedIndex;
            // SelectedIndex is -1 when no row is selected, so the button then does nothing.
            if (index < 0)
            {
                return;
            }
            lbxReferences.Items.RemoveAt(index);
        }
    }
}
