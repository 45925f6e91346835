/*
 * Static licensing helpers that build SQL text, run it through a model source or context, and
 * return counts, comma-joined reference lists or data sets. They also decide whether a license
 * item applies to a user and product, serialize license items to XML content, and convert XML
 * entity text. GetDataSetReference feeds CheckUserApplicability, CheckAdminLogin chooses between
 * the admin and per-user query variants, and GetUserOrgaUnit supplies the organization filter for
 * non-admin users. The class has no fields, but GetDataSetReference can assign a user to the model
 * source it is given. Most query methods log their SQL at info level before running it.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using System.Globalization;

namespace AlfaCore.Licensing
{
    [System.Obsolete]
    public static class LicenseCommon
    {
        /// <summary>
        /// Builds a comma-separated list of license column names by way of
        /// AlfaStrArray.ToCommaString. INSTGUID, when requested, comes first, followed by the fixed
        /// NAME, serial number, ENV_ID, ENV_TYPE and UPLOADED_DATE entries, then LICENSE and
        /// LICENSE_SIGNATURE if their flags are set. For example, (true, false) yields the five
        /// fixed names followed by LICENSE.
        /// </summary>
        public static string GetLicProps(bool bIncludeAlfaLic, bool bIncludeProdLic, bool bIncludeGuid = false)
        {
            AlfaStrArray arrLocalLic = new AlfaStrArray();
            if (bIncludeGuid)
            {
                arrLocalLic.Add("INSTGUID");
            }
            arrLocalLic.Add("NAME");
            arrLocalLic.Add(AlfaLicenseConstants.ALFALIC_SERIALNUMER.Datum);
            arrLocalLic.Add("ENV_ID");
            arrLocalLic.Add("ENV_TYPE");
            arrLocalLic.Add("UPLOADED_DATE");
            if (bIncludeAlfaLic)
            {
                arrLocalLic.Add("LICENSE");
            }
            if (bIncludeProdLic)
            {
                arrLocalLic.Add("LICENSE_SIGNATURE");
            }
            return arrLocalLic.ToCommaString();
        }

        /// <summary>
        /// Runs sqlQuery unchanged and returns the first column of the first row as an int. The
        /// class name only acts as a gate. The result is 0 when the class is unknown, when audit
        /// mode is requested but not enabled on the class, or when the query returns null or no
        /// rows.
        /// </summary>
        public static int GetDataSetCount(string sClassName, string sqlQuery, AlfaModelSource oAlfaModelSource, bool bUserAudit = false)
        {
            AlfaClass clsAlfaClsRef = oAlfaModelSource.FindClassByName(sClassName);
            if (clsAlfaClsRef == null)
            {
                return 0;
            }
            // Audit mode counts only if the class has its Audit flag set and also has a non-blank
            // audit table name.
            if (bUserAudit)
            {
                bool bEnableAudit = clsAlfaClsRef.Audit && (!string.IsNullOrWhiteSpace(clsAlfaClsRef.AuditTableName));
                if (!bEnableAudit)
                {
                    return 0;
                }
            }
            LogHelper.WriteInfo(LogSubjects.Exception, $"Lic GetDataSetCount SQL {sqlQuery}.");
            AlfaDataSet adsResult = oAlfaModelSource.GetDataSetSql(sqlQuery);
            if (adsResult == null)
            {
                return 0;
            }
            if (adsResult.Rows.Count == 0)
            {
                return 0;
            }
            return adsResult.Rows[0].GetInt(0);
        }

        /// <summary>
        /// Collects the REFSTR column of every result row in its ToSqlString form and joins the
        /// values with commas. A blank query, no rows, or any exception (which is logged) all give
        /// an empty string.
        /// </summary>
        public static string GetDataSetReference(string sqlQuery, AlfaModelSource oAlfaModelSource, AlfaUser anUserRef = null)
        {
            string strOrgRef = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(sqlQuery))
                {
                    return strOrgRef;
                }
                // If the model source has no user reference, the passed user is assigned to it
                // before parametrization. This assignment stays on the model source after the
                // method returns.
                if (AlfaReference.IsNullOrEmpty(oAlfaModelSource.User?.Reference))
                {
                    oAlfaModelSource.User = anUserRef;
                }
                sqlQuery = AlfaSql.GetParametrizedSql(oAlfaModelSource, sqlQuery, AlfaReference.Empty, AlfaReference.Empty);
                LogHelper.WriteInfo(LogSubjects.Exception, $"Lic GetDataSetReference SQL {sqlQuery}.");
                AlfaDataSet adsResult = oAlfaModelSource.GetDataSetSql(sqlQuery);
                if (adsResult?.Rows.Count > 0)
                {
                    for (int iCount = 0; iCount < adsResult?.Rows.Count; iCount++)
                    {
                        // Each value is followed by a comma, and the trailing one is trimmed
                        // afterwards, so two rows give "a,b".
                        strOrgRef += adsResult.GetReference(iCount, "REFSTR").ToSqlString() + ",";
                    }
                    strOrgRef = strOrgRef.TrimEnd(',');
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteError(LogSubjects.Exception, $"Error in GetDataSetReference {exc}");
            }
            return strOrgRef;
        }

        /// <summary>
        /// Ceiling division of the count by the weight: 7 and 3 give ceil(2.33) = 3, and 6 and 3
        /// give 2. A count of zero or less returns 0 without dividing.
        /// </summary>
        public static int GetWeightageCount(int iCurSubCount, int iWeight)
        {
            int iCount = 0;
            if (iCurSubCount > 0)
            {
                iCount = (int)Math.Ceiling((double)iCurSubCount / (double)iWeight);
            }
            return iCount;
        }

        /// <summary>
        /// Builds a quoted SQL IN-list literal, with the current policy reference first and then
        /// each previous reference. Single quotes inside references are doubled.
        /// </summary>
        public static string GetReferenceArrayAsString(AlfaLicenseItemContent itmLicContent)
        {
            string strPreviousPoliciesReference = itmLicContent.PreviousPoliciesReference;
            string strPolicyReference = itmLicContent.PolicyReference;
            List<string> arrPolicyReference = new List<string>() { (strPolicyReference ?? "").Replace("'", "''") };
            string strFinalPolicyReferences;
            if (!string.IsNullOrWhiteSpace(strPreviousPoliciesReference))
            {
                // Previous references are split on commas without trimming. PolicyReference "P1"
                // with previous references "P0,P9" gives ('P1','P0','P9'), while a null
                // PolicyReference with no previous references gives ('').
                arrPolicyReference.AddRange(strPreviousPoliciesReference.Split(',').Select(sRef => sRef.Replace("'", "''")).ToList());
                strFinalPolicyReferences = string.Join("','", arrPolicyReference);
            }
            else
            {
                strFinalPolicyReferences = arrPolicyReference.FirstOrDefault();
            }
            strFinalPolicyReferences = "('" + strFinalPolicyReferences + "')";
            return strFinalPolicyReferences;
        }

        public static DateTime GetMaxDate(DateTime date1, DateTime date2)
        {
            // Compares the UTC equivalents but returns the original value unchanged. On a tie,
            // date2 is returned.
            return date1.ToUniversalTime() > date2.ToUniversalTime() ? date1 : date2;
        }

        /// <summary>
        /// Decides whether a license item applies to a user, profile and product. A null item
        /// applies to everyone. Each enabled restriction is checked in order, and the first failing
        /// one returns false.
        /// </summary>
        public static bool CheckUserApplicability(AlfaModelSource oAlfaModelSource, AlfaUser msUser, AlfaUserProfile anProfile, AlfaLicenseItemContent item)
        {
            if (item == null)
            {
                return true;
            }

            // Both queries run before any early return, and a blank query makes
            // GetDataSetReference return an empty string.
            string strAppliedUsers = GetDataSetReference(item.sUserQuery, oAlfaModelSource, msUser);
            string strAppliedUsersProfile = GetDataSetReference(item.sUserProfileQuery, oAlfaModelSource, msUser);
            bool bIsAppliedbyUser = !string.IsNullOrWhiteSpace(item.sUserQuery);
            bool bIsAppliedbyProfile = !string.IsNullOrWhiteSpace(item.sUserProfileQuery);
            bool bIsAppliedbyProfileName = !string.IsNullOrWhiteSpace(item.UserProfileNames);
            bool bIsWebLogin = oAlfaModelSource.AlfaProduct == AlfaProducts.ExpandWeb;
            bool bRestApi = oAlfaModelSource.AlfaProduct == AlfaProducts.REST_API;
            bool bIsAnonymousLogin = item.Type == LicenseItemType.AnonymousLogin;

            // Without user, profile or profile-name restrictions, a web product, or the anonymous
            // item type, the item applies. A REST API product with no other restriction therefore
            // returns true here, before the APIAccess check below.
            if (!bIsAppliedbyUser && !bIsAppliedbyProfile && !bIsAppliedbyProfileName && !bIsWebLogin && !bIsAnonymousLogin)
            {
                return true;
            }

            bool bIsApplicable = true;
            if (bIsAppliedbyUser)
            {
                // The check uses a substring test on the comma-joined reference string, not a
                // match on each element.
                if (string.IsNullOrWhiteSpace(strAppliedUsers) || !strAppliedUsers.Contains(msUser.Reference.ToString()))
                {
                    bIsApplicable = false;
                }
            }

            if (!bIsApplicable)
            {
                return false;
            }

            if (bIsAppliedbyProfile)
            {
                // An empty profile list always fails. A non-empty list is checked against the
                // profile only when anProfile is not null.
                if (string.IsNullOrWhiteSpace(strAppliedUsersProfile) || (anProfile is not null && !strAppliedUsersProfile.Contains(anProfile.Reference.ToString())))
                {
                    bIsApplicable = false;
                }
            }

            if (!bIsApplicable)
            {
                return false;
            }

            if (bIsAppliedbyProfileName)
            {
                // Profile names are split on commas and compared exactly, with no trimming,
                // against anProfile.Name.
                if (!item.UserProfileNames.Split(',').ToList().Contains(anProfile.Name))
                {
                    bIsApplicable = false;
                }
            }

            if (!bIsApplicable)
            {
                return false;
            }
            // The web product accepts only ExpandAccess items, and the REST API product accepts
            // only APIAccess items.
            if (bIsWebLogin)
            {
                if (item.Type != LicenseItemType.ExpandAccess)
                    bIsApplicable = false;
            }

            if (bRestApi)
            {
                if (item.Type != LicenseItemType.APIAccess)
                    bIsApplicable = false;
            }
            if (!bIsApplicable)
            {
                return false;
            }
            // Anonymous-login items apply only to users whose Type is Anonymous or the enum's
            // default value.
            if (bIsAnonymousLogin)
            {
                if (msUser.Type != UserType.Anonymous && msUser.Type != default(UserType))
                    bIsApplicable = false;
            }

            return bIsApplicable;
        }

        /// <summary>
        /// Returns false for null, and for any value that falls on the calendar day of
        /// DateTime.MinValue or DateTime.MaxValue, whatever its time of day.
        /// </summary>
        public static bool IsDateValid(DateTime? dtIpDate)
        {
            if (dtIpDate != null)
                if (dtIpDate != DateTime.MaxValue && dtIpDate != DateTime.MinValue && dtIpDate.Value.Date != DateTime.MaxValue.Date && dtIpDate.Value.Date != DateTime.MinValue.Date)
                    return true;
                else
                    return false;
            else
                return false;
        }

        /// <summary>
        /// Selects every row of the class's table and returns an empty data set if the class is
        /// unknown. A WHERE ... IN filter is added only when both the reference and the parent
        /// property are given.
        /// </summary>
        public static AlfaDataSet GetLicenseInfo(IAlfaContext oCntx, string sClassName, AlfaReference anAlfaRef, string sParentProperty)
        {
            AlfaDataSet adsResult = new AlfaDataSet();
            AlfaClass AlfaClsLicRef = oCntx.FindClassByName(sClassName);
            if (AlfaClsLicRef == null)
            {
                return adsResult;
            }
            string strQuery = @"Select * from " + AlfaClsLicRef.DBTableName;
            if (!AlfaReference.IsNullOrEmpty(anAlfaRef) && !string.IsNullOrEmpty(sParentProperty))
            {
                // A parent property found in the class is replaced by its TechName; otherwise the
                // given name is used as the column as it stands.
                AlfaProperty alfaProp = AlfaClsLicRef.GlobalProperties.Find(sParentProperty);
                if (alfaProp != null)
                {
                    sParentProperty = alfaProp.TechName;
                }
                strQuery += $" Where {sParentProperty} in ({anAlfaRef.ToSqlString()})";
            }
            LogHelper.WriteInfo(LogSubjects.Exception, $"Lic GetLicenseInfo SQL {strQuery}.");
            return oCntx.ModelSource.GetDataSetSql(strQuery);
        }

        /// <summary>
        /// Joins license policy bases with their contracts, newest ALFA_INSTID first. sClassName
        /// only has to resolve to a class and does not affect the query.
        /// </summary>
        public static AlfaDataSet GetLicenseInfo(IAlfaContext oCntx, AlfaReference anContract, string sClassName)
        {
            AlfaClass AlfaClsLicRef = oCntx.FindClassByName(sClassName);
            if (AlfaClsLicRef == null)
            {
                return new AlfaDataSet();
            }
            bool bIsAdminLogin = CheckAdminLogin(oCntx);
            string strLicInfoSql = $"SELECT lic.*, con.ID as conID, con.NAME as conName, con.CONTRACTNUMBER as conNumber " +
                $"FROM ALFA_LICENSE_POLICYBASE lic " +
                $"JOIN {"Contract".ToUpper()} con " +
                $"ON lic.CONTRACT = con.REFSTR";
            string strWhereCond = string.Empty;
            if (!AlfaReference.IsNullOrEmpty(anContract))
            {
                strWhereCond = $"lic.{"Contract".ToUpper()} = {anContract.ToSqlString()} ";
            }
            // Non-admin users are limited to contracts of their own organization unit. A contract
            // together with a non-admin user gives "where lic.CONTRACT = x and
            // con.RESPONSIBLEORGANIZATION = y", while an admin with no contract gets no WHERE
            // clause.
            if (!bIsAdminLogin)
            {
                AlfaUser objAlfaUser = oCntx.GetCurrentUser();
                AlfaReference anOrga = GetUserOrgaUnit(oCntx, objAlfaUser);
                strWhereCond = string.IsNullOrWhiteSpace(strWhereCond) ? string.Empty : (" " + strWhereCond + " and ");
                strWhereCond += $" con.RESPONSIBLEORGANIZATION = {anOrga.ToSqlString()} ";
            }
            if (!string.IsNullOrWhiteSpace(strWhereCond))
            {
                strWhereCond = "where " + strWhereCond;
            }
            strLicInfoSql += " " + strWhereCond + " ORDER BY lic.ALFA_INSTID desc";
            LogHelper.WriteInfo(LogSubjects.Exception, $"Lic GetLicenseInfo SQL {strLicInfoSql}.");
            return oCntx.ModelSource.GetDataSetSql(strLicInfoSql);
        }

        /// <summary>
        /// Returns the ORGAUNITID of the first PERSON row matching the user's reference, or
        /// AlfaReference.Empty when there is none.
        /// </summary>
        public static AlfaReference GetUserOrgaUnit(IAlfaContext oCntx, AlfaUser anCurrentUser)
        {
            AlfaReference anCurrentUserOrga = AlfaReference.Empty;
            string strSQLQuery = "Select ORGAUNITID from PERSON where REFSTR like " + anCurrentUser.Reference.ToSqlString();
            LogHelper.WriteInfo(LogSubjects.Exception, $"Lic GetUserOrgaUnit SQL {strSQLQuery}.");
            AlfaDataSet adsResult = oCntx.ModelSource.GetDataSetSql(strSQLQuery);
            if (adsResult != null && adsResult.Rows.Count > 0)
            {
                anCurrentUserOrga = adsResult.GetReference(0, "ORGAUNITID");
            }
            return anCurrentUserOrga;
        }

        /// <summary>
        /// Lists downloaded license files with the creator's name and organization, using column
        /// aliases taken from the license constants.
        /// </summary>
        public static AlfaDataSet GetLicenseDownloadInfo(IAlfaContext oCntx)
        {
            AlfaUser anCurrentUser = oCntx.GetCurrentUser();
            bool bIsAdminLogin = CheckAdminLogin(oCntx);
            string strLicDownloadInfoSql = $"select org.NAME as '{AlfaLicenseConstants.ALFALICFILE_PROP_ORGANAME.Datum}', " +
                $"prs.NAME as '{AlfaLicenseConstants.ALFALIC_PROP_USERNAME.Datum}', " +
                $"licFile.NAME as " +
                $"'{AlfaLicenseConstants.ALFALICFILE_PROP_DOWNLOADFILENAME.Datum}', " +
                $"licFile.CREATION_DATE as '{AlfaLicenseConstants.ALFALICFILE_PROP_DOWNLOADDATE.Datum}', " +
                $"licFile.{AlfaLicenseConstants.ALFALIC_SERIALNUMER.Datum} " +
                $"from {AlfaLicenseConstants.Class_LICENSE_FILEDETAILS} licFile ";
            // Admins see every file, with the person and organization resolved from each file's
            // creator. Other users see only files they created, with their own person row. OUTER
            // APPLY keeps rows that have no matching person or organization.
            if (bIsAdminLogin)
            {
                strLicDownloadInfoSql += "OUTER Apply(select* from " + AlfaUser.AlfaClass.ToUpper() + " where REFSTR = licFile.CREATION_USER_REF) as prs " +
                    "OUTER Apply(select* from ORGAUNIT where  REFSTR = prs.ORGAUNITID) as org ";
            }
            else
            {
                strLicDownloadInfoSql += $"OUTER Apply(select * from {AlfaUser.AlfaClass.ToUpper()} where REFSTR like {anCurrentUser.Reference.ToSqlString()}) as prs " +
                    $"OUTER Apply(select * from ORGAUNIT where REFSTR = prs.ORGAUNITID) as org " +
                    $"where licFile.CREATION_USER_REF = {anCurrentUser.Reference.ToSqlString()}";
            }
            LogHelper.WriteInfo(LogSubjects.Exception, $"Lic GetLicenseDownloadInfo SQL {strLicDownloadInfoSql}.");
            return oCntx.ModelSource.GetDataSetSql(strLicDownloadInfoSql);
        }

        /// <summary>
        /// Returns the file name, the XML content and the serial number for a policy base. When the
        /// reference is empty or the conversion fails, the content is the translated error text and
        /// the other two values are empty.
        /// </summary>
        public static (string filename, string strLicContent, string strSerialnumber) GetLicenseContent(AlfaReference anPolicyBase, IAlfaContext oCntx, bool bWithSignature = false)
        {
            string strLicContent = Tr.Translate("Error in creating the license content.");
            string filename = string.Empty;
            if (AlfaReference.IsNullOrEmpty(anPolicyBase))
            {
                return (filename, strLicContent, string.Empty);
            }
            AlfaLicenseContentConverter oAlfaCntConvRef = new AlfaLicenseContentConverter(oCntx);
            if (!oAlfaCntConvRef.ConvertDBContentToFileContent(anPolicyBase, out AlfaLicenseItems oLicItms))
            {
                return (filename, strLicContent, string.Empty);
            }
            if (bWithSignature)
            {
                // The signature is set only on request, and it becomes null when no license
                // manager is available.
                oLicItms.Signature = AlfaRunTimeEnv.LicenseManager?.GetEncryptedLicenseContent(oLicItms);
            }
            strLicContent = XmlSerializableUtils.SerializeToXml(oLicItms, Encoding.UTF8);
            // The file name is the item name made file-safe plus the .alfalic extension.
            filename = string.Format("{0}.alfalic", oLicItms.Name.ToValidFileName());
            return (filename, strLicContent, oLicItms.SerialNumber);
        }

        /// <summary>
        /// Turns XML entity text back into characters. Because &amp;amp; is replaced first,
        /// "&amp;amp;lt;" becomes "&amp;lt;" and then "&lt;".
        /// </summary>
        public static string ToReplaceXmlAtrrString(string aString)
        {
            StringBuilder aStringBuilder = new StringBuilder(aString);
            aStringBuilder.Replace("&amp;", "&");
            aStringBuilder.Replace("&quot;", "\"");
            aStringBuilder.Replace("&apos;", "'");
            aStringBuilder.Replace("&#xD;", "\r");
            aStringBuilder.Replace("&#xA;", "\n");
            aStringBuilder.Replace("&lt;", "<");
            aStringBuilder.Replace("&gt;", ">");
            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Decodes &amp;amp; first and then escapes every &amp;, so both "a&amp;amp;b" and
        /// "a&amp;b" end as "a&amp;amp;b". Angle brackets are escaped only when bQuery is set, and
        /// quotes are never touched.
        /// </summary>
        public static string ToReplaceStringXmlAtrr(string aString, bool bQuery = false)
        {
            StringBuilder aStringBuilder = new StringBuilder(aString);
            aStringBuilder.Replace("&amp;", "&");
            aStringBuilder.Replace("&", "&amp;");
            if (bQuery)
            {
                aStringBuilder.Replace("<", "&lt;");
                aStringBuilder.Replace(">", "&gt;");
            }
            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Matches sPropName case-insensitively against the class's property names and reads the
        /// value under the name as the class spells it. The result is empty if the class is
        /// unknown.
        /// </summary>
        public static string GetValueFromClass(IAlfaContext oCntx, AlfaReference objAlfaRef, string sClassName, string sPropName)
        {
            string sValue = string.Empty;
            AlfaClass objAlfaClsRef = oCntx.ModelSource.FindClassByName(sClassName);
            if (objAlfaClsRef == null)
            {
                return sValue;
            }
            List<string> propertyNames = objAlfaClsRef.GetPropertiesNames().ToList();
            sValue = oCntx.GetStrValue(objAlfaRef, propertyNames.Find(itm => string.Equals(sPropName, itm, System.StringComparison.OrdinalIgnoreCase)));
            return sValue;
        }

        /// <summary>
        /// Throws when sClassName is unknown. A null or empty reference, or one whose class id is
        /// not found in the context, yields a new instance of sClassName's class. Otherwise the
        /// referenced instance is loaded for update, which uses the reference's own class.
        /// </summary>
        public static AlfaInstance GetInstanceForDB(AlfaModelSource anModelSrc, string sClassName, AlfaReference anIpReference)
        {
            AlfaClass AlfaClsLicItmsRefObj = anModelSrc.FindClassByName(sClassName);
            if (AlfaClsLicItmsRefObj == null)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("The class {0} does not exist."), sClassName));
            }

            AlfaInstance oAlfaInstRef = null;
            AlfaClass clsAlfaClsRef = anIpReference == null ? null : anModelSrc.Context.FindClassById(anIpReference.ClassId);
            if (anIpReference == null || anIpReference.IsEmpty || clsAlfaClsRef == null)
            {
                oAlfaInstRef = anModelSrc.CreateInstance(AlfaClsLicItmsRefObj);
            }
            else
            {
                AlfaInstRef refLic = new AlfaInstRef(anIpReference);
                anModelSrc.GetInstanceForUpdate(refLic);
                oAlfaInstRef = refLic.Instance;
            }
            return oAlfaInstRef;
        }

        public static string GetFormattedDateString(DateTime dtInput)
        {
            // The output is a two-digit day, the invariant-culture month abbreviation and a
            // four-digit year, separated by "/".
            return dtInput.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Windows and web products require ExpandAccess, and the REST API requires APIAccess. Any
        /// other product rejects both of those types and accepts every other type.
        /// </summary>
        public static bool CheckForLoginSource(AlfaProducts anCurrentProdType, LicenseItemType anLicType)
        {
            if (anCurrentProdType == AlfaProducts.ExpandWindows || anCurrentProdType == AlfaProducts.ExpandWeb)
            {
                if (anLicType != LicenseItemType.ExpandAccess)
                {
                    return false;
                }
            }
            if (anCurrentProdType == AlfaProducts.REST_API)
            {
                if (anLicType != LicenseItemType.APIAccess)
                {
                    return false;
                }
            }
            if (anCurrentProdType != AlfaProducts.ExpandWeb && anCurrentProdType != AlfaProducts.ExpandWindows && anCurrentProdType != AlfaProducts.REST_API)
            {
                if (anLicType == LicenseItemType.ExpandAccess || anLicType == LicenseItemType.APIAccess)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool CheckAdminLogin(IAlfaContext oCntx)
        {
            // A user counts as admin when the current profile name equals "Admin", ignoring case.
            if (string.Equals(oCntx.GetCurrentUser().CurrentProfile.Name, "Admin", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Doubles single quotes in the serial number. Files are matched on their exact serial, and
        /// tracker rows are matched when their serial list contains it as a substring, newest
        /// tracker row first. This query is not logged.
        /// </summary>
        public static AlfaDataSet GetLicenseUsageDetails(IAlfaContext oCntx, string sSerialNumber)
        {
            string sSafeSerialNumber = sSerialNumber?.Replace("'", "''");
            string strUsgDtlsSql = $"Select fldetails.LICENSE_CONTENT, fldetails.SERIAL_NUMBER, trkDetails.UPLOADEDTO from LICENSECONSUMPTION_TRACKER trkDetails INNER JOIN " +
                $"{AlfaLicenseConstants.Class_LICENSE_FILEDETAILS} fldetails on fldetails.SERIAL_NUMBER = '{sSafeSerialNumber}' and trkDetails.SERIALNUMBERS like '%{sSafeSerialNumber}%' " +
                $"order by trkDetails.ALFA_INSTID desc";
            return oCntx.ModelSource.GetDataSetSql(strUsgDtlsSql);
        }
    }
}
