using TorlafenCore;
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
            if (TorlafenRunTimeEnv.ModelSource != null && TorlafenRunTimeEnv.ModelSource.DB != null)
                this.txtIdBox.Text = TorlafenRunTimeEnv.ModelSource.DB.GetGlobalIdSystemPart().ToString();
        }
    }
}
