/*
 * Edits the settings of one report through a modal dialog with three tabs, and stores them as XML
 * in the XmlDef of the report view's root control. Start checks the report, then shows the dialog.
 * Load reads that XML into reportDef and into the form's controls. Query edits in queryGrid reach
 * reportDef.Query through the nested ReportQueryDescriptor. Changing tabs or pressing refresh
 * works out the queried class from the query text and rebuilds the layout grid from that class's
 * properties. Closing with OK checks every text field, saves the grid layout into reportDef and
 * writes reportDef.ARDefXML back to the root control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core;
using PrideRen;
using BellaTra;
using ITPlanSolution;
using ITPlanDesign;

namespace Briritor.Extensions.Windows
{
    public partial class Augmented_ReportDesigner : Form
    {
        //===================== Variables ========================
        private const string LayoutTabName = "layoutTab";

        /// <summary>
        /// Working copy of every report setting and the only state shared by the handlers. Load
        /// fills it from the stored XML, ReportQueryDescriptor writes its Query, the combo handlers
        /// write the chart counts, and OnClosing copies the text boxes into it before serializing
        /// it.
        /// </summary>
        private readonly AugmentedReportDef reportDef = new AugmentedReportDef();

        /// <summary>
        /// Only the private constructor assigns ms and report.
        /// </summary>
        private AlfaModelSource ms;
        private AlfaReport report;
        /// <summary>
        /// Created in Load rather than by the designer, then docked into gridPanelLayout.
        /// </summary>
        private AlfaGrid gridLayout;
        /// <summary>
        /// Looked up again from the view in Load; stays null when the view has no root control.
        /// </summary>
        private AlfaControlDef rootControlDef;

        private String currentTabPageName = string.Empty;
        //===================== Variables ========================

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;
        private ImageList propsImageList;
        private Panel panel2;
        private Button btnOK;
        private Button btnCancel;
        private Panel panel7;
        private TextBox txtErrorsLayout;
        private Button btnRefreshPropertiesOnLayoutPage;
        private TabControl tabControl;
        private TabPage querytab;
        private Panel panel4;
        private Panel panel6;
        private TextBox edtQuery;
        private TabPage layoutTab;
        private Panel panel9;
        private Panel pnlLayout;
        private Panel panel1;
        private SplitContainer splitContainer1;
        private Panel gridPanelLayout;
        private ToolStrip toolStrip1;
        private AlfaPropertyGrid propGrid;
        private ToolStripButton toolStripButton2;
        private ToolStripButton toolStripButton1;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private TextBox defaultInd;
        private Label label2;
        private Label label1;
        private TextBox defaultInt;
        private TextBox featureEliminationPer;
        private Label label3;
        private TextBox rowEliminationPer;
        private Label label4;
        private TextBox defaultStr;
        private Label label6;
        private TextBox defaultBool;
        private Label label5;
        private Label label8;
        private Label label7;
        private ToolTip toolTip1;
        private AlfaPropertyGrid queryGrid;
        private TabPage additionalProp;
        private Label label12;
        private TextBox ObjectViewDesc;
        private Label label11;
        private TextBox ObjectViewCaption;
        private Label label10;
        private TextBox DetailViewDesc;
        private Label label9;
        private TextBox DetailViewCaption;
        private Label label13;
        private ComboBox comboBox3;
        private Label label14;
        private TextBox textWidth;
        private TextBox textHeight;
        private Label label15;
        private TextBox txtTopRecords;
        private Label label16;

        public Augmented_ReportDesigner()
        {
            InitializeComponent();
            TranslateControl(this);
        }

        /// <summary>
        /// Assigns ms and report before InitializeComponent, so they are already set when Load runs
        /// during ShowDialog.
        /// </summary>
        private Augmented_ReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
        {
            ms = aMS;
            report = aReport;
            InitializeComponent();
            TranslateControl(this);
        }

        /// <summary>
        /// Called right after InitializeComponent, so the captions the designer set already exist
        /// when they are translated under the "ITPlan" key.
        /// </summary>
        private void TranslateControl(Control aCnt)
        {
            FormsTr.TranslateSolutionControl("ITPlan", aCnt);
        }

        /// <summary>
        /// Throws a translated AlfaSolutionException when the report has no view name or its view
        /// has no root control. Otherwise it shows the dialog modally and returns true for any
        /// result other than Cancel. Closing the window with its close box also gives Cancel.
        /// </summary>
        public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
        {
            if (aReport.View == "")
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("You must first create a view for the report.", true));
            }

            // This root control is used only for the check; Load looks it up again from
            // report.ViewDef.
            var rootControlDef = ARTemplateViewHandler.GetRootControlDef(aReport.ViewDef.Controls);
            if (rootControlDef == null)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("The report root control was not found. The report definition is corrupted.", true));
            }

            // The using block disposes the form once ShowDialog returns, after DialogResult has
            // been read.
            using (var dialog = new Augmented_ReportDesigner(ms, aReport))
            {
                dialog.ShowDialog(aParent);
                return (dialog.DialogResult != DialogResult.Cancel);
            }
        }

        private void Augmented_ReportDesigner_Load(object sender, EventArgs e)
        {
            gridLayout = new AlfaGrid { Dock = DockStyle.Fill };
            gridPanelLayout.Controls.Add(gridLayout);

            propGrid.ModelSource = ms;

            // Creates a custom report view when the report has none yet.
            AlfaViewDef viewDef = report.ViewDef ?? report.CreateCustomReportView(ms);   

            // All three combos get the items 1 to 12 as boxed ints.
            for (int i = 1; i <= 12; i++)
            {
                comboBox1.Items.Add(i);
                comboBox2.Items.Add(i);
                comboBox3.Items.Add(i);
            }
            // Setting SelectedItem fires the SelectedIndexChanged handlers, so reportDef gets
            // "12", "12" and "10" even when no XML is stored.
            comboBox1.SelectedItem = 12;
            comboBox2.SelectedItem = 12;
            comboBox3.SelectedItem = 10;
            if (viewDef != null)
            {
                rootControlDef = ARTemplateViewHandler.GetRootControlDef(viewDef.Controls);
            }

            AugmentedReportsXMLDef config = new AugmentedReportsXMLDef();

            // Runs only when XML is stored. Otherwise the text boxes keep their designer defaults
            // (70, 70, 0, 0, 0, "No Value", 10, 300, 400) and reportDef.Query stays as
            // constructed.
            if (rootControlDef != null && !rootControlDef.XmlDef.IsEmptyOrNull())
            {
                System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(AugmentedReportsXMLDef));
                using (Stream stream = FileHelper.GetStreamFromString(rootControlDef.XmlDef))
                {
                    config = (AugmentedReportsXMLDef)ser.Deserialize(stream);
                }
                // With AnalysisType.None, LoadFromConfig returns the property dataset that the
                // layout grid shows.
                var dataset = reportDef.LoadFromConfig(config,AugmentedReportDef.AnalysisType.None);
                InidLayoutGridControl(dataset);
                reportDef.Query = config.Query;
                reportDef.ClassName = config.ClassName;
                defaultInt.Text = config.defaultInteger.ToString();
                defaultBool.Text = config.defaultBool.ToString();
                defaultStr.Text = config.defaultString;
                defaultInd.Text = config.defaultIndicator.ToString();
                featureEliminationPer.Text = config.featureEliminationPercentage.ToString();
                rowEliminationPer.Text = config.rowEliminationPercentage.ToString();
                txtTopRecords.Text = config.topRecords.ToString();
                DetailViewCaption.Text = config.DetailViewCaption;
                textHeight.Text = config.chartHeight.ToString();
                textWidth.Text = config.chartWidth.ToString();
                DetailViewDesc.Text = config.DetailViewDesc;
                ObjectViewCaption.Text = config.ObjectViewCaption;
                ObjectViewDesc.Text = config.ObjectViewDesc;
                // The items are boxed ints, so the stored value goes through Convert.ToInt32
                // before SelectedItem is set. For example "10" becomes 10, which then matches the
                // existing item by equality.
                comboBox2.SelectedItem = Convert.ToInt32(config.NumberOfViewsFactor);
                comboBox1.SelectedItem = Convert.ToInt32(config.NumberOfViewsVariance);
                comboBox3.SelectedItem = Convert.ToInt32(config.NumberOfBuckets);
            }
            queryGrid.ModelSource = ms;
            // Passes the dialog itself, so the descriptor can write into this form's reportDef.
            queryGrid.SelectedObject = new ReportQueryDescriptor(this, queryGrid);
        }

        /// <summary>
        /// Resolves the class named by the current query, updates ClassName and rebuilds the grid
        /// from that class's properties, which drops the current Exclude choices. On failure it
        /// shows the message in place of the grid and clears ClassName. The next class check then
        /// sees a mismatch and rescans again.
        /// </summary>
        private void RescanClassProperties()
        {
            try
            {
                AlfaClass cd = GetClassFromQuery(reportDef.Query);
                if (reportDef.ClassName != cd.Name)
                {
                    reportDef.ClassName = cd.Name;
                }

                InitLayoutPageControls();
            }
            catch (Exception e)
            {
                SetErrorMessageVisible(e.Message);
                reportDef.ClassName = string.Empty;
            }
        }

        private void InitLayoutPageControls()
        {
            // Looks up the class by the ClassName just stored, not by the resolved AlfaClass
            // object.
            AlfaDataSet dataset = reportDef.CreatePropsDataSet(ms, ms.FindClassByName(reportDef.ClassName));
            InidLayoutGridControl(dataset);
        }

        private void InidLayoutGridControl(AlfaDataSet aPropsDs)
        {
            gridLayout.DataSet = null; //To avoid grid complete rebuild onDataSourceChanged event
            // Init stays true across the dataset assignment and CreateGridLayout, and is cleared
            // before Refresh repaints the grid.
            gridLayout.Init = true;
            gridLayout.DataSet = aPropsDs;
            gridLayout.CreateGridLayout();
            gridLayout.Init = false;
            gridLayout.Refresh();
            // Every rebuild ends by showing the grid panel and hiding any earlier error text.
            SetQueryElementsVisible();
        }

        private void SetQueryElementsVisible()
        {
            txtErrorsLayout.Visible = false;
            pnlLayout.Visible = true;
        }

        /// <summary>
        /// The error text box replaces the whole layout panel; SetQueryElementsVisible reverses
        /// this.
        /// </summary>
        private void SetErrorMessageVisible(string anErrotMessage)
        {
            txtErrorsLayout.Text = anErrotMessage;
            txtErrorsLayout.Visible = true;
            pnlLayout.Visible = false;
        }

        /// <summary>
        /// Sends AQL text to the query parser and any other text to the native SQL path. Both paths
        /// throw AlfaSolutionException instead of returning null.
        /// </summary>
        private AlfaClass GetClassFromQuery(string aSql)
        {
            if (!AlfaSqlParser.IsAQL(aSql))
            {
                return GetClassFromNativeQuery(aSql);
            }

            return GetClassFromBriritorQuery(aSql);
        }

        private AlfaClass GetClassFromBriritorQuery(string aSql)
        {
            // Parameters are substituted with empty references before parsing, so a parameterized
            // query can still be parsed without a context object.
            aSql = AlfaSql.GetParametrizedSql(ms, aSql, AlfaReference.Empty, AlfaReference.Empty, null);
            var alfaQuery = AlfaSqlParser.GetParser(aSql, ms).CreateQuery(aSql);

            if (alfaQuery?.SearchRoot == null)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again.", true));
            }

            // For a standard query the search root name is the class name. Otherwise the root name
            // is an alias, and its class name is read from ClassAliasList.
            string className = alfaQuery.IsStandardQuery ? alfaQuery.SearchRoot.Name : (string)alfaQuery.ClassAliasList[alfaQuery.SearchRoot.Name];
            AlfaClass cd = ms.FindClassByName(className);
            if (cd == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Class {0} has not been found.", true), className));
            }

            return cd;
        }

        /// <summary>
        /// Finds the class by running the native query, not by parsing it. It takes the first row
        /// whose first column gives a non-empty AlfaReference and uses that reference's ClassId.
        /// For example, with first-column values "" and then a valid reference, the second row is
        /// used.
        /// </summary>
        private AlfaClass GetClassFromNativeQuery(string aSql)
        {
            var alfaSql = new AlfaNativeSql(aSql, string.Empty);

            var parser = new NativeSqlParser(ms);
            parser.Parse(aSql, false);
            NativeSqlParamArray paramList = parser.GetParams();
            // Parameters are filled with empty references. The resulting statement is what gets
            // run.
            parser.SetVars(alfaSql, paramList, AlfaReference.Empty, AlfaReference.Empty);

            aSql = alfaSql.Statement;
            AlfaReference reference = ms.GetDataSetSql(alfaSql, -1).Rows.Cast<AlfaDataSetRow>()
                .Select(row => new AlfaReference(row[0].ToString())).FirstOrDefault(r => !r.IsEmpty);

            // No rows, or only empty references in the first column, ends here with a translated
            // error.
            if (AlfaReference.IsNullOrEmpty(reference))
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("It was not possible to get the class reference from the native SQL query.", true));
            }

            AlfaClass cd = ms.FindClassById(reference.ClassId);
            if (cd == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Class for reference {0} has not been found.", true), reference));
            }

            return cd;
        }

        /// <summary>
        /// Only a close with OK is checked and saved; Cancel or the close box leaves the stored XML
        /// untouched.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
            {
                return;
            }

            // A query that is blank after trimming clears the stored XML and lets the dialog close
            // without checking the other fields.
            if (reportDef.Query.Trim().IsEmptyOrNull())
            {
                rootControlDef.XmlDef = "";
                return;
            }

            try
            {
                // If the query now names a different class than the grid shows, the grid is
                // rebuilt first, so the saved layout lists that class's properties.
                AlfaClass cd = GetClassFromQuery(reportDef.Query);
                if (reportDef.ClassName != cd.Name)
                {
                    RescanClassProperties();
                }

                reportDef.ClassName = cd.Name;
                reportDef.defaultString = defaultStr.Text;

                // Each field is parsed in order, and any failure throws. The catch shows the
                // message and sets e.Cancel, so the dialog stays open for correction. Fields
                // parsed before the failing one are already in reportDef and are overwritten on
                // the next OK.
                try
                {
                    int boolVal;
                    if (int.TryParse(defaultBool.Text, out boolVal))
                    {
                        reportDef.defaultBool = boolVal;
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Translate("The default value of the property of type Boolean does not have the correct format.", true));
                    }
                    // Only 0 or 1 is accepted. "2" parses and is stored, then rejected here.
                    if (boolVal != 0 && boolVal != 1)
                    {
                        throw new Exception(ExtensionsTr.Translate("The default value of the property of type Boolean does not have the correct format.", true));
                    }

                    int indVal;
                    if (int.TryParse(defaultInd.Text, out indVal))
                    {
                        reportDef.defaultIndicator = indVal;
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Translate("The default value of the indicator does not have the correct format.", true));
                    }

                    int defaultInt;
                    if (int.TryParse(this.defaultInt.Text, out defaultInt))
                    {
                        reportDef.defaultInteger = defaultInt;
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Translate("The default value of the property of type  Integer/Real does not have the correct format.", true));
                    }

                    int features;
                    if (int.TryParse(featureEliminationPer.Text, out features))
                    {
                        reportDef.featureEliminationPercentage = features;
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Translate("The feature elimination % value is not in the correct format.", true));
                    }
                    // Both elimination percentages accept 0 to 100 inclusive; 101 or -1 is
                    // rejected after being stored.
                    if (features < 0 || features > 100)
                    {
                        throw new Exception(ExtensionsTr.Translate("The feature elimination % value is not in the correct format.", true));
                    }

                    int rowsElimination;
                    if (int.TryParse(rowEliminationPer.Text, out rowsElimination))
                    {
                        reportDef.rowEliminationPercentage = rowsElimination;
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Translate("Row elimination % value is not in the correct format", true));
                    }
                    if (rowsElimination < 0 || rowsElimination > 100)
                    {
                        throw new Exception(ExtensionsTr.Translate("Row elimination % value is not in the correct format", true));
                    }

                    int chartHeight;
                    if (int.TryParse(textHeight.Text, out chartHeight))
                    {
                        reportDef.chartHeight = chartHeight;
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Translate("The value of the Chart Height attribute is not in the correct format.", true));
                    }
                    // Chart height and width must be at least 1. An entry of 0 fails.
                    if (chartHeight <= 0)
                    {
                        throw new Exception(ExtensionsTr.Translate("The value of the Chart Height attribute is not in the correct format.", true));
                    }

                    int chartWidth;
                    if (int.TryParse(textWidth.Text, out chartWidth))
                    {
                        reportDef.chartWidth = chartWidth;
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Translate("The value of the Chart Width attribute is not in the correct format.", true));
                    }
                    if (chartWidth <= 0)
                    {
                        throw new Exception(ExtensionsTr.Translate("The value of the Chart Width attribute is not in the correct format.", true));
                    }

                    int topRecords;
                    if (int.TryParse(txtTopRecords.Text, out topRecords))
                    {
                        reportDef.topRecords = topRecords;
                    }
                    else
                    {
                        throw new Exception(ExtensionsTr.Translate("The value of the Top Records attribute is not in the correct format.", true));
                    }
                    // -1 and anything larger pass, including 0; -2 fails.
                    if (topRecords < -1)
                    {
                        throw new Exception(ExtensionsTr.Translate("The value of the Top Records attribute is not in the correct format.", true));
                    }
                    reportDef.DetailViewCaption = DetailViewCaption.Text;
                    reportDef.DetailViewDesc = DetailViewDesc.Text;
                    reportDef.ObjectViewCaption = ObjectViewCaption.Text;
                    reportDef.ObjectViewDesc = ObjectViewDesc.Text;
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(ex.Message);
                    e.Cancel = true;
                    return;
                }

                // Runs only after every field passed. The grid's dataset, including its Exclude
                // flags, goes into reportDef before ARDefXML is read.
                reportDef.SaveLayout(gridLayout.DataSet);

                if (rootControlDef != null)
                {
                    rootControlDef.XmlDef = reportDef.ARDefXML;
                }
            }
            catch (Exception ex)
            {
                // Catches failures in class resolution and in saving, and also keeps the dialog
                // open.
                AlfaGui.ShowError(ex.Message);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs for every tab, not only the layout tab. An invalid query therefore hides the layout
        /// panel behind an error message whichever tab is chosen.
        /// </summary>
        private void OnTabSelected(object sender, TabControlEventArgs e)
        {
            // On the layout tab, any earlier error is hidden first, so only a failure from this
            // check shows.
            if (e.TabPage.Name == LayoutTabName)
            {
                SetQueryElementsVisible();
            }

            try
            {
                AlfaClass cd = GetClassFromQuery(reportDef.Query);
                if (reportDef.ClassName != cd.Name)
                {
                    RescanClassProperties();
                }
            }
            catch (Exception ex)
            {
                SetErrorMessageVisible(ex.Message);
                reportDef.ClassName = string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds the grid for the current query's class and keeps the user's choices. Each old
        /// row's property name (column 0) and flag in column 2 are copied into the "Exclude" column
        /// of the new row with the same "Property". For example, an old row for "Cost" with true
        /// marks the new "Cost" row as excluded. Properties no longer in the class are dropped, and
        /// new ones keep the value CreatePropsDataSet gives them.
        /// </summary>
        private void btnRefreshPropertiesOnLayoutPage_Click(object sender, EventArgs e)
        {
            try
            {
                AlfaDataSet oldDataset = gridLayout.DataSet;
                AlfaClass cd = GetClassFromQuery(reportDef.Query);
                reportDef.ClassName = cd.Name;
                AlfaDataSet newDataset = reportDef.CreatePropsDataSet(ms, ms.FindClassByName(reportDef.ClassName));
                foreach (AlfaDataSetRow row in oldDataset.Rows)
                {
                    string propertyName = row.GetString(0, true);
                    int rowIndex = newDataset.FindRowIndexByValue("Property", propertyName);
                    if (rowIndex != -1)
                    {
                        newDataset.PutValue(rowIndex, "Exclude", row.GetBool(2));
                    }
                }

                InidLayoutGridControl(newDataset);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        private void btnPropIncludeAll_Click(object sender, EventArgs e)
        {
            AlfaDataSet dataset = gridLayout.DataSet;
            foreach (AlfaDataSetRow row in dataset.Rows)
            {
                row[3].Set(new AlfaBoolValue(false));
            }

            InidLayoutGridControl(dataset);
        }

        private void btnPropExculdeAll_Click(object sender, EventArgs e)
        {
            AlfaDataSet dataset = gridLayout.DataSet;
            foreach (AlfaDataSetRow row in dataset.Rows)
            {
                row[3].Set(new AlfaBoolValue(true));
            }

            InidLayoutGridControl(dataset);
        }

        /// <summary>
        /// Wired to the "Exclude All" toolbar button: sets column 2 to true in every row, then
        /// rebuilds the grid so the change shows.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            AlfaDataSet dataset = gridLayout.DataSet;
            foreach (AlfaDataSetRow row in dataset.Rows)
            {
                row[2].Set(new AlfaBoolValue(true));
            }

            InidLayoutGridControl(dataset);
        }

        /// <summary>
        /// Wired to the "Include all" toolbar button: sets column 2 to false in every row, then
        /// rebuilds the grid.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            AlfaDataSet dataset = gridLayout.DataSet;
            foreach (AlfaDataSetRow row in dataset.Rows)
            {
                row[2].Set(new AlfaBoolValue(false));
            }

            InidLayoutGridControl(dataset);
        }

        /// <summary>
        /// The selection is stored as text, so 12 becomes "12". These handlers also fire when Load
        /// sets SelectedItem.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            reportDef.NumberofVarianceView = comboBox1.SelectedItem.ToString();
        }

        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            reportDef.NumberofFactorView = comboBox2.SelectedItem.ToString();
        }

        private void comboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            reportDef.NumberOfBuckets = comboBox3.SelectedItem.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the three tabs and wires Load, FormClosing, tab selection, the refresh button,
        /// both toolbar buttons and the three combo handlers. The Text values set here are the
        /// field defaults shown when no XML is stored.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Augmented_ReportDesigner));
            this.propsImageList = new System.Windows.Forms.ImageList(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel7 = new System.Windows.Forms.Panel();
            this.txtErrorsLayout = new System.Windows.Forms.TextBox();
            this.btnRefreshPropertiesOnLayoutPage = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.querytab = new System.Windows.Forms.TabPage();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.queryGrid = new BellaTra.AlfaPropertyGrid();
            this.layoutTab = new System.Windows.Forms.TabPage();
            this.panel9 = new System.Windows.Forms.Panel();
            this.pnlLayout = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.rowEliminationPer = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtTopRecords = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.defaultStr = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.defaultBool = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.featureEliminationPer = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.defaultInd = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.defaultInt = new System.Windows.Forms.TextBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.gridPanelLayout = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.additionalProp = new System.Windows.Forms.TabPage();
            this.textWidth = new System.Windows.Forms.TextBox();
            this.textHeight = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.ObjectViewDesc = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.ObjectViewCaption = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.DetailViewDesc = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.DetailViewCaption = new System.Windows.Forms.TextBox();
            this.edtQuery = new System.Windows.Forms.TextBox();
            this.propGrid = new BellaTra.AlfaPropertyGrid();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel2.SuspendLayout();
            this.panel7.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.querytab.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel6.SuspendLayout();
            this.layoutTab.SuspendLayout();
            this.panel9.SuspendLayout();
            this.pnlLayout.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.additionalProp.SuspendLayout();
            this.SuspendLayout();
            // 
            // propsImageList
            // 
            this.propsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("propsImageList.ImageStream")));
            this.propsImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.propsImageList.Images.SetKeyName(0, "indicator");
            this.propsImageList.Images.SetKeyName(1, "property");
            this.propsImageList.Images.SetKeyName(2, "role");
            this.propsImageList.Images.SetKeyName(3, "report");
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnOK);
            this.panel2.Controls.Add(this.btnCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 586);
            this.panel2.Margin = new System.Windows.Forms.Padding(4);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1234, 87);
            this.panel2.TabIndex = 11;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(993, 23);
            this.btnOK.Margin = new System.Windows.Forms.Padding(4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 28);
            this.btnOK.TabIndex = 9;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(1115, 23);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 28);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.txtErrorsLayout);
            this.panel7.Controls.Add(this.btnRefreshPropertiesOnLayoutPage);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel7.Location = new System.Drawing.Point(0, 0);
            this.panel7.Margin = new System.Windows.Forms.Padding(4);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(1218, 62);
            this.panel7.TabIndex = 4;
            // 
            // txtErrorsLayout
            // 
            this.txtErrorsLayout.Dock = System.Windows.Forms.DockStyle.Right;
            this.txtErrorsLayout.Location = new System.Drawing.Point(781, 0);
            this.txtErrorsLayout.Margin = new System.Windows.Forms.Padding(4);
            this.txtErrorsLayout.Multiline = true;
            this.txtErrorsLayout.Name = "txtErrorsLayout";
            this.txtErrorsLayout.Size = new System.Drawing.Size(437, 62);
            this.txtErrorsLayout.TabIndex = 2;
            // 
            // btnRefreshPropertiesOnLayoutPage
            // 
            this.btnRefreshPropertiesOnLayoutPage.Location = new System.Drawing.Point(4, 11);
            this.btnRefreshPropertiesOnLayoutPage.Margin = new System.Windows.Forms.Padding(4);
            this.btnRefreshPropertiesOnLayoutPage.Name = "btnRefreshPropertiesOnLayoutPage";
            this.btnRefreshPropertiesOnLayoutPage.Size = new System.Drawing.Size(213, 32);
            this.btnRefreshPropertiesOnLayoutPage.TabIndex = 1;
            this.btnRefreshPropertiesOnLayoutPage.Text = "Refresh Available Features";
            this.btnRefreshPropertiesOnLayoutPage.UseVisualStyleBackColor = true;
            this.btnRefreshPropertiesOnLayoutPage.Click += new System.EventHandler(this.btnRefreshPropertiesOnLayoutPage_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.querytab);
            this.tabControl.Controls.Add(this.layoutTab);
            this.tabControl.Controls.Add(this.additionalProp);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(1234, 673);
            this.tabControl.TabIndex = 10;
            this.tabControl.Selected += new System.Windows.Forms.TabControlEventHandler(this.OnTabSelected);
            // 
            // querytab
            // 
            this.querytab.Controls.Add(this.panel4);
            this.querytab.Location = new System.Drawing.Point(4, 25);
            this.querytab.Margin = new System.Windows.Forms.Padding(4);
            this.querytab.Name = "querytab";
            this.querytab.Padding = new System.Windows.Forms.Padding(4);
            this.querytab.Size = new System.Drawing.Size(1226, 644);
            this.querytab.TabIndex = 0;
            this.querytab.Text = "Data Source Definition";
            this.querytab.UseVisualStyleBackColor = true;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.panel6);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(4, 4);
            this.panel4.Margin = new System.Windows.Forms.Padding(4);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(1218, 636);
            this.panel4.TabIndex = 6;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.queryGrid);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Margin = new System.Windows.Forms.Padding(4);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(1218, 636);
            this.panel6.TabIndex = 1;
            // 
            // queryGrid
            // 
            this.queryGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.queryGrid.Location = new System.Drawing.Point(0, 0);
            this.queryGrid.Margin = new System.Windows.Forms.Padding(4);
            this.queryGrid.ModelSource = null;
            this.queryGrid.Name = "queryGrid";
            this.queryGrid.Size = new System.Drawing.Size(1218, 636);
            this.queryGrid.TabIndex = 0;
            // 
            // layoutTab
            // 
            this.layoutTab.Controls.Add(this.panel9);
            this.layoutTab.Location = new System.Drawing.Point(4, 25);
            this.layoutTab.Margin = new System.Windows.Forms.Padding(4);
            this.layoutTab.Name = LayoutTabName;
            this.layoutTab.Padding = new System.Windows.Forms.Padding(4);
            this.layoutTab.Size = new System.Drawing.Size(1226, 644);
            this.layoutTab.TabIndex = 2;
            this.layoutTab.Text = "Default Layout";
            this.layoutTab.UseVisualStyleBackColor = true;
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.pnlLayout);
            this.panel9.Controls.Add(this.panel7);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel9.Location = new System.Drawing.Point(4, 4);
            this.panel9.Margin = new System.Windows.Forms.Padding(4);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(1218, 636);
            this.panel9.TabIndex = 5;
            // 
            // pnlLayout
            // 
            this.pnlLayout.Controls.Add(this.panel1);
            this.pnlLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLayout.Location = new System.Drawing.Point(0, 62);
            this.pnlLayout.Margin = new System.Windows.Forms.Padding(4);
            this.pnlLayout.Name = "pnlLayout";
            this.pnlLayout.Size = new System.Drawing.Size(1218, 574);
            this.pnlLayout.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1218, 574);
            this.panel1.TabIndex = 1;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(4);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.rowEliminationPer);
            this.splitContainer1.Panel1.Controls.Add(this.label4);
            this.splitContainer1.Panel1.Controls.Add(this.txtTopRecords);
            this.splitContainer1.Panel1.Controls.Add(this.label16);
            this.splitContainer1.Panel1.Controls.Add(this.comboBox3);
            this.splitContainer1.Panel1.Controls.Add(this.label13);
            this.splitContainer1.Panel1.Controls.Add(this.label7);
            this.splitContainer1.Panel1.Controls.Add(this.label8);
            this.splitContainer1.Panel1.Controls.Add(this.defaultStr);
            this.splitContainer1.Panel1.Controls.Add(this.label6);
            this.splitContainer1.Panel1.Controls.Add(this.defaultBool);
            this.splitContainer1.Panel1.Controls.Add(this.label5);
            this.splitContainer1.Panel1.Controls.Add(this.featureEliminationPer);
            this.splitContainer1.Panel1.Controls.Add(this.label3);
            this.splitContainer1.Panel1.Controls.Add(this.defaultInd);
            this.splitContainer1.Panel1.Controls.Add(this.label2);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            this.splitContainer1.Panel1.Controls.Add(this.defaultInt);
            this.splitContainer1.Panel1.Controls.Add(this.comboBox2);
            this.splitContainer1.Panel1.Controls.Add(this.comboBox1);
            this.splitContainer1.Panel1.Controls.Add(this.gridPanelLayout);
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
            this.splitContainer1.Size = new System.Drawing.Size(1218, 574);
            this.splitContainer1.SplitterDistance = 412;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 0;
            // 
            // rowEliminationPer
            // 
            this.rowEliminationPer.Location = new System.Drawing.Point(1146, 185);
            this.rowEliminationPer.Name = "rowEliminationPer";
            this.rowEliminationPer.Size = new System.Drawing.Size(61, 22);
            this.rowEliminationPer.TabIndex = 6;
            this.rowEliminationPer.Text = "70";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(1007, 190);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(137, 17);
            this.label4.TabIndex = 10;
            this.label4.Text = "Object Elimination %";
            this.toolTip1.SetToolTip(this.label4, "Define the percentage of undefined indicators that shall result in the object bei" +
        "ng excluded from the analysis.");
            // 
            // txtTopRecords
            // 
            this.txtTopRecords.Location = new System.Drawing.Point(1146, 380);
            this.txtTopRecords.Name = "txtTopRecords";
            this.txtTopRecords.Size = new System.Drawing.Size(61, 22);
            this.txtTopRecords.TabIndex = 21;
            this.txtTopRecords.Text = "10";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(1035, 380);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(90, 17);
            this.label16.TabIndex = 20;
            this.label16.Text = "Top Records";
            this.toolTip1.SetToolTip(this.label16, "Number of Top records for String and Reference columns.");
            // 
            // comboBox3
            // 
            this.comboBox3.FormattingEnabled = true;
            this.comboBox3.Location = new System.Drawing.Point(1146, 341);
            this.comboBox3.Name = "comboBox3";
            this.comboBox3.Size = new System.Drawing.Size(61, 24);
            this.comboBox3.TabIndex = 19;
            this.comboBox3.SelectedIndexChanged += new System.EventHandler(this.comboBox3_SelectedIndexChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(1035, 344);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(105, 17);
            this.label13.TabIndex = 18;
            this.label13.Text = "Bucket Number";
            this.toolTip1.SetToolTip(this.label13, "Select the bucket number for numeric bar chart.");
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(1031, 297);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(109, 17);
            this.label7.TabIndex = 16;
            this.label7.Text = "Variance Charts";
            this.toolTip1.SetToolTip(this.label7, "Select the number of bar charts that shall be displayed when a user opens the re" +
        "port.");
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(1047, 259);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(93, 17);
            this.label8.TabIndex = 17;
            this.label8.Text = "Factor Charts";
            this.toolTip1.SetToolTip(this.label8, "Select the number of bar charts that shall be displayed for factor analysis.");
            // 
            // defaultStr
            // 
            this.defaultStr.Location = new System.Drawing.Point(1146, 219);
            this.defaultStr.Name = "defaultStr";
            this.defaultStr.Size = new System.Drawing.Size(61, 22);
            this.defaultStr.TabIndex = 15;
            this.defaultStr.Text = "No Value";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(980, 219);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(164, 17);
            this.label6.TabIndex = 14;
            this.label6.Text = "Default String/Reference";
            this.toolTip1.SetToolTip(this.label6, "Enter default string");
            // 
            // defaultBool
            // 
            this.defaultBool.Location = new System.Drawing.Point(1146, 81);
            this.defaultBool.Name = "defaultBool";
            this.defaultBool.Size = new System.Drawing.Size(61, 22);
            this.defaultBool.TabIndex = 3;
            this.defaultBool.Text = "0";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(1025, 84);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(109, 17);
            this.label5.TabIndex = 12;
            this.label5.Text = "Default Boolean";
            this.toolTip1.SetToolTip(this.label5, "Enter 1 if the Boolean value should be True or 0 if it should be False.");
            // 
            // featureEliminationPer
            // 
            this.featureEliminationPer.Location = new System.Drawing.Point(1146, 153);
            this.featureEliminationPer.Name = "featureEliminationPer";
            this.featureEliminationPer.Size = new System.Drawing.Size(61, 22);
            this.featureEliminationPer.TabIndex = 5;
            this.featureEliminationPer.Text = "70";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(995, 158);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(145, 17);
            this.label3.TabIndex = 8;
            this.label3.Text = "Feature Elimination %";
            this.toolTip1.SetToolTip(this.label3, "Define the percentage of undefined values that shall result in the indicator bein" +
        "g excluded from the analysis.");
            // 
            // defaultInd
            // 
            this.defaultInd.Location = new System.Drawing.Point(1146, 120);
            this.defaultInd.Name = "defaultInd";
            this.defaultInd.Size = new System.Drawing.Size(61, 22);
            this.defaultInd.TabIndex = 4;
            this.defaultInd.Text = "0";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(1023, 125);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(111, 17);
            this.label2.TabIndex = 6;
            this.label2.Text = "Default Indicator";
            this.toolTip1.SetToolTip(this.label2, "Enter an integer value to be used as the default for indicators.");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(996, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 17);
            this.label1.TabIndex = 5;
            this.label1.Text = "Default Integer/Real";
            this.toolTip1.SetToolTip(this.label1, "Enter an integer value to be used as the default for numeric values.");
            // 
            // defaultInt
            // 
            this.defaultInt.Location = new System.Drawing.Point(1146, 45);
            this.defaultInt.Name = "defaultInt";
            this.defaultInt.Size = new System.Drawing.Size(61, 22);
            this.defaultInt.TabIndex = 2;
            this.defaultInt.Text = "0";
            // 
            // comboBox2
            // 
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new System.Drawing.Point(1146, 256);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(59, 24);
            this.comboBox2.TabIndex = 7;
            this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(1146, 297);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(61, 24);
            this.comboBox1.TabIndex = 8;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // gridPanelLayout
            // 
            this.gridPanelLayout.Location = new System.Drawing.Point(0, 34);
            this.gridPanelLayout.Margin = new System.Windows.Forms.Padding(4);
            this.gridPanelLayout.Name = "gridPanelLayout";
            this.gridPanelLayout.Size = new System.Drawing.Size(979, 340);
            this.gridPanelLayout.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.toolStripButton1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1218, 27);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(106, 24);
            this.toolStripButton2.Text = "Exclude All";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(101, 24);
            this.toolStripButton1.Text = "Include all";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // additionalProp
            // 
            this.additionalProp.Controls.Add(this.textWidth);
            this.additionalProp.Controls.Add(this.textHeight);
            this.additionalProp.Controls.Add(this.label15);
            this.additionalProp.Controls.Add(this.label14);
            this.additionalProp.Controls.Add(this.label12);
            this.additionalProp.Controls.Add(this.ObjectViewDesc);
            this.additionalProp.Controls.Add(this.label11);
            this.additionalProp.Controls.Add(this.ObjectViewCaption);
            this.additionalProp.Controls.Add(this.label10);
            this.additionalProp.Controls.Add(this.DetailViewDesc);
            this.additionalProp.Controls.Add(this.label9);
            this.additionalProp.Controls.Add(this.DetailViewCaption);
            this.additionalProp.Location = new System.Drawing.Point(4, 25);
            this.additionalProp.Name = "additionalProp";
            this.additionalProp.Padding = new System.Windows.Forms.Padding(3);
            this.additionalProp.Size = new System.Drawing.Size(1226, 644);
            this.additionalProp.TabIndex = 3;
            this.additionalProp.Text = "Additional Report Properties";
            this.additionalProp.UseVisualStyleBackColor = true;
            // 
            // textWidth
            // 
            this.textWidth.Location = new System.Drawing.Point(398, 354);
            this.textWidth.Name = "textWidth";
            this.textWidth.Size = new System.Drawing.Size(99, 22);
            this.textWidth.TabIndex = 11;
            this.textWidth.Text = "400";
            // 
            // textHeight
            // 
            this.textHeight.Location = new System.Drawing.Point(399, 311);
            this.textHeight.Name = "textHeight";
            this.textHeight.Size = new System.Drawing.Size(99, 22);
            this.textHeight.TabIndex = 10;
            this.textHeight.Text = "300";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(301, 357);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(82, 17);
            this.label15.TabIndex = 9;
            this.label15.Text = "Chart Width";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(298, 311);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(87, 17);
            this.label14.TabIndex = 8;
            this.label14.Text = "Chart Height";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(46, 265);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(337, 17);
            this.label12.TabIndex = 7;
            this.label12.Text = "Portfolio Diagnostics Report Object View Description";
            // 
            // ObjectViewDesc
            // 
            this.ObjectViewDesc.Location = new System.Drawing.Point(398, 260);
            this.ObjectViewDesc.Name = "ObjectViewDesc";
            this.ObjectViewDesc.Size = new System.Drawing.Size(451, 22);
            this.ObjectViewDesc.TabIndex = 6;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(46, 193);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(314, 17);
            this.label11.TabIndex = 5;
            this.label11.Text = "Portfolio Diagnostics Report Object View Caption";
            // 
            // ObjectViewCaption
            // 
            this.ObjectViewCaption.Location = new System.Drawing.Point(399, 188);
            this.ObjectViewCaption.Name = "ObjectViewCaption";
            this.ObjectViewCaption.Size = new System.Drawing.Size(451, 22);
            this.ObjectViewCaption.TabIndex = 4;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(46, 119);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(339, 17);
            this.label10.TabIndex = 3;
            this.label10.Text = "Portfolio Diagnostics Report Details View Description";
            // 
            // DetailViewDesc
            // 
            this.DetailViewDesc.Location = new System.Drawing.Point(398, 114);
            this.DetailViewDesc.Name = "DetailViewDesc";
            this.DetailViewDesc.Size = new System.Drawing.Size(451, 22);
            this.DetailViewDesc.TabIndex = 2;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(46, 54);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(316, 17);
            this.label9.TabIndex = 1;
            this.label9.Text = "Portfolio Diagnostics Report Details View Caption";
            // 
            // DetailViewCaption
            // 
            this.DetailViewCaption.Location = new System.Drawing.Point(398, 49);
            this.DetailViewCaption.Name = "DetailViewCaption";
            this.DetailViewCaption.Size = new System.Drawing.Size(451, 22);
            this.DetailViewCaption.TabIndex = 0;
            // 
            // edtQuery
            // 
            this.edtQuery.Location = new System.Drawing.Point(0, 0);
            this.edtQuery.Name = "edtQuery";
            this.edtQuery.Size = new System.Drawing.Size(100, 22);
            this.edtQuery.TabIndex = 0;
            // 
            // propGrid
            // 
            this.propGrid.Location = new System.Drawing.Point(0, 0);
            this.propGrid.ModelSource = null;
            this.propGrid.Name = "propGrid";
            this.propGrid.Size = new System.Drawing.Size(130, 130);
            this.propGrid.TabIndex = 0;
            // 
            // Augmented_ReportDesigner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1234, 673);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.tabControl);
            this.Name = "Augmented_ReportDesigner";
            this.Text = "Portfolio Diagnostics Report Designer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.Augmented_ReportDesigner_Load);
            this.panel2.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.querytab.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.layoutTab.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.pnlLayout.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.additionalProp.ResumeLayout(false);
            this.additionalProp.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        private partial class ReportQueryDescriptor : ReportQueryBaseDescriptor
        {
            /// <summary>
            /// The dialog whose reportDef receives the query text edited in queryGrid.
            /// </summary>
            private Augmented_ReportDesigner _parent;

            /// <summary>
            /// Applies the edit through the base descriptor first, then mirrors it into the
            /// dialog's reportDef.Query, and returns the base result unchanged. aVal is cast to
            /// string, so every member value routed here is treated as text.
            /// </summary>
            public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
            {
                bool changed = base.ChangeMember(md, aVal);

                var reportDef = _parent.reportDef;

                // An empty or null value clears the query whichever member was edited.
                if (string.IsNullOrEmpty((string)aVal))
                {
                    reportDef.Query = "";
                }

                // Only the two editor members copy their text into Query, and only when it differs
                // from the current value.
                if (md.Name == "NativeSqlEditor" || md.Name == "AQLEditor")
                {
                    string newValue = (string)aVal;
                    if (newValue != reportDef.Query)
                    {
                        reportDef.Query = newValue;
                    }
                }

                return changed;
            }

            /// <summary>
            /// Only the AQLEditor selector gets a list; any other property returns null. The list
            /// holds the names of all subclasses of "ArtifactAuthorized", without that class
            /// itself, sorted by name.
            /// </summary>
            public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
            {
                if (pd.Name == "AQLEditor")
                {
                    var classNameArray = AlfaRunTimeEnv.ModelSource.GetAllSubClassesNames("ArtifactAuthorized");

                    classNameArray.Remove("ArtifactAuthorized");

                    // In expand mode, names whose class is not found or is marked Visible are
                    // removed, so only classes that are not Visible remain.
                    if (this.ms.ExpandManager.IsExpand)
                    {
                        // Walks backwards so that RemoveAt(i) shifts only entries already checked.
                        // With 3 names, i runs 2, 1, 0 and none is skipped.
                        for (int i = classNameArray.Count - 1; i >= 0; i--)
                        {
                            AlfaClass cl = AlfaRunTimeEnv.ModelSource.FindClassByName(classNameArray[i]);
                            if (cl == null || cl.Visibility == Visibility.Visible)
                            {
                                classNameArray.RemoveAt(i);
                            }
                        }
                    }
                    classNameArray.Sort();
                    return classNameArray;
                }
                return null;
            }
        }
        #endregion
    }
}
