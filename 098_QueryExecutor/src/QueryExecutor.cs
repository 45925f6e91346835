/*
 * Runs a batch of SQL queries described in an XML file and writes each non-empty result set to a
 * file in an output directory. Init registers the xmlfile and outputdir arguments,
 * ParseCommandLineArguments opens the log and requires an xmlfile, and Execute reads the
 * definitions into a QueryExecutorDef and passes them to ExecuteQueries. For each definition the
 * SQL comes from its inline query, a report reference, or a report looked up by name; it is then
 * parsed, checked for parameters, executed and written as HTML, XLS or XML. Most failures in one
 * definition are logged and the loop moves on to the next definition.
 */
using System;
using System.IO;
using AlfaCore;
using QuanoLix;
using AlfaInterfaceCommon;
using PrideRen;

namespace QueryExecutor
{
    public class QueryExecutor : AlfaInterface
    {
        public QueryExecutor(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
        public override void Init()
        {
            base.Init();
            bReadAssembliesFromDB = true;
            arguments.AddHelpArgument("xmlfile", "<xml file with query definitions>", true);
            arguments.AddHelpArgument("outputdir", "<output directory>", false);
        }
        public override bool ParseCommandLineArguments(string[] args)
        {
            // The log is opened only after base parsing succeeds, and a missing xmlfile throws
            // rather than returning false.
            if (!base.ParseCommandLineArguments(args))
                return false;
            logWriter.Open();
            logWriter.WriteInfo("---------------- Start Batch ------------------------");
            string sXmlFile = (string)arguments.ResultArguments["xmlfile"];
            if (string.IsNullOrEmpty(sXmlFile))
            {
                throw new System.Exception(AlfaCore.Tr.Translate("Configuration xml file is not defined."));
            }
            return true;
        }
        /// <summary>
        /// Execute the main logic of the application
        /// </summary>
        /// <returns>Exit code</returns>
        public override int Execute()
        {
            string sXmlFile = (string)arguments.ResultArguments["xmlfile"];
            logWriter.WriteInfo("Read configuration file: " + sXmlFile);
            // Exceptions from reading the XML, and any that escape ExecuteQueries, are logged with
            // their stack trace and give exit code 1; per-report errors caught inside
            // ExecuteQueries leave the result at 0.
            try
            {
                QueryExecutorDef def = new QueryExecutorDef();
                def.ReadXml(sXmlFile);
                ExecuteQueries(def);
            }
            catch (System.Exception e)
            {
                logWriter.WriteError(e.Message + "\r\n" + e.StackTrace);
                return 1;
            }
            return 0;
        }

        public void ExecuteQueries(QueryExecutorDef aDef)
        {
            string sOutputDir= (string)arguments.ResultArguments["outputdir"];
            // With no outputdir, files go to the application's base directory, which is created
            // along with any other missing directory.
            if (string.IsNullOrEmpty(sOutputDir))
               sOutputDir = AppDomain.CurrentDomain.BaseDirectory;
            DirectoryInfo di = new DirectoryInfo(sOutputDir);
            if( !di.Exists)
               di.Create();
            for (int i = 0; i < aDef.Items.Count; i++)
            {
                QueryDef def = (QueryDef)aDef.Items[i];
                string sSql = "";
                // An unnamed definition is renamed on the definition object itself from its
                // position, so the third item becomes Report_3; that name is used in log messages
                // and as the output file name.
                if (def.Name == "")
                    def.Name = "Report_" + (i + 1).ToString();
                // SQL sources are tried in order: the inline query, then ReportRef, then
                // ReportName; a later source is consulted only while sSql is still empty.
                if (def.Query != "")
                    sSql = def.Query.Trim();
                // Failure to load the referenced report, whether it is null or throws, is logged
                // and skips this definition.
                if(sSql == "" && !def.ReportRef.IsEmpty)
                {
                    try
                    {
                        AlfaReport report = ms.ReportManager.GetReport(def.ReportRef);
                        if (report == null)
                        {
                            logWriter.WriteError(string.Format("Report {0} has not been found.", def.Name));
                            continue;
                        }
                        sSql = report.Query;
                    }
                    catch
                    {
                        string sError = string.Format("Can't read report {0}", def.Name);
                        logWriter.WriteError(sError);
                        continue;
                    }
                }
                // Single quotes in the name are doubled so the WHERE clause stays well formed,
                // e.g. Q'1 becomes NAME = 'Q''1'.
                if (sSql == "" && def.ReportName != "")
                {
                    AlfaSql alfaSql = new AlfaSql("ALFA_REPORT", "");
                    alfaSql.Where = "NAME = '" + def.ReportName.Replace("'", "''") + "'";
                    AlfaDataSet ds = ms.GetDataSet(alfaSql);
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        logWriter.WriteError(string.Format("Report {0} has not been found.", def.Name));
                        continue;
                    }
                    try
                    {
                        // Only the first matching ALFA_REPORT row's reference is used if several
                        // reports share the name.
                        AlfaReport report = ms.ReportManager.GetReport(ds[0].Reference);
                        if (report == null)
                        {
                            logWriter.WriteError(string.Format("Report {0} has not been found.", def.Name));
                            continue;
                        }
                        sSql = report.Query;
                    }
                    catch
                    {
                        string sError = string.Format("Can't read report {0}", def.Name);
                        logWriter.WriteError(sError);
                        continue;
                    }
                }
                // A definition that yields no SQL from any source is logged and skipped.
                if (sSql == "")
                {
                    string sError = string.Format("Report {0} has no query defined", def.Name);
                    logWriter.WriteError(sError);
                    continue;
                }
                try
                {
                    AlfaSqlParser parser = AlfaSqlParser.GetParser(sSql, ms);
                    AlfaSqlQuery query = parser.CreateQuery(sSql);
                    query.MaxRecCount = -1;
                    query.AutoDSInfo = true;
                    AlfaStrArray paramNames = new AlfaStrArray();
                    query.GetParameterNames(paramNames);
                    // A query is run only if it has no parameters or exactly one parameter, :TODAY
                    // (matched case-insensitively); any other parameter set causes the definition
                    // to be skipped.
                    if (paramNames.Count > 0)
                    {
                        if (!(paramNames.Count == 1 && paramNames[0].ToUpperInvariant() == ":TODAY"))
                        {
                            string sError = string.Format("Report {0} has query with parameters and will be ignored", def.Name);
                            logWriter.WriteError(sError);
                            continue;
                        }
                    }
                    // The parsed query's text is regenerated and passed through GetParametrizedSql
                    // with empty references before execution.
                    sSql = query.GetBriritorText();
                    sSql = AlfaSql.GetParametrizedSql(ms, sSql, AlfaReference.Empty,AlfaReference.Empty);
                }
                catch (Exception e)
                {
                    logWriter.WriteError(e.Message + " in report " + def.Name);
                    continue;
                }
                try
                {
                    logWriter.WriteInfo(string.Format("Executing report {0}.", def.Name));
                    AlfaDataSet dataSet = ms.GetDataSet(sSql);
                    logWriter.WriteInfo(string.Format("Report {0} has {1} records", def.Name, dataSet.Count));
                    // An empty result produces no output file, though its record count has already
                    // been logged.
                    if (dataSet.Count == 0)
                        continue;
                    string sFileName = GetValidFileName(def.Name);
                    // The name is cleaned of invalid file-name characters and placed in the output
                    // directory; the extension is added per output type.
                    sFileName = Path.Combine(di.FullName, sFileName);
                    // The extension for HTML, HTM and XLS repeats OutputType as written, so Htm
                    // yields .Htm, while XML always uses .xml; any other type matches no case and
                    // writes nothing after the query runs.
                    switch (def.OutputType.ToUpperInvariant())
                    {
                        case "HTML":
                        case "HTM":
                            PORenderSettings htmlSettings = new PORenderSettings();
                            AlfaDataSetHtmlWriter htmlWriter = new AlfaDataSetHtmlWriter(ms, htmlSettings);
                            htmlWriter.WriteHtml(sFileName + "." + def.OutputType, dataSet);
                        break;
                        case "XLS":
                            PORenderSettings xlsSettings = new PORenderSettings();
                            AlfaDataSetExcelWriter xlsWriter = new AlfaDataSetExcelWriter(ms, xlsSettings);
                            xlsWriter.WriteXls(sFileName + "." + def.OutputType, dataSet, null);
                            break;
                        case "XML":
                            {
                                AlfaXmlWriter writer = null;
                                try
                                {
                                    // The writer is closed in finally so the file handle is
                                    // released even if WriteXml throws.
                                    writer = new AlfaXmlWriter(sFileName + ".xml", System.Text.Encoding.UTF8);
                                    dataSet.WriteXml(writer);
                                }
                                finally
                                {
                                    if (writer != null)
                                        writer.Close();
                                }
                            }
                            break;
                    }
                }
                catch (System.Exception e)
                {
                    logWriter.WriteError(e.Message + "\r\n" + e.StackTrace);
                    continue;
                }
            }
        }

        /// <summary>
        /// Replaces each of the nine characters / \ : * ? " &lt; &gt; | with an underscore, e.g.
        /// "Sales 1/2: Q?" becomes "Sales 1_2_ Q_"; other characters are kept.
        /// </summary>
        public string GetValidFileName(string aFileName)
        {
            aFileName = aFileName.Replace("/", "_");
            aFileName = aFileName.Replace("\\", "_");
            aFileName = aFileName.Replace(":", "_");
            aFileName = aFileName.Replace("*", "_");
            aFileName = aFileName.Replace("?", "_");
            aFileName = aFileName.Replace("\"", "_");
            aFileName = aFileName.Replace("<", "_");
            aFileName = aFileName.Replace(">", "_");
            aFileName = aFileName.Replace("|", "_");
            return aFileName;
        }
    }
}
