/*
 * Loads an OpenAPI document into a working context, either from an uploaded file or from a saved
 * bundle. The user browses it by tag, path and operation, edits extension values and operation IDs
 * in a grid, and saves the result as a bundle together with its response-processing XML. The
 * context lives in _gaiCntx and is mirrored in the presentation's Globals["GAICntx"], which is how
 * Initialize and navigated views find it. Control datasets are built on first request, cached in
 * fields, and dropped by the change handlers so the next request rebuilds them. A document must be
 * loaded before OnExitView saves, and OnGenerateOAS only changes the in-memory document.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ResourceBundles;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIIntegration
{
	/// <summary>
	/// Each handler instance keeps one working document plus cached datasets; a cached field stays
	/// in use until a change handler or Clear sets it back to null.
	/// </summary>
	public class GenericAPIIntegration_OASAssistant : ResourceBundle_EditorHandler
	{
		/// <summary>
		/// Stays null until a file upload or bundle selection runs Initialize, and is null again
		/// after Clear.
		/// </summary>
		private GAICntx _gaiCntx;
		/// <summary>
		/// Rows for the selected path and operation; SaveOAS reads their Key, Element, KeyType and
		/// Value columns.
		/// </summary>
		private AlfaDataSet _dsOAS = null;
		private AlfaDataSet _dsPaths = null;
		private AlfaDataSet _dsTags = null;
		private AlfaDataSet _dsOperation = null;
		/// <summary>
		/// Clear never resets this one, so the bundle-name list is built once per handler instance.
		/// </summary>
		private AlfaDataSet _dsExistOAS = null;
		
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.Init(aView);
			// Reloads the bundle list here so OnGetExistOAS and Initialize work from the current
			// saved bundles.
			Cntx.ModelSource.ResourceBundleManager.ReadFromDatabase();
		}
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled view saves nothing.
			if (!bRes)
				return;
			// Saving requires a loaded document, so confirming the view before anything is loaded
			// throws.
			if (_gaiCntx == null || _gaiCntx.AlfaOAS == null)
				throw new Exception(ExtensionsTr.Tr(APIIntegrationErrorMsg.NoInput));
			string jsonOASDetails = Extensions.ToStringValue(_gaiCntx.AlfaOAS);
			// Null-conditional call: when no response config exists, null is passed on as the XML.
			string xmlResSetupConfig = _gaiCntx.RPXml?.XmlSerialize<APIResponseProcess>("ResponseProcess");
			// The name comes from the eName control, which Initialize fills and locks when an
			// existing bundle was chosen.
			string name = aView.FindControl("eName").Data;
			base.SaveOASBundleSet(name, jsonOASDetails, xmlResSetupConfig);
		}
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void GetData(AlfaPresentationDataSet anObject)
		{
			string path = anObject.View.GetControlValue("cbPath");
			// Until both the path and the operation combo have a value, no dataset is assigned.
			if (string.IsNullOrWhiteSpace(path))
				return;
			string operation = anObject.View.GetControlValue("cbOperation");
			if (string.IsNullOrWhiteSpace(operation))
				return;
			var op = RestApiUtilityManager.GetOperationByMethod(_gaiCntx.AlfaOAS, path, operation);
			string contentType = RestApiUtilityManager.GetSuccessResponseContentType(op);
			var schema = RestApiUtilityManager.GetSuccessResponseSchema(op);
			// A blank success content type ends the call quietly, with no error shown; the JSON
			// and schema checks below come after it.
			if (string.IsNullOrWhiteSpace(contentType))
				return;
			if (!RestContentTypes.IsJSON(contentType))
			{
				string msg = string.Format(APIIntegrationErrorMsg.InvalidContentType, "application/json");
				anObject.CaptionBarException = new Exception(msg);
				return;
			}
			// A missing schema or a plain string schema has no properties that could become grid
			// rows.
			if (schema == null || schema.Type == "string")
			{
				anObject.CaptionBarException = new Exception(APIIntegrationErrorMsg.InvalidSchema);
				return;
			}
			// The first call builds the grid. Later calls reuse it and only react when the last
			// edit's new value is recognised as a pagination setting; then payload rows are filled
			// for that row's Key under the page type that was found.
			if (_dsOAS == null || _dsOAS.Count == 0)
				_dsOAS = OpenAPIUtility.FillOpenAPIEditor(_gaiCntx, path, operation);
			else
			{
				string tempStr = anObject.LatestUpdateInfo.LastOrDefault()?.NewValue?.Datum?.ToString();
				PageType pageType;
				if (RestApiUtilityManager.IsPayloadPagination(tempStr, out pageType))
				{
					int colIndex = _dsOAS.GetColIndex("Key");
					var refKey = anObject.LatestUpdateInfo.LastOrDefault().Row.GetString(colIndex, false);
					OpenAPIUtility.FillPayload(_dsOAS, _gaiCntx.AlfaOAS, refKey, pageType);
				}
			}
			anObject.DataSet = _dsOAS;
		}
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetPathData(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Returns the cached dataset, which may be null, when no document is loaded or the
			// list already exists. If GetPaths yields null, nothing is cached and the next request
			// tries again.
			if (_gaiCntx == null || _gaiCntx.AlfaOAS == null || _dsPaths != null)
			{
				aCtrl.DataSet = _dsPaths;
				return;
			}
			// Paths are filtered by the selected tag; OnTagChange clears the cache so a new tag
			// gives a new list.
			var tag = aView.GetControlValue("cbTags");
			if (_dsPaths == null)
			{
				var paths = RestApiUtilityManager.GetPaths(_gaiCntx.AlfaOAS, tag);
				if (paths != null)
					_dsPaths = Cntx.CreateStringDataSet(paths);
			}
			aCtrl.DataSet = _dsPaths;
		}
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetExistOAS(IAlfaView aView, IAlfaControl aCtrl)
		{
			// With no saved bundles the control's dataset is left as it was.
			if (OASResourceBundles.ResBundleItems == null || !OASResourceBundles.ResBundleItems.Any())
				return;
			if (_dsExistOAS != null)
			{
				aCtrl.DataSet = _dsExistOAS;
				return;
			}
			var names = OASResourceBundles.ResBundleItems.Select(r => r.Name).ToList();
			_dsExistOAS = Cntx.CreateStringDataSet(names);
			aCtrl.DataSet = _dsExistOAS;
		}
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void GetResMapEntryData(AlfaPresentationDataSet anObject)
		{
			// Rebuilt on every request rather than cached, so it always reflects the current
			// response config.
			if (_gaiCntx == null)
				return;
			var dataset = OpenAPIUtility.GetResponseMappedDS(_gaiCntx);
			AlfaDataSetExtensions.CreateDummyInstanceRowReference(Cntx, dataset, "APIIntegration_Assistant");
			anObject.DataSet = dataset;
		}
		[AlfaMethod("EditorHandler", "OnGetPreviewDataSet")]
		public void OnGetOpenAPIPreviewDataSet(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			AlfaDataSet ds = RestApiUtilityManager.CreateParamPreviewDataSet();
			// The preview has one row: column 0 takes the first-column value of the row at
			// anInfo.Reference, and the other columns get fixed caption strings.
			string colValue = anObject.DataSet.Rows.FindRowByReference(anInfo.Reference).GetString(0, false);
			AlfaDataSetRow newRow = ds.AddEmptyRow();
			newRow.Values[0].Set(colValue);
			newRow.Values[4].Set("Description");
			newRow.Values[1].Set("Type");
			newRow.Values[5].Set("Type");
			newRow.Values[6].Set("Format");
			anInfo.DataSet = ds;
		}
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetTags(IAlfaView aView, IAlfaControl aCtrl)
		{
			if (_gaiCntx == null || _gaiCntx.AlfaOAS == null || _dsTags != null)
			{
				aCtrl.DataSet = _dsTags;
				return;
			}
			// A document without tags caches nothing, so each later request checks again.
			if (_gaiCntx.AlfaOAS.Tags.Count == 0)
				return;
			var tags = new List<string>();
			foreach (var tag in _gaiCntx.AlfaOAS.Tags)
				tags.Add(tag.Name);
			_dsTags = Cntx.CreateStringDataSet(tags);
			aCtrl.DataSet = _dsTags;
		}
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetOperation(IAlfaView aView, IAlfaControl aCtrl)
		{
			var path = aView.GetControlValue("cbPath");
			// Cached until OnPathChange clears it; a blank path returns the current cache.
			if (string.IsNullOrWhiteSpace(path) || _dsOperation != null)
			{
				aCtrl.DataSet = _dsOperation;
				return;
			}
			// Path keys are compared exactly. Operation types become upper-case names, such as
			// "GET".
			var paths = _gaiCntx.AlfaOAS.Paths.Where(p => p.Key.Equals(path)).ToList();
			var operations = new List<string>();
			foreach (var openAPIPath in paths)
			{
				operations = openAPIPath.Value?.Operations?.Keys.Select(opType => opType.ToString().ToUpper()).ToList();
			}
			_dsOperation = Cntx.CreateStringDataSet(operations);
			aCtrl.DataSet = _dsOperation;
		}
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnPathChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			// A new path invalidates both the operation list and the grid.
			_dsOAS = null;
			_dsOperation = null;
		}
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnTagChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			// A new tag invalidates the path list and the grid.
			_dsPaths = null;
			_dsOAS = null;
		}
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnOperationChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			// A new operation only invalidates the grid.
			_dsOAS = null;
		}
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnExOASChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			// The selection is read before Clear wipes the state. Clear also removes
			// Globals["GAICntx"], so Initialize builds a new context from the bundle instead of
			// reusing the old one. An empty selection leaves the view cleared.
			var itemName = aCtrl.DataSet.GetSelectedValue(0);
			Clear(aView);
			if (string.IsNullOrWhiteSpace(itemName))
				return;
			Initialize(aView, itemName, null);
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnGenerateOAS(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Grid edits only reach the in-memory document here; they are written to a bundle when
			// the view is confirmed in OnExitView.
			SaveOAS(aView, aCtrl);
		}
		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecute(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			// Cleared for every action so that only Edit leaves a response-map context behind.
			// AddMapping therefore navigates with none, and the context is published for the next
			// view.
			_gaiCntx.ResponseMapCntx = null;
			anObject.Globals["GAICntx"] = _gaiCntx;
			switch (anInfo.Name)
			{
				case "Delete":
					{
						// Key values are read before RemoveAt, because afterwards anInfo.Row
						// points at a different row. The selection is cleared first, and the
						// matching import entry is also removed from the response config.
						var rowInfo = anObject.DataSet.Rows[anInfo.Row];
						var operationId = rowInfo.GetString(anObject.DataSet.GetColIndex("OperationId"), false);
						var entryName = rowInfo.GetString(anObject.DataSet.GetColIndex("EntryName"), false);
						anObject.ClearSelect();
						anObject.DataSet.ClearSelect();
						anObject.DataSet.Rows.RemoveAt(anInfo.Row);
						_gaiCntx.RPXml.Resources.RemoveImportEntry(operationId, entryName);
						anInfo.NextOperation = ButtonOperation.Nothing;
						break;
					}
				case "Edit":
					{
						var rowInfo = anObject.DataSet.Rows[anInfo.Row];
						var operationId = rowInfo.GetString(anObject.DataSet.GetColIndex("OperationId"), false);
						var entryName = rowInfo.GetString(anObject.DataSet.GetColIndex("EntryName"), false);
						// Marks an edit of an existing entry; the operation ID serves as both
						// OperationId and Resource.
						GAIResponseMapCntx responseMapCntx = new GAIResponseMapCntx();
						responseMapCntx.IsEdit = true;
						responseMapCntx.EntryName = entryName;
						responseMapCntx.OperationId = operationId;
						responseMapCntx.Resource = operationId;
						_gaiCntx.ResponseMapCntx = responseMapCntx;
						anInfo.NextOperation = ButtonOperation.Navigate;
						break;
					}
				case "AddMapping":
					{
						anInfo.NextOperation = ButtonOperation.Navigate;
						break;
					}
			}
		}
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void FileControlEdit(IAlfaView view, IAlfaControl aCtrl)
		{
			var aFileControl = aCtrl as AlfaControl;
			// Only the first uploaded file is read.
			var uploadedFile = aFileControl?.UserData as UploadedFilesArray;
			if (uploadedFile == null)
				return;
			string file = FileHelper.GetFileContent(uploadedFile.FirstOrDefault().PhysFilePath);
			GenErrorMsg errMsg = null;
			try
			{
				// A parse exception is logged with the method name and shown on the view. A Warn
				// result is logged as message and trace and loading goes on; an Err result is
				// shown and stops loading.
				var tup = RestApiUtilityManager.ReadOpenApiDocument(file);
				errMsg = OpenAPIUtility.ValidateOpenAPIDocument(tup.Item2);
			}
			catch (Exception ex)
			{
				string message = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.APIG);
				FileHelper.WriteToLogHelper(message, LogSubjects.General, LogHelperType.Error);
				view.ErrorState.SetError(ex.Message);
				return;
			}
			if (errMsg != null)
			{
				if (errMsg.ErrorType == GenErrorType.Warn)
				{
					FileHelper.WriteToLogHelper(errMsg.Msg, LogSubjects.General, LogHelperType.Warning);
					FileHelper.WriteToLogHelper(errMsg.Trace, LogSubjects.General, LogHelperType.Warning);
				}
				if (errMsg.ErrorType == GenErrorType.Err)
				{
					view.ErrorState.SetError(errMsg.Msg);
					return;
				}

			}
			Initialize(view, null, file);
			// UserData is cleared so the same upload is not processed a second time.
			aFileControl.UserData = null;
		}
		
		private void Initialize(IAlfaView aView, string itemName, string inputJson)
		{
			// Sources are tried in this order: an existing context in Globals wins, then the
			// uploaded JSON, then the saved bundle named itemName. With a context already present,
			// both inputs are ignored.
			IPresentationObject Presentation = aView.Activator;
			var cntx = Presentation.Globals["GAICntx"];
			if (cntx != null)
			{
				_gaiCntx = cntx as GAICntx;
				return;
			}
			if (!string.IsNullOrWhiteSpace(inputJson))
			{
				_gaiCntx = new GAICntx();
				_gaiCntx.Cntx = Cntx;
				APIFileInfo fileInfo = new APIFileInfo();
				fileInfo.FileType = APIFileType.AlfaString;
				fileInfo.Data = inputJson;
				// The same string is parsed twice, once for InputOAS and once for AlfaOAS.
				_gaiCntx.InputOAS = RestApiUtilityManager.GetOpenApiDocument(Cntx, fileInfo);
				_gaiCntx.AlfaOAS = RestApiUtilityManager.GetOpenApiDocument(Cntx, fileInfo);
				Presentation.Globals["GAICntx"] = _gaiCntx;
				return;
			}
			if (OASResourceBundles != null)
			{
				_gaiCntx = new GAICntx();
				_gaiCntx.Cntx = Cntx;
				// The bundle is matched by exact name. Its document and response XML are loaded,
				// the file selector is hidden, and the name is locked to the bundle's name in both
				// the control and the base reference.
				var oasBundle = OASResourceBundles.ResBundleItems.FirstOrDefault(i => i.Name.Equals(itemName));
				APIFileInfo fileInfo = new APIFileInfo();
				fileInfo.FileType = APIFileType.AlfaString;
				fileInfo.Data = oasBundle.OASDetails;					
				_gaiCntx.AlfaOAS = RestApiUtilityManager.GetOpenApiDocument(Cntx, fileInfo);
				_gaiCntx.RPXml = XmlHelper.XmlDeserialize<APIResponseProcess>(oasBundle.ResponseConfig);
				Presentation.Globals["GAICntx"] = _gaiCntx;
				aView.FindControl("fsOAS").Visible = false;
				aView.FindControl("eName").Enabled = false;
				aView.FindControl("eName").Data = oasBundle.Name;
				Cntx.PutValue(aView.BaseReference, "Name", oasBundle.Name);
			}
		}
		private void Clear(IAlfaView aView)
		{
			aView.FindControl("fsOAS").Visible = true;
			aView.FindControl("eName").Enabled = true;
			aView.FindControl("eName").Data = "";
			Cntx.PutValue(aView.BaseReference, "Name", "");
			aView.Activator.Globals.Remove("GAICntx");
			_gaiCntx = null;
			_dsPaths = null;
			_dsOAS = null;
			_dsTags = null;
			_dsOperation = null;
		}
		private void AddCustomProperties(CustomPropertyType propertyType, string key, string x_key, string x_value)
		{
			OpenApiString x_oasValue = new OpenApiString(x_value);
			switch (propertyType)
			{
				case CustomPropertyType.Resource:
					{
						var openAPIPath = _gaiCntx.AlfaOAS.Paths.Where(p => p.Key.Equals(key)).FirstOrDefault().Value;
						if (openAPIPath != null)
						{
							openAPIPath.Extensions.TryAdd(x_key, x_oasValue);
						}
						break;
					}
				case CustomPropertyType.Operation:
					{
						var arrPathInfo = key.Split('|');
						if (arrPathInfo != null)
						{
							// The second segment names the method, so "/pets|GET" turns into the
							// GET operation on "/pets".
							var method = arrPathInfo[1].ToEnum<RestMethod>();
							var op = RestApiUtilityManager.GetOperationByResourceMethod(_gaiCntx.AlfaOAS, arrPathInfo[0], method);
							op.Extensions.TryAdd(x_key, x_oasValue);
						}
						break;
					}
				case CustomPropertyType.OperationParameter:
					{
						var res_op = key.Split('|');
						if (res_op != null && res_op.Count() == 3)
						{
							var method = res_op[1].ToEnum<RestMethod>();
							var op = RestApiUtilityManager.GetOperationByResourceMethod(_gaiCntx.AlfaOAS, res_op[0], method);
							op.Parameters.Where(p => p.Name.Equals(res_op[2])).FirstOrDefault().Extensions.TryAdd(x_key, x_oasValue);
						}
						break;
					}
				case CustomPropertyType.SchemaParameter:
					{
						var arrPath = key.Split('|');
						if (arrPath != null)
						{
							OpenApiSchema schema = null;
							// An unknown top-level schema adds nothing. Otherwise "Pet|owner|name"
							// walks Schemas["Pet"].Properties["owner"].Properties["name"].
							if (_gaiCntx.AlfaOAS.Components.Schemas.Keys.Contains(arrPath[0]))
								schema = _gaiCntx.AlfaOAS.Components.Schemas[arrPath[0]];
							if (schema == null)
								return;
							for (int i = 1; i < arrPath.Count(); i++)
							{
								string parameter = arrPath[i];
								schema = schema.Properties[parameter];
							}
							schema.Extensions.TryAdd(x_key, x_oasValue);
						}
						break;
					}
			}
		}
		private GenErrorMsg AddStandardProperties(OASPropertyType propertyType, string key, string x_key, string x_value)
		{
			OpenApiString x_oasValue = new OpenApiString(x_value);
			GenErrorMsg errMsg = new GenErrorMsg();
			switch (propertyType)
			{
				case OASPropertyType.OASResource:
					{
						var openAPIPath = _gaiCntx.AlfaOAS.Paths.Where(p => p.Key.Equals(key)).FirstOrDefault().Value;
						if (openAPIPath != null)
						{
							openAPIPath.Extensions.TryAdd(x_key, x_oasValue);
						}
						break;
					}
				case OASPropertyType.OASOperation:
					{
						var res_op = key.Split('|');
						if (res_op != null)
						{
							var method = res_op[1].ToEnum<RestMethod>();
							var op = RestApiUtilityManager.GetOperationByResourceMethod(_gaiCntx.AlfaOAS, res_op[0], method);
							// An ID change is checked against every other operation. Entries
							// without an ID are removed, and so is this operation if it already
							// holds x_value. Example: if A has "getPet", setting B to "getPet"
							// finds A and fails, while setting A to "getPet" again passes.
							if (res_op.Count() > 2 && res_op[2] == "operationId")
							{
								var allOperationInfo = RestApiUtilityManager.GetAllOperationInfo(_gaiCntx.AlfaOAS);
								allOperationInfo.RemoveAll(op => op.Reource.Equals(res_op[0]) 
													&& op.Method == method
													&& op.OperationId == x_value);
								allOperationInfo.RemoveAll(op => op.OperationId == null);
								if (allOperationInfo.Any(op => op.OperationId.Equals(x_value)))
								{
									errMsg.HasError = true;
									errMsg.Msg = ExtensionsTr.Tr(APIIntegrationErrorMsg.InvalidOpId);
									return errMsg;
								}
								op.OperationId = x_value;
							}
						}
						break;
					}
				case OASPropertyType.OASOperationParameter:
					{
						var res_op = key.Split('|');
						if (res_op != null && res_op.Count() == 3)
						{
							var method = res_op[1].ToEnum<RestMethod>();
							var op = RestApiUtilityManager.GetOperationByResourceMethod(_gaiCntx.AlfaOAS, res_op[0], method);
							op.Parameters.Where(p => p.Name.Equals(res_op[2])).FirstOrDefault().Extensions.TryAdd(x_key, x_oasValue);
						}
						break;
					}
				case OASPropertyType.OASSchemaParameter:
					{
						var arrPath = key.Split('|');
						if (arrPath != null)
						{
							// Unlike the custom path, the schema here is indexed without first
							// checking that the name exists.
							var schema = _gaiCntx.AlfaOAS.Components.Schemas[arrPath[0]];
							for(int i = 1; i < arrPath.Count(); i++)
							{
								string parameter = arrPath[i];
								schema = schema.Properties[parameter];
							}
							schema.Extensions.TryAdd(x_key, x_oasValue);
						}
						break;
					}
			}
			return errMsg;
		}
		private void SaveOAS(IAlfaView aView, IAlfaControl aCtrl)
		{
			if (_dsOAS == null || _dsOAS.Count == 0)
				return;
			var valueCol = _dsOAS.GetColIndex("Value");
			var elementCol = _dsOAS.GetColIndex("Element");
			var keyTypeCol = _dsOAS.GetColIndex("KeyType");
			var keyCol = _dsOAS.GetColIndex("Key");
			foreach (var r in _dsOAS.Rows)
			{
				var x_value = r.GetString(valueCol);
				var key = r.GetString(keyCol);
				var x_keyType = r.GetString(keyTypeCol);
				if (!String.IsNullOrWhiteSpace(x_keyType))
				{
					var customProperyType = x_keyType.ParseEnum<CustomPropertyType>();
					OASPropertyType oasProperyType= OASPropertyType.None;
					var toAdd = customProperyType != CustomPropertyType.None;
					var oasKey = false;
					
					if (!toAdd)
					{
						oasProperyType = x_keyType.ParseEnum<OASPropertyType>();
						oasKey = oasProperyType != OASPropertyType.None;
					}
					var x_key = r.GetString(elementCol);
					if (toAdd == true)
						AddCustomProperties(customProperyType, key, x_key, x_value);
					if (oasKey == true)
					{
						// An empty operationId is refused before the duplicate check runs.
						if (x_key == "operationId" & String.IsNullOrWhiteSpace(x_value))
						{
							aView.ErrorState.SetError(ExtensionsTr.Tr(OASErrorMsg.InvalidOperationId));
							return;
						}
						var errmsg = AddStandardProperties(oasProperyType, key, x_key, x_value);
						if (errmsg.HasError)
						{
							aView.ErrorState.Set(new Exception(errmsg.Msg), AppError.Error);
							return;
						}
						if (x_key == "operationId")
						{
							// After an operation ID is set, the operation is also tagged with
							// x-operation set to Active; as with any TryAdd, an existing tag is
							// kept.
							AddCustomProperties(CustomPropertyType.Operation, key, "x-operation", OperationStatus.Active.ToString());
						}
					}
				}
			}
		}
	}
}
