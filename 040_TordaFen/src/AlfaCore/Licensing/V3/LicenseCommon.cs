/*
 * Shared licensing helpers that read license data through AlfaModelSource or IAlfaContext, decide
 * whether a license item applies to a login, and escape or unescape XML entity text. Most query
 * helpers build SQL by string concatenation, log it under LogSubjects.License, run it with
 * GetDataSetSql and hand back the raw data set. CheckUserApplicability relies on
 * GetDataSetReference to turn an item's user and profile queries into comma-joined reference
 * lists. The contract-based GetLicenseInfo and GetLicenseDownloadInfo narrow or widen their
 * queries through CheckAdminLogin and GetUserOrgaUnit. The class keeps no state of its own, but
 * GetDataSetReference may replace the user on the model source it receives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using QuanoLix;

namespace AlfaCore.Licensing.V3
{
    public static class LicenseCommon
    {
		/// <summary>
		/// Builds the comma-joined list of license property names to select. INSTGUID comes first
		/// when requested, then NAME, SERIAL_NUMBER, ENV_ID, ENV_TYPE and UPLOADED_DATE, then
		/// LICENSE and LICENSE_SIGNATURE for the two include flags. With all flags false the list
		/// holds just those five names.
		/// </summary>
		public static string GetLicProps(bool bIncludeAlfaLic, bool bIncludeProdLic, bool bIncludeGuid = false)
		{
			var sLicProps = new AlfaStrArray();
			if (bIncludeGuid)
				sLicProps.Add(AlfaLicenseConstants.ALFALIC_INSTGUID);
			sLicProps.Add(AlfaLicenseConstants.ALFALIC_PROP_NAME);
			sLicProps.Add(AlfaLicenseConstants.ALFALIC_SERIALNUMER.Datum);
			sLicProps.Add(AlfaLicenseConstants.ALFALIC_PROP_ENVID);
			sLicProps.Add(AlfaLicenseConstants.ALFALIC_PROP_ENVTYPE);
			sLicProps.Add(AlfaLicenseConstants.ALFALIC_UPLOADEDDATE);
			if (bIncludeAlfaLic)
				sLicProps.Add(AlfaLicenseConstants.ALFALIC_PROP_LICENSE);
			if (bIncludeProdLic)
				sLicProps.Add(AlfaLicenseConstants.ALFALIC_PROP_LICENSESIGNATURE);

			return sLicProps.ToCommaString();
        }
        // Returns 0 if the class is missing, the audit is not set up or the data set is empty.
        public static int GetDataSetCount(string sClassName, string sqlQuery, AlfaModelSource oAlfaModelSource, bool bUserAudit = false)
        {
            // sClassName only gates the call: the SQL runs exactly as given and need not read that
            // class's table.
            AlfaClass alfaclass = oAlfaModelSource.FindClassByName(sClassName);
            if (alfaclass == null)
                return 0;

            // With bUserAudit the class must have audit switched on and a non-blank audit table
            // name.
            if (bUserAudit && (!alfaclass.Audit || string.IsNullOrWhiteSpace(alfaclass.AuditTableName)))
                return 0;

            LogHelper.WriteInfo(LogSubjects.License, "Lic GetDataSetCount SQL " + sqlQuery + ".");
            AlfaDataSet ds = oAlfaModelSource.GetDataSetSql(sqlQuery);
            if (ds == null)
                return 0;

            int iResult = ds.Rows.Count;
            if (iResult == 0)
                return iResult;

            // The count is read from the first column of the first row, so sqlQuery must return a
            // scalar such as a COUNT. A plain row query yields the first row's value, not the
            // number of rows.
            iResult = ds.Rows[0].GetInt(0);
            return iResult;
        }
        /// <summary>
        /// Returns the REFSTR values of the result rows as SQL literals separated by commas, ready
        /// to go inside an IN list. A blank query or an empty result gives an empty string.
        /// </summary>
        public static string GetDataSetReference(string sqlQuery, AlfaModelSource oAlfaModelSource, AlfaUser anUserRef = null)
        {
            string sReference = string.Empty;

            try
            {
                if (string.IsNullOrWhiteSpace(sqlQuery))
                    return sReference;

                // Authorize and change the source user reference in case of API login.
                if (AlfaReference.IsNullOrEmpty(oAlfaModelSource.User?.Reference))
                    oAlfaModelSource.User = anUserRef;
                // By this point an empty source user has been replaced with anUserRef, and that
                // replacement stays on the model source after return. The query is then
                // parametrized with two empty references.
                sqlQuery = AlfaSql.GetParametrizedSql(oAlfaModelSource, sqlQuery, AlfaReference.Empty, AlfaReference.Empty);

                LogHelper.WriteInfo(LogSubjects.License, "Lic GetDataSetReference SQL " + sqlQuery + ".");
                AlfaDataSet ds = oAlfaModelSource.GetDataSetSql(sqlQuery);
                if (ds != null && ds.Rows.Count <= 0)
                    return sReference;

                // When ds is null, comparing i with the lifted null count is false, so the loop is
                // skipped and the empty string comes back. Every row must carry a REFSTR column.
                for (int i = 0; i < ds?.Rows.Count; i++)
                    sReference = sReference + ds.GetReference(i, "REFSTR").ToSqlString() + ",";

                // Remove extra comma at the end for a proper SQL formatting.
                sReference = sReference.TrimEnd(',');

            }
            catch (Exception ex)
            {
                // The exception is only logged, so the caller gets whatever text was built before
                // the failure.
                LogHelper.WriteError(LogSubjects.License, string.Format("Error in GetDataSetReference {0}", ex), null);
            }
            return sReference;
        }
        /// <summary>
        /// Calculate the weightage based on total weightage and current sub item count.
        /// </summary>
        /// <param name="iWeight"></param>
        /// <returns></returns>
        public static int GetWeightageCount(int iCurSubCount, int iWeight)
        {
            // Ceiling division: 5 sub items with weight 2 give 3, 4 with weight 2 give 2, and a
            // count of zero or less gives 0 without dividing.
            int iResult = 0;
            if (iCurSubCount > 0)
            {
                //Round off the result without conditions.
                iResult = (int)Math.Ceiling((double)iCurSubCount / iWeight);
            }
            return iResult;
        }
        /// <summary>
        /// Return the 'all' and 'based on' license policy references that can exist in the given database.
        /// A missing current reference is given as "".
        /// </summary>
        public static string GetReferenceArrayAsString(AlfaLicenseItemContent itmLicContent)
        {
            string sPrevRefs = itmLicContent.PreviousPoliciesReference;
            string sCurRef = itmLicContent.PolicyReference;

            // Builds a quoted, parenthesized list for a SQL IN clause. Current A with previous B,C
            // gives ('A','B','C'), and A with no previous references gives ('A'). Previous entries
            // are not trimmed, so spaces after commas stay inside the quotes.
            var lstBaseRefs = new List<string>() { sCurRef ?? "" };
            string sResult;

            if (!string.IsNullOrWhiteSpace(sPrevRefs))
            {
                lstBaseRefs.AddRange(sPrevRefs.Split(',').ToList());
                sResult = string.Join("','", lstBaseRefs);
            }
            else
            {
                sResult = lstBaseRefs.FirstOrDefault();
            }

            sResult = "('" + sResult + "')";

            return sResult;
        }
		public static DateTime GetMaxDate(DateTime date1, DateTime date2)
		{
			// Both values are compared in UTC, but the winner is returned unchanged with its own
			// Kind. On a tie date2 is returned.
			return date1.ToUniversalTime() > date2.ToUniversalTime() ? date1 : date2;
		}
		/// <summary>
		/// Returns whether the license item applies to this login, checking in order the user
		/// query, profile query, allowed profile names, login product and anonymous login. The
		/// first failed check returns false, and a null item counts as applicable.
		/// </summary>
		public static bool CheckUserApplicability(AlfaModelSource oAlfaModelSource, AlfaUser msUser, AlfaUserProfile anProfile,
														AlfaLicenseItemContent item)
        {
            if (item == null)
                return true;

            // Both queries run before the flags below are read. A blank query yields an empty list
            // without touching the database.
            string sUserRefs = GetDataSetReference(item.sUserQuery, oAlfaModelSource, msUser);
            string sUserProfileRefs = GetDataSetReference(item.sUserProfileQuery, oAlfaModelSource, msUser);

            bool bUserQueryValue = !string.IsNullOrWhiteSpace(item.sUserQuery);
            bool bUserProfileQueryValue = !string.IsNullOrWhiteSpace(item.sUserProfileQuery);
            bool bUserProfileValue = !string.IsNullOrWhiteSpace(item.UserProfileNames);
            bool bIsExpWebProduct = oAlfaModelSource.AlfaProduct == AlfaProducts.ExpandWeb;
            bool bIsAPIProduct = oAlfaModelSource.AlfaProduct == AlfaProducts.REST_API;
            bool bIsAnnonLog = item.Type == LicenseItemType.AnonymousLogin;

            // With no filters, a login that is not from ExpandWeb and an item that is not an
            // anonymous-login item, the item applies to everyone.
            if (!bUserQueryValue && !bUserProfileQueryValue && !bUserProfileValue && !bIsExpWebProduct && !bIsAnnonLog)
                return true;

            bool applicable = true;
            
            // check if user query present
            if (bUserQueryValue)
            {
                // Membership is tested by a substring search in the joined SQL literals, not by
                // comparing separate entries.
                if (string.IsNullOrWhiteSpace(sUserRefs) || !sUserRefs.Contains(msUser.Reference.ToString()))
                {
                    applicable = false;
                }
            }
            if (!applicable)
                return applicable;

            if (bUserProfileQueryValue)
            {
                // An empty profile result rejects the login. A non-empty result with no profile
                // given lets this check pass.
                if (string.IsNullOrWhiteSpace(sUserProfileRefs) || (anProfile != null && !sUserProfileRefs.Contains(anProfile.Reference.ToString())))
                {
                    applicable = false;
                }
            }
            if (!applicable)
                return applicable;
            if (bUserProfileValue)
            {
                // Names are split on commas without trimming and compared case-sensitively, so
                // 'Admin,User' allows 'User' but 'Admin, User' does not.
                var allowedProfilesNames = item.UserProfileNames.Split(',').ToList();
                if (!allowedProfilesNames.Contains(anProfile.Name))
                    applicable = false;
            }
            if (!applicable)
                return applicable;
            // Login from alfa express web.
            if (bIsExpWebProduct)
            {
                // ExpandWeb logins need an ExpandAccess item, and REST_API logins need an
                // APIAccess item.
                if (item.Type != LicenseItemType.ExpandAccess)
                    applicable = false;
            }
            // Login from rest API.
            if (bIsAPIProduct)
                if (item.Type != LicenseItemType.APIAccess)
                    applicable = false;
            if (!applicable)
                return applicable;
            // Anonymous login.
            if (bIsAnnonLog)
                if (msUser.Type != UserType.Anonymous && msUser.Type != default(UserType))
                    applicable = false;

            // An anonymous-login item applies only to users whose type is Anonymous or the default
            // UserType value.
            return applicable;
        }
        /// <summary>
        /// Treats null and any value on the first or last representable day as not set, so
        /// DateTime.MaxValue minus one hour is still invalid. Every other value is valid.
        /// </summary>
        public static bool IsDateValid(DateTime? dtIpDate)
        {
            if (!dtIpDate.HasValue ||
                dtIpDate == DateTime.MaxValue ||
                dtIpDate == DateTime.MinValue ||
                dtIpDate.Value.Date == DateTime.MaxValue.Date ||
                dtIpDate.Value.Date == DateTime.MinValue.Date)
                return false;

            return true;
        }
        /// <summary>
        /// Return a data set of license info based on the class name and Alfa reference
        /// </summary>
        public static AlfaDataSet GetLicenseInfo(IAlfaContext oCntx, string sClassName, AlfaReference anAlfaRef, string sParentProperty)
        {
            AlfaDataSet ds = new AlfaDataSet();
            AlfaClass oCl = oCntx.FindClassByName(sClassName);
            if (oCl == null)
                return ds;

            string sqlQuery = "Select * from " + oCl.DBTableName;
            // Filtering needs both a non-empty reference and a property name. The name is swapped
            // for its TechName when the class defines it; otherwise it is used as the column name
            // as given.
            if (!AlfaReference.IsNullOrEmpty(anAlfaRef) && !string.IsNullOrEmpty(sParentProperty))
            {
                var prop = oCl.GlobalProperties.Find(sParentProperty);
                if (prop != null)
                    sParentProperty = prop.TechName;
                sqlQuery = sqlQuery + " Where " + sParentProperty + " in (" + anAlfaRef.ToSqlString() + ")";
            }

            LogHelper.WriteInfo(LogSubjects.License, "Lic GetLicenseInfo SQL " + sqlQuery + ".");
            ds = oCntx.ModelSource.GetDataSetSql(sqlQuery);
            return ds;
        }
        /// <summary>
        /// Lists policy bases joined with their contract row and adds the contract ID, name and
        /// number as conID, conName and conNumber. sClassName only has to exist, because the table
        /// names are fixed in the SQL.
        /// </summary>
        public static AlfaDataSet GetLicenseInfo(IAlfaContext oCntx, AlfaReference anContract, string sClassName)
        {
            AlfaClass oCl = oCntx.FindClassByName(sClassName);
            if (oCl == null)
                return new AlfaDataSet();

            var isAdminLogin = CheckAdminLogin(oCntx);

            // Query all the information if required it from DBContract which will be used to populate License Screen.
            string sqlQuery = "SELECT lic.*, con.ID as conID, con.NAME as conName, con.CONTRACTNUMBER as conNumber "
                    + "FROM ALFA_LICENSE_POLICYBASE lic JOIN " + AlfaLicenseConstants.ALFALIC_PROP_Contract.ToUpper() + " con "
                    + "ON lic." + AlfaLicenseConstants.ALFALIC_PROP_Contract.ToUpper() + " = con.REFSTR";

            string sSubQuery = string.Empty;
            if (!AlfaReference.IsNullOrEmpty(anContract))
            {
                sSubQuery = "lic." + AlfaLicenseConstants.ALFALIC_PROP_Contract.ToUpper() + " = " + anContract.ToSqlString() + " ";
            }
            //If log-in is not admin type then need to check with Responsible organization.
            if (!isAdminLogin)
            {
                var user = oCntx.GetCurrentUser();
                var userRespOrg = LicenseCommon.GetUserOrgaUnit(oCntx, user);
                // The WHERE clause has up to two conditions. An admin with no contract gets none,
                // and an admin with a contract filters on the contract. A non-admin also gets the
                // user's responsible organization, joined with 'and' after any contract condition.
                sSubQuery = string.IsNullOrWhiteSpace(sSubQuery) ? string.Empty : " " + sSubQuery + " and ";
                sSubQuery = sSubQuery + " con.RESPONSIBLEORGANIZATION = " + userRespOrg.ToSqlString() + " ";
            }
            if (!string.IsNullOrWhiteSpace(sSubQuery))
            {
                sSubQuery = "where " + sSubQuery;
            }
            // Newest policy bases come first, ordered by ALFA_INSTID.
            sqlQuery = sqlQuery + " " + sSubQuery + " ORDER BY lic.ALFA_INSTID desc";

            LogHelper.WriteInfo(LogSubjects.License, "Lic GetLicenseInfo SQL " + sqlQuery + ".");
            var ds = oCntx.ModelSource.GetDataSetSql(sqlQuery);
            return ds;
        }
        public static AlfaReference GetUserOrgaUnit(IAlfaContext oCntx, AlfaUser anCurrentUser)
        {
            var userOrgArufe = AlfaReference.Empty;
            // Takes ORGAUNITID from the first PERSON row whose REFSTR matches the user's reference
            // through LIKE. With no row, an empty reference is returned.
            string sqlQuery = "Select ORGAUNITID from PERSON where REFSTR like " + anCurrentUser.Reference.ToSqlString();
            LogHelper.WriteInfo(LogSubjects.License, "Lic GetUserOrgaUnit SQL " + sqlQuery + ".");
            var ds = oCntx.ModelSource.GetDataSetSql(sqlQuery);
            if (ds != null && ds.Rows.Count > 0)
                userOrgArufe = ds.GetReference(0, "ORGAUNITID");
            return userOrgArufe;
        }
        /// <summary>
        /// Lists downloaded license files with organization, user, file name, download date and
        /// serial number, using the AlfaStrValue data as column aliases. Admins see every file with
        /// its creator's person and organization, while other users see only files they created.
        /// </summary>
        public static AlfaDataSet GetLicenseDownloadInfo(IAlfaContext oCntx)
        {
            var user = oCntx.GetCurrentUser();
            var isAdminLogin = CheckAdminLogin(oCntx);
            string sqlQuery = "select org.NAME as '" + AlfaLicenseConstants.ALFALICFILE_PROP_ORGANAME.Datum + "', prs.NAME as '" +
                                    AlfaLicenseConstants.ALFALIC_PROP_USERNAME.Datum + "', licFile.NAME as '" + AlfaLicenseConstants.ALFALICFILE_PROP_DOWNLOADFILENAME.Datum +
                                            "', licFile.CREATION_DATE as '" + AlfaLicenseConstants.ALFALICFILE_PROP_DOWNLOADDATE.Datum +
                                            "', licFile." + AlfaLicenseConstants.ALFALIC_SERIALNUMER.Datum + " from ALFA_LICENSE_FILEDETAILS licFile ";
            // OUTER APPLY keeps each file row even when no person or organization row matches,
            // leaving those columns null.
            if (isAdminLogin)
                sqlQuery = sqlQuery + "OUTER Apply(select* from " + AlfaUser.AlfaClass.ToUpper() + " where REFSTR = licFile."
                                    + AlfaLicenseConstants.ALFALIC_PROP_CREATION_USER_REFSTR + ") as prs " +
                                        "OUTER Apply(select* from ORGAUNIT where  REFSTR = prs.ORGAUNITID) as org ";
            else
                sqlQuery = sqlQuery + "OUTER Apply(select * from " + AlfaUser.AlfaClass.ToUpper() + " where REFSTR like " + user.Reference.ToSqlString() + ") as prs " +
                                            "OUTER Apply(select * from ORGAUNIT where REFSTR = prs.ORGAUNITID) as org " +
                                        "where licFile.CREATION_USER_REF = " + user.Reference.ToSqlString();

            LogHelper.WriteInfo(LogSubjects.License, "Lic GetLicenseDownloadInfo SQL " + sqlQuery + ".");
            var ds = oCntx.ModelSource.GetDataSetSql(sqlQuery);
            return ds;
        }
        /// <summary>
        /// Returns all the License content in XML.
        /// </summary>
        /// <param name="bWithSignature">Adds the signature with the content.</param>
        /// <returns>The file name, the content and the serial number of the content.</returns>
        public static (string, string, string) GetLicenseContent(AlfaReference anPolicyBase, IAlfaContext oCntx, bool bWithSignature = false)
        {
            // On an empty reference or a failed conversion, the tuple holds an empty file name,
            // this translated error text as content and an empty serial. Callers must therefore
            // test the file name or serial, not the content.
            string sLicenseContentXML = Tr.Translate("Error in creating the license content.");
			var fileName = string.Empty;
            if (AlfaReference.IsNullOrEmpty(anPolicyBase))
                return (fileName, sLicenseContentXML, string.Empty);

            var contentConverter = new AlfaLicenseContentConverter(oCntx);
            AlfaLicenseItems licMC;
            if (!contentConverter.ConvertDBContentToFileContent(anPolicyBase, out licMC))
                return (fileName, sLicenseContentXML, string.Empty);
            // The signature is set on licMC before serialization so that it is written into the
            // XML. When no LicenseManager is present, the signature is set to null.
            if (bWithSignature)
                licMC.Signature = AlfaRunTimeEnv.LicenseManager?.GetEncryptedLicenseContent(licMC);
            sLicenseContentXML = XmlSerializableUtils.SerializeToXml(licMC, Encoding.UTF8);
			// Uses the same '{0}.alfalic' pattern as LICENSEINFO_FILENAME, filled with the license
			// name after Utils.ToValidFileName.
			fileName = string.Format("{0}.alfalic", Utils.ToValidFileName(licMC.Name));
			return (fileName, sLicenseContentXML, licMC.SerialNumber);
        }
        public static string ToReplaceXmlAtrrString(string aString)
        {
            // Turns entity text back into characters, replacing the ampersand, double quote,
            // single quote, carriage return, line feed, less-than and greater-than entities in the
            // order shown.
            var sb = new StringBuilder(aString);
            sb.Replace("&amp;", "&");
            sb.Replace("&quot;", "\"");
            sb.Replace("&apos;", "'");
            sb.Replace("&#xD;", "\r");
            sb.Replace("&#xA;", "\n");
            sb.Replace("&lt;", "<");
            sb.Replace("&gt;", ">");
            return sb.ToString();
        }
        public static string ToReplaceStringXmlAtrr(string aString, bool bQuery = false)
        {
            // Escapes ampersands without doubling ones already escaped: &amp; is first turned back
            // into & and then every & becomes &amp;, so 'a&amp;b&c' gives 'a&amp;b&amp;c'. Only
            // with bQuery are < and > escaped, and quotes are left as they are.
            var sb = new StringBuilder(aString);
            sb.Replace("&amp;", "&");
            sb.Replace("&", "&amp;");
            if (bQuery)
            {
                sb.Replace("<", "&lt;");
                sb.Replace(">", "&gt;");
            }
            return sb.ToString();
        }
        public static string GetValueFromClass(IAlfaContext oCntx, AlfaReference objAlfaRef, string sClassName, string sPropName)
        {
            string val = string.Empty;
            // Finds the class's property whose name equals sPropName ignoring case and reads its
            // value on objAlfaRef as a string. An unknown class gives an empty string.
            var alfClass = oCntx.ModelSource.FindClassByName(sClassName);
            if (alfClass == null)
                return val;
            var iList = alfClass.GetPropertiesNames().ToList();
            val = oCntx.GetStrValue(objAlfaRef, iList.Find(itm => string.Equals(sPropName, itm, StringComparison.OrdinalIgnoreCase)));
            return val;
        }
        public static AlfaInstance GetInstanceForDB(AlfaModelSource anModelSrc, string sClassName, AlfaReference anIpReference)
        {
            var alfClass = anModelSrc.FindClassByName(sClassName);
            if (alfClass == null)
                throw new AlfaCoreException(string.Format(Tr.Translate("The class {0} does not exist."), sClassName));
           
            AlfaInstance oIst = null;
            // The existing instance is loaded for update when the reference's class ID resolves to
            // a class, and that class may differ from sClassName. Otherwise a new instance of
            // sClassName is created.
            var AlfaClassToCheck = anModelSrc.Context.FindClassById(anIpReference.ClassId);
            if (anIpReference != null && !anIpReference.IsEmpty && AlfaClassToCheck != null)
            {
                AlfaInstRef instRef = new AlfaInstRef(anIpReference);
                anModelSrc.GetInstanceForUpdate(instRef);
                oIst = instRef.Instance;
            }
            else
                oIst = anModelSrc.CreateInstance(alfClass);
            return oIst;
        }
        /// <summary>
        /// Yields a two-digit day, the English abbreviated month and a four-digit year separated by
        /// slashes, such as 05/Mar/ followed by the year.
        /// </summary>
        public static string GetFormattedDateString(DateTime dtInput)
        {
            // By default the date should fall under invariant culture.
            return dtInput.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Matches the login product against the license item type. ExpandWindows and ExpandWeb
        /// need ExpandAccess, and REST_API needs APIAccess. Any other product is refused
        /// ExpandAccess and APIAccess items but accepts the rest.
        /// </summary>
        public static bool CheckForLoginSource(AlfaProducts anCurrentProdType, LicenseItemType anLicType)
        {
            if ((anCurrentProdType == AlfaProducts.ExpandWindows || anCurrentProdType == AlfaProducts.ExpandWeb) &&
                       anLicType != LicenseItemType.ExpandAccess)
                return false;

            else if (anCurrentProdType == AlfaProducts.REST_API &&
                      anLicType != LicenseItemType.APIAccess)
                return false;

            // In case of a mismatch in credentials, the product will fallback to basic, thereby it should be stopped at login attempt.
            switch (anCurrentProdType)
            {
                // These three products already passed the checks above, so they reach the final
                // true.
                case AlfaProducts.ExpandWeb:
                case AlfaProducts.ExpandWindows:
                case AlfaProducts.REST_API:
                    break;
                default:
					if (anLicType == LicenseItemType.ExpandAccess || anLicType == LicenseItemType.APIAccess)
						return false;
					break;
            }
            return true;
        } 
        public static bool CheckAdminLogin(IAlfaContext oCntx)
        {
            // The current user and its current profile must be non-null, because both are
            // dereferenced here.
            var user = oCntx.GetCurrentUser();
            bool isAdminLogin = string.Equals(user.CurrentProfile.Name, AlfaLicenseConstants.ALFALIC_SYS_ADMIN_PROFILE, StringComparison.OrdinalIgnoreCase);
            return isAdminLogin;
        }
        /// <summary>
        /// Pairs each file details row having exactly this serial with every consumption tracker
        /// row whose SERIALNUMBERS text contains the serial anywhere, newest tracker first. The ON
        /// clause filters each table separately instead of linking them, so two matching files and
        /// three trackers give six rows.
        /// </summary>
        public static AlfaDataSet GetLicenseUsageDetails(IAlfaContext oCntx, string sSerialNumber)
        {
            // Single quotes are doubled so the serial can sit inside the quoted SQL literals. A
            // null serial stays null and is concatenated as empty text.
            string sSafeSerialNumber = sSerialNumber?.Replace("'", "''");
            var sqlQuery = "Select fldetails.LICENSE_CONTENT, fldetails.SERIAL_NUMBER, trkDetails.UPLOADEDTO from " +
                            AlfaLicenseConstants.Class_LICENSECONSUMPTION_TRACKER + " trkDetails INNER JOIN " + AlfaLicenseConstants.Class_LICENSE_FILEDETAILS +
                            " fldetails on fldetails.SERIAL_NUMBER = '" + sSafeSerialNumber + "' and trkDetails." +
                            "SERIALNUMBERS like '%" + sSafeSerialNumber + "%' order by trkDetails." +
                            "ALFA_INSTID desc";

            AlfaDataSet ds = oCntx.ModelSource.GetDataSetSql(sqlQuery);
            return ds;
        }
	}
}
