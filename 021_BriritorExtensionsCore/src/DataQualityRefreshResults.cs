/*
 * Marks existing clustering recommendations of a data quality report as updated after a refresh
 * triggered by an ADIF export. It loads the report's XML definition and repeats the data fetch and
 * factor analysis, then GetGroupsReportOutput finds the report's class group and its sibling
 * groups, and the recommendations stored for their clusters that are not yet marked. A
 * recommendation is marked when the new factor analysis result holds a defined value for the same
 * object and property. GetGroupsReportOutput must run before the update loop because it fills
 * ClusteringDS, and it relies on StrClassName and reportReference being set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using QuanoLix;
using AlfaCore;


using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core
{
    [AlfaClass("ADIF_ExportHandler")]
    public class DataQualityRefreshResults : AlfaExecutable
    {
		DataQualityReportDef reportDef = new DataQualityReportDef();
		DataQualityParameters dataQualityParameters = new DataQualityParameters();
		protected AlfaDataSet ClusterReportResultString;
		string ClassGroupName;
		protected AlfaDataSet variancePropertiesDS;
        /// <summary>
        /// Class name inserted into the SQL joins of GetGroupsReportOutput; it is set from the
        /// parameters before that method runs.
        /// </summary>
        string StrClassName = "";
        AlfaDataSet QualityScoreDataset;
        /// <summary>
        /// Result of the recommendation query; columns follow its select list, so 0 is the
        /// recommendation REFSTR, 4 the cluster object and 7 the property name.
        /// </summary>
        AlfaDataSet ClusteringDS;
        string ReportRefColumn;
        /// <summary>
        /// Report reference compared against the report-ref column of the class group.
        /// </summary>
        public string reportReference { get; set; }
        Dictionary<string, string> ClassGroupMap;
        /// <summary>
        /// Maps each cluster object to its cluster number; a later row with the same object
        /// overwrites an earlier one.
        /// </summary>
        Dictionary<string, int> ClusterClassandNumber;
        Dictionary<string, int> ClassClusterMapping;
        string Refstring;


        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public void Execute(ADIF_Export export, ADIF_ExportEntry anEntry)

        {
            string reportName = export.Arguments.UserArgs.Get("@ReportName");
            Refstring = export.Arguments.UserArgs.Get("@Object");
            "Data Quality to Update Cluster Recommendation Started.".WriteLogs(null, AlfaLogEntryType.INFO);
            DataQualityXMLDef reportDefxml = new DataQualityXMLDef();
            AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(reportName);
            string xmlString = ((AlfaObjectDef)report.ViewDef.FindControl("DataQualityAIReportsPresentationControl")).XmlDef;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DataQualityXMLDef));

            using (Stream stream = xmlString.GetStreamFromString())
            {
                reportDefxml = (DataQualityXMLDef)xmlSerializer.Deserialize(stream);

            }

            // Same ID-first rule as in the assessment handler; the field list must not be empty.
            if (reportDefxml.DataQualityFields.DataQualityFieldDef[0].Name != "ID")
            {
                reportDefxml.DataQualityFields.DataQualityFieldDef.Insert(0, new DataQualityFieldDef { Caption = "ID", DisplayFieldType = "String", EditableCaption = "ID", FieldType = "Property", IsExcludedInFactorAnalysis = false, IsSoftExcludedInFactorAnalysis = false, Name = "ID", Reference = "0-0-0", IsIncludedInDataSet = "true", IsShownInEditor = "true", IsViewOnly = "true" });
            }

            variancePropertiesDS = reportDef.LoadFromConfig(reportDefxml, DataQualityReportDef.AnalysisType.FactorAnalysis);
            Cntx.ModelSource.FindClassByName(reportDefxml.ClassName);
            dataQualityParameters.Threshold = reportDefxml.Threshold;
            dataQualityParameters.ClusterSize = reportDefxml.ClusterSize;
            dataQualityParameters.MaxStringComplex = reportDefxml.MaxStringComplex;
            dataQualityParameters.ParentGroupRef = reportDefxml.ParentGroupRef;
            dataQualityParameters.Prefix = reportDefxml.Prefix;
            dataQualityParameters.Stereotype = reportDefxml.Stereotype;
            dataQualityParameters.ClassName = reportDefxml.ClassName;
            dataQualityParameters.ReportID = report.InstanceId;
            dataQualityParameters.ReportRefColumn = reportDefxml.ReportRef;
            dataQualityParameters.DefaultStringMarker = reportDefxml.defaultString;
            DataQualityDataGetter dataQualityDataRetriever = new DataQualityDataGetter();
            ClassGroupMap ClassGroup = dataQualityDataRetriever.ClassGroupMapping();
            ClassGroupName = "";
            // The last matching mapping wins; the resulting name is the class queried for groups
            // in GetGroupsReportOutput.
            ClassGroup.ClassGroupMapping.ForEach(a =>
            {
                if (a.ClassName == reportDefxml.ClassName)
                {
                    ClassGroupName = a.ClassGroupName;
                }
            });

            var QualityDataset = new AlfaDataSet();
            QualityDataset = dataQualityDataRetriever.GetDataSet(variancePropertiesDS, reportDefxml, Cntx);
            var reportList = Guid.NewGuid().ToString();
            ClusterReportResultString = dataQualityDataRetriever.DoFactorAnalysis(QualityDataset, variancePropertiesDS, Cntx, reportDefxml, reportList);
            // These two must be set before GetGroupsReportOutput, which puts them into its
            // queries.
            StrClassName = dataQualityParameters.ClassName;
            reportReference = report.Reference.ToRefString();
            // One entry per cluster object, each with the property names that still have unmarked
            // recommendations.
            var ret = GetGroupsReportOutput();
            var columnCount = ClusterReportResultString.Columns.Count;
            var reportViewResult = new List<DataQualityRecommendation>();
            // Pairs each recommendation with the factor analysis row of the same object, and keeps
            // every listed property whose value there is defined; for object R with Cost and Owner
            // where only Cost is defined, one entry (R, Cost) is produced.
            foreach (var recommendation in ret)
            {
                for (int count = 0; count < ClusterReportResultString.Rows.Count; count++)
                {
                    if (recommendation.Refstr == ClusterReportResultString[count].Reference.ToString())
                    {
                        for (int num = 0; num < ClusterReportResultString.Columns.Count; num++)
                        {
                            foreach (string columnName in recommendation.ColumnName)
                            {
                                if (columnName == ClusterReportResultString.Columns[num]&&ClusterReportResultString.Rows[count][num].Defined())
                                {
                                    var reportViewResultn = new  DataQualityRecommendation();
                                    reportViewResultn.ColumnNameforUpdate = columnName;
                                    reportViewResultn.Refstr = recommendation.Refstr;
                                    reportViewResult.Add(reportViewResultn);
                                }
                            }
                        }

                    }
                }
            }
            // All status updates are made inside one transaction.
            try
            {
                Cntx.StartTransaction();
                foreach (var x in reportViewResult)
                {
                    // A ClusteringDS row matches on object (column 4) and property (column 7); its
                    // column 0 is the recommendation's REFSTR, which is loaded for update.
                    foreach (AlfaDataSetRow row in ClusteringDS.Rows)
                    {
                        if (x.Refstr==row[4].Datum.ToString()&&x.ColumnNameforUpdate == row[7].Datum.ToString())
                        {
                            AlfaReference clusteringref = new AlfaReference(row[0].Datum.ToString());
                            AlfaInstance alfaInstance = Cntx.GetInstanceForUpdate(clusteringref);
                            alfaInstance.PutValue("Status", "DataQualityRefreshRecommendationJobUpdated");

                        }

                    }

                }

            }
            catch(Exception ex)
            {
                // The error is logged with all inner messages before being rethrown.
                ex.GetCombinedMessageFromAllExceptions().WriteLogs(Cntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
            finally
            {
                // Runs in finally, so the transaction is ended on both the success and the error
                // path, with the same argument either way.
                Cntx.EndTransaction(true);
            }

        }

            /// <summary>
            /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. O'Neil
            /// becomes O''Neil; null stays null.
            /// </summary>
            private static string EscapeSqlValue(string value)
            {
                return value?.Replace("'", "''");
            }

            /// <summary>
            /// Finds the report's class group, then every group under the same parent, then the
            /// clusters and unmarked recommendations of those groups. It returns them grouped by
            /// object and also fills ClusterClassandNumber and ClusteringDS as side results.
            /// </summary>
            private List<DataQualityRecommendation> GetGroupsReportOutput()
            {
            "Get Groups Report Output".WriteLogs(Cntx.LogWriter, AlfaLogEntryType.INFO);
            AlfaSql alfaSql1 = new AlfaSql(ClassGroupName, "REFSTR");
                alfaSql1.Where = dataQualityParameters.ReportRefColumn + " IN ('" + EscapeSqlValue(reportReference) + "')";
                // Takes the first value of the first row, so at least one group must reference the
                // report; an empty result throws here.
                string val1 = Cntx.GetDataSet(alfaSql1)[0][0].Datum.ToString();
                AlfaPropertyArray properties = Cntx.FindClassByName(ClassGroupName).Properties;
                string str1 = "";
                // Finds the property linking a group to its parent; if both tech names occur, the
                // later one in the list wins, and with neither the name stays empty.
                for (int index = 0; index < properties.Count; ++index)
                {
                    if (properties[index].TechName == "PARENT")
                        str1 = properties[index].Name;
                    if (properties[index].TechName == "BELONGSTO")
                        str1 = properties[index].Name;
                }
                // All groups whose parent is the report's group, which includes that group itself
                // when it shares the parent.
                AlfaSql alfaSql2 = new AlfaSql(ClassGroupName, "REFSTR");
                alfaSql2.Where = str1 + " IN ('" + EscapeSqlValue(val1) + "')";
                AlfaDataSet dataSet = Cntx.GetDataSet(alfaSql2);
                List<string> stringList = new List<string>();
                foreach (AlfaDataSetRow row in dataSet.Rows)
                    stringList.Add(EscapeSqlValue(row[0].Datum.ToString()));
                 AlfaSql alfaSql5 = new AlfaSql("ALFA_CLUSTERING",
                    "CLUSTER_OBJECT, CLUSTER_NUMBER, CLUSTER");
                 // Joining with "','" and wrapping in quotes turns A and B into CLUSTER IN
                 // ('A','B'); the values were escaped when collected.
                 string str6 = string.Join("','", stringList);
                 alfaSql5.Where = "CLUSTER IN ('" + str6 + "')";
                AlfaDataSet Clusterset = Cntx.GetDataSet(alfaSql5);
                ClusterClassandNumber = new Dictionary<string, int>();
                ClassGroupMap = new Dictionary<string, string>();
                foreach (AlfaDataSetRow row in Clusterset.Rows)
                    ClusterClassandNumber[row[0].Datum.ToString()] = Convert.ToInt32(row[1].Datum.ToString());
                // The order of this select list fixes the column indexes used on ClusteringDS rows
                // later.
                AlfaSql alfaSql6 = new AlfaSql("ALFA_CLUSTERING",
                    "ALFA_CLUSTERING_RECOMMENDATION.REFSTR, ALFA_CLUSTERING_RECOMMENDATION.Status," + StrClassName + ".REFSTR," + StrClassName +
                    ".ID, CLUSTER_OBJECT, CLUSTER_NUMBER, CLUSTER, ALFA_CLUSTERING_RECOMMENDATION.PROPERTY_NAME");
                // Joins each clustering row to its object of the report's class and to its
                // recommendations.
                alfaSql6.Join = "INNERJOIN " + StrClassName + " ON "+StrClassName+".REFSTR = ALFA_CLUSTERING.CLUSTER_OBJECT" + "\r\n" +
                                "INNERJOIN ALFA_CLUSTERING_RECOMMENDATION ON ALFA_CLUSTERING_RECOMMENDATION.CLUSTERING = ALFA_CLUSTERING.REFSTR";
                string str7 = string.Join("','", stringList);
                // Each condition group puts its operator first: rows must be in the collected
                // clusters and have a status other than the updated marker or none; with an
                // @Object value the recommendation's object must also match.
                if (string.IsNullOrEmpty(Refstring))
                {
                    alfaSql6.Where = "( AND CLUSTER IN ('" + str7 + "') ( OR ALFA_CLUSTERING_RECOMMENDATION.Status <> 'DataQualityRefreshRecommendationJobUpdated' " +
                                     "ALFA_CLUSTERING_RECOMMENDATION.Status IS NULL))";
                }
                else
                {
                    alfaSql6.Where = "( AND CLUSTER IN ('" + str7 + "') ( OR ALFA_CLUSTERING_RECOMMENDATION.Status <> 'DataQualityRefreshRecommendationJobUpdated'" +
                                     " ALFA_CLUSTERING_RECOMMENDATION.Status IS NULL) " + "ALFA_CLUSTERING_RECOMMENDATION.OBJECT IN ('" +
                                     EscapeSqlValue(Refstring) + "'))";
                }
                ClusteringDS = Cntx.GetDataSet(alfaSql6);
                ClassClusterMapping = new Dictionary<string, int>();
                ClassGroupMap = new Dictionary<string, string>();
                var RecommendationDetails = new List<DataQualityRecommendation>();
                // Groups rows by cluster object; rows (R, Cost), (R, Owner), (S, Cost) give R with
                // Cost and Owner and S with Cost, and a repeated property is appended again.
                foreach (AlfaDataSetRow row in ClusteringDS.Rows)
                {
                    bool isExist = false;
                    foreach (var recommendation in RecommendationDetails)
                    {
                        if (recommendation.Refstr == row[4].Datum.ToString())
                        {
                            recommendation.ColumnName.Add(row[7].Datum.ToString());
                            isExist = true;
                        }
                    }
                    if (!isExist)
                    {
                        DataQualityRecommendation recommendation = new DataQualityRecommendation();
                        var columnList = new List<string>();
                        columnList.Add(row[7].Datum.ToString());
                        recommendation.Refstr = row[4].Datum.ToString();
                        recommendation.ColumnName = columnList;
                        RecommendationDetails.Add(recommendation);
                    }
                }

                return RecommendationDetails;
       }

    }
        /// <summary>
        /// Carries a cluster object reference with either the list of its recommended property
        /// names or one property chosen for update.
        /// </summary>
        class DataQualityRecommendation
        {
            public string Refstr { get;  set; }
            public string Status { get; set; }
            public string ColumnNameforUpdate { get; set; }
            public List<string> ColumnName{ get; set; }
        }
}
