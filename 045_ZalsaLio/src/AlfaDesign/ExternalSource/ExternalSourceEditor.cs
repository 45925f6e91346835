using System.Drawing;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;

namespace AlfaDesign.ExternalSource
{
    /// <summary>
    /// Dialog that edits one external source (the administrator's "Edit" on a source node): the
    /// source's tree, connections and objects in the ExternalSourceControl, the selected node's
    /// properties in the grid beside it. The caller passes a copy and takes it over on OK.
    /// </summary>
    public class ExternalSourceEditor : Form
    {
        private readonly ExternalSourceControl extSrcControl;
        private readonly AlfaPropertyGrid propGrid;

        public ExternalSourceEditor(AlfaModelSource ms, AlfaExternalSource anExtSrc)
        {
            propGrid = new AlfaPropertyGrid(ms) { Dock = DockStyle.Right, Width = 320 };
            extSrcControl = new ExternalSourceControl { Dock = DockStyle.Fill, PropertyGrid = propGrid };

            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Bottom, Size = new Size(75, 23) };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Bottom, Size = new Size(75, 23) };
            Panel buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            buttonPanel.Controls.Add(btnOk);
            buttonPanel.Controls.Add(btnCancel);
            btnCancel.Location = new Point(buttonPanel.Width - 83, 6);
            btnOk.Location = new Point(buttonPanel.Width - 164, 6);

            Controls.Add(extSrcControl);
            Controls.Add(propGrid);
            Controls.Add(buttonPanel);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(1000, 560);
            StartPosition = FormStartPosition.CenterParent;
            Text = Tr.Translate("External Source") + " - " + anExtSrc.Name;
            FormsTr.TranslateControl(this);

            // The handler must be set before Rescan: selecting the first connection uses it.
            extSrcControl.Handler = ExternalSourceDesignHandler.CreateHandler(ms, anExtSrc);
            extSrcControl.Rescan();
        }
    }
}
