/*
 * Sends a test email either by handing it to the model source or directly over SMTP through
 * EMailManager, using the server, port, encryption and credentials typed into the form. On load,
 * and again whenever the bus checkbox changes, LoadDefaults refills the fields from the alias's
 * server options and then enables or disables the SMTP inputs. OnSend reads the fields and uses
 * the same checkbox to choose the path. It writes a success message, any exception text and the
 * sender's returned text into the result box. The encryption combo depends on fixed item positions
 * that LoadDefaults and OnSend share.
 */
using QuanoLix;
using AlfaCore;
using MimeKit;

namespace ZalraNo
{
    /// <summary>
    /// SMTPTestDialog.
    /// </summary>
    public partial class SMTPTestDialog : Form
    {
        /// <summary>
        /// Model source that OnSend uses for the bus path and for the send timeout.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// Alias whose server options LoadDefaults reads to prefill the form.
        /// </summary>
        private AlfaMSAlias alias;

        /// <summary>
        /// SMTPTestDialog constructor.
        /// </summary>
        public SMTPTestDialog(AlfaModelSource aMS)
        {
            ms = aMS;
            // With this constructor the alias is the model source's own, so the prefill and the
            // timeout read in OnSend come from the same options.
            alias = aMS.Alias;
            InitializeComponent();
        }

        /// <summary>
        /// SMTPTestDialog constructor.
        /// </summary>
        public SMTPTestDialog(AlfaMSAlias anAlias, AlfaModelSource aMS)
        {
            // Here the alias can differ from aMS.Alias: the form is prefilled from anAlias, but
            // OnSend still takes the send timeout from aMS.Alias.
            alias = anAlias;
            ms = aMS;
            InitializeComponent();
        }

        /// <summary>
        /// On load event.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            LoadDefaults();
        }

        /// <summary>
        /// Load default frame values.
        /// </summary>
        private void LoadDefaults()
        {
            cmbSSLMode.Items.Clear();
            cmbSSLMode.Items.Add(new NamedTObject<SMTPSSLModes.SMTPSSLModesEnum>(SMTPSSLModes.GetTranslation(SMTPSSLModes.SMTPSSLModesEnum.None), SMTPSSLModes.SMTPSSLModesEnum.None));
            cmbSSLMode.Items.Add(new NamedTObject<SMTPSSLModes.SMTPSSLModesEnum>(SMTPSSLModes.GetTranslation(SMTPSSLModes.SMTPSSLModesEnum.SSL), SMTPSSLModes.SMTPSSLModesEnum.SSL));
            cmbSSLMode.Items.Add(new NamedTObject<SMTPSSLModes.SMTPSSLModesEnum>(SMTPSSLModes.GetTranslation(SMTPSSLModes.SMTPSSLModesEnum.TLS), SMTPSSLModes.SMTPSSLModesEnum.TLS));
            // Item order is positional: 0 None, 1 SSL, 2 TLS. OnSend maps the
            // index back the same way, so both must change together.
            cmbSSLMode.SelectedIndex = 1;
            cmbSSLMode.Enabled = true;
            labelSSLMode.Enabled = true;

            // Every input is re-enabled first, so a later call with the bus checkbox cleared makes
            // the fields editable again after an earlier call disabled them.
            edtSmtpServer.Enabled = true;
            edtSMTPPort.Enabled = true;
            chkEnableSMTPAuthentication.Enabled = true;
            edtSMTPUser.Enabled = true;
            edtSMTPPassword.Enabled = true;
            edtSystemMailAccount.Enabled = true;

            edtSystemMailAccount.Text = alias.ServerOptions.SystemMailAccount;

            if (alias.ServerOptions.EmailMode == EmailModes.EmailModesEnum.SMTP)
            {
                // Server, port, encryption and credentials are prefilled only when the alias is in
                // SMTP mode; if CreateFromAlias returns null, the host box gets null text and the
                // port shows 25.
                SMTPConfig? config = SMTPConfig.CreateFromAlias(alias, true);
                edtSmtpServer.Text = config?.Host;
                edtSMTPPort.Text = (config?.Port ?? 25).ToString();
                if (config is not null)
                {
                    // Maps the configured mode to its combo position; any mode other than SSL or
                    // TLS selects None at index 0.
                    switch (config.GetSSLMode())
                    {
                        case SMTPSSLModes.SMTPSSLModesEnum.SSL:
                        {
                            cmbSSLMode.SelectedIndex = 1;
                            break;
                        }
                        case SMTPSSLModes.SMTPSSLModesEnum.TLS:
                        {
                            cmbSSLMode.SelectedIndex = 2;
                            break;
                        }
                        default:
                        {
                            cmbSSLMode.SelectedIndex = 0;
                            break;
                        }
                    }

                    // When this changes the checkbox state it raises CheckedChanged, so
                    // OnChangeEnableSMTPAuthentication runs and, if authentication is off, clears
                    // the user and password before the lines below disable them.
                    chkEnableSMTPAuthentication.Checked = config.EnableAuthentication;
                    if (config.EnableAuthentication)
                    {
                        edtSMTPUser.Text = config.UserName;
                        edtSMTPPassword.Text = config.Password;
                    }
                    else
                    {
                        edtSMTPUser.Enabled = false;
                        edtSMTPPassword.Enabled = false;
                    }
                }
            }

            // Bus mode disables all SMTP fields, including the sender account, after they have
            // been filled, so the values stay visible but cannot be edited.
            if (chkUseEmailBus.Checked)
            {
                edtSmtpServer.Enabled = false;
                edtSMTPPort.Enabled = false;
                cmbSSLMode.Enabled = false;
                labelSSLMode.Enabled = false;
                chkEnableSMTPAuthentication.Enabled = false;
                edtSMTPUser.Enabled = false;
                edtSMTPPassword.Enabled = false;
                edtSystemMailAccount.Enabled = false;
            }
        }

        /// <summary>
        /// On send.
        /// </summary>
        private void OnSend(object sender, EventArgs e)
        {
            edtResult.Text = "";
            string lMailServer = edtSmtpServer.Text;
            string lFrom = edtSystemMailAccount.Text;
            string lTo = edtToAddress.Text;
            string lSubject = edtSubject.Text;
            string lBody = edtBody.Text;
            string? lCC = edtCC.Text;
            string? lBCC = edtBCC.Text;
            string result;

            // On the bus path the mail goes to the model source and the method returns, so the
            // port, encryption and authentication fields are never read.
            if (chkUseEmailBus.Checked)
            {
                try
                {
                    ms.SendMail(lMailServer, lFrom, lTo, lSubject, lBody, lCC, lBCC);
                    edtResult.Text = "Email notification has been successfully registered in ALFA_EMAIL_BUS. It will be sent via AlfaServer.\r\n\r\n";
                }
                catch (Exception anException)
                {
                    // If there is no inner exception its message is null, which leaves an empty
                    // line between the two parts.
                    edtResult.Text = anException.Message + "\r\n" + anException.InnerException?.Message + "\r\n\r\n";
                }

                return;
            }

            // result stays empty unless SendMailKitEmail returns, so the finally block appends
            // text only after a successful direct send.
            result = "";
            try
            {
                // CC and BCC text is turned into lists using a comma as the separator.
                AlfaStrArray lCCList = new(lCC, ",");
                AlfaStrArray lBCCList = new(lBCC, ",");

                MimeMessage lMessage = EMailManager.CreateMimeMessage(false, lFrom, lTo, lSubject, lBody, false, lCCList, lBCCList);

                // A blank or whitespace-only port falls back to 25. Otherwise the trimmed text
                // must parse as an int: " 587 " gives 587, while "abc" throws, and the catch shows
                // the translated message in the result box.
                string lPortStr = "25";
                if (!string.IsNullOrEmpty(edtSMTPPort.Text.Trim()))
                {
                    lPortStr = edtSMTPPort.Text.Trim();
                }

                if (!int.TryParse(lPortStr, out int lPortInt))
                {
                    throw new AlfaException(Tr.Translate("Port not valid."));
                }

                // Any index other than 1 or 2, including -1 when nothing is selected, sends with
                // no encryption.
                SMTPSSLModes.SMTPSSLModesEnum lSSLMode = SMTPSSLModes.SMTPSSLModesEnum.None;
                if (cmbSSLMode.SelectedIndex == 1)
                {
                    lSSLMode = SMTPSSLModes.SMTPSSLModesEnum.SSL;
                }
                else if (cmbSSLMode.SelectedIndex == 2)
                {
                    lSSLMode = SMTPSSLModes.SMTPSSLModesEnum.TLS;
                }

                result = EMailManager.SendMailKitEmail(lMessage, lMailServer, lPortInt, lSSLMode, chkEnableSMTPAuthentication.Checked, edtSMTPUser.Text, edtSMTPPassword.Text, ms.Alias.ServerOptions.SendEMailTimeout, null);
                edtResult.Text = "Email notification has been successfully sent\r\n\r\n";
            }
            catch (Exception anException)
            {
                edtResult.Text = anException.Message + "\r\n" + anException.InnerException?.Message + "\r\n\r\n";
            }
            finally
            {
                if (!string.IsNullOrEmpty(result))
                {
                    edtResult.Text += result;
                }
            }
        }

        /// <summary>
        /// On change enable SMTP authentication.
        /// </summary>
        private void OnChangeEnableSMTPAuthentication(object sender, EventArgs e)
        {
            // Unchecking also clears the user and password, so checking the box again starts with
            // empty credentials.
            edtSMTPUser.Enabled = chkEnableSMTPAuthentication.Checked;
            edtSMTPPassword.Enabled = chkEnableSMTPAuthentication.Checked;
            if (!chkEnableSMTPAuthentication.Checked)
            {
                edtSMTPUser.Text = "";
                edtSMTPPassword.Text = "";
            }
        }

        /// <summary>
        /// On change Send to E-Mail Bus.
        /// </summary>
        private void OnChangeUseEmailBus(object sender, EventArgs e)
        {
            // Rebuilds the form from the alias, so in SMTP mode anything typed into the SMTP
            // fields is replaced by the configured values whenever the checkbox changes.
            LoadDefaults();
        }

    }
}
