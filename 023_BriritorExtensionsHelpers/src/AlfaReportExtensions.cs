using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using AlfaCore;
using QuanoLix;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using PrideRen;
using AlfaCore.DatabaseTableUsageModel;

namespace Briritor.Extensions.Helpers
{
    public static class AlfaReportExtensions
    {
        /// <summary>
        /// This method will give the values of a report definition.
        /// The definition must return only one column and this will be returned as AlfaRefArray.
        /// </summary>
        /// <param name="aCntx">IAlfaContext current context</param>
        /// <param name="reportRef">reference of a report</param>
        /// <returns>AlfaRefArray</returns>
        public static AlfaRefArray GetReportRefData(this IAlfaContext aCntx, AlfaReference reportRef)
        {
            AlfaRefArray arAlfaRef = new AlfaRefArray();

            // A null or empty reference gives an empty array, not null.
            if (!AlfaReference.IsNullOrEmpty(reportRef))
            {
                // Runs with a fixed 60 second limit; this overload throws rather than returning
                // null when the report yields no result.
                AlfaDataSet ds = GetReportValueDataSet(aCntx, reportRef, 60000);
                if (ds.Rows.Count > 0)
                {
                    // Only row references are collected, so each row contributes its reference
                    // whatever columns the report returns.
                    arAlfaRef = ds.GetRowsReferences();
                }
            }

            return arAlfaRef;
        }

        /// <summary>
        /// Get all the applicable reports from the categories specified in the method parameter.
        /// </summary>
        /// <param name="additionalProperties">Additional report property names to include in the ExReport object.</param>
        public static ExReportArray GetReports(this IAlfaContext aCntx, AlfaStrArray categories, List<string> additionalProperties = null)
        {
            ExReportArray reports = new ExReportArray();
            // Each category is quoted and its single quotes doubled, so "a'b" becomes 'a''b'
            // inside the IN list. An empty array yields '' and matches no category.
            string categ = "'" + string.Join("','", categories.Select(c => c?.Replace("'", "''"))) + "'";
            AlfaSql reportsSql = new AlfaSql("ALFA_REPORT", "NAME,STATE,TYPE,CAPTION", "NAME");
            if (additionalProperties != null && additionalProperties.Count > 0)
            {
                var additionalPropertiesAsCommaString = string.Join(",", additionalProperties);
                // Additional property names go into the column list as they are, without quoting,
                // so each must be a valid column of ALFA_REPORT.
                reportsSql = new AlfaSql("ALFA_REPORT", "NAME,STATE,TYPE,CAPTION," + additionalPropertiesAsCommaString, "NAME");
            }
            // Only reports whose state is Applicable are returned.
            reportsSql.Where = $"(AND CATEGORY IN ({categ}) STATE='{AlfaReport.States.Active}')";
            AlfaDataSet reportsDS = aCntx.GetDataSet(reportsSql);
            for (int i = 0; i < reportsDS.Count; i++)
            {
                ExReport rep = new ExReport();
                rep.AlfaRef = reportsDS[i].Reference;
                rep.RefStr = reportsDS[i].Reference.ToString();
                rep.Name = reportsDS.GetString(i, "NAME");
                rep.Caption = reportsDS.GetString(i, "CAPTION");
                // Enum.Parse throws if the stored STATE or TYPE text names no member of the enum,
                // which stops the whole listing.
                rep.State = (AlfaReport.States)Enum.Parse(typeof(AlfaReport.States), reportsDS.GetString(i, "STATE"));
                rep.Type = (AlfaReport.Types)Enum.Parse(typeof(AlfaReport.Types), reportsDS.GetString(i, "TYPE"));
                reports.Add(rep);
                if (additionalProperties != null)
                {
                    foreach (string propName in additionalProperties)
                    {
                        // Only CLASS_PROP_USAGE_INFO is mapped onto the result; other additional
                        // properties are read by the query but not copied onto ExReport.
                        if (propName == "CLASS_PROP_USAGE_INFO")
                        {
                            rep.ClassPropertiesUsageInfo = AlfaReportClassPropertiesUsageInfo.FromSerializedForm(reportsDS.GetString(i, propName));
                        }
                    }
                }
            }

            return reports;
        }

        /// <summary>
        /// Gives the result of an alfa report
        /// </summary>
        /// <param name="aCntx">IAlfaContext current context</param>
        /// <param name="reportName">Alfa report name</param>
        /// <param name="timeinMilliseconds">time to wait for the report to complete, default time is 60 seconds</param>
        /// <returns>AlfaDataSet</returns>
        public static AlfaDataSet GetReportValueDataSet(this IAlfaContext aCntx, string reportName, int timeinMilliseconds = 60000)
        {
            AlfaReport anAlfaReport = aCntx.ModelSource.ReportManager.GetReport(reportName);
            // No report arguments are passed. A null result means the report failed or hit the
            // time limit.
            AlfaDataSet ds = new CustomReportExecutor_WithTimeout().ExecuteWithTimeout(aCntx.ModelSource, anAlfaReport, null, timeinMilliseconds);
            if (ds == null)
            {
                // WriteError always throws, so the return below it is never reached.
                WriteError(anAlfaReport.Name);
                return ds;
            }
            // The dataset is named with the name the caller passed, not the name stored on the
            // report.
            ds.Name = reportName;
            return ds;
        }

        /// <summary>
        /// Gives the result of an alfa report
        /// </summary>
        /// <param name="aCntx">IAlfaContext current context</param>
        /// <param name="report">AlfaReference</param>
        /// <param name="timeinMilliseconds">time to wait for the report to complete, default time is 60 seconds</param>
        /// <returns>AlfaDataSet</returns>
        public static AlfaDataSet GetReportValueDataSet(this IAlfaContext aCntx, AlfaReference report, int timeinMilliseconds = 60000)
        {
            AlfaReport anAlfaReport = aCntx.ModelSource.ReportManager.GetReport(report);
            AlfaDataSet ds = new CustomReportExecutor_WithTimeout().ExecuteWithTimeout(aCntx.ModelSource, anAlfaReport, null, timeinMilliseconds);
            if (ds == null)
            {
                WriteError(anAlfaReport.Name);
                return ds;
            }
            ds.Name = anAlfaReport.Name;
            return ds;
        }

        /// <summary>
        /// Gives the result of an alfa report
        /// </summary>
        /// <param name="aCntx">IAlfaContext current context</param>
        /// <param name="anAlfaReport">the AlfaReport</param>
        /// <param name="oUserArgument">report parameters</param>
        /// <param name="timeinMilliseconds">time to wait for the report to complete, default time is 60 seconds</param>
        /// <returns>AlfaDataSet</returns>
        public static AlfaDataSet GetReportValueDataSet(this IAlfaContext aCntx, AlfaReport anAlfaReport, NameValueCollection oUserArgument = null, int timeinMilliseconds = 60000)
        {
            // The caller supplies the report object, so it must not be null; its Name is read on
            // failure.
            AlfaDataSet ds = new CustomReportExecutor_WithTimeout().ExecuteWithTimeout(aCntx.ModelSource, anAlfaReport, oUserArgument, timeinMilliseconds);
            if (ds == null)
            {
                WriteError(anAlfaReport.Name);
                return ds;
            }
            ds.Name = anAlfaReport.Name;
            return ds;
        }

        /// <summary>
        /// Gives the result of an alfa report
        /// </summary>
        /// <param name="aCntx">IAlfaContext current context</param>
        /// <param name="anAlfaReport">AlfaReference of the report</param>
        /// <param name="oUserArgument">report parameters</param>
        /// <param name="timeinMilliseconds">time to wait for the report to complete, default time is 60 seconds</param>
        /// <returns>AlfaDataSet</returns>
        public static AlfaDataSet GetReportValueDataSet(this IAlfaContext aCntx, AlfaReference anAlfaReport, NameValueCollection oUserArgument, int timeinMilliseconds = 60000, DSNameType dsNameType = DSNameType.ReportName)
        {
            // An empty reference returns null without running anything, unlike the other
            // overloads, which look up the report first.
            if (AlfaReference.IsNullOrEmpty(anAlfaReport))
            {
                return null;
            }
            AlfaReport actualReport = aCntx.ModelSource.ReportManager.GetReport(anAlfaReport);
            AlfaDataSet ds = new CustomReportExecutor_WithTimeout().ExecuteWithTimeout(aCntx.ModelSource, actualReport, oUserArgument, timeinMilliseconds);
            if (ds == null)
            {
                WriteError(actualReport.Name);
                return ds;
            }
            ds.Name = actualReport.Name;
            // With ReportReference the name becomes the report's reference string, which stays
            // unique when two reports share a name.
            if (dsNameType == DSNameType.ReportReference)
            {
                ds.Name = actualReport.Reference.ToString();
            }
            return ds;
        }

        /// <summary>
        /// Gives the result of an alfa report
        /// </summary>
        /// <param name="aCntx">IAlfaContext current context</param>
        /// <param name="anAlfaReport">AlfaReference of the report</param>
        /// <param name="baseRef">AlfaReference of the baseRef</param>
        /// <param name="oUserArgument">report parameters</param>
        /// <param name="timeinMilliseconds">time to wait for the report to complete, default time is 60 seconds</param>
        /// <returns>AlfaDataSet</returns>
        public static AlfaDataSet GetReportValueDataSet(this IAlfaContext aCntx, AlfaReference anAlfaReport, AlfaReference baseRef, NameValueCollection oUserArgument, int timeinMilliseconds = 60000, DSNameType dsNameType = DSNameType.ReportName)
        {
            if (AlfaReference.IsNullOrEmpty(anAlfaReport))
            {
                return null;
            }
            AlfaReport actualReport = aCntx.ModelSource.ReportManager.GetReport(anAlfaReport);
            // The base reference is passed through to the executor together with the arguments.
            AlfaDataSet ds = new CustomReportExecutor_WithTimeout().ExecuteWithTimeout(aCntx.ModelSource, actualReport, baseRef, oUserArgument, timeinMilliseconds);
            if (ds == null)
            {
                WriteError(actualReport.Name);
                return ds;
            }
            ds.Name = actualReport.Name;
            if (dsNameType == DSNameType.ReportReference)
            {
                ds.Name = actualReport.Reference.ToString();
            }
            return ds;
        }

        /// <summary>
        /// Gets the report args collection with expected values based on schema type.
        /// </summary>
        /// <param name="baseScheme">The base scheme.</param>
        /// <param name="userArgs">The user arguments.</param>
        public static NameValueCollection GetReportArgs(this ADIF_Scheme baseScheme, NameValueCollection userArgs)
        {
            NameValueCollection lstArg = new NameValueCollection();
            // Keys with no matching scheme parameter are dropped, and the name match is
            // case-sensitive.
            for (int i = 0; i < userArgs.Count; i++)
            {
                string sKey;
                sKey = userArgs.GetKey(i);
                AlfaParameterDef param = baseScheme.Parameters.FirstOrDefault(p => p.Name.Equals(sKey));
                if (param != null)
                {
                    switch (param.Type)
                    {
                        case AlfaValueType.Date:
                        case AlfaValueType.DateTime:
                        case AlfaValueType.Reference:
                        case AlfaValueType.String:
                        case AlfaValueType.Text:
                            {
                                // Text-like, date and reference values are quoted with single
                                // quotes doubled, so O'Neil becomes 'O''Neil'. Only the first
                                // value of a key is used, and a missing value gives ''.
                                lstArg.Add(param.Name, "'" + userArgs.GetValues(i)?[0]?.Replace("'", "''") + "'");
                                break;
                            }
                        case AlfaValueType.Boolean:
                        case AlfaValueType.Integer:
                        case AlfaValueType.Real:
                        {
                            // Numeric and boolean values are passed unquoted; a missing value
                            // becomes an empty string.
                            lstArg.Add(param.Name, userArgs.GetValues(i)?[0] ?? "");
                            break;
                        }
                            // Parameter types not listed here are left out of the result.
                            default: break;
                    }
                }               
            }

            return lstArg;
        }

        /// <summary>
        /// Writes the error.
        /// </summary>
        /// <param name="reportName">Name of the report.</param>
        /// <exception cref="System.Exception">Always thrown with the report execution error message.</exception>
        private static void WriteError(string reportName)
        {
            string msg = string.Format(ExtErrorMsg.ReportExecError, reportName);
            FileHelper.WriteToLogHelper(msg, LogSubjects.General, LogHelperType.Error);
            // Always throws after logging, so callers never receive a null dataset from a failed
            // run.
            throw new Exception(msg);
        }
    }
}
