/*
 * Lets a user map a report onto one REST operation of an OpenAPI document and stores the result on
 * a resource entry of a shared API context. OnEnterView must run first: Initialize resolves that
 * context, which every other handler reads, and links _data to it through Temp. The control-data
 * handlers fill the resource, operation, report and paging controls. OnMappingDataSet builds
 * path-parameter and request-body mapping rows for the chosen operation and report. On a confirmed
 * exit, OnExitView writes the paging flag, parameter and content mappings, page parameters and
 * response mappings into the entry. Response mappings live in _data, keyed by operation ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Extensions;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;

namespace Briritor.Extensions.APIIntegration
{
	/// <summary>
	/// Bound to view events through the method attributes; the fields carry state from one event to
	/// the next within one editing session.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class GAI_Filter_Editor : ArtifactEditorHandler
	{

		/// <summary>
		/// Resolved in Initialize; handlers read the OpenAPI document, the resource list, RPXml and
		/// the report category from it.
		/// </summary>
		private APICntx _apiCntx;
		/// <summary>
		/// Path and query parameter mapping rows, built by FillDataSet.
		/// </summary>
		private AlfaDataSet _dsPath;
		/// <summary>
		/// Request-body mapping tree; null when the operation has no request body schema.
		/// </summary>
		private AlfaDataSet _dsBody;
		/// <summary>
		/// Combined rows shown in the mapping grid; created once in Initialize, then emptied and
		/// refilled on each mapping request.
		/// </summary>
		private AlfaDataSet _dsAll;
		private AlfaDataSet _dsResource;
		/// <summary>
		/// Report list, loaded on the first GetReports call and reused; also passed to the body
		/// dataset builder.
		/// </summary>
		private AlfaDataSet _dsReports;
		private AlfaDataSet _PO_ResMappings;
		/// <summary>
		/// Set on entry when a resource is already selected, so OnGetPaging reads the operation
		/// from that resource instead of the combo.
		/// </summary>
		private bool _isEdit;
		/// <summary>
		/// Operation the current _dsBody was built for; asking again for the same operation refills
		/// report columns instead of rebuilding the tree.
		/// </summary>
		private string _bodyOperationId;

		/// <summary>
		/// Shared with the context through Temp; ResMappings holds response mappings keyed by
		/// operation ID.
		/// </summary>
		private ResMapData _data = new ResMapData();

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.OnEnterView(aView);

			// Must precede the checks below, because _apiCntx is only assigned here.
			Initialize(aView.Activator);

			if (_apiCntx.APIExecInfo?.GAIResourceList?.FirstOrDefault(r => r.IsSelected) != null)
				_isEdit = true;

			// The response-mapping panel is shown only in export mode.
			if (!_apiCntx.IsExport)
				((AlfaControl)aView.FindControl("PResMap")).Visible = false;
		}


		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled exit writes nothing back to the context.
			if (!bRes)
				return;

			string operationId = aView.GetControlValue("cbOperation");
			if (string.IsNullOrWhiteSpace(operationId))
				return;

			var selectedOperation = RestApiUtilityManager.GetOperationById(_apiCntx.OAS, operationId);

			APIInputMappingType input = APIInputMappingType.Report;

			// Matching by operation ID makes a second save for the same operation update the
			// existing entry rather than add another.
			var priRes = _apiCntx.APIExecInfo?.GAIResourceList?.FirstOrDefault(s => s.OperationId.Equals(operationId));

			if (priRes == null)
			{
				priRes = new GAIResource();
				_apiCntx.APIExecInfo?.GAIResourceList.Add(priRes);
			}

			// An empty or unparsable checkbox value counts as no paging.
			if (bool.TryParse(((AlfaControl)aView.FindControl("cbPaging")).Data, out bool isPaging))
				priRes.Paging = isPaging;
			else
				priRes.Paging = false;

			priRes.IsChanged = true;
			priRes.Name = selectedOperation.OperationId;
			priRes.OperationId = selectedOperation.OperationId;
			priRes.APIInputMapType = input;


			var priRep = new ReportMapping();
			priRep.ParameterMapping = new List<ParameterMapping>();

			// Null when no report row is selected; the mapping is then built but not attached, see
			// below.
			var report = ((AlfaControl)aView.FindControl("cbReport")).DataSet.GetFirstSelectedRow()?.Reference;
			priRep.Report = report;
			if (_dsPath != null)
			{
				for (int i = 0; i < _dsPath.Count; i++)
				{
					ParameterMapping pm = new ParameterMapping();
					pm.ParameterName = _dsPath.GetString(i, "ParameterName");
					pm.ReportColumn = _dsPath.GetString(i, "ReportColumn");
					priRep.ParameterMapping.Add(pm);
				}
			}

			if (_dsBody != null)
			{
				priRep.ContentMapping = new List<ContentMapping>();
				var ranges = new List<ContentMapping>();

				var rows = new AlfaDataSetRowArray();
				// Only the first root row is passed in; its descendants are reached through the
				// recursion in GetContentMapping.
				rows.Add(_dsBody.Rows[0]);

				// Passed by reference so every node in the tree gets a distinct ID, even across
				// recursion levels.
				int id = 0;
				GetContentMapping(ranges, rows, null, null, null, report, 0, ref id);
				priRep.ContentMapping = ranges;
			}
			priRep.PageParameters = GetPageParameters(selectedOperation);

			// Without a report, ReportMappingInputData keeps whatever value it had before.
			if (!AlfaReference.IsNullOrEmpty(report))
				priRes.ReportMappingInputData = priRep;

			// Response mappings are attached only when _data holds an entry for this operation.
			if (_data.ResMappings.Keys.Contains(priRes.OperationId))
				priRes.ResponseMappings = _data.ResMappings[priRes.OperationId];
		}

		[AlfaMethod("EditorHandler", "OnInitComplete")]
		public void OnInitComplete(IAlfaView aView)
		{
		}

		[AlfaMethod("EditorHandler", "OnAfterEdit")]
		public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
		{
			// Empties the shared mapping state so the next edit starts without leftover response
			// mappings.
			_data.Clear();
		}
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetResources(IAlfaView aView, IAlfaControl aCtrl)
		{
			var document = _apiCntx.OAS;
			if (document == null)
				return;
			// The resource dataset is built once; later calls reuse it and ignore any newly
			// visible resources.
			var visibleResources = Extensions.GetXVisibleResources(_apiCntx.OAS);

			if (_dsResource == null)
			{
				_dsResource = Cntx.CreateStringDataSet(visibleResources, true, false, false);
			}

			aCtrl.DataSet = _dsResource;


			// When editing an existing entry, its resource is preselected and the control is
			// locked.
			var priRes = _apiCntx.APIExecInfo?.GAIResourceList?.FirstOrDefault(r => r.IsSelected);
			if (priRes != null)
			{
				aCtrl.DataSet.Select(priRes.Name.ToString(), true);
				aCtrl.Enabled = false;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetOperation(IAlfaView aView, IAlfaControl aCtrl)
		{
			var token = _apiCntx.APIExecInfo?.GAIResourceList.FirstOrDefault(r => r.IsSelected);
			var ops = RestApiUtilityManager.GetXOperationWithIds(_apiCntx.OAS);

			// Keys become the selectable IDs; the display text is "<value> - <key>" for each
			// entry.
			AlfaStrArray firstCol = new AlfaStrArray(ops.Keys);
			AlfaStrArray secondCol = new AlfaStrArray();

			foreach (var op in ops.Keys)
			{
				string col = ops[op] + " - " + op;

				secondCol.Add(col);
			}

			AlfaDataSet ds = Cntx.CreateStringDataSet(firstCol, secondCol, false, false);

			aCtrl.DataSet = ds;


			// In edit mode the stored operation is forced into the control and it is disabled.
			if (token != null)
			{
				aCtrl.DataSet.Select(token.OperationId, true);
				aCtrl.Data = token.OperationId;
				aCtrl.Enabled = false;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetOperationParams(IAlfaView aView, IAlfaControl aCtrl)
		{
			var doc = _apiCntx.OAS;
			var resProc = _apiCntx.RPXml;
			var resLoop = (AlfaControl)aView.FindControl("cbSelectedResources");
			// Nothing is filled until a resource is picked in cbSelectedResources.
			string resourceName = resLoop.DataSet.GetSelectedValue(0);
			if (string.IsNullOrWhiteSpace(resourceName))
				return;

			var resource = resProc.Resources.Resource.FirstOrDefault(r => r.Name.Equals(resourceName));
			if (resource == null)
			{
				ShowProcessingMessage("htmProcessingMessage",
					ExtensionsTr.Tr(APIIntegrationErrorMsg.NoResource), aView, MessageType.Error);
				return;
			}

			var operation = RestApiUtilityManager.GetOperation(doc, resourceName, resource.OperationId);
			if (operation.Value != null)
			{
				// Only parameter names are listed, with no types.
				var inputs = operation.Value.Parameters.Select(s => s.Name);

				AlfaDataSet ds = Cntx.CreateStringDataSet(inputs, true, true, false);
				
				aCtrl.DataSet = ds;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetParameterType(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Fills its control with the same parameter-name list as GetOperationParams, through
			// the same resource and operation lookup.
			var resProc = _apiCntx.RPXml;
			var restLoop = (AlfaControl)aView.FindControl("cbSelectedResources");

			var doc = _apiCntx.OAS;

			string resourceName = restLoop.DataSet.GetSelectedValue(0);
			if (string.IsNullOrWhiteSpace(resourceName))
				return;

			var resource = resProc.Resources.Resource.FirstOrDefault(r => r.Name.Equals(resourceName));
			if (resource == null)
			{
				ShowProcessingMessage("htmProcessingMessage",
					ExtensionsTr.Tr(APIIntegrationErrorMsg.NoResource), aView, MessageType.Error);
				return;
			}

			var operation = RestApiUtilityManager.GetOperation(doc, resourceName, resource.OperationId);
			if (operation.Value != null)
			{
				var inputs = operation.Value.Parameters.Select(s => s.Name);

				AlfaDataSet ds = Cntx.CreateStringDataSet(inputs, true, true, false);
				
				aCtrl.DataSet = ds;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetPaging(IAlfaView aView, IAlfaControl aCtrl)
		{
			string operation = aView.GetControlValue("cbOperation");
			var priRes = _apiCntx.APIExecInfo?.GAIResourceList.FirstOrDefault(r => r.IsSelected);

			// In edit mode the stored operation wins over the combo value.
			if (_isEdit)
				operation = priRes.OperationId;

			if (string.IsNullOrWhiteSpace(operation))
				return;

			var doc = _apiCntx.OAS;

			var op = RestApiUtilityManager.GetOperationById(_apiCntx.OAS, operation);
			if (op == null)
			{
				ShowProcessingMessage("htmProcessingMessage",
					ExtensionsTr.Tr(APIIntegrationErrorMsg.NoOperation), aView, MessageType.Error);
				return;
			}

			// Paging is offered only when x-pagination is a non-blank string; a missing extension
			// or a non-string value hides the control and sets its data to "False".
			op.Extensions.TryGetValue("x-pagination", out var pagination);
			bool paging = true;
			if (string.IsNullOrWhiteSpace((pagination as OpenApiString)?.Value))
				paging = false;

			aCtrl.Visible = paging;
			aCtrl.Data = paging.ToString();

			// A stored flag on the selected resource overrides the default taken from the
			// document.
			if (priRes != null)
				aCtrl.Data = priRes.Paging.ToString();
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void OnMappingDataSet(AlfaPresentationDataSet anObject)
		{
			var priRes = _apiCntx.APIExecInfo?.GAIResourceList.FirstOrDefault(r => r.IsSelected);
			string selectedOperation = anObject.View.GetControlValue("cbOperation");
			// Falls back to the selected resource's operation while the combo is still empty.
			if (string.IsNullOrWhiteSpace(selectedOperation) && priRes != null)
				selectedOperation = priRes.OperationId;

			if (string.IsNullOrWhiteSpace(selectedOperation))
				return;

			AlfaReference selectedReportRef = ((AlfaControl)anObject.View.FindControl("cbReport")).DataSet.GetFirstSelectedRow()?.Reference;
			if (AlfaReference.IsNullOrEmpty(selectedReportRef))
				return;

			int id = 0;
			var input = APIInputMappingType.Report;
			// Same operation as the last build: report columns are refilled and the row count is
			// saved in id. Otherwise both datasets are rebuilt, discarding earlier grid edits.
			if (_dsBody != null && selectedOperation.Equals(_bodyOperationId))
			{
				id = _dsAll.Count;
				ReFillDataSet(input, selectedReportRef);
			}
			else
				FillDataSet(input, selectedOperation, selectedReportRef);

			// Emptied before re-adding so rows from a previous call are not duplicated.
			_dsAll?.Rows.Clear();

			// Stored mappings are copied back onto the rows by parameter name: a flat search for
			// path rows, a tree search for body rows.
			if (priRes != null)
			{
				if (priRes.ReportMappingInputData?.ParameterMapping != null)
				{
					foreach (var pathParam in priRes.ReportMappingInputData.ParameterMapping)
					{
						if (!string.IsNullOrWhiteSpace(pathParam.ReportColumn))
						{
							var row = _dsPath.FindRowByValue("ParameterName", pathParam.ParameterName);
							if (row != null)
								row.Values[GAIExportReportMappingDSColumn.ReportColumn.Index].Set(pathParam.ReportColumn);
						}
					}
				}

				if (priRes.ReportMappingInputData?.ContentMapping != null)
				{
					foreach (var bodyParam in priRes.ReportMappingInputData.ContentMapping)
					{
						if (!string.IsNullOrWhiteSpace(bodyParam.ReportColumn))
						{
							var row = _dsBody.FindRowInTree("ParameterName", bodyParam.ParameterName);
							if (row != null)
								row.Values[GAIExportReportMappingDSColumn.ReportColumn.Index].Set(bodyParam.ReportColumn);
						}
					}
				}
			}

			// Path rows come first, then body rows, in the grid.
			if (_dsPath?.Rows != null)
				_dsAll.Rows.AddRange(_dsPath.Rows);
			if (_dsBody?.Rows != null)
				_dsAll.Rows.AddRange(_dsBody.Rows);

			// Pads back up to the earlier row count. With 5 rows before and 3 now, two empty rows
			// are added; if there are more rows now, nothing changes.
			if (id > 0 && _dsAll.Count != id)
			{
				for (int i = _dsAll.Count; i < id; i++)
					_dsAll.Rows.Add(new AlfaDataSetRow());
			}

			// Gives every row a reference and computes tree depth before the grid gets the
			// dataset.
			CommonUtils.CreateDummyRowReference(Cntx, _dsAll, null);
			CommonUtils.FindDataSetDepth(_dsAll, true);

			anObject.DataSet = _dsAll;
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetReports(IAlfaView aView, IAlfaControl aCtrl)
		{
			if (_dsReports == null)
			{
				_dsReports = RestApiUtilityManager.GetAPIReports(Cntx, _apiCntx.ReportCategory);
			}

			aCtrl.DataSet = _dsReports;

			var priRes = _apiCntx.APIExecInfo?.GAIResourceList?.FirstOrDefault(r => r.IsSelected);
			if (priRes != null)
			{
				// Preselects the report stored on the selected resource.
				aCtrl.DataSet.Select(priRes.ReportMappingInputData?.Report, true);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void OnResponseMappingDataSet(AlfaPresentationDataSet anObject)
		{
			// Rebuilt from _data on every request, so changes made through OnExecute show up on
			// the next refresh.
			_PO_ResMappings = RestApiUtilityManager.GetResMapList(_data);
			Cntx.CreateDummyInstanceRowReference(_PO_ResMappings, "APIIntegration_Assistant");
			anObject.DataSet = _PO_ResMappings;
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnInputTypeChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Path mappings are cleared on any input type change, even when the new value is
			// blank.
			_dsPath?.Clear();

			string inputType = aView.GetControlValue("cbInputType");

			if (string.IsNullOrWhiteSpace(inputType))
				return;

			AlfaControl report = (AlfaControl)aView.FindControl("cbReport");
			AlfaControl alfaClass = (AlfaControl)aView.FindControl("cbClass");

			// Every type other than Report shows the class picker in place of the report picker.
			if (inputType.ToEnum<APIInputMappingType>() != APIInputMappingType.Report)
			{
				alfaClass.Visible = true;
				report.Visible = false;
			}
			else
			{
				report.Visible = true;
				alfaClass.Visible = false;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPreviewDataSet")]
		public void OnGetPreviewDataSet(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			// Builds a one-row preview for the clicked parameter: name in column 0, schema type in
			// 1, description in 4, item type in 5 and item format in 6.
			AlfaDataSet ds = RestApiUtilityManager.CreateParamPreviewDataSet();

			var resProc = _apiCntx.RPXml;
			var doc = _apiCntx.OAS;
			string selectedResource = anObject.View.GetControlValue("cbSelectedResources");
			var resource = resProc.Resources.Resource.FirstOrDefault(r => r.Name.Equals(selectedResource));
			if (resource == null)
				return;

			var operation = RestApiUtilityManager.GetOperation(doc, selectedResource, resource.OperationId);
			AlfaDataSetRow row = anObject.DataSet.Rows.FindRowByReference(anInfo.Reference);
			string paramName = row.GetString(0);
			var parameter = operation.Value.Parameters.FirstOrDefault(s => s.Name.Equals(paramName));
			AlfaDataSetRow r1 = ds.AddEmptyRow();
			r1.Values[0].Set(paramName);
			r1.Values[4].Set(parameter.Description);
			r1.Values[1].Set(parameter.Schema?.Type);
			r1.Values[5].Set(parameter.Schema?.Items?.Type);
			r1.Values[6].Set(parameter.Schema?.Items?.Format);

			anInfo.DataSet = ds;
		}

		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecute(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			// Defaults to Cancel; only Delete switches to Action.
			anInfo.NextOperation = ButtonOperation.Cancel;

			AlfaControl rep = (AlfaControl)anObject.View.FindControl("cbReport");
			AlfaControl operationCtrl = (AlfaControl)anObject.View.FindControl("cbOperation");

			AlfaReference selectedReportRef = rep.DataSet.GetFirstSelectedRow()?.Reference;

			// Both a report and an operation are required before any action runs.
			if (AlfaReference.IsNullOrEmpty(selectedReportRef))
				throw new Exception(ExtensionsTr.Tr(APIIntegrationErrorMsg.NoResource));
			if (string.IsNullOrWhiteSpace(operationCtrl.Data))
				throw new Exception(ExtensionsTr.Tr(APIIntegrationErrorMsg.ProvideOperation));

			_data.AlfaReport = selectedReportRef;
			_data.SelectedOperation = operationCtrl.Data;

			switch (anInfo.Name)
			{
				case "Edit":
					// The class name is read from the first column of the clicked row.
					string selectedClass = anObject.DataSet.Rows[anInfo.Row].GetString(0);
					_data.SelectedClass = selectedClass;
					break;

				case "Delete":
					AlfaDataSetRow r = anObject.DataSet.Rows[anInfo.Row];
					string selectedClass1 = r.GetString(0);
					anObject.ClearSelect();
					anObject.DataSet.ClearSelect();
					anObject.DataSet.Rows.RemoveAt(anInfo.Row);

					// Removes every response mapping for that class under the current operation,
					// not just the first one.
					if (_data.ResMappings.Keys.Contains(_data.SelectedOperation))
						_data.ResMappings[_data.SelectedOperation].RemoveAll(m => m.AlfaClassName.Equals(selectedClass1));

					anInfo.NextOperation = ButtonOperation.Action;
					break;

				case "AddMapping":
					break;
			}

			// Puts the context back into the globals for whatever view the action opens.
			anObject.Globals["APICntx"] = _apiCntx;
		}

		private void Initialize(IPresentationObject obj)
		{
			// Prefers the context already in the globals; otherwise republishes this handler's own
			// context; throws when neither exists.
			object context = obj.Globals["APICntx"];
			if (context != null)
				_apiCntx = context as APICntx;
			else if (_apiCntx != null)
				obj.Globals["APICntx"] = _apiCntx;
			else
				throw new Exception("Invalid session");

			// Created once per handler instance and reused across entries.
			if (_dsAll == null)
				_dsAll = DataSetManager.CreateReportMappingPresentationDataSet(null);

			// Exposes _data through the context so other code holding the context sees the same
			// mapping state.
			_apiCntx.Temp = _data;

			var priRes = _apiCntx.APIExecInfo?.GAIResourceList?.FirstOrDefault(r => r.IsSelected);
			if (priRes == null)
				return;

			// Seeds the mapping data with the selected resource's response mappings under its
			// operation ID; Initialize runs on every entry, so a second entry with the same key
			// replaces the earlier value.
			_data.ResMappings[priRes.OperationId] = priRes.ResponseMappings;
			_data.SelectedOperation = priRes.OperationId;
		}

		/// <summary>
		/// Walks the rows, recursing into children of rows with no class property. For an array
		/// parameter on a reference property, it offers the property's types as SubClass choices
		/// while none is chosen. Once a subclass is chosen, child rows with a blank
		/// SubClassProperty get a list of that subclass's primitive properties, unless they already
		/// have one named after it.
		/// </summary>
		private void GenerateSubClass(AlfaClass aClass, AlfaDataSetRowArray rows, AlfaDataSetRowArray newRows)
		{
			foreach (AlfaDataSetRow row in rows)
			{
				string property = row.GetString(ExportMappingDataSetColumn.ClassProperty.Index, true);
				if (string.IsNullOrWhiteSpace(property))
				{
					if (row.Rows != null)
						GenerateSubClass(aClass, row.Rows, newRows);
					continue;
				}
				AlfaProperty prop = aClass.GetProperty(property);

				if (prop.Type == AlfaValueType.ReferenceArray || prop.Type == AlfaValueType.Reference)
				{
					string parameterType = row.GetString(ExportMappingDataSetColumn.ParameterType.Index, true);
					if (parameterType.Equals("array"))
					{
						string mainProperty = row.GetString(ExportMappingDataSetColumn.ClassProperty.Index, true);
						string subClass = row.GetString(ExportMappingDataSetColumn.SubClass.Index, true);

						if (!string.IsNullOrWhiteSpace(mainProperty) && string.IsNullOrWhiteSpace(subClass))
						{
							AlfaDataSet newDs = Cntx.CreateStringDataSet(prop.TypeInfo, false, true, false);

							AlfaDataSetCellInfo rowCell = row.CreateCellInfo(ExportMappingDataSetColumn.SubClass.Index, newDs);
							rowCell.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
							rowCell.ReadOnly = false;
						}
						else if (!string.IsNullOrWhiteSpace(subClass))
						{
							var properties = _apiCntx.Cntx.GetBriritorPrimitiveProperties(subClass).Select(s => s.Name).ToList();
							AlfaDataSet newDs = _apiCntx.Cntx.CreateStringDataSet(properties, true, true, false);
							newDs.Name = subClass;

							foreach (AlfaDataSetRow r in row.Rows)
							{
								if (string.IsNullOrWhiteSpace(r.GetString(ExportMappingDataSetColumn.SubClassProperty.Index, true)))
								{
									AlfaDataSetCellInfo cell = r.GetCellInfo(ExportMappingDataSetColumn.SubClassProperty.Index);
									if (cell == null || !cell.Range.Name.Equals(subClass))
									{
										r.RemoveCellInfo(ExportMappingDataSetColumn.ClassProperty.Index);
										r.CreateCellInfo(ExportMappingDataSetColumn.SubClassProperty.Index, newDs);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Follows only the first-child chain. It stops at a blank SubClass and offers the class's
		/// property names while SubClassProperty is blank. For a reference sub-property with no
		/// children, it creates one sub-row with a SubClass dropdown and collects it in newRows.
		/// </summary>
		private void RecursiveLoop(AlfaDataSetRow row, AlfaDataSetRowArray newRows)
		{
			if (row == null)
				return;

			string property = row.GetString(ExportMappingDataSetColumn.SubClass.Index, true);
			if (string.IsNullOrWhiteSpace(property))
				return;

			AlfaClass propertyClass = Cntx.FindClassByName(property);

			string subProperty = row.GetString(ExportMappingDataSetColumn.SubClassProperty.Index, true);
			if (string.IsNullOrWhiteSpace(subProperty))
			{
				var names = propertyClass.GetGlobalPropertiesNames();

				AlfaDataSet ds = Cntx.CreateStringDataSet(names, true, true, false);

				AlfaDataSetCellInfo rowCell = row.CreateCellInfo(ExportMappingDataSetColumn.SubClassProperty.Index, ds);
				rowCell.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;

				return;
			}

			AlfaProperty subProp = propertyClass.GetProperty(subProperty);
			if (subProp.Type != AlfaValueType.ReferenceArray && subProp.Type != AlfaValueType.Reference)
				return;

			if (row.Rows == null || row.Rows.Count == 0)
			{
				AlfaDataSetRow r = row.CreateSubRow();

				AlfaDataSet newDs = Cntx.CreateStringDataSet(subProp.TypeInfo, false, true, false);

				AlfaDataSetCellInfo rowCell = r.CreateCellInfo(ExportMappingDataSetColumn.SubClass.Index, newDs);
				rowCell.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;

				newRows.Add(r);
				return;
			}
			RecursiveLoop(row.Rows[0], newRows);
		}

		/// <summary>
		/// Returns without touching either dataset when no report is given or it resolves to an
		/// empty reference.
		/// </summary>
		private void FillDataSet(APIInputMappingType input, string operationId, AlfaReference selectedReportRef)
		{
			if (AlfaReference.IsNullOrEmpty(selectedReportRef))
				return;

			var report = Cntx.ModelSource.ReportManager.GetReport(selectedReportRef);
			AlfaReference selectedReport = report.Reference;
			if (AlfaReference.IsNullOrEmpty(selectedReport))
				return;

			var operation = RestApiUtilityManager.GetOperationById(_apiCntx.OAS, operationId);
			SchemaInfo primaryInfo = RestApiUtilityManager.GetRequestBodySchemaInfo(operation);
			var parameters = RestApiManager.GetParameters(operation, null);
			// These two header parameters are dropped so they are never offered for mapping.
			parameters?.RemoveAll(p => p.Name.Equals("Content-Type") || p.Name.Equals("Accept-Language"));
			List<APIParameter> resParams = RestApiUtilityManager.ConvertToAlfaParameter(parameters);

			_dsPath = OpenAPIUtility.CreateParameterReportDataSet(Cntx, resParams, selectedReport);
			// Left null when the operation has no request body schema, which later handlers test
			// for.
			_dsBody = primaryInfo != null
				? OpenAPIUtility.CreateExportReportMappingDataSet(_apiCntx, primaryInfo, selectedReport, _dsReports)
				: null;
			// Recorded so OnMappingDataSet can tell a repeat request for the same operation from a
			// new one.
			_bodyOperationId = operationId;
		}

		/// <summary>
		/// Acts only for Report input. It reloads the report's column names (passing 60000 to the
		/// value dataset call) and applies them as column choices to the body tree under its first
		/// root row.
		/// </summary>
		private void ReFillDataSet(APIInputMappingType input, AlfaReference selectedReportRef)
		{
			if (input == APIInputMappingType.Report)
			{
				AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(selectedReportRef);

				AlfaStrArray columns = Cntx.GetReportValueDataSet(report.Reference, 60000).Columns;
				AlfaDataSet ds = Cntx.CreateStringDataSet(columns, false, true, false);
				ds.Name = report.ToString();

				var rows = new AlfaDataSetRowArray();
				rows.Add(_dsBody.Rows[0]);

				OpenAPIUtility.ReFillReportColumns(Cntx, rows, ds);
			}
		}

		/// <summary>
		/// Flattens the body tree depth-first. Blank report and column cells inherit the parent's
		/// resolved values, and only rows with a report column are emitted. Example: A (ID 0),
		/// child B (ID 1, Parent 0), grandchild C (ID 2, Parent 1); root rows get Parent 0 from the
		/// initial call.
		/// </summary>
		private void GetContentMapping(List<ContentMapping> mappings, AlfaDataSetRowArray rows,
			AlfaReference PrevSecondaryReport, string PrevSecondaryReportColumn, string PrevPrimaryReportColumn,
			AlfaReference PrevPrimaryReport, int parent, ref int id)
		{
			for (int i = 0; i < rows.Count; i++)
			{
				string reportColumn = rows[i].GetString(GAIExportReportMappingDSColumn.ReportColumn.Index);
				ContentMapping cm = new ContentMapping();

				cm.ParameterName = rows[i].GetString(GAIExportReportMappingDSColumn.ParameterName.Index);
				cm.ReportColumn = rows[i].GetString(GAIExportReportMappingDSColumn.ReportColumn.Index);
				cm.ParameterPath = rows[i].GetString(GAIExportReportMappingDSColumn.Path.Index);

				var sec = rows[i].GetReference(GAIExportReportMappingDSColumn.SecondaryReport.Index);
				// An empty secondary report inherits the parent's, so one setting on a parent
				// covers its whole subtree.
				cm.SecondaryReport = AlfaReference.IsNullOrEmpty(sec) ? PrevSecondaryReport : sec;

				var prim = rows[i].GetString(GAIExportReportMappingDSColumn.PrimaryReportColumn.Index, true);
				prim = string.IsNullOrWhiteSpace(prim) ? PrevPrimaryReportColumn : prim;
				cm.PrimaryReportColumn = prim;
				var secCol = rows[i].GetString(GAIExportReportMappingDSColumn.SecondaryReportColumn.Index, true);
				secCol = string.IsNullOrWhiteSpace(secCol) ? PrevSecondaryReportColumn : secCol;
				cm.SecondaryReportColumn = secCol;

				cm.ParameterType = rows[i].GetString(GAIExportReportMappingDSColumn.ParameterType.Index, true);

				var primary = rows[i].GetReference(GAIExportReportMappingDSColumn.PrimaryReport.Index);
				cm.PrimaryReport = AlfaReference.IsNullOrEmpty(primary) ? PrevPrimaryReport : primary;

				cm.Parent = parent;

				// The ID is consumed even when the row is not emitted, so emitted IDs can have
				// gaps.
				cm.ID = id++;

				if (!string.IsNullOrWhiteSpace(reportColumn))
					mappings.Add(cm);

				// Children receive this row's ID as their parent and its resolved report values as
				// defaults.
				if (rows[i].Rows != null && rows[i].Rows.Count > 0)
					GetContentMapping(mappings, rows[i].Rows, cm.SecondaryReport, cm.SecondaryReportColumn, cm.PrimaryReportColumn, cm.PrimaryReport, cm.ID, ref id);
			}
		}


		/// <summary>
		/// Returns null when x-pagination is absent or the schema or tree cannot be resolved, and
		/// an empty list for page types other than the two handled here.
		/// </summary>
		private List<PageParameter> GetPageParameters(OpenApiOperation operation)
		{
			List<PageParameter> parameters = new List<PageParameter>();

			operation.Extensions.TryGetValue("x-pagination", out var pagination);
			OpenApiString paginationT = pagination as OpenApiString;
			string pageType = paginationT?.Value;
			if (string.IsNullOrWhiteSpace(pageType))
				return null;

			var type = pageType.ToEnum<PageType>();
			RestNode tree = null;
			switch (type)
			{
				case PageType.Link:
					// Only the first response's application/json schema is searched for the page
					// link.
					operation.Responses.FirstOrDefault().Value.Content.TryGetValue("application/json", out var jsonContent);
					var schema = jsonContent?.Schema;

					if (schema?.Reference == null)
						return null;

					tree = RestNode.GetTree(schema);
					if (tree == null)
						return null;

					// The first node carrying x-page-link gives the parameter's name and mapping
					// path.
					var pageLink = tree.FindRestNode(n => n.Extensions != null && n.Extensions.ContainsKey("x-page-link"));
					PageParameter param = new PageParameter();
					param.ParameterName = pageLink.Name;
					param.ParameterPath = pageLink.MappingPath;
					param.Extension = "x-page-link";
					parameters.Add(param);
					break;

				case PageType.PayloadOffset:
					operation.RequestBody.Content.TryGetValue("application/json", out var bodyContent);
					if (bodyContent?.Schema?.Reference == null)
						return null;

					tree = RestNode.GetTree(bodyContent.Schema);
					if (tree == null)
						return null;

					// Start and size nodes come from the request body schema; both resulting
					// parameters carry the "x-page-link" extension string as written below.
					var pageStart = tree.FindRestNode(n => n.Extensions != null && n.Extensions.ContainsKey("x-page-start"));
					var pageSize = tree.FindRestNode(n => n.Extensions != null && n.Extensions.ContainsKey("x-page-size"));

					PageParameter startParam = new PageParameter();
					startParam.ParameterName = pageStart.Name;
					startParam.ParameterPath = pageStart.MappingPath;
					startParam.Extension = "x-page-link";
					parameters.Add(startParam);

					PageParameter limitParam = new PageParameter();
					limitParam.ParameterName = pageSize.Name;
					limitParam.ParameterPath = pageSize.MappingPath;
					limitParam.Extension = "x-page-link";
					parameters.Add(limitParam);
					break;
			}

			return parameters;
		}
	}
}
