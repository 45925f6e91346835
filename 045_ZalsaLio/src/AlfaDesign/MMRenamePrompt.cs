/*
 * Yes/No dialog with a caller-given caption and message, translated after setup; on closing it
 * stores the don't-ask-again checkbox in the model source's expand manager.
 */
using System.Windows.Forms;
using BellaTra;

namespace AlfaDesign
{
    public partial class MMRenamePrompt : Form
    {
        private AlfaCore.AlfaModelSource ms;

        public MMRenamePrompt(AlfaCore.AlfaModelSource aMS, string caption, string message)
        {
            InitializeComponent();
            ms = aMS;
            Text = caption;
            this.message.Text = message;
            FormsTr.TranslateControl(this);
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // FormClosing fires on every close, so a No answer still saves the checkbox.
            ms.ExpandManager.MMRenameWithoutPrompt = this.cbxWithoutPrompt.Checked;
        }
    }
}
