/*
 * Runs a modal tabbed wizard that edits the business chart definition stored as XML in a view's
 * Presentation/BusinessGraphics control. Start checks that such a control exists and then shows
 * the form, and OnLoad reads that control's XML into reportDef or seeds a sample AQL query. Check
 * Data Source runs the query, as AQL through the query parser or otherwise as native SQL, shows
 * the rows in a grid and fills reportDef.ColumnsDef. Both the chart definition page and the OK
 * button require ColumnsDef. The selected chart type picks the property descriptor shown on the
 * Additional Attributes page, and OK collects the checked columns, validates reportDef and writes
 * its XML back to the control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using BellaTra;
using ITPlanSolution;

namespace ITPlanDesign
{
    /// <summary>
    /// A wizard form that guides the user to create a business graph report.
    /// </summary>
    public class BusinessChart_ReportDesigner : ReportDesignerBase
    {
        /// <summary>
        /// The definition being edited; every page reads from and writes to this one object, and
        /// only OnClosing serialises it back to the control.
        /// </summary>
        private BusinessChartReportDef reportDef = new BusinessChartReportDef();
        /// <summary>
        /// Columns eligible for sums, passed to the waterfall descriptor; it starts as an empty
        /// array so that descriptor never receives null before
        /// InitializeGraphicDefinitionPageControls has run.
        /// </summary>
        private ICollection sumColumns = new string[0];

        /// <summary>
        /// Result of the last successful Check Data Source; reset to null before each run, so it
        /// stays null after a failed query.
        /// </summary>
        private AlfaDataSet dataSource = null;
        /// <summary>
        /// Created in OnLoad rather than in InitializeComponent and docked into gridPanel.
        /// </summary>
        private AlfaGrid grid = null;
        private IContainer components;
        private Panel btnPanel;
        private AlfaButtonControl btnCancel;
        private AlfaButtonControl btnOk;
        private TabPage pageBGDefinition;
        private TabPage pageQueryDefinition;
        private TextBox edtInstructions;
        private TextBox edtQuery;
        private Label label3;
        private Button btnEditQuery;
        private Label labQuery;
        private TabControl tabControl;
        private TextBox edtMaxRecCount;
        private Label labMaxRecords;
        private Label labUnlimited;
        private Label labSerieCol;
        private CheckedListBox cbxlSerieCols;
        private Label labXValue;
        private CheckedListBox cbxlXCols;
        private TabPage pageDataSourceResult;
        private Panel gridPanel;
        private Panel panel1;
        private Button btnCheckDataSource;
        private TextBox edtErrors;
        private Label labCaption;
        private ComboBox cmbChartType;
        private Label labChartType;
        private AlfaPropertyGrid propGrid;
        private TabPage pageAddAttributes;
        private Panel panel3;
        private AlfaPropertyGrid businessChartGrid;
        private Panel panel2;

        /// <summary>
        /// Sets neither the chart grid's model source nor its help handler; only the two-argument
        /// constructor does.
        /// </summary>
        public BusinessChart_ReportDesigner()
        {
            this.InitializeComponent();
            this.InitBase(this.propGrid, null);
        }
        public BusinessChart_ReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
          : base(aMS, aReport)
        {
            this.InitializeComponent();
            this.InitBase(this.propGrid, null);
            // The chart grid gets the model source explicitly, while propGrid is handed to
            // InitBase.
            this.businessChartGrid.ModelSource = this.ms;
            this.businessChartGrid.ShowHelp += OnGridHelpRequested;
        }

        /// <summary>
        /// Returns true unless the dialog was cancelled. It throws if the report has no view or if
        /// no control in the view has type Presentation and subtype BusinessGraphics. The search
        /// here only proves that such a control exists; OnLoad searches again to bind it.
        /// </summary>
        public static bool Start(System.Windows.Forms.Control aParent, AlfaModelSource ms, AlfaReport aReport)
        {
            if (aReport.View == "")
            {
                throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
            }
            AlfaViewDef viewDef = aReport.ViewDef;
            AlfaControlDef controlDef = null;
            if(viewDef != null)
            {
                AlfaControlDefArray controls = viewDef.GetAllControls();
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControlDef control = controls[i];
                    if (control.Type.Equals("Presentation") && control.SubType.Equals("BusinessGraphics"))
                    {
                        controlDef = control;
                        break;
                    }
                }
            }
            if(controlDef == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Control with type Presentation and subtype BusinessGraphics has not been found in the view."));
            }

            var wizard = new BusinessChart_ReportDesigner(ms, aReport);
            var result = wizard.ShowDialog(aParent);
            // The result is captured before Dispose, so reading it afterwards does not depend on
            // the disposed form.
            wizard.Dispose();

            return (result != DialogResult.Cancel);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            labCaption.Text =
                SolTr.Translate("The data source must be properly defined to create the business graphic definition.")
                + "\r\n"
                + SolTr.Translate("Click the Check Data Source button to validate the correctness of the data source based on the query defined in the Data Source Definition tab.")
                + "\r\n"
                + SolTr.Translate("You can define the data series if the data source is created without errors. The X and Y values are also based on the data source.")
                + "\r\n"
                + SolTr.Translate("Errors in the query are listed below.")
                ;


            this.grid = new AlfaGrid();
            this.grid.Dock = DockStyle.Fill;
            this.gridPanel.Controls.Add(this.grid);

            // With no view definition a custom report view is created. If the search still finds
            // no BusinessGraphics control, controlDef is left unset and OnClosing saves nothing.
            AlfaViewDef viewDef = this.alfaReport.ViewDef;
            if (viewDef == null)
            {
                viewDef = this.alfaReport.CreateCustomReportView(this.ms);
            }

            string xmlDef = "";
            if (viewDef != null)
            {
                AlfaControlDefArray controls = viewDef.GetAllControls();
                for(int i = 0; i < controls.Count; i++)
                {
                    AlfaControlDef control = controls[i];
                    if (control.Type.Equals("Presentation") && control.SubType.Equals("BusinessGraphics"))
                    {
                        // The first matching control wins, the same rule Start uses, so both
                        // methods agree on which control is edited.
                        xmlDef = control.XmlDef;
                        this.controlDef = control;
                        break;
                    }
                }
            }
            // An empty XmlDef means a new chart, which gets a sample AQL query in place of reading
            // XML.
            if(xmlDef != "")
                this.reportDef.ReadXml(xmlDef);
            else
            {
                this.reportDef.Query =
                    "BRIRITOR_QUERY_500\r\n" +
                    "FIND Application AS APP\r\n" +
                    "InnerJoin BudgetValue AS BV ON BV.Owner = APP.REFSTR\r\n" +
                    "InnerJoin CostType ON BV.MonetaryType = CostType.REFSTR\r\n" +
                    "WHERE (AND APP.ICTObject IS NOT NULL BV.MonetaryCodeId = 'Current' CostType.Name = 'Application Management Costs')\r\n" +
                    "QUERY_XML\r\n" +
                    "<QueryDef>\r\n" +
                        "   <ShowProperty Type=\"Property\" ClassName=\"Application\" ClassAlias=\"APP\" Name=\"Name\" />\r\n" +
                        "   <ShowProperty Type=\"Property\" ClassName=\"Application\" ClassAlias=\"APP\" Name=\"Version\" />\r\n" +
                        "   <ShowProperty Type=\"Property\" ClassName=\"BudgetValue\" ClassAlias=\"BV\" Name=\"Year\" />\r\n" +
                        "   <ShowProperty Type=\"Property\" ClassName=\"BudgetValue\" ClassAlias=\"BV\" Name=\"Value\" />\r\n" +
                        "   <ShowProperty Type=\"Property\" ClassName=\"CostType\" Name=\"Name\" />\r\n" +
                    "</QueryDef>"
                ;
            }

            // The text boxes are loaded from reportDef here and copied back only in OnClosing or
            // OnEditQuery.
            this.edtQuery.Text = this.reportDef.Query;
            this.edtInstructions.Text = this.reportDef.QueryInstructions;
            this.edtMaxRecCount.Text = this.reportDef.MaxSeriesCount.ToString();

            // Must run before SetControlsStateByChartType, which casts
            // businessChartGrid.SelectedObject to the descriptor that this call creates.
            this.InitializeGraphicDefinitionPageControls();
            this.SetControlsStateByChartType(this.reportDef.BusinessGraphicType);
        }

        private void OnEditQuery(object sender, EventArgs e)
        {
            var queryString = this.edtQuery.Text.Trim();
            // The typed text is stored even if the builder is cancelled later, because EditQuery
            // returns "" on cancel and nothing else updates reportDef here.
            this.reportDef.Query = queryString;

            string newQuery = this.EditQuery(queryString);
            if (newQuery != "")
            {
                this.reportDef.Query = newQuery;
                // Any non-empty result clears the columns, which blocks the chart page and OK
                // until the data source is checked again. A non-AQL text or a failed edit is also
                // returned non-empty, so it clears the columns too.
                this.reportDef.ColumnsDef.Clear();
                this.edtQuery.Text = newQuery;
            }
        }

        /// <summary>
        /// Edits query.
        /// </summary>
        /// <param name="anSql">Query string</param>
        /// <returns>Modified query string.</returns>
        private string EditQuery(string anSql)
        {
            // Returns "" when the user cancels, which the caller treats as "keep the current
            // query". It returns the input unchanged when the text is not AQL or when an error
            // occurs.
            try
            {
                AlfaSqlQuery query;
                DialogResult dialogResult;

                if (anSql == "")
                {
                    // After requesting the search root class AlfaObjSelectComboDlg dialog will be opened 
                    // anSql might be empty if the Briritor query builder is opened for the first time
                    anSql = "BRIRITOR_QUERY_500 FIND ";

                    // The class list offered as search root is every subclass of SEMANTICCLASS
                    // except that class itself.
                    AlfaStrArray classNames1 = ms.GetAllSubClassesNames("SEMANTICCLASS");
                    classNames1.Remove("SEMANTICCLASS");
                    if (ms.ExpandManager.IsExpand)
                    {
                        // Iterates backwards so RemoveAt does not shift the indices still to be
                        // visited; classes that are unknown or hidden are dropped.
                        for (int i = classNames1.Count - 1; i >= 0; i--)
                        {
                            AlfaClass databaseClass = AlfaRunTimeEnv.ModelSource.FindClassByName(classNames1[i]);
                            if (databaseClass == null || databaseClass.Visibility == Visibility.Hidden)
                            {
                                classNames1.RemoveAt(i);
                            }
                        }
                    }
                    classNames1.Sort();

                    var itemSelectDialog = new AlfaObjSelectComboDlg();
                    itemSelectDialog.Items = classNames1;
                    itemSelectDialog.SelectionMode = SelectionMode.One;

                    itemSelectDialog.ShowDialog(this);
                    itemSelectDialog.Dispose();
                    // Exactly one class must be chosen. For example, selecting "Application"
                    // yields "BRIRITOR_QUERY_500 FIND Application".
                    if (itemSelectDialog.DialogResult == DialogResult.Cancel || itemSelectDialog.Selection.Count != 1)
                    {
                        return "";
                    }

                    anSql += itemSelectDialog.Selection[0].ToString();
                }

                if (anSql == "")
                {
                    return "";
                }

                // Native SQL cannot be opened in the builder. A warning is shown and the text is
                // returned as is.
                if (!AlfaSqlParser.IsAQL(anSql))
                {
                    AlfaGui.ShowWarning(SolTr.Translate("Only AQL statements can be opened in the Briritor Query Builder."));
                    return anSql;
                }

                query = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
                query.AutoDSInfo = false;
                // Called before the header rewrite below and before the builder opens.
                query.RescanSearchRootClass();

                // A standard query is reparsed with an BRIRITOR_QUERY_400 header replaced by
                // BRIRITOR_QUERY_500. Text with any other header is reparsed unchanged.
                if (query is AlfaSqlQuery_Std)
                {
                    // The rewritten text is parsed again, so the builder works on a query object
                    // created from the 500 header.
                    anSql = anSql.Replace("BRIRITOR_QUERY_400", "BRIRITOR_QUERY_500");
                    query = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
                }

                var queryBuilderDialog = new AlfaSqlBuilderExDlg(ms, query);
                dialogResult = queryBuilderDialog.ShowDialog();
                queryBuilderDialog.Dispose();

                // On OK the text is regenerated from the query object the builder edited.
                // AutoDSInfo is reset to false again before GetBriritorText.
                if (dialogResult == DialogResult.OK)
                {
                    query.AutoDSInfo = false;
                    string newStatement = query.GetBriritorText();
                    return newStatement;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                // Errors are shown to the user instead of propagating out of the click handler.
                AlfaGui.ShowError(this, e);
                return anSql;
            }
        }

        private void OnClickCheckDataSource(object sender, EventArgs e)
        {
            // The page controls are rebuilt even when the query failed. In that case ColumnsDef is
            // empty, so the lists end up empty.
            this.CreateDataSource();
            this.InitializeGraphicDefinitionPageControls();
        }
        /// <summary>
        /// Rebuilds the chart definition page from reportDef.ColumnsDef: the series and X lists,
        /// the chart grid descriptor and the chart type combo.
        /// </summary>
        private void InitializeGraphicDefinitionPageControls()
        {
            // Lists every eligible column and ticks those found in the stored selection; stored
            // columns that are no longer eligible are silently dropped.
            void initComboItems(CheckedListBox.ObjectCollection anItemsCollection, ICollection<string> aSelectedItems, IList<string> aSourceItems)
            {
                anItemsCollection.Clear();
                foreach(string eligibleCol in aSourceItems)
                {
                    anItemsCollection.Add(eligibleCol, aSelectedItems.Contains(eligibleCol));
                }
            }

            BusinessChartReportDef.EligibleColumnsCollections eligibleColumns = new BusinessChartReportDef.EligibleColumnsCollections();
            eligibleColumns.Initialize(this.reportDef.ColumnsDef);
            // Kept in a field because SetControlsStateByChartType needs it later for the waterfall
            // descriptor.
            this.sumColumns = eligibleColumns.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Sum);

            // Stored selections are '|'-joined names. "Year|Name" splits into {"Year","Name"},
            // while an empty string splits into {""} and ticks nothing unless a column has an
            // empty name.
            initComboItems(this.cbxlSerieCols.Items, this.reportDef.SerieColumns.Split('|'), eligibleColumns.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Series));
            initComboItems(this.cbxlXCols.Items, this.reportDef.XColumns.Split('|'), eligibleColumns.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.X));

            // Cleared first so the grid releases the old descriptor before a new one built on the
            // current eligible columns is assigned.
            this.businessChartGrid.SelectedObject = null;
            BusinessChartReportDescriptor obj = new BusinessChartReportDescriptor(this.businessChartGrid, this.reportDef, eligibleColumns);
            this.businessChartGrid.SelectedObject = obj;
            this.businessChartGrid.SuspendLayout();

            ComboBox.ObjectCollection comboItems = this.cmbChartType.Items;
            comboItems.Clear();
            foreach (string enabledType in BusinessChartReportDef.EnabledBusinessChartTypes)
            { comboItems.Add(enabledType); }
            // Setting the selection can raise SelectedValueChanged and with it OnChartTypeChanged;
            // the combo shows only the enabled chart types.
            this.cmbChartType.SelectedItem = this.reportDef.BusinessGraphicType.ToString();

            this.businessChartGrid.PropertySort = PropertySort.Categorized;
            this.businessChartGrid.ResumeLayout();

            // Called again here so the visibility and additional-attribute descriptor match the
            // new chart grid descriptor.
            this.SetControlsStateByChartType(this.reportDef.BusinessGraphicType);
        }

        /// <summary>
        /// Executes the query and shows its result in the grid.
        /// </summary>
        private void CreateDataSource()
        {
            // Grid, data set and columns are cleared before execution, so a failing query leaves
            // ColumnsDef empty instead of stale.
            this.grid.DataSet = null;
            this.dataSource = null;

            this.reportDef.ColumnsDef.Clear();
            try
            {
                string anSql = this.edtQuery.Text;
                string anInstructions = this.edtInstructions.Text;
                this.dataSource = this.ExecuteQuery(anSql, anInstructions);
                this.edtErrors.Text = SolTr.Translate("Data source has been evaluated without errors.");
                // ColumnsDef is filled only after execution succeeds; this is what unlocks the
                // chart page and OK.
                this.reportDef.ColumnsDef.Initialize(this.dataSource, null);

                // Init stays true while the layout is built from the new data set and is reset
                // afterwards.
                grid.Init = true;
                grid.DataSet = this.dataSource;
                grid.CreateGridLayout();
                grid.Init = false;

                grid.Refresh();
            }
            catch (Exception e)
            {
                // The stack trace is shown with the message in the error box; nothing is rethrown.
                this.edtErrors.Text = e.Message + System.Environment.NewLine + e.StackTrace;
            }
        }
        /// <summary>
        /// Chooses the execution path by whether the text is AQL. Only the native path uses the
        /// instructions.
        /// </summary>
        private AlfaDataSet ExecuteQuery(string anSql, string anInstructions)
        {
            if (AlfaSqlParser.IsAQL(anSql))
            {
                return this.ExecuteBriritorQuery(anSql);
            }
            else
            {
                return this.ExecuteNativeQuery(anSql, anInstructions);
            }
        }
        private AlfaDataSet ExecuteBriritorQuery(string anSql)
        {
            // Parameters are filled with empty references, since no concrete object is available
            // in the designer.
            anSql = AlfaSql.GetParametrizedSql(this.ms, anSql, AlfaReference.Empty, AlfaReference.Empty, null);
            AlfaSqlQuery sqlQuery = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);

            if (sqlQuery == null || sqlQuery.SearchRoot == null)
            {
                throw new AlfaSolutionException(Tr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
            }

            AlfaClass alfaClass = null;
            // A standard query names its class directly. Otherwise the search root name is an
            // alias, for example "APP", which ClassAliasList maps to "Application" in the default
            // query.
            if (sqlQuery.IsStandardQuery)
            {
                alfaClass = this.ms.FindClassByName(sqlQuery.SearchRoot.Name);
            }
            else
            {
                alfaClass = this.ms.FindClassByName((string)sqlQuery.ClassAliasList[sqlQuery.SearchRoot.Name]);
            }

            if (alfaClass == null)
            {
                throw new AlfaSolutionException(String.Format(Tr.Translate("Class {0} has not been found."), sqlQuery.SearchRoot.Name));
            }

            sqlQuery.PrepareSearchRoot(alfaClass);
            // Skip the curren mandate filtering by caused the PAEA and the share responsibility mapped attributes
            sqlQuery.Mandates = this.ms.Context.UserMandateMask;
            // Set max record count for the query
            sqlQuery.MaxRecCount = 100;

            AlfaQueryParamArray qpArray = new AlfaQueryParamArray();
            qpArray = sqlQuery.GetParameters();
            
            // For each query parameter, every parameter name's items are removed, so the preview
            // runs without conditions that need runtime values.
            for (int i = 0; i < qpArray.Count; i++)
            {
                AlfaQueryParam qp = qpArray[i];
                for (int j = 0; j < qp.Parameters.Count; j++)
                {
                    string qparam = (string)qp.Parameters[j];
                    sqlQuery.RemoveItemsByParameter(qparam);
                }
            }
            
            sqlQuery.AutoDSInfo = false;
            AlfaDataSet dataSet = this.ms.GetDataSet(sqlQuery);
            // If the data set came back without column info, one is built per column in index
            // order, so ColumnsDef.Initialize has columns to read.
            if (dataSet.Info == null)
            {
                dataSet.Info = new AlfaDataSetInfo();
                for (int i = 0; i < dataSet.Columns.Count; i++)
                {
                    dataSet.Info.CreateColInfo(dataSet.Columns[i], i);
                }
            }

            return dataSet;
        }
        /// <summary>
        /// The native statement must return the object reference as its first column.
        /// </summary>
        private AlfaDataSet ExecuteNativeQuery(string anSql, string anInstructions)
        {
            AlfaNativeSql nativeSqlOld = new AlfaNativeSql(anSql, anInstructions);

            NativeSqlParser nativeSqlParser = new NativeSqlParser(ms);
            nativeSqlParser.Parse(anSql, false);
            NativeSqlParamArray @params = nativeSqlParser.GetParams();
            // Variables are resolved with empty references, the same as the AQL path.
            nativeSqlParser.SetVars(nativeSqlOld, @params, AlfaReference.Empty, AlfaReference.Empty);
            anSql = nativeSqlOld.Statement;

            // -1 passes no row limit to the native call.
            AlfaDataSet dataSet = this.ms.GetDataSetSql(nativeSqlOld, -1);

            if (dataSet.Columns.Count >= 1)
            {
                // Each row's reference is taken from its first value and that column is then
                // dropped. Columns [ref, Name, Value] become rows keyed by ref with columns Name
                // and Value. A result with no columns is left untouched.
                for (int i = 0; i < dataSet.Count; i++)
                {
                    dataSet[i].Reference = new AlfaReference(dataSet[i][0].ToString());
                }
                dataSet.RemoveColumn(0);
            }

            // Builds column info for the remaining columns only, after the reference column has
            // been removed.
            dataSet.CreateDefaultInfo();

            return dataSet;
        }
        #region Form events

        /// <summary>
        /// Runs only for OK; Cancel closes without touching the control's XML. Each failure sets
        /// e.Cancel, which keeps the dialog open for correction.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                this.reportDef.Query = this.edtQuery.Text;
                this.reportDef.QueryInstructions = this.edtInstructions.Text;

                // An unchecked or failed data source blocks saving, because the column lists
                // depend on ColumnsDef.
                if (this.reportDef.ColumnsDef.IsEmpty)
                {
                    AlfaGui.ShowError(SolTr.Translate("Data Set is not defined or not checked.")); 
                    e.Cancel = true;
                    return;
                }

                // Must precede Check so that validation sees the current combo, list and count
                // values instead of the stored ones.
                this.CollectChartDefinitionData();

                try
                {
                    this.reportDef.Check(this.ms.Context);
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(ex.Message);
                    e.Cancel = true;
                    return;
                }

                // XML is written only when OnLoad found a BusinessGraphics control.
                if (this.controlDef != null)
                    this.controlDef.XmlDef = this.reportDef.GetDefAsString();
            }
        }
        /// <summary>
        /// Copies the chart page widgets into reportDef, then normalises the dimensions.
        /// </summary>
        private void CollectChartDefinitionData()
        {
            string collectChecked(CheckedListBox aListBox)
            {
                // Checked items are joined with '|'. Ticking "Year" and "Name" gives "Year|Name",
                // and ticking nothing gives "".
                return String.Join("|", aListBox.CheckedItems.Cast<string>()); 
            }

            BusinessChartReportType chartType;
            // The chart type is parsed ignoring case. With no selection or an unknown name, the
            // previous type is kept.
            if(this.cmbChartType.SelectedIndex != -1 && Enum.TryParse<BusinessChartReportType>(this.cmbChartType.SelectedItem.ToString(), true, out chartType))
                this.reportDef.BusinessGraphicType = chartType;

            this.reportDef.SerieColumns = collectChecked(this.cbxlSerieCols);
            this.reportDef.XColumns = collectChecked(this.cbxlXCols);

            int maxSeriesCount;
            // Text that is not an integer leaves MaxSeriesCount unchanged; the label shows -1 as
            // unlimited.
            if(Int32.TryParse(this.edtMaxRecCount.Text, out maxSeriesCount))
                this.reportDef.MaxSeriesCount = maxSeriesCount;

            // Runs last, after the type, columns and count are all set.
            this.reportDef.NormalizeChartDimensions();
        }

        private void OnChartTypeChanged(object sender, EventArgs e)
        {
            BusinessChartReportType selectedChartType;

            // This parse is case-sensitive, unlike the one in CollectChartDefinitionData; if it
            // fails, the change is ignored.
            if (!Enum.TryParse<BusinessChartReportType>(this.cmbChartType.SelectedItem.ToString(), out selectedChartType))
                return;

            this.reportDef.BusinessGraphicType = selectedChartType;

            this.SetControlsStateByChartType(selectedChartType);
        }

        /// <summary>
        /// Requires businessChartGrid.SelectedObject to already hold a chart descriptor. It then
        /// picks the additional-attributes descriptor for aType.
        /// </summary>
        private void SetControlsStateByChartType(BusinessChartReportType aType)
        {
            // Update Business Chart attribute list regarding visible values of some of the attrs
            BusinessChartReportDescriptor grphReportObj = (BusinessChartReportDescriptor)this.businessChartGrid.SelectedObject;
            grphReportObj.SetMembersVisibility();
            this.businessChartGrid.Refresh();

            // Cleared first, so a type without a case below leaves the Additional Attributes page
            // empty.
            this.propGrid.SelectedObject = null;
            switch (aType)
            {
                case BusinessChartReportType.MultiLevelPieChart:
                    {
                        MultilevelPiechartDescriptor obj = new MultilevelPiechartDescriptor(this.propGrid, this.reportDef);
                        this.propGrid.SelectedObject = obj;
                        break;
                    }
                case BusinessChartReportType.WaterFallChart:
                    {
                        var obj = new WaterfallchartDescriptor(this.propGrid, this.reportDef, this.sumColumns);
                        this.propGrid.SelectedObject = obj;
                        break;
                    }
                // Both stacked bar variants share one Y-axis min/max descriptor; the next groups
                // likewise share one descriptor each.
                case BusinessChartReportType.StackedBar:
                case BusinessChartReportType.StackedBarVertical:
                    {
                        var obj = new YAxisMinMaxValueDescriptor(this.propGrid, this.reportDef);
                        this.propGrid.SelectedObject = obj;
                        break;
                    }
                case BusinessChartReportType.AreaChart:
                case BusinessChartReportType.BarChart:
                case BusinessChartReportType.LineChart:
                case BusinessChartReportType.ScatterChart:
                    {
                        var obj = new AxesAndPlotAppearanceDescriptor(this.propGrid, this.reportDef);
                        this.propGrid.SelectedObject = obj;
                        break;
                    }
                case BusinessChartReportType.PieChart:
                case BusinessChartReportType.DoughnutChart:
                    {
                        var obj = new PieChartDescriptor(this.propGrid, this.reportDef);
                        this.propGrid.SelectedObject = obj;
                        break;
                    }
                case BusinessChartReportType.CombinationChart:
                    {
                        var obj = new CombinationChartPropsDescriptor(this.propGrid, this.reportDef);
                        this.propGrid.SelectedObject = obj;
                        break;
                    }
                case BusinessChartReportType.SunburstDiagram:
                    {
                        var obj = new SunburstChartDescriptor(this.propGrid, this.reportDef);
                        this.propGrid.SelectedObject = obj;
                        break;
                    }
                case BusinessChartReportType.ShadedScatter:
                    {
                        var obj = new ScatterChartAdditionalAttibutesDescriptor(this.propGrid, this.reportDef);
                        this.propGrid.SelectedObject = obj;
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion

        #region Wizard Page events
        /// <summary>
        /// Only the chart definition page is guarded. Both checks run, so an empty query can show
        /// two messages before the switch is cancelled.
        /// </summary>
        private void OnSelectingTabPage(object sender, TabControlCancelEventArgs e)
        {
            if (e.TabPage.Name != "pageBGDefinition")
                return;

            if(this.reportDef.Query.IsEmptyOrNull())
            {
                e.Cancel = true;
                AlfaGui.ShowInfo(SolTr.Translate("Please define a query before accessing this page."));
            }
            // ColumnsDef is empty until Check Data Source succeeds, and any new query from the
            // builder empties it again.
            if(this.reportDef.ColumnsDef.IsEmpty)
            {
                e.Cancel = true;
                AlfaGui.ShowInfo(SolTr.Translate("Please check the data source to reveal query result columns."));
            }
        }
        #endregion

        #region Private methods
        protected override void Dispose(bool disposing)
        {
            // components holds the designer components; the base form is disposed in both cases.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// Builds the four tab pages and the button panel. It also wires Load, FormClosing, tab
        /// Selecting, the query builder and check buttons, and the chart type combo. The OK and
        /// Cancel buttons set DialogResult, which OnClosing tests.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnPanel = new System.Windows.Forms.Panel();
            this.btnCancel = new BellaTra.AlfaButtonControl();
            this.btnOk = new BellaTra.AlfaButtonControl();
            this.pageBGDefinition = new System.Windows.Forms.TabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.businessChartGrid = new BellaTra.AlfaPropertyGrid();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cmbChartType = new System.Windows.Forms.ComboBox();
            this.cbxlSerieCols = new System.Windows.Forms.CheckedListBox();
            this.labChartType = new System.Windows.Forms.Label();
            this.labSerieCol = new System.Windows.Forms.Label();
            this.cbxlXCols = new System.Windows.Forms.CheckedListBox();
            this.labXValue = new System.Windows.Forms.Label();
            this.pageQueryDefinition = new System.Windows.Forms.TabPage();
            this.labUnlimited = new System.Windows.Forms.Label();
            this.edtMaxRecCount = new System.Windows.Forms.TextBox();
            this.labMaxRecords = new System.Windows.Forms.Label();
            this.edtInstructions = new System.Windows.Forms.TextBox();
            this.edtQuery = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnEditQuery = new System.Windows.Forms.Button();
            this.labQuery = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.pageDataSourceResult = new System.Windows.Forms.TabPage();
            this.gridPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnCheckDataSource = new System.Windows.Forms.Button();
            this.edtErrors = new System.Windows.Forms.TextBox();
            this.labCaption = new System.Windows.Forms.Label();
            this.pageAddAttributes = new System.Windows.Forms.TabPage();
            this.propGrid = new BellaTra.AlfaPropertyGrid();
            this.btnPanel.SuspendLayout();
            this.pageBGDefinition.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pageQueryDefinition.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.pageDataSourceResult.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pageAddAttributes.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnPanel
            // 
            this.btnPanel.Controls.Add(this.btnCancel);
            this.btnPanel.Controls.Add(this.btnOk);
            this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnPanel.Location = new System.Drawing.Point(0, 608);
            this.btnPanel.Name = "btnPanel";
            this.btnPanel.Size = new System.Drawing.Size(891, 57);
            this.btnPanel.TabIndex = 2;
            // 
            // btnCancel
            // 
            this.btnCancel.Active = false;
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.DrawPictureFrame = true;
            this.btnCancel.DropDownList = null;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F);
            this.btnCancel.Location = new System.Drawing.Point(799, 20);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Picture = null;
            this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Right;
            this.btnCancel.PushButton = false;
            this.btnCancel.Size = new System.Drawing.Size(80, 25);
            this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnCancel.UserData = null;
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // btnOk
            // 
            this.btnOk.Active = false;
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.DrawPictureFrame = true;
            this.btnOk.DropDownList = null;
            this.btnOk.FlatAppearance.BorderSize = 0;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F);
            this.btnOk.Location = new System.Drawing.Point(714, 20);
            this.btnOk.Name = "btnOk";
            this.btnOk.Picture = null;
            this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Right;
            this.btnOk.PushButton = false;
            this.btnOk.Size = new System.Drawing.Size(80, 25);
            this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnOk.UserData = null;
            this.btnOk.UseVisualStyleBackColor = false;
            // 
            // pageBGDefinition
            // 
            this.pageBGDefinition.BackColor = System.Drawing.SystemColors.Control;
            this.pageBGDefinition.Controls.Add(this.panel3);
            this.pageBGDefinition.Controls.Add(this.panel2);
            this.pageBGDefinition.Location = new System.Drawing.Point(4, 22);
            this.pageBGDefinition.Name = "pageBGDefinition";
            this.pageBGDefinition.Padding = new System.Windows.Forms.Padding(3);
            this.pageBGDefinition.Size = new System.Drawing.Size(883, 582);
            this.pageBGDefinition.TabIndex = 1;
            this.pageBGDefinition.Text = "Business Graphic Definition";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.businessChartGrid);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(289, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(591, 576);
            this.panel3.TabIndex = 9;
            // 
            // businessChartGrid
            // 
            this.businessChartGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.businessChartGrid.Location = new System.Drawing.Point(0, 0);
            this.businessChartGrid.ModelSource = null;
            this.businessChartGrid.Name = "businessChartGrid";
            this.businessChartGrid.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.businessChartGrid.Size = new System.Drawing.Size(591, 576);
            this.businessChartGrid.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cmbChartType);
            this.panel2.Controls.Add(this.cbxlSerieCols);
            this.panel2.Controls.Add(this.labChartType);
            this.panel2.Controls.Add(this.labSerieCol);
            this.panel2.Controls.Add(this.cbxlXCols);
            this.panel2.Controls.Add(this.labXValue);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(286, 576);
            this.panel2.TabIndex = 8;
            // 
            // cmbChartType
            // 
            this.cmbChartType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbChartType.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbChartType.FormattingEnabled = true;
            this.cmbChartType.Location = new System.Drawing.Point(3, 31);
            this.cmbChartType.Name = "cmbChartType";
            this.cmbChartType.Size = new System.Drawing.Size(238, 21);
            this.cmbChartType.TabIndex = 1;
            this.cmbChartType.SelectedValueChanged += OnChartTypeChanged;
            // 
            // cbxlSerieCols
            // 
            this.cbxlSerieCols.CheckOnClick = true;
            this.cbxlSerieCols.FormattingEnabled = true;
            this.cbxlSerieCols.Location = new System.Drawing.Point(3, 81);
            this.cbxlSerieCols.Name = "cbxlSerieCols";
            this.cbxlSerieCols.Size = new System.Drawing.Size(260, 124);
            this.cbxlSerieCols.TabIndex = 5;
            // 
            // labChartType
            // 
            this.labChartType.AutoSize = true;
            this.labChartType.Location = new System.Drawing.Point(3, 15);
            this.labChartType.Name = "labChartType";
            this.labChartType.Size = new System.Drawing.Size(104, 13);
            this.labChartType.TabIndex = 0;
            this.labChartType.Text = "Business Chart Type";
            // 
            // labSerieCol
            // 
            this.labSerieCol.AutoSize = true;
            this.labSerieCol.Location = new System.Drawing.Point(3, 65);
            this.labSerieCol.Name = "labSerieCol";
            this.labSerieCol.Size = new System.Drawing.Size(85, 13);
            this.labSerieCol.TabIndex = 4;
            this.labSerieCol.Text = "Series Attributes";
            // 
            // cbxlXCols
            // 
            this.cbxlXCols.CheckOnClick = true;
            this.cbxlXCols.FormattingEnabled = true;
            this.cbxlXCols.Location = new System.Drawing.Point(3, 243);
            this.cbxlXCols.Name = "cbxlXCols";
            this.cbxlXCols.Size = new System.Drawing.Size(260, 124);
            this.cbxlXCols.TabIndex = 7;
            // 
            // labXValue
            // 
            this.labXValue.AutoSize = true;
            this.labXValue.Location = new System.Drawing.Point(3, 227);
            this.labXValue.Name = "labXValue";
            this.labXValue.Size = new System.Drawing.Size(93, 13);
            this.labXValue.TabIndex = 6;
            this.labXValue.Text = "X-Axis Attributes";
            // 
            // pageQueryDefinition
            // 
            this.pageQueryDefinition.BackColor = System.Drawing.SystemColors.Control;
            this.pageQueryDefinition.Controls.Add(this.labUnlimited);
            this.pageQueryDefinition.Controls.Add(this.edtMaxRecCount);
            this.pageQueryDefinition.Controls.Add(this.labMaxRecords);
            this.pageQueryDefinition.Controls.Add(this.edtInstructions);
            this.pageQueryDefinition.Controls.Add(this.edtQuery);
            this.pageQueryDefinition.Controls.Add(this.label3);
            this.pageQueryDefinition.Controls.Add(this.btnEditQuery);
            this.pageQueryDefinition.Controls.Add(this.labQuery);
            this.pageQueryDefinition.Location = new System.Drawing.Point(4, 22);
            this.pageQueryDefinition.Name = "pageQueryDefinition";
            this.pageQueryDefinition.Padding = new System.Windows.Forms.Padding(3);
            this.pageQueryDefinition.Size = new System.Drawing.Size(883, 582);
            this.pageQueryDefinition.TabIndex = 0;
            this.pageQueryDefinition.Text = "Data Source Definition";
            // 
            // labUnlimited
            // 
            this.labUnlimited.AutoSize = true;
            this.labUnlimited.Location = new System.Drawing.Point(238, 552);
            this.labUnlimited.Name = "labUnlimited";
            this.labUnlimited.Size = new System.Drawing.Size(66, 13);
            this.labUnlimited.TabIndex = 12;
            this.labUnlimited.Text = "(-1 unlimited)";
            // 
            // edtMaxRecCount
            // 
            this.edtMaxRecCount.Location = new System.Drawing.Point(132, 551);
            this.edtMaxRecCount.Name = "edtMaxRecCount";
            this.edtMaxRecCount.Size = new System.Drawing.Size(100, 20);
            this.edtMaxRecCount.TabIndex = 11;
            // 
            // labMaxRecords
            // 
            this.labMaxRecords.AutoSize = true;
            this.labMaxRecords.Location = new System.Drawing.Point(14, 552);
            this.labMaxRecords.Name = "labMaxRecords";
            this.labMaxRecords.Size = new System.Drawing.Size(93, 13);
            this.labMaxRecords.TabIndex = 10;
            this.labMaxRecords.Text = "Max. Series Count";
            // 
            // edtInstructions
            // 
            this.edtInstructions.AcceptsReturn = true;
            this.edtInstructions.AcceptsTab = true;
            this.edtInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtInstructions.Location = new System.Drawing.Point(8, 369);
            this.edtInstructions.Multiline = true;
            this.edtInstructions.Name = "edtInstructions";
            this.edtInstructions.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.edtInstructions.Size = new System.Drawing.Size(835, 172);
            this.edtInstructions.TabIndex = 9;
            // 
            // edtQuery
            // 
            this.edtQuery.AcceptsReturn = true;
            this.edtQuery.AcceptsTab = true;
            this.edtQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtQuery.Location = new System.Drawing.Point(8, 29);
            this.edtQuery.Multiline = true;
            this.edtQuery.Name = "edtQuery";
            this.edtQuery.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.edtQuery.Size = new System.Drawing.Size(835, 303);
            this.edtQuery.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 353);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(191, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Query Instructions (for native SQL only)";
            // 
            // btnEditQuery
            // 
            this.btnEditQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEditQuery.Location = new System.Drawing.Point(849, 29);
            this.btnEditQuery.Name = "btnEditQuery";
            this.btnEditQuery.Size = new System.Drawing.Size(26, 23);
            this.btnEditQuery.TabIndex = 7;
            this.btnEditQuery.Text = "...";
            this.btnEditQuery.UseVisualStyleBackColor = true;
            this.btnEditQuery.Click += OnEditQuery;
            // 
            // labQuery
            // 
            this.labQuery.AutoSize = true;
            this.labQuery.Location = new System.Drawing.Point(8, 13);
            this.labQuery.Name = "labQuery";
            this.labQuery.Size = new System.Drawing.Size(113, 13);
            this.labQuery.TabIndex = 6;
            this.labQuery.Text = "Query for Data Source";
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.pageQueryDefinition);
            this.tabControl.Controls.Add(this.pageDataSourceResult);
            this.tabControl.Controls.Add(this.pageBGDefinition);
            this.tabControl.Controls.Add(this.pageAddAttributes);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(891, 608);
            this.tabControl.TabIndex = 0;
            this.tabControl.Selecting += OnSelectingTabPage;
            // 
            // pageDataSourceResult
            // 
            this.pageDataSourceResult.Controls.Add(this.gridPanel);
            this.pageDataSourceResult.Controls.Add(this.panel1);
            this.pageDataSourceResult.Location = new System.Drawing.Point(4, 22);
            this.pageDataSourceResult.Name = "pageDataSourceResult";
            this.pageDataSourceResult.Padding = new System.Windows.Forms.Padding(3);
            this.pageDataSourceResult.Size = new System.Drawing.Size(883, 582);
            this.pageDataSourceResult.TabIndex = 2;
            this.pageDataSourceResult.Text = "Data Source Result";
            this.pageDataSourceResult.UseVisualStyleBackColor = true;
            // 
            // gridPanel
            // 
            this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel.Location = new System.Drawing.Point(3, 236);
            this.gridPanel.Name = "gridPanel";
            this.gridPanel.Size = new System.Drawing.Size(877, 343);
            this.gridPanel.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnCheckDataSource);
            this.panel1.Controls.Add(this.edtErrors);
            this.panel1.Controls.Add(this.labCaption);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(877, 233);
            this.panel1.TabIndex = 0;
            // 
            // btnCheckDataSource
            // 
            this.btnCheckDataSource.Location = new System.Drawing.Point(672, 9);
            this.btnCheckDataSource.Name = "btnCheckDataSource";
            this.btnCheckDataSource.Size = new System.Drawing.Size(129, 54);
            this.btnCheckDataSource.TabIndex = 5;
            this.btnCheckDataSource.Text = "Check Data Source";
            this.btnCheckDataSource.UseVisualStyleBackColor = true;
            this.btnCheckDataSource.Click += OnClickCheckDataSource;
            // 
            // edtErrors
            // 
            this.edtErrors.Location = new System.Drawing.Point(5, 95);
            this.edtErrors.Multiline = true;
            this.edtErrors.Name = "edtErrors";
            this.edtErrors.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.edtErrors.Size = new System.Drawing.Size(793, 113);
            this.edtErrors.TabIndex = 6;
            // 
            // labCaption
            // 
            this.labCaption.Location = new System.Drawing.Point(5, 9);
            this.labCaption.Name = "labCaption";
            this.labCaption.Size = new System.Drawing.Size(659, 83);
            this.labCaption.TabIndex = 4;
            // 
            // pageAddAttributes
            // 
            this.pageAddAttributes.BackColor = System.Drawing.SystemColors.Control;
            this.pageAddAttributes.Controls.Add(this.propGrid);
            this.pageAddAttributes.Location = new System.Drawing.Point(4, 22);
            this.pageAddAttributes.Name = "pageAddAttributes";
            this.pageAddAttributes.Padding = new System.Windows.Forms.Padding(3);
            this.pageAddAttributes.Size = new System.Drawing.Size(883, 582);
            this.pageAddAttributes.TabIndex = 2;
            this.pageAddAttributes.Text = "Additional Attributes";
            // 
            // propGrid
            // 
            this.propGrid.CategoryForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGrid.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propGrid.Location = new System.Drawing.Point(3, 3);
            this.propGrid.ModelSource = null;
            this.propGrid.Name = "propGrid";
            this.propGrid.Size = new System.Drawing.Size(877, 576);
            this.propGrid.TabIndex = 1;
            // 
            // BusinessChart_ReportDesigner
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(891, 665);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.btnPanel);
            this.Name = "BusinessChart_ReportDesigner";
            this.Text = "Business Chart Report Assistant";
            this.FormClosing += OnClosing;
            this.Load += OnLoad;
            this.btnPanel.ResumeLayout(false);
            this.pageBGDefinition.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.pageQueryDefinition.ResumeLayout(false);
            this.pageQueryDefinition.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.pageDataSourceResult.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pageAddAttributes.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
