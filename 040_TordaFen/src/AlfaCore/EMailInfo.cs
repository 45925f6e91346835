/*
 * Holds one outgoing email's addressing, content and processing state, and moves it in and out of
 * storage. PutIntoInstance writes the fields into a model instance, encrypting the body and
 * joining CC and BCC with ";". ReadFromDataSet reverses this from a data set row, decrypting the
 * body and splitting the lists. EmailOptions holds a JSON dictionary of three mail-account
 * settings, taken from an alias-specific override row or from the alias's server options.
 * GetOverridenValue reads that dictionary back one key at a time.
 */
namespace AlfaCore;

using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Cryptography;


[Serializable]
public class EMailInfo
{
    [Serializable]
    public class Result
    {
        public States State = States.NONE;
        public string Message = "";
        public AlfaReference Refstr = AlfaReference.Empty;
    }

    /// <summary>
    /// States are stored by member name and parsed back by name, so renaming a member makes stored
    /// rows with the old name read back as PENDING.
    /// </summary>
    public enum States
    {
        PENDING = 0,
        RESERVED = 1,
        EXECUTING = 2,
        ERROR = 3,
        CANCELED = 4,
        FINISHED = 5,
        EXECUTION_ERROR = 6,
        EXECUTION_FORCEFULLY_TERMINATED = 7,
        NONE = 8,
        NOT_VALID = 9
    }

    public States State;

    public AlfaReference Reference = AlfaReference.Empty;
    /// <summary>
    /// Set when the object is created; ReadFromDataSet overwrites it.
    /// </summary>
    public DateTime OccurrenceTime = DateTime.Now;
    public DateTime ExecutionTime;
    public DateTime CompletionTime;
    public string ExecutionMessage = "";
    public string ExecutingServer = "";
    public string EmailOptions = "";
    public string ServerGUID = "";

    public AlfaReference ToRefstr = AlfaReference.Empty;
    public string ToUser = "";

    public PersonInfo From;
    public PersonInfo To;

    public string FromEMail = "";
    public string ToEMail = "";

    public AlfaStrArray CcEMails = new AlfaStrArray();
    public AlfaStrArray BccEMails = new AlfaStrArray();

    public AlfaRefArray ToRefsNoEMail = new AlfaRefArray();
    public AlfaStrArray ToUsersNoEmail = new AlfaStrArray();

    public string Subject = "";
    public string Body = "";
    public bool IsHtml;

    public object Tag = "";

    #region Static

    /// <summary>
    /// Uses the default bReadAlias, so when no valid override row exists the alias's own server
    /// options are serialized. EmailOptions stays empty if the result has no keys or anything
    /// throws.
    /// </summary>
    public static EMailInfo CreateEMailInfo(AlfaModelSource ms)
    {
        var eMailInfo = new EMailInfo();

        try
        {
            Dictionary<string, string> overridenOpts = GetOverridenEmailOptions(ms);
            if (overridenOpts != null && overridenOpts.Keys.Count > 0)
            {
                eMailInfo.EmailOptions = JsonUtils.SerializeObject(overridenOpts);
            }
        } catch (Exception ex) { }
        return eMailInfo;
    }
    /// <summary>
    /// Returns the value stored under the key's name. A parsed dictionary without that key gives
    /// null, because TryGetValue writes its default, while any exception leaves "".
    /// </summary>
    public static string GetOverridenValue(string options, AlfaServerOptions_PropsToOverride aKey)
    {
        string result = "";
        try {
            Dictionary<string, string> overriddenOptions = JsonUtils.DeserializeObject<Dictionary<string, string>>(options);
            overriddenOptions.TryGetValue(aKey.ToString(), out result);
        } catch (Exception ex) { }
        return result;
    }

    /// <summary>
    /// Looks up the first active AliasMailAccounts override row for the alias. Its OPTIONS JSON is
    /// accepted only if it holds all three keys: FailoverMailAccount, SystemMailAccount and
    /// TestMailAccount. Any failure, including a missing key, empties the result. If no row is
    /// accepted, bReadAlias is true and an alias is present, the three values come from the alias's
    /// ServerOptions instead.
    /// </summary>
    public static Dictionary<string, string> GetOverridenEmailOptions(AlfaModelSource ms, bool bReadAlias = true)
    {
        var options = new Dictionary<string, string>();
            
        bool gotAlias = false;

        try
        {
            // Single quotes in the alias name are doubled so the name stays inside one SQL string
            // literal; a null alias throws here and ends in the catch below.
            string sqlExpr = $" SELECT * FROM ALFA_ALIAS_SETTINGS WHERE OVERRIDEN_CONFIG_TYPE = '{Briritor_OverrideAliasSettingsTypes.AliasMailAccounts.ToString()}' AND OVERRIDEN_OBJECT_NAME = '{ms.Alias.Name?.Replace("'", "''")}' AND IS_ACTIVE = 1";

            var ds = ms.GetDataSetSql(sqlExpr);

            if (ds.Count > 0)
            {                            
                string jsonOpts = ds.GetString(0, "OPTIONS");

                if (!string.IsNullOrEmpty(jsonOpts))
                {
                    string msgOverridesErr = Tr.Translate("Invalid email options overrides.");
                    options = JsonUtils.DeserializeObject<Dictionary<string, string>>(jsonOpts);

                    if (!options.ContainsKey(AlfaServerOptions_PropsToOverride.FailoverMailAccount.ToString()))                        
                        throw new AlfaCoreException(msgOverridesErr);

                    if (!options.ContainsKey(AlfaServerOptions_PropsToOverride.SystemMailAccount.ToString()))
                        throw new AlfaCoreException(msgOverridesErr);

                    if (!options.ContainsKey(AlfaServerOptions_PropsToOverride.TestMailAccount.ToString()))
                        throw new AlfaCoreException(msgOverridesErr);

                    gotAlias = true;
                }
            }
        } catch (Exception ex) { options.Clear(); }

        // Reached with an empty dictionary whenever no override row was accepted, so the three Add
        // calls cannot collide with earlier keys.
        if (!gotAlias & bReadAlias && ms.Alias != null)
        {
            options.Add(AlfaServerOptions_PropsToOverride.FailoverMailAccount.ToString(), ms.Alias.ServerOptions.FailoverMailAccount);
            options.Add(AlfaServerOptions_PropsToOverride.SystemMailAccount.ToString(), ms.Alias.ServerOptions.SystemMailAccount);
            options.Add(AlfaServerOptions_PropsToOverride.TestMailAccount.ToString(), ms.Alias.ServerOptions.TestMailAccount);
        }

        return options;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Defaults to overrides only: with bReadFromAlias false nothing comes from the alias's server
    /// options, and EmailOptions keeps its value when no override row is accepted.
    /// </summary>
    public void ReadOverridenSettings(AlfaModelSource ms, bool bReadFromAlias = false)
    {
        try
        {
            Dictionary<string, string> overridenOpts = EMailInfo.GetOverridenEmailOptions(ms, bReadFromAlias);
            if (overridenOpts != null && overridenOpts.Keys.Count > 0)
            {
                this.EmailOptions = JsonUtils.SerializeObject(overridenOpts);
            }
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Core fields are written on every call. USER_ID comes from the model source's current user,
    /// not from this object. The times, execution message, server, GUID and options are written
    /// only when set, where a default DateTime or an empty string counts as unset.
    /// </summary>
    public void PutIntoInstance(AlfaModelSource ms, AlfaInstance inst)
    {
        ms.Context.PutValue(inst, "STATE", State.ToString());
        ms.Context.PutValue(inst, "OCCURRENCE_TIME", OccurrenceTime);

        ms.Context.PutValue(inst, "SUBJECT", Subject);
        // Null or empty bodies are stored as they are; any other body is encrypted, and
        // ReadFromDataSet decrypts it again.
        ms.Context.PutValue(inst, "BODY", string.IsNullOrEmpty(Body) ? Body : AlfaSymmetricCryptographyManager.EncryptDataToString(Body));
        ms.Context.PutValue(inst, "IS_HTML", IsHtml);

        ms.Context.PutValue(inst, "FROM_RECIPIENT", FromEMail);
        ms.Context.PutValue(inst, "TO_RECIPIENTS", ToEMail);
        ms.Context.PutValue(inst, "CC_RECIPIENTS", CcEMails.ToDelimeterString(";"));
        ms.Context.PutValue(inst, "BCC_RECIPIENTS", BccEMails.ToDelimeterString(";"));

        if (!AlfaReference.IsNullOrEmpty(ms.User.Reference)) ms.Context.PutValue(inst, "USER_ID", ms.User.Reference);
        if (CompletionTime != default) ms.Context.PutValue(inst, "COMPLETION_TIME", CompletionTime);
        if (ExecutionTime != default) ms.Context.PutValue(inst, "EXECUTION_TIME", ExecutionTime);
        if (!string.IsNullOrEmpty(ExecutionMessage)) ms.Context.PutValue(inst, "EXECUTION_MESSAGE", ExecutionMessage);
        if (!string.IsNullOrEmpty(ExecutingServer)) ms.Context.PutValue(inst, "EXECUTING_SERVER", ExecutingServer);
        if (!string.IsNullOrEmpty(ServerGUID)) ms.Context.PutValue(inst, "ALFASERVER_GUID", ServerGUID);
        if (!string.IsNullOrEmpty(EmailOptions)) ms.Context.PutValue(inst, "EMAIL_OPTIONS", EmailOptions);
    }



    public void ReadFromDataSet(AlfaDataSet ds, int iRow)
    {
        Reference = ds[iRow].Reference;
        // The else belongs to the inner if: an empty row reference is taken from a REFSTR column,
        // and only a missing column throws.
        if (AlfaReference.IsNullOrEmpty(Reference))
            if (ds.Columns.Contains("REFSTR")) Reference = ds.GetReference(iRow, "REFSTR");
            else throw new AlfaCoreException(Tr.Translate("Email reference cannot be empty."));

        // Empty or unknown STATE text falls back to PENDING.
        if (!Enum.TryParse(ds.GetString(iRow, "STATE"), out State)) State = States.PENDING;

        OccurrenceTime = ds.GetDate(iRow, "OCCURRENCE_TIME");
        CompletionTime = ds.GetDate(iRow, "COMPLETION_TIME");
        ExecutionTime = ds.GetDate(iRow, "EXECUTION_TIME");
        IsHtml = ds.GetBool(iRow, "IS_HTML");

        FromEMail = ds.GetString(iRow, "FROM_RECIPIENT");
        ToEMail = ds.GetString(iRow, "TO_RECIPIENTS");
        CcEMails = new AlfaStrArray(ds.GetString(iRow, "CC_RECIPIENTS"), ";");
        BccEMails = new AlfaStrArray(ds.GetString(iRow, "BCC_RECIPIENTS"), ";");
        Subject = ds.GetString(iRow, "SUBJECT");
        var sBody = ds.GetString(iRow, "BODY");
        if (!string.IsNullOrEmpty(sBody))
            sBody = AlfaSymmetricCryptographyManager.DecryptDataFromString(sBody);
        Body = sBody;

        ExecutionMessage = ds.GetString(iRow, "EXECUTION_MESSAGE");
        ServerGUID = ds.GetString(iRow, "ALFASERVER_GUID");
        ExecutingServer = ds.GetString(iRow, "EXECUTING_SERVER");
        EmailOptions = ds.GetString(iRow, "EMAIL_OPTIONS");
    }

    #endregion

    #region Converters

    /// <summary>
    /// Display names without translation. CANCELED and NONE have no case of their own and return
    /// the enum name, e.g. "CANCELED".
    /// </summary>
    public static string StateToString(States aState)
    {
        return aState switch
        {
            States.PENDING   => "Pending",
            States.RESERVED  => "Reserved",
            States.EXECUTING => "Executing",
            States.ERROR     => "Error",
            States.FINISHED  => "Finished",
            States.EXECUTION_ERROR  => "Execution Error",
            States.NOT_VALID  => "Not Valid",
            States.EXECUTION_FORCEFULLY_TERMINATED  => "Execution Forcefully Terminatd",
            _                => aState.ToString()
        };
    }
    /// <summary>
    /// Same mapping passed through Tr.Translate; members without a case return the untranslated
    /// enum name.
    /// </summary>
    public static string StateToStringTr(States aState)
    {
        return aState switch
        {
            States.PENDING   => Tr.Translate("Pending"),
            States.RESERVED  => Tr.Translate("Reserved"),
            States.EXECUTING => Tr.Translate("Executing"),
            States.ERROR     => Tr.Translate("Error"),
            States.FINISHED  => Tr.Translate("Finished"),
            States.EXECUTION_ERROR  => Tr.Translate("Execution Error"),
            States.NOT_VALID  => Tr.Translate("Not Valid"),
            States.EXECUTION_FORCEFULLY_TERMINATED  => Tr.Translate("Execution Forcefully Terminated"),
            _                => aState.ToString()
        };
    }
    #endregion
}

/// <summary>
/// Typed list of EMailInfo; the indexer casts, so reading a non-EMailInfo element through it throws
/// InvalidCastException.
/// </summary>
[Serializable]
public class EMailInfoArray : AlfaObjectArray
{
    public EMailInfoArray()
    {
    }

    public EMailInfoArray(int iSize) : base(iSize)
    {
    }

    public new EMailInfo this[int index]
    {
        get { return (EMailInfo)base[index]; }
        set { base[index] = value; }
    }

    /// <summary>
    /// Compares From.Reference with Equals and skips mails that have no sender.
    /// </summary>
    public EMailInfoArray GetByFrom(AlfaReference anUser)
    {
        EMailInfoArray result = new EMailInfoArray(1000);
        for (int i = 0; i < Count; i++)
        {
            EMailInfo eInfo = this[i];
            if ((eInfo.From != null) && eInfo.From.Reference.Equals(anUser))
            {
                result.Add(eInfo);
            }
        }
        return result;
    }

    /// <summary>
    /// Same filter applied to the recipient, skipping mails with no To.
    /// </summary>
    public EMailInfoArray GetByTo(AlfaReference anUser)
    {
        EMailInfoArray result = new EMailInfoArray(1000);
        for (int i = 0; i < Count; i++)
        {
            EMailInfo eInfo = this[i];
            if ((eInfo.To != null) && eInfo.To.Reference.Equals(anUser))
            {
                result.Add(eInfo);
            }
        }
        return result;
    }

    public PersonInfoArray GetAllTo()
    {
        PersonInfoArray result = new PersonInfoArray();
        foreach (EMailInfo mail in this)
        {
            if (mail.To != null)
            {
                result.Adjoin(mail.To);
            }
        }
        return result;
    }
}
