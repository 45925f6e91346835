/*
 * Builds license usage reports from database queries run through the model source held in _anMS.
 * Two methods turn the V3 rule's login and object-creation policies into Name/Description
 * datasets. Two detail methods list the login rows or created objects tied to one policy.
 * ReadCurrentLicenseUsage walks every stored license and calls FetchLicensePolicies for each one.
 * That method takes a policy's count from its consumption query when one gives rows, and otherwise
 * counts login rows or created objects. The whole result is returned as JSON carrying a SHA-1
 * digest of itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore.Licensing.V3;

namespace AlfaCore.Licensing
{
    public class AlfaLicenseUsageTracker
    {
        /// <summary>
        /// Used for every query and class lookup. GetPolicyType, ReadCurrentLicenseUsage and the
        /// count helpers call it without a null check.
        /// </summary>
        AlfaModelSource _anMS = null;
        public AlfaLicenseUsageTracker(AlfaModelSource anMS)
        {
            _anMS = anMS;
        }

        /// <summary>
        /// Returns null when no rules are given. Otherwise adds one row per user-login policy item:
        /// column 0 holds the policy reference with the item's Name as its translated display text,
        /// and column 1 is left unset when the description is blank.
        /// </summary>
        public AlfaDataSet GetUserLoginUsagePolicies(AlfaLicense currentRules)
        {
            if (currentRules == null)
                return null;
            AlfaLicUserLoginPolicies lUserLoginPolicy = currentRules.GetUserLoginPolicies();
            AlfaDataSet dsUserLoginPolicy = new AlfaDataSet(new AlfaStrArray() { "Name", "Description" }, new AlfaStrArray());
            lUserLoginPolicy.lstAlfaLicenseItems.ForEach(item =>
            {
                var row = dsUserLoginPolicy.AddEmptyRow();
                row.Values[0].Set(item.PolicyReference).TranslatedDatum = item.Name;
                //Name
                if (!string.IsNullOrWhiteSpace(item.Description))
                    row.Values[1].Set(item.Description);
            });
            return dsUserLoginPolicy;
        }

        /// <summary>
        /// Same row layout as GetUserLoginUsagePolicies, built from the object-creation policy
        /// list.
        /// </summary>
        public AlfaDataSet GetObjectCreationUsagePolicies(AlfaLicense currentRules)
        {
            if (currentRules == null)
                return null;

            AlfaLicObjectCreationPolicies lObjCreationPolicy = currentRules.GetObjectCreationPolicies();
            AlfaDataSet dsObjCreationPolicy = new AlfaDataSet(new AlfaStrArray() { "Name", "Description" }, new AlfaStrArray());
            lObjCreationPolicy.lstAlfaLicenseItems.ForEach(item =>
            {
                var row = dsObjCreationPolicy.AddEmptyRow();
                row.Values[0].Set(item.PolicyReference).TranslatedDatum = item.Name;
                //Name
                if (!string.IsNullOrWhiteSpace(item.Description))
                    row.Values[1].Set(item.Description);
            });
            return dsObjCreationPolicy;
        }

        /// <summary>
        /// Enum.TryParse sets type to the enum's zero value when POLICY_TYPE does not parse, so the
        /// None initializer only survives a successful parse of "None".
        /// </summary>
        public AlfaLicensePolicyTypes GetPolicyType(AlfaReference anSelRef)
        {
            AlfaLicensePolicyTypes type = AlfaLicensePolicyTypes.None;
            string policy = _anMS.GetStrValue(anSelRef, "POLICY_TYPE").Datum;
            Enum.TryParse(policy, out type);
            return type;
        }
        /// <summary>
        /// Returns null for a null or empty reference or when the model source has no DB. Otherwise
        /// returns every login row recorded for the policy, most recent LASTLOGIN first.
        /// </summary>
        public AlfaDataSet GetUserLoginPolicyUsageDetails(AlfaReference anPolicyRef)
        {
            if (AlfaReference.IsNullOrEmpty(anPolicyRef))
                return null;
            string sSearchString = "Select * from ALFA_USERLOGIN_DETAIL_AU where ALFA_LICENSE_POLICY like " + anPolicyRef.ToSqlString() + " ORDER by LASTLOGIN desc ";

            if (_anMS?.DB == null)
                return null;
            AlfaDataSet dsDetails = _anMS.GetDataSetSql(sSearchString);
            return dsDetails;
        }

        /// <summary>
        /// Finds the object-creation policy item whose reference equals anPolicyRef and lists the
        /// objects created under it in that item's classes. If no item matches, the class list
        /// stays empty and the result is an empty two-column dataset. If several match, the last
        /// one's class names are used.
        /// </summary>
        public AlfaDataSet GetObjectCreationUsageDetails(AlfaLicense anCurrentRules, AlfaReference anPolicyRef)
        {
            AlfaDataSet dsPolicyUsage = null;
            if (anCurrentRules == null)
                return dsPolicyUsage;

            AlfaLicObjectCreationPolicies lObjCreationPolicy = anCurrentRules.GetObjectCreationPolicies();
            if (lObjCreationPolicy == null || lObjCreationPolicy.lstAlfaLicenseItems == null)
                return dsPolicyUsage;

            var lstClassNames = new List<string>();
            lObjCreationPolicy.lstAlfaLicenseItems.ForEach(item =>
            {
                // A blank reference becomes an empty AlfaReference so Equals can be called. Items
                // whose reference is null are then excluded by the check below.
                AlfaReference sPolicyRefstr = string.IsNullOrWhiteSpace(item.PolicyReference) ? new AlfaReference() : new AlfaReference(item.PolicyReference);
                if (item.PolicyReference != null && sPolicyRefstr.Equals(anPolicyRef))
                {
                    if (!string.IsNullOrWhiteSpace(item.ClassNames))
                        lstClassNames = item.ClassNames.Split(',').ToList();
                }
            });
            AlfaDataSet dsObjectsCreated = GetObjectCreatedDetails(lstClassNames, anPolicyRef.ToRefString());
            return dsObjectsCreated;
        }


        /// <summary>
        /// Produces JSON for every license, newest TORLAFEN_INSTID first, each with its policies
        /// and active flag.
        /// </summary>
        public string ReadCurrentLicenseUsage()
        {
            string sLicenseUsgDetails = string.Empty;
            //Get List of Licenses from TORLAFEN_LICNESE
            string sSearchString = "Select REFSTR, NAME, " + AlfaLicenseConstants.ALFALIC_SERIALNUMER.Datum + " from ALFA_LICENSE order by ALFA_INSTID desc";
            AlfaDataSet dsLicInfo = _anMS.GetDataSetSql(sSearchString);
            List<AlfaLicenseUsage> lstAlfaLicUsage = new List<AlfaLicenseUsage>();
            for (int i = 0; i < dsLicInfo.Rows.Count; i++)
            {
                var oLicenseUsage = new AlfaLicenseUsage()
                {
                    Name = dsLicInfo.GetString(i, "NAME"),
                    LicenseRef = dsLicInfo.GetString(i, "REFSTR"),
                    SerialNumber = dsLicInfo.GetString(i, AlfaLicenseConstants.ALFALIC_SERIALNUMER.Datum)
                };
                bool bActive;
                // Returns the policies and also reports whether any of them carries an active rule
                // that decrypts to true.
                oLicenseUsage.LicensePolicies = FetchLicensePolicies(oLicenseUsage.LicenseRef, out bActive);
                oLicenseUsage.Active = bActive;
                lstAlfaLicUsage.Add(oLicenseUsage);
            }

            AlfaLicUsageDetails licenseInfo = new AlfaLicUsageDetails()
            {
                LicenseUsage = lstAlfaLicUsage,
                Digest = string.Empty
            };
            //Get Hash
            sLicenseUsgDetails = JsonUtils.SerializeObject(licenseInfo, false);
            // The hash covers the JSON serialized with Digest empty. To check it, set Digest back
            // to empty and serialize again before hashing.
            licenseInfo.Digest = Utils.GetSha1Hash(sLicenseUsgDetails);

           // Serializes a second time so the returned JSON includes the digest just computed.
           sLicenseUsgDetails =  JsonUtils.SerializeObject(licenseInfo, false);

            return sLicenseUsgDetails;
        }


        /// <summary>
        /// For each detail row of the license, builds a policy with name, reference and type, and
        /// fills UsedCount by the priority shown below. bActive ends true if any row's active rule
        /// decrypts to true.
        /// </summary>
        public List<AlfaLicensePolicy> FetchLicensePolicies(string sLicParentRef, out bool bActive)
        {
            var lAlfaLicensePolicies = new List<AlfaLicensePolicy>();

            // Doubling single quotes keeps the reference inside one SQL string literal.
            string sSearchString = "Select * from ALFA_LICENSE_DETAILS where ALFA_LICENSE_REF like '" + sLicParentRef?.Replace("'", "''") + "'";
            AlfaDataSet dsDetails = _anMS.GetDataSetSql(sSearchString);
            bool bActiveLicense = false;
            for (var d = 0; d < dsDetails.Rows.Count; d++)
            {
                var licensePolicy = new AlfaLicensePolicy()
                {
                    Name = dsDetails.GetString(d, "NAME_POLICYITEM"),
                    LicenseRef = dsDetails.GetString(d, "REFSTR"),
                    Type = dsDetails.GetString(d, "POLICY_TYPE")
                };

                AlfaLicensePolicyTypes policyType;
                // Rows with an unrecognised type are added without reading their active rule or
                // counting usage.
                if (!Enum.TryParse(licensePolicy.Type, out policyType))
                {
                    lAlfaLicensePolicies.Add(licensePolicy);
                    continue;
                }

                string sActiveRule = dsDetails.GetString(d, "ACTIVERULE");
                if (!string.IsNullOrWhiteSpace(sActiveRule))
                {
                    sActiveRule = AlfaSymmetricCryptographyManager.DecryptDataFromString(sActiveRule, "");
                    // bool.Parse accepts only true or false text, ignoring case and surrounding
                    // whitespace, and throws otherwise; nothing in this method catches it.
                    if (bool.Parse(sActiveRule))
                        bActiveLicense = true;
                }

                // Comes back with UsedCount -1 unless a consumption query returned rows. Any other
                // value is taken as final.
                licensePolicy = ReadUsageFromQuery(dsDetails, d, licensePolicy);
                if (licensePolicy.UsedCount != -1)
                {
                    lAlfaLicensePolicies.Add(licensePolicy);
                    continue;
                }
                int iCount = -1; // No broken count found. Reset count to -1
                if (policyType == AlfaLicensePolicyTypes.UserLoginPolicy)
                {
                    iCount = ReadCount_LoginPolicy(licensePolicy.LicenseRef, true/*userlogin*/);
                    // Falls back to anonymous logins only when no user logins were counted.
                    // Example: 0 user rows and 4 anonymous rows gives 4; 0 and 0 gives 0.
                    if (iCount <= 0)
                        iCount = ReadCount_LoginPolicy(licensePolicy.LicenseRef, false/*anonymouslogin*/);
                    licensePolicy.UsedCount = iCount;
                }
                // Policies of any other parsed type keep the -1 set by ReadUsageFromQuery.
                if (policyType == AlfaLicensePolicyTypes.ObjectCreationPolicy)
                {
                    iCount = ReadCount_ObjectPolicy(dsDetails, d, licensePolicy.LicenseRef);
                    licensePolicy.UsedCount = iCount;
                }
                lAlfaLicensePolicies.Add(licensePolicy);
            }


            bActive = bActiveLicense;
            return lAlfaLicensePolicies;
        }

        /// <summary>
        /// Counts rows in the user or anonymous login table that reference the policy. Returns 0
        /// when the query gives no rows; otherwise returns the first column of the first row.
        /// </summary>
        public int ReadCount_LoginPolicy(string sLicRef, bool bUserLogin)
        {
            int iCount = 0;
            string sLoginTableName = bUserLogin ? "ALFA_USERLOGIN_DETAIL_AU" : "ALFA_ANONYMOUSLOGIN_DETAIL";
            string sSearchString = "Select count(*) from " + sLoginTableName + " where ALFA_LICENSE_POLICY like '" + sLicRef?.Replace("'", "''") + "'";
            AlfaDataSet dsDetails = _anMS.GetDataSetSql(sSearchString);
            if (dsDetails == null || dsDetails.Count <= 0)
            {
                return iCount;
            }
            iCount = dsDetails[0].GetInt(0);
            return iCount;
        }

        /// <summary>
        /// Reads the license info stored in row iRow to get its comma-separated ClassNames. Returns
        /// how many objects of those classes reference sLicRef.
        /// </summary>
        public int ReadCount_ObjectPolicy(AlfaDataSet oAlfaLicContDs, int iRow, string sLicRef)
        {
            int iCount = 0;
            var objPolicy = AlfaRunTimeEnv.LicenseManager.ReadLicenseInfo(oAlfaLicContDs, iRow);
            var lstClassNames = new List<string>();
            lstClassNames = objPolicy.ClassNames.Split(',').ToList();
            AlfaDataSet dsObjectsCreated = GetObjectCreatedDetails(lstClassNames, sLicRef);
            if (dsObjectsCreated != null && dsObjectsCreated.Rows != null)
                iCount = dsObjectsCreated.Rows.Count;
            return iCount;
        }

        /// <summary>
        /// Result always has REFSTR and CREATION_DATE columns, even when nothing matches. Each
        /// class name is resolved to its table. Names with no class, or a missing DB, are skipped,
        /// and each table's rows are merged in list order.
        /// </summary>
        private AlfaDataSet GetObjectCreatedDetails(List<string> lstClassNames, string sLicRef)
        {
            AlfaDataSet dsObjectsCreated = new AlfaDataSet();
            dsObjectsCreated.AddColumn("REFSTR", AlfaValueType.Reference, false);
            dsObjectsCreated.AddColumn("CREATION_DATE", AlfaValueType.DateTime, false);

            lstClassNames?.ForEach(item =>
            {
                AlfaClass classNameSearch = _anMS.FindClassByName(item);
                if (classNameSearch == null)
                    return;
                string sSearchString = "Select REFSTR, CREATION_DATE from " + classNameSearch.DBTableName + " where ALFA_LICENSE_POLICY like '" + sLicRef?.Replace("'", "''") + "' ORDER by CREATION_DATE desc ";
                if (_anMS?.DB == null)
                    return;
                AlfaDataSet dsMerge = _anMS.GetDataSetSql(sSearchString);
                dsObjectsCreated.MergeDataSet(dsMerge);
            });
            return dsObjectsCreated;
        }

        /// <summary>
        /// Resets UsedCount to -1, then runs the license row's stored consumption query. That query
        /// must return ConsumedCount and Period columns. Example: rows with 3 and 5 give UsedCount
        /// 8 and two breakups. No query, or no rows, leaves -1.
        /// </summary>
        private AlfaLicensePolicy ReadUsageFromQuery(AlfaDataSet anDs, int iRow, AlfaLicensePolicy anLicPolicy)
        {
            anLicPolicy.UsedCount = -1;
            try
            {
                var licenseUsage = AlfaRunTimeEnv.LicenseManager.ReadLicenseInfo(anDs, iRow);
                if ((licenseUsage == null) || string.IsNullOrWhiteSpace(licenseUsage.sConsumptionQuery))
                    return anLicPolicy;
                var sQuery = licenseUsage.sConsumptionQuery;
                AlfaDataSet dsUsage = _anMS.GetDataSetSql(sQuery);
                if (dsUsage == null || dsUsage.Rows.Count == 0)
                {
                    return anLicPolicy;
                }
                int iCount = 0;
                anLicPolicy.UsageBreakups = new List<AlfaLicenseUsageBreakups>();
                for (int i = 0; i < dsUsage.Rows.Count; i++)
                {
                    var usageBreakup = new AlfaLicenseUsageBreakups()
                    {
                        ConsumedCount = dsUsage.GetInt(i, "ConsumedCount"),
                        Period = dsUsage.GetString(i, "Period")
                    };
                    iCount = iCount + usageBreakup.ConsumedCount;
                    anLicPolicy.UsageBreakups.Add(usageBreakup);
                }
                anLicPolicy.UsedCount = iCount;
            }
            catch (Exception e)
            {
                // Errors are logged and the policy is returned. If the failure happens inside the
                // loop, UsedCount stays -1 while UsageBreakups may be partly filled.
                LogHelper.WriteError(LogSubjects.License, e.Message, e, false);
            }
            return anLicPolicy;
        }
    }
}
