using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// Reads what the data quality assessment works on: the report's data quality definition, the
    /// class-to-group mapping, the objects of the report with the configured fields, and the
    /// factor-analysis input of the clustering (a comma-separated file of the objects' ids and
    /// field values in the temporary folder); and, for the data quality view, the stored
    /// recommendations of a report's clusters with the objects' values.
    /// </summary>
    public class DataQualityDataGetter
    {
        /// <summary>The XML object that maps each class to its group class.</summary>
        private const string ClassGroupMappingObject = "AugmentedAIClassGroupMapping";
        private const string PresentationControl = "DataQualityAIReportsPresentationControl";

        /// <summary>The data quality definition the view works on.</summary>
        public DataQualityXMLDef reportDefxml;
        /// <summary>The fields of the definition taken into the analysis (LoadFromConfig).</summary>
        public AlfaDataSet variancePropertiesDS;
        /// <summary>The reference string of the report whose results the view shows.</summary>
        public string reportReference;

        /// <summary>
        /// The class-to-group mapping; empty when the mapping object is not defined.
        /// </summary>
        public ClassGroupMap ClassGroupMapping()
        {
            AlfaXmlObject xmlObject = AlfaRunTimeEnv.ModelSource?.ViewManager.GetXmlObjectDef(ClassGroupMappingObject);
            if (xmlObject == null || string.IsNullOrWhiteSpace(xmlObject.XmlDef))
                return new ClassGroupMap { ClassGroupMapping = new List<ClassGroup>() };
            using (Stream stream = FileHelper.GetStreamFromString(xmlObject.XmlDef))
            {
                var map = (ClassGroupMap)new XmlSerializer(typeof(ClassGroupMap)).Deserialize(stream);
                map.ClassGroupMapping = map.ClassGroupMapping ?? new List<ClassGroup>();
                return map;
            }
        }

        /// <summary>
        /// The data quality definition of the report (name or reference), with the ID field first
        /// as the analysis needs it.
        /// </summary>
        public DataQualityXMLDef GetXMLReport(string report, IAlfaContext aCntx)
        {
            AlfaReport alfaReport = aCntx.ModelSource.ReportManager.GetReport(report);
            if (alfaReport == null)
                throw new Exception(string.Format(Tr.Translate("The provide report '{0}' does not exist."), report));
            string xmlString = ((AlfaObjectDef)alfaReport.ViewDef.FindControl(PresentationControl)).XmlDef;
            DataQualityXMLDef def;
            using (Stream stream = xmlString.GetStreamFromString())
            {
                def = (DataQualityXMLDef)new XmlSerializer(typeof(DataQualityXMLDef)).Deserialize(stream);
            }
            List<DataQualityFieldDef> fields = def.DataQualityFields?.DataQualityFieldDef;
            if (fields != null && (fields.Count == 0 || fields[0].Name != "ID"))
            {
                fields.Insert(0, new DataQualityFieldDef { Caption = "ID", DisplayFieldType = "String", EditableCaption = "ID", FieldType = "Property", IsExcludedInFactorAnalysis = false, IsSoftExcludedInFactorAnalysis = false, Name = "ID", Reference = "0-0-0", IsIncludedInDataSet = "true", IsShownInEditor = "true", IsViewOnly = "true" });
            }
            return def;
        }

        /// <summary>
        /// The fields of the definition that the factor analysis takes.
        /// </summary>
        public AlfaDataSet GetvariancePropertiesDS(DataQualityXMLDef aReportDef)
        {
            return new DataQualityReportDef().LoadFromConfig(aReportDef, DataQualityReportDef.AnalysisType.FactorAnalysis);
        }

        /// <summary>
        /// The objects the definition's query selects, with the values of the given fields as
        /// text (columns "Class.Field", the first one the ID), one row per object referencing it.
        /// </summary>
        public AlfaDataSet GetDataSet(AlfaDataSet aPropertiesDS, DataQualityXMLDef aReportDef, IAlfaContext aCntx)
        {
            AlfaRefArray refs;
            using (AlfaDataSet seed = ARTemplateViewHandler.GetReportDataSet(null, null, aReportDef.Query, true, AlfaReference.Empty, AlfaReference.Empty, aCntx))
            {
                if (AlfaDataSet.IsNullOrEmpty(seed))
                    return new AlfaDataSet();
                refs = seed.GetRowsReferences();
            }
            return GetObjectsData(aCntx, aPropertiesDS, aReportDef.ClassName, refs);
        }

        /// <summary>
        /// Prepares the clustering: writes the objects' ids and field values (the definition's
        /// default string for an empty value) as the comma-separated file
        /// TmpPhysicalPath + aFileName + ".csv" that RunClustering reads, and returns the data
        /// set the clustering ranks and marks.
        /// </summary>
        public AlfaDataSet DoFactorAnalysis(AlfaDataSet aDs, AlfaDataSet aPropertiesDS, IAlfaContext aCntx, DataQualityXMLDef aReportDef, string aFileName)
        {
            string marker = string.IsNullOrEmpty(aReportDef.defaultString) ? "NA" : aReportDef.defaultString;
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", Enumerable.Range(0, aDs.Columns.Count).Select(i => i == 0 ? "ClassID" : CsvValue(aDs.Columns[i], marker))));
            foreach (AlfaDataSetRow row in aDs.Rows)
            {
                csv.AppendLine(string.Join(",", Enumerable.Range(0, aDs.Columns.Count).Select(i =>
                    CsvValue(row[i].Defined() ? row[i].Datum?.ToString() : null, marker))));
            }
            File.WriteAllText(AlfaRunTimeEnv.TmpPhysicalPath + aFileName + ".csv", csv.ToString(), Encoding.UTF8);
            FileHelper.WriteLogs("DoFactorAnalysis - Count " + aDs.Columns.Count + "," + aDs.Rows.Count, aCntx.LogWriter, AlfaLogEntryType.INFO);
            return aDs;
        }

        /// <summary>
        /// The data quality view of the report: one row per object with recommendations, its ID,
        /// the number of recommendations and its cluster number, then its field values, the
        /// recommended (empty) fields holding the definition's default string; most
        /// recommendations first.
        /// </summary>
        public AlfaDataSet GetDataSetforDataQuality(PrideRen.IAlfaView aView, IAlfaContext aCntx)
        {
            string marker = string.IsNullOrEmpty(reportDefxml.defaultString) ? "NA" : reportDefxml.defaultString;
            Dictionary<string, int> clusters = GetReportClusters(aCntx);

            // the recommended fields of each clustered object
            var recommendations = new Dictionary<string, List<string>>();
            AlfaDataSet dsRecommendations = aCntx.GetDataSet(new AlfaSql("ALFA_CLUSTERING_RECOMMENDATION", "OBJECT,PROPERTY_NAME"));
            foreach (AlfaDataSetRow row in dsRecommendations.Rows)
            {
                string obj = row[0].Datum?.ToString();
                if (string.IsNullOrEmpty(obj) || !clusters.ContainsKey(obj))
                    continue;
                if (!recommendations.TryGetValue(obj, out List<string> fields))
                    recommendations[obj] = fields = new List<string>();
                fields.Add(row[1].Datum?.ToString());
            }

            var refs = new AlfaRefArray();
            foreach (string obj in recommendations.Keys)
                refs.Add(new AlfaReference(obj));
            AlfaDataSet data = refs.Count == 0 ? new AlfaDataSet() : GetObjectsData(aCntx, variancePropertiesDS, reportDefxml.ClassName, refs);

            var result = new AlfaDataSet();
            result.AddColumn(data.Columns.Count > 0 ? data.Columns[0] : "ID", AlfaValueType.String);
            result.AddColumn("Recommendations", AlfaValueType.Integer);
            result.AddColumn("Cluster", AlfaValueType.Integer);
            for (int i = 1; i < data.Columns.Count; i++)
                result.AddColumn(data.Columns[i], AlfaValueType.String);

            foreach (AlfaDataSetRow row in data.Rows.Cast<AlfaDataSetRow>().OrderByDescending(r => recommendations[r.Reference.ToRefString()].Count))
            {
                string obj = row.Reference.ToRefString();
                List<string> fields = recommendations[obj];
                AlfaDataSetRow newRow = result.AddEmptyRow();
                newRow.Reference = row.Reference;
                newRow[0].Set(row[0].Datum?.ToString() ?? string.Empty);
                newRow[1].Set(fields.Count);
                newRow[2].Set(clusters[obj]);
                for (int i = 1; i < data.Columns.Count; i++)
                    newRow[i + 2].Set(fields.Contains(data.Columns[i]) ? marker : row[i].Datum?.ToString() ?? string.Empty);
            }
            return result;
        }

        /// <summary>
        /// The clustered objects of the report with their cluster numbers: the groups below the
        /// report's group folder (the group class of the definition's class whose report column
        /// names the report) and their clustering records.
        /// </summary>
        private Dictionary<string, int> GetReportClusters(IAlfaContext aCntx)
        {
            var clusters = new Dictionary<string, int>();
            string groupClassName = ClassGroupMapping().ClassGroupMapping.LastOrDefault(g => g.ClassName == reportDefxml.ClassName)?.ClassGroupName;
            AlfaClass groupClass = string.IsNullOrEmpty(groupClassName) ? null : aCntx.FindClassByName(groupClassName);
            if (groupClass == null || string.IsNullOrEmpty(reportDefxml.ReportRef))
                return clusters;
            string parentProp = groupClass.Properties.Cast<AlfaProperty>().LastOrDefault(p => p.TechName == "PARENT" || p.TechName == "BELONGSTO")?.Name;
            if (string.IsNullOrEmpty(parentProp))
                return clusters;

            AlfaDataSet groups = aCntx.GetDataSet(new AlfaSql(groupClassName, "REFSTR," + reportDefxml.ReportRef + "," + parentProp));
            var folders = new HashSet<string>();
            foreach (AlfaDataSetRow row in groups.Rows)
            {
                if (row[1].Datum?.ToString() == reportReference)
                    folders.Add(row[0].Datum?.ToString());
            }
            var reportGroups = new HashSet<string>();
            foreach (AlfaDataSetRow row in groups.Rows)
            {
                if (folders.Contains(row[2].Datum?.ToString()))
                    reportGroups.Add(row[0].Datum?.ToString());
            }

            AlfaDataSet clustering = aCntx.GetDataSet(new AlfaSql("ALFA_CLUSTERING", "CLUSTER_OBJECT,CLUSTER_NUMBER,CLUSTER"));
            foreach (AlfaDataSetRow row in clustering.Rows)
            {
                string obj = row[0].Datum?.ToString();
                if (!string.IsNullOrEmpty(obj) && reportGroups.Contains(row[2].Datum?.ToString()))
                    clusters[obj] = Convert.ToInt32(row[1].Datum);
            }
            return clusters;
        }

        /// <summary>
        /// The given objects of the class with the values of the fields (their query properties)
        /// as text, reference values as the referenced objects' images.
        /// </summary>
        private static AlfaDataSet GetObjectsData(IAlfaContext aCntx, AlfaDataSet aPropertiesDS, string aClassName, AlfaRefArray aRefs)
        {
            AlfaModelSource modelSource = aCntx.ModelSource;
            AlfaQueryProperty[] props = aPropertiesDS.Rows.Enumerate().Select(r => (AlfaQueryProperty)r.Tag).ToArray();
            AlfaClass alfaClass = modelSource.FindClassByName(aClassName);
            foreach (AlfaQueryProperty queryProperty in props.Where(qp => qp.Type == "Property"))
                queryProperty.ShowName = PrideRen.CommonUtil.GetPropTrCaption(aCntx, alfaClass, queryProperty.Name);

            var alfaSql = new AlfaSql(aClassName, string.Empty);
            alfaSql.SetVersion5();
            string aqlQuery = alfaSql.GetQuery();
            AlfaSqlQuery query = AlfaSqlParser.GetParser(aqlQuery, modelSource).CreateQuery(aqlQuery);
            query.AutoDSInfo = true;
            query.ExecuteInstructions = true;
            query.WhereRefs.Set(aRefs);
            query.ClearShowProperties();
            query.ShowProperties.AddRange(props);
            query.TextOnly = true;
            AlfaModelSource ms = modelSource.GetMSForSpecificDbAccess(AlfaDbRestrictedUserType.Report, null, default(TimeSpan?));
            AlfaDataSet ds = null;
            try
            {
                ds = ms.GetDataSet(query);
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    if ((AlfaValueType)ds.ValueTypes.GetValue(i) != AlfaValueType.Reference)
                        continue;
                    var refs = new AlfaRefArray();
                    foreach (AlfaDataSetRow row in ds.Rows)
                    {
                        if (row[i].Datum is AlfaReference reference && !reference.IsEmpty)
                            refs.Add(reference);
                    }
                    AlfaRefImageArray images = refs.Count > 0 ? modelSource.GetRefImages(refs, " ") : null;
                    string column = ds.Columns[i];
                    var texts = ds.Rows.Enumerate().Select(row => row[i].Datum?.ToString()).ToList();
                    ds.RemoveColumn(i);
                    ds.InsertColumn(i, column, AlfaValueType.String);
                    for (int j = 0; j < ds.Rows.Count; j++)
                    {
                        if (texts[j] == null)
                            continue;
                        AlfaRefImage image = images?.Cast<AlfaRefImage>().FirstOrDefault(im => im.ToRefString() == texts[j]);
                        ds.Rows[j][i].Set(image != null ? image.ToString() : texts[j]);
                    }
                }
            }
            finally
            {
                ms.ClearSpecificDBAccess(ds);
            }
            return ds;
        }

        /// <summary>
        /// A value as a field of the comma-separated file: separators and line breaks become
        /// spaces; an empty value is the marker.
        /// </summary>
        private static string CsvValue(string value, string marker)
        {
            if (string.IsNullOrWhiteSpace(value))
                return marker;
            return value.Replace(',', ' ').Replace('\r', ' ').Replace('\n', ' ').Replace('"', ' ');
        }
    }
}
