/*
 * Shows a tabbed dialog that edits the XML definition of an IT map table report. The definition
 * holds a row query, a column query with its instructions and a column-name length, three axis
 * tokens and three business-support flags. Start opens the dialog modally, and only for a report
 * that already has a view. OnLoad reads the first Presentation/DataSet control of that view into
 * reportDef and fills every blank query or axis with a default. The two "..." buttons run
 * EditQuery through the query builder and write accepted text back into reportDef and the edit
 * box. OnClosing copies the controls back and serializes them, but only when the dialog closes
 * with OK.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using BellaTra;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System.Drawing;
using System.Windows.Forms;

namespace ITPlanDesign
{
	/// <summary>
	/// IT Map Table Report Designer Dialog.
	/// </summary>
	public class ITMAP_TableReportDesigner : ReportDesignerBase
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel btnPanel;
		private BellaTra.AlfaButtonControl btnCancel;
		private BellaTra.AlfaButtonControl btnOk;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox edtHorzQuery;
		private System.Windows.Forms.TextBox edtHorzInstructions;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.TextBox edtVertInstructions;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox edtVertQuery;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cmbYObject;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cmbXObject;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cmbZObject;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.CheckBox cbxTactical;
		private System.Windows.Forms.CheckBox cbxStrategic;
		private System.Windows.Forms.CheckBox cbxOperational;
		private System.Windows.Forms.TextBox edtColLength;
		private System.Windows.Forms.Label labColLength;
		private System.Windows.Forms.Label label9;

		/// <summary>
		/// Working copy of the definition, shared by OnLoad, both builder handlers and OnClosing.
		/// It keeps its constructor defaults unless OnLoad finds non-empty XML to read into it.
		/// </summary>
		ITPlanSolution.ITMAP_TableReportDef reportDef = new ITPlanSolution.ITMAP_TableReportDef();

        #region Constructor Methods ...
		public ITMAP_TableReportDesigner()
		{
			InitializeComponent();
			// This constructor skips TranslateSpecialLabels, so the axis labels keep their
			// designer-time texts.
			InitBase(null,null);
		}

        public ITMAP_TableReportDesigner(AlfaCore.AlfaModelSource aMS, AlfaCore.AlfaReport aReport)
            : base(aMS, aReport)
        {
            InitializeComponent();
            InitBase(null, null);
			// Must run after InitializeComponent, because it writes into label5 to label8, which
			// are created there.
			TranslateSpecialLabels();
        }

        private void TranslateSpecialLabels()
        {
            // Without a model source no class captions can be looked up, so the designer texts
            // stay in place.
            if (ms != null)
            {
                string sZObject = string.Format(ITPlanSolution.SolTr.Translate("Z-Object ({0}/{1})"), CommonUtil.GetClassTrCaption(ms.Context, "Application"), CommonUtil.GetClassTrCaption(ms.Context, "ICTObject"));
                string sYObject = string.Format(ITPlanSolution.SolTr.Translate("Y-Object ({0}/{1})"), CommonUtil.GetClassTrCaption(ms.Context, "OrgaUnit"), CommonUtil.GetClassTrCaption(ms.Context, "MarketProduct"));
                string sXObject = string.Format(ITPlanSolution.SolTr.Translate("X-Object ({0}/{1})"), CommonUtil.GetClassTrCaption(ms.Context, "BusinessProcess"), CommonUtil.GetClassTrCaption(ms.Context, "Domain"));

                label8.Text = sZObject;
                label7.Text = sYObject;
                label6.Text = sXObject;
                // The explanation label becomes the translated sentence, a blank line, then the X,
                // Y and Z captions one per line, in that order. The axis labels above use the same
                // order.
                label5.Text = string.Format(ITPlanSolution.SolTr.Translate("To understand how the business support must be calculated from the vertical and horizontal dataset, you must define:")) +
                                "\r\n\r\n" + sXObject + "\r\n" + sYObject + "\r\n" + sZObject;
            }
        }

        public static bool Start(System.Windows.Forms.Control aParent, AlfaCore.AlfaModelSource ms, AlfaCore.AlfaReport aReport)
        {
            // A report with an empty View string fails here, before any dialog is created.
            if (aReport.View == "")
                throw new QuanoLix.AlfaSolutionException(ITPlanSolution.SolTr.Translate("You must first create a view for the report."));

            ITMAP_TableReportDesigner dlg = new ITMAP_TableReportDesigner(ms, aReport);
            System.Windows.Forms.DialogResult r = dlg.ShowDialog(aParent);
            dlg.Dispose();
            // Only Cancel counts as false; any other dialog result returns true.
            if (r == DialogResult.Cancel)
                return false;
            return true;
        }
        #endregion

        private void OnLoad(object sender, System.EventArgs e)
        {
            // fill the combo boxes
            AlfaStrArray sa = new AlfaStrArray("BASE,COL:1,COL:2,COL:3,COL:4,COL:5,ROW:1,ROW:2,ROW:3,ROW:4,ROW:5,ROW:6", ',');
            // The same twelve tokens go into all three combos in the same order. A combo index
            // therefore equals the token's position in sa, which the SelectedIndex assignments at
            // the end of OnLoad rely on.
            for (int i = 0; i < sa.Count; i++)
            {
                cmbXObject.Items.Add(sa[i]);
                cmbYObject.Items.Add(sa[i]);
                cmbZObject.Items.Add(sa[i]);
            }


            AlfaViewDef viewDef = this.alfaReport.ViewDef;
            // When the report has no view definition, a custom one is created from the model
            // source. That result is still checked for null below.
            if (viewDef == null)
                viewDef = this.alfaReport.CreateCustomReportView(this.ms);

            string sDef = "";
            if (viewDef != null)
            {
                AlfaControlDefArray controls = viewDef.GetAllControls();
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControlDef controlDef = controls[i];
                    // The first control that is both Presentation and DataSet wins, because of the
                    // break. Its XML feeds reportDef, and it is stored in base.controlDef so that
                    // OnClosing writes back to the same control. If none matches, sDef stays empty
                    // and nothing is written on close.
                    if (controlDef.Type.Equals("Presentation") &&
                        controlDef.SubType.Equals("DataSet"))
                    {
                        sDef = controlDef.XmlDef;
                        base.controlDef = controlDef;
                        break;
                    }
                }
            }


            // Empty XML leaves reportDef at the values it was constructed with.
            if (sDef != "")
                reportDef.ReadXml(sDef);


			// check boxes
			cbxStrategic.Checked = reportDef.Strategic;
			cbxTactical.Checked = reportDef.Tactical;
			cbxOperational.Checked = reportDef.Operational;

            // set default queries
            if (reportDef.HorzQuery.Trim() == "")
            {
                // The default column query is used only when the stored one is empty or
                // whitespace. It joins each top-level BusinessProcess (B1.BelongsTo IS NULL) to
                // its direct children (B2) and groups the result by the parent.
                reportDef.HorzQuery =
                    "BRIRITOR_QUERY_500 FIND BusinessProcess AS B1\r\n" +
                    "InnerJoin BusinessProcess AS B2 ON B2.BelongsTo = B1.REFSTR\r\n" +
                    "WHERE B1.BelongsTo IS NULL\r\n" +
                    "Instructions\r\n" +
                    "  JOINCOLUMNS(\"B1.LevelID,B1.Name\",\"B1.Name\",\" \");\r\n" +
                    "  JOINCOLUMNS(\"B2.LevelID,B2.Name\",\"B2.Name\",\" \");\r\n" +
                    "  REMOVECOLUMNS(\"B1.LevelIDNum\");\r\n" +
                    "  REMOVECOLUMNS(\"B2.LevelIDNum\");\r\n" +
                    "  GROUPBY_EX(\"B1.REFSTR\",\"B1.REFSTR\",\"B1\", 0);\r\n" +
                    "  REMOVECOLUMNS(\"B1.REFSTR\");\r\n" +
                    "EndOfInstructions\r\n" +
                    "AUTODSINFO\r\n" +
                    "QUERY_XML\r\n" +
                    "<QueryDef>\r\n" +
                    "   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"REFSTR\" />\r\n" +
                    "   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"LevelIDNum\" />\r\n" +
                    "   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"LevelID\" />\r\n" +
                    "   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"Name\" />\r\n" +
                    "   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B2\" Name=\"LevelIDNum\" />\r\n" +
                    "   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B2\" Name=\"LevelID\" />\r\n" +
                    "   <ShowProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B2\" Name=\"Name\" />\r\n" +
                    "   <SortProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B1\" Name=\"LevelIDNum\" />\r\n" +
                    "   <SortProperty Type=\"Property\" ClassName=\"BusinessProcess\" ClassAlias=\"B2\" Name=\"LevelIDNum\" />\r\n" +
                    "</QueryDef>";
            }
            if (reportDef.VertQuery.Trim() == "")
            {
                // The default row query joins root OrgaUnits to their sub-units and to the
                // ICTObjects those sub-units own. It groups first by root (level 0) and then by
                // sub-unit (level 1).
                reportDef.VertQuery =
                    "BRIRITOR_QUERY_500\r\n" +
                    "FIND OrgaUnit AS B1\r\n" +
                    "  InnerJoin OrgaUnit AS B2 ON B2.BelongsTo = B1.REFSTR\r\n" +
                    "  InnerJoin ICTObject ON ICTObject.Owner = B2.REFSTR\r\n" +
                    "WHERE B1.BelongsTo IS NULL\r\n" +
                    "Instructions\r\n" +
                    "  GROUPBY_EX(\"B1.REFSTR\",\"B1.REFSTR\",\"B1\", 0);\r\n" +
                    "  GROUPBY_EX(\"B2.REFSTR\",\"B2.REFSTR\",\"B2\", 1);\r\n" +
                    "  REMOVECOLUMNS(\"B1.REFSTR\");\r\n" +
                    "  REMOVECOLUMNS(\"B2.REFSTR\");\r\n" +
                    "EndOfInstructions\r\n" +
                    "AUTODSINFO\r\n" +
                    "QUERY_XML\r\n" +
                    "<QueryDef>\r\n" +
                    "  <ShowProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B1\" Name=\"REFSTR\" />\r\n" +
                    "  <ShowProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B1\" Name=\"Name\" ShowName=\"Root Organizations\" />\r\n" +
                    "  <ShowProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B2\" Name=\"REFSTR\" />\r\n" +
                    "  <ShowProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B2\" Name=\"Name\" ShowName=\"Sub-Organizations\" />\r\n" +
                    "  <ShowProperty Type=\"Property\" ClassName=\"ICTObject\" Name=\"Name\" ShowName=\"ICT Object\" />\r\n" +
                    "  <SortProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B1\" Name=\"Name\" ShowName=\"Root Organizations\" />\r\n" +
                    "  <SortProperty Type=\"Property\" ClassName=\"OrgaUnit\" ClassAlias=\"B2\" Name=\"Name\" ShowName=\"Sub-Organizations\" />\r\n" +
                    "  <SortProperty Type=\"Property\" ClassName=\"ICTObject\" Name=\"Name\" ShowName=\"ICT Object\" />\r\n" +
                    "</QueryDef>";
            }

            // Defaults when nothing was stored: X is COL:2, Y is ROW:2 and Z is ROW:3. All three
            // are tokens from the combo list, so they can be selected below.
            if (reportDef.XObject == "")
                reportDef.XObject = "COL:2";
            if (reportDef.YObject == "")
                reportDef.YObject = "ROW:2";
            if (reportDef.ZObject == "")
                reportDef.ZObject = "ROW:3";

            // initialize the query edits
            edtVertQuery.Text = reportDef.VertQuery;
            edtVertInstructions.Text = reportDef.VertQueryInstructions;

            edtHorzQuery.Text = reportDef.HorzQuery;
            edtHorzInstructions.Text = reportDef.HorzQueryInstructions;

            // Selection is by token position. For example, COL:2 is index 2, ROW:2 is index 7 and
            // ROW:3 is index 8, counting BASE as 0, COL:1 to COL:5 as 1 to 5 and ROW:1 as 6.
            cmbXObject.SelectedIndex = sa.IndexOf(reportDef.XObject);
            cmbYObject.SelectedIndex = sa.IndexOf(reportDef.YObject);
            cmbZObject.SelectedIndex = sa.IndexOf(reportDef.ZObject);

			// The number is shown as text and parsed back in OnClosing.
			edtColLength.Text = reportDef.MaxColLength.ToString();
        }


        private void OnVertQueryBuilder(object sender, System.EventArgs e)
        {
            // The trimmed text is stored in reportDef before the builder opens, so reportDef holds
            // it even when the builder is cancelled. The edit box keeps its untrimmed text until a
            // non-empty result comes back.
            string anSql = this.edtVertQuery.Text.Trim();
            this.reportDef.VertQuery = anSql;
            string sRes = EditQuery(anSql);
            // An empty result means a dialog was cancelled or nothing was picked, so both
            // reportDef and the box keep the trimmed input.
            if (sRes != "")
            {
                this.reportDef.VertQuery = sRes;
                this.edtVertQuery.Text = sRes;
            }
        }

        /// <summary>
        /// Same flow as OnVertQueryBuilder, applied to the column query and its edit box.
        /// </summary>
        private void OnHorzQueryBuilder(object sender, System.EventArgs e)
        {
            string anSql = this.edtHorzQuery.Text.Trim();
            this.reportDef.HorzQuery = anSql;
            string sRes = EditQuery(anSql);
            if (sRes != "")
            {
                this.reportDef.HorzQuery = sRes;
                this.edtHorzQuery.Text = sRes;
            }
        }

        /// <summary>
        /// Returns "" when the class picker or the builder is cancelled. It returns the input
        /// unchanged for non-AQL text or after an error, and the builder's regenerated text on OK.
        /// Callers replace the edit box only for a non-empty return.
        /// </summary>
        private string EditQuery(string anSql)
        {
            try
            {
                // Empty input opens a class picker and builds "BRIRITOR_QUERY_500 FIND <class>" as
                // a starting query for the builder.
                if (anSql == "")
                {
                    anSql = "BRIRITOR_QUERY_500 FIND ";
                    AlfaStrArray sa = ms.GetAllSubClassesNames("SEMANTICCLASS");
                    sa.Remove("SEMANTICCLASS");
                    if (ms.ExpandManager.IsExpand)
                    {
                        // The loop runs backwards so that RemoveAt does not shift an unvisited
                        // name into the slot just checked.
                        for (int i = sa.Count - 1; i >= 0; i--)
                        {
                            AlfaClass alfaClass = AlfaRunTimeEnv.ModelSource.FindClassByName(sa[i]);
                            if (alfaClass == null || alfaClass.Visibility == Visibility.Hidden)
                                sa.RemoveAt(i);
                        }
                    }
                    // ClassConfiguration is added after the visibility filter, so it is never
                    // removed by it. The sort then places it alphabetically among the others.
                    sa.Add("ClassConfiguration");
                    sa.Sort();
                    

                    AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
                    dlg.Items = sa;
                    dlg.SelectionMode = SelectionMode.One;
                    dlg.ShowDialog(this);
                    dlg.Dispose();
                    // A cancelled picker, or any selection count other than one, yields "" and
                    // leaves the caller's box unchanged.
                    if (dlg.DialogResult == DialogResult.Cancel || dlg.Selection.Count != 1)
                        return "";

                    // For example, picking OrgaUnit gives "BRIRITOR_QUERY_500 FIND OrgaUnit",
                    // which is then parsed and opened in the builder.
                    anSql += dlg.Selection[0].ToString();

                }
                if (anSql == "")
                    return "";

                // Non-AQL text skips the builder. It is returned as given, so the caller writes
                // the trimmed text back into the box.
                if (!AlfaSqlParser.IsAQL(anSql))
                {
                    AlfaGui.ShowWarning(ITPlanSolution.SolTr.Translate("Only AQL statements can be opened in the Briritor Query Builder."));
                    return anSql;
                }

                AlfaSqlQuery query = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
                query.RescanSearchRootClass();
                // Standard queries are parsed again after the BRIRITOR_QUERY_400 header is swapped
                // for BRIRITOR_QUERY_500. Only that literal is replaced, and the builder receives
                // the new query.
                if (query is AlfaSqlQuery_Std)
                {
                    anSql = anSql.Replace("BRIRITOR_QUERY_400", "BRIRITOR_QUERY_500");
                    query = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
                }
                // The builder receives the model source and the parsed query object. It is shown
                // modally without an owner window.
                AlfaSqlBuilderExDlg dlg2 = new AlfaSqlBuilderExDlg(ms, query);
                DialogResult r = dlg2.ShowDialog();
                dlg2.Dispose();
                if (r == DialogResult.OK)
                    return query.GetBriritorText();

                return "";
            }
            catch (Exception ex)
            {
                // After showing the error, the current anSql is returned. If the failure came
                // after the class picker, this is the generated "BRIRITOR_QUERY_500 FIND <class>"
                // text, and the caller puts it into the edit box.
                AlfaGui.ShowError(this, ex);
                return anSql;
            }
        }

        private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Nothing is committed unless the dialog result is OK. After copying, the definition
            // is serialized back into controlDef only when OnLoad found a DataSet control.
            if (DialogResult == DialogResult.OK)
            {
                // Vertical
                reportDef.VertQuery = this.edtVertQuery.Text;
                reportDef.VertQueryInstructions = this.edtVertInstructions.Text;

                reportDef.HorzQuery = this.edtHorzQuery.Text;
                reportDef.HorzQueryInstructions = this.edtHorzInstructions.Text;

                // A combo with no selection (-1) keeps the token from load or from the defaults.
                if (cmbXObject.SelectedIndex != -1)
                    reportDef.XObject = cmbXObject.SelectedItem.ToString();
                if (cmbYObject.SelectedIndex != -1)
                    reportDef.YObject = cmbYObject.SelectedItem.ToString();
                if (cmbZObject.SelectedIndex != -1)
                    reportDef.ZObject = cmbZObject.SelectedItem.ToString();

				// check boxes
				reportDef.Strategic = cbxStrategic.Checked;
				reportDef.Tactical = cbxTactical.Checked;
				reportDef.Operational = cbxOperational.Checked;

				try
				{
					// Text that does not parse leaves MaxColLength at its previous value, because
					// the exception is swallowed.
					reportDef.MaxColLength = int.Parse(edtColLength.Text);
				}
				catch {}
				// Zero and anything below -1 become -1, the value the form labels as unlimited.
				// For example, "0" gives -1, "-5" gives -1, "40" stays 40 and "-1" stays -1.
				if (reportDef.MaxColLength < -1 || reportDef.MaxColLength == 0)
					reportDef.MaxColLength = -1;

                // write new definition
                if (controlDef != null)
                    controlDef.XmlDef = reportDef.GetDefAsString();
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        #region Dispose Method ...
        protected override void Dispose(bool disposing)
		{
			// Designer components are released only on an explicit dispose. The base class is
			// disposed in every case.
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ITPlanDesign.ITMAP_TableReportDesigner));
			this.btnPanel = new System.Windows.Forms.Panel();
			this.btnCancel = new BellaTra.AlfaButtonControl();
			this.btnOk = new BellaTra.AlfaButtonControl();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.edtVertInstructions = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.edtVertQuery = new System.Windows.Forms.TextBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.label9 = new System.Windows.Forms.Label();
			this.edtColLength = new System.Windows.Forms.TextBox();
			this.labColLength = new System.Windows.Forms.Label();
			this.edtHorzInstructions = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.edtHorzQuery = new System.Windows.Forms.TextBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.cbxOperational = new System.Windows.Forms.CheckBox();
			this.cbxTactical = new System.Windows.Forms.CheckBox();
			this.cbxStrategic = new System.Windows.Forms.CheckBox();
			this.cmbZObject = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.cmbYObject = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.cmbXObject = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.btnPanel.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnPanel
			// 
			this.btnPanel.Controls.Add(this.btnCancel);
			this.btnPanel.Controls.Add(this.btnOk);
			this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnPanel.Location = new System.Drawing.Point(0, 618);
			this.btnPanel.Name = "btnPanel";
			this.btnPanel.Size = new System.Drawing.Size(1022, 57);
			this.btnPanel.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.Active = false;
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(222)), ((System.Byte)(222)));
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.DrawPictureFrame = true;
			this.btnCancel.DropDownList = null;
			this.btnCancel.FlatAppearance.BorderSize = 0;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F);
			this.btnCancel.Location = new System.Drawing.Point(930, 20);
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
			this.btnOk.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(222)), ((System.Byte)(222)));
			this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.DrawPictureFrame = true;
			this.btnOk.DropDownList = null;
			this.btnOk.FlatAppearance.BorderSize = 0;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F);
			this.btnOk.Location = new System.Drawing.Point(845, 20);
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
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPage4);
			this.tabControl.Controls.Add(this.tabPage1);
			this.tabControl.Controls.Add(this.tabPage2);
			this.tabControl.Controls.Add(this.tabPage3);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(1022, 618);
			this.tabControl.TabIndex = 1;
			// 
			// tabPage4
			// 
			this.tabPage4.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("tabPage4.BackgroundImage")));
			this.tabPage4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.tabPage4.Location = new System.Drawing.Point(4, 22);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage4.Size = new System.Drawing.Size(1014, 592);
			this.tabPage4.TabIndex = 3;
			this.tabPage4.Text = "IT Map Table";
			this.tabPage4.UseVisualStyleBackColor = true;
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage1.Controls.Add(this.edtVertInstructions);
			this.tabPage1.Controls.Add(this.label3);
			this.tabPage1.Controls.Add(this.button2);
			this.tabPage1.Controls.Add(this.label4);
			this.tabPage1.Controls.Add(this.edtVertQuery);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(1014, 592);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Rows Definition";
			// 
			// edtVertInstructions
			// 
			this.edtVertInstructions.AcceptsReturn = true;
			this.edtVertInstructions.AcceptsTab = true;
			this.edtVertInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.edtVertInstructions.Location = new System.Drawing.Point(8, 315);
			this.edtVertInstructions.Multiline = true;
			this.edtVertInstructions.Name = "edtVertInstructions";
			this.edtVertInstructions.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.edtVertInstructions.Size = new System.Drawing.Size(966, 256);
			this.edtVertInstructions.TabIndex = 9;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 299);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(191, 13);
			this.label3.TabIndex = 8;
			this.label3.Text = "Query Instructions (for native SQL only)";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.Location = new System.Drawing.Point(980, 29);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(26, 23);
			this.button2.TabIndex = 7;
			this.button2.Text = "...";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.OnVertQueryBuilder);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 13);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 13);
			this.label4.TabIndex = 6;
			this.label4.Text = "Query for Rows";
			// 
			// edtVertQuery
			// 
			this.edtVertQuery.AcceptsReturn = true;
			this.edtVertQuery.AcceptsTab = true;
			this.edtVertQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.edtVertQuery.Location = new System.Drawing.Point(8, 29);
			this.edtVertQuery.Multiline = true;
			this.edtVertQuery.Name = "edtVertQuery";
			this.edtVertQuery.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.edtVertQuery.Size = new System.Drawing.Size(966, 264);
			this.edtVertQuery.TabIndex = 5;
			// 
			// tabPage2
			// 
			this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage2.Controls.Add(this.label9);
			this.tabPage2.Controls.Add(this.edtColLength);
			this.tabPage2.Controls.Add(this.labColLength);
			this.tabPage2.Controls.Add(this.edtHorzInstructions);
			this.tabPage2.Controls.Add(this.label2);
			this.tabPage2.Controls.Add(this.button1);
			this.tabPage2.Controls.Add(this.label1);
			this.tabPage2.Controls.Add(this.edtHorzQuery);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(1014, 592);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Columns Definition";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(378, 565);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(66, 13);
			this.label9.TabIndex = 7;
			this.label9.Text = "(-1 unlimited)";
			// 
			// edtColLength
			// 
			this.edtColLength.Location = new System.Drawing.Point(247, 562);
			this.edtColLength.Name = "edtColLength";
			this.edtColLength.Size = new System.Drawing.Size(100, 20);
			this.edtColLength.TabIndex = 6;
			// 
			// labColLength
			// 
			this.labColLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labColLength.AutoSize = true;
			this.labColLength.Location = new System.Drawing.Point(8, 565);
			this.labColLength.Name = "labColLength";
			this.labColLength.Size = new System.Drawing.Size(203, 13);
			this.labColLength.TabIndex = 5;
			this.labColLength.Text = "Max. Length of Vertical Column Names ";
			// 
			// edtHorzInstructions
			// 
			this.edtHorzInstructions.AcceptsReturn = true;
			this.edtHorzInstructions.AcceptsTab = true;
			this.edtHorzInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.edtHorzInstructions.Location = new System.Drawing.Point(8, 314);
			this.edtHorzInstructions.Multiline = true;
			this.edtHorzInstructions.Name = "edtHorzInstructions";
			this.edtHorzInstructions.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.edtHorzInstructions.Size = new System.Drawing.Size(966, 234);
			this.edtHorzInstructions.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 298);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(191, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Query Instructions (for native SQL only)";
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Location = new System.Drawing.Point(980, 26);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(26, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "...";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.OnHorzQueryBuilder);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(93, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Query for Columns";
			// 
			// edtHorzQuery
			// 
			this.edtHorzQuery.AcceptsReturn = true;
			this.edtHorzQuery.AcceptsTab = true;
			this.edtHorzQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.edtHorzQuery.Location = new System.Drawing.Point(8, 28);
			this.edtHorzQuery.Multiline = true;
			this.edtHorzQuery.Name = "edtHorzQuery";
			this.edtHorzQuery.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.edtHorzQuery.Size = new System.Drawing.Size(966, 259);
			this.edtHorzQuery.TabIndex = 0;
			// 
			// tabPage3
			// 
			this.tabPage3.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage3.Controls.Add(this.cbxOperational);
			this.tabPage3.Controls.Add(this.cbxTactical);
			this.tabPage3.Controls.Add(this.cbxStrategic);
			this.tabPage3.Controls.Add(this.cmbZObject);
			this.tabPage3.Controls.Add(this.label8);
			this.tabPage3.Controls.Add(this.cmbYObject);
			this.tabPage3.Controls.Add(this.label7);
			this.tabPage3.Controls.Add(this.cmbXObject);
			this.tabPage3.Controls.Add(this.label6);
			this.tabPage3.Controls.Add(this.label5);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage3.Size = new System.Drawing.Size(1014, 592);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Business Support";
			// 
			// cbxOperational
			// 
			this.cbxOperational.AutoSize = true;
			this.cbxOperational.Location = new System.Drawing.Point(32, 381);
			this.cbxOperational.Name = "cbxOperational";
			this.cbxOperational.Size = new System.Drawing.Size(195, 17);
			this.cbxOperational.TabIndex = 9;
			this.cbxOperational.Text = "Show Operational Business Support";
			this.cbxOperational.UseVisualStyleBackColor = true;
			// 
			// cbxTactical
			// 
			this.cbxTactical.AutoSize = true;
			this.cbxTactical.Location = new System.Drawing.Point(32, 348);
			this.cbxTactical.Name = "cbxTactical";
			this.cbxTactical.Size = new System.Drawing.Size(179, 17);
			this.cbxTactical.TabIndex = 8;
			this.cbxTactical.Text = "Show Tactical Business Support";
			this.cbxTactical.UseVisualStyleBackColor = true;
			// 
			// cbxStrategic
			// 
			this.cbxStrategic.AutoSize = true;
			this.cbxStrategic.Location = new System.Drawing.Point(32, 314);
			this.cbxStrategic.Name = "cbxStrategic";
			this.cbxStrategic.Size = new System.Drawing.Size(183, 17);
			this.cbxStrategic.TabIndex = 7;
			this.cbxStrategic.Text = "Show Strategic Business Support";
			this.cbxStrategic.UseVisualStyleBackColor = true;
			// 
			// cmbZObject
			// 
			this.cmbZObject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbZObject.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbZObject.FormattingEnabled = true;
			this.cmbZObject.Location = new System.Drawing.Point(32, 267);
			this.cmbZObject.Name = "cmbZObject";
			this.cmbZObject.Size = new System.Drawing.Size(386, 21);
			this.cmbZObject.TabIndex = 6;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(32, 251);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(162, 13);
			this.label8.TabIndex = 5;
			this.label8.Text = "Z-Object (Application/ICT Object)";
			// 
			// cmbYObject
			// 
			this.cmbYObject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbYObject.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbYObject.FormattingEnabled = true;
			this.cmbYObject.Location = new System.Drawing.Point(32, 192);
			this.cmbYObject.Name = "cmbYObject";
			this.cmbYObject.Size = new System.Drawing.Size(386, 21);
			this.cmbYObject.TabIndex = 4;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(32, 176);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(191, 13);
			this.label7.TabIndex = 3;
			this.label7.Text = "Y-Object (Organization/Market Product)";
			// 
			// cmbXObject
			// 
			this.cmbXObject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbXObject.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbXObject.FormattingEnabled = true;
			this.cmbXObject.Location = new System.Drawing.Point(32, 126);
			this.cmbXObject.Name = "cmbXObject";
			this.cmbXObject.Size = new System.Drawing.Size(386, 21);
			this.cmbXObject.TabIndex = 2;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(32, 110);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(136, 13);
			this.label6.TabIndex = 1;
			this.label6.Text = "X-Object (Business Process/Domain)";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(32, 20);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(776, 66);
			this.label5.TabIndex = 0;
			this.label5.Text = resources.GetString("label5.Text");
			this.label5.UseCompatibleTextRendering = true;
			// 
			// ITMAP_TableReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(1022, 675);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.btnPanel);
			this.MinimumSize = new System.Drawing.Size(600, 700);
			this.Name = "ITMAP_TableReportDesigner";
			this.Text = "IT Map Table Report Assistant";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.btnPanel.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
