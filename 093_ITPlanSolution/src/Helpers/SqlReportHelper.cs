/*
 * Runs report queries and returns their rows as an AlfaDataSet. The GetReportDataSet overloads
 * choose the path, either from the report's query type (AQL by the _40 or _50 route, or native
 * SQL) or, for a query string passed in, from whether a presentation object exists. The _40 and
 * _50 routes use a model source obtained for report-restricted database access and log any
 * failure. When that source is restricted, they turn a failure into a report-execution-denied
 * error, and they always release the access in a finally block. The native route and the string
 * overload delegate to CustomReportExecutor instances built with report access settings.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Specialized;

namespace ITPlanSolution.Helpers
{
    static class SqlReportHelper
    {

        /// <summary>
        /// Builds the query from the report's text and base reference, then runs it through the
        /// restricted-access overload below.
        /// </summary>
        public static AlfaDataSet GetDataSet_50(AlfaPresentationObject anObject,
                AlfaReport aReport, AlfaReference aBaseRef, IAlfaContext aContext)
        {
            AlfaSqlQuery query = PrepareAlfaSqlQuery_50(anObject, aReport.Query, aBaseRef, aContext);

            return GetDataSet_50(query, aContext, aReport);
        }

        public static AlfaSqlQuery PrepareAlfaSqlQuery_50(AlfaPresentationObject anObject,
                 string aQueryStr, AlfaReference aBaseRef, IAlfaContext aContext)
        {
            // The executor takes its wildcard setting from the model source's search manager.
            CustomReportExecutor lExec = (new CustomReportExecutor(aContext.ModelSource)
            {
                AutoWildCard = aContext.ModelSource.SearchManager.AutoWildCard
            });

            AlfaSqlQuery query = lExec.CreateBriritorQuery(anObject, aQueryStr, aBaseRef, AlfaReference.Empty);

            return query;
        }

        public static AlfaDataSet GetDataSet_50(AlfaSqlQuery aQuery, IAlfaContext aContext, AlfaReport aReport)
        {
            CommonUtil.UpdateSolutionQuery(aContext, aQuery);
            AlfaDataSet lDs = null;
            // The model source returned here is used only for this query. The finally block hands
            // it back through ClearSpecificDBAccess whether the query succeeds or fails.
            AlfaModelSource lRestrictedMS = aContext.ModelSource.GetMSForSpecificDbAccess(AlfaDbRestrictedUserType.Report, aReport);
            try
            {
                lDs = lRestrictedMS.GetDataSet(aQuery);
            }
            catch (Exception e)
            {
                // The failure is logged first. A restricted source replaces the exception with a
                // report-execution-denied error; otherwise the original is rethrown with its stack
                // trace intact.
                LogHelper.WriteError(LogSubjects.Presentation, e.Message, e);
                if (lRestrictedMS is AlfaDbRestrictedModelSource)
                    throw new AlfaDBException(AlfaError.DB_USER_REPORTEXECUTION_DENIED);
                else
                    throw;
            }
            finally
            {
                // Runs after success and failure alike. On failure lDs is still null when passed.
                lRestrictedMS.ClearSpecificDBAccess(lDs);
            }

            return lDs;
        }



        /// <summary>
        /// The _40 route substitutes references into the report text, parses it, sets case
        /// matching, binds edit-field values to parameters and runs it through restricted access.
        /// </summary>
        public static AlfaDataSet GetDataSet_40(AlfaPresentationObject anObject, AlfaReport aReport, AlfaReference aBaseRef, IAlfaContext aContext, bool bIgnoreCase)
        {
            string strQuery = AlfaSql.GetParametrizedSql(aContext, aReport.Query, aBaseRef, AlfaReference.Empty);

            AlfaSqlQuery query = AlfaSqlParser.GetParser(strQuery, aContext.ModelSource).CreateQuery(strQuery);

            // A parse that yields no query, or a query without a search root, is reported as a
            // translated solution exception.
            if (query == null || query.SearchRoot == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
            }

            if (query.SearchRoot != null)
            {
                AlfaCore.AlfaSqlItem aSEntny = query.SearchRoot;
                // Match case is the inverse of bIgnoreCase. GetReportDataSet passes false, so
                // reports on that route match case.
                aSEntny.SetMatchCase(!bIgnoreCase);
            }
            // The search root's class is found by name and used to prepare the root before
            // parameters are bound.
            AlfaClass lClass = aContext.ModelSource.FindClassByName(query.SearchRoot.Name);
            query.PrepareSearchRoot(lClass);
            SetQueryParameters_40(anObject, query);

            query.MaxRecCount = -1;
            // The query carries the current user's mandate mask.
            query.Mandates = aContext.UserMandateMask;

            AlfaDataSet ds = null;
            // Same restricted-access, logging and release pattern as the _50 overload.
            AlfaModelSource lRestrictedMS = aContext.ModelSource.GetMSForSpecificDbAccess(AlfaDbRestrictedUserType.Report, aReport);
            try
            {
                ds = lRestrictedMS.GetDataSet(query);
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.Presentation, e.Message, e);
                if (lRestrictedMS is AlfaDbRestrictedModelSource)
                    throw new AlfaDBException(AlfaError.DB_USER_REPORTEXECUTION_DENIED);
                else
                    throw;
            }
            finally
            {
                lRestrictedMS.ClearSpecificDBAccess(ds);
            }

            return ds;
        }



        public static AlfaDataSet GetDataSet_NativeSql(AlfaPresentationObject anObject, AlfaReport aReport, AlfaReference aBaseRef, IAlfaContext aContext)
        {
            // This executor receives the report access type and report itself, so restriction and
            // release happen inside it rather than here.
            CustomReportExecutor lExec = (new CustomReportExecutor(aContext.ModelSource, AlfaDbRestrictedUserType.Report, aReport)
            {
                AutoWildCard = aContext.ModelSource.SearchManager.AutoWildCard
            });

            return lExec.ExecuteQuery(anObject, aReport.Query, "", aBaseRef, AlfaReference.Empty);
        }

        /// <summary>
        /// Binds every parameter except :BASE and :CONTEXT to a view context value named edt plus
        /// the parameter's 1-based position in the full list.
        /// </summary>
        public static void SetQueryParameters_40(AlfaPresentationObject anObject, AlfaSqlQuery aQuery)
        {
            AlfaStrArray lPNames = aQuery.GetParameters().GetParamNames();

            NameValueCollection lBinds = new NameValueCollection();
            for (int j = 0; j < lPNames.Count; j++)
            {
                string lStr = lPNames[j];
                if (lStr == ":BASE" || lStr == ":CONTEXT")
                    continue;

                // Skipped names still count toward the position. With :BASE, :A, :B, the parameter
                // :A reads edt2 and :B reads edt3.
                string lEditValue = anObject.View.GetCntxStrValue("edt" + (j + 1).ToString());
                lBinds.Add(lPNames[j], lEditValue);
            }

            aQuery.SetParameters(lBinds, true);
        }

        public static AlfaDataSet GetReportDataSet(AlfaReport aReport, AlfaPresentationObject anObject, AlfaReference aBaseRef, IAlfaContext aContext)
        {
            // AQL reports use the _40 route unless IsQuery500 holds, and then the _50 route.
            // Native reports use the native route, and any other report yields null.
            if (aReport.IsAQLQuery())
            {
                if (!aReport.IsQuery500())
                    return GetDataSet_40(anObject, aReport, aBaseRef, aContext, false);
                return GetDataSet_50(anObject, aReport, aBaseRef, aContext);
            }
            else if (aReport.IsNativeQuery())
            {
                return GetDataSet_NativeSql(anObject, aReport, aBaseRef, aContext);
            }
            return null;
        }

        public static AlfaDataSet GetReportDataSet(AlfaReport aReport, AlfaPresentationObject anObject, string aQueryStr, bool aSetRowReference,
                AlfaReference anArtefactRef, AlfaReference aContextRef, IAlfaContext aContext, bool bRemoveRefColumn = true)
        {
            // A null query string returns null without touching the database.
            if (aQueryStr == null)
            {
                return null;
            }
            // Only leading CR, LF, tab and space are trimmed, so text of nothing but whitespace
            // becomes empty and also returns null.
            string strQuery = aQueryStr.TrimStart('\r', '\n', '\t', ' ');
            if (strQuery == String.Empty)
            {
                return null;
            }

            AlfaModelSource ms = aContext.ModelSource;
            AlfaDataSet lDs = null;
            // With a presentation object, the executor substitutes parameters itself. Row
            // stereotypes are attached afterwards only when the query text calls for them.
            if (anObject != null)
            {
                lDs = GetCustomReportExecutor(aReport, aSetRowReference, ms, bRemoveRefColumn).ExecuteQuery(anObject, strQuery, string.Empty, anArtefactRef, aContextRef);
                if (CommonUtil.RequireRowStereotypes(strQuery)) // bind stereotype name to the clicked object (rowRef) and the returned object(nRef)
                {
                    CommonUtil.SetRowStereotypes(ms, lDs);
                }
            }
            else // for App service and canvas shape use case, there is no presentation object
            {
                // Without a presentation object, references are substituted here, and
                // AlfaSqlParser.IsAQL then sends the text to the AQL or the native runner.
                strQuery = AlfaSql.GetParametrizedSql(ms, strQuery, anArtefactRef, aContextRef);
                if (AlfaSqlParser.IsAQL(strQuery))
                {
                    lDs = GetCustomReportExecutor(aReport, aSetRowReference, ms, bRemoveRefColumn).GetDataSetByBriritorQuery(strQuery);
                }
                else
                {
                    // A native query on this route runs with an empty bind collection.
                    lDs = GetCustomReportExecutor(aReport, aSetRowReference, ms, bRemoveRefColumn).GetDataSetByNativeQuery(strQuery, new NameValueCollection());
                }
            }    
            return lDs;
        }
        
        /// <summary>
        /// Every call builds a new executor for report-restricted access, with the given wildcard,
        /// row-reference and reference-column settings.
        /// </summary>
        private static CustomReportExecutor GetCustomReportExecutor(
                                                            AlfaReport aReport,
                                                            bool bSetRowReference, 
                                                            AlfaModelSource aMs,
                                                            bool bRemoveRefColumn)
        {
            return (new CustomReportExecutor(aMs,
                                            AlfaDbRestrictedUserType.Report,
                                            aReport)
            {
                AutoWildCard = aMs.SearchManager.AutoWildCard,
                SetRowReference = bSetRowReference,
                RemoveRefColumn = bRemoveRefColumn
            });
        }
        public static AlfaDataSet GetReportDataSet(AlfaReport aReport, AlfaPresentationObject anObject, ReportQueryDef aQueryDef, bool aSetRowReference, AlfaReference anArtefactRef, AlfaReference aContextRef, IAlfaContext aContext, bool bRemoveRefColumn)
        {
            // A null aQueryDef gives a null query string, and so a null result.
            return GetReportDataSet(aReport, anObject, aQueryDef?.Query, aSetRowReference, anArtefactRef, aContextRef, aContext, bRemoveRefColumn);
        }
    }
}
