using System;
using System.Text;
using QuanoLix;
using AlfaCore.Licensing;

namespace AlfaCore
{
    /// <summary>
    /// Reads and validates the licence of the environment of one model source. The licence
    /// entries stored in ALFA_LICENSE and the policies in ALFA_LICENSE_DETAILS are read and
    /// checked through the V3 licence classes. Without a stored licence, or when it does not
    /// validate, CurrentLicense and CurrentRules stay null: the environment is not licensed.
    /// </summary>
    public partial class AlfaLicenseManager
    {
        #region Fields
        private readonly AlfaModelSource _ms;
        private readonly ProductScopeManager _productScopeManager;

        /// <summary>
        /// Mode of the stored licence entry of this environment; None until one is read.
        /// </summary>
        public LicenseMode _CurrentLicMode = LicenseMode.None;
        #endregion

        #region Constructors

        public AlfaLicenseManager(AlfaModelSource aMS)
        {
            _ms = aMS;
            _productScopeManager = new ProductScopeManager(aMS);
        }

        #endregion

        #region Properties

        public AlfaModelSource ModelSource => _ms;

        public ProductScopeManager ProductScopeManager => _productScopeManager;

        /// <summary>
        /// The validated licence, or null when the environment is not licensed.
        /// </summary>
        public IAlfaLicense CurrentLicense { get; private set; }

        /// <summary>
        /// The mode-specific V3 rules of the validated licence, or null when not licensed.
        /// </summary>
        public AlfaCore.Licensing.V3.AlfaLicense CurrentRules { get; private set; }

        /// <summary>
        /// Licence information given to the alias by its owner; null when none was given.
        /// </summary>
        public IAlfaLicense AliasLicenseInfo { get; set; }

        /// <summary>
        /// True when the current licence supports workspaces at design time; false without a
        /// licence.
        /// </summary>
        public bool SupportWorkspace_Design => CurrentLicense != null && CurrentLicense.SupportWorkspaces_Design;

        #endregion

        #region Reading

        /// <summary>
        /// Re-scans the licence strings an XML object holds (AlfaViewManager.RescanLicense asks each
        /// object after the model source's identification changed). This licence manager keeps no
        /// licence strings in XML objects and rewrites none, so no object changes: false.
        /// </summary>
        public bool RescanLicense(AlfaXmlObject anObj)
        {
            return false;
        }

        /// <summary>
        /// The unique identifier of the database of this environment (the id a licence is issued
        /// for); empty when it cannot be determined.
        /// </summary>
        public string GetDbGlobalId()
        {
            try
            {
                var sysInfo = _ms?.DB?.GetGlobalIdSystemPart();
                return sysInfo != null ? sysInfo.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.License, "Lic reading the database id failed", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the stored licence of this environment: its mode from the latest ALFA_LICENSE
        /// entry for this environment id (or an evaluation entry), then the rules through
        /// the V3 licence, which validates the stored entries. Leaves the manager unlicensed when
        /// any step fails.
        /// </summary>
        public void ReadRunTimeLicense()
        {
            CurrentLicense = null;
            CurrentRules = null;
            _CurrentLicMode = LicenseMode.None;

            string envId = GetDbGlobalId();
            AlfaDataSet ds = ReadLicenseEntries("ENV_TYPE,ENV_ID");
            if (ds == null) return;

            for (int i = ds.Count - 1; i >= 0; i--)
            {
                if (!Enum.TryParse(ds.GetString(i, "ENV_TYPE"), true, out LicenseMode mode) || mode == LicenseMode.None)
                    continue;
                if (mode == LicenseMode.Evaluation || (!string.IsNullOrWhiteSpace(envId) && string.Equals(ds.GetString(i, "ENV_ID"), envId)))
                {
                    _CurrentLicMode = mode;
                    break;
                }
            }
            if (_CurrentLicMode == LicenseMode.None)
            {
                LogHelper.WriteInfo(LogSubjects.License, "Lic no licence entry found for this environment.");
                return;
            }

            CurrentRules = new AlfaCore.Licensing.V3.AlfaLicense().Init(this, _CurrentLicMode);
            CurrentLicense = CurrentRules;
        }

        /// <summary>
        /// Validates the licence read by ReadRunTimeLicense: it must exist and hold at least one
        /// active policy. Otherwise the manager is left unlicensed.
        /// </summary>
        public void ValidateRunTimeLicense()
        {
            if (CurrentRules == null || !CurrentRules.HasActiveLicense())
            {
                LogHelper.WriteWarning(LogSubjects.License, "Lic no valid licence: the environment is not licensed.");
                CurrentRules = null;
                CurrentLicense = null;
                return;
            }
            _productScopeManager.ReadFromDatabase();
        }

        /// <summary>
        /// Reads one policy row of a licence details data set.
        /// </summary>
        public AlfaLicenseItemContent ReadLicenseInfo(AlfaDataSet ds, int iRow)
        {
            AlfaLicenseItemContent item = new AlfaLicenseItemContent();
            item.ReadFromDataSet(ds, iRow);
            return item;
        }

        /// <summary>
        /// Reads licence content (XML) into T; null when the content cannot be read.
        /// </summary>
        public T ReadLicenseInfo<T>(string sLicContent) where T : class
        {
            if (string.IsNullOrWhiteSpace(sLicContent)) return null;
            try
            {
                return XmlSerializableUtils.DeserializeFromXml<T>(sLicContent);
            }
            catch (Exception ex)
            {
                LogHelper.WriteWarning(LogSubjects.License, "Lic content could not be read: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the licence content (XML) of a file into T; null when the file cannot be read.
        /// </summary>
        public T ReadLicenseInfoFromFile<T>(string sFileName) where T : class
        {
            try
            {
                return ReadLicenseInfo<T>(System.IO.File.ReadAllText(sFileName));
            }
            catch (Exception ex)
            {
                LogHelper.WriteWarning(LogSubjects.License, "Lic file could not be read: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The licence content its signature holds (the signature keeps the content's XML,
        /// encrypted with the licence key), with the signature kept; null when there is no
        /// signature or it does not read (the licence key is 030's placeholder, no key: none reads).
        /// </summary>
        public AlfaLicenseItems SwitchToSignature(AlfaLicenseItems oLicItems)
        {
            if (oLicItems == null || string.IsNullOrWhiteSpace(oLicItems.Signature)) return null;
            try
            {
                AlfaLicenseItems signed = ReadLicenseInfo<AlfaLicenseItems>(FenlaNex.Licensing.General.EncryptionManager.DecryptFromBase64(oLicItems.Signature));
                if (signed != null) signed.Signature = oLicItems.Signature;
                return signed;
            }
            catch (Exception ex)
            {
                LogHelper.WriteWarning(LogSubjects.License, "Lic signature could not be read: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Would sign licence content (its XML, without the signature, encrypted), which makes a
        /// licence row that the licence check accepts. Signing licences is not part of this build:
        /// the call is refused.
        /// </summary>
        public string GetEncryptedLicenseContent(AlfaLicenseItems oLicItems)
        {
            throw new NotSupportedException(Tr.Translate("Licences cannot be issued or applied here."));
        }

        /// <summary>
        /// Would check licence content before it is stored. Storing licences is not part of this
        /// build: every content is refused, with the text that says so.
        /// </summary>
        public string ValidateLicenseContent(AlfaLicenseItems oLicItems)
        {
            return Tr.Translate("Licences cannot be issued or applied here.");
        }

        /// <summary>
        /// The stored licences of the environment (without their content), the latest last; empty
        /// when the licence class does not exist.
        /// </summary>
        public AlfaDataSet GetLicenseDataSet()
        {
            return ReadLicenseEntries(AlfaCore.Licensing.V3.LicenseCommon.GetLicProps(false, false)) ?? new AlfaDataSet();
        }

        /// <summary>
        /// The usage of every stored licence and its policies, as JSON with its digest.
        /// </summary>
        public string LicenseConsumptionDetails()
        {
            return new AlfaLicenseUsageTracker(_ms).ReadCurrentLicenseUsage();
        }

        /// <summary>
        /// Records a licence usage report (its file name, where it was uploaded to and the serial
        /// numbers it covers) in LICENSECONSUMPTION_TRACKER; false when that class does not exist
        /// or the record cannot be written.
        /// </summary>
        public bool CreateUsageTracker(string sFileName, string sUploadedTo, System.Collections.Generic.List<string> lstSerialNumbers)
        {
            AlfaClass trackerClass = _ms?.FindClassByName(AlfaCore.Licensing.V3.AlfaLicenseConstants.Class_LICENSECONSUMPTION_TRACKER);
            if (trackerClass == null) return false;
            try
            {
                _ms.StartInMemoryTransaction(true);
                AlfaInstance inst = _ms.CreateInstance(trackerClass);
                inst.PutValue("Name", System.IO.Path.GetFileName(sFileName));
                inst.PutValue("UPLOADEDTO", sUploadedTo);
                inst.PutValue("SERIALNUMBERS", string.Join(",", lstSerialNumbers));
                _ms.EndInMemoryTransaction(true, false);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.License, "Lic usage tracker could not be written", ex);
                return false;
            }
        }

        /// <summary>
        /// The next licence report date of the latest stored licence of the environment;
        /// DateTime.MinValue when none is stored or it names none.
        /// </summary>
        public DateTime GetNextLicenseReportDate(string sEnvID)
        {
            AlfaDataSet ds = ReadLicenseEntries("ENV_TYPE,ENV_ID,LICENSE");
            if (ds == null) return DateTime.MinValue;

            for (int i = ds.Count - 1; i >= 0; i--)
            {
                if (!string.Equals(ds.GetString(i, "ENV_TYPE"), _CurrentLicMode.ToString(), StringComparison.OrdinalIgnoreCase))
                    continue;
                if (_CurrentLicMode != LicenseMode.Evaluation && !string.Equals(ds.GetString(i, "ENV_ID"), sEnvID))
                    continue;
                AlfaLicenseItems items = ReadLicenseInfo<AlfaLicenseItems>(ds.GetString(i, "LICENSE"));
                if (items == null || string.IsNullOrWhiteSpace(items.sNextLicReportDate)) return DateTime.MinValue;
                return items.NextLicReportDate;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// A new licence serial number (for a licence being written up; it signs nothing).
        /// </summary>
        public string CreateLicenseSerialNumber()
        {
            return AlfaGuid.NewLicenseSerial();
        }

        /// <summary>
        /// The alert text when the licence in force runs out within iDays days; blank for no
        /// alert (also without a licence in force, which has nothing to run out).
        /// </summary>
        public string GetLicenseAlerts(int iDays)
        {
            if (CurrentRules == null) return string.Empty;
            int iValidFor = CurrentRules.GetValidityDays(GetNextLicenseReportDate(GetDbGlobalId()));
            if (iValidFor < 0 || iValidFor > iDays) return string.Empty;
            return string.Format(Tr.Translate("The licence runs out in {0} days."), iValidFor);
        }

        /// <summary>
        /// The stored licence entries sorted by REFSTR (the latest last); null when the licence
        /// class does not exist.
        /// </summary>
        private AlfaDataSet ReadLicenseEntries(string sProps)
        {
            if (_ms == null || _ms.FindClassByName("ALFA_LICENSE") == null) return null;
            AlfaSql sql = new AlfaSql("ALFA_LICENSE", sProps, "REFSTR") { SortOrder = SqlSortOrder.Ascending };
            return _ms.GetDataSet(sql);
        }

        #endregion

        #region Checks

        /// <summary>
        /// True when the user may log in to the given product under the current licence; false
        /// without a valid licence or when its login policy declines the user.
        /// </summary>
        public bool ValidateQuanoLixLicense(AlfaUser anUser, string sProduct)
        {
            if (CurrentRules == null)
            {
                LogHelper.WriteWarning(LogSubjects.License, "Lic " + sProduct + ": not licensed.");
                return false;
            }
            AlfaLicenseValidationState state = CurrentRules.CheckUserLogin(anUser, CurrentRules);
            if (state == null) return false;
            switch (state.Result)
            {
                case AlfaLicenseValidationState.Results.OK:
                case AlfaLicenseValidationState.Results.Valid:
                case AlfaLicenseValidationState.Results.Warning:
                    return true;
                default:
                    LogHelper.WriteWarning(LogSubjects.License, "Lic " + sProduct + ": " + state.Message);
                    return false;
            }
        }

        /// <summary>
        /// True when the current licence includes the expand module; false without a licence.
        /// </summary>
        public bool HasExpandModule(AlfaCore.Design.ExpandModule.Types aModule)
        {
            return CurrentLicense != null && CurrentLicense.HasExpandModule(aModule);
        }

        /// <summary>
        /// True when the object belongs to no workspace or to one the licence includes; false
        /// without a licence.
        /// </summary>
        public bool IsMatchWorkspaces(IIxviDexInfo anObj)
        {
            if (CurrentLicense == null) return false;
            AlfaStrArray workspaces = anObj?.TechInfo?.Workspaces;
            if (workspaces == null || workspaces.Count == 0) return true;
            AlfaStrArray licensed = _productScopeManager.LicenseWorkspaces;
            for (int i = 0; i < workspaces.Count; i++)
            {
                if (licensed.Contains(workspaces[i])) return true;
            }
            return false;
        }

        #endregion
    }
}
