/*
 * Extends the input dialog with a check box labelled Parameter, whose checked state callers read
 * or set through InputAsParameter.
 */
using System;
using System.Windows.Forms;

namespace BellaTra
{
public class AlfaInputValueDlg : AlfaInputDlg
{
	CheckBox	isParameterCbx;

	public AlfaInputValueDlg()
	{
		InitializeComponent();
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// This method is required for Windows Forms designer support.
	/// </summary>
	private void InitializeComponent()
	{ 
		System.ComponentModel.ComponentResourceManager resources = 
		new System.ComponentModel.ComponentResourceManager(typeof(AlfaInputValueDlg));
		this.isParameterCbx = new System.Windows.Forms.CheckBox();

		this.SuspendLayout();
		
		this.isParameterCbx.Location = new System.Drawing.Point(13, 76);
		this.isParameterCbx.Name = "isParameterCbx";
		this.isParameterCbx.Size = new System.Drawing.Size(87, 21);
		this.isParameterCbx.TabIndex = 4;
		this.isParameterCbx.Text = "Parameter";
		
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(389, 134);
		this.Controls.Add(this.isParameterCbx);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.Name = "AlfaInputValueDlg";
		this.Load += new System.EventHandler(this.OnLoad);
		this.Controls.SetChildIndex(this.isParameterCbx, 0);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion

	public bool InputAsParameter
	{
		get { return isParameterCbx.Checked; }
		set { isParameterCbx.Checked = value; }
	}

	private void OnLoad(object sender, EventArgs e)
	{
	}

}
}
