/*
 * Turns parsed API descriptions and configuration imports into the records the gateway stores:
 * search filters for an import, rows for operation method parameters and responses, and a flat
 * property table from XML. The parameter builders share one set of schema rules: a JSON reference
 * becomes a "Reference" or "ReferenceArray" whose business data is the last path segment, and
 * arrays of plain items become "IntegerArray" or "StringArray". GetAPIOperationMethodParameters
 * calls GetRequestInfo to add the body parameter, and GetAPIResponseParameters calls
 * GetResponseInfo for each success response. The remaining helpers are independent: they set
 * connection fields on list items, delete stored method and parameter rows through native SQL, and
 * rename API operations to match existing service operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.APIGatewayInterface.Config.Models;
using Briritor.Extensions.APIGatewayInterface.API.Models;
using Data = Briritor.Extensions.APIGatewayInterface.API.Models.Data;
using Briritor.Extensions.APIGatewayInterface.Client.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.APIGatewayInterface.Common
{
    public static class Utility
    {
        /// <summary>
        /// Public and not readonly, like the two strings below it, so any code can change these
        /// values for the whole process.
        /// </summary>
        public static List<string> xmlDataTypes = new List<string>()
        {
            "string",
            "integer",
            "date"
        };
        public static string CLASS_USAGE = "BusinessDataUsage";
        public static string CLASS_DATA = "BusinessData";

        /// <summary>
        /// Builds one filter that matches only the import's type and asks for every response field
        /// through the "*" wildcard. GetSearchFilter uses it when the import has no filter group.
        /// </summary>
        public static SearchContext GetDefaultSearchFilter(Import resource)
        {
            SearchContext filter = new SearchContext();
            filter.ResponseFields = new List<string>();
            filter.ResponseFields.Add("*");
            filter.Types = new List<string>();
            filter.Types.Add(resource.Type);
            return filter;
        }

        /// <summary>
        /// Returns null, not an empty list, when the import has no filter group. Callers must check
        /// for null before they enumerate the result.
        /// </summary>
        public static List<string> GetQueryParamList(Config.Models.Import resource)
        {
            if (resource.FilterGroup == null)
            {
                return null;
            }
            FilterGroupProcessor _filterProcessor = new FilterGroupProcessor();
            return _filterProcessor.GetFilters(resource.FilterGroup);
        }

        /// <summary>
        /// Flattens an XML tree into ls_pp, one Properties row per element, with ids drawn from
        /// propertyIndex in document order. Each row's parent is the property_id of the row for the
        /// element that encloses it. A parent row is added only after all of its children, because
        /// it is appended after the recursive call. Example: calling it on
        /// &lt;Items&gt;&lt;Item&gt;&lt;Id&gt;7&lt;/Id&gt;&lt;Name&gt;A&lt;/Name&gt;&lt;/Item&gt;&lt;/Items&gt;
        /// with the index at 0 numbers Item 0, Id 1 and Name 2, and adds them in the order Id,
        /// Name, Item.
        /// </summary>
        public static void ConvertXmlToTable(XElement element, string parentElement, List<API.Models.Properties> ls_pp, ref int propertyIndex, API.Models.Properties pp = null, string id = null)
        {
            foreach (XElement e in element.Elements())
            {
                // Descendants counts only child elements, so an element that holds just text or
                // attributes is treated as a leaf, and its text becomes the value.
                if (e.Descendants().Count() == 0)
                {
                    API.Models.Properties _p = new API.Models.Properties();
                    _p.property_id = propertyIndex++;
                    _p.name = e.Name.LocalName;
                    if (pp != null)
                    {
                        _p.parent = pp.property_id;
                    }
                    _p.value = e.Value;
                    _p.id = id;
                    _p.name = e.Name.LocalName;
                    ls_pp.Add(_p);
                }
                else
                {
                    API.Models.Properties _p = new API.Models.Properties();
                    _p.property_id = propertyIndex++;

                    _p.name = e.Name.LocalName;
                    string rowId = id;
                    // Only a direct child of the root element has no grandparent, so each
                    // top-level element starts a new row id. That id comes from its child named
                    // "Id", compared without regard to case, and is null if there is no such
                    // child. Deeper elements inherit the id of their top-level element.
                    if (e?.Parent?.Parent == null)
                    {
                        rowId = (e?.Elements().Where(s => s.Name.LocalName.Equals("Id", StringComparison.OrdinalIgnoreCase)).Select(s => s.Value).FirstOrDefault());
                    }
                    // A branch element whose name equals parentElement, compared without regard to
                    // case, takes the row id as its value. Every other branch element keeps a null
                    // value.
                    if (_p.name.Equals(parentElement, StringComparison.OrdinalIgnoreCase))
                    {
                        _p.value = rowId;
                    }
                    _p.id = rowId;
                    ConvertXmlToTable(e, parentElement, ls_pp, ref propertyIndex, _p, rowId);

                    if (pp != null)
                    {
                        _p.parent = pp.property_id;
                    }
                    ls_pp.Add(_p);

                }

            }
        }

        /// <summary>
        /// Sets three properties on each item through dynamic binding, so the type of T is not
        /// checked when the code compiles. If an item has no such writable property, the runtime
        /// binder throws an exception while the loop runs.
        /// </summary>
        public static void AddConnectionInfo<T>(this List<T> list, string databaseConnection, string connectionName, string dataConnectionName)
        {
            foreach (dynamic item in list)
            {
                item.databaseConnection = databaseConnection;
                item.connectionName = connectionName;
                item.dataConnectionName = dataConnectionName;
            }
        }

        /// <summary>
        /// Its last two parameters are in a different order from AddConnectionInfo's. It also
        /// writes databaseConnectionName instead of dataConnectionName.
        /// </summary>
        public static void AddDBConnectionInfo<T>(this List<T> list, string databaseConnection, string databaseConnectionName, string connectionName)
        {
            foreach (dynamic item in list)
            {
                item.databaseConnection = databaseConnection;
                item.connectionName = connectionName;
                item.databaseConnectionName = databaseConnectionName;
            }
        }

        /// <summary>
        /// Does nothing for an empty reference. Otherwise it deletes every SERVICEOPERATIONMETHOD
        /// row whose OPERATION column equals the reference's string form. Each single quote is
        /// doubled, so O'X is written as 'O''X', which keeps the value inside the SQL string
        /// literal.
        /// </summary>
        public static void DeleteAlfaOpeartionMethods(AlfaCore.IAlfaContext aCntx, AlfaReference operationRef)
        {
            if (operationRef.IsEmpty)
            {
                return;
            }
            string sqlStatement = $"DELETE FROM SERVICEOPERATIONMETHOD WHERE OPERATION = '{operationRef.ToString().Replace("'", "''")}'";
            aCntx.ModelSource.ExecuteNativeSqlDirect(sqlStatement);
        }
        /// <summary>
        /// Uses the same pattern as the method above. It deletes the SVCOPMETHODPARAMETER rows
        /// whose METHOD column equals the method reference's string form.
        /// </summary>
        public static void DeleteAlfaOpeartionMethodParam(AlfaCore.IAlfaContext aCntx, AlfaReference methodRef)
        {
            if (methodRef.IsEmpty)
            {
                return;
            }
            string sqlStatement = $"DELETE FROM SVCOPMETHODPARAMETER WHERE METHOD = '{methodRef.ToString().Replace("'", "''")}'";
            aCntx.ModelSource.ExecuteNativeSqlDirect(sqlStatement);
        }

        /// <summary>
        /// With a filter group, each filter built from the group is restricted to the import's type
        /// and set to return all fields. Any types or fields that the processor set are replaced.
        /// If the processor returns an empty list, that empty list is returned and no default
        /// filter is added.
        /// </summary>
        public static List<SearchContext> GetSearchFilter(Config.Models.Import import)
        {
            List<SearchContext> filters = null;
            if (import.FilterGroup != null)
            {
                FilterGroupProcessor _filterProcessor = new FilterGroupProcessor();
                filters = _filterProcessor.GetFiltersForPayload(import.FilterGroup);
                if (filters.Count > 0)
                {
                    foreach (SearchContext filter in filters)
                    {
                        filter.Types = new List<string>();
                        filter.Types.Add(import.Type);
                        filter.ResponseFields = new List<string>();
                        filter.ResponseFields.Add("*");
                    }
                }
            }
            else
            {
                filters = new List<SearchContext>();
                filters.Add(GetDefaultSearchFilter(import));
            }
            return filters;
        }

        /// <summary>
        /// For each API operation whose name matches no service operation, it scans that
        /// operation's methods. At the first method whose name matches a method of any service
        /// operation, the API operation takes that service operation's name and its Description
        /// becomes "$". The inner break only stops the scan of service operations, and the flag
        /// then stops the scan of methods. Nothing happens when the service has no operations list.
        /// </summary>
        public static void MapOperationByMethod(ITPlanSolution.API.AlfaService alfaService, Data _apis)
        {
            foreach (var apiOpr in _apis.APIOperations)
            {
                if (alfaService.Operation != null && !alfaService.Operation.Any(s => s.Name.Equals(apiOpr.Name)))
                {
                    foreach (var opMethod in _apis.APIOperationMethods.Where(opm => opm.Opeartion_Id == apiOpr.Opeartion_Id).ToList())
                    {
                        bool _flagReturn = true;
                        foreach (var al in alfaService.Operation)
                        {
                            if (al.OperationMethod.Any(m => m.Name.Equals(opMethod.Name)))
                            {
                                apiOpr.Name = al.Name;
                                apiOpr.Description = "$";
                                _flagReturn = false;
                                break;
                            }
                        }
                        if (!_flagReturn)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one row for each declared parameter. It adds one more row of type "body" when
        /// GetRequestInfo finds request body content.
        /// </summary>
        public static List<APIOperationMethodParameter> GetAPIOperationMethodParameters(Operation opeartion, string OpeartionMathod_Id, string API_Id)
        {
            IList<Briritor.Extensions.APIGatewayInterface.API.Models.Parameter> parameters = opeartion.Parameters;
            List<APIOperationMethodParameter> _mpms = new List<APIOperationMethodParameter>();
            foreach (Parameter _par in parameters)
            {
                var param = new APIOperationMethodParameter
                {
                    OpeartionMathod_Id = OpeartionMathod_Id,
                    Name = _par.Name,
                    Description = _par.Description,
                    DataType = _par.Type ?? _par.ParameterSchema?.Type,
                    Type = _par.InProperty,
                    Mandatory = _par.Required,
                    API_Id = API_Id
                };

                // The JSON path "*.simpleRef" reads simpleRef from each direct child of the
                // schema. Only the first match becomes BusinessData.
                if (_par.Schema != null)
                {
                    var props = _par.Schema.SelectTokens("*.simpleRef");
                    if (props.Any())
                    {
                        param.BusinessData = props.First()?.Value<string>();
                    }
                }
                else if (_par.Type != null
                    && _par.Type.Equals("array")
                    && _par.Items != null)
                {
                    // Any item type other than "integer", such as "boolean", is recorded as
                    // StringArray. Mandatory is replaced by the items' Required flag.
                    param.DataType = _par.Items?.type == "integer" ? "IntegerArray" : "StringArray";
                    param.Mandatory = _par.Items.Required;
                }
                _mpms.Add(param);
            }

            var requestInfo = GetRequestInfo(opeartion);
            if (requestInfo != null)
            {
                var param = new APIOperationMethodParameter
                {
                    OpeartionMathod_Id = OpeartionMathod_Id,
                    Name = string.IsNullOrWhiteSpace(requestInfo.BusinessData) ? "body" : requestInfo.BusinessData,
                    Description = requestInfo.Description,
                    DataType = requestInfo.DataType,
                    Type = "body",
                    Mandatory = requestInfo.Required,
                    API_Id = API_Id
                };
                _mpms.Add(param);
            }

            return _mpms;
        }

        /// <summary>
        /// Looks only at the "200" response and the first entry of its schema. It returns null when
        /// there are no responses, no "200" key, or an empty schema. When a simpleRef is present,
        /// DataType stays unset.
        /// </summary>
        public static APIOperationMethodParameter GetAPIResponseParameter(IDictionary<string, Response> Responses, string OpeartionMathod_Id, string API_Id)
        {
            APIOperationMethodParameter resPara = null;
            if (Responses == null)
            {
                return null;
            }
            if (Responses.Keys.Contains("200"))
            {
                var r200 = Responses["200"];
                if (r200.Schema != null && r200.Schema.Count > 0)
                {
                    resPara = new APIOperationMethodParameter();
                    resPara.OpeartionMathod_Id = OpeartionMathod_Id;
                    resPara.Name = "response";
                    resPara.Description = r200.Description;
                    resPara.Type = "output";
                    resPara.API_Id = API_Id;
                    resPara.BusinessData = r200.Schema.First().Value.simpleRef;
                    if (string.IsNullOrWhiteSpace(resPara.BusinessData))
                    {
                        if (r200.Schema.First().Value.type != null && r200.Schema.First().Value.type.Equals("array"))
                        {
                            resPara.BusinessData = r200.Schema.First().Value.Items?.simpleRef;
                            if (string.IsNullOrWhiteSpace(resPara.BusinessData))
                            {
                                resPara.DataType = r200.Schema.First().Value.Items?.type == "integer" ? "IntegerArray" : "StringArray";
                            }
                            else
                            {
                                resPara.DataType = "ReferenceArray";
                            }
                        }
                        else
                        {
                            resPara.DataType = r200.Schema.First().Value.type;
                        }
                    }
                }
            }
            return resPara;
        }

        /// <summary>
        /// Returns null for null responses, but an empty list when none of the keys is a success
        /// code.
        /// </summary>
        public static List<APIOperationMethodParameter> GetAPIResponseParameters(IDictionary<string, Response> Responses, string OpeartionMathod_Id, string API_Id)
        {
            List<APIOperationMethodParameter> resPara = new List<APIOperationMethodParameter>();

            if (Responses == null)
            {
                return null;
            }
            foreach (string key in Responses.Keys)
            {
                // Keys that are not integers, such as "default", are skipped. HttpResponseMessage
                // treats 200 through 299 as success, so "201" and "204" each add a row and "404"
                // does not.
                if (int.TryParse(key, out int statusCode))
                {
                    if (new System.Net.Http.HttpResponseMessage((System.Net.HttpStatusCode)statusCode).IsSuccessStatusCode)
                    {
                        var responseItem = Responses[key];
                        var param = new APIOperationMethodParameter
                        {
                            OpeartionMathod_Id = OpeartionMathod_Id,
                            Description = responseItem.Description,
                            Type = "output",
                            API_Id = API_Id
                        };

                        var respInfo = GetResponseInfo(responseItem);
                        param.BusinessData = respInfo.BusinessData;
                        // Each row is named after its referenced business data. Without a
                        // reference it is named "response", so several such rows can share that
                        // name.
                        param.Name = string.IsNullOrWhiteSpace(respInfo.BusinessData) ? "response" : respInfo.BusinessData;
                        param.DataType = respInfo.DataType;
                        resPara.Add(param);
                    }
                }
            }
            return resPara;
        }
        /// <summary>
        /// When Content is present, only Content is read, and the method returns even if no rule
        /// matched. Schema is used only when Content is null.
        /// </summary>
        public static ResponseInfo GetResponseInfo(Response response)
        {
            var responseInfo = new ResponseInfo();
            if (response.Content != null)
            {
                // The leading "*" matches each media type under Content, and index 0 takes the
                // first one in document order.
                var references = response.Content.SelectTokens("*.schema.$ref").ToList();
                var items = response.Content.SelectTokens("*.schema.items").ToList();
                var itemTypes = response.Content.SelectTokens("*.schema.items.type").ToList();
                var itemRefs = response.Content.SelectTokens("*.schema.items.$ref").ToList();

                if (references.Count > 0)
                {
                    var refValue = references[0].Value<string>();
                    // Example: "#/components/schemas/Order" gives the business data "Order".
                    responseInfo.BusinessData = refValue.Split('/').Last();
                    responseInfo.DataType = "Reference";
                }
                else if (items.Count == 0)
                {
                    var schemaItemTypes = response.Content.SelectTokens("*.schema.type").ToList();
                    if (schemaItemTypes.Count > 0)
                    {
                        responseInfo.DataType = schemaItemTypes[0].Value<string>();
                    }
                }
                else
                if (itemTypes.Count > 0)
                {
                    responseInfo.DataType = itemTypes[0].Value<string>();
                    var datatype = responseInfo.DataType == "integer" ? "IntegerArray" : "StringArray";
                    responseInfo.DataType = datatype;
                }
                else
               if (itemRefs.Count > 0)
                {
                    var refValue = itemRefs[0].Value<string>();
                    responseInfo.BusinessData = refValue.Split('/').Last();
                    responseInfo.DataType = "ReferenceArray";
                }
                return responseInfo;
            }

            if (response.Schema == null || response.Schema.Count == 0)
            {
                return responseInfo;
            }
            {
                // The Schema branch uses the same decisions as GetAPIResponseParameter, applied to
                // the first schema entry.
                responseInfo.BusinessData = response.Schema.First().Value.simpleRef;
                if (string.IsNullOrWhiteSpace(responseInfo.BusinessData))
                {
                    if ((response.Schema.First().Value.type != null)
                          && response.Schema.First().Value.type.Equals("array"))
                    {
                        responseInfo.BusinessData = response.Schema.First().Value.Items?.simpleRef;
                        if (string.IsNullOrWhiteSpace(responseInfo.BusinessData))
                        {
                            responseInfo.DataType = response.Schema.First().Value.Items?.type == "integer" ? "IntegerArray" : "StringArray";
                        }
                        else
                        {
                            responseInfo.DataType = "ReferenceArray";
                        }

                    }
                    else
                    {
                        responseInfo.DataType = response.Schema.First().Value.type;
                    }

                }
            }
            return responseInfo;
        }

        /// <summary>
        /// Returns null when there is no request body or the body has no content.
        /// GetAPIResponseParameter's callers therefore get no body row for such operations.
        /// </summary>
        public static RequestInfo GetRequestInfo(Operation opeartion)
        {
            if (opeartion.RequestBody == null || opeartion.RequestBody.Content == null)
            {
                return null;
            }

            var requestInfo = new RequestInfo();
            if (opeartion.RequestBody.Content != null)
            {
                var references = opeartion.RequestBody.Content.SelectTokens("*.schema.$ref").ToList();
                var items = opeartion.RequestBody.Content.SelectTokens("*.schema.items").ToList();
                var itemTypes = opeartion.RequestBody.Content.SelectTokens("*.schema.items.type").ToList();
                var itemRefs = opeartion.RequestBody.Content.SelectTokens("*.schema.items.$ref").ToList();

                // Applies the same rules in the same order as GetResponseInfo's Content branch: a
                // reference first, then a schema without items, then the item type, then the item
                // reference.
                if (references.Count > 0)
                {
                    var refValue = references[0].Value<string>();
                    requestInfo.BusinessData = refValue.Split('/').Last();
                    requestInfo.DataType = "Reference";
                }
                else if (items.Count == 0)
                {
                    var schemaItemTypes = opeartion.RequestBody.Content.SelectTokens("*.schema.type").ToList();
                    if (schemaItemTypes.Count > 0)
                    {
                        requestInfo.DataType = schemaItemTypes[0].Value<string>();
                    }
                }
                else
                if (itemTypes.Count > 0)
                {
                    requestInfo.DataType = itemTypes[0].Value<string>();
                    var datatype = requestInfo.DataType == "integer" ? "IntegerArray" : "StringArray";
                    requestInfo.DataType = datatype;
                }
                else
               if (itemRefs.Count > 0)
                {
                    var refValue = itemRefs[0].Value<string>();
                    requestInfo.BusinessData = refValue.Split('/').Last();
                    requestInfo.DataType = "ReferenceArray";
                }
            }

            // Required and Description are copied even when no rule matched and DataType is still
            // null.
            requestInfo.Required = opeartion.RequestBody.Required;
            requestInfo.Description = opeartion.RequestBody.Description;
            return requestInfo;
        }
    }
}
