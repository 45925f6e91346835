/*
 * Hosts one data-set panel, built from the runtime model source and docked to fill the control,
 * and exposes it as a design window with a fixed caption and no-op lifecycle methods.
 */
using System;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;
using QuanoLix;

namespace AlfaDesign
{
    public class AlfaUserDesigner : System.Windows.Forms.UserControl, IDesignWindow
    {
        protected AlfaDesignManager designManager;
        protected AlfaUserDataSetPanel desPanel;
        protected DesignObjectInfo baseObject;
        private System.ComponentModel.IContainer components;

        public AlfaUserDesigner(AlfaDesignManager aDesignManager, System.Windows.Forms.Form mainForm)
        {
            InitializeComponent();

            this.designManager = aDesignManager;

            // Casting null to AlfaReference fixes which constructor overload receives it.
            this.desPanel = new AlfaUserDataSetPanel(AlfaRunTimeEnv.ModelSource, AlfaRunTimeEnv.ModelSource.Alias, (AlfaReference)null, 300, true, mainForm);
            this.desPanel.Dock = System.Windows.Forms.DockStyle.Fill;

            // Suspending layout while the panel is added lets the fill docking be computed once,
            // when ResumeLayout(true) runs.
            this.SuspendLayout();
            this.Controls.Add(this.desPanel);
            this.ResumeLayout(true);
        }

        public DesignObjectInfo BaseObject
        {
            set { baseObject = value; }
            get { return baseObject; }
        }

        /// <summary>
        /// These interface members do nothing here, so callers can invoke them in any order.
        /// </summary>
        public void Activate() { }
        public void Deactivate() { }
        public void Close() { }
        public string GetDocumentCaption() { return "User Management"; }
        public void Rescan(Object anObj) { }

        /// <summary>
        /// Only explicit disposal releases the components container; the base class disposes the
        /// docked panel as a child control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "AlfaUserDesigner";
            this.Size = new System.Drawing.Size(583, 400);
            this.ResumeLayout(false);
        }
    }
}
