/*
 * A color-picking field made of a text box, a small preview panel and a button. Clicking the
 * button or double-clicking the text box moves focus to the text box and raises
 * OnColorButtonClick, so the host can open its own picker. When focus leaves the text box, its
 * text is read as an HTML color and painted on the preview panel. Text reads and writes the text
 * box directly.
 */
using QuanoLix;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    public class AlfaColorControl : UserControl
    {
        private TextBox edtText;
        private Button btnCalender;
        private System.Windows.Forms.Panel colorPanel;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Public delegate field, left null until a host assigns it; OnButtonClickInternal checks
        /// for null before raising it.
        /// </summary>
        public EventHandler OnColorButtonClick;
        public AlfaColorControl()
        {
            InitializeComponent();

            // With Opaque set, the control skips painting its own background and leaves that to
            // the child controls.
            this.SetStyle(ControlStyles.Opaque, true);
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

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaColorControl));
            this.edtText = new System.Windows.Forms.TextBox();
            this.btnCalender = new System.Windows.Forms.Button();
            this.colorPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // edtText
            // 
            this.edtText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.edtText.Location = new System.Drawing.Point(0, 0);
            this.edtText.Name = "edtText";
            this.edtText.Size = new System.Drawing.Size(257, 20);
            this.edtText.TabIndex = 0;
            this.edtText.DoubleClick += new System.EventHandler(this.OnButtonClickInternal);
            this.edtText.Leave += new System.EventHandler(this.OnLeaveControl);
            // 
            // btnCalender
            // 
            this.btnCalender.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCalender.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnCalender.Image = ((System.Drawing.Image)(resources.GetObject("btnCalender.Image")));
            this.btnCalender.Location = new System.Drawing.Point(277, 0);
            this.btnCalender.Name = "btnCalender";
            this.btnCalender.Size = new System.Drawing.Size(19, 19);
            this.btnCalender.TabIndex = 1;
            this.btnCalender.Click += new System.EventHandler(this.OnButtonClickInternal);
            // 
            // colorPanel
            // 
            this.colorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.colorPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.colorPanel.Location = new System.Drawing.Point(257, 0);
            this.colorPanel.Name = "colorPanel";
            this.colorPanel.Size = new System.Drawing.Size(20, 20);
            this.colorPanel.TabIndex = 2;
            // 
            // TorlafenColorControl
            // 
            this.BackColor = Color.White;
            this.Controls.Add(this.colorPanel);
            this.Controls.Add(this.btnCalender);
            this.Controls.Add(this.edtText);
            this.Name = "AlfaColorControl";
            this.Size = new System.Drawing.Size(296, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void OnButtonClickInternal(object sender, EventArgs e)
        {
            // Focus moves to the text box before the host is notified, so a picker opened by the
            // handler returns to the text field.
            edtText.Focus();

            // The control itself is passed as sender, not the button or text box that was clicked.
            if (OnColorButtonClick != null)
                OnColorButtonClick(this, e);
        }

         /// <summary>
        /// Gets TextBox control
        /// </summary>
        public TextBox TextBox
        {
            get { return edtText; }
        }

        /// <summary>
        /// Sets Border style to the TextBox
        /// </summary>
        /// <param name="aStyle">border style</param>
        public void SetBorderStyle(System.Windows.Forms.BorderStyle aStyle)
        {
            edtText.BorderStyle = aStyle;
        }

        /// <summary>
        /// Gets TextBox control as a control object
        /// </summary>
        public Control TextControl
        {
            get { return edtText; }
        }

        /// <summary>
        /// Browsable lets the overridden Text appear in the designer; it forwards to the text box,
        /// so the control has no text of its own.
        /// </summary>
        [Browsable(true)]
        public override string Text
        {
            get { return edtText.Text; }
            set { edtText.Text = value; }
        }

        public override Color BackColor
        {
            get
            {
                return edtText.BackColor;
            }
            // Setting paints the preview panel and makes the button and control background
            // transparent, while the getter reads the text box's color instead.
            set
            {
                colorPanel.BackColor = value;
                btnCalender.BackColor = Color.Transparent;
                base.BackColor = Color.Transparent;
            }
        }

        private void OnLeaveControl(object sender, EventArgs e)
        {
            try
            {
                // Empty text clears the preview to Transparent; otherwise FromHtml parses the
                // text, for example "#FF0000" gives red.
                Color col = Color.Transparent;
                if (edtText.Text != "")
                    col = ColorTranslator.FromHtml(edtText.Text);
                colorPanel.BackColor = col;
            }
            catch (Exception exc)
            {
                // Text that cannot be parsed is only logged, and the panel keeps its previous
                // color.
                LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
            }
        }
    }
}
