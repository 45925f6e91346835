using QuanoLix;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using System.Globalization;

namespace TordaFen.Licensing
{
    [System.Obsolete]
    public static class LicenseCommon
    {
        public static string GetLicProps(bool bIncludeTorlafenLic, bool bIncludeProdLic, bool bIncludeGuid = false)
        {
            TorlafenStrArray arrLocalLic = new TorlafenStrArray();
            if (bIncludeGuid)
            {
                arrLocalLic.Add("INSTGUID");
            }
            arrLocalLic.Add("NAME");
            arrLocalLic.Add(TorlafenLicenseConstants.ALFALIC_SERIALNUMER.Datum);
            arrLocalLic.Add("ENV_ID");
            arrLocalLic.Add("ENV_TYPE");
            arrLocalLic.Add("UPLOADED_DATE");
            if (bIncludeTorlafenLic)
            {
                arrLocalLic.Add("LICENSE");
            }
            if (bIncludeProdLic)
            {
                arrLocalLic.Add("LICENSE_SIGNATURE");
            }
            return arrLocalLic.ToCommaString();
        }

        public static int GetDataSetCount(string sClassName, string sqlQuery, TorlafenModelSource oTorlafenModelSource, bool bUserAudit = false)
        {
            TorlafenClass clsTorlafenClsRef = oTorlafenModelSource.FindClassByName(sClassName);
            if (clsTorlafenClsRef == null)
            {
                return 0;
            }
            if (bUserAudit)
            {
                bool bEnableAudit = clsTorlafenClsRef.Audit && (!string.IsNullOrWhiteSpace(clsTorlafenClsRef.AuditTableName));
                if (!bEnableAudit)
                {
                    return 0;
                }
            }
            LogHelper.WriteInfo(LogSubjects.CoreExceptions, $"Lic GetDataSetCount SQL {sqlQuery}.");
            TorlafenDataSet adsResult = oTorlafenModelSource.GetDataSetSql(sqlQuery);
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

        public static string GetDataSetReference(string sqlQuery, TorlafenModelSource oTorlafenModelSource, TorlafenUser anUserRef = null)
        {
            string strOrgRef = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(sqlQuery))
                {
                    return strOrgRef;
                }
                if (TorlafenReference.IsNullOrEmpty(oTorlafenModelSource.User?.Reference))
                {
                    oTorlafenModelSource.User = anUserRef;
                }
                sqlQuery = TorlafenSql.GetParametrizedSql(oTorlafenModelSource, sqlQuery);
                LogHelper.WriteInfo(LogSubjects.CoreExceptions, $"Lic GetDataSetReference SQL {sqlQuery}.");
                TorlafenDataSet adsResult = oTorlafenModelSource.GetDataSetSql(sqlQuery);
                if (adsResult?.Rows.Count > 0)
                {
                    for (int iCount = 0; iCount < adsResult?.Rows.Count; iCount++)
                    {
                        strOrgRef += adsResult.GetReference(iCount, "REFSTR").ToSqlString() + ",";
                    }
                    strOrgRef = strOrgRef.TrimEnd(',');
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteError(LogSubjects.CoreExceptions, $"Error in GetDataSetReference {exc}");
            }
            return strOrgRef;
        }

        public static int GetWeightageCount(int iCurSubCount, int iWeight)
        {
            int iCount = 0;
            if (iCurSubCount > 0)
            {
                iCount = (int)Math.Ceiling((double)iCurSubCount / (double)iWeight);
            }
            return iCount;
        }

        public static string GetReferenceArrayAsString(TorlafenLicenseItemContent itmLicContent)
        {
            string strPreviousPoliciesReference = itmLicContent.PreviousPoliciesReference;
            string strPolicyReference = itmLicContent.PolicyReference;
            List<string> arrPolicyReference = new List<string>() { (strPolicyReference ?? "").Replace("'", "''") };
            string strFinalPolicyReferences;
            if (!string.IsNullOrWhiteSpace(strPreviousPoliciesReference))
            {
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
            return date1.ToUniversalTime() > date2.ToUniversalTime() ? date1 : date2;
        }

        public static bool CheckUserApplicability(TorlafenModelSource oTorlafenModelSource, TorlafenUser msUser, TorlafenUserProfile anProfile, TorlafenLicenseItemContent item)
        {
            if (item == null)
            {
                return true;
            }

            string strAppliedUsers = GetDataSetReference(item.sUserQuery, oTorlafenModelSource, msUser);
            string strAppliedUsersProfile = GetDataSetReference(item.sUserProfileQuery, oTorlafenModelSource, msUser);
            bool bIsAppliedbyUser = !string.IsNullOrWhiteSpace(item.sUserQuery);
            bool bIsAppliedbyProfile = !string.IsNullOrWhiteSpace(item.sUserProfileQuery);
            bool bIsAppliedbyProfileName = !string.IsNullOrWhiteSpace(item.UserProfileNames);
            bool bIsWebLogin = oTorlafenModelSource.TorlafenProduct == TorlafenProducts.ExpandWeb;
            bool bRestApi = oTorlafenModelSource.TorlafenProduct == TorlafenProducts.REST_API;
            bool bIsAnonymousLogin = item.Type == LicenseItemType.AnonymousLogin;

            if (!bIsAppliedbyUser && !bIsAppliedbyProfile && !bIsAppliedbyProfileName && !bIsWebLogin && !bIsAnonymousLogin)
            {
                return true;
            }

            bool bIsApplicable = true;
            if (bIsAppliedbyUser)
            {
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
                if (!item.UserProfileNames.Split(',').ToList().Contains(anProfile.Name))
                {
                    bIsApplicable = false;
                }
            }

            if (!bIsApplicable)
            {
                return false;
            }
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
            if (bIsAnonymousLogin)
            {
                if (msUser.Type != UserType.Anonymous && msUser.Type != default(UserType))
                    bIsApplicable = false;
            }

            return bIsApplicable;
        }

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

        public static TorlafenDataSet GetLicenseInfo(ITorlafenContext oCntx, string sClassName, TorlafenReference anTorlafenRef, string sParentProperty)
        {
            TorlafenDataSet adsResult = new TorlafenDataSet();
            TorlafenClass TorlafenClsLicRef = oCntx.FindClassByName(sClassName);
            if (TorlafenClsLicRef == null)
            {
                return adsResult;
            }
            string strQuery = @"Select * from " + TorlafenClsLicRef.DBTableName;
            if (!TorlafenReference.IsNullOrEmpty(anTorlafenRef) && !string.IsNullOrEmpty(sParentProperty))
            {
                TorlafenProperty torlafenProp = TorlafenClsLicRef.GlobalProperties.Find(sParentProperty);
                if (torlafenProp != null)
                {
                    sParentProperty = torlafenProp.TechName;
                }
                strQuery += $" Where {sParentProperty} in ({anTorlafenRef.ToSqlString()})";
            }
            LogHelper.WriteInfo(LogSubjects.CoreExceptions, $"Lic GetLicenseInfo SQL {strQuery}.");
            return oCntx.ModelSource.GetDataSetSql(strQuery);
        }

        public static TorlafenDataSet GetLicenseInfo(ITorlafenContext oCntx, TorlafenReference anContract, string sClassName)
        {
            TorlafenClass TorlafenClsLicRef = oCntx.FindClassByName(sClassName);
            if (TorlafenClsLicRef == null)
            {
                return new TorlafenDataSet();
            }
            bool bIsAdminLogin = CheckAdminLogin(oCntx);
            string strLicInfoSql = $"SELECT lic.*, con.ID as conID, con.NAME as conName, con.CONTRACTNUMBER as conNumber " +
                $"FROM TORLAFEN_LICENSE_POLICYBASE lic " +
                $"JOIN {"Contract".ToUpper()} con " +
                $"ON lic.CONTRACT = con.REFSTR";
            string strWhereCond = string.Empty;
            if (!TorlafenReference.IsNullOrEmpty(anContract))
            {
                strWhereCond = $"lic.{"Contract".ToUpper()} = {anContract.ToSqlString()} ";
            }
            if (!bIsAdminLogin)
            {
                TorlafenUser objTorlafenUser = oCntx.GetCurrentUser();
                TorlafenReference anOrga = GetUserOrgaUnit(oCntx, objTorlafenUser);
                strWhereCond = string.IsNullOrWhiteSpace(strWhereCond) ? string.Empty : (" " + strWhereCond + " and ");
                strWhereCond += $" con.RESPONSIBLEORGANIZATION = {anOrga.ToSqlString()} ";
            }
            if (!string.IsNullOrWhiteSpace(strWhereCond))
            {
                strWhereCond = "where " + strWhereCond;
            }
            strLicInfoSql += " " + strWhereCond + " ORDER BY lic.TORLAFEN_INSTID desc";
            LogHelper.WriteInfo(LogSubjects.CoreExceptions, $"Lic GetLicenseInfo SQL {strLicInfoSql}.");
            return oCntx.ModelSource.GetDataSetSql(strLicInfoSql);
        }

        public static TorlafenReference GetUserOrgaUnit(ITorlafenContext oCntx, TorlafenUser anCurrentUser)
        {
            TorlafenReference anCurrentUserOrga = TorlafenReference.Empty;
            string strSQLQuery = "Select ORGAUNITID from PERSON where REFSTR like " + anCurrentUser.Reference.ToSqlString();
            LogHelper.WriteInfo(LogSubjects.CoreExceptions, $"Lic GetUserOrgaUnit SQL {strSQLQuery}.");
            TorlafenDataSet adsResult = oCntx.ModelSource.GetDataSetSql(strSQLQuery);
            if (adsResult != null && adsResult.Rows.Count > 0)
            {
                anCurrentUserOrga = adsResult.GetReference(0, "ORGAUNITID");
            }
            return anCurrentUserOrga;
        }

        public static TorlafenDataSet GetLicenseDownloadInfo(ITorlafenContext oCntx)
        {
            TorlafenUser anCurrentUser = oCntx.GetCurrentUser();
            bool bIsAdminLogin = CheckAdminLogin(oCntx);
            string strLicDownloadInfoSql = $"select org.NAME as '{TorlafenLicenseConstants.ALFALICFILE_PROP_ORGANAME.Datum}', " +
                $"prs.NAME as '{TorlafenLicenseConstants.ALFALIC_PROP_USERNAME.Datum}', " +
                $"licFile.NAME as " +
                $"'{TorlafenLicenseConstants.ALFALICFILE_PROP_DOWNLOADFILENAME.Datum}', " +
                $"licFile.CREATION_DATE as '{TorlafenLicenseConstants.ALFALICFILE_PROP_DOWNLOADDATE.Datum}', " +
                $"licFile.{TorlafenLicenseConstants.ALFALIC_SERIALNUMER.Datum} " +
                $"from {TorlafenLicenseConstants.ALFALICFILEDETAILSCLASS} licFile ";
            if (bIsAdminLogin)
            {
                strLicDownloadInfoSql += "OUTER Apply(select* from " + TorlafenUser.TorlafenClass.ToUpper() + " where REFSTR = licFile.CREATION_USER_REF) as prs " +
                    "OUTER Apply(select* from ORGAUNIT where  REFSTR = prs.ORGAUNITID) as org ";
            }
            else
            {
                strLicDownloadInfoSql += $"OUTER Apply(select * from {TorlafenUser.TorlafenClass.ToUpper()} where REFSTR like {anCurrentUser.Reference.ToSqlString()}) as prs " +
                    $"OUTER Apply(select * from ORGAUNIT where REFSTR = prs.ORGAUNITID) as org " +
                    $"where licFile.CREATION_USER_REF = {anCurrentUser.Reference.ToSqlString()}";
            }
            LogHelper.WriteInfo(LogSubjects.CoreExceptions, $"Lic GetLicenseDownloadInfo SQL {strLicDownloadInfoSql}.");
            return oCntx.ModelSource.GetDataSetSql(strLicDownloadInfoSql);
        }

        public static (string filename, string strLicContent, string strSerialnumber) GetLicenseContent(TorlafenReference anPolicyBase, ITorlafenContext oCntx, bool bWithSignature = false)
        {
            string strLicContent = Tr.Translate("Error in creating the license content.");
            string filename = string.Empty;
            if (TorlafenReference.IsNullOrEmpty(anPolicyBase))
            {
                return (filename, strLicContent, string.Empty);
            }
            TorlafenLicenseContentConverter oTorlafenCntConvRef = new TorlafenLicenseContentConverter(oCntx);
            if (!oTorlafenCntConvRef.ConvertDBContentToFileContent(anPolicyBase, out TorlafenLicenseItems oLicItms))
            {
                return (filename, strLicContent, string.Empty);
            }
            if (bWithSignature)
            {
                oLicItms.Signature = TorlafenRunTimeEnv.LicenseManager?.GetEncryptedLicenseContent(oLicItms);
            }
            strLicContent = XmlSerializableUtils.SerializeToXml(oLicItms, Encoding.UTF8);
            filename = string.Format("{0}.alfalic", oLicItms.Name.ToValidFileName());
            return (filename, strLicContent, oLicItms.SerialNumber);
        }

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

        public static string GetValueFromClass(ITorlafenContext oCntx, TorlafenReference objTorlafenRef, string sClassName, string sPropName)
        {
            string sValue = string.Empty;
            TorlafenClass objTorlafenClsRef = oCntx.ModelSource.FindClassByName(sClassName);
            if (objTorlafenClsRef == null)
            {
                return sValue;
            }
            List<string> propertyNames = objTorlafenClsRef.GetPropertiesNames().ToList();
            sValue = oCntx.GetStrValue(objTorlafenRef, propertyNames.Find(itm => string.Equals(sPropName, itm, System.StringComparison.OrdinalIgnoreCase)));
            return sValue;
        }

        public static TorlafenInstance GetInstanceForDB(TorlafenModelSource anModelSrc, string sClassName, TorlafenReference anIpReference)
        {
            TorlafenClass TorlafenClsLicItmsRefObj = anModelSrc.FindClassByName(sClassName);
            if (TorlafenClsLicItmsRefObj == null)
            {
                throw new TordaFenException(String.Format(Tr.Translate("The class {0} does not exist."), sClassName));
            }

            TorlafenInstance oTorlafenInstRef = null;
            TorlafenClass clsTorlafenClsRef = anIpReference == null ? null : anModelSrc.Context.FindClassById(anIpReference.ClassId);
            if (anIpReference == null || anIpReference.IsEmpty || clsTorlafenClsRef == null)
            {
                oTorlafenInstRef = anModelSrc.CreateInstance(TorlafenClsLicItmsRefObj);
            }
            else
            {
                TorlafenInstRef refLic = new TorlafenInstRef(anIpReference);
                anModelSrc.GetInstanceForUpdate(refLic);
                oTorlafenInstRef = refLic.Instance;
            }
            return oTorlafenInstRef;
        }

        public static string GetFormattedDateString(DateTime dtInput)
        {
            return dtInput.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture);
        }

        public static bool CheckForLoginSource(TorlafenProducts anCurrentProdType, LicenseItemType anLicType)
        {
            if (anCurrentProdType == TorlafenProducts.ExpandWindows || anCurrentProdType == TorlafenProducts.ExpandWeb)
            {
                if (anLicType != LicenseItemType.ExpandAccess)
                {
                    return false;
                }
            }
            if (anCurrentProdType == TorlafenProducts.REST_API)
            {
                if (anLicType != LicenseItemType.APIAccess)
                {
                    return false;
                }
            }
            if (anCurrentProdType != TorlafenProducts.ExpandWeb && anCurrentProdType != TorlafenProducts.ExpandWindows && anCurrentProdType != TorlafenProducts.REST_API)
            {
                if (anLicType == LicenseItemType.ExpandAccess || anLicType == LicenseItemType.APIAccess)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool CheckAdminLogin(ITorlafenContext oCntx)
        {
            if (string.Equals(oCntx.GetCurrentUser().CurrentProfile.Name, "Admin", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        public static TorlafenDataSet GetLicenseUsageDetails(ITorlafenContext oCntx, string sSerialNumber)
        {
            string sSafeSerialNumber = sSerialNumber?.Replace("'", "''");
            string strUsgDtlsSql = $"Select fldetails.LICENSE_CONTENT, fldetails.SERIAL_NUMBER, trkDetails.UPLOADEDTO from LICENSECONSUMPTION_TRACKER trkDetails INNER JOIN " +
                $"{TorlafenLicenseConstants.ALFALICFILEDETAILSCLASS} fldetails on fldetails.SERIAL_NUMBER = '{sSafeSerialNumber}' and trkDetails.SERIALNUMBERS like '%{sSafeSerialNumber}%' " +
                $"order by trkDetails.TORLAFEN_INSTID desc";
            return oCntx.ModelSource.GetDataSetSql(strUsgDtlsSql);
        }
    }
}
