/*
 * Drives an editor view that maps fields of an API operation's response schema onto properties of
 * a named import entry, and writes the result into the shared GAICntx response-process model. On
 * entering the view, the shared context is read from the view globals, and GetOperation fills
 * opIdPairs. The presentation handler builds a full tree dataset of the response (_dsResponseMap)
 * and a filtered working copy (_dsResponseMapCopy), which is what the grid shows. SaveMapping
 * pushes Include ticks made in the copy back to the full map by row reference. On a confirmed
 * exit, the included rows plus any custom properties become the entry's properties.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Briritor.Extensions.APIIntegration
{
	public class GAI_ResponseMap : ArtifactEditorHandler
	{
		private GAICntx _gaiCntx;
		/// <summary>
		/// _dsResponseMap holds the whole response tree for the current operation;
		/// _dsResponseMapCopy is the grid's view of it, rebuilt by the filter logic with row
		/// references copied from the full map.
		/// </summary>
		private AlfaDataSet _dsResponseMap, _dsResponseMapCopy;
		private AlfaDataSet _dsCustomResponseMap;
		/// <summary>
		/// Maps each operation id to the text shown before it in the operation list; filled by
		/// GetOperation and read on exit as the operation path.
		/// </summary>
		private Dictionary<string, string> opIdPairs;
		/// <summary>
		/// Last operation whose response map was built; a different operation triggers a rebuild.
		/// </summary>
		private string _prevOperation = null;
		/// <summary>
		/// _showInluded is a one-shot flag, set by ShowAllIncluded and cleared when the next
		/// presentation call consumes it.
		/// </summary>
		private bool _isEdit, _showInluded;
		/// <summary>
		/// Cleared by the include and exclude actions so that the next presentation call shows the
		/// edited copy as is, instead of rebuilding it.
		/// </summary>
		private bool _refreshDS = true;

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			opIdPairs = new Dictionary<string, string>();
			Initialize(aView);
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false result means the view was left without confirming, so nothing is validated
			// or written.
			if (!bRes)
			{
				return;
			}

			#region validate

			string entryName = aView.GetControlValue("eEName");
			
			if (string.IsNullOrWhiteSpace(entryName))
			{
				throw new Exception(APIIntegrationErrorMsg.Mandatory.Tr());
			}
			
			string selectedOperationId = aView.GetControlValue("cbOperation");

			if (string.IsNullOrWhiteSpace(selectedOperationId))
			{
				throw new Exception(APIIntegrationErrorMsg.Mandatory.Tr());
			}

			#endregion


			// Relies on GetOperation having filled opIdPairs with this id; the dictionary indexer
			// throws KeyNotFoundException for a missing key.
			string operationPath = opIdPairs[selectedOperationId];

			int timP_I = _dsResponseMap.GetColIndex("FieldPath");
			int typeI = _dsResponseMap.GetColIndex("FieldName");
			int mappingPathI = _dsResponseMap.GetColIndex("MappingPath");
			int property_I = _dsResponseMap.GetColIndex("PropertyName");
			int dtP_I = _dsResponseMap.GetColIndex("DataType");
			int includeI = _dsResponseMap.GetColIndex("Include");


			APIResponseProcess resManagerXml = _gaiCntx.RPXml;
			// Reuses the resource already registered for this operation id, or else creates and
			// registers a new one.
			Resource resource = resManagerXml.Resources.Resource.FirstOrDefault(r => r.OperationId.Equals(selectedOperationId));

			if (resource == null)
			{
				resource = new Resource();
				resManagerXml.Resources.Resource.Add(resource);
			}

			resource.Name = selectedOperationId;
			resource.OperationId = selectedOperationId;
			resource.Operation = operationPath;

			ImportEntry importEntry = new ImportEntry();
			importEntry.Name = entryName;

			// Any existing entry with the same name is dropped first, so saving replaces it rather
			// than adding a second one.
			resource.ImportEntry.RemoveAll(i => i.Name.Equals(entryName));
			resource.ImportEntry.Add(importEntry);

			// Rows are walked between ExpandAllRows and CollapseAllRows, the bracket every
			// full-map scan here uses, so that nested schema rows are visited too.
			_dsResponseMap.ExpandAllRows();

			foreach (AlfaDataSetRow row in _dsResponseMap.Rows)
			{
				Property p = new Property();
				p.Name = row.GetString(property_I);

				bool include = row.GetBool(includeI);

				// Rows without a property name are skipped, even when they are ticked.
				if (string.IsNullOrWhiteSpace(p.Name))
				{
					continue;
				}

				if (include)
				{
					p.Path = row.GetString(mappingPathI);
					p.Name = row.GetString(property_I);
					p.From = "Response";
					p.DataType = row.GetString(dtP_I);
					// Every response property gets a fixed size of "1024"; its path, data type and
					// schema path come from the row.
					p.Size = "1024";
					p.SchemaPath = row.GetString(timP_I);

					importEntry.Property.Add(p);
				}
			}


			_dsResponseMap.CollapseAllRows();
			// Custom properties are appended after the response properties.
			if (_gaiCntx.ResponseMapCntx != null)
			{
				importEntry.Property.AddRange(_gaiCntx.ResponseMapCntx.CustomEntry.Property);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void GetADIFEditorData(AlfaPresentationDataSet anObject)
		{
			PageableDataSetBasedPO PDSBasedPO = anObject as PageableDataSetBasedPO;
			string SelectedOperationId = PDSBasedPO.View.GetControlValue("cbOperation");

			// In edit mode the operation combo is disabled, so the operation id comes from the
			// context.
			if (_isEdit)
			{
				SelectedOperationId = _gaiCntx.ResponseMapCntx.OperationId;
			}

			if (string.IsNullOrWhiteSpace(SelectedOperationId))
			{
				return;
			}

			// After miInclude or miExclude, the copy already holds the new ticks; it is shown once
			// unchanged, and the flag resets so the following call filters again.
			if (_refreshDS == false)
			{
				PDSBasedPO.DataSet = _dsResponseMapCopy;
				_refreshDS = true;
				return;
			}




			int includeI = -1, fieldNameI = -1;

			// The full map is rebuilt only when the operation changes; _prevOperation starts null,
			// so the first call with an operation always builds it.
			if (_prevOperation != SelectedOperationId)
			{
				_prevOperation = SelectedOperationId;
				_dsResponseMap = OpenAPIUtility.FillADIFEditor(_gaiCntx, SelectedOperationId);

				if (_isEdit)
				{
					// When an existing entry is being edited, the freshly filled map is passed to
					// ReFillResponseMap with the context.
					OpenAPIUtility.ReFillResponseMap(_gaiCntx, _dsResponseMap);
				}

				CommonUtils.CreateDummyRowReference(Cntx, _dsResponseMap);
				includeI = _dsResponseMap.GetColIndex("Include");
				fieldNameI = _dsResponseMap.GetColIndex("FieldName");


				AlfaControl ctrl = (AlfaControl)PDSBasedPO.View.FindControl("cbSchema");
				List<string> fieldNames = new List<string>();
				_dsResponseMap.ExpandAllRows();
				// Fills the cbSchema combo, listing only the rows whose Include cell has cell
				// info.
				foreach (AlfaDataSetRow schemaRow in _dsResponseMap.Rows)
				{
					if (schemaRow.GetCellInfo(includeI) == null)
					{
						continue;
					}
					string fieldName = schemaRow.GetString(fieldNameI);
					fieldNames.Add(fieldName);
				}
				_dsResponseMap.CollapseAllRows();
				ctrl.DataSet = Cntx.CreateStringDataSet(fieldNames, false, true, false);
			}

			// Indexes are read again here because the build block above is skipped when the
			// operation is unchanged.
			includeI = _dsResponseMap.GetColIndex("Include");
			fieldNameI = _dsResponseMap.GetColIndex("FieldName");

			var selectedSchema = PDSBasedPO.View.GetControlValue("cbSchema");
			var schemaId = PDSBasedPO.View.GetControlValue("eField");

			// Show-included lists every ticked row of the full map as a flat list; it clears the
			// existing copy, so an earlier call must already have created one.
			if (_showInluded)
			{
				_showInluded = false;
				_dsResponseMap.ExpandAllRows();
				_dsResponseMapCopy.Rows.Clear();
				string selectColumns = _dsResponseMap.Columns.ToCommaString();
				foreach (AlfaDataSetRow row in _dsResponseMap.Rows)
				{
					if (row.GetBool(includeI))
					{
						AlfaDataSetRow newRow = _dsResponseMapCopy.AddEmptyRow();
						newRow.Reference = row.Reference;
						_dsResponseMap.CopyRowValues(row, newRow, selectColumns);
					}
				}
				_dsResponseMapCopy.IsTree = false;
				_dsResponseMap.CollapseAllRows();
			}
			else
			{
				// With neither a schema nor a field filter, the copy is a tree holding the first
				// row of the full map, fully expanded.
				if (string.IsNullOrWhiteSpace(selectedSchema) && string.IsNullOrWhiteSpace(schemaId))
				{
					_dsResponseMapCopy = _dsResponseMap.CreateEmptyCopy(true);
					_dsResponseMapCopy.IsTree = true;
					_dsResponseMapCopy.Rows.Add(_dsResponseMap.Rows[0]);
					_dsResponseMapCopy.SetTreeLevel();
					_dsResponseMapCopy.ExpandAllRows();
					
				}
				else if (string.IsNullOrWhiteSpace(selectedSchema) && !string.IsNullOrWhiteSpace(schemaId))
				{
					// Field filter only: a flat list of every row whose FieldName contains the
					// text, matched case-sensitively; for example, "Id" matches "userId" and
					// "orderId" but not "id".
					_dsResponseMap.ExpandAllRows();
					string selectColumns = _dsResponseMap.Columns.ToCommaString();
					if (_dsResponseMapCopy == null)
					{
						_dsResponseMapCopy = _dsResponseMap.CreateEmptyCopy(true);
					}
					_dsResponseMapCopy.Rows.Clear();
					foreach (AlfaDataSetRow row in _dsResponseMap.Rows)
					{					
						string temp = row.GetString(fieldNameI);
						if (!string.IsNullOrWhiteSpace(temp))
						{
							if (temp.Contains(schemaId))
							{
								AlfaDataSetRow newRow = _dsResponseMapCopy.AddEmptyRow();
								newRow.Reference = row.Reference;
								_dsResponseMap.CopyRowValues(row, newRow, selectColumns);
							}
						}
					}
					_dsResponseMapCopy.IsTree = false;
					_dsResponseMap.CollapseAllRows();
				}

				else if (!string.IsNullOrWhiteSpace(selectedSchema) && !string.IsNullOrWhiteSpace(schemaId)) //both schema and property entered
				{
					// Schema and field filter: only the direct children of the chosen schema row
					// that have no children of their own and whose name contains the text.
					_dsResponseMap.ExpandAllRows();
					AlfaDataSetRow rootNode = _dsResponseMap.FindRowByValue("FieldName", selectedSchema);

					string selectColumns = _dsResponseMap.Columns.ToCommaString();
					_dsResponseMapCopy.Rows.Clear();
					foreach (AlfaDataSetRow row in rootNode.Rows)
					{
						string temp = row.GetString(fieldNameI);
						if (!string.IsNullOrWhiteSpace(temp))
						{
							if (temp.Contains(schemaId) && row.Rows == null)
							{
								AlfaDataSetRow newRow = _dsResponseMapCopy.AddEmptyRow();
								newRow.Reference = row.Reference;
								_dsResponseMap.CopyRowValues(row, newRow, selectColumns);
							}
						}
					}
					_dsResponseMapCopy.IsTree = false;
					_dsResponseMap.CollapseAllRows();
				}
				else
				{
					// Schema only: every leaf child directly under the chosen schema row, whatever
					// its name.
					_dsResponseMap.ExpandAllRows();
					AlfaDataSetRow selectedRow = _dsResponseMap.FindRowByValue("FieldName", selectedSchema);
					string selectColumns = _dsResponseMap.Columns.ToCommaString();
					_dsResponseMapCopy.Rows.Clear();
					foreach (AlfaDataSetRow row in selectedRow.Rows)
					{
						if (row.Rows == null)
						{
							AlfaDataSetRow newRow = _dsResponseMapCopy.AddEmptyRow();
							newRow.Reference = row.Reference;
							_dsResponseMap.CopyRowValues(row, newRow, selectColumns);
						}
					}
					_dsResponseMapCopy.IsTree = false;
					_dsResponseMap.CollapseAllRows();
				}
			}

			// Whichever branch ran, the grid is bound to the copy, so the actions and SaveMapping
			// work on copy rows.
			PDSBasedPO.DataSet = _dsResponseMapCopy;
		}


		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetSchema(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Lists the resources from the OpenAPI context; in edit mode the saved resource is
			// preselected and the control is locked. GetResources does the same.
			var operations = Extensions.GetXResources(_gaiCntx.AlfaOAS);
			AlfaDataSet ds = Cntx.CreateStringDataSet(operations, true, false, false);

			if (_isEdit)
			{
				var resValue = _gaiCntx.ResponseMapCntx.Resource;
				aCtrl.Enabled = false;
				ds.Select(resValue, true);
			}

			aCtrl.DataSet = ds;
		}


		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void GetCustomPropertyData(AlfaPresentationDataSet anObject)
		{
			// A new dataset is created on every call; when there is no custom entry, the method
			// returns before binding it to the grid.
			_dsCustomResponseMap = DataSetManager.CreateCustomMapPropertyDataSet();
			
			ImportEntry entry = _gaiCntx.ResponseMapCntx.CustomEntry;

			if (entry == null)
			{
				return;
			}

			
			int propertyI = _dsCustomResponseMap.GetColIndex("PropertyName");
			int pathI = _dsCustomResponseMap.GetColIndex("Path");
			int fromI = _dsCustomResponseMap.GetColIndex("From");
			int dtypeI = _dsCustomResponseMap.GetColIndex("DataType");

			foreach (Property property in entry.Property)
			{
				AlfaDataSetRow row = _dsCustomResponseMap.AddEmptyRow();

				row.Values[propertyI].Set(property.Name);
				row.Values[pathI].Set(property.Path);
				row.Values[fromI].Set(property.From);
				row.Values[dtypeI].Set(property.DataType);
			}

			AlfaDataSetExtensions.CreateDummyInstanceRowReference(Cntx, _dsCustomResponseMap, "APIIntegration_Assistant");
			((PageableDataSetBasedPO)anObject).DataSet = _dsCustomResponseMap;
		}


		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetResources(IAlfaView aView, IAlfaControl aCtrl)
		{
			var operations = Extensions.GetXResources(_gaiCntx.AlfaOAS);
			AlfaDataSet ds = Cntx.CreateStringDataSet(operations, true, false, false);

			if (_isEdit)
			{
				var resValue = _gaiCntx.ResponseMapCntx.Resource;
				aCtrl.Enabled = false;
				ds.Select(resValue, true);
			}

			aCtrl.DataSet = ds;
		}


		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetOperation(IAlfaView aView, IAlfaControl aCtrl)
		{
			string cmdSelectedValue = null;
			if (_isEdit)
			{
				aCtrl.Enabled = false;
				cmdSelectedValue = _gaiCntx.ResponseMapCntx.OperationId;
			}

			// Reloaded on every call, replacing the dictionary created in OnEnterView; the keys
			// are operation ids.
			opIdPairs = RestApiUtilityManager.GetXOperationWithIds(_gaiCntx.AlfaOAS);

			AlfaStrArray arrKeys = new AlfaStrArray(opIdPairs.Keys);
			AlfaStrArray arrValue = new AlfaStrArray();

			// Each item is shown as value, " - ", key; for example, key "k" with value "A" is
			// shown as "A - k".
			foreach (string key in opIdPairs.Keys)
			{
				var xOperationId = opIdPairs[key];
				var xPath = xOperationId + " - " + key;
				arrValue.Add(xPath);
			}

			AlfaDataSet ds = Cntx.CreateStringDataSet(arrKeys, arrValue, false, false);
			ds.Select(cmdSelectedValue, true);

			aCtrl.DataSet = ds;
		}
		

		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecute(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			// Every action, including deletes and include toggles, requires an operation to be
			// selected.
			string selectedOperationId = anObject.View.GetControlValue("cbOperation");

			if (string.IsNullOrWhiteSpace(selectedOperationId))
			{
				throw new Exception(APIIntegrationErrorMsg.NoOperationDefined.Tr());
			}

			switch (anInfo.Name)
			{
				case "AddMapping":
				{
					anInfo.NextOperation = ButtonOperation.Create;
					break;
				}
				case "Delete":
				{
					// The property name is read from the first column of the clicked row; the row
					// leaves the grid, and every custom property with that name leaves the
					// context.
					AlfaDataSetRow row = ((PageableDataSetBasedPO)anObject).DataSet.Rows[anInfo.Row];
					string propName = row.GetString(0);
					((PageableDataSetBasedPO)anObject).ClearSelect();
					((PageableDataSetBasedPO)anObject).DataSet.ClearSelect();

					((PageableDataSetBasedPO)anObject).DataSet.Rows.RemoveAt(anInfo.Row);
					_gaiCntx.ResponseMapCntx.CustomEntry.Property.RemoveAll(p => p.Name.Equals(propName));


					anInfo.NextOperation = ButtonOperation.Refresh;
					break;
				}
				case "miInclude":
				{
					// Include and exclude change only the shown copy; SaveMapping is what pushes
					// the ticks back to the full map.
					_refreshDS = false;
					IncludeAll(true);
					break;
				}
				case "miExclude":
				{
					_refreshDS = false;
					IncludeAll(false);
					break;
				}
			}
		}



		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void SaveMapping(IAlfaView view, IAlfaControl aCtrl)
		{
			// There is nothing to push back when no copy has been built or the copy is empty.
			if (_dsResponseMapCopy == null || _dsResponseMapCopy.Count == 0)
			{
				return;
			}

			_dsResponseMap.ExpandAllRows();
			// The Include index is taken from the copy and used on the full map, which relies on
			// both datasets having the same column layout.
			int includeI = _dsResponseMapCopy.GetColIndex("Include");
			foreach (AlfaDataSetRow row in _dsResponseMapCopy.Rows)
			{
				bool isChecked = row.GetBool(includeI);
				{
					// Ticked and unticked rows are both pushed back, so unticking a row in a flat
					// view also clears it in the full map.
					var selectedRow = _dsResponseMap.Rows.FindRowByReference(row.Reference);
					if (selectedRow != null)
					{
						selectedRow.Values[includeI].Set(isChecked);
					}
				}
			}
			_dsResponseMap.CollapseAllRows();
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void ShowAllIncluded(IAlfaView view, IAlfaControl aCtrl)
		{
			// Only sets the flag; the next presentation call builds the included list and clears
			// the flag.
			_showInluded = true;
		}



		#region Private Methods

		private void Initialize(IAlfaView aView)
		{
			// The shared context comes from the activator globals; if it is missing, the handler
			// keeps no context.
			object gaiCntxObj = aView.Activator.Globals["GAICntx"];

			if (gaiCntxObj == null)
			{
				return;
			}

			_gaiCntx = gaiCntxObj as GAICntx;
			// Makes sure a response-map context exists, so that later handlers can read IsEdit and
			// CustomEntry.
			_gaiCntx.ResponseMapCntx = _gaiCntx.ResponseMapCntx ?? new GAIResponseMapCntx();
			_isEdit = _gaiCntx.ResponseMapCntx.IsEdit;

			if (!_isEdit)
			{
				return;
			}

			// In edit mode the entry name is shown and locked, since saving replaces the entry by
			// that name.
			AlfaControl control = (AlfaControl)aView.FindControl("eEName");
			control.Data = _gaiCntx.ResponseMapCntx.EntryName;
			control.Enabled = false;

			// The stored entry is found by resource name, operation id and entry name; any missing
			// link ends initialization.
			Resource resource = _gaiCntx.RPXml.Resources.Resource.FirstOrDefault(r => r.Name.Equals(_gaiCntx.ResponseMapCntx.Resource) && r.OperationId.Equals(_gaiCntx.ResponseMapCntx.OperationId));
			ImportEntry entry = resource?.ImportEntry?.FirstOrDefault(i => i.Name.Equals(_gaiCntx.ResponseMapCntx.EntryName));

			if (entry == null)
			{
				return;
			}

			// Only properties marked "Custom" are copied into the context's custom entry, where
			// the custom grid and OnExitView read them.
			var customProps = entry.Property.Where(p => p.PropertyType != null && p.PropertyType.Equals("Custom")).ToList();

			if (customProps != null)
			{
				_gaiCntx.ResponseMapCntx.CustomEntry.Property.AddRange(customProps);
			}
		}

		private void IncludeAll(bool include)
		{
			if (_dsResponseMapCopy == null || _dsResponseMapCopy.Count == 0)
			{
				return;
			}

			// Rows with no cell info for Include, or with a writable one, are set; read-only cells
			// keep their value.
			int includeI = _dsResponseMapCopy.GetColIndex("Include");

			foreach (AlfaDataSetRow row in _dsResponseMapCopy.Rows)
			{
				AlfaDataSetCellInfo cellInfo = row.GetCellInfo(includeI);

				if (cellInfo == null || cellInfo.ReadOnly == false)
				{
					row.Values[includeI].Set(include);
				}
			}
		}
		#endregion
	}
}
