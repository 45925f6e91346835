/*
 * Evaluates data-quality rules against model objects and keeps the ObjectDataQualityFinding rows,
 * plus each object's DATAQUALITYSCORE and DATAQUALITYMAXSEVERITY columns, in step with the
 * results. RescanDataQualityRules handles one object in memory: it runs the applicable rules whose
 * target properties changed, merges the outcome with the stored findings as inserts, updates and
 * deletes, and writes that object's score and severity. RescanRules handles bulk scans.
 * ComputeDataQualityRules opens a dedicated connection, then runs CreateTmpTables,
 * ScanApplicableRules and UpdateFromTmpTables in that order, because each stage reads work tables
 * the previous one filled. The object, object-list and class filters held in fields narrow the SQL
 * of every stage.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using AlfaCore;
using QuanoLix;
using System.Data.Common;
using AlfaCore.DataQualityRules;
using System.Collections.Specialized;
using System.Collections.Generic;
using AlfaCore.NativeSql.Parser;
using System.Data;
using AlfaCore.DataActionRules;

namespace ITPlanSolution
{
    /// <summary>
    /// One instance holds the filters, mode flags, dedicated connection and work-table names of a
    /// single bulk run. Each instance draws its own set of temporary table names when it is
    /// constructed, so separate instances do not write into each other's work tables.
    /// </summary>
    public class RescanDataQualityRulesBulk : IRescanDataQualityRules
    {
        /// <summary>
        /// Turns a severity into the number in front of its display name. The name returned by
        /// DataQualityRulesManager.GetEnumName is cut at the first '-' and trimmed, so a name such
        /// as '3 - Error' gives '3' and then 3. Any name without a leading integer, and any
        /// exception during the lookup, yields 0. GetMaxSeveritySubQuery ranks findings by these
        /// numbers and maps the highest one back to its name.
        /// </summary>
        public static int GetSeverityValue(AlfaModelSource ms, DataQualityRulesManager.DataQualityRuleSeverity e)
        {
            try
            {
                string enumName = DataQualityRulesManager.GetEnumName(ms, e, false).Split('-')[0].Trim();
                int value;
                if (int.TryParse(enumName, out value)) { return value; }
            }
            catch (System.Exception) { }
            return 0;
        }

        /// <summary>
        /// Data Quality Rule Type
        /// </summary>
        public enum DataQualityRuleType
        {
            MandatoryProperty = 0,
            SQLQuery = 1,
            RegularExpression = 2
        }

        /// <summary>
        /// Get rule type enum by its name
        /// </summary>
        /// <param name="ruleType"></param>
        /// <returns></returns>
        public static DataQualityRuleType GetRuleTypeEnum(string ruleType)
        {
            // Exact, case-sensitive comparison with the stored display text. Null, empty or any
            // other text falls through to MandatoryProperty, so RescanDataQualityRules treats a
            // rule with any other type text as a mandatory-property rule.
            if (ruleType == "SQL Query")
            {
                return DataQualityRuleType.SQLQuery;
            }
            else if (ruleType == "Regular Expression")
            {
                return DataQualityRuleType.RegularExpression;
            }
            return DataQualityRuleType.MandatoryProperty;
        }
        public static DataQualityRulesManager.DataQualityRuleSeverity GetSeverityEnum(string severity)
        {
            // The full display text must match exactly: '3 - Error' maps to Error, while
            // '3-Error', 'Error' or null all return None. RescanDataQualityRules uses None both
            // for an unset max severity and for unrecognised texts.
            if (severity == "1 - Hint")
            {
                return DataQualityRulesManager.DataQualityRuleSeverity.Hint;
            }
            else if (severity == "2 - Warning")
            {
                return DataQualityRulesManager.DataQualityRuleSeverity.Warning;
            }
            else if (severity == "3 - Error")
            {
                return DataQualityRulesManager.DataQualityRuleSeverity.Error;
            }
            return DataQualityRulesManager.DataQualityRuleSeverity.None;
        }
        /// <summary>
        /// Get enumerable name of rule type
        /// </summary>
        /// <param name="e">Rule type</param>
        public static string GetEnumName(DataQualityRuleType e)
        {
            // Starts from ToString so a value outside the three named members still gets a name,
            // e.g. (DataQualityRuleType)5 gives "5". The three members map to the texts that
            // GenerateDataQualityRulesNew and CheckClass compare with RULETYPE.
            string ret = e.ToString();
            if (e == DataQualityRuleType.SQLQuery)
            {
                ret = "SQL Query";
            }
            else if (e == DataQualityRuleType.RegularExpression)
            {
                ret = "Regular Expression";
            }
            else if (e == DataQualityRuleType.MandatoryProperty)
            {
                ret = "Mandatory Property";
            }
            return ret;
        }

        /// <summary>
        /// Table names written straight into hand-built SQL throughout the class. They are public,
        /// non-readonly statics, so assigning one changes the SQL of every instance.
        /// </summary>
        public static string OBJECT_DATA_QUALITY_FINDING_TABLENAME = "OBJECTDATAQUALITYFINDING";
        public static string DATAQUALITYRULE_TABLENAME = "DATAQUALITYRULE";

        /// <summary>
        /// Get enumerable name of rule type
        /// </summary>
        /// <param name="e">Rule type</param>
        public static string GetEnumNameTr(DataQualityRuleType e)
        {
            // Variant for display: each text goes through SolTr.Translate, and MandatoryProperty
            // is shown as 'Value Exists' rather than 'Mandatory Property'. Its result therefore
            // does not match the RULETYPE values that the rest of the code compares against.
            string ret = e.ToString();
            if (e == DataQualityRuleType.SQLQuery)
            {
                ret = SolTr.Translate("SQL Query");
            }
            else if (e == DataQualityRuleType.RegularExpression)
            {
                ret = SolTr.Translate("Regular Expression");
            }
            else if (e == DataQualityRuleType.MandatoryProperty)
            {
                ret = SolTr.Translate("Value Exists");
            }
            return ret;
        }
        /// <summary>
        /// Receives the work-table names from ComputeDataQualityRules in RescanRules. Nothing in
        /// this class drops those tables, so removing them is left to whoever reads this property
        /// after RescanRules.
        /// </summary>
        public AlfaStrArray TmpTablesToRemove { get; set; } = new AlfaStrArray();
        /// <summary>
        /// Class metadata of ObjectDataQualityFinding, set in RescanRules before
        /// ComputeDataQualityRules runs. UpdateFromTmpTables uses its Id for the trigger name and
        /// id reservation, and UpdateArtifactClasses uses its DBTableName, so it must be set before
        /// those run.
        /// </summary>
        private AlfaClass CLASS_OBJECT_DATA_QUALITY_FINDING;
        private IAlfaContext Cntx;
        private AlfaModelSource ms;
        /// <summary>
        /// Written into the A_CHUNK column of every row that GenerateInstancesFromTmp adds to the
        /// scanned-findings table.
        /// </summary>
        private int totalchunks;
        /// <summary>
        /// Each work-table name joins a short prefix, part of a fresh GUID and a millisecond
        /// timestamp, which makes a clash between two instances unlikely. These are ordinary tables
        /// written through instCountDB and partly read back through ms. This one holds rule/class
        /// pairs, limited to rulesList when one is given, and ScanApplicableRules walks it.
        /// </summary>
        private string TMP_APPLICABLE_DATAQUALITYRULES = "TMP_DQR" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Same shape as the table above but always filled without the rulesList filter, so a
        /// partial rescan can still count every applicable rule of a class when computing scores.
        /// </summary>
        private string TMP_APPLICABLE_DATAQUALITYRULES_ALL = "TMP_ADQR" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Stored findings that the current scan no longer reproduces. It is filled before the
        /// delete, so UpdateArtifactClasses can still find the objects that lost findings after
        /// those rows are gone from the findings table.
        /// </summary>
        private string TMP_FINDINGS_TODELETE = "TMP_FD" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Central work table with one row per (object, rule) finding reproduced by the scan. A row
        /// holds either the stored finding's REFSTR, id and dates, or the marker REFSTR '0-0-0' for
        /// a finding that has no stored row yet.
        /// </summary>
        private string TMP_FINDIGS_SCANNED = "TMP_FS" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        private string TMP_SUBCLASSES = "TMP_SC" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        private string TMP_RULE_SUBCLASSES = "TMP_RS" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Staging table where new findings receive their reserved instance ids and REFSTR values
        /// before being copied back into the scanned-findings table.
        /// </summary>
        private string TMP_NEW_INST = "TMP_NI" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Violating object references for the rule currently being checked. Each per-type check
        /// method empties it first, and GenerateInstancesFromTmp reads it right afterwards, so
        /// rules must be processed one at a time.
        /// </summary>
        private string TMP_CHECKED_INSTANCES = "TMP_CI" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// One row per rule and target class name, split from the CRLF-separated TARGETCLASSES
        /// text. GenerateDataQualityRulesNew joins rules to classes through it.
        /// </summary>
        private string TMP_TARGETCLASSES_RULE = "TMP_TG" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Findings whose objects need their score and max severity recomputed. It is filled by
        /// UpdateArtifactClasses as the union of the findings to delete and the scanned findings.
        /// </summary>
        private string TMP_FINDIGS_ARTIFACT_REFRESH = "TMP_FA" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Copy of the refresh list extended with the stored findings of rules outside rulesList.
        /// It is used instead of the plain refresh list only when a rules list narrows the scan.
        /// </summary>
        private string TMP_FINDIGS_ARTIFACT_REFRESH_RULES = "TMP_FAR" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Rules whose evaluation failed in CheckClass. Their stored findings are excluded from
        /// both the to-delete list and the delete statement in UpdateFromTmpTables.
        /// </summary>
        private string TMP_RULES_FAILED_NODELETE = "TMP_RFND" + AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        /// <summary>
        /// Number of queued SQL statements executed together when rows are written one statement at
        /// a time, in the regex scan, the complex-SQL scan and the delta trimming.
        /// </summary>
        private int chunkSize = 500;
        /// <summary>
        /// Maps a class id to an AlfaRefArray of objects. When it holds entries,
        /// UpdateArtifactClasses skips classes without listed objects, and
        /// UpdateArtifactWithNonExistentFindings limits its reset to the listed objects.
        /// </summary>
        private Hashtable _artifactsHash = new Hashtable();
        /// <summary>
        /// Single object to scan, parsed from _artifactStr in RescanRules. When it is set, the rule
        /// checks, deletes and score updates add a REFSTR or OBJECT equality condition for it.
        /// </summary>
        private AlfaReference _artifact;
        /// <summary>
        /// Object-list filter, set by the constructor only when the text parses to more than one
        /// reference. The SQL builders add it as an IN condition.
        /// </summary>
        private AlfaRefArray _artifacts;
        private string _artifactStr = "";
        private string _multiArtifactStr = "";
        /// <summary>
        /// Class name as given by the caller. It may carry a stereotype, which
        /// AlfaClass.ParseClassName splits off in RescanRules.
        /// </summary>
        private string _className;
        private string _stereotype = "";
        /// <summary>
        /// Indicates if a delta update is done
        /// </summary>
        private bool bDeltaUpdate;

        /// <summary>
        /// Class ids that limit which tables UpdateArtifactClasses refreshes directly. An empty
        /// list means no limit.
        /// </summary>
        private List<int> subClasses = new List<int>();
        private AlfaClass _artifactClass;
        /// <summary>
        /// Class filter, where 0 or less means none. RescanRules takes it from the object reference
        /// and then from _className when both agree.
        /// </summary>
        private int _classId;
        /// <summary>
        /// Optional set of class ids. When it is filled, GenerateDataQualityRulesNew and
        /// UpdateArtifactClasses use it in place of _classId, though a single object still takes
        /// precedence.
        /// </summary>
        private AlfaIntArray _classIds;

        /// <summary>
        /// Indicates if integrity status is disabled
        /// </summary>
        private bool bDisableIntegrity;

        /// <summary>
        /// Messages collected during RescanRules. Its finally block logs every entry and throws
        /// once if any exist.
        /// </summary>
        private AlfaStrArray errors = new AlfaStrArray();
        /// <summary>
        /// Chooses the SQL dialect. Any driver other than SQL Server takes the Oracle branches,
        /// such as ROWNUM, SUBSTR/INSTR, NVL and CREATE TABLE AS.
        /// </summary>
        private bool bIsSqlServer = true;

        /// <summary>
        /// Caches the model source and the dialect flag from the context. Every other member reads
        /// ms and bIsSqlServer, so the context must carry a model source before construction.
        /// </summary>
        public RescanDataQualityRulesBulk(IAlfaContext cntx)
        {
            Cntx = cntx;
            ms = Cntx.ModelSource;
            bIsSqlServer = ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer;
        }

        /// <summary>
        /// Constructor for bulk jobs. aServerExecutable receives the log messages, anObjects may
        /// hold one reference or a list, and aClassName may carry a stereotype; all of these are
        /// validated later in RescanRules.
        /// </summary>
        public RescanDataQualityRulesBulk(AlfaServerExecutable aServerExecutable, string anObjects, string aClassName) : this(aServerExecutable.Cntx)
        {
            serverExecutable = aServerExecutable;
            _className = aClassName;
            _multiArtifactStr = anObjects ?? "";
            // A list of several objects filters by _artifacts; one object (or text that is no list) goes to _artifactStr.
            try { _artifacts = string.IsNullOrEmpty(anObjects) ? null : new AlfaRefArray(anObjects); } catch (Exception) { _artifacts = null; }
            // RescanRules parses _artifactStr later. A text that is not a reference becomes an
            // error there, not here, so the constructor itself does not throw for bad input.
            if (_artifacts == null || _artifacts.Count <= 1) { _artifacts = null; _artifactStr = anObjects ?? ""; }
        }

        /// <summary>
        /// Each write helper logs to LogHelper under the Model subject and echoes the message to
        /// the server executable when one was supplied. WriteDebug only logs.
        /// </summary>
        private void WriteError(string msg, Exception ex)
        {
            LogHelper.WriteError(LogSubjects.Model, msg, ex);
            if (serverExecutable != null)
                serverExecutable.WriteError(msg);
        }
        private void WriteError(string msg)
        {
            LogHelper.WriteError(LogSubjects.Model, msg);
            if (serverExecutable != null)
                serverExecutable.WriteError(msg);
        }
        private void WriteInfo(string msg)
        {
            LogHelper.WriteInfo(LogSubjects.Model, msg);
            if (serverExecutable != null)
                serverExecutable.WriteInfo(msg);
        }
        private void WriteWarning(string msg)
        {
            LogHelper.WriteWarning(LogSubjects.Model, msg);
            if (serverExecutable != null)
                serverExecutable.WriteWarning(msg);
        }
        private void WriteDebug(string msg)
        {
            LogHelper.WriteDebug(LogSubjects.Model, msg);
        }
        /// <summary>
        /// Dedicated connection created in ComputeDataQualityRules for all work-table writes. It is
        /// closed and set to null in that method's finally block, so every method that uses it must
        /// run inside that call.
        /// </summary>
        protected AlfaDatabase instCountDB;
        private AlfaServerExecutable serverExecutable;

        /// <summary>
        /// Re-evaluates one object against the rules that name its class and whose target
        /// properties appear in changedProperties. It then reconciles the stored findings and
        /// writes the object's score and highest severity. Errors in single rules and in the whole
        /// pass are appended to errorsBuilder and are not rethrown to the caller.
        /// </summary>
        public void RescanDataQualityRules(AlfaReference aObjRef, AlfaStrArray changedProperties)
        {
            System.Text.StringBuilder errorsBuilder = new System.Text.StringBuilder();
            // Only _artifactStr is set here, not _artifact, so the rule methods below receive the
            // object through their anObject parameter.
            _artifactStr = aObjRef.ToString();
            AlfaClass _class = ms.FindClassById(aObjRef.ClassId);
            try
            {
                string sql = "";
                sql += " SELECT R.REFSTR, R.TARGETPROPERTIES, R.RULEDEFINITION, R.RULETYPE, R.SEVERITY,  \r\n";
                sql += " R.NAME, R.ISACTIVE, R.VALIDFROM, R.VALIDTO,\r\n";
                // ISAPPLICABLE is 0 when the rule is inactive or lacks severity, target classes or
                // type, or when the current time lies outside its validity window. A missing
                // VALIDFROM defaults to today at midnight and a missing VALIDTO to tomorrow at
                // midnight, so open ends do not exclude the rule.
                sql += " CASE WHEN R.ISACTIVE IS NULL OR R.ISACTIVE = 0 OR R.SEVERITY IS NULL OR R.TARGETCLASSES IS NULL OR R.RULETYPE IS NULL THEN 0 \r\n";
                sql += " WHEN GETDATE() NOT BETWEEN ISNULL(R.VALIDFROM, Convert(date, getdate())) AND ISNULL(R.VALIDTO, Convert(date, getdate()+1)) THEN 0 \r\n";
                sql += " ELSE 1 \r\n";
                sql += " END AS ISAPPLICABLE, \r\n";
                sql += " R.COMPLEXSQL \r\n";
                sql += " FROM " + DATAQUALITYRULE_TABLENAME + " R \r\n";
                // TARGETCLASSES holds one class name per CRLF-separated line. Wrapping both the
                // column and the class name in CRLF matches whole lines only: for class 'Server',
                // the text 'App' CRLF 'Server' matches, but 'WebServer' does not.
                sql += " WHERE CHAR(13)+CHAR(10) + R.TARGETCLASSES + CHAR(13)+CHAR(10) LIKE '%'+CHAR(13)+CHAR(10)+'" + _class.Name + "'+CHAR(13)+CHAR(10)+'%' ";

                AlfaDataSet rules = ms.GetDataSetSql(sql);
                int totalRules = 0;
                int nonCompliantRules = 0;
                DataQualityRulesManager.DataQualityRuleSeverity maxSeverity = DataQualityRulesManager.DataQualityRuleSeverity.None;
                // Maps rule reference to severity for every rule that fired in this call. A key is
                // added only when the rule returned at least one row.
                Hashtable datasetFindings = new Hashtable();
                AlfaRefArray scannedRules = new AlfaRefArray();
                for (int i = 0; i < rules.Count; i++)
                {
                    try
                    {
                        // Inapplicable rules are skipped before totalRules is incremented, so they
                        // count neither toward the score nor against it.
                        if (!rules.GetBool(i, "ISAPPLICABLE")) { continue; }
                        AlfaReference aRule = rules.GetReference(i, "REFSTR");
                        // totalRules counts every applicable rule, including rules skipped below
                        // because none of their properties changed. Such rules still affect the
                        // score through their stored findings in the second pass.
                        totalRules++;
                        AlfaStrArray relatedProperties = new AlfaStrArray(rules.GetString(i, "TARGETPROPERTIES"), "\r\n");
                        if (relatedProperties == null)
                        {
                            relatedProperties = new AlfaStrArray();
                        }
                        // With these three DataQualityRulesManager markers added, a
                        // changedProperties list containing InternalInstanceDeletion,
                        // InternalBaseObjectScan or InternalObjectCreation makes every applicable
                        // rule evaluatable, whatever its own target properties are.
                        relatedProperties.Add(DataQualityRulesManager.InternalInstanceDeletion);
                        relatedProperties.Add(DataQualityRulesManager.InternalBaseObjectScan);
                        relatedProperties.Add(DataQualityRulesManager.InternalObjectCreation);
                        bool bIsEvaluatable = false;

                        // The rule is evaluated as soon as one of its target properties, or one of
                        // the markers, is found in changedProperties.
                        for (int x = 0; x < relatedProperties.Count; x++)
                        {
                            if (changedProperties.Contains(relatedProperties[x]))
                            {
                                bIsEvaluatable = true;
                                break;
                            }
                        }
                        if (!bIsEvaluatable) { continue; }
                        // scannedRules lists the rules evaluated in this call. Only a stored
                        // finding of one of these rules can be deleted because the rule no longer
                        // fires.
                        scannedRules.Add(aRule);
                        string ruleDefinition = rules.GetString(i, "RULEDEFINITION");
                        bool bComplexSQL = rules.GetBool(i, "COMPLEXSQL");
                        DataQualityRuleType ruleType = GetRuleTypeEnum(rules.GetString(i, "RULETYPE"));
                        DataQualityRulesManager.DataQualityRuleSeverity severity = GetSeverityEnum(rules.GetString(i, "SEVERITY"));
                        // findings stays null for a rule type the branches do not cover, which the
                        // loop below treats as compliant.
                        AlfaDataSet findings = null;
                        if (ruleType == DataQualityRuleType.MandatoryProperty)
                        {
                            findings = CheckMandatoryPropertyRuleAsDataSet(_class, relatedProperties, -1, aObjRef, ms);
                        }
                        else if (ruleType == DataQualityRuleType.RegularExpression)
                        {
                            findings = CheckRegExpressionRuleAsDataSet(_class, relatedProperties, ruleDefinition, -1, aObjRef);
                        }
                        else if (ruleType == DataQualityRuleType.SQLQuery)
                        {
                            findings = CheckSQLQueryRuleAsDataSet(_class, ruleDefinition, -1, bComplexSQL, aObjRef, ms);
                        }

                        // Only whether the rule produced at least one row matters. The rule is
                        // stored once with its severity however many rows came back, and a null or
                        // empty result leaves it out, which means the object complies.
                        for (int j = 0; findings != null && j < findings.Count; j++)
                        {
                            datasetFindings[aRule] = severity;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error in one rule is recorded and the loop continues with the next
                        // rule.
                        errorsBuilder.AppendLine(string.Format(SolTr.Translate("Error processing class {0}: {1}"), _class.Name, ex.Message));
                    }
                }

                // Loads every stored finding of the object with its rule's severity text and the
                // same applicability test as above, so findings of rules that have since become
                // inactive or expired can be removed.
                sql = "SELECT F.REFSTR, R.SEVERITY, F.DATAQUALITYRULE, F.WAIVERGRANTED, \r\n";
                sql += " CASE WHEN R.ISACTIVE IS NULL OR R.ISACTIVE = 0 OR R.SEVERITY IS NULL OR R.TARGETCLASSES IS NULL OR R.RULETYPE IS NULL THEN 0 \r\n";
                sql += "WHEN GETDATE() NOT BETWEEN ISNULL(R.VALIDFROM, Convert(date, getdate())) AND ISNULL(R.VALIDTO, Convert(date, getdate()+1)) THEN 0 \r\n";
                sql += "ELSE 1 \r\n";
                sql += "END AS ISAPPLICABLE ";
                sql += $"FROM {OBJECT_DATA_QUALITY_FINDING_TABLENAME} F, {DATAQUALITYRULE_TABLENAME} R \r\n";
                sql += $"WHERE R.REFSTR = F.DATAQUALITYRULE AND F.OBJECT = '{aObjRef.ToString()}'";
                AlfaDataSet existingFindings = ms.GetDataSetSql(sql);
                // existingRules keeps every stored rule reference in load order, while
                // existingFindingsHT keeps one Finding per rule.
                AlfaRefArray existingRules = new AlfaRefArray();
                Hashtable existingFindingsHT = new Hashtable();
                // Each stored finding starts with Operation None. The table is keyed by rule, so a
                // second stored finding for the same rule replaces the first in the table, while
                // the rule reference is added to existingRules again.
                for (int j = 0; j < existingFindings.Count; j++)
                {
                    AlfaReference aFindingRef = existingFindings.GetReference(j, "REFSTR");
                    AlfaReference aDQRuleRef = existingFindings.GetReference(j, "DATAQUALITYRULE");
                    bool bWaiverGranted = existingFindings.GetBool(j, "WAIVERGRANTED");
                    string finginSeverity = existingFindings.GetString(j, "SEVERITY");
                    Finding finding = new Finding();
                    finding.Reference = aFindingRef;
                    finding.Severity = finginSeverity;
                    finding.WaiverGranted = bWaiverGranted;
                    finding.Operation = Finding.RecordType.None;
                    existingFindingsHT[aDQRuleRef] = finding;
                    existingRules.Add(aDQRuleRef);

                    // A finding whose rule is no longer applicable is marked Delete right away.
                    // Its rule was skipped in the evaluation loop, so nothing later changes this
                    // mark.
                    if (!existingFindings.GetBool(j, "ISAPPLICABLE"))
                    {
                        finding.Operation = Finding.RecordType.Delete;
                    }
                }

                // newFindings lists the rules that fired now. The second pass uses it to avoid
                // counting the same rule twice.
                AlfaRefArray newFindings = new AlfaRefArray();
                // Merges fresh results into the stored ones: a rule without a stored finding
                // becomes Insert, and one with a stored finding becomes Update, keeping its
                // reference and waiver flag.
                foreach (DictionaryEntry kvp in datasetFindings)
                {
                    DataQualityRulesManager.DataQualityRuleSeverity severity = (DataQualityRulesManager.DataQualityRuleSeverity)kvp.Value;
                    AlfaReference aDQRuleRef = (AlfaReference)kvp.Key;
                    Finding finding = (Finding)existingFindingsHT[aDQRuleRef];
                    if (finding == null)
                    {
                        finding = new Finding();
                        finding.WaiverGranted = false;
                        finding.Operation = Finding.RecordType.Insert;
                    }
                    else
                    {
                        finding.Operation = Finding.RecordType.Update;
                    }

                    // Waived findings are kept but neither lower the score nor raise the severity.
                    // The update keeps the highest of Error, Warning and Hint: results Hint,
                    // Error, Warning leave Error, and Warning then Hint leaves Warning, because a
                    // Hint only replaces None.
                    if (!finding.WaiverGranted)
                    {
                        if (severity == DataQualityRulesManager.DataQualityRuleSeverity.Error || maxSeverity == DataQualityRulesManager.DataQualityRuleSeverity.None)
                        {
                            maxSeverity = severity;
                        }
                        else if (severity == DataQualityRulesManager.DataQualityRuleSeverity.Warning && maxSeverity != DataQualityRulesManager.DataQualityRuleSeverity.Error)
                        {
                            maxSeverity = severity;
                        }
                        nonCompliantRules++;
                    }

                    // The merged entry replaces or adds the per-rule entry that the write phase
                    // walks.
                    existingFindingsHT[aDQRuleRef] = finding;
                    newFindings.Add(aDQRuleRef);
                }

                // Second pass over the stored findings. A finding whose rule ran and did not fire
                // (still None) is deleted. Any other live, unwaived finding contributes its stored
                // severity and counts as non-compliant, unless the merge pass already counted it
                // as fired.
                for (int i = 0; i < existingRules.Count; i++)
                {
                    AlfaReference aFindingRef = existingRules[i];
                    Finding finding = (Finding)existingFindingsHT[aFindingRef];
                    if (finding == null) { continue; }
                    if (finding.Operation == Finding.RecordType.None && scannedRules.Contains(aFindingRef))
                    {
                        finding.Operation = Finding.RecordType.Delete;
                    }
                    else if (finding.Operation != Finding.RecordType.Delete && finding.WaiverGranted == false)
                    {
                        DataQualityRulesManager.DataQualityRuleSeverity severity = GetSeverityEnum(finding.Severity);
                        if (severity == DataQualityRulesManager.DataQualityRuleSeverity.Error || maxSeverity == DataQualityRulesManager.DataQualityRuleSeverity.None)
                        {
                            maxSeverity = severity;
                        }
                        else if (severity == DataQualityRulesManager.DataQualityRuleSeverity.Warning && maxSeverity != DataQualityRulesManager.DataQualityRuleSeverity.Error)
                        {
                            maxSeverity = severity;
                        }
                        if (!newFindings.Contains(aFindingRef))
                        {
                            nonCompliantRules++;
                        }
                    }
                }

                // Turns the decisions into three batches, so inserts go through one
                // InsertInstancesIntoDatabase call, updates through one UpdateInstancesDirect call
                // and deletes through one DELETE statement.
                AlfaInstArray findingsToInsert = new AlfaInstArray();
                AlfaInstArray findingsToUpdate = new AlfaInstArray();
                AlfaRefArray findingsToDelete = new AlfaRefArray();
                // One timestamp for the whole pass, so FirstOccurrence and LastScanDate agree
                // across every finding written here.
                DateTime dtScanDate = DateTime.Now;

                AlfaClass objectFindingClass = ms.FindClassByName(OBJECT_DATA_QUALITY_FINDING_TABLENAME);
                foreach (DictionaryEntry kvp in existingFindingsHT)
                {
                    AlfaReference aRuleRef = (AlfaReference)kvp.Key;
                    Finding finding = (Finding)kvp.Value;
                    if (finding.Operation == Finding.RecordType.Insert)
                    {
                        // Each new finding reserves one id, which means one reservation call per
                        // inserted finding.
                        int instID = ms.ReserveInstanceId(objectFindingClass, 1);
                        AlfaInstance fInst = objectFindingClass.CreateInstance(instID);
                        fInst.PutValue("DataQualityRule", aRuleRef);
                        fInst.PutValue("Object", aObjRef);
                        fInst.PutValue("FirstOccurrence", dtScanDate);
                        fInst.PutValue("LastScanDate", dtScanDate);
                        fInst.PutValue("WaiverGranted", false);
                        findingsToInsert.Add(fInst);
                    }
                    else if (finding.Operation == Finding.RecordType.Delete)
                    {
                        findingsToDelete.Add(finding.Reference);
                    }
                    else if (finding.Operation == Finding.RecordType.Update)
                    {
                        // An updated finding only gets LastScanDate refreshed. FirstOccurrence and
                        // the waiver flag stay as stored.
                        AlfaInstance fInst = ms.GetInstance(finding.Reference);
                        fInst.PutValue("LastScanDate", dtScanDate);
                        findingsToUpdate.Add(fInst);
                    }
                }

                if (findingsToInsert.Count > 0)
                {
                    ms.InsertInstancesIntoDatabase(findingsToInsert);
                }

                if (findingsToUpdate.Count > 0)
                {
                    ms.UpdateInstancesDirect(findingsToUpdate);
                }
                if (findingsToDelete.Count > 0)
                {
                    // findingsToDelete holds stored finding references, so rows are removed by
                    // REFSTR without loading the instances.
                    string sqlDelete = $"DELETE FROM {objectFindingClass.TechName} WHERE REFSTR IN {findingsToDelete.ToString_AQL()} ";
                    ms.DB.ExecuteSql(sqlDelete);
                }

                // The score is the share of applicable rules without an unwaived finding, in
                // integer arithmetic. With 4 rules and 1 non-compliant it is 100 - 100*1/4 = 75;
                // with 3 rules and 1 it is 100 - 33 = 67; with no applicable rules it stays 100.
                int scoreValue = 100;
                if (totalRules > 0)
                {
                    scoreValue = 100 - (100 * nonCompliantRules / totalRules);
                }
                // The severity name is escaped with AlfaSql.GetSqlString before it goes into the
                // quoted literal of the UPDATE.
                String enumName = AlfaSql.GetSqlString(DataQualityRulesManager.GetEnumName(ms, maxSeverity, false));
                string updateSql = $"UPDATE {_class.TechName} SET DATAQUALITYMAXSEVERITY = '{enumName}' ";
                updateSql += $", DATAQUALITYSCORE = {scoreValue} ";
                // The WHERE clause skips the write when both values already match. ISNULL maps a
                // missing score to 0 and a missing severity to '-', so NULL columns compare as
                // ordinary values.
                updateSql += $" WHERE REFSTR = '{aObjRef.ToString()}' AND (ISNULL(DATAQUALITYSCORE,0) != {scoreValue} OR ISNULL(DATAQUALITYMAXSEVERITY,'-') != '{enumName}') ";
                ms.DB.ExecuteSql(updateSql);
            }
            catch (Exception ex)
            {
                errorsBuilder.AppendLine(string.Format(SolTr.Translate("Error processing class {0}: {1}"), _class.Name, ex.Message));
            }

        }

        /// <summary>
        /// Hash table to save all classes by its ID
        /// </summary>
        Hashtable classesById = new Hashtable();

        private AlfaClass GetClassById(int id)
        {
            AlfaClass ret = null;
            if (classesById.ContainsKey(id))
            {
                ret = (AlfaClass)classesById[id];
            }
            else
            {
                ret = Cntx.ModelSource.FindClassById(id);
                classesById[id] = ret;
            }
            return ret;
        }

        /// <summary>
        /// Executes the method to rescan data quality rules.
        /// </summary>
        public void RescanRules(bool bDeltaUpdate, bool bDisableIntegrity, AlfaRefArray rulesList = null)
        {
            string strLog = string.Format(SolTr.Translate("Rescan Rules Function Started."));
            WriteInfo(strLog);
            try
            {
                string stereotypeName = "";
                AlfaClass aClass = null;
                string classBaseName = "";
                // An object text that does not parse is reported as invalid. _artifact then stays
                // unset, so the scan continues without the object filter.
                if (!string.IsNullOrEmpty(_artifactStr))
                {
                    try
                    {
                        // A valid reference also sets _classId from its class, so scanning a
                        // single object implies a class filter as well.
                        _artifact = new AlfaReference(_artifactStr);
                        _classId = _artifact.ClassId;
                    }
                    catch (Exception ex)
                    {
                        strLog = string.Format(SolTr.Translate("The specified Object '{0}' is invalid."), _artifactStr);
                        errors.Add(strLog);
                    }
                }
                if (!string.IsNullOrEmpty(_className))
                {
                    // ParseClassName returns the base class name and passes the stereotype out
                    // through the ref argument.
                    classBaseName = AlfaClass.ParseClassName(_className, ref stereotypeName);
                    aClass = ms.FindClassByName(classBaseName);
                    if (aClass == null || !aClass.HasTable || aClass.Visibility == Visibility.Visible)
                    {
                        strLog = string.Format(SolTr.Translate("The specified class '{0}' is invalid."), classBaseName);
                        errors.Add(strLog);
                    }
                    else if (!AlfaReference.IsNullOrEmpty(_artifact) && aClass.Id != _artifact.ClassId)
                    {
                        strLog = string.Format(SolTr.Translate("The specified class '{0}' is invalid."), classBaseName);
                        errors.Add(strLog);
                    }
                    else
                    {
                        _classId = aClass.Id;
                        _stereotype = stereotypeName;
                    }
                }
                // The stereotype check runs even when the class was rejected. With no class,
                // aClass?. yields null, and the missing-stereotype message is added as well.
                if (stereotypeName != "")
                {
                    if (aClass?.Stereotypes.Find(stereotypeName) == null)
                    {
                        strLog = string.Format(SolTr.Translate("The specified class '{0}' does not contain stereotype '{1}'."), classBaseName, stereotypeName);
                        errors.Add(strLog);
                    }
                }
                // Both flags are stored in fields because UpdateFromTmpTables and
                // UpdateArtifactWithNonExistentFindings read them further down the call chain.
                this.bDeltaUpdate = bDeltaUpdate;
                if (bDeltaUpdate)
                {
                    strLog = string.Format(SolTr.Translate("Note: For existing data quality findings, the execution will apply to objects that have been changed after the last data quality rule scan."));
                    WriteInfo(strLog);
                }
                this.bDisableIntegrity = bDisableIntegrity;

                // compute data quality rules
                try
                {
                    // Must be looked up before ComputeDataQualityRules runs, because the delete
                    // and insert steps read its Id and table name.
                    CLASS_OBJECT_DATA_QUALITY_FINDING = ms.FindClassByName("ObjectDataQualityFinding");
                    if (_classId > 0)
                    {
                        _artifactClass = GetClassById(_classId);
                    }
                    // ComputeDataQualityRules catches its own errors into errors, so this catch
                    // only sees failures around the call.
                    TmpTablesToRemove = ComputeDataQualityRules(rulesList);
                }
                catch (Exception ex)
                {
                    strLog = string.Format(SolTr.Translate("Error while computing data quality rules."));
                    errors.Add(strLog);
                }
            }
            finally
            {
                // Runs after normal completion and after an exception alike. An exception thrown
                // here replaces any exception coming from the try body.
                for (int i = 0; i < errors?.Count; i++)
                {
                    WriteError(errors[i]);
                }
                strLog = string.Format(SolTr.Translate("Rescan Rules Function Finished."));
                WriteInfo(strLog);
                if (errors?.Count > 0)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("{0} Errors found while executing the ADIF job. See log for details."), errors.Count));
                }
            }
        }
        /// <summary>
        /// Generate new instances based on the instances found in table TMP_CHECKED_INSTANCES
        /// </summary>
        /// <param name="aRule">Rule. Note: It will be assigned to the new instances.</param>
        /// <returns>Count of read instances.</returns>
        private int GenerateInstancesFromTmp(AlfaReference aRule, string dbTableName)
        {
            // Copies the result of one rule check from the checked-instances table into the
            // scanned-findings table in two steps. Objects that already have a stored finding for
            // the rule keep that finding's REFSTR, id and dates; all others get marker rows. The
            // class id is the number before the first '-' of the object reference, e.g. '12-345-0'
            // gives 12.
            string nativeClassID = "CAST(SUBSTRING(O.OBJECT, 1, CHARINDEX('-',O.OBJECT)-1) AS INT) AS CLASSID";
            if (!bIsSqlServer)
            {
                nativeClassID = "CAST(SUBSTR(O.OBJECT, 1, INSTR(O.OBJECT, '-')-1) AS NUMBER) AS CLASSID";
            }
            string sql = " INSERT INTO " + TMP_FINDIGS_SCANNED + " (TECH_NAME,CLASSID, OBJECT, DATAQUALITYRULE, REFSTR, INSTGUID, ALFA_INSTID,A_CHUNK,LASTSCANDATE,LAST_UPDATE) ";
            sql += $" SELECT '{dbTableName}', {nativeClassID}, O.OBJECT, '{aRule}', O.REFSTR, INSTGUID, ALFA_INSTID,{totalchunks},LASTSCANDATE,LAST_UPDATE \r\n ";
            sql += $" FROM {OBJECT_DATA_QUALITY_FINDING_TABLENAME} O, {TMP_CHECKED_INSTANCES} T WHERE T.REFSTR = O.OBJECT AND O.DATAQUALITYRULE = '{aRule}' ";
            // retrieve new instances to check.
            int read = instCountDB.ExecuteSql(sql);
            nativeClassID = "CAST(SUBSTRING(T.REFSTR, 1, CHARINDEX('-',T.REFSTR)-1) AS INT) AS CLASSID";
            if (!bIsSqlServer)
            {
                nativeClassID = "CAST(SUBSTR(T.REFSTR, 1, INSTR(T.REFSTR, '-')-1) AS NUMBER) AS CLASSID";
            }
            // SQL Server numbers rows with ROW_NUMBER over a constant order, and Oracle with
            // ROWNUM. In both cases the values are only provisional ids, 1 to n.
            string nativeRowNum = " ROW_NUMBER() OVER (ORDER BY (SELECT 1)) ";
            if (!bIsSqlServer)
            {
                nativeRowNum = "ROWNUM";
            }
            sql = " INSERT INTO " + TMP_FINDIGS_SCANNED + " (TECH_NAME, CLASSID, OBJECT, DATAQUALITYRULE, REFSTR, INSTGUID, ALFA_INSTID,A_CHUNK) \r\n ";
            // New rows carry the marker REFSTR '0-0-0', which UpdateFromTmpTables looks for. Their
            // ALFA_INSTID is only the row number and is replaced once real ids are reserved.
            sql += $" SELECT '{dbTableName}',{nativeClassID},T.REFSTR, '{aRule}','0-0-0','{AlfaGuid.New()}',{nativeRowNum},{totalchunks} \r\n ";
            sql += " FROM " + TMP_CHECKED_INSTANCES + " T ";
            // NOT EXISTS keeps an object from getting both a copied row and a marker row for the
            // same rule. The return value is the total of rows written, e.g. 3 copied plus 2 new
            // gives 5.
            sql += $" WHERE NOT EXISTS (SELECT 1 FROM {TMP_FINDIGS_SCANNED} WHERE DATAQUALITYRULE = '{aRule}' AND OBJECT = T.REFSTR) ";
            int cnt = instCountDB.ExecuteSql(sql);
            return cnt + read;
        }
        /// <summary>
        /// Generate new instances in DQ findings temporary tables from rules
        /// </summary>
        /// <param name="rulesList">List of rules</param>
        private void ScanApplicableRules(AlfaRefArray rulesList)
        {
            // 1. Read rules information
            int lastTmpId = -1;
            // for logging
            string strLog = string.Format(SolTr.Translate("Scanning Applicable Data Quality Rules."));
            // Builds the rule/class work tables, then runs CheckClass once for each applicable
            // (rule, class) row, highest TMPID first. A failure in one row is logged as a warning,
            // and the loop continues with the next row.
            WriteInfo(strLog);

            // Fills the filtered and the unfiltered rule/class tables. CreateTmpTables must have
            // run first, because both tables and the target-class split are created there.
            GenerateDataQualityRulesNew(rulesList);

            strLog = string.Format(SolTr.Translate("Reading Data Quality Rules to Check."));
            WriteInfo(strLog);

            // lastTmpId is -1 here, so the query returns every row at once, ordered by TMPID
            // descending.
            AlfaDataSet rules = GetDataQualityRules(lastTmpId);
            // aClass carries over between iterations, so consecutive rows for the same class reuse
            // the class already resolved.
            AlfaClass aClass = null;
            for (int i = 0; i < rules?.Count; i++)
            {
                try
                {
                    lastTmpId = rules.GetInt(i, "TMPID");
                    int lastClassId = rules.GetInt(i, "CLASSID");
                    string techName = rules.GetString(i, "TECH_NAME");
                    string lastRuleType = rules.GetString(i, "RULETYPE");
                    string lastRuleDefinition = rules.GetString(i, "RULEDEFINITION");
                    string lastSeverity = rules.GetString(i, "SEVERITY");
                    AlfaReference lastRuleReference = rules.GetReference(i, "REFSTR");
                    bool lastComplexSQL = rules.GetBool(i, "COMPLEXSQL");
                    AlfaStrArray lastRelatedProperties = new AlfaStrArray();
                    AlfaValue propVal = rules.GetValue(i, "TARGETPROPERTIES");
                    // TARGETPROPERTIES may come back as one CRLF-separated string, which is split,
                    // or already as a string array.
                    if (propVal is AlfaStrValue && propVal != null && propVal.Defined())
                    {
                        lastRelatedProperties = new AlfaStrArray(((AlfaStrValue)propVal).Datum, "\r\n");
                    }
                    else
                    {
                        lastRelatedProperties = rules.GetStrArray(i, "TARGETPROPERTIES");
                    }
                    string ruleName = rules.GetString(i, "NAME");
                    string className = rules.GetString(i, "CLASSNAME");
                    bool isActive = rules.GetBool(i, "ISACTIVE");
                    bool isApplicable = rules.GetBool(i, "ISAPPLICABLE");
                    DateTime validFrom = rules.GetDate(i, "VALIDFROM");
                    DateTime validTo = rules.GetDate(i, "VALIDTO");

                    // Only logs progress. The rule type, rule name and class name come straight
                    // from the work-table row.
                    strLog = string.Format(string.Format(SolTr.Translate("Processing '{0}' data quality rule '{1}' for class: '{2}'."), lastRuleType, ruleName, className));
                    WriteInfo(strLog);
                    // Rows that GenerateDataQualityRulesNew marked inapplicable are only logged.
                    // The first matching reason is reported, checked in the order: active,
                    // ValidFrom, ValidTo, severity, type, definition, target properties.
                    if (!isApplicable)
                    {
                        strLog = SolTr.Translate("The data quality is skipped because is not applicable.") + " ";
                        if (!isActive)
                        {
                            strLog += string.Format(SolTr.Translate("The data quality rule is not active."));
                        }
                        else
                        {
                            // default(DateTime) marks a date that is not set, so an empty
                            // ValidFrom or ValidTo is never given as the reason.
                            if (validFrom != default(DateTime) && validFrom >= DateTime.Now)
                            {
                                strLog += string.Format(SolTr.Translate("The data quality rule 'ValidFrom' date is greater than the current date."));
                            }
                            else if (validTo != default(DateTime) && validTo <= DateTime.Now)
                            {
                                strLog += string.Format(SolTr.Translate("The data quality rule 'ValidTo' date is lower than the current date."));
                            }
                            else if (string.IsNullOrEmpty(lastSeverity))
                            {
                                strLog += string.Format(SolTr.Translate("Severity not defined."));
                            }
                            else if (string.IsNullOrEmpty(lastRuleType))
                            {
                                strLog += string.Format(" -> " + SolTr.Translate("Rule Type not defined."));
                            }
                            else if (string.IsNullOrEmpty(lastRuleDefinition) && lastRuleType != DataQualityRuleType.MandatoryProperty.ToString())
                            {
                                strLog += string.Format(SolTr.Translate("Rule definition is mandatory for  data quality rules of type '{0}'."),
                                    Tr.TranslateMM(lastRuleType));
                            }
                            else if (lastRelatedProperties?.Count == 0 && lastRuleType != DataQualityRuleType.SQLQuery.ToString())
                            {
                                strLog += string.Format(SolTr.Translate("Target properties are mandatory for data quality rules of type '{0}'."),
                                    Tr.TranslateMM(lastRuleType));
                            }
                        }
                        WriteInfo(strLog);
                        continue;
                    }
                    if (aClass == null || aClass.Id != lastClassId)
                    {
                        aClass = GetClassById(lastClassId);
                    }
                    // A rule naming a class id that no longer resolves, or a class without a
                    // table, is logged and skipped rather than failing the run.
                    if (aClass == null)
                    {
                        strLog = SolTr.Translate("The data quality is skipped because is not applicable.") + " ";
                        strLog += string.Format(SolTr.Translate("The class with ID '{0}' has not been found."), lastClassId);
                        WriteInfo(strLog);
                        continue;
                    }
                    if (!aClass.HasTable)
                    {
                        strLog = SolTr.Translate("The data quality is skipped because is not applicable.") + " ";
                        strLog += string.Format(SolTr.Translate("The class '{0}' does not have technical name."), aClass.Name);
                        WriteInfo(strLog);
                        continue;
                    }
                    // The row's TECH_NAME is replaced by the class table name, which CheckClass
                    // passes on into the TECH_NAME column of the scanned findings.
                    techName = aClass.DBTableName;
                    // check the rule for the class table
                    CheckClass(aClass, lastRuleType, lastRuleDefinition, lastRelatedProperties, lastClassId, lastRuleReference, techName, lastComplexSQL);
                }
                catch (Exception ex)
                {
                    WriteWarning(ex.Message);
                }
            }

        }


        /// <summary>
        /// Compute and store all data quality rules.
        /// </summary>
        /// <returns>List of tables to remove.</returns>
        private AlfaStrArray ComputeDataQualityRules(AlfaRefArray rulesList)
        {
            // Runs the bulk stages on their own connection: the work tables are created, the rules
            // are scanned into them, and the results are written back. An exception from any stage
            // is added to errors instead of propagating. The finally block hands the work-table
            // names to the caller and closes the connection.
            AlfaStrArray tablesToRemove = new AlfaStrArray();
            try
            {
                // The dedicated connection is given a secondary model source built on ms; every
                // work-table write in the stages below goes through it.
                instCountDB = Cntx.ModelSource.CreateSpecificDbConnectionForADIFExecution();
                instCountDB.ModelSource = new AlfaSecondaryModelSource(ms);

                // The order of these three calls is required: scanning writes into tables that
                // CreateTmpTables makes, and the write-back reads what scanning wrote.
                CreateTmpTables();

                ScanApplicableRules(rulesList);

                UpdateFromTmpTables(rulesList);
            }
            catch (Exception ex)
            {
                errors.Add(ex.Message);
            }
            finally
            {
                // Names are listed only when the connection was opened. If an earlier stage
                // failed, the list may include tables that were never created.
                if (instCountDB != null)
                {
                    if (!string.IsNullOrEmpty(TMP_APPLICABLE_DATAQUALITYRULES))
                    {
                        tablesToRemove.Add(TMP_APPLICABLE_DATAQUALITYRULES);
                    }
                    if (!string.IsNullOrEmpty(TMP_RULES_FAILED_NODELETE))
                    {
                        tablesToRemove.Add(TMP_RULES_FAILED_NODELETE);
                    }
                    if (!string.IsNullOrEmpty(TMP_APPLICABLE_DATAQUALITYRULES_ALL))
                    {
                        tablesToRemove.Add(TMP_APPLICABLE_DATAQUALITYRULES_ALL);
                    }
                    if (!string.IsNullOrEmpty(TMP_FINDINGS_TODELETE))
                    {
                        tablesToRemove.Add(TMP_FINDINGS_TODELETE);
                    }
                    if (!string.IsNullOrEmpty(TMP_FINDIGS_SCANNED))
                    {
                        tablesToRemove.Add(TMP_FINDIGS_SCANNED);
                    }
                    if (!string.IsNullOrEmpty(TMP_FINDIGS_ARTIFACT_REFRESH))
                    {
                        tablesToRemove.Add(TMP_FINDIGS_ARTIFACT_REFRESH);
                    }
                    if (!string.IsNullOrEmpty(TMP_FINDIGS_ARTIFACT_REFRESH_RULES))
                    {
                        tablesToRemove.Add(TMP_FINDIGS_ARTIFACT_REFRESH_RULES);
                    }
                    if (!string.IsNullOrEmpty(TMP_NEW_INST))
                    {
                        tablesToRemove.Add(TMP_NEW_INST);
                    }
                    if (!string.IsNullOrEmpty(TMP_CHECKED_INSTANCES))
                    {
                        tablesToRemove.Add(TMP_CHECKED_INSTANCES);
                    }
                    if (!string.IsNullOrEmpty(TMP_TARGETCLASSES_RULE))
                    {
                        tablesToRemove.Add(TMP_TARGETCLASSES_RULE);
                    }
                    // Closing and clearing instCountDB here means none of the work-table methods
                    // can be used after ComputeDataQualityRules returns.
                    instCountDB.Close();
                    instCountDB = null;
                }
            }
            return tablesToRemove;
        }

        /// <summary>
        /// Apply Regular Expression Rule
        /// </summary>
        private bool CheckRegExpressionRule(AlfaClass aClass, string regularExpression, AlfaStrArray relatedProperties)
        {
            // Returns true when the rule could not be evaluated, which makes CheckClass protect
            // the rule's stored findings. False means the checked-instances table now lists every
            // object with at least one target value that fails the pattern.
            bool ret = false;
            try
            {
                // Cleared first because the table is shared by all rules and still holds the
                // previous rule's objects.
                instCountDB.ExecuteSql($"DELETE FROM " + TMP_CHECKED_INSTANCES);
                // No target properties or an unusable pattern count as a failed rule, not as 'no
                // findings', so the rule's existing findings survive.
                if (relatedProperties?.Count == 0)
                {
                    WriteInfo(SolTr.Translate("No target properties defined."));
                    return true;
                }
                if (!IsValidRegex(regularExpression))
                {
                    WriteInfo(SolTr.Translate("The regular expression defined for the rule is not valid."));
                    return true;
                }
                // line collects violating references as comma-separated text, sqlList queues the
                // resulting INSERT statements, and iTotal counts the queued statements.
                List<AlfaReference> sqlsChecked = new List<AlfaReference>();
                string line = "";
                int iTotal = 0;
                AlfaStrArray sqlList = new AlfaStrArray();
                int lastId = -1;
                // lastId is -1, so every instance within the object filters comes back in one
                // dataset. A null result, which happens when no target property is a String,
                // leaves the table empty and returns false.
                AlfaDataSet ds = ValidateExpressionRule_GetNextChunkOfInstances(aClass, relatedProperties, lastId);
                for (int i = 0; i < ds?.Count; i++)
                {
                    try
                    {
                        lastId = ds.GetInt(i, "ALFA_INSTID");
                        AlfaReference aBase = ds.GetReference(i, "REFSTR");
                        bool match = false;
                        // Columns from index 2 on hold property values, after REFSTR and
                        // ALFA_INSTID. A row complies only if every value, including each
                        // translated culture column, matches; the first mismatch ends the check.
                        // If no column maps to a property, match stays false and the row is
                        // reported.
                        for (int j = 2; j < ds.Columns.Count; j++)
                        {
                            string colName = ds.Columns[j];
                            AlfaProperty p = aClass.GetPropertyByTechName(colName);
                            if (p != null)
                            {
                                string value = ds.GetString(i, colName);
                                try
                                {
                                    // A value that makes IsMatch throw, such as a null string,
                                    // counts as a mismatch.
                                    Regex rg = new Regex(regularExpression);
                                    match = rg.IsMatch(value);
                                }
                                catch (Exception ex)
                                {
                                    match = false;
                                }
                                if (!match)
                                {
                                    break;
                                }
                                else if (p.IsTranslatable && aClass.EnableInstanceTranslation)
                                {
                                    // For translatable properties of classes with instance
                                    // translation, the per-culture columns named
                                    // TechName_BaseCulture are tested too. The default culture and
                                    // cultures without instance translation are skipped, as are
                                    // columns the dataset does not contain.
                                    for (int k = 0; k < ms.MultiCultureManager.MMCultures?.Count; k++)
                                    {
                                        AlfaMMCulture mmc = ms.MultiCultureManager.MMCultures[k];
                                        if (!mmc.IsDefault && mmc.IsInstTrans)
                                        {
                                            colName = $"{p.TechName}_{mmc.BaseCulture}";
                                            if (ds.Columns.Contains(colName))
                                            {
                                                value = ds.GetString(i, colName);
                                                try
                                                {
                                                    Regex rg = new Regex(regularExpression);
                                                    match = rg.IsMatch(value);
                                                }
                                                catch (Exception ex)
                                                {
                                                    match = false;
                                                }
                                                if (!match)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!match)
                                {
                                    break;
                                }
                            }
                        }
                        if (!match)
                        {
                            // Violating references are gathered into comma-separated text. Once it
                            // reaches 3500 characters it is turned into a single INSERT that
                            // splits the text back into rows.
                            sqlsChecked.Add(aBase);
                            if (!string.IsNullOrEmpty(line)) { line += ","; }
                            line += $"{aBase}";
                            if (line.Length >= 3500)
                            {
                                if (bIsSqlServer)
                                {
                                    // SQL Server splits by turning 'a,b' into '<M>a</M><M>b</M>'
                                    // and reading each M node, so '12-1-0,12-2-0' yields two rows.
                                    string sql = " INSERT INTO " + TMP_CHECKED_INSTANCES + " (REFSTR) \r\n";
                                    sql += " SELECT Split.a.value('.', 'VARCHAR(250)')  AS REFSTR \r\n";
                                    sql += " FROM( SELECT  \r\n";
                                    sql += "  CAST('<M>' + REPLACE('" + line + "', ',', '</M><M>') + '</M>' AS XML) AS String  \r\n";
                                    sql += " ) AS A CROSS APPLY String.nodes('/M') AS Split(a)  \r\n";
                                    sqlList.Add(sql);
                                }
                                else
                                {
                                    // Oracle splits with regexp_substr, taking the n-th run of
                                    // non-comma characters for each n that xmltable generates.
                                    string sql = "INSERT INTO " + TMP_CHECKED_INSTANCES + " (REFSTR)\r\n";
                                    sql += " with t as \r\n";
                                    sql += "\t(SELECT '" + line + "' AS col FROM DUAL) \r\n";
                                    sql += "\tselect regexp_substr(col, '[^,]+', 1, trim(column_value)) AS REFSTR \r\n";
                                    sql += "\tfrom t, \r\n";
                                    sql += "\txmltable(concat('1 to ',regexp_count(t.col, '\\,\\') + 1)) a ";
                                    sqlList.Add(sql);
                                }

                                iTotal++;
                                line = "";
                                sqlsChecked.Clear();
                                // Queued INSERTs run together once chunkSize statements have
                                // accumulated. The finally block resets the queue even when the
                                // batch fails.
                                if (iTotal >= chunkSize)
                                {
                                    try
                                    {
                                        AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, sqlList, true);
                                    }
                                    finally
                                    {
                                        iTotal = 0;
                                        sqlList.Clear();
                                    }
                                }
                            }

                        }
                        // Any pending text is turned into an INSERT and executed, together with
                        // other queued statements, before the next row is read. The table is
                        // therefore complete for all rows processed so far.
                        if (line.Length > 0)
                        {
                            if (bIsSqlServer)
                            {
                                string sql = " INSERT INTO " + TMP_CHECKED_INSTANCES + " (REFSTR) \r\n";
                                sql += " SELECT Split.a.value('.', 'VARCHAR(250)')  AS REFSTR \r\n";
                                sql += " FROM( SELECT  \r\n";
                                sql += "  CAST('<M>' + REPLACE('" + line + "', ',', '</M><M>') + '</M>' AS XML) AS String  \r\n";
                                sql += " ) AS A CROSS APPLY String.nodes('/M') AS Split(a)  \r\n";
                                sqlList.Add(sql);
                            }
                            else
                            {
                                string sql = "INSERT INTO " + TMP_CHECKED_INSTANCES + " (REFSTR)\r\n";
                                sql += " with t as \r\n";
                                sql += "\t(SELECT '" + line + "' AS col FROM DUAL) \r\n";
                                sql += "\tselect regexp_substr(col, '[^,]+', 1, trim(column_value)) AS REFSTR \r\n";
                                sql += "\tfrom t, \r\n";
                                sql += "\txmltable(concat('1 to ',regexp_count(t.col, '\\,\\') + 1)) a ";
                                sqlList.Add(sql);
                            }
                            iTotal++;
                            line = "";
                            sqlsChecked.Clear();
                        }
                        if (iTotal > 0)
                        {
                            try
                            {
                                AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, sqlList, true);
                            }
                            finally
                            {
                                iTotal = 0;
                                sqlList.Clear();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteWarning(ex.Message);
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors before the row loop, such as the clearing DELETE or the instance query,
                // also mark the rule as failed.
                WriteWarning(ex.Message);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Validates an expression rule.
        /// </summary>
        /// <param name="aClass">Class</param>
        /// <param name="relatedProperties">Related Properties</param>
        /// <param name="lastId">Last id to read</param>
        /// <param name="bFromEditor">Indicates if its executed from the rule editor</param>
        /// <param name="maxRecords">Records to read</param>
        /// <param name="anObject">Object to be validated</param>
        /// <returns></returns>
        private  AlfaDataSet ValidateExpressionRule_GetNextChunkOfInstances(AlfaClass aClass, AlfaStrArray relatedProperties, int lastId = -1, bool bFromEditor = false, int maxRecords = -1, AlfaReference anObject = null)
        {
            // Builds one SELECT over the class table returning REFSTR, ALFA_INSTID, an optional
            // ALFA_TMP_ID, then the String-typed target properties with their translated culture
            // columns. Properties of other types or without a tech name are left out. Returns null
            // when no column qualifies, so callers must handle a null dataset.
            AlfaDataSet ret = null;
            string cols = " REFSTR, ALFA_INSTID";
            // Editor mode adds the class's ID as ALFA_TMP_ID, or NULL when the class has no ID
            // property, so the results can show an identifier.
            if (bFromEditor)
            {
                if (aClass.GlobalProperties.Contains("ID"))
                {
                    cols += ", ID AS ALFA_TMP_ID ";
                }
                else
                {
                    cols += ", NULL AS ALFA_TMP_ID ";
                }
            }
            // f counts the value columns added. It decides whether any query is run at all.
            int f = 0;
            for (int i = 0; i < relatedProperties.Count; i++)
            {
                AlfaProperty aProp = aClass.GetProperty(relatedProperties[i]);
                if (aProp != null && !string.IsNullOrEmpty(aProp.TechName) && aProp.Type == AlfaValueType.String)
                {
                    cols += ", " + aProp.TechName + " \r\n";
                    f++;
                    if (aProp.IsTranslatable && aClass.EnableInstanceTranslation)
                    {
                        for (int j = 0; j < ms.MultiCultureManager.MMCultures?.Count; j++)
                        {
                            AlfaMMCulture mmc = ms.MultiCultureManager.MMCultures[j];
                            if (!mmc.IsDefault && mmc.IsInstTrans)
                            {
                                cols += $", {aProp.TechName}_{mmc.BaseCulture} \r\n";
                                f++;
                            }
                        }
                    }
                }
            }
            if (f == 0)
            {
                return ret;
            }
            cols += " FROM " + aClass.DBTableName + " ";
            // lastId -1 turns the id filter off; any other value keeps only rows with a lower
            // ALFA_INSTID.
            cols += $" WHERE (ALFA_INSTID < {lastId} OR {lastId} = -1) ";
            // The object filters and the descending id order apply only outside editor mode.
            // Editor calls are limited through maxRecords instead.
            if (!bFromEditor)
            {
                if (!AlfaReference.IsNullOrEmpty(_artifact))
                {
                    cols += $" AND REFSTR = '{_artifact}' ";
                }
                if (_artifacts != null && _artifacts.Count > 0)
                {
                    cols += " AND REFSTR IN " + _artifacts.ToString_AQL() + " ";
                }
                if (!AlfaReference.IsNullOrEmpty(anObject))
                {
                    cols += $" AND REFSTR = '{anObject}' ";
                }
                cols += " ORDER BY ALFA_INSTID DESC ";
            }
            string sql = "SELECT " + cols;
            // A row limit is passed only for editor calls with maxRecords of 0 or more; all other
            // calls fetch every row.
            if (!bFromEditor || maxRecords < 0)
            {
                ret = ms.GetDataSetSql(sql);
            }
            else
            {
                ret = ms.GetDataSetSql(sql, maxRecords);
            }
            return ret;
        }

        /// <summary>
        /// Apply Mandatory Property rule
        /// </summary>
        private void CheckMandatoryPropertyRule(AlfaClass aClass, AlfaStrArray relatedProperties)
        {
            // Writes into the checked-instances table every object of the class that lacks at
            // least one target property, with the conditions joined by OR. Each kind of property
            // has its own test: reference arrays with relation support, shadow properties and
            // plain columns. With no defined or resolvable property it throws, and CheckClass
            // records that as a failed rule.
            try
            {
                instCountDB.ExecuteSql($"DELETE FROM " + TMP_CHECKED_INSTANCES);
                if (relatedProperties?.Count > 0)
                {
                    string sql = " INSERT INTO " + TMP_CHECKED_INSTANCES + " \r\n";
                    sql += " SELECT REFSTR ";
                    sql += " FROM " + aClass.DBTableName + " ";
                    sql += " WHERE ( \r\n";
                    // bSqlh records whether any property produced a condition. It decides between
                    // ' OR ' and the first term, and whether the INSERT is run.
                    bool bSqlh = false;
                    for (int c = 0; c < relatedProperties.Count; c++)
                    {
                        AlfaProperty aProp = aClass.GlobalProperties.Find(relatedProperties[c]);
                        if (aProp != null)
                        {
                            if (bSqlh)
                            {
                                sql += " OR ";
                            }
                            else
                            {
                                bSqlh = true;
                            }
                            // A reference array with relation support counts as missing when
                            // RELATIONS has no row from this object for the property name.
                            // Property names are quoted as SQL literals with single quotes
                            // doubled.
                            if (aProp.Type == AlfaValueType.ReferenceArray && aProp.HasRefSupport && !aProp.IsShadow)
                            {
                                sql += $" NOT EXISTS (SELECT 1 FROM RELATIONS WHERE FROMREF = {aClass.DBTableName}.REFSTR AND PROPERTY = '{aProp.Name.Replace("'", "''")}' ) \r\n";
                            }
                            else if (aProp.IsShadow)
                            {
                                // A shadow property is checked through its back property. A
                                // Reference back property means looking, in each class listed in
                                // TypeInfo, for a row whose column points to this object. Any
                                // other back property type means looking for a RELATIONS row that
                                // points to this object.
                                AlfaProperty backProperty = ms.ClassModelManager.GetBackProperty(aProp);
                                if (backProperty != null)
                                {
                                    if (backProperty.Type == AlfaValueType.Reference)
                                    {
                                        for (int ii = 0; ii < aProp.TypeInfo.Count; ii++)
                                        {
                                            AlfaClass tempClass = ms.FindClassByName(aProp.TypeInfo[ii]);
                                            if (tempClass == null)
                                                continue;
                                            AlfaProperty propTemp = tempClass.GlobalProperties.Find(backProperty.Name);
                                            if (propTemp != null)
                                            {
                                                sql += $" NOT EXISTS (SELECT 1 FROM {tempClass.DBTableName} WHERE {propTemp.TechName} = {aClass.DBTableName}.REFSTR ) \r\n";
                                            }
                                        }

                                    }
                                    else
                                    {
                                        sql += $" NOT EXISTS (SELECT 1 FROM RELATIONS WHERE TOREF = {aClass.DBTableName}.REFSTR AND PROPERTY = '{aProp.BackReference.Replace("'", "''")}' ) \r\n";
                                    }
                                }
                            }
                            else
                            {
                                // Any other property counts as missing when its column is NULL.
                                sql += " " + aProp.TechName + " IS NULL \r\n";
                            }
                        }
                    }
                    sql += " ) \r\n";
                    // The object filters follow the closing parenthesis, so they restrict every OR
                    // branch, e.g. WHERE ( A IS NULL OR B IS NULL ) AND REFSTR = '5-1-0'.
                    if (!AlfaReference.IsNullOrEmpty(_artifact))
                    {
                        sql += " AND REFSTR = '" + _artifact.ToString() + "'";
                    }
                    if (_artifacts != null && _artifacts.Count > 0)
                    {
                        sql += " AND REFSTR IN " + _artifacts.ToString_AQL() + " ";
                    }
                    // When none of the named properties resolved, nothing is inserted and the rule
                    // fails instead of reporting no findings.
                    if (bSqlh)
                    {
                        instCountDB.ExecuteSql(sql);
                    }
                    else
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Target properties not found."));
                    }
                }
                else
                {
                    throw new AlfaSolutionException(SolTr.Translate("Target properties not defined."));
                }
            }
            catch (Exception ex)
            {
                // Logged as info and rethrown, so CheckClass can mark the rule as failed.
                WriteInfo(ex.Message);
                throw;
            }
            return;
        }

        /// <summary>
        /// Apply SQL query rule as datset 
        /// </summary>
        public AlfaDataSet CheckSQLQueryRuleAsDataSet(AlfaClass aClass, string ruleDefinition, int maxRecords, bool bComplexSQL, AlfaReference anObject = null, AlfaModelSource aMS = null)
        {
            // Returns a REFSTR/ID dataset of the objects that the rule query reports. With
            // anObject, BASE is bound (to _artifact when that is set, else to anObject) and at
            // most one row comes back. Otherwise BASE gets no value and the whole query runs.
            // Query failures become an AlfaSolutionException whose message depends on the Complex
            // SQL flag.
            AlfaDataSet ret = new AlfaDataSet();
            ret.AddColumn("REFSTR", AlfaValueType.Reference);
            ret.AddColumn("ID", AlfaValueType.String);
            // aMS lets the caller run the queries against another model source; class metadata
            // still comes from aClass and ms.
            AlfaModelSource ams = Cntx.ModelSource;
            if (aMS != null)
            {
                ams = aMS;
            }
            bool bUseObject = !AlfaReference.IsNullOrEmpty(anObject);
            AlfaDataSet dsQuery = null;
            try
            {
                if (bUseObject)
                {
                    string sql = ruleDefinition;
                    ruleDefinition = sql = ReplaceBASE(sql, false, anObject);
                    dsQuery = ams.GetDataSetSql(sql);
                    // This path reads the reference from a column named REFSTR and returns only
                    // the first row's reference.
                    dsQuery.SetRowReferenceFromColumn("REFSTR");
                    if (dsQuery.Count > 0)
                    {
                        ret.AddEmptyRow();
                        ret.PutValue(0, "REFSTR", dsQuery[0].Reference);
                    }
                    return ret;
                }
                ruleDefinition = ReplaceBASE(ruleDefinition, true);
                if (!bComplexSQL)
                {
                    // A simple query is first run for one row only, to learn the name of its first
                    // column.
                    dsQuery = ams.GetDataSetSql(ruleDefinition, 1);
                }
                else
                {
                    dsQuery = ams.GetDataSetSql(ruleDefinition);
                }
            }
            catch (Exception ex)
            {
                // The caught exception is replaced by one of two translated messages; only the
                // complex-query message is used when Complex SQL is set.
                if (bComplexSQL)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The rule definition contains an invalid query."));
                }
                else
                {
                    throw new AlfaSolutionException(SolTr.Translate("The SQL query is either invalid or too complex. For complex queries, check the Complex SQL Query checkbox to resolve the issue."));
                }
            }

            if (bComplexSQL)
            {
                // Complex queries are copied in memory, up to maxRecords rows (no limit when it is
                // -1), without a class check. The ID is built from IDPrefix and instance id, e.g.
                // prefix 'APP' and instance 42 give 'APP-42'.
                for (int i = 0; i < dsQuery?.Count; i++)
                {
                    if (maxRecords > -1 && i >= maxRecords)
                    {
                        break; // iteration limit
                    }
                    ret.AddEmptyRow();
                    AlfaReference aBase = dsQuery.GetReference(i, dsQuery.Columns[0]);
                    if (!AlfaReference.IsNullOrEmpty(aBase))
                    {
                        ret.PutValue(ret.Count - 1, "REFSTR", aBase);
                        if (aClass.GlobalProperties.Contains("ID"))
                        {
                            ret.PutValue(ret.Count - 1, "ID", aClass.IDPrefix + "-" + aBase.InstanceId.ToString());
                        }
                    }
                }
            }
            else
            {
                string baseCol = dsQuery.Columns[0];
                
                // Simple queries are wrapped as a derived table joined to the class table. Only
                // references whose class id, the text before the first '-', equals aClass.Id and
                // that exist as rows are kept. The ID column comes from the class table when the
                // class has one.
                string sqlComplexQuery = " SELECT T." + baseCol + " ";
                if (aClass.GlobalProperties.Contains("ID"))
                {
                    sqlComplexQuery += " , C.ID ";
                }
                else
                {
                    sqlComplexQuery += " , NULL AS ID ";
                }
                sqlComplexQuery += $" FROM ({ruleDefinition}) T, {aClass.DBTableName} C \r\n ";
                string nativeClassID = $"CAST(SUBSTRING(T.{baseCol}, 1, CHARINDEX('-',T.{baseCol})-1) AS INT)";
                if (!bIsSqlServer)
                {
                    nativeClassID = $"CAST(SUBSTR(T.{baseCol}, 1, INSTR(T.{baseCol}, '-')-1) AS NUMBER) ";
                }
                sqlComplexQuery += $" WHERE {nativeClassID}  = {aClass.Id}";
                sqlComplexQuery += " AND C.REFSTR = T." + baseCol + " ";
                ret = ams.GetDataSetSql(sqlComplexQuery, maxRecords);
            }
            return ret;
        }

        /// <summary>
        ///  Replace BASE
        /// </summary>
        /// <param name="anSql">Sql</param>
        private string ReplaceBASE(string anSql, bool bReplaceByNull = false, AlfaReference anObject = null)
        {
            // Binds the BASE parameter of a native SQL text and returns the SQL with the parameter
            // values written in. The value is _artifact when it is set, otherwise anObject. With
            // bReplaceByNull, or with neither reference, nothing is supplied and every parameter
            // keeps the value the parser gave it.
            NameValueCollection parameters = new NameValueCollection();
            // The key is BASE in the current driver's parameter spelling, so the lookups below
            // find it under whichever of the two spellings matches.
            string strEntBase = AlfaDatabase.GetDbParameterName("BASE");

            if (!bReplaceByNull)
            {
                if (!AlfaReference.IsNullOrEmpty(_artifact))
                {
                    parameters.Add(strEntBase, _artifact.ToSqlString());
                }
                else if (!AlfaReference.IsNullOrEmpty(anObject))
                {
                    parameters.Add(strEntBase, anObject.ToSqlString());
                }
            }

            // Leading and trailing line breaks and spaces are removed before parsing.
            anSql = anSql.Trim('\n', '\r').Trim();
            AlfaNativeSql nsql = new AlfaNativeSql(anSql);
            NativeSqlParser parser = new NativeSqlParser(ms);
            parser.Parse(nsql.Statement);
            var paramsNative = parser.GetParams();
            for (int i = 0; i < paramsNative.Count; i++)
            {
                string paramName = paramsNative[i].Name;
                // The parser may report names with an '@' or ':' prefix. Stripping it and looking
                // up both the SQL Server and the Oracle spelling lets a definition written for
                // either driver receive the value; when both are found, the Oracle one wins
                // because it is assigned last.
                if (paramName.StartsWith("@") || paramName.StartsWith(":"))
                {
                    paramName = paramName.Substring(1);
                }
                string msSqlParamName = AlfaDatabase.GetMsSqlDbParameterName(paramName);
                string oracleParamName = AlfaDatabase.GetOracleDbParameterName(paramName);
                string value = parameters[msSqlParamName];
                string value2 = parameters[oracleParamName];
                if (!string.IsNullOrEmpty(value))
                {
                    paramsNative[i].Value = value;
                }
                if (!string.IsNullOrEmpty(value2))
                {
                    paramsNative[i].Value = value2;
                }
            }
            // The changed parameter list is written back into the parsed statement before the SQL
            // text is produced.
            parser.SetVars(nsql, paramsNative);
            nsql.ExecuteInstructions = false;
            return nsql.GetSqlText();
        }

        /// <summary>
        /// Reports whether the parsed SQL declares a BASE parameter under the current driver's
        /// parameter naming. A text that cannot be parsed counts as having none, and the error is
        /// logged at debug level.
        /// </summary>
        public static bool IsBaseParameterDefined(string anSql, AlfaModelSource ms)
        {
            try
            {
                anSql = anSql.Trim('\n', '\r').Trim();
                AlfaNativeSql sql = new AlfaNativeSql(anSql);
                NativeSqlParser parser = new NativeSqlParser(ms);
                parser.Parse(sql.Statement);
                var paramsNative = parser.GetParams();
                string strEntBase = AlfaDatabase.GetDbParameterName("BASE");
                NativeSqlParam aParamBase = paramsNative.FindByName(strEntBase);
                if (aParamBase == null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Validates a rule definition as entered in the editor and returns the collected messages
        /// with an error flag. For SQL rules the checks stop at the first failure: SELECT only, no
        /// stored procedure, a BASE parameter, exactly one named column, a reference in every row
        /// up to maxRecords, and no duplicates. Regex and mandatory-property rules report every
        /// problem they find.
        /// </summary>
        public Tuple<string, bool> GeneralRuleDefinitionValidations(DataQualityRuleType ruleType, AlfaClass aClass, AlfaStrArray relatedProperties, string ruleDefinition, int maxRecords, bool bComplexSQL)
        {
            StringBuilder ret = new StringBuilder();
            bool hasErrors = false;
            if (ruleType == DataQualityRuleType.SQLQuery)
            {
                try
                {
                    NameValueCollection parameters = new NameValueCollection();

                    try
                    {
                        if (!NativeSqlParser.IsSelectStatement(ruleDefinition, ms))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Only SELECT statements in native SQL are allowed."));
                        }
                        (bool bIsStoredProcedure, StoredProcedureType procType) = NativeSqlParser.IsStoredProcedure(ruleDefinition);
                        if (bIsStoredProcedure)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Only SELECT statements in native SQL are allowed."));
                        }
                    }
                    catch (AlfaSolutionException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Only SELECT statements in native SQL are allowed."));
                    }

                    string firstColName = "";
                    if (!IsBaseParameterDefined(ruleDefinition, ms))
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The rule definition is invalid: BASE parameter not included."));
                    }
                    else
                    {
                        // BASE is left without a value for the test runs, so the query is checked
                        // for shape rather than for one object.
                        ruleDefinition = ReplaceBASE(ruleDefinition, true);
                    }
                    string sql = ruleDefinition;
                    AlfaDataSet queryRes = null;
                    try
                    {
                        // The first run, a single row for simple queries, only establishes the
                        // result columns.
                        if (!bComplexSQL)
                        {
                            queryRes = ms.GetDataSetSql(sql, 1);
                        }
                        else
                        {
                            queryRes = ms.GetDataSetSql(sql);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (bComplexSQL)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The rule definition contains an invalid query."));
                        }
                        else
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The rule definition contains an invalid query.") + " "
                                + SolTr.Translate("This might be solved in some cases (e.g.: WITH statement) by enabling 'Complex SQL' for this rule."));
                        }
                    }
                    // Exactly one column is allowed, and it must have a name, because the
                    // following steps read it by name.
                    if (queryRes.Columns.Count > 1)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The rule definition returns more than 1 column."));
                    }
                    else if (queryRes.Columns.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The rule definition does not return any column."));
                    }
                    else
                    {
                        firstColName = queryRes.Columns[0];
                        if (string.IsNullOrEmpty(firstColName))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Please define the name of the first column of the rule definition."));
                        }
                    }

                    sql = ruleDefinition;
                    try
                    {
                        // All rows are fetched when there is no limit (-1) or the query is
                        // complex; otherwise only maxRecords rows are fetched.
                        if (maxRecords == -1 | bComplexSQL)
                        {
                            queryRes = ms.GetDataSetSql(sql);
                        }
                        else
                        {
                            queryRes = ms.GetDataSetSql(sql, maxRecords);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The rule definition must return a valid reference value."));
                    }
                    try
                    {
                        // Every row within maxRecords must yield a reference from the first
                        // column. A parse failure or an empty value gives the same message.
                        queryRes.SetRowReferenceFromColumn(firstColName);
                        for (int i = 0; i < queryRes.Count; i++)
                        {
                            if (maxRecords == -1 || i < maxRecords)
                            {
                                if (AlfaReference.IsNullOrEmpty(queryRes[i].Reference))
                                {
                                    throw new AlfaSolutionException(SolTr.Translate("The rule definition must return a valid reference value."));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The rule definition must return a valid reference value."));
                    }

                    if (!bComplexSQL)
                    {
                        AlfaDataSet dsDupCheck = null;
                        try
                        {
                            // For simple queries duplicates are checked in SQL: class-table rows
                            // whose REFSTR appears in the query result are grouped by REFSTR, and
                            // any group with more than one row fails.
                            string sqlCheckDups = $" SELECT REFSTR FROM {aClass.DBTableName} WHERE REFSTR IN ( {ruleDefinition} ) GROUP BY REFSTR HAVING COUNT(1) > 1 ";
                            dsDupCheck = ms.GetDataSetSql(sqlCheckDups, 1);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                            throw new AlfaSolutionException(SolTr.Translate("The rule definition must return a valid reference value."));
                        }
                        if (dsDupCheck?.Count > 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The rule definition cannot return duplicates."));
                        }
                    }
                    else
                    {
                        // Complex queries are checked in memory over the first maxRecords rows;
                        // both an empty reference and a reference seen before fail.
                        List<AlfaReference> aRefs = new List<AlfaReference>();
                        // check duplicates
                        try
                        {
                            for (int i = 0; i < queryRes.Count; i++)
                            {
                                if (maxRecords == -1 || i < maxRecords)
                                {
                                    if (AlfaReference.IsNullOrEmpty(queryRes[i].Reference))
                                    {
                                        throw new AlfaSolutionException(SolTr.Translate("The rule definition must return a valid reference value."));
                                    }
                                    if (aRefs.Contains(queryRes[i].Reference))
                                    {
                                        throw new AlfaSolutionException(SolTr.Translate("The rule definition cannot return duplicates."));
                                    }
                                    aRefs.Add(queryRes[i].Reference);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                            throw new AlfaSolutionException(SolTr.Translate("The rule definition must return a valid reference value."));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every thrown message ends here, so at most one SQL problem is reported per
                    // call.
                    hasErrors = true;
                    ret.AppendLine(ex.Message);
                }
            }
            else if (ruleType == DataQualityRuleType.RegularExpression)
            {
                // An invalid pattern is reported, and the property checks below still run, so the
                // user sees every problem at once.
                if (!IsValidRegex(ruleDefinition))
                {
                    hasErrors = true;
                    ret.AppendLine(SolTr.Translate("The rule definition does not contain a valid regular expression."));
                }
                for (int i = 0; i < relatedProperties?.Count; i++)
                {
                    AlfaProperty aProp = aClass.GlobalProperties.Find(relatedProperties[i]);
                    if (aProp == null)
                    {
                        hasErrors = true;
                        ret.AppendLine(string.Format(SolTr.Translate("The class {0} does not contain a property named {1}."), aClass.Name, relatedProperties[i]));
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(aProp.TechName))
                        {
                            hasErrors = true;
                            ret.AppendLine(string.Format(SolTr.Translate("The property {0} does not have technical name."), relatedProperties[i]));
                        }
                        // Non-string properties are ignored by the regex scan, which selects
                        // String columns only. This is therefore a note and does not set
                        // hasErrors.
                        if (aProp.Type != AlfaValueType.String)
                        {
                            ret.AppendLine(SolTr.Translate("Regular Expressions only apply to string properties. Properties of other types will be ignored."));
                        }
                    }
                }
            }
            else if (ruleType == DataQualityRuleType.MandatoryProperty)
            {
                // Mandatory-property rules only need each target property to exist and to have a
                // tech name; a null list passes without messages.
                for (int i = 0; i < relatedProperties?.Count; i++)
                {
                    AlfaProperty aProp = aClass.GlobalProperties.Find(relatedProperties[i]);
                    if (aProp == null)
                    {
                        ret.AppendLine(string.Format(SolTr.Translate("The class {0} does not contain a property named {1}."), aClass.Name, relatedProperties[i]));
                        hasErrors = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(aProp.TechName))
                        {
                            hasErrors = true;
                            ret.AppendLine(string.Format(SolTr.Translate("The property {0} does not have technical name."), relatedProperties[i]));
                        }
                    }
                }
            }
            return new Tuple<string, bool>(ret.ToString(), hasErrors);
        }

        /// <summary>
        /// Apply Regular Expression Rule as dataset
        /// </summary>
        public AlfaDataSet CheckRegExpressionRuleAsDataSet(AlfaClass aClass, AlfaStrArray relatedProperties, string ruleDefinition, int maxRecords, AlfaReference anObject = null)
        {
            // Regex check for the editor: returns REFSTR and ID of objects with at least one
            // target value that fails the pattern, and stops once maxRecords findings are
            // collected (-1 means no limit). An empty property list gives an empty result, and an
            // invalid pattern throws.
            AlfaDataSet ret = new AlfaDataSet();
            ret.AddColumn("REFSTR", AlfaValueType.Reference);
            ret.AddColumn("ID", AlfaValueType.String);

            if (relatedProperties?.Count == 0)
            {
                return ret;
            }
            if (!IsValidRegex(ruleDefinition))
            {
                throw new AlfaSolutionException("The rule definition does not contain a valid regular expression.");
            }

            int total = 0;
            // Editor mode is used, so the fetch is limited by maxRecords and the ID comes from
            // ALFA_TMP_ID.
            AlfaDataSet ds = ValidateExpressionRule_GetNextChunkOfInstances(aClass, relatedProperties, -1, true, maxRecords, anObject);
            for (int i = 0; i < ds?.Count; i++)
            {
                AlfaReference aRef = ds.GetReference(i, "REFSTR"); ;
                bool match = false;
                // Same column walk as the bulk regex check: start after REFSTR and ALFA_INSTID,
                // skip columns that map to no property, and stop at the first mismatch, including
                // translated columns.
                for (int j = 2; j < ds.Columns.Count; j++)
                {
                    string colName = ds.Columns[j];
                    AlfaProperty p = aClass.GetPropertyByTechName(colName);
                    if (p != null)
                    {
                        string value = ds.GetString(i, colName);
                        try
                        {
                            Regex rg = new Regex(ruleDefinition);
                            match = rg.IsMatch(value);
                        }
                        catch (Exception ex)
                        {
                            match = false;
                        }
                        if (!match)
                        {
                            break;
                        }
                        else if (p.IsTranslatable && aClass.EnableInstanceTranslation)
                        {
                            for (int k = 0; k < ms.MultiCultureManager.MMCultures?.Count; k++)
                            {
                                AlfaMMCulture mmc = ms.MultiCultureManager.MMCultures[k];
                                if (!mmc.IsDefault && mmc.IsInstTrans)
                                {
                                    colName = $"{p.TechName}_{mmc.BaseCulture}";
                                    if (ds.Columns.Contains(colName))
                                    {
                                        value = ds.GetString(i, colName);
                                        try
                                        {
                                            Regex rg = new Regex(ruleDefinition);
                                            match = rg.IsMatch(value);
                                        }
                                        catch (Exception ex)
                                        {
                                            match = false;
                                        }
                                        if (!match)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (!match)
                        {
                            break;
                        }
                    }
                }
                if (!match)
                {
                    total++;
                    AlfaDataSetRow row = ret.AddEmptyRow();
                    row.Values[0].Set(aRef);
                    // ALFA_TMP_ID exists only in editor mode, and an empty value leaves the ID
                    // cell unset.
                    if (ds.GetColIndex("ALFA_TMP_ID") > -1)
                    {
                        string id = ds.GetString(i, "ALFA_TMP_ID");
                        if (!string.IsNullOrEmpty(id))
                        {
                            row.Values[1].Set(id);
                        }
                    }
                    // The fetch is already limited to maxRecords rows; this check also stops early
                    // once that many findings are collected.
                    if (maxRecords > -1 && total >= maxRecords)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Apply Mandatory Property rule as dataset
        /// </summary>
        public AlfaDataSet CheckMandatoryPropertyRuleAsDataSet(AlfaClass aClass, AlfaStrArray relatedProperties, int maxRecords, AlfaReference anObject = null, AlfaModelSource aMS = null)
        {
            // Returns REFSTR and ID of the objects that lack at least one target property, using
            // the same per-kind tests as CheckMandatoryPropertyRule but as a query. With anObject
            // the filter reads, e.g., WHERE ( REFSTR = '5-1-0' AND ( A IS NULL OR B IS NULL ) ).
            // If no property resolves, no query runs and the empty two-column dataset is returned.
            AlfaDataSet ret = new AlfaDataSet();
            ret.AddColumn("REFSTR", AlfaValueType.Reference);
            ret.AddColumn("ID", AlfaValueType.String);
            // aMS picks the model source that runs the query; shadow-property lookups still use
            // ms.
            AlfaModelSource ams = Cntx.ModelSource;
            if (aMS != null)
            {
                ams = aMS;
            }
            if (relatedProperties?.Count > 0)
            {
                string sql = " SELECT REFSTR ";
                if (aClass.GlobalProperties.Contains("ID"))
                {
                    sql += ", ID ";
                }
                else
                {
                    sql += ", NULL AS ID ";
                }
                sql += " FROM " + aClass.DBTableName + " ";
                sql += " WHERE ( \r\n";
                if (!AlfaReference.IsNullOrEmpty(anObject))
                {
                    sql += " REFSTR = '" + anObject.ToString() + "' AND \r\n";
                }
                bool bSqlh = false;
                for (int i = 0; i < relatedProperties.Count; i++)
                {
                    AlfaProperty aProp = aClass.GlobalProperties.Find(relatedProperties[i]);
                    if (aProp != null)
                    {
                        if (bSqlh)
                        {
                            sql += " OR ";
                        }
                        else
                        {
                            // The inner parenthesis opens with the first resolved property and is
                            // closed after the loop only if it was opened, so the OR terms stay
                            // grouped behind the object condition.
                            sql += " ( ";
                            bSqlh = true;
                        }
                        if (aProp.Type == AlfaValueType.ReferenceArray && aProp.HasRefSupport && !aProp.IsShadow)
                        {
                            sql += $" NOT EXISTS (SELECT 1 FROM RELATIONS WHERE FROMREF = {aClass.DBTableName}.REFSTR AND PROPERTY = '{aProp.Name.Replace("'", "''")}' ) \r\n";
                        }
                        else if (aProp.IsShadow)
                        {
                            AlfaProperty backProperty = ms.ClassModelManager.GetBackProperty(aProp);
                            if (backProperty.Type == AlfaValueType.Reference)
                            {
                                for (int ii = 0; ii < aProp.TypeInfo.Count; ii++)
                                {
                                    AlfaClass tempClass = ms.FindClassByName(aProp.TypeInfo[ii]);
                                    if (tempClass == null)
                                        continue;
                                    AlfaProperty propTemp = tempClass.GlobalProperties.Find(backProperty.Name);
                                    if (propTemp != null)
                                    {
                                        sql += $" NOT EXISTS (SELECT 1 FROM {tempClass.DBTableName} WHERE {propTemp.TechName} = {aClass.DBTableName}.REFSTR ) \r\n";
                                    }
                                }

                            }
                            else
                            {
                                sql += $" NOT EXISTS (SELECT 1 FROM RELATIONS WHERE TOREF = {aClass.DBTableName}.REFSTR AND PROPERTY = '{aProp.BackReference.Replace("'", "''")}' ) \r\n";
                            }
                        }
                        else
                        {
                            sql += " " + aProp.TechName + " IS NULL \r\n";
                        }
                    }
                }
                if (bSqlh)
                {
                    sql += " ) ";
                }
                sql += " ) \r\n";
                if (bSqlh)
                {
                    // The query runs only when at least one property produced a condition.
                    ret = ams.GetDataSetSql(sql, maxRecords);
                }                
            }
            return ret;
        }

        /// <summary>
        /// Get column name for sql query.
        /// </summary>
        private string GetColName(string sql, int colIndex, bool bComplexSQL, bool bThrowException = true)
        {
            // Runs the query with BASE unbound to read the name of one result column. Simple
            // queries are fetched with a row limit of 0 and complex ones in full. An index out of
            // range gives an empty string. A failing query throws 'Invalid query' unless
            // bThrowException is false, in which case it also returns an empty string.
            string rsql = ReplaceBASE(sql, true);
            try
            {
                AlfaDataSet ds = null;
                if (!bComplexSQL)
                {
                    ds = Cntx.ModelSource.GetDataSetSql(rsql, 0);
                }
                else
                {
                    ds = Cntx.ModelSource.GetDataSetSql(rsql);
                }
                if (ds != null && ds.Columns.Count > colIndex)
                {
                    return ds.Columns[colIndex];
                }
            }
            catch (Exception ex)
            {
                if (bThrowException)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Invalid query: {0}"), sql));
                }
            }
            return "";
        }

        /// <summary>
        /// Apply SQL query rule
        /// </summary>
        private void CheckSQLQueryRule(AlfaClass aClass, string ruleDefinition, bool bComplexSQL)
        {
            // Fills the checked-instances table with the objects of aClass that the rule query
            // returns. First it checks that the query is a plain SELECT, that it uses BASE when a
            // single object is scanned, and that its first column has a name. Any failure during
            // the fill is logged and rethrown, so CheckClass marks the rule as failed.
            instCountDB.ExecuteSql($"DELETE FROM " + TMP_CHECKED_INSTANCES);
            NameValueCollection parameters = new NameValueCollection();
            try
            {
                if (!NativeSqlParser.IsSelectStatement(ruleDefinition, ms))
                {
                    throw new AlfaSolutionException(SolTr.Translate("Only SELECT statements in native SQL are allowed."));
                }
                (bool bIsStoredProcedure, StoredProcedureType procType) = NativeSqlParser.IsStoredProcedure(ruleDefinition);
                if (bIsStoredProcedure)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Only SELECT statements in native SQL are allowed."));
                }
            }
            catch (AlfaSolutionException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new AlfaSolutionException(SolTr.Translate("Only SELECT statements in native SQL are allowed."));
            }
            // When one object is scanned, the query must take it through BASE; without that it
            // would return objects unrelated to the scan target.
            if (!AlfaReference.IsNullOrEmpty(_artifact))
            {
                // When scanning a single object, the BASE parameter must be used
                if (!IsBaseParameterDefined(ruleDefinition, ms))
                {
                    throw new AlfaSolutionException(SolTr.Translate("The rule definition is invalid: BASE parameter not included."));
                }
            }
            // The first column's name is needed because the simple path selects T.<column> from
            // the wrapped query.
            string colName = GetColName(ruleDefinition, 0, bComplexSQL);
            if (string.IsNullOrEmpty(colName))
            {
                throw new AlfaSolutionException(SolTr.Translate("The rule definition is invalid: the name of the first column is not defined."));
            }
            try
            {
                // Here BASE is bound to _artifact when one object is scanned; with no object it
                // gets no value.
                ruleDefinition = ReplaceBASE(ruleDefinition);
                if (bComplexSQL)
                {
                    // Complex queries run once through ms and are filtered in C#. Empty
                    // references, references outside the object filters and references of other
                    // classes are dropped, and each kept reference becomes its own INSERT ...
                    // VALUES statement.
                    AlfaStrArray sqlList = new AlfaStrArray();
                    int iTotal = 0;
                    AlfaDataSet ds = ms.GetDataSetSql(ruleDefinition);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference aBase = ds.GetReference(i, ds.Columns[0]);
                        if (AlfaReference.IsNullOrEmpty(aBase)) continue;
                        if (!AlfaReference.IsNullOrEmpty(_artifact))
                        {
                            if (aBase != _artifact) continue;
                        }
                        else if (_artifacts != null && _artifacts.Count > 0 && !_artifacts.Contains(aBase)) continue;
                        if (aBase.ClassId == aClass.Id)
                        {
                            string sql = $" INSERT INTO {TMP_CHECKED_INSTANCES} (REFSTR) VALUES ('{aBase.ToString()}')\r\n";
                            sqlList.Add(sql);
                            iTotal++;
                            // With chunkSize 500, the queue is executed when it reaches 501
                            // statements; the rest runs after the loop.
                            if (iTotal > chunkSize)
                            {
                                try
                                {
                                    AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, sqlList, true);
                                }
                                finally
                                {
                                    sqlList.Clear();
                                    iTotal = 0;
                                }
                            }
                        }
                    }
                    if (iTotal > 0)
                    {
                        AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, sqlList, true);
                    }
                }
                else
                {
                    // Simple queries stay in the database as INSERT ... SELECT over the query used
                    // as a derived table. References are kept when their class id, the text before
                    // the first '-', equals aClass.Id, e.g. '12-7-0' passes for class 12; then the
                    // object filters apply.
                    string sql = " INSERT INTO " + TMP_CHECKED_INSTANCES + " \r\n";
                    sql += $" SELECT T.{colName} FROM ({ruleDefinition}) T \r\n ";
                    string nativeClassID = $"CAST(SUBSTRING(T.{colName}, 1, CHARINDEX('-',T.{colName})-1) AS INT)";
                    if (!bIsSqlServer)
                    {
                        nativeClassID = $"CAST(SUBSTR(T.{colName}, 1, INSTR(T.{colName}, '-')-1) AS NUMBER) ";
                    }
                    sql += $" WHERE {nativeClassID}  = {aClass.Id}";
                    if (!AlfaReference.IsNullOrEmpty(_artifact))
                    {
                        sql += $" AND T.{colName} = '{_artifact.ToString()}'";
                    }
                    else if (_artifacts != null && _artifacts.Count > 0)
                    {
                        sql += $" AND T.{colName} IN {_artifacts.ToString_AQL()} ";
                    }
                    instCountDB.ExecuteSql(sql);
                }

            }
            catch (Exception ex)
            {
                WriteInfo(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Generate instances in temporary tables by class, stereotype and rule type analysis.
        /// </summary>
        /// <param name="aClass">Class</param>
        /// <param name="ruleType">Rule type</param>
        /// <param name="ruleDefinition">Sql query or regular expression</param>
        /// <param name="relatedProperties">Related Properties.</param>
        /// <param name="curClassId">Class ID</param>
        /// <param name="aRule">Rule</param>
        private void CheckClass(AlfaClass aClass, string ruleType, string ruleDefinition, AlfaStrArray relatedProperties, int curClassId, AlfaReference aRule, string dbTableName, bool bComplexSQL)
        {
            // Runs one rule against one class table and moves the violators into the
            // scanned-findings table. The rule type is matched on its stored display text. SQL and
            // regex rules with an empty definition, and unknown types, do nothing and report 0
            // findings. Any failure, thrown or returned by the regex check, adds the rule to the
            // failed-rules table so its stored findings are not deleted later.
            if (!aClass.HasTable) { return; }
            int iNewInstCount = 0;
            bool bError = false;
            try
            {
                if (ruleType == GetEnumName(DataQualityRuleType.MandatoryProperty))
                {
                    CheckMandatoryPropertyRule(aClass, relatedProperties);
                    iNewInstCount = GenerateInstancesFromTmp(aRule, dbTableName);
                }
                else if (ruleType == GetEnumName(DataQualityRuleType.SQLQuery) && !string.IsNullOrEmpty(ruleDefinition))
                {
                    CheckSQLQueryRule(aClass, ruleDefinition, bComplexSQL);
                    iNewInstCount = GenerateInstancesFromTmp(aRule, dbTableName);
                }
                else if (ruleType == GetEnumName(DataQualityRuleType.RegularExpression) && !string.IsNullOrEmpty(ruleDefinition))
                {
                    bError = CheckRegExpressionRule(aClass, ruleDefinition, relatedProperties);
                    // The regex check returns its failure instead of throwing, so
                    // GenerateInstancesFromTmp is skipped explicitly for a failed rule.
                    if (!bError)
                    {
                        iNewInstCount = GenerateInstancesFromTmp(aRule, dbTableName);
                    }
                }
                if (!bError)
                {
                    string strLog = string.Format(SolTr.Translate("{0} object data quality findings detected."), iNewInstCount);
                    WriteInfo(strLog);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the checks end here; their only trace is the failed-rule row and
                // the log line below.
                bError = true;
            }
            if (bError)
            {
                // Error in Rule, to ensure the findings are not deleted.
                string sqlRuleCheckFail = $"INSERT INTO {TMP_RULES_FAILED_NODELETE} (REFSTR) VALUES ('{aRule.ToString()}')";
                // Without this row, the delete step in UpdateFromTmpTables would treat every
                // stored finding of the rule as no longer reproduced.
                instCountDB.ExecuteSql(sqlRuleCheckFail);
                string strLog = string.Format(SolTr.Translate("The execution of the data quality rule '{0} failed. Old findings will not be removed for this rule."), aRule.ToString());
                WriteInfo(strLog);
            }
        }

        /// <summary>
        /// Empty or whitespace patterns are invalid. Matching against an empty string forces the
        /// pattern to be parsed, so a syntax error surfaces as ArgumentException. That and any
        /// other exception are logged as warnings and give false.
        /// </summary>
        private bool IsValidRegex(string pattern)
        {
            if (string.IsNullOrWhiteSpace(pattern))
            {
                return false;
            }
            try
            {
                _ = Regex.Match("", pattern);
            }
            catch (ArgumentException)
            {
                WriteWarning(string.Format(SolTr.Translate("Invalid Regular Expression detected: {0}"), pattern));
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                WriteWarning(string.Format(SolTr.Translate("An error occurred validating the regular expression: {0}"), ex.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get score SQL sub-query
        /// </summary>
        /// <param name="totalRules">Total rules of the class</param>
        /// <param name="classId">Class ID</param>
        /// <param name="tableName">Table name</param>
        private string GetScoreSubQuery(int totalRules, int classId, string tableName, string findingsScannedTable)
        {
            // Builds a correlated subquery for an UPDATE of tableName: 100 minus 100 times the
            // object's unwaived findings divided by totalRules. Findings count only when they are
            // listed in findingsScannedTable and still present in the findings table, so deleted
            // ones drop out. With 4 rules and 1 finding it yields 75; callers pass totalRules of
            // at least 1.
            string sql = "";
            string value = "INT";
            if (!bIsSqlServer)
            {
                value = "NUMBER";
            }
            sql = sql + $" SELECT CAST(100 - (COUNT(1)*100/{totalRules}) AS {value}) \r\n";
            // The object is tied to the outer UPDATE through tableName.REFSTR, so the subquery is
            // valid only inside an UPDATE of that table.
            sql += $" FROM {OBJECT_DATA_QUALITY_FINDING_TABLENAME} N, {findingsScannedTable} F WHERE N.REFSTR = F.REFSTR AND F.OBJECT = {tableName}.REFSTR AND (N.WAIVERGRANTED IS NULL OR N.WAIVERGRANTED = 0) \r\n ";
            return sql;
        }

        /// <summary>
        /// Get max severity SQL sub-query
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="tableName">Table name</param>
        private string GetMaxSeveritySubQuery(int classId, string tableName, string findingsScannedTable)
        {
            // Builds a correlated subquery that returns the name of the highest severity among the
            // object's unwaived findings listed in findingsScannedTable. Each rule's severity name
            // is mapped to its GetSeverityValue number, the largest number is kept and mapped back
            // to its name, and unknown names map to the None value. With no findings no row comes
            // back, and callers replace that with the None name.
            string sql = "";
            sql += $" SELECT CASE WHEN T1.SEVERITY_PRIO = {GetSeverityValue(ms, DataQualityRulesManager.DataQualityRuleSeverity.Error)} THEN '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Error, false)}' ";
            sql += $" WHEN T1.SEVERITY_PRIO = {GetSeverityValue(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning)} THEN '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning, false)}' \r\n ";
            sql += $" WHEN T1.SEVERITY_PRIO = {GetSeverityValue(ms, DataQualityRulesManager.DataQualityRuleSeverity.Hint)} THEN '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Hint, false)}' \r\n ";
            sql += " ELSE '" + DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.None, false) + "' END AS SEVERITY \r\n ";
            sql += "  FROM( \r\n ";
            sql += " SELECT SEVERITY_PRIO FROM( \r\n ";
            // SQL Server keeps the top row of the descending order with TOP 1, while Oracle
            // filters the ordered derived table with ROWNUM < 2 in the outer query.
            if (bIsSqlServer)
            {
                sql += " SELECT TOP 1 SEVERITY_PRIO FROM( \r\n ";
            }
            else
            {
                sql += " SELECT SEVERITY_PRIO FROM( \r\n ";
            }
            sql += $" SELECT CASE WHEN R.SEVERITY = '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Error, false)}' THEN {GetSeverityValue(ms, DataQualityRulesManager.DataQualityRuleSeverity.Error)} \r\n ";
            sql += $" WHEN R.SEVERITY = '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning, false)}' THEN {GetSeverityValue(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning)} \r\n ";
            sql += $" WHEN R.SEVERITY = '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Hint, false)}' THEN {GetSeverityValue(ms, DataQualityRulesManager.DataQualityRuleSeverity.Hint)} \r\n ";
            sql += $" ELSE {GetSeverityValue(ms, DataQualityRulesManager.DataQualityRuleSeverity.None)} END AS SEVERITY_PRIO\r\n ";
            sql += $" FROM {findingsScannedTable} N, {OBJECT_DATA_QUALITY_FINDING_TABLENAME} F\r\n ";
            sql += " , " + DATAQUALITYRULE_TABLENAME + " R \r\n ";
            sql += " WHERE N.REFSTR = F.REFSTR AND R.REFSTR = F.DATAQUALITYRULE ";
            sql += " AND F.OBJECT = " + tableName + ".REFSTR \r\n ";
            sql += " AND (F.WAIVERGRANTED IS NULL OR F.WAIVERGRANTED = 0 ) \r\n";
            sql += " ) T\r\n  ";
            sql += " ORDER BY T.SEVERITY_PRIO DESC ) T2 \r\n ";
            sql += "  ) T1 ";
            if (!bIsSqlServer)
            {
                sql += " WHERE ROWNUM < 2 \r\n ";
            }
            return sql;
        }

        /// <summary>
        /// Get Computed rules from all rules
        /// </summary>
        /// <param name="classId">Class ID</param>
        private AlfaDataSet GetRuleCalculationsFromAllRules(int classId, AlfaRefArray rulesList)
        {
            // Counts the applicable rules of a class, which is the score's denominator. When a
            // rules list narrows the scan, the count comes from the unfiltered table, so a partial
            // rescan still scores objects against every applicable rule of the class.
            string sql = "";
            if (rulesList == null || rulesList.Count == 0)
            {
                sql = $"SELECT COUNT(1) AS TOTAL_RULES FROM {TMP_APPLICABLE_DATAQUALITYRULES} WHERE CLASSID = {classId} AND ISAPPLICABLE = 1 ";
            }
            else
            {
                sql = $"SELECT COUNT(1) AS TOTAL_RULES FROM {TMP_APPLICABLE_DATAQUALITYRULES_ALL} WHERE CLASSID = {classId} AND ISAPPLICABLE = 1 ";
            }
            AlfaDataSet dsRuleCalculationsFromAll = ms.GetDataSetSql(sql);
            return dsRuleCalculationsFromAll;
        }

        /// <summary>
        /// Generate data quality rules in temporary tables (second version).
        /// </summary>
        /// <param name="rulesList">List of rules</param>
        private void GenerateDataQualityRulesNew(AlfaRefArray rulesList)
        {
            // Builds one INSERT ... SELECT template with {0} for the target table and {1} for an
            // extra rule filter, then runs it twice: into the filtered table with rulesList and
            // into the unfiltered table without it. Each row pairs a rule with a class named in
            // its TARGETCLASSES, is numbered by TMPID, and carries ISAPPLICABLE computed in SQL.
            string sql = "";
            // The template goes through string.Format, so it must not contain any braces other
            // than {0} and {1}.
            sql += " INSERT INTO {0} \r\n";
            sql += " SELECT C.TECH_NAME, ";
            if (!bIsSqlServer)
            {
                sql += " ROWNUM AS TMPID,";
            }
            else
            {
                sql += " ROW_NUMBER() OVER (ORDER BY (SELECT 1)) AS TMPID,";
            }
            sql += " R.REFSTR, C.CLASSID, C.PARENTCLASSID AS RULECLASSID, C.PARENTCLASSNAME AS RULECLASSNAME, C.CLASSNAME, R.TARGETPROPERTIES, R.RULEDEFINITION, R.RULETYPE, R.SEVERITY, R.REFSTR AS RULEREF \r\n";
            // A missing VALIDFROM counts as yesterday and a missing VALIDTO as tomorrow, both at
            // the current time of day, so open ends do not exclude a rule. Oracle uses NVL in
            // place of ISNULL.
            string strValidFrom = " ISNULL(R.VALIDFROM, " + GetDateTimeSql(DateTime.Now.AddDays(-1), ms.Alias.DatabaseDriver) + ") ";
            string strValidTo = " ISNULL(R.VALIDTO, " + GetDateTimeSql(DateTime.Now.AddDays(1), ms.Alias.DatabaseDriver) + ") ";
            if (!bIsSqlServer)
            {
                strValidFrom = " NVL(R.VALIDFROM, " + GetDateTimeSql(DateTime.Now.AddDays(-1), ms.Alias.DatabaseDriver) + ") ";
                strValidTo = " NVL(R.VALIDTO, " + GetDateTimeSql(DateTime.Now.AddDays(1), ms.Alias.DatabaseDriver) + ") ";
            }
            sql += " , R.NAME, R.ISACTIVE, R.VALIDFROM, R.VALIDTO  ";
            // ISAPPLICABLE is 0 for inactive rules, for rules lacking severity, target classes or
            // type, for non-SQL rules without target properties, for non-mandatory rules without a
            // definition, and for rules outside the validity window; it is 1 otherwise.
            sql += " , CASE WHEN R.ISACTIVE IS NULL OR R.ISACTIVE = 0 OR R.SEVERITY IS NULL OR R.TARGETCLASSES IS NULL OR R.RULETYPE IS NULL THEN 0  \r\n";
            sql += "\tWHEN R.TARGETPROPERTIES IS NULL AND R.RULETYPE != '" + GetEnumName(DataQualityRuleType.SQLQuery) + "' THEN 0  \r\n";
            sql += "\tWHEN  R.RULEDEFINITION IS NULL AND R.RULETYPE != '" + GetEnumName(DataQualityRuleType.MandatoryProperty) + "' THEN 0  \r\n";
            sql += $"   WHEN {GetDateTimeSql(DateTime.Now, ms.Alias.DatabaseDriver)} NOT BETWEEN {strValidFrom} AND {strValidTo} THEN 0 \r\n";
            sql += "    ELSE 1 END AS ISAPPLICABLE,  \r\n";
            sql += "    R.COMPLEXSQL ";
            sql += " FROM " + DATAQUALITYRULE_TABLENAME + " R \r\n";

            // ALFACLASS is read as pairs in which class and parent are the same class, so a rule
            // matches only the classes named in its TARGETCLASSES, not their subclasses.
            sql += ", (SELECT CLASSNAME AS TECH_NAME, CLASSID, CLASSNAME,CLASSID AS PARENTCLASSID, CLASSNAME AS PARENTCLASSNAME FROM ALFACLASS) C \r\n ";
            sql += " WHERE ";
            sql += " EXISTS (SELECT 1 FROM " + TMP_TARGETCLASSES_RULE + " RT WHERE RT.REFSTR = R.REFSTR AND RT.CLASSNAME = C.PARENTCLASSNAME) \r\n";
            sql += " {1} ";
            // At most one class filter applies: the object's class first, then _classIds, then
            // _classId.
            if (!AlfaReference.IsNullOrEmpty(_artifact))
            {
                sql += $" AND C.CLASSID = {_artifact.ClassId} \r\n ";
            }
            else if (_classIds != null && _classIds.Count > 0)
            {
                sql += " AND C.CLASSID IN (" + _classIds.ToCommaString() + ") \r\n ";
            }
            else if (_classId != 0)
            {
                sql += $" AND C.CLASSID = {_classId} \r\n ";
            }

            string sqlBase = sql;
            // Only the filtered table gets the rulesList condition, which limits which rules
            // ScanApplicableRules evaluates.
            if (rulesList != null && rulesList.Count > 0)
            {
                sql = string.Format(sqlBase, TMP_APPLICABLE_DATAQUALITYRULES, " AND R.REFSTR IN " + rulesList.ToString_AQL() + " \r\n "); ;
            }
            else
            {
                sql = string.Format(sqlBase, TMP_APPLICABLE_DATAQUALITYRULES, "");
            }
            instCountDB.ExecuteSql(sql);

            // The unfiltered copy covers all target classes and rules, and is read only for rule
            // counts.
            sql = string.Format(sqlBase, TMP_APPLICABLE_DATAQUALITYRULES_ALL, "");
            instCountDB.ExecuteSql(sql);
        }

        /// <summary>
        /// Get data quality rules from temporary tables from the current tmpID generated.
        /// </summary>
        /// <param name="lastId">Last ID of the temporary table.</param>
        private AlfaDataSet GetDataQualityRules(int lastId = -1)
        {
            // Reads rule/class rows from the filtered table, highest TMPID first. lastId -1
            // returns all rows, and any other value only rows with a lower TMPID. The read goes
            // through ms, while the rows were written on the dedicated connection.
            string sql = " N.* \r\n ";
            sql = sql + " FROM " + TMP_APPLICABLE_DATAQUALITYRULES + " N ";
            sql += $" WHERE (N.TMPID < {lastId} OR {lastId} = -1) ";
            sql += " ORDER BY N.TMPID DESC ";

            sql = "SELECT " + sql;
            AlfaDataSet data = ms.GetDataSetSql(sql);
            return data;
        }

        /// <summary>
        /// Generate temporary table with data for quality rules calculations.
        /// </summary>
        private void CreateTmpTables()
        {
            // Drops and recreates every work table, copying column shapes from real tables with a
            // 'WHERE 1 = 0' select (SELECT ... INTO on SQL Server, CREATE TABLE ... AS on Oracle)
            // and indexing the join columns. Only the target-class table is filled here. The
            // scanned-findings table must be created before the two refresh tables and the
            // new-instance table, which copy its columns.
            string sql = "";
            instCountDB.DeleteTableIfExists(TMP_TARGETCLASSES_RULE);
            if (!bIsSqlServer)
            {
                // Oracle creates the empty table first, then replaces each CRLF in TARGETCLASSES
                // with '?' and splits on it, giving one row per class name.
                sql = " CREATE TABLE " + TMP_TARGETCLASSES_RULE + " AS SELECT A.REFSTR, C.CLASSNAME FROM APPLICATION A, ALFACLASS C WHERE 1 = 0 \r\n ";
                instCountDB.ExecuteSql(sql);
                string quotes = @"\?\";
                sql = " INSERT INTO " + TMP_TARGETCLASSES_RULE + " (REFSTR, CLASSNAME) \r\n";
                sql += " with t as \r\n";
                sql += "\t(SELECT REFSTR, REPLACE(TARGETCLASSES, CHR(13)||CHR(10), '?') AS col FROM " + DATAQUALITYRULE_TABLENAME + ") \r\n";
                sql += "\tselect REFSTR, regexp_substr(col, '[^?]+', 1, trim(column_value)) AS CLASSNAME \r\n";
                sql += "\tfrom t, \r\n";
                sql += "\txmltable(concat('1 to ',regexp_count(t.col, '" + quotes + "') + 1)) a ";
            }
            else
            {
                // SQL Server turns the TARGETCLASSES lines into XML elements, each becoming a row,
                // e.g. 'App' CRLF 'Server' gives (rule, 'App') and (rule, 'Server').
                sql += " SELECT A.[REFSTR],  \r\n";
                sql += " Split.a.value('.', 'VARCHAR(250)') AS CLASSNAME \r\n";
                sql += " INTO " + TMP_TARGETCLASSES_RULE + " \r\n";
                sql += " FROM(SELECT[REFSTR], \r\n" +
                        " \t\t CAST('<M>' + REPLACE(TARGETCLASSES, CHAR(13) + CHAR(10), '</M><M>') + '</M>' AS XML) AS String \r\n" +
                        " FROM  " + DATAQUALITYRULE_TABLENAME + ") AS A CROSS APPLY String.nodes('/M') AS Split(a) \r\n";
            }
            instCountDB.ExecuteSql(sql);
            // Indexes on REFSTR and CLASSNAME serve the EXISTS join in
            // GenerateDataQualityRulesNew.
            string idxName = TMP_TARGETCLASSES_RULE + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_TARGETCLASSES_RULE}(REFSTR)");
            idxName = TMP_TARGETCLASSES_RULE + "_I2";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_TARGETCLASSES_RULE}(CLASSNAME)");

            instCountDB.DeleteTableIfExists(TMP_APPLICABLE_DATAQUALITYRULES);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_APPLICABLE_DATAQUALITYRULES + " AS ";
            }
            // TMPID takes its type from the literal 0 and ISAPPLICABLE from R.ISACTIVE; the other
            // columns match the rule and class tables.
            sql += " SELECT C.CLASSNAME AS TECH_NAME, 0 AS TMPID, R.REFSTR, C.CLASSID, C.CLASSID AS RULECLASSID, C.CLASSNAME AS RULECLASSNAME,  C.CLASSNAME, R.TARGETPROPERTIES, R.RULEDEFINITION, R.RULETYPE, R.SEVERITY, R.REFSTR AS RULEREF, R.NAME, R.ISACTIVE, R.VALIDFROM, R.VALIDTO, R.ISACTIVE AS ISAPPLICABLE, R.COMPLEXSQL \r\n";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_APPLICABLE_DATAQUALITYRULES + " ";
            }
            sql += " FROM " + DATAQUALITYRULE_TABLENAME + " R, ALFACLASS C \r\n";
            sql += " WHERE 1 = 0 \r\n";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_APPLICABLE_DATAQUALITYRULES + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_APPLICABLE_DATAQUALITYRULES}(REFSTR)");
            idxName = TMP_APPLICABLE_DATAQUALITYRULES + "_I2";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_APPLICABLE_DATAQUALITYRULES}(TMPID)");

            instCountDB.DeleteTableIfExists(TMP_APPLICABLE_DATAQUALITYRULES_ALL);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_APPLICABLE_DATAQUALITYRULES_ALL + " AS ";
            }
            sql += " SELECT C.CLASSNAME AS TECH_NAME, 0 AS TMPID, R.REFSTR, C.CLASSID, C.CLASSID AS RULECLASSID, C.CLASSNAME AS RULECLASSNAME,  C.CLASSNAME, R.TARGETPROPERTIES, R.RULEDEFINITION, R.RULETYPE, R.SEVERITY, R.REFSTR AS RULEREF, R.NAME, R.ISACTIVE, R.VALIDFROM, R.VALIDTO, R.ISACTIVE AS ISAPPLICABLE, R.COMPLEXSQL \r\n";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_APPLICABLE_DATAQUALITYRULES_ALL + " ";
            }
            sql += " FROM " + DATAQUALITYRULE_TABLENAME + " R, ALFACLASS C \r\n";
            sql += " WHERE 1 = 0 \r\n";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_APPLICABLE_DATAQUALITYRULES_ALL + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_APPLICABLE_DATAQUALITYRULES_ALL}(REFSTR)");
            idxName = TMP_APPLICABLE_DATAQUALITYRULES_ALL + "_I2";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_APPLICABLE_DATAQUALITYRULES_ALL}(TMPID)");

            // A single REFSTR column shaped like DATAQUALITYRULE.REFSTR, holding failed rules.
            instCountDB.DeleteTableIfExists(TMP_RULES_FAILED_NODELETE);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_RULES_FAILED_NODELETE + " AS ";
            }
            sql += " SELECT R.REFSTR \r\n";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_RULES_FAILED_NODELETE + " ";
            }
            sql += " FROM " + DATAQUALITYRULE_TABLENAME + " R \r\n";
            sql += " WHERE 1 = 0 \r\n";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_RULES_FAILED_NODELETE + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_RULES_FAILED_NODELETE}(REFSTR)");

            instCountDB.DeleteTableIfExists(TMP_FINDINGS_TODELETE);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_FINDINGS_TODELETE + " AS ";
            }
            // CLASSID and TMPID are typed from the literal 0, while the other columns come from
            // the findings table.
            sql += "SELECT REFSTR, OBJECT, DATAQUALITYRULE, 0 AS CLASSID, 0 AS TMPID ";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_FINDINGS_TODELETE + " ";
            }
            sql += " FROM OBJECTDATAQUALITYFINDING WHERE 1 = 0";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_FINDINGS_TODELETE + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDINGS_TODELETE}(REFSTR)");
            idxName = TMP_FINDINGS_TODELETE + "_I2";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDINGS_TODELETE}(OBJECT)");

            instCountDB.DeleteTableIfExists(TMP_FINDIGS_SCANNED);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_FINDIGS_SCANNED + " AS ";
            }
            // CLASSID and A_CHUNK are typed from the literal 0, TECH_NAME from ALFACLASS.CLASSNAME
            // and the rest from the findings table, so values inserted later must fit those types.
            sql += "SELECT C.CLASSNAME AS TECH_NAME, 0 AS CLASSID, O.OBJECT, O.DATAQUALITYRULE, O.REFSTR, O.INSTGUID, O.ALFA_INSTID, 0 AS A_CHUNK, O.LASTSCANDATE, O.LAST_UPDATE  ";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_FINDIGS_SCANNED + " ";
            }
            sql += " FROM OBJECTDATAQUALITYFINDING O, ALFACLASS C WHERE 1 = 0";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_FINDIGS_SCANNED + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_SCANNED}(REFSTR)");
            idxName = TMP_FINDIGS_SCANNED + "_I2";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_SCANNED}(CLASSID)");
            idxName = TMP_FINDIGS_SCANNED + "_I3";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_SCANNED}(OBJECT)");
            idxName = TMP_FINDIGS_SCANNED + "_I4";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_SCANNED}(DATAQUALITYRULE)");
            idxName = TMP_FINDIGS_SCANNED + "_I5";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_SCANNED}(DATAQUALITYRULE,OBJECT)");

            instCountDB.DeleteTableIfExists(TMP_FINDIGS_ARTIFACT_REFRESH);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_FINDIGS_ARTIFACT_REFRESH + " AS ";
            }
            // Both refresh tables keep only REFSTR, OBJECT and CLASSID from the scanned-findings
            // table.
            sql += "SELECT REFSTR, OBJECT, CLASSID ";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_FINDIGS_ARTIFACT_REFRESH + " ";
            }
            sql += " FROM " + TMP_FINDIGS_SCANNED + " WHERE 1 = 0";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_FINDIGS_ARTIFACT_REFRESH + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_ARTIFACT_REFRESH}(REFSTR)");
            idxName = TMP_FINDIGS_ARTIFACT_REFRESH + "_I2";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_ARTIFACT_REFRESH}(OBJECT)");
            idxName = TMP_FINDIGS_ARTIFACT_REFRESH + "_I3";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_ARTIFACT_REFRESH}(CLASSID)");

            instCountDB.DeleteTableIfExists(TMP_FINDIGS_ARTIFACT_REFRESH_RULES);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_FINDIGS_ARTIFACT_REFRESH_RULES + " AS ";
            }
            sql += "SELECT REFSTR, OBJECT, CLASSID ";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_FINDIGS_ARTIFACT_REFRESH_RULES + " ";
            }
            sql += " FROM " + TMP_FINDIGS_SCANNED + " WHERE 1 = 0";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_FINDIGS_ARTIFACT_REFRESH_RULES + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_ARTIFACT_REFRESH_RULES}(REFSTR)");
            idxName = TMP_FINDIGS_ARTIFACT_REFRESH_RULES + "_I2";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_ARTIFACT_REFRESH_RULES}(OBJECT)");
            idxName = TMP_FINDIGS_ARTIFACT_REFRESH_RULES + "_I3";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_FINDIGS_ARTIFACT_REFRESH_RULES}(CLASSID)");

            instCountDB.DeleteTableIfExists(TMP_NEW_INST);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_NEW_INST + " AS ";
            }
            // The new-instance table adds IDNEW after the scanned-findings columns, so 'SELECT
            // N.*, ... AS IDNEW' lines up with it column for column.
            sql += "SELECT F.*, ALFA_INSTID AS IDNEW ";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_NEW_INST + " ";
            }
            sql += " FROM " + TMP_FINDIGS_SCANNED + " F WHERE 1 = 0";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_NEW_INST + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_NEW_INST}(IDNEW)");
            idxName = TMP_NEW_INST + "_I2";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_NEW_INST}(CLASSID)");
            idxName = TMP_NEW_INST + "_I3";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_NEW_INST}(OBJECT)");
            idxName = TMP_NEW_INST + "_I4";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_NEW_INST}(DATAQUALITYRULE)");

            instCountDB.DeleteTableIfExists(TMP_CHECKED_INSTANCES);
            sql = "";
            if (!bIsSqlServer)
            {
                sql += " CREATE TABLE " + TMP_CHECKED_INSTANCES + " AS ";
            }
            // A single REFSTR column typed like DATAQUALITYRULE.REFSTR, holding the object
            // references of one rule check.
            sql += "SELECT REFSTR ";
            if (bIsSqlServer)
            {
                sql += " INTO " + TMP_CHECKED_INSTANCES + " ";
            }
            sql += " FROM " + DATAQUALITYRULE_TABLENAME + " F WHERE 1 = 0";
            instCountDB.ExecuteSql(sql);
            idxName = TMP_CHECKED_INSTANCES + "_I1";
            instCountDB.ExecuteSql($"CREATE INDEX {idxName} ON {TMP_CHECKED_INSTANCES}(REFSTR)");
        }

        /// <summary>
        /// Update database with the result stored int temporary tables.
        /// </summary>
        private void UpdateFromTmpTables(AlfaRefArray rulesList)
        {
            // Writes the scan back in order: record findings that the scan no longer produces,
            // delete them, drop already-stored findings from the new list, trim rows in delta
            // mode, number and insert new findings, widen the list for partial rule scans,
            // recompute scores and stamp LASTSCANDATE. The to-delete list must be filled before
            // the delete, so UpdateArtifactClasses can still find objects that lost findings.
            string strLog = string.Format(SolTr.Translate("Update in DB from Temporary Table Data."));
            WriteInfo(strLog);
            #region Delete old instances
            strLog = string.Format(SolTr.Translate("Calculate previous findings to remove."));
            WriteInfo(strLog);

            // A stored finding is due for deletion when its rule did not fail and no scanned row
            // has the same object and rule, limited to rulesList and to the object list or class.
            // CLASSID is parsed from the object reference and TMPID is a row number.
            string sql = " INSERT INTO  " + TMP_FINDINGS_TODELETE + " \r\n";
            string nativeRowNum = " ROW_NUMBER() OVER (ORDER BY (SELECT 1)) AS TMPID";
            string nativeClassID = "CAST(SUBSTRING(F.OBJECT, 1, CHARINDEX('-',F.OBJECT)-1) AS INT) AS CLASSID";
            if (!bIsSqlServer)
            {
                nativeRowNum = "ROWNUM AS TMPID";
                nativeClassID = "CAST(SUBSTR(F.OBJECT, 1, INSTR(F.OBJECT, '-')-1) AS NUMBER) AS CLASSID";
            }

            sql += $" SELECT F.REFSTR, F.OBJECT, F.DATAQUALITYRULE, {nativeClassID}, {nativeRowNum} \r\n";
            sql += " FROM " + OBJECT_DATA_QUALITY_FINDING_TABLENAME + " F \r\n";
            sql += " WHERE NOT EXISTS (SELECT 1 FROM " + TMP_RULES_FAILED_NODELETE + " T WHERE F.DATAQUALITYRULE = T.REFSTR) \r\n  ";
            sql += " AND NOT EXISTS (SELECT 1 FROM " + TMP_FINDIGS_SCANNED + " T WHERE F.OBJECT = T.OBJECT  ";
            sql += " AND F.DATAQUALITYRULE = T.DATAQUALITYRULE  ";
            sql += " ) ";
            if (rulesList != null && rulesList.Count > 0)
            {
                sql += " AND F.DATAQUALITYRULE IN " + rulesList.ToString_AQL() + " ";
            }
            if (_artifacts != null && _artifacts.Count > 0)
            {
                sql += " AND F.OBJECT IN (" + Cntx.ModelSource.DB.GetInExpressionForAlfaReferenceList(_artifacts) + ") ";
            }
            else if (_classId > 0)
            {
                // '12-%' matches '12-5-0' but not '123-5-0', because the '-' follows the class id.
                sql += $" AND F.OBJECT LIKE '{_classId}-%' ";
            }
            instCountDB.ExecuteSql(sql);

            strLog = string.Format(SolTr.Translate("Delete findings that are not applicable anymore."));
            WriteInfo(strLog);

            // With bDisableIntegrity, the findings table's integrity trigger, named C plus the
            // finding class id plus _INTEGRITY, is switched off for the bulk delete and back on in
            // the finally block. Failures to toggle it are only logged at debug level.
            if (bDisableIntegrity)
            {
                try
                {
                    Cntx.ModelSource.DB.EnableTrigger(OBJECT_DATA_QUALITY_FINDING_TABLENAME, $"C{CLASS_OBJECT_DATA_QUALITY_FINDING.Id.ToString()}_INTEGRITY", false);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex);
                }
            }
            string sqlDelete1 = "";
            try
            {
                // Same conditions as the to-delete list, applied directly to the findings table on
                // the main connection.
                sqlDelete1 = " DELETE FROM " + OBJECT_DATA_QUALITY_FINDING_TABLENAME + " \r\n";
                sqlDelete1 += " WHERE NOT EXISTS ( \r\n ";
                sqlDelete1 += " SELECT 1 FROM " + TMP_FINDIGS_SCANNED + " F ";
                sqlDelete1 += " WHERE F.OBJECT = " + OBJECT_DATA_QUALITY_FINDING_TABLENAME + ".OBJECT  ";
                sqlDelete1 += " AND F.DATAQUALITYRULE = " + OBJECT_DATA_QUALITY_FINDING_TABLENAME + ".DATAQUALITYRULE  ";
                sqlDelete1 += " ) \r\n ";
                sqlDelete1 += $" AND NOT EXISTS (SELECT 1 FROM {TMP_RULES_FAILED_NODELETE} T WHERE T.REFSTR = {OBJECT_DATA_QUALITY_FINDING_TABLENAME}.DATAQUALITYRULE) \r\n  ";
                if (rulesList != null && rulesList.Count > 0)
                {
                    sqlDelete1 += " AND DATAQUALITYRULE IN " + rulesList.ToString_AQL() + " ";
                }
                if (!AlfaReference.IsNullOrEmpty(_artifact))
                {
                    sqlDelete1 += $" AND OBJECT = '{_artifact}' ";
                }
                else if (_artifacts != null && _artifacts.Count > 0)
                {
                    sqlDelete1 += " AND OBJECT IN " + _artifacts.ToString_AQL() + " ";
                }
                else if (!string.IsNullOrEmpty(_className))
                {
                    sqlDelete1 += $" AND OBJECT LIKE '{_classId}-%' ";
                }
                Cntx.ModelSource.DB.ExecuteSql(sqlDelete1);
            }
            finally
            {
                if (bDisableIntegrity)
                {
                    try
                    {
                        Cntx.ModelSource.DB.EnableTrigger(OBJECT_DATA_QUALITY_FINDING_TABLENAME, $"C{CLASS_OBJECT_DATA_QUALITY_FINDING.Id.ToString()}_INTEGRITY", true);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex);
                    }
                }
            }
            #endregion

            #region Store only new findings in Data Quality Findings

            strLog = string.Format(SolTr.Translate("Insert new ObjectDataQualityFinding instances."));
            WriteInfo(strLog);

            strLog = string.Format(SolTr.Translate("Skip findings detected in the current execution that are already registered in ObjectDataQualityFinding."));
            WriteInfo(strLog);

            // Marker rows for (object, rule) pairs that already have a stored finding are removed,
            // so only findings without a stored row remain with REFSTR '0-0-0'.
            sql = " DELETE FROM " + TMP_FINDIGS_SCANNED + " \r\n";
            sql += " WHERE EXISTS ( \r\n ";
            sql += " SELECT 1 FROM " + OBJECT_DATA_QUALITY_FINDING_TABLENAME + " F ";
            sql += " WHERE F.OBJECT = " + TMP_FINDIGS_SCANNED + ".OBJECT  ";
            sql += " AND F.DATAQUALITYRULE = " + TMP_FINDIGS_SCANNED + ".DATAQUALITYRULE  ";
            sql += " )  ";
            sql += " AND " + TMP_FINDIGS_SCANNED + ".REFSTR = '0-0-0' ";


            instCountDB.ExecuteSql(sql);

            // Delta mode removes rows of stored findings from the work table, class by class and
            // only for classes with a LAST_UPDATE property. A row goes when the finding's own
            // LAST_UPDATE is empty or not later than its LASTSCANDATE, and no object row shows
            // LAST_UPDATE empty or not later than that LASTSCANDATE. The deletes have already run,
            // so this narrows only the later steps.
            if (bDeltaUpdate)
            {
                strLog = string.Format(SolTr.Translate("Skip findings detected in the current execution that are not related to the current @object, @class parameters or have not changed after the last execution."));
                WriteInfo(strLog);

                AlfaStrArray sqlDeltaUpdate = new AlfaStrArray();
                
                // The class list uses the same row condition, so only classes with candidate rows
                // get a statement queued.
                string sqlListClasses = " SELECT CLASSID, TECH_NAME FROM " + TMP_FINDIGS_SCANNED + " F ";
                sqlListClasses += " WHERE F.REFSTR != '0-0-0' \r\n ";
                sqlListClasses += " AND (F.LAST_UPDATE IS NULL OR F.LASTSCANDATE >= F.LAST_UPDATE) ";
                sqlListClasses += " GROUP BY CLASSID,TECH_NAME ";

                int iTotal = 0;
                
                AlfaDataSet dsClasses = ms.GetDataSetSql(sqlListClasses);
                for (int i = 0; i < dsClasses.Count; i++)
                {
                    int classID = dsClasses.GetInt(i, "CLASSID");
                    AlfaClass aClass = GetClassById(classID);
                    if (aClass.HasTable)
                    {
                        strLog = string.Format(SolTr.Translate("Check '{0}' LAST_UPDATE to skip findings for delta update..."), aClass.Name);
                        WriteDebug(strLog);
                        if (aClass.GlobalProperties.Contains("LAST_UPDATE"))
                        {                            
                            string tableName = aClass.DBTableName;                            
                            string sqlDelta = " DELETE FROM " + TMP_FINDIGS_SCANNED + " \r\n";
                            sqlDelta += " WHERE REFSTR != '0-0-0'\r\n ";
                            sqlDelta += " AND (LAST_UPDATE IS NULL OR LASTSCANDATE >=LAST_UPDATE) ";
                            sqlDelta += $" AND NOT EXISTS ( SELECT 1 FROM {tableName} T WHERE T.REFSTR = {TMP_FINDIGS_SCANNED}.OBJECT AND (T.LAST_UPDATE IS NULL OR {TMP_FINDIGS_SCANNED}.LASTSCANDATE >= T.LAST_UPDATE) ) \r\n";
                            sqlDelta += $" AND CLASSID = {classID} \r\n ";
                            
                            sqlDeltaUpdate.Add(sqlDelta);
                            iTotal++;
                            // Statements are executed in groups of chunkSize, and any remainder
                            // runs after the loop.
                            if (iTotal >= chunkSize)
                            {
                                try
                                {
                                    AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, sqlDeltaUpdate, true);
                                }
                                finally
                                {
                                    iTotal = 0;
                                    sqlDeltaUpdate.Clear();
                                }
                            }
                        }
                    }
                }
                if (iTotal > 0)
                {
                    try
                    {
                        AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, sqlDeltaUpdate, true);
                    }
                    finally
                    {
                        sqlDeltaUpdate.Clear();
                    }
                }
            }

            string sqlTotalNewFindings = "SELECT COUNT(1) AS TOTAL FROM  " + TMP_FINDIGS_SCANNED + " WHERE REFSTR = '0-0-0'";
            // GetInt(0, ...) reads the single COUNT row, which exists even when the count is 0.
            int iTmpNewFindings = ms.GetDataSetSql(sqlTotalNewFindings).GetInt(0, "TOTAL");

            if (iTmpNewFindings > 0)
            {
                strLog = string.Format(SolTr.Translate("Generate {0} new ObjectDataQualityFinding instances"), iTmpNewFindings);
                WriteInfo(strLog);

                // The reservation is treated as a block of ids starting at newFindingsId, one for
                // each new finding.
                int newFindingsId = Cntx.ModelSource.DB.ReserveInstanceId(CLASS_OBJECT_DATA_QUALITY_FINDING.Id, iTmpNewFindings);

                // Emptied first so that only the rows of this step are numbered.
                instCountDB.ExecuteSql("DELETE FROM " + TMP_NEW_INST);

                string sOID = CLASS_OBJECT_DATA_QUALITY_FINDING.Id.ToString() + "-";
                string sDatasource = "-0";
                strLog = string.Format($"Calculating values of new instances");
                WriteDebug(strLog);
                sql = "";
                if (bIsSqlServer)
                {
                    // New rows are copied with a row number from 1 to n as IDNEW.
                    sql = $" INSERT INTO {TMP_NEW_INST} \r\n SELECT N.*, ROW_NUMBER() OVER (ORDER BY (SELECT 1)) AS IDNEW FROM {TMP_FINDIGS_SCANNED} N WHERE REFSTR = '0-0-0' ";
                }
                else
                {
                    sql = $" INSERT INTO {TMP_NEW_INST} \r\n SELECT N.*, ROWNUM AS IDNEW FROM {TMP_FINDIGS_SCANNED} N WHERE REFSTR = '0-0-0' ";
                }
                instCountDB.ExecuteSql(sql);
                // Row numbers are shifted into the reserved block: with newFindingsId 1000, rows
                // 1, 2 and 3 become 1000, 1001 and 1002.
                sql = $" UPDATE {TMP_NEW_INST} SET IDNEW = (SELECT IDNEW - 1 + {newFindingsId})";
                instCountDB.ExecuteSql(sql);
                // Each new finding gets ALFA_INSTID = IDNEW and REFSTR '<class id>-<IDNEW>-0'. The
                // nested two-argument CONCAT works in both dialects, e.g. class id 7 and IDNEW
                // 1000 give '7-1000-0'.
                sql = $" UPDATE {TMP_NEW_INST} SET ALFA_INSTID = IDNEW, REFSTR = CONCAT('{sOID}',CONCAT(IDNEW,'{sDatasource}')) WHERE REFSTR = '0-0-0' ";
                instCountDB.ExecuteSql(sql);

                // The markers are replaced in the work table by the numbered rows, skipping any
                // (object, rule) pair that is already present.
                sql = "DELETE FROM " + TMP_FINDIGS_SCANNED + " WHERE REFSTR = '0-0-0'";
                instCountDB.ExecuteSql(sql);

                sql = "INSERT INTO " + TMP_FINDIGS_SCANNED + "  (TECH_NAME, CLASSID, OBJECT, DATAQUALITYRULE, REFSTR, INSTGUID, ALFA_INSTID, A_CHUNK, LASTSCANDATE, LAST_UPDATE) \r\n";
                sql += "SELECT TECH_NAME, CLASSID, OBJECT, DATAQUALITYRULE, REFSTR, INSTGUID, ALFA_INSTID, A_CHUNK, LASTSCANDATE, LAST_UPDATE  FROM " + TMP_NEW_INST;
                sql += $" WHERE NOT EXISTS (SELECT 1 FROM {TMP_FINDIGS_SCANNED} T WHERE {TMP_NEW_INST}.OBJECT = T.OBJECT AND {TMP_NEW_INST}.DATAQUALITYRULE = T.DATAQUALITYRULE)";
                instCountDB.ExecuteSql(sql);

                instCountDB.ExecuteSql(sql);

                strLog = string.Format($"Inserting in ObjectDataQualityFinding.");
                WriteDebug(strLog);

                // Only rows in the reserved block go into the findings table. They are stamped
                // with the current time as FIRSTOCCURRENCE and LASTSCANDATE and get MANDATEMASK 1.
                sql = " INSERT INTO " + OBJECT_DATA_QUALITY_FINDING_TABLENAME + " (REFSTR, INSTGUID, OBJECT, DATAQUALITYRULE, FIRSTOCCURRENCE, LASTSCANDATE, MANDATEMASK, ALFA_INSTID) ";

                sql += $"SELECT P.REFSTR, P.INSTGUID, P.OBJECT, P.DATAQUALITYRULE, {GetDateTimeSql(DateTime.Now, Cntx.ModelSource.Alias.DatabaseDriver)}" +
                       $",{GetDateTimeSql(DateTime.Now, Cntx.ModelSource.Alias.DatabaseDriver)}, 1,P.ALFA_INSTID FROM {TMP_FINDIGS_SCANNED} P ";
                sql += "WHERE ALFA_INSTID >= " + newFindingsId + " ";
                Cntx.ModelSource.DB.ExecuteSql(sql);
            }
            #endregion


            #region Refresh Data

            // When only some rules were scanned, the affected objects' unwaived findings of all
            // other rules are added to the work table, so the refresh steps see each object's full
            // set of findings.
            if (rulesList != null && rulesList.Count > 0)
            {
                sql = $"INSERT INTO {TMP_FINDIGS_SCANNED}\r\n " +
                    " SELECT T.TECH_NAME, T.CLASSID, O.OBJECT, O.DATAQUALITYRULE, O.REFSTR, O.INSTGUID, O.ALFA_INSTID, T.A_CHUNK, T.LASTSCANDATE, T.LAST_UPDATE\r\n" +
                    $" FROM OBJECTDATAQUALITYFINDING O,{TMP_FINDIGS_SCANNED} T\r\n" +
                    $" WHERE O.DATAQUALITYRULE NOT IN {rulesList.ToString_AQL()} \r\n" +
                    " AND T.OBJECT = O.OBJECT AND ISNULL(O.WAIVERGRANTED,0) = 0 ";
                instCountDB.ExecuteSql(sql);
            }
            #endregion

            #region Object dataset
            // A failed score refresh is reported as warnings and ends the method early.
            // LASTSCANDATE is then left untouched, while the inserts and deletes above stay in
            // place.
            try
            {
                UpdateArtifactClasses(rulesList);
            }
            catch (Exception ex)
            {
                strLog = string.Format(Tr.Translate("Errors during the update artifact classes step: {0}"), ex.Message);
                WriteWarning(strLog);
                strLog = SolTr.Translate("The 'LastScanDate' value will not be updated in ObjectDataQualityFinding.");
                WriteWarning(strLog);
                return;
            }
            #endregion
            {
                strLog = SolTr.Translate("Update 'LastScanDate' in ObjectDataQualityFinding.");
                WriteInfo(strLog);

                // Every finding still listed in the work table, within rulesList when one is
                // given, gets the current time as LASTSCANDATE, which delta mode compares with
                // LAST_UPDATE on the next run.
                sql = "UPDATE " + OBJECT_DATA_QUALITY_FINDING_TABLENAME + " " +
                "SET LASTSCANDATE = " + GetDateTimeSql(DateTime.Now, ms.Alias.DatabaseDriver) + " ";
                sql += $" WHERE EXISTS (SELECT 1 FROM {TMP_FINDIGS_SCANNED} F WHERE F.REFSTR =  {OBJECT_DATA_QUALITY_FINDING_TABLENAME}.REFSTR) ";

                if (rulesList != null && rulesList.Count > 0)
                {
                    sql += $" AND {OBJECT_DATA_QUALITY_FINDING_TABLENAME}.DATAQUALITYRULE IN {rulesList.ToString_AQL()} ";
                }
                Cntx.ModelSource.DB.ExecuteSql(sql);
            }
        }
        /// <summary>
        /// Get date time sql string.
        /// Oracle: TO_DATE('2009-01-16 09:39:38', 'DD-MM-YYYY HH24:mi:ss')
        /// </summary>
        /// <param name="aDate">Date</param>
        private string GetDateTimeSql(DateTime aDate, AlfaDbDriverType aType)
        {
            // Oracle gets an explicit TO_DATE with a 24-hour pattern matching the .NET format
            // string; other drivers use AlfaSql.GetDateTimeSql.
            if (aType == AlfaDbDriverType.Oracle)
            {
                string formatDescription = "YYYY-MM-DD HH24:mi:ss";
                string formatDate = aDate.ToString("yyyy-MM-dd HH:mm:ss");
                return $" TO_DATE('{formatDate}', '{formatDescription}') ";
            }
            return AlfaSql.GetDateTimeSql(aDate, aType);
        }

        /// <summary>
        /// Update LastScanDate in Data Quality Findings and recalcuate Artifact Classes
        /// </summary>
        /// <param name="rulesList">Rules List</param>
        private void UpdateArtifactClasses(AlfaRefArray rulesList)
        {
            // Recomputes DATAQUALITYSCORE and DATAQUALITYMAXSEVERITY for every object whose
            // findings were deleted or scanned. It lists those findings first, then collects the
            // affected classes that have tables, expanding classes without a table to their
            // subclasses. Each class table is then updated once: reset to 100 and None when the
            // class has no applicable rules, scored with the subqueries otherwise.
            string strLog = string.Format(SolTr.Translate("Recalculate data quality score from data quality findings."));
            WriteInfo(strLog);

            List<int> lstClasses = new List<int>();
            // UNION merges the findings to delete with the scanned findings, each restricted to
            // the object, object list or class, and removes duplicate rows.
            string sql = " INSERT INTO  " + TMP_FINDIGS_ARTIFACT_REFRESH + " \r\n";
            sql += " SELECT REFSTR, OBJECT, CLASSID FROM " + TMP_FINDINGS_TODELETE + " \r\n";
            if (!AlfaReference.IsNullOrEmpty(_artifact))
            {
                sql += $" WHERE OBJECT = '{_artifact}' \r\n";
            }
            else if (_artifacts != null && _artifacts.Count > 0)
            {
                sql += " WHERE OBJECT IN " + _artifacts.ToString_AQL() + " ";
            }
            else if (_classId > 0)
            {
                sql += $" WHERE OBJECT LIKE '{_classId}-%' \r\n";
            }
            sql += " UNION \r\n";
            sql += " SELECT REFSTR, OBJECT, CLASSID FROM " + TMP_FINDIGS_SCANNED + " \r\n";
            if (!AlfaReference.IsNullOrEmpty(_artifact))
            {
                sql += $" WHERE OBJECT = '{_artifact}' \r\n";
            }
            else if (_artifacts != null && _artifacts.Count > 0)
            {
                sql += " WHERE OBJECT IN " + _artifacts.ToString_AQL() + " ";
            }
            else if (_classId > 0)
            {
                sql += $" WHERE OBJECT LIKE '{_classId}-%' \r\n";
            }
            strLog = "Join objects to refresh (from findings to delete union findings scanned)...";
            WriteDebug(strLog);
            instCountDB.ExecuteSql(sql);

            string findingClassArt = TMP_FINDIGS_ARTIFACT_REFRESH;
            // With a rules list, the refresh list also gains the stored findings of other rules in
            // the same scope, so the score counts cover every finding of each object.
            if (rulesList != null && rulesList.Count > 0)
            {
                findingClassArt = TMP_FINDIGS_ARTIFACT_REFRESH_RULES;
                sql = $" INSERT INTO {TMP_FINDIGS_ARTIFACT_REFRESH_RULES} " + $" SELECT * FROM {TMP_FINDIGS_ARTIFACT_REFRESH}";
                instCountDB.ExecuteSql(sql);
                sql = " INSERT INTO " + TMP_FINDIGS_ARTIFACT_REFRESH_RULES + " \r\n";
                // SQL Server's SUBSTRING from position 0 with length CHARINDEX returns the text
                // before the first '-': for '12-5-0', CHARINDEX is 3 and the result is '12'.
                sql += $" SELECT F.REFSTR, F.OBJECT, SUBSTRING(F.OBJECT, 0, CHARINDEX('-',F.OBJECT)) CLASSID \r\n" +
                $" FROM {CLASS_OBJECT_DATA_QUALITY_FINDING.DBTableName} F \r\n" +
                $" WHERE NOT EXISTS (SELECT 1 FROM {TMP_FINDIGS_ARTIFACT_REFRESH_RULES} T WHERE F.OBJECT = T.OBJECT AND F.REFSTR = T.REFSTR ) \r\n" +
                $" AND F.DATAQUALITYRULE NOT IN {rulesList.ToString_AQL()} \r\n";
                if (!AlfaReference.IsNullOrEmpty(_artifact))
                {
                    sql += $" AND F.OBJECT = '{_artifact}' \r\n";
                }
                else if (_artifacts != null && _artifacts.Count > 0)
                {
                    sql += " AND F.OBJECT IN (" + Cntx.ModelSource.DB.GetInExpressionForAlfaReferenceList(_artifacts) + ") ";
                }
                else if (_classId > 0)
                {
                    sql += $" AND F.OBJECT LIKE '{_classId}-%' \r\n";
                }
                instCountDB.ExecuteSql(sql);
            }

            strLog = "Detecting affected classes to update from the findings to refresh...";
            WriteDebug(strLog);
            // Classes come from the CLASSID column of the chosen list. A class without a table is
            // replaced by those of its subclasses that have one.
            string sqlClassId = " SELECT CLASSID FROM " + findingClassArt + " GROUP BY CLASSID";
            AlfaDataSet dsClassId = ms.GetDataSetSql(sqlClassId);
            for (int i = 0; i < dsClassId?.Count; i++)
            {
                AlfaClass aClass = GetClassById(dsClassId.GetInt(i, "CLASSID"));
                if (!aClass.HasTable)
                {
                    AlfaStrArray aSubClassNames = ms.GetAllSubClassesNames(aClass.Name);
                    for (int j = 0; j < aSubClassNames?.Count; j++)
                    {
                        AlfaClass childClass = ms.FindClassByName(aSubClassNames[j]);
                        if (childClass.HasTable)
                        {
                            if ((aSubClassNames?.Count <= 0 || aSubClassNames.Contains(childClass.Name)) && !lstClasses.Contains(childClass.Id))
                            {
                                lstClasses.Add(childClass.Id);
                            }
                        }
                    }
                }
                else if ((subClasses.Count <= 0 || subClasses.Contains(aClass.Id)) && !lstClasses.Contains(aClass.Id))
                {
                    lstClasses.Add(aClass.Id);
                }
            }
            strLog = string.Format(SolTr.Translate("Update Artifact classes."));
            WriteInfo(strLog);

            string sql_score = "";
            string sql_maxSev = "";
            string tableName = "";

            // Set ClassId list to update.
            if (!AlfaReference.IsNullOrEmpty(_artifact))
            {
                if (!lstClasses.Contains(_artifact.ClassId))
                {
                    lstClasses.Add(_artifact.ClassId);
                }
            }
            else if (_classIds != null && _classIds.Count > 0)
            {
                for (int i = 0; i < _classIds.Count; i++)
                {
                    if (!lstClasses.Contains(_classIds[i]))
                    {
                        lstClasses.Add(_classIds[i]);
                    }
                }
            }
            else if (_classId > 0 && !lstClasses.Contains(_classId))
            {
                lstClasses.Add(_classId);
            }
            List<int> lstProcessedClasses = new List<int>();
            for (int i = 0; i < lstClasses.Count; i++)
            {
                AlfaClass aClass = GetClassById(lstClasses[i]);
                // lstProcessedClasses makes each table update run once, including subclasses
                // reached through a parent without a table.
                if (aClass != null && !lstProcessedClasses.Contains(aClass.Id))
                {
                    if (AlfaReference.IsNullOrEmpty(_artifact) || _artifact.ClassId == aClass.Id)
                    {
                        // To improve the performance
                        if (_artifactsHash != null && _artifactsHash.Count > 0)
                        {
                            // When _artifactsHash holds entries, a class without listed objects is
                            // skipped.
                            AlfaRefArray rArr = (AlfaRefArray)_artifactsHash[aClass.Id];
                            if (rArr == null || rArr.Count == 0)
                            {
                                continue;
                            }
                        }
                        // With a class filter, only that class is refreshed.
                        if (_classId <= 0 || _classId == aClass.Id)
                        {
                            lstProcessedClasses.Add(aClass.Id);
                            strLog = string.Format(SolTr.Translate("Check {0}."), aClass.Name);
                            WriteInfo(strLog);
                            tableName = aClass.DBTableName;
                            // Rules On Class
                            AlfaDataSet dsCalcFromAll = GetRuleCalculationsFromAllRules(aClass.Id, rulesList);
                            int iTotalRules = 0;
                            if (dsCalcFromAll.Count > 0)
                            {
                                iTotalRules = dsCalcFromAll.GetInt(0, "TOTAL_RULES");
                            }

                            // With no applicable rules, objects that lost a finding in this run
                            // and gained none are reset to 100 and None, and only rows whose score
                            // is below 100 are touched.
                            if (iTotalRules < 1)
                            {
                                strLog = string.Format(SolTr.Translate("No applicable data quality rules found for class '{0}' -> reset data quality scores."), aClass.Name);
                                WriteInfo(strLog);
                                if (!aClass.HasTable)
                                {
                                    AlfaStrArray aSubClassNames = ms.GetAllSubClassesNames(aClass.Name);
                                    for (int j = 0; j < aSubClassNames?.Count; j++)
                                    {

                                        AlfaClass childClass = ms.FindClassByName(aSubClassNames[j]);
                                        if (childClass.HasTable)
                                        {
                                            if (!lstProcessedClasses.Contains(childClass.Id))
                                            {
                                                lstProcessedClasses.Add(childClass.Id);
                                                tableName = childClass.DBTableName;
                                                sql = "UPDATE " + tableName + " ";
                                                sql += "SET DATAQUALITYSCORE = 100 \r\n";
                                                sql += ", DATAQUALITYMAXSEVERITY = '" + DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.None, false) + "' \r\n";
                                                sql += $" WHERE EXISTS ( SELECT 1 FROM {TMP_FINDINGS_TODELETE} O WHERE O.OBJECT = {tableName}.REFSTR ) \r\n";
                                                sql += $" AND NOT EXISTS ( SELECT 1 FROM {TMP_FINDIGS_SCANNED} O WHERE O.OBJECT = {tableName}.REFSTR ) ";
                                                sql += " AND DATAQUALITYSCORE < 100 AND DATAQUALITYSCORE IS NOT NULL ";
                                                Cntx.ModelSource.DB.ExecuteSql(sql);
                                                UpdateArtifactWithNonExistentFindings(tableName, childClass.Id);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    sql = "UPDATE " + tableName + " ";
                                    sql += "SET DATAQUALITYSCORE = 100 ";
                                    sql += ", DATAQUALITYMAXSEVERITY = '" + DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.None, false) + "' \r\n";
                                    sql += $" WHERE EXISTS ( SELECT 1 FROM {TMP_FINDINGS_TODELETE} O WHERE O.OBJECT = {tableName}.REFSTR ) ";
                                    sql += $" AND NOT EXISTS ( SELECT 1 FROM {TMP_FINDIGS_SCANNED} O WHERE O.OBJECT = {tableName}.REFSTR ) ";
                                    sql += " AND DATAQUALITYSCORE < 100 AND DATAQUALITYSCORE IS NOT NULL ";
                                    Cntx.ModelSource.DB.ExecuteSql(sql);
                                    UpdateArtifactWithNonExistentFindings(tableName, aClass.Id);
                                }
                            }
                            else
                            {
                                // Otherwise every object in the refresh list gets its score and
                                // severity from the correlated subqueries. ISNULL(CAST(... AS
                                // VARCHAR)) or NVL turns an object without findings into the None
                                // name.
                                strLog = string.Format(SolTr.Translate("{0} applicable data quality rules found for class '{1}' -> refresh data quality scores."), iTotalRules, aClass.Name);
                                WriteInfo(strLog);

                                // Sub-Queries
                                sql_score = "";
                                sql_maxSev = "";
                                if (!aClass.HasTable)
                                {
                                    // Go through subclasses
                                    AlfaStrArray aSubClassNames = ms.GetAllSubClassesNames(aClass.Name);
                                    for (int j = 0; j < aSubClassNames?.Count; j++)
                                    {
                                        AlfaClass childClass = ms.FindClassByName(aSubClassNames[j]);
                                        if (childClass.HasTable)
                                        {
                                            if (!lstProcessedClasses.Contains(childClass.Id))
                                            {
                                                lstProcessedClasses.Add(childClass.Id);
                                                tableName = childClass.DBTableName;
                                                // Subclass tables are scored with the parent's rule
                                                // count and subqueries built for the subclass table
                                                // name.
                                                sql_score = GetScoreSubQuery(iTotalRules, aClass.Id, tableName, findingClassArt);
                                                sql_maxSev = GetMaxSeveritySubQuery(aClass.Id, tableName, findingClassArt);
                                                if (bIsSqlServer)
                                                {
                                                    sql_maxSev = $" ISNULL(CAST(({sql_maxSev}) AS VARCHAR), '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.None, false)}') ";
                                                }
                                                else
                                                {
                                                    sql_maxSev = $" NVL(({sql_maxSev}), '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.None, false)}') ";
                                                }
                                                // Update
                                                sql = "UPDATE " + tableName + " ";
                                                sql += " SET DATAQUALITYSCORE = (" + sql_score + "), \r\n";
                                                sql += " DATAQUALITYMAXSEVERITY = (" + sql_maxSev + ") \r\n";
                                                sql += $" WHERE EXISTS ( SELECT 1 FROM {findingClassArt} O WHERE O.OBJECT = {tableName}.REFSTR ) ";
                                                Cntx.ModelSource.DB.ExecuteSql(sql);
                                                UpdateArtifactWithNonExistentFindings(tableName, childClass.Id);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    sql_score = GetScoreSubQuery(iTotalRules, aClass.Id, tableName, findingClassArt);
                                    sql_maxSev = GetMaxSeveritySubQuery(aClass.Id, tableName, findingClassArt);
                                    if (bIsSqlServer)
                                    {
                                        sql_maxSev = $" ISNULL(CAST(({sql_maxSev}) AS VARCHAR), '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.None, false)}') ";
                                    }
                                    else
                                    {
                                        sql_maxSev = $" NVL(({sql_maxSev}), '{DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.None, false)}') ";
                                    }
                                    sql = "UPDATE " + tableName + " \r\n";
                                    sql += " SET DATAQUALITYSCORE = (" + sql_score + ")\r\n ";
                                    sql += " , DATAQUALITYMAXSEVERITY = (" + sql_maxSev + ") \r\n";
                                    sql += $" WHERE EXISTS ( SELECT 1 FROM {findingClassArt} O WHERE O.OBJECT = {tableName}.REFSTR ) ";
                                    Cntx.ModelSource.DB.ExecuteSql(sql);
                                    // The objects of the class that have no findings at all are
                                    // then reset by UpdateArtifactWithNonExistentFindings.
                                    UpdateArtifactWithNonExistentFindings(tableName, aClass.Id);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update Artifacts (without finding)
        /// 
        /// </summary>
        /// <param name="aClassName">Class to update</param>
        /// <param name="aClassId">Class ID</param>
        private void UpdateArtifactWithNonExistentFindings(string aClassName, int aClassId)
        {
            // Does nothing for a class other than the filtered one, or when there is no class
            // filter and delta mode is on.
            if (_classId > 0 && _classId != aClassId) { return; }
            if (_classId <= 0 && bDeltaUpdate) { return; } // no need
            // Sets score 100 and severity None on objects without any stored finding whose score
            // is NULL or below 100. The update is narrowed to the single object, or to the objects
            // listed for the class in _artifactsHash. aClassName holds the table name passed by
            // the caller, and errors become warnings.
            try
            {
                // Update the instances without findings              
                string sqlUbfound = "UPDATE " + aClassName + " \r\n";
                sqlUbfound += " SET DATAQUALITYSCORE = 100 \r\n ";
                sqlUbfound += " , DATAQUALITYMAXSEVERITY = '" + DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.None, false) + "' \r\n ";
                sqlUbfound += $" WHERE NOT EXISTS ( SELECT 1 FROM {CLASS_OBJECT_DATA_QUALITY_FINDING.DBTableName} O WHERE O.OBJECT = {aClassName}.REFSTR ) ";
                sqlUbfound += " AND ( DATAQUALITYSCORE IS NULL OR DATAQUALITYSCORE < 100 ) ";
                if (!AlfaReference.IsNullOrEmpty(_artifact))
                {
                    sqlUbfound += $" AND REFSTR = '{_artifact}' ";
                }
                AlfaRefArray aRefsProcessed = (AlfaRefArray)_artifactsHash[aClassId];
                if (aRefsProcessed != null && aRefsProcessed.Count > 0)
                {
                    sqlUbfound += " AND REFSTR IN " + aRefsProcessed.ToString_AQL() + " ";
                }
                Cntx.ModelSource.DB.ExecuteSql(sqlUbfound);
            }
            catch (Exception ex)
            {
                WriteWarning(ex.Message);
            }
        }
        /// <summary>
        /// Per-rule decision record used by RescanDataQualityRules. Reference is the stored finding
        /// and stays unset for Insert; WaiverGranted and Severity come from the stored row;
        /// Operation says which write the finding needs.
        /// </summary>
        internal class Finding
        {
            public AlfaReference Reference;
            public bool WaiverGranted;
            internal enum RecordType { None = 0, Insert = 1, Update = 2, Delete = 3 }
            public RecordType Operation;
            public string Severity;
        }
    }
}
