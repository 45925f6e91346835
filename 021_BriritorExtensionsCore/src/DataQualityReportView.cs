/*
 * Drives a data quality report view: it lists the classes that have quality reports, lists the
 * reports of the selected class, runs the selected report and shapes its result for display.
 * SetDataQualityClasses fills the classReports1 cache. SetDataQualityReports reads the selected
 * class and builds its report list from that cache. DataQualityReport reads the current selections
 * into fields, and OnGetPresentationData then loads the report definition and builds the output
 * dataset. EmptyReport carries an empty result over to GetClusteringMessage, which shows a message
 * and clears the flag. OnBeforeNavigate redirects cluster navigation through a map held in the
 * activator's globals.
 */
using System;
using System.Collections.Generic;
using Briritor;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;
using ITPlan;
using FenmeTo;
using Briritor.Extensions.Core;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core
{
    //View handler for the data quality report
    [AlfaClass("ViewHandler")]
    public class DataQualityReportView : AlfaExecutable
    {
        private DataQualityReportDef reportDef = new DataQualityReportDef();
        private DataQualityDataGetter dataQualityDataGetter = new DataQualityDataGetter();
        protected DataQualityXMLDef reportDefxml;

        /// <summary>
        /// Holds the reference string of the last selected report. It keeps its value across calls,
        /// so a later presentation request reruns the same report even when no row is selected
        /// then.
        /// </summary>
        private string selectedReport = string.Empty;
        private string selectedClass = string.Empty;
        /// <summary>
        /// Cache of each class and the report reference strings found for its class group. It is
        /// rebuilt on each SetDataQualityClasses call and read by SetDataQualityReports.
        /// </summary>
        private List<ClassReports> classReports1;
        private string StrClassName = "";
        
        protected AlfaDataSet variancePropertiesDS;
        protected AlfaDataSet ClusterReportResultString;

        private bool RunReport = false;
        /// <summary>
        /// Set when a run returns no rows; GetClusteringMessage reads it and resets it, so the
        /// message appears once per empty run.
        /// </summary>
        private  bool EmptyReport = false;
        private string ClassGroupName;
        private AlfaDataSet QualityScoreDataset;
        private Dictionary<string, int> ClassClusterMapping;
        string ReportRefColumn;
        AlfaDataSet OutputDataset;
        AlfaDataSet alfaDataSetReport;
       
        int ClusterNumber;
        int Threshold;
        string reportReference;
        string ForeColor;
        string BackColor;
        private Dictionary<string, string> ClassGroupMap;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            if (aView.ErrorState.IsError)
                return;
        }
     

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            // Refreshes selectedReport and selectedClass from the view's list controls before the
            // report is run.
            DataQualityReport(anObject.View);
            
            if (!String.IsNullOrEmpty(selectedReport))
            {
                AlfaReport alfaReport = Cntx.ModelSource.ReportManager.GetReport(selectedReport);
                reportReference = alfaReport.Reference.ToRefString();
                // The XML definition supplies the threshold, reference column, class name and
                // colours used below.
                reportDefxml = dataQualityDataGetter.GetXMLReport(selectedReport,Cntx);
                
                Threshold = reportDefxml.Threshold;
                ReportRefColumn = reportDefxml.ReportRef;
                StrClassName = reportDefxml.ClassName;
                ForeColor = reportDefxml.ForeColor;
                BackColor = reportDefxml.BackColor;

                AlfaClass dcClass =  Cntx.ModelSource.FindClassByName(reportDefxml.ClassName); 
                AlfaDataSet DataSetforView = new AlfaDataSet();
                // These values are set on the getter ahead of the GetDataSetforDataQuality call.
                dataQualityDataGetter.reportDefxml = reportDefxml;
                dataQualityDataGetter.variancePropertiesDS = dataQualityDataGetter.GetvariancePropertiesDS(reportDefxml);
                dataQualityDataGetter.reportReference = reportReference;

                OutputDataset = dataQualityDataGetter.GetDataSetforDataQuality(anObject.View,Cntx);
                OutputDataset.Info = new AlfaDataSetInfo();
                int Max = reportDefxml.MaxColumnHeaderLength;

                string ColumnsName = "";
                for (int i = 0; i < OutputDataset.Columns.Count; i++)
                {

                    // Strips the class prefix, so with ClassName "Customer" the column
                    // "Customer.Email" is matched as "Email".
                    ColumnsName = OutputDataset.Columns[i].Replace(reportDefxml.ClassName + ".", "");

                    // The null-conditional calls skip renaming when the definition has no field
                    // list. A matching field replaces the name with its translated EditableCaption
                    // when that differs from Caption, otherwise with its translated Caption.
                    reportDefxml?.DataQualityFields?.DataQualityFieldDef.ForEach(row =>
                    {
                        if (ColumnsName == row.Name)
                        {
                            if (row.EditableCaption != row.Caption)
                            {
                                ColumnsName = Tr.TranslateMM(row.EditableCaption);
                              }
                            else
                            {
                                ColumnsName = Tr.TranslateMM(row.Caption);
                            }
                        }
                    });

                    // The first three columns get fixed translated hints for object identifier,
                    // recommendation count and cluster number. Later columns use the field name as
                    // the hint and a vertical caption.
                    if (i<3)
                    {
                        // The caption is cut to MaxColumnHeaderLength characters; with Max 10,
                        // "Completeness score" becomes "Completene", while shorter names are kept
                        // whole.
                        AlfaDataSetColInfo C = OutputDataset.Info.CreateColInfo(ColumnsName.Substring(0, Math.Min(ColumnsName.Length, Max)), i);
                        switch (i)
                        {
                            case 0:
                                ColumnsName = ExtensionsTr.Translate("The identifier of the object.", true);
                                break;
                            case 1:
                                ColumnsName = ExtensionsTr.Translate("The number of change recommendations identified for this object.", true);
                                break;
                            case 2:
                                ColumnsName = ExtensionsTr.Translate("The number suffix of the cluster identifier for the cluster the object is assigned to.", true);
                                break;
                        }
                        C.Hint = ColumnsName;
                    }
                    else
                    {
                        AlfaDataSetColInfo C = OutputDataset.Info.CreateColInfo(ColumnsName.Substring(0, Math.Min(ColumnsName.Length, Max)), i);
                        C.CaptionOrientation = TextOrientation.TopToBottom;
                        C.Hint = ColumnsName;
                    }

                }
                
                // Keeps the three descriptive columns fixed while the field columns scroll.
                OutputDataset.Info.FixedColCount = 3;

                // Publishes the result dataset in the activator's globals under the key
                // DataQualityReportViewAI.
                anObject.View.Activator.Globals["DataQualityReportViewAI"] = OutputDataset;
                 RunReport = false;

                anObject.DataSet = OutputDataset;
                // Only sets the flag; clearing it is left to GetClusteringMessage.
                if(OutputDataset.Count == 0)
                {
                    EmptyReport = true;
                }
            }
            
                     
        }
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void DataQualitySubmitClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            DataQualityReport(aView);
        }

        public void DataQualityReport(IAlfaView aView)
        {
            AlfaDataSet Reports = aView.FindControl("DataQualityReport").DataSet;
            // If several rows are selected, the last one wins. RunReport is only ever raised here,
            // and selectedReport is left unchanged when nothing is selected.
            foreach (AlfaDataSetRow r in Reports.Rows)
            {
                if (r.IsSelected)
                {
                    selectedReport = r.Reference.ToRefString();
                   
                    RunReport = true;
                }

            }

            AlfaDataSet AlfaDS0 = aView.FindControl("DataQualityClasses").DataSet;
            foreach (AlfaDataSetRow r in AlfaDS0.Rows)
            {
                if (r.IsSelected)
                {
                    // Stores the first column's text of the selected class row; with several
                    // selections, the last one wins.
                    selectedClass = r[0].Datum.ToString();
                }
            }


        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetClusteringMessage(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (EmptyReport)
            {
                aCtrl.Data = ExtensionsTr.Translate("The data quality analysis has not identified any data correction recommendations.", true);
            }
            else
            {
                aCtrl.Data = "";
            }
            EmptyReport = false; 
        }

        #region ListofClassesforDQ
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void SetDataQualityClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The value stored under cmbClasses is used below to reselect the previously chosen
            // class.
            string selectedClassRef = Cntx.GetStrValue(aView.ContextReference, "cmbClasses");

            ClassGroupMap classGroupuplift = new ClassGroupMap();
            DataQualityDataGetter DQupliftMapping = new DataQualityDataGetter();
           classGroupuplift = DQupliftMapping.ClassGroupMapping();
            classReports1 = new List<ClassReports>();
            // A class is listed only when its class group yields at least one report. A class
            // appears once for each mapping row that yields reports.
            classGroupuplift.ClassGroupMapping.ForEach(row =>
            {
               
                 AlfaDataSet dsreports = GetReportNameforGroups(row.ClassGroupName);
                
                if (dsreports.Rows.Count > 0)
                {
                    ClassReports pnum = new ClassReports();
                    pnum.ClassName = row.ClassName;
                    List<string> reportName = new List<string>();
                    foreach (AlfaDataSetRow dsrow in dsreports.Rows)
                    {
                        // Each value is a REFSTR string from GetReportNameforGroups, later parsed
                        // back into a reference by SetDataQualityReports.
                        reportName.Add(dsrow[0].Datum.ToString());
                    }
                    pnum.ReportNames = reportName;
                    classReports1.Add(pnum);
                }
            });
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("ClassName", AlfaValueType.Text, false);

            foreach (ClassReports row in classReports1)
            {
                ds.AddRow(row.ClassName);
            }

            foreach (AlfaDataSetRow row in ds.Rows)
            {
                // A row is selected only when it matches the stored class name exactly; an empty
                // stored value selects nothing.
                if (!string.IsNullOrEmpty(selectedClassRef) && row[0].Datum.ToString() == selectedClassRef)
                {
                    row.IsSelected = true;
                }

            }
            aCtrl.DataSet = ds;
        }

        /// <summary>
        /// Finds the class group's report-typed property and reads its non-null values. It then
        /// returns the REFSTR of the matching ALFA_REPORT rows in state Active. The result is an
        /// empty dataset when there is no such property or no values.
        /// </summary>
        public AlfaDataSet GetReportNameforGroups(string  classGroupName)
        {
            var propertyList = Cntx.ModelSource.FindClassByName(classGroupName).Properties;
            string rptPropertyName = "";
            AlfaDataSet dsreportNames = new AlfaDataSet();
            
            for (int i = 0; i < propertyList.Count; i++)
            {
                // If several properties are of type ALFA_REPORT, the loop keeps the last one.
                if(propertyList[i].TypeInfoAsString =="ALFA_REPORT")
                {
                    rptPropertyName = propertyList[i].ToString();
                }
            }
            if (rptPropertyName!= "")
            {
                AlfaSql reportNames = new AlfaSql(classGroupName, rptPropertyName, "");
                reportNames.Where = rptPropertyName + " IS NOT NULL";
                dsreportNames = Cntx.GetDataSet(reportNames);
            }
            
            List<string> listReportNames = new List<string>();
            foreach(AlfaDataSetRow reportrow in dsreportNames.Rows)
            {
                if(reportrow[0].Datum != null)
                {
                   // Doubles single quotes, the SQL convention for embedding them inside a quoted
                   // literal.
                   listReportNames.Add(reportrow[0].Datum.ToString().Replace("'", "''"));
                }
                
            }
            // Joins values for an IN list; values a and b give "a','b", which the surrounding
            // quotes turn into ('a','b').
            string ids = String.Join("','", listReportNames);
            AlfaDataSet dsreport = new AlfaDataSet();
            if(listReportNames.Count >0)
            {
                AlfaSql reportsfromReportClass = new AlfaSql("ALFA_REPORT", "REFSTR");
                reportsfromReportClass.Where = "( AND REFSTR IN ('" + ids + "') STATE = 'Active' )";
                dsreport = Cntx.GetDataSet(reportsfromReportClass);
            }
            
            return dsreport;
        }
        #endregion ListofClassesforDQ

        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            string StrValue = "";
            // Only the NavigateCluster button is handled; other buttons navigate unchanged.
            switch (anInfo.Button.Name)
            {
                case "NavigateCluster":
                    anInfo.View = "GraphicView:DataQualityAIDetailsObjectsView";
                    (anObject.View.Activator.Globals["DQClusterClassGroupMap"] as Dictionary<string, string>).TryGetValue(anInfo.Reference.ToRefString(), out StrValue);
                    anInfo.Reference = new AlfaReference(StrValue);
                    break;
            }
        }


        #region listofReportsinClass
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void SetDataQualityReports(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The reference stored under cmbReports is used below to reselect the previously
            // chosen report.
            AlfaReference selectedReportRef = Cntx.GetRefValue(aView.ContextReference, "cmbReports");
           AlfaDataSet listofClass = aView.FindControl("DataQualityClasses").DataSet;
            AlfaDataSet selectedclass = new AlfaDataSet();
            selectedclass.AddColumn("Name", AlfaValueType.Text, false);
            foreach (AlfaDataSetRow row in listofClass.Rows)
            {
                if(row.IsSelected)
                {
                    selectedclass.AddRow(row, false);
                }
                
            }
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.Text, false);
            List<string> classReports = new List<string>();
            // With no class selected, the control receives an empty single-column dataset.
            if (selectedclass.Rows.Count > 0)
            {
                classReports1?.ForEach(row =>
                {
                    // Compares against the first selected class; if several cache entries share
                    // that name, the last one's list is used.
                    if (row.ClassName == selectedclass.Rows[0][0].Datum.ToString())
                    {
                        classReports = row.ReportNames;

                    }

                });
                foreach (string reportName in classReports)
                {

                    AlfaReference reportRef = new AlfaReference();
                    reportRef.Set(reportName);
                    AlfaInstance inst = Cntx.GetInstance(reportRef);
                    // Shows the report's CAPTION and sets the row reference to the report
                    // instance. The selection logic matches on that reference.
                    ds.AddRow(inst.GetValue("CAPTION").ToString()).Reference = inst.Reference;
                }
            }
     
            foreach (AlfaDataSetRow row in ds.Rows)
            {
                if (!string.IsNullOrEmpty(selectedReportRef.ToRefString()) && row.Reference.ToRefString() == selectedReportRef.ToRefString())
                {
                    row.IsSelected = true;
                }

            }
            aCtrl.DataSet = ds;
        }

        #endregion listofReportsinClass

        /// <summary>
        /// Pairs a class name with the reference strings of the reports available to its class
        /// group.
        /// </summary>
        public class ClassReports
        {
            public string ClassName;
            public List<string> ReportNames;

        }
    }
}
