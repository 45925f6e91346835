/*
 * Queues outgoing email as rows of the ALFA_EMAIL_BUS table and later sends them, recording each
 * row's outcome. The SendMail overloads only register rows through RegisterEmails.
 * SendPendingEmails then reads a batch of pending rows, validates and builds a MimeMessage for
 * each, and sends the survivors either over SMTP via MailKit or through a TeamsManager when the
 * alias enables Graph sending. Every outcome is written back with WriteEmailExecutionEnd.
 * CheckTerminatedEmails closes rows left half-run by a shutdown. Init must be called before
 * sending so the default SMTP configuration, and the Graph manager if needed, exist.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using QuanoLix;
using MailKit.Net.Smtp;
using Microsoft.Security.Application;
using MimeKit;
using MimeKit.Text;


namespace AlfaCore
{
    public class EMailManager
    {
        /// <summary>
        /// Used both as the model class name when creating instances and as the table name in the
        /// hand-built SQL, so the two must stay the same.
        /// </summary>
        public static string EMAIL_CLASS_NAME = "ALFA_EMAIL_BUS";
        /// <summary>
        /// Translated once, when the type is first initialised; it is stored as the execution
        /// message whenever work is cut short while the server is not ready.
        /// </summary>
        public static string SERVER_SHUTDOWN_MSG = Tr.Translate("The execution has been terminated in the context of a server shutdown.");
        protected AlfaModelSource ms;
        /// <summary>
        /// Filled by Init from the alias. SendPendingEmails passes it as the SMTP configuration,
        /// and SendSingleEmail also falls back to it.
        /// </summary>
        private SMTPConfig _smtpServer = null;

        /// <summary>
        /// Only created by Init when SendMailViaMSGraphAPI is on; SendSingleEmailViaMSGraph depends
        /// on it being set.
        /// </summary>
        private TeamsManager _msGraphManager;

        protected LogSubjects LogSubject => LogSubjects.Email;


        public EMailManager(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
        }

        public void Init()
        {
            // Builds the default SMTP settings from the model source's alias; this must happen
            // before SendPendingEmails, which hands this field straight to the send path.
            this._smtpServer = SMTPConfig.CreateFromAlias(ms.Alias, true);

            if (ms.Alias.ServerOptions.SendMailViaMSGraphAPI)
            {
                this._msGraphManager = new TeamsManager(ms);
            }
        }


        /// <summary>
        /// Asks the stored procedure for the references of the rows to process, capped by
        /// SendEMailMaxPerMinute, then loads those rows in one query. Any failure yields an empty
        /// array rather than an exception.
        /// </summary>
        private EMailInfoArray ReadPendingEmails(string internalServerID, string execServer)
        {
            EMailInfoArray vEMailInfoArray = new EMailInfoArray();

            try
            {
                AlfaDataSet vRefEmailDs = null;
                try
                {
                    // A failing stored procedure is logged and treated as "nothing pending", so
                    // the caller simply returns.
                    vRefEmailDs = ms.DB.RunSP_ReadPendingEmails(execServer, internalServerID, ms.Alias.ServerOptions.SendEMailMaxPerMinute);
                }
                catch(Exception ex)
                {
                    LogHelper.WriteError(LogSubject, "RunSP_ReadPendingEmails: " + ex.Message);
                    vRefEmailDs = null;
                }

                if (vRefEmailDs != null && vRefEmailDs.Count > 0)
                {
                    string strFilter = "";
                    // Joins one equality test per reference with OR, each value escaped by
                    // GetSqlString. For two references r1 and r2 the filter reads " REFSTR = 'r1'
                    // OR  REFSTR = 'r2' ".
                    for (int i = 0; i < vRefEmailDs.Count; i++)
                    {
                        AlfaReference vRef = vRefEmailDs.GetReference(i, "REFSTR");
                        if (!string.IsNullOrEmpty(strFilter))
                        {
                            strFilter += " OR ";
                        }

                        strFilter = strFilter + " REFSTR = '" + AlfaSql.GetSqlString(vRef.ToString()) + "' ";
                    }

                    AlfaDataSet vEmailInfoDS = ms.GetDataSetSql("SELECT * FROM ALFA_EMAIL_BUS WHERE (" + strFilter + ")");

                    for (int i = 0; i < vEmailInfoDS.Count; i++)
                    {
                        EMailInfo vEMailInfo = new EMailInfo();
                        // A row that cannot be parsed is still added, marked NOT_VALID with the
                        // parse error. SendPendingEmails will then write its end state instead of
                        // leaving it pending. Each iteration adds exactly one entry, so index i
                        // addresses the entry just added.
                        try
                        {
                            vEMailInfo.ReadFromDataSet(vEmailInfoDS, i);
                            vEMailInfoArray.Add(vEMailInfo);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteError(LogSubject, ex.Message, ex);
                            vEMailInfoArray.Add(vEMailInfo);
                            vEMailInfoArray[i].State = EMailInfo.States.NOT_VALID;
                            vEMailInfoArray[i].ExecutionMessage = ex.Message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubject, ex.Message, ex);
            }

            return vEMailInfoArray;
        }

        /// <summary>
        /// Works in two passes. First every pending row is turned into a message: rows that end in
        /// any state other than EXECUTING get their final state written at once, and only the rest
        /// are queued. Second, the queued messages are sent one by one. A failure in either pass is
        /// logged per row and never stops the loop.
        /// </summary>
        public void SendPendingEmails(string internalServerID, string executingServer)
        {
            EMailInfoArray vEMailInfoArray = ReadPendingEmails(internalServerID, executingServer);

            if (vEMailInfoArray == null || vEMailInfoArray.Count == 0)
                return;

            List<AlfaMailMessage> vAlfaMsgBox = new List<AlfaMailMessage>();

            for (int i = 0; i < vEMailInfoArray.Count; i++)
            {
                try
                {
                    LogHelper.WriteDebug(LogSubject, "WriteEmailExecutionBegin " + vEMailInfoArray[i].Reference.ToString());

                    LogHelper.WriteDebug(LogSubject, "SendPendingEmail " + vEMailInfoArray[i].Reference.ToString());
                    AlfaMailMessage vAlfaMsg = GetPendingEmailData(vEMailInfoArray[i]);

                    // GetPendingEmailData returns null and changes the state on failure, so both
                    // checks are needed before the message is queued.
                    if (vAlfaMsg != null && (vEMailInfoArray[i].State == EMailInfo.States.EXECUTING))
                    {
                        vAlfaMsgBox.Add(vAlfaMsg);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubject, ex.Message, ex);

                    vEMailInfoArray[i].State = EMailInfo.States.NOT_VALID;
                    vEMailInfoArray[i].ExecutionMessage = ex.Message;
                }

                // Rows already failed here never reach the send pass, so this is their only chance
                // to have COMPLETION_TIME and the message recorded.
                if (vEMailInfoArray[i].State != EMailInfo.States.EXECUTING)
                {
                    try {
                        LogHelper.WriteDebug(LogSubject, "WriteEmailExecutionEnd: " + vEMailInfoArray[i].Reference.ToString());

                    WriteEmailExecutionEnd(vEMailInfoArray[i].Reference, vEMailInfoArray[i].State, vEMailInfoArray[i].ExecutionMessage);

                    } catch (Exception ex)
                    {
                        LogHelper.WriteError(LogSubject, "WriteEmailExecutionEnd: " + ex.Message, ex);
                    }

                }
            }

            for (int i = 0; i < vAlfaMsgBox.Count; i++)
            {
                try
                {
                    // SendAlfaMailMessage writes the end state itself, including on errors it
                    // catches, so this catch only logs.
                    SendAlfaMailMessage(this._smtpServer, vAlfaMsgBox[i]);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubject, "SendAlfaMailMessage: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Marks as forcefully terminated every row of this server GUID that has started
        /// (EXECUTION_TIME set) but never completed, stamping the shutdown message and the
        /// database's current time. On startup the filter covers rows left by any executing server
        /// under this GUID; otherwise only rows of the given executing server are affected.
        /// </summary>
        public void CheckTerminatedEmails(string internalServerID, string executingServer, bool bOnStartup = false)
        {
            LogHelper.WriteDebug(LogSubject, "CheckTerminatedEmails");
            string vTerminatedText = SERVER_SHUTDOWN_MSG;
            try
            {
                string strSql = $@"UPDATE {EMAIL_CLASS_NAME} SET STATE = '{EMailInfo.States.EXECUTION_FORCEFULLY_TERMINATED}', 
												EXECUTION_MESSAGE = '{AlfaSql.GetSqlString(vTerminatedText)}',
												COMPLETION_TIME = {AlfaSql.GetDbDateTime(ms.DB.DriverType)}
												WHERE COMPLETION_TIME IS NULL AND EXECUTION_TIME IS NOT NULL AND ALFASERVER_GUID ='{AlfaSql.GetSqlString(internalServerID)}' ";

                if (!bOnStartup)
                {
                    strSql += " AND EXECUTING_SERVER = '" + AlfaSql.GetSqlString(executingServer) + "' ";
                }

                ms.DB.ExecuteSql(strSql);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubject, "CheckTerminatedEmails: " + ex.Message);
            }
        }

        public void WriteEmailExecutionBegin(AlfaReference aRef, EMailInfo.States aState)
        {
            try
            {
                // Sets the start time and state for one row. Rows already forcefully terminated
                // are left alone, so a late call cannot revive them.
                string strSql = $@"UPDATE {EMAIL_CLASS_NAME} SET EXECUTION_TIME = {AlfaSql.GetDbDateTime(ms.DB.DriverType)},
														 STATE = '{aState}'
														  WHERE REFSTR = {aRef.ToSqlString()} AND STATE != '{EMailInfo.States.EXECUTION_FORCEFULLY_TERMINATED}' ";
                ms.DB.ExecuteSql(strSql);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubject, "EMailManager.WriteEmailExecutionBegin: " + ex.Message);
            }
        }

        /// <summary>
        /// Records completion time, message and final state for one row; database errors are
        /// logged, not thrown. A null message is stored as an empty string.
        /// </summary>
        public void WriteEmailExecutionEnd(AlfaReference aRef, EMailInfo.States aState, string aMessage)
        {
            if (aMessage == null)
            {
                aMessage = "";
            }

            try
            {
                // While the server is not ready, any outcome other than FINISHED is rewritten as a
                // forced termination with the shutdown text. For example, an EXECUTION_ERROR
                // arriving during shutdown is stored as EXECUTION_FORCEFULLY_TERMINATED.
                if (!AlfaServer.IsServerReady)
                    if (aState != EMailInfo.States.FINISHED)
                    {
                        aState = EMailInfo.States.EXECUTION_FORCEFULLY_TERMINATED;
                        aMessage = SERVER_SHUTDOWN_MSG;
                    }

                // The STATE condition keeps a row that CheckTerminatedEmails has already closed
                // from being overwritten by a result that arrives later.
                string strSql = $@"UPDATE {EMAIL_CLASS_NAME} SET COMPLETION_TIME = {AlfaSql.GetDbDateTime(ms.DB.DriverType)}, 
										  EXECUTION_MESSAGE = '{AlfaSql.GetSqlString(aMessage)}',
										  STATE = '{aState}'
										  WHERE REFSTR = {aRef.ToSqlString()} AND STATE != '{EMailInfo.States.EXECUTION_FORCEFULLY_TERMINATED}'";
                ms.DB.ExecuteSql(strSql);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubject, "EMailManager.WriteEmailExecutionEnd: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads a single row by reference and returns null when no row matches. Only the first row
        /// of the result is read.
        /// </summary>
        public EMailInfo ReadEmail(AlfaReference aRef)
        {
            string strSql = $" SELECT * FROM {EMAIL_CLASS_NAME} WHERE REFSTR ='{AlfaSql.GetSqlString(aRef.ToString())}'";



            AlfaDataSet vEmailDs = ms.GetDataSet(strSql);

            if (AlfaDataSet.IsNullOrEmpty(vEmailDs))
            {
                return null;
            }

            // Maps the row reference to the REFSTR column before the row is read into the
            // EMailInfo.
            vEmailDs.SetRowReferenceFromColumn("REFSTR");
            EMailInfo vEmail = new EMailInfo();
            vEmail.ReadFromDataSet(vEmailDs, 0);
            return vEmail;
        }

        /// <summary>
        /// Wraps one email in an array so single and bulk registration share the same insert path.
        /// </summary>
        static private void RegisterEmail(AlfaModelSource ms, EMailInfo email)
        {
            EMailInfoArray vEMailInfoArray = new EMailInfoArray();
            vEMailInfoArray.Add(email);
            RegisterEmails(ms, vEMailInfoArray);
        }

        /// <summary>
        /// Turns each non-null EMailInfo into an instance of the email class with a reserved id,
        /// stamps it with the database's current time, and inserts the instances in batches. Null
        /// entries are skipped and a null array does nothing.
        /// </summary>
        static private void RegisterEmails(AlfaModelSource ms, EMailInfoArray emailArray)
        {
            if (emailArray == null)
                return;

            AlfaClass vClass = ms.FindClassByName(EMailManager.EMAIL_CLASS_NAME);
            AlfaInstArray vInstArray = new AlfaInstArray();

            string vEmailOption = "";
            bool bOptionsLoad = false;
            DateTime vCurrentDateTime = AlfaSql.GetCurrentDbDateTime_AsDateTime(ms);

            // Ids are reserved for the full array count, nulls included, and are handed out
            // consecutively only to the non-null entries.
            long vNewId = ms.ReserveInstanceId(vClass, emailArray.Count);
            try
            {
                for (int i = 0; i < emailArray.Count; i++)
                {
                    if (emailArray[i] != null)
                    {
                        // Override settings are read only from the first non-null email; every
                        // later email receives a copy of that EmailOptions text instead of reading
                        // its own.
                        if (!bOptionsLoad)
                        {
                            // To have better performance 
                            emailArray[i].ReadOverridenSettings(ms, true);
                            vEmailOption = emailArray[i].EmailOptions; // All jobs have to have the options configured for the job.
                            bOptionsLoad = true;

                        }
                        else
                            emailArray[i].EmailOptions = vEmailOption;

                        AlfaInstance vInstance = vClass.CreateInstance(vNewId);

                        emailArray[i].OccurrenceTime = vCurrentDateTime;
                        emailArray[i].PutIntoInstance(ms, vInstance);
                        if (vInstance != null)
                            vInstArray.Add(vInstance);

                        vNewId++;
                    }
                }
            }
            finally
            {
                // Runs in finally, so instances built before an exception in the loop are still
                // inserted before the exception propagates.
                if (vInstArray.Count > 0)
                {
                    // Commits each batch only when no outer transaction is open; inside one, the
                    // caller's transaction decides the outcome.
                    bool bCommit = true;
                    if (ms.DB != null)
                        bCommit = !ms.DB.IsInTransaction;
                    int vBatchSize = 500;
                    AlfaInstArray vInstanceBach = new AlfaInstArray();
                    int vIndex = 0;
                    // Inserts in chunks of 500: for 1200 instances the calls carry 500, 500 and
                    // then the remaining 200 after the loop.
                    while (vIndex < vInstArray.Count)
                    {
                        vInstanceBach.Add(vInstArray[vIndex++]);
                        if (vInstanceBach.Count >= vBatchSize)
                        {
                            ms.InsertInstancesIntoDatabase(vInstanceBach, bCommit);
                            vInstanceBach.Clear();
                        }
                    }

                    if (vInstanceBach.Count > 0)
                    {
                        ms.InsertInstancesIntoDatabase(vInstanceBach, bCommit);
                    }
                    vInstArray.Clear();
                }
            }
        }

        /// <summary>
        /// Builds an EMailInfo from separate fields, splitting the CC and BCC strings on ";", and
        /// registers it. Nothing is sent here; sending happens later in SendPendingEmails. The SMTP
        /// server argument plays no part in registration.
        /// </summary>
        public void SendMail(string aSmtpServer, string aFrom, string aTo, string aSubject, string aBody, string aCC, string aBCC, bool bBodyHtml)
        {
            EMailInfo info = new EMailInfo();

            info.FromEMail = aFrom;

            info.ToEMail = aTo;
            info.Subject = aSubject;
            info.Body = aBody;
            info.CcEMails = new AlfaStrArray(aCC, ";");
            info.BccEMails = new AlfaStrArray(aBCC, ";");
            info.IsHtml = bBodyHtml;

            SendMail(aSmtpServer, info);
        }

        public void SendMail(string aSmtpServer, EMailInfo info)
        {
            // Register Email
            RegisterEmail(ms, info);
        }

        public void SendMail(string aSmtpServer, EMailInfoArray emails)
        {
            // Register Email
            RegisterEmails(ms, emails);
        }

        /// <summary>
        /// Resolves the final sender and recipient and returns true when a test account has
        /// replaced the recipient. Sender rules: a blank sender takes the failover account, and a
        /// non-blank system account then overrides the sender in every case. A non-blank test
        /// account replaces the recipient. Per-email JSON options are used when present and valid;
        /// otherwise the alias server options apply. Throws when the resolved receiver or sender is
        /// not a valid address.
        /// </summary>
        public bool ValidateEmailData(ref EMailInfo email)
        {
            bool ret = false;
            String fromEmail = email.FromEMail;
            String toEmail = email.ToEMail;
            bool bAccOptSettings = false;

            if (!string.IsNullOrEmpty(email.EmailOptions))
            {
                Dictionary<string, string> options = null;

                try
                {
                    // The JSON must contain all three override keys. If any one is missing the
                    // exception is caught and logged, bAccOptSettings stays false, and the alias
                    // settings are used instead.
                    if (JsonUtils.DeserializeObject(email.EmailOptions, out options, false))
                    {
                        string vOptTestMail = "";
                        string vOptSystemMailAccount = "";
                        string vOptFailOverMail = "";
                        if (!options.TryGetValue(AlfaServerOptions_PropsToOverride.SystemMailAccount.ToString(), out vOptSystemMailAccount))
                        {
                            throw new AlfaCoreException(Tr.Translate("Invalid Email Option Overrides"));
                        }
                        if (!options.TryGetValue(AlfaServerOptions_PropsToOverride.FailoverMailAccount.ToString(), out vOptFailOverMail))
                        {
                            throw new AlfaCoreException(Tr.Translate("Invalid Email Option Overrides"));
                        }
                        if (!options.TryGetValue(AlfaServerOptions_PropsToOverride.TestMailAccount.ToString(), out vOptTestMail))
                        {
                            throw new AlfaCoreException(Tr.Translate("Invalid Email Option Overrides"));
                        }
                        // Example: sender empty, failover "f", system "" gives sender "f". With
                        // system "s" the sender becomes "s" whatever it was before.
                        if (string.IsNullOrWhiteSpace(fromEmail) && vOptFailOverMail != "")
                        {
                            fromEmail = vOptFailOverMail;
                        }
                        if (!string.IsNullOrWhiteSpace(vOptSystemMailAccount))
                        {
                            fromEmail = vOptSystemMailAccount;
                        }
                        if (!string.IsNullOrWhiteSpace(vOptTestMail))
                        {
                            toEmail = vOptTestMail;
                            ret = true;
                        }
                        bAccOptSettings = true;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubject, "EmailManager.ValidateEmailData", ex);
                }
            }

            if (!bAccOptSettings && ms.Alias != null)
            {
                if (string.IsNullOrWhiteSpace(fromEmail) && ms.Alias.ServerOptions.FailoverMailAccount != "")
                {
                    fromEmail = ms.Alias.ServerOptions.FailoverMailAccount;
                }
                if (!string.IsNullOrWhiteSpace(ms.Alias.ServerOptions.SystemMailAccount))
                {
                    fromEmail = ms.Alias.ServerOptions.SystemMailAccount;
                }
                if (!string.IsNullOrWhiteSpace(ms.Alias.ServerOptions.TestMailAccount))
                {
                    toEmail = ms.Alias.ServerOptions.TestMailAccount;
                    ret = true;
                }
            }

            EmailAddressValidationAttribute validator = new EmailAddressValidationAttribute();

            if (string.IsNullOrEmpty(toEmail) || !validator.IsValid(toEmail))
            {
                throw new AlfaCoreException(Tr.Translate("Receiver email not valid"));

            }
            if (string.IsNullOrEmpty(fromEmail) || !validator.IsValid(fromEmail))
            {
                throw new AlfaCoreException(Tr.Translate("Sender email not valid"));
            }
            // Bad CC or BCC entries are only written to the debug log; unlike the sender and
            // receiver, they do not stop the email.
            if (!string.IsNullOrWhiteSpace(email.CcEMails.ToString()))
            {
                AlfaStrArray ArCCEmail = email.CcEMails;
                for (int i = 0; i < ArCCEmail.Count; i++)
                {
                    if (string.IsNullOrEmpty(ArCCEmail[i]) || !validator.IsValid(ArCCEmail[i]))
                    {
                        LogHelper.WriteDebug(LogSubject, "ValidateEmailData " + Tr.Translate("CC email not valid."));
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(email.BccEMails.ToString()))
            {
                AlfaStrArray ArBCCEmail = email.BccEMails;
                for (int i = 0; i < ArBCCEmail.Count; i++)
                {
                    if (string.IsNullOrEmpty(ArBCCEmail[i]) || !validator.IsValid(ArBCCEmail[i]))
                    {
                        LogHelper.WriteDebug(LogSubject, "ValidateEmailData " + Tr.Translate("BCC email not valid."));
                    }
                }
            }

            // Writes the resolved addresses back onto the EMailInfo object, which is what
            // GetPendingEmailData reads next.
            email.FromEMail = fromEmail;
            email.ToEMail = toEmail;

            return ret;
        }
        /// <summary>
        /// Validates one pending email and builds its message, returning null on any failure. In
        /// that case the email's State and ExecutionMessage are set for the caller: NOT_VALID when
        /// validation threw, EXECUTION_ERROR when building the message failed.
        /// </summary>
        private AlfaMailMessage GetPendingEmailData(EMailInfo email)
        {
            AlfaMailMessage vAlfaMessage = null;

            bool bNotValidMsg = false;
            try
            {
                bool bTestMail = false;
                try
                {
                    // The return value marks a test mail, which makes CreateMimeMessage leave out
                    // CC and BCC.
                    bTestMail = ValidateEmailData(ref email);
                }
                catch (Exception)
                {
                    // The flag records that the failure came from the email data, then the rethrow
                    // sends control to the outer handler that assigns the state.
                    bNotValidMsg = true;
                    throw;
                }

                String fromEmail = email.FromEMail;
                String toEmail = email.ToEMail;

                MimeMessage vMimeMessage = CreateMimeMessage(bTestMail, fromEmail, toEmail, email.Subject, email.Body, email.IsHtml, email.CcEMails, email.BccEMails);

                vAlfaMessage = new AlfaMailMessage();
                vAlfaMessage.Message = vMimeMessage;
                vAlfaMessage.Refstr = email.Reference;

            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubject, ex.Message, ex);

                // Se apunta el mensaje que ha arrojado la excepción.
                email.ExecutionMessage = ex.Message;

                // Log del Servidor.
                if (ms.Context.LogWriter != null)
                {
                    ms.Context.LogWriter.WriteError(Tr.Translate("An error has occurred processing the email: ") + ex.Message);
                }

                // El estado de ejecución depende si es un error de datos del email 
                // o un error de código de la instancia.
                if (!bNotValidMsg)
                {
                    email.State = EMailInfo.States.EXECUTION_ERROR;
                }
                else
                {
                    email.State = EMailInfo.States.NOT_VALID;
                }

            }

            return vAlfaMessage;

        }


        /// <summary>
        /// Builds a MimeMessage in which each mailbox uses its address as its display name. HTML
        /// bodies are sanitized, and plain text is left untouched.
        /// </summary>
        static public MimeMessage CreateMimeMessage(bool bTestMail, String fromAccount, String toAccount, String subject, String body, bool bIsHtml, AlfaStrArray ccEMails, AlfaStrArray bccEMails)
        {
            MimeMessage vMimeMessage = new MimeMessage();

            vMimeMessage.From.Add(new MailboxAddress(fromAccount, fromAccount));

            // Recipients are split on "," and then on ";", and each piece is trimmed. For example,
            // "a@x; b@y,c@z" yields three To addresses.
            foreach (String vategoryItem in new AlfaStrArray(toAccount, ","))
            {
                foreach (String vToItemRef in new AlfaStrArray(vategoryItem, ";"))
                {
                    vMimeMessage.To.Add(new MailboxAddress(vToItemRef.Trim(), vToItemRef.Trim()));
                }
            }

            vMimeMessage.Subject = subject;

            MimeKit.Text.TextFormat format = MimeKit.Text.TextFormat.Plain;
            if (bIsHtml)
            {
                format = MimeKit.Text.TextFormat.Html;
                body = SanitizeText(body, bIsHtml);
            }

            vMimeMessage.Body = new TextPart(format)
            {
                Text = body,
            };

            // CC and BCC are dropped for test mail so that only the test account receives the
            // message.
            if (!bTestMail)
            {
                if (!string.IsNullOrWhiteSpace(ccEMails.ToString()))
                {
                    AlfaStrArray arCCEmail = ccEMails;
                    for (int i = 0; i < arCCEmail.Count; i++)
                    {
                        // Each stored CC or BCC entry may itself hold several addresses separated
                        // by ";", so it is split again.
                        foreach (String vCCItemRef in new AlfaStrArray(arCCEmail[i], ";"))
                        {
                            vMimeMessage.Cc.Add(new MailboxAddress(vCCItemRef.Trim(), vCCItemRef.Trim()));
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(bccEMails.ToString()))
                {
                    AlfaStrArray ArBCCEmail = bccEMails;
                    for (int i = 0; i < ArBCCEmail.Count; i++)
                    {
                        foreach (String vBCCItemRef in new AlfaStrArray(ArBCCEmail[i], ";"))
                        {
                            vMimeMessage.Bcc.Add(new MailboxAddress(vBCCItemRef.Trim(), vBCCItemRef.Trim()));
                        }
                    }
                }
            }

            return vMimeMessage;
        }

        /// <summary>
        /// Runs the text through the AntiXSS HTML fragment sanitizer while keeping the original
        /// line breaks. Each newline is swapped for a random GUID token before sanitizing and
        /// restored afterwards. Newlines that the sanitizer itself adds are stripped, so only the
        /// input's own breaks survive.
        /// </summary>
        static private string SanitizeText(string inText, bool isHtml)
        {
            String outText = inText;
            // NewLine scape
            string scapeNewLine = Guid.NewGuid().ToString();
            string sAppParenthesis = Guid.NewGuid().ToString();

            outText = outText.Replace(Environment.NewLine, scapeNewLine);
            // For non-HTML input, ampersands are hidden behind a second token so the sanitizer
            // cannot encode them; they are put back after sanitizing.
            if (!isHtml)
                outText = outText.Replace("&", sAppParenthesis);

            outText = Sanitizer.GetSafeHtmlFragment(outText);

            outText = outText.Replace(Environment.NewLine, "");
            outText = outText.Replace(scapeNewLine, Environment.NewLine);
            if (!isHtml)
                outText = outText.Replace(sAppParenthesis, "&");

            return outText;
        }

        /// <summary>
        /// Sends one prepared message over SMTP or the Graph API, as the alias option selects, and
        /// always ends by writing an end state for its reference. Thread aborts and cancellations
        /// are recorded as forced terminations, using the shutdown text when the server is not
        /// ready. Any other exception is recorded as EXECUTION_ERROR.
        /// </summary>
        private void SendAlfaMailMessage(SMTPConfig smtpServer, AlfaMailMessage mail)
        {
            MimeMessage vMineMessage = mail.Message;
            AlfaReference vRef = mail.Refstr;
            try
            {
                EMailInfo.Result vResult = null;
                if (!ms.Alias.ServerOptions.SendMailViaMSGraphAPI)
                {
                    vResult = SendSingleEmail(smtpServer, vMineMessage, vRef);
                }
                else
                {
                    vResult = SendSingleEmailViaMSGraph(vMineMessage, vRef);
                }

                // Both send helpers catch their own errors and return a Result, so the FINISHED or
                // ERROR state is written from here.
                WriteEmailExecutionEnd(vResult.Refstr, vResult.State, vResult.Message);
            }
            catch (ThreadAbortException tae)
            {
                LogHelper.WriteError(LogSubject, "SendMail was aborted " + tae.Message);
                string strMessage = Tr.Translate("The execution has been terminated");
                if (!AlfaServer.IsServerReady)
                    strMessage = SERVER_SHUTDOWN_MSG;

                WriteEmailExecutionEnd(vRef, EMailInfo.States.EXECUTION_FORCEFULLY_TERMINATED, strMessage);
            }
            catch (OperationCanceledException ioe)
            {
                LogHelper.WriteError(LogSubject, "SendMail was canceled " + ioe.Message);
                string strMessage = Tr.Translate("The execution has been terminated");
                if (!AlfaServer.IsServerReady)
                    strMessage = SERVER_SHUTDOWN_MSG;
                WriteEmailExecutionEnd(vRef, EMailInfo.States.EXECUTION_FORCEFULLY_TERMINATED, strMessage);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubject, "SendMail " + ex.Message, ex);
                WriteEmailExecutionEnd(vRef, EMailInfo.States.EXECUTION_ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Starts from a FINISHED result and switches it to ERROR, with the exception text
        /// appended, if the Graph send throws. The exception is never rethrown.
        /// </summary>
        private EMailInfo.Result SendSingleEmailViaMSGraph(MimeMessage message, AlfaReference aRef)
        {
            EMailInfo.Result result = new EMailInfo.Result
            {
                Refstr = aRef,
                State = EMailInfo.States.FINISHED,
                Message = Tr.Translate("Email processed.")
            };

            try
            {
                _msGraphManager.SendMailViaMSGraph(message, "");
            }
            catch (Exception ex)
            {
                string sMessage = Tr.Translate("An error has occurred sending the email.");
                result.State = EMailInfo.States.ERROR;
                result.Message = sMessage + "\n" + Tr.Translate("Exception Message") + ": '" + ex.Message + "'";
                LogHelper.WriteError(LogSubject, ex.Message, ex);
            }

            return result;
        }

        /// <summary>
        /// Formats the SSL parameters MailKit negotiated on an open connection into a multi-line
        /// diagnostic text.
        /// </summary>
        static public String PrintSslConnectionInfo(SmtpClient client, String host)
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.AppendLine(string.Format(Tr.Translate("Negotiated the following SSL options with {0}:"), host));
            strBuilder.AppendLine(string.Format(Tr.Translate(" - Protocol Version: {0}"), client.SslProtocol));
            strBuilder.AppendLine(string.Format(Tr.Translate(" - Cipher Algorithm: {0}"), client.SslCipherAlgorithm));
            strBuilder.AppendLine(string.Format(Tr.Translate(" - Cipher Strength: {0}"), client.SslCipherStrength));
            strBuilder.AppendLine(string.Format(Tr.Translate(" - Hash Algorithm: {0}"), client.SslHashAlgorithm));
            strBuilder.AppendLine(string.Format(Tr.Translate(" - Hash Strength: {0}"), client.SslHashStrength));
            strBuilder.AppendLine(string.Format(Tr.Translate(" - Key-Exchange Algorithm: {0}"), client.SslKeyExchangeAlgorithm));
            strBuilder.AppendLine(string.Format(Tr.Translate(" - Key-Exchange Strength: {0}"), client.SslKeyExchangeStrength));

            return strBuilder.ToString();
        }

        /// <summary>
        /// Lists, one line per supported feature, the capabilities the connected server advertised:
        /// authentication mechanisms, size limit, DSN, 8-bit and binary MIME, and UTF-8 headers.
        /// </summary>
        static public String PrintCapabilities(SmtpClient client)
        {
            StringBuilder strBuilder = new StringBuilder();

            if (client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
            {
                string mechanisms = string.Join(", ", client.AuthenticationMechanisms);
                strBuilder.AppendLine(string.Format(Tr.Translate("The SMTP server supports the following SASL mechanisms: {0}"), mechanisms));
            }

            if (client.Capabilities.HasFlag(SmtpCapabilities.Size))
            {
                strBuilder.AppendLine(string.Format(Tr.Translate("The SMTP server has a size restriction on messages: {0}."), client.MaxSize));
            }

            if (client.Capabilities.HasFlag(SmtpCapabilities.Dsn))
            {
                strBuilder.AppendLine(Tr.Translate("The SMTP server supports delivery-status notifications."));
            }

            if (client.Capabilities.HasFlag(SmtpCapabilities.EightBitMime))
            {
                strBuilder.AppendLine(Tr.Translate("The SMTP server supports Content-Transfer-Encoding: 8bit"));
            }

            if (client.Capabilities.HasFlag(SmtpCapabilities.BinaryMime))
            {
                strBuilder.AppendLine(Tr.Translate("The SMTP server supports Content-Transfer-Encoding: binary"));
            }

            if (client.Capabilities.HasFlag(SmtpCapabilities.UTF8))
            {
                strBuilder.AppendLine(Tr.Translate("The SMTP server supports UTF-8 in message headers."));
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Opens a MailKit connection, authenticates when asked, sends the message, and returns the
        /// capability and SSL text gathered on the way. Authentication and send failures are
        /// rethrown as plain exceptions with translated messages. The client is disposed by the
        /// using block on every path.
        /// </summary>
        static public String SendMailKitEmail(MimeMessage message, string smtpHost, int port, SMTPSSLModes.SMTPSSLModesEnum sslMode, bool bEnableAuthentication, string userName, string password, int mailTimeout, string testMailLogName = null)
        {
            string strCapabilities = "";
            if (String.IsNullOrEmpty(smtpHost))
            {
                throw new Exception(Tr.Translate("SMTP Host not defined."));
            }

            using (var client = new SmtpClient())
            {
                client.ServerCertificateValidationCallback = SslCertificateValidationCallback;
                var secureSocketOptions = MailKit.Security.SecureSocketOptions.None;

                // SSL maps to TLS on connect and TLS maps to STARTTLS; any other mode connects
                // without encryption.
                if (sslMode == SMTPSSLModes.SMTPSSLModesEnum.SSL)
                {
                    secureSocketOptions = MailKit.Security.SecureSocketOptions.SslOnConnect;
                }
                else if (sslMode == SMTPSSLModes.SMTPSSLModesEnum.TLS)
                {
                    secureSocketOptions = MailKit.Security.SecureSocketOptions.StartTls;
                }

                client.Connect(smtpHost, port, secureSocketOptions);

                // If NetworkCredentials were specified, set them to the Credentials.
                if (bEnableAuthentication)
                {
                    try
                    {
                        client.Authenticate(userName, password);
                    }
                    catch (MailKit.Security.AuthenticationException)
                    {
                        throw new Exception(Tr.Translate("Invalid user name or password."));
                    }
                    catch (MailKit.Net.Smtp.SmtpCommandException ex)
                    {
                        throw new Exception(string.Format(Tr.Translate("Error trying to authenticate: {0}\tStatusCode: {1}"), ex.Message, ex.StatusCode));
                    }
                    catch (MailKit.Net.Smtp.SmtpProtocolException ex)
                    {
                        throw new Exception(string.Format(Tr.Translate("Protocol error while trying to authenticate: {0}"), ex.Message));
                    }
                }

                // The timeout is applied only after connecting and authenticating, and only for
                // positive values, so those first steps use the client's default.
                if (mailTimeout > 0)
                {
                    client.Timeout = mailTimeout;
                }

                strCapabilities = PrintCapabilities(client);

                // SSL details are appended only when an encrypted mode was requested.
                if (sslMode != SMTPSSLModes.SMTPSSLModesEnum.None)
                {
                    strCapabilities += "\r\n" + PrintSslConnectionInfo(client, smtpHost);
                }

                try
                {
                    client.Send(message);
                }
                catch (MailKit.Net.Smtp.SmtpCommandException ex)
                {
                    string strError = string.Format(Tr.Translate("Error sending message: {0}\tStatusCode: {1}"), ex.Message, ex.StatusCode);

                    // Only recipient, sender and message rejections get an extra detail; other
                    // error codes keep the base text.
                    switch (ex.ErrorCode)
                    {
                        case MailKit.Net.Smtp.SmtpErrorCode.RecipientNotAccepted:
                            strError += string.Format(Tr.Translate("\tRecipient not accepted: {0}"), ex.Mailbox);
                            break;
                        case MailKit.Net.Smtp.SmtpErrorCode.SenderNotAccepted:
                            strError += string.Format(Tr.Translate("\tSender not accepted: {0}"), ex.Mailbox);
                            break;
                        case MailKit.Net.Smtp.SmtpErrorCode.MessageNotAccepted:
                            strError += Tr.Translate("\tMessage not accepted.");
                            break;
                    }

                    throw new Exception(strError);
                }
                catch (MailKit.Net.Smtp.SmtpProtocolException ex)
                {
                    throw new Exception(string.Format(Tr.Translate("Protocol error while sending message: {0}"), ex.Message));
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return strCapabilities;
        }


        /// <summary>
        /// Starts from a FINISHED result and switches it to ERROR if anything throws. When the
        /// given configuration has no host but the default one does, the default is used. Missing
        /// values fall back to port 25, no SSL and no authentication. A null host makes
        /// SendMailKitEmail throw, which is recorded here as an error.
        /// </summary>
        private EMailInfo.Result SendSingleEmail(SMTPConfig smtpServerConfig, MimeMessage message, AlfaReference aRef)
        {
            EMailInfo.Result result = new EMailInfo.Result();

            result.Refstr = aRef;
            result.State = EMailInfo.States.FINISHED;
            result.Message = Tr.Translate("Email processed.");

            try
            {
                var smtpServer = smtpServerConfig?.Host;
                var defaultSmtpServer = this._smtpServer?.Host;
                var smtpServerConfigToUse = smtpServerConfig;
                if (smtpServer == null && defaultSmtpServer != null)
                {
                    smtpServerConfigToUse = this._smtpServer;
                }

                var sslMode = SMTPSSLModes.SMTPSSLModesEnum.None;
                if (smtpServerConfigToUse != null)
                {
                    sslMode = smtpServerConfigToUse.GetSSLMode();
                }

                SendMailKitEmail(
                    message,
                    smtpServerConfigToUse?.Host,
                    smtpServerConfigToUse?.Port ?? 25,
                    sslMode,
                    smtpServerConfigToUse?.EnableAuthentication ?? false,
                    smtpServerConfigToUse?.UserName,
                    smtpServerConfigToUse?.Password,
                    this.ms.Alias.ServerOptions.SendEMailTimeout);
            }
            catch (Exception ex)
            {
                string sMessage = Tr.Translate("An error has occurred sending the email.");

                // Authentication and send command errors are already rewrapped by
                // SendMailKitEmail, so they take the general branch, with their status code inside
                // the message text.
                if (ex is SmtpCommandException smtpEx)
                {
                    sMessage = sMessage + "\n" + "SmtpCommandException " + Tr.Translate("Exception Message") + ": '" + ex.Message + "'";
                    sMessage = sMessage + " " + Tr.Translate("Status Code") + ": " + smtpEx.StatusCode.ToString();
                }
                else
                {
                    sMessage = sMessage + "\n" + Tr.Translate("Exception Message") + ": '" + ex.Message + "'";
                }

                result.State = EMailInfo.States.ERROR;
                result.Message = sMessage;
                LogHelper.WriteError(LogSubject, ex.Message, ex);
            }
            return result;
        }


        /// <summary>
        /// Accepts the server certificate only when there are no policy errors. A missing
        /// certificate or a name mismatch is logged and rejected. Any other error collects, for
        /// each chain element that has a status, its subject and status lines into one log entry,
        /// and also rejects.
        /// </summary>
        static public bool SslCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // There were no SSL policy errors.
                return true;
            }

            string host = (string)sender;

            // Check if the server's certificate was received.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
            {
                LogHelper.WriteError(LogSubjects.Email, string.Format(Tr.Translate("The SSL certificate was not available for {0}"), host));
                return false;
            }

            // Check if the server's certificate's common name matches the server we're attempting to connect to.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
            {
                var cert2 = certificate as X509Certificate2;
                // Uses the simple name when an X509Certificate2 is available, otherwise the raw
                // subject, so the log shows which name the certificate carried.
                var cn = cert2 != null ? cert2.GetNameInfo(X509NameType.SimpleName, false) : certificate.Subject;
                LogHelper.WriteError(LogSubjects.Email, string.Format(Tr.Translate("The Common Name for the SSL certificate did not match {0}. Instead, it was {1}."), host, cn));
                return false;
            }

            // An untrusted root cerificate chain error occurred.
            string strErrorText = Tr.Translate("The SSL certificate for the server could not be validated for the following reasons: {0}");

            foreach (X509ChainElement certStatus in chain.ChainElements)
            {
                if (certStatus.ChainElementStatus.Length > 0)
                {
                    strErrorText = strErrorText + "\r\n - " + certStatus.Certificate.Subject;

                    foreach (X509ChainStatus vChainStatus in certStatus.ChainElementStatus)
                    {
                        strErrorText = strErrorText + "\r\n\t - " + vChainStatus.StatusInformation;
                    }
                }
            }

            LogHelper.WriteError(LogSubjects.Email, strErrorText);
            return false;
        }
    }
}
