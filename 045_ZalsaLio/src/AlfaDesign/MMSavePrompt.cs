using System.Windows.Forms;
using BellaTra;

namespace AlfaDesign
{
    /// <summary>
    /// Asks whether the changed meta-model is to be saved (Yes / No); "Don't ask again." is kept in
    /// the expand manager's MMSaveWithoutPrompt, after which the changes are saved without asking.
    /// </summary>
    public partial class MMSavePrompt : Form
    {
        private AlfaCore.AlfaModelSource ms;

        public MMSavePrompt(AlfaCore.AlfaModelSource aMS)
        {
            InitializeComponent();
            ms = aMS;
            this.message.Text = "The meta-model has been changed. Would you like to save the changes?";
            FormsTr.TranslateControl(this);
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Saved on every close, whether Yes, No or the close box ends the dialog.
            ms.ExpandManager.MMSaveWithoutPrompt = this.cbxWithoutPrompt.Checked;
        }
    }
}
