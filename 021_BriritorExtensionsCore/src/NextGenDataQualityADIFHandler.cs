using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using QuanoLix;
using static QuanoLix.Utils;
using AlfaCore;
using PrideRen;

using Newtonsoft.Json;

using Briritor.Extensions.Helpers;
using System.ComponentModel;
using Microsoft.ML;
using System.ComponentModel.Design;


namespace Briritor.Extensions.Core
{
    /// <summary>
    /// Runs after an export entry finishes: reads the three result JSON files next to the debug
    /// result file and saves the suggested checks as inactive data quality rules in one new group.
    /// </summary>
    public class NextGenDataQualityADIFHandler: AlfaExecutable
    {
        private AlfaCore.ADIF_LogWriter _oLogWriter;
        private string sLineBreak = @"************************************************************************************************";
        private string sTab_DataQualityRuleGroup = "DataQualityRuleGroup";
        private string sTab_DataQualityRule = "DataQualityRule";

        [AlfaMethod("ADIF_ExportHandler", "OnComplete")]
        public void OnProcessComplete(ADIF_Export anExportSet, ADIF_ExportEntry anEntry)
        {
            // The export set is assumed to be an ADIF_Process; the cast throws otherwise, before
            // any logging is possible.
            _oLogWriter = ((ADIF_Process)anExportSet).LogWriter;

            // Trim runs before the empty check, so a null ExportTable throws here rather than
            // reaching the log below.
            string sExpTableName = anEntry.ExportTable.Trim().ToUpperInvariant();

            if(string.IsNullOrEmpty(sExpTableName))
            {
                FileHelper.WriteLogs("Table name not configured in the export entry.", _oLogWriter, AlfaLogEntryType.ERROR);
                return;
            }

            // Example: table "application" with export type Xml gives TempDir + "APPLICATION.Xml";
            // TempDir must already end with a separator.
            string sTabExpFileName = sExpTableName + "." + anEntry.ExportType.ToString();
            string sFileName = ((ADIF_Process)anExportSet).TempDir + sTabExpFileName;
            string sResultPath = anExportSet.DebugResultFile;

            // if export file is not available, return
            if (!System.IO.File.Exists(sFileName))
            {
                FileHelper.WriteLogs("Input file is not available.", _oLogWriter, AlfaLogEntryType.ERROR);
                return;
            }

            //Result Path
            sResultPath = System.IO.Path.GetDirectoryName(sResultPath);

            // if output folder empty, return
            if (string.IsNullOrWhiteSpace(sResultPath))
            {
                FileHelper.WriteLogs("Output path not specified.", _oLogWriter, AlfaLogEntryType.ERROR);
                return;
            }

            // initialize
            try
            {
                InitializePythonEnv();
                FileHelper.WriteLogs("Python environment initialization completed.", _oLogWriter, AlfaLogEntryType.INFO);

                //execute Python
                anExecutePythonOnNet(sFileName, sResultPath);
                FileHelper.WriteLogs("Python execution completed and files saved.", _oLogWriter, AlfaLogEntryType.INFO);

                // Any exception from the three steps is only logged, so a failed run never aborts
                // the export itself.
                ProcessOutputFiles(sResultPath, sExpTableName);
            }
            catch (Exception oException)
            {
                FileHelper.WriteLogs("Python execution errored out with : " + oException.Message + ".", _oLogWriter, AlfaLogEntryType.ERROR);
            }

        } // OnComplete()

        private void InitializePythonEnv()
        {
        }

        private void anExecutePythonOnNet(string anSFilePath, string sResultPath)
        {
        }

        /// <summary>
        /// Reads the Q-learn, RIPPER and KNN result files from the result folder and turns them
        /// into stored rules for the table.
        /// </summary>
        private void ProcessOutputFiles(string sResultPath, string aTableName)
        {
            // Build and display results
            bool showOp = false;

            {
                FileHelper.WriteLogs(sLineBreak, _oLogWriter, AlfaLogEntryType.INFO);
                FileHelper.WriteLogs("***** Findings on " + aTableName + " *****", _oLogWriter, AlfaLogEntryType.INFO);
                // showOp is always false here, so these section headers and the per-file content
                // dumps are never written.
                if (showOp) FileHelper.WriteLogs("(1) QLearn suggestions :", _oLogWriter, AlfaLogEntryType.INFO);

                // Q LEARN OUTPUT
                string fileName = sResultPath + "//qlearnresults.json";
                // A missing file yields null; only the Q-learn result tolerates that, while null
                // KNN or RIPPER results throw in ShowCombinedResults and end up in the caller's
                // catch.
                Dictionary<String, Object> dtQlearnResults = ShowResults(fileName, showOp);
                List<List<string>> ltQlearnResults = ProcessQLearnResults(dtQlearnResults);

                if (showOp) FileHelper.WriteLogs(sLineBreak, _oLogWriter, AlfaLogEntryType.INFO);
                if (showOp) FileHelper.WriteLogs("(2) RIPPER rules :", _oLogWriter, AlfaLogEntryType.INFO);

                // RULES GENERATION FROM RIPPER
                fileName = sResultPath + "//dictRipperResults.json";
                Dictionary<String, Object> dtRipperResults = ShowResults(fileName, showOp);
                if (showOp) FileHelper.WriteLogs(sLineBreak, _oLogWriter, AlfaLogEntryType.INFO);

                if (showOp) FileHelper.WriteLogs("(3) KNN output :", _oLogWriter, AlfaLogEntryType.INFO);

                // KNN (Kind Of) NEAREST NEIGHBOUR OUTPUT
                fileName = sResultPath + "//dictKnnResults.json";
                Dictionary<String, Object> dtKNNresults = ShowResults(fileName, showOp);

                // COMBINED RULES IN NATURAL LANGUAGE
                (List<string> ltAnRules, List<string> lstRuleDescrips) = ShowCombinedResults(aTableName, dtKNNresults, dtRipperResults, ltQlearnResults);

                // CREATE NEXT GEN DATA QUALITY RULES
                CreateDQRuleEntries(ltAnRules, lstRuleDescrips, aTableName);

            }

        }

        /// <summary>
        /// Reads the generated-json-files and returns corresponding dictionaries
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="showOp"></param>
        /// <returns></returns>
        private Dictionary<string, object> ShowResults(string fileName, bool showOp = true)
        {
            // Returns null instead of throwing so callers decide how to treat a missing file.
            if (string.IsNullOrWhiteSpace(fileName) || !System.IO.File.Exists(fileName))
            {
                FileHelper.WriteLogs("Required " + fileName + " file is not available.", _oLogWriter, AlfaLogEntryType.ERROR);
                return null;
            }

            string text = System.IO.File.ReadAllText(fileName);

            JsonGenericUtils.ReadGenericDataSet(text);

            var sResult = (Dictionary<String, Object>)JsonHelper.DeserializeToDictionary(text);
            if (showOp) ReadJSONContents(sResult);

            return (Dictionary<String, Object>)sResult;
        }

        private void ReadJSONContents(Dictionary<String, Object> dtShowContents)
        {
            if (dtShowContents == null || dtShowContents.Count == 0) { return; }

            foreach (KeyValuePair<string, object> kvp in dtShowContents)
            {
                FileHelper.WriteLogs(kvp.Key, _oLogWriter, AlfaLogEntryType.INFO);
                // Stops at the first value that is not an array, so later keys are not logged at
                // all.
                if (kvp.Value.GetType() != typeof(object[])) { return; }

                // WRITE THE ARRAY / DICTIONARY VALUES
                foreach (object obj in (((object[])kvp.Value)))
                {
                    if (obj.GetType() == typeof(string))
                    {
                        FileHelper.WriteLogs("         " + (string)obj, _oLogWriter, AlfaLogEntryType.INFO);
                    }
                    else if (obj.GetType() == typeof(object[]))
                    {
                        foreach (object isObj in (((object[])obj)))
                            FileHelper.WriteLogs("         " + (string)isObj, _oLogWriter, AlfaLogEntryType.INFO);
                    }
                    else if (obj.GetType() == typeof(Dictionary<String, Object>))
                    {
                        foreach (var kItem in (Dictionary<String, Object>)obj)
                            FileHelper.WriteLogs($"         {kItem.Key} - {(int)kItem.Value}", _oLogWriter, AlfaLogEntryType.INFO);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens each string inside nested arrays into a list of comma-separated parts; one
        /// inner list per string.
        /// </summary>
        private List<List<string>> ProcessQLearnResults(Dictionary<String, Object> dtQlearnResults)
        {
            List<List<string>> ltQlearnFeats = new List<List<string>>();

            //QLearnOutput - get relevant elements and store
            if (dtQlearnResults == null || !dtQlearnResults.Any()) { return ltQlearnFeats; }

            foreach (KeyValuePair<string, object> kvp in dtQlearnResults)
            {
                // A non-array value is skipped and processing continues with the remaining keys.
                if (kvp.Value.GetType() != typeof(object[])) { continue; }

                foreach (object obj in (((object[])kvp.Value)))
                {
                    if (obj.GetType() == typeof(object[]))
                    {
                        //Q Learn string do not give raw values, but assessments.
                        //After refactoring, assessment-feats and its struct are parameterized; so same process on q-learn results can continue
                        foreach (object isObj in ((object[])obj))
                            if (isObj.GetType().Equals(typeof(string)))
                            {
                                string psarseobjs = (string)isObj;
                                // Example: "Status,Lifecycle" becomes ["Status", "Lifecycle"];
                                // parts are not trimmed, so spaces after commas remain.
                                ltQlearnFeats.Add(psarseobjs.Split(',').ToList());
                            }
                    }
                }
            }

            return ltQlearnFeats;
        }

        /// <summary>
        /// Builds one rule per KNN key that also has an array value in the RIPPER results; returns
        /// rule definitions and descriptions as parallel lists with matching indexes.
        /// </summary>
        private (List<string>, List<string>) ShowCombinedResults(string aTableName, Dictionary<String, Object> dtKNNresults, Dictionary<String, Object> dtRipperResults, List<List<string>> lstQlearnSuggestions)
        {
            int rule = 1;
            List<string> ltAnRules = new List<string>();
            List<string> lstRuleDescrip = new List<string>();
            string anRule, anRuleDescrip;

            //Iterate the KNN Result. If the Ripper Result has rules for the same key, combine them as list
            foreach (KeyValuePair<String, Object> keyVP in dtKNNresults)
            {
                // KNN keys drive the order; RIPPER-only keys are never turned into rules.
                if ((!dtRipperResults.ContainsKey(keyVP.Key)))
                {
                    FileHelper.WriteLogs(sLineBreak, _oLogWriter, AlfaLogEntryType.INFO);
                    FileHelper.WriteLogs("Currently no suggestions with " + keyVP.Key, _oLogWriter, AlfaLogEntryType.INFO);
                    continue;
                }

                var RipperVal = dtRipperResults[keyVP.Key];

                string sRuleLHS = "", sRuleRHS = "";
                if (RipperVal.GetType() == typeof(object[]))
                {
                    //NEW RULE TO BE CREATED
                    List<string> conditions = new List<string>();

                    object[] scoreList = (object[])RipperVal;

                    //Only for Non Null feats, create rules
                    sRuleLHS = "If " + keyVP.Key.ToUpper() + " != null then (";
                    sRuleRHS = $"For an object of class {aTableName}, to be linked with {keyVP.Key.ToUpper()} - check for presence of these properties, ";

                    foreach (object isObj in scoreList)
                    {
                        conditions.Add(isObj.ToString());
                    }

                    // Q-learn features are prepended only when one of their names occurs inside a
                    // RIPPER condition.
                    var assesmentFeatResult = AddQResults(conditions, lstQlearnSuggestions);
                    anRule = assesmentFeatResult.ruleLHS;
                    anRuleDescrip = assesmentFeatResult.strScope;

                    //To the existing attbiutes, show if assessment exist
                    if (!String.IsNullOrWhiteSpace(anRule)) sRuleLHS += "(" + anRule + ") and (";

                    //conditioning for clarity pertaining to assessment value for the attr relations too!
                    if (!String.IsNullOrWhiteSpace(anRuleDescrip)) sRuleRHS += " " + anRuleDescrip + ".  Also possible values for some of the properites could be (";

                    // Example: key "owner" with conditions "a" and "b" and no Q-learn match gives
                    // "If OWNER != null then ((a) or (b))".
                    sRuleLHS += string.Join(") or (", conditions); sRuleLHS += ")";
                    sRuleRHS += string.Join(") or (", conditions); sRuleRHS += ")";

                    FileHelper.WriteLogs(sLineBreak, _oLogWriter, AlfaLogEntryType.INFO);
                    FileHelper.WriteLogs($"Rule #{rule}", _oLogWriter, AlfaLogEntryType.INFO);
                    FileHelper.WriteLogs(sRuleLHS, _oLogWriter, AlfaLogEntryType.INFO);

                    //Adding to result
                    ltAnRules.Add(sRuleLHS);
                    lstRuleDescrip.Add(sRuleRHS);
                    rule++;
                }

            }

            FileHelper.WriteLogs(sLineBreak, _oLogWriter, AlfaLogEntryType.INFO);

            return (ltAnRules, lstRuleDescrip);
        }

        /// <summary>
        /// Once rules are fetched from RIPPER, AQL-Like Exp to be added for exact match. When parameterized CBR 
        /// results are composed, again the detailed descriptions are suggested using parameterization
        /// </summary>
        /// <param name="lstToShow"></param>
        /// <param name="lstQlearnSuggestions"></param>
        /// <returns></returns>
        private (string ruleLHS, string strScope) AddQResults(List<string> lstToShow, List<List<string>> lstQlearnSuggestions)
        {
            //filter the Q-LearnResults; collect the non-null values distinctly
            string ruleLHS = string.Empty, strScope = string.Empty;
            // Empty conditions or suggestions produce two empty strings, which callers treat as
            // "no addition".
            if (!lstToShow.Any() || !lstQlearnSuggestions.Any()) { return (ruleLHS, strScope); }

            List<string> qlrnFeat = new List<string>();

            //Get the matching rows of attributes
            lstQlearnSuggestions.ForEach(item =>
            {
                bool bRowhas = false;
                item.ForEach(iFeat =>
                {
                    lstToShow.ForEach(iToShow =>
                    {
                        // A whole suggestion row is kept when any of its features appears,
                        // case-insensitively, as a substring of any condition.
                        if (!iToShow.Contains(iFeat, StringComparison.OrdinalIgnoreCase)) { return; }
                        bRowhas = true;
                    });
                });
                if (!bRowhas) { return; }
                qlrnFeat.AddRange(item);
            });

            if (!qlrnFeat.Any()) { return (ruleLHS, strScope); }

            //Make sure that the features are distinct and not-null check for each of them logically
            qlrnFeat = qlrnFeat.Distinct().ToList();

            ruleLHS = String.Join(" != null and ", qlrnFeat);
            strScope = String.Join(", ", qlrnFeat);
            // Example: features X and Y give "X != null and Y != null" and scope "X, Y".
            ruleLHS += " != null";

            return (ruleLHS, strScope);
        }

        /// <summary>
        /// To create data quality rule, we need to create a dat quality rule group and a data quality rule instances.
        /// Ruleset is used to validate corresponding class - and the features used by the rule is defined in definition.
        /// Rule is then associated to the class group.
        /// </summary>
        /// <param name="ltAnRules"></param>
        /// <param name="lstRuleDescrip"></param>
        /// <param name="aTableName"></param>
        private void CreateDQRuleEntries(List<string> ltAnRules, List<string> lstRuleDescrip, string aTableName)
        {
            if (!ltAnRules.Any()) { return; }

            bool bCommit = false;
            try
            {
                // Group, rules and relations are created in one transaction; it is committed
                // in finally only when every step succeeds.
                base.Cntx.StartTransaction();

                // Create Group
                QuanoLix.AlfaReference anGrpRef = CreateDQGroup(aTableName);

                if (AlfaReference.IsNullOrEmpty(anGrpRef)) { return; }

                // Create Rules
                List<QuanoLix.AlfaReference> lstRulesRefs = CreateDQRule(ltAnRules, lstRuleDescrip, aTableName);

                //Associate Rules to Group
                RelateGroupwithRules(anGrpRef, lstRulesRefs);
                bCommit = true;
            }
            catch(Exception oException)
            {
                FileHelper.WriteLogs("Data quality rule creation errored out with : " + oException.Message + ".", _oLogWriter, AlfaLogEntryType.ERROR);
            }
            finally
            {
                base.Cntx.EndTransaction(bCommit);
            }
        }

        //Create Instance
        private QuanoLix.AlfaReference CreateDQGroup(string sGroupName)
        {
            if (string.IsNullOrWhiteSpace(sGroupName)) { return null; }

            //Append to semantics of ML-Prediction Instance
            long epoch = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            // The Unix-seconds suffix keeps group names distinct between runs, but two runs within
            // one second on the same table get the same name.
            sGroupName = sGroupName + "_" + "ML-modelInst-" + epoch;

            var GrpInst = base.Cntx.CreateInstance(sTab_DataQualityRuleGroup);
            base.Cntx.PutValue(GrpInst.Reference, "Name", sGroupName);

            return GrpInst.Reference;
        }

        private List<QuanoLix.AlfaReference> CreateDQRule(List<string> ltAnRules, List<string> lstRuleDescrip, string sClassName)
        {
            if (!ltAnRules.Any()) { return null; }

            // CREATE RULES LIST - ANSWER RULES ONLY.  NO DESCRIBE RULES - AS EXPLAINATION IS SUJECTED SEMANTICALLY
            List<AlfaReference> lstRuleReferences = new List<AlfaReference>();

            //Enum
            AlfaEnum DqSeverityEnum = base.Cntx.ModelSource.EnumManager.FindEnum("DataQualityRuleSeverity");
            // Takes the second enum item by position; reordering the enum changes the stored
            // severity.
            string anSeverity = DqSeverityEnum.Items[1].NativeValue; //Minor

            AlfaEnum DqRuleTypeEnum = base.Cntx.ModelSource.EnumManager.FindEnum("DataQualityRuleType");
            // Same positional rule as severity: the second item of DataQualityRuleType is used.
            string anRuleType = DqRuleTypeEnum.Items[1].NativeValue; //Business

            AlfaClass TgtClass = base.Cntx.FindClassByName(sClassName);

            // Falls back to the raw table name when no class is found.
            sClassName = (TgtClass != null) ? TgtClass.Caption : sClassName; //Caption for nav

            int idx = 1;
            ltAnRules.ForEach(item =>
            {
                AlfaCore.AlfaInstance RuleInst = base.Cntx.CreateInstance(sTab_DataQualityRule);
                
                base.Cntx.PutValue(RuleInst.Reference, "Name", string.Format("Rule#{0}", idx));
                base.Cntx.PutValue(RuleInst.Reference, "Severity", anSeverity);
                base.Cntx.PutValue(RuleInst.Reference, "TargetClasses", sClassName);
                base.Cntx.PutValue(RuleInst.Reference, "RuleType", anRuleType);
                // Relies on descriptions being index-aligned with the rules, one per rule.
                base.Cntx.PutValue(RuleInst.Reference, "Description", lstRuleDescrip[idx - 1]);
                base.Cntx.PutValue(RuleInst.Reference, "RuleDefinition", item);
                // Rules are stored inactive so suggestions never validate data until someone turns
                // them on.
                base.Cntx.PutValue(RuleInst.Reference, "IsActive", 0); //Inactive by default

                lstRuleReferences.Add(RuleInst.Reference);
                idx++;
            });

            return lstRuleReferences;
        }

        private void RelateGroupwithRules(QuanoLix.AlfaReference anGrpRef, List<QuanoLix.AlfaReference> lstRulesRefs)
        {
            //DataQualityRules & DataQualityRuleGroups
            lstRulesRefs.ForEach(item =>
            {
                base.Cntx.ModelSource.AddRelation(anGrpRef, "DataQualityRules", item);

            });
        }


    }
}
