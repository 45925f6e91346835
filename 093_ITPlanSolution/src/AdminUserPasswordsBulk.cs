/*
 * Regenerates or clears the passwords of many users at once, working in batches. ExecuteOperation
 * opens a dedicated connection, reads the password options and builds empty work tables shaped
 * like the login detail, recent password and email tables, plus a table of chosen user references
 * when a list was given. It then runs ResetAllUserPasswords, or prepares two mail templates and
 * runs RegenerateUserPasswords. Those methods page through users by descending ALFA_INSTID, queue
 * INSERT statements in the shared commands list and flush them into the work tables every 500
 * users, tagging each row with a chunk number. UpdateFromTmpTables then merges each flushed chunk
 * into the real tables, and the work table names are handed out through TmpTablesToRemove rather
 * than dropped here.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
   /// <summary>
   /// Holds the state for one bulk run: option values read at the start, the queued SQL and emails,
   /// and the chunk counters. It is meant to be driven through ExecuteOperation, which sets up the
   /// connection and work tables the other public methods use.
   /// </summary>
   public class AdminUserPasswordsBulk
   {
      #region Private data

      /// <summary>
      /// Set from the RandomPasswordPerBlock server option in ExecuteOperation. When true,
      /// GetPassword draws from a shared pool of generated passwords, and each mail template is
      /// converted once with placeholders that get replaced per user.
      /// </summary>
      private bool bReuseRegeneratedPasswords;

      #endregion

      #region AdminUserPasswords Class Members

      AlfaServerExecutable serverExecutable;
      IAlfaContext Cntx;
      AlfaModelSource ms;
      /// <summary>
      /// Pool of generated passwords, filled only while bReuseRegeneratedPasswords is true and
      /// capped in practice at numPregeneratedRandomPasswords entries.
      /// </summary>
      private List<PasswordData> passwords = new List<PasswordData>();

      /// <summary>
      /// Picks pool entries in GetPassword. Its seed is the current tick count cast to int.
      /// </summary>
      private Random ran = new Random((int)DateTime.Now.Ticks);
      /// <summary>
      /// Pool size at which GetPassword stops generating and starts reusing. With 1,200 users and
      /// the reuse option on, the first 500 get fresh passwords, and each of the other 700 gets one
      /// of those 500 at random.
      /// </summary>
      private int numPregeneratedRandomPasswords = 500;

      /// <summary>
      /// When null or empty, every matching user is processed. Otherwise CreateTmpTables copies
      /// these references into TMP_USER_REFS_TABLE, and the queries join against it.
      /// </summary>
      public List<string> userRefs; // list of references. If notempty, users are limitted to these references.

      /// <summary>
      /// Filled in ExecuteOperation's finally block with the work tables this run may have created.
      /// Nothing in this class drops them.
      /// </summary>
      public AlfaStrArray TmpTablesToRemove { get; set; } = new AlfaStrArray();

      /// <summary>
      /// Guards RegisterEmailsCommand so the overridden mail settings are read from the first
      /// queued email only, once per instance.
      /// </summary>
      bool bOverridenInitialized;
      /// <summary>
      /// Copied from EnforcePasswordCriteria in ExecuteOperation. Together with recentPwd &gt; 0,
      /// it decides whether the recent password work table is created, filled, merged and listed
      /// for removal.
      /// </summary>
      bool bEnforcePwd;
      /// <summary>
      /// Number of recent passwords kept per user, read from RecentPasswordsNumber. It stays -1
      /// until ExecuteOperation runs, and the recent password steps run only when it is above zero.
      /// </summary>
      int recentPwd = -1;
      /// <summary>
      /// Chunk numbers that were flushed to the work tables. Each flush adds the current
      /// totalchunks before incrementing it.
      /// </summary>
      List<int> updatedChunks = new List<int>();
      /// <summary>
      /// Number of the chunk currently being filled. Every work table row gets this value in
      /// A_CHUNK, so rows flushed together can be merged together later.
      /// </summary>
      int totalchunks;
      /// <summary>
      /// Emails queued since the last flush, two per regenerated user. RegisterEmailsCommand turns
      /// them into INSERTs, and the list is cleared after each flush.
      /// </summary>
      List<EMailInfo> allEmails = new List<EMailInfo>();
      /// <summary>
      /// Rows per page in the user queries, and the number of users (or reference inserts) per
      /// flush.
      /// </summary>
      int chunkSize = 500;
      /// <summary>
      /// Overridden email settings taken from the first email, written into EMAIL_OPTIONS for every
      /// email this run inserts.
      /// </summary>
      string lastOverridenSettings = "";

      internal class PasswordData
      {
         internal string salt;
         internal string encPwd;
         internal string Pwd;
      }

      /// <summary>
      /// Work table names carry a millisecond timestamp taken when the instance is created, so
      /// separate runs use separate tables. Their prefixes keep the three names apart even when the
      /// timestamps match.
      /// </summary>
      string TMP_ALFA_USERLOGIN_PWD = "TMP_ULP_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
      string TMP_ALFA_USERLOGIN_DETAIL = "TMP_ULD_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
      string TMP_ALFA_EMAIL_BUS = "TMP_AEB_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
      /// <summary>
      /// Stays empty unless CreateTmpTables built a reference table. The queries test for empty to
      /// decide whether to join it.
      /// </summary>
      public string TMP_USER_REFS_TABLE = "";

      /// <summary>
      /// One shared statement buffer used by CreateTmpTables, both user loops and
      /// RegisterEmailsCommand. It is cleared after every flush so that no batch runs twice.
      /// </summary>
      private AlfaStrArray commands = new AlfaStrArray();

      #endregion AdminUserPasswords Class Members

      #region Constructors

      /// <summary>
      /// With a non-empty users list, only those person references are processed. Log messages also
      /// go to the server executable.
      /// </summary>
      public AdminUserPasswordsBulk(AlfaServerExecutable se, List<string> users)
      {
         serverExecutable = se;
         Cntx = se.Cntx;
         ms = Cntx.ModelSource;
         userRefs = users;
      }

      /// <summary>
      /// Leaves userRefs and serverExecutable null, so every user is processed and messages reach
      /// only LogHelper.
      /// </summary>
      public AdminUserPasswordsBulk(IAlfaContext cntx)
      {
         Cntx = cntx;
         ms = Cntx.ModelSource;
      }

      #endregion Constructors

      #region Private and Internal Methods

      void WriteError(string msg, Exception ex)
      {
         // Writes to the application log, and also to the server executable when one was given to
         // the constructor.
         LogHelper.WriteError(LogSubjects.Application, msg, ex, false);
         if (serverExecutable != null)
            serverExecutable.WriteError(msg);
      }

      void WriteInfo(string msg)
      {
         LogHelper.WriteInfo(LogSubjects.Application, msg);
         if (serverExecutable != null)
            serverExecutable.WriteInfo(msg);
      }

      void WriteWarning(string msg)
      {
         LogHelper.WriteWarning(LogSubjects.Application, msg);
         if (serverExecutable != null)
            serverExecutable.WriteWarning(msg);
      }

      void WriteDebug(string msg)
      {
         LogHelper.WriteDebug(LogSubjects.Application, msg, null, false);
      }

      /// <summary>
      /// Gets a new password, and an encripted string of the password.
      /// </summary>
      /// <param name="bGenerateEmpty">Whether to generate a password or not.</param>
      /// <param name="aUserRef">The user we are generating the password for (to check the enforce criteria).</param>
      private PasswordData GetPassword(bool bGenerateEmpty, AlfaReference aUserRef)
      {
         // Reuse mode starts picking only after the pool has reached its full size. Until then
         // each call still generates a new password and adds it to the pool, so several users can
         // share one PasswordData, with the same salt and encrypted value.
         if (bReuseRegeneratedPasswords && passwords.Count >= numPregeneratedRandomPasswords)
         {
            int nIndex = ran.Next(0, passwords.Count); // gets a random int in our pwds range.
            return passwords[nIndex];  // gets a random password in our range.
         }

         PasswordData pwdData = new PasswordData();

         // A real password comes from the user manager, which checks the enforce criteria for this
         // user and returns the encrypted value and salt through out parameters.
         if (!bGenerateEmpty)
            pwdData.Pwd = AlfaUserManager.GenerateInitPasswordAndCheckEnforceCriteria(Cntx.ModelSource, aUserRef, out pwdData.encPwd, out pwdData.salt);
         else
         { 
            // The clear operation stores the encryption of an empty password with a new salt, so
            // it does not just blank the column.
            pwdData.Pwd = "";
            pwdData.encPwd = AlfaPasswordCryptoUtils.EncryptNewPassword(pwdData.Pwd, out pwdData.salt);
         } 

         if (bReuseRegeneratedPasswords)
            passwords.Add(pwdData);

         return pwdData;
      }

      TextTemplateConverter ttcActivation;
      TextTemplateConverter ttcActivationPwd;

      /// <summary>
      /// Prepares the activation link mail and the new password mail. The web server setting must
      /// be present, or an exception ends the operation. It runs after CreateTmpTables, so the work
      /// tables already exist and are still recorded for removal.
      /// </summary>
      private void GenerateInitialMailTemplates()
      {
         string sWebServer = ms.GetWebServer();
         if (string.IsNullOrEmpty(sWebServer))
         {
            throw new AlfaCoreException(SolTr.Translate("The activation link cannot be generated. You must specify the Web Server attribute in the server alias."));
         }
         // A server value that ends with a slash gets Home.aspx added directly. Any other value
         // gets /Home.aspx, so the link never has a doubled or missing slash.
         if (sWebServer.Substring(sWebServer.Length - 1) == "/")
         {
            sWebServer += "Home.aspx";
         }
         else
         {
            sWebServer += "/Home.aspx";
         }

         SolutionOptions opt = SolutionOptionsManager.GetOptions(ms.Context);

         string sTemplate;
         sTemplate = "ActivationEmailURLLink";
         // The configured template is used only when the option is set and the view manager finds
         // a template by that name. Otherwise the built-in default name is kept.
         if ((!string.IsNullOrEmpty(opt.GeneratePassWordMailTemplate_Link) && ms.ViewManager.GetTextTemplate(opt.GeneratePassWordMailTemplate_Link) != null))
            sTemplate = opt.GeneratePassWordMailTemplate_Link;


         ttcActivation = new TextTemplateConverter(ms.Context.ModelSource, sTemplate);
         ttcActivation["Link"] = sWebServer;
         ttcActivation["HtmlEncoded:Link"] = sWebServer;
         // Placeholder tokens stand in for user data. In reuse mode they stay in the converted
         // text, and GenerateEmails replaces them with plain string replacement for each user.
         ttcActivation["UserName"] = "__TODO_REPLACE_USERNAME__";
         ttcActivation["Person:Name"] = "__TODO_REPLACE_NAME__";
         ttcActivation["Person:FirstName"] = "__TODO_REPLACE_FIRSTNAME__";

         // In reuse mode the template is converted once here. Otherwise AdaptEmailsSpecificUser
         // converts it again for every user.
         if (bReuseRegeneratedPasswords)
            ttcActivationBody = ttcActivation.Convert();

         sTemplate = "ActivationEmailNewPassword";
         if ((!string.IsNullOrEmpty(opt.GeneratePassWordMailTemplate_Pass) && ms.ViewManager.GetTextTemplate(opt.GeneratePassWordMailTemplate_Pass) != null))
            sTemplate = opt.GeneratePassWordMailTemplate_Pass;

         ttcActivationPwd = new TextTemplateConverter(ms.Context.ModelSource, sTemplate);
         // The new password mail gets the same placeholder approach, with its own token for the
         // password.
         ttcActivationPwd["NewPassword"] = "__TODO_REPLACE_NEWPWD__";

         ttcActivationPwd["Person:Name"] = "__TODO_REPLACE_NAME__";
         ttcActivationPwd["Person:FirstName"] = "__TODO_REPLACE_FIRSTNAME__";

         if (bReuseRegeneratedPasswords)
            ttcActivationPwdBody = ttcActivationPwd.Convert();
      }

      string ttcActivationPwdBody = "";
      string ttcActivationBody = "";

      /// <summary>
      /// Adapts the email templates for a specific user, changing the useful fields for that user.
      /// </summary>
      private void AdaptEmailsSpecificUser(AlfaReference userRef, string userName, string aName, string aFirstName, string aNewPwd)
      {
         // Used only when reuse is off. The shared converters are refilled with this user's values
         // and object prefix, and their converted bodies overwrite ttcActivationBody and
         // ttcActivationPwdBody for GenerateEmails to read straight away.
         if (!bReuseRegeneratedPasswords)
         {
            ttcActivation.AddObjectPrefix(userRef, "Person");
            ttcActivation["UserName"] = userName;
            ttcActivation["Person:Name"] = aName;
            ttcActivation["Person:FirstName"] = aFirstName;

            ttcActivationBody = ttcActivation.Convert();
            ttcActivationPwd.AddObjectPrefix(userRef, "Person");
            ttcActivationPwd["NewPassword"] = aNewPwd;
            ttcActivationPwd["Person:Name"] = aName;
            ttcActivationPwd["Person:FirstName"] = aFirstName;

            ttcActivationPwdBody = ttcActivationPwd.Convert();
         }
      }

      /// <summary>
      /// Queues two emails for one user, the activation link mail and the new password mail, in
      /// allEmails. Nothing is written until the next flush calls RegisterEmailsCommand.
      /// </summary>
      public void GenerateEmails(string aUserName, string userMail, string fromAccount, string newPwd, string aName, string aFirstName, AlfaReference aUserRef)
      {
         string body = "";
         string bodypwd = "";

         if (!bReuseRegeneratedPasswords)
         {
            AdaptEmailsSpecificUser(aUserRef, aUserName, aName, aFirstName, newPwd);
            body = ttcActivationBody;
            bodypwd = ttcActivationPwdBody;
         }
         else
         {
            // Reuse mode fills the pre-converted bodies by replacing the placeholder tokens. The
            // new password is put only into the password mail.
            body = ttcActivationBody.Replace("__TODO_REPLACE_USERNAME__", aUserName);
            body = body.Replace("__TODO_REPLACE_NAME__", aName);
            body = body.Replace("__TODO_REPLACE_FIRSTNAME__", aFirstName);

            bodypwd = ttcActivationPwdBody.Replace("__TODO_REPLACE_USERNAME__", aUserName);
            bodypwd = bodypwd.Replace("__TODO_REPLACE_NAME__", aName);
            bodypwd = bodypwd.Replace("__TODO_REPLACE_FIRSTNAME__", aFirstName);
            bodypwd = bodypwd.Replace("__TODO_REPLACE_NEWPWD__", newPwd);
         }
         EMailInfo mailInfo = new EMailInfo();
         mailInfo.FromEMail = fromAccount;
         mailInfo.ToEMail = userMail;
         // Subject and HTML flag come from the converter's template, whichever body mode is in
         // use.
         mailInfo.Subject = ttcActivation.Caption;
         mailInfo.IsHtml = ttcActivation.IsHtml;


         mailInfo.Body = body;

         allEmails.Add(mailInfo);
         mailInfo = new EMailInfo();
         mailInfo.FromEMail = fromAccount;
         mailInfo.ToEMail = userMail;
         mailInfo.Subject = ttcActivationPwd.Caption;
         mailInfo.IsHtml = ttcActivationPwd.IsHtml;

         mailInfo.Body = bodypwd;

         allEmails.Add(mailInfo);
      }

      /// <summary>
      /// Dedicated connection that ExecuteOperation creates and closes. Work table creation and all
      /// batched inserts go through it, so RegenerateUserPasswords and ResetAllUserPasswords depend
      /// on ExecuteOperation having set it up.
      /// </summary>
      protected AlfaDatabase instCountDB;

      /// <summary>
      /// Cretaes all the necesary tmp tables to generate the passwords (and stores the different references if userrefs is not empty).
      /// </summary>
      private void CreateTmpTables(bool bIsClearPwd)
      {
         // Builds the reference table first when needed, then the empty work tables for the
         // operation. The names and conditions here match what ExecuteOperation later adds to
         // TmpTablesToRemove.
         string sqlq = "";

         // fi we have userrefs, we need to create a temporal table with this data, as we will be updating the PERSON set and not the userrefs one.
         if (userRefs != null && userRefs.Count > 0)
         {
            // This name is stamped when the method runs and is set before the table is created, so
            // ExecuteOperation records it even if creation fails.
            TMP_USER_REFS_TABLE = "USR_MNG_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            instCountDB.DeleteTableIfExists(TMP_USER_REFS_TABLE);

            string finalPwdIndex = TMP_USER_REFS_TABLE + "_I1";
            // A single indexed REFSTR column, typed as a 20-character string through the driver's
            // type mapping, so the user queries can join on it.
            string sql = $"CREATE TABLE {TMP_USER_REFS_TABLE} (REFSTR {Cntx.ModelSource.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 20)})";
            instCountDB.ExecuteSql(sql);
            instCountDB.ExecuteSql($"CREATE INDEX {finalPwdIndex} ON {TMP_USER_REFS_TABLE}(REFSTR)");

            // We will insert the data into the tmp table.
            try
            {
               commands.Clear();
               int commandsGenerated = 0;
               // We iterate in a for loop and not foeach not to be affected if the users are modified.
               for (int i = 0; i < userRefs.Count; i++)
               {

                  // Each reference is escaped with GetSqlString before it goes into the quoted
                  // literal.
                  string commandTxt = $"INSERT INTO {TMP_USER_REFS_TABLE} VALUES ('{AlfaSql.GetSqlString(userRefs[i])}')";

                  commands.Add(commandTxt);
                  commandsGenerated++;

                  // Inserts are sent in batches of chunkSize. For example, 1,234 references give
                  // two batches of 500 inside the loop and the last 234 after it. The finally
                  // blocks empty the buffer even when a batch fails.
                  if (commandsGenerated >= chunkSize)
                  {
                     try
                     {
                        AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, commands, true);
                     }
                     finally
                     {
                        commands.Clear();
                        commandsGenerated = 0;
                     }
                  }
               }

               if (commandsGenerated > 0)
               {
                  try
                  {
                     AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, commands, true);
                  }
                  finally
                  {
                     commands.Clear();
                     commandsGenerated = 0;

                  }
               }
            }
            catch (Exception e)
            {
               // Any failure while storing references is rethrown as one AlfaCoreException with
               // the underlying message, which ends the operation in ExecuteOperation's catch.
               throw new AlfaCoreException(string.Format(SolTr.Translate("Error storing user references into temporary table: {0}"), e.Message));


            }
            finally
            {
               commands.Clear();
            }

         }

         // we create needed tmp tables.
         // We only do it if we are regenerating, not clearing all passwords.
         if (!bIsClearPwd)
         {
            // The recent password work table exists only when password criteria are enforced and a
            // positive history length is set. The same condition guards its use later.
            if (bEnforcePwd && recentPwd > 0)
            {
               if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
               {
                  // Oracle uses CREATE TABLE AS SELECT, and other drivers use SELECT INTO. With
                  // WHERE 1=0 both copy the chosen column layout with no rows and add an A_CHUNK
                  // column from the constant 0.
                  sqlq += " CREATE TABLE " + TMP_ALFA_USERLOGIN_PWD + " AS ";
               }

               sqlq += "SELECT A.REFSTR, A.INSTGUID, A.A_USER, A.ALFA_INSTID, 0 AS A_CHUNK ";
               if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
               {
                  sqlq += " INTO " + TMP_ALFA_USERLOGIN_PWD + " ";
               }
               sqlq += " FROM ALFA_USERLOGIN_PWD A WHERE 1=0";

               instCountDB.ExecuteSql(sqlq);
               instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_USERLOGIN_PWD}_I1 ON {TMP_ALFA_USERLOGIN_PWD}(REFSTR) ");
               instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_USERLOGIN_PWD}_I2 ON {TMP_ALFA_USERLOGIN_PWD}(A_CHUNK) ");
               instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_USERLOGIN_PWD}_I3 ON {TMP_ALFA_USERLOGIN_PWD}(A_USER) ");
            }
            // We will store all our emails here.
            sqlq = "";

            if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
               sqlq += " CREATE TABLE " + TMP_ALFA_EMAIL_BUS + " AS ";
            }

            // The email work table copies the email bus columns that RegisterEmailsCommand fills,
            // plus A_CHUNK. The clear operation sends no mail, so it skips this table.
            sqlq += "SELECT T.REFSTR, T.INSTGUID, T.ALFA_INSTID,T.SUBJECT,T.BODY,T.IS_HTML,T.TO_RECIPIENTS,T.CC_RECIPIENTS,T.BCC_RECIPIENTS,T.FROM_RECIPIENT, 0 AS A_CHUNK ";
            if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
            {
               sqlq += " INTO " + TMP_ALFA_EMAIL_BUS + " ";
            }
            sqlq += " FROM ALFA_EMAIL_BUS T WHERE 1=0";

            instCountDB.ExecuteSql(sqlq);
            instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_EMAIL_BUS}_I1 ON {TMP_ALFA_EMAIL_BUS}(A_CHUNK) ");

         }

         sqlq = "";

         if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
         {
            sqlq += " CREATE TABLE " + TMP_ALFA_USERLOGIN_DETAIL + " AS ";
         }

         // The login detail work table is built for both operations and indexed on REFSTR for the
         // merge and on A_CHUNK for the per-chunk selection.
         sqlq += "SELECT D.REFSTR, D.A_USER, D.PASSWORD, D.PASSWORD_ID, D.PWD_REGENERATION_COUNT, D.CHANGEPASSWORD, 0 AS A_CHUNK ";
         if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
         {
            sqlq += " INTO " + TMP_ALFA_USERLOGIN_DETAIL + " ";
         }
         sqlq += " FROM ALFA_USERLOGIN_DETAIL D, PERSON P WHERE P.REFSTR = D.A_USER AND 1 = 0 ";
         instCountDB.ExecuteSql(sqlq);
         instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_USERLOGIN_DETAIL}_I1 ON {TMP_ALFA_USERLOGIN_DETAIL}(REFSTR) ");
         instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_USERLOGIN_DETAIL}_I2 ON {TMP_ALFA_USERLOGIN_DETAIL}(A_CHUNK) ");

         return;
      }


      /// <summary>
      /// Entry point. It opens the connection, reads the options and runs the requested operation.
      /// Errors are logged and not rethrown, and the finally block always records work table names
      /// and closes the connection. An operation value that matches neither branch does nothing but
      /// record the detail table name and close the connection.
      /// </summary>
      public void ExecuteOperation(AdminUserFunctionsBulk operation)
      {
         try
         {
            instCountDB = Cntx.ModelSource.CreateSpecificDbConnectionForADIFExecution();
            // The connection gets its own secondary model source built over the current one.
            instCountDB.ModelSource = new AlfaSecondaryModelSource(ms);

            // Options are read once here, and every later step uses these fields instead of
            // reading them again.
            bEnforcePwd = Cntx.ModelSource.Alias.ServerOptions.EnforcePasswordCriteria;
            recentPwd = ms.Alias.ServerOptions.RecentPasswordsNumber;

            bReuseRegeneratedPasswords = ms.Alias.ServerOptions.RandomPasswordPerBlock;

            // Clearing needs only the reference and detail work tables. Regeneration also needs
            // the recent password and email tables and the mail templates, which must exist before
            // the user loop calls GenerateEmails.
            if (operation == AdminUserFunctionsBulk.ClearAllPasswords)
            {
               CreateTmpTables(true);
               ResetAllUserPasswords();
            }
            else if (operation == AdminUserFunctionsBulk.RegenerateAllPasswords ||
                operation == AdminUserFunctionsBulk.RegenerateEmptyPasswords)
            {
               // We almost always need to create tmp tables to execute.
               CreateTmpTables(false);
               GenerateInitialMailTemplates();
               RegenerateUserPasswords(operation == AdminUserFunctionsBulk.RegenerateEmptyPasswords);
            }


            return;
         }
         catch (Exception e)
         {
            WriteError(e.Message, e);
            return;
         }
         finally
         {

            // Names are recorded whether the operation succeeded or not. The conditions repeat
            // those in CreateTmpTables, so each recorded name matches a table that run may have
            // created.
            if(!String.IsNullOrEmpty(TMP_USER_REFS_TABLE))
                TmpTablesToRemove.Add(TMP_USER_REFS_TABLE);

            TmpTablesToRemove.Add(TMP_ALFA_USERLOGIN_DETAIL);

            if (operation != AdminUserFunctionsBulk.ClearAllPasswords)
            {
               if (bEnforcePwd && recentPwd > 0)
               {
                  TmpTablesToRemove.Add(TMP_ALFA_USERLOGIN_PWD);
               }

               TmpTablesToRemove.Add(TMP_ALFA_EMAIL_BUS);
            }

            // The connection is closed and cleared even after a failure, so the instance holds no
            // open connection when it returns.
            if (instCountDB != null)
            {
               instCountDB.Close();
               instCountDB = null;
            }
         }
      }

      /// <summary>
      /// Regenerates all user passwords.
      /// </summary>
      /// <param name="bOnlyEmpty">Wether we must regenerate all the users in the application, or the ones that have an empty password.</param>
      public void RegenerateUserPasswords(bool bOnlyEmpty = false)
      {
         // Pages through login detail rows joined to PERSON, checks each user, queues the new
         // detail, recent password and email rows, flushes them in chunks, then merges everything.
         // A failure on one row is logged and the loop moves on, and any other failure is logged
         // and ends the run. The start and finish messages are always written.
         string sMessage;

         try
         {
            // this is done to reduce the amount of work in each instantiation, recentpwds clas must be the same, as is a baseclass.
            AlfaClass rpcl = Cntx.ModelSource.FindClassByName(AlfaUserManager.CLASS_USERRECENTPASSWORD);
            AlfaClass emailCl = Cntx.ModelSource.FindClassByName(EMailManager.EMAIL_CLASS_NAME); // and this one as well.


            int totalCommands = 0;
            int totalupdated = 0;
            if (!bOnlyEmpty)
               sMessage = SolTr.Translate("Regenerate All User Passwords - execution started.");
            else
               sMessage = SolTr.Translate("Regenerate Empty User Passwords - execution started.");

            WriteInfo(sMessage);


            // Check sender email.
            string sqlFromEmailAccount = "";
            // The run stops only when both the system and the failover mail account are empty
            // strings. The system account is used as the sender of every mail.
            if (ms.Alias.ServerOptions.SystemMailAccount == "" &&
                ms.Alias.ServerOptions.FailoverMailAccount == "")
               throw new AlfaCoreException(SolTr.Translate("Sender email not valid"));

            sqlFromEmailAccount = ms.Alias.ServerOptions.SystemMailAccount;

            // Existing users wihtout logging detail info
            string sql = "SELECT COUNT(1) TOTAL FROM PERSON  ";

            if (!string.IsNullOrEmpty(TMP_USER_REFS_TABLE))
                sql += " , " + TMP_USER_REFS_TABLE + " T WHERE T.REFSTR = PERSON.REFSTR AND ";
            else
                sql += " WHERE ";

            sql += $" NOT EXISTS (SELECT 1 FROM {AlfaUserManager.CLASS_USERLOGIN_DETAIL} WHERE A_USER = PERSON.REFSTR) AND IS_BRIRITOR = 1 AND A_TYPE != {(int)UserType.NoAccess} ";

            AlfaDataSet noDetailsCount = Cntx.ModelSource.GetDataSetSql(sql);
            int noDetailsExistingCount = noDetailsCount.GetInt(0, "TOTAL");
            if (noDetailsExistingCount > 0)
            {
               sMessage = String.Format(SolTr.Translate("Found {0} Briritor users without logging details in class '{1}'. Their data will not be changed."),
                  noDetailsExistingCount, AlfaUserManager.CLASS_USERLOGIN_DETAIL);
               WriteWarning(sMessage);
            }

            // Keyset paging: -1 means the first page. After each page it holds the ALFA_INSTID of
            // the last row read, which is the smallest on that page because of the descending
            // order.
            int lastInstanceId = -1;
            bool bHayDatos = true;
            while (bHayDatos)
            {
               string sqlUsers = "";
               if (bOnlyEmpty)
               {
                  sqlUsers += " D.PASSWORD, D.PASSWORD_ID, ";
               }

               sqlUsers += "D.REFSTR, D.A_USER, P.USER_NAME, P.NAME, P.FIRSTNAME, P.A_TYPE, P.EMAIL,D.FAILEDLOGINCOUNT, D.PWD_REGENERATION_COUNT, D.ALFA_INSTID ";
               sqlUsers += "FROM " + AlfaUserManager.CLASS_USERLOGIN_DETAIL + " D, PERSON P ";

               if (!string.IsNullOrEmpty(TMP_USER_REFS_TABLE))
                  sqlUsers += ", " + TMP_USER_REFS_TABLE + " T";

               string where = " WHERE P.REFSTR = D.A_USER ";
               where += " AND P.IS_BRIRITOR = 1 ";

               if (!string.IsNullOrEmpty(TMP_USER_REFS_TABLE))
                  where += " AND P.REFSTR = T.REFSTR ";


               where += $" AND (D.ALFA_INSTID < {lastInstanceId} OR {lastInstanceId} = -1) ";  // to be paged
               // If the DB is Oracle the GetDataSet would make a query with a DISTIONCT over a BLOB
               // column, so we create a direct query instead (using the AlfaModelSource.GetDataSetSql).
               sqlUsers += where;
               sqlUsers += " ORDER BY D.ALFA_INSTID DESC";   // to be paged

               // We add chunking to reduce the amount of data usage for each
               string sqlChunk = "";
               // Oracle limits the rows with ROWNUM < chunkSize + 1 around the ordered subquery.
               // Other drivers use TOP. Both return at most 500 rows.
               if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
               {
                  sqlChunk = $"SELECT * FROM (SELECT {sqlUsers}) WHERE ROWNUM < {chunkSize + 1} ";
               }
               else
               {
                  sqlChunk = $"SELECT TOP {chunkSize} {sqlUsers}";
               }

               string columns = "(";
               if (bOnlyEmpty)
               {
                  columns += " PASSWORD, PASSWORD_ID, ";
               }
               columns += "REFSTR, A_USER, USER_NAME, A_TYPE, EMAIL,FAILEDLOGINCOUNT, PWD_REGENERATION_COUNT, ALFA_INSTID)";

               AlfaDataSet Query = Cntx.ModelSource.GetDataSetSql(sqlChunk);

               // An empty page means every row has been read, so the loop ends.
               if (Query.Count == 0) // No more rows to change
               {
                  bHayDatos = false;
                  break;
               }

               for (int Row = 0; Row < Query.Count; Row++)
               {
                  try
                  {
                     // The paging key is taken before any skip checks, so users that are skipped
                     // still move the paging forward.
                     lastInstanceId = Query.GetInt(Row, "ALFA_INSTID");

                     AlfaReference aUserRef = Query.GetReference(Row, "A_USER");

                     string aUserName = Query.GetString(Row, "USER_NAME");
                     string aName = Query.GetString(Row, "NAME");
                     string aFirstName = Query.GetString(Row, "FIRSTNAME");
                     string userMail = Query.GetString(Row, "EMAIL");


                     // In empty-only mode a user is kept when PASSWORD is null or empty, or when
                     // the user manager reports the stored value as an empty password.
                     if (bOnlyEmpty)
                     {
                        // We only update empty passwords.
                        string pwd = Query.GetString(Row, "PASSWORD");
                        string pwdId = Query.GetString(Row, "PASSWORD_ID");
                        if (!(String.IsNullOrEmpty(pwd) ||
                              Cntx.ModelSource.UserManager.IsPasswordEmpty(pwd, pwdId))) // We do not update this user.
                           continue;
                     }

                     AlfaReference userRef = Query.GetReference(Row, "REFSTR");
                     int aType = Query.GetInt(Row, "A_TYPE");
                     int iFailedLoginCount = Query.GetInt(Row, "FAILEDLOGINCOUNT");
                     int pwdRegenerations = Query.GetInt(Row, "PWD_REGENERATION_COUNT");

                     // Check the max failed logins value
                     if (ms.Alias.ServerOptions.MaxFailedLogins > 0 && iFailedLoginCount >= ms.Alias.ServerOptions.MaxFailedLogins)
                     {
                        sMessage = "[" + aUserRef.ToString() + "]: " +
                                    SolTr.Translate("The password cannot be regenerated. The selected user has reached the limit for failed login attempts.");
                        WriteWarning(sMessage);
                        continue;
                     }

                     // The No access users cannot activate th account
                     if (aType == (int)UserType.NoAccess)
                     {
                        sMessage = "[" + aUserRef.ToString() + "]: " + SolTr.Translate("Password cannot be regenerated for 'NoAccess' users.");
                        WriteWarning(sMessage);
                        continue;
                     }

                     // The user must have an email address
                     if (userMail == string.Empty)
                     {
                        sMessage = "[" + aUserRef.ToString() + "]: " + SolTr.Translate("User email address is mandatory to send the activation email.");
                        WriteWarning(sMessage);
                        continue;
                     }

                     // Check the maximum number of password regenerations
                     if (ms.Alias.ServerOptions.MaxPwdRegenerations > -1 && pwdRegenerations >= ms.Alias.ServerOptions.MaxPwdRegenerations)
                     {
                        sMessage = "[" + aUserRef.ToString() + "]: " + string.Format(SolTr.Translate("The password cannot be regenerated more than {0} times."),
                            (object)ms.Alias.ServerOptions.MaxPwdRegenerations);

                        WriteWarning(sMessage);
                        continue;
                     }

                     // The password is fetched only after every check has passed, so skipped users
                     // do not add entries to the reuse pool.
                     PasswordData pwdData = GetPassword(false, aUserRef);
                     string sNewPassword = pwdData.Pwd;
                     string encPassword = pwdData.encPwd;
                     string salt = pwdData.salt;

                     // The mails are queued before the SQL rows and sent to the email work table
                     // at the next flush together with this chunk's detail rows.
                     GenerateEmails(aUserName, userMail, sqlFromEmailAccount, sNewPassword, aName, aFirstName, aUserRef);



                     #region Update Segun Propiedad

                     AlfaClass KBRCClass = rpcl;

                     #endregion

                     #region Check recent password

                     // Two instance ids are reserved for the recent password class and the first
                     // is used. The reference is built as classId-instanceId-0, and the row is
                     // tagged with the current chunk so the merge can pair it with the matching
                     // detail row.
                     if (bEnforcePwd && recentPwd > 0)
                     {
                        int iInstId = Cntx.ModelSource.DB.ReserveInstanceId(KBRCClass.Id, 2);
                        string recentPwdRefStr =
                           rpcl.Id.ToString() + "-" +
                           iInstId.ToString() + "-0";

                        string sqlRecentPwd = " INSERT INTO " + TMP_ALFA_USERLOGIN_PWD + " (REFSTR, INSTGUID, ALFA_INSTID,A_CHUNK, A_USER) VALUES " +
                           $"('{recentPwdRefStr}','{AlfaGuid.New()}',{iInstId},{totalchunks},'{aUserRef}')";
                        commands.Add(sqlRecentPwd);

                     }

                     #endregion

                     // The pre-increment stores the raw count plus one. The encrypted password and
                     // salt go to PASSWORD and PASSWORD_ID, and CHANGEPASSWORD is set to 1.
                     string sqlDetail = $" INSERT INTO {TMP_ALFA_USERLOGIN_DETAIL} (PASSWORD, PASSWORD_ID, A_USER, PWD_REGENERATION_COUNT, REFSTR, CHANGEPASSWORD, A_CHUNK) VALUES ('{encPassword}', '{salt}','{aUserRef}', {++pwdRegenerations}, '{userRef}',1,{totalchunks})";
                     commands.Add(sqlDetail);

                     #region Send the activation email
                     // totalCommands counts users, not statements. A full flush of 500 users can
                     // carry up to 2,000 statements: 500 detail rows, 500 recent password rows and
                     // 1,000 emails.
                     totalupdated++;
                     totalCommands++;

                     // Email INSERTs are appended to the same buffer before it runs, so a chunk's
                     // emails and password rows reach the work tables in one call. The finally
                     // block marks the chunk as flushed and opens the next one.
                     if (totalCommands >= chunkSize)
                     {
                        try
                        {
                           if (allEmails.Count > 0)
                              RegisterEmailsCommand(emailCl);

                           AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, commands, true);
                        }
                        finally
                        {
                           totalCommands = 0;
                           allEmails.Clear();
                           commands.Clear();
                           updatedChunks.Add(totalchunks);
                           totalchunks++;
                        }
                     }


                     #endregion // Send the activation email

                  }
                  catch (Exception ex)
                  {
                     WriteError(ex.Message, ex);
                  }
               }
            }

            // Flushes the last partial chunk. For example, 1,200 eligible users give chunks 0 and
            // 1 with 500 each inside the loop and chunk 2 with 200 here.
            if (totalCommands > 0)
            {
               try
               {
                  if (allEmails.Count > 0)
                     RegisterEmailsCommand(emailCl);

                  AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, commands, true);
               }
               finally
               {
                  totalCommands = 0;
                  allEmails.Clear();
                  commands.Clear();
                  updatedChunks.Add(totalchunks);
                  totalchunks++;
               }
            }

            // Nothing in the real tables changes until this step. It runs only when the paging
            // loop and the final flush finish without an uncaught exception.
            UpdateFromTmpTables(false);

            sMessage = string.Format(SolTr.Translate("Regenerated {0} user passwords."), totalupdated);
            WriteInfo(sMessage);

         }
         catch (Exception getEx)
         {
            WriteError(getEx.Message, getEx);
         }
         finally
         {
            if (!bOnlyEmpty)
               sMessage = SolTr.Translate("Regenerate All User Passwords - execution finished.");
            else
               sMessage = SolTr.Translate("Regenerate Empty User Passwords - execution finished.");

            WriteInfo(sMessage);
         }
      }


      /// <summary>
      /// Turns each queued email into an INSERT for the email work table, tagged with the current
      /// chunk, and adds it to commands. The caller runs the batch and clears allEmails.
      /// </summary>
      private void RegisterEmailsCommand(AlfaClass emailBusClass)
      {
         // Instance ids are reserved as one block, and email i gets firstInst + i. For example,
         // 1,000 emails starting at 5,000 use 5,000 to 5,999.
         int firstInst = Cntx.ModelSource.DB.ReserveInstanceId(emailBusClass.Id, allEmails.Count + 1);
         for (int i = 0; i < allEmails.Count; i++)
         {
            int iCurrInst = i + firstInst;
            EMailInfo mailInfo = allEmails[i];
            if (mailInfo != null)
            {
               if (!bOverridenInitialized)
               {
                  // The overridden settings are read from the first email only.
                  // UpdateFromTmpTables writes this value into every email of the run.
                  mailInfo.ReadOverridenSettings(ms, true);
                  lastOverridenSettings = mailInfo.EmailOptions;
                  bOverridenInitialized = true;
               }

               int IsHtml = 0;
               if (mailInfo.IsHtml)
                  IsHtml = 1;

               string sqlFromEmailAccount = mailInfo.FromEMail;

               string sqlToRecipients = mailInfo.ToEMail;

               string sqlccRecipients = mailInfo.CcEMails.ToDelimeterString(";");

               string sqlbccRecipients = mailInfo.BccEMails.ToDelimeterString(";");

               // Empty CC or BCC lists become SQL NULL. Lists that are not empty are joined with
               // semicolons, escaped and quoted.
               string ccRecipients = "NULL";
               if (!string.IsNullOrEmpty(sqlccRecipients))
                  ccRecipients = "'" + AlfaSql.GetSqlString(sqlccRecipients) + "'";

               string bccRecipients = "NULL";
               if (!string.IsNullOrEmpty(sqlbccRecipients))
                  bccRecipients = "'" + AlfaSql.GetSqlString(sqlbccRecipients) + "'";
               // The body is stored in the form EncryptDataToString returns, inside an N-prefixed
               // literal.
               string sBody = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(mailInfo.Body, "", false);

               // Same reference layout as the recent password rows, classId-instanceId-0, using
               // the email class id.
               string recentPwdRefStr =
                  emailBusClass.Id.ToString() + "-" +
                  iCurrInst.ToString() + "-0";


               var sqlemail = " INSERT INTO " + TMP_ALFA_EMAIL_BUS + "  (REFSTR, INSTGUID, ALFA_INSTID ";
               sqlemail += ",SUBJECT,BODY,IS_HTML,TO_RECIPIENTS,CC_RECIPIENTS,BCC_RECIPIENTS,FROM_RECIPIENT,A_CHUNK) VALUES ";
               sqlemail += $"('{recentPwdRefStr}','{AlfaGuid.New()}',{iCurrInst}";
               sqlemail += $",'{AlfaSql.GetSqlString(mailInfo.Subject)}',N'{AlfaSql.GetSqlString(sBody)}',{IsHtml},'{AlfaSql.GetSqlString(sqlToRecipients)}',{ccRecipients},{bccRecipients},'{AlfaSql.GetSqlString(sqlFromEmailAccount)}'";
               sqlemail += $",{totalchunks})";
               commands.Add(sqlemail);
            }
         }
      }


      /// <summary>
      /// Applies each flushed chunk from the work tables to the real tables through
      /// Cntx.ModelSource.DB rather than the dedicated connection. Chunks are handled in order,
      /// each with its own statements.
      /// </summary>
      private void UpdateFromTmpTables(bool bIsClearPwd)
      {
         for (int i = 0; i < totalchunks; i++)
         {
            // This is done for when users are deleted, as we iterate chunks one by one, maybe we might have nothing to update.
            if (!updatedChunks.Contains(i))
               continue;

            string sql = "";
            if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
            {
               // The non-Oracle MERGE limits the source to chunk i inside the ON clause. Rows from
               // other chunks do not match, and with no WHEN NOT MATCHED branch they are left
               // alone.
               sql += $" MERGE {AlfaUserManager.CLASS_USERLOGIN_DETAIL} AS TARGET USING  {TMP_ALFA_USERLOGIN_DETAIL} AS SOURCE ON (TARGET.REFSTR = SOURCE.REFSTR AND SOURCE.A_CHUNK = {i}) ";
               sql += " WHEN MATCHED THEN UPDATE SET TARGET.PASSWORD = SOURCE.PASSWORD, TARGET.PASSWORD_ID = SOURCE.PASSWORD_ID, TARGET.PWD_REGENERATION_COUNT = SOURCE.PWD_REGENERATION_COUNT ";
               // Only regeneration stamps PWDLASTUPDATE with the database time and copies
               // CHANGEPASSWORD. The clear operation's work rows leave that column unset.
               if (!bIsClearPwd)
                  sql += ",TARGET.PWDLASTUPDATE = " + AlfaSql.GetDbDateTime(Cntx.ModelSource.Alias.DatabaseDriver) + ", TARGET.CHANGEPASSWORD = SOURCE.CHANGEPASSWORD";

               sql += ";";
            }
            else
            {
               // The Oracle MERGE selects chunk i in a subquery and joins only on REFSTR, and it
               // uses no closing semicolon.
               sql += $" MERGE INTO {AlfaUserManager.CLASS_USERLOGIN_DETAIL} TARGET USING (SELECT * FROM {TMP_ALFA_USERLOGIN_DETAIL} WHERE A_CHUNK = {i}) SOURCE ON (TARGET.REFSTR = SOURCE.REFSTR) ";
               sql += " WHEN MATCHED THEN UPDATE SET TARGET.PASSWORD = SOURCE.PASSWORD, TARGET.PASSWORD_ID = SOURCE.PASSWORD_ID, TARGET.PWD_REGENERATION_COUNT = SOURCE.PWD_REGENERATION_COUNT ";
               if (!bIsClearPwd)
                  sql += ",TARGET.PWDLASTUPDATE = " + AlfaSql.GetDbDateTime(Cntx.ModelSource.Alias.DatabaseDriver) + ", TARGET.CHANGEPASSWORD = SOURCE.CHANGEPASSWORD";
            }

            Cntx.ModelSource.DB.ExecuteSql(sql);

            // And the recent passwords

            if (!bIsClearPwd)
            {
               if (bEnforcePwd && recentPwd > 0)
               {
                  // For each user in chunk i whose history already has at least recentPwd rows,
                  // the row with the lowest ALFA_INSTID is removed. With recentPwd 5 and five
                  // stored rows, one is deleted and one is added, so five remain.
                  sql = " DELETE FROM " + AlfaUserManager.CLASS_USERRECENTPASSWORD + " WHERE ALFA_INSTID IN ( ";
                  sql += " SELECT MIN(B.ALFA_INSTID) ALFA_INSTID ";
                  sql += " FROM " + TMP_ALFA_USERLOGIN_PWD + " A, ALFA_USERLOGIN_PWD B ";
                  sql += $" WHERE A.A_USER = B.A_USER AND A.A_CHUNK = {i} ";
                  sql += " GROUP BY B.A_USER ";
                  sql += $" HAVING COUNT(1) >= {recentPwd} ";
                  sql += " ) ";

                  Cntx.ModelSource.DB.ExecuteSql(sql);

                  // New history rows pair each recent password work row with the detail work row
                  // of the same user and chunk, so the stored value is the newly encrypted
                  // password.
                  sql = " INSERT INTO " + AlfaUserManager.CLASS_USERRECENTPASSWORD + " (REFSTR, INSTGUID, A_USER, PASSWORD, PASSWORD_ID, PWDLASTUPDATE, MANDATEMASK,ALFA_INSTID) ";
                  sql += $"SELECT P.REFSTR, P.INSTGUID, P.A_USER, D.PASSWORD, D.PASSWORD_ID, {AlfaSql.GetDbDateTime(Cntx.ModelSource.Alias.DatabaseDriver)}, 1,P.ALFA_INSTID FROM {TMP_ALFA_USERLOGIN_PWD} P, {TMP_ALFA_USERLOGIN_DETAIL} D ";
                  sql += $"WHERE P.A_USER = D.A_USER AND P.A_CHUNK = D.A_CHUNK AND D.A_CHUNK = {i}";
                  Cntx.ModelSource.DB.ExecuteSql(sql);
               }

               // And the emails as well...
               sql = " INSERT INTO " + EMailManager.EMAIL_CLASS_NAME + " (REFSTR, INSTGUID, STATE,OCCURRENCE_TIME,MANDATEMASK,ALFA_INSTID ";
               sql += ",SUBJECT,BODY,IS_HTML,TO_RECIPIENTS,CC_RECIPIENTS,BCC_RECIPIENTS,FROM_RECIPIENT,EMAIL_OPTIONS) ";
               sql += $" SELECT REFSTR, INSTGUID, 'PENDING',{AlfaSql.GetDbDateTime(Cntx.ModelSource.Alias.DatabaseDriver)},1,ALFA_INSTID,";
               sql += $" SUBJECT,BODY,IS_HTML,TO_RECIPIENTS,CC_RECIPIENTS,BCC_RECIPIENTS,FROM_RECIPIENT,N'{AlfaSql.GetSqlString(lastOverridenSettings)}'";
               sql += $" FROM {TMP_ALFA_EMAIL_BUS} WHERE A_CHUNK = {i}";

               // Copies this chunk's emails into the email class with STATE 'PENDING', the current
               // database time and the shared overridden settings.
               Cntx.ModelSource.DB.ExecuteSql(sql);
            }
         }
      }

      /// <summary>
      /// Restarts all passwords of the users in the database.
      /// </summary>
      public void ResetAllUserPasswords()
      {
         string sMessage;
         try
         {

            // Walks every login detail row that has a PERSON, limited to the reference table when
            // one exists, and queues a detail row with an empty password for each user under the
            // failed-login limit. Like regeneration, it depends on the connection and work tables
            // that ExecuteOperation creates.
            int totalCommands = 0;
            int totalupdated = 0;
            sMessage = SolTr.Translate("Clear All User Passwords - execution started.");
            WriteInfo(sMessage);

            // Existing users wihtout logging detail info
            string sql = "SELECT COUNT(1) TOTAL FROM PERSON ";

            if (!string.IsNullOrEmpty(TMP_USER_REFS_TABLE))
                sql += " , " + TMP_USER_REFS_TABLE + " T WHERE T.REFSTR = PERSON.REFSTR AND ";  // jsut for reducing the number of users to process.
            else
                sql += " WHERE ";

            // Counts every PERSON row with no login detail, with no IS_BRIRITOR or type filter,
            // because the clear loop below does not filter on them either.
            sql += " NOT EXISTS (SELECT 1 FROM " + AlfaUserManager.CLASS_USERLOGIN_DETAIL + " WHERE A_USER = PERSON.REFSTR)";
            AlfaDataSet Missing = Cntx.ModelSource.GetDataSetSql(sql);
            int missingcount = Missing.GetInt(0, "TOTAL");
            if (missingcount > 0)
            {
               sMessage = String.Format(SolTr.Translate("Found {0} users without logging details in class '{1}'. Their data will not be changed."),
                  missingcount, AlfaUserManager.CLASS_USERLOGIN_DETAIL);
               WriteWarning(sMessage);
            }

            bool bHayDatos = true;
            int lastInstanceId = -1;

            while (bHayDatos)
            {
               string sqlUsers = "";
               // Reads only the columns needed for clearing. Paging and chunk limits work the same
               // way as in RegenerateUserPasswords.
               sqlUsers += "D.REFSTR, D.A_USER, D.FAILEDLOGINCOUNT, D.PWD_REGENERATION_COUNT, D.ALFA_INSTID ";
               sqlUsers += "FROM " + AlfaUserManager.CLASS_USERLOGIN_DETAIL + " D, PERSON P ";
               if (!string.IsNullOrEmpty(TMP_USER_REFS_TABLE))
                  sqlUsers += ", " + TMP_USER_REFS_TABLE + " T";

               string where = " WHERE P.REFSTR = D.A_USER ";

               if (!string.IsNullOrEmpty(TMP_USER_REFS_TABLE))
                  where += " AND P.REFSTR = T.REFSTR ";

               where += $" AND (D.ALFA_INSTID < {lastInstanceId} OR {lastInstanceId} = -1)";  // to be paged

               // If the DB is Oracle the GetDataSet would make a query with a DISTIONCT over a BLOB
               // column, so we create a direct query instead (using the AlfaModelSource.GetDataSetSql).
               sqlUsers += where;
               sqlUsers += " ORDER BY D.ALFA_INSTID DESC";   // to be paged


               string sqlChunk = "";
               if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
               {
                  sqlChunk = $"SELECT * FROM (SELECT {sqlUsers}) WHERE ROWNUM < {chunkSize + 1} ";
               }
               else
               {
                  sqlChunk = $"SELECT TOP {chunkSize} {sqlUsers}";
               }

               AlfaDataSet Query = Cntx.ModelSource.GetDataSetSql(sqlChunk);

               if (Query.Count == 0) // No more rows to change
               {
                  bHayDatos = false;
                  break;
               }

               for (int row = 0; row < Query.Count; row++)
               {
                  // Taken before the limit check, so users that are skipped still move the paging
                  // forward.
                  lastInstanceId = Query.GetInt(row, "ALFA_INSTID");

                  int failedLoginCount = Query.GetInt(row, "FAILEDLOGINCOUNT");
                  AlfaReference aUserRef = Query.GetReference(row, "A_USER");

                  // Check the max failed logins value
                  if (Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins > 0 && failedLoginCount >= ms.Alias.ServerOptions.MaxFailedLogins)
                  {
                     // Users at the failed-login limit get only a warning, and their password is
                     // left as it is.
                     sMessage = SolTr.Translate("The password cannot be reset. The selected user has reached the limit for failed login attempts.") +
                        " (" + aUserRef.ToString() + ")";
                     WriteWarning(sMessage);
                  }
                  else
                  {
                     AlfaReference aUser = Query.GetReference(row, "REFSTR");

                     // With the reuse option on, users beyond the first 500 share pooled
                     // empty-password entries. Each entry still holds an encrypted empty value.
                     PasswordData pwdData = GetPassword(true, aUserRef);

                     string encPassword = pwdData.encPwd;
                     string salt = pwdData.salt;

                     // Update password
                     string sqlPassword = $" INSERT INTO {TMP_ALFA_USERLOGIN_DETAIL} (PASSWORD, PASSWORD_ID, PWD_REGENERATION_COUNT, REFSTR, A_CHUNK) VALUES ('{encPassword}', '{salt}', 0, '{aUser}',{totalchunks})";
                     // The clear row sets the regeneration count to 0 and leaves A_USER and
                     // CHANGEPASSWORD unset, which matches the clear MERGE that updates only the
                     // password, salt and count.
                     commands.Add(sqlPassword);

                     totalupdated++;
                     totalCommands++;
                     // Every 500 cleared users the batch is sent to the work table and the chunk
                     // is marked, as in regeneration but without emails.
                     if (totalCommands >= chunkSize)
                     {
                        try
                        {
                           AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, commands, true);
                        }
                        finally
                        {
                           commands.Clear();
                           totalCommands = 0;
                           updatedChunks.Add(totalchunks);
                           totalchunks++;
                        }
                     }
                  }
               }
            }

            if (totalCommands > 0)
            {
               try
               {
                  AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, commands, true);
               }
               finally
               {
                  commands.Clear();
                  totalCommands = 0;
                  updatedChunks.Add(totalchunks);
                  totalchunks++;
               }
            }

            // Clear mode merges only the detail rows. The recent password and email steps are
            // skipped.
            UpdateFromTmpTables(true);

            sMessage = string.Format(SolTr.Translate("Cleared {0} user passwords."), totalupdated);
            WriteInfo(sMessage);

         }
         catch (Exception getEx)
         {
            WriteError(getEx.Message, getEx);
         }
         finally
         {
            sMessage = SolTr.Translate("Clear All User Passwords - execution finished.");
            WriteInfo(sMessage);
         }
      }

      #endregion Private and Internal Methods
   }
}
