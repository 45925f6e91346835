/*
 * Drives a report view whose report definition is read from the view definition's OwnerTag. On
 * entering the view it adds configuration, structure and chart-navigation buttons, translates
 * control captions, links reference search controls to their class selectors, and restores saved
 * column visibility and order from the view context. Control-data handlers fill enum, mandate,
 * stereotype, release-status, state and life-cycle lists and pre-select the values already in the
 * context. When data is requested it runs the query by its type (AQL 4.0, AQL 5.0 or native SQL),
 * either directly or through the offline-execution stages, then applies column settings, result
 * counts and button states. The fields wj, artifactRef, visibleColumns, reorderedColumns,
 * bSveContext and bExecute are set on enter and by button actions, and are read again at each data
 * request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using ITPlanSolution.Helpers;
using Newtonsoft.Json.Linq;
using static AlfaCore.AlfaReport;
using static PrideRen.OfflineExecutionStateManager;

namespace ITPlanSolution
{
	/// <summary>
	/// Registered under "ViewHandler". The fields below keep per-view state between the framework
	/// callbacks (enter, control data, presentation data, navigation, actions), so the order of
	/// those callbacks decides what each handler sees.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class SqlReport_ViewHandler : AlfaExecutable
	{
		/// <summary>
		/// Report definition cast from the view definition's OwnerTag. While it is null,
		/// OnEnterView does no further setup.
		/// </summary>
		protected AlfaReport wj = null;
		/// <summary>
		/// Base artifact used by the queries. It starts as the view's BaseReference on enter.
		/// Before each query it is replaced by the selector value and then by a non-empty master
		/// reference. It is also passed to the pivot-table parameters.
		/// </summary>
		protected AlfaReference artifactRef = AlfaReference.Empty;
		/// <summary>
		/// Column names kept in the view context under ":VISIBLE_COLUMNS" as a '|'-joined string.
		/// An empty list means no columns are hidden.
		/// </summary>
		protected AlfaStrArray visibleColumns = new AlfaStrArray();
		/// <summary>
		/// Column order kept under ":REORDERED_COLUMNS" in the same '|'-joined form. When empty,
		/// the configuration actions fill it with all dataset columns.
		/// </summary>
		protected AlfaStrArray reorderedColumns = new AlfaStrArray();
		/// <summary>
		/// Set to true by the Configure, StructureColumns and DsReorderCols actions and never reset
		/// here. From then on, every call to ApplyDataSetUserConfiguration writes both column lists
		/// back to the view context.
		/// </summary>
		protected bool bSveContext = false;
		protected bool bInitialized = false;
		/// <summary>
		/// Decides whether OnGetSqlDataSet runs the query. It is set from ShallExecuteReportOnEnter
		/// when the view is entered. It is forced to true by the submit button and, on each
		/// request, by Standard chart mode.
		/// </summary>
		protected bool bExecute = true;

		/// <summary>
		/// Temporary "CntxEmptyEditor" instance. It is created on first use by Configure or
		/// StructureColumns and then reused.
		/// </summary>
		protected AlfaInstance dsConfigInst = null;
		/// <summary>
		/// Child buttons are named prefix + ":" + view name, e.g.
		/// "ReportChartNavigation:ReportPortfolio", which EnablePortfolioButton looks up.
		/// OnBeforeNavigate recognises chart navigation by this prefix.
		/// </summary>
		protected const string ChartNavigationPrefix = "ReportChartNavigation";
        private const string ActAnPivotTableButtonName = "ShowPivotTable";
        private const string DevExpPivotTableButtonName = "ShowDevExpPivotTable";
        private const string DynamicWebLinksButtonName = "OpenDynamicWebLink";

        /// <summary>
        /// OnGetSqlDataSet goes on only when the current offline stage is listed here. For any
        /// other stage it shows a filter prompt in the caption bar instead.
        /// </summary>
        private static readonly OfflineExecutionStage[] _stagesAffectedSqlDataSet = new OfflineExecutionStage[] { OfflineExecutionStage.Preparation, OfflineExecutionStage.Preparation, OfflineExecutionStage.Procurement, OfflineExecutionStage.ExecutionResultExpired, OfflineExecutionStage.SubmittedForOfflineExecution, OfflineExecutionStage.Procurement  };

        public SqlReport_ViewHandler() { }

		/// <summary>
		/// Follows InnerException links down to the innermost exception. For example, A wrapping B
		/// wrapping C returns C, and an exception with no inner one is returned as it is. A null
		/// argument throws NullReferenceException on the first check.
		/// </summary>
		protected Exception GetException(Exception ex)
		{
			while (true)
			{
				if (ex.InnerException == null)
				{
					return ex;
				}
				ex = ex.InnerException;
			}
		}
		#region Pre_Handlers
		/// <summary>
		/// Setup when the view is entered: resolves the report, decides whether to run it at once,
		/// adds buttons by query type, runs the type-specific control setup and reloads the saved
		/// column lists. Any exception is stored in the view's ErrorState and not rethrown.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				// If OwnerTag is not an AlfaReport, the cast throws and the catch records the
				// error.
				wj = (AlfaReport)((AlfaPresentationDef)aView.ViewDef).OwnerTag;
				if (wj == null)
					return;
				artifactRef = aView.BaseReference;
				// The result only affects the first data request. A submit click or Standard chart
				// mode turns execution back on later.
				bExecute = AlfaView.ShallExecuteReportOnEnter((AlfaView)aView, wj);

				CustomReportExecutor crExecutor = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, wj);
				crExecutor.CreateControlUserHints((AlfaView)aView);

				// Writing the base reference into the selector lets GetBaseArtifactFromSelector
				// return it when the AQL 5.0 and native paths read it back.
				if (!artifactRef.IsEmpty)
					PutBaseArtifactToSelector(aView, artifactRef);

				if (wj == null)
					return;

				if (wj.IsAQLQuery())
				{
					// The Configure/Structure button is added only when the view definition names
					// exactly this class as its AssemblyClass. A view bound to another handler
					// class gets none from here.
					if (((AlfaPresentationDef)aView.ViewDef).AssemblyClass.Equals("ITPlanSolution.SqlReport_ViewHandler"))
						CreateConfigButton((AlfaView)aView);

					// Configure report navigations
					if (wj.ChartViewMode == ChartViewModeType.Custom) // Custom chart views
					{
						// CheckReportNavigations reports whether navigation applies and which
						// class the chart views belong to. That class decides which view buttons
						// CreateNavigateButtons builds.
						var (ok, classToApply, _) = CheckReportNavigations(Cntx.ModelSource, ((AlfaView)aView).ViewDef);
						if (ok)
						{
							CreateNavigateButtons((AlfaView)aView, classToApply);
						}
					}

					// AQL 5.0 queries wire object selectors on the existing controls. AQL 4.0
					// queries instead show one generic edit control per query parameter and resize
					// the layout.
					if (wj.IsQuery500())
						OnEnterView_50(aView);
					else
						OnEnterView_40(aView);
				}
				if (wj.IsNativeQuery())
				{
					if (((AlfaPresentationDef)aView.ViewDef).AssemblyClass.Equals("ITPlanSolution.SqlReport_ViewHandler"))
						CreateConfigButton((AlfaView)aView);

					AlfaNativeSql nsql = new AlfaNativeSql();
					nsql.SetText(wj.Query);
					var list = nsql.Instructions;

					// Native SQL uses the same control wiring as AQL 5.0, but requires exactly
					// three control parameters.
					OnEnterView_NativeSql(aView);
				}

				// A stored value such as "Name|Owner" gives two entries. A missing or empty value
				// gives an empty list, so no column is hidden.
				string strVisCols = aView.GetCntxStrValue(":VISIBLE_COLUMNS");
				if (!string.IsNullOrEmpty(strVisCols))
					visibleColumns = new AlfaStrArray(strVisCols, '|');
				else
					visibleColumns = new AlfaStrArray();

				string strReordCols = aView.GetCntxStrValue(":REORDERED_COLUMNS");
				if (!string.IsNullOrEmpty(strReordCols))
					reorderedColumns = new AlfaStrArray(strReordCols, '|');
				else
					reorderedColumns = new AlfaStrArray();
			}
			catch (System.Exception ex)
			{
				// Failures in any step above leave the remaining steps undone. The error is shown
				// through the view instead of being thrown to the caller.
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Adds a "Configure" button to the first presentation object, or a structure button when
		/// the structure-columns setting is on. It adds nothing if there are no presentation
		/// objects, the button already exists (so a re-entered view gets no duplicate), the object
		/// is not configurable, or the view sits inside a wizard.
		/// </summary>
		protected virtual void CreateConfigButton(AlfaView aView)
		{
			if (PrideRen.SubViews.PresObjButtonOpSubviews.DataSetCustomizeColumnsSubView.ShowStructureButton)
			{
				CreateStructureButton(aView);
				return;
			}
			if (aView.ViewDef.PresentationObjects.Count == 0)
				return;
			AlfaPresentationDef po = aView.ViewDef.PresentationObjects[0];
			if (po.Buttons.FindByName("Configure") != null)
				return;
			if (!po.IsConfigurable)
				return;
			if (aView.Parent != null && aView.Parent is AlfaWizard)
				return;

			AlfaButton child = new AlfaButton();
			child.Caption = SolTr.Translate("Configure");
			child.Name = "Configure";
			child.Picture = "Configure";
			child.DisableInShowMode = false;
			// OnExecuteAction picks this up by the name "Configure" and opens the column-selection
			// editor.
			child.Operation = ButtonOperation.Customize;
			child.ApplyTo = "System";

			po.Buttons.Add(child);
		}
		/// <summary>
		/// Same guards as CreateConfigButton, for the "StructureColumns" button that
		/// OnExecuteAction sends to the CustomizeDSColumns operation. The Picture here is a
		/// CSS-style icon name rather than a plain image name.
		/// </summary>
		protected virtual void CreateStructureButton(AlfaView aView)
		{
			if (aView.ViewDef.PresentationObjects.Count == 0)
				return;
			AlfaPresentationDef po = aView.ViewDef.PresentationObjects[0];
			if (po.Buttons.FindByName("StructureColumns") != null)
				return;
			if (!po.IsConfigurable)
				return;
			if (aView.Parent != null && aView.Parent is AlfaWizard)
				return;


			AlfaButton child = new AlfaButton();
			child.Caption = Tr.Translate(AlfaUIControlTexts.StructureColumnsButton.GetDescription());
			child.Name = "StructureColumns";
			child.Picture = "alfa alfa-icon-structure-columns";
			child.DisableInShowMode = false;
			child.Operation = ButtonOperation.Customize;
			child.ApplyTo = "System";
			child.RescanAfterExecution = false;

			po.Buttons.Add(child);
		}
		/// <summary>
		/// Builds a "Chart Views" menu with one Navigate child per graphic view of aClassName. It
		/// reads the report manager from the database and drops views that are excluded in the
		/// solution or have no graphic view definition. It reads PresentationObjects[0] without
		/// checking the count, and does nothing when the menu already exists.
		/// </summary>
		protected virtual void CreateNavigateButtons(AlfaView aView, string aClassName)
		{
			AlfaPresentationDef po = aView.ViewDef.PresentationObjects[0];
			if (po.Buttons.FindByName("NavigationViews") == null)
			{
				AlfaReportManager rm = new AlfaReportManager(Cntx.ModelSource);
				rm.ReadFromDatabaseForRuntime();
				AlfaStrArray arr = rm.GetClassViews(aClassName);

				// Remove views that are excluded from the current context
				for (int i = arr.Count - 1; i >= 0; i--)
				{
					string viewName = arr[i];
					if (Cntx.ModelSource.Solution.IsViewExcluded(viewName))
						arr.RemoveAt(i);
				}

				// Remove invalid views
				for (int i = arr.Count - 1; i >= 0; i--)
				{
					string viewName = arr[i];
					if (Cntx.ModelSource.ViewManager.GetGraphicViewDef(viewName) == null)
						arr.RemoveAt(i);
				}

				// With no usable views left, no empty menu is added.
				if (arr.Count == 0)
					return;

				bool BShowNavViews = true;
				// Navigation buttons are made only for custom chart view reports.
				if (wj != null && wj.ChartViewMode != ChartViewModeType.Custom)
					BShowNavViews = false;

				if (BShowNavViews)
				{
					AlfaButton btn = new AlfaButton();
					btn.Caption = SolTr.Translate("Chart Views");
					btn.Name = "NavigationViews";
					btn.Picture = "Chart";
					btn.DisableInShowMode = false;
					po.Buttons.Add(btn);

					for (int i = 0; i < arr.Count; i++)
					{
						string viewName = arr[i];
						AlfaViewDef def = Cntx.ModelSource.ViewManager.GetGraphicViewDef(viewName);
						if (def != null)
						{
							string btnName = ChartNavigationPrefix + ":" + viewName;
							// The recursive lookup also searches child buttons, so a view already
							// present under the menu is not added twice.
							if (po.Buttons.FindByNameRecursive(btnName) == null)
							{
								AlfaButton bt = btn.CreateChildButton();
								bt.Name = ChartNavigationPrefix + ":" + viewName;
								bt.Caption = Tr.TranslateMM(def.Caption);
								bt.Operation = ButtonOperation.Navigate;
								// The target is the graphic view by name. Before navigation,
								// OnBeforeNavigate stores the distinct row references of the
								// current dataset in Globals["ReportRefs"].
								bt.View = "GraphicView:" + viewName;
								bt.ApplyTo = "BaseInstance";
								bt.DisableInShowMode = false; 
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Translates every control's caption and hint. For each EditSearch reference control other
		/// than the base-artifact selector, it reads Parameters as "class|property|…" (at least
		/// three parts). It then resolves the class the property points to and, when that class has
		/// a selector configured, enables the control with that selector. Controls whose class,
		/// property or settings cannot be found are left as they are.
		/// </summary>
		protected void OnEnterView_50(IAlfaView aView)
		{
			AlfaControlArray arr = ((AlfaView)aView).GetAllControls();
			for (int i = 0; i < arr.Count; i++)
			{
				AlfaControl ctrl = arr[i];
				ctrl.Caption = Tr.TranslateMM(ctrl.Caption);
				ctrl.Hint = Tr.TranslateMM(ctrl.Hint);

				if (ctrl.Type == "EditSearch" && ctrl.Name != BASEARTIFACTSELECTOR)
				{
					if (ctrl.ControlDef.ValueType == AlfaValueType.Reference || ctrl.ControlDef.ValueType == AlfaValueType.ReferenceArray)
					{
						AlfaStrArray arrParams = new AlfaStrArray(ctrl.Parameters, '|');
						if (arrParams.Count >= 3)
						{
							string className = arrParams[0];
							string propName = arrParams[1];
							string filterAttr = arrParams[2];

							AlfaClass currClass = Cntx.ModelSource.FindClassByName(className);
							if (currClass != null)
							{
								AlfaProperty prop = currClass.GetProperty(propName);
								if (prop != null)
								{
									string refClass = "";
									// A property named REFSTR (any case) makes the owning class
									// itself the referenced class. Otherwise the first TypeInfo
									// entry of a reference property is used.
									if (prop.Name.ToUpperInvariant() == "REFSTR") // REFSTR was a valid attribute with this name!
									{
										refClass = currClass.Name;
									}
									else if (prop.IsReference() && prop.TypeInfo.Count > 0)
									{
										refClass = prop.TypeInfo[0];
									}
									if (refClass != "")
									{
										AlfaClassSettings csettings = Cntx.ModelSource.Solution.GetClassSettings(refClass);
                                        // An empty Selector string counts as not configured, so
                                        // the control keeps its current enabled state and
                                        // selector.
                                        if (csettings != null && csettings.Selector != "")
										{
											ctrl.Enabled = true;
											ctrl.ControlDef.ObjectSelector = csettings.Selector;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Same wiring as OnEnterView_50, except that Parameters must split into exactly three
		/// parts. Only the first two parts (class and property) are used.
		/// </summary>
		protected void OnEnterView_NativeSql(IAlfaView aView)
		{
			AlfaControlArray arr = ((AlfaView)aView).GetAllControls();
			for (int i = 0; i < arr.Count; i++)
			{
				AlfaControl ctrl = arr[i];
				ctrl.Caption = Tr.TranslateMM(ctrl.Caption);
				ctrl.Hint = Tr.TranslateMM(ctrl.Hint);

				if (ctrl.Type == "EditSearch" && ctrl.Name != BASEARTIFACTSELECTOR)
				{
					if (ctrl.ControlDef.ValueType == AlfaValueType.Reference || ctrl.ControlDef.ValueType == AlfaValueType.ReferenceArray)
					{
						AlfaStrArray arrParams = new AlfaStrArray(ctrl.Parameters, '|');
						if (arrParams.Count == 3)
						{
							string className = arrParams[0];
							string propName = arrParams[1];

							AlfaClass currClass = Cntx.ModelSource.FindClassByName(className);
							if (currClass != null)
							{
								AlfaProperty prop = currClass.GetProperty(propName);
								if (prop != null)
								{
									string refClass = "";
									if (prop.Name.ToUpperInvariant() == "REFSTR") // REFSTR was a valid attribute with this name!
									{
										refClass = currClass.Name;
									}
									else if (prop.IsReference() && prop.TypeInfo.Count > 0)
									{
										refClass = prop.TypeInfo[0];
									}
									if (refClass != "")
									{
										AlfaClassSettings csettings = Cntx.ModelSource.Solution.GetClassSettings(refClass);
										if (csettings != null && csettings.Selector != "")
										{
											ctrl.Enabled = true;
											ctrl.ControlDef.ObjectSelector = csettings.Selector;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Fills a list control from the enum of the property named by Parameters "class|property".
		/// It returns without setting a DataSet when there are fewer than two parts, the class or
		/// property is unknown, or the property has no EnumInfo. Values already in the context are
		/// marked as selected.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetEnumDataSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaStrArray sa = new AlfaStrArray(aCtrl.Parameters, '|');
				if (sa.Count < 2)
					return;
				string className = sa[0];
				AlfaClass currClass = Cntx.ModelSource.FindClassByName(sa[0]);
				if (currClass == null)
					return;

				AlfaProperty prop = currClass.GetProperty(sa[1]);
				if ((prop == null) || (prop.EnumInfo == ""))
					return;

				AlfaDataSet ds = Cntx.CreateEnumDataSet(prop.EnumInfo, false, false);
				for (int i = 0; i < ds.Count; i++)
				{
					// Only the first row whose first column is empty is removed. The break also
					// stops the loop before the shifted indices matter.
					if (ds.GetString(i, ds.Columns[0]) == "")
					{
						ds.Rows.RemoveAt(i);
						break;
					}
				}
				// ComboBox controls get an inserted row at position 0 as the blank choice. This is
				// done after the empty enum row was removed, so there is one blank row, not two.
				if (aCtrl.ControlDef.Type == "ComboBox")
					ds.InsertRow(0);

				AlfaValue val = aView.GetCntxValue(aCtrl.Name);
				if (!AlfaValue.IsNullOrEmpty(val))
				{
					sa = new AlfaStrArray();
					// An Integer is split on ',' (a single number gives one entry), an
					// IntegerArray gives its string Datum, and a String gives one entry. Any other
					// value type leaves the list empty, so nothing is selected.
					if (val.Type == AlfaValueType.Integer)
					{
						sa = new AlfaStrArray(val.ToString(), ',');
					}
					else if (val.Type == AlfaValueType.IntegerArray)
					{
						sa = ((AlfaStrCValue)val).Datum;
					}
					else if (val.Type == AlfaValueType.String)
					{
						sa.Set(val.ToString());
					}
					for (int i = 0; i < sa.Count; i++)
					{
						ds.Select(sa[i]);
					}
				}

				// Captions are translated only for properties flagged TranslatableMM. Selection
				// was applied first, on the untranslated values.
				if (prop.TranslatableMM)
					CommonUtil.TranslateMMDataSet(ds);

				aCtrl.DataSet = ds;
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Lists ALFA_MANDATE names sorted by NAME. Each row's ID is moved into the row Tag and the
		/// ID column is dropped, so only names are shown. GetMandateMaskFromDataSet later reads
		/// those Tags back. Context references pre-select the matching rows.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetMandatesDataSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME,ID", "NAME");
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				for (int i = 0; i < ds.Count; i++)
				{
					ds[i].Tag = ds.GetInt(i, "ID");
				}
				ds.RemoveColumn("ID");

				AlfaValue val = aView.GetCntxValue(aCtrl.Name);
				if (!AlfaValue.IsNullOrEmpty(val))
				{
					AlfaRefArray arrRefs = val.GetReferences();
					for (int j = 0; j < arrRefs.Count; j++)
					{
						ds.Select(arrRefs[j]);
					}
				}
				aCtrl.DataSet = ds;
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Builds a string list of the stereotype names of the class given as the first parameter
		/// and translates its display with CommonUtil.TranslateStringDataSet. ComboBox controls get
		/// a leading blank row, and a comma-separated context value such as "A,B" pre-selects two
		/// rows by name.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetStereotypeDataSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaStrArray sa = new AlfaStrArray(aCtrl.Parameters, '|');
				if (sa.Count < 1)
					return;
				string className = sa[0];
				AlfaClass currClass = Cntx.ModelSource.FindClassByName(className);
				if (currClass == null)
					return;

				AlfaStrArray arrNames = new AlfaStrArray();
				AlfaStrArray arrCaptions = new AlfaStrArray();
				for (int i = 0; i < currClass.Stereotypes.Count; i++)
				{
					arrNames.Add(currClass.Stereotypes[i].Name);
					arrCaptions.Add(Tr.TranslateMM(currClass.Stereotypes[i].Caption));
				}
				AlfaDataSet dsStereos = Cntx.CreateStringDataSet(arrNames, false);
				CommonUtil.TranslateStringDataSet(dsStereos, arrNames);

				if (aCtrl.ControlDef.Type == "ComboBox")
					dsStereos.InsertRow(0);

				string s = aView.GetCntxStrValue(aCtrl.Name);
				if (!string.IsNullOrEmpty(s))
				{
					arrNames = new AlfaStrArray(s, ',');
					for (int i = 0; i < arrNames.Count; i++)
					{
						dsStereos.Select(arrNames[i]);
					}
				}

				aCtrl.DataSet = dsStereos;
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Get Project Stereotypes
		/// </summary>
		/// <param name="aView"></param>
		/// <param name="aCtrl"></param>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetProjectStereotypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Same list-building as GetStereotypeDataSet, but the class is always "Project"
				// instead of coming from the control parameters.
				AlfaClass currClass = Cntx.ModelSource.FindClassByName("Project");
				if (currClass == null)
					return;

				AlfaStrArray arrNames = new AlfaStrArray();
				AlfaStrArray arrCaptions = new AlfaStrArray();
				for (int i = 0; i < currClass.Stereotypes.Count; i++)
				{
					arrNames.Add(currClass.Stereotypes[i].Name);
					arrCaptions.Add(Tr.TranslateMM(currClass.Stereotypes[i].Caption));
				}
				AlfaDataSet dsStereos = Cntx.CreateStringDataSet(arrNames, false);
				CommonUtil.TranslateStringDataSet(dsStereos, arrNames);

				if (aCtrl.ControlDef.Type == "ComboBox")
					dsStereos.InsertRow(0);

				string s = aView.GetCntxStrValue(aCtrl.Name);
				if (!string.IsNullOrEmpty(s))
				{
					arrNames = new AlfaStrArray(s, ',');
					for (int i = 0; i < arrNames.Count; i++)
					{
						dsStereos.Select(arrNames[i]);
					}
				}

				aCtrl.DataSet = dsStereos;
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Lists the release statuses of a status set. The set name is the first parameter, with
		/// ":" and the control's CustomAttribute appended when that is non-empty; for example "X"
		/// with "Y" gives "X:Y". ComboBox controls use the CreateStringDataSet overload with an
		/// extra true flag. Pre-selection follows the same value-type rules as GetEnumDataSet, and
		/// the whole list is then translated.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetReleaseStatusDataSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaStrArray sa = new AlfaStrArray(aCtrl.Parameters, '|');
				if (sa.Count < 1)
					return;
				string rsName = sa[0];
				string metamodelStatus = aCtrl.CustomAttribute;
				if (metamodelStatus != "")
					rsName = rsName + ":" + metamodelStatus;

				sa = Cntx.ReleaseStatusManager.GetObjectStatusSet(rsName);

				AlfaDataSet ds = null;
				if (aCtrl.ControlDef.Type == "ComboBox")
					ds = Cntx.CreateStringDataSet(sa, false, true);
				else
					ds = Cntx.CreateStringDataSet(sa, false, false);

				AlfaValue val = aView.GetCntxValue(aCtrl.Name);
				if (!AlfaValue.IsNullOrEmpty(val))
				{
					sa = new AlfaStrArray();
					if (val.Type == AlfaValueType.Integer)
					{
						sa = new AlfaStrArray(val.ToString(), ',');
					}
					else if (val.Type == AlfaValueType.IntegerArray)
					{
						sa = ((AlfaStrCValue)val).Datum;
					}
					else if (val.Type == AlfaValueType.String)
					{
						sa.Set(val.ToString());
					}
					for (int i = 0; i < sa.Count; i++)
					{
						ds.Select(sa[i]);
					}
				}
				CommonUtil.TranslateMMDataSet(ds);
				aCtrl.DataSet = ds;
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Same as the release-status list, but the names come from
		/// ObjectStateManager.GetStateNames for the current context.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetObjectStateDataSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaStrArray arrStates = ObjectStateManager.GetStateNames(Cntx);

				AlfaDataSet ds = null;
				if (aCtrl.ControlDef.Type == "ComboBox")
					ds = Cntx.CreateStringDataSet(arrStates, false, true);
				else
					ds = Cntx.CreateStringDataSet(arrStates, false, false);

				AlfaValue val = aView.GetCntxValue(aCtrl.Name);
				if (!AlfaValue.IsNullOrEmpty(val))
				{
					arrStates = new AlfaStrArray();
					if (val.Type == AlfaValueType.Integer)
					{
						arrStates = new AlfaStrArray(val.ToString(), ',');
					}
					else if (val.Type == AlfaValueType.IntegerArray)
					{
						arrStates = ((AlfaStrCValue)val).Datum;
					}
					else if (val.Type == AlfaValueType.String)
					{
						arrStates.Set(val.ToString());
					}
					for (int i = 0; i < arrStates.Count; i++)
					{
						ds.Select(arrStates[i]);
					}
				}
				CommonUtil.TranslateMMDataSet(ds);
				aCtrl.DataSet = ds;
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Lists the statuses of the life cycle of the class named in CustomAttribute. It returns
		/// without a DataSet when the class is unknown, has no life cycle, or the life cycle has no
		/// status names. A comma-separated context value pre-selects rows by status name.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetObjectLifeCycleDataSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string className = aCtrl.CustomAttribute;
				if (Cntx.ModelSource.FindClassByName(className) == null)
					return;

				ObjectLifeCycle arrStates = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, className);
				if (arrStates == null)
					return;

				AlfaStrArray asStatusNames = arrStates.GetStatusNames();
				if (asStatusNames.Count == 0)
					return;

				AlfaDataSet ds = null;
				if (aCtrl.ControlDef.Type == "ComboBox")
					ds = Cntx.CreateStringDataSet(asStatusNames, false, true);
				else
					ds = Cntx.CreateStringDataSet(asStatusNames, false, false);

				string s = aView.GetCntxStrValue(aCtrl.Name);
				if (!string.IsNullOrEmpty(s))
				{
					asStatusNames = new AlfaStrArray(s, ',');
					for (int i = 0; i < asStatusNames.Count; i++)
					{
						ds.Select(asStatusNames[i]);
					}
				}

				CommonUtil.TranslateMMDataSet(ds);
				aCtrl.DataSet = ds;
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// A submit click turns execution back on, so the next presentation-data request runs the
		/// query even if ShallExecuteReportOnEnter had said not to.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public virtual void OnClickSubmit(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				bExecute = true;
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		#endregion
		#region Controller
		/// <summary>
		/// Main data callback. It reloads the report, decides whether to execute, then goes through
		/// the offline stage to run, queue, store, fetch or report on the query. Exceptions are
		/// written to both the object's ErrorState and its caption bar.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetSqlDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				wj = (AlfaReport)anObject.View.ViewDef.OwnerTag;

				// In Standard chart mode the stored row-reference context parameter is cleared and
				// the report runs on every request, whatever bExecute held.
				if (wj.ChartViewMode == ChartViewModeType.Standard)
				{
					ReportChartViewsSupport.RemoveRefsContextParam(anObject.View.ContextValueHash);
					bExecute = true; // Override and execute refresh the report
				}

				// Returning here skips the DataSet reset below, so a previously shown result stays
				// in place.
				if (!bExecute)
					return;

				InitPresentationObject(anObject);

				if (wj == null)
					return;

				// The old result is cleared before the stage is handled, so stages that only set a
				// caption show no rows.
				anObject.DataSet = null;

				OfflineExecutionInformation offlineExecInfo = anObject.View.OfflineExecutionInfo;
				// Reports not marked ExecuteOffline use the None stage. Offline reports with no
				// execution info use Unknown.
				OfflineExecutionStage currentStage = wj.ExecuteOffline ? (offlineExecInfo?.Stage ?? OfflineExecutionStage.Unknown) : OfflineExecutionStage.None;
				// Only the stages in _stagesAffectedSqlDataSet go past this point; any other stage
				// gets the filter caption and fetches nothing.
				if (!_stagesAffectedSqlDataSet.Contains(currentStage))
				{
					anObject.CaptionBarString = SolTr.Translate("Please provide filter for offline execution.");
					return;
				}

				switch (currentStage)
				{
					case OfflineExecutionStage.None:
						{
							AlfaDataSet ds = this.GetSqlDataSet(anObject);

							if (wj.ChartViewMode == ChartViewModeType.Standard)
							{
								var (BValidRootReportDataSet, classToApply, _) = CheckReportNavigations(Cntx.ModelSource, anObject.View.ViewDef);
								if (BValidRootReportDataSet && AlfaDataSet.IsNullOrEmpty(ds) == false)
								{
									AlfaRefArray refs = ds.GetRowsReferences();
									if (refs.Count > 0)
									{
										AlfaClass aClass = Cntx.ModelSource.FindClassByName(classToApply);
										int count = refs.Count(r => r.ClassId != aClass.Id);
										if (count > 0)
											throw new AlfaSolutionException(string.Format(Tr.Translate("All objects of root report must be of the class {0}."), classToApply));
									}
									ReportChartViewsSupport.SetRefsContextParam(anObject.View.ContextValueHash, new AlfaRefCValue(refs));
								}
							}

							ApplySqlDataSetToPresentationObject(ds, anObject);
						}
						break;

					case OfflineExecutionStage.Unknown:
						break;

					case OfflineExecutionStage.Preparation:
						{
							// A null execution name is shown as an empty string after the queued
							// message.
							string executionName = (offlineExecInfo.ExecutionName ?? string.Empty);
							anObject.CaptionBarString = SolTr.Translate("The report has been queued for offline execution as ") + executionName;
						}
						break;

					case OfflineExecutionStage.SubmittedForOfflineExecution:
						// At this stage the query runs now, and its result (or error) is saved to
						// the offline data store rather than displayed.
						ExecuteSqlOffline(anObject);
						break;

					case OfflineExecutionStage.Procurement:
						IOfflineDataStore offlineDataStore = anObject.View.OfflineExecutionInfo.DataStore;
						// The stored result is disposed when the block ends, after its data has
						// been deserialized into a new dataset.
						using (OfflineExecutionResult executionResult = offlineDataStore.GetResult())
						{
							if (executionResult.IsSuccessful)
							{
								AlfaDataSet resultDataSet = Cntx.CreateDataSet();
								AlfaSerializedDataSet serializedResult = executionResult.Result as AlfaSerializedDataSet;
								if (serializedResult != null)
								{
									// The auxiliary-result callback lets the deserializer load the
									// rows buffer that was saved separately when the result did
									// not fit in one buffer.
									AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(serializedResult, resultDataSet, null, null, offlineDataStore.GetAuxiliaryResult);

									CustomizeForTestMode(anObject);
									ApplySqlDataSetToPresentationObject(resultDataSet, anObject);

									// When the result was produced under another MM culture LCID,
									// the data stays in that language and the user gets an info
									// message naming it.
									int resultCultureLcid = GetOfflineResultCultureLCID(executionResult);
									if (resultCultureLcid != Cntx.ModelSource.MMCulture)
									{
										CultureInfo resultCulture = CultureInfo.GetCultureInfo(resultCultureLcid);
										string message = SolTr.Translate($"The offline execution for this report was requested in language: {resultCulture.DisplayName}. Results will be displayed in this language.");
										anObject.View.CurrentSubmitMessage.SetInfo(message);
									}
								}
							}
							else
							{
								// A failed result throws only when it carries an error message.
								// The catch below then shows it; a failure without a message
								// leaves the view empty and raises no error.
								string errorMessage = executionResult.ErrorMessage.HasContent()
													? SolTr.Translate("Offline execution exception:") + executionResult.ErrorMessage
													: SolTr.Translate("Unknown offline execution exception.");

								if (executionResult.ErrorMessage.HasContent())
								{
									throw new AlfaSolutionException(errorMessage);
								}
							}
						}
						break;

					case OfflineExecutionStage.ExecutionResultExpired:
						anObject.CaptionBarString = SolTr.Translate("The previously executed and viewed report has expired. You must execute the report again to see the relevant information.");
						break;

					default:
						// Any stage value not handled above reaches here and is reported through
						// the catch.
						throw new AlfaSolutionException($"No logic for the current offline execution stage - {currentStage}");
				}
			}
			catch (Exception ex)
			{
				// The same exception goes both into ErrorState and into the caption bar, so the
				// user sees it next to the report.
				anObject.ErrorState.Set(ex);
				anObject.CaptionBarException = ex;
			}
		}
		/// <summary>
		/// Runs the query for a submitted offline execution and stores the outcome. A query
		/// exception is not thrown: its message, plus the inner message joined with " // " when
		/// present, is saved with IsSuccessful false. For example, with OfflineResultRetentionTime
		/// 24 the result expires 24 hours after it is saved. The serialized result is disposed in
		/// finally, even if saving fails.
		/// </summary>
		private void ExecuteSqlOffline(AlfaPresentationDataSet anObject)
		{
			AlfaSerializedDataSet serializedResult = null;
			try
			{
				bool successExecution = true;
				string errorMessage = null;
				AlfaDataSet res = null;
				try
				{
					res = GetSqlDataSet(anObject);
				}
				catch (Exception ex)
				{
					successExecution = false;
					errorMessage = ex.Message;
					if (ex.InnerException != null)
					{
						string msgInner = ex.InnerException.Message;
						if (msgInner.HasContent())
							errorMessage += " // " + msgInner;
					}
				}

				// On failure res is still null at this point, and it is serialized and saved as
				// the result of the failed run.
				serializedResult = new AlfaSerializedDataSet(res);
				AlfaDataSet.AlfaDataSetBufferSerializer resultParts = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(res, serializedResult, true, null);

				using (resultParts)
				{
					OfflineExecutionResult offlineExecutionResult = new OfflineExecutionResult
					{
						IsSuccessful = successExecution,
						ErrorMessage = errorMessage,
						ExpirationDateTime = DateTime.Now + TimeSpan.FromHours(wj.OfflineResultRetentionTime),
						Result = serializedResult
					};
					// The rows buffer is passed separately only when serialization produced more
					// than one buffer. The Procurement stage loads it back through
					// GetAuxiliaryResult.
					anObject.View.OfflineExecutionInfo.DataStore.SaveResult(offlineExecutionResult, resultParts.IsSingleBuffer ? null : resultParts.RowsBuffer);
				}
			}
			finally
			{
				if (serializedResult != null)
					serializedResult.Dispose();
			}
		}
        /// <summary>
        /// Query kind, from GetSqlType: not AQL gives Native, AQL that is not 500 gives AQL_40,
        /// otherwise AQL_50.
        /// </summary>
        private enum SqlType
		{
			AQL_40,
			AQL_50,
			Native
		}
		private SqlType GetSqlType()
		{
			if (!wj.IsAQLQuery()) return SqlType.Native;
			if (!wj.IsQuery500()) return SqlType.AQL_40;
			return SqlType.AQL_50;
		}
        /// <summary>
        /// In CustomizeReport test mode, removes every root menu item except "Export". It walks
        /// backwards so RemoveAt does not skip entries.
        /// </summary>
        private void CustomizeForTestMode(AlfaPresentationDataSet anObject)
		{
			if (anObject.View.TestMode == AlfaViewTestMode.CustomizeReport)
			{
				for (int i = anObject.RootButton.MenuItems.Count - 1; i >= 0; i--)
				{
					if (anObject.RootButton.MenuItems[i].Name != "Export")
						anObject.RootButton.MenuItems.RemoveAt(i);
				}
			}
		}
        /// <summary>
        /// Runs the report query and returns its dataset, starting with the CheckCriticalOperation
        /// hook. AQL_40 uses artifactRef as set on enter, or the master reference. The other types
        /// re-read the selector first, let a non-empty master reference override it, and run only
        /// when the report has no ApplyToClass or a base reference is present; otherwise null is
        /// returned and nothing is shown.
        /// </summary>
        private AlfaDataSet GetSqlDataSet(AlfaPresentationDataSet anObject)
		{
			CheckCriticalOperation(anObject);

			AlfaDataSet ds = null;
			SqlType type = GetSqlType();
            if (type == SqlType.AQL_40)
            {
				CustomizeForTestMode(anObject);

				// Only the AQL 4.0 path reads the view's IgnoreCase option and passes it to the
				// query.
				bool ignoreCase = anObject.View.GetCntxBoolValue("IgnoreCase");
            
                AlfaReference bref = anObject.MasterReference;
				if (!bref.IsEmpty)
                    artifactRef = bref;

                ds = SqlReportHelper.GetDataSet_40(anObject, wj, artifactRef, Cntx, ignoreCase);
            }
            else
            {
                artifactRef = GetBaseArtifactFromSelector(anObject.View);

                AlfaReference bref = anObject.MasterReference;
				if (!bref.IsEmpty)
                    artifactRef = bref;

                // For example, a report with ApplyToClass set and an empty selector and master
                // reference returns null without querying.
                if (string.IsNullOrEmpty(wj.ApplyToClass) || !AlfaReference.IsNullOrEmpty(artifactRef))
				{
					CustomizeForTestMode(anObject);

					if (type == SqlType.AQL_50)
                        ds = SqlReportHelper.GetDataSet_50(SqlReportHelper.PrepareAlfaSqlQuery_50(anObject, wj.Query, artifactRef, Cntx), Cntx, wj);
                    else
                        ds = SqlReportHelper.GetDataSet_NativeSql(anObject, wj, artifactRef, Cntx);
                }
            }

            return ds;
        }
		/// <summary>
		/// Puts a fetched dataset on the presentation object. A null dataset is ignored. Row
		/// numbers are shown only when the view is not embedded. AQL_40 gets a "records have been
		/// found" caption. The other types get SetResult messages, with AQL_50 checked against its
		/// record limit and native SQL sorted by all columns. Column settings, web links and button
		/// states are applied in every case.
		/// </summary>
		private void ApplySqlDataSetToPresentationObject(AlfaDataSet dsRes, AlfaPresentationDataSet anObject)
		{
			if (dsRes == null)
				return;

			SqlType type = GetSqlType();
			AlfaDataSetInfo info = dsRes.Info;
			if (info != null)
			{
				// Both branches set ShowRowNumbers to the same comparison; the branch only decides
				// whether the row-number column itself is visible.
				if (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded)
				{
					info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
					info.IsRowNumberColVisible = true;
				}
				else
				{
					info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
					info.IsRowNumberColVisible = false;
				}
			}

			if (type == SqlType.AQL_40)
			{
				if (info != null)
				{
					anObject.CaptionBarString = string.Format(SolTr.Translate("{0} records have been found."), dsRes.Count);
				}

				// The AQL 4.0 path returns right after enabling the pivot buttons, so
				// EnableButtons (navigation, button locations, pivot hiding) is not applied to it.
				ApplyDataSetUserConfiguration(anObject.View, dsRes);

                anObject.ProcessDataSetWebLinks(dsRes);

                anObject.DataSet = dsRes;

				EnablePivotTableButtons(anObject);

				return;
			}

			anObject.ProcessDataSetWebLinks(dsRes);

			if (type == SqlType.AQL_50)
			{
				int maxRecCount = -1;
				// The query is prepared again only to read its MaxRecCount. SetResult uses that
				// limit to tell whether the result was cut off.
				AlfaSqlQuery query = SqlReportHelper.PrepareAlfaSqlQuery_50(anObject, wj.Query, artifactRef, Cntx);
				maxRecCount = query.MaxRecCount;
				SetResult(anObject, dsRes, maxRecCount);
			}
			else
			{
				SetResult(anObject, dsRes, -1);
				// Native SQL results are sorted by every column, in dataset column order.
				dsRes.SortColumns.Set(dsRes.Columns);
			}

            ApplyDataSetUserConfiguration(anObject.View, dsRes);
            anObject.DataSet = dsRes;

            EnablePivotTableButtons(anObject);
			EnableButtons(anObject);
		}
        /// <summary>
        /// Applies the saved visible-column and order lists to a dataset. If any saved visible name
        /// is missing from this dataset the visible list is cleared; for example, a saved "A|B"
        /// against a dataset with only A shows all columns. It writes both lists to the context
        /// when bSveContext is set, then hides the unlisted columns and rebuilds the column info in
        /// the saved order.
        /// </summary>
        protected virtual void ApplyDataSetUserConfiguration(AlfaView aView, AlfaDataSet ds)
        {
            bool bResetVisCols = true;
            for (int i = visibleColumns.Count - 1; i >= 0; i--)
            {
                if (ds.Columns.IndexOf(visibleColumns[i]) == -1)
                {
                    bResetVisCols = false;
                    break;
                }
            }
            if (bResetVisCols == false)
                visibleColumns.Clear();

            if (bSveContext)
            {
                aView.PutCntxValue(":VISIBLE_COLUMNS", new AlfaStrValue(visibleColumns.ToString("|")));
                aView.PutCntxValue(":REORDERED_COLUMNS", new AlfaStrValue(reorderedColumns.ToString("|")));
                aView.UpdateContextInstance();
            }

            // Hiding and reordering need more than one column, dataset info, and a non-empty
            // visible list.
            if (ds.Columns.Count > 1 && ds.Info != null && visibleColumns.Count > 0)
            {
                AlfaDataSetColInfoArray hiddenColArray = new AlfaDataSetColInfoArray();
                Dictionary<string, AlfaDataSetColInfo> visibleCols = new Dictionary<string, AlfaDataSetColInfo>();
                for (int i = ds.Info.Columns.Count - 1; i >= 0; i--)
                {
                    AlfaDataSetColInfo colInfo = ds.Info.Columns[i];
                    if (colInfo.ColIndex >= 0 && colInfo.ColIndex < ds.Columns.Count)
                    {
                        string colName = ds.Columns[colInfo.ColIndex];
                        if (visibleColumns.Contains(colName) == false)
                        {
                            colInfo.IsVisible = false;
                            hiddenColArray.Add(colInfo);
                        }
                        else
                        {
                            colInfo.IsVisible = true;
                            // Two column infos that resolve to the same column name make
                            // Dictionary.Add throw.
                            visibleCols.Add(colName, colInfo);
                        }
                    }
                }
                // When rebuilding, visible columns come first in reorderedColumns order, and
                // hidden ones are appended in reverse of their info order (they were collected
                // backwards). A visible column that is not named in reorderedColumns, or an info
                // with an out-of-range ColIndex, is left out of the rebuilt list.
                if (reorderedColumns != null && reorderedColumns.Count > 0)
                {
                    ds.Info.Columns.Clear();
                    for (int i = 0; i < reorderedColumns.Count; i++)
                    {
                        if (visibleCols.TryGetValue(reorderedColumns[i], out AlfaDataSetColInfo value))
                        {
                            ds.Info.Columns.Add(value);
                        }
                    }
                    ds.Info.Columns.AddRange(hiddenColArray);
                }
            }
        }
        /// <summary>
        /// The "NavigationViews" menu is enabled only when the dataset has rows, and then the
        /// portfolio button is checked too. Buttons with NoPreference location get a default: menus
        /// with more than one item go to MoreGroup, other menus and Customize buttons to
        /// MainToolbar, and everything else to MoreGroup. When AnalysisMode is Never, both pivot
        /// buttons are hidden.
        /// </summary>
        protected virtual void EnableButtons(AlfaPresentationObject anObject)
		{
			AlfaButton btnNav = anObject.FindButtonByName("NavigationViews");
			if (btnNav != null)
			{
				bool bhasRows = !AlfaDataSet.IsNullOrEmpty((anObject as AlfaPresentationDataSet).DataSet);
				btnNav.Enabled = bhasRows;
				if (bhasRows)
				{
					EnablePortfolioButton(anObject);
				}
			}

			// Set the location of chart view buttons
			anObject.Buttons.ForEach(itmButton => {
				ButtonLocation mainLocation = ButtonLocation.MoreGroup;
                if ((itmButton.Operation == ButtonOperation.Menu || itmButton.Operation == ButtonOperation.Menu) && itmButton.MenuItems.Count > 1)
                {
                    mainLocation = itmButton.Location == ButtonLocation.NoPreference ? ButtonLocation.MoreGroup : itmButton.Location;
                }
                else if(itmButton.Operation == ButtonOperation.Menu || itmButton.Operation == ButtonOperation.Customize || itmButton.Operation == ButtonOperation.Menu)
				{
                    mainLocation = ButtonLocation.MainToolbar;
                }

                // Only NoPreference is replaced; an explicitly chosen location is kept.
                itmButton.Location = itmButton.Location == ButtonLocation.NoPreference ? mainLocation : itmButton.Location;// default is NoPreference
			});

            if(wj != null && wj.AnalysisMode == AnalysisModes.Never)
            {
                {
                    AlfaButton btnShowPivot = anObject.FindButtonByName(DevExpPivotTableButtonName);
                    if (btnShowPivot != null)
                        btnShowPivot.Visible = false;
                }
                {
                    AlfaButton btnShowPivot = anObject.FindButtonByName(ActAnPivotTableButtonName);
                    if (btnShowPivot != null)
                        btnShowPivot.Visible = false;
                }
            }
        }
		/// <summary>
		/// Clears any row references left from an earlier navigation. When the object definition
		/// has no items, it adds navigable items named Artifact, Person and UserGroup.
		/// </summary>
		protected virtual void InitPresentationObject(AlfaPresentationObject anObject)
		{
			anObject.Globals["ReportRefs"] = null;

			if (anObject.ObjectDef.Items.Count == 0)
			{
				// navigation based on rows				
				AlfaStrArray arrRefs = new AlfaStrArray("Artifact,Person,UserGroup", ',');
				for (int i = 0; i < arrRefs.Count; i++)
				{
					AlfaPresentationItemDef item = new AlfaPresentationItemDef(arrRefs[i]);
					item.CanNavigate = true;
					anObject.ObjectDef.Items.Add(item);
				}
			}
		}
        /// <summary>
        /// Both pivot buttons are enabled only when a dataset is present and has at least one row.
        /// OnBeforeNavigate checks the same thing again.
        /// </summary>
        protected void EnablePivotTableButtons(AlfaPresentationDataSet anObject)
		{
			bool enabled = anObject.DataSet != null && anObject.DataSet.Count != 0;

			anObject.EnableButton(ActAnPivotTableButtonName, enabled);
			anObject.EnableButton(DevExpPivotTableButtonName, enabled);
		}
		/// <summary>
		/// Enables the portfolio chart button only when the class and stereotype of the first row's
		/// object have at least one configured "ITPortfolios" entry that remains after filtering by
		/// user profile. Later rows are not looked at.
		/// </summary>
		protected void EnablePortfolioButton(AlfaPresentationObject anObject)
		{
			AlfaButton btnPorfolio = anObject.FindButtonByName("ReportChartNavigation:ReportPortfolio");
			if (btnPorfolio == null)
				return;
			AlfaDataSet ds = (anObject as AlfaPresentationDataSet).DataSet;
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;

			AlfaReference refObject = ds[0].Reference;
			string classAndStereotype = Cntx.ModelSource.GetClassAndStereotypeName(refObject);

			ClassConfigurationManager confMan = new ClassConfigurationManager(Cntx);
			AlfaRefArray arrPortfolios = confMan.GetConfRefArray(classAndStereotype, "ITPortfolios");
            arrPortfolios = PortfolioManager.FilterPotfoliosByUserProfiles(Cntx, arrPortfolios);
			btnPorfolio.Enabled = arrPortfolios.Count > 0;
		}
		#endregion
		#region Helpers
		/// <summary>
		/// Reads the base artifact from the context value named BASEARTIFACTSELECTOR.
		/// </summary>
		public AlfaReference GetBaseArtifactFromSelector(IAlfaView aView)
		{
			return aView.GetCntxRefValue(BASEARTIFACTSELECTOR);
		}
		/// <summary>
		/// Stores the reference in the context and, when the selector control exists, updates its
		/// image so the shown selection matches the stored value.
		/// </summary>
		public void PutBaseArtifactToSelector(IAlfaView aView, AlfaReference aRef)
		{
			aView.PutCntxValue(BASEARTIFACTSELECTOR, new AlfaRefValue(aRef));

			AlfaControl ctr = (AlfaControl)aView.FindControl(BASEARTIFACTSELECTOR);
			if (ctr != null)
				ctr.RefImage = new AlfaRefImage(aRef);
		}
		#endregion
		#region SQL_50
		/// <summary>
		/// Separate AQL 5.0 fetch path. It prepares the query once and reuses it for the record
		/// limit. It returns without touching DataSet when ApplyToClass is set and there is no base
		/// reference. Unlike ApplySqlDataSetToPresentationObject, it does not call EnableButtons.
		/// </summary>
		protected void OnGetSqlDataSet_50(AlfaPresentationDataSet anObject)
		{
			CheckCriticalOperation(anObject);
			
            artifactRef = GetBaseArtifactFromSelector(anObject.View);

			AlfaReference bref = anObject.MasterReference;
			if (!bref.IsEmpty)
				artifactRef = bref;

			if (!string.IsNullOrEmpty(wj.ApplyToClass) && artifactRef.IsEmpty)
				return;

			if (anObject.View.TestMode == AlfaViewTestMode.CustomizeReport)
			{
				for (int i = anObject.RootButton.MenuItems.Count - 1; i >= 0; i--)
				{
					if (anObject.RootButton.MenuItems[i].Name != "Export")
						anObject.RootButton.MenuItems.RemoveAt(i);
				}
			}

			AlfaSqlQuery query = SqlReportHelper.PrepareAlfaSqlQuery_50(anObject, wj.Query, artifactRef, Cntx);

			AlfaDataSet ds1 = SqlReportHelper.GetDataSet_50(query, Cntx, wj);

			anObject.ProcessDataSetWebLinks(ds1);
			if (ds1.Info != null)
				ds1.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;

			SetResult(anObject, ds1, query.MaxRecCount);

            ApplyDataSetUserConfiguration(anObject.View, ds1);
            anObject.DataSet = ds1;

			EnablePivotTableButtons(anObject);
		}
		#endregion
		#region NativeSql
		/// <summary>
		/// Separate native SQL fetch path, with the same base-reference rule as the AQL 5.0 one.
		/// There is no record limit (-1), and the results are sorted by all columns.
		/// </summary>
		protected void OnGetSqlDataSet_NativeSql(AlfaPresentationDataSet anObject)
		{
			CheckCriticalOperation(anObject);
			
            artifactRef = GetBaseArtifactFromSelector(anObject.View);

			AlfaReference bref = anObject.MasterReference;
			if (!bref.IsEmpty)
				artifactRef = bref;

			if (!string.IsNullOrEmpty(wj.ApplyToClass) && artifactRef.IsEmpty)
				return;

			if (anObject.View.TestMode == AlfaViewTestMode.CustomizeReport)
			{
				for (int i = anObject.RootButton.MenuItems.Count - 1; i >= 0; i--)
				{
					if (anObject.RootButton.MenuItems[i].Name != "Export")
						anObject.RootButton.MenuItems.RemoveAt(i);
				}
			}

			AlfaDataSet ds1 = SqlReportHelper.GetDataSet_NativeSql(anObject, wj, artifactRef, Cntx);

			if (ds1.Info != null)
				ds1.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;

			SetResult(anObject, ds1, -1);

			ds1.SortColumns.Set(ds1.Columns);

            ApplyDataSetUserConfiguration(anObject.View, ds1);
            anObject.DataSet = ds1;

			EnablePivotTableButtons(anObject);
		}
		#endregion

		/// <summary>
		/// Writes "Found: N" to a StaticText control named RESULT when the view has one, otherwise
		/// to the caption bar with a leading space. The limit note is added only when aLimit is not
		/// -1 and the row count equals it. For example, limit 500 with 500 rows adds it, 499 rows
		/// does not.
		/// </summary>
		protected virtual void SetResult(AlfaPresentationObject anObject, AlfaDataSet dsRes, int aLimit)
		{
			string sFoundRows = string.Format(SolTr.Translate("Found: {0}"), dsRes.Count.ToString());
			string sRowsLimited = string.Format(SolTr.Translate("The first {0} results are displayed."), aLimit);

			AlfaControl ctrlRes = anObject.View.FindControlByName("RESULT");
			if (ctrlRes != null && ctrlRes.Type == "StaticText") // result messages, e.g. notification about limits
			{
				ctrlRes.Data = sFoundRows;
				if (aLimit != -1 && dsRes.Count == aLimit)
					ctrlRes.Data = ctrlRes.Data + "\r\n" + sRowsLimited;
			}
			else // result messages in the caption bar
			{
				anObject.CaptionBarString = " " + sFoundRows;
				if (aLimit != -1 && dsRes.Count == aLimit)
					anObject.CaptionBarString = anObject.CaptionBarString + " " + sRowsLimited;
			}
		}

        #region ExecuteAction
        #region BeforeNavigate
        /// <summary>
        /// For pivot buttons it refuses an empty dataset and passes the dataset, report and base
        /// artifact to the pivot manager. For chart navigation buttons it stores the distinct,
        /// non-empty row references in Globals["ReportRefs"], unless "ReportRefsActivator" is
        /// already set, which means this view was itself reached by report navigation.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject is AlfaPresentationDataSet)
                {
                    string name = anInfo.Name;
                    if (name == DevExpPivotTableButtonName || name == ActAnPivotTableButtonName)
                    {
                        if (((AlfaPresentationDataSet)anObject).DataSet == null || ((AlfaPresentationDataSet)anObject).DataSet.Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The dataset is empty"));
                        }

                        PivotTableManager.SetPivotTableGlobalParameters((AlfaPresentationDataSet)anObject, ((AlfaPresentationDataSet)anObject).DataSet, wj, artifactRef);
                        PivotTableManager.SetDevExpressNavigationContext(anInfo);
                    }
                    else if (anInfo.Name.StartsWith(ChartNavigationPrefix + ":"))
                    {
                        if (anObject.Globals["ReportRefsActivator"] != null) // safe check against performance
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Second level report navigation is impossible"));
                        }
                        else
                        {
                            AlfaPresentationDataSet pod = (AlfaPresentationDataSet)anObject;
                            AlfaRefArray refs = new AlfaRefArray();
                            if (AlfaDataSet.IsNullOrEmpty(pod.DataSet) == false)
                                refs = pod.DataSet.GetRowsReferences();
                            refs.RemoveEmpty();
                            refs.RemoveDuplications();
                            anObject.Globals["ReportRefs"] = refs;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
        #endregion BeforeNavigate
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
            {
                // Actions are told apart by button name. Names not listed fall through without
                // effect.
                switch (anInfo.Name)
				{
					// Needs a dataset with at least two columns. It opens the
					// "CustomSelectorConfiguration_Editor" view on the temporary instance and
					// passes columns, the visible list, the column order and the dataset info
					// through Globals. An empty order is first filled with all columns in dataset
					// order. bSveContext makes the next fetch write the lists back to the context.
					case "Configure":
						if (anObject is AlfaPresentationDataSet)
						{
							AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
							if (ds == null || ds.Columns.Count < 2)
							{//no columns, jump over
								return;
							}
							if (dsConfigInst == null)
								dsConfigInst = Cntx.CreateTmpInstance("CntxEmptyEditor");

							anInfo.Instance = dsConfigInst;
							anInfo.NextOperation = ButtonOperation.Edit;
							anInfo.View = "CustomSelectorConfiguration_Editor";
							anObject.Globals["DataSetColumns"] = new AlfaStrArray(ds.Columns);
							anObject.Globals["VisibleColumns"] = visibleColumns;
							if (reorderedColumns != null && reorderedColumns.Count > 0)
							{
								anObject.Globals["ReorderedColumns"] = reorderedColumns;
							}
							else
							{
								reorderedColumns = new AlfaStrArray(ds.Columns);
								anObject.Globals["ReorderedColumns"] = reorderedColumns;
							}
							anObject.Globals["DataSetInfo"] = ds.Info;
							bSveContext = true;
						}
						break;
					// No temporary instance is used here and bSveContext stays unchanged. An
					// EditableClassViewReportHandler also passes its ConfigurationData.
					case "btnStructure":
						if (anObject is AlfaPresentationDataSet)
						{
							AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
							if (ds == null || ds.Columns.Count < 2)
							{//no columns, jump over
								return;
							}

							if (this is EditableClassViewReportHandler)
							{
								anObject.Globals["EditableClassView_ConfigurationData"] = ((EditableClassViewReportHandler)this).ConfigurationData;
							}

							anInfo.NextOperation = ButtonOperation.CustomizeDSColumns;
							anObject.Globals["StructureOperation"] = "ButtonStructureReportConfiguration";
						}
						break;
					// Like "Configure", but it goes through the CustomizeDSColumns operation with
					// the temporary instance in Globals["ObjConfInst"] instead of opening the
					// editor view directly.
					case "StructureColumns":
						if (anObject is AlfaPresentationDataSet)
						{
							AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
							if (ds == null || ds.Columns.Count < 2)
							{//no columns, jump over
								return;
							}
							if (dsConfigInst == null)
								dsConfigInst = Cntx.CreateTmpInstance("CntxEmptyEditor");

							anObject.Globals["ObjConfInst"] = dsConfigInst;
							anInfo.NextOperation = ButtonOperation.CustomizeDSColumns;
							anObject.Globals["StructureOperation"] = "CustomSelectorConfiguration";
							anObject.Globals["DataSetColumns"] = new AlfaStrArray(ds.Columns);
							anObject.Globals["VisibleColumns"] = visibleColumns;
							if (reorderedColumns != null && reorderedColumns.Count > 0)
								anObject.Globals["ReorderedColumns"] = reorderedColumns;
							else
							{
								reorderedColumns = new AlfaStrArray(ds.Columns);
								anObject.Globals["ReorderedColumns"] = reorderedColumns;
							}
							anObject.Globals["DataSetInfo"] = ds.Info;
							bSveContext = true;
						}
						break;
					// The object is cast without a type check. With at least two columns, the
					// saved order is updated from the action info and marked to be saved.
					case "DsReorderCols":
						{
							AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
							if (ds != null && ds.Columns.Count > 1)
							{
								AlfaSolutionPresentationObject.ReorderCols(anInfo, reorderedColumns);
								bSveContext = true;
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
        #endregion ExecuteAction

        #region SQL_40

        /// <summary>
        /// Builds a bit mask from the selected mandate rows, using the IDs that GetMandatesDataSet
        /// stored in the Tags. Each selected Tag from 1 to 31 adds 2 to the power of that Tag; for
        /// example, Tags 1 and 3 give 2 + 8 = "10". Tags outside that range are skipped, and a zero
        /// mask returns "".
        /// </summary>
        protected string GetMandateMaskFromDataSet(AlfaDataSet ds)
		{
			int mask = 0;
			for (int i = 0; i < ds.Count; i++)
			{
				if (ds[i].IsSelected)
				{
					int row = (int)ds[i].Tag;
					if (row >= 1 && row <= 31)
					{
						mask += (int)Math.Pow(2, row);
					}
				}
			}
			if (mask == 0)
				return "";
			return mask.ToString();
		}
		/// <summary>
		/// AQL 4.0 setup: hides the generic edit controls, shows one per query parameter with its
		/// name as the caption, then adjusts the layout to the number shown.
		/// </summary>
		protected void OnEnterView_40(IAlfaView aView)
		{
			try
			{
				HideControls_40(aView);

				int paramCount = 0;
				paramCount = CreateQueryParameterControls_40(aView);

				UpdateLayout_40(aView, paramCount);
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Hides the edit controls "edt1" to "edt10". Missing ones are skipped.
		/// </summary>
		protected void HideControls_40(IAlfaView aView)
		{
			IAlfaControl ctrl = null;
			for (int i = 0; i < 10; i++)
			{
				ctrl = aView.FindControl("edt" + (i + 1).ToString());
				if (ctrl != null)
					ctrl.Visible = false;
			}
		}
		protected void ShowControl_40(IAlfaView aView, int index, string aCaption)
		{
			IAlfaControl ctrl = aView.FindControl("edt" + index.ToString());
			if (ctrl != null)
			{
				ctrl.Visible = true;
				ctrl.Caption = aCaption;
			}
		}
		/// <summary>
		/// Parses the query with empty base and context references and lists its parameters,
		/// skipping ":BASE" and ":CONTEXT". The first character is stripped for the caption, so
		/// ":NAME" shows as "NAME". Each parameter goes to the next control "edt1", "edt2", …, and
		/// the number shown is returned. A query that does not parse throws.
		/// </summary>
		protected int CreateQueryParameterControls_40(IAlfaView aView)
		{
			string strParametrized = AlfaSql.GetParametrizedSql(Cntx, wj.Query, AlfaReference.Empty, AlfaReference.Empty);
			AlfaSqlQuery query = AlfaSqlParser.GetParser(strParametrized, Cntx.ModelSource).CreateQuery(strParametrized);

			if (query == null || query.SearchRoot == null)
				throw new AlfaSolutionException(SolTr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));

			AlfaStrArray arrParameters = query.GetParameters().GetParamNames();

			int nStaticTextCnt = 0;

			for (int i = 0; i < arrParameters.Count; i++)
			{
				string s = arrParameters[i];
				if (s == ":BASE" || s == ":CONTEXT")
					continue;
				if (s.Length > 1)
					s = s.Substring(1);

				nStaticTextCnt++;

				// Show information about parameter
				ShowControl_40(aView, nStaticTextCnt, s);
			}

			return nStaticTextCnt;
		}
		/// <summary>
		/// Fixed pixel layout. With no parameters, IgnoreCase is hidden, the panel is 20 + 20 = 40
		/// high and Submit moves to Left 2. With up to three, IgnoreCase moves to Top 48 and the
		/// panel becomes 48 + 22 + 20 + 24 = 114 high. Submit follows the edit width: for a width
		/// of 150, it goes to 308 with two parameters and 154 with one.
		/// </summary>
		protected void UpdateLayout_40(IAlfaView aView, int paramCount)
		{
			int nQueryEditorPageSize = 20;

			if (paramCount == 0)
			{
				IAlfaControl cntIgnoreCase = aView.FindControl("IgnoreCase");
				if (cntIgnoreCase != null)
				{
					cntIgnoreCase.Visible = false;
				}
				IAlfaControl cntParamPanel = aView.FindControl("ParametersPanel");
				if (cntParamPanel != null)
				{
					(cntParamPanel as AlfaControl).Height = 20 + nQueryEditorPageSize;
				}

				IAlfaControl cntSubmit = aView.FindControl("SubmitButton");
				if (cntSubmit != null)
				{
					(cntSubmit as AlfaControl).Left = 2;
				}
				return;
			}

			if (paramCount <= 3)
			{
				IAlfaControl cntIgnoreCase = aView.FindControl("IgnoreCase");
				if (cntIgnoreCase != null)
				{
					(cntIgnoreCase as AlfaControl).Top = (24 * 2);
				}
				IAlfaControl cntParamPanel = aView.FindControl("ParametersPanel");
				if (cntParamPanel != null)
				{
					(cntParamPanel as AlfaControl).Height = (24 * 2) + 22 + nQueryEditorPageSize + 24;
				}
			}

			if (paramCount == 2)
			{
				AlfaControl ctrlSubmit = (AlfaControl)aView.FindControl("SubmitButton");
				if (ctrlSubmit != null)
				{
					AlfaControl ctrlEdit = (AlfaControl)aView.FindControl("edt1");
					ctrlSubmit.Left = (ctrlEdit.Width * 2) + 8;
				}
			}

			if (paramCount == 1)
			{
				AlfaControl ctrlSubmit = (AlfaControl)aView.FindControl("SubmitButton");
				if (ctrlSubmit != null)
				{
					AlfaControl ctrlEdit = (AlfaControl)aView.FindControl("edt1");
					ctrlSubmit.Left = ctrlEdit.Width + 4;
				}
			}
		}
		/// <summary>
		/// Separate AQL 4.0 fetch path, matching the AQL_40 branch of GetSqlDataSet plus
		/// ApplySqlDataSetToPresentationObject. The previous DataSet is cleared before the query
		/// runs.
		/// </summary>
		protected void OnGetSqlDataSet_40(AlfaPresentationDataSet anObject)
		{
			CheckCriticalOperation(anObject);

			if (anObject.View.TestMode == AlfaViewTestMode.CustomizeReport)
			{
				for (int i = anObject.RootButton.MenuItems.Count - 1; i >= 0; i--)
				{
					if (anObject.RootButton.MenuItems[i].Name != "Export")
						anObject.RootButton.MenuItems.RemoveAt(i);
				}
			}

			anObject.DataSet = null;

			// Get some additional information
			bool ignoreCase = anObject.View.GetCntxBoolValue("IgnoreCase");

			// Set Base artifact if any
            AlfaReference bref = anObject.MasterReference;
			if (!bref.IsEmpty)
                artifactRef = bref;

			AlfaDataSet ds = SqlReportHelper.GetDataSet_40(anObject, wj, artifactRef, Cntx, ignoreCase);

			if (ds.Info != null)
			{
				ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
				anObject.CaptionBarString = string.Format(SolTr.Translate("{0} records have been found."), ds.Count);
			}

			ApplyDataSetUserConfiguration(anObject.View, ds);

            anObject.ProcessDataSetWebLinks(ds);

            anObject.DataSet = ds;

			EnablePivotTableButtons(anObject);
		}
		/// <summary>
		/// Passes straight through to SqlReportHelper.SetQueryParameters_40.
		/// </summary>
		protected void SetQueryParameters_40(AlfaPresentationDataSet anObject, AlfaSqlQuery aQuery)
		{
			SqlReportHelper.SetQueryParameters_40(anObject, aQuery);
		}
		/// <summary>
		/// Empty here. Every fetch path calls it before querying, so an override that throws stops
		/// the query. In OnGetSqlDataSet the error is shown, and in ExecuteSqlOffline it is saved
		/// as a failed result.
		/// </summary>
		protected virtual void CheckCriticalOperation(AlfaPresentationObject anObject)
		{
		}
        #endregion SQL_40
        /// <summary>
        /// True only when the solution's ObjectViewMode is Cockpit.
        /// </summary>
        protected bool IsCockpitMode()
		{
			if (Cntx.ModelSource.Solution.ObjectViewMode == ObjectViewMode.Cockpit) // Cockpit
				return true;
			return false;
		}
	}
}
