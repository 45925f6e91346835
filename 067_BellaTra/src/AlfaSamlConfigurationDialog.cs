/*
 * Collects what a web application needs for SAML single sign-on and passes it to
 * SSOConfigurationManager: the web application folder, its public URL, a Service Provider
 * certificate and the Identity Provider metadata. Browse buttons and radio handlers store choices
 * in the private fields, and Validating handlers show an OK or error icon next to each box before
 * calling ConfigurationValidate, which turns the Generate button of the selected tab on or off.
 * There are three Generate paths: file-based, URL-based, and the SAML Configuration tab. Every
 * path needs _webPath from btnSelectWebFolder_Click, so the folder must be picked first.
 */
using QuanoLix;
using ZalveDor.SAML;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BellaTra;

public partial class AlfaSamlConfigurationDialog : Form
{
    #region Fields

    /// <summary>
    /// Set only after the chosen folder exists and holds appsettings.json; empty means no valid
    /// folder yet. A failed later pick leaves the earlier value in place.
    /// </summary>
    private string _webPath = string.Empty;
    /// <summary>
    /// Filled by btnSelectMetaFile_Click or rdbIdpMetadataFile_CheckedChanged, and cleared when
    /// either metadata radio is unchecked. If it is non-empty, btnGenerateSAMLConfig_Click imports
    /// metadata from this file rather than from a URL.
    /// </summary>
    private string _metaFilePath = string.Empty;
    /// <summary>
    /// Shared by three pickers (btnSelectCertFile, btnSelectSPCert and the Read-from-file radio),
    /// so the latest pick wins whichever tab it came from.
    /// </summary>
    private string _certificatePath = string.Empty;
    /// <summary>
    /// Re-read from txtSPCFileLocationPassword on every check and Generate click, so it always
    /// reflects that box's current text.
    /// </summary>
    private string _certificatePassword = string.Empty;
    /// <summary>
    /// Taken from txtIdpMetaUrl on the URL-based path, or from txtMetadataSource when the
    /// Read-from-URL radio is checked.
    /// </summary>
    private string _idpUrl = string.Empty;
    /// <summary>
    /// Copied from txtWebUrl; the Generate handlers append a trailing slash before passing it on.
    /// </summary>
    private string _alfaWebApp = string.Empty;
    /// <summary>
    /// Passed only to the five-argument SSOConfigurationManager constructor on the file-based and
    /// URL-based paths; it stays empty when the parameterless constructor is used.
    /// </summary>
    private readonly string _solutionAllowedCerts = "";
    /// <summary>
    /// Keeps the enum's default value until one of the Service Provider certificate radios sets it.
    /// It decides whether the certificate file is saved and how AddLocalProviders finds the
    /// certificate.
    /// </summary>
    private CertificateStoreType _storeTypeSPCCert;
    /// <summary>
    /// Used only by the SAML Configuration path; the file-based and URL-based paths always pass
    /// true to the import calls.
    /// </summary>
    private bool _bStoreIdpCertificateasFile = false;

    #endregion Fields

    #region Constructors

    public AlfaSamlConfigurationDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The value is stored before InitializeComponent runs; nothing in the dialog reads it during
    /// setup.
    /// </summary>
    public AlfaSamlConfigurationDialog(string solutionAllowedCerts)
    {
        _solutionAllowedCerts = solutionAllowedCerts;
        InitializeComponent();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Accepts a folder only if it exists and holds appsettings.json at its top level. On failure
    /// it swaps the OK icon for the error icon, shows a warning and returns without touching
    /// _webPath or the text box.
    /// </summary>
    private void btnSelectWebFolder_Click(object sender, EventArgs e)
    {
        FolderBrowserDialog openDlg = new FolderBrowserDialog()
        {
            Description = "Select Folder of Briritor Web Application",
            ShowNewFolderButton = false
        };

        // The using statement disposes the dialog held in openDlg once the choice has been
        // handled.
        using (FolderBrowserDialog dialog = openDlg)
        {
            DialogResult result = dialog.ShowDialog(this);
            if (result == DialogResult.OK || result == DialogResult.Yes)
            {
                var filePath = dialog.SelectedPath;
                var di = new DirectoryInfo(filePath);
                // Basic validation that folder is Briritor Web
                if (di.Exists)
                {
                    // EnumerateFiles with only a pattern searches the top directory, so an
                    // appsettings.json in a subfolder does not count.
                    var files = di.EnumerateFiles("appsettings.json").ToArray();
                    if (files.Length == 0)
                    {
                        okProvider.SetError(txtWebAppPath, string.Empty);
                        errorPopOver.SetError(txtWebAppPath, "Possibly wrong folder, appsettings.json not found");
                        AlfaGui.ShowWarning("Possibly wrong folder, appsettings.json not found");
                        return;
                    }
                    _webPath = filePath;
                    // Writes through Invoke if called from a thread other than the one that owns
                    // the text box; from the UI thread it assigns directly.
                    if (txtWebAppPath.InvokeRequired)
                    {
                        txtWebAppPath.Invoke(
                            new MethodInvoker(delegate
                            {
                                txtWebAppPath.Text = _webPath;
                            }));
                    }
                    else
                    {
                        txtWebAppPath.Text = _webPath;
                    }
                    // The error icon is cleared before the OK icon is set, so the box never shows
                    // both at once.
                    errorPopOver.SetError(txtWebAppPath, string.Empty);
                    okProvider.SetError(txtWebAppPath, "OK");
                }
                else
                {
                    okProvider.SetError(txtWebAppPath, string.Empty);
                    errorPopOver.SetError(txtWebAppPath, "Possibly wrong folder, appsettings.json not found");
                    AlfaGui.ShowWarning("Possibly wrong folder, appsettings.json not found");
                    return;
                }

                // Raises Validating on visible children so icons and the Generate buttons are
                // refreshed with the new path.
                this.ValidateChildren(ValidationConstraints.Visible);
            }
        }
    }

    /// <summary>
    /// Identity Provider Metadata: Browse button
    /// </summary>
    private void btnSelectMetaFile_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog openDlg = new OpenFileDialog()
        {
            DefaultExt = "xml",
            CheckFileExists = true,
            Multiselect = false,
            Filter = "Provider Meta File (*.xml)|*.xml",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
        })
        {
            DialogResult result = openDlg.ShowDialog(this);
            if (result == DialogResult.OK || result == DialogResult.Yes)
            {
                // Only the field feeds generation; the text box is read-only and mirrors it for
                // display and validation.
                _metaFilePath = openDlg.FileName;
                if (txtSelectMetaFile.InvokeRequired)
                {
                    txtSelectMetaFile.Invoke(
                        new MethodInvoker(delegate
                        {
                            txtSelectMetaFile.Text = _metaFilePath;
                        }));
                }
                else
                {
                    txtSelectMetaFile.Text = _metaFilePath;
                }
                // Triggers txtSelectMetaFile_Validating and the others so the file-based Generate
                // button can become enabled.
                this.ValidateChildren(ValidationConstraints.Visible);
            }
        }
    }

    /// <summary>
    /// Service Provider certificate file - Browse button
    /// </summary>
    private void btnSelectCertFile_Click(object sender, EventArgs e)
    {
        // Same pattern as the metadata picker, limited to .pfx files; the result goes into the
        // shared _certificatePath.
        using (OpenFileDialog openDlg = new OpenFileDialog()
        {
            DefaultExt = "pfx",
            CheckFileExists = true,
            Multiselect = false,
            Filter = "Certificate File (*.pfx)|*.pfx",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
        })
        {
            DialogResult result = openDlg.ShowDialog(this);
            if (result == DialogResult.OK || result == DialogResult.Yes)
            {
                _certificatePath = openDlg.FileName;
                if (txtSelectCertFile.InvokeRequired)
                {
                    txtSelectCertFile.Invoke(
                        new MethodInvoker(delegate
                        {
                            txtSelectCertFile.Text = _certificatePath;
                        }));
                }
                else
                {
                    txtSelectCertFile.Text = _certificatePath;
                }
                this.ValidateChildren(ValidationConstraints.Visible);
            }
        }
    }

    /// <summary>
    /// File-based generation runs in this order: check all five inputs, check the certificate
    /// password, then save the certificate, import the metadata file and show the instructions
    /// text. Each failed check shows an error and returns before any configuration is written.
    /// </summary>
    private void btnGenerateFileBased_Click(object sender, EventArgs e)
    {
        _certificatePassword = txtSPCFileLocationPassword.Text;
        _alfaWebApp = txtWebUrl.Text;

        if (string.IsNullOrWhiteSpace(_certificatePath) || string.IsNullOrWhiteSpace(_metaFilePath) || string.IsNullOrWhiteSpace(_certificatePassword) || string.IsNullOrWhiteSpace(_webPath) || string.IsNullOrWhiteSpace(_alfaWebApp))
        {
            AlfaGui.ShowError("Please fill this Form completely.");
            return;
        }
        if (!VerifyPassword(File.ReadAllBytes(_certificatePath), _certificatePassword))
        {
            AlfaGui.ShowError("Certificate password is wrong");
            return;
        }

        try
        {
            if (_alfaWebApp.LastIndexOf("/", StringComparison.Ordinal) != _alfaWebApp.Length - 1)
            {
                _alfaWebApp += "/";
            }

            // The true argument in the next import call stores the Identity Provider certificate
            // as a file on this path.
            var sSOConfigManager = new SSOConfigurationManager(_alfaWebApp, _webPath, _certificatePath, _certificatePassword, _solutionAllowedCerts);
            sSOConfigManager.SaveSpCertificate(_certificatePath);
            sSOConfigManager.ImportMetadataFromFile(_metaFilePath, true);
            var msg = sSOConfigManager.GenerateConfigurationInstructionsV2();
            AlfaGui.ShowText("Enable SAML2 SSO Instructions", ref msg, false);
        }
        catch (Exception ex)
        {
            AlfaGui.ShowError(this, ex);
        }
    }

    /// <summary>
    /// Opens the PFX bytes with the password. A CryptographicException whose HResult has 86 in its
    /// low 16 bits counts as a wrong password and returns false; any other exception is rethrown to
    /// the caller. The certificate is disposed in both cases.
    /// </summary>
    private static bool VerifyPassword(byte[] fileContent, string password)
    {
        X509Certificate2 cert = null;
        try
        {
            cert = new X509Certificate2(fileContent, password);
        }
        catch (CryptographicException ex)
        {
            // Masking with 0xFFFF keeps only the low 16 bits of the HResult, so the facility and
            // severity bits are ignored in the comparison.
            if ((ex.HResult & 0xFFFF) == 86)
                // password error
                return false;

            throw;
        }
        finally
        {
            cert?.Dispose();
        }
        return true;
    }

    /// <summary>
    /// Same flow as the file-based path, but the metadata comes from txtIdpMetaUrl. ValidateIDPURL
    /// runs before the certificate file is read, and it shows its own error message.
    /// </summary>
    private void btnGenerateUrlBased_Click(object sender, EventArgs e)
    {
        _idpUrl = txtIdpMetaUrl.Text;
        _certificatePassword = txtSPCFileLocationPassword.Text;
        _alfaWebApp = txtWebUrl.Text;

        if (string.IsNullOrWhiteSpace(_certificatePath) || string.IsNullOrWhiteSpace(_idpUrl) || string.IsNullOrWhiteSpace(_certificatePassword) || string.IsNullOrWhiteSpace(_webPath) || string.IsNullOrWhiteSpace(_alfaWebApp))
        {
            AlfaGui.ShowError("Please fill this Form completely.");
            return;
        }
        if (!ValidateIDPURL())
        {
            return;
        }
        if (!VerifyPassword(File.ReadAllBytes(_certificatePath), _certificatePassword))
        {
            AlfaGui.ShowError("Certificate password is wrong");
            return;
        }
        try
        {
            if (_alfaWebApp.LastIndexOf("/", StringComparison.Ordinal) != _alfaWebApp.Length - 1)
            {
                _alfaWebApp += "/";
            }
            var sSOConfigManager = new SSOConfigurationManager(_alfaWebApp, _webPath, _certificatePath, _certificatePassword, _solutionAllowedCerts);
            sSOConfigManager.SaveSpCertificate(_certificatePath);
            sSOConfigManager.ImportMetadata(_idpUrl, true);
            var msg = sSOConfigManager.GenerateConfigurationInstructionsV2();
            AlfaGui.ShowText("Enable SAML2 SSO Instructions", ref msg, false);
        }
        catch (Exception ex)
        {
            AlfaGui.ShowError(this, ex);
        }
    }

    /// <summary>
    /// Writes the same _certificatePath as the file-based picker, so switching tabs keeps the last
    /// certificate chosen.
    /// </summary>
    private void btnSelectSPCert_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog openDlg = new OpenFileDialog()
        {
            DefaultExt = "pfx",
            CheckFileExists = true,
            Multiselect = false,
            Filter = "Certificate File (*.pfx)|*.pfx",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
        })
        {
            DialogResult result = openDlg.ShowDialog(this);
            if (result == DialogResult.OK || result == DialogResult.Yes)
            {
                _certificatePath = openDlg.FileName;
                if (txtSPCertificate.InvokeRequired)
                {
                    txtSPCertificate.Invoke(
                        new MethodInvoker(delegate
                        {
                            txtSPCertificate.Text = _certificatePath;
                        }));
                }
                else
                {
                    txtSPCertificate.Text = _certificatePath;
                }
                this.ValidateChildren(ValidationConstraints.Visible);
            }
        }
    }

    private void ValidateWebProtocol(string text, TextBox currentBox, CancelEventArgs e)
    {
        if (Regex.IsMatch(text.Trim(), @"^https:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:[0-9]*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)?$"))
        {
            errorPopOver.SetError(currentBox, string.Empty);
            okProvider.SetError(currentBox, "OK");
        }
        else
        {
            okProvider.SetError(currentBox, string.Empty);
            errorPopOver.SetError(currentBox, "Please correct the Url, must start with https://");
        }
        // Runs whether or not the URL matched; the Generate buttons depend only on fields being
        // non-empty, not on the regex.
        ConfigurationValidate();
    }

    private void txtWebUrl_Validating(object sender, CancelEventArgs e)
    {
        var text = txtWebUrl.Text;
        ValidateWebProtocol(text, txtWebUrl, e);
    }

    /// <summary>
    /// Also works as a sync step: it copies the text boxes into _certificatePassword, _alfaWebApp
    /// and, on the online tab, _idpUrl. It enables only the selected tab's Generate button, and
    /// only when all five required values are non-empty. Any other selected tab disables both
    /// buttons.
    /// </summary>
    private void ConfigurationValidate()
    {
        if (tabControl1.SelectedTab == tabFileBased)
        {
            _certificatePassword = txtSPCFileLocationPassword.Text;
            _alfaWebApp = txtWebUrl.Text;

            if (string.IsNullOrWhiteSpace(_certificatePath) || string.IsNullOrWhiteSpace(_metaFilePath) || string.IsNullOrWhiteSpace(_certificatePassword) || string.IsNullOrWhiteSpace(_webPath) || string.IsNullOrWhiteSpace(_alfaWebApp))
            {
                btnGenerateFileBased.Enabled = false;
                return;
            }
            btnGenerateFileBased.Enabled = true;
        }
        else if (tabControl1.SelectedTab == tabOnline)
        {
            _idpUrl = txtIdpMetaUrl.Text;
            _certificatePassword = txtSPCFileLocationPassword.Text;
            _alfaWebApp = txtWebUrl.Text;

            if (string.IsNullOrWhiteSpace(_certificatePath) || string.IsNullOrWhiteSpace(_idpUrl) || string.IsNullOrWhiteSpace(_certificatePassword) || string.IsNullOrWhiteSpace(_webPath) || string.IsNullOrWhiteSpace(_alfaWebApp))
            {
                btnGenerateUrlBased.Enabled = false;
                return;
            }
            btnGenerateUrlBased.Enabled = true;
        }
        else
        {
            btnGenerateUrlBased.Enabled = false;
            btnGenerateFileBased.Enabled = false;
        }
    }

    /// <summary>
    /// Applies the same https check as the web URL box.
    /// </summary>
    private void txtIdpMetaUrl_Validating(object sender, CancelEventArgs e)
    {
        var text = txtIdpMetaUrl.Text;
        ValidateWebProtocol(text, txtIdpMetaUrl, e);
    }

    /// <summary>
    /// Shared by txtSelectCertFile and txtSPCertificate. Empty text returns at once, leaving icons
    /// and button states as they were. Otherwise it checks that the file exists and then refreshes
    /// the Generate buttons.
    /// </summary>
    private void SPCertificate_Validating(object sender, CancelEventArgs e)
    {
        var tb = sender as TextBox;
        if (tb != null)
        {
            var text = tb.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // Only checks that the file exists; the password is not checked here but only on
            // Generate, through VerifyPassword.
            var cert = new FileInfo(text);
            if (cert.Exists)
            {
                errorPopOver.SetError(tb, string.Empty);
                okProvider.SetError(tb, "OK");
            }
            else
            {
                okProvider.SetError(tb, string.Empty);
                errorPopOver.SetError(tb, "Please provide valid certificate file path");
            }
        }
        ConfigurationValidate();
    }

    /// <summary>
    /// Any non-whitespace text counts as valid; the password is not checked against a certificate
    /// here.
    /// </summary>
    private void certPass_Validating(object sender, CancelEventArgs e)
    {
        var tb = sender as TextBox;
        if (tb != null)
        {
            var text = tb.Text;
            if (!string.IsNullOrWhiteSpace(text))
            {
                errorPopOver.SetError(tb, string.Empty);
                okProvider.SetError(tb, "OK");
            }
            else
            {
                okProvider.SetError(tb, string.Empty);
                errorPopOver.SetError(tb, "Please provide password");
            }
        }
        ConfigurationValidate();
    }

    /// <summary>
    /// Mirrors SPCertificate_Validating for the metadata file box, including the early return on
    /// empty text.
    /// </summary>
    private void txtSelectMetaFile_Validating(object sender, CancelEventArgs e)
    {
        var tb = sender as TextBox;
        if (tb != null)
        {
            var text = tb.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            var cert = new FileInfo(text);
            if (cert.Exists)
            {
                errorPopOver.SetError(tb, string.Empty);
                okProvider.SetError(tb, "OK");
            }
            else
            {
                okProvider.SetError(tb, string.Empty);
                errorPopOver.SetError(tb, "Please provide valid metadata file path");
            }
        }
        ConfigurationValidate();
    }

    /// <summary>
    /// Checking this radio opens the file picker at once. If the picker is cancelled, the radio is
    /// unchecked in code, which runs this handler again with Checked false and clears the text box
    /// and _metaFilePath.
    /// </summary>
    private void rdbIdpMetadataFile_CheckedChanged(object sender, EventArgs e)
    {
        var rdb = sender as RadioButton;
        if (rdb.Checked)
        {
            using (OpenFileDialog openDlg = new OpenFileDialog()
            {
                DefaultExt = "xml",
                CheckFileExists = true,
                Multiselect = false,
                Filter = "Provider Meta File (*.xml)|*.xml",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
            })
            {
                DialogResult result = openDlg.ShowDialog(this);
                if (result == DialogResult.OK || result == DialogResult.Yes)
                {
                    _metaFilePath = openDlg.FileName;
                    if (txtMetadataSource.InvokeRequired)
                    {
                        txtMetadataSource.Invoke(
                            new MethodInvoker(delegate
                            {
                                txtMetadataSource.Text = _metaFilePath;
                            }));
                    }
                    else
                    {
                        txtMetadataSource.Text = _metaFilePath;
                    }
                    // Refreshes validation after a successful pick, as the browse buttons do.
                    this.ValidateChildren(ValidationConstraints.Visible);
                }
                else
                    rdb.Checked = false;
            }
        }
        else
        {
            txtMetadataSource.Text = string.Empty;
            _metaFilePath = string.Empty;
        }
    }

    /// <summary>
    /// Both metadata radios share txtMetadataSource, so leaving the URL option clears that box and
    /// _metaFilePath. Checking it changes nothing; the URL is read from the box on Generate.
    /// </summary>
    private void rdbIdpMetadataUrl_CheckedChanged(object sender, EventArgs e)
    {
        var rdb = sender as RadioButton;
        if (!rdb.Checked)
        {
            txtMetadataSource.Text = string.Empty;
            _metaFilePath = string.Empty;
        }
    }

    /// <summary>
    /// Only a checked radio writes the flag; the paired radio's handler handles the opposite case.
    /// </summary>
    private void rdbIdpCertficateFile_CheckedChanged(object sender, EventArgs e)
    {
        var rdb = sender as RadioButton;
        if (rdb.Checked)
        {
            _bStoreIdpCertificateasFile = true;
        }
    }

    private void rdbIdpCertficateStore_CheckedChanged(object sender, EventArgs e)
    {
        var rdb = sender as RadioButton;
        if (rdb.Checked)
        {
            _bStoreIdpCertificateasFile = false;
        }
    }

    /// <summary>
    /// The file radio and the three store radios sit in different group boxes, so Windows Forms
    /// does not make them exclude each other; this handler and the store handlers uncheck one
    /// another in code. The store radios are cleared before _storeTypeSPCCert is set to File,
    /// because clearing them runs their handlers, which reset the field to None.
    /// </summary>
    private void rdbSpCertficateFile_CheckedChanged(object sender, EventArgs e)
    {
        var rdb = sender as RadioButton;
        if (rdb.Checked)
        {
            rdbSPCStoreValSerialNum.Checked = false;
            rdbSPCStoreValThumbprint.Checked = false;
            rdbSPCStoreValSubName.Checked = false;
            _storeTypeSPCCert = CertificateStoreType.File;
            using (OpenFileDialog openDlg = new OpenFileDialog()
            {
                DefaultExt = "pfx",
                CheckFileExists = true,
                Multiselect = false,
                Filter = "Certificate File (*.pfx)|*.pfx",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
            })
            {
                // Clears the store lookup value so a previous serial number, thumbprint or subject
                // name is not sent along with the file.
                txtSPCStoreValue.Text = string.Empty;
                DialogResult result = openDlg.ShowDialog(this);
                if (result == DialogResult.OK || result == DialogResult.Yes)
                {
                    _certificatePath = openDlg.FileName;
                    if (txtSPCFileLocation.InvokeRequired)
                    {
                        txtSPCFileLocation.Invoke(
                            new MethodInvoker(delegate
                            {
                                txtSPCFileLocation.Text = _certificatePath;
                            }));
                    }
                    else
                    {
                        txtSPCFileLocation.Text = _certificatePath;
                    }
                    this.ValidateChildren(ValidationConstraints.Visible);
                }
                else
                    rdb.Checked = false;
            }
        }
        else
        {
            // Leaving the file option also clears the password, so a later file pick needs a fresh
            // password.
            txtSPCFileLocation.Text = string.Empty;
            txtSPCFileLocationPassword.Text = string.Empty;
            _certificatePath = string.Empty;
        }
    }

    /// <summary>
    /// Each store radio handler first resets the type to None and then sets its own type only when
    /// checked. A checked store radio also unchecks the file radio, which clears the certificate
    /// path and password.
    /// </summary>
    private void rdbSPCStoreValSerialNum_CheckedChanged(object sender, EventArgs e)
    {
        var rdb = sender as RadioButton;
        _storeTypeSPCCert = CertificateStoreType.None;
        if (rdb.Checked)
        {
            _storeTypeSPCCert = CertificateStoreType.SerialNumber;
            rdbSpCertficateFile.Checked = false;
        }
    }

    private void rdbSPCStoreValThumbprint_CheckedChanged(object sender, EventArgs e)
    {
        var rdb = sender as RadioButton;
        _storeTypeSPCCert = CertificateStoreType.None;
        if (rdb.Checked)
        {
            _storeTypeSPCCert = CertificateStoreType.Thumbprint;
            rdbSpCertficateFile.Checked = false;
        }
    }

    private void rdbSPCStoreValSubName_CheckedChanged(object sender, EventArgs e)
    {
        var rdb = sender as RadioButton;
        _storeTypeSPCCert = CertificateStoreType.None;
        if (rdb.Checked)
        {
            _storeTypeSPCCert = CertificateStoreType.SubjectName;
            rdbSpCertficateFile.Checked = false;
        }
    }

    /// <summary>
    /// Builds the configuration from the SAML Configuration tab: it reads the password and, only
    /// when the URL radio is checked, the metadata URL, and then validates. It saves the
    /// certificate only for the File store type, registers the local provider, and then imports
    /// metadata from the file if one is set, otherwise from the URL. If neither is set, no metadata
    /// import runs. The dialog closes only if ShowInfo returns true.
    /// </summary>
    private void btnGenerateSAMLConfig_Click(object sender, EventArgs e)
    {
        try
        {
            _idpUrl = string.Empty;
            _certificatePassword = txtSPCFileLocationPassword.Text;
            if (rdbIdpMetadataUrl.Checked)
            {
                _idpUrl = txtMetadataSource.Text;
            }

            if (!ValidateSAMLConfigurations())
            {
                return;
            }

            _alfaWebApp = txtWebUrl.Text;
            if (_alfaWebApp.LastIndexOf("/", StringComparison.Ordinal) != _alfaWebApp.Length - 1)
            {
                _alfaWebApp += "/";
            }
            // This constructor takes no certificate details; the certificate is supplied below
            // through AddLocalProviders.
            var sSOConfigManager = new SSOConfigurationManager(_alfaWebApp, _webPath);
            if (_storeTypeSPCCert == CertificateStoreType.File)
            {
                sSOConfigManager.SaveSpCertificate(_certificatePath);
            }

            // txtSPCStoreValue is empty when the File option is used, because
            // rdbSpCertficateFile_CheckedChanged clears it.
            sSOConfigManager.AddLocalProviders(_storeTypeSPCCert, txtSPCStoreValue.Text, _certificatePath, _certificatePassword);

            if (!string.IsNullOrWhiteSpace(_metaFilePath))
            {
                sSOConfigManager.ImportMetadataFromFile(_metaFilePath, _bStoreIdpCertificateasFile);
            }
            else if (!string.IsNullOrWhiteSpace(_idpUrl))
            {
                sSOConfigManager.ImportMetadata(_idpUrl, _bStoreIdpCertificateasFile);
            }

            if (AlfaGui.ShowInfo("SAML configuration completed successfuly."))
            {
                this.Close();
            }
        }
        catch (Exception ex)
        {
            // Shows the stack trace to the user and logs the message together with the exception.
            AlfaGui.ShowError("Error while creating SAML configuration. " + ex.StackTrace);
            LogHelper.WriteError(LogSubjects.Settings, ex.Message, ex);
        }
    }

    /// <summary>
    /// Runs the checks in order and stops at the first failure with a warning: web folder, web URL,
    /// then the Identity Provider section unless it was left untouched, then the Service Provider
    /// source and its details. A file source needs a path, a password and a password that opens the
    /// certificate. A store source needs a lookup value.
    /// </summary>
    private bool ValidateSAMLConfigurations()
    {
        if (string.IsNullOrWhiteSpace(_webPath))
        {
            AlfaGui.ShowWarning("Possibly wrong or empty Web Application folder, appsettings.json not found");
            return false;
        }

        if (string.IsNullOrWhiteSpace(txtWebUrl.Text))
        {
            AlfaGui.ShowWarning("Enter value for WebURL, example: https://test.com/");
            return false;
        }

        if (!IgnoreIDPValidation())
        {
            if (string.IsNullOrWhiteSpace(_metaFilePath) && string.IsNullOrWhiteSpace(_idpUrl))
            {
                AlfaGui.ShowWarning("Enter value for reading Identity Provider metadata.");
                return false;
            }
            else
            {
                // Only a non-empty URL is checked; a metadata file path skips the URL check.
                if (!string.IsNullOrWhiteSpace(_idpUrl) && !ValidateIDPURL())
                {
                    return false;
                }
            }

            if (!rdbIdpCertficateFile.Checked && !rdbIdpCertficateStore.Checked)
            {
                AlfaGui.ShowWarning("Select where to store Identity Provider certificate.");
                return false;
            }
        }

        if (!rdbSpCertficateFile.Checked && !rdbSPCStoreValSerialNum.Checked && !rdbSPCStoreValThumbprint.Checked && !rdbSPCStoreValSubName.Checked)
        {
            AlfaGui.ShowWarning("Select where to read Service Provider certificate.");
            return false;
        }
        if (rdbSpCertficateFile.Checked)
        {
            if (string.IsNullOrWhiteSpace(_certificatePath) || string.IsNullOrWhiteSpace(txtSPCFileLocationPassword.Text))
            {
                AlfaGui.ShowWarning("Provide the Service Provider certificate details.");
                return false;
            }

            // _certificatePassword was copied from the same text box at the start of
            // btnGenerateSAMLConfig_Click, so it matches the text checked just above.
            if (!VerifyPassword(File.ReadAllBytes(_certificatePath), _certificatePassword))
            {
                AlfaGui.ShowError("Certificate password is incorrect.");
                return false;
            }
        }
        if (rdbSPCStoreValSerialNum.Checked || rdbSPCStoreValThumbprint.Checked || rdbSPCStoreValSubName.Checked)
        {
            if (string.IsNullOrWhiteSpace(txtSPCStoreValue.Text))
            {
                AlfaGui.ShowWarning("Provide the Service Provider certificate details.");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true only when no metadata file or URL is set and neither Identity Provider
    /// certificate radio is checked, meaning the whole section was left blank and its checks are
    /// skipped. Any partial input returns false, so the section must then be completed.
    /// </summary>
    private bool IgnoreIDPValidation()
    {
        bool idpRead = false;
        if (string.IsNullOrWhiteSpace(_metaFilePath) && string.IsNullOrWhiteSpace(_idpUrl) && string.IsNullOrWhiteSpace(_idpUrl) && !rdbIdpCertficateFile.Checked && !rdbIdpCertficateStore.Checked)
        {
            return true;
        }
        return idpRead;
    }

    private bool ValidateIDPURL()
    {
        try
        {
            var uri = new Uri(_idpUrl);
            if (!uri.IsWellFormedOriginalString())
            {
                AlfaGui.ShowError("Bad formed IDP Metadata URL.");
                return false;
            }

            if (uri.Scheme != Uri.UriSchemeHttps)
            {
                AlfaGui.ShowError("IDP Metadata URL must be HTTPS.");
                return false;
            }
        }
        catch
        {
            AlfaGui.ShowError("Bad formed IDP Metadata URL. It must be HTTPS.");
            return false;
        }

        return true;
    }

    #endregion Methods

}
