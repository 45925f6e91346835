/*
 * Builds the toolbar and menus of a data workbench view and serves data to its visualizations:
 * data table, business charts, matrix (kanban), Gantt, portfolio report, card and data quality.
 * The current perspective of the workbench decides which buttons exist, which are enabled and
 * which query fragments are built. Init must run before any other member, because it stores the
 * workbench and creates the helpers that every other member reads. OnGetMatrixData and
 * OnGetGanttData keep the report objects they create in lastKanban and lastGantt. The matrix event
 * methods forward to that same lastKanban, so they depend on a prior OnGetMatrixData call, and
 * Cleanup disposes both reports. Data callbacks show errors in the caption bar of the presentation
 * object, while the query builders log errors and return whatever they had built so far.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.DataWorkbench;
using ITPlan.DataWorkbench;
using AlfaCore.DataWorkbench;
using AlfaCore.DataWorkbench.DataWorkbenchCard;

namespace ITPlanSolution
{
	/// <summary>
	/// Registered through the AlfaClass attribute under the name SolutionManagerHandler. Cntx is
	/// not declared in this class, so it comes from the AlfaExecutable base. Every data callback
	/// and button creator below reads the model source through it.
	/// </summary>
	[AlfaClass("SolutionManagerHandler")]
	public class StandardDataWorkbenchSemanticHandler : AlfaExecutable, IDataWorkbenchSemanticHandler
	{
		#region Members
		/// <summary>
		/// Compared with each standard button's Operation cast to int in CreateOperations. The
		/// button that matches is kept in btnEmpty. It is removed in a data-quality perspective and
		/// otherwise moved to the main toolbar.
		/// </summary>
		private const int UpdateFromITPediaActionId = 235;
		/// <summary>
		/// Set once by Init. Every method reads the configuration, current perspective, definition
		/// and data class through this field, so calls made before Init fail.
		/// </summary>
		private AlfaDataWorkbench _workbench;
		/// <summary>
		/// Created on the first CreateOperations run from a workbench view. While it is set, a
		/// later run on a workbench view with no DataWorkbench_Object global and no wizard parent
		/// leaves the toolbar unchanged.
		/// </summary>
		private AlfaButton btnStructureData;
		private AlfaButton btnShowPersp;
		/// <summary>
		/// The visualization switch buttons below are recreated under the Visualize menu on every
		/// CreateOperations run. In a workbench view, each one except the business chart button is
		/// disabled while its own perspective is current.
		/// </summary>
		private AlfaButton btnShowDataSet;
		/// <summary>
		/// Parent of the five chart-type entries. CreateSubChartButton reads this field, so it must
		/// be assigned before CreateSubChartOptions runs.
		/// </summary>
		private AlfaButton btnShowBusinessGraphics;
		/// <summary>
		/// The settings buttons are assigned only when the matching perspective is current in a
		/// workbench view. Otherwise they keep whatever an earlier run stored.
		/// </summary>
		private AlfaButton btnBusinessGraphicsSettings;
		private AlfaButton btnExportAll;
		private AlfaButton btnShowKanban;
		private AlfaButton btnShowGantt;
		private AlfaButton btnShowCard;
		private AlfaButton btnCardSettings;
		private AlfaButton btnKanbanSettings;
		private AlfaButton btnPortfolioSettings;
		private AlfaButton btnGanttSettings;
		private AlfaButton btnGanttExport;
		private AlfaButton btnHideShowPhaseLifeCycle;
		private AlfaButton btnSaveAsDefaultView;
		private AlfaButton btnShowDataQuality;
		private AlfaButton btnShowPortfolioReport;
		private AlfaButton btnDataQualitySettings;
		private AlfaButton btnSwitchToDefaultView;
		private AlfaButton btnRescanIndicators;
		private AlfaButton btnEditPhaseLifeCycle;
		private AlfaButton btnImportFromITPedia;
		private AlfaButton btnMergeDuplicateITPedia;
		/// <summary>
		/// The matrix report created by the latest OnGetMatrixData call. The seven matrix event
		/// handlers forward to it, so those events act on the report that produced the data
		/// currently shown.
		/// </summary>
		private KanbanReportDataWorkbench_ReportView lastKanban;
		/// <summary>
		/// The Gantt report from the latest OnGetGanttData call. Only Cleanup reads it, and it
		/// disposes it there.
		/// </summary>
		private DataWorkbenchCustomGanttReport lastGantt;
		private ITPediaManager _aITPediaMgr;
		/// <summary>
		/// Created by Init. OnGetCardData passes the card perspective, its template name and the
		/// workbench to this handler.
		/// </summary>
		private DataWorkbenchCardViewHandler _cardViewHandler;
		#endregion Members

		/// <summary>
		/// Must be the first call. It stores the workbench and builds the helper managers from
		/// Cntx, and calling it again replaces all of them.
		/// </summary>
		public void Init(AlfaDataWorkbench aDataWorkbench)
		{
			this._workbench = aDataWorkbench;
			this._aITPediaMgr = new ITPediaManager(this.Cntx);
			this._cardViewHandler = new DataWorkbenchCardViewHandler(this.Cntx);
		}

		/// <summary>
		/// Forwards a matrix action to the report built by the last OnGetMatrixData. Any exception
		/// becomes an error caption on the presentation object instead of reaching the caller.
		/// </summary>
		public void OnExecuteActionMatrix(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				this.lastKanban.OnExecuteAction(anObject, anInfo);
			}
			catch (Exception e)
			{
				// The exception is not rethrown, so the caller sees a normal return and the
				// message is left in the caption bar with the Error type.
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// Uses the same forwarding and error-caption pattern as OnExecuteActionMatrix, here for
		/// the create-instance event of the matrix.
		/// </summary>
		public void OnCreateInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				this.lastKanban.OnCreateInstance(anObject, anInfo);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// Uses the same pattern for the add-instance event. The matrix state it changes belongs to
		/// the report kept in lastKanban.
		/// </summary>
		public void OnAddInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				this.lastKanban.OnAddInstance(anObject, anInfo);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// Uses the same pattern for the drop check. Whatever lastKanban.OnCanDropItem stores in
		/// anInfo is the result the caller sees.
		/// </summary>
		public void OnCanDropItemMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				this.lastKanban.OnCanDropItem(anObject, anInfo);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// Uses the same pattern for the before-navigate event of the matrix.
		/// </summary>
		public void OnBeforeNavigateMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				this.lastKanban.OnBeforeNavigate(anObject, anInfo);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// Uses the same pattern for moving an item between matrix cells.
		/// </summary>
		public void OnMoveItemMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				this.lastKanban.OnMoveItem(anObject, anInfo);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// Uses the same pattern for detaching an instance from the matrix.
		/// </summary>
		public void OnDetachInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				this.lastKanban.OnDetachInstance(anObject, anInfo);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// Builds a fresh matrix report for every data request and stores it in lastKanban before
		/// filling the matrix. Later matrix events therefore use this report.
		/// </summary>
		public void OnGetMatrixData(AlfaMatrix anObject)
		{
			try
			{
				// The field is assigned before OnGetData, so a failure inside OnGetData still
				// leaves the new report in lastKanban. A failure in the constructor leaves the
				// previous report in place.
				this.lastKanban = new KanbanReportDataWorkbench_ReportView(this._workbench, this.Cntx);
				this.lastKanban.OnGetData(anObject);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// Same approach as OnGetMatrixData for the Gantt diagram. The new report replaces
		/// lastGantt before its data is read.
		/// </summary>
		public void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				this.lastGantt = new DataWorkbenchCustomGanttReport(this._workbench, this.Cntx);
				this.lastGantt.OnGetGanttData(anObject);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// A portfolio report is created for each request and is not kept. No later event refers to
		/// it after it has filled anObject.
		/// </summary>
		public void OnGetPortfolioReportBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				DataWorkbenchCustomPortfolioReport reportObj = new DataWorkbenchCustomPortfolioReport(this._workbench, this.Cntx);
				reportObj.OnGetReportData(anObject);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// The current perspective must be a DataWorkbenchCardDef. Any other perspective makes the
		/// cast throw, and the message then appears in the caption bar.
		/// </summary>
		public void OnGetCardData(AlfaPresentationWidget anObject)
		{
			try
			{
				DataWorkbenchCardDef cardDef = (DataWorkbenchCardDef)this._workbench.CurrentPerspective;
				// When no widget has the card template's name, only a warning is logged.
				// GetCardData is still called with that template name.
				if (this.Cntx.ModelSource.ViewManager.Widgets.FindByName(cardDef.CardTemplate) == null)
				{
					LogHelper.WriteWarning(LogSubjects.Exception, Tr.Translate(DataWorkbenchSemanricHandlerTexts.MISSING_OR_INVALID_WIDGET_CONFIGURATION));
				}
				this._cardViewHandler.GetCardData(anObject, cardDef, cardDef.CardTemplate, this._workbench);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// A new chart report is created for each request. Like the portfolio report, it is not
		/// stored on this handler.
		/// </summary>
		public void OnGetBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				BusinessChartDataWorkbench_ReportView source = new BusinessChartDataWorkbench_ReportView(this._workbench, this.Cntx);
				source.OnGetBusinessGraphic(anObject);
			}
			catch (Exception e)
			{
				anObject.CaptionBarString = e.Message;
				anObject.CaptionBarType = CaptionBarType.Error;
			}
		}

		/// <summary>
		/// column names
		/// </summary>
		/// <param name="bIncludeAllColumns"></param>
		/// <returns></returns>
		public (string, string, string) GetQueryPartsForChart(bool bIncludeAllColumns = false, bool bIncludeIndicators = false, string sortType = "")
		{
			// Returns three comma-separated SQL fragments: the select list, the GROUP BY list and
			// the ORDER BY list. All three stay empty when the current perspective has no chart
			// XML, and also when an exception is caught before any column is added.
			string fieldColumns = "";
			string groupByColumns = "";
			string orderByColumns = "";
			try
			{
				// The chart XML comes from a data-quality perspective, or from a business-chart
				// perspective with a non-empty definition. With no XML, no columns are produced.
				string bchDef = "";
				DataWorkbenchDataQualityDef dqDef = this._workbench.CurrentPerspective as DataWorkbenchDataQualityDef;
				if (dqDef != null)
				{
					bchDef = dqDef.BusinessChartXmlDef;
				}

				DataWorkbenchBusinessChartDef chartDef = this._workbench.CurrentPerspective as DataWorkbenchBusinessChartDef;
				if (chartDef != null && !string.IsNullOrEmpty(chartDef.BusinessChartXmlDef))
				{
					bchDef = chartDef.BusinessChartXmlDef;
				}

				if (!string.IsNullOrEmpty(bchDef))
				{
					BusinessChartDataWorkbenchReportDef reportDef = new BusinessChartDataWorkbenchReportDef();
					reportDef.DataWorkbench = this._workbench;
					reportDef.ReadXml(bchDef);
					AlfaStrArray columns = new AlfaStrArray();
					AlfaStrArray orderByColumnsArr = new AlfaStrArray();
					// Chart-only mode collects the pipe-separated X columns, then the Y column,
					// then any pipe-separated series columns. Example: XColumns "Region|Year",
					// YColumn "Cost" and SerieColumns "Type" give Region, Year, Cost, Type.
					if (!bIncludeAllColumns)
					{
						columns = new AlfaStrArray(reportDef.XColumns, "|");
						if (!string.IsNullOrEmpty(sortType))
						{
							// Only the Y column is sorted, and only when sortType is non-empty.
							// Without a sortType, orderByColumnsArr stays empty and so does the
							// ORDER BY fragment.
							orderByColumnsArr = new AlfaStrArray(reportDef.YColumn, "|");
						}
						if (!string.IsNullOrEmpty(reportDef.YColumn))
						{
							columns.Add(reportDef.YColumn);
						}
						if (!string.IsNullOrEmpty(reportDef.SerieColumns))
						{
							AlfaStrArray serieArray = new AlfaStrArray(reportDef.SerieColumns, "|");
							columns.AddRange(serieArray);
						}
					}
					else
					{
						// All-columns mode takes the workbench's visible properties for chart
						// visualizations. Indicators, role types and generic attributes are added
						// only when bIncludeIndicators is set.
						AlfaQueryPropArray colArr = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(this.Cntx.ModelSource, this._workbench);
						if (bIncludeIndicators)
						{
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "Property"));
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "Indicator"));
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "RoleType"));
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "GenericAttribute"));
						}
						else
						{
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "Property"));
						}
					}

					// Duplicates are removed so that a column named both as X and as series
					// produces one select item and one group item.
					columns.RemoveDuplications();
					AlfaClass dataClass = this._workbench.GetClass();
					for (int colIdx = 0; colIdx < columns.Count; colIdx++)
					{
						// Columns that resolve to no visible property are skipped. The chart count
						// column is the one exception: it can still be added to the ORDER BY list,
						// quoted by its own name.
						AlfaQueryProperty qryProp = this._workbench.GetFirstVisibleProperty(columns[colIdx], null);
						if (qryProp == null)
						{
							if (columns[colIdx] == DataWorkbenchManager.CHART_COUNT_COLUMN_NAME)
							{
								if (orderByColumnsArr.Contains(columns[colIdx]))
								{
									if (!string.IsNullOrEmpty(orderByColumns))
									{
										orderByColumns += ",";
									}
									orderByColumns += @$"""{columns[colIdx]}"" {sortType} ";
								}
							}
							continue;
						}

						// A plain property is dropped when its class or property cannot be found,
						// or when its type is RefImageArray. This holds both for the data class
						// and for a related class. Indicators, role types and generic attributes
						// skip these checks.
						if (qryProp.Type == "Property")
						{
							if (qryProp.ClassName != dataClass.Name)
							{
								AlfaClass relClass = this.Cntx.ModelSource.FindClassByName(qryProp.ClassName);
								if (relClass == null)
									continue;

								var relProp = relClass.GetProperty(qryProp.Name);
								if (relProp == null)
									continue;

								if (relProp.Type == AlfaValueType.RefImageArray)
								{
									continue;
								}
							}
							else
							{
								var localProp = dataClass.GetProperty(qryProp.Name);
								if (localProp == null || localProp.Type == AlfaValueType.RefImageArray)
								{
									continue;
								}
							}
						}

						// A comma goes before every item except the first, so fieldColumns and
						// groupByColumns always hold the same number of items.
						string colName = qryProp.Name;
						if (!string.IsNullOrEmpty(fieldColumns))
						{
							fieldColumns += ",";
							groupByColumns += ",";
						}
						// The ORDER BY separator is decided on its own because only the sorted
						// columns reach that list.
						if (orderByColumnsArr.Contains(columns[colIdx]))
						{
							if (!string.IsNullOrEmpty(orderByColumns))
							{
								orderByColumns += ",";
							}
						}

						// Generic attributes are referenced as "alias.name" and labelled with
						// ShowName, while other columns use their quoted name for both. Example:
						// Region, then Cost with sortType DESC, gives ' "Region" AS "Region",
						// "Cost" AS "Cost"', '"Region","Cost"' and '"Cost" DESC '.
						if (qryProp.Type == "GenericAttribute")
						{
							fieldColumns += @$" ""{qryProp.ClassAlias}.{colName}"" AS ""{qryProp.ShowName}""";
							groupByColumns += @$"""{qryProp.ClassAlias}.{colName}""";
							if (orderByColumnsArr.Contains(columns[colIdx]))
							{
								orderByColumns += @$"""{qryProp.ClassAlias}.{colName}"" {sortType} ";
							}
						}
						else
						{
							fieldColumns += @$" ""{colName}"" AS ""{colName}""";
							groupByColumns += @$"""{colName}""";
							if (orderByColumnsArr.Contains(columns[colIdx]))
							{
								orderByColumns += @$"""{colName}"" {sortType} ";
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Failures are only logged at debug level. Callers receive the fragments built up
				// to the failing column.
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
			}
			return (fieldColumns, groupByColumns, orderByColumns);
		}

		/// <summary>
		/// Builds the select list and the GROUP BY list for the portfolio report of the current
		/// perspective. There is no ORDER BY part, and a calculated property is inlined as its
		/// query expression instead of being read by name.
		/// </summary>
		public (string, string) GetQueryPartsForPortfolioReport(bool bIncludeAllColumns = false,
			bool bIncludeIndicators = false)
		{
			string fieldColumns = "";
			string groupColumns = "";
			try
			{
				string prtfRptDef = "";
				DataWorkbenchPortfolioReportDef portDef = this._workbench.CurrentPerspective as DataWorkbenchPortfolioReportDef;
				if (portDef != null)
				{
					prtfRptDef = portDef.ReportDef;
				}

				if (!string.IsNullOrEmpty(prtfRptDef))
				{
					DataWorkbenchCustomPortfolioReportDef portfolioDef = new DataWorkbenchCustomPortfolioReportDef(this._workbench);
					portfolioDef.ReadXml(prtfRptDef);

					AlfaStrArray columns = new AlfaStrArray();
					AlfaQueryPropArray colArr = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(this.Cntx.ModelSource, this._workbench);
					// Default mode uses only the X, Y and P value columns that the portfolio
					// definition names. Empty names are skipped, so a report with just X and Y
					// yields two columns.
					if (!bIncludeAllColumns)
					{
						if (!string.IsNullOrEmpty(portfolioDef.XValColumn))
						{
							columns.Add(portfolioDef.XValColumn);
						}
						if (!string.IsNullOrEmpty(portfolioDef.YValColumn))
						{
							columns.Add(portfolioDef.YValColumn);
						}
						if (!string.IsNullOrEmpty(portfolioDef.PValColumn))
						{
							columns.Add(portfolioDef.PValColumn);
						}
					}
					else
					{
						if (bIncludeIndicators)
						{
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "Property"));
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "Indicator"));
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "RoleType"));
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "GenericAttribute"));
						}
						else
						{
							columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, "Property"));
						}
					}

					columns.RemoveDuplications();
					// View names for calculated properties are gathered from all visible columns.
					// They are reduced to those the database reports as valid, and that list is
					// passed to every formula lookup below.
					AlfaStrArray calculatedViews = AlfaDataWorkbench.GetViewNamesForCalculatedProps(this.Cntx.ModelSource, colArr);
					AlfaStrArray validViewNames = this.Cntx.ModelSource.DB.GetValidCalculatedPropertyDbViews(calculatedViews);
					AlfaClass dataClass = this._workbench.GetClass();
					for (int colIdx = 0; colIdx < columns.Count; colIdx++)
					{
						AlfaQueryProperty qryProp = this._workbench.GetFirstVisibleProperty(columns[colIdx], null);
						if (qryProp == null)
						{
							continue;
						}

						// calcFormula stays empty for columns that are not Property and for
						// properties that are not calculated. Those columns are then selected by
						// name.
						string calcFormula = "";
						if (qryProp.Type == "Property")
						{
							if (qryProp.ClassName != dataClass.Name)
							{
								AlfaClass relClass = this.Cntx.ModelSource.FindClassByName(qryProp.ClassName);
								if (relClass == null)
									continue;

								var relProp = relClass.GetProperty(qryProp.Name);
								// Same skip rules as the chart version: an unknown class, an
								// unknown property or a RefImageArray type drops the column.
								if (relProp == null || relProp.Type == AlfaValueType.RefImageArray)
									continue;
								if (relProp.IsCalculated)
								{
									calcFormula = relClass.GetCalculatedPropertyQuery(this.Cntx.ModelSource, relProp,
										null, false, null, validViewNames);
								}
							}
							else
							{
								var localProp = dataClass.GetProperty(qryProp.Name);
								if (localProp == null || localProp.Type == AlfaValueType.RefImageArray)
								{
									continue;
								}
								if (localProp.IsCalculated)
								{
									calcFormula = dataClass.GetCalculatedPropertyQuery(this.Cntx.ModelSource, localProp,
										null, false, null, validViewNames);
								}
							}
						}

						string colName = qryProp.Name;
						if (!string.IsNullOrEmpty(fieldColumns))
						{
							fieldColumns += ",";
							groupColumns += ",";
						}

						if (qryProp.Type == "GenericAttribute")
						{
							fieldColumns += @$" ""{qryProp.ClassAlias}.{colName}"" AS ""{qryProp.ShowName}""";
							groupColumns += @$"""{qryProp.ClassAlias}.{colName}""";
						}
						else
						{
							// A calculated property is selected as '(formula) AS "name"' but is
							// still grouped by its quoted name.
							if (!string.IsNullOrEmpty(calcFormula))
							{
								fieldColumns += @$" ({calcFormula}) AS ""{colName}""";
							}
							else
							{
								fieldColumns += @$" ""{colName}"" AS ""{colName}""";
							}
							groupColumns += @$"""{colName}""";
						}
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
			}
			return (fieldColumns, groupColumns);
		}

		/// <summary>
		/// Lists the visible columns a portfolio chart can use, and returns an empty array unless
		/// the current perspective is a portfolio report. With bForImage set, every visible column
		/// is returned without filtering.
		/// </summary>
		public AlfaQueryPropArray GetPropertiesForPortfolioChart(bool bForImage = false)
		{
			AlfaQueryPropArray columns = new AlfaQueryPropArray();
			// Status and ObjectState are accepted by name as string properties, in addition to
			// strings that carry enum info.
			AlfaStrArray colFilter = new AlfaStrArray(@"Status,ObjectState", @",");
			try
			{
				if (this._workbench.CurrentPerspective is DataWorkbenchPortfolioReportDef)
				{
					AlfaClass dataClass = this._workbench.GetClass();
					AlfaQueryPropArray colArr = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(this.Cntx.ModelSource, this._workbench);
					// colArr?.Count makes the loop run zero times when no visible properties come
					// back, because j < null is false for a nullable int.
					for (int j = 0; j < colArr?.Count; j++)
					{
						AlfaQueryProperty query = colArr[j];
						if (bForImage)
						{
							columns.Add(query);
							continue;
						}

						if (query.IsProperty)
						{
							// A property that GetProperty cannot resolve is skipped, and the
							// remaining columns are still checked.
							AlfaProperty prop = query.GetProperty(this.Cntx.ModelSource);
							if (prop == null)
							{
								continue;
							}
							// Accepted columns are numeric and date properties, the filtered
							// strings, all indicators, and generic attributes of Real or Date
							// type. Role types and every other column are dropped.
							if (prop.Type == AlfaValueType.Numeric || prop.Type == AlfaValueType.Date)
							{
								columns.Add(query);
							}
							else if (prop.Type == AlfaValueType.String &&
								(colFilter.Contains(prop.Name) || !string.IsNullOrEmpty(prop.EnumInfo)))
							{
								columns.Add(query);
							}
							continue;
						}
						if (query.Type == "Indicator")
						{
							columns.Add(query);
							continue;
						}

						if (query.Type == "GenericAttribute")
						{
							if (this._workbench.GenericAttributeTypeMatch(query, AttributeType.Real))
							{
								columns.Add(query);
							}
							else if (this._workbench.GenericAttributeTypeMatch(query, AttributeType.Date))
							{
								columns.Add(query);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
			}
			return columns;
		}

		/// <summary>
		/// Same shape as GetPropertiesForPortfolioChart, but for a kanban perspective and with
		/// grouping rules. It accepts references, enum strings, Status and ObjectState, all
		/// indicators and role types, and Real or Date generic attributes.
		/// </summary>
		public AlfaQueryPropArray GetPropertiesForKanban(bool bForImage = false)
		{
			AlfaQueryPropArray columns = new AlfaQueryPropArray();
			AlfaStrArray colFilter = new AlfaStrArray(@"Status,ObjectState", @",");
			try
			{
				if (this._workbench.CurrentPerspective is DataWorkbenchKanbanReportDef)
				{
					AlfaClass dataClass = this._workbench.GetClass();
					AlfaQueryPropArray colArr = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(this.Cntx.ModelSource, this._workbench);
					for (int j = 0; j < colArr?.Count; j++)
					{
						AlfaQueryProperty query = colArr[j];
						if (bForImage)
						{
							columns.Add(query);
							continue;
						}

						if (query.IsProperty)
						{

							AlfaProperty prop = query.GetProperty(this.Cntx.ModelSource);
							if (prop == null)
							{
								continue;
							}
							// Container properties are excluded unless their type is Reference.
							// The remaining properties pass only if they are Status or
							// ObjectState, enum strings, or references. Example: a plain numeric
							// property without enum info is dropped.
							if (!prop.IsContainer() || prop.Type == AlfaValueType.Reference)
							{
								if (colFilter.Contains(prop.Name) ||
									(prop.Type == AlfaValueType.String &&
										!string.IsNullOrEmpty(prop.EnumInfo)) ||
									prop.Type == AlfaValueType.Reference)
								{
									columns.Add(query);
								}
							}
						}
						else if (query.Type == "Indicator" || query.Type == "RoleType")
						{
							columns.Add(query);
						}

						else if (query.Type == "GenericAttribute")
						{
							if (this._workbench.GenericAttributeTypeMatch(query, AttributeType.Real))
							{
								columns.Add(query);
							}
							else if (this._workbench.GenericAttributeTypeMatch(query, AttributeType.Date))
							{
								columns.Add(query);
							}
						}

					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
			}
			return columns;
		}

		/// <summary>
		/// column names
		/// </summary>
		/// <param name="bIncludeAllColumns"></param>
		/// <returns></returns>
		public Tuple<string, string> GetQueryPartsForKanban(bool bIncludeAllColumns = false,
			bool bIncludeIndicators = false)
		{
			// Returns a select list and a matching comma list of quoted names, built only for a
			// kanban perspective. Both strings are empty otherwise or when an exception is caught
			// first.
			string fieldColumns = "";
			string distinctColumns = "";
			try
			{
				if (this._workbench.CurrentPerspective is DataWorkbenchKanbanReportDef)
				{
					AlfaStrArray columns = new AlfaStrArray();

					AlfaQueryPropArray colArr = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(this.Cntx.ModelSource, this._workbench);
					// The empty type filter asks VisibleColumnNames for every visible column, and
					// REFSTR is appended after them.
					columns.Adjoin(this._workbench.Cnfg.VisibleColumnNames(colArr, ""));
					columns.Adjoin("REFSTR");

					AlfaClass dataClass = this._workbench.GetClass();
					for (int colIdx = 0; colIdx < columns.Count; colIdx++)
					{
						// Names are resolved in colArr itself, so REFSTR reaches the output only
						// if colArr holds a property of that name.
						AlfaQueryProperty qryProp = colArr.FindByName(columns[colIdx]);
						if (qryProp == null)
						{
							continue;
						}

						string colName = qryProp.Name;
						if (!string.IsNullOrEmpty(fieldColumns))
						{
							fieldColumns += ",";
							distinctColumns += ",";
						}

						fieldColumns += @$" ""{colName}"" AS ""{colName}""";
						distinctColumns += @$"""{colName}""";
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
			}
			return new Tuple<string, string>(fieldColumns, distinctColumns);
		}
		#region BusinessGraphics
		/// <summary>
		/// Builds the view link of the workbench named dwName and adjusts it to configName, with
		/// perspectiveName passed as the last argument. Buttons shown outside a workbench view get
		/// this as their View.
		/// </summary>
		string GetDWBVisualizeSubitemViewName(string perspectiveName, string dwName, string configName)
		{
			string viewName = AlfaViewDef.AdjustViewNameToConfiguration(
				AlfaObjectDef.CreateViewLink(AlfaViewType.DataWorkbench, dwName), configName, true, perspectiveName);
			return viewName;
		}

		/// <summary>
		/// Creates one chart-type entry under btnShowBusinessGraphics. Tag1 stores the chart type
		/// name, which is later used to tell the chart types apart.
		/// </summary>
		private void CreateSubChartButton(AlfaDataWorkbench _workbench,
			AlfaPresentationObject anObject,
			string buttonCaption,
			string buttonHint,
			string aChartType,
			bool bFromDWBView,
			bool bSubmenuEnabled,
			DataWorkbenchBusinessChartDef chartDef,
			string chartTypeName, string pictureName, ref int btnCounter)
		{
			AlfaButton btn = _workbench.CreateToolbarButton(anObject, this.btnShowBusinessGraphics,
				AlfaDataWorkbench.EventType.OnSwitchToChart, buttonCaption, buttonHint, ref btnCounter,
				false);
			btn.Tag1 = chartTypeName;
			// The entry is checked when its name equals the chart perspective's ChartType, or when
			// the chart XML contains the exact text ' bgType="PieChart" ' (for the pie entry),
			// spaces included.
			btn.Checked = aChartType == chartTypeName || (chartDef != null ? chartDef.BusinessChartXmlDef.Contains(" bgType=\"" + chartTypeName + "\" ") : false);
			// A checked entry is disabled unless bSubmenuEnabled, and unchecked entries are always
			// enabled. Only unchecked entries show their icon.
			btn.Enabled = bSubmenuEnabled || !btn.Checked;
			if (!btn.Checked)
			{
				btn.Picture = pictureName;
			}
			else
			{
				btn.Picture = "";
			}

			btn.RescanAfterExecution = false;
			// Outside a workbench view the entry becomes a Custom button. Its view link uses the
			// button name plus "_" plus the chart type as the perspective name.
			if (!bFromDWBView)
			{
				btn.Operation = ButtonOperation.Custom;
				string configName = this._workbench.Def.ConfigName;
				string camelOfDwb = this._workbench.Def.Name;
				btn.View = GetDWBVisualizeSubitemViewName(btn.Name + "_" + chartTypeName, camelOfDwb, configName);
			}
		}

		/// <summary>
		/// Adds the five chart-type entries in the order bar, line, pie, radar, doughnut. A checked
		/// entry is disabled only while a business-chart perspective is shown inside a workbench
		/// view; outside a workbench view every entry stays enabled.
		/// </summary>
		private void CreateSubChartOptions(AlfaPresentationObject anObject, AlfaButton aParent, ref int btnCounter)
		{
			try
			{
				string aChartType = "";
				bool bSubmenuEnabled = true;
				if (this._workbench.CurrentPerspective is DataWorkbenchBusinessChartDef)
				{
					bSubmenuEnabled = false;
				}

				bool bFromDWBView = anObject.View.IsDataWorkbench;
				if (!bFromDWBView)
				{
					bSubmenuEnabled = true;
				}

				DataWorkbenchBusinessChartDef chartDef = null;
				// The chart definition is taken from the first Chart-type perspective of the
				// configuration, not from the current perspective. The checked entry therefore
				// reflects the configured chart type even while another visualization is shown.
				DataWorkbenchPerspectiveDef persp = this._workbench.Cnfg.Perspectives.Find(p =>
					p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Chart);
				chartDef = (DataWorkbenchBusinessChartDef)persp;
				if (chartDef != null && !string.IsNullOrEmpty(((DataWorkbenchBusinessChartDef)persp).ChartType))
				{
					aChartType = ((DataWorkbenchBusinessChartDef)persp).ChartType;
				}

				CreateSubChartButton(this._workbench, anObject, Tr.Translate(AlfaUIControlTexts.BarChart.GetDescription()),
					"", aChartType,
					bFromDWBView, bSubmenuEnabled, chartDef, "BarChart", "alfa alfa-icon-bar-chart", ref btnCounter);
				CreateSubChartButton(this._workbench, anObject, Tr.Translate(AlfaUIControlTexts.LineChart.GetDescription()),
					"", aChartType, bFromDWBView,
					bSubmenuEnabled, chartDef, "LineChart", "alfa alfa-icon-line-chart", ref btnCounter);
				CreateSubChartButton(this._workbench, anObject, Tr.Translate(AlfaUIControlTexts.PieChart.GetDescription()),
					"", aChartType,
					bFromDWBView, bSubmenuEnabled, chartDef, "PieChart", "alfa alfa-icon-pie-chart", ref btnCounter);
				CreateSubChartButton(this._workbench, anObject, Tr.Translate(AlfaUIControlTexts.RadarChart.GetDescription()),
					"", aChartType,
					bFromDWBView, bSubmenuEnabled, chartDef, "RadarChart", "alfa alfa-icon-radar-chart", ref btnCounter);
				CreateSubChartButton(this._workbench, anObject, Tr.Translate(AlfaUIControlTexts.DoughnutChart.GetDescription()), "", aChartType,
					bFromDWBView, bSubmenuEnabled, chartDef, "DoughnutChart", "alfa alfa-icon-donut-chart", ref btnCounter);

			}
			catch (Exception e)
			{
				// Failures are only logged, and CreateOperations goes on with the remaining switch
				// buttons.
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
			}
		}

	    #endregion

		/// <summary>
		/// Builds or rebuilds the toolbar of a workbench view or of a view outside the workbench.
		/// The steps run in this order: collect the standard buttons, add New and Structure
		/// Columns, recreate the Visualize menu and its switch entries, add settings buttons for
		/// the current perspective, then set enabled states. btnCounter is passed by ref to every
		/// creator shown here, which increment it as they add buttons.
		/// </summary>
		public void CreateOperations(AlfaPresentationObject anObject)
		{
			bool bFromDWBView = anObject.View.IsDataWorkbench;
			// A view hosted in a content area item gets switch buttons whose Name is the hosting
			// item's id, and it gets no card switch.
			bool isContainedDwbView = anObject.View.HostingContentAreaItemButton is not null;

			// The view's Globals must hold DataWorkbench_Name as a string. It is used only to
			// build view links for buttons outside a workbench view.
			string dwName = (string)((AlfaPresentationObject)anObject.View).Globals["DataWorkbench_Name"];
			// These flags drive every later choice: which settings button is added, which switch
			// button is disabled, and which standard buttons are hidden or moved.
			bool bIsDataSet = (this._workbench.CurrentPerspective is DataWorkbenchDataSetDef);
			bool bIsKanban = (this._workbench.CurrentPerspective is DataWorkbenchKanbanReportDef);
			bool bIsChart = (this._workbench.CurrentPerspective is DataWorkbenchBusinessChartDef);
			bool bIsGantt = (this._workbench.CurrentPerspective is DataWorkbenchGanttReportDef);
			bool bIsDataQuality = (this._workbench.CurrentPerspective is DataWorkbenchDataQualityDef);
			bool bIsPortfolioReport = (this._workbench.CurrentPerspective is DataWorkbenchPortfolioReportDef);
			bool bIsCard = (this._workbench.CurrentPerspective is DataWorkbenchCardDef);

			AlfaClass aClass = this.Cntx.FindClassByName(this._workbench.Def.ClassName);
			AlfaDataWorkbench workbench = (AlfaDataWorkbench)anObject.Globals["DataWorkbench_Object"];

			bool isWizard = anObject.View.HasWizardParent();

			// Example: a second call on the same workbench view, with no DataWorkbench_Object
			// global and no wizard parent, skips this whole block because btnStructureData is
			// already set.
			if ((this.btnStructureData == null || !bFromDWBView || workbench != null) || isWizard)
			{
				AlfaButton btnExport = null;
				AlfaButton btnEdit = null;
				AlfaButton btnDelete = null;
				AlfaButton btnNavigate = null;
				AlfaButton btnExportAll = null;
				AlfaButton btnEmpty = null;
				AlfaButton btnNewClassOperationChild = null;

				int btnCounter = 0;
				if (bFromDWBView)
				{
					// Standard buttons are identified by name. "&New" with a ClassOperation tag is
					// the class New button, and any other name starting with "&" is ignored. Edit
					// also matches a button with the Edit operation and the Edit caption.
					for (int i = 0; i < anObject.Buttons.Count; i++)
					{
						AlfaButton btn = anObject.Buttons[i];
						if (btn.Name == "&New" && btn.Tag is ClassOperation )
						{
							btnNewClassOperationChild = btn;
						}
						else
						if (!btn.Name.StartsWith("&"))
						{
							if (btn.Name == "Export")
							{
								btnExport = btn;
							}
							else if (btn.Name == "Edit" || (btn.Operation == ButtonOperation.Edit && btn.Caption == Tr.TranslateMM("Edit")))
							{
								btnEdit = btn;
							}
							else if (btn.Name == "Delete")
							{
								btnDelete = btn;
							}
							else if (btn.Name == "Navigate")
							{
								btnNavigate = btn;
							}
							else if ((int)btn.Operation == UpdateFromITPediaActionId)
							{
								btnEmpty = btn;
							}
						}
					}

					// In a data-quality perspective the button matched by
					// UpdateFromITPediaActionId is removed. In other perspectives it is moved to
					// the main toolbar further down.
					if (btnEmpty != null && bIsDataQuality)
					{
						anObject.Buttons.Remove(btnEmpty);
					}

					// An existing New button is only ever hidden here, and only outside the
					// data-table perspective. A button that was already hidden stays hidden.
					if (btnNewClassOperationChild != null)
					{
						if (btnNewClassOperationChild.Visible)
						{
							btnNewClassOperationChild.Visible = bIsDataSet;
						}
					}
					else
					if (bIsDataSet && this._workbench.Def.EnableClassOperations && this.Cntx.ModelSource.User.CurrentProfile.Type == UserProfileType.ReadWrite)
					{
						// here we have to add the auto created operation for a class
						// Check if has a new instance
						AlfaClass dataClass = this._workbench.GetClass();
						// When no New button exists, one is created only for a data-table
						// perspective with class operations enabled and a ReadWrite profile. A
						// workbench without a class then aborts CreateOperations with an
						// exception.
						if (dataClass == null)
						{
							throw new AlfaSolutionException(Tr.Translate(AlfaError.UI_DWB_CLASS_NOT_DEFINED));
						}

						string stereotype = this._workbench.GetStereotype();
						string sClassCaption = this.Cntx.ModelSource.GetClassAndStereotypeCaption(dataClass, stereotype, true);
						bool bAddNewInstanceOperationForClass = true;
						
						// Create the new action
						ClassOperation newOper = dataClass.Operations.Find(ButtonOperation.Create);
						// A Create operation whose class operation settings give NoAccess
						// suppresses the New button. A class without a Create operation still gets
						// one.
						if (newOper != null)
						{
							ClassOperSettings settings = this.Cntx.ModelSource.Solution.GetClassOperationSettings(this._workbench.Def.ClassName, newOper.Name);
							if (settings.AccessRight == ButtonAccessRight.NoAccess)
							{
								bAddNewInstanceOperationForClass = false;
							}
						}

						if (bAddNewInstanceOperationForClass)
						{
							// The caption format receives the class and stereotype caption. The
							// button applies to BaseInstance of the workbench class, with
							// EditAfterCreate and Transaction set.
							string sNewInstanceOfClassCaption = string.Format(Tr.Translate(AlfaUIControlTexts.CreateNew), sClassCaption);
							btnNewClassOperationChild = this._workbench.CreateToolbarButton(anObject, anObject.RootButton, AlfaDataWorkbench.EventType.ImportFromITPedia, SolTr.Translate("New"), sNewInstanceOfClassCaption, ref btnCounter);
							btnNewClassOperationChild.Picture = "alfa alfa-icon-new";
							btnNewClassOperationChild.Operation = ButtonOperation.Create;
							btnNewClassOperationChild.ApplyTo = "BaseInstance";
							btnNewClassOperationChild.ClassName = this._workbench.Def.ClassName;
							btnNewClassOperationChild.EditAfterCreate = true;
							btnNewClassOperationChild.Transaction = true;
							btnNewClassOperationChild.Location = ButtonLocation.MainToolbar;
						}
					}

					// Create the customize button
					this.btnStructureData = CreateCustomizeColumnsButton(anObject, ref btnCounter);
					// The customize-columns button is found or created on every workbench-view run
					// and is disabled in the data-quality perspective. Assigning it to the field
					// is what makes later calls skip the rebuild.
					if (this.btnStructureData != null && bIsDataQuality)
					{
						this.btnStructureData.Enabled = false;
					}
				}

				int index = -1;
				// The existing Visualize item is removed and its position remembered, so the new
				// item can be placed at the same index. When none existed, -1 is passed instead.
				AlfaButton btnShowPerspMenuItem = anObject.RootButton.MenuItems.Find(b => b.Name == AlfaDataWorkbench.EventType.OnShowPerspectivePane.ToString());
				if (btnShowPerspMenuItem != null)
				{
					for (int i = 0; i < anObject.RootButton.MenuItems.Count; i++)
					{
						if (anObject.RootButton.MenuItems[i].Name == AlfaDataWorkbench.EventType.OnShowPerspectivePane.ToString())
						{
							index = i;
							break;
						}
					}
					anObject.RootButton.RemoveChildButton(btnShowPerspMenuItem);
				}

				// Create the perspective
				btnShowPerspMenuItem = this._workbench.CreateToolbarButton(anObject, anObject.RootButton,
					AlfaDataWorkbench.EventType.OnShowPerspectivePane, Tr.Translate(AlfaUIControlTexts.Visualize.GetDescription()), SolTr.Translate("Choose a data visualization to display."), ref btnCounter, !bFromDWBView, index);
				// Every switch button below is created as a child of this Visualize item.
				btnShowPerspMenuItem.Picture = "alfa alfa-icon-visualize";
				btnShowPerspMenuItem.Location = ButtonLocation.MainToolbar;

				// Visualize is hidden when the workbench cannot switch perspectives, inside a
				// wizard, or for a card shown in a content area item. && binds before ||, so the
				// last two flags form one condition.
				if (!this._workbench.CanSwitchPerspectives() || isWizard || isContainedDwbView && bIsCard)
				{
					btnShowPerspMenuItem.Visible = false;
				}

				// A card view in a content area item also hides the button captioned Edit.
				if (isContainedDwbView && bIsCard)
				{
					AlfaButton editbtn = anObject.Buttons.Find(b => b.Caption == Tr.TranslateMM("Edit"));
					if (editbtn != null)
					{
						editbtn.Visible = false;
					}
				}

				// Create the data set button
				btnShowDataSet = this._workbench.CreateToolbarButton(anObject, btnShowPerspMenuItem, AlfaDataWorkbench.EventType.OnSwitchToDataSet, Tr.Translate(AlfaUIControlTexts.DataTable.GetDescription()),
					SolTr.Translate("Display the data in a table format."), ref btnCounter);
				btnShowDataSet.RescanAfterExecution = false;
				btnShowDataSet.Picture = "alfa alfa-icon-data-table";
				// Each switch button follows one pattern. Outside a workbench view it becomes a
				// Custom button pointing at its visualization link, and "FromReport" is appended
				// to its name afterwards. In a hosted view it becomes a
				// DataWorkbenchSwitchVisualization button named by the hosting item id. Otherwise
				// it is left as created.
				if (!bFromDWBView)
				{
					btnShowDataSet.Operation = ButtonOperation.Custom;
					// The view link is computed from the name before "FromReport" is appended.
					// Appending first would change the perspective part of the link.
					btnShowDataSet.View = this.GetDWBVisualizeSubitemViewName(btnShowDataSet.Name, dwName, this._workbench.Def.ConfigName);
					btnShowDataSet.RescanAfterExecution = false;
					btnShowDataSet.Name += "FromReport";
				}
				else
				if (isContainedDwbView)
				{
					btnShowDataSet.Operation = ButtonOperation.DataWorkbenchSwitchVisualization;
					btnShowDataSet.Name = anObject.View.HostingContentAreaItemButton.Id;
					btnShowDataSet.View = AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(AlfaDataWorkbench.EventType.OnSwitchToDataSet);
				}

				// Create the business chart button
				btnShowBusinessGraphics = this._workbench.CreateToolbarButton(anObject, btnShowPerspMenuItem, AlfaDataWorkbench.EventType.OnSwitchToChart, Tr.Translate(AlfaUIControlTexts.BusinessCharts.GetDescription()), SolTr.Translate("Display the data as a business chart."), ref btnCounter);
				btnShowBusinessGraphics.RescanAfterExecution = false;
				btnShowBusinessGraphics.Picture = "alfa alfa-icon-business-charts";
				// The chart-type entries are created right after btnShowBusinessGraphics is
				// assigned, because CreateSubChartButton uses that field as their parent.
				this.CreateSubChartOptions(anObject, btnShowBusinessGraphics, ref btnCounter);

				// Create the kanban button
				btnShowKanban = this._workbench.CreateToolbarButton(anObject, btnShowPerspMenuItem, AlfaDataWorkbench.EventType.OnSwitchToKanban,
					Tr.Translate(AlfaUIControlTexts.MatrixReport.GetDescription()), Tr.Translate(AlfaUIControlTexts.MatrixReportHint.GetDescription()), ref btnCounter);
				btnShowKanban.RescanAfterExecution = false;
				btnShowKanban.Picture = "alfa alfa-icon-matrix-visualization";
				if (!bFromDWBView)
				{
					btnShowKanban.Operation = ButtonOperation.Custom;
					btnShowKanban.View = this.GetDWBVisualizeSubitemViewName(btnShowKanban.Name, dwName, this._workbench.Def.ConfigName);
					btnShowKanban.RescanAfterExecution = false;
					btnShowKanban.Name += "FromReport";
				}
				else
				if (isContainedDwbView)
				{
					btnShowKanban.Operation = ButtonOperation.DataWorkbenchSwitchVisualization;
					btnShowKanban.Name = anObject.View.HostingContentAreaItemButton.Id;
					btnShowKanban.View = AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(AlfaDataWorkbench.EventType.OnSwitchToKanban);
				}
				// Create the gantt button 
				btnShowGantt = this._workbench.CreateToolbarButton(anObject, btnShowPerspMenuItem, AlfaDataWorkbench.EventType.OnSwitchToGantt, 
					Tr.Translate(AlfaUIControlTexts.GanttChart.GetDescription()), SolTr.Translate("Display the data as a Gantt chart."), ref btnCounter);
				btnShowGantt.RescanAfterExecution = false;
				btnShowGantt.Picture = "alfa alfa-icon-gantt-chart";
				if (!bFromDWBView)
				{
					btnShowGantt.Operation = ButtonOperation.Custom;
					btnShowGantt.View = this.GetDWBVisualizeSubitemViewName(btnShowGantt.Name, dwName, this._workbench.Def.ConfigName);
					btnShowGantt.RescanAfterExecution = false;
					btnShowGantt.Name += "FromReport";
				}
				else if (isContainedDwbView)
				{
					btnShowGantt.Operation = ButtonOperation.DataWorkbenchSwitchVisualization;
					btnShowGantt.Name = anObject.View.HostingContentAreaItemButton.Id;
					btnShowGantt.View = AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(AlfaDataWorkbench.EventType.OnSwitchToGantt);
				}

				// Create the portfolio button
				btnShowPortfolioReport = this._workbench.CreateToolbarButton(anObject, btnShowPerspMenuItem, AlfaDataWorkbench.EventType.OnSwitchToPortfolioReport, 
					Tr.Translate(AlfaUIControlTexts.PortfolioReport.GetDescription()), SolTr.Translate("Display the data as a Portfolio report."), ref btnCounter);
				btnShowPortfolioReport.RescanAfterExecution = false;
				btnShowPortfolioReport.Picture = "alfa alfa-icon-portfolio-chart";
				if (!bFromDWBView)
				{
					btnShowPortfolioReport.Operation = ButtonOperation.Custom;
					btnShowPortfolioReport.View = this.GetDWBVisualizeSubitemViewName(btnShowPortfolioReport.Name, dwName, this._workbench.Def.ConfigName);
					btnShowPortfolioReport.RescanAfterExecution = false;
					btnShowPortfolioReport.Name += "FromReport";
				}
				else
				if (isContainedDwbView)
				{
					btnShowPortfolioReport.Operation = ButtonOperation.DataWorkbenchSwitchVisualization;
					btnShowPortfolioReport.Name = anObject.View.HostingContentAreaItemButton.Id;
					btnShowPortfolioReport.View = AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(AlfaDataWorkbench.EventType.OnSwitchToPortfolioReport);
				}

				// The card switch exists only outside hosted views. Inside a workbench view it is
				// disabled while the card perspective is shown.
				if (!isContainedDwbView)
				{
					btnShowCard = this._workbench.CreateToolbarButton(anObject, btnShowPerspMenuItem, AlfaDataWorkbench.EventType.OnSwitchToCard,
						Tr.Translate(AlfaUIControlTexts.Card.GetDescription()), SolTr.Translate("Display the data as a card."), ref btnCounter);
					btnShowCard.RescanAfterExecution = false;
					btnShowCard.Picture = "alfa alfa-icon-card-visualization";
					btnShowCard.Enabled = !(this._workbench.CurrentPerspective is DataWorkbenchCardDef);
					if (!bFromDWBView)
					{
						btnShowCard.Operation = ButtonOperation.Custom;
						btnShowCard.View = this.GetDWBVisualizeSubitemViewName(btnShowCard.Name, dwName, this._workbench.Def.ConfigName);
						btnShowCard.RescanAfterExecution = false;
						btnShowCard.Name += "FromReport";
					}
				}

				// Data Quality
				btnShowDataQuality = this._workbench.CreateToolbarButton(anObject, btnShowPerspMenuItem, AlfaDataWorkbench.EventType.OnSwitchToDataQuality, 
					Tr.Translate(AlfaUIControlTexts.DataQuality.GetDescription()), SolTr.Translate(""), ref btnCounter);
				btnShowDataQuality.RescanAfterExecution = false;
				btnShowDataQuality.Picture = "alfa alfa-icon-data-quality";
				if (!bFromDWBView)
				{
					btnShowDataQuality.Operation = ButtonOperation.Custom;
					btnShowDataQuality.View = this.GetDWBVisualizeSubitemViewName(btnShowDataQuality.Name, dwName, this._workbench.Def.ConfigName);
					btnShowDataQuality.RescanAfterExecution = false;
					btnShowDataQuality.Name += "FromReport";
				}
				else
				if (isContainedDwbView)
				{
					btnShowDataQuality.Operation = ButtonOperation.DataWorkbenchSwitchVisualization;
					btnShowDataQuality.Name = anObject.View.HostingContentAreaItemButton.Id;
					btnShowDataQuality.View = AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(AlfaDataWorkbench.EventType.OnSwitchToDataQuality);
				}

				// Report folders are added under Visualize only outside hosted views.
				if (!isContainedDwbView)
				{
					this.CreateReportsMenuButtons(anObject, btnShowPerspMenuItem, ref btnCounter);
				}

				// These steps run only for workbench views: standard buttons are relocated and the
				// settings buttons of the current perspective are added.
				if (bFromDWBView)
				{
					// Move the create operation
					if (btnEmpty != null)
					{
						btnEmpty.Location = ButtonLocation.MainToolbar;
					}

					if (btnNavigate != null)
					{
						btnNavigate.Location = ButtonLocation.MoreGroup;
					}
					if (btnDelete != null)
					{
						btnDelete.Location = ButtonLocation.MoreGroup;
					}
					if (btnExportAll != null)
					{
						btnExportAll.Location = ButtonLocation.MoreGroup;
					}
					if (bIsChart)
					{
						this.btnBusinessGraphicsSettings = CreateCustomizeBusinessChartSettings(anObject, ref btnCounter);
					}
					if (bIsKanban)
					{
						this.btnKanbanSettings = CreateCustomizeKanbanSettings(anObject, ref btnCounter);
					}
					if (bIsPortfolioReport)
					{
						this.btnPortfolioSettings = CreateCustomizePortfolioReportSettings(anObject, ref btnCounter);
					}
					if (bIsCard)
					{
						// A card perspective also gets the content repository and update buttons
						// that the presentation object creates.
						btnCardSettings = this.GetOrCreateCustomizeCardSettingsButton(anObject, ref btnCounter);
						anObject.CreateContentRepositoryButton();
						anObject.CreateUpdateDwbContentButton();
					}

					if (bIsGantt)
					{
						// The lifecycle editor button applies to the selection. It is restricted
						// to the workbench class and to the lifecycle category that the Gantt
						// report defines.
						this.btnEditPhaseLifeCycle = this._workbench.CreateToolbarButton(anObject, anObject.RootButton,
							AlfaDataWorkbench.EventType.EditPhaseLifeCycle, SolTr.Translate("Edit Lifecycle"), "", ref btnCounter);
						this.btnEditPhaseLifeCycle.Picture = "alfa alfa-icon-edit";
						this.btnEditPhaseLifeCycle.Operation = ButtonOperation.Edit;
						this.btnEditPhaseLifeCycle.Type = AlfaButtonType.Action;
						this.btnEditPhaseLifeCycle.View = "ObjectLifecycleEditor";
						this.btnEditPhaseLifeCycle.ApplyTo = "Selection";
						this.btnEditPhaseLifeCycle.ClassName = this._workbench.GetClass().Name;
						this.btnEditPhaseLifeCycle.ApplyToClass = this._workbench.GetClass().Name;
						this.btnEditPhaseLifeCycle.ApplyToCategory = DataWorkbenchCustomGanttReport.HasLifecycleCateogry;

						this.btnGanttSettings = CreateCustomizeGanttSettings(anObject, ref btnCounter);
						// The cast relies on bIsGantt. When phases are shown, the toggle gets the
						// Hide caption and the hide icon; otherwise it gets Show and the show
						// icon.
						DataWorkbenchGanttReportDef def = (DataWorkbenchGanttReportDef)this._workbench.CurrentPerspective;
						string caption = "";
						if (def.ShowPhaseLifeCycle)
						{
							caption = SolTr.Translate("Hide Lifecycle Phases");
						}
						else
						{
							caption = SolTr.Translate("Show Lifecycle Phases");
						}

						this.btnHideShowPhaseLifeCycle = this._workbench.CreateToolbarButton(anObject, anObject.RootButton,
							AlfaDataWorkbench.EventType.HideShowPhaseLifeCycle, caption, "", ref btnCounter);
						if (def.ShowPhaseLifeCycle)
						{
							this.btnHideShowPhaseLifeCycle.Picture = "alfa alfa-icon-hide-view";
						}
						else
						{
							this.btnHideShowPhaseLifeCycle.Picture = "alfa alfa-icon-show";
						}
					}
					if (bIsDataQuality)
					{
						this.btnDataQualitySettings = CreateCustomizeDataQualitySettings(anObject, ref btnCounter);
						// This flag is set on the presentation object only for a data-quality
						// perspective in a workbench view.
						anObject.IsDataQualityView = true;
					}
					if (bIsDataSet)
					{
						if (!isContainedDwbView)
						{
							// Save as Default View needs a current user with expand access. The
							// same condition moves Export into the More group with the export
							// icon. Switch to Default View is added for any data table that is not
							// hosted.
							AlfaUser currentUser = this.Cntx.GetCurrentUser();
							if (currentUser != null && currentUser.HasExpandAccess)
							{
								btnSaveAsDefaultView = this._workbench.CreateToolbarButton(anObject, anObject.RootButton,
									AlfaDataWorkbench.EventType.SaveAsDefaultView, SolTr.Translate("Save as Default View..."), SolTr.Translate(""), ref btnCounter);
								btnSaveAsDefaultView.Picture = "alfa alfa-icon-save-as-default-view";
								btnSaveAsDefaultView.Location = ButtonLocation.MoreGroup;

								if (btnExport != null)
								{
									btnExport.Picture = "alfa alfa-icon-export";
									btnExport.Location = ButtonLocation.MoreGroup;
								}
							}
							btnSwitchToDefaultView = this._workbench.CreateToolbarButton(anObject, anObject.RootButton,
								AlfaDataWorkbench.EventType.SwitchToDefaultView, SolTr.Translate("Switch to Default View..."), SolTr.Translate(""), ref btnCounter);
							btnSwitchToDefaultView.Picture = "alfa alfa-icon-restore-content-page";
							btnSwitchToDefaultView.Location = ButtonLocation.MoreGroup;
						}
						// The rescan button exists only when there are indicators to rescan, and
						// it is hidden when the workbench cannot rescan them now.
						this.btnRescanIndicators = CreateRescanIndicatorsButton(anObject, ref btnCounter);
						if (btnRescanIndicators != null && !this._workbench.CanRescanIndicators())
						{
							btnRescanIndicators.Visible = false;
						}
					}

					if (isContainedDwbView)
					{
						// Hosted views get a restore button only if the checks inside
						// CreateRestoreDwbContentButton pass.
						this.CreateRestoreDwbContentButton(anObject, ref btnCounter);
					}

					if (btnNavigate != null)
					{
						// Navigate stays visible only if it already was and the perspective is
						// neither data table nor Gantt.
						btnNavigate.Visible = btnNavigate.Visible && !bIsDataSet && !bIsGantt;
					}
				}

				//=============================================================
				// Buttons Visibility
				if (bFromDWBView)
				{
					// The switch button of the shown perspective is disabled. The null checks
					// matter because btnShowCard is not created in hosted views.
					if (this.btnShowDataSet != null)
					{
						this.btnShowDataSet.Enabled = !bIsDataSet;
					}
					if (this.btnShowKanban != null)
					{
						this.btnShowKanban.Enabled = !bIsKanban;
					}
					if (this.btnShowGantt != null)
					{
						this.btnShowGantt.Enabled = !bIsGantt;
					}
					if (this.btnShowCard != null)
					{
						this.btnShowCard.Enabled = !bIsCard;
					}
					if (this.btnShowDataQuality != null)
					{
						this.btnShowDataQuality.Enabled = !bIsDataQuality;
					}
					if (this.btnShowPortfolioReport != null)
					{
						this.btnShowPortfolioReport.Enabled = !bIsPortfolioReport;
					}
					// In a card perspective, Export is reduced to PNG and SVG children. Their ids
					// are the Export id plus "_" and their index, so an Export id of p1 gives p1_0
					// for PNG and p1_1 for SVG.
					if (bIsCard && btnExport != null)
					{
						btnExport.MenuItems.Clear();
						this.CreateExportCardSubMenu(btnExport, ref btnCounter);
						for (int i = 0; i < btnExport.MenuItems.Count; i++)
						{
							btnExport.MenuItems[i].SetId(btnExport.Id + "_" + i.ToString());
						}
					}
				}

				// Edit is hidden for a Gantt perspective in every kind of view, not only in
				// workbench views.
				if (bIsGantt)
				{
					if (btnEdit != null)
					{
						btnEdit.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Disposes the last Gantt and matrix reports when they implement IDisposable. Each field
		/// is cleared before Dispose, so it no longer refers to the report even if Dispose throws.
		/// </summary>
		public void Cleanup()
		{
			IDisposable disposeRef = this.lastGantt as IDisposable;
			this.lastGantt = null;
			if (disposeRef != null)
				disposeRef.Dispose();

			disposeRef = this.lastKanban as IDisposable;
			this.lastKanban = null;
			if (disposeRef != null)
				disposeRef.Dispose();
		}

		/// <summary>
		/// Adds one Export action child per format, PNG then SVG, and increments btnCounter for
		/// each. Their ids are set afterwards by CreateOperations.
		/// </summary>
		private void CreateExportCardSubMenu(AlfaButton btnExport, ref int btnCounter)
		{
			AlfaStrArray exportTypes = new AlfaStrArray("PNG,SVG", ",");
			for (int i = 0; i < exportTypes.Count; i++)
			{
				btnCounter++;
				AlfaButton btnChild = btnExport.CreateChildButton();
				btnChild.Name = exportTypes[i];

				// Default value
				btnChild.Caption = exportTypes[i];
				btnChild.Operation = ButtonOperation.Export;
				btnChild.Location = ButtonLocation.MoreGroup;
				btnChild.Type = AlfaButtonType.Action;
				btnChild.ApplyTo = "BaseInstance";
				btnChild.IsStandard = true;
			}
		}


		/// <summary>
		/// Creates the Structure columns button
		/// </summary>
		/// <param name="po"></param>
		public AlfaButton CreateCustomizeColumnsButton(AlfaPresentationObject po, ref int aCounter)
		{
			// The name is derived from the presentation object's name, so an existing button is
			// returned instead of a duplicate. Only a new button uses a counter value; for
			// example, counter 4 gives the id suffix _scb5.
			string btnName = po.Name + "_show_customize_columns_btn";
			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Name == btnName);
			if (btn != null)
			{
				return btn;
			}

			// Customize colums
			btn = po.RootButton.CreateChildButton();
			btn.Operation = ButtonOperation.CustomizeDSColumns;
			btn.Name = btnName;
			btn.Caption = Tr.Translate(AlfaUIControlTexts.StructureColumnsSubviewCaption.GetDescription());
			btn.Id = po.Id + "_scb" + (++aCounter).ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-structure-columns";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			btn.Location = ButtonLocation.MainToolbar;
			btn.RescanAfterExecution = false;
			return btn;
		}

		/// <summary>
		/// Finds or creates the menu entry of a report folder, and the caption falls back to the
		/// folder name. The id uses the counter before it is incremented, so counter 7 gives _rf_7
		/// and leaves the counter at 8.
		/// </summary>
		private AlfaButton CreateFolderButton(DataWorkbenchReportGroupDef folder, AlfaPresentationObject po, AlfaButton rootBtn, ref int btnCounter)
		{
			string folderName = folder.Name;
			string btnName = po.Name + "_rf_" + folderName;
			AlfaButton result = rootBtn.MenuItems.Find(i => i.Name == btnName);
			if (result != null)
			{
				return result;
			}

			string btnCaption = folder.Caption;
			if (string.IsNullOrEmpty(btnCaption))
			{
				btnCaption = folderName;
			}
			result = rootBtn.CreateChildButton();
			result.Operation = ButtonOperation.DataWorkbenchReportFolder;
			result.Name = btnName;
			result.Caption = Tr.TranslateMM(btnCaption);
			result.Id = po.Id + "_rf_" + btnCounter.ToString();
			if (!string.IsNullOrEmpty(folder.Icon))
			{
				string icon = folder.Icon;
				// The icon name is prefixed with the icon type returned by the icon manager and a
				// colon.
				icon = this.Cntx.ModelSource.IconManager.GetIconType(icon) + ":" + icon;
				result.Picture = icon;
			}
			result.DisableInShowMode = false;
			result.ApplyTo = "System";
			result.Transaction = false;
			result.RescanAfterExecution = false;
			btnCounter++;
			return result;
		}


		/// <summary>
		/// Returns null for a null report. Otherwise it finds or creates the entry, with View set
		/// to "Report:" plus the report reference and the report kept in Tag. Folder and report
		/// entries share the "_rf_" name and id prefix.
		/// </summary>
		private AlfaButton CreateReportButton(AlfaReport report, string customCaption, AlfaPresentationObject po, AlfaButton rootBtn, ref int btnCounter)
		{
			if (report == null)
			{
				return null;
			}

			string reportName = report.Name;
			string btnName = po.Name + "_rf_" + reportName;
			AlfaButton result = rootBtn.MenuItems.Find(i => i.Name == btnName);
			if (result != null)
			{
				return result;
			}

			string btnCaption = customCaption;
			if (string.IsNullOrEmpty(btnCaption))
			{
				btnCaption = reportName;
			}
			result = rootBtn.CreateChildButton();
			result.Tag = report;
			result.Operation = ButtonOperation.OpenReport;
			result.View = "Report:" + report.Reference;
			result.Name = btnName;
			result.Caption = Tr.TranslateMM(btnCaption);
			result.Id = po.Id + "_rf_" + btnCounter.ToString();
			result.DisableInShowMode = false;
			result.ApplyTo = "System";
			result.Transaction = false;
			result.RescanAfterExecution = false;
			btnCounter++;
			return result;
		}

		/// <summary>
		/// Adds report folders and their reports under rootBtn. Folders come from the workbench's
		/// extension groups in listed order, followed by the class's default groups not already
		/// listed. Class settings can hide reports, move them to another folder and replace their
		/// captions, and folders with no visible report get no entry.
		/// </summary>
		public void CreateReportsMenuButtons(AlfaPresentationObject po, AlfaButton rootBtn, ref int btnCounter)
		{
			// Report groups and report configuration are loaded on first use and stored on the
			// shared manager. An empty group list causes a database read on every call.
			if (this.Cntx.ModelSource.DataWorkbenchManager.ReportGroups.Count == 0)
			{
				this.Cntx.ModelSource.DataWorkbenchManager.ReadFromDatabase();
			}

			if (this.Cntx.ModelSource.DataWorkbenchManager.ReportConfig == null)
			{
				this.Cntx.ModelSource.DataWorkbenchManager.ReportConfig = AlfaReportManager.ReadReportsForDataWorkbench(this.Cntx.ModelSource);
			}

			List<DataWorkbenchReportGroupDef> defaultFolders = this.Cntx.ModelSource.DataWorkbenchManager.ReportGroups
				.FindAll(g => g.ApplyToClass == this._workbench.Def.ClassName);

			List<DataWorkbenchReportGroupDef> extensionFolders = this.Cntx.ModelSource.DataWorkbenchManager.ReportGroups
				.FindAll(g => this._workbench.Def.ExtReportGroups.Contains(g.Name));

			List<DataWorkbenchReportGroupDef> folders = new List<DataWorkbenchReportGroupDef>();
			// The iteration follows ExtReportGroups, so extension folders keep the order in which
			// the workbench lists them, ahead of the default folders.
			foreach (string groupName in this._workbench.Def.ExtReportGroups)
			{
				if (extensionFolders != null)
				{
					DataWorkbenchReportGroupDef group = extensionFolders.Find(g => g.Name == groupName);
					if (group != null)
					{
						folders.Add(group);
					}
				}
			}
			foreach (DataWorkbenchReportGroupDef group in defaultFolders)
			{
				if (!folders.Contains(group))
				{
					folders.Add(group);
				}
			}

			AlfaClassSettings clsSettings = this.Cntx.ModelSource.Solution.GetClassSettings(this._workbench.Def.ClassName);
			// grps maps each group object to its visible reports. The final loop looks groups up
			// by the folder objects, using the Hashtable's key equality.
			Hashtable grps = new Hashtable();

			foreach (AlfaReport aReport in this.Cntx.ModelSource.DataWorkbenchManager.ReportConfig)
			{
				// Reports are skipped when they are inactive, have no group, or belong to a group
				// that is in neither folder list.
				if (aReport.State == AlfaReport.States.Active && !string.IsNullOrEmpty(aReport.DataWorkbenchGroup))
				{
					if (defaultFolders?.Find(g => g.Name == aReport.DataWorkbenchGroup) == null )
					{
						if (extensionFolders?.Find(g => g.Name == aReport.DataWorkbenchGroup) == null)
						{
							continue;
						}
					}

					DataWorkbenchReportGroupDef grp = this.Cntx.ModelSource.DataWorkbenchManager.ReportGroups.FindByName(aReport.DataWorkbenchGroup);
					if (grp != null)
					{
						// By default, a report is visible only when its own accessibility is
						// Undefined. A class setting for the report then decides: NoAccess hides
						// it, Undefined shows it only if the setting's group equals the report's
						// group, and other rights keep the default.
						bool bCanViewReport = false;
						if (aReport.DataWorkbenchAccessibility == DataWorkbenchReportAccessRight.Undefined)
						{
							bCanViewReport = true;
						}

						if (clsSettings != null)
						{
							AlfaClassExtReportSettings extReport =
								clsSettings.ExtensionReports.Find(r => r.ReportName == aReport.Name);
							if (extReport != null)
							{
								// A class setting overrides the report's own accessibility. NoAccess
								// hides the report. Inherited shows it only in its original group.
								if (extReport.AccessRight == DataWorkbenchReportAccessRight.NoAccess)
								{
									bCanViewReport = false;
								}
								else if (extReport.AccessRight == DataWorkbenchReportAccessRight.Undefined)
								{
									if (extReport.Group != aReport.DataWorkbenchGroup)
									{
										// report is moved to a different group
										// do not show it here
										bCanViewReport = false;
									}
									else
									{
										bCanViewReport = true;
									}
								}
							}
						}

						if (bCanViewReport)
						{
							AlfaReportArray reports = (AlfaReportArray)grps[grp];
							if (reports == null)
							{
								reports = new AlfaReportArray();
							}
							// The Contains check keeps a report from being listed twice in one
							// group.
							if (!reports.Contains(aReport))
							{
								reports.Add(aReport);
							}

							grps[grp] = reports;
						}
					}
				}
			}

			// report that are set only to class settings will be added to the menu
			if (clsSettings != null)
			{
				// In a second pass, a class setting with Undefined access adds its active report
				// to the setting's group, or to the report's own group when the setting names
				// none, if that group is one of the folders. Example: a report in group A with a
				// class setting for group B is hidden under A in the first pass and shown under B
				// here.
				foreach (AlfaClassExtReportSettings clsRpt in clsSettings.ExtensionReports)
				{
					if (clsRpt.AccessRight == DataWorkbenchReportAccessRight.Undefined)
					{
						AlfaReport aReport = this.Cntx.ModelSource.DataWorkbenchManager.ReportConfig.Find(clsRpt.ReportName);
						if (aReport != null && aReport.State == AlfaReport.States.Active)
						{
							string grpName = clsRpt.Group;
							if (string.IsNullOrEmpty(grpName))
							{
								grpName = aReport.DataWorkbenchGroup;
							}
							if (!string.IsNullOrEmpty(grpName))
							{
								if (defaultFolders.Find(g => g.Name == grpName) != null || extensionFolders.Find(g => g.Name == grpName) != null)
								{
									DataWorkbenchReportGroupDef grp = this.Cntx.ModelSource.DataWorkbenchManager.ReportGroups.FindByName(grpName);
									// if still null the group is undefined
									if (grp != null)
									{
										AlfaReportArray reports = (AlfaReportArray)grps[grp];
										if (reports == null)
										{
											reports = new AlfaReportArray();
										}
										if (!reports.Contains(aReport))
										{
											reports.Add(aReport);
										}

										grps[grp] = reports;
									}
								}
							}
						}
					}
				}
			}

			// Folders are handled in list order. An exception inside one folder is logged, and the
			// remaining folders still get their entries.
			foreach (DataWorkbenchReportGroupDef folder in folders)
			{
				try
				{
					AlfaReportArray reports = (AlfaReportArray)grps[folder];
					if (reports == null || reports.Count == 0)
					{
						continue;
					}

					// Create folder menu
					AlfaButton folderBtn = CreateFolderButton(folder, po, rootBtn, ref btnCounter);

					// Add the folder's reports
					foreach (AlfaReport aReport in reports)
					{
						// A non-empty ReportCaption in the class settings replaces the report's
						// own caption for this class.
						string caption = aReport.Caption;

						if (clsSettings != null)
						{
							AlfaClassExtReportSettings clsRpt = clsSettings.ExtensionReports.Find(r => r.ReportName == aReport.Name);
							if (clsRpt != null && !string.IsNullOrEmpty(clsRpt.ReportCaption))
							{
								caption = clsRpt.ReportCaption;
							}
						}

						CreateReportButton(aReport, caption, po, folderBtn, ref btnCounter);
					}
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
				}
			}
		}

		/// <summary>
		/// Creates the customize button
		/// </summary>
		/// <param name="po"></param>
		public AlfaButton CreateCustomizeBusinessChartSettings(AlfaPresentationObject po, ref int btnCounter)
		{
			// Finds or creates the button by a fixed name. The counter is incremented before the
			// id is formed, so counter 3 gives _bcs4. The Gantt, data quality, export, kanban and
			// portfolio creators below follow the same pattern, each with its own name and id
			// prefix.
			string btnName = "BussinessChartSettings";
			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Name == btnName);
			if (btn != null)
			{
				return btn;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.CustomizeBusinessChartSettings;
			btn.Name = btnName;
			btn.Caption = Tr.Translate(AlfaUIControlTexts.BusinessChartSettings.GetDescription());
			btn.Id = po.Id + "_bcs" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-settings";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			return btn;
		}

		/// <summary>
		/// Same find-or-create pattern as the chart settings, with the prefix _cgs.
		/// </summary>
		public AlfaButton CreateCustomizeGanttSettings(AlfaPresentationObject po, ref int btnCounter)
		{
			string btnName = "GanttSettings";
			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Name == btnName);
			if (btn != null)
			{
				return btn;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.CustomizeGanttSettings;
			btn.Name = btnName;
			btn.Caption = Tr.Translate(AlfaUIControlTexts.GanttSettings.GetDescription());
			btn.Id = po.Id + "_cgs" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-settings";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			return btn;
		}

		/// <summary>
		/// An existing button is returned even when there is nothing to rescan. A new one is
		/// created only when the workbench has indicators to rescan, and null is returned
		/// otherwise. Unlike the settings buttons, it is disabled in show mode.
		/// </summary>
		public AlfaButton CreateRescanIndicatorsButton(AlfaPresentationObject po, ref int btnCounter)
		{
			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Name == AlfaUIControlTexts.RescanIndicators.ToString());
			if (btn != null)
			{
				return btn;
			}

			if (!_workbench.HasIndicatorsToRescan())
			{
				return null;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.RescanIndicators;
			btn.Name = AlfaUIControlTexts.RescanIndicators.ToString();
			btn.Caption = Tr.Translate(AlfaUIControlTexts.RescanIndicators.GetDescription());
			btn.Id = po.Id + "_rdwbi" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "SVG:clock-refresh";
			btn.DisableInShowMode = true;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			btn.Location = ButtonLocation.MoreGroup;
			btn.RescanAfterExecution = false;
			return btn;
		}

		/// <summary>
		/// Returns null for a view not embedded in a content area, for a card perspective, for a
		/// workbench without a configuration name, or for a configuration that is not a content
		/// page item. An existing restore button is reused before that last check, and a new
		/// button's Name is the hosting item id.
		/// </summary>
		public AlfaButton CreateRestoreDwbContentButton(AlfaPresentationObject po, ref int btnCounter)
		{
			// if it hasn't the proper parameter exit
			if (po.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded ||
				this._workbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Card
				)
			{
				return null;
			}
			if (string.IsNullOrEmpty(this._workbench.Def.ConfigName))
			{
				return null;
			}

			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Operation == ButtonOperation.RestoreDwbContent);
			if (btn != null)
			{
				return btn;
			}

			// See if exists a configuration for DWBs contained in the Content Page
			if (!this.Cntx.ModelSource.RuntimeDataWorkbenchManager.IsContentPageItem(this._workbench.Def.ConfigName))
			{
				return null;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.RestoreDwbContent;
			btn.Name = po.View.HostingContentAreaItemButton.Id;
			btn.Caption = Tr.Translate(AlfaUIControlTexts.RestoreContentItem.GetDescription());
			btn.Id = po.Id + "_rtdwbi" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-restore-content-page";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			btn.Location = ButtonLocation.MoreGroup;
			btn.RescanAfterExecution = false;
			btn.IsStandard = false;
			return btn;
		}

		/// <summary>
		/// Same find-or-create pattern, with the prefix _dqs. CreateOperations calls it only for a
		/// data-quality perspective.
		/// </summary>
		public AlfaButton CreateCustomizeDataQualitySettings(AlfaPresentationObject po, ref int btnCounter)
		{
			string btnName = "DataQualitySettings";
			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Name == btnName);
			if (btn != null)
			{
				return btn;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.CustomizeDataQualitySettings;
			btn.Name = btnName;
			btn.Caption = Tr.Translate(AlfaUIControlTexts.DataQualitySettings.GetDescription());
			btn.Id = po.Id + "_dqs" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-settings";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			return btn;
		}

		/// <summary>
		/// Returns any root menu item named Export unchanged, including one this class did not
		/// create. Only when there is none is a new Export button made.
		/// </summary>
		public AlfaButton CreateGanttExport(AlfaPresentationObject po, ref int btnCounter)
		{
			string btnName = "Export";
			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Name == btnName);
			if (btn != null)
			{
				return btn;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.Export;
			btn.Name = btnName;
			btn.Caption = SolTr.Translate("Export");
			btn.Id = po.Id + "_sexp" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-settings";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			return btn;
		}

		/// <summary>
		/// Same find-or-create pattern, with the prefix _ks, for the matrix perspective.
		/// </summary>
		public AlfaButton CreateCustomizeKanbanSettings(AlfaPresentationObject po, ref int btnCounter)
		{
			string btnName = "KanbanSettings";
			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Name == btnName);
			if (btn != null)
			{
				return btn;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.CustomizeKanbanSettings;
			btn.Name = btnName;
			btn.Caption = Tr.Translate(AlfaUIControlTexts.KanbanSettings.GetDescription());
			btn.Id = po.Id + "_ks" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-settings";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			return btn;
		}

		/// <summary>
		/// Same find-or-create pattern, with the prefix _prs, for the portfolio perspective.
		/// </summary>
		public AlfaButton CreateCustomizePortfolioReportSettings(AlfaPresentationObject po, ref int btnCounter)
		{
			string btnName = "PortfolioReportSettings";
			AlfaButton btn = po.RootButton.MenuItems.Find(i => i.Name == btnName);
			if (btn != null)
			{
				return btn;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.CustomizePortfolioReportSettings;
			btn.Name = btnName;
			btn.Caption = Tr.Translate(AlfaUIControlTexts.PortfolioReportSettings.GetDescription());
			btn.Id = po.Id + "_prs" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-settings";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			return btn;
		}

		/// <summary>
		/// Unlike the other creators, this one searches the whole button tree by operation, so a
		/// card settings button inside a submenu is reused.
		/// </summary>
		public AlfaButton GetOrCreateCustomizeCardSettingsButton(AlfaPresentationObject po, ref int btnCounter)
		{
			AlfaButton btn = po.RootButton.TraverseButtons().FirstOrDefault(b => b.Operation == ButtonOperation.CustomizeCardSettings);
			if (btn != null)
			{
				return btn;
			}

			btn = po.RootButton.CreateChildButton();
			btnCounter++;
			btn.Operation = ButtonOperation.CustomizeCardSettings;
			btn.Name = "CardSettings";
			btn.Caption = Tr.Translate(AlfaUIControlTexts.CardSettings.GetDescription());
			btn.Id = po.Id + "_wcb" + btnCounter.ToString(CultureInfo.InvariantCulture);
			btn.Picture = "alfa alfa-icon-settings";
			btn.DisableInShowMode = false;
			btn.ApplyTo = "System";
			btn.Transaction = false;
			return btn;
		}

		/// <summary>
		/// The the refs bases expression is changed from in to temporary table and the 
		/// query is adapted.
		/// </summary>
		/// <param name="aQuery"></param>
		/// <param name="refs"></param>
		/// <returns></returns>
		private string AdaptQueryToUseVarTableForListOfRefs(ref AlfaSqlQuery aQuery, AlfaRefArray refs)
		{
			// A null or empty list is replaced by one holding AlfaReference.Empty, so the list
			// passed on is never empty.
			if (refs == null || refs.Count == 0)
			{
				refs = new AlfaRefArray();
				refs.Add(AlfaReference.Empty);
			}

			// Duplicates are removed using the references' equality before the temporary-table
			// query is built.
			refs = new AlfaRefArray(refs.ToList().Distinct().ToList());
			var res = this._workbench.MS.DB.GetTemporaryTableQuery(refs, true);
			string refsBasesDefinitions = res.Item2.ToString();
			// The query is marked as using temporary bases and receives the table definition as
			// pre-query text. The returned fragment selects VALUE from the table named by the
			// first tuple item.
			aQuery.HasTmpBases = true;
			aQuery.BasesParamTmpPreQueryText = refsBasesDefinitions;
			return (@" SELECT VALUE FROM  " + res.Item1 + @" ");
		}

		/// <summary>
		/// Loads rows for the given references in one of three ways. With no configuration, no
		/// perspectives or a data-table perspective, it runs the workbench's prepared query. With
		/// more references than an IN expression allows and a refs key set, it joins the main refs
		/// table filtered by that key. Otherwise it selects by the reference list.
		/// </summary>
		public AlfaDataSet GetSecondaryDataSet(AlfaRefArray refs, string aClassName = "", string aStereotype = "",
			AlfaReference parentRef = null, string hasSublevelsSubSelect = "")
		{
			string alias = "";
			// Without a class name, the workbench class is parsed into name and stereotype, and
			// the alias is the unparsed workbench class. Otherwise the alias is the class name,
			// plus ":" and the stereotype when one is given; for example, Server with Virtual
			// gives "Server:Virtual".
			if (string.IsNullOrEmpty(aClassName))
			{
				aStereotype = "";
				aClassName = AlfaClass.ParseClassName(this._workbench.Def.ClassName, ref aStereotype);
				alias = this._workbench.Def.ClassName;
			}
			else
			{
				alias = aClassName;
				if (!string.IsNullOrEmpty(aStereotype))
				{
					alias += @":" + aStereotype;
				}
			}

			AlfaDataSet ds = null;
			if (this._workbench.Cnfg == null || this._workbench.Cnfg.Perspectives.Count == 0 || this._workbench.CurrentPerspective is DataWorkbenchDataSetDef)
			{
				AlfaSqlQuery qry = this._workbench.PrepareAQLForDataSet(refs, null, false, aClassName, aStereotype, hasSublevelsSubSelect);

				// Custom implementation of delegate to insert parameters as variables - not supported before sql 2016
				// the dwb select builder call the datasethelper implementatino by default
				qry.ShouldSplitInOperatorExpression =
					(string paramName) =>
					{
						return AlfaCore.ExtendedDataSetHelper.ShouldConvertInExpression(paramName);
					};

				// This query is flagged for the workbench, and it reads hierarchical sub-levels
				// only when a sub-select is supplied.
				qry.ForWorkBench = true;
				if (!String.IsNullOrEmpty(hasSublevelsSubSelect))
				{
					qry.ReadHasHierarchicalSubLevels = true;
				}

				// The database layer builds the IN expression for the references.
				// ExtendedDataSetHelper stores it in a name-value collection, which is then
				// applied to the query as parameters.
				var variableQry = this.Cntx.ModelSource.DB.GetInExpressionForAlfaReferenceList(refs);
				var variablesNvc = new System.Collections.Specialized.NameValueCollection();
				AlfaCore.ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(variablesNvc, variableQry);
				qry.SetParameters(variablesNvc, false);

				ds = this._workbench.MS.GetDataSet(qry);
				// GetRefArrayProps runs only on this branch, with the same alias that is written
				// to the row tags.
				this._workbench.GetRefArrayProps(ds, alias);
			}
			else
			if (refs.Count > this.Cntx.ModelSource.DB.MaxNumberElementsInInExpression && !string.IsNullOrEmpty(this._workbench.RefsKey))
			{
				// This branch reads refs.Count, so refs must not be null here. The refs key is
				// quoted by doubling single quotes before it goes into the WHERE text, so a'b
				// becomes a''b.
				AlfaSql filterQry = new AlfaSql(aClassName, "");
				filterQry.Join = @$" InnerJoin {DataWorkbenchDef.MAIN_TABLE_REFS} ON {aClassName}.REFSTR = {DataWorkbenchDef.MAIN_TABLE_REFS}.REFSTR ";
				filterQry.Where = @$" {DataWorkbenchDef.MAIN_TABLE_REFS}.A_KEY = '{this._workbench.RefsKey.Replace("'", "''")}' ";
				ds = this._workbench.MS.GetDataSet(filterQry);
			}
			else
			{
				AlfaSelectSql selectSQL = new AlfaSelectSql(aClassName, refs, "");
				ds = this._workbench.MS.GetDataSet(selectSQL);
			}

			foreach (AlfaDataSetRow recRow in ds.Rows)
			{
				recRow.Tag = alias;
				recRow.LevelDataSetParentRowReference = parentRef;
			}
			return ds;
		}

		/// <summary>
		/// Always throws NotSupportedException.
		/// </summary>
		public void HandleOperation(AlfaButton aBtn)
		{
			throw new NotSupportedException();
		}
	}
}
