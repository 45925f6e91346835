/*
 * Test dialog for calls to a REST service. The user enters an endpoint, security key, optional
 * user name, proxy, parameter string and content, then picks a method and an access mode. Execute
 * builds a service object from these fields and dispatches on the method name to one of four
 * calls. It shows the result text, the request URL the service reports and the elapsed
 * milliseconds. Changing the method refills the parameter and content fields with sample values.
 * Load makes the first selections, which also triggers that refill.
 */
using System;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace EvlaVex;
[AlfaSourceCode( AlfaSourceCodeTranslationScan.Skip )]
public class RestServiceDlg:Form
{
	private System.ComponentModel.IContainer? components = null;
    private System.Windows.Forms.Label? label1;
    private System.Windows.Forms.TextBox? edtEndPoint;
    private System.Windows.Forms.Button? btnExecute;
    private System.Windows.Forms.TextBox? edtRes;
    private System.Windows.Forms.Label? label3;
    private System.Windows.Forms.ComboBox? cmbMethod;
    private System.Windows.Forms.Label? label2;
    private System.Windows.Forms.Label? label4;
    /// <summary>
    /// Holds the query text for select and the body for update; the object and metamodel calls do
    /// not read it.
    /// </summary>
    private System.Windows.Forms.TextBox? edtContent;
    private System.Windows.Forms.Label? label5;
    private System.Windows.Forms.TextBox? edtMasterKey;
    /// <summary>
    /// Holds key=value pairs joined by '&amp;', read per method in OnExecute; keys a method does
    /// not know are skipped.
    /// </summary>
    private System.Windows.Forms.TextBox? edtParams;
    private System.Windows.Forms.TextBox? edtUrl;
    private System.Windows.Forms.TextBox? edtUser;
    private System.Windows.Forms.Label? label6;
    private System.Windows.Forms.ComboBox? cmbAccessMode;
    private System.Windows.Forms.Label? label7;
    private System.Windows.Forms.Label? label8;
    /// <summary>
    /// Shows the elapsed milliseconds of the last run that finished without an exception.
    /// </summary>
    private System.Windows.Forms.Label? labTime;
    private System.Windows.Forms.Label? label9;
    private System.Windows.Forms.TextBox? edtProxy;

	public RestServiceDlg()
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
	}
    private void OnLoad( object? sender, EventArgs e )
    {
        // Setting SelectedItem raises SelectedIndexChanged, so OnChangeMethod runs here and fills
        // the parameter and content fields for select. The next line then writes the same
        // parameter text again.
        this.cmbMethod!.SelectedItem = "select";
        this.cmbAccessMode!.SelectedItem = "API";
        this.edtParams!.Text = "offset=0&limit=20";
        this.edtMasterKey!.Text = "YOUR_SECURITY_KEY";
    }

    private void OnExecute( object? sender, EventArgs e )
    {
        string                 endPoint   = this.edtEndPoint?.Text ?? "";
        string                 masterKey  = this.edtMasterKey!.Text.Trim();
        // Both casts need a selected item; OnLoad selects one in each combo before Execute can be
        // clicked.
        string                 method     = (string)this.cmbMethod!.SelectedItem!;
        string                 user       = this.edtUser!.Text.Trim();
        string                 accessMode = (string)this.cmbAccessMode!.SelectedItem!;
        string                 parameters = this.edtParams!.Text.Trim();
        string                 content    = this.edtContent!.Text.Trim();

        AlfaRest.v1.AlfaRestService alfaService;
        // A blank or whitespace-only user name picks the constructor without a user.
        if( !string.IsNullOrWhiteSpace(user) )
        {
            alfaService = new AlfaRest.v1.AlfaRestService(endPoint,masterKey,user);
        }
        else
        {
            alfaService = new AlfaRest.v1.AlfaRestService(endPoint,masterKey);
        }
        alfaService.AccessMode = accessMode;
        alfaService.ProxyUrl   = this.edtProxy!.Text.Trim();
        // The old result is cleared and repainted before the blocking call, so stale output is not
        // left on screen while waiting.
        this.edtRes!.Text    = "";
        this.Refresh();
        System.Globalization.CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // Fixed culture for the duration of the call; the finally block restores the caller's
        // culture even when the call throws.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
        this.Cursor = Cursors.WaitCursor;
        try
        {
            // The start time is taken inside the try, so the measured time covers only the
            // dispatched call and its result handling.
            DateTime start = System.DateTime.Now;
            switch( method )
            {
                case "metamodel":
                    {
                        // Example: "classes=Application&cultures=de" gives classes "Application"
                        // and cultures "de". Values are URI-escaped, so "A B" becomes "A%20B". A
                        // missing key stays an empty string, and a repeated key keeps its last
                        // value.
                        AlfaStrArray  cmdparts = new(parameters,'&');
                        string        classes  = "";
                        string        cultures = "";
                        for( int i=0; i<cmdparts.Count ; i++)
                        {
                            AlfaStrArray  para = new(cmdparts[i],'=');
                            if( (para.Count == 2) && (para[0] == "classes") )
                            {
                                classes = System.Uri.EscapeDataString(para[1]);
                            }
                            else if( (para.Count == 2) && (para[0] == "cultures") )
                            {
                                cultures = System.Uri.EscapeDataString(para[1]);
                            }
                        }
                        this.edtRes!.Text = alfaService.CallMetaModel(classes,cultures);
                        this.edtUrl!.Text = alfaService.RequestUrl;
                    }
                    break;
                case "object":
                    {
                        AlfaStrArray cmdparts = new(parameters,'&');
                        string       refstr = "";
                        string       lang   = "";
                        // The empty-values flag starts true. Only emptyvalues=false, in any letter
                        // case, clears it: "FALSE" gives false, while "no" keeps true. refstr and
                        // language are passed without escaping.
                        bool         empty  = true;
                        for( int i=0; i<cmdparts.Count ; i++)
                        {
                            AlfaStrArray para = new(cmdparts[i],'=');
                            if( para.Count == 2 )
                            {
                                if( para[0] == "refstr")
                                {
                                    refstr = para[1];
                                }
                                else if( para[0] == "language")
                                {
                                    lang = para[1];
                                }
                                else if( (para[0] == "emptyvalues") && para[1].Equals("false",StringComparison.InvariantCultureIgnoreCase) )
                                {
                                    empty = false;
                                }
                            }
                        }
                        this.edtRes!.Text = alfaService.CallObject(refstr,lang,empty);
                        this.edtUrl!.Text = alfaService.RequestUrl;
                    }
                    break;
                case "update":
                    // Sends the content box unchanged; the parameter field is not read for update.
                    this.edtRes!.Text = alfaService.CallUpdate(content);
                    this.edtUrl!.Text = alfaService.RequestUrl;
                    break;
                case "select":
                    {
                        // These defaults apply when a key is absent. For example,
                        // "offset=40&limit=10" gives 40 and 10.
                        int           offset = 0;
                        int           limit  = 20;
                        AlfaStrArray cmdparts = new(parameters,'&');
                        for( int i=0; i<cmdparts.Count ; i++)
                        {
                            AlfaStrArray para = new(cmdparts[i],'=');
                            if( para.Count == 2 )
                            {
                                switch( para[0] )
                                {
                                    case "offset":
                                        try
                                        {
                                            // int.Parse throws on non-numeric or out-of-range text
                                            // such as "limit=abc". The catch logs it at debug
                                            // level and keeps the default, so the select still
                                            // runs.
                                            offset = int.Parse(para[1]);
                                        }
                                        catch( Exception ex )
                                        {
                                            LogHelper.WriteDebug(LogSubjects.General,ex.Message,ex);
                                        }
                                        break;
                                    case "limit":
                                        try
                                        {
                                            limit = int.Parse(para[1]);
                                        }
                                        catch( Exception ex )
                                        {
                                            LogHelper.WriteDebug(LogSubjects.General,ex.Message,ex);
                                        }
                                        break;
                                }
                            }
                        }
                        this.edtRes!.Text = alfaService.CallSelect(content,offset,limit);
                        this.edtUrl!.Text = alfaService.RequestUrl;
                        // The shown result is parsed as JSON after display. If ReadJson throws,
                        // the outer catch replaces the shown result with the exception message.
                        AlfaCore.Rest.v1.AlfaJsonObjectArray reader = new();
                        reader.ReadJson(this.edtRes.Text);
                    }
                    break;
            }
            DateTime end  = System.DateTime.Now;
            double execTime = end.Subtract(start).TotalMilliseconds;
            // ToString runs before the finally block restores the caller's culture, so the number
            // is formatted with the fixed culture.
            this.labTime!.Text = execTime.ToString();
        }
        catch(Exception ex)
        {
            // On any exception only the result box changes; the URL box and the time label keep
            // their values from the previous run.
            this.edtRes!.Text = ex.Message;
        }
        finally
        {
            this.Cursor = Cursors.Default;
            System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
        }
    }

    private void OnChangeMethod( object? sender, EventArgs e )
    {
        // The combo is a drop-down list holding exactly these four names, so each selection hits
        // one case. The object case leaves the content box as it was and only resets the parameter
        // and result boxes.
        switch( (string)this.cmbMethod!.SelectedItem! )
        {
            case "select":
                this.edtParams!.Text = "offset=0&limit=20";
                this.edtContent!.Text  = "SELECT REFSTR,NAME,VERSION,STARTDATE FROM APPLICATION";
                this.edtRes!.Text      = "";
                break;
            case "object":
                this.edtParams!.Text = "refstr=76-2518-0";
                this.edtRes!.Text     = "";
                break;
            case "metamodel":
                this.edtParams!.Text = "classes=Application";
                this.edtContent!.Text  = "";
                this.edtRes!.Text      = "";
                break;
            case "update":
                this.edtParams!.Text = "";
                this.edtContent!.Text  =  "... insert json here ...";
                this.edtRes!.Text      = "";
                break;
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
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestServiceDlg));
		this.label1 = new System.Windows.Forms.Label();
		this.edtEndPoint = new System.Windows.Forms.TextBox();
		this.btnExecute = new System.Windows.Forms.Button();
		this.edtRes = new System.Windows.Forms.TextBox();
		this.label3 = new System.Windows.Forms.Label();
		this.cmbMethod = new System.Windows.Forms.ComboBox();
		this.label2 = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.edtContent = new System.Windows.Forms.TextBox();
		this.label5 = new System.Windows.Forms.Label();
		this.edtMasterKey = new System.Windows.Forms.TextBox();
		this.edtParams = new System.Windows.Forms.TextBox();
		this.edtUrl = new System.Windows.Forms.TextBox();
		this.edtUser = new System.Windows.Forms.TextBox();
		this.label6 = new System.Windows.Forms.Label();
		this.cmbAccessMode = new System.Windows.Forms.ComboBox();
		this.label7 = new System.Windows.Forms.Label();
		this.label8 = new System.Windows.Forms.Label();
		this.labTime = new System.Windows.Forms.Label();
		this.label9 = new System.Windows.Forms.Label();
		this.edtProxy = new System.Windows.Forms.TextBox();
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(22, 32);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(53, 13);
		this.label1.TabIndex = 0;
		this.label1.Text = "End Point";
		// 
		// edtEndPoint
		// 
		this.edtEndPoint.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		this.edtEndPoint.Location = new System.Drawing.Point(25, 48);
		this.edtEndPoint.Name = "edtEndPoint";
		this.edtEndPoint.Size = new System.Drawing.Size(572, 20);
		this.edtEndPoint.TabIndex = 1;
		this.edtEndPoint.Text = "http://localhost/pit910/api/v1";
		// 
		// btnExecute
		// 
		this.btnExecute.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		this.btnExecute.Location = new System.Drawing.Point(730, 307);
		this.btnExecute.Name = "btnExecute";
		this.btnExecute.Size = new System.Drawing.Size(75, 23);
		this.btnExecute.TabIndex = 17;
		this.btnExecute.Text = "Execute";
		this.btnExecute.UseVisualStyleBackColor = true;
		this.btnExecute.Click += this.OnExecute;
		// 
		// edtRes
		// 
		this.edtRes.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		this.edtRes.Location = new System.Drawing.Point(25, 374);
		this.edtRes.Multiline = true;
		this.edtRes.Name = "edtRes";
		this.edtRes.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		this.edtRes.Size = new System.Drawing.Size(780, 348);
		this.edtRes.TabIndex = 20;
		// 
		// label3
		// 
		this.label3.AutoSize = true;
		this.label3.Location = new System.Drawing.Point(22, 129);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(43, 13);
		this.label3.TabIndex = 10;
		this.label3.Text = "Method";
		// 
		// cmbMethod
		// 
		this.cmbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cmbMethod.FormattingEnabled = true;
		this.cmbMethod.Items.AddRange(new object[] { "select", "object", "update", "metamodel" });
		this.cmbMethod.Location = new System.Drawing.Point(25, 145);
		this.cmbMethod.Name = "cmbMethod";
		this.cmbMethod.Size = new System.Drawing.Size(198, 21);
		this.cmbMethod.TabIndex = 11;
		this.cmbMethod.SelectedIndexChanged += this.OnChangeMethod;
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(22, 81);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(42, 13);
		this.label2.TabIndex = 4;
		this.label2.Text = "Parameter";
		// 
		// label4
		// 
		this.label4.AutoSize = true;
		this.label4.Location = new System.Drawing.Point(22, 169);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(44, 13);
		this.label4.TabIndex = 14;
		this.label4.Text = "Content";
		// 
		// edtContent
		// 
		this.edtContent.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		this.edtContent.Location = new System.Drawing.Point(25, 185);
		this.edtContent.Multiline = true;
		this.edtContent.Name = "edtContent";
		this.edtContent.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		this.edtContent.Size = new System.Drawing.Size(780, 116);
		this.edtContent.TabIndex = 15;
		this.edtContent.Text = "SELECT REFSTR,NAME FROM APPLICATION";
		// 
		// label5
		// 
		this.label5.AutoSize = true;
		this.label5.Location = new System.Drawing.Point(367, 88);
		this.label5.Name = "label5";
		this.label5.Size = new System.Drawing.Size(66, 13);
		this.label5.TabIndex = 6;
		this.label5.Text = "Security Key";
		// 
		// edtMasterKey
		// 
		this.edtMasterKey.Location = new System.Drawing.Point(341, 104);
		this.edtMasterKey.Name = "edtMasterKey";
		this.edtMasterKey.Size = new System.Drawing.Size(256, 20);
		this.edtMasterKey.TabIndex = 7;
		// 
		// edtParams
		// 
		this.edtParams.Location = new System.Drawing.Point(25, 104);
		this.edtParams.Name = "edtParams";
		this.edtParams.Size = new System.Drawing.Size(310, 20);
		this.edtParams.TabIndex = 5;
		// 
		// edtUrl
		// 
		this.edtUrl.Location = new System.Drawing.Point(25, 310);
		this.edtUrl.Name = "edtUrl";
		this.edtUrl.Size = new System.Drawing.Size(687, 20);
		this.edtUrl.TabIndex = 16;
		// 
		// edtUser
		// 
		this.edtUser.Location = new System.Drawing.Point(607, 104);
		this.edtUser.Name = "edtUser";
		this.edtUser.Size = new System.Drawing.Size(198, 20);
		this.edtUser.TabIndex = 9;
		// 
		// label6
		// 
		this.label6.AutoSize = true;
		this.label6.Location = new System.Drawing.Point(604, 88);
		this.label6.Name = "label6";
		this.label6.Size = new System.Drawing.Size(60, 13);
		this.label6.TabIndex = 8;
		this.label6.Text = "User Name";
		// 
		// cmbAccessMode
		// 
		this.cmbAccessMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cmbAccessMode.FormattingEnabled = true;
		this.cmbAccessMode.Items.AddRange(new object[] { "API", "HttpClient" });
		this.cmbAccessMode.Location = new System.Drawing.Point(607, 149);
		this.cmbAccessMode.Name = "cmbAccessMode";
		this.cmbAccessMode.Size = new System.Drawing.Size(198, 21);
		this.cmbAccessMode.TabIndex = 13;
		// 
		// label7
		// 
		this.label7.AutoSize = true;
		this.label7.Location = new System.Drawing.Point(604, 133);
		this.label7.Name = "label7";
		this.label7.Size = new System.Drawing.Size(72, 13);
		this.label7.TabIndex = 12;
		this.label7.Text = "Access Mode";
		// 
		// label8
		// 
		this.label8.AutoSize = true;
		this.label8.Location = new System.Drawing.Point(22, 348);
		this.label8.Name = "label8";
		this.label8.Size = new System.Drawing.Size(99, 13);
		this.label8.TabIndex = 18;
		this.label8.Text = "Execution Time ms:";
		// 
		// labTime
		// 
		this.labTime.AutoSize = true;
		this.labTime.Location = new System.Drawing.Point(126, 348);
		this.labTime.Name = "labTime";
		this.labTime.Size = new System.Drawing.Size(20, 13);
		this.labTime.TabIndex = 19;
		this.labTime.Text = "ms";
		// 
		// label9
		// 
		this.label9.AutoSize = true;
		this.label9.Location = new System.Drawing.Point(604, 32);
		this.label9.Name = "label9";
		this.label9.Size = new System.Drawing.Size(33, 13);
		this.label9.TabIndex = 2;
		this.label9.Text = "Proxy";
		// 
		// edtProxy
		// 
		this.edtProxy.Location = new System.Drawing.Point(607, 48);
		this.edtProxy.Name = "edtProxy";
		this.edtProxy.Size = new System.Drawing.Size(198, 20);
		this.edtProxy.TabIndex = 3;
		// 
		// RestServiceDlg
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF( 6, 13 );
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(844, 732);
		this.Controls.Add(this.edtProxy);
		this.Controls.Add(this.label9);
		this.Controls.Add(this.labTime);
		this.Controls.Add(this.label8);
		this.Controls.Add(this.label7);
		this.Controls.Add(this.cmbAccessMode);
		this.Controls.Add(this.edtUser);
		this.Controls.Add(this.label6);
		this.Controls.Add(this.edtUrl);
		this.Controls.Add(this.edtParams);
		this.Controls.Add(this.edtMasterKey);
		this.Controls.Add(this.label5);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.edtContent);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.cmbMethod);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.edtRes);
		this.Controls.Add(this.btnExecute);
		this.Controls.Add(this.edtEndPoint);
		this.Controls.Add(this.label1);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon" )));
		this.Name = "RestServiceDlg";
		this.Text = "RestServiceDlg";
		this.Load += this.OnLoad;
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion
}
