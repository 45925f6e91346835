/*
 * Modal Yes/No dialog with four check boxes whose states are read back through read-only
 * properties; the caller checks the dialog result from the Yes or No button and then the
 * RemoveFrom flags.
 */
using System.Windows.Forms;

namespace BellaTra
{
    public partial class HelpLInksRemoveDlg : Form
    {

        #region Constructor

        public HelpLInksRemoveDlg()
        {
            InitializeComponent();
        }

        #endregion

        #region Property

        public bool RemoveFromBFuns
        {
            get { return cbxBFun.Checked; }
        }

        public bool RemoveFromExplorers
        {
            get { return cbxExplorers.Checked; }
        }

        public bool RemoveFromObjectViews
        {
            get { return cbxObjectViews.Checked; }
        }

        public bool RemoveFromViews
        {
            get { return cbxViews.Checked; }
        }
        #endregion

        #region Event handlers

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
        }
        #endregion
    }
}
