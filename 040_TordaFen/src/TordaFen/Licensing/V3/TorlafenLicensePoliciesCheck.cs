/*
 * Evaluates licence policies for two runtime questions: which expand modules a user may access,
 * and whether creating a number of objects of a class stays within licensed limits. Both checkers
 * walk a policy group's items in list order, skipping inactive, inapplicable or out-of-date items,
 * and stop granting once one item gives OK. The access check scans sub items for the first whose
 * reference queries include the user, then turns its comma-separated functionality names into
 * module types. The creation check sums the instances tagged with the policy, the weighted
 * sub-item counts and the requested count, then compares that sum with the item's maximum. Its
 * counting SQL takes a creation-date clause from GetDateQueryString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaExpandModule = AlfaCore.Design.ExpandModule;

namespace AlfaCore.Licensing.V3
{
    public class LicAccessPolicy
    {
        public AlfaLicenseValidationState CheckCommodityAccessibility(AlfaLicenseManager licMan, AlfaLicUserAccessPolicies oAlfaUserAccessPolicies, AlfaUser anUser)
        {
            LogHelper.WriteInfo(LogSubjects.License, "Lic CheckCommodityAccessibility execution start.");

            // Starts as None, which is what the caller gets when no item grants access.
            AlfaLicenseValidationState anLicValidationState = new AlfaLicenseValidationState { Result = AlfaLicenseValidationState.Results.None };

            AlfaUserProfile anProfile = null;
            string sFunctionalities = string.Empty;

            // Inside these ForEach lambdas, return only skips to the next item. Every item is
            // still visited, but after a grant the guards below make the remaining items no-ops.
            oAlfaUserAccessPolicies.lstAlfaLicenseItems.ForEach(iLicPolicy =>
            {
                if (!iLicPolicy.IsActive)
                    return;

                if (!string.IsNullOrWhiteSpace(sFunctionalities))
                    return;

                if (anLicValidationState.Result == AlfaLicenseValidationState.Results.OK)
                    return;

                // anProfile is null for every item, so applicability is judged without a profile.
                if (!LicenseCommon.CheckUserApplicability(licMan.ModelSource, anUser, anProfile, iLicPolicy))
                    return;

                DateTime curDate = DateTime.Now;

                // Validity bounds are inclusive at both ends.
                if (curDate < iLicPolicy.ValidFrom || curDate > iLicPolicy.ValidTo)
                    return;

                if (!LicenseCommon.CheckForLoginSource(licMan.ModelSource.AlfaProduct, iLicPolicy.Type))
                    return;

                // The first item whose sub items yield functionality names wins, and its
                // PolicyReference goes into the result.
                sFunctionalities = ProcessSubLicItems(licMan.ModelSource, iLicPolicy.AlfaSubLicenseItems, anUser);

                if (!string.IsNullOrWhiteSpace(sFunctionalities))
                {
                    anLicValidationState = new AlfaLicenseValidationState
                    {
                        Result = AlfaLicenseValidationState.Results.OK,
                        PolicyReference = new AlfaReference(iLicPolicy.PolicyReference)
                    };
                }
            });

            if (anLicValidationState.Result == AlfaLicenseValidationState.Results.OK && !string.IsNullOrWhiteSpace(sFunctionalities))
            {
                // Names are split on commas and trimmed, and names that do not parse as
                // ExpandModule.Types are dropped without notice; for example, three names with one
                // unknown yield two modules. Parsing is case-sensitive, and numeric strings parse
                // as enum values.
                List<string> lstFunctionalities = sFunctionalities.Split(',').ToList();
                anLicValidationState.LicensedCommodity = new AlfaLicensedCommodity();
                anLicValidationState.LicensedCommodity.ExpandModules = new List<AlfaExpandModule.Types>();
                lstFunctionalities.ForEach(item =>
                {
                    if (Enum.TryParse(item.Trim(), out AlfaExpandModule.Types parsedModuleType))
                    {
                        anLicValidationState.LicensedCommodity.ExpandModules.Add(parsedModuleType);
                    }
                });
            }

            // The state is logged as XML before returning, whether or not access was granted.
            LogHelper.WriteInfo(LogSubjects.License, "Lic CheckCommodityAccessibility execution completed " + XmlSerializableUtils.SerializeToXml(anLicValidationState, Encoding.UTF8) + ".");

            return anLicValidationState;
        }

        /// <summary>
        /// Returns the Functionalities of the first sub item that admits the user, or an empty
        /// string when none does.
        /// </summary>
        private string ProcessSubLicItems(AlfaModelSource oAlfaModelSource, AlfaSubLicenseItem[] arryAlfaSubLicenseItems, AlfaUser anUser)
        {
            string sFunctionalities = string.Empty;

            if (arryAlfaSubLicenseItems == null || arryAlfaSubLicenseItems.Length == 0)
                return sFunctionalities;

            // The user's reference is compared as text, so the query results must contain it in
            // the same string form.
            string sCurUserRef = anUser.Reference.ToString();

            arryAlfaSubLicenseItems.ToList().ForEach(itemSub =>
            {
                string sQueryResult = string.Empty;

                if (!string.IsNullOrWhiteSpace(sFunctionalities))
                    return;

                if (!string.IsNullOrWhiteSpace(itemSub.sQuery))
                {
                    sQueryResult = LicenseCommon.GetDataSetReference(itemSub.sQuery, oAlfaModelSource);

                    // A query that returns nothing does not exclude the user; only a non-empty
                    // result that lacks the reference does. The test is a substring search, so any
                    // result text containing the reference string matches.
                    if (!string.IsNullOrWhiteSpace(sQueryResult) && sQueryResult.IndexOf(sCurUserRef) < 0)
                        return;
                }

                if (!string.IsNullOrWhiteSpace(itemSub.sUserQuery))
                {
                    sQueryResult = LicenseCommon.GetDataSetReference(itemSub.sUserQuery, oAlfaModelSource);

                    if (!string.IsNullOrWhiteSpace(sQueryResult) && sQueryResult.IndexOf(sCurUserRef) < 0)
                        return;
                }

                // A sub item with no functionality names leaves the result empty, so the scan
                // moves on to the next sub item.
                if (!string.IsNullOrWhiteSpace(itemSub.Functionalities))
                    sFunctionalities = itemSub.Functionalities; //Functionality names
            });

            return sFunctionalities;
        }
    }

    public class LicObjectCreationPolicy
    {
        public AlfaLicenseValidationState CanCreateObject(AlfaLicObjectCreationPolicies oAlfaObjCreationPolicies, string oAlfaclassName, AlfaLicenseManager licMan, int iCount)
        {
            LogHelper.WriteInfo(LogSubjects.License, "Lic CanCreateObject execution start.");

            AlfaLicenseValidationState anLicValidationState = new AlfaLicenseValidationState { Result = AlfaLicenseValidationState.Results.None };

            // An inactive group or an empty item list yields Result None without any counting.
            if (!oAlfaObjCreationPolicies.Active)
                return anLicValidationState;

            if (!(oAlfaObjCreationPolicies.lstAlfaLicenseItems != null && oAlfaObjCreationPolicies.lstAlfaLicenseItems.Count > 0))
                return anLicValidationState;

            // Holds the over-limit state of the last item that exceeded its maximum. It is used
            // only when no item granted OK.
            AlfaLicenseValidationState anTempLicValidationState = new AlfaLicenseValidationState();

            oAlfaObjCreationPolicies.lstAlfaLicenseItems.ForEach(item =>
            {
                if (!item.IsActive)
                    return;

                // Class names are split on commas but not trimmed, so an entry must equal the
                // class name exactly, with no surrounding spaces.
                List<string> classNamesList = item.ClassNames.Split(',').ToList();
                if (!classNamesList.Contains(oAlfaclassName))
                    return;

                if (anLicValidationState.Result == AlfaLicenseValidationState.Results.OK)
                    return;

                // Applicability uses the model source's current user and that user's current
                // profile.
                if (!LicenseCommon.CheckUserApplicability(licMan.ModelSource, licMan.ModelSource.User, licMan.ModelSource.User.CurrentProfile, item))
                    return;

                DateTime curDate = DateTime.Now;

                if (curDate < item.ValidFrom || curDate > item.ValidTo)
                    return;

                // The same creation-date cutoff limits both the sub-item counts and the current
                // instance count.
                string sDatesQueryConstraint = GetDateQueryString(item, licMan.ModelSource);

                int iSubItemCount = ProcessSubLicItems(licMan.ModelSource, item.AlfaSubLicenseItems, sDatesQueryConstraint);

                int curInstanceCount = CalculateCurrentInstanceCount(licMan.ModelSource, oAlfaclassName, item);

                // Worked example: MaxCount 10 with 6 current instances and 2 weighted sub-item
                // instances gives 8. Asking for 2 makes 10, which is OK; asking for 5 makes 13.
                int instanceCount = curInstanceCount + iSubItemCount;

                int iProspectiveCount = instanceCount + iCount;

                bool bIsWarningForBulkAccount = false;

                if (iProspectiveCount <= item.MaxCount)
                {
                    anLicValidationState.Result = AlfaLicenseValidationState.Results.OK;
                    anLicValidationState.PolicyReference = new AlfaReference(item.PolicyReference);
                    anLicValidationState.InstanceCount = iCount;
                }
                else if (instanceCount + 1 <= item.MaxCount)
                {
                    // The whole batch does not fit, but at least one more instance does; for
                    // example, 8 counted plus 5 requested against a maximum of 10. The state
                    // becomes Warning, and the bulk message is set below.
                    bIsWarningForBulkAccount = true;
                    anLicValidationState.Result = AlfaLicenseValidationState.Results.Warning;
                    anLicValidationState.PolicyReference = new AlfaReference(item.PolicyReference);
                    anLicValidationState.InstanceCount = iCount;
                }

                // Over the limit, Strict enforcement gives Error and any other level gives
                // Warning. The bulk case always ends as Warning with its own message.
                if (iProspectiveCount > item.MaxCount)
                {
                    anTempLicValidationState = new AlfaLicenseValidationState
                    {
                        Result = (item.EnforcementLevel == EnforcementLevel.Strict ? AlfaLicenseValidationState.Results.Error : AlfaLicenseValidationState.Results.Warning),
                        PolicyReference = new AlfaReference(item.PolicyReference),
                        InstanceCount = iCount
                    };
                    if (bIsWarningForBulkAccount)
                    {
                        anTempLicValidationState.Message = string.Format(AlfaLicenseConstants.ALFALIC_MSG_OBJECTCREATIONWARNING_BULK, oAlfaclassName, item.Name);
                        anTempLicValidationState.Result = AlfaLicenseValidationState.Results.Warning;
                    }
                    else if (anTempLicValidationState.Result == AlfaLicenseValidationState.Results.Error)
                    {
                        anTempLicValidationState.Message = string.Format(AlfaLicenseConstants.ALFALIC_MSG_OBJECTCREATIONERROR, oAlfaclassName, item.Name);
                    }
                    else if (anTempLicValidationState.Result == AlfaLicenseValidationState.Results.Warning)
                    {
                        anTempLicValidationState.Message = string.Format(AlfaLicenseConstants.ALFALIC_MSG_OBJECTCREATIONWARNING, oAlfaclassName, item.Name);
                    }
                }
            });

            if ((anTempLicValidationState.Result == AlfaLicenseValidationState.Results.Error || anTempLicValidationState.Result == AlfaLicenseValidationState.Results.Warning)
                        && anLicValidationState.Result != AlfaLicenseValidationState.Results.OK) // Note - Other policy may have allowed the flow, so always take OK over Error or Warning
            {
                // Copies the over-limit state so that its message, policy reference and count
                // reach the caller.
                anLicValidationState = new AlfaLicenseValidationState(anTempLicValidationState);
            }

            LogHelper.WriteInfo(LogSubjects.License, "Lic CanCreateObject execution completed " + XmlSerializableUtils.SerializeToXml(anLicValidationState, Encoding.UTF8) + ".");

            return anLicValidationState;
        }


        /// <summary>
        /// Calculate Current Count
        /// </summary>
        private int CalculateCurrentInstanceCount(AlfaModelSource oAlfaModelSource, string sClassName, AlfaLicenseItemContent itmLicContent)
        {
            int iCount = 0;
            // An unknown class counts as zero instances.
            AlfaClass alfaClass = oAlfaModelSource.FindClassByName(sClassName);

            if (alfaClass == null)
                return iCount;
            // Base Query

            StringBuilder sqlStatement = new StringBuilder();
            sqlStatement.Append($"Select Count(*) from {alfaClass.DBTableName}");

            // Constraint 1
            string sRefs = LicenseCommon.GetReferenceArrayAsString(itmLicContent);
            if (!string.IsNullOrWhiteSpace(sRefs))
            {
                // Counts only rows whose ALFA_LICENSE_POLICY is one of the item's policy
                // references.
                sqlStatement.Append($" Where ALFA_LICENSE_POLICY in {sRefs}");
            }

            // Constraint 2
            string sDataQueryConstraint = GetDateQueryString(itmLicContent, oAlfaModelSource);
            if (!string.IsNullOrWhiteSpace(sDataQueryConstraint))
            {
                // Only rows created after the cutoff date count toward the current total.
                sqlStatement.Append($" AND {sDataQueryConstraint}");
            }

            LogHelper.WriteInfo(LogSubjects.License, "Lic CalculateCurrentInstanceCount SQL " + sqlStatement.ToString() + ".");

            AlfaDataSet dsCnt = oAlfaModelSource.GetDataSetSql(sqlStatement.ToString());

            if (dsCnt == null || dsCnt.Rows.Count == 0)
                return iCount;

            // The count is read from the first column of the first row; no rows gives 0.
            iCount = dsCnt.Rows[0].GetInt(0);
            return iCount;
        }



        /// <summary>
        /// Sub Item Query Count
        /// </summary>
        private int ProcessSubLicItems(AlfaModelSource oAlfaModelSource, AlfaSubLicenseItem[] arryAlfaSubLicenseItems, string sDateQueryConstraints)
        {
            int iSubItemCount = 0;
            if (arryAlfaSubLicenseItems == null || arryAlfaSubLicenseItems.Length == 0) return iSubItemCount;

            arryAlfaSubLicenseItems.ToList().ForEach(itemSub =>
            {
                // A weight of zero or less becomes 1. For example, sub items weighted 0 and 3 pass
                // weights 1 and 3 to GetCountFromSubQuery, and their results are summed.
                int iWeight = itemSub.Weight <= 0 ? 1 : itemSub.Weight;
                int iCount = GetCountFromSubQuery(itemSub, oAlfaModelSource, sDateQueryConstraints, iWeight);
                iSubItemCount += iCount;
            });
            return iSubItemCount;
        }

        /// <summary>
        /// Get Query String
        /// </summary>
        private int GetCountFromSubQuery(AlfaSubLicenseItem itmSubLic, AlfaModelSource oAlfaModelSource, string sDateQueryConstraints, int iWeight)
        {
            string className = itmSubLic.ClassName;
            AlfaClass alfaClass = oAlfaModelSource.FindClassByName(className);

            // An unknown class contributes nothing to the sub-item total.
            if (alfaClass == null)
                return 0;

            // Each optional clause below ends in AND, so the date constraint appended last
            // completes the WHERE clause.
            StringBuilder sqlStatement = new StringBuilder();

            // Base Query
            sqlStatement.Append($"Select Count(*) from {alfaClass.DBTableName} Where ");

            // Reference Constraint
            string sValue;
            if (!string.IsNullOrWhiteSpace(itmSubLic.sQuery))
            {
                // Limits the count to rows whose REFSTR is in the list the query returns; an empty
                // result adds no clause.
                sValue = LicenseCommon.GetDataSetReference(itmSubLic.sQuery, oAlfaModelSource);
                if (!string.IsNullOrWhiteSpace(sValue))
                    sqlStatement.Append($" REFSTR in ({sValue}) AND ");
            }

            // UserRefs Constraint
            if (!string.IsNullOrWhiteSpace(itmSubLic.sUserQuery))
            {
                // Limits the count to rows created by users in the list the query returns.
                sValue = LicenseCommon.GetDataSetReference(itmSubLic.sUserQuery, oAlfaModelSource);
                if (!string.IsNullOrWhiteSpace(sValue))
                    sqlStatement.Append($" CREATION_USER_REF in ({sValue}) AND ");
            }

            // Date Constraints
            if (!string.IsNullOrWhiteSpace(sDateQueryConstraints))
            {
                sqlStatement.Append(sDateQueryConstraints);
            }

            // Get Count
            int iSubItemCount = LicenseCommon.GetDataSetCount(alfaClass.Name, sqlStatement.ToString(), oAlfaModelSource);
            // GetWeightageCount combines the raw count with the weight to give this sub item's
            // contribution.
            int iTotalCount = LicenseCommon.GetWeightageCount(iSubItemCount, iWeight);

            return iTotalCount;
        }

        /// <summary>
        /// Creation date constraint - later of start date and renewal days
        /// </summary>
        private string GetDateQueryString(AlfaLicenseItemContent itmLicContent, AlfaModelSource oAlfaMs)
        {
            string sDateQuery = string.Empty;

            // Renewal Days
            int iRenewalDays = 0;
            // Zero or negative renewal days are treated as 0.
            if (itmLicContent.RenewalDays > 0)
                iRenewalDays = itmLicContent.RenewalDays;
            // The cutoff is the later of ValidFrom and today minus the renewal days. For example,
            // with 30 renewal days and a ValidFrom 90 days ago, only objects created in the last
            // 30 days count; with 0 days, the cutoff is today.
            DateTime evalDate = LicenseCommon.GetMaxDate(itmLicContent.ValidFrom, DateTime.Today.Subtract(TimeSpan.FromDays(iRenewalDays)));
            string sEvalDate = AlfaSql.GetDateSql(evalDate, oAlfaMs.DatabaseDriver);
            // The comparison is strict, so objects created exactly at the cutoff are not counted.
            // The date literal is formatted for the model source's database driver.
            sDateQuery = $"{sDateQuery} CREATION_DATE > {sEvalDate}";

            LogHelper.WriteInfo(LogSubjects.License, "Lic GetDateQueryString " + sDateQuery + ".");

            return sDateQuery;
        }
    }
}
