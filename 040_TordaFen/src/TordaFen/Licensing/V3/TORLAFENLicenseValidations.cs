using System;
using QuanoLix;

namespace TordaFen.Licensing.V3
{
    /// <summary>
    /// Checks run against one model source given at construction; every method reads it, so it must
    /// not be null.
    /// </summary>
    public class TorlafenLicenseValidations
    {
        protected TorlafenModelSource _localTorlafenMS;

        public TorlafenLicenseValidations(TorlafenModelSource oTorlafenMS)
        {
            _localTorlafenMS = oTorlafenMS;
        }

        /// <summary>
        /// Validate Audit Requirement - User Login
        /// </summary>
        public bool UserLoginAuditEnabled()
        {
            // The login audit counts as enabled only when the login detail class exists and has
            // Audit set; a missing class gives false.
            TorlafenClass torlafenClass = _localTorlafenMS.FindClassByName(TorlafenUserManager.CLASS_USERLOGIN_DETAIL);
            if (torlafenClass != null)
            {
                if (torlafenClass.Audit)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// MS Alias Audit Enabled
        /// </summary>
        public bool MSAliasAuditEnabled()
        {
            return _localTorlafenMS.Alias.Audit;
        }

        /// <summary>
        /// Validate license file content values and environment id match. 
        /// </summary>
        public string ValidateLicenseContent(TorlafenLicenseItems oTorlafenLicenseItems, string sEncryptLic, string sEnvID)
        {
            // An empty string means every check passed; any other value is the message of the
            // first check that failed.
            string sState = string.Empty;
            if (oTorlafenLicenseItems == null)
            {
                sState = TorlafenLicenseConstants.ALFALIC_MSG_EMPTYFILEUPLOAD;
                return sState;
            }
            // Verify that the ENV_ID in the License matches the Deployment ID.
            if (string.IsNullOrWhiteSpace(oTorlafenLicenseItems.CustomerDataBaseId))
            {
                sState = TorlafenLicenseConstants.ALFALIC_MSG_EMPTYUNIQUEIDLOAD;
                return sState;
            }

            // Evaluation and Developer licences skip the environment match. For the rest, the ids
            // match when either contains the other, so a licence id of "ABC" is accepted for an
            // installation id of "XABCY".
            if (oTorlafenLicenseItems.LicenseCategory != LicenseMode.Evaluation &&
                oTorlafenLicenseItems.LicenseCategory != LicenseMode.Developer &&
                !sEnvID.Contains(oTorlafenLicenseItems.CustomerDataBaseId) &&
                !oTorlafenLicenseItems.CustomerDataBaseId.Contains(sEnvID) &&
                !string.Equals(sEnvID, oTorlafenLicenseItems.CustomerDataBaseId))
            {
                sState = TorlafenLicenseConstants.ALFALIC_MSG_EMPTYUNIQUEIDNOMATCHLOAD;
                return sState;
            }

            // If the license does contain the right deployment ID only then check for the presence of Active Base License
            if (!CheckForValidBaseLinePresence(oTorlafenLicenseItems))
            {
                sState = TorlafenLicenseConstants.ALFALIC_MSG_NOACTIVEBASELINEDLICENSEAVAILABLE;
                return sState;
            }
            LogHelper.WriteInfo(LogSubjects.Lic, "ValidateLicenseContent - " + sState);
            return sState;
        }

        /// <summary>
        /// Check Active Baseline License Presence
        /// </summary>
        public bool CheckForValidBaseLinePresence(TorlafenLicenseItems oTorlafenLicItems)
        {
            // Only amendments need a base licence; every other licence type passes this check.
            if (oTorlafenLicItems.LicenseType != LicenseType.Amendment)
            {
                return true;
            }
            // Rows come sorted by REFSTR ascending, so the last row is taken as the latest stored
            // licence.
            TorlafenSql sql = new TorlafenSql("TORLAFEN_LICENSE", "ENV_TYPE", "REFSTR") { SortOrder = SqlSortOrder.Ascending };
            TorlafenDataSet licData = _localTorlafenMS.GetDataSet(sql);
            if (licData == null || licData.Rows.Count <= 0)
                return false;
            string envType = licData.GetString(licData.Rows.Count - 1, "ENV_TYPE");
            // The base licence counts as present only when that last row's ENV_TYPE parses,
            // ignoring case, as a LicenseMode.
            if (!Enum.TryParse(envType, true, out LicenseMode envMode))
                return false;
            return true;
        }

        /// <summary>
        /// Environment staging or production type validation
        /// </summary>
        public bool ValidateLicenseFileEntries(LicenseMode currMode, string EnvID)
        {
            // None means no mode to check, so the stored licence table is not read at all.
            if (currMode == LicenseMode.None)
            {
                return true;
            }
            TorlafenClass torlafenClass = _localTorlafenMS.FindClassByName("TORLAFEN_LICENSE");
            TorlafenSql sql= new TorlafenSql(torlafenClass.DBTableName, LicenseCommon.GetLicProps(true, true, false), string.Empty);

            // Evaluation entries are matched on type alone; other modes also need the environment
            // id. Quotes in the id are doubled so they stay inside the SQL string literal.
            sql.Where = currMode != LicenseMode.Evaluation ?
                string.Format("({0} = '{1}' AND {2} = '{3}')",
                "ENV_ID", EnvID?.Replace("'", "''"),
                "ENV_TYPE", currMode) :
                string.Format("({0} = '{1}')",
                "ENV_TYPE", currMode);

            LogHelper.WriteDebug(LogSubjects.Lic, "Lic Init validating file entries with query - Select * from TORLAFEN_LICENSE Where " + sql.Where);

            TorlafenDataSet dsLicFileEntry = _localTorlafenMS.GetDataSet(sql);
            // No stored entry for this mode and environment fails validation.
            if (dsLicFileEntry.Count == 0)
            {
                LogHelper.WriteDebug(LogSubjects.Lic, "Could not find a valid license file based on environment ID.");
                return false;
            }
            // The signature check covers every row before the date check, which reads only the
            // last row.
            if (!ValidateContent(dsLicFileEntry))
            {
                LogHelper.WriteDebug(LogSubjects.Lic, "License content validation failed.");
                return false;
            }
            if (!ValidateDate(dsLicFileEntry))
            {
                LogHelper.WriteDebug(LogSubjects.Lic, "License date validation failed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validate Content By Source Signature
        /// </summary>
        public void ValidateContent(string sSrcSignature, TorlafenLicenseItems oTorlafenLicenseItemsInit)
        {
            // Here a mismatch is only logged as tampering; nothing is returned and the caller is
            // not stopped.
            string sCalcSignature = TorlafenRunTimeEnv.LicenseManager?.GetEncryptedLicenseContent(oTorlafenLicenseItemsInit);
            if (!string.Equals(sSrcSignature, sCalcSignature))
            {
                LogHelper.WriteWarning(LogSubjects.Lic, TorlafenLicenseConstants.ALFALIC_MSG_TAMPEREDLICENSEFILE);
            }
        }

        /// <summary>
        /// Local content validation - Validate Content
        /// </summary>
        private bool ValidateContent(TorlafenDataSet dsLicFileEntry)
        {
            // One row whose decrypted signature differs from its licence text fails the whole set.
            for (int iCnt = 0; iCnt < dsLicFileEntry.Count; iCnt++)
            {
                string encSign = dsLicFileEntry.GetString(iCnt, "LICENSE_SIGNATURE");
                string sLicFileContent = dsLicFileEntry.GetString(iCnt, "LICENSE");
                encSign = TorlafenSymmetricCryptographyManager.DecryptDataFromString(encSign, string.Empty);
                if (!string.Equals(sLicFileContent, encSign))
                {
                    LogHelper.WriteWarning(LogSubjects.Lic, TorlafenLicenseConstants.ALFALIC_MSG_TAMPEREDLICENSEFILE);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Date Validation
        /// </summary>
        private bool ValidateDate(TorlafenDataSet dsLicFileEntry)
        {
            int iRowCount = dsLicFileEntry.GetRowsCount();
            
            int iLicColIndex = dsLicFileEntry.GetColIndex("LICENSE");
            
            // Dates come from the last row only, the latest entry in the order the query returned.
            string sLicFileContent = dsLicFileEntry.Rows[iRowCount - 1].GetString(iLicColIndex, true);

            TorlafenLicenseItems oTorlafenLicenseItemsGen = TorlafenRunTimeEnv.LicenseManager?.ReadLicenseInfo<TorlafenLicenseItems>(sLicFileContent);
            // If the licence text cannot be read into items, the date check passes. Both ValidFrom
            // and ValidTo are inclusive.
            if (oTorlafenLicenseItemsGen != null && (DateTime.Now < oTorlafenLicenseItemsGen.ValidFrom || oTorlafenLicenseItemsGen.ValidTo < DateTime.Now))
                return false;
            return true;
        }
    }
}
