/*
 * Static helpers for a model-source-based application. They read and write configuration objects
 * and query the session table for a scheme's last successful run time and its latest started
 * session ID. They also build unique or normalized database column names, add a legend of
 * repository connections to a dataset view, and run report queries. For HTTP work they issue GET
 * or POST calls at once or in batches, with responses collected in completion order through
 * Interleaved. The only shared state is the static stopwatch used by startTimer and stopTimer;
 * callers pass in the name hashtables and must reuse the same table across calls to keep names
 * unique.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers.Models;

namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// Abstract and made only of static members, so every helper is called as CommonUtils.Member.
    /// </summary>
    public abstract class CommonUtils
    {
        /// <summary>
        /// Compared case-insensitively against a show property's Type in RemoveShowIconFlag;
        /// properties of this type never set the returned flag.
        /// </summary>
        public const string ALFAPROPERTY = "Property";
        public const int COLNAME_MAXLEN_ORACLE = 30;
        /// <summary>
        /// Number of trailing characters ManipulateName fills from a fresh GUID; with a
        /// 30-character limit the result keeps 24 name characters plus 6 GUID characters.
        /// </summary>
        public const int GUIDREPLACE_LEN = 6;
        /// <summary>
        /// Length cap applied by NormalizeNameForDB when shortening and by ValidateDBColName when
        /// checking.
        /// </summary>
        public const int COLNAME_MAXLEN_32 = 32;

        /// <summary>
        /// One stopwatch shared by all callers, so only one timing can be in progress at a time;
        /// overlapping startTimer calls restart it.
        /// </summary>
        static System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();

       /// <summary>
       /// Result of GetSearchOperation, telling where the wildcard characters sat in the search
       /// text.
       /// </summary>
       public enum SearchOperationTypes
        {
            StartsWith,
            EndsWith,
            Contains
        }

        /// <summary>
        /// Getting Server Variable
        /// </summary>
        /// <param name="aMs"></param>
        /// <param name="aVarName"></param>
        /// <returns></returns>
        public static string GetServerVar(AlfaModelSource aMs, string aVarName)
        {
            return aMs.Alias.ServerOptions.ServerVars.GetValue(aVarName);
        }

        /// <summary>
        /// Getting Server Variable for config xmlobject
        /// </summary>
        /// <param name="aMs"></param>
        /// <param name="anObj"></param>
        /// <returns></returns>
        public static string ApplyServerVarsToXmlObject(AlfaModelSource aMs, AlfaXmlObject anObj)
        {
            return aMs.ApplyServerVarsTo(anObj.XmlDef, false);
        }

        /// <summary>
        /// Gets the last date on which the ADIF scheme has been executed successfully
        /// </summary>
        /// <param name="sConfigName"></param>
        /// <param name="sSchemeName"></param>
        /// <param name="sUserArgs"></param>
        /// <param name="dtTechInfoLastUpdate"></param>
        /// <param name="aMs"></param>
        /// <returns></returns>
        public static string UpdateLastRunTime(string sConfigName, string sSchemeName, DateTime dtTechInfoLastUpdate, AlfaModelSource aMs, string sUserArgs)
        {
            // Stays empty when no qualifying run exists or when any step throws, so callers only
            // need to test for an empty string.
            string sLastRunTime = string.Empty;

            try
            {
                // Retrieve last run time from session table
                DateTime dtLastRunTime = GetLastSchemeRunTime(sSchemeName, aMs, sUserArgs);

                // MinValue is what GetLastSchemeRunTime returns when the session query gives no
                // row.
                if (dtLastRunTime != DateTime.MinValue)
                {
                    // If the named configuration is not found, the null-conditional chain yields
                    // null, and the comparison below is then false, so an empty string is
                    // returned.
                    DateTime? dtTechLastUpdate = aMs.ViewManager.GetXmlObjectDef(sConfigName)?.TechInfo.TechLastUpdate;

                    // Check if the user has selected this configuration in the past and used a different variable value.
                    // (run time > tech info last update) will indicate that the value in adif session table is only relevant after selecting this configuration.
                    // Other wise don't show the value of adif session.
                    if (dtLastRunTime > dtTechLastUpdate && dtLastRunTime > dtTechInfoLastUpdate)
                    {
                        // Convert time to specify ISO 8601 standard
                        sLastRunTime = GetFormattedDateString(dtLastRunTime);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the caller receives the empty string and
                // cannot tell an error from "no run".
                FileHelper.WriteLogs(ex.Message);
            }

            return sLastRunTime;
        }

        /// <summary>
        /// Get the last time ADIF scheme has been run based on user arguments
        /// </summary>
        /// <param name="sSchemeName"></param>
        /// <param name="aMs"></param>
        /// <param name="sUserArgs"></param>
        /// <returns></returns>
        public static DateTime GetLastSchemeRunTime(string sSchemeName, AlfaModelSource aMs, string sUserArgs)
        {
            // Retrieve last successfull run time from session table
            DateTime dtLastRunTime = DateTime.MinValue;
            // The same column drives both the descending sort and the value read from the first
            // row.
            const string sFieldName = "END_TIME";
            string sScriptWhereCondition = " ";
            // Doubling single quotes keeps the values inside the SQL string literals, e.g. it's
            // becomes it''s; null stays null.
            string sSchemeNameValue = sSchemeName?.Replace("'", "''");
            string sUserArgsValue = sUserArgs?.Replace("'", "''");

            // With blank arguments the filter fragment remains a single space, so runs with any
            // arguments qualify.
            if (!string.IsNullOrWhiteSpace(sUserArgs))
            {
                sScriptWhereCondition = "and [ARGUMENTS] = '" + sUserArgsValue + "'";
            }

            // Default form: bracketed identifiers and TOP 1, the scheme name matched anywhere as a
            // substring, and the arguments matched exactly.
            string sScript = $"SELECT TOP 1 * FROM [ALFA_ADIF_SESSION] where [SCHEME_NAME] like '%{sSchemeNameValue}%' and [STATUS] like 'SUCCESS' {sScriptWhereCondition} Order by [{sFieldName}] DESC";

            // For the SQL Server driver the statement is rebuilt without brackets and with
            // OFFSET/FETCH for the single row. Arguments are compared with like, so any % or _
            // inside them acts as a wildcard.
            if (aMs.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
            {
                if (!string.IsNullOrWhiteSpace(sUserArgs))
                {
                    sScriptWhereCondition = "and ARGUMENTS like '" + sUserArgsValue + "'";
                }

                sScript = $"SELECT * FROM ALFA_ADIF_SESSION where SCHEME_NAME like '%{sSchemeNameValue}%' and STATUS like 'SUCCESS' {sScriptWhereCondition} Order by {sFieldName} DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY";
            }

            AlfaDataSet dsSession = aMs.GetDataSetSql(sScript);

            // A null dataset or zero rows leaves the MinValue sentinel in place.
            if (dsSession?.Count > 0)
            {
                // Row 0 is the newest successful run because of the descending END_TIME order.
                dtLastRunTime = dsSession.GetDate(0, sFieldName);
            }

            return dtLastRunTime;
        }

        /// <summary>
        /// Conversion to a specify time format
        /// </summary>
        /// <param name="dtInput"></param>
        /// <returns></returns>
        public static string GetFormattedDateString(DateTime dtInput)
        {
            // Convert time to specify ISO 8601 standard
            string sDateTimeFormat = "{0:s}Z";

            // Rebuilding with Kind Utc drops milliseconds and labels the stored wall-clock value
            // as UTC without converting it; a time part of 14:05:09.750 is written as
            // ...T14:05:09Z.
            var objDateTime = new DateTime(dtInput.Year, dtInput.Month, dtInput.Day, dtInput.Hour, dtInput.Minute, dtInput.Second, DateTimeKind.Utc);

            // The "s" pattern gives yyyy-MM-ddTHH:mm:ss, and the Z is appended as literal text.
            return string.Format(sDateTimeFormat, objDateTime);
        }

        /// <summary>
        ///  Retrieve the latest running ADIF session ID
        /// </summary>
        /// <param name="sSchemeName"></param>
        /// <param name="aMs"></param>
        /// <param name="sUserArgs"></param>
        /// <returns></returns>
        public static string GetADIFSessionID(string sSchemeName, AlfaModelSource aMs, string sUserArgs)
        {
            // Empty when no started session matches or when the query throws.
            string sSessionID = string.Empty;

            try
            {
                string sScriptWhereCondition = " ";
                string sSchemeNameValue = sSchemeName?.Replace("'", "''");
                string sUserArgsValue = sUserArgs?.Replace("'", "''");

                if (!string.IsNullOrWhiteSpace(sUserArgs))
                {
                    sScriptWhereCondition = "and [ARGUMENTS] = '" + sUserArgsValue + "'";
                }

                // Same query shape as GetLastSchemeRunTime, but it keeps rows with STARTED status
                // and takes the newest by START_TIME.
                string sScript = $"SELECT TOP 1 * FROM [ALFA_ADIF_SESSION] where [SCHEME_NAME] like '%{sSchemeNameValue}%' and [STATUS] like 'STARTED' {sScriptWhereCondition} Order by [START_TIME] DESC";

                if (aMs.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    if (!string.IsNullOrWhiteSpace(sUserArgs))
                    {
                        sScriptWhereCondition = "and ARGUMENTS like '" + sUserArgsValue + "'";
                    }

                    sScript = $"SELECT * FROM ALFA_ADIF_SESSION where SCHEME_NAME like '%{sSchemeNameValue}%' and STATUS like 'STARTED' {sScriptWhereCondition} Order by START_TIME DESC OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY";
                }

                var sessionDataset = aMs.GetDataSetSql(sScript);

                if (sessionDataset?.Count > 0)
                {
                    // Reads SESSION_ID from the newest started row.
                    sSessionID = sessionDataset.GetString(0, "SESSION_ID");
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.Message);
            }

            return sSessionID;
        }

        public static AlfaAccessibility GetAccessibility(IAlfaContext oCntx)
        {
            if (oCntx.ModelSource.ExpandManager == null || oCntx.ModelSource.ExpandManager.IsExpand)
            {
                return AlfaAccessibility.Public;
            }

            //Once dev license some columns are being computed.
            //But it hassle simulation in design time in business admin, hence not returning developer.
            return AlfaAccessibility.Public;
        }

        public static AlfaXmlObject GetXmlObject(IAlfaContext oCntx, string sXmlObjectName)
        {
            return oCntx.ModelSource.ViewManager.GetXmlObjectDef(sXmlObjectName);
        }

        /// <summary>
        /// A web model source reads the object straight from the database under the "XmlObject"
        /// type, not from the loaded definitions. The as cast yields null if the stored object is
        /// of another type. Other sources return the in-memory definition.
        /// </summary>
        public static AlfaXmlObject ReadXmlObjectFromDB(IAlfaContext oCntx, string sXmlObjectName)
        {
            AlfaXmlObject xmlObject = null;

            if (oCntx.ModelSource is AlfaWebModelSource webModelSource)
            {
                xmlObject = oCntx.ModelSource.ViewManager.ReadObjectFromDatabase(webModelSource, sXmlObjectName, "XmlObject") as AlfaXmlObject;
            }
            else
            {
                xmlObject = oCntx.ModelSource.ViewManager.GetXmlObjectDef(sXmlObjectName);
            }

            return xmlObject;
        }

        /// <summary>
        /// A web model source saves the single object and can then replace the copy held in the
        /// shared collection. Other sources register the change first and then save, so the saved
        /// state includes it.
        /// </summary>
        public static void SaveXmlObjectToDB(IAlfaContext oCntx, AlfaXmlObject xmlObj, bool bReplaceInSharedMM)
        {
            if (oCntx.ModelSource is AlfaWebModelSource webModelSource)
            {
                webModelSource.ViewManager.SaveIntoDatabase(xmlObj, webModelSource);

                if (bReplaceInSharedMM)
                {
                    // The find, remove and add run under a lock on the collection, so other code
                    // locking the same collection never sees the object absent between remove and
                    // add.
                    lock (webModelSource.ViewManager.XmlObjects)
                    {
                        AlfaXmlObject existingObj = webModelSource.ViewManager.XmlObjects.FindByName(xmlObj.Name);
                        if (existingObj != null)
                        {
                            webModelSource.ViewManager.XmlObjects.Remove(existingObj);
                        }

                        // Added whether or not an older copy was found, so afterwards the
                        // collection holds exactly this instance under the name.
                        webModelSource.ViewManager.XmlObjects.Add(xmlObj);
                    }
                }
            }
            else
            {
                oCntx.ModelSource.ViewManager.ChangeObject(xmlObj);
                oCntx.ModelSource.ViewManager.SaveIntoDatabase();
            }
        }

        /// <summary>
        /// Names within the limit are returned unchanged. Longer names get a random GUID tail until
        /// the result differs from every name already issued. Each original name is recorded as a
        /// key; passing the same original name twice makes Hashtable.Add throw.
        /// </summary>
        public static string GetTruncatedColumnName(int iMaxLength, Hashtable hash, string aName)
        {
            string sTruncatedName = aName;

            if (aName.Length > iMaxLength)
            {
                sTruncatedName = ManipulateName(iMaxLength, aName);

                // ContainsValue checks previously issued results, so two long names sharing their
                // first characters still get different tails.
                while (hash.ContainsValue(sTruncatedName))
                {
                    sTruncatedName = ManipulateName(iMaxLength, aName);
                }
            }

            // Short names are recorded too, so a later truncated name cannot equal one of them.
            hash.Add(aName, sTruncatedName);
            return sTruncatedName;
        }

        private static string ManipulateName(int iMaxLength, string aName)
        {
            // Keeps iMaxLength minus GUIDREPLACE_LEN leading characters; with a limit of 32 that
            // is 26 characters plus 6 from the GUID, giving exactly 32. The limit must be at least
            // GUIDREPLACE_LEN for Substring to succeed.
            string sNamePart = aName.Substring(0, iMaxLength - GUIDREPLACE_LEN);
            string sGuid = AlfaGuid.New();
            return sNamePart + sGuid.Substring(0, GUIDREPLACE_LEN);
        }


        /// <summary>
        /// To remove ShowAsIcon flag for the Non-User query since saving Non-User query to DB will lead formation of shape images.
        /// But we need the result as data which need to carry out XSLT transformation in WEB 
        /// instead of formation of shape images for which processing time will be high
        /// </summary>
        /// <param name="oCntx"></param>
        /// <param name="oInAlfaReport"></param>
        /// <returns></returns>
        public static (bool bFlag, AlfaReport oUpdatedAlfaReport) RemoveShowIconFlag(IAlfaContext oCntx, AlfaReport oInAlfaReport)
        {
            // Parses the report query, clears ShowAsIcon on every show property, and sets the flag
            // if any non-Property column had it. The same report instance is returned, with its
            // text rewritten only when the flag is set.
            bool bFlag = false;
            AlfaSqlQuery query = AlfaSqlParser.GetParser(oInAlfaReport.Query, oCntx.ModelSource).CreateQuery(oInAlfaReport.Query);
            for (int iIndex = 0; iIndex < query.ShowProperties.Count; iIndex++)
            {
                if (query.ShowProperties[iIndex].ShowAsIcon && !string.Equals(query.ShowProperties[iIndex].Type, ALFAPROPERTY, StringComparison.OrdinalIgnoreCase))
                {
                    bFlag = true;
                }

                // Cleared for every column, but the change reaches the report only through the
                // regenerated text below; icons only on Property columns therefore leave the
                // report untouched.
                query.ShowProperties[iIndex].ShowAsIcon = false;
            }

            if (bFlag)
            {
                // Both NativeSql and Query receive the regenerated text so they stay identical.
                string sNonUserQuery = query.GetBriritorText();
                oInAlfaReport.NativeSql = sNonUserQuery;
                oInAlfaReport.Query = sNonUserQuery;
            }

            return (bFlag, oInAlfaReport);
        }

        /// <summary>
        /// NoInlining keeps this method as its own frame, so frame 1 is the real caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethodName()
        {
            // Frame 1 skips this method itself; the trailing " : " lets the result serve directly
            // as a log prefix.
            return new StackTrace(new StackFrame(1)).GetFrame(0).GetMethod().Name + " : ";
        }

        /// <summary>
        /// Returns at once for a null dataset or one that already has a legend, so repeated calls
        /// add no second legend. Otherwise it reads Name, Color and ForeColor from four connection
        /// tables and adds one captioned rectangle per connection that has a color.
        /// </summary>
        public static void CreateLegend(IAlfaContext Cntx, ref AlfaPresentationDataSet anObject)
        {
            if (anObject == null || anObject.Legend != null)
            {
                return;
            }

            List<AlfaLegend> lstLegend = new();

            // First of four identical blocks; only the table name and the Type text differ between
            // them.
            AlfaSql sql = new AlfaSql("APIGateway_DBConnection", "Name,Color,ForeColor");
            AlfaDataSet ds = Cntx.ModelSource.GetDataSet(sql);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int iIndex = 0; iIndex < ds.Count; iIndex++)
                {
                    AlfaLegend oLegend = new AlfaLegend();
                    oLegend.Color = ds.GetString(iIndex, "Color");
                    // Rows with a blank Color are skipped entirely, because the color is needed to
                    // draw the rectangle.
                    if (!string.IsNullOrWhiteSpace(oLegend.Color))
                    {
                        oLegend.DatabaseConnName = ds.GetString(iIndex, "Name");
                        oLegend.ForeColor = ds.GetString(iIndex, "ForeColor");
                        oLegend.Type = "API Gateway";

                        lstLegend.Add(oLegend);
                    }
                }
            }

            sql = new AlfaSql("APIPortal_DBConnection", "Name,Color,ForeColor");
            ds = Cntx.ModelSource.GetDataSet(sql);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int iIndex = 0; iIndex < ds.Count; iIndex++)
                {
                    AlfaLegend oLegend = new AlfaLegend();
                    oLegend.Color = ds.GetString(iIndex, "Color");
                    if (!string.IsNullOrWhiteSpace(oLegend.Color))
                    {
                        oLegend.DatabaseConnName = ds.GetString(iIndex, "Name");
                        oLegend.ForeColor = ds.GetString(iIndex, "ForeColor");
                        oLegend.Type = "API Portal";

                        lstLegend.Add(oLegend);
                    }
                }
            }

            sql = new AlfaSql("CentraSite_DBConnection", "Name,Color,ForeColor");
            ds = Cntx.ModelSource.GetDataSet(sql);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int iIndex = 0; iIndex < ds.Count; iIndex++)
                {
                    AlfaLegend oLegend = new AlfaLegend();
                    oLegend.Color = ds.GetString(iIndex, "Color");
                    if (!string.IsNullOrWhiteSpace(oLegend.Color))
                    {
                        oLegend.DatabaseConnName = ds.GetString(iIndex, "Name");
                        oLegend.ForeColor = ds.GetString(iIndex, "ForeColor");
                        oLegend.Type = "CentraSite";

                        lstLegend.Add(oLegend);
                    }
                }
            }

            sql = new AlfaSql("Apigee_DBConnection", "Name,Color,ForeColor");
            ds = Cntx.ModelSource.GetDataSet(sql);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int iIndex = 0; iIndex < ds.Count; iIndex++)
                {
                    AlfaLegend oLegend = new AlfaLegend();
                    oLegend.Color = ds.GetString(iIndex, "Color");
                    if (!string.IsNullOrWhiteSpace(oLegend.Color))
                    {
                        oLegend.DatabaseConnName = ds.GetString(iIndex, "Name");
                        oLegend.ForeColor = ds.GetString(iIndex, "ForeColor");
                        oLegend.Type = "Apigee";

                        lstLegend.Add(oLegend);
                    }
                }
            }

            // The legend and its group are created even when no rows qualified, leaving an empty
            // group.
            AlfaPOLegend leg = anObject.CreateLegend();
            string name = "Operational Repository";
            AlfaPOLegendGroup alfaLegendGroup = leg.CreateGroup(name.Translate());
            foreach (var legend in lstLegend)
            {
                string legendName = legend.DatabaseConnName.Translate();
                string caption = legend.Type + ": " + legendName;

                // The caption reads "Type: name" with the translated connection name. The fill is
                // parsed from the HTML color text, the border is black, and the caption text color
                // comes from ForeColor.
                alfaLegendGroup.CreateRectangleWithCaption(caption, legendName, ColorTranslator.FromHtml(legend.Color), Color.Black).CaptionForeColor = ColorTranslator.FromHtml(legend.ForeColor);
            }
        }

        public static string ByteToBase64(byte[] imageBytes)
        {
            // Null input returns null, not an empty string.
            if (imageBytes == null)
            {
                return null;
            }
            return Convert.ToBase64String(imageBytes);
        }

        public static AlfaStrArray GetCurrentScalarPreviewProperties(IAlfaContext aCntx, string aClassAndStereotypeName)
        {
            // Receives the stereotype part from ParseClassName, which is not used afterwards.
            string ANull = "";
            string aSolClassName = AlfaClass.ParseClassName(aClassAndStereotypeName, ref ANull);
            AlfaStrArray result = new AlfaStrArray();
            // The class's preview properties arrive as one comma-separated string and are split
            // here.
            AlfaStrArray previewProps = new AlfaStrArray(
                aCntx.ModelSource.Solution.GetClassPreviewProperties(aClassAndStereotypeName), ',');

            for (int i = 0; i < previewProps.Count; i++)
            {
                AlfaProperty aProp =
                    aCntx.FindProperty(aSolClassName, previewProps[i]);

                // Names that resolve to no property, or to a non-simple one, are skipped; the kept
                // names stay in their configured order.
                if (!(aProp?.IsSimple() ?? false))
                    continue;

                result.Add(aProp.Name);
            }

            return result;
        }

        /// <summary>
        /// Prefixes an apostrophe when the first character is =, @, + or -, so spreadsheet programs
        /// show the value as text, not a formula; "=SUM(A1)" becomes "'=SUM(A1)". Only the first
        /// character is checked, so " =x" is unchanged.
        /// </summary>
        public static string SanitizeString(string stringValue)
        {
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                switch (stringValue[0])
                {
                    case '=':
                    case '@':
                    case '+':
                    case '-':
                        {
                            stringValue = "'" + stringValue;
                            break;
                        }
                }
            }
            return stringValue;
        }

        public static AlfaDataSet GetUserProfileDataSet(IAlfaContext aCntx, AlfaReference userRef)
        {
            // The user read here must exist; its ExecutableProfiles may be null.
            AlfaUserProfileInfoArray profileInfos = aCntx.ModelSource.UserManager.ReadUser(userRef).ExecutableProfiles;

            AlfaStrArray columns = new AlfaStrArray();
            columns.Add("Name");

            AlfaDataSet aLinkedDs = new AlfaDataSet(columns);

            // With no profiles the dataset has its Name column but no rows. Otherwise the row
            // count is the profile count plus one, with the blank row first.
            if (profileInfos == null)
                return aLinkedDs;

            //adding empty on top
            aLinkedDs.AddEmptyRow();
            foreach (var profileInfo in profileInfos)
            {
                AlfaDataSetRow role = aLinkedDs.AddEmptyRow();
                role[0].Set(profileInfo.Name);
                // The reference lets a selected row be mapped back to its profile.
                role.Reference =
                    profileInfo.Reference;
            }

            return aLinkedDs;
        }

        /// <summary>
        /// "*abc*" or "%abc%" gives Contains, "*abc" gives EndsWith, "abc*" gives StartsWith, and
        /// plain "abc" gives Contains. A mixed form like "*abc%" falls to EndsWith, and a lone "*"
        /// gives Contains. Wildcards are not removed, and null input throws.
        /// </summary>
        public static SearchOperationTypes GetSearchOperation(string searchString)
        {
            if ((searchString.StartsWith("*") && searchString.EndsWith("*")) ||
                (searchString.StartsWith("%") && searchString.EndsWith("%")))
            {
                return SearchOperationTypes.Contains;
            }
            if (searchString.StartsWith("*") || searchString.StartsWith("%"))
            {
                return SearchOperationTypes.EndsWith;
            }
            if (searchString.EndsWith("*") || searchString.EndsWith("%"))
            {
                return SearchOperationTypes.StartsWith;
            }
            return SearchOperationTypes.Contains;
        }

        /// <summary>
        /// Does nothing for a dataset with no rows. Otherwise it assigns row IDs and then gives
        /// every row, nested ones included, a reference under the named class or under "CntxDummy"
        /// when no class is given.
        /// </summary>
        public static void CreateDummyRowReference(IAlfaContext aCntx, AlfaDataSet ds, string className = null)
        {
            if (ds.Rows == null || ds.Rows.Count == 0)
                return;

            ds.GenerateRowID();

            SetRowRef(string.IsNullOrWhiteSpace(className) ? aCntx.GetClassId("CntxDummy") : aCntx.GetClassId(className), ds.Rows);
        }

        private static void SetRowRef(int classId, AlfaDataSetRowArray rows)
        {
            foreach (AlfaDataSetRow row in rows)
            {
                // The object ID is the negated row ID, e.g. row 5 becomes -5, and every level
                // shares the same class ID.
                row.Reference = new AlfaReference(classId, -row.RowID);

                if (row.Rows != null && row.Rows.Count > 0)
                    SetRowRef(classId, row.Rows);
            }
        }

        /// <summary>
        /// Returns the largest Level found in any row at any nesting depth, or 0 when there are no
        /// rows; with set it also stores the value in the dataset's TreeLevel.
        /// </summary>
        public static int FindDataSetDepth(AlfaDataSet ds, bool set = false)
        {
            int depth = 0;

            if (ds.Rows != null && ds.Rows.Count > 0)
                FindDepth(ds.Rows, ref depth);

            if (set)
                ds.Info.TreeLevel = depth;

            return depth;
        }

        private static void FindDepth(AlfaDataSetRowArray rows, ref int depth)
        {
            foreach (AlfaDataSetRow row in rows)
            {
                if (row.Level > depth)
                    depth = row.Level;

                if (row.Rows != null && row.Rows.Count > 0)
                    FindDepth(row.Rows, ref depth);
            }
        }


        /// <summary>
        /// A running watch is stopped and reset first, so the time from an unfinished earlier
        /// measurement is discarded.
        /// </summary>
        public static void startTimer()
        {
            if (stopWatch.IsRunning)
            {
                stopWatch.Stop();
                stopWatch.Reset();
            }
            stopWatch.Start();
        }

        public static void stopTimer(string data = "")
        {
            // Stopped before reading Elapsed, so the file write below is not counted in the
            // reported time.
            stopWatch.Stop();
            // Get the elapsed time as a TimeSpan value.
            TimeSpan ts = stopWatch.Elapsed;
            try
            {
                // Appends to a fixed file path; any I/O error is swallowed so timing never breaks
                // the caller.
                using (FileStream fs = new FileStream(@"c:\trace.log", FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        // The format shows hours, minutes, seconds and milliseconds; 1.5 seconds
                        // prints as 00:00:01.500, and whole days are not shown.
                        writer.WriteLine(data + " Execution time:" + ts.ToString(@"hh\:mm\:ss\.fff"));
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Reset in finally, so the next measurement starts from zero even when writing
                // failed.
                stopWatch.Reset();
            }
        }

        /// <summary>
        /// Appends one line to the same fixed trace file as stopTimer, and ignores any failure.
        /// </summary>
        public static void writeText(string data)
        {
            try
            {
                using (FileStream fs = new FileStream(@"c:\trace.log", FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        writer.WriteLine(data);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On start it returns true only when this call opened the transaction, and false when one
        /// was already active; the caller should end the transaction only after a true. Ending
        /// always commits and returns true.
        /// </summary>
        public static bool UpdateInMemoryTransaction(IAlfaContext aCntx, bool bStart)
        {
            if (bStart)
            {
                if (aCntx.ModelSource.GetActiveTransaction() == null)
                {
                    aCntx.StartTransaction();
                    return true;
                }

                return false;
            }

            aCntx.EndTransaction(true);
            return true;
        }

        /// <summary>
        /// Unlike UpdateInMemoryTransaction, this starts or ends a transaction without checking for
        /// an active one.
        /// </summary>
        public static void UpdateTransaction(IAlfaContext aCntx, bool bStart)
        {
            if (bStart)
                aCntx.StartTransaction();
            else
                aCntx.EndTransaction(true);
        }

        public static void ShowProcessingMessage(IAlfaContext aCntx,
            string aControl,
            string aMessage,
            IAlfaView aView,
            MessageType msgType)
        {
            // The explicit cast throws if the found control is not a PrideRen.AlfaControl; only a
            // missing control returns quietly.
            PrideRen.AlfaControl control =
                (PrideRen.AlfaControl)aView.FindControl(aControl);

            if (control == null)
                return;

            // A blank message replaces the control content with an empty page, which clears any
            // earlier message.
            if (string.IsNullOrWhiteSpace(aMessage))
            {
                control.HtmlSource = "<html><body></body></html>";
                return;
            }

            // Encoding comes before the line-break replacement so the inserted <br/> tags are not
            // escaped. "\r\n" is replaced before "\n" so a CRLF gives one break without a stray
            // carriage return.
            aMessage = AlfaHtmlUtility.EncodeStr(aMessage);
            aMessage = aMessage.Replace("\r\n", "<br/>").Replace("\n", "<br/>");

            string sMsg = @"<li style=""list-style:none;padding:5px"">" + aMessage + "</li>";

            control.HtmlSource = @"<html><body><span>" + sMsg + @"</span></body></html>";
        }

        public static AlfaDataSet GetReportsByCatogory(IAlfaContext aCntx, MMUseCaseManager.UseCases useCase, MMUseCaseManager.Scopes scope)
        {

            AlfaStrArray categories = MMUseCaseManager.GetCategories(aCntx.ModelSource, useCase, scope);
            // Each category is quoted with its apostrophes doubled. An empty category list yields
            // '' and so matches only an empty category.
            string strCategories = "'" + string.Join("','", categories.Select(category => category?.Replace("'", "''"))) + "'";
            AlfaSql sqlReports = new AlfaSql("ALFA_REPORT", "CAPTION", "CAPTION");
            sqlReports.Where = "CATEGORY IN (" + strCategories + ")";
            AlfaDataSet dsReports = aCntx.GetDataSet(sqlReports);
            // Inserts a row at index 0, ahead of the reports sorted by caption.
            dsReports.InsertRow(0);

            return dsReports;
        }

        /// <summary>
        /// Return the DataSet for given query dynamically
        /// </summary>
        /// <param name="aReport"></param>
        /// <param name="anObject"></param>
        /// <param name="aQueryStr"></param>
        /// <param name="aSetRowReference"></param>
        /// <param name="anArtefactRef"></param>
        /// <param name="aContextRef"></param>
        /// <param name="aContext"></param>
        /// <returns></returns>
        public static AlfaDataSet GetReportDataSet(AlfaReport aReport, AlfaPresentationObject anObject, string aQueryStr, bool aSetRowReference,
            AlfaReference anArtefactRef, AlfaReference aContextRef, IAlfaContext aContext)
        {

            // Returns null for a null query or one made only of carriage returns, line feeds, tabs
            // and spaces.
            if (aQueryStr == null)
            {
                return null;
            }
            string sQuery = aQueryStr.TrimStart('\r', '\n', '\t', ' ');

            //query is empty
            if (sQuery == string.Empty)
            {
                return null;
            }

            AlfaModelSource aMs = aContext.ModelSource;
            AlfaDataSet ds = null;

            if (anObject != null)
            {
                // With a presentation object the executor runs the trimmed query against it; row
                // stereotypes are filled only when the query text calls for them.
                ds = GetCustomReportExecutor(aReport, aSetRowReference, aMs).ExecuteQuery(anObject, sQuery, string.Empty, anArtefactRef, aContextRef);

                if (CommonUtil.RequireRowStereotypes(sQuery))
                    CommonUtil.SetRowStereotypes(aMs, ds);
            }
            else
            {
                // Without a presentation object, parameters are substituted first. The query then
                // runs as a Briritor query or as a native query, depending on what the parser
                // detects.
                sQuery = AlfaSql.GetParametrizedSql(aMs, sQuery, anArtefactRef, aContextRef);

                if (AlfaSqlParser.IsAQL(sQuery))
                    ds = GetCustomReportExecutor(aReport, aSetRowReference, aMs).GetDataSetByBriritorQuery(sQuery);
                else
                    ds = GetCustomReportExecutor(aReport, aSetRowReference, aMs).GetDataSetByNativeQuery(sQuery, new NameValueCollection());
            }

            return ds;
        }

        //Is being used to retrieve the report result from different location report DB, file, empty.
        private static CustomReportExecutor GetCustomReportExecutor(AlfaReport aReport, bool bSetRowReference, AlfaModelSource aMs)
        {
            CustomReportExecutor aReportExecutor = new CustomReportExecutor(aMs, AlfaDbRestrictedUserType.Report, aReport);
            aReportExecutor.AutoWildCard = aMs.SearchManager.AutoWildCard;
            aReportExecutor.SetRowReference = bSetRowReference;

            return aReportExecutor;
        }

        /// <summary>
        /// Checks every control at one level before descending, then searches each child list in
        /// order. It returns the first Presentation control with DataSet subtype, or null when none
        /// exists anywhere.
        /// </summary>
        public static AlfaControlDef GetRootControlDef(AlfaControlDefArray aControls)
        {
            AlfaControlDef rootCtrl = aControls
                .Cast<AlfaControlDef>()
                .FirstOrDefault(ctrl => ctrl.Type == "Presentation" && ctrl.SubType == "DataSet");

            if (rootCtrl != null)
                return rootCtrl;

            foreach (AlfaControlDefArray children in aControls.Cast<AlfaControlDef>().Select(c => c.Controls))
            {
                rootCtrl = GetRootControlDef(children);

                if (rootCtrl != null)
                    return rootCtrl;
            }
            return null;
        }

        public static AlfaDataSet GetADIFSchemes(IAlfaContext aCntx, string tag, MMUseCaseManager.UseCases useCase, MMUseCaseManager.Scopes scope)
        {
            AlfaStrArray categories = MMUseCaseManager.GetCategories(aCntx.ModelSource, useCase, scope);
            // Scheme definitions are read once and matched by name against each row of the scheme
            // table.
            ADIF_SchemeArray metaObjects = ADIF_SchemeManager.ReadFromDatabase(aCntx);
            AlfaSql schemeSql = new AlfaSql("ALFA_ADIF_SCHEME", "NAME", "");
            AlfaDataSet schemesDs = aCntx.GetDataSet(schemeSql);
            for (int i = 0; i < schemesDs.Count; i++)
            {
                ADIF_Scheme curObj = metaObjects.FindByName(schemesDs.GetString(i, "NAME"));
                // A row is dropped when it has no definition, is hidden, has Default UI behaviour,
                // has a category outside the use case's categories, or has an XML tag other than
                // the one given.
                if (curObj == null || curObj.Visibility == Visibility.Hidden || curObj.AlfaUIBehaviour == AlfaUIBehaviourTypes.Default || categories.Contains(curObj.Category) == false || curObj.OBJXMLTAG.Equals(tag) == false)
                {
                    // The post-decrement keeps i on the row that moved into the removed row's
                    // slot, so no row is skipped.
                    schemesDs.Rows.RemoveAt(i--);
                }
            }

            return schemesDs;
        }

        /// <summary>
        /// Deletes every file and, recursively, every subfolder, but keeps the directory itself; a
        /// missing directory makes GetFiles throw.
        /// </summary>
        public static void DeleteAll(string directoryPath)
        {
            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            foreach (FileInfo file in directory.GetFiles()) file.Delete();
            foreach (DirectoryInfo subDirectory in directory.GetDirectories()) subDirectory.Delete(true);
        }

        /// <summary>
        /// Runs tasks asynchronously and returns them in the order they are completed.
        /// https://stackoverflow.com/questions/33643529/calling-await-multiple-times-on-a-task
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tasks"></param>
        /// <returns></returns>
        public static Task<Task<T>>[] Interleaved<T>(IEnumerable<Task<T>> tasks)
        {
            // Materialized once so a lazy sequence is not enumerated again, which would start new
            // tasks.
            var inputTasks = tasks.ToList();

            var buckets = new TaskCompletionSource<Task<T>>[inputTasks.Count];
            var results = new Task<Task<T>>[buckets.Length];
            for (int i = 0; i < buckets.Length; i++)
            {
                buckets[i] = new TaskCompletionSource<Task<T>>();
                results[i] = buckets[i].Task;
            }

            // Starts at -1 so the first Interlocked.Increment gives bucket 0. Each completion
            // claims the next bucket atomically, so result k completes with the k-th task to
            // finish.
            int nextTaskIndex = -1;
            Action<Task<T>> continuation = completed =>
            {
                var bucket = buckets[Interlocked.Increment(ref nextTaskIndex)];
                bucket.TrySetResult(completed);
            };

            // ExecuteSynchronously runs the continuation on the completing thread. The original
            // task is handed over, so its fault or cancellation surfaces when the inner task is
            // awaited.
            foreach (var inputTask in inputTasks)
                inputTask.ContinueWith(continuation, CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

            return results;
        }


        /// <summary>
        /// ToList starts every request at once. Responses are appended in completion order, not URL
        /// order, and the first failing request throws from its await.
        /// </summary>
        public static async Task<List<HttpResponseMessage>> ParallelRequest(AlfaRestClient alfaRestClient, List<string> apiUrls)
        {
            var responses = new List<HttpResponseMessage>();
            //now execute the requests in parallel
            var getTasks = apiUrls.Select(x => alfaRestClient.GetAsync(x)).ToList();
            foreach (var task in CommonUtils.Interleaved(getTasks))
            {
                // The outer await yields the next finished task; the inner await takes its
                // response or rethrows its error.
                var result = await (await task.ConfigureAwait(false)).ConfigureAwait(false);
                responses.Add(result);
            }
            return responses;
        }

        public static async Task<List<AlfaResponseMap>> ParallelRequest(AlfaRestClient alfaRestClient, List<AlfaMap> apiUrls)
        {
            var responses = new List<AlfaResponseMap>();
            //now execute the requests in parallel
            var getTasks = apiUrls.Select(async x => new AlfaResponseMap()
            {
                Key = x.Key,
                Response = await alfaRestClient.GetAsync(x.Url).ConfigureAwait(false)
            }).ToList();
            foreach (var task in CommonUtils.Interleaved(getTasks))
            {
                var result = await (await task.ConfigureAwait(false)).ConfigureAwait(false);
                responses.Add(result);
            }
            return responses;
        }

        public static async Task<List<AlfaResponseMap>> ParallelBatchRequest(AlfaRestClient alfaRestClient, List<AlfaMap> apiUrls, int batchSize)
        {
            //calculate the number of batches
            int numberOfBatches = (int)Math.Ceiling((double)apiUrls.Count / batchSize);

            var responses = new List<AlfaResponseMap>();

            //now iterate through the batches
            for (int i = 0; i < numberOfBatches; i++)
            {
                //get the items for the current batch
                var currentBatch = apiUrls.Skip(i * batchSize).Take(batchSize);
                var tasks = currentBatch.Select(async x => new AlfaResponseMap()
                {
                    Key = x.Key,
                    Response = await alfaRestClient.GetAsync(x.Url).ConfigureAwait(false)
                }).ToList();
                // Every response of a batch is awaited before the next batch starts, so at most
                // batchSize requests are in flight.
                foreach (var task in CommonUtils.Interleaved(tasks))
                {
                    var result = await (await task.ConfigureAwait(false)).ConfigureAwait(false);
                    responses.Add(result);
                }
            }

            return responses;
        }

        public static async Task<List<HttpResponseMessage>> ParallelBatchRequest(AlfaRestClient alfaRestClient, List<string> apiUrls, int batchSize)
        {
           
            //calculate the number of batches
            int numberOfBatches = (int) Math.Ceiling((double) apiUrls.Count / batchSize);

            var responses = new List<HttpResponseMessage>();

            //now iterate through the batches
            for (int i = 0; i < numberOfBatches; i++)
            {
                //get the items for the current batch
                var currentBatch = apiUrls.Skip(i * batchSize).Take(batchSize);
                var tasks = currentBatch.Select(x => alfaRestClient.GetAsync(x)).ToList();

                foreach (var task in CommonUtils.Interleaved(tasks))
                {
                    var result = await (await task.ConfigureAwait(false)).ConfigureAwait(false);
                    responses.Add(result);
                }
            }
            
            return responses;
        }


        /// <summary>
        /// All requests go through one client whose Url and parameters change per content, so the
        /// requests start one after another and are then awaited together.
        /// </summary>
        public static async Task<List<HttpResponseMessage>> ParallelRequest(AlfaRestClient alfaRestClient, List<PostContent> postContents)
        {
            var tasks = new List<Task<HttpResponseMessage>>();
            var responses = new List<HttpResponseMessage>();
            foreach (var content in postContents)
            {
                // Url and parameters are set on the single shared client before each GetAsync.
                // Each request is formed from the client state at the moment of its call, so the
                // content's parameters are removed again before the next content is set.
                alfaRestClient.Url = content.url;
                foreach (var param in content.Parameters)
                {
                    alfaRestClient.AddParameter(param);
                }
                tasks.Add(alfaRestClient.GetAsync());
                foreach (var param in content.Parameters)
                {
                    alfaRestClient.Parameters.Remove(param);
                }
                
            }
            
            foreach (var task in CommonUtils.Interleaved(tasks))
            {
                var result = await (await task.ConfigureAwait(false)).ConfigureAwait(false);
                responses.Add(result);
            }
            return responses;
        }

        public static async Task<List<HttpResponseMessage>> ParallelBatchRequest(AlfaRestClient alfaRestClient, List<PostContent> postContents, int batchSize)
        {
            var tasks = new List<Task<HttpResponseMessage>>();
            //calculate the number of batches
            int numberOfBatches = (int)Math.Ceiling((double)postContents.Count / batchSize);

            var responses = new List<HttpResponseMessage>();

            //now iterate through the batches
            for (int i = 0; i < numberOfBatches; i++)
            {
                // The previous batch has been fully awaited, so its tasks are cleared before this
                // batch's tasks are added.
                tasks.Clear();

                //get the items for the current batch
                var currentBatch = postContents.Skip(i * batchSize).Take(batchSize);

                foreach (var content in currentBatch)
                {
                    alfaRestClient.Url = content.url;
                    foreach (var param in content.Parameters)
                    {
                        alfaRestClient.AddParameter(param);
                    }
                    tasks.Add(alfaRestClient.GetAsync());
                    foreach (var param in content.Parameters)
                    {
                        alfaRestClient.Parameters.Remove(param);
                    }
                }
                
                foreach (var task in CommonUtils.Interleaved(tasks))
                {
                    var result = await (await task.ConfigureAwait(false)).ConfigureAwait(false);
                    responses.Add(result);
                }
            }

            return responses;
        }

        /// <summary>
        /// Sets the shared client's Url and adds each content's parameters before every PostAsync,
        /// then awaits all posts in completion order.
        /// </summary>
        public static async Task<List<HttpResponseMessage>> ParallelPostRequest(AlfaRestClient alfaRestClient, List<PostContent> postContents)
        {
            var tasks = new List<Task<HttpResponseMessage>>();
            var responses = new List<HttpResponseMessage>();
            foreach (var content in postContents)
            {
                alfaRestClient.Url = content.url;
                foreach (var param in content.Parameters)
                {
                    alfaRestClient.AddParameter(param);
                }
                tasks.Add(alfaRestClient.PostAsync());
            }
            
            foreach (var task in CommonUtils.Interleaved(tasks))
            {
                var result = await (await task.ConfigureAwait(false)).ConfigureAwait(false);
                responses.Add(result);
            }
            return responses;
        }

        public static async Task<List<HttpResponseMessage>> ParallelBatchPostRequest(AlfaRestClient alfaRestClient, List<PostContent> postContents, int batchSize)
        {
            var tasks = new List<Task<HttpResponseMessage>>();
            //calculate the number of batches
            int numberOfBatches = (int)Math.Ceiling((double)postContents.Count / batchSize);

            var responses = new List<HttpResponseMessage>();

            //now iterate through the batches
            for (int i = 0; i < numberOfBatches; i++)
            {
                // Cleared per batch, so only this batch's posts are interleaved and awaited here.
                tasks.Clear();

                //get the items for the current batch
                var currentBatch = postContents.Skip(i * batchSize).Take(batchSize);

                foreach (var content in currentBatch)
                {
                    alfaRestClient.Url = content.url;
                    foreach (var param in content.Parameters)
                    {
                        alfaRestClient.AddParameter(param);
                    }
                    tasks.Add(alfaRestClient.PostAsync());
                }
                
                foreach (var task in CommonUtils.Interleaved(tasks))
                {
                    var result = await (await task.ConfigureAwait(false)).ConfigureAwait(false);
                    responses.Add(result);
                }
            }

            return responses;
        }


        /// <summary>
        /// Adds the prefix and cuts the name to 32 characters. It then turns separators and
        /// punctuation into underscores, removes square brackets and trims. "Order Date" with
        /// prefix "X_" becomes "X_Order_Date".
        /// </summary>
        public static string NormalizeNameForDB(string aStr,
                string sPrefix,
                Hashtable aNames)
        {
            if (!string.IsNullOrWhiteSpace(sPrefix))
                aStr = sPrefix + aStr;

            // Truncation happens before the brackets are removed and before any numeric suffix is
            // added, so the final name can differ from 32 characters.
            if (aStr.Length > COLNAME_MAXLEN_32)
                aStr = aStr.Substring(0, COLNAME_MAXLEN_32);

            aStr = aStr.Replace(' ', '_');
            aStr = aStr.Replace('*', '_');
            aStr = aStr.Replace('.', '_');
            aStr = aStr.Replace(',', '_');
            aStr = aStr.Replace('/', '_');
            aStr = aStr.Replace('\\', '_');
            aStr = aStr.Replace('!', '_');
            aStr = aStr.Replace('-', '_');
            aStr = aStr.Replace('+', '_');
            aStr = aStr.Replace('?', '_');
            aStr = aStr.Replace('@', '_');
            aStr = aStr.Replace(':', '_');
            aStr = aStr.Replace(';', '_');
            aStr = aStr.Replace("[", "");
            aStr = aStr.Replace("]", "");

            // Spaces are already underscores by now, so Trim only removes other whitespace such as
            // tabs.
            aStr = aStr.Trim();

            // Keys of the hashtable are the names already issued; a new name is recorded and
            // returned unchanged.
            if (!aNames.ContainsKey(aStr))
            {
                aNames[aStr] = aStr;
                return aStr;
            }
            else
            {
                const int MaxTries = 100;
                // A taken name gets the first free suffix from 1 to 99, so a second "X_Order_Date"
                // becomes "X_Order_Date1".
                for (int i = 1; i < MaxTries; i++)
                {
                    string sNewName = aStr + i.ToString();
                    if (!aNames.ContainsKey(sNewName))
                    {
                        aNames[sNewName] = sNewName;
                        return sNewName;
                    }
                }

                // When all 99 suffixes are taken, the base name is returned without being recorded
                // again.
                return aStr;
            }
        }
        /// <summary>
        /// A valid name is non-blank, at most 32 characters long and free of spaces; no other
        /// characters are checked.
        /// </summary>
        public static bool ValidateDBColName(string sColName)
        {
            if (string.IsNullOrWhiteSpace(sColName))
            {
                return false;
            }

            if (sColName.Length > COLNAME_MAXLEN_32)
            {
                return false;
            }

            if (sColName.Contains(" "))
            {
                return false;
            }

            return true;
        }
    }
}
