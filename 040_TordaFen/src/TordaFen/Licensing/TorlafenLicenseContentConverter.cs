using System;
using QuanoLix;
using TordaFen;

namespace TordaFen.Licensing
{
    /// <summary>
    /// Converts licence policies in both directions: from an uploaded file into stored records, and
    /// from stored records into file content for download.
    /// </summary>
    public class TorlafenLicenseContentConverter
    {
        private readonly ITorlafenContext _iTorlafenCtx;
        public TorlafenLicenseContentConverter(ITorlafenContext anContext)
        {
            _iTorlafenCtx = anContext;
        }
        // This method performs conversion from file content to database content.
        // The first parameter is file content object read from the license file.
        // The second parameter is a reference to the license policy base.
        // The last parameter is a flag.
        // True - will create only new objects.
        // False - will update existing objects.
        public bool ConvertFileContentToDBContent(TorlafenLicenseItems anLicItems,
                                                  TorlafenReference anPolicyBase,
                                                  TorlafenReference anTemplateRef,
                                                  bool bCreateNew)
        {
            // With no policy base there is nothing to attach groups to, so the call returns false
            // and nothing is written.
            if (TorlafenReference.IsNullOrEmpty(anPolicyBase))
                return false;
            bool bRetVal = CreatePolicyBaseDetails(anLicItems, anPolicyBase, anTemplateRef, bCreateNew);

            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "ConvertFileContentToDBContent - completed.", nameof(ConvertFileContentToDBContent));
            return bRetVal;
        }

        //This method performs conversion from database content to file content
        // The first parameter is a reference to the license policy base
        // The second parameter is the output parameter, will contain
        // the file content object converted from database.
        public bool ConvertDBContentToFileContent(TorlafenReference anPolicyBase,
                                                 out TorlafenLicenseItems anLicItems)
        {
            // The download path recalculates the next report date as part of reading.
            anLicItems = CreatePolicyBaseDetails(anPolicyBase);
            if (anLicItems == null)
                return false;
            // The signature is cleared because it must not be carried over from the stored records
            // into the rebuilt file content.
            anLicItems.Signature = "";
            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "ConvertDBContentToFileContent - completed.", nameof(ConvertDBContentToFileContent));
            return true;
        }
        /// <summary>
        /// Determines the next renewal date, given the license validity period and a renewal frequency.
        /// If the calculated renewal date exceeds the license end date, returns the license end date instead.
        /// </summary>
        public DateTime FindNextRenewalDate(DateTime dtLicenseStart, DateTime dtLicenseEnd, int iLicFrequency)
        {
            // Example: start on 1 Jan with a frequency of 30 gives 31 Jan; if the database date is
            // 15 Feb, the loop moves on to 2 Mar.
            DateTime dtNewDate = dtLicenseStart.AddDays(iLicFrequency);
            // Uses the database clock, not the local machine clock, so every client gets the same
            // result.
            DateTime dtCurrentDbDate = TorlafenSql.GetCurrentDbDateTime_AsDateTime(((TorlafenContext)_iTorlafenCtx).ModelSource);
            // A frequency of zero or less never moves the date forward, so the loop would not end;
            // callers must pass a positive value.
            while (dtCurrentDbDate > dtNewDate)
            {
                dtNewDate = dtNewDate.AddDays(iLicFrequency);
            }

            // The report date is capped at the licence end date, so it never falls after the
            // licence expires.
            if (dtNewDate > dtLicenseEnd)
            {
                dtNewDate = dtLicenseEnd;
            }
            return dtNewDate;
        }

        // Creates Policy base details from file content.
        private bool CreatePolicyBaseDetails(TorlafenLicenseItems anLicItems,
                                     TorlafenReference anPolicyBase,
                                     TorlafenReference anTemplateRef, bool bCreateNew)
        {
            try
            {
                TorlafenInstance baseInstance = _iTorlafenCtx.GetInstance(anPolicyBase);
                // The template reference is set before saving so the saved base record keeps its
                // link to the template.
                anLicItems.ParentReference = anTemplateRef; //link this instance to the originating template
                anLicItems.SaveIntoInstance(baseInstance);
                if (anLicItems.UserLoginPolicies != null)
                {
                    // In create mode the reference is emptied so new records are made; otherwise
                    // the reference from the file picks the record to update.
                    TorlafenReference anLicPolicyRef = bCreateNew ? TorlafenReference.Empty : anLicItems.UserLoginPolicies.Reference;
                    TorlafenReference polUserRef = CreatePolicyGroupBase(anPolicyBase, anLicPolicyRef,
                      anLicItems.UserLoginPolicies.Active, TorlafenLicensePolicyTypes.UserLoginPolicy);
                    CreatePolicyItems(polUserRef, (anLicItems.UserLoginPolicies as TorlafenLicenseItemPolicies), bCreateNew);
                }
                if (anLicItems.UserAccessPolicies != null)
                {
                    TorlafenReference anLicPolicyRef = bCreateNew ? TorlafenReference.Empty : anLicItems.UserAccessPolicies.Reference;
                    TorlafenReference polUserRef = CreatePolicyGroupBase(anPolicyBase, anLicPolicyRef,
                      anLicItems.UserAccessPolicies.Active, TorlafenLicensePolicyTypes.UserAccessPolicy);
                    CreatePolicyItems(polUserRef, (anLicItems.UserAccessPolicies as TorlafenLicenseItemPolicies), bCreateNew);
                }

                if (anLicItems.ObjectCreationPolicies != null)
                {
                    TorlafenReference anLicPolicyRef = bCreateNew ? TorlafenReference.Empty : anLicItems.ObjectCreationPolicies.Reference;
                    TorlafenReference polUserRef = CreatePolicyGroupBase(anPolicyBase, anLicPolicyRef,
                      anLicItems.ObjectCreationPolicies.Active, TorlafenLicensePolicyTypes.ObjectCreationPolicy);
                    CreatePolicyItems(polUserRef, (anLicItems.ObjectCreationPolicies as TorlafenLicenseItemPolicies), bCreateNew);
                }
                LogHelper.WriteInfo(LogSubjects.CoreFunc, 
                    "CreatePolicyBaseDetails - completed.", nameof(CreatePolicyBaseDetails));
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into false, so the caller sees no exception;
                // records saved before the failure stay saved.
                LogHelper.WriteDebug(LogSubjects.CoreFunc, $"CreatePolicyBaseDetails failed - {ex}.", null,
                   false, nameof(CreatePolicyBaseDetails));
                return false;
            }
            return true;
        }
        // Creates policy Group base from file content.
        private TorlafenReference CreatePolicyGroupBase(TorlafenReference polRef, TorlafenReference grpPolRef, bool bIsActive, TorlafenLicensePolicyTypes anPolicyType)
        {
            // An empty reference means a new group record is made.
            TorlafenInstance objPolicyGrp = LicenseCommon.GetInstanceForDB(_iTorlafenCtx.ModelSource,
              TorlafenLicenseConstants.Class_LICENSE_POLICYGROUPS, grpPolRef);

            TorlafenLicenseItemPolicies objPolicyItems = new TorlafenLicenseItemPolicies();
            objPolicyItems.PolicyType = anPolicyType;
            objPolicyItems.ParentReference = polRef;
            objPolicyItems.Active = bIsActive;
            objPolicyItems.SaveIntoInstance(objPolicyGrp);

            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                $"CreatePolicy Group {anPolicyType} - completed.", nameof(CreatePolicyGroupBase));
            return objPolicyGrp.Reference;
        }
        // Creates Policy Items from file content.
        private void CreatePolicyItems(TorlafenReference polUserRef, TorlafenLicenseItemPolicies anPolicyItems, bool bCreateNew)
        {
            if (_iTorlafenCtx.ModelSource.FindClassByName(
                TorlafenLicenseConstants.Class_LICENSE_POLICYITEMS) == null)
                return;
            // A missing or empty item list is not an error; the group stays with no items.
            if (anPolicyItems == null ||
                anPolicyItems.TorlafenLicenseItems == null)
                return;
            if (anPolicyItems.TorlafenLicenseItems.Length == 0)
                return;
            foreach (TorlafenLicenseItem pol in anPolicyItems.TorlafenLicenseItems)
            {
                TorlafenReference anLicPolItemRef = bCreateNew ? TorlafenReference.Empty : pol.Reference;
                TorlafenInstance objPolicyItems = LicenseCommon.GetInstanceForDB(_iTorlafenCtx.ModelSource, TorlafenLicenseConstants.Class_LICENSE_POLICYITEMS, anLicPolItemRef);
                // The parent is set before saving so each item is stored under the group just
                // written.
                pol.ParentReference = polUserRef;
                pol.SaveIntoInstance(objPolicyItems);
                // The parent reference is the saved item's reference, so the item must be saved
                // before its sub-items.
                CreatePolicySubItems(objPolicyItems.Reference, pol.TorlafenSubLicenseItems,bCreateNew);
            }
            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "CreatePolicyItems - completed.", nameof(CreatePolicyItems));
        }
        // Creates License con policy Sub-Items from file content.
        private void CreatePolicySubItems(TorlafenReference polUserPolicyRef, TorlafenSubLicenseItem[] arrSubLicItems,bool bCreateNew)
        {
            TorlafenClass classLicenseSubItem = _iTorlafenCtx.ModelSource.FindClassByName(TorlafenLicenseConstants.Class_LICENSE_POLICYSUBITEMS);
            if (classLicenseSubItem == null)
                return;

            if ((arrSubLicItems == null) || (arrSubLicItems.Length == 0))
                return;

            foreach (TorlafenSubLicenseItem sub in arrSubLicItems)
            {
                TorlafenReference anLicInfoRef = bCreateNew ? TorlafenReference.Empty : sub.Reference;
                TorlafenInstance objLicenseSubItem = LicenseCommon.GetInstanceForDB(_iTorlafenCtx.ModelSource, TorlafenLicenseConstants.Class_LICENSE_POLICYSUBITEMS, anLicInfoRef);

                sub.ParentReference = polUserPolicyRef;
                sub.SaveIntoInstance(objLicenseSubItem);
            }
            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "CreatePolicySubItems - completed.", nameof(CreatePolicySubItems));
        }
        //Create the License content from database for dowload purpose
        private TorlafenLicenseItems CreatePolicyBaseDetails(TorlafenReference anPolicyBase)
        {
            TorlafenLicenseItems objLicenseItems = new TorlafenLicenseItems();
            string sPropNames = TorlafenLicenseItems.GetClassProperties(_iTorlafenCtx.ModelSource, "TORLAFEN_LICENSE_POLICYBASE");

            var anPolicyBasedDs = _iTorlafenCtx.GetDataSet(anPolicyBase, sPropNames, string.Empty);
            // Active is set before reading the dataset, so a value read from the dataset replaces
            // it.
            objLicenseItems.Active = true;
            // Only the first row is read; the policy base is expected to give one row.
            objLicenseItems.ReadFromDataSet(anPolicyBasedDs, 0);
            CreatePolicyGroups(objLicenseItems, anPolicyBase);
            if (objLicenseItems.LicRefreshFrequency > 0)
            {
                objLicenseItems.NextLicReportDate = FindNextRenewalDate(objLicenseItems.ValidFrom, objLicenseItems.ValidTo, objLicenseItems.LicRefreshFrequency);
            }

            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "CreatePolicyBaseDetails - completed.", nameof(CreatePolicyBaseDetails));

            return objLicenseItems;
        }
        private void CreatePolicyGroups(TorlafenLicenseItems objLicenseItems, TorlafenReference torlafenReference)
        {

            // If more than one group of the same type exists, the last one read replaces the ones
            // before it.
            TorlafenRefArray GroupsBasesRef = GetDBContent(torlafenReference, TorlafenLicenseConstants.Class_LICENSE_POLICYGROUPS, TorlafenLicenseConstants.ALFALIC_PROP_POLICYBASE);

            for (int i = 0; i < GroupsBasesRef.Count; i++)
            {
                string sPolicyType = _iTorlafenCtx.GetStrValue(GroupsBasesRef[i], TorlafenLicenseConstants.ALFALIC_PROP_LicensePolicyType);
                TorlafenLicensePolicyTypes enPolicyType;
                // Group types that cannot be parsed are skipped and leave nothing in the result.
                if (!Enum.TryParse(sPolicyType, out enPolicyType))
                    continue;
                switch (enPolicyType)
                {
                    case TorlafenLicensePolicyTypes.UserLoginPolicy:
                        if (objLicenseItems.UserLoginPolicies == null)
                            objLicenseItems.UserLoginPolicies = new TorlafenLicUserLoginPolicies();
                        objLicenseItems.UserLoginPolicies.Reference = GroupsBasesRef[i];
                        objLicenseItems.UserLoginPolicies.Active = _iTorlafenCtx.GetBoolValue(GroupsBasesRef[i], TorlafenLicenseConstants.ALFALIC_PROP_IsActive);
                        objLicenseItems.UserLoginPolicies.TorlafenLicenseItems = ReadGroupPolicyItems(GroupsBasesRef[i], true);
                        break;
                    case TorlafenLicensePolicyTypes.UserAccessPolicy:
                        if (objLicenseItems.UserAccessPolicies == null)
                            objLicenseItems.UserAccessPolicies = new TorlafenLicUserAccessPolicies();
                        objLicenseItems.UserAccessPolicies.Reference = GroupsBasesRef[i];
                        objLicenseItems.UserAccessPolicies.Active = _iTorlafenCtx.GetBoolValue(GroupsBasesRef[i], TorlafenLicenseConstants.ALFALIC_PROP_IsActive);
                        // Access items are kept even when their max count is zero; only login and
                        // object-creation items are filtered.
                        objLicenseItems.UserAccessPolicies.TorlafenLicenseItems = ReadGroupPolicyItems(GroupsBasesRef[i], false);
                        break;
                    case TorlafenLicensePolicyTypes.ObjectCreationPolicy:
                        if (objLicenseItems.ObjectCreationPolicies == null)
                            objLicenseItems.ObjectCreationPolicies = new TorlafenLicObjectCreationPolicies();
                        objLicenseItems.ObjectCreationPolicies.Reference = GroupsBasesRef[i];
                        objLicenseItems.ObjectCreationPolicies.Active = _iTorlafenCtx.GetBoolValue(GroupsBasesRef[i], TorlafenLicenseConstants.ALFALIC_PROP_IsActive);
                        objLicenseItems.ObjectCreationPolicies.TorlafenLicenseItems = ReadGroupPolicyItems(GroupsBasesRef[i], true);
                        break;
                }
            }
            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "CreatePolicyGroups - completed.", nameof(CreatePolicyGroups));
        }


        private TorlafenLicenseItem[] ReadGroupPolicyItems(TorlafenReference anClassRef, bool bCheckMaxCount)
        {
            System.Collections.Generic.List<TorlafenLicenseItem> itemPoliciesList = new System.Collections.Generic.List<TorlafenLicenseItem>();
            TorlafenDataSet torlafenLicPolicyItemsDs = GetDatasetContent(anClassRef, TorlafenLicenseConstants.Class_LICENSE_POLICYITEMS, TorlafenLicenseConstants.ALFALIC_PROP_POLICYGROUP);
            if ((torlafenLicPolicyItemsDs == null) || (torlafenLicPolicyItemsDs.Rows == null) || (torlafenLicPolicyItemsDs.Rows.Count <= 0))
                return null;

            for (int i = 0; i < torlafenLicPolicyItemsDs.Rows.Count; i++)
            {
                TorlafenLicenseItem policyItem = new TorlafenLicenseItem();
                policyItem.ReadFromDataSet(torlafenLicPolicyItemsDs, i);
                policyItem.TorlafenSubLicenseItems = ReadPolicySubItems(policyItem.Reference);

                // Condition To Exclude if Max Count == 0 for User Login Policy and Create Object Policy Group
                if (!bCheckMaxCount || (policyItem.MaxCount > 0))
                {
                    itemPoliciesList.Add(policyItem);
                }
            }
            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "ReadGroupPolicyItems - completed.", nameof(ReadGroupPolicyItems));
            return itemPoliciesList.ToArray();
        }

        private TorlafenSubLicenseItem[] ReadPolicySubItems(TorlafenReference anClassRef)
        {
            System.Collections.Generic.List<TorlafenSubLicenseItem> subItemsList =
                new System.Collections.Generic.List<TorlafenSubLicenseItem>();
            TorlafenDataSet torlafenSubLicenseItemDs =
                GetDatasetContent(anClassRef,
                TorlafenLicenseConstants.Class_LICENSE_POLICYSUBITEMS, TorlafenLicenseConstants.ALFALIC_PROP_PolicyItem);

            if ((torlafenSubLicenseItemDs == null) || (torlafenSubLicenseItemDs.Rows == null) || (torlafenSubLicenseItemDs.Rows.Count <= 0))
                return null;
            for (int i = 0; i < torlafenSubLicenseItemDs.Rows.Count; i++)
            {
                TorlafenSubLicenseItem licenseSubItem = new TorlafenSubLicenseItem();
                licenseSubItem.ReadFromDataSet(torlafenSubLicenseItemDs, i);
                subItemsList.Add(licenseSubItem);
            }
            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "ReadPolicySubItems - completed.", nameof(ReadPolicySubItems));
            return subItemsList.ToArray();
        }

        private TorlafenDataSet GetDatasetContent(TorlafenReference anClassRef, string sClassName, string sPropName)
        {
            TorlafenDataSet torlafenLicenseDs = LicenseCommon.GetLicenseInfo(_iTorlafenCtx, sClassName, anClassRef, sPropName);
            if ((torlafenLicenseDs == null) || (torlafenLicenseDs.Rows == null) || (torlafenLicenseDs.Rows.Count <= 0))
                return null;
            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "GetDBContent - completed.", nameof(GetDatasetContent));
            return torlafenLicenseDs;
        }
        private TorlafenRefArray GetDBContent(TorlafenReference anClassRef, string sClassName, string sPropName)
        {
            TorlafenRefArray refArray = new TorlafenRefArray();
            TorlafenDataSet torlafenLicenseDs = LicenseCommon.GetLicenseInfo(_iTorlafenCtx, sClassName, anClassRef, sPropName);
            if ((torlafenLicenseDs == null) || (torlafenLicenseDs.Rows == null) || (torlafenLicenseDs.Rows.Count <= 0))
                return refArray;
            for (int i = 0; i < torlafenLicenseDs.Rows.Count; i++)
            {
                TorlafenReference anContentRef = torlafenLicenseDs.GetReference(i, TorlafenLicenseConstants.ALFALIC_PROP_REFSTR);
                // Rows with an empty reference are skipped, so the result can be shorter than the
                // number of rows.
                if (!TorlafenReference.IsNullOrEmpty(anContentRef))
                    refArray.Add(anContentRef);
            }
            LogHelper.WriteInfo(LogSubjects.CoreFunc,
                "GetDBContent - completed.", nameof(GetDBContent));
            return refArray;
        }

    }
}
