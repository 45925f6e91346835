/*
 * Lets the user pick an account from all rows of the user class, generate a token for it, copy the
 * token, and save the new tokens when the dialog is confirmed. OnLoad fills the combo box with
 * data set rows and preselects the session user, which fires OnUserChange to show that user's
 * stored hash. OnGenerate writes a fresh key into the chosen user's ApiHash and records the user
 * in _usersChanged. Nothing reaches the store until the OK handler calls SaveUser for each pending
 * user. OnLoad reads ms.User, so a session is required.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using AlfaCore;
using AlfaRest;

namespace BellaTra
{
    /// <summary>
    /// Class implementing a form used for generate REST API V1 User token... 
    /// </summary>
    /// <remarks>
    /// <note type="caution">You <b>must not use this form</b> in <b>a Session-less context</b></note>
    /// </remarks>
    public partial class GenerateUserHashForm : Form
    {
        private AlfaModelSource ms;
        private AlfaUser _user;
        private string secretKey = "";
        /// <summary>
        /// Users whose ApiHash was changed but not yet saved; switching users reads a fresh copy
        /// from the store, so this list is what keeps pending tokens.
        /// </summary>
        private List<AlfaUser> _usersChanged = new List<AlfaUser>();

        /// <summary>
        /// Creates the form for the given model source
        /// </summary>
        /// <remarks>
        /// <note type="caution">You <b>must not use this constructor</b> in <b>a Session-less context</b>
        /// </note>
        /// </remarks>
        public GenerateUserHashForm(AlfaModelSource aMS)
        {
            this.ms = aMS;

            InitializeComponent();
        }

        #region Event handlers

        void OnLoad(object sender, EventArgs e)
        {
            string sCurrUser = ms.User.Name;
            // get all users in DB
            AlfaSql sql = new AlfaSql(AlfaUser.AlfaClass, "USER_NAME", "USER_NAME");
            AlfaDataSet ds = ms.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                cmbUser.Items.Add(ds[i]);
                // The combo index equals the data set index because rows are added in order to an
                // empty list; setting SelectedIndex raises OnUserChange for the matching user.
                if (sCurrUser == ds.GetString(i, "USER_NAME"))
                    cmbUser.SelectedIndex = i;
            }
        }

        void OnGenerate(object sender, EventArgs e)
        {
            if (cmbUser.SelectedIndex != -1)
            {
                AlfaDataSetRow row = (AlfaDataSetRow)cmbUser.Items[cmbUser.SelectedIndex];
                AlfaUser user = ms.UserManager.ReadUser(row.Reference);
                if (user == null)
                    throw new Exception(String.Format(Tr.Translate("User '{0}' has not been found."), row.GetString(0, true)));
                _user = user;
                // The seed joins ID, EMail, Name and PersonFirstName with underscores, e.g. an ID
                // of 7 gives a seed starting with "7_" followed by the three text fields.
                secretKey = AlfaTokenGenerator.GetSecretKey(user.ID + "_" + user.EMail + "_" + user.Name + "_" + user.PersonFirstName);
                edtToken.Text = secretKey;
                _user.ApiHash = secretKey;
                // Removing before adding keeps at most one equal entry and moves it to the end of
                // the list.
                if (_usersChanged.Contains(_user))
                    _usersChanged.Remove(_user);
                _usersChanged.Add(_user);
            }
        }

        /// <summary>
        /// Wired to btnOK's Click, which runs after the button sets DialogResult to OK; since btnOK
        /// is also the CancelButton, Escape saves too, while closing by the title bar saves
        /// nothing.
        /// </summary>
        private void GenerateUserHashForm_FormClosing(Object sender, EventArgs e)
        {
            if (this.DialogResult != DialogResult.OK)
            {
                return;
            }
            if (_usersChanged != null && _usersChanged.Count > 0)
            {
                for (int i = 0; i < _usersChanged.Count; i++)
                {
                    ms.UserManager.SaveUser(_usersChanged[i], null, false, false);
                }
            }
        }

        private void OnCopyToClipboard(Object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(edtToken.Text))
                Clipboard.SetText(edtToken.Text);
        }

        /// <summary>
        /// Matches by the text of Reference rather than by object identity, since ReadUser is
        /// called again on each selection; returns -1 when absent.
        /// </summary>
        private int isUserInList(AlfaUser aUser)
        {
            if (_usersChanged == null) return -1;
            for (int i = 0; i < _usersChanged.Count; i++)
            {
                if (_usersChanged[i].Reference.ToString() == aUser.Reference.ToString())
                {
                    return i;
                }
            }
            return -1;
        }

        private void OnUserChange(Object sender, EventArgs e)
        {
            if (cmbUser.SelectedIndex != -1)
            {
                AlfaDataSetRow row = (AlfaDataSetRow)cmbUser.Items[cmbUser.SelectedIndex];
                AlfaUser user = ms.UserManager.ReadUser(row.Reference);
                if (user == null)
                    throw new Exception(String.Format(Tr.Translate("User '{0}' has not been found."), row.GetString(0, true)));
                _user = user;
                int idx = isUserInList(user);
                if (idx > -1)
                {
                    // Copies the unsaved token onto the freshly read user so the box shows what OK
                    // will save.
                    _user.ApiHash = _usersChanged[idx].ApiHash;
                }
                edtToken.Text = _user.ApiHash;
            }
        }
        #endregion
    }
}
