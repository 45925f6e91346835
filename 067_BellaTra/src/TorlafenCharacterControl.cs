/*
 * Shows a horizontal strip of clickable text labels, one for each comma-separated entry assigned
 * to Parts, optionally led by an ALL entry, and reports which one the user picks. Setting Parts
 * splits the string, clears any current selection and rebuilds the labels. Each label's hover and
 * click handlers share selectedLab: they use it to choose the label's font and to raise the
 * SelectionChanged callback with the label's Tag. The fonts differ only when the pointer is over
 * the selected label, which turns bold.
 */
namespace BellaTra
{
  using System;
  using System.Drawing;
  using System.ComponentModel;
  using System.Windows.Forms;

  using QuanoLix;
  using AlfaCore;

	public class AlfaCharacterControl : System.Windows.Forms.UserControl
	{
    /// <summary>
    /// The strip's entries in display order; Parts reads them back joined with commas.
    /// </summary>
    private AlfaStrArray parts = new AlfaStrArray();
    private System.Windows.Forms.Panel pnContainer;
    private string fontFace = "Microsoft Sans Serif";
    private float fontSize = 8;
    /// <summary>
    /// When true, BuildParts adds an extra entry whose Tag is "ALL"; nothing shown here sets it to
    /// false.
    /// </summary>
    private bool needAll = true;
    /// <summary>
    /// The label last clicked, or null when nothing is selected; the hover and click handlers
    /// compare it by reference.
    /// </summary>
    private System.Windows.Forms.Label selectedLab;
    private AlfaCharacterControlSelectionHandler selectionChanged;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

		public AlfaCharacterControl()
		{
			InitializeComponent();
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.pnContainer = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // pnContainer
      // 
      this.pnContainer.BackColor = System.Drawing.Color.Transparent;
      this.pnContainer.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pnContainer.Location = new System.Drawing.Point(0, 0);
      this.pnContainer.Name = "pnContainer";
      this.pnContainer.Size = new System.Drawing.Size(300, 20);
      this.pnContainer.TabIndex = 0;
      // 
      // TorlafenCharacterControl
      // 
      this.Controls.Add(this.pnContainer);
      this.Name = "AlfaCharacterControl";
      this.Size = new System.Drawing.Size(300, 20);
      this.ResumeLayout(false);
		}
		#endregion

    public string Parts
    { 
      set 
      { 
        // Listeners get an empty string only when a label was selected, and they get it before the
        // old labels are discarded.
        if(this.selectedLab != null)EmitSelectionChanged("");
        selectedLab = null;
        this.parts = new AlfaStrArray(value,',');
        BuildParts();
      }
      get
      {
        return this.parts.ToString(",");
      }
    }
  
    public AlfaCharacterControlSelectionHandler SelectionChanged
    {
      set { this.selectionChanged = value; }
      get { return this.selectionChanged; }
    }

    public void CreateAlphabetStrip()
    {
      Parts = AlphabetUtility.GetAlphabetCommaSeparated();
    }

    /// <summary>
    /// Labels are added from the last entry to the first, with ALL added last. Left-docked controls
    /// added later sit further left, so for Parts "A,B,C" the strip reads ALL, A, B, C.
    /// </summary>
    private void BuildParts()
    {
      this.pnContainer.Controls.Clear();
      for(int i = this.parts.Count - 1; i >= 0; i--)
      {
        Label lab = new Label();
        lab.ForeColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
        lab.AutoSize = true;
        lab.TextAlign = ContentAlignment.MiddleLeft;
        lab.Dock = DockStyle.Left;
        lab.Font = GetNormalFont();
        lab.Text = this.parts[i];
        lab.Tag = this.parts[i];
        this.pnContainer.Controls.Add(lab);
        lab.MouseEnter +=new EventHandler(MouseEnrerLab);
        lab.MouseLeave +=new EventHandler(MouseLeaveLab);
        lab.Click +=new EventHandler(ClickLab);
      }

      if(this.needAll)
      {
        Label lab = new Label();
        lab.ForeColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
        lab.AutoSize = true;
        lab.TextAlign = ContentAlignment.MiddleLeft;
        lab.Dock = DockStyle.Left;
        lab.Font = GetNormalFont();
        // The displayed text is translated, but the Tag stays "ALL", and the Tag is what selection
        // listeners receive.
        lab.Text = Tr.Translate("ALL" + "  ");
        lab.Tag = "ALL";
        this.pnContainer.Controls.Add(lab);
        lab.MouseEnter +=new EventHandler(MouseEnrerLab);
        lab.MouseLeave +=new EventHandler(MouseLeaveLab);
        lab.Click +=new EventHandler(ClickLab);
      }
    }

    private void EmitSelectionChanged(string aSelection)
    {
      if(this.selectionChanged != null) this.selectionChanged(this,aSelection);
    }

    #region Over handling

    protected void MouseEnrerLab(object sender,EventArgs e)
    {
      Label lab = (Label)sender;
      if(lab == this.selectedLab)
        lab.Font =      GetMouseOverSelectedFont();
      else
        lab.Font =      GetMouseOverFont();
      lab.ForeColor = AlfaGuiScheme.CurrentScheme.DSForeOverColor;
    }

    protected void MouseLeaveLab(object sender,EventArgs e)
    {
      Label lab = (Label)sender;
      if(lab == this.selectedLab)
        lab.Font =      GetSelectedFont();
      else
        lab.Font =      GetNormalFont();
      lab.ForeColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
    }

    protected void ClickLab(object sender,EventArgs e)
    {
      Label lab = (Label)sender;
      // Clicking the label that is already selected raises nothing. The newly selected label keeps
      // the hover font it got on enter and switches to the selected font when the mouse leaves.
      if(lab != selectedLab)
      {
        if(this.selectedLab != null)
          this.selectedLab.Font = GetNormalFont();
        this.selectedLab = lab;
        EmitSelectionChanged((string)this.selectedLab.Tag);
      }
    }

    #endregion

    protected Font GetNormalFont()
    {
      return new Font(fontFace,fontSize,FontStyle.Regular,GraphicsUnit.Point,((byte)(0)));
    }

    protected Font GetMouseOverFont()
    {
      return new Font(fontFace,fontSize,FontStyle.Regular,GraphicsUnit.Point,((byte)(0)));
    }

    protected Font GetSelectedFont()
    {
      return new Font(fontFace,fontSize,FontStyle.Regular,GraphicsUnit.Point,((byte)(0)));
    }

    /// <summary>
    /// This is the only font variant that differs: it is bold and used while the pointer is over
    /// the selected label, and the other three are regular.
    /// </summary>
    protected Font GetMouseOverSelectedFont()
    {
      return new Font(fontFace,fontSize,FontStyle.Bold,GraphicsUnit.Point,((byte)(0)));
    }
	}
}
