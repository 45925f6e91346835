using System;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;
using QuanoLix;

namespace AlfaDesign
{
    /// <summary>
    /// The admin tree's Profile Management document: the design model's user profiles (AlfaDesignProfilesDataSetPanel) as a design
    /// window. Changed tells the tree that the list was edited; Rescan reloads the list after an
    /// edit in the tree.
    /// </summary>
    public class AlfaProfileDesigner : System.Windows.Forms.UserControl, IDesignWindow
    {
        protected AlfaDesignManager designManager;
        protected AlfaDesignProfilesDataSetPanel desPanel;
        protected DesignObjectInfo baseObject;

        public event ChangedEventHandler Changed;

        public AlfaProfileDesigner(AlfaDesignManager aDesignManager)
        {
            this.designManager = aDesignManager;
            this.Name = "AlfaProfileDesigner";
            this.desPanel = new AlfaDesignProfilesDataSetPanel(AlfaRunTimeEnv.ModelSource, true);
            this.desPanel.Dock = DockStyle.Fill;
            this.desPanel.CreateProfileDone = aRef => OnChanged();
            this.desPanel.EditProfileDone = aRef => OnChanged();
            this.desPanel.DeleteProfileDone = aRefs => OnChanged();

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
        public string GetDocumentCaption() { return "Profile Management"; }
        public void Rescan(Object anObj) { desPanel.Rescan(); }

        protected void OnChanged()
        {
            if (Changed != null)
                Changed(EventArgs.Empty);
        }
    }
}
