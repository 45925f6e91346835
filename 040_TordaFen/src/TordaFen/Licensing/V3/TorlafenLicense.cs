using QuanoLix;
using TorlafenLicence.V4;
using System;
using System.Collections.Generic;

namespace TordaFen.Licensing.V3
{
    [System.Xml.Serialization.XmlRoot(ElementName = "License")]
    public class TorlafenLicense : ITorlafenLicense
    {
        public string EnvID { get; set; } = "";
        public DateTime ActivationDate { get; set; } = DateTime.MinValue;
        public LicenseMode EnvType { get; set; } = LicenseMode.None;
        public string EnvName { get; set; } = "";
        public DateTime NextLicReportDate { get; set; } = DateTime.MinValue;

        protected TorlafenLicenseManager _licMan;
        protected TorlafenLicenseItems? masterTorlafenLicenseItems = new TorlafenLicenseItems();

        public KeyVersion LicVersion => KeyVersion.V3;

        public List<TorlafenExpandModule.Types> LicensedExpandModules = new List<TorlafenExpandModule.Types>();
        public TorlafenReference ExpandModuleLicPolicy = TorlafenReference.Empty;
        /// <summary>
        /// Reads the environment id and policies, then returns a new mode-specific subclass
        /// instance carrying them; this instance itself is not returned. Returns null when the
        /// manager or the id is missing, the licence file entries fail validation, or the mode has
        /// no case below.
        /// </summary>
        public TorlafenLicense? Init(TorlafenLicenseManager? olicMgr, LicenseMode licMode)
        {
            _licMan = olicMgr;
            if (_licMan == null)
            {
                LogHelper.WriteDebug(LogSubjects.AllSubject, "Lic Init olicMgr is null");
                return null;
            }
            EnvID = _licMan.GetDbGlobalId();
            LogHelper.WriteInfo(LogSubjects.AllSubject, "Lic Init reading EnvID " + EnvID);
            if (string.IsNullOrWhiteSpace(EnvID))
            {
                return null;
            }
            ActivationDate = DateTime.MinValue;
            EnvType = licMode;
            TorlafenLicenseValidations oValidation = new TorlafenLicenseValidations(_licMan.ModelSource);
            if (!oValidation.ValidateLicenseFileEntries(_licMan._CurrentLicMode, EnvID))
            {
                LogHelper.WriteInfo(LogSubjects.AllSubject, TorlafenLicenseConstants.ALFALIC_MSG_INVALIDLICCONTENT);
                return null;
            }           
            masterTorlafenLicenseItems = ReadLicenseItems();
            LogHelper.WriteInfo(LogSubjects.AllSubject, string.Format($"Lic Init reading based on Mode {licMode}"));
            TorlafenLicense? ret = null;
            switch (licMode)
            {
                case LicenseMode.Developer:
                    ret = new DEVLicense(_licMan, masterTorlafenLicenseItems);
                    break;
                case LicenseMode.PLM:
                    ret = new PLMLicense(_licMan, masterTorlafenLicenseItems);
                    break;
                case LicenseMode.QA:
                    ret = new QALicense(_licMan, masterTorlafenLicenseItems);
                    break;
                case LicenseMode.Support:
                    ret = new SUPLicense(_licMan, masterTorlafenLicenseItems);
                    break;
                case LicenseMode.Custom:
                    ret = new CUSTLicense(_licMan, masterTorlafenLicenseItems);
                    break;
                case LicenseMode.Evaluation:
                    // Evaluation uses the same rule class as Custom.
                    ret = new CUSTLicense(_licMan, masterTorlafenLicenseItems);
                    break;
            }
            if (ret != null)
            {
                // The subclass constructors receive only the manager and items, so the id and
                // report date are copied onto the new instance here.
                ret.EnvID = EnvID;
                ret.NextLicReportDate = _licMan.GetNextLicenseReportDate(EnvID);
            }
            return ret;
        }               
        public bool HasExpand
        {
            get
            {
                // With no expand policy reference, the alias licence decides; otherwise this is
                // true.
                if (TorlafenReference.IsNullOrEmpty(ExpandModuleLicPolicy) && _licMan.AliasLicenseInfo != null) return _licMan.AliasLicenseInfo.HasExpand;

                return true;
            }
        }

        public bool HasDeveloper
        {
            get
            {
                if (TorlafenReference.IsNullOrEmpty(ExpandModuleLicPolicy) && _licMan.AliasLicenseInfo != null) return _licMan.AliasLicenseInfo.HasDeveloper;

                return false;
            }
        }

        public bool HasExpandModule(TorlafenExpandModule.Types aType)
        {
            // The alias licence is consulted only when running as a web service.
            if (TorlafenReference.IsNullOrEmpty(ExpandModuleLicPolicy) && _licMan.AliasLicenseInfo!=null && TorlafenRunTimeEnv.TorlafenMode == TorlafenMode.WebService) return _licMan.AliasLicenseInfo.HasExpandModule(aType);      
            // In developer mode an empty module list means every module is allowed.
            if (LicensedExpandModules.Count <= 0 && TorlafenRunTimeEnv.LicenseManager._CurrentLicMode == LicenseMode.Developer) return true;
            
            return LicensedExpandModules.Contains(aType);
        }

        public void CheckValidity(DateTime aDate)
        {
        }

        public bool HasClasses(TorlafenStrArray classes)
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
        /// True if any login or creation item is active and dated for today. Access items count
        /// only when bConsiderAccessPolicies is true. False when all three lists are empty.
        /// </summary>
        public bool HasActiveLicense(bool bConsiderAccessPolicies = true)
        {
            if (masterTorlafenLicenseItems == null) return false;

            // The null-conditional chain yields null rather than 0 when a collection is missing,
            // so this shortcut applies only when all three exist and are empty.
            if (masterTorlafenLicenseItems?.UserLoginPolicies?.lstTorlafenLicenseItems.Count == 0 && 
                masterTorlafenLicenseItems?.ObjectCreationPolicies?.lstTorlafenLicenseItems.Count == 0 &&
                masterTorlafenLicenseItems?.UserAccessPolicies?.lstTorlafenLicenseItems.Count == 0) return false;

            if (HasActiveLicense(masterTorlafenLicenseItems?.UserLoginPolicies?.lstTorlafenLicenseItems) == true) return true;
            if (HasActiveLicense(masterTorlafenLicenseItems?.ObjectCreationPolicies?.lstTorlafenLicenseItems) == true) return true;
            if (bConsiderAccessPolicies && HasActiveLicense(masterTorlafenLicenseItems?.UserAccessPolicies?.lstTorlafenLicenseItems) == true) return true;

            return false;
        }

        public bool HasValidUserLoginPolicy()
        {
            if (masterTorlafenLicenseItems?.UserLoginPolicies == null || masterTorlafenLicenseItems.UserLoginPolicies.Active == false) return false;

            return true;
        }

        /// <summary>
        /// Sends the call to the exact runtime type of currentRules; a further subclass of one of
        /// these types matches none and yields null. Exceptions are logged and also yield null, as
        /// does a null currentRules.
        /// </summary>
        public TorlafenLicenseValidationState? CheckUserLogin(TorlafenUser? aUser, TorlafenLicense? currentRules)
        {  
            TorlafenLicenseValidationState? retVal = null;
            try
            {
                if (currentRules == null) return null;

                if (currentRules.GetType() == typeof(DEVLicense)) retVal = ((DEVLicense)currentRules).ApplyUserLoginPolicy(currentRules.masterTorlafenLicenseItems.UserLoginPolicies, aUser);

                if (currentRules.GetType() == typeof(PLMLicense)) retVal = ((PLMLicense)currentRules).ApplyUserLoginPolicy(currentRules.masterTorlafenLicenseItems.UserLoginPolicies, aUser);

                if (currentRules.GetType() == typeof(QALicense)) retVal = ((QALicense)currentRules).ApplyUserLoginPolicy(currentRules.masterTorlafenLicenseItems.UserLoginPolicies, aUser);

                if (currentRules.GetType() == typeof(SUPLicense)) retVal = ((SUPLicense)currentRules).ApplyUserLoginPolicy(currentRules.masterTorlafenLicenseItems.UserLoginPolicies, aUser);

                if (currentRules.GetType() == typeof(CUSTLicense)) retVal = ((CUSTLicense)currentRules).ApplyUserLoginPolicy(currentRules.masterTorlafenLicenseItems.UserLoginPolicies, aUser);

                LogHelper.WriteInfo(LogSubjects.AllSubject, string.Format($"Applied login - current rule type {currentRules.GetType()}"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.AllSubject, string.Format($"Error in User login validation {ex} : {ex.Message}"));
            }
            return retVal;
        }

        /// <summary>
        /// Same dispatch as CheckUserLogin using the object creation policies; iCount is passed
        /// through unchanged.
        /// </summary>
        public TorlafenLicenseValidationState? CheckObjectCreation(string aClassName, TorlafenLicense? currentRules, int iCount)
        {
            TorlafenLicenseValidationState? retVal = null;
            try
            {
                if (currentRules == null) return null;

                if (currentRules.GetType() == typeof(DEVLicense)) retVal = ((DEVLicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterTorlafenLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                if (currentRules.GetType() == typeof(PLMLicense)) retVal = ((PLMLicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterTorlafenLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                if (currentRules.GetType() == typeof(QALicense)) retVal = ((QALicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterTorlafenLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                if (currentRules.GetType() == typeof(SUPLicense)) retVal = ((SUPLicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterTorlafenLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                if (currentRules.GetType() == typeof(CUSTLicense)) retVal = ((CUSTLicense)currentRules).ApplyObjectCreationPolicy(currentRules.masterTorlafenLicenseItems.ObjectCreationPolicies, aClassName, iCount);

                LogHelper.WriteInfo(LogSubjects.AllSubject, string.Format($"Applied Objcreation - currentrule type {currentRules.GetType()}"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.AllSubject, string.Format($"Error in object Creation validation {ex} : {ex.Message}"));
            }
            return retVal;
        }

        /// <summary>
        /// Same dispatch as CheckUserLogin using the user access policies for the given type
        /// string.
        /// </summary>
        public TorlafenLicenseValidationState? CheckCommodityAccessibility(TorlafenLicense? currentRules, TorlafenUser? aUser, string sType)
        {
            TorlafenLicenseValidationState? retVal = null;
            try
            {
                if (currentRules == null) return null;

                if (currentRules.GetType() == typeof(DEVLicense)) retVal = ((DEVLicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterTorlafenLicenseItems.UserAccessPolicies, aUser, sType);

                if (currentRules.GetType() == typeof(PLMLicense)) retVal = ((PLMLicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterTorlafenLicenseItems.UserAccessPolicies, aUser, sType);

                if (currentRules.GetType() == typeof(QALicense)) retVal = ((QALicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterTorlafenLicenseItems.UserAccessPolicies, aUser, sType);

                if (currentRules.GetType() == typeof(SUPLicense)) retVal = ((SUPLicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterTorlafenLicenseItems.UserAccessPolicies, aUser, sType);

                if (currentRules.GetType() == typeof(CUSTLicense)) retVal = ((CUSTLicense)currentRules).ApplyCommodityAccessPolicy(currentRules.masterTorlafenLicenseItems.UserAccessPolicies, aUser, sType);

                LogHelper.WriteInfo(LogSubjects.AllSubject, string.Format($"Applied Access - currentrule type {currentRules.GetType()}"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.AllSubject, string.Format($"Error in Access validation {ex} : {ex.Message}"));
            }
            return retVal;
        }

        public TorlafenLicUserLoginPolicies? GetUserLoginPolicies()
        {
            if (masterTorlafenLicenseItems == null) return null;
            var x = masterTorlafenLicenseItems.UserLoginPolicies;
            return x;
        }

        public TorlafenLicObjectCreationPolicies? GetObjectCreationPolicies()
        {
            if (masterTorlafenLicenseItems == null) return null;
            var x = masterTorlafenLicenseItems.ObjectCreationPolicies;
            return x;
        }       

        /// <summary>
        /// Returns the fewest whole days left, or -1 when all three policy lists are empty. A valid
        /// next licence report date takes priority over every policy's ValidTo. Example: report
        /// date 10 days after the database clock gives 10, whatever the items say.
        /// </summary>
        public int GetValidityDays(DateTime dtNextLicenseReportDate)
        {
            int iValidFor = -1;
            if (masterTorlafenLicenseItems.UserLoginPolicies?.lstTorlafenLicenseItems.Count == 0 &&
                masterTorlafenLicenseItems.ObjectCreationPolicies?.lstTorlafenLicenseItems.Count == 0 &&
                masterTorlafenLicenseItems.UserAccessPolicies?.lstTorlafenLicenseItems.Count ==0) return iValidFor;

            // Uses the database server's clock, not the local machine's, so the count matches the
            // dates stored with the policies.
            DateTime dtCurrentDate = TorlafenSql.GetCurrentDbDateTime_AsDateTime(_licMan.ModelSource);

            if (LicenseCommon.IsDateValid(dtNextLicenseReportDate))
            {
                // TimeSpan.Days truncates toward zero, so 9 days and 23 hours counts as 9, and a
                // date a few hours in the past still counts as 0.
                int iNewValue = (dtNextLicenseReportDate - dtCurrentDate).Days;
                iValidFor = Validate(iValidFor, iNewValue);
                return iValidFor;
            }
            // Walks login, creation and access items in turn; Validate keeps the earliest ValidTo
            // across all of them, including inactive items.
            masterTorlafenLicenseItems.UserLoginPolicies?.lstTorlafenLicenseItems.ForEach(item =>
            {
                int iNewValue = (item.ValidTo - dtCurrentDate).Days;               
                iValidFor = Validate(iValidFor, iNewValue);
            });

            masterTorlafenLicenseItems.ObjectCreationPolicies?.lstTorlafenLicenseItems.ForEach(item =>
            {
                int iNewValue = (item.ValidTo - dtCurrentDate).Days;
                iValidFor = Validate(iValidFor, iNewValue);
            });

            masterTorlafenLicenseItems.UserAccessPolicies?.lstTorlafenLicenseItems.ForEach(item =>
            {
                int iNewValue = (item.ValidTo - dtCurrentDate).Days;
                iValidFor = Validate(iValidFor, iNewValue);
            });

            return iValidFor;
        }        

        private TorlafenLicenseItems? ReadLicenseItems()
        {
            TorlafenLicenseItems retVal = new TorlafenLicenseItems();
            TorlafenClass? classInfo = _licMan.ModelSource.FindClassByName("TORLAFEN_LICENSE_DETAILS");
            // With no licence details class the result is an empty item set whose policy
            // collections are never created; callers that reach into them without null checks will
            // fail.
            if (classInfo == null) return retVal;
            string strTrue = TorlafenSymmetricCryptographyManager.EncryptDataToString(true.ToString());
            string activeRuleStr = "ACTIVERULE";

            // On Oracle the column is wrapped in TO_CHAR so the comparison with the string literal
            // works for its column type.
            if (_licMan.ModelSource.Alias.DatabaseDriver == TorlafenDbDriverType.Oracle)
            {
                activeRuleStr = "TO_CHAR(ACTIVERULE)";
            }
            // ACTIVERULE is stored encrypted, so the filter compares against the encrypted form of
            // "True". This only matches if EncryptDataToString gives the same output for the same
            // input each time.
            string sSql = "Select * from " + classInfo.DBTableName + " Where " + activeRuleStr + " in ('" + strTrue + "')";
            TorlafenDataSet oDs = _licMan.ModelSource.GetDataSetSql(sSql);
            // All three collections are created before the row loop so each exists, possibly
            // empty, even when no rows match.
            retVal.ObjectCreationPolicies = new TorlafenLicObjectCreationPolicies() { lstTorlafenLicenseItems = new List<TorlafenLicenseItemContent>() };
            retVal.UserLoginPolicies = new TorlafenLicUserLoginPolicies() { lstTorlafenLicenseItems = new List<TorlafenLicenseItemContent>() };
            retVal.UserAccessPolicies = new TorlafenLicUserAccessPolicies() { lstTorlafenLicenseItems = new List<TorlafenLicenseItemContent>() };

            for (int i = 0; i < oDs.Rows.Count; i++)
            {
                // Enum.Parse throws on a POLICY_TYPE value the enum does not define, which aborts
                // reading all remaining rows.
                TorlafenLicensePolicyTypes currPolicyType = (TorlafenLicensePolicyTypes)Enum.Parse(typeof(TorlafenLicensePolicyTypes), oDs.GetString(i, "POLICY_TYPE"));
                TorlafenLicenseItemContent currItem = (TorlafenLicenseItemContent)TorlafenRunTimeEnv.LicenseManager.ReadLicenseInfo(oDs, i);
                currItem.PolicyReference = oDs.GetReference(i, "REFSTR").ToString();
                currItem.ParentReference = oDs.GetReference(i, "TORLAFEN_LICENSE_REF");
                LogHelper.WriteDebug(LogSubjects.AllSubject, "Reading license policy item : " + currItem.PolicyReference.ToString() + " of parent : " + currItem.ParentReference.ToString());
                switch (currPolicyType)
                {
                    case TorlafenLicensePolicyTypes.ObjectCreationPolicy:
                        retVal.ObjectCreationPolicies.lstTorlafenLicenseItems.Add(currItem);
                        // A collection is Active as soon as one of its items is active; it never
                        // goes back to false.
                        if (currItem.IsActive) retVal.ObjectCreationPolicies.Active = true;
                        break;

                    case TorlafenLicensePolicyTypes.UserLoginPolicy:
                        retVal.UserLoginPolicies.lstTorlafenLicenseItems.Add(currItem);
                        if (currItem.IsActive) retVal.UserLoginPolicies.Active = true;
                        break;

                    case TorlafenLicensePolicyTypes.UserAccessPolicy:
                        retVal.UserAccessPolicies.lstTorlafenLicenseItems.Add(currItem);
                        if (currItem.IsActive) retVal.UserAccessPolicies.Active = true;
                        break;
                }
            }
            return retVal;
        }

        public bool HasActivePolicy(List<TorlafenLicenseItemContent> lstTorlafenLicItems)
        {
            bool bRetVal = false;
            // A null list makes the comparison false, so it falls through to the null-safe ForEach
            // and returns false.
            if (lstTorlafenLicItems?.Count <= 0) return false;
            lstTorlafenLicItems?.ForEach(item =>
            {
                if (item.IsActive == false) return;
                // Only checks that both dates are valid values, not that today falls between them.
                if (!LicenseCommon.IsDateValid(item.ValidFrom)) return;
                if (!LicenseCommon.IsDateValid(item.ValidTo)) return;
                bRetVal = true;
            });
            return bRetVal;
        }

        private bool HasActiveLicense(List<TorlafenLicenseItemContent>? lstLicItems)
        {
            if (lstLicItems == null || lstLicItems.Count <= 0) return false;
            bool bRet = false; List<string> lstReference = new List<string>();
            lstLicItems.ForEach(item =>
            {
                bool bValid = false;
                // Compares dates only, using the local clock, so an item is valid for the whole of
                // its ValidFrom and ValidTo days.
                if (item.IsActive && DateTime.Now.Date >= item.ValidFrom.Date && DateTime.Now.Date <= item.ValidTo.Date)
                {
                    bRet = true;
                    bValid = true;
                }
                // Every item is logged with its result, including invalid ones, to show why a
                // licence was rejected.
                lstReference.Add(string.Format($"{item.PolicyReference.ToString()} - Valid:{bValid}"));
            });

            LogHelper.WriteDebug(LogSubjects.AllSubject, "Active licenses " + string.Join(",", lstReference));
            return bRet;
        }

        /// <summary>
        /// Keeps the smaller day count, treating -1 as "nothing seen yet". Example: Validate(-1,
        /// 30) gives 30, then Validate(30, 12) gives 12, then Validate(12, 45) stays 12. A real
        /// negative count other than -1 (an expired item) is also kept as the minimum, but a later
        /// item that yields exactly -1 is not distinguished from the sentinel.
        /// </summary>
        internal static int Validate(int iSrc, int iNew)
        {
            if (iSrc == -1) return iNew;
            if (iNew > iSrc) return iSrc;
            return iNew;
        }
    }
}
