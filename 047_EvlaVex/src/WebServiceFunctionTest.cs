/*
 * A form that collects a method signature, credentials, arguments and query text, and keeps them
 * in static fields so the next instance of the form starts with the previous entries. OnLoad fills
 * the method list with seven fixed signatures and restores the saved values. OnRun copies the
 * current inputs into the statics and clears the result box. OnSaveResult writes whatever the
 * result box holds to a chosen XML file.
 */
using AlfaCore;
using BellaTra;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EvlaVex
{
  /// <summary>
  /// Summary description for WebServiceFunctionTest.
  /// </summary>
  public class WebServiceFunctionTest : System.Windows.Forms.Form
  {
    private System.Windows.Forms.TextBox edtUser;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.ComboBox cmbMethods;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox edtQuery;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Label label4;
    /// <summary>
    /// Only the constructor that takes a model source sets this field; the parameterless
    /// constructor leaves it null.
    /// </summary>
    private AlfaModelSource ms;
    private System.Windows.Forms.TextBox edtRes;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox edtPassword;
    private System.Windows.Forms.TextBox edtArgs;
    private System.Windows.Forms.Label label6;

    /// <summary>
    /// These fields are static, so they outlive a closed form and are shared by every instance in
    /// the process. OnRun writes them and OnLoad of the next instance reads them back. They start
    /// empty.
    /// </summary>
    private static string LastMethod = "";
    private static string LastUserName = "";
    private static string LastPassword = "";
    private static string LastArgs = "";
    private static string LastQuery = "";


    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public WebServiceFunctionTest()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    public WebServiceFunctionTest(AlfaModelSource aMS)
    {
      ms = aMS;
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebServiceFunctionTest));
      edtUser = new System.Windows.Forms.TextBox();
      label3 = new System.Windows.Forms.Label();
      cmbMethods = new System.Windows.Forms.ComboBox();
      label1 = new System.Windows.Forms.Label();
      edtQuery = new System.Windows.Forms.TextBox();
      label2 = new System.Windows.Forms.Label();
      button1 = new System.Windows.Forms.Button();
      edtRes = new System.Windows.Forms.TextBox();
      label4 = new System.Windows.Forms.Label();
      button2 = new System.Windows.Forms.Button();
      label5 = new System.Windows.Forms.Label();
      edtPassword = new System.Windows.Forms.TextBox();
      edtArgs = new System.Windows.Forms.TextBox();
      label6 = new System.Windows.Forms.Label();
      SuspendLayout();
      // 
      // edtUser
      // 
      edtUser.Location = new System.Drawing.Point(16, 88);
      edtUser.Name = "edtUser";
      edtUser.Size = new System.Drawing.Size(125, 20);
      edtUser.TabIndex = 3;
      // 
      // label3
      // 
      label3.Location = new System.Drawing.Point(16, 64);
      label3.Name = "label3";
      label3.Size = new System.Drawing.Size(75, 23);
      label3.TabIndex = 2;
      label3.Text = "User Name";
      // 
      // cmbMethods
      // 
      cmbMethods.Location = new System.Drawing.Point(16, 32);
      cmbMethods.Name = "cmbMethods";
      cmbMethods.Size = new System.Drawing.Size(528, 21);
      cmbMethods.TabIndex = 1;
      // 
      // label1
      // 
      label1.Location = new System.Drawing.Point(16, 8);
      label1.Name = "label1";
      label1.Size = new System.Drawing.Size(240, 23);
      label1.TabIndex = 0;
      label1.Text = "Methods";
      // 
      // edtQuery
      // 
      edtQuery.Location = new System.Drawing.Point(16, 136);
      edtQuery.Multiline = true;
      edtQuery.Name = "edtQuery";
      edtQuery.Size = new System.Drawing.Size(528, 128);
      edtQuery.TabIndex = 7;
      // 
      // label2
      // 
      label2.Location = new System.Drawing.Point(16, 112);
      label2.Name = "label2";
      label2.Size = new System.Drawing.Size(100, 23);
      label2.TabIndex = 6;
      label2.Text = "Query";
      // 
      // button1
      // 
      button1.Location = new System.Drawing.Point(16, 280);
      button1.Name = "button1";
      button1.Size = new System.Drawing.Size(75, 23);
      button1.TabIndex = 8;
      button1.Text = "Run";
      button1.Click += new System.EventHandler(OnRun);
      // 
      // edtRes
      // 
      edtRes.Location = new System.Drawing.Point(16, 336);
      edtRes.Multiline = true;
      edtRes.Name = "edtRes";
      edtRes.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      edtRes.Size = new System.Drawing.Size(528, 304);
      edtRes.TabIndex = 11;
      // 
      // label4
      // 
      label4.Location = new System.Drawing.Point(16, 312);
      label4.Name = "label4";
      label4.Size = new System.Drawing.Size(100, 23);
      label4.TabIndex = 10;
      label4.Text = "Result";
      // 
      // button2
      // 
      button2.Location = new System.Drawing.Point(96, 280);
      button2.Name = "button2";
      button2.Size = new System.Drawing.Size(104, 23);
      button2.TabIndex = 9;
      button2.Text = "Save Result As...";
      button2.Click += new System.EventHandler(OnSaveResult);
      // 
      // label5
      // 
      label5.Location = new System.Drawing.Point(151, 64);
      label5.Name = "label5";
      label5.Size = new System.Drawing.Size(75, 23);
      label5.TabIndex = 4;
      label5.Text = "Password";
      // 
      // edtPassword
      // 
      edtPassword.Location = new System.Drawing.Point(154, 88);
      edtPassword.Name = "edtPassword";
      edtPassword.Size = new System.Drawing.Size(125, 20);
      edtPassword.TabIndex = 5;
      edtPassword.UseSystemPasswordChar = true;
      // 
      // edtArgs
      // 
      edtArgs.Location = new System.Drawing.Point(285, 88);
      edtArgs.Name = "edtArgs";
      edtArgs.Size = new System.Drawing.Size(259, 20);
      edtArgs.TabIndex = 12;
      // 
      // label6
      // 
      label6.Location = new System.Drawing.Point(282, 62);
      label6.Name = "label6";
      label6.Size = new System.Drawing.Size(75, 23);
      label6.TabIndex = 13;
      label6.Text = "Arguments";
      // 
      // WebServiceFunctionTest
      // 
      AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      ClientSize = new System.Drawing.Size(568, 661);
      Controls.Add(label6);
      Controls.Add(edtArgs);
      Controls.Add(edtPassword);
      Controls.Add(label5);
      Controls.Add(button2);
      Controls.Add(label4);
      Controls.Add(edtRes);
      Controls.Add(edtQuery);
      Controls.Add(edtUser);
      Controls.Add(button1);
      Controls.Add(label2);
      Controls.Add(label1);
      Controls.Add(cmbMethods);
      Controls.Add(label3);
      Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      Name = "WebServiceFunctionTest";
      Text = "Web Service Function Test";
      Load += new System.EventHandler(OnLoad);
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion

    private void OnLoad(object sender, System.EventArgs e)
    {
      edtUser.Text = LastUserName;
      edtPassword.Text = LastPassword;

      cmbMethods.Items.Add("XmlGetClassInstances(aUserName, aPassword, aProfileName, aClassName)");
      cmbMethods.Items.Add("XmlGetInstancesByGuid(aUserName, aPassword, aProfileName, aClassName, CommaSeparatedGuids)");
      cmbMethods.Items.Add("XmlGetInstancesByReference(aUserName, aPassword, aProfileName, CommaSeparatedReferences)");
      cmbMethods.Items.Add("XmlGetInstancesByQuery(aUserName, aPassword, aProfileName, aQuery)");
      cmbMethods.Items.Add("XmlGetDataSet(aUserName, aPassword, aProfileName, aQuery)");
      cmbMethods.Items.Add("XmlGetDataSetNativeSql(aUserName, aPassword, aProfileName, aQuery)");
      cmbMethods.Items.Add("XmlUpdateData(aUserName, aPassword, aProfileName, anXml)");

      cmbMethods.SelectedIndex = 0;
      // LastMethod holds the combo box text from the last run and must match one of the seven
      // items exactly. Typed text gives -1 from IndexOf, so the first item stays selected and
      // arguments and query are not restored. User name and password are restored in every case.
      if (!String.IsNullOrEmpty(LastMethod))
      {
        int ind = cmbMethods.Items.IndexOf(LastMethod);
        if (ind != -1)
        {
          cmbMethods.SelectedIndex = ind;
          edtArgs.Text = LastArgs;
          edtQuery.Text = LastQuery;
        }
      }
    }

    private void OnRun(object sender, System.EventArgs e)
    {
      LastMethod = cmbMethods.Text;
      LastUserName = edtUser.Text;
      LastPassword = edtPassword.Text;
      LastArgs = edtArgs.Text;
      LastQuery = edtQuery.Text;
      // 10485760 is 10 × 1024 × 1024, so the box accepts up to 10 Mi characters instead of the
      // TextBox default of 32767.
      edtRes.MaxLength = 10485760;
      edtRes.Text = "";
      // Refresh forces an immediate repaint of the form and its controls.
      Refresh();
    }

    private void OnSaveResult(object sender, System.EventArgs e)
    {
      SaveFileDialog sd = new SaveFileDialog();
      sd.Filter = "xml files (*.xml)|*.xml";
      sd.RestoreDirectory = true;
      sd.FileName = "WebServiceTest.xml";
      DialogResult res = sd.ShowDialog();
      sd.Dispose();
      if (res != DialogResult.OK)
        return;
      StreamWriter tw = null;
      try
      {
        // CreateText creates the file or overwrites an existing one, and the whole result text is
        // written in one call. Any failure while opening or writing is reported through
        // AlfaGui.ShowError rather than propagating. The finally block closes the writer only if
        // it was opened.
        FileInfo fi = new FileInfo(sd.FileName);
        tw = fi.CreateText();
        tw.Write(edtRes.Text);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
      finally
      {
        if (tw != null)
          tw.Close();
      }
    }
  }
}
