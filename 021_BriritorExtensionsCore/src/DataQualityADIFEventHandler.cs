/*
 * Runs an AI-enabled data quality assessment for a report when an ADIF export entry is processed.
 * The report name comes from the export's user arguments, and the report's data quality XML
 * definition is read from a control in its view and deserialized. Settings from that definition
 * are copied into a parameter object, data is fetched, factor analysis runs, and its result feeds
 * the clustering step. A missing report throws, while a clustering failure is only logged and
 * reported as a warning.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.IO;
using System.Xml.Serialization;
using Briritor.Extensions.Helpers;


namespace Briritor.Extensions.Core
{
    [AlfaClass("ADIF_ExportHandler")]
    public class DataQualityADIFEventHandler : AlfaExecutable
   {
		/// <summary>
		/// Fields filled during Execute and handed between its steps.
		/// </summary>
		DataQualityReportDef reportDef = new DataQualityReportDef();
		DataQualityParameters dataQualityParameters = new DataQualityParameters();
		protected AlfaDataSet ClusterReportResultString;
		string ClassGroupName;
		protected AlfaDataSet variancePropertiesDS;
		AlfaDataSet QualityScoreDataset;
		[AlfaMethod("ADIF_ExportHandler", "OnProcess")]
		public void Execute(ADIF_Export export, ADIF_ExportEntry anEntry)
		{
			// The report is identified by the @ReportName user argument of the export.
			string reportName = export.Arguments.UserArgs.Get("@ReportName");
			Tr.Translate("Data Quality Started.").WriteLogs(null, AlfaLogEntryType.INFO);
			("Data Quality Started for Report :" + reportName).WriteLogs(export.LogWriter, AlfaLogEntryType.INFO);
			string.Format(Tr.Translate("Starting new AI- enabled data quality assessment for report {0}. Previous results will be removed."), reportName).WriteLogs(export.LogWriter, AlfaLogEntryType.INFO);
			DataQualityXMLDef reportDefxml = new DataQualityXMLDef();
			AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(reportName);
			// A missing report stops processing with an exception before anything is analysed.
			if (report == null)
				throw new Exception(string.Format(Tr.Translate("The provide report '{0}' does not exist."), reportName));
			// The control found under this name is cast to AlfaObjectDef, and its XmlDef holds the
			// serialized DataQualityXMLDef.
			string xmlString = ((AlfaObjectDef)report.ViewDef.FindControl("DataQualityAIReportsPresentationControl")).XmlDef;
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(DataQualityXMLDef));

			using (Stream stream = xmlString.GetStreamFromString())
			{
				reportDefxml = (DataQualityXMLDef)xmlSerializer.Deserialize(stream);
			}
			// Makes sure an ID field comes first so every dataset carries object IDs; this assumes
			// the field list has at least one entry, as index 0 is read.
			if (reportDefxml.DataQualityFields.DataQualityFieldDef[0].Name != "ID" )
			{
				reportDefxml.DataQualityFields.DataQualityFieldDef.Insert(0, new DataQualityFieldDef { Caption = "ID", DisplayFieldType = "String", EditableCaption = "ID", FieldType = "Property", IsExcludedInFactorAnalysis = false, IsSoftExcludedInFactorAnalysis = false, Name = "ID", Reference = "0-0-0", IsIncludedInDataSet = "true", IsShownInEditor = "true",  IsViewOnly = "true" });
			}


            // Builds the dataset of properties used for factor analysis from the definition's
            // fields.
            variancePropertiesDS = reportDef.LoadFromConfig(reportDefxml, DataQualityReportDef.AnalysisType.FactorAnalysis);
			Cntx.ModelSource.FindClassByName(reportDefxml.ClassName);
			// Clustering settings are copied one by one from the XML definition; the report's
			// instance ID ties the results to this report.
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

			var dataQualityDataRetriever = new DataQualityDataGetter();

			// Class group name for the report's class; if several mappings match, the last one
			// wins, and with none it stays empty.
			var ClassGroup = dataQualityDataRetriever .ClassGroupMapping();
			ClassGroupName = "";
			{
				ClassGroup.ClassGroupMapping.ForEach(a =>
				{
					if (a.ClassName == reportDefxml.ClassName)
					{
						ClassGroupName = a.ClassGroupName;
					}
				});
			}
			var QualityDataset = new AlfaDataSet();
			QualityDataset = dataQualityDataRetriever.GetDataSet(variancePropertiesDS, reportDefxml, Cntx);
			// A fresh GUID string shared by factor analysis and clustering so both work on the
			// same run.
			var reportList = Guid.NewGuid().ToString();
			ClusterReportResultString = dataQualityDataRetriever.DoFactorAnalysis(QualityDataset, variancePropertiesDS, Cntx, reportDefxml, reportList);
			var dataQualityInvoker = new DataQualityInvoker();
			// The factor analysis result must be set on the parameters before clustering starts,
			// since clustering reads it from there.
			dataQualityParameters.ClusterReportResultString = ClusterReportResultString;
			var IsSuccess = true;
			// Only clustering is guarded; an error there is logged with all inner messages and
			// clears IsSuccess instead of propagating.
			try
			{
				QualityScoreDataset = dataQualityInvoker.RunClustering(dataQualityParameters, Cntx, reportList,reportDefxml);
			}
			catch (Exception ex)
			{
				IsSuccess = false;
				("Data quality clustering failed with the error :" + ex.GetCombinedMessageFromAllExceptions()).WriteLogs(export.LogWriter, AlfaLogEntryType.ERROR);


			}

			// The completion message is logged on both outcomes; the following lines record
			// success or failure.
			Tr.Translate("Data Quality Completed.").WriteLogs(null, AlfaLogEntryType.INFO);
			if(IsSuccess)
				"Data Quality Clustering Success".WriteLogs(export.LogWriter,  AlfaLogEntryType.INFO);
			else
				"Data Quality Clustering Failed".WriteLogs(export.LogWriter, AlfaLogEntryType.WARNING);
		} 	
    }
}
