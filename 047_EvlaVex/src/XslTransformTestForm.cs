/*
 * A form that applies an XSL file to an XML file, shows the HTML result and can save it. The two
 * browse handlers store the chosen paths in xmlFileName and xslFileName and call EnableButtons,
 * which enables Generate once both are set. OnGenerateClicked passes both paths to
 * AlfaXslTransformer and shows ResultHtml. OnWriteHtmlClicked gets a target path from
 * GetTargetFileName and writes the result box text to it.
 */
using PrideRen;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EvlaVex
{
  /// <summary>
  /// Summary description for XslTransformTestForm.
  /// </summary>
  public class XslTransformTestForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox edtXML;
    private System.Windows.Forms.Button btnBrowseXML;
    private System.Windows.Forms.Button btnBrowseXSL;
    private System.Windows.Forms.TextBox edtXSL;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox edtResult;
    private System.Windows.Forms.Button btnGenerate;
    private System.Windows.Forms.Button button1;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// These stay empty until a file is picked, and EnableButtons compares them with the empty
    /// string. A cancelled dialog keeps the earlier choice.
    /// </summary>
    private string xmlFileName = "";
    private string xslFileName = "";

    public XslTransformTestForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XslTransformTestForm));
      label1 = new System.Windows.Forms.Label();
      edtXML = new System.Windows.Forms.TextBox();
      btnBrowseXML = new System.Windows.Forms.Button();
      btnBrowseXSL = new System.Windows.Forms.Button();
      edtXSL = new System.Windows.Forms.TextBox();
      label2 = new System.Windows.Forms.Label();
      edtResult = new System.Windows.Forms.TextBox();
      btnGenerate = new System.Windows.Forms.Button();
      button1 = new System.Windows.Forms.Button();
      SuspendLayout();
      // 
      // label1
      // 
      label1.Location = new System.Drawing.Point(16, 16);
      label1.Name = "label1";
      label1.Size = new System.Drawing.Size(120, 16);
      label1.TabIndex = 0;
      label1.Text = "XML Document:";
      // 
      // edtXML
      // 
      edtXML.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      edtXML.Location = new System.Drawing.Point(16, 40);
      edtXML.Name = "edtXML";
      edtXML.ReadOnly = true;
      edtXML.Size = new System.Drawing.Size(592, 20);
      edtXML.TabIndex = 1;
      // 
      // btnBrowseXML
      // 
      btnBrowseXML.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnBrowseXML.Location = new System.Drawing.Point(624, 40);
      btnBrowseXML.Name = "btnBrowseXML";
      btnBrowseXML.Size = new System.Drawing.Size(72, 24);
      btnBrowseXML.TabIndex = 2;
      btnBrowseXML.Text = "Browse...";
      btnBrowseXML.Click += new System.EventHandler(OnBrowseXMLClicked);
      // 
      // btnBrowseXSL
      // 
      btnBrowseXSL.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnBrowseXSL.Location = new System.Drawing.Point(624, 112);
      btnBrowseXSL.Name = "btnBrowseXSL";
      btnBrowseXSL.Size = new System.Drawing.Size(72, 24);
      btnBrowseXSL.TabIndex = 5;
      btnBrowseXSL.Text = "Browse...";
      btnBrowseXSL.Click += new System.EventHandler(OnBrowseXSLClicked);
      // 
      // edtXSL
      // 
      edtXSL.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      edtXSL.Location = new System.Drawing.Point(16, 112);
      edtXSL.Name = "edtXSL";
      edtXSL.ReadOnly = true;
      edtXSL.Size = new System.Drawing.Size(592, 20);
      edtXSL.TabIndex = 4;
      // 
      // label2
      // 
      label2.Location = new System.Drawing.Point(16, 88);
      label2.Name = "label2";
      label2.Size = new System.Drawing.Size(120, 16);
      label2.TabIndex = 3;
      label2.Text = "MS XLS file:";
      // 
      // edtResult
      // 
      edtResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      edtResult.Location = new System.Drawing.Point(16, 208);
      edtResult.Multiline = true;
      edtResult.Name = "edtResult";
      edtResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      edtResult.Size = new System.Drawing.Size(680, 416);
      edtResult.TabIndex = 6;
      // 
      // btnGenerate
      // 
      btnGenerate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      btnGenerate.Enabled = false;
      btnGenerate.Location = new System.Drawing.Point(240, 160);
      btnGenerate.Name = "btnGenerate";
      btnGenerate.Size = new System.Drawing.Size(248, 24);
      btnGenerate.TabIndex = 7;
      btnGenerate.Text = "Generate";
      btnGenerate.Click += new System.EventHandler(OnGenerateClicked);
      // 
      // button1
      // 
      button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      button1.Location = new System.Drawing.Point(608, 160);
      button1.Name = "button1";
      button1.Size = new System.Drawing.Size(88, 24);
      button1.TabIndex = 8;
      button1.Text = "Write HTML...";
      button1.Click += new System.EventHandler(OnWriteHtmlClicked);
      // 
      // XslTransformTestForm
      // 
      AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      ClientSize = new System.Drawing.Size(712, 645);
      Controls.Add(button1);
      Controls.Add(btnGenerate);
      Controls.Add(edtResult);
      Controls.Add(edtXSL);
      Controls.Add(edtXML);
      Controls.Add(btnBrowseXSL);
      Controls.Add(label2);
      Controls.Add(btnBrowseXML);
      Controls.Add(label1);
      Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      Name = "XslTransformTestForm";
      Text = "XSL Transformer Test Form";
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion

    private void OnBrowseXMLClicked(object sender, System.EventArgs e)
    {
      OpenFileDialog FileDialog = new OpenFileDialog();
      FileDialog.Filter = "XML Files (*.xml)|*.xml";
      FileDialog.AddExtension = true;
      FileDialog.RestoreDirectory = true;
      if (FileDialog.ShowDialog() != DialogResult.OK)
        return;
      xmlFileName = FileDialog.FileName;
      edtXML.Text = xmlFileName;
      EnableButtons();
    }

    private void OnBrowseXSLClicked(object sender, System.EventArgs e)
    {
      OpenFileDialog FileDialog = new OpenFileDialog();
      FileDialog.AddExtension = true;
      FileDialog.RestoreDirectory = true;
      FileDialog.Filter = "XSL files (*.xsl)|*.xsl";
      if (FileDialog.ShowDialog() != DialogResult.OK)
        return;
      xslFileName = FileDialog.FileName;
      edtXSL.Text = xslFileName;
      EnableButtons();
    }

    private void EnableButtons()
    {
      // For example, after picking only an XML file, xslFileName is still empty, so Generate stays
      // disabled.
      btnGenerate.Enabled = (xmlFileName != "") && (xslFileName != "");
    }

    private void OnGenerateClicked(object sender, System.EventArgs e)
    {
      try
      {
        // GenerateHtml runs before ResultHtml is read. Any exception from building or transforming
        // is shown in a message box and leaves the previous result text in place.
        AlfaXslTransformer Transformer = new AlfaXslTransformer(xmlFileName, xslFileName);
        Transformer.GenerateHtml();
        edtResult.Text = Transformer.ResultHtml;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    /// <summary>
    /// Returns the chosen path, or an empty string when the dialog is not confirmed.
    /// OverwritePrompt makes the dialog ask before an existing file is chosen.
    /// </summary>
    private string GetTargetFileName()
    {
      string result = "";
      SaveFileDialog FileDialog = new SaveFileDialog();
      FileDialog.Filter = "HTML files (*.html)|*.html";
      FileDialog.RestoreDirectory = true;
      FileDialog.OverwritePrompt = true;
      DialogResult res = FileDialog.ShowDialog();
      FileDialog.Dispose();
      if (res == DialogResult.OK)
        result = FileDialog.FileName;
      return result;
    }

    private void OnWriteHtmlClicked(object sender, System.EventArgs e)
    {
      // The Write HTML button is never disabled, so this writes whatever the result box holds,
      // including edited or empty text.
      string targetFile = GetTargetFileName();
      if (String.IsNullOrEmpty(targetFile))
        return;
      StreamWriter w = null;
      try
      {
        // FileMode.Create truncates an existing file. The finally block closes the writer, and
        // with it the stream, even when writing throws.
        w = new StreamWriter(new FileStream(targetFile, FileMode.Create));
        w.Write(edtResult.Text);
        w.Flush();
      }
      finally
      {
        if (w != null)
          w.Close();
      }
    }
  }
}
