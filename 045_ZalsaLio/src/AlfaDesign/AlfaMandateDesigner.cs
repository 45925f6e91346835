using System;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;
using QuanoLix;

namespace AlfaDesign
{
    /// <summary>
    /// The admin tree's Mandate Management document: the design model's mandates (AlfaDesignMandatesDataSetPanel) as a design
    /// window. Changed tells the tree that the list was edited; Rescan reloads the list after an
    /// edit in the tree.
    /// </summary>
    public class AlfaMandateDesigner : System.Windows.Forms.UserControl, IDesignWindow
    {
        protected AlfaDesignManager designManager;
        protected AlfaDesignMandatesDataSetPanel desPanel;
        protected DesignObjectInfo baseObject;

        public event ChangedEventHandler Changed;

        public AlfaMandateDesigner(AlfaDesignManager aDesignManager)
        {
            this.designManager = aDesignManager;
            this.Name = "AlfaMandateDesigner";
            this.desPanel = new AlfaDesignMandatesDataSetPanel(AlfaRunTimeEnv.ModelSource, true);
            this.desPanel.Dock = DockStyle.Fill;
            this.desPanel.Changed += e => OnChanged();

            this.SuspendLayout();
            this.Controls.Add(this.desPanel);
            this.ResumeLayout(true);
        }

        public DesignObjectInfo BaseObject
        {
            set { baseObject = value; }
            get { return baseObject; }
        }

        public void Activate() { }
        public void Deactivate() { }
        public void Close() { }
        public string GetDocumentCaption() { return "Mandate Management"; }
        public void Rescan(Object anObj) { desPanel.Rescan(); }

        protected void OnChanged()
        {
            if (Changed != null)
                Changed(EventArgs.Empty);
        }
    }
}
