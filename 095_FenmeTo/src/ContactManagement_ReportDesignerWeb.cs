/*
 * Loads a contact-management report's query text and instructions into the editor view, lets the
 * user test-run the query, and saves edits back to the report control's XML definition.
 * OnEnterView finds the DataSet presentation control, parses its XML and copies Query and
 * Instructions into the view instance. OnExitView reads those two values back and stores the
 * serialized definition. The button handler runs the query as either a Briritor (AQL) or a native
 * SQL query and keeps the result in a field, which the presentation-data handler then hands to the
 * result grid.
 */
using System;
using System.Collections.Specialized;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;

using ITPlanSolution;


namespace FenmeTo {
  [AlfaClass("EditorHandler")]
  public class ContactManagement_ReportDesignerWeb : WebReportDesignerBase {
    /// <summary>
    /// Parsed report definition; stays null when no matching control exists, which makes OnExitView
    /// skip saving.
    /// </summary>
    ContactManagementReportDef report;
    /// <summary>
    /// Result of the last test run, cleared at the start of each check and left null when the query
    /// is blank or fails; OnGetResultDataSet shows whatever is held here.
    /// </summary>
    AlfaDataSet dsResult = null;  

    public ContactManagement_ReportDesignerWeb(){
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView) {
      try {
        InitBase(aView);
        // Create report from control definition
        AlfaViewDef viewDef = alfaReport.ViewDef;
        if (viewDef == null) {
          viewDef = alfaReport.CreateCustomReportView(ms);
        }
        // Find data set control
        AlfaControlDefArray defArray = viewDef.GetAllControls();
        // Stops at the first Presentation/DataSet control, so any later ones are ignored.
        for (int i = 0; i < defArray.Count; i++) {
          AlfaControlDef def = defArray[i];
          if (def.Type.Equals("Presentation") && def.SubType.Equals("DataSet")) {
            controlDef = def;
            break;
          }
        }
        if (controlDef != null) {
          report = new ContactManagementReportDef();
          report.ReadXml(controlDef.XmlDef);
          SetInstanceValues((AlfaView)aView);
        }
      } catch (Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    private void SetInstanceValues(AlfaView aView) {
      // "Query" and "Instructions" are the same keys that OnExitView and OnCheckDataSource read
      // back from the view context.
      aView.BaseInstance.PutValue("Query", report.Query);
      aView.BaseInstance.PutValue("Instructions", report.QueryInstructions);
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes) {
      // A false result means the view was closed without accepting, so the stored definition is
      // left unchanged.
      if (!bRes) return;

      try {
        if (controlDef != null && report != null) {
          report.Query = Cntx.GetStrValue(aView.BaseReference, "Query");
          report.QueryInstructions = Cntx.GetStrValue(aView.BaseReference, "Instructions");
          controlDef.XmlDef = report.GetDefAsString();
          ((ExpandDesigner)reportDesigner).SetChanges(alfaReport); // this will trigger refreshing of view
        }
      } catch (Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnButtonClick")]
    public void OnCheckDataSource(IAlfaView aView, IAlfaControl aBtn) {
      try {
        dsResult = null;
        string sql = Cntx.GetStrValue(aView.BaseReference, "Query").Trim();
        string instructions = Cntx.GetStrValue(aView.BaseReference, "Instructions");
        // Blank SQL returns before edtErrors is touched, so it keeps its previous message.
        if (string.IsNullOrWhiteSpace(sql)) return;

        dsResult = null;
        AlfaControl txtErrors = aView.FindControl("edtErrors") as AlfaControl;
        // This inner catch reports query failures as text in edtErrors rather than in the view's
        // error state; only other failures reach the outer catch.
        try {
          dsResult = ExecuteQuery(sql, instructions);
          if (txtErrors != null) {
            txtErrors.Data = SolTr.Translate("Data source has been evaluated without errors.");
            aView.PutCntxValue(txtErrors.Name, new AlfaStrValue(txtErrors.Data));
          }
        } catch (Exception exc) {
          if (txtErrors != null) {
            txtErrors.Data = exc.Message;
            aView.PutCntxValue(txtErrors.Name, new AlfaStrValue(txtErrors.Data));
          }
        }
      } catch (Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    private AlfaDataSet ExecuteQuery(string anSql, string anInstructions) {
      // AQL text goes through the Briritor parser and ignores the instructions; anything else runs
      // as native SQL together with the instructions.
      if (AlfaSqlParser.IsAQL(anSql)) {
        return ExecuteBriritorQuery(anSql);
      }
      return ExecuteNativeQuery(anSql, anInstructions);
    }

    private AlfaDataSet ExecuteBriritorQuery(string anSql) {
      anSql = AlfaSql.GetParametrizedSql(ms, anSql, AlfaReference.Empty, AlfaReference.Empty, (NameValueCollection)null);
      AlfaSqlQuery query = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
      if (query == null || query.SearchRoot == null) {
        throw new AlfaSolutionException(Tr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
      }
      AlfaClass cls = null;
      // A standard query names its class directly, while any other query's search root name is an
      // alias that is looked up in ClassAliasList.
      if (query.IsStandardQuery) {
        cls = ms.FindClassByName(query.SearchRoot.Name);
      } else {
        cls = ms.FindClassByName((string)query.ClassAliasList[query.SearchRoot.Name]);
      }
      if (cls == null) {
        throw new AlfaSolutionException(String.Format(Tr.Translate("Class {0} has not been found."), query.SearchRoot.Name));
      }
      query.PrepareSearchRoot(cls);
      query.Mandates = ms.Context.UserMandateMask;
      // Caps the test run at 100 records.
      query.MaxRecCount = 100;
      // parameterized queries with parameters associated with the query
      AlfaQueryParamArray queryParametersArray = new AlfaQueryParamArray();
      queryParametersArray = query.GetParameters();
      // Removes the query items tied to each named parameter, so the test runs without any
      // parameter values.
      for (int i = 0; i < queryParametersArray.Count; i++) {
        AlfaQueryParam queryParam = queryParametersArray[i];
        for (int j = 0; j < queryParam.Parameters.Count; j++) {
          string parameter = queryParam.Parameters[j];
          query.RemoveItemsByParameter(parameter);
        }
      }
      // default DataSetInfo info will be created if query's Info is null
      query.AutoDSInfo = false;
      AlfaDataSet dataSet = ms.GetDataSet(query);
      // When the data set comes back without info, one column info is created per column, in
      // column order.
      if (dataSet.Info == null) { 
        // just to set column names and columns' types
        dataSet.Info = new AlfaDataSetInfo();
        for (int i = 0; i < dataSet.Columns.Count; i++) {
          dataSet.Info.CreateColInfo(dataSet.Columns[i], i);
        }
      }
      return dataSet;
    }

    private AlfaDataSet ExecuteNativeQuery(string anSql, string anInstructions) {
      // parameterized queries with native queries that allow named parameters as ':name'
      AlfaNativeSql sql = new AlfaNativeSql(anSql, anInstructions);

      NativeSqlParser parser = new NativeSqlParser(ms);
      parser.Parse(anSql, false);
      NativeSqlParamArray paramsArray = parser.GetParams();
      parser.SetVars(sql, paramsArray, AlfaReference.Empty, AlfaReference.Empty);
      anSql = sql.Statement;

      AlfaDataSet dataSet = ms.GetDataSetSql(sql, -1);

      // The first column is taken as the object reference: each row's Reference is built from its
      // text and the column is then dropped, so a row (ref, Name, Phone) becomes (Name, Phone)
      // with its Reference set.
      if (dataSet.Columns.Count >= 1) {
        // set object references and remove references column
        for (int i = 0; i < dataSet.Count; i++) {
          dataSet[i].Reference = new AlfaReference(dataSet[i][0].ToString());
        }
        dataSet.RemoveColumn(0);
      }
      // just to set column names and columns' types
      dataSet.CreateDefaultInfo();

      return dataSet;
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetResultDataSet(AlfaPresentationDataSet anObject) {
      try {
        (anObject as PageableDataSetBasedPO).DataSet = dsResult;
      } catch (Exception exc) {
        anObject.CaptionBarException = exc;
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject) {
      try {
        anObject.SelectedObject = null;
      } catch (Exception exc) {
        anObject.CaptionBarException = exc;
      }
    }

  }  // ContactManagement_ReportDesignerWeb
} // FenmeTo
