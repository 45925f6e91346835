/*
 * Builds and runs an editable grid report over instances of one class. CreateView assembles the
 * view definition: a collapsible parameters panel with a submit button, a DataSet presentation
 * control, its toolbar buttons, and a default report definition serialized as XML on that control.
 * At runtime OnEnterView reads that XML back, builds the properties dataset, applies per-user
 * configuration and caches the result in configurationData. OnInitView, OnGetPresentationData,
 * OnBeforeEdit and OnAfterEdit all read that cache, so OnEnterView has to succeed before them.
 * OnGetPresentationData runs the report query for instance references, and CreatePresentationData
 * then re-queries only the selected columns, marking color and picture columns, sorting rows and
 * prefixing column names. The remaining members scan the stored definition for translatable
 * strings and queries, and list or rename the custom enum providers its fields reference.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.SubViews;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ITPlanSolution.Helpers;
using QuanoLix.Cryptography;


namespace ITPlanSolution
{
	/// WARNING!!! The name used to identify this handler has to be the same through the development, since the name of the handler will be used to disable it (to debug in any other developer machine).
	[AlfaClass("ViewHandler")]
	public class EditableClassViewReportHandler : CustomReport_ViewHandler, IMetamodelObjectsConsumer, ITranslatableReportTemplate, IQueryOwner /* Do not delete */
	{
		/// <summary>
		/// View names opened by the buttons: EditAllViewDefName by the three Set All child buttons,
		/// EditViewDefName by the Edit button.
		/// </summary>
		public const string EditAllViewDefName = "EditableClassView_SetAll_Editor";
		public const string EditViewDefName = "EditableClassView_Editor";

		/// <summary>
		/// Assigned only in OnEnterView; the expression-bodied properties below dereference it, so
		/// reading them earlier throws a NullReferenceException.
		/// </summary>
		private EditableClassView_ConfigurationData configurationData;
		private EditableClassViewReportDef reportDef => configurationData.ReportDef;
		private AlfaDataSet propertiesDataSet => configurationData.PropertiesDs;
		private EditableClassView_UserConfigurationManager configurationManager => configurationData.ConfigurationManager;
		/// <summary>
		/// Created lazily on the first OnBeforeEdit that reaches the end of the method, then reused
		/// for every later edit.
		/// </summary>
		private AlfaInstance dummyEditInstance;

		private int numberOfFrozenColumns => configurationData.NumberOfFrozenColumns;

		public EditableClassView_ConfigurationData ConfigurationData => configurationData;

		/// <summary>
		/// These names are matched against anInfo.Name in OnBeforeEdit and OnAfterEdit and looked
		/// up with FindButtonByName in SetButtonsState, so they must stay identical to the names
		/// given in CreateView.
		/// </summary>
		private const string ButtonConfigure = "btnConfigure";
		public const string ButtonStructure = "btnStructure";
		private const string ButtonEdit = "btnEdit";
		private const string ButtonSetAll = "btnSetAll";
		private const string ButtonSetAllProperties = "btnSetAllProperties";
		private const string ButtonSetAllRoleTypes = "btnSetAllRoleTypes";
		private const string ButtonSetAllIndicators = "btnSetAllIndicators";

		/// <summary>
		/// Returns the first Presentation/DataSet control found by TraverseControlDefs anywhere in
		/// the tree, or null when the view definition is null.
		/// </summary>
		private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			return aViewDef?.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "DataSet");
		}

		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			// Returns an empty array when there is no DataSet control or its XML is empty;
			// scanning errors are logged at debug level and whatever was collected so far is
			// returned.
			AlfaStrArray result = new AlfaStrArray();
			AlfaControlDef graphicControlDef = GetGraphicControlDef(aReport.ViewDef);
			if (graphicControlDef == null || graphicControlDef.XmlDef.IsEmptyOrNull())
				return result;
			EditableClassViewReportDef reportDef = new EditableClassViewReportDef();
			reportDef.ReadXml(graphicControlDef.XmlDef);
			try
			{
				AlfaTranslationScanner.ScanReportQuery(reportDef.Query.Trim(), result, Cntx.ModelSource);
			}
			catch (Exception xc)
			{
				LogHelper.WriteDebug(LogSubjects.General, xc.Message, xc);
				//Do nothing
			}

			return result;
		}



		/// <summary>
		/// 1. Aqui se registran las RTLs externas que se utilizarán en el procesamiento de este informe (providers, calculadas, etc.)
		/// </summary>
		/// <param name="aQueryInfoObj"></param>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			// Only report owners are handled; the query is registered under the control's name.
			AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
			if (report == null) return;

			AlfaControlDef graphicControlDef = GetGraphicControlDef(report.ViewDef);

			if (graphicControlDef == null || graphicControlDef.XmlDef.IsEmptyOrNull())
				return;

			var reportDef = new EditableClassViewReportDef();
			reportDef.ReadXml(graphicControlDef.XmlDef);

			try
			{
				aQueryInfoObj.AddQuery(reportDef.Query, graphicControlDef.Name);
			}
			catch (Exception xc)
			{ LogHelper.WriteDebug(LogSubjects.General, xc.Message, xc); }
		}

		/// <summary>
		/// Builds the complete view definition for a report and stores it on the report both as an
		/// object (ViewDef) and as XML (View).
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{

			//--------------- Creating view with ability to save/restore the last state ----------------			
			AlfaViewDef viewDef = new AlfaViewDef
								  {
									  HasCancelButton = false,
									  HasOKButton = false,
									  HasObjectCaption = true,
									  HasActionButton = false,
									  HasCaptionBar = false,
									  HasDeleteButton = false,
									  HasToolBar = false,
									  HasDetachButton = false,
									  HasEditButton = false,
									  HasExportButton = false,
									  HasNavigateButton = false,
									  HasShowButton = false,
									  HasZoomButton = false,
									  CanCreateBookmark = false,
									  CanCreateExpressView = false,
									  IsConfigurable = false,
									  Caption = aReport.Caption.TranslateMM(),
									  Width = 800,
									  Height = 600,
									  Type = AlfaViewDef.Types.GraphicView,
									  DesignType = AlfaViewDef.DesignTypes.Undefined,
									  Name = "EditableClass_View",
									  ObjectViewMode = ObjectViewMode.Normal,
									  AssemblyClass = typeof(EditableClassViewReportHandler).FullName,
									  AssemblyName = typeof(EditableClassViewReportHandler).Assembly.GetName().Name,
									  Accessibility = AlfaAccessibility.Public,
									  SaveContext = true,
									  OwnerTag = aReport,
								  };

			// The second argument is the event name used in each method's AlfaMethod attribute, so
			// OnInitView runs on OnInitComplete.
			viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
			viewDef.Methods.Add(new AlfaMethod("OnInitView", "OnInitComplete"));

			AlfaControlDef parametersAreaControlDef = new AlfaControlDef
													  {
														  Name = "ParametersPanel",
														  Collapsable = true,
														  Type = "Panel",
														  Dock = "Top",
														  Height = 87,
														  TabIndex = 0,
													  };
			viewDef.Controls.Add(parametersAreaControlDef);

			AlfaControlDef submitButtonDef = new AlfaControlDef
											 {
												 Name = "SubmitButton",
												 Type = "Button",
												 DefaultButton = true,
												 Height = 20,
												 Width = 100,
												 Top = 20,
												 Left = 300,
												 TabIndex = 0,
												 Caption = ("Update").TranslateMM(),
												 Submit = true
											 };

			submitButtonDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
			parametersAreaControlDef.Controls.Add(submitButtonDef);

			// Source "PO1" links this control to the presentation definition of the same name
			// below. RefreshOnSubmit lets the panel's submit button refresh this control.
			AlfaControlDef graphControlDef = new AlfaControlDef
											 {
												 Name = "EditableClassPresentationControl",
												 Type = "Presentation",
												 SubType = "DataSet",
												 Dock = "Fill",
												 RefreshOnSubmit = true,
												 Source = "PO1",
												 TabIndex = 1
											 };
			// These bind to the handler methods below. ReadReportDef and GetGraphicControlDef
			// later find this control by its Presentation/DataSet type pair.
			graphControlDef.Methods.Add(new AlfaMethod("OnGetPresentationData", "OnGetPresentationData"));
			graphControlDef.Methods.Add(new AlfaMethod("OnBeforeEdit", "OnBeforeEdit"));
			graphControlDef.Methods.Add(new AlfaMethod("OnAfterEdit", "OnAfterEdit"));
			viewDef.Controls.Add(graphControlDef);

			AlfaPresentationDef presentationDef = new AlfaPresentationDef
												  {
													  Name = "PO1",
													  HasActionButton = false,
													  HasDeleteButton = false,
													  HasEditButton = false,
													  HasShowButton = false,
													  HasExportButton = false,
													  HasNavigateButton = false,
													  HasToolBar = true,
													  HasCaptionBar = false,
													  HasZoomButton = false
												  };

			// Exactly one of two buttons is added, chosen by a static flag: Configure opens the
			// configurator editor, while Structure is a Navigate button. Only in the Structure
			// case is OnExecuteAction bound, and it routes that action to the base class.
			if (!PrideRen.SubViews.PresObjButtonOpSubviews.DataSetCustomizeColumnsSubView.ShowStructureButton)
			{
				AlfaButton buttonConfigure = new AlfaButton
											 {
												 Name = ButtonConfigure,
												 Caption = "Configure",
												 Operation = ButtonOperation.Edit,
												 ApplyTo = "System",
												 Transaction = false,
												 View = "EditableClassView_Configurator_Editor",
												 Picture = "Configure",
												 Hint = SolTr.Translate("Configure the visible columns and their order for the dataset."),
											 };

				presentationDef.Buttons.Add(buttonConfigure);
			}
			else
			{
				AlfaButton buttonStructure = new AlfaButton
											 {
												 Name = ButtonStructure,
												 Caption = "Structure",
												 Operation = ButtonOperation.Navigate,
												 ApplyTo = "BaseInstance",
												 Transaction = false,
												 View = "",
                                                 Picture = "dlt-icon-layout-details_Teal",
                                                 Hint = SolTr.Translate("Configure the visible columns and their order for the dataset."),
											 };

				presentationDef.Buttons.Add(buttonStructure);

				graphControlDef.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
			}


			// Edit applies to a multi-selection; OnBeforeEdit recognizes it by name and prepares
			// the edit data.
			AlfaButton buttonEdit = new AlfaButton
									{
										Name = ButtonEdit,
										Caption = "Edit",
										Operation = ButtonOperation.Edit,
										ApplyTo = "Selection",
										Transaction = false,
										View = EditViewDefName,
										MultiSelect = true,
									};
			presentationDef.Buttons.Add(buttonEdit);

			// The parent button has no operation of its own; it only groups the three children.
			// Each child opens EditAllViewDefName inside a transaction, and SetButtonsState
			// decides which ones are visible.
			var btnSetAll = new AlfaButton { Name = ButtonSetAll, Caption = SolTr.Translate("Set All ...") };

			void AddSetAllButton(string name, string caption)
			{
				var b = new AlfaButton
				{
					Name = name,
					Caption = caption,
					Operation = ButtonOperation.Edit,
					ApplyTo = "Selection",
					Transaction = true,
					View = EditAllViewDefName,
					MultiSelect = true,
				};

				btnSetAll.CreateChildButton(b);
			}
			presentationDef.Buttons.Add(btnSetAll);
			AddSetAllButton(ButtonSetAllProperties, SolTr.Translate("Properties"));
			AddSetAllButton(ButtonSetAllRoleTypes, SolTr.Translate("Roles"));
			AddSetAllButton(ButtonSetAllIndicators, SolTr.Translate("Indicators"));

			viewDef.PresentationObjects.Add(presentationDef);

			//Default defitnion:
			graphControlDef.XmlDef = EditableClassViewReportDef.CreateDefaultReportDef().WriteXmlContent();

			// Both forms are set so the report holds the definition as an object and as serialized
			// XML.
			aReport.ViewDef = viewDef;
			aReport.View = viewDef.WriteXml();
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			// The base class runs first; if it has already flagged an error, no configuration is
			// built.
			base.OnEnterView(aView);
			if (aView.ErrorState.IsError)
			{
				return;
			}

			try
			{
				// read def
				var reportDef = ReadReportDef(aView.ViewDef);

				// Design fill mode builds the property rows from the report definition before any
				// user preferences are applied.
				var propDataSet = reportDef.CreatePropsDataSet(Cntx.ModelSource, reportDef.ClassName, EditableClassViewReportDef.PropDataSetFillMode.Design);
				// read number of frozen columns
				var numberOfFrozenColumns = reportDef.NumberOfFrozenColumns;

				// apply user config
				var cfgMgr = new EditableClassView_UserConfigurationManager(Cntx, wj.Name);
				(propDataSet, numberOfFrozenColumns) = cfgMgr.ApplyUserConfiguration(aView, propDataSet, reportDef.ClassName, numberOfFrozenColumns);

				// store config data
				configurationData = new EditableClassView_ConfigurationData
				{
					ReportDef = reportDef,
					PropertiesDs = propDataSet,
					ConfigurationManager = cfgMgr,
					NumberOfFrozenColumns = numberOfFrozenColumns
				};
			}
			catch (Exception x)
			{
				// Failures are recorded on the view instead of being thrown, which leaves
				// configurationData unset or holding its previous value.
				aView.ErrorState.Set(x);
			}
		}

		[AlfaMethod("ViewHandler", "OnInitComplete")]
		public void OnInitView(IAlfaView aView)
		{
			if (aView is AlfaView alfaView)
			{
				// A view whose parent is an AlfaWizard counts as hosted in a wizard;
				// SetButtonsState then hides the configuration buttons.
				var isWizard = false;
				var view = (AlfaView)aView;
				if (view.Parent != null && view.Parent is AlfaWizard)
					isWizard = true;
				SetButtonsState(alfaView.GetFirstPresentationObject(), isWizard);
			}
		}

		/// <summary>
		/// Collects the distinct field types of selected property rows, skipping fields disabled
		/// for mass update; the loop stops once every enum value has been seen. Each Set All child
		/// is visible only when enabled in the report definition and backed by at least one such
		/// field. Example: selected fields are class properties and role types, with
		/// EnableSetAllRoleTypes false, so only Properties shows, and so does the parent.
		/// </summary>
		private void SetButtonsState(AlfaPresentationObject aPo, bool isWizard = false)
		{
			if (aPo == null)
				return;

			var disabledFields = reportDef.GetMassUpdateDisabledFields(Cntx.ModelSource);

			var currentFieldTypes = new List<EditableClassViewReportDef.EditableFieldType>();

			var numberOfPossibleFieldTypes = Enum.GetValues(typeof(EditableClassViewReportDef.EditableFieldType)).Length;

			for (var i = 0; i < propertiesDataSet.Count && currentFieldTypes.Count < numberOfPossibleFieldTypes; i++)
			{
				if (!reportDef.IsSelectedRow(propertiesDataSet, i)) continue;

				var field = new EditableClassViewReportDef.EditableClassViewFieldIdDef((AlfaQueryProperty)propertiesDataSet[i].Tag);

				if (!currentFieldTypes.Contains(field.FieldType) && !disabledFields.Contains(field))
					currentFieldTypes.Add(field.FieldType);
			}

			var enableBtnSetAll = false;

			var btnSetAllProperties = aPo.FindButtonByName(ButtonSetAllProperties);
			if (btnSetAllProperties != null)
			{
				// The assignment's value, the new Visible state, is OR-ed into enableBtnSetAll, so
				// the parent shows if any child does.
				enableBtnSetAll |= btnSetAllProperties.Visible = reportDef.EnableSetAllProperties &&
																 currentFieldTypes.Contains(EditableClassViewReportDef.EditableFieldType.ClassProperty);
			}
			var btnSetAllRoleTypes = aPo.FindButtonByName(ButtonSetAllRoleTypes);
			if (btnSetAllRoleTypes != null)
			{
				enableBtnSetAll |= btnSetAllRoleTypes.Visible = reportDef.EnableSetAllRoleTypes &&
																currentFieldTypes.Contains(EditableClassViewReportDef.EditableFieldType.RoleType);
			}
			var btnSetAllIndicators = aPo.FindButtonByName(ButtonSetAllIndicators);
			if (btnSetAllIndicators != null)
			{
				enableBtnSetAll |= btnSetAllIndicators.Visible = reportDef.EnableSetAllIndicators &&
																 currentFieldTypes.Contains(EditableClassViewReportDef.EditableFieldType.Indicator);
			}

			// Outside a wizard, the visibility of Configure and Structure is left as it is.
			if (isWizard)
			{
				var btnConfigure = aPo.FindButtonByName(ButtonConfigure);
				if (btnConfigure != null)
					btnConfigure.Visible = false;

				var btnStructure = aPo.FindButtonByName(ButtonStructure);
				if (btnStructure != null)
					btnStructure.Visible = false;
			}

			var btnSetAll = aPo.FindButtonByName(ButtonSetAll);
			// When the parent is absent, the children keep the visibility set above.
			if (btnSetAll == null)
				return;

			btnSetAll.Visible = enableBtnSetAll;
		}

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationDataSet anObject)
		{
			// Cleared first so the grid shows nothing when bExecute is false or the query returns
			// no rows.
			anObject.DataSet = null;
			if (!bExecute) return;

			// With an empty ApplyToClass the view's base reference is used, otherwise the context
			// value under BASEARTIFACTSELECTOR. It is kept in artifactRef because OnBeforeEdit
			// passes it on as BaseRef.
			artifactRef = wj.ApplyToClass.IsEmptyOrNull()
							  ? anObject.View.BaseReference
							  : anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);

			AlfaRefArray instRefs;
			// This dataset is used only for its row references and is disposed here; the visible
			// columns come from a second query in CreatePresentationData.
			using (var ds = SqlReportHelper.GetReportDataSet(wj, anObject, reportDef.Query, true, artifactRef, anObject.ContextReference, Cntx, true))
			{
				if (AlfaDataSet.IsNullOrEmpty(ds))
					return;
				instRefs = ds.GetRowsReferences();
			}

			// create the presentation dataset
			anObject.DataSet = CreatePresentationData(Cntx, instRefs, reportDef, propertiesDataSet, numberOfFrozenColumns);

			anObject.ClearSelect();
		}

		/// <summary>
		/// Re-queries the given instances with only the selected property columns, as text. A
		/// column's index in the result equals its position in selectedQueryProperties, and the
		/// loops below depend on that.
		/// </summary>
		public static AlfaDataSet CreatePresentationData(IAlfaContext aCntx, AlfaRefArray anInstRefs, EditableClassViewReportDef aReportDef, AlfaDataSet propertiesDataSet, int aNumberOfFrozenColumns)
		{
			var alfaMs = aCntx.ModelSource;
			var clazz = alfaMs.FindClassByName(aReportDef.ClassName);

			// Prepare the query properties list
			var selectedQueryProperties = propertiesDataSet.Rows.Enumerate().Where((r, rowIndex) => aReportDef.IsSelectedRow(propertiesDataSet, rowIndex)).Select(r => r.Tag).Cast<AlfaQueryProperty>().ToArray();
			var alfaClass = alfaMs.FindClassByName(aReportDef.ClassName);
			// Only Property-type columns get a translated caption.
			foreach (var tagText in selectedQueryProperties.Where(qp => qp.Type == "Property"))
				tagText.ShowName = CommonUtil.GetPropTrCaption(aCntx, alfaClass, tagText.Name);

			// Builds the class's base query text, parses it, then restricts it to the given
			// references and replaces its shown properties.
			var sql = new AlfaSql(aReportDef.ClassName);
			sql.SetVersion5();
			var queryText = sql.GetQuery();
			var aq = AlfaSqlParser.GetParser(queryText, alfaMs).CreateQuery(queryText);
			aq.AutoDSInfo = true;
			aq.ExecuteInstructions = true;
			aq.WhereRefs.Set(anInstRefs);
			aq.ClearShowProperties();
			aq.ShowProperties.AddRange(selectedQueryProperties);
			aq.TextOnly = true;

			AlfaDataSet ds = null;
			// Runs on a model source for specific database access, which is always released in
			// finally. A failure is logged; on the restricted source it is rethrown as
			// DB_LOCKED_INTERMITTENTLY, otherwise as is.
			var tmpMs = alfaMs.GetMSForSpecificDbAccess(AlfaDbRestrictedUserType.Undefined);
			try
			{
				ds = tmpMs.GetDataSet(aq);
			}
			catch (Exception x)
			{
				LogHelper.WriteError(LogSubjects.Database, x.Message, x);
				if (tmpMs is AlfaDbRestrictedModelSource)
					throw new AlfaDBException(AlfaError.DB_LOCKED_INTERMITTENTLY);
				else
					throw;
			}
			finally
			{
				tmpMs.ClearSpecificDBAccess(ds);
			}

			var dsInfo = ds.Info;
			// Frozen columns apply only when strictly between 0 and the column count: 3 with 5
			// columns fixes 3, while 5 with 5 changes nothing.
			if (aNumberOfFrozenColumns > 0 && aNumberOfFrozenColumns < ds.Columns.Count)
				dsInfo.FixedColCount = aNumberOfFrozenColumns;

			var propsInfo = alfaMs.GetClassProperties(aReportDef.ClassName);
			var colorRefsToRows = new Dictionary<AlfaReference, List<Tuple<int, int>>>();
			// Only Property columns are processed: color fields get the Color subtype, creating
			// column info if needed, and picture columns become Url columns.
			for (int index = 0; index < selectedQueryProperties.Length; ++index)
			{
				var qp = selectedQueryProperties[index];
				if (qp.Type != "Property")
					continue;

				var propFieldDef = aReportDef.GetFieldDef(qp);
				if (propFieldDef != null && propFieldDef.IsColor)
				{
					var colInfo = dsInfo.GetColInfo(index) ?? dsInfo.CreateColInfo(qp.ShowName, index);
					colInfo.SubType = AlfaDataSetColSubType.Color;
				}

				// image
				var pi = propsInfo.Find(qp.Name);
				if (pi.Type == AlfaValueType.Picture)
				{
					ds.ValueTypes[index] = AlfaValueType.Url;

					// Non-empty references are grouped as reference to (row, column) pairs so each
					// distinct picture is fetched once. Example: rows 0 and 1 sharing one
					// reference in column 4 give one key with [(0,4),(1,4)].
					for (int dsRowIdx = 0; dsRowIdx < ds.Count; ++dsRowIdx)
					{
						var colorRef = ds.Rows[dsRowIdx].GetReference(index);
						if (colorRef.IsEmpty)
						{
							// to avoid automatic conversion to empty reference.
							ds[dsRowIdx].Values[index] = new AlfaRefImageValue();
						}
						else
						{
							if (!colorRefsToRows.TryGetValue(colorRef, out var rowIndices))
							{
								rowIndices = new List<Tuple<int, int>>();
								colorRefsToRows.Add(colorRef, rowIndices);
							}
							rowIndices.Add(Tuple.Create(dsRowIdx, index));
						}
					}
				}
			}

			// A single batch call fetches every distinct image, and each one is written to all the
			// cells that referenced it; cells whose reference returns no image keep their value.
			if (colorRefsToRows.Any())
			{
				var colorRefs = new AlfaRefArray();
				colorRefs.AddRange(colorRefsToRows.Keys);
				var refImages = alfaMs.GetRefImages(colorRefs, " ");
				foreach (AlfaRefImage ri in refImages)
				{
					if (colorRefsToRows.TryGetValue(ri.Reference, out var rows))
					{
						foreach (Tuple<int, int> rc in rows)
							ds.Rows[rc.Item1][rc.Item2] = new AlfaRefImageValue(ri);
					}
				}
			}

			// sort
			if (aReportDef.SortBy.Any())
			{
				AlfaIntArray colIdxList = new AlfaIntArray();
				foreach (var sortByfieldInfo in aReportDef.SortBy)
				{
					var name = sortByfieldInfo.Name;
					var fieldType = sortByfieldInfo.FieldType;

					var colIdx = Array.FindIndex(selectedQueryProperties, p => p.Name == name && EditableClassViewReportDef.EditableFieldTypeFromPropetyTypeName(p.Type) == fieldType);
					if (colIdx >= 0)
						colIdxList.Add(colIdx);
				}
				if (colIdxList.Count > 0)
					ds.Sort(colIdxList, false);
			}

			var columns = ds.Columns;

			// sort correctly - we modify the column names before writing as excel to solve the homogenenous goodness of the result (order, visibility, etc.)
			for (int index = 0; index < selectedQueryProperties.Length; ++index)
			{
				// The numeric value of the field type is prepended to the column name: a type
				// valued 1 turns "Name" into "1Name".
				string prefix = ((int)EditableClassViewReportDef.EditableFieldTypeFromPropetyTypeName(selectedQueryProperties[index].Type)).ToString(CultureInfo.InvariantCulture);
				columns[index] = prefix + columns[index];
			}

			// SortColumns is reset to the renamed columns in their current order.
			ds.SortColumns.Clear();
			ds.SortColumns.AddRange(ds.Columns);

			return ds;
		}

		/// <summary>
		/// Bound only when the Structure button exists; errors from the base class are recorded on
		/// the presentation object instead of being thrown.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnExecuteAction(anObject, anInfo);
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x);
			}
		}

		[AlfaMethod("ViewHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			// Builds edit data from the whole grid dataset, the included properties and the
			// context and base references, then stores it in the presentation object's global data
			// for the edit view.
			EditableClassView_EditData EditAll(EditableClassView_EditData.SetAllModeType aSetAllMode = EditableClassView_EditData.SetAllModeType.Properties)
			{
				var editData = new EditableClassView_EditData
				{
					ObjectsToEdit = anObject.DataSet,
					ReportDef = reportDef,
					IncludedProperties = reportDef.GetIncludedProperties(propertiesDataSet),
					ContextRef = anObject.ContextReference,
					BaseRef = artifactRef,
					SavedParametersMappingContext = EditableClassViewEnumProviderParametersMappingManager.InitializeMappingContext(anObject.View, anObject.DataSet),
					SetAllMode = aSetAllMode
				};
				editData.StoreInGlobalData(anObject);
				return editData;
			}

			// Configure and each Set All button also publish configurationData through Globals;
			// the configurator receives the same object, which OnAfterEdit later saves.
			switch (anInfo.Name)
			{
				case ButtonEdit:
					EditAll();
					break;
				case ButtonConfigure:
					anObject.Globals["EditableClassView_ConfigurationData"] = configurationData;
					break;
				case ButtonSetAllProperties:
					EditAll();

					anObject.Globals["EditableClassView_ConfigurationData"] = configurationData;
					break;
				case ButtonSetAllRoleTypes:
					EditAll(EditableClassView_EditData.SetAllModeType.Roles);

					anObject.Globals["EditableClassView_ConfigurationData"] = configurationData;
					break;
				case ButtonSetAllIndicators:
					EditAll(EditableClassView_EditData.SetAllModeType.Indicators);

					anObject.Globals["EditableClassView_ConfigurationData"] = configurationData;
					break;
				default:
					// Standard Edit buttons return without an instance; every other case continues
					// to the temporary instance below.
					if (anInfo.Button.IsStandard && anInfo.Operation == ButtonOperation.Edit)
						return;
					break;
			}

			// The edit view receives a temporary instance of the report's class, not one of the
			// grid rows.
			anInfo.Instance = dummyEditInstance ?? (dummyEditInstance = Cntx.CreateTmpInstance(reportDef.ClassName));
		}

		[AlfaMethod("ViewHandler", "OnAfterEdit")]
		public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
		{
			// Acts only after a successful Configure edit.
			if (!bRes || anInfo.Name != ButtonConfigure)
				return;

			//strore user config locally
			configurationManager.SaveUserConfiguration(anObject.View, configurationData, reportDef.ClassName);

			// force refresh
			SetButtonsState(anObject, false);

			return;
		}

		public static AlfaControlDef GetRootControlDef(AlfaControlDefArray aControls)
		{
			// Checks the current level first, then recurses into each control's children in order
			// and returns the first match, or null.
			var rootCtrl = aControls.Cast<AlfaControlDef>().FirstOrDefault(ctrl => ctrl.Type == "Presentation" && ctrl.SubType == "DataSet");
			if (rootCtrl != null)
				return rootCtrl;

			return aControls.Cast<AlfaControlDef>().Select(c => c.Controls).Select(GetRootControlDef).FirstOrDefault(rc => rc != null);
		}

		public static EditableClassViewReportDef ReadReportDef(AlfaViewDef aViewDef)
		{
			// Returns null when there is no view definition, no DataSet control or no XML; callers
			// test for null.
			if (aViewDef == null) return null;

			var rootCtrl = GetRootControlDef(aViewDef.Controls);

			var reportDef = new EditableClassViewReportDef();
			if (rootCtrl != null && rootCtrl.XmlDef.HasContent())
			{
				reportDef.ReadXml("EditableClassViewReportDef", rootCtrl.XmlDef);
				return reportDef;
			}

			return null;
		}

		#region IMetamodelObjectsConsumer

		/// <summary>
		/// Reports only, and only when the filter is null or "Report". The result is a lazy query
		/// that yields each field's custom enum provider name as a "Report" object.
		/// </summary>
		public IEnumerable<MetamodelObjectIdentifier> EnumerateUsedObjects(object aConsumer, string anObjectsType = null)
		{
			var report = aConsumer as AlfaReport;
			if (report == null) return Enumerable.Empty<MetamodelObjectIdentifier>();

			//If the filter is not this handler, return
			if (anObjectsType != null && anObjectsType != "Report")
				return Enumerable.Empty<MetamodelObjectIdentifier>();

			// try to find the configuration
			var reportDef = ReadReportDef(report.ViewDef);
			if (reportDef == null)
				return Enumerable.Empty<MetamodelObjectIdentifier>();

			return from efd in reportDef.OrderedFields
				   where efd.CustomEnumProvider != null && efd.CustomEnumProvider.ProviderName.HasContent()
				   select new MetamodelObjectIdentifier("Report", efd.CustomEnumProvider.ProviderName);
		}

		public bool RenameUsedObject(object aConsumer, MetamodelObjectIdentifier anId, string aNewName)
		{
			// The object being renamed is the parameter provider
			var report = aConsumer as AlfaReport;
			if (report == null) return false;

			// Returns false for other object types, for an unchanged name, or when no definition
			// can be read.
			if (anId.Type != "Report")
				return false;
			if (string.Equals(anId.Name, aNewName))
				return false;

			// try to find the configuration
			var reportDef = ReadReportDef(report.ViewDef);
			if (reportDef == null)
				return false;

			var modified = false;
			// Renames every field whose provider matches the old name.
			foreach (var efd in from efd in reportDef.OrderedFields
								where efd.CustomEnumProvider != null && efd.CustomEnumProvider.ProviderName == anId.Name
								select efd)
			{
				efd.CustomEnumProvider.ProviderName = aNewName;
				modified = true;
			}

			foreach (var df in from df in reportDef.OrderedFields
							   where df.CustomEnumProvider != null && df.CustomEnumProvider.ProviderName == anId.Name
							   select df)
			{
				df.CustomEnumProvider.ProviderName = aNewName;
				modified = true;
			}

			if (modified)
			{
				var xmlDef1 = reportDef.WriteXmlContent();
				var rootControlDef1 = GetRootControlDef(report.ViewDef.Controls);
				// Not null here, because ReadReportDef succeeded on these same controls; the
				// updated XML is written back only when something changed.
				rootControlDef1.XmlDef = xmlDef1;
			}

			return modified;
		}
		#endregion IMetamodelObjectsConsumer
	}
}
