/*
 * Static helpers for the desktop UI: translated message boxes that reduce the answer to a bool or
 * DialogResult, and wrappers that create, show and dispose the application's dialogs (text, object
 * selection, data set, check box). ActivateIELastVersion writes a per-process browser emulation
 * value under the current user's registry. GetCheckRegistryPath creates the key path first, if
 * needed, one segment at a time. Two methods convert padding values field by field between
 * WinForms and the application's own padding type.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using Microsoft.Win32;

namespace BellaTra
{
    /// <summary>
    /// application utility functions
    /// </summary>
    public class AlfaGui
    {

        #region ActivateIE  
        /// <summary>
        /// Native user32 SendMessage, used only to broadcast a settings change after the registry
        /// write.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(int hWnd, uint wMsg, uint wParam, uint lParam);
        #endregion

        /// <summary>
        /// Gives true only when the message box returns OK.
        /// </summary>
        public static bool ShowInfo(string aMsg)
        {
            DialogResult res = MessageBox.Show(aMsg, Tr.Translate("Info"), System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Information);
            if (res == DialogResult.OK)
                return true;
            return false;
        }

        public static void ShowWarning(string aMsg)
        {
            MessageBox.Show(aMsg, Tr.Translate("Warning"), System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }


        public static void ShowError(string aMsg)
        {
            MessageBox.Show(aMsg, Tr.Translate("Error"), System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the exception in a dedicated dialog owned by aCtrl; the using block disposes it
        /// once it closes.
        /// </summary>
        public static void ShowError(Control aCtrl, Exception ex)
        {
            using (ExceptionErrorDlg errorDlg = new ExceptionErrorDlg(ex))
            {
                errorDlg.ShowDialog(aCtrl);
            }
        }

        public static bool ShowInfoYesNo(string aMsg, string aCaption)
        {
            // Button2 is No, so pressing Enter answers no; only Yes yields true.
            DialogResult res = MessageBox.Show(aMsg, aCaption, System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
            if (res == DialogResult.Yes)
                return true;
            return false;
        }

        public static bool ShowWarningYesNo(string aMsg)
        {
            DialogResult res = MessageBox.Show(aMsg, Tr.Translate("Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (res == DialogResult.Yes)
                return true;
            return false;
        }

        public static DialogResult ShowWarningYesNoCancel(string aMsg)
        {
            // Cancel is the default button, so Enter gives DialogResult.Cancel.
            return MessageBox.Show(aMsg, Tr.Translate("Warning"), 
                System.Windows.Forms.MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
        }

        public static bool ShowErrorYesNo(string aMsg)
        {
            // No default button is given, so the first button, Yes, is the default here, unlike
            // the warning variants.
            DialogResult res = MessageBox.Show(aMsg, Tr.Translate("Error"), System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Error);
            if (res == DialogResult.Yes)
                return true;
            return false;
        }

        public static DialogResult ShowErrorYesNoCancel(string aMsg)
        {
            return MessageBox.Show(aMsg, Tr.Translate("Error"), 
                System.Windows.Forms.MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button3);
        }

        // check box message  box
        public static bool ShowCheckBoxMessage(string aDialogCaption, string aStaticMsg, string aCheckBoxMsg)
        {
            // True only when the dialog closes with OK and the box is checked; cancelling discards
            // the check state.
            bool bRes = false;
            using (AlfaCheckBoxDlg dlg = new AlfaCheckBoxDlg 
            {
                Text = aDialogCaption,
                StaticTextContent = aStaticMsg,
                CheckBoxText = aCheckBoxMsg,
                TopMost = true
            })
            {
                DialogResult dlgRes = dlg.ShowDialog();
                bool bChecked = dlg.CheckBoxChecked;
                if (dlgRes == DialogResult.OK)
                    bRes = bChecked;
            }
            return bRes;
        }

        /// <summary>
        /// show a plain text
        /// </summary>
        /// <param name="aCaption">caption</param>
        /// <param name="aText">text, if dialog returns OK new text will replace this one</param>
        /// <param name="bEditable">true if text is editable</param>
        /// <returns>true of Ok pressed</returns>
        public static bool ShowText(string aCaption, ref string aText, bool bEditable)
        {
            // The OK button is shown only when the text is editable, and aText is replaced only on
            // OK; this overload has no owner, so the dialog is forced TopMost.
            using (AlfaTextDlg dlg = new AlfaTextDlg())
            {
                dlg.Text = aCaption;
                dlg.IsEditable = bEditable;
                dlg.Content = aText;
                dlg.ShowOKButton(bEditable);
                dlg.TopMost = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    aText = dlg.Content;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as the overload above, but owned by the given window and not set TopMost.
        /// </summary>
        public static bool ShowText(IWin32Window owner, string aCaption, ref string aText, bool bEditable)
        {
            using (AlfaTextDlg dlg = new AlfaTextDlg())
            {
                dlg.Text = aCaption;
                dlg.IsEditable = bEditable;
                dlg.Content = aText;
                dlg.ShowOKButton(bEditable);
                if (dlg.ShowDialog(owner) == DialogResult.OK)
                {
                    aText = dlg.Content;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// select objects from list
        /// </summary>
        /// <param name="aList">list to select from</param>
        /// <returns>selected elements of given list or null</returns>
        public static IList SelectObjects(IList aList)
        {
            // Multi-select variant; gives null on any result other than OK, so callers must tell
            // null from an empty selection.
            using (AlfaObjectSelectDlg dlgSelect = new AlfaObjectSelectDlg())
            {
                dlgSelect.Items = aList;
                dlgSelect.MultiSelect = true;
                dlgSelect.ShowDialog();
                IList ret = null;
                if (dlgSelect.DialogResult == DialogResult.OK)
                    ret = dlgSelect.Selection;
                return ret;
            }
        }

        public static object SelectObject(AlfaStrArray aList)
        {
            using (AlfaObjectSelectDlg dlgSelect = new AlfaObjectSelectDlg())
            {
                dlgSelect.Items = aList;
                dlgSelect.MultiSelect = false;
                dlgSelect.ShowDialog();
                // Gives only the first selected item, or null on cancel or when nothing is
                // selected.
                if (dlgSelect.DialogResult == DialogResult.OK && dlgSelect.SelectionCount > 0)
                    return dlgSelect.Selection[0];
                return null;
            }
        }

        public static object SelectObject(IList aList, bool bCanCreateItems, IList listToAppend, object itemToSelect, out IList newItems)
        {
            // The flag, the list to append to and the preselected item go to the dialog
            // constructor, so they are set before it is shown.
            using (AlfaObjectSelectDlg dlgSelect = new AlfaObjectSelectDlg(bCanCreateItems, listToAppend, itemToSelect))
            {
                dlgSelect.Items = aList;
                dlgSelect.MultiSelect = false;
                dlgSelect.ShowDialog();
                // newItems is set before the result is checked, so the caller gets items created
                // in the dialog even when it is cancelled.
                newItems = dlgSelect.NewItems;
                if (dlgSelect.DialogResult == DialogResult.OK && dlgSelect.SelectionCount > 0)
                    return dlgSelect.Selection[0];
                return null;
            }
        }

        /// <summary>
        /// show data set in a dialog
        /// </summary>
        /// <param name="aCaption">caption</param>
        /// <param name="ds"></param>
        public static void ShowDataSet(IWin32Window owner, string aCaption, AlfaDataSet ds)
        {
            // Modal to owner; the dialog is disposed on return.
            using (DataSetDialog dialog = new DataSetDialog(aCaption, ds))
            {
                dialog.ShowDialog(owner);
            }
        }

        /// <summary>
        /// activate a new IE Version instead of actual IE version, used for tag IE9, IE10
        /// </summary>
        public static void ActivateIELastVersion()
        {
            // The registry value name is the running process's executable name, so the setting
            // applies to this program only.
            string prg = Process.GetCurrentProcess().ProcessName + ".exe";
            using (RegistryKey rKey = GetCheckRegistryPath(
                @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
            {
                using (WebBrowser wb = new WebBrowser())
                {
                    Version version = wb.Version;
                    wb.Dispose();
                    // Fallback when the major version is not 8, 9, 10 or 11; TryParse failing
                    // leaves 0, which also keeps this value.
                    int nCode = 8000;

                    try
                    {
                        // Example: a version string "11.0.9600.0" splits to "11", which selects
                        // 11001.
                        string[] ssplit = version.ToString().Split('.');
                        int iVersion;
                        int.TryParse(ssplit[0], out iVersion);

                        switch (iVersion)
                        {
                            case 8:
                                {
                                    nCode = 8888;
                                    break;
                                }
                            case 9:
                                {
                                    nCode = 9999;
                                    break;
                                }
                            case 10:
                                {
                                    nCode = 10001;
                                    break;
                                }
                            case 11:
                                {
                                    nCode = 11001;
                                    break;
                                }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If reading or splitting the version throws, the error is logged at debug
                        // level and 8888 is used.
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                        nCode = 8888;
                    }

                    // When the key could not be opened or created, nothing is written; write
                    // errors are logged and not rethrown.
                    if (rKey != null)
                    {
                        try
                        {
                            rKey.SetValue(prg, nCode, RegistryValueKind.DWord);
                            rKey.Close();
                            // Broadcasts WM_SETTINGCHANGE to all top-level windows so they can
                            // pick up the changed setting.
                            int HWND_BROADCAST = 0xffff;
                            uint WM_SETTINGCHANGE = 0x1a;
                            uint SMTO_ABORTIFHUNG = 0x0001;
                            SendMessage(HWND_BROADCAST, WM_SETTINGCHANGE, 0, SMTO_ABORTIFHUNG);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteError(LogSubjects.General, ex.Message, ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// check if register exists and create it if not
        /// </summary>
        /// <param name="regKey">subkey in registry</param>
        /// <returns>subkey opened for reading or writing</returns>
        private static RegistryKey GetCheckRegistryPath(string regKey)
        {
            // Opens the subkey under the current user with read-write access; if it is missing,
            // recurses on the parent path, creates the last segment and opens the full path again.
            // Example: for "A\B\C" with only "A\B" present, the parent "A\B" is opened and "C"
            // created under it. A missing path with no backslash makes Remove(-1) throw.
            RegistryKey akey = Registry.CurrentUser.OpenSubKey(regKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (akey == null)
            { // subkey  doesn't exist create subkey
                string orgKey = regKey;
                int Idx = regKey.LastIndexOf(@"\");
                string newKey = regKey.Substring(Idx + 1);
                regKey = regKey.Remove(Idx);
                // The recursive call gives the parent opened writable, which CreateSubKey needs;
                // using disposes it afterwards.
                using (RegistryKey parentKey = GetCheckRegistryPath(regKey))
                {
                    parentKey.CreateSubKey(newKey);
                    parentKey.Close();
                }
                // Reopened by the full original path, since regKey now holds the parent path.
                akey = Registry.CurrentUser.OpenSubKey(orgKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            return akey;
        }

        /// <summary>
        /// convert to winforms padding
        /// </summary>
        public static Padding ToWinPadding(AlfaPadding aPadding)
        {
            // Copies the fields in Left, Top, Right, Bottom order; ToAlfaPadding below is the
            // reverse.
            return new Padding(aPadding.Left, aPadding.Top, aPadding.Right, aPadding.Bottom);
        }

        /// <summary>
        /// convert TorlafenPadding
        /// </summary>
        public static AlfaPadding ToAlfaPadding(Padding aPadding)
        {
            return new AlfaPadding(aPadding.Left, aPadding.Top, aPadding.Right, aPadding.Bottom);
        }
    }
}
