/*
 * Handles input on the alias administration dialog: choosing a track-usage folder, enabling or
 * clearing the external-log fields, checking that the log limits are digits only, validating the
 * execution-timeout and cursor-read-size boxes, and importing or clearing a license. Most timeout
 * boxes have two handlers of the same name. The EventArgs handler shows an error and moves focus
 * back to the box. The CancelEventArgs handler shows an error and sets Cancel. A successful
 * license import sets LicenseChanged, which OnLicenseUpdateRescanConfiguration reads later to
 * decide whether to ask AdminHook for a license rescan after reconnecting.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Windows.Forms;
using FenlaNex.Licensing.General;
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing.V5;
using MibeNor;
using BellaTra;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace ZalraNo;

public partial class AlfaAdminAliasDialog : Form
{
    /// <summary>
    /// Lets the user pick the track usage directory. The chosen path goes into edtTrackUsageDir
    /// only when the dialog is confirmed.
    /// </summary>
    private void btnTrackUsageDir_Click(object sender, EventArgs e)
    {
        var folderBrowserDialog = new FolderBrowserDialog();
        folderBrowserDialog.ShowNewFolderButton = true;
        folderBrowserDialog.Description = Tr.Translate("Select the track usage directory");
        // The using block disposes the dialog on every exit path. It wraps the same instance that
        // was configured above.
        using (var fbBrowserDialog = folderBrowserDialog)
        {
            var dir = edtTrackUsageDir.Text;
            // Starts the browser at the folder already typed in, when there is one. A blank box
            // leaves the dialog's default start location.
            if (!string.IsNullOrWhiteSpace(dir))
            {
                fbBrowserDialog.SelectedPath = dir;
            }

            var result = fbBrowserDialog.ShowDialog();
            // Both OK and Yes count as confirmation. Any other result keeps the existing text
            // unchanged.
            if (result == DialogResult.OK || result == DialogResult.Yes)
            {
                edtTrackUsageDir.Text = fbBrowserDialog.SelectedPath;
            }
        }
    }

    /// <summary>
    /// The Seq URL, access key and running-environment fields matter only once an external log type
    /// is chosen. This handler enables or disables them to match.
    /// </summary>
    private void cmbExternalLogType_SelectedIndexChanged(object sender, EventArgs e)
    {
        // With no log type selected, the three fields are cleared as well as disabled, so stale
        // values don't stay in disabled boxes.
        if (string.IsNullOrWhiteSpace(cmbExternalLogType.Text))
        {
            edtSeqServerUrl.Enabled = false;
            edtSeqAccessKey.Enabled = false;
            cmbRunningEnv.Enabled = false;
            edtSeqServerUrl.Text = "";
            edtSeqAccessKey.Text = "";
            cmbRunningEnv.Text = "";
        }
        else
        {
            // Re-enabling leaves the current text alone. Values typed earlier are kept when
            // switching between non-empty log types.
            edtSeqServerUrl.Enabled = true;
            edtSeqAccessKey.Enabled = true;
            cmbRunningEnv.Enabled = true;
        }
    }

    /// <summary>
    /// Shows or clears the error marker on the maximum log time box after each edit. The text
    /// itself is never changed or rejected.
    /// </summary>
    private void LogMaxTime_TextChanged(object sender, EventArgs e)
    {
        var textBox = edtLogMaxTime;
        ValidateTexBoxDigitInput(textBox);
    }

    private void LogMaxSize_TextChanged(object sender, EventArgs e)
    {
        var textBox = edtLogMaxSize;
        ValidateTexBoxDigitInput(textBox);
    }

    /// <summary>
    /// Counts characters that are neither digits nor numeric and sets or clears the error provider
    /// for the box. An empty box has no non-digit characters, so it clears the error. For example,
    /// "12a" gives a count of 1 and shows the error, while "120" clears it.
    /// </summary>
    private void ValidateTexBoxDigitInput(TextBox box)
    {
        var chars = box.Text.ToCharArray();

        var numNonDigits = 0;
        foreach (var c in chars)
        {
            // A character passes when either char.IsDigit or char.IsNumber accepts it. IsNumber
            // also takes other Unicode numeric characters.
            if (!char.IsDigit(c)
                && !char.IsNumber(c))
            {
                numNonDigits++;
            }
        }

        if (numNonDigits == 0)
        {
            // Setting an empty message removes any error icon left by earlier invalid input.
            loggingErrorProvider.SetError(box, "");
            return;
        }

        loggingErrorProvider.SetError(box, "invalid input, only digits are allowed");
    }

    private void OnReleaseConnectionChecked(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Checks the UI execution timeout when its text changes. An empty or whitespace box is
    /// accepted. Text that int.TryParse rejects gives the "illegal characters" error, and a
    /// negative number gives the "negative" error. Zero and positive values pass silently. In both
    /// error cases, focus returns to the box.
    /// </summary>
    private void OnUIConnTimeoutChanged(object sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtUIExecTimeout.Text))
            {
                int connTimeout;
                // TryParse fails on letters and decimals, and also on values beyond the int range.
                // For example, "99999999999" is reported as illegal characters, not as a range
                // error.
                if (!int.TryParse(txtUIExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The User Interface Execution Timeout parameter contains illegal characters."));
                    txtUIExecTimeout.Focus();
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The User Interface Execution Timeout parameter must not be negative."));
                    txtUIExecTimeout.Focus();
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtUIExecTimeout.Focus();
        }
    }

    /// <summary>
    /// Same check as the UI timeout handler, applied to the Expand/Administrator execution timeout
    /// box.
    /// </summary>
    private void OnExpandAdminConnTimeoutChanged(object sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtExpandAdminExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtExpandAdminExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The Briritor Expand/Briritor Administrator Execution Timeout parameter contains illegal characters."));
                    txtExpandAdminExecTimeout.Focus();
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The Briritor Expand/Briritor Administrator Execution Timeout parameter must not be negative."));
                    txtExpandAdminExecTimeout.Focus();
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtExpandAdminExecTimeout.Focus();
        }
    }

    /// <summary>
    /// Same check as the UI timeout handler, applied to the report execution timeout box.
    /// </summary>
    private void OnReportConnTimeoutChanged(object sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtReportExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtReportExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The Report Execution Timeout parameter contains illegal characters."));
                    txtReportExecTimeout.Focus();
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The Report Execution Timeout parameter must not be negative."));
                    txtReportExecTimeout.Focus();
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtReportExecTimeout.Focus();
        }
    }

    /// <summary>
    /// Same check as the UI timeout handler, applied to the ADIF execution timeout box.
    /// </summary>
    private void OnADIFConnTimeoutChanged(object sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtAdifExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtAdifExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The ADIF Execution Timeout parameter contains illegal characters."));
                    txtAdifExecTimeout.Focus();
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The ADIF Execution Timeout parameter must not be negative."));
                    txtAdifExecTimeout.Focus();
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtAdifExecTimeout.Focus();
        }
    }

    /// <summary>
    /// Same check as the UI timeout handler, applied to the REST execution timeout box.
    /// </summary>
    private void OnRESTConnTimeoutChanged(object sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtRestExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtRestExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The REST Execution Timeout parameter contains illegal characters."));
                    txtRestExecTimeout.Focus();
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The REST Execution Timeout parameter must not be negative."));
                    txtRestExecTimeout.Focus();
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtRestExecTimeout.Focus();
        }
    }

    /// <summary>
    /// Cancelable version of the timeout check for the default execution timeout. It takes
    /// CancelEventArgs and sets Cancel when the value fails to parse or is negative. Blank, zero
    /// and positive values leave Cancel unset.
    /// </summary>
    private void OnDefaultConnTimeoutChanged(object sender, CancelEventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtDefaultExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtDefaultExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The Default Execution Timeout parameter contains illegal characters."));
                    e.Cancel = true;
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The Default Execution Timeout parameter must not be negative."));
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtDefaultExecTimeout.Focus();
        }
    }

    /// <summary>
    /// CancelEventArgs overload of the UI timeout check. It reports the same two errors but sets
    /// Cancel instead of calling Focus.
    /// </summary>
    private void OnUIConnTimeoutChanged(object sender, CancelEventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtUIExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtUIExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The User Interface Execution Timeout parameter contains illegal characters."));
                    e.Cancel = true;
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The User Interface Execution Timeout parameter must not be negative."));
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtUIExecTimeout.Focus();
        }
    }

    /// <summary>
    /// Validates the cursor read size. Blank is accepted, text that doesn't parse uses the
    /// ADMIN_INVALID_CURSORREADSIZE message, and values below 128 use the ADMIN_MIN_CURSORREADSIZE
    /// message. Each failure sets Cancel. For example, "64" fails the minimum, while "128" and
    /// larger pass.
    /// </summary>
    private void OnCursorReadSizeChanged(object sender, CancelEventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtCursorReadSize.Text))
            {
                int cursorReadSize;
                if (!int.TryParse(txtCursorReadSize.Text, out cursorReadSize))
                {
                    AlfaGui.ShowError(Tr.Translate(AlfaError.ADMIN_INVALID_CURSORREADSIZE.GetDescription()));
                    e.Cancel = true;
                }
                else if (cursorReadSize < 128)
                {
                    // The translated description is used as a format string, with 128 filled in as
                    // its placeholder argument.
                    AlfaGui.ShowError(string.Format(Tr.Translate(AlfaError.ADMIN_MIN_CURSORREADSIZE.GetDescription()), 128));
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtCursorReadSize.Focus();
        }
    }

    /// <summary>
    /// CancelEventArgs overload for the Expand/Administrator timeout. Its negative-value message
    /// uses shorter wording than the EventArgs overload.
    /// </summary>
    private void OnExpandAdminConnTimeoutChanged(object sender, CancelEventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtExpandAdminExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtExpandAdminExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The Briritor Expand/Briritor Administrator Execution Timeout parameter contains illegal characters."));
                    e.Cancel = true;
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The Expand/Administrator Timeout parameter must not be negative."));
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtExpandAdminExecTimeout.Focus();
        }
    }

    /// <summary>
    /// CancelEventArgs overload for the report timeout, with the same rules as the other cancelable
    /// timeout checks.
    /// </summary>
    private void OnReportConnTimeoutChanged(object sender, CancelEventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtReportExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtReportExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The Report Execution Timeout parameter contains illegal characters."));
                    e.Cancel = true;
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The Report Execution Timeout parameter must not be negative."));
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtReportExecTimeout.Focus();
        }
    }

    /// <summary>
    /// CancelEventArgs overload for the ADIF timeout, with the same rules as the other cancelable
    /// timeout checks.
    /// </summary>
    private void OnADIFConnTimeoutChanged(object sender, CancelEventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtAdifExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtAdifExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The ADIF Execution Timeout parameter contains illegal characters."));
                    e.Cancel = true;
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The ADIF Execution Timeout parameter must not be negative."));
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtAdifExecTimeout.Focus();
        }
    }

    /// <summary>
    /// CancelEventArgs overload for the REST timeout, with the same rules as the other cancelable
    /// timeout checks.
    /// </summary>
    private void OnRESTConnTimeoutChanged(object sender, CancelEventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(txtRestExecTimeout.Text))
            {
                int connTimeout;
                if (!int.TryParse(txtRestExecTimeout.Text, out connTimeout))
                {
                    AlfaGui.ShowError(Tr.Translate("The REST Execution Timeout parameter contains illegal characters."));
                    e.Cancel = true;
                }
                else if (connTimeout < 0)
                {
                    AlfaGui.ShowError(Tr.Translate("The REST Execution Timeout parameter must not be negative."));
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.Settings, ex.Message, ex);
            AlfaGui.ShowError(ex.Message);
            txtRestExecTimeout.Focus();
        }
    }

    /// <summary>
    /// Asks for an .alfaLic file and imports it through the licensing utility, then returns the
    /// license details as a tuple. Every non-success path returns an empty license key, default
    /// enum values and DateTime.Now. Callers detect failure by the empty key.
    /// </summary>
    private (string licenseKey, string customerName, LicenseType licenseType, EnvironmentType environmentType, InstanceType instanceType, DateTime validUntil, string licensedVersion) ImportLicenseFile()
    {
        // A database path and name are both required, because they are combined into the
        // identifier the import works against.
        if (string.IsNullOrEmpty(alias.DatabasePath) ||
            string.IsNullOrWhiteSpace(alias.DatabasePath) ||
            string.IsNullOrEmpty(alias.DatabaseName) ||
            string.IsNullOrWhiteSpace(alias.DatabaseName))
        {
            MessageBox.Show("Please fill the database connection first.");
            return ("", "", default, default, default, DateTime.Now, "");
        }

        var openFileDialog = new OpenFileDialog();
        openFileDialog.Filter = "Briritor license file (*.alfaLic)|*.alfaLic";
        openFileDialog.FilterIndex = 1;
        // With RestoreDirectory false, the process's current directory may stay at the folder the
        // user browsed to after the dialog closes.
        openFileDialog.RestoreDirectory = false;

        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
            if (!string.IsNullOrWhiteSpace(openFileDialog.FileName))
            {
                // The target is passed as path, then '+', then database name. For example, path
                // "srv" and name "db" become "srv+db". The import reports success plus a message
                // and supplies the details through the out tuple.
                var (isSuccess, message) = AlfaCore.Licensing.V5.Utils.ImportLicenseFromFile(openFileDialog.FileName, alias.DatabasePath + '+' + alias.DatabaseName, out var result);

                if (isSuccess)
                {
                    // Recording the change lets OnLicenseUpdateRescanConfiguration request a
                    // license rescan after reconnecting.
                    LicenseChanged = true;
                    return result;
                }
                // The utility's message is shown only when the import fails. Execution then falls
                // through to the empty-result return.
                MessageBox.Show(message);
            }
            else
            {
                MessageBox.Show("No File Name selected!");
            }
        }

        return ("", "", default, default, default, DateTime.Now, "");
    }

    private void btn_ImportLicenseFileClick(object sender, EventArgs e)
    {
        Tr.Translate("Import license file cannot be processed currently.");

        // Runs the import and unpacks all seven fields. A blank key means the import was skipped
        // or failed, so the form is left as it was.
        var (licenseKey, customerName, licenseType, environmentType, instanceType, validUntil, licensedVersion) = ImportLicenseFile();

        if (string.IsNullOrWhiteSpace(licenseKey))
            return;

        txtLicenseKey.Text = licenseKey;
        txt_customerName.Text = customerName;
        // The expiry date is shown as the time left from now, not as a calendar date.
        txt_LicenseValidUntil.Text = RepresentDateDifferenceAsYearsAndDays(validUntil);
        txt_LicensedVersion.Text = licensedVersion;
        txt_EnvTypeValue.Text = environmentType.GetDescription();
        txt_InstTypeValue.Text = instanceType.GetDescription();
        txt_LicenseType.Text = licenseType.GetDescription();

        // After the text boxes are filled, the new key is passed on to RescanLicense.
        RescanLicense(licenseKey);
    }

    /// <summary>
    /// After the user confirms, drops the alias's current connection and reconnects. A license
    /// rescan follows only if the reconnect succeeded and a license was imported in this dialog.
    /// Declining the prompt, a missing AdminHook or a failed connect each end the method early.
    /// </summary>
    private void OnLicenseUpdateRescanConfiguration()
    {
        if (!AlfaGui.ShowInfoYesNo(Tr.Translate("Do you want to re-scan your configuration items?"), Tr.Translate("License has been updated")))
        {
            return;
        }

        if (AdminHook == null)
        {
            LogHelper.WriteError(LogSubjects.Settings, "Admin Hook not found.");
            return;
        }

        // Disconnect runs before Connect, so the connection is rebuilt from scratch.
        // bConnectedToDB is then checked to see whether Connect worked.
        AdminHook.Invoke(AdminOperations.DisconnectExistingConnection, alias);
        AdminHook.Invoke(AdminOperations.Connect, alias);

        if (!alias.bConnectedToDB)
        {
            AlfaGui.ShowError(Tr.Translate("Re-scan configuration items cannot be processed."));
            return;
        }

        if (LicenseChanged)
        {
            AdminHook.Invoke(AdminOperations.RescanLicense, alias);
        }
    }

    /// <summary>
    /// Splits the time left until the date into whole years and leftover days. Every year counts as
    /// 365 days, and only TimeSpan.Days is used, so partial days are dropped. For example, 800 days
    /// gives "2 year(s), 70 day(s)". A past date gives negative parts: -400 days gives "-1 year(s),
    /// -35 day(s)", because C# integer division and remainder truncate toward zero.
    /// </summary>
    private string RepresentDateDifferenceAsYearsAndDays(DateTime date)
    {
        var remainingDays = date - DateTime.Now;

        var years = remainingDays.Days / 365;
        var days = remainingDays.Days % 365;
        return $"{years} year(s), {days} day(s)";
    }

    /// <summary>
    /// Resets the license section. It empties the key and the detail text boxes, clears workspaces
    /// and Expand modules, and unticks the partner check box. LicenseChanged is left unchanged.
    /// </summary>
    private void btn_ClearLicense_Click(object sender, EventArgs e)
    {
        txtLicenseKey.Text = string.Empty;

        ClearWorkspaces();

        ClearExpandModules();

        txt_customerName.Text = string.Empty;
        txt_EnvTypeValue.Text = string.Empty;
        txt_InstTypeValue.Text = string.Empty;
        txt_LicenseType.Text = string.Empty;
        txt_LicensedVersion.Text = string.Empty;
        txt_LicenseValidUntil.Text = string.Empty;
        check_Partner.Checked = false;
    }

    /// <summary>
    /// Disposes the designer components container only on an explicit dispose, where disposing is
    /// true. The base Form then releases its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
}
