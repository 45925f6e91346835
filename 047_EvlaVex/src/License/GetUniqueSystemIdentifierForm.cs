/*
 * When the form loads, it shows the system part of the global ID from the current model source's
 * database in a read-only-free text box, so the user can read or copy it.
 */
using AlfaCore;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvlaVex.License
{
    public partial class GetUniqueSystemIdentifierForm : Form
    {
        public GetUniqueSystemIdentifierForm()
        {
            InitializeComponent();
        }

        private void GetUniqueSystemIdentifierForm_Load(object sender, EventArgs e)
        {
            // If either ModelSource or its DB is null, the text box stays empty.
            if (AlfaRunTimeEnv.ModelSource != null && AlfaRunTimeEnv.ModelSource.DB != null)
                this.txtIdBox.Text = AlfaRunTimeEnv.ModelSource.DB.GetGlobalIdSystemPart().ToString();
        }
    }
}
