/*
 * Runs the editor view for a report whose definition sits in a "Presentation"/"DataSet" control of
 * the report's view definition. OnEnterView loads that control's XML into a
 * UserManagementReportDef and copies its query and instructions into the view. OnExitView writes
 * the edited values back only when the view is confirmed. The button handler test-runs the query,
 * and OnGetResultDataSet later hands the stored result to the presentation grid. ExecuteQuery
 * sends the text down one of two paths: a parsed Briritor query or native SQL.
 */
using System;
using System.Data;


using QuanoLix;

using AlfaCore;

using PrideRen;
using ZendeLin;
using ZendeLin.Expand;

using ITPlanSolution;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class UserManagement_ReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Assigned only when a matching control is found on entry, so OnExitView checks it before
        /// writing anything back.
        /// </summary>
        ITPlanSolution.UserManagementReportDef report;
        /// <summary>
        /// Shared by OnCheckDataSource, which fills it, and OnGetResultDataSet, which hands it out.
        /// It stays null until a test run succeeds.
        /// </summary>
        AlfaCore.AlfaDataSet dsResult;

        public UserManagement_ReportDesignerWeb()
            : base()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitBase(aView);

                // A report without a view definition gets a custom report view created here, so
                // the control search below always has a definition to scan.
                QuanoLix.AlfaViewDef viewdef = alfaReport.ViewDef;
                if (viewdef == null)
                {
                    viewdef = alfaReport.CreateCustomReportView(ms);
                }

                // Only the first control with Type "Presentation" and SubType "DataSet" is taken.
                // If none matches, the inherited controlDef field keeps its previous value, which
                // is null on a fresh instance.
                QuanoLix.AlfaControlDefArray adefRootControls = viewdef.GetAllControls();
                for (int i = 0; i < adefRootControls.Count; i++)
                {
                    QuanoLix.AlfaControlDef controlDef = adefRootControls[i];
                    if (controlDef.Type.Equals("Presentation") && controlDef.SubType.Equals("DataSet"))
                    {
                        this.controlDef = controlDef;
                        break;
                    }
                }

                if (controlDef != null)
                {
                    report = new ITPlanSolution.UserManagementReportDef();
                    report.ReadXml(controlDef.XmlDef);

                    // The cast requires the concrete PrideRen.AlfaView, because the values are
                    // written through its BaseInstance.
                    SetInstanceValues((PrideRen.AlfaView)aView);
                }
            }
            catch (Exception e)
            {
                // Failures are recorded on the view's error state instead of being rethrown to the
                // caller.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        private void SetInstanceValues(PrideRen.AlfaView aView)
        {
            // The keys "Query" and "Instructions" must match the keys read back in OnExitView and
            // OnCheckDataSource.
            aView.BaseInstance.PutValue("Query", report.Query);
            aView.BaseInstance.PutValue("Instructions", report.QueryInstructions);
        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, System.Boolean bRes)
        {
            // When bRes is false nothing is read back, so any edits made in the view are dropped.
            if (!bRes)
            {
                return;
            }

            try
            {
                if (this.controlDef != null && this.report != null)
                {
                    report.Query = this.Cntx.GetStrValue(aView.BaseReference, "Query");
                    report.QueryInstructions = this.Cntx.GetStrValue(aView.BaseReference, "Instructions");
                    
                    // The definition is written back into the control's XmlDef first, and only
                    // then is the designer told about the changed report.
                    this.controlDef.XmlDef = report.GetDefAsString();
                    this.reportDesigner.SetChanges(alfaReport);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
        public void OnCheckDataSource(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                // Clearing here means an empty query or a failed run leaves the result grid with
                // no data, rather than the previous result.
                this.dsResult = null;
                // Only the query is trimmed; the instructions are passed on unchanged. A query
                // made only of whitespace returns with dsResult still null.
                string sql = this.Cntx.GetStrValue(aView.BaseReference, "Query").Trim();
                string instructions = this.Cntx.GetStrValue(aView.BaseReference, "Instructions");

                if (String.IsNullOrWhiteSpace(sql))
                {
                    return;
                }
                this.dsResult = null;

                // The label is optional: the query still runs when it is missing, but no success
                // or error text is shown.
                AlfaControl errLabel = aView.FindControl("edtErrors") as AlfaControl;

                // Query errors are caught here and shown as the label's text rather than as a view
                // error, so dsResult stays null and the view stays usable.
                try
                {
                    this.dsResult = ExecuteQuery(sql, instructions);
                    if (errLabel != null)
                    {
                        errLabel.Data = SolTr.Translate("Data source has been evaluated without errors.");
                        // Storing the text in the view context as well as on the control is what
                        // makes the view show the new message.
                        aView.PutCntxValue(errLabel.Name, new AlfaStrValue(errLabel.Data));
                    }
                }
                catch (Exception ex2)
                {
                    if (errLabel != null)
                    {
                        errLabel.Data = ex2.Message;
                        aView.PutCntxValue(errLabel.Name, new AlfaStrValue(errLabel.Data));
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        private AlfaCore.AlfaDataSet ExecuteQuery(string anSql, string anInstructions)
        {
            // IsAQL picks the path: text it recognizes goes to the Briritor parser, and everything
            // else runs as native SQL with the instructions.
            if (AlfaSqlParser.IsAQL(anSql))
            {
                return ExecuteBriritorQuery(anSql);
            }
            else
            {
                return ExecuteNativeQuery(anSql, anInstructions);
            }
        }

        private AlfaCore.AlfaDataSet ExecuteBriritorQuery(string anSql)
        {
            // Parameters are resolved with two empty references, so the test run has no object
            // context.
            anSql = AlfaSql.GetParametrizedSql(ms, anSql, QuanoLix.AlfaReference.Empty,
                QuanoLix.AlfaReference.Empty, null);
            AlfaSqlQuery query = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);

            // A query that cannot be created, or has no search root, is reported as an
            // AlfaSolutionException with a translated message.
            if (query == null || query.SearchRoot == null)
            {
                throw new QuanoLix.AlfaSolutionException(
                    AlfaCore.Tr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
            }

            AlfaCore.AlfaClass sourceClass = null;

            // For a standard query the search root's name is the class name. Otherwise the name is
            // an alias and is mapped to a class name through ClassAliasList.
            if (query.IsStandardQuery)
            {
                sourceClass = ms.FindClassByName(query.SearchRoot.Name);
            }
            else
            {
                sourceClass = ms.FindClassByName((string)query.ClassAliasList[query.SearchRoot.Name]);
            }

            if (sourceClass == null)
            {
                // The message names the search root, which for a non-standard query is the alias
                // rather than the resolved class name.
                throw new QuanoLix.AlfaSolutionException(
                    string.Format(
                        AlfaCore.Tr.Translate("Class {0} has not been found."), query.SearchRoot.Name));
            }

            query.PrepareSearchRoot(sourceClass);

            // The run is limited to the user's mandates and to at most 100 records, which keeps
            // the preview small.
            query.Mandates = this.ms.Context.UserMandateMask;
            query.MaxRecCount = 100;

            AlfaQueryParamArray qpar = new AlfaQueryParamArray();
            qpar = query.GetParameters();

            // Every item bound to any parameter of any query parameter is removed, so the test can
            // run without parameter values.
            for (int i = 0; i < qpar.Count; i++)
            {
                AlfaQueryParam alfaQueryParam = qpar[i];
                for (int j = 0; j < alfaQueryParam.Parameters.Count; j++)
                {
                    query.RemoveItemsByParameter(alfaQueryParam.Parameters[j]);
                }
            }

            // AutoDSInfo is turned off, so the Info block below builds one column info per column,
            // with its index, whenever the result has none.
            query.AutoDSInfo = false;
            AlfaCore.AlfaDataSet adsRes = this.ms.GetDataSet(query);

            if (adsRes.Info == null)
            {
                adsRes.Info = new AlfaDataSetInfo();
                for (int i = 0; i < adsRes.Columns.Count; i++)
                {
                    adsRes.Info.CreateColInfo(adsRes.Columns[i], i);
                }
            }

            return adsRes;
        }

        private AlfaCore.AlfaDataSet ExecuteNativeQuery(string anSql, string anInstructions)
        {
            AlfaNativeSql ns = new AlfaNativeSql(anSql, anInstructions);
            NativeSqlParser parser = new NativeSqlParser(ms);

            // The parse must run before GetParams. SetVars then binds the parameters into ns using
            // empty references, as the Briritor path does.
            parser.Parse(anSql, false);

            NativeSqlParamArray nspar = parser.GetParams();
            parser.SetVars(ns, nspar, QuanoLix.AlfaReference.Empty, QuanoLix.AlfaReference.Empty);

            anSql = ns.Statement;

            AlfaCore.AlfaDataSet ds = this.ms.GetDataSetSql(ns, -1);

            // Column 0 is taken as the row reference. For example, rows (id, name) end up with
            // references built from id, and only the name column stays visible.
            if (ds.Columns.Count >= 1)
            {
                for (int i = 0; i < ds.Count; ++i)
                {
                    ds[i].Reference = new QuanoLix.AlfaReference(ds[i][0].ToString());
                }
                ds.RemoveColumn(0);
            }

            ds.CreateDefaultInfo();
            return ds;
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
        public void OnGetResultDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Hands out the last test result, which is null until a check succeeds.
                anObject.DataSet = dsResult;
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                // This editor puts no object in the property grid.
                anObject.SelectedObject = null;
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }
    }
}
