/*
 * Window that shows a block of text in a docked, scrollable multiline text box. Callers pass the
 * text in through ShowSystemsInfo.
 */
namespace EvlaVex;

public class OperatingSystemInfo : System.Windows.Forms.Form
{
	private System.ComponentModel.IContainer? components = null;
	private	System.Windows.Forms.TextBox? textOutput = null;

	public OperatingSystemInfo()
	{
		//
		// Required for Windows Form Designer support
		//
		this.InitializeComponent();
	}

	public void ShowSystemsInfo( string text)
	{
		this.textOutput!.Text = text;
		// Refresh repaints at once, so the text shows even if the caller keeps the UI thread busy
		// afterwards.
		this.textOutput!.Refresh();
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
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OperatingSystemInfo));
		this.textOutput = new System.Windows.Forms.TextBox();
		this.SuspendLayout();
		// 
		// textOutput
		// 
		this.textOutput.Dock = System.Windows.Forms.DockStyle.Fill;
		this.textOutput.Location = new System.Drawing.Point(0, 0);
		this.textOutput.MaxLength = 65535;
		this.textOutput.Multiline = true;
		this.textOutput.Name = "textOutput";
		this.textOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		this.textOutput.Size = new System.Drawing.Size(789, 461);
		this.textOutput.TabIndex = 0;
		// 
		// OperatingSystemInfo
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF( 6, 13 );
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(789, 461);
		this.Controls.Add(this.textOutput);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon" )));
		this.Name = "OperatingSystemInfo";
		this.Text = "Operating System Info";
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion
}
