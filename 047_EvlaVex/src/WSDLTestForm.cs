/*
 * A form that asks the user for a .wsdl file path and then always stops with an exception. The
 * Browse button's Click event runs OnSelectFile, which shows a file dialog, copies the chosen path
 * into the file box and raises NGT_NotImplementedException. No code here ever fills the Result
 * box. The constructor calls InitializeComponent once, and that method builds the whole layout.
 */
using QuanoLix;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvlaVex
{
  /// <summary>
  /// Summary description for WSDLTestForm.
  /// </summary>
  public class WSDLTestForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox edtFile;
    private System.Windows.Forms.Button btnBrowse;
    private System.Windows.Forms.TextBox edtWSDL;
    private System.Windows.Forms.Label label2;

    public WSDLTestForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    private void OnSelectFile(object sender, System.EventArgs e)
    {
      OpenFileDialog FileDialog = new OpenFileDialog();
      FileDialog.Filter = "WSDL files (*.wsdl)|*.wsdl";
      FileDialog.RestoreDirectory = true;
      DialogResult res = FileDialog.ShowDialog();
      FileDialog.Dispose();
      // Any result other than OK, such as Cancel, returns here and leaves the file box and cursor
      // as they were.
      if (res != DialogResult.OK)
        return;
      edtFile.Text = FileDialog.FileName;
      Cursor = Cursors.WaitCursor;
      // This line runs on every confirmed selection, after the path is shown and the wait cursor
      // is set. Choosing a file therefore always ends the handler with this exception.
      throw new NGT_NotImplementedException("WSDL is not supported in .Net 6");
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

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WSDLTestForm));
      label1 = new System.Windows.Forms.Label();
      edtFile = new System.Windows.Forms.TextBox();
      btnBrowse = new System.Windows.Forms.Button();
      edtWSDL = new System.Windows.Forms.TextBox();
      label2 = new System.Windows.Forms.Label();
      SuspendLayout();

      // 
      // label1
      // 
      label1.AutoSize = true;
      label1.Location = new System.Drawing.Point(14, 18);
      label1.Name = "label1";
      label1.Size = new System.Drawing.Size(58, 13);
      label1.TabIndex = 0;
      label1.Text = "WSDL File";

      // 
      // edtFile
      // 
      edtFile.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      edtFile.Location = new System.Drawing.Point(17, 36);
      edtFile.Name = "edtFile";
      edtFile.Size = new System.Drawing.Size(619, 20);
      edtFile.TabIndex = 1;

      // 
      // btnBrowse
      // 
      btnBrowse.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      btnBrowse.Location = new System.Drawing.Point(642, 33);
      btnBrowse.Name = "btnBrowse";
      btnBrowse.Size = new System.Drawing.Size(75, 23);
      btnBrowse.TabIndex = 2;
      btnBrowse.Text = "Browse...";
      btnBrowse.UseVisualStyleBackColor = true;
      btnBrowse.Click += new System.EventHandler(OnSelectFile);

      // 
      // edtWSDL
      // 
      edtWSDL.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      edtWSDL.Location = new System.Drawing.Point(17, 88);
      edtWSDL.Multiline = true;
      edtWSDL.Name = "edtWSDL";
      edtWSDL.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      edtWSDL.Size = new System.Drawing.Size(700, 398);
      edtWSDL.TabIndex = 3;

      // 
      // label2
      // 
      label2.AutoSize = true;
      label2.Location = new System.Drawing.Point(14, 70);
      label2.Name = "label2";
      label2.Size = new System.Drawing.Size(37, 13);
      label2.TabIndex = 4;
      label2.Text = "Result";

      // 
      // WSDLTestForm
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(738, 514);
      Controls.Add(label2);
      Controls.Add(edtWSDL);
      Controls.Add(btnBrowse);
      Controls.Add(edtFile);
      Controls.Add(label1);
      Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      MinimumSize = new System.Drawing.Size(400, 400);
      Name = "WSDLTestForm";
      Text = "WSDL Test Form";
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion

  }
}
