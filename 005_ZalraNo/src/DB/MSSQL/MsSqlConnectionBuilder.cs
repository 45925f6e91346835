/*
 * A modal dialog that lets the user pick a server, an authentication mode and a database, and
 * turns them into an MS SQL connection string. The server list is filled from
 * DbHelper.GetInstalledServers. The database list is read live through a temporary connection to
 * master that uses the credentials currently entered. OK builds the string with
 * DbHelper.ConnectionBuilder and closes with DialogResult.OK, while Cancel empties it, so callers
 * read ConnectionString after ShowDialog returns.
 */
using QuanoLix;
using System;
using System.Windows.Forms;

namespace ZalraNo.DB.MSSQL
{
    public partial class MsSqlConnectionBuilder : Form
    {
        /// <summary>
        /// Stays empty until OK is pressed, and Cancel resets it to empty.
        /// </summary>
        private string _connectionString = "";

        /// <summary>
        /// Construct MS SQL connection string and a target database.
        /// </summary>
        public MsSqlConnectionBuilder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets a MS SQL constructed connection string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
        }

        private void btn_Ok_Click(object sender, EventArgs e)
        {
            _connectionString = DbHelper.ConnectionBuilder(cmb_ServerName.Text, radio_UseIntegratedSecurity.Checked, text_UserName.Text, text_Password.Text, cmb_InitialDatabase.Text);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            _connectionString = "";
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void cmb_ServerName_DropDown(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // Only the first drop-down runs the slow enumeration; later opens reuse the listed
            // items.
            if (cmb_ServerName.Items.Count == 0)
            {
                // An empty filter keeps every server found, both enumerated and registered
                // locally.
                AlfaStrArray srvs = DbHelper.GetInstalledServers("");
                for (int i = 0; i < srvs.Count; i++)
                {
                    cmb_ServerName.Items.Add(srvs[i]);
                }
            }
            this.Cursor = Cursors.Default;
        }

        private void radio_UseUser_CheckedChanged(object sender, EventArgs e)
        {
            text_UserName.Enabled = radio_UseUser.Checked;
            text_Password.Enabled = radio_UseUser.Checked;
        }

        private void radio_UseIntegratedSecurity_CheckedChanged(object sender, EventArgs e)
        {
            text_UserName.Enabled = !radio_UseIntegratedSecurity.Checked;
            text_Password.Enabled = !radio_UseIntegratedSecurity.Checked;
        }

        private void cmb_InitialDatabase_DropDown(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            // Cleared on every open so a changed server or login never leaves stale names.
            this.cmb_InitialDatabase.Items.Clear();
            try
            {
                // The DbHelper constructor opens the connection at once and throws on failure,
                // which the catch below reports; `using` disposes it when the try block ends.
                using var testConn = new DbHelper(DbHelper.ConnectionBuilder(cmb_ServerName.Text, radio_UseIntegratedSecurity.Checked, text_UserName.Text, text_Password.Text, "master"));
                AlfaStrArray dbs = testConn.ReadAllDatabases();
                for (int i = 0; i < dbs.Count; i++)
                {
                    cmb_InitialDatabase.Items.Add(dbs[i]);
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message, "Connection Problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.Cursor = Cursors.Default;
        }
    }
}
