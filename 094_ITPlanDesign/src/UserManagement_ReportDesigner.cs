/*
 * Implements a modal designer for a user management report, which edits and test-runs the query
 * behind the report's Presentation/DataSet control. Start checks that the report's view holds such
 * a control and then shows the dialog. OnLoad reads that control's XML definition into reportDef,
 * or seeds a default query, and fills the query and instructions boxes. The user can edit the
 * query in the query builder and preview its result in the grid. On closing with OK, OnClosing
 * writes the text back into reportDef and serializes it into the control definition.
 */
using QuanoLix;
using AlfaCore;
using BellaTra;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ITPlanDesign
{
    public class UserManagement_ReportDesigner : ReportDesignerBase
    {
        /// <summary>
        /// Last dataset produced by the Check Data Source button. It is reset to null before each
        /// run, so it stays null after a failed run.
        /// </summary>
        AlfaDataSet dataSource;

        /// <summary>
        /// Working copy of the definition. OnLoad fills it from the control's XmlDef (or the
        /// default query), OnEditQuery updates its query, and OnClosing turns it back into XML.
        /// </summary>
        private UserManagementReportDef reportDef = new UserManagementReportDef();

        /// <summary>
        /// Built in OnLoad rather than in InitializeComponent, and docked into gridPanel there.
        /// </summary>
        private AlfaGrid grid;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel btnPanel;
        private AlfaButtonControl btnCancel;
        private AlfaButtonControl btnOk;
        private TabPage tabPage1;
        private TextBox edtInstructions;
        private TextBox edtQuery;
        private Label label3;
        private Button btnEditQuery;
        private Label labQuery;
        private TabControl tabControl;
        private TabPage pageDataSourceResult;
        private Panel gridPanel;
        private Panel panel1;
        private Button btnCheckDataSource;
        private TextBox edtErrors;
        private Label labCaption;

        public UserManagement_ReportDesigner()
        {
            InitializeComponent();
            InitBase(null, null);
        }

        /// <summary>
        /// aMS and aReport go only to the base constructor. The other methods reach the model and
        /// report through the inherited ms and alfaReport.
        /// </summary>
        public UserManagement_ReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
            : base(aMS, aReport)
        {
            InitializeComponent();
            InitBase(null, null);
        }

        /// <summary>
        /// Returns false only when the dialog ends with Cancel; any other result counts as
        /// accepted. Throws before showing anything if the report has no view, or if the view lacks
        /// a control of type Presentation with subtype DataSet.
        /// </summary>
        public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
        {
            if (aReport.View == "")
            {
                throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
            }

            AlfaViewDef viewDef = aReport.ViewDef;
            AlfaControlDef controlDef = null;

            if (viewDef != null)
            {
                AlfaControlDefArray ctrlDefs = viewDef.GetAllControls();

                // The first matching control wins. OnLoad repeats the same search, so both always
                // find the same control.
                for (int i = 0; i < ctrlDefs.Count; i++)
                {
                    AlfaControlDef ctrlDef = ctrlDefs[i];

                    if (ctrlDef.Type.Equals("Presentation") && ctrlDef.SubType.Equals("DataSet"))
                    {
                        controlDef = ctrlDef;
                        break;
                    }
                }
            }

            if (controlDef == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Control with type Presentation and subtype DataSet has not been found in the view."));
            }

            UserManagement_ReportDesigner dlg = new UserManagement_ReportDesigner(ms, aReport);
            DialogResult dr = dlg.ShowDialog(aParent);
            dlg.Dispose();

            if (dr == DialogResult.Cancel)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The caption text is built here, not in the designer, so each sentence passes through
        /// SolTr.Translate at run time.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            labCaption.Text = SolTr.Translate("The data source must be properly defined to create the user management grid definition.") + "\r\n" +
                              SolTr.Translate("Click the Check Data Source button to validate the correctness of the data source based on the query defined in the Data Source Definition tab.") + "\r\n" +
                              SolTr.Translate("Errors in the query are listed below.");

            grid = new AlfaGrid();

            grid.Dock = DockStyle.Fill;
            gridPanel.Controls.Add(grid);

            AlfaViewDef viewDef = alfaReport.ViewDef;

            // If the report has no view yet, a custom report view is created. Start, however,
            // already refuses reports whose View is empty.
            if (viewDef == null)
            {
                viewDef =
                    alfaReport.CreateCustomReportView(ms);
            }

            string xmlDef = "";

            if (viewDef != null)
            {
                AlfaControlDefArray ctrlDefs = viewDef.GetAllControls();

                for (int i = 0; i < ctrlDefs.Count; i++)
                {
                    AlfaControlDef ctrlDef = ctrlDefs[i];

                    if (ctrlDef.Type.Equals("Presentation") && ctrlDef.SubType.Equals("DataSet"))
                    {
                        xmlDef = ctrlDef.XmlDef;
                        // Kept so that OnClosing can write the new definition back into this exact
                        // control.
                        this.controlDef = ctrlDef;
                        break;                                    
                    }
                }
            }

            // An empty XmlDef means the control was never configured. The default query below is
            // then used: it finds Person joined to the login detail, filters on the
            // :chkUsersNoPass, :chkOnlyDeletionRequested, :ComboBox3 and :edtSearch parameters,
            // and shows seven columns.
            if (xmlDef != "")
            {
                this.reportDef.ReadXml(xmlDef);
            }
            else
            {
                this.reportDef.Query = "BRIRITOR_QUERY_500\r\n" +
                                       "FIND\r\n" +
                                       "Person AS P\r\n" +
                                       "\tInnerJoin ALFA_USERLOGIN_DETAIL AS LD ON LD.USER = P.REFSTR\r\n" +
                                       "WHERE\r\n" +
                                       "\t\t\t( AND\r\n" +
                                       "\t\t\t\t\t\tP.IS_BRIRITOR LIKE  :chkUsersNoPass\r\n" +
                                       "\t\t\t\t\t\tP.DeletionRequested LIKE  :chkOnlyDeletionRequested\r\n" +
                                       "\t\t\t\t\t\tP.PROFILES CONTAINSOR  :ComboBox3\r\n" +
                                       "\t\t\t\t\t\t( OR\r\n" +
                                       "\t\t\t\t\t\t\t\tP.USER_NAME LIKE  :edtSearch\r\n" +
                                       "\t\t\t\t\t\t\t\tP.FirstName LIKE  :edtSearch\r\n" +
                                       "\t\t\t\t\t\t\t\tP.Name LIKE  :edtSearch\r\n" +
                                       "\t\t\t\t\t\t\t\tP.TECH_NAME LIKE  :edtSearch\r\n" +
                                       "\t\t\t\t\t\t)\r\n" +
                                       "\t\t\t)\r\n" +
                                       "QUERY_XML\r\n" +
                                       "<QueryDef>\r\n" +
                                       "   <ShowProperty Type=\"Property\" ClassName=\"Person\" ClassAlias=\"P\" Name=\"FirstName\" />\r\n" +
                                       "   <ShowProperty Type=\"Property\" ClassName=\"Person\" ClassAlias=\"P\" Name=\"Name\" />\r\n" +
                                       "   <ShowProperty Type=\"Property\" ClassName=\"Person\" ClassAlias=\"P\" Name=\"TECH_NAME\" />\r\n" +
                                       "   <ShowProperty Type=\"Property\" ClassName=\"Person\" ClassAlias=\"P\" Name=\"USER_NAME\" />\r\n" +
                                       "   <ShowProperty Type=\"Property\" ClassName=\"Person\" ClassAlias=\"P\" Name=\"EMail\" />\r\n" +
                                       "   <ShowProperty Type=\"Property\" ClassName=\"Person\" ClassAlias=\"P\" Name=\"DeletionRequested\" />\r\n" +
                                       "   <ShowProperty Type=\"Property\" ClassName=\"ALFA_USERLOGIN_DETAIL\" ClassAlias=\"LD\" Name=\"LASTLOGIN\" />\r\n" +
                                       "</QueryDef>\r\n";
            }

            this.edtQuery.Text = this.reportDef.Query;
            this.edtInstructions.Text = this.reportDef.QueryInstructions;
        }

        /// <summary>
        /// The trimmed text is stored even when the builder is cancelled. The edit box is replaced
        /// only when EditQuery returns a non-empty query.
        /// </summary>
        private void OnEditQuery(object sender, EventArgs e)
        {
            string qry = this.edtQuery.Text.Trim();

            this.reportDef.Query = qry;

            string result = EditQuery(qry);

            if (result != "")
            {
                this.reportDef.Query = result;
                this.edtQuery.Text = result;
            }
        }

        /// <summary>
        /// Returns the query produced by the builder, or "" to mean keep the current text. Non-AQL
        /// text and texts that raise an exception come back unchanged, so the caller leaves them as
        /// typed.
        /// </summary>
        private string EditQuery(string anSql)
        {
            try
            {                
                // With no query yet, the user first picks a root class from the subclasses of
                // SEMANTICCLASS, and "BRIRITOR_QUERY_500 FIND " plus that name becomes the
                // starting query.
                if (anSql == "")
                {
                    anSql = "BRIRITOR_QUERY_500 FIND ";

                    AlfaStrArray aspectList =
                        ms.GetAllSubClassesNames("SEMANTICCLASS");

                    aspectList.Remove("SEMANTICCLASS");

                    // In expand mode, the list is walked backwards so RemoveAt does not shift
                    // entries still to be checked. Only names that resolve to a class whose
                    // Visibility is Hidden are kept.
                    if (ms.ExpandManager.IsExpand)
                    {
                        for (int i = aspectList.Count - 1; i >= 0; i--)
                        {
                            AlfaClass aClass =
                                AlfaRunTimeEnv.ModelSource.FindClassByName(aspectList[i]);

                            if ((aClass == null) ||
                                (aClass.Visibility != Visibility.Hidden))
                            {
                                aspectList.RemoveAt(i);
                            }
                        }
                    }

                    aspectList.Sort();

                    AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();

                    dlg.Items = aspectList;
                    dlg.SelectionMode = SelectionMode.One;

                    dlg.ShowDialog(this);
                    dlg.Dispose();

                    // Cancelling the picker, or a selection other than exactly one class, aborts
                    // with "", so the edit box keeps its text.
                    if ((dlg.DialogResult == DialogResult.Cancel) || (dlg.Selection.Count != 1))
                    {
                        return "";
                    }

                    anSql += dlg.Selection[0].ToString();
                }

                if ((anSql == ""))
                {
                    return "";
                }

                // Plain SQL cannot be loaded into the builder, so it is returned after a warning
                // and stays in the box as it was.
                if (!AlfaSqlParser.IsAQL(anSql))
                {
                    AlfaGui.ShowWarning(SolTr.Translate("Only AQL statements can be opened in " +
                                                        "the Briritor Query Builder."));
                    return anSql;
                }
                else
                {
                    AlfaSqlQuery aQry =
                        AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);

                    aQry.AutoDSInfo = false;

                    aQry.RescanSearchRootClass();

                    // For a standard query, the version tag is raised from 400 to 500 and the text
                    // is parsed again, so the builder receives the query in the 500 form.
                    if (aQry is AlfaSqlQuery_Std)
                    {
                        anSql = anSql.Replace("BRIRITOR_QUERY_400", "BRIRITOR_QUERY_500");                        
                        aQry =
                            AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
                    }

                    AlfaSqlBuilderExDlg ssd =
                        new AlfaSqlBuilderExDlg(ms, aQry);

                    DialogResult dlgResult = ssd.ShowDialog();
                    ssd.Dispose();

                    // Only OK yields new text; the builder's AQL is regenerated from the edited
                    // query object.
                    switch (dlgResult)
                    {
                        case DialogResult.OK:
                        {
                            aQry.AutoDSInfo = false;

                            return aQry.GetBriritorText();
                        }

                        default:
                        {
                            return "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                return anSql;
            }
        }

        private void OnClickCheckDataSource(object sender, EventArgs e)
        {
            CreateDataSource();
        }

        /// <summary>
        /// The grid and dataSource are cleared first, so a failed run leaves an empty grid. Any
        /// exception from parsing or executing goes into edtErrors with its stack trace instead of
        /// a message box.
        /// </summary>
        private void CreateDataSource()
        {
            grid.DataSet = null;
            dataSource = null;

            try
            {
                string sql = edtQuery.Text;
                string instructions = this.edtInstructions.Text;

                dataSource = ExecuteQuery(sql, instructions);
                edtErrors.Text = SolTr.Translate("Data source has been evaluated without errors.");

                // Init is set around CreateGridLayout, so the layout is built from the new
                // dataset's columns before the grid is redrawn.
                grid.Init = true;
                grid.DataSet = dataSource;
                grid.CreateGridLayout();
                grid.Init = false;
                grid.Refresh();
            }
            catch (Exception ex)
            {
                edtErrors.Text = ex.Message + Environment.NewLine + ex.StackTrace;
            }
        }

        /// <summary>
        /// The choice depends only on IsAQL. The instructions text is passed on only for native
        /// SQL, matching its label on the definition tab.
        /// </summary>
        private AlfaDataSet ExecuteQuery(string anSql, string anInstructions)
        {
            if (AlfaSqlParser.IsAQL(anSql))
            {
                return ExecuteBriritorQuery(anSql);
            }
            else
            {
                return ExecuteNativeQuery(anSql, anInstructions);
            }
        }

        /// <summary>
        /// Runs an AQL query as a preview. Parameters are resolved with empty references, and the
        /// root class is found by name for a standard query or through the alias map otherwise. If
        /// no root class is found, an AlfaSolutionException naming the root is thrown.
        /// </summary>
        private AlfaDataSet ExecuteBriritorQuery(string anSql)
        {
            anSql = AlfaSql.GetParametrizedSql(this.ms, anSql, AlfaReference.Empty, AlfaReference.Empty, null);
            AlfaSqlQuery alfaSqlQry = AlfaSqlParser.GetParser(anSql, this.ms).CreateQuery(anSql);

            if (alfaSqlQry == null || alfaSqlQry.SearchRoot == null)
            {
                throw new AlfaSolutionException(Tr.Translate("An error has occurred starting the Briritor query. " +
                                                             "Please try to run the Briritor query again."));
            }

            AlfaClass classDef = null;
            if (alfaSqlQry.IsStandardQuery)
            {
                classDef = this.ms.FindClassByName(alfaSqlQry.SearchRoot.Name);
            }
            else
            {
                classDef = this.ms.FindClassByName((string)alfaSqlQry.ClassAliasList[alfaSqlQry.SearchRoot.Name]);
            }

            if (classDef == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} has not been found."), alfaSqlQry.SearchRoot.Name));
            }

            alfaSqlQry.PrepareSearchRoot(classDef);
            // The user's mandate mask is applied, and the result is capped at 100 rows, so the
            // preview shows at most 100 records.
            alfaSqlQry.Mandates = this.ms.Context.UserMandateMask;
            alfaSqlQry.MaxRecCount = 100;

            AlfaQueryParamArray aparams = new AlfaQueryParamArray();
            aparams = alfaSqlQry.GetParameters();
            // Every parameter name from GetParameters is passed to RemoveItemsByParameter.
            // Conditions such as "P.USER_NAME LIKE :edtSearch" are thus taken out before the query
            // runs, since no parameter values exist at design time.
            for (int i = 0; i < aparams.Count; i++)
            {
                AlfaQueryParam aparam = aparams[i];
                for (int j = 0; j < aparam.Parameters.Count; j++)
                {
                    string param = aparam.Parameters[j];
                    alfaSqlQry.RemoveItemsByParameter(param);
                }
            }
            alfaSqlQry.AutoDSInfo = false;
            AlfaDataSet dataset =
                this.ms.GetDataSet(alfaSqlQry);
            // When the query yields no column info, one column info entry is created per column,
            // indexed by position, so the grid can still build its layout.
            if (dataset.Info == null)
            {
                dataset.Info = new AlfaDataSetInfo();
                for (int i = 0; i < dataset.Columns.Count; i++)
                {
                    dataset.Info.CreateColInfo(dataset.Columns[i], i);
                }
            }
            return dataset;
        }

        /// <summary>
        /// Runs native SQL. The parser fills the parameters into an AlfaNativeSql with empty
        /// references, and the statement is executed with -1 passed as the count argument.
        /// </summary>
        private AlfaDataSet ExecuteNativeQuery(string anSql, string anInstructions)
        {
            AlfaNativeSql alfaNativeSql = new AlfaNativeSql(anSql, anInstructions);
            NativeSqlParser parser = new NativeSqlParser(this.ms);
            parser.Parse(anSql, false);
            NativeSqlParamArray paramArray = parser.GetParams();
            parser.SetVars(alfaNativeSql, paramArray, AlfaReference.Empty, AlfaReference.Empty);
            anSql = alfaNativeSql.Statement;

            AlfaDataSet dataset = this.ms.GetDataSetSql(alfaNativeSql, -1);
            // The first column is taken as each row's reference and then dropped. For a query
            // returning (ref, name, email), the rows get ref as their Reference and the grid shows
            // name and email. A result with no columns skips this step.
            if (dataset.Columns.Count >= 1)
            {
                for (int i = 0; i < dataset.Count; i++)
                {
                    dataset[i].Reference = new AlfaReference(dataset[i][0].ToString());
                }
                dataset.RemoveColumn(0);
            }
            dataset.CreateDefaultInfo();

            return dataset;
        }

        /// <summary>
        /// Saving happens only when the dialog closes with OK. Cancel leaves the control's XmlDef
        /// as it was, and the edit box text, not just the last builder result, is what gets stored.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                this.reportDef.Query = this.edtQuery.Text;
                this.reportDef.QueryInstructions = this.edtInstructions.Text;
                
                // controlDef is set only by OnLoad's search. If no matching control was found, the
                // edits are kept in reportDef but not serialized anywhere.
                if (this.controlDef != null)
                {
                    this.controlDef.XmlDef = this.reportDef.GetDefAsString();
                }
            }
        }

        #region Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// The OK and Cancel buttons carry DialogResult values, and those values decide both
        /// Start's return value and whether OnClosing saves. The Load and FormClosing handlers
        /// wired at the end run OnLoad and OnClosing.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnPanel = new System.Windows.Forms.Panel();
            this.btnCancel = new BellaTra.AlfaButtonControl();
            this.btnOk = new BellaTra.AlfaButtonControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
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
            this.btnPanel.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.pageDataSourceResult.SuspendLayout();
            this.panel1.SuspendLayout();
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
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.edtInstructions);
            this.tabPage1.Controls.Add(this.edtQuery);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.btnEditQuery);
            this.tabPage1.Controls.Add(this.labQuery);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(883, 582);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Data Source Definition";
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
            this.btnEditQuery.Click += new System.EventHandler(this.OnEditQuery);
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
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.pageDataSourceResult);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(891, 608);
            this.tabControl.TabIndex = 0;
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
            this.btnCheckDataSource.Click += new System.EventHandler(this.OnClickCheckDataSource);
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
            // UserManagement_ReportDesigner
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(891, 665);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.btnPanel);
            this.Name = "UserManagement_ReportDesigner";
            this.Text = "User Management Report Assistant";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.btnPanel.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.pageDataSourceResult.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
