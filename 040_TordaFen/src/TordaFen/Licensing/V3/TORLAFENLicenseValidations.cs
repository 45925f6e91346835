/*
 * Checks a licence before and after it is stored. ValidateLicenseContent tests uploaded licence
 * items against the deployment's environment ID and, for amendments, against a stored baseline
 * licence. It returns an empty string on success or a message constant on failure.
 * ValidateLicenseFileEntries re-reads the stored ALFA_LICENSE rows for a mode and runs the
 * signature check and then the date check over them. All class lookups and queries go through the
 * model source given to the constructor, and two small helpers report the audit flags of the
 * user-login class and of the model source alias.
 */
using System;
using QuanoLix;

namespace AlfaCore.Licensing.V3
{
    public class AlfaLicenseValidations
    {
        /// <summary>
        /// Model source set at construction and shared by every lookup, dataset query and
        /// audit-flag read in this class.
        /// </summary>
        protected AlfaModelSource _localAlfaMS;

        public AlfaLicenseValidations(AlfaModelSource oAlfaMS)
        {
            _localAlfaMS = oAlfaMS;
        }

        /// <summary>
        /// Validate Audit Requirement - User Login
        /// </summary>
        public bool UserLoginAuditEnabled()
        {
            // Returns false when the login detail class is not defined in the model, not only when
            // its audit flag is off.
            AlfaClass alfaClass = _localAlfaMS.FindClassByName(AlfaUserManager.CLASS_USERLOGIN_DETAIL);
            if (alfaClass != null)
            {
                if (alfaClass.Audit)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// MS Alias Audit Enabled
        /// </summary>
        public bool MSAliasAuditEnabled()
        {
            return _localAlfaMS.Alias.Audit;
        }

        /// <summary>
        /// Validate license file content values and environment id match. 
        /// </summary>
        public string ValidateLicenseContent(AlfaLicenseItems oAlfaLicenseItems, string sEncryptLic, string sEnvID)
        {
            string sState = string.Empty;
            // A null items object is reported as an empty upload. Because success returns an empty
            // string, callers test for emptiness rather than for a success text.
            if (oAlfaLicenseItems == null)
            {
                sState = AlfaLicenseConstants.ALFALIC_MSG_EMPTYFILEUPLOAD;
                return sState;
            }
            // Verify that the ENV_ID in the License matches the Deployment ID.
            if (string.IsNullOrWhiteSpace(oAlfaLicenseItems.CustomerDataBaseId))
            {
                sState = AlfaLicenseConstants.ALFALIC_MSG_EMPTYUNIQUEIDLOAD;
                return sState;
            }

            // Evaluation and Developer licences skip the environment match, so sEnvID is not read
            // for them. Otherwise the IDs match when either one contains the other; for example,
            // licence ID 123 against environment ID ABC-123 passes.
            if (oAlfaLicenseItems.LicenseCategory != LicenseMode.Evaluation &&
                oAlfaLicenseItems.LicenseCategory != LicenseMode.Developer &&
                !sEnvID.Contains(oAlfaLicenseItems.CustomerDataBaseId) &&
                !oAlfaLicenseItems.CustomerDataBaseId.Contains(sEnvID) &&
                !string.Equals(sEnvID, oAlfaLicenseItems.CustomerDataBaseId))
            {
                sState = AlfaLicenseConstants.ALFALIC_MSG_EMPTYUNIQUEIDNOMATCHLOAD;
                return sState;
            }

            // If the license does contain the right deployment ID only then check for the presence of Active Base License
            if (!CheckForValidBaseLinePresence(oAlfaLicenseItems))
            {
                sState = AlfaLicenseConstants.ALFALIC_MSG_NOACTIVEBASELINEDLICENSEAVAILABLE;
                return sState;
            }
            // Reached only on the success path, so the logged state is always empty here.
            LogHelper.WriteInfo(LogSubjects.License, "ValidateLicenseContent - " + sState);
            return sState;
        }

        /// <summary>
        /// Check Active Baseline License Presence
        /// </summary>
        public bool CheckForValidBaseLinePresence(AlfaLicenseItems oAlfaLicItems)
        {
            // Only amendments need a stored baseline; any other licence type passes at once.
            if (oAlfaLicItems.LicenseType != LicenseType.Amendment)
            {
                return true;
            }
            // Rows are sorted by REFSTR ascending, so the row read below is the one with the
            // highest REFSTR.
            AlfaSql sql = new AlfaSql("ALFA_LICENSE", "ENV_TYPE", "REFSTR") { SortOrder = SqlSortOrder.Ascending };
            AlfaDataSet licData = _localAlfaMS.GetDataSet(sql);
            if (licData == null || licData.Rows.Count <= 0)
                return false;
            string envType = licData.GetString(licData.Rows.Count - 1, "ENV_TYPE");
            // The baseline counts as present when the last row's ENV_TYPE parses, ignoring case,
            // as a LicenseMode name or numeric value.
            if (!Enum.TryParse(envType, true, out LicenseMode envMode))
                return false;
            return true;
        }

        /// <summary>
        /// Environment staging or production type validation
        /// </summary>
        public bool ValidateLicenseFileEntries(LicenseMode currMode, string EnvID)
        {
            // Mode None needs no stored licence and passes without a query.
            if (currMode == LicenseMode.None)
            {
                return true;
            }
            AlfaClass alfaClass = _localAlfaMS.FindClassByName("ALFA_LICENSE");
            AlfaSql sql= new AlfaSql(alfaClass.DBTableName, LicenseCommon.GetLicProps(true, true, false), string.Empty);

            // Non-evaluation modes must match both ENV_ID and ENV_TYPE, while evaluation matches
            // on type alone, so any stored evaluation row qualifies. Single quotes in the ID are
            // doubled to keep the SQL literal intact, and the mode is written as its enum name.
            sql.Where = currMode != LicenseMode.Evaluation ?
                string.Format("({0} = '{1}' AND {2} = '{3}')",
                "ENV_ID", EnvID?.Replace("'", "''"),
                "ENV_TYPE", currMode) :
                string.Format("({0} = '{1}')",
                "ENV_TYPE", currMode);

            LogHelper.WriteDebug(LogSubjects.License, "Lic Init validating file entries with query - Select * from ALFA_LICENSE Where " + sql.Where);

            AlfaDataSet dsLicFileEntry = _localAlfaMS.GetDataSet(sql);
            // An empty result fails here, before the signature and date checks that read rows from
            // this set.
            if (dsLicFileEntry.Count == 0)
            {
                LogHelper.WriteDebug(LogSubjects.License, "Could not find a valid license file based on environment ID.");
                return false;
            }
            // The signature check runs first, so a tampered row fails without its dates being
            // read.
            if (!ValidateContent(dsLicFileEntry))
            {
                LogHelper.WriteDebug(LogSubjects.License, "License content validation failed.");
                return false;
            }
            if (!ValidateDate(dsLicFileEntry))
            {
                LogHelper.WriteDebug(LogSubjects.License, "License date validation failed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validate Content By Source Signature
        /// </summary>
        public void ValidateContent(string sSrcSignature, AlfaLicenseItems oAlfaLicenseItemsInit)
        {
            // The signature is recomputed from the items by the runtime licence manager. A
            // mismatch is only logged, because the method returns nothing to signal failure to its
            // caller.
            string sCalcSignature = AlfaRunTimeEnv.LicenseManager?.GetEncryptedLicenseContent(oAlfaLicenseItemsInit);
            if (!string.Equals(sSrcSignature, sCalcSignature))
            {
                LogHelper.WriteWarning(LogSubjects.License, AlfaLicenseConstants.ALFALIC_MSG_TAMPEREDLICENSEFILE);
            }
        }

        /// <summary>
        /// Local content validation - Validate Content
        /// </summary>
        private bool ValidateContent(AlfaDataSet dsLicFileEntry)
        {
            // One row whose decrypted signature differs from its licence text fails the whole set.
            // The signature is read with the licence key, 030's placeholder, which is no key: the
            // read throws, so no row passes.
            for (int iCnt = 0; iCnt < dsLicFileEntry.Count; iCnt++)
            {
                string encSign = dsLicFileEntry.GetString(iCnt, "LICENSE_SIGNATURE");
                string sLicFileContent = dsLicFileEntry.GetString(iCnt, "LICENSE");
                // The decoded value replaces the stored signature and is compared ordinally with
                // the LICENSE text, so any difference in case or whitespace counts as tampering.
                encSign = FenlaNex.Licensing.General.EncryptionManager.DecryptFromBase64(encSign);
                if (!string.Equals(sLicFileContent, encSign))
                {
                    LogHelper.WriteWarning(LogSubjects.License, AlfaLicenseConstants.ALFALIC_MSG_TAMPEREDLICENSEFILE);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Date Validation
        /// </summary>
        private bool ValidateDate(AlfaDataSet dsLicFileEntry)
        {
            int iRowCount = dsLicFileEntry.GetRowsCount();
            
            int iLicColIndex = dsLicFileEntry.GetColIndex("LICENSE");
            
            // Only the last row's LICENSE column is parsed, so when several rows match, the dates
            // of the earlier rows are not checked.
            string sLicFileContent = dsLicFileEntry.Rows[iRowCount - 1].GetString(iLicColIndex, true);

            AlfaLicenseItems oAlfaLicenseItemsGen = AlfaRunTimeEnv.LicenseManager?.ReadLicenseInfo<AlfaLicenseItems>(sLicFileContent);
            // Both bounds are inclusive: a current time equal to ValidFrom or ValidTo passes. If
            // the licence manager is absent or reading yields null, the date check passes.
            if (oAlfaLicenseItemsGen != null && (DateTime.Now < oAlfaLicenseItemsGen.ValidFrom || oAlfaLicenseItemsGen.ValidTo < DateTime.Now))
                return false;
            return true;
        }
    }
}
