/*
 * Builds editor data sets and ADIF import/export definitions from an OpenAPI document and a
 * response-process configuration, both usually held in a GAICntx or APICntx. FillOpenAPIEditor
 * builds a tree of operation, parameter and payload extension rows keyed by "path|Method" strings.
 * It stores column indexes and a boolean choice list in static fields, which the private payload
 * helpers read later, so those helpers see whatever the most recent FillOpenAPIEditor call set.
 * Other paths turn a response schema into a JSON sample and then a field-mapping tree
 * (FillADIFEditor, JsonToRows), or map schema properties to report columns with JSONPath-style
 * paths (CreateExportReportMappingDataSet, AddReportMappingNode, FillReportColumns). GetGAICntx
 * and GetConfig assemble the runtime context. The serialize and deserialize pair swaps report
 * names and references in execution settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.ResourceBundles;
using Briritor.Extensions.Helpers;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Readers;
using Microsoft.OpenApi.Services;
using Microsoft.OpenApi.Writers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Text.RegularExpressions;

namespace Briritor.Extensions.APIIntegration
{
   /// <summary>
   /// Stateless apart from the static column indexes and boolean range below. Every other member
   /// works only on its arguments and the objects reachable from them.
   /// </summary>
   public class OpenAPIUtility
   {
      /// <summary>
      /// Column indexes of the OpenAPI editor data set, each -1 until FillOpenAPIEditor runs. They
      /// are shared by all callers. AddPayLoadSchemaProperties and the other schema helpers address
      /// columns only through these fields, so any data set they write to must have the editor
      /// layout.
      /// </summary>
      private static int valueIndx = -1;
      private static int elementIndex = -1;
      private static int keyTypeIndex = -1;
      private static int keyIndex = -1;
      private static int mandatoryIndex = -1;
      /// <summary>
      /// Boolean choice list attached to every x-page-* value cell. It is null until
      /// FillOpenAPIEditor has run, and each call replaces it.
      /// </summary>
      private static AlfaDataSet dsBool = null;
      /// <summary>
      /// Builds editor rows for one path and one HTTP method. Each row carries a "path|Method" key
      /// so edits can be written back. For pathValue "/items" and operationName "get", the key is
      /// "/items|Get", the operationId row key is "/items|Get|operationId", and a parameter "limit"
      /// gets "/items|Get|limit". After the loop, a payload-style x-pagination value adds a
      /// Components section through FillPayloadData. Returns the data set with no rows when the
      /// path or method is absent.
      /// </summary>
      public static AlfaDataSet FillOpenAPIEditor(GAICntx gaiCntx, string pathValue, string operationName)
      {
         string strResource = null;
         OpenApiOperation operation = null;
         AlfaDataSet dsReturn = DataSetManager.CreateOpenAPIEditorDataSet();
         // Stores the indexes in the static fields because the private schema helpers only receive
         // rows and must still find the Element, Value, KeyType and Key columns.
         valueIndx = dsReturn.GetColIndex("Value");
         elementIndex = dsReturn.GetColIndex("Element");
         keyTypeIndex = dsReturn.GetColIndex("KeyType");
         keyIndex = dsReturn.GetColIndex("Key");
         mandatoryIndex = dsReturn.GetColIndex("Mandatory");
         // Enum choice list used only for the x-pagination value cell.
         AlfaDataSet dsEnums = AlfaDataSetExtensions.CreateEnumDataSet(gaiCntx.Cntx, PageType.None, true, true);
         dsBool = AlfaDataSetExtensions.GetBoolDataSet(gaiCntx.Cntx, CaseStyles.AllSmall, false, true);
         // Paths is keyed by path string and matched exactly, so this loop runs at most once.
         foreach (var item in gaiCntx.AlfaOAS.Paths.Where(p => p.Key.Equals(pathValue)).ToList())
         {
            var key = item.Key;
            // Operations is keyed by OperationType, so at most one entry matches the requested
            // method below.
            foreach (var operationType in item.Value.Operations)
            {
               // Compares with the enum name case-insensitively, so "GET", "get" and "Get" all
               // select OperationType.Get.
               if (operationType.Key.ToString().Equals(operationName, StringComparison.OrdinalIgnoreCase))
               {
                  // Base key, e.g. "/items|Get". FillPayload later splits a key of this form on
                  // '|' to recover the path and method.
                  string value = key + "|" + operationType.Key.ToString();
                  AlfaDataSetRow rowOperationId = dsReturn.AddEmptyRow();
                  // The operationId row is added before x-pagination so it appears first. Its key,
                  // type and value are filled in further down, once the operation object is at
                  // hand.
                  rowOperationId.Values[elementIndex].Set("operationId").TranslatedDatum = OASProperties.OperationIdCap.Tr();

                  AlfaDataSetRow rowOperationP = dsReturn.AddEmptyRow();
                  rowOperationP.Values[elementIndex].Set("x-pagination").TranslatedDatum = ExtensionProperties.PaginationCap.Tr();
                  rowOperationP.Values[keyTypeIndex].Set(CustomPropertyType.Operation);
                  rowOperationP.Values[keyIndex].Set(value);
                  // Value changes in this cell trigger no action (ValueChangeAction.None), so
                  // changing the pagination type does not trigger a payload refresh by itself.
                  rowOperationP.CreateCellInfo(valueIndx, dsEnums).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                  var op = operationType.Value;
                  // The extension must be an OpenApiString; any other IOpenApiAny type makes the
                  // cast throw.
                  if (op.Extensions.TryGetValue("x-pagination", out var extPagination))
                  {
                     var strPgType = ((OpenApiString)extPagination).Value.ToString();
                     rowOperationP.Values[valueIndx].Set(strPgType);
                     // Remembers the pagination type and its operation for the payload step after
                     // the loops. At most one operation matches, so no value is overwritten.
                     strResource = strPgType;
                     operation = op;
                  }
                  // Gives the operationId row its own key by adding "|operationId" to the base
                  // key.
                  string operationKey = value + "|operationId";
                  rowOperationId.Values[keyTypeIndex].Set(OASPropertyType.OASOperation);
                  rowOperationId.Values[keyIndex].Set(operationKey);
                  rowOperationId.Values[mandatoryIndex].Set("true");
                  rowOperationId.Values[valueIndx].Set(op.OperationId);

                  // The Parameters group row is only created when the operation declares at least
                  // one parameter.
                  if (op.Parameters != null && op.Parameters.Count > 0)
                  {
                     AlfaDataSetRow rowParameters = dsReturn.AddEmptyRow();
                     rowParameters.Values[elementIndex].Set("Parameters").TranslatedDatum = OASProperties.ParametersCap.Tr();
                     rowParameters.CreateCellInfo(valueIndx, true);
                     foreach (var param in op.Parameters)
                     {
                        // All three extension rows of a parameter share this key. They differ only
                        // in their Element text.
                        string parameterKey = value + "|" + param.Name;

                        AlfaDataSetRow rowParameter = rowParameters.CreateSubRow();
                        rowParameter.Values[elementIndex].Set(param.Name);
                        rowParameter.CreateCellInfo(valueIndx, true);

                        // Each parameter gets x-page-start, x-page-size and x-page-token rows with
                        // the boolean list as choices. A value is filled only when the parameter
                        // already carries that extension.
                        AlfaDataSetRow rowPgStart = rowParameter.CreateSubRow();
                        rowPgStart.Values[elementIndex].Set("x-page-start").TranslatedDatum = ExtensionProperties.PageStartCap.Tr();
                        rowPgStart.CreateCellInfo(valueIndx, dsBool);
                        rowPgStart.Values[keyTypeIndex].Set(CustomPropertyType.OperationParameter);
                        rowPgStart.Values[keyIndex].Set(parameterKey);
                        if (param.Extensions.TryGetValue("x-page-start", out var extPgStr))
                        {
                           var strValue = ((OpenApiString)extPgStr).Value.ToString();
                           rowPgStart.Values[valueIndx].Set(strValue);
                        }

                        AlfaDataSetRow rowPgSize = rowParameter.CreateSubRow();
                        rowPgSize.Values[elementIndex].Set("x-page-size").TranslatedDatum = ExtensionProperties.PageSizeCap.Tr();
                        rowPgSize.CreateCellInfo(valueIndx, dsBool);
                        rowPgSize.Values[keyTypeIndex].Set(CustomPropertyType.OperationParameter);
                        rowPgSize.Values[keyIndex].Set(parameterKey);
                        if (param.Extensions.TryGetValue("x-page-size", out var extSize))
                        {
                           var strValue = ((OpenApiString)extSize).Value.ToString();
                           rowPgSize.Values[valueIndx].Set(strValue);
                        }

                        AlfaDataSetRow rowPgNextToken = rowParameter.CreateSubRow();
                        rowPgNextToken.Values[elementIndex].Set("x-page-token").TranslatedDatum = ExtensionProperties.PageTokenCap.Tr();
                        rowPgNextToken.CreateCellInfo(valueIndx, dsBool);
                        rowPgNextToken.Values[keyTypeIndex].Set(CustomPropertyType.OperationParameter);
                        rowPgNextToken.Values[keyIndex].Set(parameterKey);
                        if (param.Extensions.TryGetValue("x-page-token", out var extToken))
                        {
                           var strValue = ((OpenApiString)extToken).Value.ToString();
                           rowPgNextToken.Values[valueIndx].Set(strValue);
                        }
                     }
                  }
               }
            }
         }

         // strResource is still null when no matching operation had x-pagination. The payload
         // section is added only when RestApiUtilityManager reports the stored value as a payload
         // pagination type.
         if(RestApiUtilityManager.IsPayloadPagination(strResource, out PageType pgType))
         {
            // The extension rows added here are built through the static fields that were assigned
            // at the top of this method.
            FillPayloadData(dsReturn, gaiCntx.AlfaOAS, operation, pgType);
         }

         // Runs after all rows and sub-rows exist, so tree levels cover the payload section too.
         dsReturn.SetTreeLevel();
         return dsReturn;
      }

      /// <summary>
      /// Rebuilds the payload section from a row key produced by FillOpenAPIEditor. For
      /// "/items|Post", items[0] is "/items" and items[1] parses to OperationType.Post. It depends
      /// on the static column fields already holding this data set's layout.
      /// </summary>
      public static void FillPayload(AlfaDataSet ds, OpenApiDocument docOAS, string key, PageType pageType)
      {
         var items = key.Split('|').ToList();
         var httpMethod = items[1].ToEnum<OperationType>();
         var operation = RestApiUtilityManager.GetOperationByResourceMethod(docOAS, items[0], httpMethod);

         FillPayloadData(ds, docOAS, operation, pageType);
      }

      /// <summary>
      /// Picks the schema to annotate from the page type. Link uses the success response body and
      /// offers x-page-link. PayloadOffset uses the request body and offers x-page-start and
      /// x-page-size. Any other page type leaves the schema null and adds nothing. The result
      /// replaces any previous Components row with Components &gt; Schemas &gt; schema label &gt;
      /// property rows.
      /// </summary>
      public static void FillPayloadData(AlfaDataSet ds, OpenApiDocument docOAS, OpenApiOperation operation, PageType pageType)
      {
         // Local indexes address the section rows. The property rows below are written through the
         // static fields instead.
         int valIndex = ds.GetColIndex("Value");
         int elIndex = ds.GetColIndex("Element"); ;
         List<string> extensions = new List<string>();
         OpenApiSchema oapiSchema = null;
         string strSchemaRef = null;

         // Each return inside the switch leaves the data set unchanged, including any Components
         // row that already exists.
         switch(pageType)
         {
            case PageType.Link:
               string mediatype = RestApiUtilityManager.GetSuccessResponseContentType(operation);
               if(String.IsNullOrWhiteSpace(mediatype))
                  return;

               // Takes the first entry of operation.Responses. The media type found above must be
               // a key of that response's Content, because the dictionary indexer throws on a
               // missing key.
               var success = operation.Responses.FirstOrDefault();
               OpenApiSchema response = success.Value.Content[mediatype]?.Schema;
               OpenApiReference orefe = (response)?.Reference;

               if (response == null && orefe == null)
                  return;
               // orefe can only be non-null when response is non-null, since it is read from
               // response.
               if (orefe != null)
               {
                  oapiSchema = docOAS.Components.Schemas[orefe.Id];
                  strSchemaRef = orefe.Id;
               }
               // Runs whenever the null check above passed, so the inline schema object is used
               // and the section is labelled "Schema".
               if (response != null)
               {
                  oapiSchema = response;
                  strSchemaRef = "Schema";
               }
               extensions.Add("x-page-link");
               break;
            case PageType.PayloadOffset:
               // Same lookup as the Link case, but on the request body. The media type must be a
               // key of RequestBody.Content.
               string strMediaType = RestApiUtilityManager.GetRequestContentType(operation);

               if(String.IsNullOrWhiteSpace(strMediaType))
                  return;

               OpenApiSchema rqRef = operation.RequestBody.Content[strMediaType]?.Schema;
               OpenApiReference grefe = rqRef?.Reference;

               if (rqRef == null && grefe == null)
                  return;
               if (grefe != null)
               {
                  oapiSchema = docOAS.Components.Schemas[grefe.Id];
                  strSchemaRef = grefe.Id;
               }
               if (rqRef != null)
               {
                  oapiSchema = rqRef;
                  strSchemaRef = "Schema";
               }
               // Offset pagination marks one property as the start and one as the size, so both
               // extensions are offered per property.
               extensions.Add("x-page-start");
               extensions.Add("x-page-size");
               break;
         }
         

         // Reached with a null schema when the page type matched neither case.
         if (oapiSchema == null)
            return;

         // Removes the previous section first, so switching pagination type replaces the
         // Components block instead of adding a second one.
         var rowComponents = ds.FindRowByValue("Element", "Components");
         if (rowComponents != null)
            ds.Rows.Remove(rowComponents);
         AlfaDataSetRow rowBody = ds.AddEmptyRow();
         rowBody.CreateCellInfo(valIndex, true);
         rowBody.Values[elIndex].Set("Components");

         AlfaDataSetRow rowSchema = rowBody.CreateSubRow();
         rowSchema.Values[elIndex].Set("Schemas");
         rowSchema.CreateCellInfo(valIndex, true);

         // The label row text ("Schema" or a component id) is also the key prefix of its
         // properties, e.g. "Schema|pageSize".
         AlfaDataSetRow rowP = rowSchema.CreateSubRow();
         rowP.CreateCellInfo(valIndex, true);
         rowP.Values[elIndex].Set(strSchemaRef);

         AddPayLoadSchemaProperties(oapiSchema, rowP, strSchemaRef, extensions);
      }

      /// <summary>
      /// Builds the response field-mapping tree for one operation. It takes the schema of the
      /// success response, builds a sample JSON object from it with ConstructJsonFromSchema, and
      /// lets JsonToRows turn each JSON token into a row. Returns a data set holding only the
      /// read-only Root row when there is no success media type or schema.
      /// </summary>
      public static AlfaDataSet FillADIFEditor(GAICntx gaiCntx, string operationId)
      {
         AlfaDataSet dsReturn = DataSetManager.CreateADIEntryEditorDataSet();
         AlfaDataSetRow rowRoot = dsReturn.AddEmptyRow();

         int keyIndx = dsReturn.GetColIndex("FieldName");
         rowRoot.Values[keyIndx].Set("Root");
         // The Root row is structural, so its mapping cells are read-only.
         DisableNonProperitiesCellInfo(dsReturn, rowRoot);
         OpenApiOperation operation = RestApiUtilityManager.GetOperationById(gaiCntx.AlfaOAS, operationId);
         OpenApiSchema oapiSchema = null;

         string mediatype = RestApiUtilityManager.GetSuccessResponseContentType(operation);
         if(String.IsNullOrWhiteSpace(mediatype))
            return dsReturn;
         // As in FillPayloadData, the first Responses entry must contain the media type returned
         // above.
         var success = operation.Responses.FirstOrDefault();
         oapiSchema = success.Value.Content[mediatype]?.Schema;
         OpenApiReference orefe = (oapiSchema)?.Reference;

         if (oapiSchema == null && orefe == null)
            return dsReturn;

         // Covers a missing schema. This also covers the check above, since orefe is read from the
         // schema.
         if (oapiSchema == null)
            return dsReturn;

         // The sample's top-level object has an empty Path. JsonToRows looks up that value to find
         // the parent row for the first properties.
         JToken scheme = JSONUtils.ConstructJsonFromSchema(oapiSchema, true);
         // Shared across the whole walk: the first leaf with a given name keeps it, and later
         // leaves with the same name get a path-derived PropertyName.
         List<string> propertyNames = new List<string>();
         JsonToRows(dsReturn, null, scheme, propertyNames, null);
         dsReturn.SetTreeLevel();
         return dsReturn;
      }

      /// <summary>
      /// Puts saved mappings back onto a freshly built response tree. It finds the resource by name
      /// and operation id and the import entry by name, all from ResponseMapCntx. Each non-Custom
      /// property then fills the row whose FieldPath equals its SchemaPath. Properties with no
      /// matching row are skipped, and a missing resource or entry leaves the data set unchanged.
      /// </summary>
      public static void ReFillResponseMap(GAICntx gaiCntx, AlfaDataSet dsResource)
      {
         Resource resourceInfo = gaiCntx.RPXml.Resources.Resource.FirstOrDefault(r => r.Name.Equals(gaiCntx.ResponseMapCntx.Resource) && r.OperationId.Equals(gaiCntx.ResponseMapCntx.OperationId));
         ImportEntry entry = resourceInfo?.ImportEntry?.FirstOrDefault(i => i.Name.Equals(gaiCntx.ResponseMapCntx.EntryName));
         if(entry == null)
            return;

         int pthIndex = dsResource.GetColIndex("FieldPath");
         int fNameIndex = dsResource.GetColIndex("FieldName");
         int mpIndex = dsResource.GetColIndex("MappingPath");
         int ppIndex = dsResource.GetColIndex("PropertyName");
         int dtIndex = dsResource.GetColIndex("DataType");
         int ExclIndex = dsResource.GetColIndex("Include");

         // The lookups run with every row expanded, and the tree is collapsed again at the end.
         dsResource.ExpandAllRows();
         foreach(var property in entry.Property)
         {
            // Custom properties have no schema path in this tree, so they are not restored here.
            if (property.PropertyType != null && property.PropertyType.Equals("Custom"))
               continue;
            AlfaDataSetRow row = dsResource.FindRowByValue("FieldPath", property.SchemaPath);
            if (row != null)
            {
               row.Values[mpIndex].Set(property.Path);
               row.Values[ppIndex].Set(property.Name);
               row.Values[dtIndex].Set(property.DataType);
               // A restored property is marked as included.
               row.Values[ExclIndex].Set(true);
            }
         }
         dsResource.CollapseAllRows();
      }

      /// <summary>
      /// Lists every import entry of every resource, one row each. The Operation column holds the
      /// upper-cased HTTP method of the resource's operation, e.g. "GET".
      /// </summary>
      public static AlfaDataSet GetResponseMappedDS(GAICntx gaiCntx)
      {
         APIResponseProcess process = gaiCntx.RPXml;
         AlfaDataSet dsRow = DataSetManager.CreateResMapEntryDataSet();
         int colOpIdIndex = dsRow.GetColIndex("OperationId");
         int colOperationIdIndex = dsRow.GetColIndex("Operation");
         int colEntryNameIndex = dsRow.GetColIndex("EntryName");
         foreach (var resource in process.Resources.Resource)
         {
            foreach (var importEntry in resource.ImportEntry)
            {
               AlfaDataSetRow resMapDSRow = dsRow.AddEmptyRow();
               resMapDSRow.Values[colOpIdIndex].Set(resource.OperationId);
               string operation = gaiCntx.AlfaOAS.GetOperationType(resource.OperationId).ToString().ToUpper();
               resMapDSRow.Values[colOperationIdIndex].Set(operation);
               resMapDSRow.Values[colEntryNameIndex].Set(importEntry.Name);
            }
         }
         return dsRow;
      }

      /// <summary>
      /// Returns null for blank input. After deserializing, it resolves stored names to references,
      /// the reverse of SerializeExecIns.
      /// </summary>
      public static GAIExecInfo DeserializeExecIns(IAlfaContext aCntx, string exeIns)
      {
         if (string.IsNullOrWhiteSpace(exeIns))
            return null;
         GAIExecInfo gaiExIns = JsonConvert.DeserializeObject<GAIExecInfo>(exeIns);
         UpdateReferenceFromName(aCntx, gaiExIns);
         return gaiExIns;
      }

      /// <summary>
      /// Refreshes the name fields from the current references before serializing, so the JSON
      /// carries names matching the model at save time.
      /// </summary>
      public static string SerializeExecIns(IAlfaContext aCntx, GAIExecInfo gaiExecInfo)
      {
         UpdateNameFromReference(aCntx, gaiExecInfo);
         return JsonUtils.SerializeObject(gaiExecInfo, false, false);
      }

      /// <summary>
      /// Returns a list with exactly one connection. The connection's config entry is found by name
      /// and enriched with its HTTP client setting and its authentication. The OAuth token fields
      /// are copied from the database record, and the enriched config entry is attached to the
      /// connection as XMLConnection.
      /// </summary>
      public static List<GAIDBConnection> GetDBConnectionInfo(IAlfaContext aCntx, AlfaReference dbConRef, GAIConfig config)
      {
         List<GAIDBConnection> lstConnections = new List<GAIDBConnection>();

         GAIDBConnection dbCon = DBQuery.GetDBConnection(aCntx, dbConRef);

         var conInfo = config.GetConnectionByName(dbCon.Connection);
         var authInfo = config.GetAuthentication(dbCon.Connection);
         HttpClientSetting httpClient = null;
         // An HTTP client setting is looked up only when the connection names one. Otherwise
         // HttpClientSetting is not assigned here.
         if(!string.IsNullOrWhiteSpace(conInfo.HttpClient))
         {
            httpClient = config.GetHttpClientSetting(conInfo.HttpClient);
            conInfo.HttpClientSetting = httpClient;
         }
         // Tokens and their timing come from the stored connection record, overwriting whatever
         // the config authentication object held.
         authInfo.AccessToken = dbCon.OAuth2Token;
         authInfo.RefreshToken = dbCon.OAuth2RefreshToken;
         authInfo.ExpiresIn = dbCon.Expires_In;
         authInfo.LastUpdate = dbCon.LastTokenUpdate;
         conInfo.Auth = authInfo;
         dbCon.XMLConnection = conInfo;

         lstConnections.Add(dbCon);

         return lstConnections;
      }

      /// <summary>
      /// Fills or creates a context. A new context gets the model context and the parsed
      /// configuration. ReportCategory is set on every call. With a non-empty database reference,
      /// the connection is loaded again through GetDBConnectionInfo. When the connection names both
      /// a resource bundle set and an item, the OpenAPI document and response configuration come
      /// from that bundle item.
      /// </summary>
      public static GAICntx GetGAICntx(IAlfaContext aCntx, GAICntx gaiCntx, GAIExecInfo prevExeInfo, AlfaReference dbRef)
      {
         if (gaiCntx == null)
         {
            gaiCntx = new GAICntx();
            gaiCntx.Cntx = aCntx;
            // GetConfig throws when the configuration XML object is missing or cannot be parsed,
            // so context creation fails with it.
            gaiCntx.Config = OpenAPIUtility.GetConfig(aCntx);
         }
         gaiCntx.ReportCategory = MMUseCaseManager.UseCases.GenericOASIntegration;
         if (!AlfaReference.IsNullOrEmpty(dbRef))
         {
            GAIDBConnection dbCon = DBQuery.GetDBConnection(aCntx, dbRef);
            gaiCntx.DBConnections = GetDBConnectionInfo(aCntx, dbCon.Reference, gaiCntx.Config);
            // GetDBConnectionInfo returns one connection, and that connection becomes the active
            // one.
            if (gaiCntx.DBConnections.Count > 0)
               gaiCntx.ActiveDBConn = gaiCntx.DBConnections[0];
            // Without both a bundle set reference and an item name, AlfaOAS and RPXml keep their
            // current values.
            if(!AlfaReference.IsNullOrEmpty(dbCon.OASResourceBundleSet) && !String.IsNullOrWhiteSpace(dbCon.OASResourceBundleItem))
            {
               ResourceBundleSet resBundleSet = aCntx.ModelSource.ResourceBundleManager.GetResourceBundleInfo(dbCon.OASResourceBundleSet);
               if(resBundleSet == null)
               {
                  // A missing bundle set, a set without items, or an unknown item name each stop
                  // with a translated error.
                  throw new Exception(APIIntegrationErrorMsg.NoResourceBundle.Tr());
               }
               OASResourceBundleSet oasResBundleSet = resBundleSet as OASResourceBundleSet;
               if(oasResBundleSet.ResBundleItems == null)
               {
                  throw new Exception(APIIntegrationErrorMsg.NoResourceBundleItem.Tr());
               }
               var resBundleItem = oasResBundleSet.ResBundleItems.FirstOrDefault(r => r.Name.Equals(dbCon.OASResourceBundleItem));
               if(resBundleItem == null)
               {
                  throw new Exception(APIIntegrationErrorMsg.NoResourceBundleItem.Tr());
               }

					// The bundle item stores the OpenAPI text itself, so it is passed as string
					// data to the document reader.
					APIFileInfo info = new APIFileInfo() { FileType = APIFileType.AlfaString, Data = resBundleItem.OASDetails };
               gaiCntx.AlfaOAS = RestApiUtilityManager.GetOpenApiDocument(aCntx, info);
               // The response configuration is stored as XML and deserialized into
               // APIResponseProcess.
               gaiCntx.RPXml = XmlHelper.XmlDeserialize<APIResponseProcess>(resBundleItem.ResponseConfig);
            }
            // The previous execution info is attached only when a database reference was given.
            gaiCntx.GAIExecInfo = prevExeInfo;
         }
         return gaiCntx;
      }

      /// <summary>
      /// Copies the shared fields into a new APICntx. APIExecInfo is assigned only when the GAI
      /// execution info carries one, otherwise it keeps its default.
      /// </summary>
      public static APICntx GetAPICntx(GAICntx gaiCntx)
      {
         APICntx apiCntx = new APICntx();
         apiCntx.ReportCategory = gaiCntx.ReportCategory;
         apiCntx.OAS = gaiCntx.AlfaOAS;
         apiCntx.RPXml = gaiCntx.RPXml;
         apiCntx.Cntx = gaiCntx.Cntx;
         if (gaiCntx.GAIExecInfo?.APIExecInfo != null)
         {
            apiCntx.APIExecInfo = gaiCntx.GAIExecInfo?.APIExecInfo;
         }
         return apiCntx;
      }

      /// <summary>
      /// Reads the "GenericAPIIntegrationConfig" XML object, applies server variables, and
      /// deserializes it into GAIConfig. Then it resolves each connection's active proxy. A blank
      /// Proxy uses the global proxy, "None" leaves ActiveProxyInfo unassigned, and any other value
      /// is looked up as an additional proxy by name.
      /// </summary>
      public static GAIConfig GetConfig(IAlfaContext aCntx)
      {
         List<string> usedVars = new List<string>();
         GAIConfig ret;

         AlfaXmlObject scheme = CommonUtils.GetXmlObject(aCntx, "GenericAPIIntegrationConfig");

         if (scheme == null)
         {
            throw new AlfaSolutionException(
               string.Format(ExtensionsTr.Translate("The XML object '{0}' cannot be found.", true), "GenericAPIIntegrationConfig"));
         }

         try
         {
            // usedVars collects server variable names reported by ApplyServerVarsToXmlObject. Any
            // name left in it is treated as invalid below.
            ret = XmlHelper.XmlDeserialize<GAIConfig>(AlfaUtils.ApplyServerVarsToXmlObject(aCntx.ModelSource, scheme, usedVars, true));

            if (usedVars.Count > 0)
            {
               // This throw is caught by the handler below, so callers see it wrapped in the XML
               // parse message together with the combined inner messages.
               throw new Exception(String.Format(ExtensionsTr.Translate("Invalid server variable(s) found in the configuration: {0}.", true), string.Join(", ", usedVars)));
            }
         }
         catch (Exception e)
         {
            throw new Exception(String.Format(ExtErrorMsg.XmlParse.Tr(), "GenericAPIIntegrationConfig") + ": " + e.GetCombinedMessageFromAllExceptions());
         }
         // Without a GAIConnections section no proxy resolution happens.
         if(ret.GAIConnections != null)
         {
            foreach (var con in ret.GAIConnections.GAIConnection)
            {
					if (string.IsNullOrWhiteSpace(con.Proxy))
               {
                  con.ActiveProxyInfo = ret.Proxy;
               }
               else if (!con.Proxy.Equals("None"))
               {
                  con.ActiveProxyInfo = ret.Proxy.GetAdditionalProxy(con.Proxy);
               }
            }
         }        
         return ret;
      }

      /// <summary>
      /// Merges one import set into a scheme by set name. An unknown set is appended whole. For a
      /// known set, the names in itemsToDelete are removed first, then each incoming entry replaces
      /// the entry with the same name or is appended. A replaced entry moves to the end, e.g.
      /// existing [A,B,C] merged with incoming [B] gives [A,C,B]. The scheme's handler assembly and
      /// class are set on every call.
      /// </summary>
      public static void GetImportScheme(ADIF_ImportScheme importScheme, ADIF_XmlImportSet adif_XmlImportSet, List<string> itemsToDelete)
      {
         ADIF_XmlImportSet requiredXmlSet = null;
         foreach (ADIF_XmlImportSet adifSchemeBase in importScheme.Items)
         {
            if (adifSchemeBase.Name.Equals(adif_XmlImportSet.Name))
            {
               requiredXmlSet = adifSchemeBase;
               break;
            }
         }
         if (requiredXmlSet == null)
         {
            importScheme.Items.Add(adif_XmlImportSet);
         }
         else
         {
            if (itemsToDelete != null)
            {
               foreach (string item in itemsToDelete)
               {
                  ADIF_ImportEntry requiredEntry = requiredXmlSet.Entries.FindByName(item);
                  if (requiredEntry != null)
                     requiredXmlSet.Entries.Remove(requiredEntry);
               }
            }
            // Iterates over a snapshot array of the incoming entries while they are added to the
            // target set.
            foreach (ADIF_Entry importEntry in adif_XmlImportSet.Entries.ToArray())
            {
               ADIF_ImportEntry requiredEntry = requiredXmlSet.Entries.FindByName(importEntry.Name);
               if (requiredEntry != null)
               {
                  requiredXmlSet.Entries.Remove(requiredEntry);
                  requiredXmlSet.Entries.Add(importEntry);
               }
               else
               {
                  requiredXmlSet.Entries.Add(importEntry);
               }
            }
         }

         importScheme.AssemblyName = "Briritor.Extensions.APIIntegration";
         importScheme.AssemblyClass = "Briritor.Extensions.APIIntegration.GAI_ADIF_ImportHandler";
         importScheme.ImportDataRequired = false;
      }

      /// <summary>
      /// One row per API parameter. The report's value columns become the choice list for the
      /// report column. Columns 3, 4 and 12 are addressed by position and receive Mandatory, the
      /// default value as text, and the Parameter row type.
      /// </summary>
      public static AlfaDataSet CreateParameterReportDataSet(IAlfaContext aCntx, List<APIParameter> parameters, AlfaReference refReport)
      {
         AlfaReport report = aCntx.ModelSource.ReportManager.GetReport(refReport);
         // Loads the report's value data set only to read its column names for the choice list.
         AlfaDataSet dsReportValue = AlfaReportExtensions.GetReportValueDataSet(aCntx, report.Reference, 60000);
         AlfaDataSet dataSet = DataSetManager.CreateReportMappingPresentationDataSet();
         AlfaStrArray array = dsReportValue.Columns;
         AlfaDataSet dsReportColumns = aCntx.CreateStringDataSet(array, false, true, false);

         foreach (APIParameter apiParameter in parameters)
         {
            AlfaDataSetRow dataSetRow = dataSet.AddEmptyRow();
            dataSetRow.Values[GAIExportReportMappingDSColumn.ParameterName.Index].Set(apiParameter.Name);

            AlfaStrValue strValueCap = RestApiUtilityManager.GetParameterCaption(apiParameter);
            dataSetRow.Values[GAIExportReportMappingDSColumn.ParameterCaption.Index].Set(strValueCap);

            dataSetRow.Values[GAIExportReportMappingDSColumn.ParameterType.Index].Set(apiParameter.Type.ToString());
            dataSetRow.Values[3].Set(apiParameter.Mandatory);
            dataSetRow.Values[4].Set(apiParameter.StrDefaultValue);
            // The report column is explicitly made editable so each parameter can be mapped to a
            // report column.
            dataSetRow.CreateCellInfo(GAIExportReportMappingDSColumn.ReportColumn.Index, dsReportColumns).ReadOnly = false;
            dataSetRow.Values[12].Set(RowType.Parameter);
         }
         CommonUtils.CreateDummyRowReference(aCntx, dataSet, null);

         return dataSet;
      }

      /// <summary>
      /// Builds the request-body mapping tree under a single "Content" row tied to the primary
      /// report. It uses the inline schema when present, otherwise the component schema named by
      /// SchemaRef. AddReportMappingNode creates the property rows, then FillReportColumns assigns
      /// paths and choice lists.
      /// </summary>
      public static AlfaDataSet CreateExportReportMappingDataSet(APICntx APICntx, SchemaInfo schemaInfo, AlfaReference refReport, AlfaDataSet dsReports)
      {
         AlfaDataSet dataSet = DataSetManager.CreateReportMappingPresentationDataSet();
         AlfaReport report = APICntx.Cntx.ModelSource.ReportManager.GetReport(refReport);
         AlfaDataSet dsReportValue = AlfaReportExtensions.GetReportValueDataSet(APICntx.Cntx, report.Reference, 60000);
         // The Components.Schemas indexer throws when SchemaRef names a schema that does not
         // exist.
         OpenApiSchema requestContent = schemaInfo.Schema != null ? schemaInfo.Schema : APICntx.OAS.Components.Schemas[schemaInfo.SchemaRef.Id];

         AlfaStrArray array = dsReportValue.Columns;
         AlfaDataSet dsRange = APICntx.Cntx.CreateStringDataSet(array, false, true, false);

         AlfaDataSetRow rowBody = dataSet.AddEmptyRow();
         rowBody.Values[GAIExportReportMappingDSColumn.ParameterName.Index].Set("Content");
         rowBody.Values[GAIExportReportMappingDSColumn.ParameterCaption.Index].Set("Content");
         rowBody.Values[GAIExportReportMappingDSColumn.ParameterType.Index].Set(schemaInfo.Type);
         rowBody.Values[GAIExportReportMappingDSColumn.PrimaryReport.Index].Set(report.Reference.ToString());
         // Column 12 marks the row type and column 11 marks anyOf groups. Both are addressed by
         // position.
         rowBody.Values[12].Set(RowType.Property);
         AddReportMappingNode(requestContent, dataSet, rowBody, 0);
         int depth = 0;
         FillReportColumns(dataSet.Rows, dsRange, dsReports, ref depth);
         return dataSet;
      }

      /// <summary>
      /// Walks the mapping tree again after report selections change. An array row's primary report
      /// column becomes read-only. If the array row names a secondary report, that report's columns
      /// become the choice list for its secondary column and everything below it, and its primary
      /// column becomes editable again. Object rows only recurse. Every other row, arrays included,
      /// gets a fresh ReportColumn choice list.
      /// </summary>
      public static void ReFillReportColumns(IAlfaContext aCntx, AlfaDataSetRowArray rows, AlfaDataSet dsReportColumns)
      {
         if (rows == null)
         {
            dsReportColumns = null;
            return;
         }

         foreach (var row in rows)
         {
            // ParameterType must be set on every row, since the Equals calls below need a non-null
            // string.
            string dataType = row.GetString(GAIExportReportMappingDSColumn.ParameterType.Index);

            if (dataType.Equals("array"))
            {
               row.RemoveCellInfo(GAIExportReportMappingDSColumn.PrimaryReportColumn.Index);
               row.CreateCellInfo(GAIExportReportMappingDSColumn.PrimaryReportColumn.Index, dsReportColumns).ReadOnly = true;
               string secondaryRef = row.GetString(GAIExportReportMappingDSColumn.SecondaryReport.Index);
               AlfaReport secReport = null;
               if (!String.IsNullOrWhiteSpace(secondaryRef))
               {
                  secReport = aCntx.ModelSource.ReportManager.GetReport(secondaryRef);
                  AlfaStrArray array = AlfaReportExtensions.GetReportValueDataSet(aCntx, secReport.Reference, 60000).Columns;
                  // The reassigned list also applies to the rows that follow in this loop and to
                  // the recursive call below.
                  dsReportColumns = aCntx.CreateStringDataSet(array, false, true, false);
                  row.CreateCellInfo(GAIExportReportMappingDSColumn.SecondaryReportColumn.Index, dsReportColumns);
                  row.GetCellInfo(GAIExportReportMappingDSColumn.PrimaryReportColumn.Index).ReadOnly = false;
               }
               if (row.Rows != null && row.Rows.Count > 0)
               {
                  // Children inherit the array's primary report. A nested array child is pointed
                  // at the secondary report instead, or at null when none was chosen.
                  secondaryRef = row.GetString(GAIExportReportMappingDSColumn.PrimaryReport.Index);
                  foreach (AlfaDataSetRow childRow in row.Rows)
                  {
                     childRow.Values[GAIExportReportMappingDSColumn.PrimaryReport.Index].Set(secondaryRef);
                     string childDataType = childRow.GetString(GAIExportReportMappingDSColumn.ParameterType.Index);
                     if (childDataType.Equals("array"))
                     {
                        childRow.Values[GAIExportReportMappingDSColumn.PrimaryReport.Index].Set(secReport?.Reference?.ToString());
                     }
                  }
                  ReFillReportColumns(aCntx, row.Rows, dsReportColumns);
               }
            }
            // Arrays do not stop here, so they fall through and also get a ReportColumn cell
            // below.
            if (dataType.Equals("object"))
            {
               if (row.Rows != null && row.Rows.Count > 0)
               {
                  ReFillReportColumns(aCntx, row.Rows, dsReportColumns);
               }
               continue;
            }
            row.RemoveCellInfo(GAIExportReportMappingDSColumn.ReportColumn.Index);
            row.CreateCellInfo(GAIExportReportMappingDSColumn.ReportColumn.Index, dsReportColumns);
         }
      }

      /// <summary>
      /// Adds a SYSTEM export entry called name, whose export table is also name and which runs an
      /// "Export" OnProcess method. If an entry with that name already exists it returns at once,
      /// leaving the assembly fields unchanged.
      /// </summary>
      public static void GetExportScheme(ADIF_ExportScheme exportScheme, string name, string assemblyName, string assemblyClass)
      {
         foreach (ADIF_ExportEntry availableEntry in exportScheme.Items)
         {
            if (availableEntry.Name.Equals(name))
            {
               return;
            }
         }

         ADIF_ExportEntry apiIntegration = new ADIF_ExportEntry(exportScheme);
         apiIntegration.Name = name;
         apiIntegration.ExportType = ADIF_ExportType.SYSTEM;
         apiIntegration.ExportTable = name;

         AlfaMethod method = new AlfaMethod();
         method.Name = "Export";
         method.Type = "OnProcess";
         apiIntegration.Methods.Add(method);
         exportScheme.Items.Add(apiIntegration);

         exportScheme.AssemblyName = assemblyName;
         exportScheme.AssemblyClass = assemblyClass;
      }

      /// <summary>
      /// Builds an import set whose entries come from the response configuration's resources. A
      /// given resourceNames list narrows them first. Then the execution info decides which
      /// resources remain and in what order. A resource with several import entries contributes one
      /// ADIF entry for each. The set is created with oAdifImportScheme as parent but is not added
      /// to its Items here.
      /// </summary>
      public static ADIF_XmlImportSet GetImportSchemeSet(APICntx APICntx, ADIF_ImportScheme oAdifImportScheme, List<string> resourceNames)
      {
         if(oAdifImportScheme == null)
         {
            oAdifImportScheme = new ADIF_ImportScheme();
         }
         ADIF_XmlImportSet importSchemeSet = new ADIF_XmlImportSet(oAdifImportScheme);
         AlfaMethod m = new AlfaMethod();
         m.Name = "OnImportData";
         m.Type = "OnGetImportData";
         importSchemeSet.Methods.Add(m);
         List<Resource> lstResources = new List<Resource>();

         if(resourceNames == null)
         {
            lstResources = APICntx.RPXml.Resources.Resource.ToList();
         }
         else
         {
            lstResources = APICntx.RPXml.Resources.Resource.Where(r => resourceNames.Contains(r.Name)).ToList();
         }

         // The changed items of ResourceList take priority. If none changed, the export list is
         // used, and after that the GAI resource list. If all three are empty, the set is returned
         // with no entries.
         var selectedResources = APICntx.APIExecInfo.ResourceList.Where(s => s.IsChanged).Select(r => r.Name).ToList();
         // Operation ids come only from changed ResourceList items. With either fallback this list
         // is empty, so no operation filter applies.
         var selectedResourceOperations = APICntx.APIExecInfo.ResourceList.Where(s => s.IsChanged).Select(r => r.OperationId).ToList();

			if (selectedResources.Count == 0)
         {
            selectedResources = APICntx.APIExecInfo.ExportResourceList.Select(r => r.Name).ToList();
         }

			if (selectedResources.Count == 0)
			{
				selectedResources = APICntx.APIExecInfo.GAIResourceList.Select(r => r.Name).ToList();
			}

			if (selectedResources.Count == 0)
         {
            return importSchemeSet;
         }
         lstResources.RemoveAll(r => !selectedResources.Contains(r.Name));
         if(selectedResourceOperations.Count > 0)
         {
            lstResources.RemoveAll(r => !selectedResourceOperations.Contains(r.OperationId));
         }
         // Orders resources by their position in the selected list. E.g. selected
         // ["Orders","Items"] puts Items entries after Orders entries, whatever their order in the
         // configuration.
         lstResources = lstResources.OrderBy(d => selectedResources.IndexOf(d.Name)).ToList();

			foreach (var res in lstResources)
         {
            // Key properties are collected once per resource and put in front of each entry's own
            // attributes.
            ADIF_AttributeArray attributesArr = new ADIF_AttributeArray();
            if(res.KeyProperties != null)
            {
               foreach (var keyProperty in res.KeyProperties.Property)
               {
                  ADIF_Attribute attribute = new ADIF_Attribute();
                  attribute.Column = keyProperty.Name;
                  attribute.DBColumn = keyProperty.Name;
                  attributesArr.Add(attribute);
               }
            }          

            foreach (var importEntryDetail in res.ImportEntry)
            {
               ADIF_ImportEntry importEntry = new ADIF_ImportEntry(oAdifImportScheme);
               importEntry.Name = importEntryDetail.Name;
               importEntry.ImportTable = importEntryDetail.Name;
               // Staging table name derived from the entry name, e.g. "Orders" gives "TMP_Orders".
               importEntry.TempDBTable = "TMP_" + importEntryDetail.Name;
               importEntry.Attributes.AddRange(attributesArr);
               foreach (var prop in importEntryDetail.Property)
               {
                  ADIF_Attribute attribute = new ADIF_Attribute();
                  attribute.Column = prop.Name;
                  attribute.DBColumn = prop.Name;
                  // Type and size come from GetAlfaPropertyInfo: the schema definition first, then
                  // any explicit DataType or Size on the property.
                  var propInfo = GetAlfaPropertyInfo(APICntx.OAS, prop);
                  attribute.DataType = propInfo.ADIFDataType;
                  attribute.Size = propInfo.Size;
                  importEntry.Attributes.Add(attribute);

               }
               importSchemeSet.Entries.Add(importEntry);
            }
         }
         return importSchemeSet;
      }

		/// <summary>
		/// Builds an import set for a single exported resource named resourceName. The resource is
		/// matched by name and operation id against the export list entry of that name. It returns
		/// an empty set only when the export list is empty.
		/// </summary>
		public static ADIF_XmlImportSet GetResponseImportSchemeSet(APICntx APICntx, ADIF_ImportScheme oAdifImportScheme, string resourceName)
		{
			if (oAdifImportScheme == null)
			{
				oAdifImportScheme = new ADIF_ImportScheme();
			}
			ADIF_XmlImportSet importSchemeSet = new ADIF_XmlImportSet(oAdifImportScheme);
			AlfaMethod m = new AlfaMethod();
			m.Name = "OnImportData";
			m.Type = "OnGetImportData";
			importSchemeSet.Methods.Add(m);

			var exResource = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(s => s.Name.Equals(resourceName));

			// The names are only used to test whether the export list is empty.
			var selectedResources = APICntx.APIExecInfo.ExportResourceList.Select(r => r.Name).ToList();

			if (selectedResources.Count == 0)
			{
				return importSchemeSet;
			}
			// The resource must exist in both the export list and the response configuration with
			// the same name and operation id, because exResource and selRes are used without null
			// checks.
			Resource selRes = APICntx.RPXml.Resources.Resource.FirstOrDefault(r => r.Name.Equals(exResource.Name) && r.OperationId.Equals(exResource.OperationId));
			ADIF_AttributeArray attributesArr = new ADIF_AttributeArray();
			if (selRes.KeyProperties != null)
			{
				foreach (var keyProperty in selRes.KeyProperties.Property)
				{
					ADIF_Attribute attribute = new ADIF_Attribute();
					attribute.Column = keyProperty.Name;
					attribute.DBColumn = keyProperty.Name;
					attributesArr.Add(attribute);
				}
			}

			foreach (var importEntryDetail in selRes.ImportEntry)
			{
				ADIF_ImportEntry importEntry = new ADIF_ImportEntry(oAdifImportScheme);
				importEntry.Name = importEntryDetail.Name;
				importEntry.ImportTable = importEntryDetail.Name;
				importEntry.TempDBTable = "TMP_" + importEntryDetail.Name;
				importEntry.Attributes.AddRange(attributesArr);
				foreach (var prop in importEntryDetail.Property)
				{
					ADIF_Attribute attribute = new ADIF_Attribute();
					attribute.Column = prop.Name;
					attribute.DBColumn = prop.Name;
					var propInfo = GetAlfaPropertyInfo(APICntx.OAS, prop);
					attribute.DataType = propInfo.ADIFDataType;
					attribute.Size = propInfo.Size;
					importEntry.Attributes.Add(attribute);

				}
				importSchemeSet.Entries.Add(importEntry);
			}
			return importSchemeSet;
		}

		/// <summary>
		/// Works out column type and size for a mapped property. A Definition of the form
		/// "Schema.Property" reads that schema property's maxLength and type. An explicit DataType
		/// or Size on the property then overrides these. E.g. "Order.code" with maxLength 20 gives
		/// Size 20, and Size "50" changes it to 50.
		/// </summary>
		public static BriritorPropertyInfo GetAlfaPropertyInfo(OpenApiDocument OAS, Property property)
      {
         BriritorPropertyInfo propInfo = new BriritorPropertyInfo();

         if (!string.IsNullOrWhiteSpace(property.Definition))
         {
            string[] items = property.Definition.Split('.');
            // Definitions with any other number of dots, e.g. "a.b.c", are ignored. Both
            // dictionary lookups throw when the schema or property is missing.
            if (items.Count() == 2)
            {
               var max = OAS.Components.Schemas[items[0]].Properties[items[1]].MaxLength;
               if (max.HasValue)
                  propInfo.Size = max.Value;

               var type = OAS.Components.Schemas[items[0]].Properties[items[1]].Type;
               propInfo.DataType = RestApiUtilityManager.GetAlfaValueType(type);
               propInfo.ADIFDataType = RestApiUtilityManager.GetAlfaADIFValueType(type);
            }
         }
         if (!string.IsNullOrWhiteSpace(property.DataType))
         {
            ADIF_DataType dataType = property.DataType.ToEnum<ADIF_DataType>();
            propInfo.ADIFDataType = dataType;
         }
         if (!string.IsNullOrWhiteSpace(property.Size))
         {
            // int.Parse throws on a Size that is not an integer.
            propInfo.Size = int.Parse(property.Size);
         }
         return propInfo;
      }

      /// <summary>
      /// Writes paged response data as JSON. It does nothing when there are no tables. With a file
      /// number, the number goes into the name and the file is written fresh. Without one, an
      /// existing non-empty file is read and the new data merged into it, so repeated calls
      /// accumulate pages in one file.
      /// </summary>
      public static void SaveFile(APIResponseInfo responseInfo, string fileName, int fileCount = -1)
      {
         Root nextRoot = null;

         if (responseInfo.Data.Tables.Count == 0)
            return;

         if (fileCount > -1)
         {
            string dir = Path.GetDirectoryName(fileName);
            string name = Path.GetFileName(fileName);
            // Joins the dot-separated parts with ".{n}.", so "out.json" with 2 becomes
            // "out.2.json", "a.b.json" becomes "a.2.b.2.json", and a name with no dot stays the
            // same.
            name = String.Join($".{fileCount}.", name.Split('.'));
            fileName = Path.Combine(dir, name);
         }
         else
         {
            if (File.Exists(fileName))
            {
               string json = File.ReadAllText(fileName);
               if (!string.IsNullOrWhiteSpace(json))
               {
                  nextRoot = JsonUtils.DeserializeObject<Root>(json, false);
               }
            }
         }

         var pagingResData = responseInfo.Data;

         if (nextRoot != null)
         {
            foreach (DataTable srcTable in pagingResData.Tables)
            {
               bool found = false;
               foreach (DataTable destTable in nextRoot.Data.Tables)
               {
                  if (destTable.TableName.Equals(srcTable.TableName))
                  {
                     foreach (DataRow srcRow in srcTable.Rows)
                     {
                        // Rows are copied by value array, so values line up by column position
                        // with the existing table.
                        destTable.Rows.Add(srcRow.ItemArray);
                     }
                     found = true;
                     break;
                  }
               }
               if (!found)
               {
                  // Copy is needed because a DataTable can belong to only one DataSet.
                  DataTable dt = srcTable.Copy();
                  nextRoot.Data.Tables.Add(dt);
               }
            }

            JsonHelper.SerializeObjectToJSONAndSave(new Root() { Data = nextRoot.Data }, fileName);
         }
         else
         {
            JsonHelper.SerializeObjectToJSONAndSave(new Root() { Data = pagingResData }, fileName);
         }
      }
      /// <summary>
      /// Turns a Json.NET token path into a wildcard JSONPath: it prefixes "$." and replaces each
      /// numeric index with "[*]". E.g. "items[0].tags[3]" becomes "$.items[*].tags[*]". Returns
      /// null for blank input.
      /// </summary>
      public static string GeneratePathValue(string input)
      {
         if (string.IsNullOrWhiteSpace(input))
            return null;
         input = "$." + input;
         var pattern = @"(?<start>\[)([0-9]+)(?<end>\])";

         foreach (Match match in Regex.Matches(input, pattern))
         {
            // In .NET, unnamed groups are numbered before named ones, so group 1 is the digits.
            Console.WriteLine(match.Groups[1].Value);
            // An index too large for int fails TryParse and stays as written. Replace swaps every
            // occurrence of the matched text, so a repeated index is handled on its first match.
            if (int.TryParse(match.Groups[1].Value, out var n))
            {
               input = input.Replace(match.Value, "[*]");
            }
         }
         return input;
      }

      /// <summary>
      /// Returns null when the reader result is acceptable. A version below OpenAPI 3.0 is
      /// critical. Otherwise only the first error decides the severity: critical when its message
      /// contains "Duplicate", resolvable otherwise. The full error list is kept in Trace as JSON.
      /// </summary>
      public static GenErrorMsg ValidateOpenAPIDocument(OpenApiDiagnostic result)
      {
         var retMessage = new GenErrorMsg();
         if (result.SpecificationVersion < Microsoft.OpenApi.OpenApiSpecVersion.OpenApi3_0)
         {
            retMessage.ErrorType = GenErrorType.Critical;
            retMessage.Msg = APIIntegrationErrorMsg.InvalidVersion.Tr();
            return retMessage;
         }

         if (result.Errors.Count() > 0)
         {
            if (result.Errors[0].Message.Contains("Duplicate"))
               retMessage.ErrorType = GenErrorType.Critical;
            else
               retMessage.ErrorType = GenErrorType.Resolveable;
            retMessage.Msg = "Errors: " + result.Errors[0].Message;
            retMessage.Trace = JsonHelper.SerializeObject(result.Errors);
            return retMessage;
         }
         return null;
      }

      /// <summary>
      /// Resolves stored names to model references after deserialization. The database connection
      /// reference is cleared first, so an unknown name leaves it empty, and in that case the
      /// method returns before any report names are resolved. A report name that cannot be found
      /// sets its reference to null.
      /// </summary>
      public static void UpdateReferenceFromName(IAlfaContext aCntx, GAIExecInfo gaiExecInfo)
      {
         if (!String.IsNullOrWhiteSpace(gaiExecInfo.DatabaseConnection))
         {
            gaiExecInfo.DBConReference = AlfaReference.Empty;
            var dbCon = DBQuery.GetDBConnection(aCntx, gaiExecInfo.DatabaseConnection);
            if (dbCon == null)
               return;
            gaiExecInfo.DBConReference = dbCon.Reference;
         }

         // The GAI and export resource lists hold the same report mapping shape, so both resolve
         // the main report name and each content mapping's primary and secondary report names.
         gaiExecInfo.APIExecInfo?.GAIResourceList?.ForEach(r =>
         {
            if (!String.IsNullOrWhiteSpace(r.ReportMappingInputData?.ReportName))
            {
               r.ReportMappingInputData.Report = aCntx.ModelSource.ReportManager.GetReport(r.ReportMappingInputData.ReportName)?.Reference;
            }
            r.ReportMappingInputData?.ContentMapping?.ForEach(c =>
            {
               if (!String.IsNullOrWhiteSpace(c.PrimaryReportName))
               {
                  c.PrimaryReport = aCntx.ModelSource.ReportManager.GetReport(c.PrimaryReportName)?.Reference;
               }
               if (!String.IsNullOrWhiteSpace(c.SecondaryReportName))
               {
                  c.SecondaryReport = aCntx.ModelSource.ReportManager.GetReport(c.SecondaryReportName)?.Reference;
               }
            });
         });

         gaiExecInfo.APIExecInfo?.ExportResourceList?.ForEach(r =>
         {
            if (!String.IsNullOrWhiteSpace(r.ReportMappingInputData?.ReportName))
            {
               r.ReportMappingInputData.Report = aCntx.ModelSource.ReportManager.GetReport(r.ReportMappingInputData.ReportName)?.Reference;
            }
            r.ReportMappingInputData?.ContentMapping?.ForEach(c =>
            {
               if (!String.IsNullOrWhiteSpace(c.PrimaryReportName))
               {
                  c.PrimaryReport = aCntx.ModelSource.ReportManager.GetReport(c.PrimaryReportName)?.Reference;
               }
               if (!String.IsNullOrWhiteSpace(c.SecondaryReportName))
               {
                  c.SecondaryReport = aCntx.ModelSource.ReportManager.GetReport(c.SecondaryReportName)?.Reference;
               }
            });
         });

         // Plain resources carry only a complex-input report.
         gaiExecInfo.APIExecInfo?.ResourceList?.ForEach(r =>
         {
            if (!String.IsNullOrWhiteSpace(r.ComplexInputData?.ReportName))
            {
               r.ComplexInputData.Report = aCntx.ModelSource.ReportManager.GetReport(r.ComplexInputData.ReportName)?.Reference;
            }
         });
      }

      /// <summary>
      /// Reverse of UpdateReferenceFromName: fills each report name from its reference, and a
      /// reference that no longer resolves yields a null name. The database connection name is not
      /// updated here.
      /// </summary>
      public static void UpdateNameFromReference(IAlfaContext aCntx, GAIExecInfo gaiExecInfo)
      {
         gaiExecInfo.APIExecInfo?.GAIResourceList?.ForEach(r =>
         {
            if (!AlfaReference.IsNullOrEmpty(r.ReportMappingInputData?.Report))
            {
               r.ReportMappingInputData.ReportName = aCntx.ModelSource.ReportManager.GetReport(r.ReportMappingInputData.Report)?.Name;
            }
            r.ReportMappingInputData?.ContentMapping?.ForEach(c =>
            {
               if (!AlfaReference.IsNullOrEmpty(c.PrimaryReport))
               {
                  c.PrimaryReportName = aCntx.ModelSource.ReportManager.GetReport(c.PrimaryReport)?.Name;
               }
               if (!AlfaReference.IsNullOrEmpty(c.SecondaryReport))
               {
                  c.SecondaryReportName = aCntx.ModelSource.ReportManager.GetReport(c.SecondaryReport)?.Name;
               }
            });
         });

         gaiExecInfo.APIExecInfo?.ExportResourceList?.ForEach(r =>
         {
            if (!AlfaReference.IsNullOrEmpty(r.ReportMappingInputData?.Report))
            {
               r.ReportMappingInputData.ReportName = aCntx.ModelSource.ReportManager.GetReport(r.ReportMappingInputData.Report)?.Name;
            }
            r.ReportMappingInputData?.ContentMapping?.ForEach(c =>
            {
               if (!AlfaReference.IsNullOrEmpty(c.PrimaryReport))
               {
                  c.PrimaryReportName = aCntx.ModelSource.ReportManager.GetReport(c.PrimaryReport)?.Name;
               }
               if (!AlfaReference.IsNullOrEmpty(c.SecondaryReport))
               {
                  c.SecondaryReportName = aCntx.ModelSource.ReportManager.GetReport(c.SecondaryReport)?.Name;
               }
            });
         });

         gaiExecInfo.APIExecInfo?.ResourceList?.ForEach(r =>
         {
            if (!AlfaReference.IsNullOrEmpty(r.ComplexInputData?.Report))
            {
               r.ComplexInputData.ReportName = aCntx.ModelSource.ReportManager.GetReport(r.ComplexInputData.Report)?.Name;
            }
         });
      }

      /// <summary>
      /// Adds one row per property of schema under row, or at top level when row is null, and
      /// recurses into nested structures. Properties come from allOf parts (and their items), the
      /// schema's own properties, the items schema at the first array level only, and referenced
      /// anyOf items. The dictionary rejects duplicates, so the same property name from two sources
      /// throws ArgumentException.
      /// </summary>
      private static void AddReportMappingNode(OpenApiSchema schema, AlfaDataSet dsParam, AlfaDataSetRow row, int arrayLevel = 0)
      {
         Dictionary<string, OpenApiSchema> dicProperties = new Dictionary<string, OpenApiSchema>();
         List<string> lstRequired = new List<string>();
         if(schema.AllOf != null)
         {
            foreach (OpenApiSchema sc1 in schema.AllOf)
            {
               foreach (var s in sc1.Properties.Keys)
               {
                  dicProperties.Add(s, sc1.Properties[s]);
                  if (sc1.Required.Contains(s))
                  {
                     lstRequired.Add(s);
                  }
               }
               if (sc1.Items != null && sc1.Items.Properties != null)
               {
                  foreach (var s in sc1.Items.Properties.Keys)
                  {
                     dicProperties.Add(s, sc1.Items.Properties[s]);
                     if (sc1.Items.Required.Contains(s))
                     {
                        lstRequired.Add(s);
                     }
                  }
               }
            }
         }

         if (schema.Properties != null)
         {
            foreach (var s in schema.Properties.Keys)
            {
               dicProperties.Add(s, schema.Properties[s]);
               if (schema.Required.Contains(s))
               {
                  lstRequired.Add(s);
               }
            }
         }

         // arrayLevel counts arrays on the way down. Directly under a top-level array the item
         // properties are listed, but one array deeper, e.g. an array inside an array item, they
         // are skipped. Any anyOf under items is still processed.
         if (schema.Items != null)
         {
            arrayLevel++;
            if(arrayLevel <= 1)
            {
               foreach (var s in schema.Items.Properties.Keys)
               {
                  dicProperties.Add(s, schema.Items.Properties[s]);
                  if (schema.Items.Required.Contains(s))
                  {
                     lstRequired.Add(s);
                  }
               }
            }

            if (schema.Items.AnyOf != null)
            {
               // Column 11 flags the row as an anyOf group. FillReportColumns later gives the
               // children of flagged rows their paths directly.
               row.Values[11].Set("AnyOf");

               foreach (var s in schema.Items.AnyOf)
               {
                  // Each anyOf item must be a referenced schema; its reference id becomes the
                  // property name.
                  dicProperties.Add(s.Reference.Id, s);
                  if (s.Required.Contains(s.Reference.Id))
                  {
                     lstRequired.Add(s.Reference.Id);
                  }
               }
            }
         }

         foreach (var p in dicProperties.Keys)
         {
            var propSchema = dicProperties[p];
            APIParameter apiPmtr = RestApiUtilityManager.ConvertToAlfaParameter(p, propSchema, lstRequired);
            // Without a parent row the properties become top-level rows of the data set.
            AlfaDataSetRow childRow = row == null ? dsParam.AddEmptyRow() : row.CreateSubRow();
            AlfaStrValue strValueCap = RestApiUtilityManager.GetAlfaPropertyCaption(apiPmtr.Name, apiPmtr.Caption);

            childRow.Values[GAIExportReportMappingDSColumn.ParameterName.Index].Set(p);
            childRow.Values[GAIExportReportMappingDSColumn.ParameterCaption.Index].Set(strValueCap);
            childRow.Values[12].Set(RowType.Property);

            // A property with allOf or anyOf gets those parts added under its own row, in addition
            // to the expansion by type below.
            if (propSchema.AllOf != null)
            {
               foreach (var s1 in propSchema.AllOf)
               {
                  AddReportMappingNode(s1, dsParam, childRow, arrayLevel);
               }
            }

            if (propSchema.AnyOf != null)
            {
               foreach (var s1 in propSchema.AnyOf)
               {
                  AddReportMappingNode(s1, dsParam, childRow, arrayLevel);
               }
            }


            switch (propSchema.Type)
            {
               case "object":
                  childRow.Values[GAIExportReportMappingDSColumn.ParameterType.Index].Set(propSchema.Type);
                  AddReportMappingNode(propSchema, dsParam, childRow, arrayLevel);
                  break;
               case "array":
                  childRow.Values[GAIExportReportMappingDSColumn.ParameterType.Index].Set(propSchema.Type);
                  AddReportMappingNode(propSchema, dsParam, childRow, arrayLevel);
                  break;
               default:
                  // Only scalar properties get a type from the converted parameter and a default
                  // and mandatory value. Object and array rows record the schema type and recurse.
                  childRow.Values[GAIExportReportMappingDSColumn.ParameterType.Index].Set(apiPmtr.Type);
                  childRow.Values[4].Set(apiPmtr.StrDefaultValue);
                  childRow.Values[3].Set(apiPmtr.Mandatory);
                  break;
            }
         }
      }

      /// <summary>
      /// Gives every row a JSONPath built from its parent's path and attaches the report-column
      /// choice lists. Objects add ".name", arrays add ".name[*]", and leaves add ".name". The
      /// "Content" root contributes no name, so an array body yields "$[*]" and its leaf "id"
      /// yields "$[*].id". A path already stored on a row is never overwritten.
      /// </summary>
      private static void FillReportColumns(AlfaDataSetRowArray rows, AlfaDataSet dsRange, AlfaDataSet dsReports, ref int depth)
      {
         if (rows == null)
         {
            return;
         }
         depth++;
         foreach (var row in rows)
         {
            string path = "$";
            string dataType = row.GetString(GAIExportReportMappingDSColumn.ParameterType.Index);
            string paramName = row.GetString(GAIExportReportMappingDSColumn.ParameterName.Index);
            if (paramName.Equals("Content"))
               paramName = null;
            else if(paramName.Contains('.'))
            {
               paramName = "['" + paramName + "']";
            }
            if (dataType.Equals("object"))
            {
               if (row.Parent == null)
               {
                  if(paramName != null)
						   path += "." + paramName;
               }
               else
               {
                  path = row.Parent.GetString(GAIExportReportMappingDSColumn.Path.Index) + "." + paramName;
               }
            }
            else if (dataType.Equals("array"))
            {
               if (row.Parent == null)
               {
                     if (paramName != null)
                        path += "." + paramName;
                     path += "[*]";
               }
               else
               {
                  path = row.Parent.GetString(GAIExportReportMappingDSColumn.Path.Index) + "." + paramName + "[*]";
               }
               // Array rows get the primary report column as read-only and a report choice for the
               // secondary report. They get a report column only when they have no child rows.
               row.CreateCellInfo(GAIExportReportMappingDSColumn.PrimaryReportColumn.Index, dsRange).ReadOnly = true;
               if (row.Rows == null)
               {
                  row.CreateCellInfo(GAIExportReportMappingDSColumn.ReportColumn.Index, dsRange);
               }
               row.CreateCellInfo(GAIExportReportMappingDSColumn.SecondaryReport.Index, dsReports).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
            }
            else
            {
               row.CreateCellInfo(GAIExportReportMappingDSColumn.ReportColumn.Index, dsRange).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
               if (row.Parent == null)
               {
                  path += "." + paramName;
               }
               else
               {
                  path = row.Parent.GetString(GAIExportReportMappingDSColumn.Path.Index) + "." + paramName;
               }
            }

            // Keeping existing paths lets the anyOf block below set child paths before the
            // recursion reaches those rows.
            if (string.IsNullOrWhiteSpace(row.GetString(GAIExportReportMappingDSColumn.Path.Index)))
            {
               row.Values[GAIExportReportMappingDSColumn.Path.Index].Set(path);
            }

            if (row.Rows != null && row.Rows.Count > 0)
            {
               string primaryRef = row.GetString(GAIExportReportMappingDSColumn.PrimaryReport.Index);
               // Children inherit the parent's primary report before they are processed.
               foreach (var r1 in row.Rows)
               {
                  r1.Values[GAIExportReportMappingDSColumn.PrimaryReport.Index].Set(primaryRef);
               }
               // For anyOf groups, children that have their own rows get parent path plus their
               // name, and their children get one more level. The recursive call then keeps these
               // paths.
               if(!string.IsNullOrWhiteSpace(row.GetString(11)))
               {
                  if (row.Rows != null)
                  {
                     foreach (var r1 in row.Rows)
                     {
                        if (r1.Rows != null)
                        {
                           path = row.GetString(GAIExportReportMappingDSColumn.Path.Index);
                           paramName = r1.GetString(GAIExportReportMappingDSColumn.ParameterName.Index);
                           path = path + "." + paramName;
                           r1.Values[GAIExportReportMappingDSColumn.Path.Index].Set(path);

                           if (r1.Rows != null)
                           {
                              foreach (var r2 in r1.Rows)
                              {
                                 paramName = r2.GetString(GAIExportReportMappingDSColumn.ParameterName.Index);
                                 path = r1.GetString(GAIExportReportMappingDSColumn.Path.Index);
                                 path = path + "." + paramName;
                                 r2.Values[GAIExportReportMappingDSColumn.Path.Index].Set(path);
                              }
                           }
                        }
                     }
                  }
               }
               FillReportColumns(row.Rows, dsRange, dsReports, ref depth);
            }
         }
      }

      /// <summary>
      /// Converts the sample JSON into the mapping tree, attaching each token to a row found by its
      /// Json.NET path. Leaf properties get a mapping path, type and property name. Structural
      /// properties stay read-only. Objects attach their properties under the row of their own
      /// path, or of the enclosing array. flag marks that an outer array has been expanded. Any
      /// array met inside it becomes a single Text row instead of being expanded.
      /// </summary>
      private static void JsonToRows(AlfaDataSet dsResource, AlfaDataSetRow childRow, JToken token, List<string> propertyNames, string flag)
      {
         if (token == null)
            return;

         if (token is JValue)
         {
            // A bare value inside an array gets its own sub-row under the array's row.
            // ReplaceLastOccurrence is applied with "*" and "0" to the wildcard path.
            if (token.Parent != null && token.Parent.Type == JTokenType.Array)
            {
               var p = dsResource.FindRowInTree("FieldPath", token.Parent.Path).CreateSubRow();
               var mappingPath = GeneratePathValue(token.Path);
               mappingPath = mappingPath.ReplaceLastOccurrence("*", "0");
               p.Values[dsResource.GetColIndex("MappingPath")].Set(mappingPath);
               p.Values[dsResource.GetColIndex("FieldName")].Set(token.Path);
               ADIF_DataType dataType = JSONUtils.GetADIFDataType(token.Type);
               p.Values[dsResource.GetColIndex("DataType")].Set(dataType.ToString());

               p.Values[dsResource.GetColIndex("PropertyName")].Set(token.Path);

               return;
            }
         }
         else if (token is JProperty)
         {
            JProperty jProperty = (JProperty)token;
            childRow.Values[dsResource.GetColIndex("FieldPath")].Set(jProperty.Path);
            // Only leaf properties get mapping data. Object and array properties get just a name
            // and read-only mapping cells.
            if (jProperty.Value is JValue)
            {
               string mappingPath = GeneratePathValue(jProperty.Path);
               childRow.Values[dsResource.GetColIndex("MappingPath")].Set(mappingPath);
               childRow.Values[dsResource.GetColIndex("FieldName")].Set(jProperty.Name);

               ADIF_DataType dataType = JSONUtils.GetADIFDataType(((JValue)jProperty.Value).Type);
               childRow.Values[dsResource.GetColIndex("DataType")].Set(dataType.ToString());

               string trimmedName = jProperty.Name;
               // A repeated leaf name is replaced with a name built from its path by GetTableName,
               // whose last step turns the remaining dots into underscores.
               if (propertyNames.Contains(trimmedName))
               {
                  trimmedName = GetTableName(jProperty.Path);
               }
               else
               {
                  propertyNames.Add(trimmedName);
               }
               childRow.Values[dsResource.GetColIndex("PropertyName")].Set(trimmedName);
               return;
            }
            childRow.Values[dsResource.GetColIndex("FieldName")].Set(jProperty.Name);
            DisableNonProperitiesCellInfo(dsResource, childRow);
         }
         else if (token is JObject)
         {
            JObject jObject = (JObject)token;

            var prow = dsResource.FindRowInTree("FieldPath", jObject.Path);
            // An object that is an array element has no row of its own, so its properties go under
            // the array's row.
            if (token.Parent != null && token.Parent.Type == JTokenType.Array)
            {
               prow = dsResource.FindRowInTree("FieldPath", token.Parent.Path);
            }

            foreach (JProperty e in jObject.Properties())
            {
               AlfaDataSetRow nextRow = null;
               AlfaDataSetRow nextRow1 = null;
               if (e != null)
               {
                  // Each property gets a fresh sub-row that its own recursive call fills.
                  nextRow = prow.CreateSubRow();

               }
               JsonToRows(dsResource, nextRow, e, propertyNames, flag);
               if (e.Value is JProperty)
               {
                  nextRow1 = prow.CreateSubRow();

               }
               // The value is walked without a prepared row. Objects and arrays find their parent
               // row through the path lookup.
               JsonToRows(dsResource, nextRow1, e.Value, propertyNames, flag);

            }
         }
         else if (token is JArray)
         {
            if(flag != null)
            {
               // Inside an already expanded array, a nested array is turned into one editable Text
               // field on its existing row and is not descended into.
               if(dsResource.Rows != null && dsResource.Rows[0].Rows != null)
               {
                  JArray jParray = (JArray)token;
                  AlfaDataSetRow pRow = dsResource.FindRowInTree("FieldPath", jParray.Path);
                  pRow.Values[dsResource.GetColIndex("FieldPath")].Set(token.Path);
                  pRow.Values[dsResource.GetColIndex("DataType")].Set(ADIF_DataType.Text.ToString());
                  var mappingPath = GeneratePathValue(token.Path);
                  pRow.Values[dsResource.GetColIndex("MappingPath")].Set(mappingPath);
                  pRow.Values[dsResource.GetColIndex("PropertyName")].Set(pRow.GetString(dsResource.GetColIndex("FieldName"), false));

                  EnableEditableProperitiesCellInfo(dsResource, pRow);
                  return;
               }
            }
            else
            {
               // The first array on this branch is expanded, and the flag passed down makes deeper
               // arrays use the branch above.
               flag = "1";
            }
            JArray jArray = (JArray)token;
            var row = dsResource.FindRowInTree("FieldPath", jArray.Path);

            if (row == null && token.Parent != null && token.Parent.Type == JTokenType.Array)
            {
               childRow.Values[dsResource.GetColIndex("FieldPath")].Set(token.Path);
               childRow.Values[dsResource.GetColIndex("FieldName")].Set(token.Path);
               DisableNonProperitiesCellInfo(dsResource, childRow);
            }

            for (int i = 0; i < jArray.Count; i++)
            {

               AlfaDataSetRow theValue = null;
               // Only property and array elements get a prepared sub-row. Object and value
               // elements attach themselves through the path lookup.
               if (jArray[i] is JProperty || jArray[i] is JArray)
               {
                  theValue = row.CreateSubRow();
               }
               JsonToRows(dsResource, theValue, jArray[i], propertyNames, flag);
            }
         }
      }

      /// <summary>
      /// Makes the mapping cells of a structural row read-only, leaving only leaves and collapsed
      /// arrays editable.
      /// </summary>
      private static void DisableNonProperitiesCellInfo(AlfaDataSet ds, AlfaDataSetRow row)
      {
         row.CreateCellInfo(ds.GetColIndex("MappingPath")).ReadOnly = true;
         row.CreateCellInfo(ds.GetColIndex("PropertyName")).ReadOnly = true;
         row.CreateCellInfo(ds.GetColIndex("DataType")).ReadOnly = true;
         row.CreateCellInfo(ds.GetColIndex("Include")).ReadOnly = true;
      }

      /// <summary>
      /// Re-opens the mapping cells for a nested array collapsed to text. DataType is not reopened
      /// here.
      /// </summary>
      private static void EnableEditableProperitiesCellInfo(AlfaDataSet ds, AlfaDataSetRow row)
      {
         row.CreateCellInfo(ds.GetColIndex("MappingPath")).ReadOnly = false;
         row.CreateCellInfo(ds.GetColIndex("PropertyName")).ReadOnly = false;
         row.CreateCellInfo(ds.GetColIndex("Include")).ReadOnly = false;
      }
      /// <summary>
      /// Adds one row per schema property under row. Scalar properties get one boolean row for each
      /// extension in extensions, keyed "key|property", e.g. "Schema|pageSize", and preset from the
      /// property's own extension value. Object and array properties get only their name row,
      /// without recursion. The Element, Value, KeyType and Key columns are addressed through the
      /// static indexes.
      /// </summary>
      private static void AddPayLoadSchemaProperties(OpenApiSchema schema, AlfaDataSetRow row, string key, List<string> extensions)
      {
         foreach (var key1 in schema.Properties.Keys)
         {
            AlfaDataSetRow childRow = row.CreateSubRow();
            childRow.Values[elementIndex].Set(key1);
            childRow.CreateCellInfo(valueIndx, true);
            var p = schema.Properties[key1];

            switch (p.Type)
            {
               case "string":
               case "integer":
               case "boolean":
               case "number":
                  string key2 = key + "|" + key1;

                  foreach (var ex in extensions)
                  {
                     AlfaDataSetRow extRow = childRow.CreateSubRow();
                     extRow.Values[elementIndex].Set(ex).TranslatedDatum = ExtensionProperties.GetCaption(ex);
                     extRow.CreateCellInfo(valueIndx, dsBool);
                     extRow.Values[keyTypeIndex].Set(CustomPropertyType.SchemaParameter);
                     extRow.Values[keyIndex].Set(key2);
                     if (p.Extensions.TryGetValue(ex, out var extVal))
                     {
                        // Extension values must be OpenApiString, otherwise the cast throws.
                        var strValue = ((OpenApiString)extVal).Value.ToString();
                        extRow.Values[valueIndx].Set(strValue);
                     }
                  }

                  break;
               case "object":
                  break;
               case "array":
                  break;
            }
         }
         key = null;
      }

      /// <summary>
      /// Adds an x-caption row keyed "key|property" under each scalar property of the schema.
      /// Object and array properties get only their name row.
      /// </summary>
      private static void AddSchemaProperties(OpenApiSchema schema, AlfaDataSet dsParam, AlfaDataSetRow row, string key)
      {
         foreach (var key1 in schema.Properties.Keys)
         {
            AlfaDataSetRow childRow = row.CreateSubRow();
            childRow.Values[elementIndex].Set(key1);
            childRow.CreateCellInfo(valueIndx, true);
            string type = schema.Properties[key1].Type;

            switch (type)
            {
               case "string":
               case "integer":
               case "boolean":
               case "number":
                  string key2 = key + "|" + key1;
                  AlfaDataSetRow dRow = childRow.CreateSubRow();
                  dRow.Values[elementIndex].Set("x-caption");
                  dRow.Values[keyTypeIndex].Set(CustomPropertyType.SchemaParameter);
                  dRow.Values[keyIndex].Set(key2);
                  break;
               case "object":
                  break;
               case "array":
                  break;
            }
         }
         key = null;
      }

      /// <summary>
      /// Writes the key and key type onto each property row itself. For scalar types each extension
      /// in turn overwrites that row's Element and value, so the row ends with the last extension's
      /// name and the last value found.
      /// </summary>
      private static void AddPayLoadSchemaProperties1(OpenApiSchema schema, AlfaDataSetRow row, string key, List<string> extensions)
      {
         foreach (var key1 in schema.Properties.Keys)
         {
            AlfaDataSetRow childRow = row.CreateSubRow();
            childRow.Values[elementIndex].Set(key1);
            childRow.CreateCellInfo(valueIndx, true);
            string key2 = key + "|" + key1;
            childRow.Values[keyTypeIndex].Set(CustomPropertyType.SchemaParameter);
            childRow.Values[keyIndex].Set(key2);
            var p = schema.Properties[key1];

            switch (p.Type)
            {
               case "string":
               case "integer":
               case "boolean":
               case "number":
                  foreach (var ex in extensions)
                  {
                     childRow.Values[elementIndex].Set(ex);
                     childRow.CreateCellInfo(valueIndx, dsBool);
                     if (p.Extensions.TryGetValue(ex, out var extVal))
                     {
                        var strValue = ((OpenApiString)extVal).Value.ToString();
                        childRow.Values[valueIndx].Set(strValue);
                     }
                  }
                  break;
               case "object":
                  break;
               case "array":
                  break;
            }
         }
         key = null;
      }

      /// <summary>
      /// Writes the token's key into column 1 of the row.
      /// </summary>
      private static void GetChild(AlfaDataSetRow row, KeyValuePair<string, JToken> token)
      {
         row.Values[1].Set(token.Key);
      }

      /// <summary>
      /// Builds the response-to-class mapping grid. It takes the first resource with the selected
      /// operation id and its first import entry, and adds one row per property with the class's
      /// primitive properties as choices. Returns an empty grid when no resource matches.
      /// </summary>
      public static AlfaDataSet GetResponseMappingDataSet(APICntx APICntx, ResMapData data)
      {
         string className = data.SelectedClass;
         string operationId = data.SelectedOperation;
         AlfaPropertyArray rightAttributesArray = AlfaClassUtils.GetAlfaPrimitiveProperties(APICntx.Cntx, className);
         AlfaDataSet dsRet = DataSetManager.CreateResponseMapPresentationDataSet();

         Resource res = APICntx.RPXml.Resources.Resource.FirstOrDefault(r => r.OperationId.Equals(operationId));
         if (res == null)
            return dsRet;
         ImportEntry entry = res.ImportEntry.FirstOrDefault();
         AlfaDataSet dsProps = APICntx.Cntx.CreateStringDataSet(rightAttributesArray.GetPrintNames(), true, true, false);
         foreach (var attr in entry.Property)
         {
            AlfaDataSet ds = new AlfaDataSet();
            // Each row gets its own AlfaDataSet, filled by CopyFrom from the shared property list.
            ds.CopyFrom(dsProps);
            AlfaDataSetRow row = dsRet.AddEmptyRow();
            row.Values[dsRet.GetColIndex("ParameterName")].Set(attr.Name);
            row.Values[dsRet.GetColIndex("ParameterType")].Set(attr.DataType);
            row.CreateCellInfo(dsRet.GetColIndex("ClassProperty"), ds).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
         }

         CommonUtils.CreateDummyRowReference(APICntx.Cntx, dsRet, null);
         return dsRet;
      }

      /// <summary>
      /// Turns the class names into a string data set for selection.
      /// </summary>
      public static AlfaDataSet GetResponseMappingClasses(IAlfaContext aCntx, ICollection<string> classes)
      {
         return aCntx.CreateStringDataSet(classes, true, true, false);
      }

      /// <summary>
      /// Builds a substitute property name from a token path for a repeated leaf name. The final
      /// Replace turns every dot left after the first two steps into an underscore.
      /// </summary>
      private static string GetTableName(string name)
      {
         name = name.RemoveNonAlphaExcept(new List<string> { ".", "_" });
         name = name.ReplaceNthOccurance(".", "", 1);
         name = name.Replace(".", "_");
         return name;
      }

		/// <summary>
		/// Copies the OpenAPI text, response configuration and name of the named bundle item into
		/// the execution info, creating one when null. Returns null, not the passed info, when the
		/// set has no items, the name is blank or no item has that name.
		/// </summary>
		public static GAIExecInfo FillOAS(GAIExecInfo exeInfo, OASResourceBundleSet anOASResBundleSet, string itemName)
		{
			exeInfo = exeInfo ?? new GAIExecInfo();
			if (anOASResBundleSet.ResBundleItems == null || anOASResBundleSet.ResBundleItems.Count == 0 || string.IsNullOrWhiteSpace(itemName))
			{
				return null;
			}

			var resBundleItem = anOASResBundleSet.ResBundleItems.FirstOrDefault(r => r.Name.Equals(itemName));
			if (resBundleItem == null)
			{
				return null;
			}
			exeInfo.AlfaOAS = resBundleItem.OASDetails;
			exeInfo.RPXml = resBundleItem.ResponseConfig;
			exeInfo.Name = resBundleItem.Name;
			return exeInfo;
		}

		

		/// <summary>
		/// Always appends an "APIIntegrationExport" SYSTEM entry with an "Export" OnProcess method
		/// and sets the REST export handler assembly and class. Unlike the four-argument overload,
		/// it does not check for an existing entry.
		/// </summary>
		public static void GetExportScheme(ADIF_ExportScheme exportScheme)
		{
			ADIF_ExportEntry apiIntegration = new ADIF_ExportEntry(exportScheme);
			apiIntegration.Name = "APIIntegrationExport";
			apiIntegration.ExportType = ADIF_ExportType.SYSTEM;
			apiIntegration.ExportTable = "APIIntegrationExport";

			AlfaMethod method = new AlfaMethod();
			method.Name = "Export";
			method.Type = "OnProcess";
			apiIntegration.Methods.Add(method);

			exportScheme.Items.Add(apiIntegration);
			exportScheme.AssemblyName = "Briritor.Extensions.APIIntegration";
			exportScheme.AssemblyClass = "Briritor.Extensions.APIIntegration.ADIF_Handlers.REST_ADIF_ExportHandler";
		}

		/// <summary>
		/// Replaces the scheme's items with a single "REST Import" set reading REST_IMPORT.JSON.
		/// That set gets one entry for each import entry of each selected resource. Selection uses
		/// every name in ResourceList, not only changed items. With an empty list it returns early,
		/// leaving the empty set in place and the assembly fields unchanged.
		/// </summary>
		public static void GetImportScheme(APICntx APICntx, ADIF_ImportScheme oAdifImportScheme, List<string> resourceNames)
		{
			if (oAdifImportScheme == null)
			{
				oAdifImportScheme = new ADIF_ImportScheme();
			}
			oAdifImportScheme.Items.Clear();
			ADIF_XmlImportSet importSchemeSet = new ADIF_XmlImportSet(oAdifImportScheme);
			importSchemeSet.Name = "REST Import";
			importSchemeSet.ImportFile = "REST_IMPORT.JSON";
			AlfaMethod m = new AlfaMethod();
			m.Name = "OnImportData";
			m.Type = "OnGetImportData";
			importSchemeSet.Methods.Add(m);
			oAdifImportScheme.Items.Add(importSchemeSet);

			List<Resource> lstResources = new List<Resource>();
			if (resourceNames == null)
			{
				lstResources = APICntx.RPXml.Resources.Resource.ToList();
			}
			else
			{
				lstResources = APICntx.RPXml.Resources.Resource.Where(r => resourceNames.Contains(r.Name)).ToList();
			}
			var selectedResources = APICntx.APIExecInfo.ResourceList.Select(r => r.Name).ToList();
			if (selectedResources.Count == 0)
			{
				return;
			}
			// Resources keep their configuration order here. Unlike GetImportSchemeSet, there is
			// no reordering by selection and no operation id filter.
			lstResources.RemoveAll(r => !selectedResources.Contains(r.Name));

			foreach (var res in lstResources)
			{
				ADIF_AttributeArray attributesArr = new ADIF_AttributeArray();
				if (res.KeyProperties != null)
				{
					foreach (var keyProperty in res.KeyProperties.Property)
					{
						ADIF_Attribute attribute = new ADIF_Attribute();
						attribute.Column = keyProperty.Name;
						attribute.DBColumn = keyProperty.Name;
						attributesArr.Add(attribute);
					}
				}

				foreach (var importEntryDetail in res.ImportEntry)
				{
					ADIF_ImportEntry importEntry = new ADIF_ImportEntry(oAdifImportScheme);
					importEntry.Name = importEntryDetail.Name;
					importEntry.ImportTable = importEntryDetail.Name;
					// Each entry gets a "TMP_" staging table and the resource's key attributes
					// ahead of its own properties, as in GetImportSchemeSet.
					importEntry.TempDBTable = "TMP_" + importEntryDetail.Name;
					importEntry.Attributes.AddRange(attributesArr);
					foreach (var prop in importEntryDetail.Property)
					{
						ADIF_Attribute attribute = new ADIF_Attribute();
						attribute.Column = prop.Name;
						attribute.DBColumn = prop.Name;
						var propInfo = GetAlfaPropertyInfo(APICntx.OAS, prop);
						attribute.DataType = propInfo.ADIFDataType;
						attribute.Size = propInfo.Size;
						importEntry.Attributes.Add(attribute);

					}

					importSchemeSet.Entries.Add(importEntry);
				}
			}
			// The REST import handler is set only when at least one resource was selected.
			oAdifImportScheme.AssemblyName = "Briritor.Extensions.APIIntegration";
			oAdifImportScheme.AssemblyClass = "Briritor.Extensions.APIIntegration.ADIF_Handlers.REST_ADIF_ImportHandler";
			oAdifImportScheme.ImportDataRequired = false;
		}
   }
}
