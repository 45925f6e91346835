/*
 * Defines the XML-serializable layout of an augmented report and the designer handler that edits
 * it. OnEnterView reads the root control's XmlDef into AugmentedReportsXMLDef, or uses built-in
 * defaults when there is none. It copies the values into an AugmentedReportDef and pushes them
 * into the view instance. OnExitView, on OK, reads them back with validation and writes the
 * definition's XML to the control. Between the two, the query descriptor updates the definition's
 * query, and OnGetQuery notices the change and rescans the queried class to rebuild the property
 * dataset. The class comes from either a Briritor query or a native SQL query that returns object
 * references.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin.Expand;
using PrideRen;
using ITPlanSolution;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// Root of the layout XML kept in the root control's XmlDef. OnEnterView deserializes it with
    /// XmlSerializer and copies each scalar attribute into the report definition. Int attributes
    /// absent from the XML deserialize as 0, so a partial definition yields zeros rather than the
    /// values OnEnterView uses when no XML exists.
    /// </summary>
    [XmlRoot("AugmentedReportsXMLDef")]
    public class AugmentedReportsXMLDef
    {
        /// <summary>
        /// Per-field settings nested as a child element; they reach the report definition through
        /// LoadFromConfig rather than being copied field by field.
        /// </summary>
        [XmlElement("AugmentedReportsFields")]
        public AugmentedReportsFields augmentedReportsFields { get; set; }

        [XmlAttribute(AttributeName = "Query")]
        public string Query { get; set; }

        [XmlAttribute(AttributeName = "ClassName")]
        public string ClassName { get; set; }

        /// <summary>
        /// The chart and bucket counts are kept as strings here; SaveLayoutDefinition writes them
        /// back from the view's integer values with ToString, so 12 becomes "12".
        /// </summary>
        [XmlAttribute(AttributeName = "NumberOfViewsVariance")]
        public string NumberOfViewsVariance { get; set; }

        [XmlAttribute(AttributeName = "NumberOfViewsFactor")]
        public string NumberOfViewsFactor { get; set; }

        [XmlAttribute(AttributeName = "NumberOfBuckets")]
        public string NumberOfBuckets { get; set; }

        [XmlAttribute(AttributeName = "defaultInteger")]
        public int defaultInteger { get; set; }

        /// <summary>
        /// Held as an int; SaveLayoutDefinition accepts only 0 or 1 before saving.
        /// </summary>
        [XmlAttribute(AttributeName = "defaultBool")]
        public int defaultBool { get; set; }

        [XmlAttribute(AttributeName = "defaultIndicator")]
        public int defaultIndicator { get; set; }

        [XmlAttribute(AttributeName = "defaultString")]
        public string defaultString { get; set; }

        /// <summary>
        /// SaveLayoutDefinition restricts this and the row percentage to 0 through 100 inclusive; a
        /// report without saved XML starts at 70.
        /// </summary>
        [XmlAttribute(AttributeName = "featureEliminationPercentage")]
        public int featureEliminationPercentage { get; set; }

        [XmlAttribute(AttributeName = "rowEliminationPercentage")]
        public int rowEliminationPercentage { get; set; }

        /// <summary>
        /// Must be greater than 0 when saved; a report without saved XML starts at 300 high by 400
        /// wide.
        /// </summary>
        [XmlAttribute(AttributeName = "chartHeight")]
        public int chartHeight { get; set; }

        [XmlAttribute(AttributeName = "chartWidth")]
        public int chartWidth { get; set; }
        [XmlAttribute(AttributeName = "DetailViewCaption")]
        public string DetailViewCaption { get; set; }
        [XmlAttribute(AttributeName = "DetailViewDesc")]
        public string DetailViewDesc { get; set; }
        [XmlAttribute(AttributeName = "ObjectViewCaption")]
        public string ObjectViewCaption { get; set; }
        [XmlAttribute(AttributeName = "ObjectViewDesc")]
        public string ObjectViewDesc { get; set; }
        /// <summary>
        /// SaveLayoutDefinition accepts -1 and above; a report without saved XML starts at 10.
        /// </summary>
        [XmlAttribute(AttributeName = "topRecords")]
        public int topRecords { get; set; }
    }
    /// <summary>
    /// Wrapper whose list collects the AugmentedReportsFieldDef child elements in document order.
    /// </summary>
    [XmlRoot(ElementName = "AugmentedReportsFields")]
    public class AugmentedReportsFields
    {
        [XmlElement("AugmentedReportsFieldDef")]
        public List<AugmentedReportsFieldDef> augmentedReportsFieldDef { get; set; }
    }
    /// <summary>
    /// Describes one field of the queried class in the layout XML.
    /// </summary>
    [XmlRoot(ElementName = "AugmentedReportsFieldDef")]
    public class AugmentedReportsFieldDef
    {
        [XmlAttribute(AttributeName = "Caption")]
        public string Caption { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "FieldType")]
        public string FieldType { get; set; }

        [XmlAttribute(AttributeName = "DisplayFieldType")]
        public string DisplayFieldType { get; set; }

        [XmlAttribute(AttributeName = "Reference")]
        public string Reference { get; set; }

        /// <summary>
        /// Booleans absent from the XML deserialize as false, both here and for the soft exclusion
        /// below.
        /// </summary>
        [XmlAttribute(AttributeName = "IsExcludedInFactorAnalysis")]
        public bool IsExcludedInFactorAnalysis { get; set; }
        [XmlAttribute(AttributeName = "IsSoftExcludedInFactorAnalysis")]
        public bool IsSoftExcludedInFactorAnalysis { get; set; }
        [XmlAttribute(AttributeName = "EditableCaption")]
        public string EditableCaption { get; set; }
    }
    [AlfaClass("EditorHandler")]
    public partial class AugmentedReportWebDesigner : AlfaExecutable
    {
        /// <summary>
        /// Designer taken from the view's activator; OnExitView uses it to record the report as
        /// changed.
        /// </summary>
        protected ReportDesigner reportDesigner;
        protected AlfaPresentationDesignTree dTree;
        protected AlfaModelSource ms;
        /// <summary>
        /// Report being edited, taken from the tag of the designer's selected node.
        /// </summary>
        protected AlfaReport alfaReport;
        /// <summary>
        /// Root control of the report view; its XmlDef holds the serialized layout read on entry
        /// and replaced on exit.
        /// </summary>
        protected AlfaControlDef controlDef;
        protected AlfaExplNode reportRoot;
        protected AlfaStrArray errors = new AlfaStrArray();
        protected string pasteErrorMsg = "";


        /// <summary>
        /// In-memory report definition, created on entry and read or written by the load, save and
        /// rescan methods.
        /// </summary>
        AugmentedReportDef reportDef;
        /// <summary>
        /// Property dataset shown in the grid. It stays null until a saved layout is loaded or a
        /// class is scanned, and several handlers return early when it is null or empty.
        /// </summary>
        private AlfaDataSet layoutDs;
        private AlfaDataSet sortByDs;
        private AlfaViewDef viewDef;

        /// <summary>
        /// Names of controls and view variables reached through the view's base instance; each
        /// value must match a name defined in the view.
        /// </summary>
        private const string ErrorsControlName = "txtErrorsCtrl";
        private const string PropertiesControlName = "pnlProps";
        private const string PropertyIconName = "SqlPropProp";
        private const string IndicatorIconName = "SqlPropIndicator";
        private const string RoleTypeIconName = "SqlPropRole";

        private const string DefaultInteger = "DefaultInteger";
        private const string DefaultBoolean = "DefaultBoolean";
        private const string DefaultString = "DefaultString";
        private const string FeatureElimination = "FeatureElimination";
        private const string RowElimination = "RowElimination";
        private const string chartHeight = "chartHeight";
        private const string chartWidth = "chartWidth";
        private const string FactorCharts = "FactorCharts";
        /// <summary>
        /// The bucket count lives in a view variable named BucketSize.
        /// </summary>
        private const string NumberOfBuckets = "BucketSize";

        private const string VarianceCharts = "VarianceCharts";
        private const string DefaultIndicator = "DefaultIndicator";
        private const string DetailViewCaption = "DetailViewCaption";
        private const string DetailViewDesc = "DetailViewDesc";
        private const string ObjectViewCaption = "ObjectViewCaption";
        private const string ObjectViewDesc = "ObjectViewDesc";
        private const string TopRecords = "TopRecords";

        /// <summary>
        /// View variable bound to the error text control.
        /// </summary>
        private const string ErrorsVarName = "txtErrors";

        /// <summary>
        /// Entering the augmented report view
        /// </summary>
        /// <param name="aView">the parent view</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]

        public void OnEnterView(AlfaView aView)
        {
            // A failure here, such as a missing designer or selected report, is caught below and
            // shown through the view's error state instead of propagating.
            try
            {
                // If the activator is not a design tree, the conditional yields null and the next
                // line throws into the catch.
                reportDesigner = (aView.Activator as AlfaPresentationDesignTree)?.Designer as ReportDesigner;
                alfaReport = reportDesigner.SelectedNode.Tag as AlfaReport;
                ms = Cntx.ModelSource;
                ms = Cntx.ModelSource;
                viewDef = alfaReport.ViewDef;
                // A report without its own view gets a custom one from the model source, so there
                // is a view whose root control can hold the layout.
                if (viewDef == null)
                    viewDef = alfaReport.CreateCustomReportView(ms);
                controlDef = ARTemplateViewHandler.GetRootControlDef(viewDef.Controls);
                reportDef = new AugmentedReportDef();

                AugmentedReportsXMLDef layoutObj = new AugmentedReportsXMLDef();
                // Saved layout XML is loaded when present; otherwise the else branch seeds
                // defaults for a report edited for the first time.
                if (controlDef != null && !controlDef.XmlDef.IsEmptyOrNull())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AugmentedReportsXMLDef));
                    using (Stream resStream = controlDef.XmlDef.GetStreamFromString())
                    {
                        layoutObj = (AugmentedReportsXMLDef)serializer.Deserialize(resStream);
                    }
                    // Field settings go through LoadFromConfig, which also returns the dataset for
                    // the property grid; the scalar attributes are then copied one by one.
                    layoutDs = reportDef.LoadFromConfig(layoutObj, AugmentedReportDef.AnalysisType.None);
                    reportDef.Query = layoutObj.Query;
                    reportDef.ClassName = layoutObj.ClassName;
                    reportDef.defaultBool = layoutObj.defaultBool;
                    reportDef.defaultIndicator = layoutObj.defaultIndicator;
                    reportDef.defaultInteger = layoutObj.defaultInteger;
                    reportDef.defaultString = layoutObj.defaultString;
                    reportDef.featureEliminationPercentage = layoutObj.featureEliminationPercentage;
                    reportDef.rowEliminationPercentage = layoutObj.rowEliminationPercentage;
                    reportDef.chartHeight = layoutObj.chartHeight;
                    reportDef.chartWidth = layoutObj.chartWidth;
                    reportDef.NumberofFactorView = layoutObj.NumberOfViewsFactor;
                    reportDef.NumberOfBuckets = layoutObj.NumberOfBuckets;
                    reportDef.NumberofVarianceView = layoutObj.NumberOfViewsVariance;
                    reportDef.DetailViewCaption = layoutObj.DetailViewCaption;
                    reportDef.DetailViewDesc = layoutObj.DetailViewDesc;
                    reportDef.ObjectViewCaption = layoutObj.ObjectViewCaption;
                    reportDef.ObjectViewDesc = layoutObj.ObjectViewDesc;
                    reportDef.topRecords = layoutObj.topRecords;
                }
                else
                {
                    // First-time defaults. Query and ClassName stay unset and layoutDs stays null,
                    // so the property grid is empty until a query is entered and its class
                    // scanned.
                    reportDef.defaultString = "No Value";
                    reportDef.featureEliminationPercentage = 70;
                    reportDef.rowEliminationPercentage = 70;
                    reportDef.chartHeight = 300;
                    reportDef.chartWidth = 400;
                    reportDef.NumberofFactorView = "12";
                    reportDef.NumberofVarianceView = "12";
                    reportDef.NumberOfBuckets = "10";
                    reportDef.DetailViewCaption = string.Empty;
                    reportDef.DetailViewDesc = string.Empty;
                    reportDef.ObjectViewCaption = string.Empty;
                    reportDef.ObjectViewDesc = string.Empty;
                    reportDef.topRecords = 10;
                }
                // Each setting except the class name is mirrored into the view's base instance
                // under the constant variable names. The controls read those variables, and
                // SaveLayoutDefinition reads them back.
                AlfaInstance alfaInstance = aView.BaseInstance;
                alfaInstance.PutValue("Query", reportDef.Query);
                alfaInstance.PutValue(DefaultBoolean, reportDef.defaultBool);
                alfaInstance.PutValue(DefaultIndicator, reportDef.defaultIndicator);
                alfaInstance.PutValue(DefaultInteger, reportDef.defaultInteger);
                alfaInstance.PutValue(DefaultString, reportDef.defaultString);
                alfaInstance.PutValue(FeatureElimination, reportDef.featureEliminationPercentage);
                alfaInstance.PutValue(RowElimination, reportDef.rowEliminationPercentage);
                alfaInstance.PutValue(AugmentedReportWebDesigner.chartHeight, reportDef.chartHeight);
                alfaInstance.PutValue(AugmentedReportWebDesigner.chartWidth, reportDef.chartWidth);
                alfaInstance.PutValue(FactorCharts, reportDef.NumberofFactorView);
                alfaInstance.PutValue(VarianceCharts, reportDef.NumberofVarianceView);
                alfaInstance.PutValue(NumberOfBuckets, reportDef.NumberOfBuckets);
                alfaInstance.PutValue(DetailViewCaption, reportDef.DetailViewCaption);
                alfaInstance.PutValue(DetailViewDesc, reportDef.DetailViewDesc);
                alfaInstance.PutValue(ObjectViewCaption, reportDef.ObjectViewCaption);
                alfaInstance.PutValue(ObjectViewDesc, reportDef.ObjectViewDesc);
                alfaInstance.PutValue(TopRecords, reportDef.topRecords);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        /// <summary>
        /// Exit from the augmented reports editor
        /// </summary>
        /// <param name="aView">the parent view</param>
        /// <param name="bRes">Indicate if the window wan closed with OK or Cancel</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(AlfaView aView, bool bRes)
        {
            if (!bRes) return; //Cancel was clicked
            // A null definition means no editing state exists, so nothing is written.
            if (reportDef == null) return;

            // Save current layout definition
            SaveLayoutDefinition(aView);

            //Save
            if (controlDef != null)
            {
                // Runs after SaveLayoutDefinition, so the XML reflects the values just read from
                // the view. A validation error in that call is recorded in the view's error state
                // and does not stop this write.
                controlDef.XmlDef = reportDef.ARDefXML;
                reportDesigner.SetChanges(alfaReport);
            }
        }


        /// <summary>
        /// Set the error message to the view and make it visible
        /// </summary>
        /// <param name="aView">the parent view</param>
        /// <param name="aMessage">Error message text</param>
        private void SetErrorMessageVisible(AlfaView aView, string aMessage)
        {
            // The text goes into the bound variable before the control is shown; HideErrorMessage
            // clears both.
            aView.BaseInstance.PutValue(ErrorsVarName, aMessage);
            aView.SetControlVisible(ErrorsControlName, true);
        }

        /// <summary>
        /// Clears the error message and make it invisible
        /// </summary>
        /// <param name="aView">the parent view</param>
        private void HideErrorMessage(AlfaView aView)
        {
            aView.BaseInstance.PutValue(ErrorsVarName, string.Empty);
            aView.SetControlVisible(ErrorsControlName, false);
        }

        /// <summary>
        /// Create the layout dataset
        /// </summary>
        private void CreateLayoutDs()
        {
            // Builds the property dataset from the class named in the definition, replacing any
            // existing one.
            layoutDs = reportDef.CreatePropsDataSet(ms, reportDef.ClassName);
        }

        /// <summary>
        ///  Return thein the memory Adhoc SQl Query definition
        /// </summary>
        /// <param name="anObject">underlying PropertyGrid object</param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetQuery(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                // The grid edits a single value through ReportQueryDescriptor, whose ChangeMember
                // writes edited SQL straight into reportDef.Query.
                anObject.IsOneValueEditor = true;
                anObject.SelectedObject = new ReportQueryDescriptor(this, anObject);

                string sqlQuery = reportDef.Query;
                AlfaInstance alfaInstance = anObject.View.BaseInstance;
                string kwJoinClause = alfaInstance.GetTextValue("Query").ToString();

                // A difference, as after the descriptor writes an edited query, means the view's
                // copy is stale. The view variable is then brought in line and the class
                // properties are rescanned. Equal strings skip the rescan, so repeated grid
                // refreshes do not rebuild the dataset.
                if (!string.Equals(sqlQuery, kwJoinClause))
                {
                    reportDef.Query = sqlQuery;
                    alfaInstance.PutValue("Query", sqlQuery);
                    this.RescanClassProperties(anObject.View);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Refresh the layout dataset on the GUI
        /// </summary>
        /// <param name="aView">the parent view</param>
        /// <param name="aCtrl">Grid control used in the view</param>
        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public void OnPutLayoutData(AlfaView aView, IAlfaControl aCtrl)
        {
            // Without a property dataset there is nothing to save, so the view's values are left
            // unread.
            if (AlfaDataSet.IsNullOrEmpty(layoutDs)) return;

            SaveLayoutDefinition(aView);
        }

        /// <summary>
        /// Set the layout dataset as a data source for Graphic Grid control
        /// </summary>
        /// <param name="anObject">object with properties</param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertiesDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Binds the current dataset, which may be null before a class has been scanned. An
                // exception is shown on the caption bar rather than in the view's error state.
                anObject.DataSet = layoutDs;
                anObject.ToolbarIconType = AlfaIconType.Unknown;
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }

        /// <summary>
        /// Fills a list control with the choices 1 to 12 and selects the one matching the view's
        /// FactorCharts value.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetFactorChart(AlfaView view, IAlfaControl ctrl)
        {
            AlfaDataSet factorViewDs = new AlfaDataSet();
            factorViewDs.AddColumn("Name", AlfaValueType.String, true);
            for (int i = 1; i <= 12; i++)
            {
                factorViewDs.AddRow("" + i);
            }
            ctrl.DataSet = factorViewDs;

            AlfaInstance varFactorCharts = view.BaseInstance;
            // Stored values are 1-based and rows are 0-based, so a stored 12 selects row 11, whose
            // text is "12".
            ctrl.DataSet.Select(Convert.ToInt32(varFactorCharts.GetIntValue(FactorCharts).Datum) - 1, true);
        }

        /// <summary>
        /// Same 1-to-12 list as GetFactorChart, selecting the row for the VarianceCharts value.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetVarianceChart(AlfaView view, IAlfaControl ctrl)
        {
            AlfaDataSet varianceViewDs = new AlfaDataSet();
            varianceViewDs.AddColumn("Name", AlfaValueType.String, true);
            for (int i = 1; i <= 12; i++)
            {
                varianceViewDs.AddRow("" + i);
            }
            ctrl.DataSet = varianceViewDs;
            ctrl.DataSet.Select(Convert.ToInt32(view.BaseInstance.GetIntValue(VarianceCharts).Datum) - 1, true);
        }

        /// <summary>
        /// Same 1-to-12 list, selecting the row for the BucketSize variable; a stored 10 selects
        /// row 9.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetBucketSize(AlfaView view, IAlfaControl ctrl)
        {
            AlfaDataSet bucketSizeDs = new AlfaDataSet();
            bucketSizeDs.AddColumn("Name", AlfaValueType.String, true);
            for (int i = 1; i <= 12; i++)
            {
                bucketSizeDs.AddRow("" + i);
            }
            ctrl.DataSet = bucketSizeDs;
            ctrl.DataSet.Select(Convert.ToInt32(view.BaseInstance.GetIntValue(NumberOfBuckets).Datum) - 1, true);
        }


        /// <summary>
        /// Save current layout dataset in XML format
        /// </summary>
        /// <param name="aView">the parent view</param>
        private void SaveLayoutDefinition(AlfaView aView)
        {
            // Each check throws before SaveLayout, so invalid input leaves the layout unsaved,
            // though fields read before the failing check are already updated in the definition.
            // The exception lands in the view's error state.
            try
            {
                // Values are read only when a property dataset exists, because SaveLayout is given
                // that dataset.
                if (!AlfaDataSet.IsNullOrEmpty(layoutDs))
                {
                    reportDef.defaultBool = aView.BaseInstance.GetIntValue(DefaultBoolean).Datum;
                    // Booleans are held as integers, so only 0 and 1 pass; 2 throws.
                    if (reportDef.defaultBool != 0 && reportDef.defaultBool != 1)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("The default value of the property of type Boolean does not have the correct format."));
                    }

                    reportDef.defaultIndicator = aView.BaseInstance.GetIntValue(DefaultIndicator).Datum;
                    reportDef.defaultInteger = aView.BaseInstance.GetIntValue(DefaultInteger).Datum;
                    reportDef.defaultString = aView.BaseInstance.GetStrValue(DefaultString).Datum;
                    reportDef.featureEliminationPercentage = aView.BaseInstance.GetIntValue(FeatureElimination).Datum;
                    // Bounds are inclusive: 0 and 100 pass, while -1 or 101 throws.
                    if (reportDef.featureEliminationPercentage < 0 || reportDef.featureEliminationPercentage > 100)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("The feature elimination % value is not in the correct format."));
                    }
                    reportDef.rowEliminationPercentage = aView.BaseInstance.GetIntValue(RowElimination).Datum;
                    if (reportDef.rowEliminationPercentage < 0 || reportDef.rowEliminationPercentage > 100)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Row elimination % value is not in the correct format"));
                    }
                    reportDef.chartHeight = aView.BaseInstance.GetIntValue(AugmentedReportWebDesigner.chartHeight).Datum;
                    // A zero or negative height is refused, as is such a width below.
                    if (reportDef.chartHeight <= 0)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("The value of the Chart Height attribute is not in the correct format."));
                    }
                    reportDef.chartWidth = aView.BaseInstance.GetIntValue(AugmentedReportWebDesigner.chartWidth).Datum;
                    if (reportDef.chartWidth <= 0)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("The value of the Chart Width attribute is not in the correct format."));
                    }
                    reportDef.topRecords = aView.BaseInstance.GetIntValue(AugmentedReportWebDesigner.TopRecords).Datum;
                    // -1 is the lowest accepted value; -2 throws.
                    if (reportDef.topRecords < -1)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("The value of the Top Records attribute is not in the correct format."));
                    }
                    // Chart and bucket counts are read as integers and stored as strings, so 12
                    // becomes "12".
                    reportDef.NumberofFactorView = aView.BaseInstance.GetIntValue(FactorCharts).Datum.ToString();
                    reportDef.NumberofVarianceView = aView.BaseInstance.GetIntValue(VarianceCharts).Datum.ToString();
                    reportDef.NumberOfBuckets = aView.BaseInstance.GetIntValue(NumberOfBuckets).Datum.ToString();
                    reportDef.DetailViewCaption = aView.BaseInstance.GetTextValue(DetailViewCaption).Datum;
                    reportDef.DetailViewDesc = aView.BaseInstance.GetTextValue(DetailViewDesc).Datum;
                    reportDef.ObjectViewCaption = aView.BaseInstance.GetTextValue(ObjectViewCaption).Datum;
                    reportDef.ObjectViewDesc = aView.BaseInstance.GetTextValue(ObjectViewDesc).Datum;

                    // Writes the per-field settings from the grid into the definition, after all
                    // scalar values have passed their checks.
                    reportDef.SaveLayout(layoutDs);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        private partial class ReportQueryDescriptor : ReportQueryBaseDescriptor
        {
            /// <summary>
            /// Handler whose reportDef receives queries edited through this descriptor.
            /// </summary>
            private AugmentedReportWebDesigner _parent;
            public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
            {
                // The base class applies the change first, and its result is returned unchanged
                // whatever happens below.
                bool result = base.ChangeMember(md, aVal);

                // Only the native SQL and AQL editors feed the definition's query; other members
                // are left to the base class.
                if (md.Name == "NativeSqlEditor" || md.Name == "AQLEditor")
                {
                    string sqlQuery = (string)aVal;

                    AugmentedReportDef reportDef = _parent.reportDef;
                    // Only the definition is updated. The view variable and property dataset catch
                    // up in OnGetQuery, which compares the two queries.
                    if (sqlQuery != reportDef.Query)
                    {
                        reportDef.Query = sqlQuery;
                    }
                }

                return result;
            }

            /// <summary>
            /// Supplies the class names offered by the AQL editor's selector; any other member gets
            /// null.
            /// </summary>
            public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
            {
                if (pd.Name == "AQLEditor")
                {
                    // Starts from the subclasses of ArtifactAuthorized.
                    AlfaStrArray objNames = AlfaRunTimeEnv.ModelSource.GetAllSubClassesNames("ArtifactAuthorized");

                    // don't show the ArtifactAuthorized class
                    objNames.Remove("ArtifactAuthorized");

                    // In expand mode, classes that cannot be found or are not visible are dropped.
                    // Iterating backwards keeps the indices still to visit valid while entries are
                    // removed.
                    if (ms.ExpandManager.IsExpand)
                    {
                        for (int i = objNames.Count - 1; i >= 0; i--)
                        {
                            AlfaClass artifactClass = AlfaRunTimeEnv.ModelSource.FindClassByName(objNames[i]);

                            if (artifactClass == null || artifactClass.Visibility != Visibility.Visible)
                            {
                                objNames.RemoveAt(i);
                            }
                        }
                    }

                    objNames.Sort();

                    return objNames;
                }

                return null;
            }
        }

        /// <summary>
        /// Resolves the class from the current query and rebuilds the property dataset for it. A
        /// changed class first clears the old class name and dataset. A failure, such as an
        /// unresolvable class or one without editable properties, clears the class and dataset and
        /// shows the message in the error control. Success hides that control.
        /// </summary>
        private void RescanClassProperties(AlfaView aView)
        {
            try
            {
                AlfaClass alfaClass = GetClassFromQuery(reportDef.Query);
                if (alfaClass.Name != reportDef.ClassName)
                {
                    ResetReportDefinition(aView);
                    reportDef.ClassName = alfaClass.Name;
                }
                layoutDs = reportDef.CreatePropsDataSet(ms, alfaClass);
                if (AlfaDataSet.IsNullOrEmpty(layoutDs))
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("No editable properties found."));
                }
                HideErrorMessage(aView);
            }
            catch (Exception ex)
            {
                ResetReportDefinition(aView);
                layoutDs = null;
                SetErrorMessageVisible(aView, ex.Message);
            }
        }

        /// <summary>
        /// Clears only the class name and the property dataset; the query and scalar settings are
        /// kept.
        /// </summary>
        private void ResetReportDefinition(AlfaView aView)
        {
            reportDef.ClassName = string.Empty;
            layoutDs = null;
        }

        /// <summary>
        /// Column 2 of each row is the exclusion flag (RescanClassDefinition copies it into
        /// Exclude), so selecting all writes false to include every property.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSelectAllProps(IAlfaView aView, IAlfaControl aBtn)
        {
            if (AlfaDataSet.IsNullOrEmpty(layoutDs))
                return;
            layoutDs.Rows.ForEach(r => r[2].Set(new AlfaBoolValue(false)));
        }
        /// <summary>
        /// The reverse of OnSelectAllProps: writes true to exclude every property.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnUnselectAllProps(IAlfaView aView, IAlfaControl aBtn)
        {
            if (AlfaDataSet.IsNullOrEmpty(layoutDs))
                return;
            layoutDs.Rows.ForEach(r => r[2].Set(new AlfaBoolValue(true)));
        }

        /// <summary>
        /// Rebuilds the dataset from the query's class while keeping each property's exclusion
        /// flag.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnRefreshProperties(IAlfaView aView, IAlfaControl aBtn)
        {
            AlfaView view = (AlfaView)aView;
            RescanClassDefinition();
        }

        /// <summary>
        /// Unlike RescanClassProperties, exceptions from class resolution propagate to the caller
        /// here, and existing exclusions are carried over to the new dataset.
        /// </summary>
        public void RescanClassDefinition()
        {
            AlfaClass alfaClass = GetClassFromQuery(reportDef.Query);
            reportDef.ClassName = alfaClass.Name;

            var newlayoutDs = reportDef.CreatePropsDataSet(ms, ms.FindClassByName(reportDef.ClassName));

            // Assume that the order of attributes has been changed and the old XML stores the old order
            // We have to modify layoutDs in such a way that excluded attribute(s) remain excluded.
            // For that we take all attributes from the old DS, if there is one, and look for their equivalents in the new one

            if (layoutDs != null)
                foreach (AlfaDataSetRow row in layoutDs.Rows)
                {
                    // Rows are matched by property name in column 0 rather than by position. For
                    // example, a property excluded at row 3 that now sits at row 5 gets Exclude
                    // true at row 5. Properties no longer in the class are dropped.
                    string stringField = row.GetString(0, true);
                    int ind = newlayoutDs.FindRowIndexByValue("Property", stringField);
                    if (ind != -1)
                    {
                        newlayoutDs.PutValue(ind, "Exclude", row.GetBool(2));
                    }
                }

            // The old dataset is replaced only after the flags have been merged.
            layoutDs = newlayoutDs;
        }

        #region SQL methods

        /// <summary>
        /// Chooses the parser by query kind: AQL text takes the Briritor path, and anything else is
        /// treated as native SQL.
        /// </summary>
        private AlfaClass GetClassFromQuery(string aSql)
        {
            if(AlfaSqlParser.IsAQL(aSql))
                return GetClassFromBriritorQuery(aSql);

            return GetClassFromNativeQuery(aSql);
        }

        /// <summary>
        /// Get invariant entity from Adhoc Query SQL
        /// </summary>
        /// <param name="aSql">SQL that defines the entities from which the view is to be constructed</param>
        /// <returns>Invariant entity</returns>
        private AlfaClass GetClassFromBriritorQuery(string aSql)
        {
            // Parameters are filled with empty references, so the query can be parsed outside any
            // object context.
            aSql = AlfaSql.GetParametrizedSql(ms, aSql, AlfaReference.Empty, AlfaReference.Empty, null);
            AlfaSqlQuery sqlQuery = AlfaSqlParser.GetParser(aSql, ms).CreateQuery(aSql);
            if (sqlQuery == null || sqlQuery.SearchRoot == null)
                throw new AlfaSolutionException(ExtensionsTr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));

            // A standard query names the class in its search root; otherwise the root name is an
            // alias, looked up in ClassAliasList to get the class name.
            string className = sqlQuery.IsStandardQuery ?
                                    sqlQuery.SearchRoot.Name :
                                    (string)sqlQuery.ClassAliasList[sqlQuery.SearchRoot.Name];
            AlfaClass alfaClass = ms.FindClassByName(className);

            // An unknown class name throws, which RescanClassProperties turns into the visible
            // error message.
            if (alfaClass == null)
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Class {0} has not been found."), className));

            return alfaClass;

        }

        /// <summary>
        /// Resolves the class by running the native SQL and reading references from its results,
        /// rather than by parsing table names.
        /// </summary>
        private AlfaClass GetClassFromNativeQuery(string aSql)
        {
            AlfaNativeSql alfaNativeSql = new AlfaNativeSql(aSql, string.Empty);
            NativeSqlParser parser = new NativeSqlParser(ms);
            // Parameters found while parsing are bound with empty references, and the resulting
            // statement is what gets run.
            parser.Parse(aSql, false);
            NativeSqlParamArray clsParams = parser.GetParams();
            parser.SetVars(alfaNativeSql, clsParams, AlfaReference.Empty, AlfaReference.Empty);
            aSql = alfaNativeSql.Statement;

            // Each row's first column is read as a reference string, and the first non-empty one
            // decides the class. The query must therefore return object references in its first
            // column.
            var refIds = ms.GetDataSetSql(alfaNativeSql, -1).Rows.Cast<AlfaDataSetRow>().Select(row => new AlfaReference(row[0].ToString())).ToList();
            AlfaReference objRef = refIds.FirstOrDefault(r => !r.IsEmpty);
            if (AlfaReference.IsNullOrEmpty(objRef))
                throw new AlfaSolutionException(ExtensionsTr.Translate("It was not possible to get the class reference from the native SQL query."));

            // The class is looked up by the class id carried in the reference, not by name.
            AlfaClass alfaClass = ms.FindClassById(objRef.ClassId);
            if (alfaClass == null)
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Class for reference {0} has not been found."), objRef));

            return alfaClass;
        }

        #endregion

    }
    /// <summary>
    /// XML root listing ClassGroup entries, each read from a ClassGroup element.
    /// </summary>
    [XmlRoot("ClassGroupMapping")]
    public class ClassGroupMap
    {

        private List<ClassGroup> classGroupField;
        [XmlElement(ElementName = "ClassGroup")]
        public List<ClassGroup> ClassGroupMapping
        {
            get
            {
                return this.classGroupField;
            }
            set
            {
                this.classGroupField = value;
            }
        }
    }
    /// <summary>
    /// One entry of the class group mapping, carrying four string attributes that pair a class and
    /// property with a group name and group property.
    /// </summary>
    public class ClassGroup
    {
        private string classNameField;

        private string classGroupNameField;

        private string propertyField;

        private string groupPropertyField;
        [XmlAttribute(AttributeName = "ClassName")]
        public string ClassName
        {
            get
            {
                return this.classNameField;
            }
            set
            {
                this.classNameField = value;
            }
        }

        [XmlAttribute(AttributeName = "ClassGroupName")]
        public string ClassGroupName
        {
            get
            {
                return this.classGroupNameField;
            }
            set
            {
                this.classGroupNameField = value;
            }
        }

        [XmlAttribute(AttributeName = "Property")]
        public string Property
        {
            get
            {
                return this.propertyField;
            }
            set
            {
                this.propertyField = value;
            }
        }

        [XmlAttribute(AttributeName = "GroupProperty")]
        public string GroupProperty
        {
            get
            {
                return this.groupPropertyField;
            }
            set
            {
                this.groupPropertyField = value;
            }
        }
    }

    /// <summary>
    /// Holder pairing a range label with its value, both as strings.
    /// </summary>
    public class ColumnRangeValueString
    {
        public string RangeString { get; set; }

        public string RangeValue { get; set; }
    }

    /// <summary>
    /// Holder for a tagged range and its count.
    /// </summary>
    public class ColumnValues
    {
        public string Tag { get; set; }

        public string Range { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Holder for one column's name and index, with its value as string text and as numeric text.
    /// </summary>
    public class stringColumnNameValue
    {
        public string ColumnName { get; set; }
        public int ColumnIndex { get; set; }
        public string ColumnValueString { get; set; }
        public string ColumnValueNumeric { get; set; }
    }
    /// <summary>
    /// Holder for a column index with the references and reference images for that column.
    /// </summary>
    public class referenceColumnNameValue
    {
        public int ColumnIndex { get; set; }
        public AlfaRefArray alfaReferencesArray { get; set; }
        public AlfaRefImageArray alfaReferencesImgArray { get; set; }
    }
}
