/*
 * Hosts a single docked data-set panel inside a user control and offers it as an IDesignWindow
 * titled "System User Management". The constructor runs the layout setup first, then builds the
 * panel from the runtime model source and its alias. Activate, Close, Deactivate and Rescan do
 * nothing.
 */
namespace AlfaDesign
{
    using AlfaCore;
    using BellaTra;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class AlfaSystemUserDesigner : UserControl, IDesignWindow
    {
        protected AlfaDesignManager designManager;
        protected AlfaSystemUserDataSetPanel desPanel;
        protected DesignObjectInfo baseObject;
        private IContainer components;

        public AlfaSystemUserDesigner(AlfaDesignManager aDesignManager, Form mainForm)
        {
            this.InitializeComponent();
            this.designManager = aDesignManager;

            // The panel is created after InitializeComponent, so the control's scaling and size
            // are already set when it is added.
            desPanel = new AlfaSystemUserDataSetPanel(AlfaRunTimeEnv.ModelSource, AlfaRunTimeEnv.ModelSource.Alias, 300, mainForm, true);
            this.desPanel.Dock = DockStyle.Fill;
            this.SuspendLayout();
            this.Controls.Add(this.desPanel);
            // Passing true forces a layout pass at once, so the fill docking sizes the panel right
            // away.
            this.ResumeLayout(true);
        }

        public DesignObjectInfo BaseObject
        {
            set
            {
                this.baseObject = value;
            }
            get
            {
                return this.baseObject;
            }
        }

        public void Activate()
        {
        }

        public void Close()
        {
        }

        public void Deactivate()
        {
        }

        public string GetDocumentCaption()
        {
            return "System User Management";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Font-based scaling is measured against a 6x13 base, with 583x400 as the default size.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Name = "AlfaUserDesigner";
            base.Size = new Size(583, 400);
            this.ResumeLayout(false);
        }

        public void Rescan(object anObj)
        {
        }
    }
}
