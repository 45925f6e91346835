/*
 * Lets a user define and test the query behind a contact management report, keeping it in the
 * report view's Presentation/DataSet control. Start checks that such a control exists before
 * showing the dialog modally. On load, the form reads that control's XML into reportDef, or builds
 * a default query, and copies query and instructions into the text boxes. The query can be
 * reworked in a query builder or checked by running it into a grid, with AQL text and native SQL
 * taking separate paths. Only on closing with OK are the text boxes written back into reportDef
 * and serialised into the control's XmlDef.
 */
namespace ITPlanDesign
{
using System;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;
using ITPlanSolution;


public partial class ContactManagement_ReportDesigner : ReportDesignerBase
{
	/// <summary>
	/// Holds query and instructions from OnLoad until OnClosing; it is serialised back only when
	/// the dialog ends with OK.
	/// </summary>
	private ITPlanSolution.ContactManagementReportDef reportDef = new ITPlanSolution.ContactManagementReportDef();
	/// <summary>
	/// Result of the last Check Data Source run; null before any run and after a failed one.
	/// </summary>
	private AlfaDataSet dataSource;
	/// <summary>
	/// Created in OnLoad, so CreateDataSource must not run before the form has loaded.
	/// </summary>
	private AlfaGrid grid;

	public ContactManagement_ReportDesigner()
	{
		InitializeComponent();
		InitBase(null, null);
	}

	public ContactManagement_ReportDesigner(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport) {
		InitializeComponent();
		InitBase(null, null);
	}

	public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
	{
        // Both guards run before any designer is built, so an empty View string or a view without
        // a Presentation/DataSet control throws AlfaSolutionException and no dialog appears. A
        // null ViewDef leaves dataSet null and hits the second exception.
        if (aReport.View == "")
        {
            throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate("You must first create a view for the report."));
        }
        AlfaViewDef viewDef = aReport.ViewDef;
        AlfaControlDef dataSet = null;
        if (viewDef != null) {
            AlfaControlDefArray cds = viewDef.GetAllControls();
            for (int i = 0; i < cds.Count; i++) {
                AlfaControlDef cd = cds[i];
                // The first control matching both Type and SubType wins; OnLoad applies the same
                // rule when it picks controlDef.
                if (cd.Type.Equals("Presentation") && cd.SubType.Equals("DataSet")) {
                    dataSet = cd;
                    break;
                }
            }
        }
        if (dataSet == null)
        {
            throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate("Control with type Presentation and subtype DataSet has not been found in the view."));
        }

        ContactManagement_ReportDesigner designer = new ContactManagement_ReportDesigner(ms, aReport);
		DialogResult result = designer.ShowDialog(aParent);
		designer.Dispose();
		// Only Cancel yields false; any other dialog result counts as accepted.
		if (result == DialogResult.Cancel)
			return false;
		return true;
	}

	private void OnLoad(object sender, System.EventArgs e)
	{
		labCaption.Text = ITPlanSolution.SolTr.Translate("The data source must be properly defined to create the user management grid definition.") + "\r\n" +
			ITPlanSolution.SolTr.Translate("Click the Check Data Source button to validate the correctness of the data source based on the query defined in the Data Source Definition tab.") + "\r\n" +
			ITPlanSolution.SolTr.Translate("Errors in the query are listed below.");
		grid = new AlfaGrid();
		grid.Dock = DockStyle.Fill;
		gridPanel.Controls.Add(grid);

		AlfaViewDef viewDef = alfaReport.ViewDef;
        if (viewDef == null)
        {
            // If no view definition exists one is created; if that still gives null, xml stays
            // empty and the default query is used.
            viewDef = alfaReport.CreateCustomReportView(ms);
        }
		
		string xml = "";
		if (viewDef != null) {
			AlfaControlDefArray cds = viewDef.GetAllControls();
			for (int i = 0; i < cds.Count; i++) {
				AlfaControlDef cd = cds[i];
				if (cd.Type.Equals("Presentation") && cd.SubType.Equals("DataSet")) {
					xml = cd.XmlDef;
					// Remembered so OnClosing can write the definition back; left unchanged when
					// no control matches.
					this.controlDef = cd;
					break;
				}
			}
		}
		
		// Stored XML takes priority; the default query applies only when no matching control is
		// found or its XmlDef is empty.
		if (xml != "")
			reportDef.ReadXml(xml);
		else
        {
			// Default AQL query over Person joined to ALFA_USERLOGIN_DETAIL, filtered through
			// colon-prefixed parameters and fixed to P.TYPE = 4, followed by a QUERY_XML block
			// naming the displayed properties.
			reportDef.Query =
"BRIRITOR_QUERY_500\r\n" +
"FIND\r\n";
			reportDef.Query += "Person AS P\r\n";
			reportDef.Query += "	InnerJoin ALFA_USERLOGIN_DETAIL AS LD ON LD.USER = P.REFSTR\r\n";
			reportDef.Query += "WHERE\r\n" +
"			( AND\r\n" +
"						P.IS_BRIRITOR LIKE  :chkUsersNoPass\r\n" +
"						P.DeletionRequested LIKE  :chkOnlyDeletionRequested\r\n" +
"						P.PROFILES CONTAINSOR  :ComboBox3\r\n";
			reportDef.Query += "						P.TYPE = 4 \r\n";
			reportDef.Query += "						( OR\r\n" +
"								P.USER_NAME LIKE  :edtSearch\r\n" +
"								P.FirstName LIKE  :edtSearch\r\n" +
"								P.Name LIKE  :edtSearch\r\n" +
"								P.TECH_NAME LIKE  :edtSearch\r\n" +
"						)\r\n" +
"			)\r\n" +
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

		edtQuery.Text = reportDef.Query;
		edtInstructions.Text = reportDef.QueryInstructions;
	}

	private void OnEditQuery(object sender, System.EventArgs e)
	{
		string sql = edtQuery.Text.Trim();
		// The trimmed text is stored before editing, so it is kept even when the edit is
		// cancelled; an empty return leaves the text box as it was.
		reportDef.Query = sql;
		string s = EditQuery(sql);
		if (s != "") {
			reportDef.Query = s;
			edtQuery.Text = s;
		}
	}

	/// <summary>
	/// Returns "" when the user cancels the class pick or the builder, the input unchanged for
	/// non-AQL text or after an exception, and otherwise the builder's regenerated query text.
	/// </summary>
	private string EditQuery(string anSql)
	{
		try
		{
			if (anSql == "") {
				anSql = "BRIRITOR_QUERY_500 FIND ";
				// With empty input the user must pick exactly one class from the subclasses of
				// SEMANTICCLASS minus the root itself; in expand mode unknown or hidden classes
				// are dropped, looping backwards so RemoveAt does not shift entries not yet
				// visited.
				AlfaStrArray strs = ms.GetAllSubClassesNames("SEMANTICCLASS");
				strs.Remove("SEMANTICCLASS");
				if (ms.ExpandManager.IsExpand)
					for (int i=strs.Count - 1; i>=0; i--) {
						AlfaClass c = AlfaRunTimeEnv.ModelSource.FindClassByName((string)strs[i]);
						if (c == null || c.Visibility == Visibility.Hidden)
							strs.RemoveAt(i);
					}
				strs.Sort();
				AlfaObjSelectComboDlg d = new AlfaObjSelectComboDlg();
				d.Items = strs;
				d.SelectionMode = SelectionMode.One;
				d.ShowDialog(this);
				d.Dispose();
				if (d.DialogResult == DialogResult.Cancel || d.Selection.Count != 1)
					return "";
				anSql += d.Selection[0].ToString();
			}

			if (anSql == "")
				return "";
			if (!AlfaSqlParser.IsAQL(anSql)) {
				AlfaGui.ShowWarning(ITPlanSolution.SolTr.Translate("Only AQL statements can be opened in the Briritor Query Builder."));
				return anSql;
			}

			AlfaSqlQuery q = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
			q.AutoDSInfo = false;
			q.RescanSearchRootClass();  
			// Std queries are re-parsed after BRIRITOR_QUERY_400 is replaced by BRIRITOR_QUERY_500
			// in the text; text without that marker parses to the same query again.
			if (q is AlfaSqlQuery_Std) {
				anSql = anSql.Replace("BRIRITOR_QUERY_400", "BRIRITOR_QUERY_500");
				q = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
			}
			AlfaSqlBuilderExDlg d2 = new AlfaSqlBuilderExDlg(ms, q);
			DialogResult result = d2.ShowDialog();
			d2.Dispose();
			if (result == DialogResult.OK) {
				q.AutoDSInfo = false;
				return q.GetBriritorText();
			}
			else
				return "";

		}
		catch (Exception x)
		{
			AlfaGui.ShowError(this, x);
			return anSql;
		}
	}

	private void OnClickCheckDataSource(object sender, System.EventArgs e)
	{
		CreateDataSource();
	}

	private void CreateDataSource()
	{
		// Cleared first so a failing query leaves an empty grid and a null dataSource, with the
		// message and stack trace shown in edtErrors.
		grid.DataSet = null;
		dataSource = null;
		try {
			string query = edtQuery.Text;
			string instructions = edtInstructions.Text;
			dataSource = ExecuteQuery(query, instructions);
			edtErrors.Text = ITPlanSolution.SolTr.Translate("Data source has been evaluated without errors.");
			// Init is raised only while the data set is attached and the layout is built, then the
			// grid is repainted.
			grid.Init = true;
			grid.DataSet = dataSource;
			grid.CreateGridLayout();
			grid.Init = false;
			grid.Refresh();
		} catch (Exception x) {
			edtErrors.Text = x.Message + Environment.NewLine + x.StackTrace;
		}
	}

	private AlfaDataSet ExecuteQuery(string anSql, string anInstructions)
	{
		// AQL text goes to the query engine; anything else is run as native SQL with its
		// instructions.
		if (AlfaSqlParser.IsAQL(anSql))
			return ExecuteBriritorQuery(anSql);
		return ExecuteNativeQuery(anSql, anInstructions);
	}

	private AlfaDataSet ExecuteBriritorQuery(string anSql)
	{
		// Parameters are filled with empty references, and below every item bound to a query
		// parameter is removed, so the check runs unfiltered and is capped at 100 rows.
		anSql = AlfaSql.GetParametrizedSql(ms, anSql, AlfaReference.Empty, AlfaReference.Empty, null);
		AlfaSqlQuery query = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
		if (query == null || query.SearchRoot == null)
			throw new AlfaSolutionException(Tr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
		AlfaClass queryClass = null;
		if (query.IsStandardQuery)
			queryClass = ms.FindClassByName(query.SearchRoot.Name);
		else
			queryClass = ms.FindClassByName((string)query.ClassAliasList[query.SearchRoot.Name]);
		if (queryClass == null) 
			throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} has not been found."), query.SearchRoot.Name));
		query.PrepareSearchRoot(queryClass);
		query.Mandates = ms.Context.UserMandateMask;
		query.MaxRecCount = 100;

		AlfaQueryParamArray qParams = new AlfaQueryParamArray();
		qParams = query.GetParameters();
		for (int i = 0; i < qParams.Count; i++) {
			AlfaQueryParam par = qParams[i];
			for (int j = 0; j < par.Parameters.Count; j++) {
				string parName = par.Parameters[j];
				query.RemoveItemsByParameter(parName);
			}
		}

		query.AutoDSInfo = false;
		AlfaDataSet ds = ms.GetDataSet(query);
		// When no column info comes back, one entry is created per column, in column order.
		if (ds.Info == null) {
			ds.Info = new AlfaDataSetInfo();
			for (int i = 0; i < ds.Columns.Count; i++) {
				ds.Info.CreateColInfo(ds.Columns[i], i);
			}
		}
		return ds;
	}

	private AlfaDataSet ExecuteNativeQuery(string anSql, string anInstructions)
	{
		AlfaNativeSql query = new AlfaNativeSql(anSql, anInstructions);
		NativeSqlParser parser = new NativeSqlParser(ms);
    	parser.Parse(anSql, false);
    	NativeSqlParamArray qParams = parser.GetParams();
		parser.SetVars(query, qParams, AlfaReference.Empty, AlfaReference.Empty);

        anSql = query.Statement;
		AlfaDataSet ds = ms.GetDataSetSql(query, -1);
		// Column 0 is taken as the row reference: each row's Reference is built from its text and
		// the column is then dropped, so a native query selecting (REF, Name) shows only Name.
		if (ds.Columns.Count >= 1) {
			for (int i = 0; i < ds.Count; i++) {
				ds[i].Reference = new AlfaReference(ds[i][0].ToString());
			}
			ds.RemoveColumn(0);
		}
		ds.CreateDefaultInfo();
		return ds;
	}

    private void OnClosing(object sender, FormClosingEventArgs e)
    {
        // Only OK commits the text boxes; Cancel or closing the window discards edits, and nothing
        // is written when no DataSet control was found.
        if (this.DialogResult == DialogResult.OK)
        {
            reportDef.Query = edtQuery.Text;
            reportDef.QueryInstructions = edtInstructions.Text;
            if (controlDef != null)
            {
                controlDef.XmlDef = reportDef.GetDefAsString();
            }
        }
    }
}
}
