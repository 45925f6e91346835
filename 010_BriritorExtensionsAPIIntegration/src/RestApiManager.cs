/*
 * Builds REST requests from an OpenAPI document, sends them through one shared RestApiClient and
 * turns the JSON responses into DataTables according to the resource and import-entry definitions
 * in RPXml. ResourceFilters, filled by BuildResourceFilter, hold one parameter dataset per
 * resource, and GetResourceUrls turns each dataset row into one ResourceUrl. ImportData and the
 * Get, Post, Patch and Delete methods walk those URLs, run the paging helpers around each request
 * and read every page through ReadResponse into tables merged by name. MakeAPICalls puts
 * authentication and Accept headers into CustomValues, which every data method copies over the
 * per-row parameters, and then dispatches prepared requests by HTTP method.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Helpers.Models;
using QuanoLix;
using AlfaCore;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static Microsoft.OpenApi.Models.SecuritySchemeType;
using IAlfaCntx = AlfaCore.IAlfaContext;

namespace Briritor.Extensions.APIIntegration;

public partial class RestApiManager
{
    /// <summary>
    /// The one client every method here configures and sends through. Url, TempBaseUri,
    /// ResourceUri, Parameters and ContentType persist between calls until something overwrites or
    /// clears them, so the order of setting and sending matters, and two methods running at once on
    /// one instance would mix their settings.
    /// </summary>
    private RestApiClient RestClient;

    /// <summary>
    /// One entry per resource or operation to call. Its ParamFilter dataset decides how many
    /// requests go out: GetResourceUrls builds one request per row of the first filter whose
    /// OperationId or Resource matches the operation, so a null list or no match sends nothing. The
    /// single-call methods overwrite this list when they are given a filter.
    /// </summary>
    public List<ResourceFilter> ResourceFilters;
    public ProxyDetail ProxyInfo;
    /// <summary>
    /// Source of paths, operations, parameter locations, the x-resource, x-domain-prefix and
    /// x-pagination extensions, and the fallback server URL.
    /// </summary>
    public OpenApiDocument OAS;

    /// <summary>
    /// Parameters that take precedence over per-row ones: the data methods remove any URL parameter
    /// with the same name and append the custom one. MakeAPICalls adds auth, custom and Accept
    /// parameters here, and they stay for later calls on the same instance.
    /// </summary>
    public CustomValues CustomValues = new CustomValues();

    /// <summary>
    /// Resource definitions that map responses to tables: each resource has import entries whose
    /// properties name a JSON path, a URL segment or a header. The data methods change it in place
    /// when merging key properties, and UpdateDynamicResourceProperties edits its entries.
    /// </summary>
    public APIResponseProcess RPXml;

    /// <summary>
    /// Context used for log writing and for loading report datasets.
    /// </summary>
    private IAlfaCntx Cntx;

    /// <summary>
    /// Loads the OpenAPI document and RPXml from the file info. A blank baseURL falls back to the
    /// first server listed in the document, so that case needs at least one server entry.
    /// </summary>
    public RestApiManager(IAlfaCntx aCntx, APIFileInfo fileInfo, string baseURL, ProxyDetail proxyInfo = null)
    {
        Cntx = aCntx;
        OAS = RestApiUtilityManager.GetOpenApiDocument(aCntx, fileInfo);

        RPXml = RestApiUtilityManager.GetResponseProcessXML(Cntx, fileInfo.RPFileName);

        if (string.IsNullOrWhiteSpace(baseURL))
        {
            RestClient = new RestApiClient(OAS.Servers[0].Url);
        }
        else
            RestClient = new RestApiClient(baseURL);

        if (proxyInfo != null)
            RestClient.ProxyInfo = proxyInfo;
    }

    /// <summary>
    /// Takes the document, RPXml and context already loaded in the GAICntx and reads the base URL,
    /// timeout and cookie setting from its active connection's XMLConnection.
    /// </summary>
    public RestApiManager(GAICntx gaiCntx, ProxyDetail proxyInfo = null)
    {
        Cntx = gaiCntx.Cntx;
        OAS = gaiCntx.AlfaOAS;
        RPXml = gaiCntx.RPXml;
        string baseURL = gaiCntx.ActiveDBConn.XMLConnection.InstanceURL;
        var timeout = 0;
        // The timeout is stored as text and parsed with int.Parse, so a value such as "abc" throws
        // here; a blank value leaves timeout at 0.
        if (!string.IsNullOrWhiteSpace(gaiCntx.ActiveDBConn.XMLConnection.Timeout))
        {
            timeout = int.Parse(gaiCntx.ActiveDBConn.XMLConnection.Timeout);
        }
        if (string.IsNullOrWhiteSpace(baseURL))
        {
            RestClient = new RestApiClient(OAS.Servers[0].Url);
        }
        else
            RestClient = new RestApiClient(baseURL);

        // Only a positive value reaches the client: "120" sets 120, while "0" or a negative number
        // keeps the client's own default.
        if (timeout > 0)
            RestClient.Timeout = timeout;

        if (proxyInfo != null)
            RestClient.ProxyInfo = proxyInfo;

        // KeepCookies is copied only when an HttpClientSetting section exists.
        if (gaiCntx.ActiveDBConn.XMLConnection.HttpClientSetting != null)
        {
            RestClient.KeepCookies = gaiCntx.ActiveDBConn.XMLConnection.HttpClientSetting.KeepCookies;
        }
    }

    /// <summary>
    /// Creates a client for a given base URL without loading OAS or RPXml; members that read those
    /// fields need them assigned before use.
    /// </summary>
    public RestApiManager(IAlfaCntx aCntx, string baseURL, ProxyDetail proxyInfo = null)
    {
        Cntx = aCntx;
        RestClient = new RestApiClient(baseURL);

        if (proxyInfo != null)
            RestClient.ProxyInfo = proxyInfo;
    }

    /// <summary>
    /// Creates a client with no base URL, OAS or RPXml; it suits members that set RestClient.Url
    /// directly, such as the OAuth token requests.
    /// </summary>
    public RestApiManager(IAlfaCntx aCntx, ProxyDetail proxyInfo = null)
    {
        Cntx = aCntx;
        RestClient = new RestApiClient();

        if (proxyInfo != null)
            RestClient.ProxyInfo = proxyInfo;
    }

    /// <summary>
    /// Replaces ResourceFilters with one filter per entry of execInfo.ResourceList, keeping the
    /// resource name, paging flag and a parameter dataset. GetResourceUrls later sends one request
    /// per dataset row, so the row count built here sets the number of calls.
    /// </summary>
    public void BuildResourceFilter(APIExecInfo execInfo)
    {
        ResourceFilters = new List<ResourceFilter>();
        foreach (var resource in execInfo.ResourceList)
        {
            // Simple input: a new dataset gets one string column per operation parameter, and the
            // typed-in rows are copied into it by parameter name.
            if (resource.APIInputType == APIInputType.Simple)
            {
                var operation = RestApiUtilityManager.GetOperation(OAS, RPXml, resource.Name);
                var resourceFilter = new ResourceFilter();
                resourceFilter.Resource = resource.Name;
                resourceFilter.Paging = resource.Paging;
                var filterDs = new AlfaDataSet();
                foreach (var param in operation.Value.Parameters)
                {
                    filterDs.AddColumn(param.Name, AlfaValueType.String);
                }
                resourceFilter.OperationId = operation.Value.OperationId;
                var requestBodyInfo = RestApiUtilityManager.GetRequestBodySchemaInfo(operation.Value);
                if (requestBodyInfo != null)
                {
                    // A body schema given only as a reference is looked up by its id in the
                    // document's component schemas.
                    var schema = requestBodyInfo.Schema ?? OAS.Components.Schemas[requestBodyInfo.SchemaRef.Id];

                    JSONUtils.ConstructJsonFromSchema(schema);
                    // A schema whose format is binary, in any letter case, adds a Binary column;
                    // any other body adds RequestBody. GetResourceUrls sends the first as a binary
                    // body and the second as a text body, both with the operation's first content
                    // type.
                    if (string.Equals(schema.Format, "Binary", StringComparison.OrdinalIgnoreCase))
                    {
                        filterDs.AddColumn("Binary", AlfaValueType.String);
                    }
                    else
                    {
                        filterDs.AddColumn("RequestBody", AlfaValueType.String);
                    }
                }

                // Each input row becomes one dataset row. Inputs naming a parameter that has no
                // column are ignored, so a misspelled name leaves that cell unset rather than
                // failing.
                foreach (var row in resource.SimpleInputData)
                {
                    var filterRow = filterDs.AddEmptyRow();
                    foreach (var input in row.Inputs)
                    {
                        int colIndex = filterDs.GetColIndex(input.ParameterName);
                        if (colIndex >= 0)
                        {
                            filterRow.Values[colIndex].Set(input.ParameterValue);
                        }
                    }
                }
                resourceFilter.ParamFilter = filterDs;
                ResourceFilters.Add(resourceFilter);
            }
            else
            {
                var operation = RestApiUtilityManager.GetOperation(OAS, RPXml, resource.Name);
                var resourceFilter = new ResourceFilter();
                resourceFilter.Resource = resource.Name;
                resourceFilter.Paging = resource.Paging;
               
                // Complex input starts from the rows of a report, so a report with 10 rows yields
                // 10 requests.
                var filterDs = Cntx.GetReportValueDataSet(resource.ComplexInputData.Report, resource.ComplexInputData.ReportArgs);
                foreach (var param in operation.Value.Parameters)
                {
                    // For each operation parameter: without a mapping a new string column is
                    // added; with one, the mapped report column is renamed to the parameter name
                    // so GetResourceUrls finds it. Example: report column CustNo mapped to
                    // parameter customerId becomes column customerId. Names are compared
                    // case-sensitively.
                    var input = resource.ComplexInputData.Inputs.FirstOrDefault(s => s.ParameterName.Equals(param.Name));
                    if (input == null)
                    {
                        filterDs.AddColumn(param.Name, AlfaValueType.String);
                    }
                    else
                    {
                        int index = filterDs.Columns.IndexOf(input.ReportColumn);
                        filterDs.Columns[index] = input.ParameterName;
                    }
                }
                resourceFilter.ParamFilter = filterDs;
                ResourceFilters.Add(resourceFilter);
            }
        }
    }

    /// <summary>
    /// Changes the base URI for every later request; domain prefixes from x-domain-prefix are
    /// applied to this new base.
    /// </summary>
    public void UpdateBasePath(string sBasePath)
    {
        RestClient.BaseUri = sBasePath;
    }

    /// <summary>
    /// Runs the import for every path chosen by GetResourcePaths. For each path it sets the domain
    /// prefix, finds the RPXml resource and its operation, merges key properties into the import
    /// entries, and pages through each URL, merging rows from all pages and import entries into one
    /// table per entry name. Every response, good or failed, is added to Responses. The first
    /// failed response stops the remaining URLs of that path, but later paths are still processed.
    /// </summary>
    public APIResponseInfo ImportData()
    {
        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        var resourcePaths = GetResourcePaths();
        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;
        foreach (var path in resourcePaths)
        {
            // GetResourcePaths keeps only paths carrying x-resource, so this lookup finds a value
            // and the cast reads the resource name.
            path.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension resourceName);
            string resName = ((OpenApiPrimitive<string>)resourceName).Value;

            UpdateRestClientTempUrl(path.Value);

            var importResource = RPXml.Resources.Resource
                .FirstOrDefault(r => r.Name.Equals(resName));

            // Paths whose resource has no RPXml definition, or whose operation lookup has no
            // value, are skipped without sending any request.
            if (importResource == null) continue;

            var operation = RestApiUtilityManager.GetOperation(OAS, RPXml, resName);
            if (operation.Value == null) continue;

            // Key properties are appended to every import entry, skipping ones already present so
            // repeated runs do not add them twice, and then each entry's properties are sorted by
            // ascending Level. This edits RPXml in place, and ReadResponse handles the properties
            // in that order.
            var property = importResource.KeyProperties?.Property;
            foreach (var importEntry in importResource.ImportEntry)
            {
                if (property != null)
                    importEntry.Property.AddRange(property.Where(p => !importEntry.Property.Contains(p)).ToList());

                importEntry.Property = importEntry.Property.OrderBy(s => s.Level).ToList();
            }

            // The overload taking importResource also reads Link paging from the resource's
            // Pagination definition.
            var resourceUrlWithPaging = GetResourceUrlsWithPaging(path, operation.Value, resName, importResource,out bool doPaging);

            var lstDataTable = new List<DataTable>();

            foreach (var resourceUrl in resourceUrlWithPaging)
            {
                // Url is replaced only when the ResourceUrl carries one, which Link paging stores
                // after each page.
                RestClient.ResourceUri = resourceUrl.ResourceUri;
                do
                {
                    // Runs before every request, the first included: on the first pass it adds the
                    // start, size or token parameters and sets HasNext, on later passes it
                    // advances them.
                    if (doPaging)
                    {
                        ComputePaging(resourceUrl, operation.Value);
                    }
                    // Parameters are added for this request and cleared after its response is
                    // read, so values changed by paging are sent fresh each round.
                    RestClient.Parameters.AddRange(resourceUrl.Parameters);
                    if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                    {
                        RestClient.Url = resourceUrl.Url;
                    }

                    var response = RestClient.GetSync();
                    ResponseInfo responseInfo = new ResponseInfo();
                    responseInfo.Response = response;
                    responseInfo.Path = path.Key;
                    responseInfo.RequestUrl = resourceUrl.ResourceUri;
                    apiResponseInfo.Responses.Add(responseInfo);

                    // A non-success status, or 203, counts as failure for this resource and is
                    // logged with its full response.
                    error = CheckForResponseError(response, resName, ref apiResponseInfo);

                    if (error)
                    {
                        RestApiUtilityManager.WriteToLogHelper(responseInfo, LogSubjects.REST, LogHelperType.Info, true);
                        break;
                    }

                    // Rows across all import entries of this page; zero ends paging for this URL.
                    int recordsCnt = 0;
                    foreach (var importEntry in importResource.ImportEntry)
                    {
                        responseInfo.importEntry = importEntry;
                        var tempDT = ReadResponse(responseInfo);
                        recordsCnt += tempDT.Rows.Count;

                        // Tables are keyed by import entry name: a later page with the same name
                        // appends its rows to the first page's table instead of adding a second
                        // table.
                        var dataTable = lstDataTable.FirstOrDefault(t => t.TableName.Equals(tempDT.TableName));
                        if (dataTable != null)
                        {
                            foreach (DataRow row in tempDT.Rows)
                                dataTable.Rows.Add(row.ItemArray);
                        }
                        else
                        {
                            lstDataTable.Add(tempDT);
                        }
                    }

                    RestClient.Parameters.Clear();
                    // An empty page ends paging. Otherwise PostComputePaging reads the next token
                    // or link, or moves a body offset. Offset paging has no case there, so HasNext
                    // stays true and the loop stops only at the first empty page; e.g. 230 records
                    // with size 100 take four requests, the last one empty.
                    if (recordsCnt == 0)
                        resourceUrl.HasNext = false;
                    else
                        PostComputePaging(response, resourceUrl, operation.Value);
                } while (resourceUrl.HasNext);

                // After a failure the remaining URLs of this path are skipped; parameters left
                // from the failed request are cleared and the flag reset so the next path starts
                // clean.
                if (error)
                {
                    RestClient.Parameters.Clear();
                    error = false;
                    break;
                }
            }

            // Tables from this path are added even when a failure cut it short, so partial data
            // reaches the result.
            ds.Tables.AddRange(lstDataTable.ToArray());
        }

        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Copies settings from source entries onto the RPXml import entries of the named resource.
    /// Resource and entry names match case-insensitively, and entries with blank names on either
    /// side are skipped. IsActive is always copied on a match; the property list is replaced only
    /// when the source has at least one property, otherwise the existing properties stay. A null
    /// list changes nothing.
    /// </summary>
    public void UpdateDynamicResourceProperties(List<ImportEntry> lstImportEntry, string sResourceName)
    {
        if (lstImportEntry == null)
            return;

        RPXml.Resources.Resource.ForEach(iResource =>
        {
            if (!string.Equals(iResource.Name, sResourceName, StringComparison.OrdinalIgnoreCase))
                return;

            lstImportEntry.ForEach(iSrcEntry =>
            {
                if (string.IsNullOrWhiteSpace(iSrcEntry.Name))
                    return;

                iResource.ImportEntry.ForEach(iImportEntry =>
                {
                    if (string.IsNullOrWhiteSpace(iImportEntry.Name))
                        return;

                    if (!string.Equals(iSrcEntry.Name, iImportEntry.Name, StringComparison.OrdinalIgnoreCase))
                        return;

                    iImportEntry.IsActive = iSrcEntry.IsActive;

                    if (iSrcEntry.Property == null || iSrcEntry.Property.Count <= 0)
                        return;

                    // A fresh list is built, so RPXml does not share the source's list object.
                    iImportEntry.Property = new List<Property>();
                    iImportEntry.Property.AddRange(iSrcEntry.Property);
                });
            });
        });
    }

    /// <summary>
    /// Sends a POST for each selected path that has a POST operation for its resource and collects
    /// tables from the responses. No paging helper runs here; a URL is sent again only while
    /// HasNext stays true and the response yields rows. Only failed responses are recorded in
    /// Responses.
    /// </summary>
    public APIResponseInfo ExportData()
    {
        var filter = ResourceFilters?.FirstOrDefault();
        var selectedResource = string.Empty;

        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        var inputResourcePaths = new List<KeyValuePair<string, OpenApiPathItem>>();

        if (ResourceFilters != null)
        {
            var resources = new List<string>();
            resources = ResourceFilters.Select(s => s.Resource).ToList();

            // With filters, only paths whose x-resource names a filtered resource are used.
            // Without them every path with x-resource qualifies, but GetResourceUrls then finds no
            // ParamFilter and builds no URLs.
            inputResourcePaths = OAS.Paths.Where(s => s.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension item) && resources.Contains(((OpenApiPrimitive<string>)item).Value)).ToList();
        }
        else
        {
            inputResourcePaths = OAS.Paths.Where(s => s.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension item)).ToList();
        }

        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;
        foreach (var path in inputResourcePaths)
        {

            string prefix = null;
            // x-domain-prefix turns the base URI into a per-path base through PrefixSubdomain.
            // Paths without it reset TempBaseUri to empty, so a prefix set for an earlier path
            // does not carry over.
            if (path.Value.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
            {
                string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
                prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
                RestClient.TempBaseUri = prefix;
            }
            else
            {
                RestClient.TempBaseUri = string.Empty;
            }

            path.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension resourceName);
            string resName = ((OpenApiPrimitive<string>)resourceName).Value;

            var importResource = RPXml.Resources.Resource
                .FirstOrDefault(r => r.Name.Equals(resName));

            // The operation is found by resource name and POST method; a path without one is
            // skipped.
            var operation = RestApiUtilityManager.GetOperationByMethod(OAS, resName, RestMethod.POST);
            if (operation == null)
                continue;

            var resourceUrls = GetResourceUrls(path, operation.OperationId);

            // Without an RPXml definition the request is still sent, but GetTablesFromResponse
            // returns no tables and a count of zero, which ends the loop after one call per URL.
            if (importResource != null)
            {
                var property = importResource.KeyProperties?.Property;

                foreach (var key in importResource.ImportEntry)
                {
                    if (property != null)
                        key.Property.AddRange(property.Where(p => !key.Property.Contains(p)).ToList());

                    key.Property = key.Property.OrderBy(s => s.Level).ToList();
                }
            }
            // Custom parameters replace same-named row parameters; e.g. an Authorization header
            // from a row is dropped in favour of the one from CustomValues.
            foreach (RestParameter param in CustomValues.ParameterList)
            {
                resourceUrls.ForEach(r =>
                {
                    r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                    r.Parameters.Add(param);
                });
            }

            var lstDataTable = new List<DataTable>();
            foreach (var resourceUrl in resourceUrls)
            {
                RestClient.ResourceUri = resourceUrl.ResourceUri;

                do
                {
                    RestClient.Parameters.AddRange(resourceUrl.Parameters);
                    if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                    {
                        RestClient.Url = resourceUrl.Url;
                    }

                    var response = RestClient.PostSync();

                    // Failed responses are logged and recorded inside GetTablesFromResponse;
                    // successful ones only contribute tables and a row count.
                    error = GetTablesFromResponse(response, path.Key, resName, resourceUrl.ResourceUri, importResource, ref apiResponseInfo, out List <DataTable> tempTables, out int recordsCnt);

                   
                    if (error)
                    {
                        break;
                    }

                    lstDataTable.AddRange(tempTables);
                    RestClient.Parameters.Clear();
                    if (recordsCnt == 0)
                        resourceUrl.HasNext = false;
                }
                while (resourceUrl.HasNext);

                // As in ImportData, a failure skips the rest of this path's URLs but lets the next
                // path run.
                if (error)
                {
                    RestClient.Parameters.Clear();
                    error = false;
                    break;
                }
            }

            ds.Tables.AddRange(lstDataTable.ToArray());
        }

        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Sends PATCH requests for one resource, chosen by filter.Resource, with the operation picked
    /// by HTTP method rather than by operation id as in PatchData. The RPXml resource must match
    /// both the name and that operation's id.
    /// </summary>
    public APIResponseInfo PatchDataV1(ResourceFilter filter = null)
    {
        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        // A passed filter replaces ResourceFilters with just itself; without one the first stored
        // filter is used; with neither, an empty result returns before any request.
        if (filter != null)
        {
            ResourceFilters = new List<ResourceFilter>();
            ResourceFilters.Add(filter);
        }
        else if (filter == null && ResourceFilters != null)
        {
            filter = ResourceFilters[0];
        }
        else if (filter == null && ResourceFilters == null)
        {
            return apiResponseInfo;
        }

        var selectedResource = string.Empty;

        selectedResource = filter.Resource;
        // FirstOrDefault on the path dictionary yields a pair with a null Value when nothing
        // matches, so the reads below expect a path whose x-resource equals the resource.
        var inputResourcePath = OAS.Paths.FirstOrDefault(s => s.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension item) && selectedResource.Equals(((OpenApiPrimitive<string>)item).Value));


        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;

        string prefix = null;

        inputResourcePath.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension resourceName);
        if (inputResourcePath.Value.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
        {
            string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
            prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
            RestClient.TempBaseUri = prefix;
        }
        else
        {
            RestClient.TempBaseUri = string.Empty;
        }

        string resName = ((OpenApiPrimitive<string>)resourceName).Value;

        // With no PATCH operation for the resource the empty result is returned.
        var operation = RestApiUtilityManager.GetOperationByMethod(OAS, resName, RestMethod.PATCH);
        if (operation == null)
            return apiResponseInfo;

        var importResource = RPXml.Resources.Resource
            .FirstOrDefault(r => r.Name.Equals(resName) && r.OperationId.Equals(operation.OperationId));

        var resourceUrls = GetResourceUrls(inputResourcePath, operation.OperationId);

        if (importResource != null)
        {
            var property = importResource.KeyProperties?.Property;

            foreach (var key in importResource.ImportEntry)
            {
                if (property != null)
                    key.Property.AddRange(property.Where(p => !key.Property.Contains(p)).ToList());

                key.Property = key.Property.OrderBy(s => s.Level).ToList();
            }
        }
        foreach (RestParameter param in CustomValues.ParameterList)
        {
            resourceUrls.ForEach(r =>
            {
                r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                r.Parameters.Add(param);
            });
        }

        var lstDataTable = new List<DataTable>();
        foreach (var resourceUrl in resourceUrls)
        {
            RestClient.ResourceUri = resourceUrl.ResourceUri;

            do
            {
                RestClient.Parameters.AddRange(resourceUrl.Parameters);
                if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                {
                    RestClient.Url = resourceUrl.Url;
                }

                var response = RestClient.PatchSync();
                error = GetTablesFromResponse(response, inputResourcePath.Key, resName, resourceUrl.ResourceUri, importResource, ref apiResponseInfo, out List<DataTable> tempTables, out int recordsCnt);

                if (error)
                {
                    break;
                }
                // PatchCount counts successful requests, not rows; a URL sent twice counts 2.
                apiResponseInfo.PatchCount++;

                lstDataTable.AddRange(tempTables);
                RestClient.Parameters.Clear();
                if (recordsCnt == 0)
                    resourceUrl.HasNext = false;
            }
            while (resourceUrl.HasNext);

            if (error)
            {
                RestClient.Parameters.Clear();
                error = false;
                break;
            }
        }

        RestApiUtilityManager.AddTableToDataSet(ds, lstDataTable);
        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Sends POST requests for the resource named by filter.Resource and the operation named by
    /// filter.OperationId. Unlike the export methods it builds URLs with paging information, and
    /// after each non-empty page it advances PayloadOffset paging inside the request body.
    /// </summary>
    public APIResponseInfo PostDataV1(ResourceFilter filter = null)
    {
        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        if (filter != null)
        {
            ResourceFilters = new List<ResourceFilter>();
            ResourceFilters.Add(filter);
        }
        else if (filter == null && ResourceFilters != null)
        {
            filter = ResourceFilters[0];
        }
        else if (filter == null && ResourceFilters == null)
        {
            return apiResponseInfo;
        }

        var selectedResource = string.Empty;

        selectedResource = filter.Resource;
        // The path is looked up by resource name through GetPathByResource rather than by
        // operation id.
        var inputResourcePath = RestApiUtilityManager.GetPathByResource(OAS, selectedResource);


        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;

        string prefix = null;

        inputResourcePath.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension resourceName);
        if (inputResourcePath.Value.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
        {
            string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
            prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
            RestClient.TempBaseUri = prefix;
        }
        else
        {
            RestClient.TempBaseUri = string.Empty;
        }

        string resName = ((OpenApiPrimitive<string>)resourceName).Value;
        var operation = RestApiUtilityManager.GetOperationById(OAS, filter.OperationId);
        if (operation == null)
            return apiResponseInfo;

        // The RPXml resource must match both the resource name and the operation id.
        var importResource = RPXml.Resources.Resource
            .FirstOrDefault(r => r.Name.Equals(resName) && r.OperationId.Equals(operation.OperationId));

        // Page type and page parameters come from the operation's x-pagination and the filter's
        // report mapping; ComputePaging is never called, so Offset and token paging set no
        // parameters in this method.
        var resourceUrlsWithPaging = GetResourceUrlsWithPaging(inputResourcePath, operation, resName,out bool doPaging);

        if (importResource != null)
        {
            var property = importResource.KeyProperties?.Property;

            foreach (var key in importResource.ImportEntry)
            {
                if (property != null)
                    key.Property.AddRange(property.Where(p => !key.Property.Contains(p)).ToList());

                key.Property = key.Property.OrderBy(s => s.Level).ToList();
            }
        }
        foreach (RestParameter param in CustomValues.ParameterList)
        {
            resourceUrlsWithPaging.ForEach(r =>
            {
                r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                r.Parameters.Add(param);
            });
        }

        var lstDataTable = new List<DataTable>();
        foreach (var resourceUrl in resourceUrlsWithPaging)
        {
            RestClient.ResourceUri = resourceUrl.ResourceUri;

            do
            {
                RestClient.Parameters.AddRange(resourceUrl.Parameters);
                if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                {
                    RestClient.Url = resourceUrl.Url;
                }

                var response = RestClient.PostSync();
                error = GetTablesFromResponse(response, inputResourcePath.Key, resName, resourceUrl.ResourceUri, importResource, ref apiResponseInfo, out List<DataTable> tempTables, out int recordsCnt);

                if (error)
                {
                    break;
                }
                apiResponseInfo.PostCount++;

                lstDataTable.AddRange(tempTables);
                RestClient.Parameters.Clear();
                // The loop leaves at the first empty page without running PostComputePaging.
                if (recordsCnt == 0)
                {
                    resourceUrl.HasNext = false;
                    break;
                }

                // Only PayloadOffset is advanced here; PostComputePaging adds size to start in the
                // JSON body, and a missing path ends paging.
                if (resourceUrl.PageType == PageType.PayloadOffset)
                {
                    PostComputePaging(response, resourceUrl, operation);
                }
            }
            while (resourceUrl.HasNext);

            if (error)
            {
                RestClient.Parameters.Clear();
                error = false;
                break;
            }
        }

        RestApiUtilityManager.AddTableToDataSet(ds, lstDataTable);
        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Prepares requests from the GAICntx, configures authentication, then runs each request
    /// through the method for its HTTP verb and folds the results together. The first non-null
    /// result becomes the accumulator: counts and Responses are summed into it and tables merged by
    /// name. An exception stops the remaining requests and is returned as HasError with its
    /// combined message. Afterwards, for OAuth2 connections, a detected OAuth error refreshes the
    /// token and replaces the Authorization parameter for later calls; the current result is
    /// returned unchanged.
    /// </summary>
    public APIResponseInfo MakeAPICalls(GAICntx gaiCntx)
    {

        var auth = gaiCntx.ActiveDBConn.XMLConnection.Auth;

        var check403ForOAuth = false;

        List<ResourceFilter> requests = RestApiUtilityManager.PrepareRequests(gaiCntx);

        if (auth != null)
        {
            // Custom OAuth flow: Dynamic mode first fetches a token through
            // GetCustomOAuthAccessToken, passing this manager; both modes then fill
            // resource-request parameters when configured and add the custom parameters from
            // GetCustomParams.
            if (auth.Type == AlfaSecuritySchemeType.OAuth && auth.Flow == OAuth2Flow.Custom)
            {
                if (auth.Mode == AuthMode.Dynamic)
                {
                    RestApiUtilityManager.GetCustomOAuthAccessToken(this, Cntx, gaiCntx.ActiveDBConn);
                    if (auth.ResourceRequest != null)
                    {
                        RestApiUtilityManager.FillResourceRequestParams(auth);
                    }
                    foreach (RestParameter restParameter in RestApiUtilityManager.GetCustomParams(auth))
                    {
                        CustomValues.ParameterList.Add(restParameter);
                    }
                }
                else
                {
                    if (auth.ResourceRequest != null)
                    {
                        RestApiUtilityManager.FillResourceRequestParams(auth);
                    }
                    foreach (RestParameter restParameter in RestApiUtilityManager.GetCustomParams(auth))
                    {
                        CustomValues.ParameterList.Add(restParameter);
                    }
                }
            }
            else
            {
                // Other schemes add custom parameters only when a resource request is configured,
                // and always add the parameter built by GetAuthParams.
                if (auth.ResourceRequest != null)
                {
                    RestApiUtilityManager.FillResourceRequestParams(auth);
                    foreach (RestParameter restParameter in RestApiUtilityManager.GetCustomParams(auth))
                    {
                        CustomValues.ParameterList.Add(restParameter);
                    }
                }

                var authParameter = RestApiUtilityManager.GetAuthParams(auth);
                CustomValues.ParameterList.Add(authParameter);

                // Only OAuth2 arms the post-run refresh. When CheckAuth returns true the
                // Authorization parameter is rebuilt, so the list holds the new one rather than
                // the value added just above.
                check403ForOAuth = auth.Type == AlfaSecuritySchemeType.OAuth2;
                if (RestApiUtilityManager.CheckAuth(gaiCntx, auth))
                {
                    CustomValues.RemoveParameter("Authorization");
                    var restParam = RestApiUtilityManager.GetAuthParams(auth);
                    CustomValues.ParameterList.Add(restParam);
                }
            }
        }
        
        APIResponseInfo result = null;
        // Starts at -1 so the first saved file gets index 0; FileCount stays -1 when no file is
        // saved.
        var noOfFileCreated = -1;
        try
        {
            foreach (var request in requests)
            {
                // The operation's success content type becomes an Accept header only if none
                // exists yet; CustomValues persists, so the first request's type is kept for every
                // later request on this instance.
                var successResponseContentType = RestApiUtilityManager.GetSuccessResponseContentType(RestApiUtilityManager.GetOperationById(OAS, request.OperationId));
                if (successResponseContentType != null)
                {
                    if (!CustomValues.ParameterList.Any(p => p.Name.Equals("Accept")))
                    {
                        var acceptParam = new RestParameter();
                        acceptParam.Name = "Accept";
                        acceptParam.Value = successResponseContentType;
                        acceptParam.Type = RestParameterType.HttpHeader;
                        CustomValues.ParameterList.Add(acceptParam);
                    }
                }

                APIResponseInfo response = null;
                if (request.RestMethod == RestMethod.GET)
                {
                    response = GetData(request);
                }

                if (request.RestMethod == RestMethod.POST)
                {
                    response = PostData(request);
                }
                else if (request.RestMethod == RestMethod.PATCH)
                {
                    response = PatchData(request);
                }
                else if (request.RestMethod == RestMethod.DELETE)
                {
                    response = DeleteData(request);
                }

                // Verbs with no handler here leave response null and are skipped.
                if (response == null)
                    continue;

                if (result == null)
                    result = response;
                else
                {
                    result.PostCount += response.PostCount;
                    result.PatchCount += response.PatchCount;
                    result.DeleteCount += response.DeleteCount;
                    result.Responses.AddRange(response.Responses);
                }

                // The first response is the accumulator itself, so its tables are not merged into
                // themselves.
                if (result != response)
                {
                    foreach (DataTable responseDt in response.Data.Tables)
                    {
                        bool tableExists = false;
                        foreach (DataTable resultDt in result.Data.Tables)
                        {
                            if (resultDt.TableName.Equals(responseDt.TableName))
                            {
                                // Rows are copied by value into the existing table of the same
                                // name.
                                foreach (DataRow row in responseDt.Rows)
                                {
                                    resultDt.Rows.Add(row.ItemArray);
                                }

                                tableExists = true;
                                break;
                            }
                        }
                        if (!tableExists)
                        {
                            // A DataTable can belong to only one DataSet, so a copy is added
                            // instead of the original.
                            DataTable tempTable = responseDt.Copy();
                            result.Data.Tables.Add(tempTable);
                        }
                    }
                }

                // With split imports, as soon as any table reaches 100 rows the whole accumulated
                // result is saved to a numbered file and Clear is called on it, so rows are
                // written in batches. Example: three saves give indexes 0, 1 and 2 and a final
                // FileCount of 2.
                if (gaiCntx.ProcessImport && gaiCntx.SplitData)
                {
                    foreach (DataTable dt in result.Data.Tables)
                    {
                        if (dt.Rows.Count >= 100)
                        {
                            noOfFileCreated++;
                            RestApiUtilityManager.SaveFile(result, gaiCntx.ImportFileName, noOfFileCreated);
                            result.Clear();
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An exception is logged and recorded on the result; requests after the failing one
            // are not run.
            FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions());
            if (result == null)
                result = new APIResponseInfo();
            result.HasError = true;
            result.ErrorMessage = ex.GetCombinedMessageFromExceptions();
        }

        result.FileCount = noOfFileCreated;
        // The refresh prepares later calls; the result returned still carries the error responses.
        if (check403ForOAuth && (result.CheckOAuthError() != null))
        {
            RestApiUtilityManager.RefreshOAuth(Cntx, gaiCntx.ActiveDBConn);
            CustomValues.RemoveParameter("Authorization");
            var restParam = RestApiUtilityManager.GetAuthParams(auth);
            CustomValues.ParameterList.Add(restParam);
        }

        return result;
    }

    /// <summary>
    /// Same flow as ExportData, but sends PUT with the resource's PUT operation.
    /// </summary>
    public APIResponseInfo ExportDataAsFile()
    {
        var filter = ResourceFilters?.FirstOrDefault();
        var selectedResource = string.Empty;

        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        var inputResourcePaths = new List<KeyValuePair<string, OpenApiPathItem>>();

        if (ResourceFilters != null)
        {
            var resources = new List<string>();
            resources = ResourceFilters.Select(s => s.Resource).ToList();

            inputResourcePaths = OAS.Paths.Where(s => s.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension item) && resources.Contains(((OpenApiPrimitive<string>)item).Value)).ToList();
        }
        else
        {
            inputResourcePaths = OAS.Paths.Where(s => s.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension item)).ToList();
        }

        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;
        foreach (var path in inputResourcePaths)
        {
            
            string prefix = null;
            if (path.Value.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
            {
                string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
                prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
                RestClient.TempBaseUri = prefix;
            }
            else
            {
                RestClient.TempBaseUri = string.Empty;
            }

            path.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension resourceName);
            string resName = ((OpenApiPrimitive<string>)resourceName).Value;

            var importResource = RPXml.Resources.Resource
                .FirstOrDefault(r => r.Name.Equals(resName));

            var operation = RestApiUtilityManager.GetOperationByMethod(OAS, resName, RestMethod.PUT);
            if (operation == null)
                continue;

            var resourceUrls = GetResourceUrls(path, operation.OperationId);

            if (importResource != null)
            {
                var property = importResource.KeyProperties?.Property;

                foreach (var key in importResource.ImportEntry)
                {
                    if (property != null)
                        key.Property.AddRange(property.Where(p => !key.Property.Contains(p)).ToList());

                    key.Property = key.Property.OrderBy(s => s.Level).ToList();
                }
            }
            foreach (RestParameter param in CustomValues.ParameterList)
            {
                resourceUrls.ForEach(r =>
                {
                    r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                    r.Parameters.Add(param);
                });
            }

            var lstDataTable = new List<DataTable>();
            foreach (var resourceUrl in resourceUrls)
            {
                RestClient.ResourceUri = resourceUrl.ResourceUri;

                do
                {
                    RestClient.Parameters.AddRange(resourceUrl.Parameters);
                    if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                    {
                        RestClient.Url = resourceUrl.Url;
                    }

                    var response = RestClient.PutSync();

                    error = GetTablesFromResponse(response, path.Key, resName, resourceUrl.ResourceUri, importResource, ref apiResponseInfo, out List<DataTable> tempTables, out int recordsCnt);

                    if (error)
                    {
                        break;
                    }

                    lstDataTable.AddRange(tempTables);
                    RestClient.Parameters.Clear();
                    if (recordsCnt == 0)
                        resourceUrl.HasNext = false;
                }
                while (resourceUrl.HasNext);

                if (error)
                {
                    RestClient.Parameters.Clear();
                    error = false;
                    break;
                }
            }

            ds.Tables.AddRange(lstDataTable.ToArray());
        }

        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Runs one GET operation chosen by filter.OperationId, with the path, RPXml resource and URLs
    /// all located by that id. Paging is full: ComputePaging before each request and
    /// PostComputePaging after each non-empty page. The id is also passed as the resource name to
    /// GetResourceUrlsWithPaging, whose filter lookup compares it with Resource, so the stored
    /// filter's Resource is expected to equal its OperationId.
    /// </summary>
    public APIResponseInfo GetData (ResourceFilter filter = null)
    {
        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        if (filter != null)
        {
            ResourceFilters = new List<ResourceFilter>();
            ResourceFilters.Add(filter);
        }
        else if (filter == null && ResourceFilters != null)
        {
            filter = ResourceFilters[0];
        }
        else if (filter == null && ResourceFilters == null)
        {
            return apiResponseInfo;
        }

        var selectedResource = string.Empty;
        selectedResource = filter.OperationId;
        var inputResourcePath = RestApiUtilityManager.GetPathByOperationId(OAS, selectedResource);

        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;

        string prefix = null;
        if (inputResourcePath.Value.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
        {
            string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
            prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
            RestClient.TempBaseUri = prefix;
        }
        else
        {
            RestClient.TempBaseUri = string.Empty;
        }

        var operation = RestApiUtilityManager.GetOperationById(OAS, selectedResource);
        if (operation == null)
            return apiResponseInfo;

        // Here the RPXml resource is matched on operation id alone.
        var importResource = RPXml.Resources.Resource
            .FirstOrDefault(r => r.OperationId.Equals(operation.OperationId));

        var resourceUrlsWithPaging = GetResourceUrlsWithPaging(inputResourcePath, operation, selectedResource,out bool doPaging);

        if (importResource != null)
        {
            var property = importResource.KeyProperties?.Property;

            foreach (var key in importResource.ImportEntry)
            {
                if (property != null)
                    key.Property.AddRange(property.Where(p => !key.Property.Contains(p)).ToList());

                key.Property = key.Property.OrderBy(s => s.Level).ToList();
            }
        }
        foreach (RestParameter param in CustomValues.ParameterList)
        {
            resourceUrlsWithPaging.ForEach(r =>
            {
                r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                r.Parameters.Add(param);
            });
        }

        var lstDataTable = new List<DataTable>();

        foreach (var resourceUrl in resourceUrlsWithPaging)
        {
            RestClient.ResourceUri = resourceUrl.ResourceUri;
            do
            {
                // doPaging is false when the filter disables paging or the operation has no
                // x-pagination.
                if (doPaging)
                {
                    ComputePaging(resourceUrl, operation);
                }
                RestClient.Parameters.AddRange(resourceUrl.Parameters);
                if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                {
                    RestClient.Url = resourceUrl.Url;
                }

                var response = RestClient.GetSync();

                error = GetTablesFromResponse(response, inputResourcePath.Key, selectedResource, resourceUrl.ResourceUri, importResource, ref apiResponseInfo, out List<DataTable> tempTables, out int recordsCnt);

                if (error)
                {
                    break;
                }
                apiResponseInfo.PostCount++;

                lstDataTable.AddRange(tempTables);

                RestClient.Parameters.Clear();
                // A page with rows hands the response to PostComputePaging, which sets the next
                // token, link or body offset.
                if (recordsCnt == 0)
                    resourceUrl.HasNext = false;
                else
                    PostComputePaging(response, resourceUrl, operation);
            } while (resourceUrl.HasNext);

            if (error)
            {
                RestClient.Parameters.Clear();
                error = false;
                break;
            }
        }

        RestApiUtilityManager.AddTableToDataSet(ds, lstDataTable);
        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Sends one PATCH per filter row for the operation named by filter.OperationId. No paging
    /// helper runs; PatchCount counts successful requests, and the first failure skips the
    /// remaining rows.
    /// </summary>
    public APIResponseInfo PatchData(ResourceFilter filter = null)
    {
        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        if (filter != null)
        {
            ResourceFilters = new List<ResourceFilter>();
            ResourceFilters.Add(filter);
        }
        else if (filter == null && ResourceFilters != null)
        {
            filter = ResourceFilters[0];
        }
        else if (filter == null && ResourceFilters == null)
        {
            return apiResponseInfo;
        }

        var selectedResource = string.Empty;
        selectedResource = filter.OperationId;
        var inputResourcePath = RestApiUtilityManager.GetPathByOperationId(OAS, selectedResource);

        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;

        string prefix = null;
        if (inputResourcePath.Value.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
        {
            string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
            prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
            RestClient.TempBaseUri = prefix;
        }
        else
        {
            RestClient.TempBaseUri = string.Empty;
        }

        var operation = RestApiUtilityManager.GetOperationById(OAS, selectedResource);
        if (operation == null)
            return apiResponseInfo;

        var importResource = RPXml.Resources.Resource
            .FirstOrDefault(r => r.OperationId.Equals(operation.OperationId));

        // URLs are built without paging information, one per row of the matching ParamFilter.
        var resourceUrls = GetResourceUrls(inputResourcePath, operation.OperationId);

        if (importResource != null)
        {
            var property = importResource.KeyProperties?.Property;

            foreach (var key in importResource.ImportEntry)
            {
                if (property != null)
                    key.Property.AddRange(property.Where(p => !key.Property.Contains(p)).ToList());

                key.Property = key.Property.OrderBy(s => s.Level).ToList();
            }
        }
        foreach (RestParameter param in CustomValues.ParameterList)
        {
            resourceUrls.ForEach(r =>
            {
                r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                r.Parameters.Add(param);
            });
        }

        var lstDataTable = new List<DataTable>();
        foreach (var resourceUrl in resourceUrls)
        {
            RestClient.ResourceUri = resourceUrl.ResourceUri;

            do
            {
                RestClient.Parameters.AddRange(resourceUrl.Parameters);
                if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                {
                    RestClient.Url = resourceUrl.Url;
                }

                var response = RestClient.PatchSync();
                error = GetTablesFromResponse(response, inputResourcePath.Key, selectedResource, resourceUrl.ResourceUri, importResource, ref apiResponseInfo, out List<DataTable> tempTables, out int recordsCnt);

                if (error)
                {
                    break;
                }
                apiResponseInfo.PatchCount++;

                lstDataTable.AddRange(tempTables);
                RestClient.Parameters.Clear();
                if (recordsCnt == 0)
                    resourceUrl.HasNext = false;
            }
            while (resourceUrl.HasNext);

            if (error)
            {
                RestClient.Parameters.Clear();
                error = false;
                break;
            }
        }

        RestApiUtilityManager.AddTableToDataSet(ds, lstDataTable);
        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Sends one POST per filter row for the operation named by filter.OperationId. URLs carry
    /// paging information, and PayloadOffset paging advances the body offset after each non-empty
    /// page; the first empty page ends that URL.
    /// </summary>
    public APIResponseInfo PostData(ResourceFilter filter = null)
    {
        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        if (filter != null)
        {
            ResourceFilters = new List<ResourceFilter>();
            ResourceFilters.Add(filter);
        }
        else if (filter == null && ResourceFilters != null)
        {
            filter = ResourceFilters[0];
        }
        else if (filter == null && ResourceFilters == null)
        {
            return apiResponseInfo;
        }

        var selectedResource = string.Empty;
        selectedResource = filter.OperationId;
        var inputResourcePath = RestApiUtilityManager.GetPathByOperationId(OAS, selectedResource);

        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;

        string prefix = null;
        if (inputResourcePath.Value.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
        {
            string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
            prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
            RestClient.TempBaseUri = prefix;
        }
        else
        {
            RestClient.TempBaseUri = string.Empty;
        }

        var operation = RestApiUtilityManager.GetOperationById(OAS, filter.OperationId);
        if (operation == null)
            return apiResponseInfo;

        var importResource = RPXml.Resources.Resource
            .FirstOrDefault(r => r.OperationId.Equals(operation.OperationId));

        // filter.OperationId is also the name used to find the filter inside
        // GetResourceUrlsWithPaging.
        var resourceUrlsWithPaging = GetResourceUrlsWithPaging(inputResourcePath, operation, filter.OperationId,out bool doPaging);

        if (importResource != null)
        {
            var property = importResource.KeyProperties?.Property;

            foreach (var key in importResource.ImportEntry)
            {
                if (property != null)
                    key.Property.AddRange(property.Where(p => !key.Property.Contains(p)).ToList());

                key.Property = key.Property.OrderBy(s => s.Level).ToList();
            }
        }
        foreach (RestParameter param in CustomValues.ParameterList)
        {
            resourceUrlsWithPaging.ForEach(r =>
            {
                r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                r.Parameters.Add(param);
            });
        }

        var lstDataTable = new List<DataTable>();
        foreach (var resourceUrl in resourceUrlsWithPaging)
        {
            RestClient.ResourceUri = resourceUrl.ResourceUri;

            do
            {
                RestClient.Parameters.AddRange(resourceUrl.Parameters);
                if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                {
                    RestClient.Url = resourceUrl.Url;
                }

                var response = RestClient.PostSync();
                error = GetTablesFromResponse(response, inputResourcePath.Key, filter.OperationId, resourceUrl.ResourceUri, importResource, ref apiResponseInfo, out List<DataTable> tempTables, out int recordsCnt);

                if (error)
                {
                    break;
                }
                apiResponseInfo.PostCount++;

                lstDataTable.AddRange(tempTables);
                RestClient.Parameters.Clear();
                if (recordsCnt == 0)
                {
                    resourceUrl.HasNext = false;
                    break;
                }

                if(resourceUrl.PageType == PageType.PayloadOffset)
                {
                    PostComputePaging(response, resourceUrl, operation);
                }
            }
            while (resourceUrl.HasNext);

            if (error)
            {
                RestClient.Parameters.Clear();
                error = false;
                break;
            }
        }

        RestApiUtilityManager.AddTableToDataSet(ds, lstDataTable);
        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Sends one DELETE per filter row for the operation named by filter.OperationId. DeleteCount
    /// counts successful requests, and the first failure skips the remaining rows.
    /// </summary>
    public APIResponseInfo DeleteData(ResourceFilter filter = null)
    {
        APIResponseInfo apiResponseInfo = new APIResponseInfo();

        if (filter != null)
        {
            ResourceFilters = new List<ResourceFilter>();
            ResourceFilters.Add(filter);
        }
        else if (filter == null && ResourceFilters != null)
        {
            filter = ResourceFilters[0];
        }
        else if (filter == null && ResourceFilters == null)
        {
            return apiResponseInfo;
        }

        var selectedResource = string.Empty;
        selectedResource = filter.OperationId;
        var inputResourcePath = RestApiUtilityManager.GetPathByOperationId(OAS, selectedResource);

        var ds = new DataSet();
        ds.DataSetName = "Data";

        var error = false;

        string prefix = null;
        if (inputResourcePath.Value.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
        {
            string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
            prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
            RestClient.TempBaseUri = prefix;
        }
        else
        {
            RestClient.TempBaseUri = string.Empty;
        }

        var operation = RestApiUtilityManager.GetOperationById(OAS, selectedResource);
        if (operation == null)
            return apiResponseInfo;

        var importResource = RPXml.Resources.Resource
            .FirstOrDefault(r => r.OperationId.Equals(operation.OperationId));

        var resourceUrls = GetResourceUrls(inputResourcePath, operation.OperationId);

        if (importResource != null)
        {
            var property = importResource.KeyProperties?.Property;

            foreach (var key in importResource.ImportEntry)
            {
                if (property != null)
                    key.Property.AddRange(property.Where(p => !key.Property.Contains(p)).ToList());

                key.Property = key.Property.OrderBy(s => s.Level).ToList();
            }
        }
        foreach (RestParameter param in CustomValues.ParameterList)
        {
            resourceUrls.ForEach(r =>
            {
                r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                r.Parameters.Add(param);
            });
        }

        var lstDataTable = new List<DataTable>();
        foreach (var resourceUrl in resourceUrls)
        {
            RestClient.ResourceUri = resourceUrl.ResourceUri;

            do
            {
                RestClient.Parameters.AddRange(resourceUrl.Parameters);
                if (!string.IsNullOrWhiteSpace(resourceUrl.Url))
                {
                    RestClient.Url = resourceUrl.Url;
                }

                var response = RestClient.DeleteSync();
                error = GetTablesFromResponse(response, inputResourcePath.Key, selectedResource, resourceUrl.ResourceUri, importResource, ref apiResponseInfo, out List<DataTable> tempTables, out int recordsCnt);

                if (error)
                {
                    break;
                }
                apiResponseInfo.DeleteCount++;

                lstDataTable.AddRange(tempTables);
                RestClient.Parameters.Clear();
                if (recordsCnt == 0)
                    resourceUrl.HasNext = false;
            }
            while (resourceUrl.HasNext);

            if (error)
            {
                RestClient.Parameters.Clear();
                error = false;
                break;
            }
        }

        RestApiUtilityManager.AddTableToDataSet(ds, lstDataTable);
        apiResponseInfo.Data = ds;
        return apiResponseInfo;
    }

    /// <summary>
    /// Turns one response into a table for one import entry. Inactive entries and blank bodies give
    /// an empty table named after the entry. Response properties fill rows from the JSON, Request
    /// properties copy URL segments and Header properties copy header values into every row, and a
    /// BriritorID column is always present.
    /// </summary>
    public static DataTable ReadResponse(ResponseInfo responseInfo)
    {
        var response = responseInfo.Response;
        var importEntry = responseInfo.importEntry;

        DataTable aOPDataTable = new DataTable();
        // The entry name is the key the callers use to merge pages and entries into one table.
        aOPDataTable.TableName = importEntry.Name;

        if (!importEntry.IsActive)
        {
            return aOPDataTable;
        }

        // Template and actual URL split into segments that line up by position: template
        // /accounts/{id}/items, with the strings passed to RemoveString taken out, and URL
        // accounts/42/items put id and 42 at index 1, so a Request property with Path id reads 42.
        List<string> reqParams = responseInfo.Path.Trim('/').RemoveString(new[] { "{", "}" }).Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries).ToList();
        string requestUrl = responseInfo.RequestUrl.Trim('/');

        FileHelper.WriteToLogHelper(response.RequestMessage.RequestUri.AbsoluteUri, LogSubjects.General, LogHelperType.Debug);

        List<string> reqParamValues = requestUrl.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries).ToList();
        

        // .Result blocks until the body is read; this method is synchronous throughout.
        var json = response.Content.ReadAsStringAsync().Result;
        var reqBody = response.RequestMessage.Content?.ReadAsStringAsync()?.Result;
        FileHelper.WriteToLogHelper("Response Content:" + json, LogSubjects.General, LogHelperType.Info);
        FileHelper.WriteToLogHelper("Request Content:" + reqBody, LogSubjects.General, LogHelperType.Info);
        if (string.IsNullOrWhiteSpace(json))
        {
            return aOPDataTable;
        }
        JToken jsonToken = JToken.Parse(json);

        // Without EntryPath each Response property's JSON path is read separately, and the Path,
        // ParentPath and ConfigPath columns track which JSON element each row belongs to.
        if (string.IsNullOrWhiteSpace(importEntry.EntryPath))
        {
            AddColumnsToDataTable(false, importEntry.Property, aOPDataTable);
            aOPDataTable.Columns.Add("Path");
            aOPDataTable.Columns.Add("ParentPath");
            aOPDataTable.Columns.Add("ConfigPath");

            // From must be exactly "Response" here, while AddColumnsToDataTable compares it
            // ignoring case.
            foreach (var property in importEntry.Property)
            {
                if (property.From.Equals("Response"))
                    ReadFromResponse(jsonToken, property, aOPDataTable);
            }
        }
        else
        {
            AddColumnsToDataTable(false, importEntry.Property, aOPDataTable);

            // With EntryPath, every selected token is one record; the list overload builds rows
            // only from array tokens, filling cells by position.
            ReadFromResponse(jsonToken.SelectTokens(importEntry.EntryPath).ToList(), aOPDataTable);
        }

        // Header columns are added after the data columns, so they come last.
        AddColumnsToDataTable(true, importEntry.Property, aOPDataTable);
        if (!aOPDataTable.Columns.Contains("BriritorID"))
        {
            aOPDataTable.Columns.Add("BriritorID");
        }
        IEnumerable<string> id = new List<string>();
        // A BriritorID header sent with the request marks every row of this response with the
        // source row reference.
        response.RequestMessage.Headers.TryGetValues("BriritorID", out id);
        // TryGetValues sets id to null when the header is absent, so the empty list assigned above
        // never survives.
        if (id != null)
        {
            foreach (DataRow row in aOPDataTable.Rows)
            {
                row["BriritorID"] = id.First();
            }
        }

        foreach (var property in importEntry.Property)
        {
            if(property.From.Equals("Request"))
            {
                // A Request property takes the URL segment at the position of its Path in the
                // template; a Path not in the template is skipped.
                var i = reqParams.IndexOf(property.Path);
                if (i >= 0)
                    foreach (DataRow row in aOPDataTable.Rows)
                    {
                        row[property.Name] = reqParamValues[i];
                    }
            }
        }

        foreach (var property in importEntry.Property)
        {
            if (property.From.Equals("Header"))
            {
                IEnumerable<string> values = new List<string>();
                // Response headers are checked first and request headers second; the first value
                // goes into every row.
                response.Headers.TryGetValues(property.Path, out values);

                if (values == null || values.Count() == 0)
                {
                    response.RequestMessage.Headers.TryGetValues(property.Path, out values);
                }

                if (values != null && values.Count() != 0)
                {
                    foreach (DataRow row in aOPDataTable.Rows)
                    {
                        row[property.Name] = values.First();
                    }
                }
            }
        }

        return aOPDataTable;
    }

    /// <summary>
    /// Prepares paging parameters before each request. PayloadOffset and other types do nothing
    /// here; Link only clears query parameters once a next link is in use.
    /// </summary>
    public static void ComputePaging(ResourceUrl resourceUrl, OpenApiOperation operation)
    {
        switch (resourceUrl.PageType)
        {
            case PageType.ContinuationToken:
                ComputeTokenPaging(resourceUrl, operation);
                break;
            case PageType.Offset:
                OffsetPaging(resourceUrl, operation);
                break;
            case PageType.Link:
                LinkPaging(resourceUrl);
                break;

        }
    }

    /// <summary>
    /// Called after a page with rows. Continuation token: the response header named by the
    /// x-page-token parameter gives the next token, and its absence ends paging. Link: the first
    /// page parameter's JSON path in the body gives the next URL, and a missing or blank value ends
    /// paging. PayloadOffset moves the offset in the body. Offset has no case here because
    /// OffsetPaging advances it before the next call.
    /// </summary>
    public static void PostComputePaging(HttpResponseMessage response, ResourceUrl resourceUrl, OpenApiOperation operation)
    {
        switch (resourceUrl.PageType)
        {
            case PageType.ContinuationToken:
                // The parameter marked x-page-token names the response header that carries the
                // next token.
                var hCTokenParam = operation.Parameters.FirstOrDefault(s => s.Extensions.TryGetValue("x-page-token", out _));
                if (response.Headers.TryGetValues(hCTokenParam.Name, out IEnumerable<string> headerValue))
                {
                    resourceUrl.QContinuationToken = headerValue.First();
                    resourceUrl.HasNext = true;
                }
                else
                {
                    resourceUrl.HasNext = false;
                }
                break;
            case PageType.Link:
                var jsonToken = JToken.Parse(response.Content.ReadAsStringAsync().Result);
                var pageParam = resourceUrl.PageParameters.FirstOrDefault();
                if (pageParam == null)
                {
                    resourceUrl.HasNext = false;
                    return;
                }
                var valueToken = jsonToken.SelectToken(pageParam.Path);
                if (valueToken == null)
                {
                    resourceUrl.HasNext = false;
                    return;
                }

                var linkValue = valueToken.Value<string>();
                if (string.IsNullOrWhiteSpace(linkValue))
                {
                    resourceUrl.HasNext = false;
                    return;
                }
                // HasNext stays as LinkPaging set it, and the next request goes to this link
                // through RestClient.Url.
                resourceUrl.Url = linkValue;
                break;
            case PageType.PayloadOffset:
                PayloadOffsetPaging(resourceUrl, operation);
                break;
        }
    }

    /// <summary>
    /// With no location, returns path, then query, then header parameters in that order; with a
    /// location name, parsed by ToEnum, only that kind. Cookie parameters are returned in neither
    /// case, and any other location gives an empty list. Example: "Query" returns only the query
    /// parameters.
    /// </summary>
    public static List<OpenApiParameter> GetParameters(OpenApiOperation operation, string parameterLocation = null)
    {
        var params1 = new List<OpenApiParameter>();
        if (string.IsNullOrWhiteSpace(parameterLocation))
        {
            params1.AddRange(operation.Parameters.Where(p => p.In == ParameterLocation.Path));
            params1.AddRange(operation.Parameters.Where(p => p.In == ParameterLocation.Query));
            params1.AddRange(operation.Parameters.Where(p => p.In == ParameterLocation.Header));
            return params1;
        }
        // ToEnum parses names such as "Path", which GetResourceUrls passes through
        // ParameterLocation.ToString.
        switch (parameterLocation.ToEnum<ParameterLocation>())
        {
            case ParameterLocation.Header:
                return operation.Parameters.Where(p => p.In == ParameterLocation.Header).ToList();
            case ParameterLocation.Query:
                return operation.Parameters.Where(p => p.In == ParameterLocation.Query).ToList();
            case ParameterLocation.Path:
                return operation.Parameters.Where(p => p.In == ParameterLocation.Path).ToList();
            default: return params1;
        }
    }

    /// <summary>
    /// Posts a form-encoded token request for OAuth2 auth and deserializes the body into an
    /// OAuth2Token. Non-OAuth2 auth returns an empty result with no request. A failed status marks
    /// the result as an external error and records the response.
    /// </summary>
    public APIResponseInfo GetOAuth2Token(IAlfaCntx aCntx, Authentication auth)
    {
        var apiResponseInfo = new APIResponseInfo();
        if (auth.Type != AlfaSecuritySchemeType.OAuth2)
            return apiResponseInfo;

        // Only a TokenRequest with a URL sets the client's Url and form parameters; the content
        // type is set and the post sent in both cases.
        if (!string.IsNullOrWhiteSpace(auth.TokenRequest.Url))
        {
            RestClient.Url = auth.TokenRequest.Url;

            foreach (var param in auth.TokenRequest.RequestParameters.Parameter)
            {
                var restParam = new RestParameter();
                restParam.Name = param.Name;
                restParam.Type = RestParameterType.FormURLEncoded;

                // A value in braces names a property of auth: "{ClientSecret}" sends auth's
                // ClientSecret; other values are sent as written.
                if (param.Value.StartsWith("{"))
                {
                    restParam.Value = GetOAuthParamValue(auth, param);
                }
                else
                    restParam.Value = param.Value;

                RestClient.AddParameter(restParam);
            }
        }

        RestClient.ContentType = RestContentType.ApplicationFormURLEncoded;
        var response = RestClient.PostSync();

        if (!response.IsSuccessStatusCode)
        {
            apiResponseInfo.HasError = apiResponseInfo.HasExternalError = true;

            var responseInfo = new ResponseInfo();
            responseInfo.Response = response;
            responseInfo.RequestUrl = RestClient.Url;
            apiResponseInfo.Responses.Add(responseInfo);
        }

        // The body is deserialized even after a failure, so callers check HasError before using
        // OAuth2Token.
        var oAuth2Token = JsonConvert.DeserializeObject<OAuth2Token>(response.Content.ReadAsStringAsync().Result);
        apiResponseInfo.OAuth2Token = oAuth2Token;

        return apiResponseInfo;
    }

    /// <summary>
    /// Builds and posts a refresh request for OAuth2 auth, by flow. Authorization code uses
    /// RefreshTokenRequest and returns early when it has no URL; password grant reuses
    /// TokenRequest; client credentials uses RefreshTokenRequest when it has a URL and TokenRequest
    /// otherwise. Parameters get form content type, and braced values are read from auth as in
    /// GetOAuth2Token.
    /// </summary>
    public APIResponseInfo RefreshOAuth2Token(IAlfaCntx aCntx, Authentication auth)
    {
        var apiResponseInfo = new APIResponseInfo();
        if (auth.Type != AlfaSecuritySchemeType.OAuth2)
            return apiResponseInfo;

        if (auth.Type == AlfaSecuritySchemeType.OAuth2)
        {
            switch (auth.Flow)
            {
                case OAuth2Flow.AuthorizationCode:
                    if (string.IsNullOrWhiteSpace(auth.RefreshTokenRequest.Url))
                    {
                        return apiResponseInfo;
                    }

                    RestClient.Url = auth.RefreshTokenRequest.Url;
                    foreach (var param in auth.RefreshTokenRequest.RequestParameters.Parameter)
                    {
                        var restParam = new RestParameter();
                        restParam.Name = param.Name;
                        restParam.Type = RestParameterType.FormURLEncoded;
                        restParam.ContentType = "application/x-www-form-urlencoded";

                        if (param.Value.StartsWith("{"))
                        {
                            restParam.Value = GetOAuthParamValue(auth, param);
                        }
                        else
                            restParam.Value = param.Value;

                        RestClient.AddParameter(restParam);
                    }
                    break;
                case OAuth2Flow.PasswordGrant:
                    RestClient.Url = auth.TokenRequest.Url;
                    foreach (var param in auth.TokenRequest.RequestParameters.Parameter)
                    {
                        var restParam = new RestParameter();
                        restParam.Name = param.Name;
                        restParam.Type = RestParameterType.FormURLEncoded;
                        restParam.ContentType = "application/x-www-form-urlencoded";

                        if (param.Value.StartsWith("{"))
                        {
                            restParam.Value = GetOAuthParamValue(auth, param);
                        }
                        else
                            restParam.Value = param.Value;

                        RestClient.AddParameter(restParam);
                    }
                    break;
                case OAuth2Flow.ClientCredentials:
                    // Example: a null RefreshTokenRequest, or one with a blank URL, selects
                    // TokenRequest for both the URL and the parameters.
                    var isRefreshToken = !string.IsNullOrWhiteSpace(auth.RefreshTokenRequest?.Url);
                    RestClient.Url = isRefreshToken ? auth.RefreshTokenRequest.Url : auth.TokenRequest.Url;
                    foreach (var param in isRefreshToken ? auth.RefreshTokenRequest.RequestParameters.Parameter : auth.TokenRequest.RequestParameters.Parameter)
                    {
                        var restParam = new RestParameter();
                        restParam.Name = param.Name;
                        restParam.Type = RestParameterType.FormURLEncoded;
                        restParam.ContentType = "application/x-www-form-urlencoded";

                        if (param.Value.StartsWith("{"))
                        {
                            restParam.Value = GetOAuthParamValue(auth, param);
                        }
                        else
                            restParam.Value = param.Value;

                        RestClient.AddParameter(restParam);
                    }
                    break;
            }
        }

        RestClient.ContentType = RestContentType.ApplicationFormURLEncoded;
        var response = RestClient.PostSync();

        if (!response.IsSuccessStatusCode)
        {
            apiResponseInfo.HasError = apiResponseInfo.HasExternalError = true;

            var responseInfo = new ResponseInfo();
            responseInfo.Response = response;
            responseInfo.RequestUrl = RestClient.Url;
            apiResponseInfo.Responses.Add(responseInfo);
        }

        var oAuth2Token = JsonConvert.DeserializeObject<OAuth2Token>(response.Content.ReadAsStringAsync().Result);
        apiResponseInfo.OAuth2Token = oAuth2Token;

        return apiResponseInfo;
    }

    /// <summary>
    /// Token request for the custom OAuth scheme, sent as form fields like GetOAuth2Token. After
    /// the call, each response parameter read from a header gets the header's values joined with |,
    /// e.g. values a and b give a|b. These values are written into auth's own parameter objects,
    /// which are also returned in ResponseParameters.
    /// </summary>
    public APIResponseInfo GetCustomOAuthToken(IAlfaCntx aCntx, Authentication auth)
    {
        var apiResponseInfo = new APIResponseInfo();
        if (auth.Type != AlfaSecuritySchemeType.OAuth || auth.TokenRequest == null)
            return apiResponseInfo;

        if (!string.IsNullOrWhiteSpace(auth.TokenRequest.Url))
        {
            RestClient.Url = auth.TokenRequest.Url;

            foreach (var param in auth.TokenRequest.RequestParameters.Parameter)
            {
                var restParam = new RestParameter();
                restParam.Name = param.Name;
                restParam.Type = RestParameterType.FormURLEncoded;

                if (param.Value.StartsWith("{"))
                {
                    restParam.Value = GetOAuthParamValue(auth, param);
                }
                else
                    restParam.Value = param.Value;

                RestClient.AddParameter(restParam);
            }
        }

        RestClient.ContentType = RestContentType.ApplicationFormURLEncoded;
        var response = RestClient.PostSync();

        if (!response.IsSuccessStatusCode)
        {
            apiResponseInfo.HasError = apiResponseInfo.HasExternalError = true;

            var responseInfo = new ResponseInfo();
            responseInfo.Response = response;
            responseInfo.RequestUrl = RestClient.Url;
            apiResponseInfo.Responses.Add(responseInfo);
        }

        if (auth.TokenRequest.ResponseParameters != null)
        {
            foreach (var param in auth.TokenRequest.ResponseParameters.Parameter)
            {
                // Only parameters read from headers are filled; others keep their configured
                // value, and a missing header leaves the value unchanged.
                if (param.From == ReadFrom.Header && response.Headers.TryGetValues(param.Path, out var values))
                {
                    var combinedValue = string.Join("|", values);
                    param.Value = combinedValue;
                }
            }
            apiResponseInfo.ResponseParameters = auth.TokenRequest.ResponseParameters.Parameter;
        }
        return apiResponseInfo;
    }

    /// <summary>
    /// Turns each query-string key of uri into a Parameter carrying its value.
    /// </summary>
    public static RequestParameters GetRequestParameters(Uri uri)
    {
        var parameters = new RequestParameters();

        var parsedValue = RestApiClient.GetQueryParams(uri);
        foreach (var key in parsedValue.Keys)
        {
            var parameter = new Parameter();
            parameter.Name = (string)key;
            parameter.Value = parsedValue[(string)key];
            parameters.Parameter.Add(parameter);
        }
        return parameters;
    }

    /// <summary>
    /// Reads the first scheme of the first security requirement; only OAuth2 with an
    /// authorization-code flow gives a request, whose URL is the authorization URL without its
    /// query and whose parameters come from that query. Anything else returns null, and a document
    /// without security requirements throws from First.
    /// </summary>
    public static TokenRequest GetOAuth2AuthorizationRequestFromOAS(OpenApiDocument OAS)
    {
        TokenRequest tokenRequest = null;
        var securityScheme = OAS.SecurityRequirements.First().First().Key;
        if (securityScheme.Type == OAuth2)
        {
            if (securityScheme.Flows.AuthorizationCode != null)
            {
                var flow = securityScheme.Flows.AuthorizationCode;
                tokenRequest = new TokenRequest();
                tokenRequest.Url = RestApiClient.RemoveQueryParam(flow.AuthorizationUrl);
                tokenRequest.RequestParameters = GetRequestParameters(flow.AuthorizationUrl);
            }
        }

        return tokenRequest;
    }


    /// <summary>
    /// Same lookup, but the URL is the flow's token URL; parameters still come from the
    /// authorization URL's query.
    /// </summary>
    public static TokenRequest GetOAuth2TokenRequestFromOAS(OpenApiDocument OAS)
    {
        TokenRequest tokenRequest = null;
        var securityScheme = OAS.SecurityRequirements.First().First().Key;
        if (securityScheme.Type == OAuth2)
        {
            if (securityScheme.Flows.AuthorizationCode != null)
            {
                var flow = securityScheme.Flows.AuthorizationCode;
                tokenRequest = new TokenRequest();
                tokenRequest.Url = RestApiClient.RemoveQueryParam(flow.TokenUrl);
                tokenRequest.RequestParameters = GetRequestParameters(flow.AuthorizationUrl);
            }
        }

        return tokenRequest;
    }

    /// <summary>
    /// Same lookup with the flow's refresh URL; parameters again come from the authorization URL's
    /// query.
    /// </summary>
    public static TokenRequest GetOAuth2RefreshTokenRequestFromOAS(OpenApiDocument OAS)
    {
        TokenRequest tokenRequest = null;
        var securityScheme = OAS.SecurityRequirements.First().First().Key;
        if (securityScheme.Type == OAuth2)
        {
            if (securityScheme.Flows.AuthorizationCode != null)
            {
                var flow = securityScheme.Flows.AuthorizationCode;
                tokenRequest = new TokenRequest();
                tokenRequest.Url = RestApiClient.RemoveQueryParam(flow.RefreshUrl);
                tokenRequest.RequestParameters = GetRequestParameters(flow.AuthorizationUrl);
            }
        }

        return tokenRequest;
    }

    /// <summary>
    /// Resets body, parameters and content type on the shared client so a following request, such
    /// as a token call after a data call, starts without them.
    /// </summary>
    public void Clear()
    {
        RestClient.Request.Content = null;
        RestClient.Parameters.Clear();
        RestClient.ContentType = RestContentType.None;
    }

    /// <summary>
    /// With filters, keeps the paths whose x-resource names a filtered resource; without them,
    /// every path that has x-resource.
    /// </summary>
    private List<KeyValuePair<string, OpenApiPathItem>> GetResourcePaths()
    {
        var inputResourcePaths = new List<KeyValuePair<string, OpenApiPathItem>>();

        if (ResourceFilters != null)
        {
            var resources = new List<string>();
            resources = ResourceFilters.Select(s => s.Resource).ToList();
            inputResourcePaths = OAS.Paths.Where(s =>
            {
                if (s.Value.Extensions.TryGetValue("x-resource", out var ioae))
                {
                    // A null extension casts to a null name, which matches nothing unless a
                    // filter's Resource is null.
                    return resources.Contains(((OpenApiString)ioae)?.Value);
                }
                return false;
            }
            ).ToList();
        }
        else
        {
            inputResourcePaths = OAS.Paths.Where(s => s.Value.Extensions.TryGetValue("x-resource", out IOpenApiExtension item)).ToList();
        }

        return inputResourcePaths;
    }

    /// <summary>
    /// Applies the path's x-domain-prefix to the base URI, or resets TempBaseUri to empty when the
    /// path has none.
    /// </summary>
    private void UpdateRestClientTempUrl(OpenApiPathItem pathitem)
    {
        if (pathitem.Extensions.TryGetValue("x-domain-prefix", out var domainPrefix))
        {
            string sPrefix = ((OpenApiPrimitive<string>)domainPrefix).Value;
            string prefix = RestApiClient.PrefixSubdomain(RestClient.BaseUri, sPrefix);
            RestClient.TempBaseUri = prefix;
        }
        else
        {
            RestClient.TempBaseUri = string.Empty;
        }
    }

    /// <summary>
    /// Builds URLs for the operation, applies CustomValues overrides and decides paging. Paging
    /// needs both the matching filter's Paging flag (true when there are no filters) and an
    /// x-pagination extension, whose value names the PageType for every URL. For PayloadOffset and
    /// Link, page parameters come from the filter's report mapping, keeping only those with an
    /// extension set.
    /// </summary>
    private List<ResourceUrl> GetResourceUrlsWithPaging(KeyValuePair<string, OpenApiPathItem> path, OpenApiOperation operation, string resourceName, out bool doPaging)
    {
        var resourceUrls = GetResourceUrls(path, operation.OperationId);

        foreach (RestParameter param in CustomValues.ParameterList)
        {
            resourceUrls.ForEach(r =>
            {
                r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                r.Parameters.Add(param);
            });
        }

        ResourceFilter resourceFilter = null;
        doPaging = true;
        if (ResourceFilters != null)
        {
            // The filter is the first whose Resource equals resourceName, compared
            // case-sensitively.
            resourceFilter = ResourceFilters.FirstOrDefault(s => s.Resource.Equals(resourceName));
            doPaging = resourceFilter.Paging;
        }
        var isResourceHavingPageInfo = operation.Extensions.TryGetValue("x-pagination", out IOpenApiExtension extension);
        // Paging happens only when both are true: Paging true without x-pagination gives false,
        // and Paging false stays false even with it.
        doPaging = doPaging ? isResourceHavingPageInfo : doPaging;
        List<RestParameter> PageParameters = null;
        if (doPaging)
        {
            var value = ((OpenApiString)extension).Value;
            PageType enumPageType = value.ToEnum<PageType>();
            resourceUrls.ForEach(r =>
            {
                r.PageType = enumPageType;
            });

            // Other page types leave PageParameters null; ComputePaging and PostComputePaging read
            // their parameters from the operation instead.
            if (enumPageType == PageType.PayloadOffset || enumPageType == PageType.Link)
            {
                PageParameters = new List<RestParameter>();
                var pageParameters = resourceFilter.ResourceInfo.ReportMappingInputData.PageParameters?.Where(c => !string.IsNullOrWhiteSpace(c.Extension))?.ToList();
                if (pageParameters != null)
                {
                    foreach (var parameter in pageParameters)
                    {
                        var restParam = new RestParameter();
                        restParam.Name = parameter.ParameterName;
                        restParam.Type = RestParameterType.Paging;
                        restParam.Extension = parameter.Extension;
                        restParam.Path = parameter.ParameterPath;
                        PageParameters.Add(restParam);
                    }
                }
            }
        }
        resourceUrls.ForEach(r =>
        {
            r.PageParameters = PageParameters;
        });
        
        return resourceUrls;
    }

    /// <summary>
    /// Treats a non-success status, and also 203 Non-Authoritative Information, as failure: it logs
    /// the resource and the status code with reason, flags the result as an external error and
    /// returns true. 203 lies in the 2xx range that IsSuccessStatusCode accepts, so it needs its
    /// own check.
    /// </summary>
    private bool CheckForResponseError(HttpResponseMessage response, string resourceName, ref APIResponseInfo apiResponseInfo)
    {
        bool error = false;
        if (!response.IsSuccessStatusCode || (response.StatusCode == HttpStatusCode.NonAuthoritativeInformation))
        {
            FileHelper.WriteLogs(string.Format(APIIntegrationErrorMsg.ImportError.Tr(), resourceName), Cntx.LogWriter, AlfaLogEntryType.ERROR);
            FileHelper.WriteLogs(string.Format(APIIntegrationErrorMsg.HttpError.Tr(), (int)response.StatusCode, response.ReasonPhrase), Cntx.LogWriter, AlfaLogEntryType.ERROR);

            apiResponseInfo.HasError = apiResponseInfo.HasExternalError = true;

            error = true;
        }

        return error;
    }

    /// <summary>
    /// Adds one column per property, split by source: with bOnlyHeaders false all non-Header
    /// properties, with true only Header ones; From is compared case-insensitively. Example:
    /// properties id (Response) and etag (Header) give column id on the first call and etag on the
    /// second.
    /// </summary>
    public static void AddColumnsToDataTable(bool bOnlyHeaders, List<Property> lstProperties, DataTable anIpTable)
    {
        foreach (var property in lstProperties)
        {
            if (!bOnlyHeaders && string.Equals(property.From, "Header", StringComparison.OrdinalIgnoreCase))
                continue;

            if (bOnlyHeaders && !string.Equals(property.From, "Header", StringComparison.OrdinalIgnoreCase))
                continue;

            anIpTable.Columns.Add(property.Name);
        }
    }

    /// <summary>
    /// Strips surrounding braces and reads the auth property of that name: "{ClientId}" reads
    /// ClientId.
    /// </summary>
    private static string GetOAuthParamValue(Authentication auth, Parameter param)
    {
        string paramValue = param.Value.Trim('{', '}');
        return auth.GetPropertyValue<string>(paramValue);
    }

    /// <summary>
    /// Continuation-token paging before a request. The first call sets HasNext and either reads a
    /// size parameter already on the URL into Size or adds one with the current Size. Later calls
    /// write the token saved by PostComputePaging into the query parameter marked x-page-start,
    /// adding it if absent. The operation is expected to mark parameters with x-page-size and
    /// x-page-start.
    /// </summary>
    private static void ComputeTokenPaging(ResourceUrl resourceUrl, OpenApiOperation operation)
    {
        var sizeParam = operation.Parameters.FirstOrDefault(s => s.Extensions.TryGetValue("x-page-size", out _));
        var qCTokenParam = operation.Parameters.FirstOrDefault(s => s.Extensions.TryGetValue("x-page-start", out _));

        
        var hCTokenParam = operation.Parameters.FirstOrDefault(s => s.Extensions.TryGetValue("x-page-token", out _));
        if (resourceUrl.HasNext == true)
        {
            var qCToken = resourceUrl.Parameters.FirstOrDefault(s => s.Name.Equals(qCTokenParam.Name));

            if (qCToken == null)
            {
                var restParamqCT = new RestParameter();
                restParamqCT.Name = qCTokenParam.Name;
                restParamqCT.Type = RestParameterType.QueryString;
                restParamqCT.Value = resourceUrl.QContinuationToken;
                resourceUrl.Parameters.Add(restParamqCT);
            }
            else
            {
                qCToken.Value = resourceUrl.QContinuationToken;
            }

            return;
        }

        resourceUrl.HasNext = true;
        var qCT = resourceUrl.Parameters.FirstOrDefault(s => s.Name.Equals(qCTokenParam.Name));
        var size = resourceUrl.Parameters.FirstOrDefault(s => s.Name.Equals(sizeParam.Name));
        var hCT = resourceUrl.Parameters.FirstOrDefault(s => s.Name.Equals(hCTokenParam.Name));

        if (size != null)
        {
            // A size from the filter row is parsed as an integer, e.g. "50" sets Size to 50.
            resourceUrl.Size = int.Parse(size.Value.ToString());
        }
        else
        {
            var sizeParamRest = new RestParameter();
            sizeParamRest.Name = sizeParam.Name;
            sizeParamRest.Type = RestParameterType.QueryString;
            sizeParamRest.Value = resourceUrl.Size;
            resourceUrl.Parameters.Add(sizeParamRest);
        }
    }

    /// <summary>
    /// Offset paging before a request. The first call reads the x-page-start and x-page-size values
    /// from the URL's parameters or adds them with the current Start and Size; later calls add Size
    /// to Start. Example: start 0, size 50 gives requests at 0, 50, 100 and so on until a page
    /// comes back empty.
    /// </summary>
    private static void OffsetPaging(ResourceUrl resourceUrl, OpenApiOperation operation)
    {
        var sizeParam = operation.Parameters.FirstOrDefault(s => s.Extensions.TryGetValue("x-page-size", out _));
        var startParam = operation.Parameters.FirstOrDefault(s => s.Extensions.TryGetValue("x-page-start", out _));

        if (resourceUrl.HasNext == true)
        {
            resourceUrl.Start = resourceUrl.Start + resourceUrl.Size;
            var start = resourceUrl.Parameters.FirstOrDefault(s => s.Name.Equals(startParam.Name));
            // The start parameter found or added on the first call is updated in place, so the
            // next request carries the new offset.
            start.Value = resourceUrl.Start;
            return;
        }

        resourceUrl.HasNext = true;
        
        var startRest = resourceUrl.Parameters.FirstOrDefault(s => s.Name.Equals(startParam.Name));
        var sizeRest = resourceUrl.Parameters.FirstOrDefault(s => s.Name.Equals(sizeParam.Name));

        if (startRest != null)
        {
            resourceUrl.Start = int.Parse(startRest.Value.ToString());
        }
        else
        {
            var startParamRest = new RestParameter();
            startParamRest.Name = startParam.Name;
            startParamRest.Type = RestParameterType.QueryString;
            startParamRest.Value = resourceUrl.Start;
            resourceUrl.Parameters.Add(startParamRest);
        }

        if (sizeRest != null)
        {
            resourceUrl.Size = int.Parse(sizeRest.Value.ToString());
        }
        else
        {
            var sizeParamRest = new RestParameter();
            sizeParamRest.Name = sizeParam.Name;
            sizeParamRest.Type = RestParameterType.QueryString;
            sizeParamRest.Value = resourceUrl.Size;
            resourceUrl.Parameters.Add(sizeParamRest);
        }

        // Start and size both 0 turn paging off, so the loop ends after one request instead of
        // repeating the same page.
        if(resourceUrl.Start == 0 && resourceUrl.Size == 0)
        {
            resourceUrl.HasNext = false;
        }
    }

    /// <summary>
    /// Moves an offset held in the JSON request body. The values at the x-page-start and
    /// x-page-size page-parameter paths are added and the sum stored back at the start path.
    /// Example: with paths $.from and $.size, body {"from":0,"size":100} becomes
    /// {"from":100,"size":100}. No page parameters, or a path that is missing or not a plain value,
    /// end paging.
    /// </summary>
    private static void PayloadOffsetPaging(ResourceUrl resourceUrl, OpenApiOperation operation)
    {

        if (resourceUrl.PageParameters == null || !resourceUrl.PageParameters.Any())
        {
            resourceUrl.HasNext = false;
            return;
        }

        var startParam = resourceUrl.PageParameters.FirstOrDefault(s => s.Extension.Equals("x-page-start"));
        var sizeParam = resourceUrl.PageParameters.FirstOrDefault(s => s.Extension.Equals("x-page-size"));

        var param = resourceUrl.Parameters.FirstOrDefault(p => p.Type == RestParameterType.RequestBody);

        // The body parameter added by GetResourceUrls from the RequestBody column is parsed and
        // rewritten as text on each page.
        var requestBodyJson = JToken.Parse(param.Value.ToString());

        resourceUrl.HasNext = true;

        JToken jtValue1 = requestBodyJson.SelectToken(startParam.Path);
        JToken jtValue2 = requestBodyJson.SelectToken(sizeParam.Path);
        JValue jv1 = jtValue1 as JValue;
        JValue jv2 = jtValue2 as JValue;
        if (jv1 != null && jv2 != null)
        {
            int v1 = jv1.Value<int>();
            int v2 = jv2.Value<int>();

            jv1.Value = v1 + v2;
            param.Value = requestBodyJson.ToString();
        }
        else
        {
            resourceUrl.HasNext = false;
        }
    }

    /// <summary>
    /// Link paging before a request. The first call only sets HasNext; later calls remove all
    /// query-string parameters before the request goes to the link stored in Url.
    /// </summary>
    private static void LinkPaging(ResourceUrl resourceUrl)
    {
        if (resourceUrl.HasNext)
        {
            resourceUrl.Parameters.RemoveAll(p => p.Type == RestParameterType.QueryString);
        }

        resourceUrl.HasNext = true;
        return;
    }

    private static JToken GetParent(JToken token)
    {
        JToken parentToken = null;
        while (token != null)
        {
            token = token.Parent;
            if (token != null && token.Parent != null && token.Type != JTokenType.Property && token.Type != JTokenType.Array)
            {
                if (token.Type == JTokenType.Object)
                {
                    parentToken = token;
                    break;
                }
                else
                {
                    parentToken = token.Parent;
                    break;
                }
            }
        }

        return parentToken;
    }

    /// <summary>
    /// Turns each row of the matching ParamFilter into one ResourceUrl. The first filter whose
    /// OperationId or Resource equals the operation id, case-insensitively, supplies the dataset;
    /// none gives an empty list and so no request. Per row, RequestBody and Binary columns become
    /// body parameters, {name} path segments take the value of the column with that name, and query
    /// and header parameters are built from the row by BuildQueryParameters and
    /// BuildHeaderParameters.
    /// </summary>
    private List<ResourceUrl> GetResourceUrls(KeyValuePair<string, OpenApiPathItem> path, string opeartionId)
    {
        List<ResourceUrl> resourceUrls = new List<ResourceUrl>();

        var pathKey = path.Key;
        var pathValue = path.Value;
        // The operation is picked from this path by id; the same id becomes each ResourceUrl's
        // name.
        var operation = pathValue.Operations.FirstOrDefault(s => s.Value.OperationId != null && s.Value.OperationId.Equals(opeartionId));

        var pathParams = GetParameters(operation.Value, ParameterLocation.Path.ToString());
        var queryParams = GetParameters(operation.Value, ParameterLocation.Query.ToString());
        var headerParams = GetParameters(operation.Value, ParameterLocation.Header.ToString());

        // Parameters marked x-resource are removed from all three lists and never filled from
        // filter rows.
        pathParams?.RemoveAll(p => p.Extensions.TryGetValue("x-resource", out var item));
        queryParams?.RemoveAll(p => p.Extensions.TryGetValue("x-resource", out var item));
        headerParams?.RemoveAll(p => p.Extensions.TryGetValue("x-resource", out var item));

        AlfaDataSet filterDs = null;
        ResourceFilters?.ForEach(item =>
        {
            // Once a filter has matched, later filters are ignored, so the first match wins.
            if(filterDs != null)
                return;

            if (!string.IsNullOrWhiteSpace(item.OperationId) && string.Equals(item.OperationId, opeartionId, StringComparison.OrdinalIgnoreCase))
            {
                filterDs = item.ParamFilter;
            }
            if (!string.IsNullOrWhiteSpace(item.Resource) && string.Equals(item.Resource, opeartionId, StringComparison.OrdinalIgnoreCase))
            {
                filterDs = item.ParamFilter;
            }
        });

        if (filterDs == null)
            return resourceUrls;

        var pathParamDict = new Dictionary<string, string>();
        if (pathParams != null)
            pathParams.ToDictionary(s => "{" + s.Name + "}", s => s.Name);

        List<string> uriFragments = new List<string>();
        uriFragments = pathKey.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries).ToList();

        // -1 when the column is absent; for simple input BuildResourceFilter adds one of the two,
        // depending on the body schema.
        var requestBodyColIndex = filterDs.GetColIndex("RequestBody");
        var binaryColIndex = filterDs.GetColIndex("Binary");

        for (int rowIndex = 0; rowIndex < filterDs.Count; rowIndex++)
        {
            var resourceUrl = new ResourceUrl();
            resourceUrl.ResourceName = opeartionId;

            resourceUrl.Path = pathKey;

            if (requestBodyColIndex > -1)
            {
                var body = filterDs[rowIndex].GetString(requestBodyColIndex);
                var restParameter = new RestParameter();
                restParameter.Name = "body";
                restParameter.Type = RestParameterType.RequestBody;
                restParameter.Value = body;
                // The body's content type is the first one listed for the operation's request
                // body.
                var contentType = operation.Value.RequestBody.Content.Keys.FirstOrDefault();
                restParameter.ContentType = contentType;
                resourceUrl.Parameters.Add(restParameter);
            }

            if (binaryColIndex > -1)
            {
                var body = filterDs[rowIndex].GetString(binaryColIndex);
                var restParameter = new RestParameter();
                restParameter.Name = "body";
                restParameter.Type = RestParameterType.Binary;
                restParameter.Value = body;
                var contentType = operation.Value.RequestBody.Content.Keys.FirstOrDefault();
                restParameter.ContentType = contentType;
                resourceUrl.Parameters.Add(restParameter);
            }

            List<string> replacedVars = new List<string>();
            // Plain segments are kept; templated ones are filled from the row, and a template with
            // no matching column is dropped. Example: /users/{id}/posts with id 7 gives
            // users/7/posts, and with no id column users/posts.
            foreach (string uriFragment in uriFragments)
            {
                if (uriFragment.IndexOf('{') > -1)
                {
                    var param = uriFragment.ExtractFromString("{", "}").FirstOrDefault();
                    var colIndex = filterDs.GetColIndex(param);
                    if (colIndex >= 0)
                    {
                        var value = filterDs[rowIndex].GetString(colIndex);
                        value = uriFragment.Replace("{" + param + "}", value);
                        replacedVars.Add(value);
                    }
                }
                else
                {
                    replacedVars.Add(uriFragment);
                }
            }

            // The joined path has no leading slash.
            var sURL = string.Join("/", replacedVars);
            resourceUrl.ResourceUri = sURL;

            // Query and header parameters are built only when the operation has any.
            if (queryParams.Count() > 0)
            {
                var queryParameters = BuildQueryParameters(filterDs, queryParams, filterDs[rowIndex]);
                resourceUrl.Parameters.AddRange(queryParameters);
            }

            if (headerParams.Count() > 0)
            {
                var headerParameters = BuildHeaderParameters(filterDs, headerParams, filterDs[rowIndex]);
                resourceUrl.Parameters.AddRange(headerParameters);
            }

            // The row reference travels as a BriritorID header. ReadResponse copies it to every
            // result row, which ties results back to the source row.
            if (!resourceUrl.Parameters.Any(p => p.Name.Equals("BriritorID")) 
                && !AlfaReference.IsNullOrEmpty(filterDs[rowIndex].Reference))
            {
                var restParameter = new RestParameter();
                restParameter.Name = "BriritorID";
                restParameter.Type = RestParameterType.HttpHeader;
                restParameter.Value = filterDs[rowIndex].Reference;
                resourceUrl.Parameters.Add(restParameter);
            }

            resourceUrls.Add(resourceUrl);
        }

        return resourceUrls;
    }

    /// <summary>
    /// Fills one property's column from every token its JSON path selects. Rows are identified by
    /// Path, the path of the token's enclosing array element from GetParentPath. If a row with that
    /// Path exists the value goes into it; otherwise the token's ancestors are searched, first for
    /// a row whose Path matches, then for one whose ParentPath does; with neither a new row is
    /// started. The order of properties therefore decides which ones create rows and which extend
    /// them.
    /// </summary>
    public static void ReadFromResponse(JToken json, Property p, DataTable dataTable)
    {
        var tokens = json.SelectTokens(p.Path).ToList();

        for (int i = 0; i < tokens.Count; i++)
        {
            JToken tok = tokens[i];
            var pPath = GetParentPath(tok);
            // Single quotes are doubled because the path becomes a string literal in a
            // DataTable.Select expression.
            string filter = "Path = '" + pPath.Replace("'", "''") + "'";

            DataRow[] foundRows = dataTable.Select(filter);
            if (foundRows.Any())
            {
                string newValue = string.Empty;
                // Arrays of strings are joined with commas, so ["a","b"] writes a,b; other
                // non-empty arrays write their JSON text, and an empty array writes an empty
                // string.
                if (tok is JArray jArray)
                {
                    if (jArray.Count > 0)
                    {
                        if (jArray.First()?.Type == JTokenType.String)
                        {
                            //This condition added to handle the issue where it overwrates the previous values (like AWS Principle Service) 
                            var val = tok.ToObject<List<string>>();
                            newValue = string.Join(",", val);
                        }
                        else
                        {

                            newValue = tok.ToString();
                        }
                    }
                }
                else
                {
                    newValue = tok.Value<string>();
                }

                foundRows[0][p.Name] = newValue;

                continue;
            }

            var prevTok = tokens[i]; // tok is referenced by reference and thus becoming infinite loop
            bool childExists = false;
            bool parentExists = false;

            // Walks up the ancestors looking for a row made for an enclosing element; at the root
            // GetParentPath gives an empty string, which matches rows with an empty Path.
            while (prevTok != null)
            {
                prevTok = prevTok.Parent;

                var parentPath = GetParentPath(prevTok);
                filter = "Path = '" + parentPath.Replace("'", "''") + "'";

                foundRows = dataTable.Select(filter);
                if (foundRows.Any())
                {
                    parentExists = true;
                    break;
                }
            }

            prevTok = tokens[i];
            // Only when no ancestor row exists, walks up again looking for a row whose ParentPath
            // equals an ancestor element's path, that is, a row for a sibling under the same
            // parent.
            while (!parentExists && prevTok != null)
            {
                prevTok = prevTok.Parent;
                var parentPath = GetParentPath(prevTok);
                filter = "ParentPath = '" + parentPath.Replace("'", "''") + "'";

                foundRows = dataTable.Select(filter);
                if (foundRows.Any())
                {
                    childExists = true;
                    break;
                }
            }

            // Nothing related exists: new rows start, one per item for an array, with ParentPath
            // taken from the enclosing element or, when there is none, the row's own Path.
            if (!foundRows.Any())
            {
                if (tok.GetType() == typeof(JArray))
                {
                    var lst = tok.ToObject<List<string>>();

                    lst.ForEach(item =>
                    {
                        var row = dataTable.NewRow();

                        row[p.Name] = item;
                        row["Path"] = pPath;
                        var parentPathVal = GetParentPath(tok.Parent);
                        parentPathVal = string.IsNullOrWhiteSpace(parentPathVal) ? pPath : parentPathVal;
                        row["ParentPath"] = parentPathVal;
                        row["ConfigPath"] = p.Path;

                        dataTable.Rows.Add(row);
                    });
                }
                else
                {
                    var val = tok.Value<string>();
                    var row = dataTable.NewRow();

                    row[p.Name] = val;
                    row["Path"] = pPath;
                    var parentPath = GetParentPath(tok.Parent);
                    parentPath = string.IsNullOrWhiteSpace(parentPath) ? pPath : parentPath;
                    row["ParentPath"] = parentPath;
                    row["ConfigPath"] = p.Path;

                    dataTable.Rows.Add(row);
                }
                continue;
            }

            var val1 = tok.Value<string>();
            if (!childExists) // Condition added to handle DestinationArns in Grant Statements
            {
                // An ancestor's row exists: it is replaced by a copy that keeps the ancestor's
                // values, moves to this token's element and records the ancestor's Path as
                // ParentPath.
                DataRow row = dataTable.NewRow();
                row.ItemArray = foundRows[0].ItemArray;

                row["ParentPath"] = row["Path"];
                row["ConfigPath"] = p.Path;
                row["Path"] = pPath;
                row[p.Name] = val1;

                dataTable.Rows.Remove(foundRows[0]);
                dataTable.Rows.Add(row);
            }
            else
            {
                var sRow = foundRows[0];
                // prevTok is the ancestor whose path matched. When it is an array, the sibling row
                // is copied into a new row for this element, and the sibling is removed unless its
                // ConfigPath equals this property's path, so rows made by the same property stay
                // side by side.
                if (prevTok.Type == JTokenType.Array)
                {
                    DataRow row = dataTable.NewRow();
                    row.ItemArray = sRow.ItemArray;

                    row["ConfigPath"] = p.Path;
                    row["Path"] = pPath;
                    row[p.Name] = val1;

                    if(sRow["ConfigPath"].ToString() != p.Path)
                    {
                        dataTable.Rows.Remove(foundRows[0]);
                    }
                    dataTable.Rows.Add(row);
                }
                else
                {
                    // Otherwise the sibling row is taken over in place for this element.
                    sRow[p.Name] = val1;
                    sRow["Path"] = pPath;
                    sRow["ConfigPath"] = p.Path;
                }
            }
        }
    }


    /// <summary>
    /// Returns the path of the nearest ancestor, or the token itself, whose parent is an array,
    /// that is, the array element holding the token; a token outside any array gives an empty
    /// string. Example: the value at $.items[1].name gives items[1].
    /// </summary>
    private static string GetParentPath(JToken token)
    {
        JToken parentToken = null;
        while (token != null)
        {
            if (token != null && token.Parent != null && token.Parent.Type == JTokenType.Array)
            {
                parentToken = token;
                break;
            }

            token = token.Parent;

            if (token != null && token.Parent != null && token.Parent.Type == JTokenType.Array)
            {
                parentToken = token;
                break;
            }
        }
        return parentToken?.Path ?? "";
    }

    /// <summary>
    /// Turns records selected by EntryPath into rows in parallel. Records are split into index
    /// ranges of 100, worked on by at most 4 threads, each into its own clone of the table; the
    /// clones are imported into the table afterwards. Only array records produce rows, their items
    /// filling cells by position. Example: 250 records give ranges 0–99, 100–199 and 200–249. Since
    /// ranges finish in any order, rows may not follow record order.
    /// </summary>
    private static void ReadFromResponse(List<JToken> anJTokenAsRecords, DataTable ipdataTable)
    {
        int tokensCount = anJTokenAsRecords.Count;
        if (tokensCount <= 0)
            return;
        int rangeSize = 100;
        var rangePartitioner = Partitioner.Create(0, tokensCount, rangeSize);
        int maxDegreeOfParallelism = 4;

        // The first record decides the columns before the table is cloned, so every clone shares
        // that layout.
        UpdateDataSetColumns(ipdataTable, anJTokenAsRecords[0]);
        var lstanDBTable = new List<DataTable>();
        Parallel.ForEach(rangePartitioner, new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism }, (range, loopState) =>
        {
            DataTable dbTableRange = ipdataTable.Clone();

            for (int i = range.Item1; i < range.Item2; i++)
            {
                JToken anJTokenAsRecord = anJTokenAsRecords[i];
                if (anJTokenAsRecord.GetType() == typeof(JArray))
                {
                    var lstNewToken = (JArray)anJTokenAsRecord;
                    DataRow dataRow = dbTableRange.NewRow();
                    for (int columnCnt = 0; columnCnt < lstNewToken.Count; columnCnt++)
                    {
                        dataRow[columnCnt] = lstNewToken[columnCnt];
                    }
                    dbTableRange.Rows.Add(dataRow);
                }

            }

            // Only the list of clones is shared between threads, so only adding to it needs the
            // lock.
            lock (lstanDBTable)
            {
                lstanDBTable.Add(dbTableRange);
            }
        });

        // Runs on the calling thread after every range has finished; ImportRow copies each row
        // into the original table.
        lstanDBTable.ForEach(item => {
            if (item == null)
                return;

            foreach(DataRow dataRow in item.Rows)
            {
                ipdataTable.ImportRow(dataRow);
            }
        });

        return;
    }

    /// <summary>
    /// When the record is an array with more items than the table has columns, every existing
    /// column is dropped and replaced by Column_0 to Column_n-1; otherwise the property columns
    /// stay. Example: 2 columns and a 5-item array give Column_0 to Column_4, and a non-array
    /// record changes nothing.
    /// </summary>
    private static void UpdateDataSetColumns(DataTable ipdataTable, JToken anJTokenAsRecord)
    {
        var jArray = -1;
        if (anJTokenAsRecord.GetType() == typeof(JArray))
            jArray = ((JArray)anJTokenAsRecord).Count;
        if (ipdataTable.Columns.Count < jArray)
        {
            for (int i = ipdataTable.Columns.Count - 1; i >= 0; i--)
            {
                ipdataTable.Columns.RemoveAt(i);
            }
            for (int i = 0; i < jArray; i++)
            {
                ipdataTable.Columns.Add($"Column_{i}");
            }
        }
    }

    /// <summary>
    /// Shared response handling for the Get, Post, Patch and Delete methods. A failed status or 203
    /// logs warnings, records the response, flags the result and returns true. Otherwise, when
    /// there is an RPXml resource, each import entry is read by ReadResponse and tables are merged
    /// by entry name, with count receiving the total rows. tempTables is always a new list, empty
    /// on failure or without a resource, and successful responses are not added to Responses.
    /// </summary>
    private bool GetTablesFromResponse(HttpResponseMessage response, string pathKey, string resourceName, string resourceUrl, 
        Resource importResource, ref APIResponseInfo apiResponseInfo, out List<DataTable> tempTables, out int count)
    {
        string logMessage = string.Empty;
        var error = false;
        count = 0;
        tempTables = new List<DataTable>();
        ResponseInfo responseInfo = new ResponseInfo();
        responseInfo.Response = response;
        responseInfo.Path = pathKey;
        responseInfo.RequestUrl = resourceUrl;
        if (!response.IsSuccessStatusCode)
        {
            FileHelper.WriteLogs(string.Format(APIIntegrationErrorMsg.ProcessError.Tr(), resourceName), Cntx.LogWriter, AlfaLogEntryType.WARNING);
            FileHelper.WriteLogs(string.Format(APIIntegrationErrorMsg.HttpError.Tr(), (int)response.StatusCode, response.ReasonPhrase), Cntx.LogWriter, AlfaLogEntryType.WARNING);
            apiResponseInfo.HasError = apiResponseInfo.HasExternalError = true;
            apiResponseInfo.Responses.Add(responseInfo);
            error = true;
            RestApiUtilityManager.WriteToLogHelper(responseInfo, LogSubjects.REST, LogHelperType.Info, true);
            return error;
        }

        // 203 is in the 2xx range, so IsSuccessStatusCode passes it and it is rejected separately.
        if (response.StatusCode == HttpStatusCode.NonAuthoritativeInformation)
        {
            FileHelper.WriteLogs(string.Format(APIIntegrationErrorMsg.ProcessError.Tr(), resourceName), Cntx.LogWriter, AlfaLogEntryType.WARNING);
            FileHelper.WriteLogs(string.Format(APIIntegrationErrorMsg.HttpError.Tr(), (int)response.StatusCode, response.ReasonPhrase), Cntx.LogWriter, AlfaLogEntryType.WARNING);
            apiResponseInfo.HasError = apiResponseInfo.HasExternalError = true;
            apiResponseInfo.Responses.Add(responseInfo);
            error = true;
            RestApiUtilityManager.WriteToLogHelper(responseInfo, LogSubjects.REST, LogHelperType.Info, true);
            return error;
        }
        if(importResource == null)
            return error;

        foreach (var importEntry in importResource.ImportEntry)
        {
            responseInfo.importEntry = importEntry;
            var tempDT = ReadResponse(responseInfo);
            count = count + tempDT.Rows.Count;

            var dataTable = tempTables.FirstOrDefault(t => t.TableName.Equals(tempDT.TableName));
            if (dataTable != null)
            {
                foreach (DataRow row in tempDT.Rows)
                    dataTable.Rows.Add(row.ItemArray);
            }
            else
            {
                tempTables.Add(tempDT);
            }
        }
        return error;
    }

    #region ParallelRequest
    /// <summary>
    /// Returns one task per input that completes in the order the inputs finish rather than the
    /// order given. Each finishing input claims the next slot through Interlocked.Increment,
    /// starting from -1 so the first claim is slot 0, even when inputs finish on different threads.
    /// Example: inputs A, B, C finishing C, A, B fill slots C, A, B, so awaiting slots in order
    /// handles each input as soon as it is done.
    /// </summary>
    public static Task<Task<T>>[] Interleaved<T>(IEnumerable<Task<T>> tasks)
    {
        var inputTasks = tasks.ToList();

        var buckets = new TaskCompletionSource<Task<T>>[inputTasks.Count];
        var results = new Task<Task<T>>[buckets.Length];
        for (int i = 0; i < buckets.Length; i++)
        {
            buckets[i] = new TaskCompletionSource<Task<T>>();
            results[i] = buckets[i].Task;
        }

        int nextTaskIndex = -1;
        Action<Task<T>> continuation = completed =>
        {
            var bucket = buckets[Interlocked.Increment(ref nextTaskIndex)];
            bucket.TrySetResult(completed);
        };
        foreach (var inputTask in inputTasks)
        {
            // ExecuteSynchronously runs the slot claim on the thread that completes the input,
            // without queuing extra work.
            inputTask.ContinueWith(continuation, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
        return results;
    }

    /// <summary>
    /// Starts a GET for every URL at once and collects the responses in completion order, so the
    /// list does not line up with apiUrls; an exception from any request surfaces when its slot is
    /// awaited and ends the collection.
    /// </summary>
    public static async Task<List<HttpResponseMessage>> ParallelRequest(RestApiClient alfaRestClient, List<string> apiUrls)
    {
        List<HttpResponseMessage> responses = new List<HttpResponseMessage>();

        var tasks = apiUrls.Select(x => alfaRestClient.GetAsync(x)).ToList();

        foreach (var bucket in Interleaved(tasks))
        {
            var nextCompletedTask = await bucket.ConfigureAwait(false);
            var result = await nextCompletedTask.ConfigureAwait(false);
            responses.Add(result);
        }

        return responses;
    }

    /// <summary>
    /// Each task pairs its Key with the response, so results can be matched back despite completion
    /// order.
    /// </summary>
    public static async Task<List<AlfaResponseMap>> ParallelRequest(RestApiClient alfaRestClient, List<AlfaMap> apiUrls)
    {
        List<AlfaResponseMap> responses = new List<AlfaResponseMap>();

        var tasks = apiUrls.Select(async x => new AlfaResponseMap
        {
            Key = x.Key,
            Response = await alfaRestClient.GetAsync(x.Url).ConfigureAwait(false)
        }).ToList();

        foreach (var bucket in Interleaved(tasks))
        {
            var nextCompletedTask = await bucket.ConfigureAwait(false);
            var result = await nextCompletedTask.ConfigureAwait(false);
            responses.Add(result);
        }

        return responses;
    }

    /// <summary>
    /// Runs batches one after another, each batch in parallel, so at most batchSize requests are in
    /// flight. Example: 25 entries with batchSize 10 give 3 batches of 10, 10 and 5.
    /// </summary>
    public static async Task<List<AlfaResponseMap>> ParallelBatchRequest(RestApiClient alfaRestClient, List<AlfaMap> apiUrls, int batchSize)
    {
        var numberOfBatches = (int)Math.Ceiling((double)apiUrls.Count / batchSize);
        List<AlfaResponseMap> responses = new List<AlfaResponseMap>();

        for (int i = 0; i < numberOfBatches; i++)
        {
            var tasks = apiUrls.Skip(i * batchSize).Take(batchSize).Select(async x => new AlfaResponseMap
            {
                Key = x.Key,
                Response = await alfaRestClient.GetAsync(x.Url).ConfigureAwait(false)
            }).ToList();

            foreach (var bucket in Interleaved(tasks))
            {
                var nextCompletedTask = await bucket.ConfigureAwait(false);
                var result = await nextCompletedTask.ConfigureAwait(false);
                responses.Add(result);
            }
        }

        return responses;
    }

    /// <summary>
    /// String-URL version of the batched GET; responses are in completion order within each batch
    /// and in batch order across batches.
    /// </summary>
    public static async Task<List<HttpResponseMessage>> ParallelBatchRequest(RestApiClient alfaRestClient, List<string> apiUrls, int batchSize)
    {
        var numberOfBatches = (int)Math.Ceiling((double)apiUrls.Count / batchSize);
        List<HttpResponseMessage> responses = new List<HttpResponseMessage>();

        for (int i = 0; i < numberOfBatches; i++)
        {
            var tasks = apiUrls.Skip(i * batchSize).Take(batchSize).Select(x => alfaRestClient.GetAsync(x)).ToList();

            foreach (var bucket in Interleaved(tasks))
            {
                var nextCompletedTask = await bucket.ConfigureAwait(false);
                var result = await nextCompletedTask.ConfigureAwait(false);
                responses.Add(result);
            }
        }

        return responses;
    }

    /// <summary>
    /// For each content, sets the client's Url, adds its parameters, starts GetAsync and removes
    /// those parameters again, so the next content begins with the client's other parameters only.
    /// Responses come back in completion order.
    /// </summary>
    public static async Task<List<HttpResponseMessage>> ParallelRequest(RestApiClient alfaRestClient, List<PostContent> postContents)
    {
        List<HttpResponseMessage> responses = new List<HttpResponseMessage>();

        var tasks = new List<Task<HttpResponseMessage>>();
        foreach (var postContent in postContents)
        {
            alfaRestClient.Url = postContent.url;
            foreach (var restParameter in postContent.Parameters)
            {
                alfaRestClient.AddParameter(restParameter);
            }
            tasks.Add(alfaRestClient.GetAsync());
            foreach (var restParameter in postContent.Parameters)
            {
                alfaRestClient.Parameters.Remove(restParameter);
            }
        }

        foreach (var bucket in Interleaved(tasks))
        {
            var nextCompletedTask = await bucket.ConfigureAwait(false);
            var result = await nextCompletedTask.ConfigureAwait(false);
            responses.Add(result);
        }
        return responses;
    }

    /// <summary>
    /// Batched form of the above; the tasks list is cleared for each batch so Interleaved only sees
    /// the current one.
    /// </summary>
    public static async Task<List<HttpResponseMessage>> ParallelBatchRequest(RestApiClient alfaRestClient, List<PostContent> postContents, int batchSize)
    {
        var tasks = new List<Task<HttpResponseMessage>>();

        var numberOfBatches = (int)Math.Ceiling((double)postContents.Count / batchSize);
        List<HttpResponseMessage> responses = new List<HttpResponseMessage>();


        for (int i = 0; i < numberOfBatches; i++)
        {
            tasks.Clear();
            foreach (var postContent in postContents.Skip(i * batchSize).Take(batchSize))
            {
                alfaRestClient.Url = postContent.url;
                foreach (var restParameter in postContent.Parameters)
                {
                    alfaRestClient.AddParameter(restParameter);
                }
                tasks.Add(alfaRestClient.GetAsync());
                foreach (var restParameter in postContent.Parameters)
                {
                    alfaRestClient.Parameters.Remove(restParameter);
                }
            }

            foreach (var bucket in Interleaved(tasks))
            {
                var nextCompletedTask = await bucket.ConfigureAwait(false);
                var result = await nextCompletedTask.ConfigureAwait(false);
                responses.Add(result);
            }
        }
        return responses;
    }

    /// <summary>
    /// Same pattern as the GetAsync version, but starts PostAsync for each content.
    /// </summary>
    public static async Task<List<HttpResponseMessage>> ParallelPostRequest(RestApiClient alfaRestClient, List<PostContent> postContents)
    {
        var tasks = new List<Task<HttpResponseMessage>>();
        List<HttpResponseMessage> responses = new List<HttpResponseMessage>();

        foreach (var postContent in postContents)
        {
            alfaRestClient.Url = postContent.url;
            foreach (var restParameter in postContent.Parameters)
            {
                alfaRestClient.AddParameter(restParameter);
            }
            tasks.Add(alfaRestClient.PostAsync());
            foreach (var restParameter in postContent.Parameters)
            {
                alfaRestClient.Parameters.Remove(restParameter);
            }
        }

        foreach (var bucket in Interleaved(tasks))
        {
            var nextCompletedTask = await bucket.ConfigureAwait(false);
            var result = await nextCompletedTask.ConfigureAwait(false);
            responses.Add(result);
        }
        return responses;
    }

    /// <summary>
    /// Batched POST form; batches run one after another, each in parallel.
    /// </summary>
    public static async Task<List<HttpResponseMessage>> ParallelBatchPostRequest(RestApiClient alfaRestClient, List<PostContent> postContents, int batchSize)
    {
        var tasks = new List<Task<HttpResponseMessage>>();

        var numberOfBatches = (int)Math.Ceiling((double)postContents.Count / batchSize);
        List<HttpResponseMessage> responses = new List<HttpResponseMessage>();

        for (int i = 0; i < numberOfBatches; i++)
        {
            tasks.Clear();
            foreach (var postContent in postContents.Skip(i * batchSize).Take(batchSize))
            {
                alfaRestClient.Url = postContent.url;
                foreach (var restParameter in postContent.Parameters)
                {
                    alfaRestClient.AddParameter(restParameter);
                }
                tasks.Add(alfaRestClient.PostAsync());
                foreach (var restParameter in postContent.Parameters)
                {
                    alfaRestClient.Parameters.Remove(restParameter);
                }
            }

            foreach (var bucket in Interleaved(tasks))
            {
                var nextCompletedTask = await bucket.ConfigureAwait(false);
                var result = await nextCompletedTask.ConfigureAwait(false);
                responses.Add(result);
            }
        }
        return responses;
    }

    #endregion
    /// <summary>
    /// Variant used by ImportData that also reads Link paging from RPXml. For Link, the first
    /// Pagination property of the resource supplies the name and JSON path of the next link as an
    /// x-page-link parameter. For PayloadOffset, or Link without such a property, page parameters
    /// come from the filter's report mapping, and a missing filter leaves the list empty.
    /// </summary>
    private List<ResourceUrl> GetResourceUrlsWithPaging(KeyValuePair<string, OpenApiPathItem> path, OpenApiOperation operation, string resourceName, Resource importResource, out bool doPaging)
    {
        var resourceUrls = GetResourceUrls(path, operation.OperationId);

        foreach (RestParameter param in CustomValues.ParameterList)
        {
            resourceUrls.ForEach(r =>
            {
                r.Parameters.RemoveAll(p => p.Name.Equals(param.Name));
                r.Parameters.Add(param);
            });
        }

        ResourceFilter resourceFilter = null;
        doPaging = true;
        if (ResourceFilters != null)
        {
            resourceFilter = ResourceFilters.FirstOrDefault(s => s.Resource.Equals(resourceName));
            doPaging = resourceFilter.Paging;
        }
        var isResourceHavingPageInfo = operation.Extensions.TryGetValue("x-pagination", out IOpenApiExtension extension);
        doPaging = doPaging ? isResourceHavingPageInfo : doPaging;
        List<RestParameter> PageParameters = null;
        if (doPaging)
        {
            var value = ((OpenApiString)extension).Value;
            PageType enumPageType = value.ToEnum<PageType>();
            resourceUrls.ForEach(r =>
            {
                r.PageType = enumPageType;
            });
            if (enumPageType == PageType.Link)
            {
                // importResource is non-null here because ImportData skips paths without one.
                if ((importResource.Pagination?.Property?.Count ?? 0) > 0)
                {
                    PageParameters = new List<RestParameter>();
                    var linkInfo = importResource.Pagination.Property.First();
                    var restParam = new RestParameter();
                    restParam.Name = linkInfo.Name;
                    restParam.Type = RestParameterType.Paging;
                    restParam.Extension = "x-page-link";
                    restParam.Path = linkInfo.Path;
                    PageParameters.Add(restParam);
                }
            }
            if(enumPageType == PageType.PayloadOffset || (enumPageType == PageType.Link && PageParameters == null))
            {
                PageParameters = new List<RestParameter>();
                var pageParameters = resourceFilter?.ResourceInfo.ReportMappingInputData.PageParameters?.Where(c => !string.IsNullOrWhiteSpace(c.Extension))?.ToList();
                if (pageParameters != null)
                {
                    foreach (var parameter in pageParameters)
                    {
                        var restParam = new RestParameter();
                        restParam.Name = parameter.ParameterName;
                        restParam.Type = RestParameterType.Paging;
                        restParam.Extension = parameter.Extension;
                        restParam.Path = parameter.ParameterPath;
                        PageParameters.Add(restParam);
                    }
                }
            }
        }
        resourceUrls.ForEach(r =>
        {
            r.PageParameters = PageParameters;
        });
        
        return resourceUrls;
    }
}
