/*
 * Builds and runs usage-tracking SQL that lists a user's recently visited objects, the user's
 * recently opened reports and the most popular reports. Each query is first written in SQL Server
 * syntax and replaced with an Oracle version when the model's driver is Oracle. For recent
 * objects, GetListoFClassNames walks the subclasses of Artifact, and FilterClassName turns each
 * eligible class into its table name plus a quoted stereotype list. ConstructObjectQuery then
 * joins one per-table query for each entry with UNION ALL. The report queries are single
 * statements built from correlated subqueries over the tracking table. User IDs and column aliases
 * go through the quote-doubling helpers at the end before they are spliced into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore
{
    public class PresentationUsageReporting : PresentationUsageManager
    {
        /// <summary>
        /// The driver is read once from the model source's alias. Only the Oracle value switches a
        /// query to the Oracle form (OFFSET/FETCH, CURRENT_DATE, NVL); every other value keeps the
        /// TOP/GETDATE/ISNULL form.
        /// </summary>
        private AlfaDbDriverType _anDBDrive;
        public PresentationUsageReporting(AlfaModelSource aModelSource) : base(aModelSource) => _anDBDrive = aModelSource.Alias.DatabaseDriver;


        /// <summary>
        /// Find list of objects visited by logged in user
        /// </summary>
        public AlfaDataSet GetRecentObjects(int iRowCount, string sCurrentUserID, int iPeriodDays)
        {
            // Maps each eligible table name to its stereotype filter. An empty map means no class
            // qualifies, so there is nothing to query and null is returned.
            Dictionary<string, string> arrReqClassData = GetListoFClassNames();
            if ((arrReqClassData == null) || (arrReqClassData.Count <= 0))
            {
                return null;
            }

            // The period counts days back from now: with iPeriodDays 7, only visits whose
            // START_TIME is later than now minus seven days are used.
            string sQuery = ConstructObjectQuery(arrReqClassData, iRowCount, sCurrentUserID, iPeriodDays);
            if (string.IsNullOrWhiteSpace(sQuery))
                return null;

            // Null when ms is null or when the result is not a TorlafenDataSet.
            return ms?.GetDataSetSql(sQuery) as AlfaDataSet;
        }


        /// <summary>
        /// Lists the current user's reports opened within the last iPeriodDays days, ordered by
        /// visit count and then by last open time. anColNames must supply aliases at indexes 0 to
        /// 3: 0 is the report reference, 1 the visit count, 2 the last open time and 3 the base
        /// object of the latest open.
        /// </summary>
        public AlfaDataSet GetRecentReports(int iRowCount, int iPeriodDays, string sCurrentUserID, AlfaStrArray anColNames)
        {
            // Escaped once here so that both the SQL Server text and the Oracle text below embed
            // the same doubled-quote value.
            sCurrentUserID = EscapeSqlLiteral(sCurrentUserID);

            // Outer rows are the user's report opens in the period that were not started from an
            // ObjectCockpit track and whose START_TIME equals that report's latest time, grouped
            // by report and base object. The count subquery counts the user's report opens in the
            // period. Aliases are single-quoted literals, so the ORDER BY refers to them by
            // bracketed names.
            string sQuery = $"SELECT TOP({iRowCount}) (SELECT TOP(1) rep.REFSTR FROM ALFA_REPORT rep WHERE rep.NAME = aputt.PRESENTATION_NAME) AS '{EscapeSqlLiteral(anColNames[0])}', aputt.PRESENTATION_NAME AS 'Report', " +
                            $"(SELECT TOP(1) aputb.BASEOBJECT_ID FROM {ALFATABLE_NAME} aputb WHERE aputb.PRESENTATION_TYPE = 'Report' AND aputb.PRESENTATION_NAME = aputt.PRESENTATION_NAME " +
                            $"AND aputb.USER_ID = '{sCurrentUserID}' AND aputb.START_TIME > GETDATE() - {iPeriodDays} ORDER BY aputb.START_TIME DESC) AS '{EscapeSqlLiteral(anColNames[3])}', " +
                            $"MAX(aputt.START_TIME) AS '{EscapeSqlLiteral(anColNames[2])}', " +
                            $"(SELECT COUNT(*) FROM {ALFATABLE_NAME} aputc WHERE aputc.PRESENTATION_TYPE = 'Report' AND aputc.PRESENTATION_NAME = aputt.PRESENTATION_NAME AND aputc.USER_ID = '{sCurrentUserID}' " +
                            $"AND aputc.START_TIME > GETDATE() - {iPeriodDays}) AS '{EscapeSqlLiteral(anColNames[1])}' FROM {ALFATABLE_NAME} aputt WHERE aputt.PRESENTATION_TYPE = 'Report' " +
                            $"AND NOT EXISTS(SELECT * FROM {ALFATABLE_NAME} aputp WHERE aputp.PRESENTATION_TYPE = 'ObjectCockpit' AND " +
                            $"aputp.TRACK_ID = aputt.NAVIGATION_SOURCE_TRACKID) AND aputt.START_TIME > GETDATE() - {iPeriodDays} AND aputt.USER_ID = '{sCurrentUserID}' AND " +
                            $"aputt.START_TIME = (SELECT MAX(aputs.START_TIME) FROM {ALFATABLE_NAME} aputs WHERE aputs.PRESENTATION_TYPE = 'Report' AND aputs.PRESENTATION_NAME = aputt.PRESENTATION_NAME " +
                            $"AND aputs.USER_ID = '{sCurrentUserID}' AND aputs.START_TIME > GETDATE() - {iPeriodDays}) GROUP BY aputt.PRESENTATION_NAME, aputt.BASEOBJECT_ID ORDER BY [{EscapeBracketIdentifier(anColNames[1])}] DESC,[{EscapeBracketIdentifier(anColNames[2])}] DESC ";

            // Oracle has no TOP, so the row limit and each single-row lookup use OFFSET 0 ROWS
            // FETCH NEXT. Aliases become double-quoted identifiers, escaped by doubling double
            // quotes.
            if (_anDBDrive == AlfaDbDriverType.Oracle)
            {
                sQuery = $"SELECT (SELECT rep.REFSTR FROM ALFA_REPORT rep WHERE rep.NAME = aputt.PRESENTATION_NAME OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY) AS \"{EscapeSqlIdentifier(anColNames[0])}\", " +
                         $" aputt.PRESENTATION_NAME AS \"Report\", " +
                         $"(SELECT aputb.BASEOBJECT_ID FROM {ALFATABLE_NAME} aputb WHERE aputb.PRESENTATION_TYPE = 'Report' AND aputb.PRESENTATION_NAME = aputt.PRESENTATION_NAME " +
                         $"AND aputb.USER_ID = '{sCurrentUserID}' AND aputb.START_TIME > CURRENT_DATE-{iPeriodDays} ORDER BY aputb.START_TIME DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY) AS \"{EscapeSqlIdentifier(anColNames[3])}\", " +
                         $"MAX(aputt.START_TIME) AS \"{EscapeSqlIdentifier(anColNames[2])}\", " +
                         $"(SELECT COUNT(*) FROM {ALFATABLE_NAME} aputc WHERE aputc.PRESENTATION_TYPE = 'Report' AND aputc.PRESENTATION_NAME = aputt.PRESENTATION_NAME AND aputc.USER_ID = '{sCurrentUserID}' " +
                         $"AND aputc.START_TIME > CURRENT_DATE-{iPeriodDays}) AS \"{EscapeSqlIdentifier(anColNames[1])}\" FROM {ALFATABLE_NAME} aputt WHERE aputt.PRESENTATION_TYPE = 'Report' " +
                         $"AND NOT EXISTS(SELECT * FROM {ALFATABLE_NAME} aputp WHERE aputp.PRESENTATION_TYPE = 'ObjectCockpit' AND " +
                         $"aputp.TRACK_ID = aputt.NAVIGATION_SOURCE_TRACKID) AND aputt.START_TIME > CURRENT_DATE-{iPeriodDays} AND aputt.USER_ID = '{sCurrentUserID}' AND " +
                         $"aputt.START_TIME = (SELECT MAX(aputs.START_TIME) FROM {ALFATABLE_NAME} aputs WHERE aputs.PRESENTATION_TYPE = 'Report' AND aputs.PRESENTATION_NAME = aputt.PRESENTATION_NAME " +
                         $"AND aputs.USER_ID = '{sCurrentUserID}' AND aputs.START_TIME > CURRENT_DATE - {iPeriodDays})"
                          + $" GROUP BY aputt.PRESENTATION_NAME, aputt.BASEOBJECT_ID ORDER BY \"{EscapeSqlIdentifier(anColNames[1])}\" DESC,\"{EscapeSqlIdentifier(anColNames[2])}\" DESC " +
                         $"OFFSET 0 ROWS FETCH NEXT {iRowCount} ROWS ONLY";
            }
            // Runs whichever text was built last; the as cast turns a null ms or any
            // non-AlfaDataSet result into null.
            return ms?.GetDataSetSql(sQuery) as AlfaDataSet;
        }


        /// <summary>
        /// Lists up to iRowCount active, visible, public reports whose POPULARITY is above zero,
        /// ordered by that stored POPULARITY. anColNames needs aliases at indexes 0 to 5. Index 4
        /// holds the base object of the latest open by any user in the period. Index 5 holds the
        /// latest open time not started from an ObjectCockpit, and is NULL when there is none.
        /// </summary>
        public AlfaDataSet GetPopularReports(int iRowCount, AlfaStrArray anColNames, int iPeriodDays, bool bUseUserID)
        {
            string currentUserId = GetUserId();
            // When bUseUserID is set, this filter narrows only the last-opened-time subquery;
            // report selection, ordering and the base-object column still span all users. The text
            // starts with AND so it can follow the PRESENTATION_TYPE test, and an empty string
            // leaves that subquery unchanged.
            string condition = bUseUserID ? "AND aputt.USER_ID = '" + EscapeSqlLiteral(currentUserId) + "'" : string.Empty;

            string sQuery = $"SELECT Top({iRowCount}) anReport.REFSTR AS '{EscapeSqlLiteral(anColNames[0])}', ISNULL(anReport.CAPTION,anReport.NAME) AS '{EscapeSqlLiteral(anColNames[1])}', ";
            sQuery += $"anReport.DESCRIPTION AS '{EscapeSqlLiteral(anColNames[2])}', anReport.POPULARITY AS '{EscapeSqlLiteral(anColNames[3])}', ";
            sQuery += "(SELECT TOP(1) aputb.BASEOBJECT_ID FROM ALFA_PRES_USAGE_TRACKING aputb ";
            sQuery += $"WHERE aputb.PRESENTATION_TYPE = 'Report' AND aputb.START_TIME > Getdate() - {iPeriodDays} ";
            sQuery += "AND aputb.PRESENTATION_NAME = anReport.NAME ORDER BY aputb.START_TIME DESC) ";
            sQuery += "AS '" + EscapeSqlLiteral(anColNames[4]) + "', ";
            sQuery += "(SELECT Max(aputt.START_TIME) FROM ALFA_PRES_USAGE_TRACKING aputt ";
            sQuery += "WHERE anReport.NAME = aputt.PRESENTATION_NAME AND aputt.PRESENTATION_TYPE = 'Report' ";
            sQuery += condition + " ";
            sQuery += $"AND aputt.START_TIME > Getdate() - {iPeriodDays} ";
            sQuery += "AND NOT EXISTS ";
            sQuery += "(SELECT * FROM ALFA_PRES_USAGE_TRACKING aputp ";
            sQuery += "WHERE aputp.TRACK_ID = aputt.NAVIGATION_SOURCE_TRACKID ";
            sQuery += "AND aputp.PRESENTATION_TYPE = 'ObjectCockpit')) AS '" + EscapeSqlLiteral(anColNames[5]) + "' ";

            // The filter applies to the report table itself, so a report with no tracked opens
            // still appears, with NULL in both tracking columns, as long as its POPULARITY is
            // positive.
            sQuery += "from ALFA_REPORT anReport where anReport.POPULARITY > 0 ";
            sQuery += "AND anReport.VISIBILITY = 'Visible' AND anReport.ACCESSIBILITY = 'Public' AND anReport.ALFAUIBEHAVIOUR = 'Visible' AND anReport.STATE = 'Active' ";
            sQuery += "order by anReport.POPULARITY DESC";

            // Same query in Oracle form: NVL replaces ISNULL, and both the single-row base-object
            // lookup and the iRowCount limit use OFFSET/FETCH.
            if (_anDBDrive == AlfaDbDriverType.Oracle)
            {
                sQuery = $"SELECT anReport.REFSTR AS \"{EscapeSqlIdentifier(anColNames[0])}\", NVL(anReport.CAPTION,anReport.NAME) AS \"{EscapeSqlIdentifier(anColNames[1])}\", ";
                sQuery += $"anReport.DESCRIPTION AS \"{EscapeSqlIdentifier(anColNames[2])}\", anReport.POPULARITY AS \"{EscapeSqlIdentifier(anColNames[3])}\", ";
                sQuery += "(SELECT aputb.BASEOBJECT_ID FROM ALFA_PRES_USAGE_TRACKING aputb ";
                sQuery += $"WHERE aputb.PRESENTATION_TYPE = 'Report' AND aputb.START_TIME > CURRENT_DATE - {iPeriodDays} ";
                sQuery += "AND aputb.PRESENTATION_NAME = anReport.NAME ORDER BY aputb.START_TIME DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY) ";
                sQuery += "AS \"" + EscapeSqlIdentifier(anColNames[4]) + "\", ";
                sQuery += "(SELECT Max(aputt.START_TIME) FROM ALFA_PRES_USAGE_TRACKING aputt ";
                sQuery += "WHERE anReport.NAME = aputt.PRESENTATION_NAME AND aputt.PRESENTATION_TYPE = 'Report' ";
                sQuery += condition + " ";
                sQuery += $"AND aputt.START_TIME > CURRENT_DATE - {iPeriodDays} ";
                sQuery += "AND NOT EXISTS ";
                sQuery += "(SELECT * FROM ALFA_PRES_USAGE_TRACKING aputp ";
                sQuery += "WHERE aputp.TRACK_ID = aputt.NAVIGATION_SOURCE_TRACKID ";
                sQuery += "AND aputp.PRESENTATION_TYPE = 'ObjectCockpit')) AS \"" + EscapeSqlIdentifier(anColNames[5]) + "\" ";

                sQuery += "from ALFA_REPORT anReport where anReport.POPULARITY > 0 ";
                sQuery += "AND anReport.VISIBILITY = 'Visible' AND anReport.ACCESSIBILITY = 'Public' AND anReport.ALFAUIBEHAVIOUR = 'Visible' AND anReport.STATE = 'Active' ";
                sQuery += $"order by anReport.POPULARITY DESC OFFSET 0 ROWS FETCH NEXT {iRowCount} ROWS ONLY";
            }
            return ms?.GetDataSetSql(sQuery) as AlfaDataSet;
        }

        /// <summary>
        /// Modified method to generate calculate Popular reports Popularity based on number of times report is visited.
        /// </summary>
        public AlfaDataSet GetPopularReports_old(int iRowCount, AlfaStrArray anColNames, int iPeriodDays, bool bUseUserID)
        {
            string currentUserId = GetUserId();
            string condition = bUseUserID ? "AND aputt.USER_ID = '" + EscapeSqlLiteral(currentUserId) + "'" : string.Empty;

            // The ORDER BY names VisitCount directly, so it resolves against the count column only
            // when anColNames[3] is VisitCount.
            string sQuery = $"SELECT Top({iRowCount}) rep.REFSTR AS '{EscapeSqlLiteral(anColNames[0])}', ISNULL(rep.CAPTION,rep.NAME) AS '{EscapeSqlLiteral(anColNames[1])}', rep.DESCRIPTION as '{EscapeSqlLiteral(anColNames[2])}', " +
                            $"(SELECT COUNT(aputt.TRACK_ID) FROM {ALFATABLE_NAME} aputt WHERE rep.NAME = aputt.PRESENTATION_NAME AND aputt.PRESENTATION_TYPE = 'Report' AND NOT EXISTS(SELECT * FROM {ALFATABLE_NAME} aputp WHERE aputp.TRACK_ID = " +
                            $"aputt.NAVIGATION_SOURCE_TRACKID AND aputp.PRESENTATION_TYPE = 'ObjectCockpit')) AS '{EscapeSqlLiteral(anColNames[3])}', " +
                            $"(SELECT TOP(1) aputb.BASEOBJECT_ID FROM {ALFATABLE_NAME} aputb WHERE aputb.PRESENTATION_TYPE = 'Report' AND aputb.START_TIME > GETDATE() - {iPeriodDays} AND aputb.PRESENTATION_NAME = rep.NAME ORDER BY aputb.START_TIME DESC)AS '{EscapeSqlLiteral(anColNames[4])}', " +
                            $"(SELECT MAX(aputt.START_TIME) FROM {ALFATABLE_NAME} aputt WHERE rep.NAME = " +
                            $"aputt.PRESENTATION_NAME AND aputt.PRESENTATION_TYPE = 'Report' {condition} AND aputt.START_TIME > GETDATE() - {iPeriodDays} " +
                            $" AND NOT EXISTS(SELECT * FROM {ALFATABLE_NAME} aputp " +
                            $"WHERE aputp.TRACK_ID = aputt.NAVIGATION_SOURCE_TRACKID AND aputp.PRESENTATION_TYPE = 'ObjectCockpit')) AS '{EscapeSqlLiteral(anColNames[5])}' " +
                            "FROM ALFA_REPORT rep WHERE EXISTS(SELECT * " +
                            $"FROM {ALFATABLE_NAME} aput WHERE rep.NAME = aput.PRESENTATION_NAME AND aput.PRESENTATION_TYPE = 'Report' AND NOT EXISTS(SELECT * FROM {ALFATABLE_NAME} aputp " +
                            $"WHERE aputp.TRACK_ID = aput.NAVIGATION_SOURCE_TRACKID AND aputp.PRESENTATION_TYPE = 'ObjectCockpit')) AND rep.VISIBILITY = 'Visible' AND rep.ACCESSIBILITY = 'Public' AND rep.ALFAUIBEHAVIOUR = 'Visible' AND rep.STATE = 'Active' ORDER BY [VisitCount] DESC";

            // In Oracle "VisitCount" is a quoted, case-sensitive identifier, so anColNames[3] must
            // match it exactly, case included.
            if (_anDBDrive == AlfaDbDriverType.Oracle)
            {
                sQuery = $"SELECT rep.REFSTR AS \"{EscapeSqlIdentifier(anColNames[0])}\", NVL(rep.CAPTION,rep.NAME) AS \"{EscapeSqlIdentifier(anColNames[1])}\", rep.DESCRIPTION as \"{EscapeSqlIdentifier(anColNames[2])}\", " +
                         $"(SELECT COUNT(aputt.TRACK_ID) FROM {ALFATABLE_NAME} aputt WHERE rep.NAME = aputt.PRESENTATION_NAME AND aputt.PRESENTATION_TYPE = 'Report' AND NOT EXISTS(SELECT * FROM {ALFATABLE_NAME} aputp WHERE aputp.TRACK_ID = " +
                         $"aputt.NAVIGATION_SOURCE_TRACKID AND aputp.PRESENTATION_TYPE = 'ObjectCockpit')) AS \"{EscapeSqlIdentifier(anColNames[3])}\", " +
                         $"(SELECT aputb.BASEOBJECT_ID FROM {ALFATABLE_NAME} aputb WHERE aputb.PRESENTATION_TYPE = 'Report' AND aputb.START_TIME > CURRENT_DATE - {iPeriodDays} AND aputb.PRESENTATION_NAME = rep.NAME ORDER BY aputb.START_TIME DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY) AS \"{EscapeSqlIdentifier(anColNames[4])}\", " +
                         $"(SELECT MAX(aputt.START_TIME) FROM {ALFATABLE_NAME} aputt WHERE rep.NAME = " +
                         $"aputt.PRESENTATION_NAME AND aputt.PRESENTATION_TYPE = 'Report' {condition} AND aputt.START_TIME > CURRENT_DATE - {iPeriodDays} " +
                         $" AND NOT EXISTS(SELECT * FROM {ALFATABLE_NAME} aputp " +
                         $"WHERE aputp.TRACK_ID = aputt.NAVIGATION_SOURCE_TRACKID AND aputp.PRESENTATION_TYPE = 'ObjectCockpit')) AS \"{EscapeSqlIdentifier(anColNames[5])}\" FROM ALFA_REPORT rep WHERE EXISTS(SELECT * " +
                         $"FROM {ALFATABLE_NAME} aput WHERE rep.NAME = aput.PRESENTATION_NAME AND aput.PRESENTATION_TYPE = 'Report' AND NOT EXISTS(SELECT * FROM {ALFATABLE_NAME} aputp " +
                                 $"WHERE aputp.TRACK_ID = aput.NAVIGATION_SOURCE_TRACKID AND aputp.PRESENTATION_TYPE = 'ObjectCockpit')) AND rep.VISIBILITY = 'Visible' AND rep.ACCESSIBILITY = 'Public' AND " +
                         $"rep.ALFAUIBEHAVIOUR = 'Visible' AND rep.STATE = 'Active' ORDER BY \"VisitCount\" DESC OFFSET 0 ROWS FETCH NEXT {iRowCount} ROWS ONLY";
            }

            return ms?.GetDataSetSql(sQuery) as AlfaDataSet;
        }

        /// <summary>
        /// Filters a reference by its class. Null or empty input gives AlfaReference.Empty, and a
        /// null or empty ignore list returns the input unchanged. A class found in the list gives
        /// Empty; the match ignores case, so a list holding Abc drops a reference whose class name
        /// is ABC.
        /// </summary>
        public AlfaReference DeriveBaseReference(AlfaReference anInputReference, List<string> lstIgnoreClass)
        {
            AlfaReference derivedRef = AlfaReference.Empty;
            if (AlfaReference.IsNullOrEmpty(anInputReference))
                return derivedRef;

            if (lstIgnoreClass == null || lstIgnoreClass.Count == 0)
                return anInputReference;

            string sInputRefClass = cntx.GetClassName(anInputReference);
            bool isclassInIgnoreList = lstIgnoreClass.Exists(itm => string.Equals(itm, sInputRefClass, StringComparison.OrdinalIgnoreCase));

            if (isclassInIgnoreList)
                return derivedRef;

            return anInputReference;
        }
        /// <summary>
        /// Expands the comma-separated IgnoreClass setting into class names. Each entry adds what
        /// GetAllSubClassesNames returns for it, or the entry itself when that is null or empty.
        /// Entries are neither trimmed nor de-duplicated: for A,B, if the call yields A1 and A2 for
        /// A and nothing for B, the result is A1, A2, B.
        /// </summary>
        public List<string> SetIgnoreClasses(PresentationUsageConfig anPresUsageConfig)
        {
            List<string> lstAllIgnoreClasses = new List<string>();
            string ignoreClassConfig = anPresUsageConfig.anLastVisitedReportsConfig.IgnoreClass;
            List<string> lstIgnoreClasses = !string.IsNullOrWhiteSpace(ignoreClassConfig) ? ignoreClassConfig.Split(',').ToList() : new List<string>();

            foreach (string itmIgnoreClass in lstIgnoreClasses)
            {
                AlfaStrArray arrSubClasses = ms.GetAllSubClassesNames(itmIgnoreClass);
                if (arrSubClasses == null || arrSubClasses.Count <= 0)
                {
                    lstAllIgnoreClasses.Add(itmIgnoreClass);
                    continue;
                }

                lstAllIgnoreClasses.AddRange(arrSubClasses);
            }

            return lstAllIgnoreClasses;
        }
        /// <summary>
        /// Collects each Artifact subclass that also appears in the full class list and passes
        /// FilterClassName, keyed by its database table name. A null full list gives null, while a
        /// null subclass list gives an empty map. Dictionary.Add throws ArgumentException if two
        /// accepted classes share a table name.
        /// </summary>
        private Dictionary<string, string> GetListoFClassNames()
        {
            AlfaStrArray arrAllClassNames = ms?.GetAllClassNames(false, true, true, false);

            //All subclasses of Artifact
            AlfaStrArray arrSubClassesOfArtifact = ms?.GetAllSubClassesNames("Artifact");

            if (arrAllClassNames == null)
                return null;

            Dictionary<string, string> dtClassInfo = new Dictionary<string, string>();

            arrSubClassesOfArtifact?.ToList().ForEach(itm =>
            {
                if (!arrAllClassNames.Contains(itm))
                    return;

                //Filter the class only if visibility is set in TorlafenWebSetting.xml
                KeyValuePair<string, string> kvpclassInfo = FilterClassName(itm);
                // A default pair has a null key, which is how FilterClassName marks a rejected
                // class.
                if (!string.IsNullOrWhiteSpace(kvpclassInfo.Key))
                {
                    dtClassInfo.Add(kvpclassInfo.Key, kvpclassInfo.Value);
                }
            });

            return dtClassInfo;
        }

        /// <summary>
        /// Accepts a class only when its class settings exist and set ConsiderInRecentObjects, and
        /// the class can be found. It then pairs the class's table name with the stereotypes that
        /// pass the same check under their own per-stereotype settings. A rejected class gets a
        /// default pair with a null key.
        /// </summary>
        private KeyValuePair<string, string> FilterClassName(string sSrcClassNames)
        {
            KeyValuePair<string, string> dtClassInfo;
            dtClassInfo = new KeyValuePair<string, string>();
            AlfaClassSettings classSetting = ms.Solution.GetClassSettings(sSrcClassNames, false);
            if (classSetting == null || !classSetting.ConsiderInRecentObjects)
            {
                return dtClassInfo;
            }


            AlfaClass FilteredClass = ms.FindClassByName(sSrcClassNames);

            if (FilteredClass == null)
                return dtClassInfo;

            string sBOClass = FilteredClass.DBTableName;
            List<string> arrSteroTypesList = FilteredClass.Stereotypes?.GetNames();
            AlfaStrArray anSteroUpdated = new AlfaStrArray();

            arrSteroTypesList?.ForEach(item =>
            {
                AlfaClassSettings classFilteredSettings = ms.Solution.GetClassSettings(sSrcClassNames, item);

                if (classFilteredSettings == null || !classFilteredSettings.ConsiderInRecentObjects)
                {
                    return;
                }

                anSteroUpdated.Add(item);
            });

            // Joins the accepted stereotypes into a quoted, upper-cased list for an IN clause:
            // draft and final become 'DRAFT','FINAL'. When no stereotype is accepted the result is
            // an empty string, and ConstructObjectQuery then adds no stereotype filter.
            string sFinalStereotypes = anSteroUpdated?.Count > 0 ? "'" + anSteroUpdated.Aggregate((x, y) => { return (x.ToUpper() + "','" + y.ToUpper()); }) + "'" : string.Empty;

            dtClassInfo = new KeyValuePair<string, string>(sBOClass, sFinalStereotypes);

            return dtClassInfo;
        }


        /// <summary>
        /// Builds one UNION ALL statement over all tables. Each branch lists up to iRowCount
        /// objects of one table that the user visited through a listed presentation type in the
        /// period, with LastVisited as the latest such visit. The outer query keeps the iRowCount
        /// latest rows across all branches: with three tables and iRowCount 10, up to 30 rows are
        /// combined and 10 are returned.
        /// </summary>
        private string ConstructObjectQuery(Dictionary<string, string> arrClasses, int iRowCount, string sCurrentUserID, int iPeriodDays)
        {
            List<string> lstInnerClassQuery = new List<string>();
            string sLstPresentationType = "'ObjectView','ObjectCockpit','View','Wizard','WizardStep'";

            if (arrClasses == null || arrClasses.Count <= 0)
            {
                return string.Empty;
            }

            sCurrentUserID = EscapeSqlLiteral(sCurrentUserID);

            // Keys are table names, used both as the FROM target and as the literal Class value,
            // so the Class column shows the table name.
            arrClasses.DoForEach(iClassName =>
            {
                // The value is already a quoted list from FilterClassName, so it is spliced in as
                // it is.
                string sFilteredCondition = !string.IsNullOrWhiteSpace(iClassName.Value) ? " AND obj.STEREOTYPE IN (" + iClassName.Value + ") " : string.Empty;
                // SQL Server allows an ordered TOP query as a UNION member only inside a derived
                // table, hence the SELECT * ... y wrapper. The EXISTS test uses the same
                // conditions as the MAX subquery, so LastVisited is never NULL within a branch.
                string sQuery = $"SELECT * FROM (SELECT Top({iRowCount}) obj.REFSTR AS 'REFSTR', obj.NAME AS 'Object', '{iClassName.Key}' AS 'Class', " +
                    $"(SELECT MAX(aputt.START_TIME) FROM {ALFATABLE_NAME} aputt WHERE aputt.BASEOBJECT_CLASS = '{iClassName.Key}' " +
                    $"AND aputt.BASEOBJECT_ID = obj.REFSTR AND aputt.USER_ID = '{sCurrentUserID}' AND aputt.PRESENTATION_TYPE IN({sLstPresentationType}) " +
                    $"AND aputt.START_TIME > GETDATE() - {iPeriodDays}) AS 'LastVisited' FROM {iClassName.Key} obj WHERE EXISTS " +
                    $"(SELECT * FROM {ALFATABLE_NAME} aput WHERE aput.BASEOBJECT_CLASS = '{iClassName.Key}' AND aput.BASEOBJECT_ID = obj.REFSTR " +
                    $"AND aput.USER_ID = '{sCurrentUserID}' AND aput.PRESENTATION_TYPE IN({sLstPresentationType}) AND aput.START_TIME > GETDATE() - {iPeriodDays}) {sFilteredCondition} ORDER BY [LastVisited] DESC) y";

                if (_anDBDrive == AlfaDbDriverType.Oracle)
                {
                    // Each Oracle branch is put in parentheses so it can carry its own ORDER BY
                    // and FETCH NEXT inside the union.
                    sQuery = $"(SELECT obj.REFSTR AS \"REFSTR\", obj.NAME AS \"Object\", '{iClassName.Key}' AS \"Class\", " +
                             $"(SELECT MAX(aputt.START_TIME) FROM {ALFATABLE_NAME} aputt WHERE aputt.BASEOBJECT_CLASS = '{iClassName.Key}' " +
                             $"AND aputt.BASEOBJECT_ID = obj.REFSTR AND aputt.USER_ID = '{sCurrentUserID}' AND aputt.PRESENTATION_TYPE IN({sLstPresentationType}) " +
                             $"AND aputt.START_TIME > CURRENT_DATE-{iPeriodDays}) AS \"LastVisited\" FROM {iClassName.Key} obj WHERE EXISTS " +
                             $"(SELECT * FROM {ALFATABLE_NAME} aput WHERE aput.BASEOBJECT_CLASS = '{iClassName.Key}' AND aput.BASEOBJECT_ID = obj.REFSTR " +
                             $"AND aput.USER_ID = '{sCurrentUserID}' AND aput.PRESENTATION_TYPE IN({sLstPresentationType}) AND aput.START_TIME > CURRENT_DATE-{iPeriodDays}) {sFilteredCondition} ORDER BY \"LastVisited\" DESC " +
                             $"OFFSET 0 ROWS FETCH NEXT {iRowCount} ROWS ONLY)";
                }
                lstInnerClassQuery.Add(sQuery);
            });

            string objectQuery = string.Join(" UNION ALL ", lstInnerClassQuery);
            string finalQuery = $"SELECT Top({iRowCount}) * FROM ({objectQuery}) x ORDER BY [LastVisited] DESC";
            if (_anDBDrive == AlfaDbDriverType.Oracle)
            {
                finalQuery = $"SELECT * FROM ({objectQuery}) x ORDER BY \"LastVisited\" DESC OFFSET 0 ROWS FETCH NEXT {iRowCount} ROWS ONLY";
            }
            return finalQuery;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside a single-quoted literal or SQL Server
        /// alias: a'b becomes a''b. Null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string sValue) => sValue?.Replace("'", "''");

        /// <summary>
        /// Doubles double quotes for Oracle's double-quoted aliases: a"b becomes a""b.
        /// </summary>
        private static string EscapeSqlIdentifier(string sValue) => sValue?.Replace("\"", "\"\"");

        /// <summary>
        /// Doubles closing brackets for SQL Server [..] names: a]b becomes a]]b.
        /// </summary>
        private static string EscapeBracketIdentifier(string sValue) => sValue?.Replace("]", "]]");
    }
}
