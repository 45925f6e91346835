/*
 * Shows a modal alignment dialog with one group of horizontal and one group of vertical radio
 * buttons, then stores the choice for each axis in an options object passed in by the caller. The
 * constructor builds and translates the controls, keeps the options object and preselects "No
 * change" on both axes. The OK and Cancel buttons close the form through their DialogResult. The
 * Closing handler copies the selections only when the result is OK, so cancelling leaves the
 * options as they were.
 */
using System.ComponentModel;
using System.Windows.Forms;
using AlfaCore;
using AlfaWin;

namespace AlfaDesign;

public class AlfaDiagramAlignDlg : Form
{
    private GroupBox       groupBox1;
    private GroupBox       groupBox2;
    private Button         button2;
    private Button         button1;
    private RadioButton    rbHorNoChange;
    private RadioButton    rbLeft;
    private RadioButton    rbCenters;
    private RadioButton    rbRight;
    private RadioButton    rbHorEqually;
    private RadioButton    rbVerEqually;
    private RadioButton    rbBottom;
    private RadioButton    rbMiddle;
    private RadioButton    rbTop;
    private RadioButton    rbVerNoChange;
    private RadioButton    rbHorCenterDiagram;
    private RadioButton    rbVerCenterDiagram;
    /// <summary>
    /// InitializeComponent never assigns this field, so it stays null and Dispose's null check is
    /// what keeps disposal from throwing.
    /// </summary>
    private Container      components = null;

    /// <summary>
    /// Options object from the constructor; this class only writes it, in OnClosing, setting
    /// HorAlign and VerAlign.
    /// </summary>
    private AlfaDiagramAlignOptions alignOptions;
    public AlfaDiagramAlignDlg(AlfaDiagramAlignOptions anAlignOptions)
    {
        InitializeComponent();
        // Must run after InitializeComponent, which creates the controls whose Text it replaces;
        // the translated labels override the designer's English text.
        TranslateComponents();
        alignOptions = anAlignOptions;

        // Radio buttons in the same GroupBox exclude each other, so each axis starts with exactly
        // one selection and OnClosing finds a checked button per axis even if the user changes
        // nothing.
        rbHorNoChange.Checked = true;
        rbVerNoChange.Checked = true;
    }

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

    private void TranslateComponents()
    {
        groupBox1.Text            = Tr.Translate("Horizontal");
        rbHorCenterDiagram.Text   = Tr.Translate("Center in diagram");
        rbHorEqually.Text         = Tr.Translate("Space Equally");
        rbRight.Text              = Tr.Translate("Right sides");
        rbCenters.Text            = Tr.Translate("Centers");
        rbLeft.Text               = Tr.Translate("Left sides");
        rbHorNoChange.Text        = Tr.Translate("No change");
        groupBox2.Text            = Tr.Translate("Vertical");
        rbVerCenterDiagram.Text   = Tr.Translate("Center in diagram");
        rbVerEqually.Text         = Tr.Translate("Space Equally");
        rbBottom.Text             = Tr.Translate("Bottoms");
        rbMiddle.Text             = Tr.Translate("Middles");
        rbTop.Text                = Tr.Translate("Tops");
        rbVerNoChange.Text        = Tr.Translate("No change");
        button2.Text              = Tr.Translate("Cancel");
        button1.Text              = Tr.Translate("OK");

        Text = Tr.Translate("Alignment");
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDiagramAlignDlg));
        this.groupBox1          = new System.Windows.Forms.GroupBox();
        this.rbHorCenterDiagram = new System.Windows.Forms.RadioButton();
        this.rbHorEqually       = new System.Windows.Forms.RadioButton();
        this.rbRight            = new System.Windows.Forms.RadioButton();
        this.rbCenters          = new System.Windows.Forms.RadioButton();
        this.rbLeft             = new System.Windows.Forms.RadioButton();
        this.rbHorNoChange      = new System.Windows.Forms.RadioButton();
        this.groupBox2          = new System.Windows.Forms.GroupBox();
        this.rbVerCenterDiagram = new System.Windows.Forms.RadioButton();
        this.rbVerEqually       = new System.Windows.Forms.RadioButton();
        this.rbBottom           = new System.Windows.Forms.RadioButton();
        this.rbMiddle           = new System.Windows.Forms.RadioButton();
        this.rbTop              = new System.Windows.Forms.RadioButton();
        this.rbVerNoChange      = new System.Windows.Forms.RadioButton();
        this.button2            = new System.Windows.Forms.Button();
        this.button1            = new System.Windows.Forms.Button();
        groupBox1.SuspendLayout();
        groupBox2.SuspendLayout();
        SuspendLayout();
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.rbHorCenterDiagram);
        this.groupBox1.Controls.Add(this.rbHorEqually);
        this.groupBox1.Controls.Add(this.rbRight);
        this.groupBox1.Controls.Add(this.rbCenters);
        this.groupBox1.Controls.Add(this.rbLeft);
        this.groupBox1.Controls.Add(this.rbHorNoChange);
        this.groupBox1.Location = new System.Drawing.Point(8, 17);
        this.groupBox1.Name     = "groupBox1";
        this.groupBox1.Size     = new System.Drawing.Size(163, 180);
        this.groupBox1.TabIndex = 0;
        this.groupBox1.TabStop  = false;
        this.groupBox1.Text     = "Horizontal";
        // 
        // rbHorCenterDiagram
        // 
        this.rbHorCenterDiagram.Location = new System.Drawing.Point(8, 146);
        this.rbHorCenterDiagram.Name     = "rbHorCenterDiagram";
        this.rbHorCenterDiagram.Size     = new System.Drawing.Size(145, 25);
        this.rbHorCenterDiagram.TabIndex = 5;
        this.rbHorCenterDiagram.Text     = "Center in diagram";
        // 
        // rbHorEqually
        // 
        this.rbHorEqually.Location = new System.Drawing.Point(8, 120);
        this.rbHorEqually.Name     = "rbHorEqually";
        this.rbHorEqually.Size     = new System.Drawing.Size(111, 26);
        this.rbHorEqually.TabIndex = 4;
        this.rbHorEqually.Text     = "Space Equally";
        // 
        // rbRight
        // 
        this.rbRight.Location = new System.Drawing.Point(8, 94);
        this.rbRight.Name     = "rbRight";
        this.rbRight.Size     = new System.Drawing.Size(111, 26);
        this.rbRight.TabIndex = 3;
        this.rbRight.Text     = "Right Sides";
        // 
        // rbCenters
        // 
        this.rbCenters.Location = new System.Drawing.Point(8, 68);
        this.rbCenters.Name     = "rbCenters";
        this.rbCenters.Size     = new System.Drawing.Size(111, 26);
        this.rbCenters.TabIndex = 2;
        this.rbCenters.Text     = "Centers";
        // 
        // rbLeft
        // 
        this.rbLeft.Location = new System.Drawing.Point(8, 42);
        this.rbLeft.Name     = "rbLeft";
        this.rbLeft.Size     = new System.Drawing.Size(111, 26);
        this.rbLeft.TabIndex = 1;
        this.rbLeft.Text     = "Left Sides";
        this.rbLeft.Click += new System.EventHandler(this.ClickLeft);
        // 
        // rbHorNoChange
        // 
        this.rbHorNoChange.Location = new System.Drawing.Point(8, 17);
        this.rbHorNoChange.Name     = "rbHorNoChange";
        this.rbHorNoChange.Size     = new System.Drawing.Size(111, 25);
        this.rbHorNoChange.TabIndex = 0;
        this.rbHorNoChange.Text     = "No Change";
        this.rbHorNoChange.Click += new System.EventHandler(this.ClickHorNoChange);
        // 
        // groupBox2
        // 
        this.groupBox2.Controls.Add(this.rbVerCenterDiagram);
        this.groupBox2.Controls.Add(this.rbVerEqually);
        this.groupBox2.Controls.Add(this.rbBottom);
        this.groupBox2.Controls.Add(this.rbMiddle);
        this.groupBox2.Controls.Add(this.rbTop);
        this.groupBox2.Controls.Add(this.rbVerNoChange);
        this.groupBox2.Location = new System.Drawing.Point(187, 17);
        this.groupBox2.Name     = "groupBox2";
        this.groupBox2.Size     = new System.Drawing.Size(163, 180);
        this.groupBox2.TabIndex = 1;
        this.groupBox2.TabStop  = false;
        this.groupBox2.Text     = "Vertical";
        // 
        // rbVerCenterDiagram
        // 
        this.rbVerCenterDiagram.Location = new System.Drawing.Point(8, 146);
        this.rbVerCenterDiagram.Name     = "rbVerCenterDiagram";
        this.rbVerCenterDiagram.Size     = new System.Drawing.Size(145, 25);
        this.rbVerCenterDiagram.TabIndex = 17;
        this.rbVerCenterDiagram.Text     = "Center in diagram";
        // 
        // rbVerEqually
        // 
        this.rbVerEqually.Location = new System.Drawing.Point(8, 120);
        this.rbVerEqually.Name     = "rbVerEqually";
        this.rbVerEqually.Size     = new System.Drawing.Size(111, 26);
        this.rbVerEqually.TabIndex = 16;
        this.rbVerEqually.Text     = "Space Equally";
        // 
        // rbBottom
        // 
        this.rbBottom.Location = new System.Drawing.Point(8, 94);
        this.rbBottom.Name     = "rbBottom";
        this.rbBottom.Size     = new System.Drawing.Size(111, 26);
        this.rbBottom.TabIndex = 15;
        this.rbBottom.Text     = "Bottoms";
        // 
        // rbMiddle
        // 
        this.rbMiddle.Location = new System.Drawing.Point(8, 68);
        this.rbMiddle.Name     = "rbMiddle";
        this.rbMiddle.Size     = new System.Drawing.Size(111, 26);
        this.rbMiddle.TabIndex = 14;
        this.rbMiddle.Text     = "Middles";
        // 
        // rbTop
        // 
        this.rbTop.Location = new System.Drawing.Point(8, 42);
        this.rbTop.Name     = "rbTop";
        this.rbTop.Size     = new System.Drawing.Size(111, 26);
        this.rbTop.TabIndex = 13;
        this.rbTop.Text     = "Tops";
        // 
        // rbVerNoChange
        // 
        this.rbVerNoChange.Location = new System.Drawing.Point(8, 17);
        this.rbVerNoChange.Name     = "rbVerNoChange";
        this.rbVerNoChange.Size     = new System.Drawing.Size(111, 25);
        this.rbVerNoChange.TabIndex = 12;
        this.rbVerNoChange.Text     = "No Change";
        // 
        // button2
        // 
        this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.button2.Location     = new System.Drawing.Point(273, 214);
        this.button2.Name         = "button2";
        this.button2.Size         = new System.Drawing.Size(80, 24);
        this.button2.TabIndex     = 15;
        this.button2.Text         = "Cancel";
        // 
        // button1
        // 
        this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.button1.Location     = new System.Drawing.Point(179, 214);
        this.button1.Name         = "button1";
        this.button1.Size         = new System.Drawing.Size(80, 24);
        this.button1.TabIndex     = 14;
        this.button1.Text         = "OK";
        // 
        // TorlafenDiagramAlignDlg
        // 
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        this.ClientSize         = new System.Drawing.Size(430, 292);
        this.Controls.Add(this.button2);
        this.Controls.Add(this.button1);
        this.Controls.Add(this.groupBox2);
        this.Controls.Add(this.groupBox1);
        this.Icon            = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Name            = "AlfaDiagramAlignDlg";
        this.ShowInTaskbar   = false;
        this.StartPosition   = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text            = "Alignment";
        this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
        groupBox1.ResumeLayout(false);
        groupBox2.ResumeLayout(false);
        ResumeLayout(false);
    }

    #endregion

    private void ClickHorNoChange(object sender, System.EventArgs e)
    {

    }

    private void ClickLeft(object sender, System.EventArgs e)
    {

    }

    private void OnClosing(object sender, CancelEventArgs e)
    {
        // The OK button's DialogResult is already set when the form closes, so this test tells OK
        // apart from Cancel or closing the window, and in those cases alignOptions is not touched.
        if (DialogResult == DialogResult.OK)
        {
            // Only one radio button per group can be checked, so at most one of these six tests
            // fires and their order does not matter.
            if (rbHorNoChange.Checked)
            {
                alignOptions.HorAlign = AlfaPositionAlignment.NoChange;
            }

            if (rbLeft.Checked)
            {
                alignOptions.HorAlign = AlfaPositionAlignment.Left;
            }

            if (rbCenters.Checked)
            {
                alignOptions.HorAlign = AlfaPositionAlignment.Center;
            }
            
            if (rbHorCenterDiagram.Checked)
            {
                alignOptions.HorAlign = AlfaPositionAlignment.CenterDiagram;
            }

            if (rbRight.Checked)
            {
                alignOptions.HorAlign = AlfaPositionAlignment.Right;
            }

            if (rbHorEqually.Checked)
            {
                alignOptions.HorAlign = AlfaPositionAlignment.SpaceEqual;
            }

            if (rbVerNoChange.Checked)
            {
                alignOptions.VerAlign = AlfaPositionAlignment.NoChange;
            }

            if (rbTop.Checked)
            {
                alignOptions.VerAlign = AlfaPositionAlignment.Top;
            }

            if (rbMiddle.Checked)
            {
                // "Middles" maps to the same Center value as the horizontal "Centers" option; only
                // writing VerAlign rather than HorAlign tells the axes apart.
                alignOptions.VerAlign = AlfaPositionAlignment.Center;
            }
            
            if (rbVerCenterDiagram.Checked)
            {
                alignOptions.VerAlign = AlfaPositionAlignment.CenterDiagram;
            }

            if (rbBottom.Checked)
            {
                alignOptions.VerAlign = AlfaPositionAlignment.Bottom;
            }

            if (rbVerEqually.Checked)
            {
                alignOptions.VerAlign = AlfaPositionAlignment.SpaceEqual;
            }
        }
    }
}
