/*
 * Moves license policy content in both directions between an in-memory AlfaLicenseItems tree and
 * stored records. On upload, the tree is saved into an existing policy base instance. Each
 * non-null group (user login, user access, object creation) then gets a group record linked to the
 * base, its items link to that group and their sub-items link to the item. On download, the base
 * fields are read back, groups are found by their POLICYBASE link and sorted by type, items and
 * sub-items are read through their parent links, and a next report date is derived from the
 * database clock. The IAlfaContext given to the constructor supplies all data access for both
 * directions.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace AlfaCore.Licensing
{
    public class AlfaLicenseContentConverter
    {
        /// <summary>
        /// This context serves every read and write; FindNextRenewalDate casts it to AlfaContext,
        /// so that call throws InvalidCastException if the context is of another type.
        /// </summary>
        private readonly IAlfaContext _iAlfaCtx;
        public AlfaLicenseContentConverter(IAlfaContext anContext)
        {
            _iAlfaCtx = anContext;
        }
        // This method performs conversion from file content to database content.
        // The first parameter is file content object read from the license file.
        // The second parameter is a reference to the license policy base.
        // The last parameter is a flag.
        // True - will create only new objects.
        // False - will update existing objects.
        public bool ConvertFileContentToDBContent(AlfaLicenseItems anLicItems,
                                                  AlfaReference anPolicyBase,
                                                  AlfaReference anTemplateRef,
                                                  bool bCreateNew)
        {
            // Without a policy base there is nothing to attach groups to, so the method returns
            // false before writing anything; a null anLicItems is not rejected here but fails
            // inside the helper, whose catch turns the exception into false.
            if (AlfaReference.IsNullOrEmpty(anPolicyBase))
                return false;
            // Exceptions raised while saving are caught and logged by the helper and come back as
            // false, not as thrown exceptions.
            bool bRetVal = CreatePolicyBaseDetails(anLicItems, anPolicyBase, anTemplateRef, bCreateNew);

            LogHelper.WriteInfo(LogSubjects.Core,
                "ConvertFileContentToDBContent - completed.", nameof(ConvertFileContentToDBContent));
            return bRetVal;
        }

        //This method performs conversion from database content to file content
        // The first parameter is a reference to the license policy base
        // The second parameter is the output parameter, will contain
        // the file content object converted from database.
        public bool ConvertDBContentToFileContent(AlfaReference anPolicyBase,
                                                 out AlfaLicenseItems anLicItems)
        {
            // This overload takes only a reference and reads from storage rather than writing to
            // it.
            anLicItems = CreatePolicyBaseDetails(anPolicyBase);
            if (anLicItems == null)
                return false;
            // Signature is set to an empty string, so the returned content is unsigned whatever
            // the read step filled in.
            anLicItems.Signature = "";
            LogHelper.WriteInfo(LogSubjects.Core,
                "ConvertDBContentToFileContent - completed.", nameof(ConvertDBContentToFileContent));
            return true;
        }
        /// <summary>
        /// Determines the next renewal date, given the license validity period and a renewal frequency.
        /// If the calculated renewal date exceeds the license end date, returns the license end date instead.
        /// </summary>
        public DateTime FindNextRenewalDate(DateTime dtLicenseStart, DateTime dtLicenseEnd, int iLicFrequency)
        {
            // The date steps forward from the start in whole multiples of the frequency until it
            // is no longer before the database time. Example: start at day 0, frequency 30 and
            // database time at day 75 give 30, 60, then 90; with an end at day 80 the result is
            // day 80. The loop only advances when iLicFrequency is above zero, and the download
            // path only calls this method in that case.
            DateTime dtNewDate = dtLicenseStart.AddDays(iLicFrequency);
            // The current time comes from the database through the context's model source, not
            // from the local machine clock.
            DateTime dtCurrentDbDate = AlfaSql.GetCurrentDbDateTime_AsDateTime(((AlfaContext)_iAlfaCtx).ModelSource);
            // An equal time ends the loop, so a step that lands exactly on the database time is
            // returned as it is.
            while (dtCurrentDbDate > dtNewDate)
            {
                dtNewDate = dtNewDate.AddDays(iLicFrequency);
            }

            if (dtNewDate > dtLicenseEnd)
            {
                dtNewDate = dtLicenseEnd;
            }
            return dtNewDate;
        }

        // Creates Policy base details from file content.
        private bool CreatePolicyBaseDetails(AlfaLicenseItems anLicItems,
                                     AlfaReference anPolicyBase,
                                     AlfaReference anTemplateRef, bool bCreateNew)
        {
            try
            {
                // The policy base record is fetched by its reference and filled in place; this
                // method does not create it.
                AlfaInstance baseInstance = _iAlfaCtx.GetInstance(anPolicyBase);
                anLicItems.ParentReference = anTemplateRef; //link this instance to the originating template
                anLicItems.SaveIntoInstance(baseInstance);
                // Each of the three groups is optional: a null group produces no group record and
                // none of its items.
                if (anLicItems.UserLoginPolicies != null)
                {
                    // With bCreateNew an empty reference is passed, otherwise the group's stored
                    // reference from the tree; the reference of the saved group becomes the parent
                    // of its items.
                    AlfaReference anLicPolicyRef = bCreateNew ? AlfaReference.Empty : anLicItems.UserLoginPolicies.Reference;
                    AlfaReference polUserRef = CreatePolicyGroupBase(anPolicyBase, anLicPolicyRef,
                      anLicItems.UserLoginPolicies.Active, AlfaLicensePolicyTypes.UserLoginPolicy);
                    // The as cast yields null if the group is not an AlfaLicenseItemPolicies, and
                    // CreatePolicyItems then returns without saving any items.
                    CreatePolicyItems(polUserRef, (anLicItems.UserLoginPolicies as AlfaLicenseItemPolicies), bCreateNew);
                }
                if (anLicItems.UserAccessPolicies != null)
                {
                    AlfaReference anLicPolicyRef = bCreateNew ? AlfaReference.Empty : anLicItems.UserAccessPolicies.Reference;
                    AlfaReference polUserRef = CreatePolicyGroupBase(anPolicyBase, anLicPolicyRef,
                      anLicItems.UserAccessPolicies.Active, AlfaLicensePolicyTypes.UserAccessPolicy);
                    CreatePolicyItems(polUserRef, (anLicItems.UserAccessPolicies as AlfaLicenseItemPolicies), bCreateNew);
                }

                if (anLicItems.ObjectCreationPolicies != null)
                {
                    AlfaReference anLicPolicyRef = bCreateNew ? AlfaReference.Empty : anLicItems.ObjectCreationPolicies.Reference;
                    AlfaReference polUserRef = CreatePolicyGroupBase(anPolicyBase, anLicPolicyRef,
                      anLicItems.ObjectCreationPolicies.Active, AlfaLicensePolicyTypes.ObjectCreationPolicy);
                    CreatePolicyItems(polUserRef, (anLicItems.ObjectCreationPolicies as AlfaLicenseItemPolicies), bCreateNew);
                }
                LogHelper.WriteInfo(LogSubjects.Core, 
                    "CreatePolicyBaseDetails - completed.", nameof(CreatePolicyBaseDetails));
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, such as a null tree or a failed lookup, is
                // logged at debug level and reported as false.
                LogHelper.WriteDebug(LogSubjects.Core, $"CreatePolicyBaseDetails failed - {ex}.", null,
                   false, nameof(CreatePolicyBaseDetails));
                return false;
            }
            return true;
        }
        // Creates policy Group base from file content.
        private AlfaReference CreatePolicyGroupBase(AlfaReference polRef, AlfaReference grpPolRef, bool bIsActive, AlfaLicensePolicyTypes anPolicyType)
        {
            // The reference passed in is empty when the caller asked for new records, and
            // otherwise it is the group's stored reference.
            AlfaInstance objPolicyGrp = LicenseCommon.GetInstanceForDB(_iAlfaCtx.ModelSource,
              AlfaLicenseConstants.Class_LICENSE_POLICYGROUPS, grpPolRef);

            // This temporary object carries only the type, the parent link and the active flag
            // into the group record; the items are saved separately by CreatePolicyItems.
            AlfaLicenseItemPolicies objPolicyItems = new AlfaLicenseItemPolicies();
            objPolicyItems.PolicyType = anPolicyType;
            objPolicyItems.ParentReference = polRef;
            objPolicyItems.Active = bIsActive;
            objPolicyItems.SaveIntoInstance(objPolicyGrp);

            LogHelper.WriteInfo(LogSubjects.Core,
                $"CreatePolicy Group {anPolicyType} - completed.", nameof(CreatePolicyGroupBase));
            return objPolicyGrp.Reference;
        }
        // Creates Policy Items from file content.
        private void CreatePolicyItems(AlfaReference polUserRef, AlfaLicenseItemPolicies anPolicyItems, bool bCreateNew)
        {
            // If the item class is not in the model, the method returns silently, so an upload
            // still succeeds with only the base and its groups written.
            if (_iAlfaCtx.ModelSource.FindClassByName(
                AlfaLicenseConstants.Class_LICENSE_POLICYITEMS) == null)
                return;
            if (anPolicyItems == null ||
                anPolicyItems.AlfaLicenseItems == null)
                return;
            if (anPolicyItems.AlfaLicenseItems.Length == 0)
                return;
            foreach (AlfaLicenseItem pol in anPolicyItems.AlfaLicenseItems)
            {
                // Items follow the same rule as groups: an empty reference when bCreateNew is set,
                // otherwise the item's own stored reference.
                AlfaReference anLicPolItemRef = bCreateNew ? AlfaReference.Empty : pol.Reference;
                AlfaInstance objPolicyItems = LicenseCommon.GetInstanceForDB(_iAlfaCtx.ModelSource, AlfaLicenseConstants.Class_LICENSE_POLICYITEMS, anLicPolItemRef);
                // The parent is set to the saved group's reference before the save, replacing any
                // parent the item carried from the file.
                pol.ParentReference = polUserRef;
                pol.SaveIntoInstance(objPolicyItems);
                // Sub-items are attached to the reference the item record has after its save,
                // which for a new record is only known at this point.
                CreatePolicySubItems(objPolicyItems.Reference, pol.AlfaSubLicenseItems,bCreateNew);
            }
            LogHelper.WriteInfo(LogSubjects.Core,
                "CreatePolicyItems - completed.", nameof(CreatePolicyItems));
        }
        // Creates License con policy Sub-Items from file content.
        private void CreatePolicySubItems(AlfaReference polUserPolicyRef, AlfaSubLicenseItem[] arrSubLicItems,bool bCreateNew)
        {
            // As with items, a model without the sub-item class skips sub-items silently instead
            // of failing.
            AlfaClass classLicenseSubItem = _iAlfaCtx.ModelSource.FindClassByName(AlfaLicenseConstants.Class_LICENSE_POLICYSUBITEMS);
            if (classLicenseSubItem == null)
                return;

            if ((arrSubLicItems == null) || (arrSubLicItems.Length == 0))
                return;

            foreach (AlfaSubLicenseItem sub in arrSubLicItems)
            {
                // Sub-items use the same rule: an empty reference for new records, otherwise the
                // one stored on the sub-item.
                AlfaReference anLicInfoRef = bCreateNew ? AlfaReference.Empty : sub.Reference;
                AlfaInstance objLicenseSubItem = LicenseCommon.GetInstanceForDB(_iAlfaCtx.ModelSource, AlfaLicenseConstants.Class_LICENSE_POLICYSUBITEMS, anLicInfoRef);

                sub.ParentReference = polUserPolicyRef;
                sub.SaveIntoInstance(objLicenseSubItem);
            }
            LogHelper.WriteInfo(LogSubjects.Core,
                "CreatePolicySubItems - completed.", nameof(CreatePolicySubItems));
        }
        //Create the License content from database for dowload purpose
        private AlfaLicenseItems CreatePolicyBaseDetails(AlfaReference anPolicyBase)
        {
            // This method builds a new tree on each call, so it never returns null; exceptions
            // from the reads are not caught here and reach the caller.
            AlfaLicenseItems objLicenseItems = new AlfaLicenseItems();
            // The property list for the policy base class, named by its literal class name, sets
            // which fields the dataset holds.
            string sPropNames = AlfaLicenseItems.GetClassProperties(_iAlfaCtx.ModelSource, "ALFA_LICENSE_POLICYBASE");

            var anPolicyBasedDs = _iAlfaCtx.GetDataSet(anPolicyBase, sPropNames, string.Empty);
            // Active is set to true before the read, so it stays true unless ReadFromDataSet sets
            // it otherwise.
            objLicenseItems.Active = true;
            // Only row 0 of the dataset is read into the base fields.
            objLicenseItems.ReadFromDataSet(anPolicyBasedDs, 0);
            CreatePolicyGroups(objLicenseItems, anPolicyBase);
            // A next report date is computed only when the refresh frequency is above zero, which
            // also keeps FindNextRenewalDate's loop moving forward.
            if (objLicenseItems.LicRefreshFrequency > 0)
            {
                objLicenseItems.NextLicReportDate = FindNextRenewalDate(objLicenseItems.ValidFrom, objLicenseItems.ValidTo, objLicenseItems.LicRefreshFrequency);
            }

            LogHelper.WriteInfo(LogSubjects.Core,
                "CreatePolicyBaseDetails - completed.", nameof(CreatePolicyBaseDetails));

            return objLicenseItems;
        }
        private void CreatePolicyGroups(AlfaLicenseItems objLicenseItems, AlfaReference alfaReference)
        {

            // These are the group records whose POLICYBASE points to this base; an empty result
            // gives an empty array, and the loop then does nothing.
            AlfaRefArray GroupsBasesRef = GetDBContent(alfaReference, AlfaLicenseConstants.Class_LICENSE_POLICYGROUPS, AlfaLicenseConstants.ALFALIC_PROP_POLICYBASE);

            for (int i = 0; i < GroupsBasesRef.Count; i++)
            {
                string sPolicyType = _iAlfaCtx.GetStrValue(GroupsBasesRef[i], AlfaLicenseConstants.ALFALIC_PROP_LicensePolicyType);
                AlfaLicensePolicyTypes enPolicyType;
                // A group whose type text does not parse is skipped; this Enum.TryParse overload
                // is case-sensitive and also accepts numeric text, and a number with no matching
                // case falls through the switch unchanged.
                if (!Enum.TryParse(sPolicyType, out enPolicyType))
                    continue;
                switch (enPolicyType)
                {
                    case AlfaLicensePolicyTypes.UserLoginPolicy:
                        // If two groups share a type, the later one overwrites Reference, Active
                        // and the items on the same object, so only the last one is kept.
                        if (objLicenseItems.UserLoginPolicies == null)
                            objLicenseItems.UserLoginPolicies = new AlfaLicUserLoginPolicies();
                        objLicenseItems.UserLoginPolicies.Reference = GroupsBasesRef[i];
                        objLicenseItems.UserLoginPolicies.Active = _iAlfaCtx.GetBoolValue(GroupsBasesRef[i], AlfaLicenseConstants.ALFALIC_PROP_IsActive);
                        // Login and object creation groups pass true to drop items whose MaxCount
                        // is not above zero, while the access group passes false and keeps every
                        // item.
                        objLicenseItems.UserLoginPolicies.AlfaLicenseItems = ReadGroupPolicyItems(GroupsBasesRef[i], true);
                        break;
                    case AlfaLicensePolicyTypes.UserAccessPolicy:
                        if (objLicenseItems.UserAccessPolicies == null)
                            objLicenseItems.UserAccessPolicies = new AlfaLicUserAccessPolicies();
                        objLicenseItems.UserAccessPolicies.Reference = GroupsBasesRef[i];
                        objLicenseItems.UserAccessPolicies.Active = _iAlfaCtx.GetBoolValue(GroupsBasesRef[i], AlfaLicenseConstants.ALFALIC_PROP_IsActive);
                        objLicenseItems.UserAccessPolicies.AlfaLicenseItems = ReadGroupPolicyItems(GroupsBasesRef[i], false);
                        break;
                    case AlfaLicensePolicyTypes.ObjectCreationPolicy:
                        if (objLicenseItems.ObjectCreationPolicies == null)
                            objLicenseItems.ObjectCreationPolicies = new AlfaLicObjectCreationPolicies();
                        objLicenseItems.ObjectCreationPolicies.Reference = GroupsBasesRef[i];
                        objLicenseItems.ObjectCreationPolicies.Active = _iAlfaCtx.GetBoolValue(GroupsBasesRef[i], AlfaLicenseConstants.ALFALIC_PROP_IsActive);
                        objLicenseItems.ObjectCreationPolicies.AlfaLicenseItems = ReadGroupPolicyItems(GroupsBasesRef[i], true);
                        break;
                }
            }
            LogHelper.WriteInfo(LogSubjects.Core,
                "CreatePolicyGroups - completed.", nameof(CreatePolicyGroups));
        }


        private AlfaLicenseItem[] ReadGroupPolicyItems(AlfaReference anClassRef, bool bCheckMaxCount)
        {
            System.Collections.Generic.List<AlfaLicenseItem> itemPoliciesList = new System.Collections.Generic.List<AlfaLicenseItem>();
            AlfaDataSet alfaLicPolicyItemsDs = GetDatasetContent(anClassRef, AlfaLicenseConstants.Class_LICENSE_POLICYITEMS, AlfaLicenseConstants.ALFALIC_PROP_POLICYGROUP);
            // When there are no rows the result is null, not an empty array, so the group's item
            // array is also null after the read.
            if ((alfaLicPolicyItemsDs == null) || (alfaLicPolicyItemsDs.Rows == null) || (alfaLicPolicyItemsDs.Rows.Count <= 0))
                return null;

            for (int i = 0; i < alfaLicPolicyItemsDs.Rows.Count; i++)
            {
                AlfaLicenseItem policyItem = new AlfaLicenseItem();
                policyItem.ReadFromDataSet(alfaLicPolicyItemsDs, i);
                // Sub-items are read for every row, including rows that the MaxCount filter then
                // leaves out.
                policyItem.AlfaSubLicenseItems = ReadPolicySubItems(policyItem.Reference);

                // Condition To Exclude if Max Count == 0 for User Login Policy and Create Object Policy Group
                if (!bCheckMaxCount || (policyItem.MaxCount > 0))
                {
                    // The filter also drops a negative MaxCount; if every item is dropped, the
                    // result is an empty array rather than null.
                    itemPoliciesList.Add(policyItem);
                }
            }
            LogHelper.WriteInfo(LogSubjects.Core,
                "ReadGroupPolicyItems - completed.", nameof(ReadGroupPolicyItems));
            return itemPoliciesList.ToArray();
        }

        private AlfaSubLicenseItem[] ReadPolicySubItems(AlfaReference anClassRef)
        {
            System.Collections.Generic.List<AlfaSubLicenseItem> subItemsList =
                new System.Collections.Generic.List<AlfaSubLicenseItem>();
            AlfaDataSet alfaSubLicenseItemDs =
                GetDatasetContent(anClassRef,
                AlfaLicenseConstants.Class_LICENSE_POLICYSUBITEMS, AlfaLicenseConstants.ALFALIC_PROP_PolicyItem);

            // When the item has no sub-item rows the method returns null, and the item's sub-item
            // array stays null.
            if ((alfaSubLicenseItemDs == null) || (alfaSubLicenseItemDs.Rows == null) || (alfaSubLicenseItemDs.Rows.Count <= 0))
                return null;
            for (int i = 0; i < alfaSubLicenseItemDs.Rows.Count; i++)
            {
                AlfaSubLicenseItem licenseSubItem = new AlfaSubLicenseItem();
                licenseSubItem.ReadFromDataSet(alfaSubLicenseItemDs, i);
                subItemsList.Add(licenseSubItem);
            }
            LogHelper.WriteInfo(LogSubjects.Core,
                "ReadPolicySubItems - completed.", nameof(ReadPolicySubItems));
            return subItemsList.ToArray();
        }

        private AlfaDataSet GetDatasetContent(AlfaReference anClassRef, string sClassName, string sPropName)
        {
            // A missing result, or one without rows, becomes null; otherwise the dataset is
            // returned unchanged for the caller to read row by row.
            AlfaDataSet alfaLicenseDs = LicenseCommon.GetLicenseInfo(_iAlfaCtx, sClassName, anClassRef, sPropName);
            if ((alfaLicenseDs == null) || (alfaLicenseDs.Rows == null) || (alfaLicenseDs.Rows.Count <= 0))
                return null;
            LogHelper.WriteInfo(LogSubjects.Core,
                "GetDBContent - completed.", nameof(GetDatasetContent));
            return alfaLicenseDs;
        }
        private AlfaRefArray GetDBContent(AlfaReference anClassRef, string sClassName, string sPropName)
        {
            // This method returns an empty array rather than null, so CreatePolicyGroups can loop
            // over the result without a null check.
            AlfaRefArray refArray = new AlfaRefArray();
            AlfaDataSet alfaLicenseDs = LicenseCommon.GetLicenseInfo(_iAlfaCtx, sClassName, anClassRef, sPropName);
            if ((alfaLicenseDs == null) || (alfaLicenseDs.Rows == null) || (alfaLicenseDs.Rows.Count <= 0))
                return refArray;
            for (int i = 0; i < alfaLicenseDs.Rows.Count; i++)
            {
                // Each row's REFSTR value is taken as the record reference, and null or empty
                // references are left out.
                AlfaReference anContentRef = alfaLicenseDs.GetReference(i, AlfaLicenseConstants.ALFALIC_PROP_REFSTR);
                if (!AlfaReference.IsNullOrEmpty(anContentRef))
                    refArray.Add(anContentRef);
            }
            LogHelper.WriteInfo(LogSubjects.Core,
                "GetDBContent - completed.", nameof(GetDBContent));
            return refArray;
        }

    }
}
