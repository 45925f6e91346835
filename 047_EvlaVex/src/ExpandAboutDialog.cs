/*
 * Shows an about box with product and version text. The constructor builds two strings from the
 * runtime environment's options. The Load handler copies them into the form's controls and moves
 * focus to the link. Clicking the link hands the link's text to the shell to open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;
using AlfaWin;

namespace EvlaVex;
/// <summary>Expand 'About' dialog box.</summary>
public class ExpandAboutDialog:Form
{
#region construction and destruction
/// <summary>Constructor</summary>
public ExpandAboutDialog()
{
	// create components
	InitializeComponent();
	// build info texts
	if( !string.IsNullOrWhiteSpace( AlfaRunTimeEnv.ModelSource.EnvOptions.ConfigName ) )
	{
		// The config name and version line, ending in CRLF, is added only when a config name is
		// set. With a blank name the info label shows only the fixed product line appended below.
		productInfoText = AlfaRunTimeEnv.ModelSource.EnvOptions.ConfigName + " " + AlfaRunTimeEnv.ModelSource.EnvOptions.ConfigVersion + "\r\n";
	}
	productInfoText += "Briritor Expand 11.9.2";
	productCommentText = AlfaRunTimeEnv.ModelSource.EnvOptions.ProductInfo.GetProductFullVersionText( AlfaRunTimeEnv.ModelSource, true, true );
}
protected override void Dispose( bool disposing ) // override
{
	if( disposing )
	{
		components?.Dispose();
	}
	base.Dispose( disposing );
}
#endregion construction and destruction
#region event handlers
private void OnLoad( object? sender, EventArgs e )
{
	// Both strings were filled in the constructor after InitializeComponent, so the controls exist
	// and the text is final when Load runs.
	productInfo!.Text = productInfoText;
	productComments!.Text = productCommentText;
	productWebLink!.Focus();
}
private void OnClickWebLink( object? sender, LinkLabelLinkClickedEventArgs e )
{
	// The shell opens whatever the link label displays, with show flag 1; the return value is
	// ignored.
	_ = AlfaWin32.ShellExecute( 0, "open", productWebLink!.Text, null, null, 1 );
}
#endregion event handlers
#region private vars
private          string              productInfoText    = ""         ;
private          string              productCommentText = ""         ;
#region non copy declared controls
private          TextBox?            productComments                 ;
private          Button?             btnClose                        ;
private          LinkLabel?          productWebLink                  ;
private          Label?              productInfo                     ;
private          Container?          components                      ;
#endregion non copy declared controls
#endregion private vars
#region component designer generated code
private void InitializeComponent()
{
	productComments = new TextBox();
	btnClose = new Button();
	productWebLink = new LinkLabel();
	productInfo = new Label();
	SuspendLayout();
	// 
	// productComments
	// 
	productComments.Location = new Point( 8, 80 );
	productComments.Multiline = true;
	productComments.Name = "productComments";
	productComments.ReadOnly = true;
	productComments.ScrollBars = ScrollBars.Both;
	productComments.Size = new Size( 488, 280 );
	productComments.TabIndex = 2;
	productComments.TabStop = false;
	// 
	// btnClose
	// 
	btnClose.DialogResult = DialogResult.Cancel;
	btnClose.Location = new Point( 424, 432 );
	btnClose.Name = "btnClose";
	btnClose.Size = new Size( 75, 23 );
	btnClose.TabIndex = 3;
	btnClose.Text = "Close";
	// 
	// productWebLink
	// 
	productWebLink.Location = new Point( 16, 384 );
	productWebLink.Name = "productWebLink";
	productWebLink.Size = new Size( 472, 23 );
	productWebLink.TabIndex = 4;
	productWebLink.TabStop = true;
	productWebLink.Text = "https://obrelin.com/";
	productWebLink.LinkClicked += OnClickWebLink;
	// 
	// productInfo
	// 
	productInfo.Location = new Point( 16, 16 );
	productInfo.Name = "productInfo";
	productInfo.Size = new Size( 480, 56 );
	productInfo.TabIndex = 5;
	productInfo.Text = "Product Info";
	// 
	// ExpandAboutDialog
	// 
	AutoScaleBaseSize = new Size( 5, 13 );
	ClientSize = new Size( 512, 469 );
	Controls.Add( productInfo );
	Controls.Add( productWebLink );
	Controls.Add( btnClose );
	Controls.Add( productComments );
	FormBorderStyle = FormBorderStyle.FixedToolWindow;
	Name = "ExpandAboutDialog";
	StartPosition = FormStartPosition.CenterScreen;
	Text = "About Briritor Expand";
	Load += OnLoad;
	ResumeLayout( false );
	PerformLayout();
}
#endregion component designer generated code
}
