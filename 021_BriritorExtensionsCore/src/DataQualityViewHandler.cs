/*
 * Drives a data-quality clustering report view. CreateView builds the view layout: a panel with a
 * submit button and a status line, and a presentation control that fills the rest. OnEnterView
 * reads the report definition XML stored on that presentation control and copies its settings into
 * the clustering parameters. It then looks up when clustering last ran for this report.
 * GetReportRunStatus and the submit handler rely on the fields OnEnterView sets, so it must run
 * first on each entry. GetTranslatableStrings reuses the same XML reader to collect the captions
 * and texts that need translating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;
using ZendeLin.Expand;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.Helpers;
using System.Xml.Serialization;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;


namespace Briritor.Extensions.Core
{
    /// <summary>
    /// View handler for the report view built by CreateView, and provider of that report's
    /// translatable strings.
    /// </summary>
    public class DataQualityViewHandler : CustomReport_ViewHandler, ITranslatableReportTemplate
    {
        #region Private classes properties
        protected AlfaDataSet varianceDataSet = null;
        protected AlfaDataSet ClusterReportResultString = null;
        protected AlfaDataSet factorDataSet = null;
        /// <summary>
        /// Deserialized report definition, set in OnEnterView; GetReportRunStatus reads ClassName
        /// from it, so it stays null until entry succeeds.
        /// </summary>
        protected DataQualityXMLDef reportDefxml;
        /// <summary>
        /// Field properties loaded from the definition for factor analysis, filled on each
        /// OnEnterView.
        /// </summary>
        protected AlfaDataSet variancePropertiesDS = null;
        DataQualityReportDef reportDef = new DataQualityReportDef();
        protected AlfaDataSet Translateds = null;
        /// <summary>
        /// Clustering settings copied field by field from reportDefxml, plus the report instance
        /// id, during OnEnterView.
        /// </summary>
        DataQualityParameters dataQualityParameters = new DataQualityParameters();
        protected int NumberOfBuckets = 0;
        
        protected int chartHeight = 0;
        protected int chartWidth = 0;

        private AlfaDataSet QualityScoreDataset = null;
        /// <summary>
        /// Execution time of the last clustering run as display text; stays null when no run row is
        /// found.
        /// </summary>
        private string LastRunReportTimeStamp = null;
        /// <summary>
        /// Class group mapped to the report's class; set to empty before the mapping lookup, and
        /// left empty when no mapping matches.
        /// </summary>
        private string ClassGroupName = null;

        #endregion

        #region Private class properties
        private IDictionary<AlfaReference, IndicatorVisualization> IndicatorVisualizationsHash = null; 
        private IDictionary<AlfaReference, ICollection<Int32>> IndicatorColumnsHash = null;
        #endregion

        protected ReportDesigner reportDesigner = null;
        protected AlfaReport alfaReport = null;
        private bool isSubmit = false;
        /// <summary>
        /// Set only by GetLastRunReportTimeStamp when an execution row exists, and selects which
        /// status message GetReportRunStatus shows.
        /// </summary>
        private bool isReportRunAlready = false ;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            // Stop if base entry processing already left the view in an error state.
            if (aView.ErrorState.IsError) return;

            try
            {
                // Null when the view has no Presentation or FlowPanel control carrying XML, which
                // leads to the exception below.
                reportDefxml = ReadReportDef(aView.ViewDef, false);

                if (reportDefxml == null)
                    throw new AlfaException(ExtensionsTr.Translate("Report does not have a XML defnition use Briritor Report Assistant to create."));

                // Keeps an ID property field at position 0. For example, fields [Name, Status]
                // become [ID, Name, Status]. A list that already starts with ID is left as is, so
                // entering again adds no duplicate.
                if (reportDefxml.DataQualityFields.DataQualityFieldDef[0].Name != "ID")
                     reportDefxml.DataQualityFields.DataQualityFieldDef.Insert(0, new DataQualityFieldDef { Caption="ID", DisplayFieldType="String",EditableCaption="ID",FieldType ="Property",IsExcludedInFactorAnalysis =false,IsSoftExcludedInFactorAnalysis =false,Name="ID",Reference="0-0-0",IsIncludedInDataSet="true",IsShownInEditor="true",IsViewOnly="true" });

                // Publishes the definition under a fixed global key so other code using that key
                // sees the same object.
                aView.Activator.Globals["DataQualityAIReportDefXml"] = reportDefxml;
                variancePropertiesDS = reportDef.LoadFromConfig(reportDefxml, DataQualityReportDef.AnalysisType.FactorAnalysis);
                Translateds = new AlfaDataSet(System.String.Empty, System.String.Empty);
                Cntx.ModelSource.FindClassByName(reportDefxml.ClassName);

                dataQualityParameters.Threshold = reportDefxml.Threshold;
                dataQualityParameters.ClusterSize = reportDefxml.ClusterSize;
                dataQualityParameters.MaxStringComplex = reportDefxml.MaxStringComplex;
                dataQualityParameters.ParentGroupRef = reportDefxml.ParentGroupRef;
                dataQualityParameters.Prefix = reportDefxml.Prefix;
                dataQualityParameters.Stereotype = reportDefxml.Stereotype;
                dataQualityParameters.ClassName = reportDefxml.ClassName;
                // Report name is the view def name without its "Report:" prefix, e.g.
                // "Report:Quality" gives "Quality".
                var report = Cntx.ModelSource.ReportManager.GetReport(aView.ViewDef.Name.Replace("Report:", ""));                                
                dataQualityParameters.ReportID = report.InstanceId;
                dataQualityParameters.ReportRefColumn = reportDefxml.ReportRef;
                dataQualityParameters.DefaultStringMarker = reportDefxml.defaultString;

                DataQualityDataGetter dq = new DataQualityDataGetter();
                ClassGroupMap mp = dq.ClassGroupMapping();                
                ClassGroupName = "";
                // Scans every mapping without stopping, so if several entries match the class, the
                // last one wins.
                mp.ClassGroupMapping.ForEach(a => { if (a.ClassName == reportDefxml.ClassName) { ClassGroupName = a.ClassGroupName; } });

                // Selects REFSTR of the class-group objects whose ReportRef column points at this
                // report instance; single quotes in the id are doubled inside the literal.
                AlfaSql sql = new AlfaSql(ClassGroupName, "REFSTR","");
                sql.Where = reportDefxml.ReportRef + " IN ('" + report.InstanceId.ToString().Replace("'", "''") + "')";                

                AlfaDataSet alfaDataSet = Cntx.GetDataSet(sql);

                // Without any group object for this report there is nothing to look up, and
                // isReportRunAlready stays false.
                if(alfaDataSet.Rows.Count > 0)
                {
                    GetLastRunReportTimeStamp(alfaDataSet);
                }
            }
            catch (Exception e)
            {
                // Failures are recorded on the view instead of propagating, and later handlers
                // still run with whatever fields were set before the failure.
                aView.ErrorState.Set(e, AppError.Error);
                return;
            }
        }
        


        #region View Creation Methods
        /// <summary>
        /// Builds the view definition and attaches it to the report, both as an object and as
        /// serialized XML. The first-level controls are a top parameter panel and a fill container,
        /// and the nested presentation control is the one GetRootControlDef later finds.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef aViewDef;

            aViewDef = new AlfaViewDef
            {
                Name = "DataQualityAIReports_View",
                HasCancelButton = false,
                HasOKButton = false,
                HasObjectCaption = true,
                HasActionButton = false,
                HasCaptionBar = false,
                HasDeleteButton = false,
                HasToolBar = false,
                HasDetachButton = false,
                HasEditButton = false,
                HasExportButton = false,
                HasNavigateButton = false,
                HasShowButton = false,
                HasZoomButton = false,
                CanCreateBookmark = false,
                CanCreateExpressView = false,
                IsConfigurable = false,
                Caption = Tr.TranslateMM(aReport.Caption),
                Width = 1500,
                Height = 2000,
                ObjectViewMode = ObjectViewMode.ContentArea,
                Type = AlfaViewDef.Types.GraphicView,
                DesignType = AlfaViewDef.DesignTypes.ReportView,
                AssemblyClass = typeof(DataQualityViewHandler).FullName,
                AssemblyName = typeof(DataQualityViewHandler).Assembly.GetName().Name,
                SaveContext = true,
                OwnerTag = aReport
            };
            // Routes view entry to OnEnterView.
            aViewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            //------------Level 1--------------------
            AlfaControlDef aGroupBoxCtrlDef = new AlfaControlDef
            {
                Name = "ParametersPanel",
                Collapsable = true,
                Type = "Panel",
                Dock = "Top",
                Height = 87,
                TabIndex = 0

            };
            aViewDef.Controls.Add(aGroupBoxCtrlDef);
            //------------Level 1--------------------
            AlfaControlDef aButtonCtrl1Def = new AlfaControlDef
            {
                Name = "SubmitButton",
                Type = "Button",
                DefaultButton = true,
                Height = 20,
                Width = 100,
                Top = 55,
                Left = 20,
                TabIndex = 0,
                Caption=Tr.TranslateMM("Update"),
                Submit = true
             
            };

            // A click on the Update button goes to DQNavigateSubmit.
            aButtonCtrl1Def.Methods.Add(new AlfaMethod("DQNavigateSubmit", "OnButtonClick"));
            aGroupBoxCtrlDef.Controls.Add(aButtonCtrl1Def);
            //------------Level 1--------------------
            TextAttributes TextAttrib = new TextAttributes();
            AlfaControlDef aButtonCtrl2Def = new AlfaControlDef
            {
                Name = "ReportStatus",
                Type = "StaticText",
                DefaultButton = true,
                Font = TextAttrib,
                Height = 20,
                Width = 960,
                Top = 20,
                Left = 20,
                TabIndex = 0,
                Caption =String.Empty,              
                Submit = true,
                UseStyle = true

            };
            // The status text is supplied by GetReportRunStatus whenever the control asks for its
            // data.
            aButtonCtrl2Def.Methods.Add(new AlfaMethod("GetReportRunStatus", "OnGetControlData"));
            aGroupBoxCtrlDef.Controls.Add(aButtonCtrl2Def);
            //------------Level 1--------------------

            AlfaControlDef aContainerCtrl1Def = new AlfaControlDef
            {
                Name = "DataQualityAIReportsPresentationsContainer",
                Type = "Panel",
                Dock = "Fill",
                Height = 1000,
                Left = 10,
                Top = 88,
                Width = 1650,
                TabIndex = 0                
            };
            aViewDef.Controls.Add(aContainerCtrl1Def);

            //------------Level 2--------------------
            AlfaControlDef aPresCtrl1Def = new AlfaControlDef
            {
                Name = "DataQualityAIReportsPresentationControl",
                Type = "Presentation",
                SubType = "DataSet",
                Dock = "Fill",
                RefreshOnSubmit = true,
                Source = "PO1",
                Height = 1000,
                Width = 1650,
                Top = 88,
                Left = 10,
                TabIndex = 2                
            };
            // Source "PO1" must match the presentation object name added below.
            aPresCtrl1Def.Methods.Add(new AlfaMethod("OnGetPresentationData", "OnGetPresentationData"));
            aContainerCtrl1Def.Controls.Add(aPresCtrl1Def);

            //------------Presentation------------

            
            AlfaPresentationDef pres1 = new AlfaPresentationDef
            {
                Name = "PO1",
                HasActionButton = false,
                HasDeleteButton = false,
                HasEditButton = false,
                HasShowButton = true,
                HasExportButton = false,
                HasNavigateButton = true,
                HasToolBar = true,
                HasCaptionBar = false,
                HasZoomButton = false
            };
            aViewDef.PresentationObjects.Add(pres1);
            

            aReport.ViewDef = aViewDef;
            // The object and the serialized XML come from the same definition, so both describe
            // the same layout.
            aReport.View = aViewDef.WriteXml() as string;
        }

        /// <summary>
        /// Does not run clustering itself; it queues a named event carrying the report name and
        /// tells the user it was queued.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void DQNavigateSubmit(IAlfaView aView, IAlfaControl aCtrl)
        {
            var report = Cntx.ModelSource.ReportManager.GetReport(aView.ViewDef.Name.Replace("Report:", ""));
            Dictionary<String, String> Params = new Dictionary<String, String>();
            Params.Add("@ReportName", report.Name);
            try
            {
                Cntx.ModelSource.EventManager.RegisterEvent("DataQualityClusteringEvent", null, null, null, Params);
                String message = ExtensionsTr.Translate("An event has been queued for the data quality clustering.");
                aView.CurrentSubmitMessage.SetInfo(message);
            }

            catch (Exception ex)
            {
                // The exception detail goes only to the log; the user sees a generic translated
                // error.
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions(), LogSubjects.General, LogHelperType.Info);
                aView.ErrorState.SetError(ExtensionsTr.Translate(
                        "An error has occurred while attempting to execute the data quality clustering job. Please try again later or contact your system administrator."));
            }
        }

        /// <summary>
        /// Handler for the presentation control's data request; it leaves the data set untouched.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {

        }
        #endregion

        /// <summary>
        /// Clears the clustering-related entries from both the activator globals and the view
        /// globals by setting them to null.
        /// </summary>
        private void DeletePreviousSessionVariables(AlfaView aView)
        {
            aView.Activator.Globals["DataQualityReportViewAI"] = null;
            aView.Activator.Globals["DQClassClusterMapping"] = null;
            aView.Activator.Globals["DQClusterReportResultString"] = null;
            aView.Activator.Globals["DQClusterClassGroupMap"] = null;
            aView.Activator.Globals["DQClusterID"] = null;
            aView.Globals["DQClusterID"] = null;
            aView.Globals["DQClusterReportResultString"] = null;
        }


        /// <summary>
        /// Estimated time is 0.04 seconds per object of the report class, rounded. For example,
        /// 1,000 objects give 40 and 30 objects give 1. Math.Round rounds halves to even, so 12.5
        /// gives 12.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetReportRunStatus(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Depends on reportDefxml from OnEnterView; if entry failed before it was set, this
            // line throws.
            AlfaSql sql = new AlfaSql(reportDefxml.ClassName, "REFSTR", "");            
            String estimatedRunTime = Math.Round(Cntx.GetDataSet(sql).Count * 0.04).ToString();

            if (isReportRunAlready)
            {
                aCtrl.Data = String.Format(ExtensionsTr.Translate("The cluster analysis has last been executed on: {0}. Click submit in order to execute the cluster analysis again. Estimated time to complete is {1} sec."), LastRunReportTimeStamp, estimatedRunTime); 
            }
            else
            {
                aCtrl.Data = String.Format(ExtensionsTr.Translate("Click submit in order to execute the cluster analysis. Estimated time to complete is {0} sec."), estimatedRunTime);
            }                        
        }

        /// <summary>
        /// Walks from the report's group object to its child groups, then reads a clustering
        /// execution time for those groups. It uses the first row of each query.
        /// </summary>
        private void GetLastRunReportTimeStamp(AlfaDataSet alfaDataSet)
        {
            // First REFSTR returned by OnEnterView's query is used as the parent group reference.
            String ReportID = alfaDataSet.Rows[0][0].Datum.ToString();
            AlfaPropertyArray PropsForGroup = Cntx.ModelSource.FindClassByName(ClassGroupName).Properties;
            String ClassGroupReference = "";

            // The link property is whichever of PARENT or BELONGSTO comes later in property order;
            // if neither exists, the name stays empty.
            for (int i = 0; i < PropsForGroup.Count; i++)
            {
                if (PropsForGroup[i].TechName == "PARENT")
                {
                    ClassGroupReference = PropsForGroup[i].Name;
                }
                if (PropsForGroup[i].TechName == "BELONGSTO")
                {
                    ClassGroupReference = PropsForGroup[i].Name;
                }
            }

            AlfaSql reference = new AlfaSql(ClassGroupName, "REFSTR","");

            reference.Where = ClassGroupReference + " IN ('" + ReportID.Replace("'", "''") + "')";
            var refs = Cntx.GetDataSet(reference);
            var test = new List<String>();

            foreach (var item in refs.Rows)
            {
                // Quotes are doubled per value before joining, so each value stays inside its own
                // literal.
                test.Add(item[0].Datum.ToString().Replace("'", "''"));
            }

            AlfaSql sql = new AlfaSql("ALFA_CLUSTERING", "EXECUTION_TIME");
            var matchIds = string.Join("','", test);
            // For refs A and B the filter is CLUSTER IN ('A','B'); with no refs it becomes IN
            // ('').
            sql.Where = "CLUSTER IN ('" + matchIds + "')";

            var ds = Cntx.GetDataSet(sql);
            String executionTime = "";

            if (ds.Rows.Count > 0)
            {
                // Takes the first returned row; the long date pattern uses the current culture's
                // day and month names.
                executionTime = ((AlfaDateTimeValue)ds.Rows[0][0]).Datum.ToString("dddd, MMMM dd, yyyy h:mm:ss tt");
                isReportRunAlready = true;
                LastRunReportTimeStamp = executionTime;
            }
        }

        #region Control Utilities
        /// <summary>
        /// Depth-first search. It first checks the current level for a Presentation or FlowPanel,
        /// then recurses into each control's children in order. For CreateView's layout, both
        /// top-level controls are Panels, so it descends. The parameter panel's button and static
        /// text do not match, and the container's presentation control is returned.
        /// </summary>
        public static AlfaControlDef GetRootControlDef(AlfaControlDefArray aControls)
        {
            var ctrl = aControls.Cast<AlfaControlDef>().FirstOrDefault(ctrl => ctrl.Type == "Presentation" || ctrl.Type == "FlowPanel");
            if (ctrl != null) return ctrl;

            //No presentation found. Need to arch down and look for any other Presentation or FlowPanel controls.
            foreach (var ctrlArray in aControls.Cast<AlfaControlDef>().Select(c => c.Controls))
            {
                ctrl = GetRootControlDef(ctrlArray);
                if (ctrl != null)
                    return ctrl;
            }
            return null;
        }
  

        #endregion

        /// <summary>
        /// Returns null for a null view def, when no root control is found, or when its XmlDef has
        /// no content; otherwise it deserializes the XML into a DataQualityXMLDef.
        /// </summary>
        private DataQualityXMLDef ReadReportDef(AlfaViewDef aViewDef, bool isTranslation)
        {
            if (aViewDef == null)
                return null;

            var ctrl = GetRootControlDef(aViewDef.Controls);
            var XMLDef = new DataQualityXMLDef();
            if (ctrl != null && ctrl.XmlDef.HasContent())
            {
                // The raw XML is logged on normal entry but not when collecting translations.
                if (!isTranslation)
                    FileHelper.WriteLogs(ctrl.XmlDef, Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                var serializer = new XmlSerializer(typeof(DataQualityXMLDef));
                

                using (var stream = FileHelper.GetStreamFromString(ctrl.XmlDef))
                    XMLDef = (DataQualityXMLDef)serializer.Deserialize(stream);

                return XMLDef;
            }
            return null;
        }



        /// <summary>
        /// Collects edited field captions, the default string, and the view captions and
        /// descriptions, then scans the query for further strings.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            var result = new AlfaStrArray();
           
                var XMLDef = new DataQualityXMLDef();
                bool isTranslation = true;
            try
            {
                XMLDef = ReadReportDef(aReport.ViewDef, isTranslation);


                XMLDef?.DataQualityFields?.DataQualityFieldDef?.ForEach(row =>
                {
                    // A field's caption is collected only when it was edited to something
                    // non-empty that differs from the original caption.
                    if (row.EditableCaption != row.Caption && !string.IsNullOrEmpty(row.EditableCaption))
                        result.Add(row.EditableCaption);
                });
                

                // When no definition was found, XMLDef is null and this access throws. The catch
                // below then returns the list still empty.
                if (!string.IsNullOrEmpty(XMLDef.defaultString))
                    result.Add(XMLDef.defaultString);

                if (!string.IsNullOrEmpty(XMLDef.DetailViewCaption))
                    result.Add(XMLDef.DetailViewCaption);

                if (!string.IsNullOrEmpty(XMLDef.DetailViewDesc))
                    result.Add(XMLDef.DetailViewDesc);

                if (!string.IsNullOrEmpty(XMLDef.ObjectViewCaption))
                    result.Add(XMLDef.ObjectViewCaption);

                if (!string.IsNullOrEmpty(XMLDef.ObjectViewDesc))
                    result.Add(XMLDef.ObjectViewDesc);

                // A missing Query makes Trim throw, so the strings gathered so far are returned
                // without a query scan.
                var queryText = XMLDef.Query.Trim();
                if (!string.IsNullOrEmpty(queryText))
                {
                    AlfaTranslationScanner.ScanReportQuery(queryText, result, Cntx.ModelSource);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged at debug level, so callers get a possibly partial list
                // rather than an exception.
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }

            return result;
        }
    }
}
