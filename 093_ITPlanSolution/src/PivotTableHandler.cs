/*
 * Shows a report's data as a pivot grid in an HTML presentation object and manages saved grid
 * layouts. OnInitObject must run first: it creates the PivotTableManager and resolves the report
 * and the artifact the report runs against, keeping them in fields that later events read.
 * OnGetData reloads the data only when the report is not an optional analysis or the artifact has
 * changed, then renders the grid HTML on every call. Saving, clearing, loading and removing
 * layouts and drill-down all go through the manager, chosen by action name in the action,
 * selector, add and edit events. Bookmarks store the grid context that OnInitObject reads back.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PivotTableHandler : AlfaExecutable
    {
        public PivotTableHandler()
        {
        }

        /// <summary>
        /// Created in OnInitObject and used by every later event; until then it is null and those
        /// events fail into the error state.
        /// </summary>
        PivotTableManager ptm;
        /// <summary>
        /// The report whose data feeds the grid; OnGetData branches on its type.
        /// </summary>
        AlfaReport report;
        /// <summary>
        /// The object the report is computed for; OnGetData compares it with the selector value to
        /// decide whether to reload.
        /// </summary>
        AlfaReference artifactRef = AlfaReference.Empty;

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        {
            try
            {
                this.ptm = new PivotTableManager(Cntx);

				// Initialize report and artifactRef given by globals defined by the caller
                report = PivotTableManager.GetCurrentGlobalReport(anObject);
				var context = ptm.GetDevExpressReportContext(anObject.View);	// Will be needed below
				// A null global artifact becomes the empty reference, so the IsEmpty checks below
				// can run.
				artifactRef = PivotTableManager.GetCurrentGlobalArtifactRef(anObject) ?? AlfaReference.Empty;

				// If no artifact was set explicitly, use the view's base object as the artifact
				if (artifactRef.IsEmpty)
                {
					artifactRef = anObject.View.BaseReference;
                }

                // After the fallback above this is empty only when the view has no base reference
                // either; then the value already in the selector is read instead of being
                // overwritten.
                if (!artifactRef.IsEmpty)
                {
                    PutBaseArtifactToSelector(anObject.View, artifactRef);
                }
                else
                {
                    artifactRef = GetBaseArtifactFromSelector(anObject.View);
                }

                // Without a global report, the report is taken from the view definition's owner
                // tag and then from a "reportId" in the bookmark context; an "artifactRef" in that
                // context replaces the artifact chosen so far.
                if (report == null)
                {
                    report = anObject.View?.ViewDef?.OwnerTag as AlfaReport;
                    if (report == null && context.ContainsKey("reportId"))
                    {
						var reportId = new AlfaReference((string)context["reportId"]);
                        if (reportId.IsEmpty == false)
						{
                            report = Cntx.ModelSource.ReportManager.GetReport(reportId);
						}
					}
					if (context.ContainsKey("artifactRef"))
					{
                        var vref = new AlfaReference((string)context["artifactRef"]);
                        if (vref.IsEmpty == false)
						{
                            artifactRef = vref;
						}						
					}
					
                    // Only Query and NativeSql reports can feed the grid; anything else, or no
                    // report, ends initialisation with an error. This check runs only on this
                    // fallback path.
                    if ((report == null) || ((report.Type != AlfaReport.Types.NativeSql) && (report.Type != AlfaReport.Types.Query)))
                    {
                        throw new AlfaSolutionException(SolTr.Translate("No report found to create Pivot Grid from"));
                    }

                    var view = anObject.View;
					if (artifactRef.IsEmpty)
					{
                        artifactRef = view.BaseReference;
					}
                    if (artifactRef.IsEmpty == false)
                        PutBaseArtifactToSelector(view, artifactRef);
                    
                    // The found report is stored in the globals with no data yet; OnGetData
                    // supplies the data later.
                    PivotTableManager.SetPivotTableGlobalParameters(anObject, null, report);
                }
                ptm.ReportId = report.InstanceId;
                // The caption falls back to the report name when the caption is null.
                ptm.SuggestedCaption = report.Caption ?? report.Name;
                var def = new CustomPivotTableDef();
                // A fresh definition with the RD source type becomes current before stored user
                // definitions are checked.
                def.SourceType = PivotTableManager.PivotDataSourceType.RD;
                ptm.CurrentTableDef = def;
                ptm.CheckUserPivotTableDefs();

				// Based on the context loaded from a bookmark, update the layout
				ptm.SetDevExpressPivotTableDefFromContext(anObject.Globals, context);

                ptm.SetViewHelpIndex(anObject.View, def);

            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationHtml anObject)
        {
            try
            {
                // A null report, as left by a failed initialisation, throws here and the exception
                // goes to the error state.
                switch (report.Type)
                {
                    case AlfaReport.Types.Query:
                    case AlfaReport.Types.NativeSql:
                        var viewBaseReference = GetBaseArtifactFromSelector(anObject.View);
						// Data is kept only for an optional analysis whose artifact still equals
						// the selector value; any other report reloads on every call.
						if (report.AnalysisMode != AlfaReport.AnalysisModes.Optional || !artifactRef.Equals(viewBaseReference))
						{
							// If we are here, we need to change the reporting data because either the report is not a generic analysis
							// or the artifact (object view or key holder) is changed.
							
                            artifactRef = viewBaseReference;
							// A non-empty master reference takes precedence over the selector
							// value.
							var masterRef = anObject.MasterReference;
							if (masterRef.IsEmpty == false)
							{
								artifactRef = masterRef;
							}
							AlfaDataSet data;
							if (!report.ApplyToClass.IsEmptyOrNull() && artifactRef.IsEmpty) // The report itself is not a generic analysis. Now, we need to check if, the artifact is set.
							{
								data = new AlfaDataSet(); // Create a report on an empty dataset. If the artifact is not set, do not show results.
							}
							else
							{
								data = Helpers.SqlReportHelper.GetReportDataSet(report, anObject, artifactRef, Cntx);
							}
							PivotTableManager.SetPivotTableGlobalParameters(anObject, data, report);
						}
                        break;
                    default:
                        break;
                }

                // Buttons and HTML are produced on every call, whether or not the data was
                // reloaded.
                ptm.InitializePresentationObjectButtons(anObject);
                var html = ptm.GeneratePivotHtml(anObject, ptm.CurrentTableDef);

                anObject.HtmlText = html;
                ptm.SetCurrentPivotViewLayout(anObject.Globals);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnExport")]
        public virtual void OnExport(AlfaPresentationHtml anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The export content is the JavaScript result of the action, passed on unchanged.
                anInfo.ExportString = anInfo.JavaScriptResult;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationHtml anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "SavePivotTable":
						// Layout changes made in the client are pulled in first, so the save
						// writes the current layout under the current user definition.
						ptm.GetDevExpressLayoutUpdates(anObject);
						ptm.SaveDevExpressPivotTableLayout(ptm.CurrUserDefRef, "", ptm.CurrentLayoutData.ToSerializedString());

						anInfo.NextOperation = ButtonOperation.Refresh;
						anInfo.Message = SolTr.Translate("The Pivot Grid settings have been saved.");
						// Rescans are turned off; only the refresh operation is requested.
						anInfo.RescanAfterExecution = false;
						anInfo.RescanGUIAfterExecution = false;
                        break;
					case "ClearPivotTable":
						ptm.ClearDevExpressStoredLayouts(anObject);
						break;
					default:
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateBookmark")]
        public void OnCreateBookmark(AlfaPresentationObject anObject, AppBookMark bm)
        {
			// OnInitObject passes this context back to the manager when the bookmark is opened.
			// Unlike the other handlers this has no try block, so an exception here reaches the
			// caller.
			bm.ContextArgs = ptm.GetDevExpressPivotTableContext(anObject);
		}

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "LoadPivotTable":
                        var loadDs = ptm.GetDevExpressUserStoredLayouts();
                        anInfo.SelectorInfo.DataSet = loadDs;
                        // Loading allows one stored layout to be chosen; removing allows several.
                        anInfo.SelectorInfo.MultiSelect = false;
                        anInfo.SelectorInfo.Caption = "Select Settings to Load";
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        anInfo.SelectorInfo.SelectableClasses.Add("DevExpressPivotTableSettings");
                        break;
                    case "RemovePivotTable":
                        var removeDs = ptm.GetDevExpressUserStoredLayouts();
                        anInfo.SelectorInfo.DataSet = removeDs;
                        anInfo.SelectorInfo.MultiSelect = true;
                        anInfo.SelectorInfo.Caption = "Select Settings to Remove";
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        anInfo.SelectorInfo.SelectableClasses.Add("DevExpressPivotTableSettings");
                        break;
                    case "DevExpressSelector":
                        ptm.HandleDevExpressPivotDrillDownAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "LoadPivotTable":
                        // Completes the selector opened in OnGetSelector: the chosen layout
                        // becomes current and its last access is updated.
                        ptm.SetCurrentPivotGridLayout(anInfo.Reference);
                        ptm.UpdateCurrentLastAccess();
                        break;
                    case "RemovePivotTable":
                        // Removal first takes the current definition from the JavaScript result,
                        // then deletes every selected layout in the block.
                        ptm.CurrUserDef = anInfo.JavaScriptResult;
                        ptm.RemoveUserPivotTableDefs(anInfo.RefBlock);
                        break;
					
					case "DevExpressSelector":
						ptm.HandleDevExpressPivotDrillDownNavigation(anObject, anInfo);
						break;
				}
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name) 
                {
                    // All three actions do the same: pull the client's layout changes, put the
                    // manager into the globals under "PTM" and hand a temporary settings instance
                    // to the edit.
                    case "SaveAsPivotTable":
                        ptm.GetDevExpressLayoutUpdates(anObject);
                        anObject.Globals["PTM"] = ptm;
                        anInfo.Instance = ptm.CreateTmpSettingsInstance();
                        break;
                    case "ShowChartCustomizer":
                        ptm.GetDevExpressLayoutUpdates(anObject);
                        anObject.Globals["PTM"] = ptm;
                        anInfo.Instance = ptm.CreateTmpSettingsInstance();
                        break;
                    case "ShowTableCustomizer":
                        ptm.GetDevExpressLayoutUpdates(anObject);
                        anObject.Globals["PTM"] = ptm;
                        anInfo.Instance = ptm.CreateTmpSettingsInstance();
                        break;
                }
                
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
        }

        #region Private Functions
        /// <returns>
        /// Returns a reference to the selected object in the base artifact selector of the view.
        /// </returns>
        private AlfaReference GetBaseArtifactFromSelector(AlfaView aView)
        {
            return aView.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
        }

        private void PutBaseArtifactToSelector(IAlfaView aView, AlfaReference aRef)
        {
            // Writes the reference into the view context, shows it in the selector control when
            // that control exists, and refreshes the context instance when the view is an
            // AlfaView.
            aView.PutCntxValue(AlfaReport.BASEARTIFACTSELECTOR, new AlfaRefValue(aRef));
            var baseArtifactControl = aView.FindControl(AlfaReport.BASEARTIFACTSELECTOR) as AlfaControl;
            if (baseArtifactControl != null)
            {
                baseArtifactControl.RefImage = new AlfaRefImage(aRef);
            }
            (aView as AlfaView)?.UpdateContextInstance();
        }

        #endregion

    }
}
