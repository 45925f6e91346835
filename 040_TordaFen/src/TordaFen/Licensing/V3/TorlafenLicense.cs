/*
 * Loads the active license policy rows from the model database, sorts them into login,
 * object-creation and access policy groups, and hands that shared item set to a license subclass
 * chosen by mode. Init must run first: it binds the manager, reads the environment id, validates
 * the license file entries, loads the items and builds the subclass. The Check methods take that
 * subclass as currentRules and dispatch on its exact runtime type to the matching Apply method,
 * logging any exception instead of throwing it. The remaining members answer feature questions,
 * reduce policy end dates to a count of days left, and test whether any policy is active today.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using System;
using System.Collections.Generic;
using AlfaExpandModule = AlfaCore.Design.ExpandModule;

namespace AlfaCore.Licensing.V3
{
    [System.Xml.Serialization.XmlRoot(ElementName = "License")]
    public partial class AlfaLicense : IAlfaLicense
    {
        /// <summary>
        /// Filled by Init from the manager's database global id; a blank value makes Init return
        /// null.
        /// </summary>
        public string EnvID { get; set; } = "";
        public DateTime ActivationDate { get; set; } = DateTime.MinValue;
        public LicenseMode EnvType { get; set; } = LicenseMode.None;
        public string EnvName { get; set; } = "";
        /// <summary>
        /// Set only on the subclass instance that Init returns, from the manager's next report date
        /// for EnvID.
        /// </summary>
        public DateTime NextLicReportDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Bound by Init; most members dereference it, so Init must have been called with a
        /// non-null manager first.
        /// </summary>
        protected AlfaLicenseManager _licMan;
        /// <summary>
        /// Starts as an empty item set. Init replaces it with the rows read from the database and
        /// passes the same object to the subclass constructor.
        /// </summary>
        protected AlfaLicenseItems? masterAlfaLicenseItems = new AlfaLicenseItems();

        public KeyVersion LicVersion => KeyVersion.V3;

        /// <summary>
        /// An empty list grants every module in Developer mode; otherwise only the listed module
        /// types count as licensed.
        /// </summary>
        public List<AlfaExpandModule.Types> LicensedExpandModules = new List<AlfaExpandModule.Types>();
        /// <summary>
        /// While this reference is empty and alias license info exists, HasExpand, HasDeveloper and
        /// (in web service mode) HasExpandModule defer to the alias info.
        /// </summary>
        public AlfaReference ExpandModuleLicPolicy = AlfaReference.Empty;
        /// <summary>
        /// Returns a new mode-specific instance, not this one. It returns null if the manager is
        /// null, EnvID is blank, validation fails, or licMode has no case (for example None).
        /// Evaluation builds the same CUSTLicense as Custom.
        /// </summary>
        public AlfaLicense? Init(AlfaLicenseManager? olicMgr, LicenseMode licMode)
        {
            _licMan = olicMgr;
            if (_licMan == null)
            {
                LogHelper.WriteDebug(LogSubjects.All, "Lic Init olicMgr is null");
                return null;
            }
            EnvID = _licMan.GetDbGlobalId();
            LogHelper.WriteInfo(LogSubjects.All, "Lic Init reading EnvID " + EnvID);
            if (string.IsNullOrWhiteSpace(EnvID))
            {
                return null;
            }
            ActivationDate = DateTime.MinValue;
            EnvType = licMode;
            AlfaLicenseValidations oValidation = new AlfaLicenseValidations(_licMan.ModelSource);
            // Validation uses the manager's current mode, not the licMode argument, together with
            // the EnvID read above.
            if (!oValidation.ValidateLicenseFileEntries(_licMan._CurrentLicMode, EnvID))
            {
                LogHelper.WriteInfo(LogSubjects.All, AlfaLicenseConstants.ALFALIC_MSG_INVALIDLICCONTENT);
                return null;
            }           
            // Must follow the assignment of _licMan, because the read goes through the manager's
            // model source.
            masterAlfaLicenseItems = ReadLicenseItems();
            LogHelper.WriteInfo(LogSubjects.All, string.Format($"Lic Init reading based on Mode {licMode}"));
            AlfaLicense? ret = null;
            switch (licMode)
            {
                case LicenseMode.Developer:
                    ret = new DEVLicense(_licMan, masterAlfaLicenseItems);
                    break;
                case LicenseMode.PLM:
                    ret = new PLMLicense(_licMan, masterAlfaLicenseItems);
                    break;
                case LicenseMode.QA:
                    ret = new QALicense(_licMan, masterAlfaLicenseItems);
                    break;
                case LicenseMode.Support:
                    ret = new SUPLicense(_licMan, masterAlfaLicenseItems);
                    break;
                case LicenseMode.Custom:
                    ret = new CUSTLicense(_licMan, masterAlfaLicenseItems);
                    break;
                case LicenseMode.Evaluation:
                    ret = new CUSTLicense(_licMan, masterAlfaLicenseItems);
                    break;
            }
            // The subclass was built separately, so EnvID and the next report date are copied onto
            // it here.
            if (ret != null)
            {
                ret.EnvID = EnvID;
                ret.NextLicReportDate = _licMan.GetNextLicenseReportDate(EnvID);
            }
            return ret;
        }               
        public bool HasExpand
        {
            get
            {
                // Without a local policy reference, alias info decides; if there is a local
                // reference, or no alias info, the answer is true.
                if (AlfaReference.IsNullOrEmpty(ExpandModuleLicPolicy) && _licMan.AliasLicenseInfo != null) return _licMan.AliasLicenseInfo.HasExpand;

                return true;
            }
        }

        public bool HasDeveloper
        {
            get
            {
                // Same deferral as HasExpand, but the fallback is false.
                if (AlfaReference.IsNullOrEmpty(ExpandModuleLicPolicy) && _licMan.AliasLicenseInfo != null) return _licMan.AliasLicenseInfo.HasDeveloper;

                return false;
            }
        }

        public bool HasExpandModule(AlfaExpandModule.Types aType)
        {
            // In web service mode, with no local policy reference and alias info present, the
            // alias info decides alone.
            if (AlfaReference.IsNullOrEmpty(ExpandModuleLicPolicy) && _licMan.AliasLicenseInfo!=null && AlfaRunTimeEnv.AlfaMode == AlfaMode.WebService) return _licMan.AliasLicenseInfo.HasExpandModule(aType);      
            // Reads the mode from the global runtime license manager rather than from _licMan.
            if (LicensedExpandModules.Count <= 0 && AlfaRunTimeEnv.LicenseManager._CurrentLicMode == LicenseMode.Developer) return true;
            
            return LicensedExpandModules.Contains(aType);
        }

        public void CheckValidity(DateTime aDate)
        {
        }

        public bool HasClasses(AlfaStrArray classes)
        { 
            return true;
        }

        public int GetMaxClassInstancesCount(string aClassName)
        { 
            return int.MaxValue;
        }

        public int GetMaxConcurrentUserCount()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Returns false when no items are loaded or all three lists are empty. Otherwise it
        /// returns true as soon as any list has an item active on today's local date; access
        /// policies count only when bConsiderAccessPolicies is true.
        /// </summary>
        public bool HasActiveLicense(bool bConsiderAccessPolicies = true)
        {
            if (masterAlfaLicenseItems == null) return false;

            // If any group is null, its comparison yields false and this early exit is skipped;
            // the per-list checks below then treat a null list as having no items.
            if (masterAlfaLicenseItems?.UserLoginPolicies?.lstAlfaLicenseItems.Count == 0 && 
                masterAlfaLicenseItems?.ObjectCreationPolicies?.lstAlfaLicenseItems.Count == 0 &&
                masterAlfaLicenseItems?.UserAccessPolicies?.lstAlfaLicenseItems.Count == 0) return false;

            if (HasActiveLicense(masterAlfaLicenseItems?.UserLoginPolicies?.lstAlfaLicenseItems) == true) return true;
            if (HasActiveLicense(masterAlfaLicenseItems?.ObjectCreationPolicies?.lstAlfaLicenseItems) == true) return true;
            if (bConsiderAccessPolicies && HasActiveLicense(masterAlfaLicenseItems?.UserAccessPolicies?.lstAlfaLicenseItems) == true) return true;

            return false;
        }

        /// <summary>
        /// Active is set in ReadLicenseItems when any login item has IsActive, so validity dates
        /// are not considered here.
        /// </summary>
        public bool HasValidUserLoginPolicy()
        {
            if (masterAlfaLicenseItems?.UserLoginPolicies == null || masterAlfaLicenseItems.UserLoginPolicies.Active == false) return false;

            return true;
        }

        /// <summary>
        /// Matching uses exact GetType equality, so a type outside the five listed gets no result
        /// and null is returned. It uses the items of currentRules, not those of this instance.
        /// </summary>
        public AlfaLicenseValidationState? CheckUserLogin(AlfaUser? aUser, AlfaLicense? currentRules)
        {  
            AlfaLicenseValidationState? retVal = null;
            try
            {
                if (currentRules == null) return null;

                if (currentRules.GetType() == typeof(DEVLicense)) retVal = ((DEVLicense)currentRules).ApplyUserLoginPolicy(currentRules.masterAlfaLicenseItems.UserLoginPolicies, aUser);

                if (currentRules.GetType() == typeof(PLMLicense)) retVal = ((PLMLicense)currentRules).ApplyUserLoginPolicy(currentRules.masterAlfaLicenseItems.UserLoginPolicies, aUser);

                if (currentRules.GetType() == typeof(QALicense)) retVal = ((QALicense)currentRules).ApplyUserLoginPolicy(currentRules.masterAlfaLicenseItems.UserLoginPolicies, aUser);

                if (currentRules.GetType() == typeof(SUPLicense)) retVal = ((SUPLicense)currentRules).ApplyUserLoginPolicy(currentRules.masterAlfaLicenseItems.UserLoginPolicies, aUser);

                if (currentRules.GetType() == typeof(CUSTLicense)) retVal = ((CUSTLicense)currentRules).ApplyUserLoginPolicy(currentRules.masterAlfaLicenseItems.UserLoginPolicies, aUser);

                LogHelper.WriteInfo(LogSubjects.All, string.Format($"Applied login - current rule type {currentRules.GetType()}"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.All, string.Format($"Error in User login validation {ex} : {ex.Message}"));
            }
            // If the Apply call throws, retVal keeps its null value and the error is only logged.
            return retVal;
        }

        /// <summary>
        /// Same exact-type dispatch as CheckUserLogin, applied to the object-creation group with
        /// the class name and the count iCount.
        /// </summary>
        public AlfaLicenseValidationState? CheckObjectCreation(string aClassName, AlfaLicense? currentRules, int iCount)
        {
            AlfaLicenseValidationState? retVal = null;
            try
            {
                if (currentRules == null) return null;

                if (currentRules.GetType() == typeof(DEVLicense)) retVal = ((DEVLicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterAlfaLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                if (currentRules.GetType() == typeof(PLMLicense)) retVal = ((PLMLicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterAlfaLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                if (currentRules.GetType() == typeof(QALicense)) retVal = ((QALicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterAlfaLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                if (currentRules.GetType() == typeof(SUPLicense)) retVal = ((SUPLicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterAlfaLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                if (currentRules.GetType() == typeof(CUSTLicense)) retVal = ((CUSTLicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterAlfaLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                LogHelper.WriteInfo(LogSubjects.All, string.Format($"Applied Objcreation - currentrule type {currentRules.GetType()}"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.All, string.Format($"Error in object Creation validation {ex} : {ex.Message}"));
            }
            return retVal;
        }

        /// <summary>
        /// Same exact-type dispatch, applied to the access policy group for the given user and type
        /// string.
        /// </summary>
        public AlfaLicenseValidationState? CheckCommodityAccessibility(AlfaLicense? currentRules, AlfaUser? aUser, string sType)
        {
            AlfaLicenseValidationState? retVal = null;
            try
            {
                if (currentRules == null) return null;

                if (currentRules.GetType() == typeof(DEVLicense)) retVal = ((DEVLicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterAlfaLicenseItems.UserAccessPolicies, aUser, sType);

                if (currentRules.GetType() == typeof(PLMLicense)) retVal = ((PLMLicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterAlfaLicenseItems.UserAccessPolicies, aUser, sType);

                if (currentRules.GetType() == typeof(QALicense)) retVal = ((QALicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterAlfaLicenseItems.UserAccessPolicies, aUser, sType);

                if (currentRules.GetType() == typeof(SUPLicense)) retVal = ((SUPLicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterAlfaLicenseItems.UserAccessPolicies, aUser, sType);

                if (currentRules.GetType() == typeof(CUSTLicense)) retVal = ((CUSTLicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterAlfaLicenseItems.UserAccessPolicies, aUser, sType);

                LogHelper.WriteInfo(LogSubjects.All, string.Format($"Applied Access - currentrule type {currentRules.GetType()}"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.All, string.Format($"Error in Access validation {ex} : {ex.Message}"));
            }
            return retVal;
        }

        /// <summary>
        /// Returns the group object held in the item set itself; null only when no item set is
        /// loaded.
        /// </summary>
        public AlfaLicUserLoginPolicies? GetUserLoginPolicies()
        {
            if (masterAlfaLicenseItems == null) return null;
            var x = masterAlfaLicenseItems.UserLoginPolicies;
            return x;
        }

        public AlfaLicObjectCreationPolicies? GetObjectCreationPolicies()
        {
            if (masterAlfaLicenseItems == null) return null;
            var x = masterAlfaLicenseItems.ObjectCreationPolicies;
            return x;
        }       

        /// <summary>
        /// Returns -1 when all three lists are empty. If the report date is valid, it returns the
        /// whole days until that date; otherwise it returns the smallest day count to any item's
        /// ValidTo across all groups.
        /// </summary>
        public int GetValidityDays(DateTime dtNextLicenseReportDate)
        {
            int iValidFor = -1;
            // masterAlfaLicenseItems is dereferenced without a null check here, unlike the other
            // members.
            if (masterAlfaLicenseItems.UserLoginPolicies?.lstAlfaLicenseItems.Count == 0 &&
                masterAlfaLicenseItems.ObjectCreationPolicies?.lstAlfaLicenseItems.Count == 0 &&
                masterAlfaLicenseItems.UserAccessPolicies?.lstAlfaLicenseItems.Count ==0) return iValidFor;

            // Uses the database server's current time, while HasActiveLicense compares against the
            // local clock.
            DateTime dtCurrentDate = AlfaSql.GetCurrentDbDateTime_AsDateTime(_licMan.ModelSource);

            if (LicenseCommon.IsDateValid(dtNextLicenseReportDate))
            {
                // TimeSpan.Days truncates toward zero, so 36 hours ahead gives 1 and 20 hours past
                // gives 0.
                int iNewValue = (dtNextLicenseReportDate - dtCurrentDate).Days;
                // Validate(-1, x) returns x, so the result is simply the day count to the report
                // date.
                iValidFor = Validate(iValidFor, iNewValue);
                return iValidFor;
            }
            masterAlfaLicenseItems.UserLoginPolicies?.lstAlfaLicenseItems.ForEach(item =>
            {
                int iNewValue = (item.ValidTo - dtCurrentDate).Days;               
                iValidFor = Validate(iValidFor, iNewValue);
            });

            masterAlfaLicenseItems.ObjectCreationPolicies?.lstAlfaLicenseItems.ForEach(item =>
            {
                int iNewValue = (item.ValidTo - dtCurrentDate).Days;
                iValidFor = Validate(iValidFor, iNewValue);
            });

            masterAlfaLicenseItems.UserAccessPolicies?.lstAlfaLicenseItems.ForEach(item =>
            {
                int iNewValue = (item.ValidTo - dtCurrentDate).Days;
                iValidFor = Validate(iValidFor, iNewValue);
            });

            return iValidFor;
        }        

        /// <summary>
        /// Each returned row is sorted by its POLICY_TYPE into one of three freshly created groups.
        /// If the license detail class is not found, the item set is returned before those groups
        /// are created here.
        /// </summary>
        private AlfaLicenseItems? ReadLicenseItems()
        {
            AlfaLicenseItems retVal = new AlfaLicenseItems();
            AlfaClass? classInfo = _licMan.ModelSource.FindClassByName("ALFA_LICENSE_DETAILS");
            if (classInfo == null) return retVal;
            // The ACTIVERULE column is compared against the encrypted form of true.ToString(), so
            // only rows holding that exact encrypted text are loaded.
            string strTrue = AlfaSymmetricCryptographyManager.EncryptDataToString(true.ToString());
            string activeRuleStr = "ACTIVERULE";

            // On Oracle the column is converted to character data before the IN comparison.
            if (_licMan.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
                activeRuleStr = "TO_CHAR(ACTIVERULE)";
            }
            string sSql = "Select * from " + classInfo.DBTableName + " Where " + activeRuleStr + " in ('" + strTrue + "')";
            AlfaDataSet oDs = _licMan.ModelSource.GetDataSetSql(sSql);
            // The groups are created before the loop, so the Add calls below always have a list to
            // add to, even when no rows come back.
            retVal.ObjectCreationPolicies = new AlfaLicObjectCreationPolicies() { lstAlfaLicenseItems = new List<AlfaLicenseItemContent>() };
            retVal.UserLoginPolicies = new AlfaLicUserLoginPolicies() { lstAlfaLicenseItems = new List<AlfaLicenseItemContent>() };
            retVal.UserAccessPolicies = new AlfaLicUserAccessPolicies() { lstAlfaLicenseItems = new List<AlfaLicenseItemContent>() };

            for (int i = 0; i < oDs.Rows.Count; i++)
            {
                // Enum.Parse throws on text that does not name an enum member. The exception
                // leaves this method and therefore Init.
                AlfaLicensePolicyTypes currPolicyType = (AlfaLicensePolicyTypes)Enum.Parse(typeof(AlfaLicensePolicyTypes), oDs.GetString(i, "POLICY_TYPE"));
                // The row is read through the global runtime license manager, not _licMan.
                AlfaLicenseItemContent currItem = (AlfaLicenseItemContent)AlfaRunTimeEnv.LicenseManager.ReadLicenseInfo(oDs, i);
                currItem.PolicyReference = oDs.GetReference(i, "REFSTR").ToString();
                currItem.ParentReference = oDs.GetReference(i, "ALFA_LICENSE_REF");
                LogHelper.WriteDebug(LogSubjects.All, "Reading license policy item : " + currItem.PolicyReference.ToString() + " of parent : " + currItem.ParentReference.ToString());
                switch (currPolicyType)
                {
                    case AlfaLicensePolicyTypes.ObjectCreationPolicy:
                        retVal.ObjectCreationPolicies.lstAlfaLicenseItems.Add(currItem);
                        // A group becomes Active when at least one of its items is active; groups
                        // with no active item keep their default.
                        if (currItem.IsActive) retVal.ObjectCreationPolicies.Active = true;
                        break;

                    case AlfaLicensePolicyTypes.UserLoginPolicy:
                        retVal.UserLoginPolicies.lstAlfaLicenseItems.Add(currItem);
                        if (currItem.IsActive) retVal.UserLoginPolicies.Active = true;
                        break;

                    case AlfaLicensePolicyTypes.UserAccessPolicy:
                        retVal.UserAccessPolicies.lstAlfaLicenseItems.Add(currItem);
                        if (currItem.IsActive) retVal.UserAccessPolicies.Active = true;
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns true if any item is active and both its dates pass IsDateValid; the dates are
        /// not compared with today. A null list makes the count test null, which is not &lt;= 0, so
        /// it falls through to the null-safe ForEach and returns false.
        /// </summary>
        public bool HasActivePolicy(List<AlfaLicenseItemContent> lstAlfaLicItems)
        {
            bool bRetVal = false;
            if (lstAlfaLicItems?.Count <= 0) return false;
            lstAlfaLicItems?.ForEach(item =>
            {
                if (item.IsActive == false) return;
                if (!LicenseCommon.IsDateValid(item.ValidFrom)) return;
                if (!LicenseCommon.IsDateValid(item.ValidTo)) return;
                bRetVal = true;
            });
            return bRetVal;
        }

        /// <summary>
        /// Both ends are inclusive on the local date, so an item is still valid on its ValidTo day.
        /// Every item is logged with its result, so the loop does not stop at the first match.
        /// </summary>
        private bool HasActiveLicense(List<AlfaLicenseItemContent>? lstLicItems)
        {
            if (lstLicItems == null || lstLicItems.Count <= 0) return false;
            bool bRet = false; List<string> lstReference = new List<string>();
            lstLicItems.ForEach(item =>
            {
                bool bValid = false;
                if (item.IsActive && DateTime.Now.Date >= item.ValidFrom.Date && DateTime.Now.Date <= item.ValidTo.Date)
                {
                    bRet = true;
                    bValid = true;
                }
                lstReference.Add(string.Format($"{item.PolicyReference.ToString()} - Valid:{bValid}"));
            });

            LogHelper.WriteDebug(LogSubjects.All, "Active licenses " + string.Join(",", lstReference));
            return bRet;
        }

        /// <summary>
        /// Keeps the smaller of two day counts and treats -1 as unset. For example, Validate(-1, 7)
        /// is 7, Validate(7, 3) is 3 and Validate(3, 9) is 3. A running value that is exactly -1 is
        /// replaced by the next value.
        /// </summary>
        internal static int Validate(int iSrc, int iNew)
        {
            if (iSrc == -1) return iNew;
            if (iNew > iSrc) return iSrc;
            return iNew;
        }
    }
}
