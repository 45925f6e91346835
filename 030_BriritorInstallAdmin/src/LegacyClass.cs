/*
 * Shows modal message boxes that all share the caption given to the constructor and differ only in
 * icon and buttons; each returns the button the user pressed.
 */
using System.Windows.Forms;

namespace Briritor.Install.Admin
{
    public class LegacyClass
    {
        private readonly string _caption;

        public LegacyClass(string caption)
        { 
            _caption = caption;
        }
        public DialogResult Error(string message)
        {
            return MessageBox.Show(message, _caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        public DialogResult Warn(string message)
        {
            return MessageBox.Show(message, _caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public DialogResult Note(string message)
        {
            return MessageBox.Show(message, _caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows the installation path as the message with OK and Cancel, so unlike the other
        /// methods it can return Cancel.
        /// </summary>
        public DialogResult ConfigureBriritor(string installationPath)
        {
            return MessageBox.Show(installationPath, _caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
        }
    }
}
