using System;
using System.Text;
using QuanoLix;

namespace AlfaCore.Licensing.V3
{
    /// <summary>
    /// Decides whether a user may log in. A policy item admits the user while the users that
    /// logged in under it, the user included, stay within its MaxCount. An OK from any policy
    /// outranks an Error or Warning from another; when no policy applies to the user, the result
    /// stays None and the login is not licensed.
    /// </summary>
    public class LicUserLoginPolicy
    {
        public AlfaLicenseValidationState CanAllowUserLogin(AlfaLicenseManager licMan, AlfaLicUserLoginPolicies oAlfaUserLoginPolicies, AlfaUser anUser)
        {
            LogHelper.WriteInfo(LogSubjects.License, "Lic CanAllowUserLogin execution start.");

            AlfaLicenseValidationState anLicValidationState = new AlfaLicenseValidationState { Result = AlfaLicenseValidationState.Results.None };
            if (oAlfaUserLoginPolicies == null || !oAlfaUserLoginPolicies.Active || anUser == null)
                return anLicValidationState;
            if (oAlfaUserLoginPolicies.lstAlfaLicenseItems == null || oAlfaUserLoginPolicies.lstAlfaLicenseItems.Count == 0)
                return anLicValidationState;

            AlfaModelSource ms = licMan.ModelSource;
            AlfaLicenseValidationState anFailedState = null;

            foreach (AlfaLicenseItemContent item in oAlfaUserLoginPolicies.lstAlfaLicenseItems)
            {
                if (item == null || !item.IsActive)
                    continue;
                if (!LicenseCommon.CheckUserApplicability(ms, anUser, anUser.CurrentProfile, item))
                    continue;

                DateTime curDate = DateTime.Now;
                if (curDate < item.ValidFrom || curDate > item.ValidTo)
                    continue;

                if (!LicenseCommon.CheckForLoginSource(ms.AlfaProduct, item.Type))
                    continue;

                // The other users that logged in under this policy; -1 when they cannot be
                // counted, which fails the policy.
                int iOtherUsers = CountOtherLoggedInUsers(ms, item, anUser);
                if (iOtherUsers >= 0 && iOtherUsers + 1 <= item.MaxCount)
                {
                    anLicValidationState = new AlfaLicenseValidationState
                    {
                        Result = AlfaLicenseValidationState.Results.OK,
                        PolicyReference = new AlfaReference(item.PolicyReference)
                    };
                    break;
                }

                // The last failing policy sets the message.
                bool bStrict = item.EnforcementLevel == EnforcementLevel.Strict || iOtherUsers < 0;
                anFailedState = new AlfaLicenseValidationState
                {
                    Result = bStrict ? AlfaLicenseValidationState.Results.Error : AlfaLicenseValidationState.Results.Warning,
                    PolicyReference = new AlfaReference(item.PolicyReference),
                    Message = string.Format(bStrict ? AlfaLicenseConstants.ALFALIC_MSG_USERLOGINERROR : AlfaLicenseConstants.ALFALIC_MSG_USERLOGINWARNING, item.Name)
                };
            }

            if (anLicValidationState.Result != AlfaLicenseValidationState.Results.OK && anFailedState != null)
                anLicValidationState = anFailedState;

            LogHelper.WriteInfo(LogSubjects.License, "Lic CanAllowUserLogin execution completed " + XmlSerializableUtils.SerializeToXml(anLicValidationState, Encoding.UTF8) + ".");

            return anLicValidationState;
        }

        /// <summary>
        /// Counts the login details of other users recorded under the policy (or its previous
        /// policies) since the later of its start date and its renewal period. Returns -1 when the
        /// login detail class is missing.
        /// </summary>
        private int CountOtherLoggedInUsers(AlfaModelSource ms, AlfaLicenseItemContent item, AlfaUser anUser)
        {
            AlfaClass loginClass = ms.FindClassByName(AlfaLicenseConstants.ALFA_USERLOGIN_DETAIL);
            if (loginClass == null)
                return -1;

            int iRenewalDays = item.RenewalDays > 0 ? item.RenewalDays : 0;
            DateTime evalDate = LicenseCommon.GetMaxDate(item.ValidFrom, DateTime.Today.Subtract(TimeSpan.FromDays(iRenewalDays)));

            StringBuilder sqlStatement = new StringBuilder();
            sqlStatement.Append($"Select Count(*) from {loginClass.DBTableName}");
            sqlStatement.Append($" Where ALFA_LICENSE_POLICY in {LicenseCommon.GetReferenceArrayAsString(item)}");
            sqlStatement.Append($" AND A_USER <> {anUser.Reference.ToSqlString()}");
            sqlStatement.Append($" AND {AlfaLicenseConstants.AFLALIC_PROP_LASTLOGINDATE} > {AlfaSql.GetDateSql(evalDate, ms.DatabaseDriver)}");

            return LicenseCommon.GetDataSetCount(loginClass.Name, sqlStatement.ToString(), ms);
        }
    }
}
