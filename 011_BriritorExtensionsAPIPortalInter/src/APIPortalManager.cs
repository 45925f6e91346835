/*
 * Builds one JSON import file from API Portal data for the Alfa import framework. ImportData finds
 * the execution instructions for the scheme's assistant, loads an APIPortalConfig from them, and
 * then fills a single ImportData root object by calling the API, plan, package, provider and event
 * readers in that fixed order before it saves the root to disk. Each reader walks the data
 * connections of the config's current data connection and acts only on those whose Import list
 * asks for its ImportType. It sends Basic-authenticated GET requests through MakeSyncGetRequest,
 * deserializes the bodies, stamps connection info on the rows and appends them to the root's
 * lists. A non-success response is logged and thrown as AlfaDataGetterException. The instance
 * fields are shared state: the log writer is set by ImportData, MaxThreadCount picks the parallel
 * API path, and locker guards the root lists in that path.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Briritor.Extensions.APIPortalInterface
{

    /// <summary>
    /// The AlfaClass attribute here and the AlfaMethod attribute on ImportData carry the handler
    /// names "ADIF_ImportHandler" and "OnGetImportData"; ImportData is the only method marked with
    /// them.
    /// </summary>
    [AlfaClass("ADIF_ImportHandler")]
    public class APIPortalManager : AlfaExecutable
    {
        /// <summary>
        /// Stays at the int default of 0 until a config supplies a positive value, and ImportData
        /// never lowers it. A value above 0 sends ImportData down the parallel GetAPIsAsync path
        /// and becomes that path's MaxDegreeOfParallelism. Because the field lives on the instance,
        /// a positive value from one import carries over to a later import whose config gives 0.
        /// </summary>
        public int MaxThreadCount;
        /// <summary>
        /// Assigned at the start of every ImportData call, and used by every reader for error
        /// logging; it stays null if a reader is called on an instance that has not yet run
        /// ImportData.
        /// </summary>
        private ADIF_LogWriter extLogWriter = null;
        /// <summary>
        /// Serializes the appends to the root's shared List&lt;T&gt; collections from the
        /// Parallel.ForEach workers in GetAPIsAsync, because List&lt;T&gt; is not safe for
        /// concurrent writes.
        /// </summary>
        private readonly object locker = new object();
        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void ImportData(ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, String aDir)
        {
            // Set first, so the error paths below, including the catch block, log to this import's
            // writer rather than to the writer of an earlier run.
            extLogWriter = anImport.LogWriter;
            string executionInstructions = null;
            // Picks the execution instructions of the first scheme item whose Assistant equals the
            // scheme's own Assistant; the break keeps the first match when several items share it.
            foreach (ADIF_XmlImportSet item in anImportEntry.Scheme.Items)
            {
                if (item.Assistant.Equals(anImportEntry.Scheme.Assistant))
                {
                    executionInstructions = item.ExecutionInstructions;
                    break;
                }
            }
            // A missing match, an empty string or whitespace-only instructions all count as
            // undefined. This throw sits before the try block, so it is not logged through the
            // catch below.
            if (String.IsNullOrWhiteSpace(executionInstructions))
            {
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid execution instructions.", true)); ;
            }

            // The directory and file name are joined by plain concatenation, so aDir needs its own
            // trailing separator. For example, "C:\out\" plus "apis.json" gives
            // "C:\out\apis.json".
            string filePath = aDir + anImportEntry.ImportFile;
            try
            {
                // The config is read from the executable's context together with the instructions
                // text. Its CurrentDataConnection supplies the credentials, base path, tenant and
                // data-connection list that every reader below uses.
                APIPortalConfig config = APIPortalConfig.GetConfig(Cntx, executionInstructions);
                // Only a positive configured count overrides the field, so a config value of 0 or
                // less leaves any earlier value in place.
                if (config.MaxThreadCount > 0)
                {
                    this.MaxThreadCount = config.MaxThreadCount;
                }
                // A single root object collects the rows from all readers. Each reader appends to
                // its own lists on it, so the readers never overwrite each other.
                ImportData rootElement = new ImportData();
                // A positive thread count fetches each API through its own request in parallel;
                // otherwise one request returns complete API details for the whole list.
                if (this.MaxThreadCount > 0)
                {
                    GetAPIsAsync(config, rootElement);
                }
                else
                {
                    GetAPIs(config, rootElement);
                }
                // The remaining readers run one after another. The first one that throws stops the
                // rest, and no file is written because the save is the last step.
                GetPlans(config, rootElement);
                GetPackages(config, rootElement);
                GetProviders(config, rootElement);
                GetEvents(config, rootElement);
                // Reached only when every reader has finished without an exception, so a failed
                // import leaves no partial JSON file behind from this run.
                JsonHelper.SerializeObjectToJSONAndSave(rootElement, filePath);
            }
            catch (Exception ex)
            {
                // Every failure ends up here, including the AlfaDataGetterException already logged
                // by a reader, so those errors are logged a second time with this method's name
                // prefixed. Failures in the parallel path arrive as the AggregateException that
                // Parallel.ForEach throws.
                String err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.APIP);
                FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                throw new AlfaDataGetterException(err);
            }
        }
        /// <summary>
        /// Method to retrieve all apis and operations from API Portal
        /// </summary>
        public void GetAPIs(APIPortalConfig config, ImportData rootElement)
        {
            // Credentials, base path, tenant, proxy and certificate all come from the current data
            // connection. The loop variable only decides whether to fetch and supplies the name
            // stamped on the rows, so every matching entry requests the same URL.
            var _cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in _cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                // This is an existence test: it checks whether any import entry's Type string
                // equals the enum name, compared with ordinal, case-sensitive string Equals.
                if (_dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.API.ToString())) != null)
                {
                    // The Authorization header is rebuilt for each matching data connection from
                    // the same user name and password.
                    string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                    Dictionary<string, string> _headers = new Dictionary<string, string>();
                    _headers.Add("Authorization", basic64String);
                    // The result=Complete query asks for the full API details in this one call,
                    // unlike the parallel path, which lists ids first. Because a "?" is already
                    // present, the tenant joins with "&"; for example, tenant "t1" gives
                    // "apis?result=Complete&tenant=t1".
                    string requestUri = "apis?result=Complete";
                    if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                    {
                        requestUri += $"&tenant={_cdConnection.Tenant}";
                    }
                    // MakeSyncGetRequest creates a new RESTClient for each request and returns the
                    // raw response, so the status check that follows is the caller's job.
                    var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                        FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                        throw new AlfaDataGetterException(err);
                    }
                    // Reading .Result blocks until the body has been read. Invalid XML characters
                    // are stripped from the text before the JSON is deserialized. A null result
                    // skips this data connection without error.
                    List<APIResponse> apis = JsonUtils.DeserializeObject<List<APIResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                    if (apis != null)
                    {
                        List<API> _apis = Utility.GetAPIs(apis);
                        // These two lists must exist before the next call, because
                        // GetAPIOperations fills them with the methods and parameters it finds
                        // while it returns the operations.
                        List<APIOperationMethod> _apioperationMethods = new List<APIOperationMethod>();
                        List<APIOperationMethodParameter> _apioperationMethodParameters = new List<APIOperationMethodParameter>();
                        List<APIOperation> _apioperations = Utility.GetAPIOperations(apis, _apioperationMethods, _apioperationMethodParameters);
                        // All four row kinds get the same database connection, current connection
                        // name and data connection name, which ties each row to the configured
                        // entry that produced it.
                        Utility.AddConnectionInfo(_apis, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        Utility.AddConnectionInfo(_apioperations, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        Utility.AddConnectionInfo(_apioperationMethods, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        Utility.AddConnectionInfo(_apioperationMethodParameters, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        // The four lists are appended in one block after stamping, so the root
                        // only ever receives rows that already carry connection info.
                        rootElement.Data.APIs.AddRange(_apis);
                        rootElement.Data.APIOperations.AddRange(_apioperations);
                        rootElement.Data.APIOperationMethods.AddRange(_apioperationMethods);
                        rootElement.Data.APIOperationMethodParameters.AddRange(_apioperationMethodParameters);
                    }
                }
            }
        }
        /// <summary>
        /// Method to retrieve all apis and operations from API Portal using mulitple threads
        /// </summary>
        public void GetAPIsAsync(APIPortalConfig config, ImportData rootElement)
        {
            // Uses the same connection settings as GetAPIs; only the request pattern differs, with
            // one list call followed by one call per API.
            var _cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in _cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                // Declared outside the if block, and the Parallel.ForEach lambda below captures
                // it. All workers share this one dictionary and only read it.
                Dictionary<string, string> _headers;
                if (_dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.API.ToString())) != null)
                {
                    string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                    _headers = new Dictionary<string, string>();
                    _headers.Add("Authorization", basic64String);
                    // Recorded because the per-API URLs built after the list call need to know
                    // whether to carry the tenant as well.
                    bool tenantSpecified = false;
                    // Without result=Complete, this first call is read only for API ids, which are
                    // then fetched one by one.
                    string requestUri = "apis";
                    if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                    {
                        requestUri += $"?tenant={_cdConnection.Tenant}";
                        tenantSpecified = true;
                    }
                    var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                        FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                        throw new AlfaDataGetterException(err);
                    }
                    List<APIRefResponse> refResponse = JsonUtils.DeserializeObject<List<APIRefResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                    // A null list skips only this data connection, so any data connection
                    // after this one still gets its APIs imported.
                    if (refResponse == null)
                        continue;

                    // Builds one relative URL for each API id. For example, id "abc" with tenant
                    // "t1" gives "apis/abc?tenant=t1", and without a tenant it gives "apis/abc".
                    List<string> apiUrls = new List<string>();
                    foreach (APIRefResponse _resp in refResponse)
                    {
                        if (tenantSpecified)
                        {
                            apiUrls.Add($"{"apis"}/{_resp.id}?tenant={_cdConnection.Tenant}");
                        }
                        else
                        {
                            apiUrls.Add($"{"apis"}/{_resp.id}");
                        }
                    }

                    // Runs at most MaxThreadCount requests at once and returns only after every
                    // URL is done. If a worker throws, Parallel.ForEach starts no new iterations
                    // and rethrows as an AggregateException once running ones end. Rows are
                    // appended in completion order, not in the order of the id list.
                    System.Threading.Tasks.Parallel.ForEach(apiUrls, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = this.MaxThreadCount }, content =>
                    {
                        {
                            // Each worker makes its own blocking request with its own RESTClient,
                            // so no client object is shared between threads.
                            var innerResponse = MakeSyncGetRequest(_cdConnection.FullBasePath, content, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                            if (!innerResponse.IsSuccessStatusCode)
                            {
                                var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(innerResponse, AlfaExtensions.APIP, true);
                                FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                                throw new AlfaDataGetterException(err);
                            }
                            // The per-API endpoint returns a single object rather than a list, and
                            // a null result drops only that API.
                            APIResponse aReponse = JsonUtils.DeserializeObject<APIResponse>(innerResponse.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                            if (aReponse != null)
                            {
                                // The single response is wrapped in a one-element list so that it
                                // can reuse the same Utility converters that GetAPIs uses for a
                                // whole list.
                                List<API> _apis = Utility.GetAPIs(new List<APIResponse> { aReponse });
                                List<APIOperationMethod> _apioperationMethods = new List<APIOperationMethod>();
                                List<APIOperationMethodParameter> _apioperationMethodParameters = new List<APIOperationMethodParameter>();
                                List<APIOperation> _apioperations = Utility.GetAPIOperations(new List<APIResponse> { aReponse }, _apioperationMethods, _apioperationMethodParameters);
                                Utility.AddConnectionInfo(_apis, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                                Utility.AddConnectionInfo(_apioperations, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                                Utility.AddConnectionInfo(_apioperationMethods, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                                Utility.AddConnectionInfo(_apioperationMethodParameters, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                                // All four AddRange calls happen under one lock, so one API's rows
                                // from different lists are appended together and no concurrent
                                // List<T> write occurs.
                                lock (locker)
                                {
                                    rootElement.Data.APIs.AddRange(_apis);
                                    rootElement.Data.APIOperations.AddRange(_apioperations);
                                    rootElement.Data.APIOperationMethods.AddRange(_apioperationMethods);
                                    rootElement.Data.APIOperationMethodParameters.AddRange(_apioperationMethodParameters);
                                }
                            }
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Method to retrieve all Plans from API Portal
        /// </summary>
        public void GetPlans(APIPortalConfig config, ImportData rootElement)
        {
            // Reads plans for each data connection that asks for the PLAN import type, with the
            // same auth, tenant and error handling as the other list readers.
            var _cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in _cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                if (_dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.PLAN.ToString())) != null)
                {
                    string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                    Dictionary<string, string> _headers = new Dictionary<string, string>();
                    _headers.Add("Authorization", basic64String);
                    // The plans endpoint sits under "v1/" and has no other query, so the tenant
                    // starts the query with "?"; for example, "v1/plans?tenant=t1".
                    string requestUri = "v1/plans";
                    if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                    {
                        requestUri += $"?tenant={_cdConnection.Tenant}";
                    }
                    var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                        FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                        throw new AlfaDataGetterException(err);
                    }
                    // A null list adds nothing for this data connection, and the loop moves on to
                    // the next one.
                    List<PlanResponse> plans = JsonUtils.DeserializeObject<List<PlanResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                    if (plans != null)
                    {
                        List<Plan> _plans = Utility.GetPlans(plans);
                        Utility.AddConnectionInfo(_plans, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        rootElement.Data.Plans.AddRange(_plans);
                    }
                }
            }
        }
        /// <summary>
        /// Method to retrieve all Packages from API Portal
        /// </summary>
        public void GetPackages(APIPortalConfig config, ImportData rootElement)
        {
            // Besides the package list, this method also collects the package-to-API and
            // package-to-plan links, so it issues 1 + 2N requests for N packages on each matching
            // data connection.
            var _cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in _cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                if (_dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.PACKAGE.ToString())) != null)
                {

                    string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                    Dictionary<string, string> _headers = new Dictionary<string, string>();
                    _headers.Add("Authorization", basic64String);
                    string requestUri = "v1/packages";

                    if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                    {
                        requestUri += $"?tenant={_cdConnection.Tenant}";
                    }
                    var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                        FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                        throw new AlfaDataGetterException(err);
                    }
                    List<PackageResponse> packages = JsonUtils.DeserializeObject<List<PackageResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                    if (packages != null)
                    {
                        // The links are fetched from the converted Package objects, whose id
                        // fields supply the per-package URLs. Any link request that fails throws
                        // and stops the whole package import.
                        List<Package> _packages = Utility.GetPackages(packages);
                        List<PackageAPI> packageapis = GetPackageAPIs(config, _packages);
                        List<PackagePlan> packageplans = GetPackagePlans(config, _packages);
                        // The links are stamped with the same connection info as their packages,
                        // so the link rows and the package rows they point to carry the same
                        // labels.
                        Utility.AddConnectionInfo(_packages, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        Utility.AddConnectionInfo(packageapis, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        Utility.AddConnectionInfo(packageplans, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        rootElement.Data.Packages.AddRange(_packages);
                        rootElement.Data.PackageAPIs.AddRange(packageapis);
                        rootElement.Data.PackagePlans.AddRange(packageplans);
                    }
                }
            }
        }
        /// <summary>
        /// Method to retrieve mapping between packages and APIs from API Portal
        /// </summary>
        public List<PackageAPI> GetPackageAPIs(APIPortalConfig config, List<Package> packages)
        {
            // Gathers links across all given packages into one list, making one request per
            // package in sequence; an empty package list returns an empty list without any
            // request.
            List<PackageAPI> packageApis = new List<PackageAPI>();
            var _cdConnection = config.CurrentDataConnection;
            foreach (Package package in packages)
            {
                // The header is rebuilt for every package even though the credentials do not
                // change within the loop.
                string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                Dictionary<string, string> _headers = new Dictionary<string, string>();
                _headers.Add("Authorization", basic64String);
                // For example, package id "p1" gives "v1/packages/p1/apis", and "?tenant=t1"
                // follows when a tenant is set.
                string requestUri = $"{"v1/packages"}/{package.id}/{"apis"}";
                if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                {
                    requestUri += $"?tenant={_cdConnection.Tenant}";
                }
                var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                if (!response.IsSuccessStatusCode)
                {
                    var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                    FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                    throw new AlfaDataGetterException(err);
                }
                // Only the id of each returned API is used: each one becomes a PackageAPI row
                // paired with the current package's id.
                List<APIResponse> apiResponse = JsonUtils.DeserializeObject<List<APIResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                if (apiResponse != null)
                {
                    foreach (APIResponse api in apiResponse)
                    {
                        PackageAPI apiPackage = new PackageAPI();
                        apiPackage.api_id = api.id;
                        apiPackage.package_id = package.id;
                        packageApis.Add(apiPackage);
                    }
                }
            }
            return packageApis;
        }
        /// <summary>
        /// Method to retrieve mapping between packages and Plans from API Portal
        /// </summary>
        public List<PackagePlan> GetPackagePlans(APIPortalConfig config, List<Package> packages)
        {
            // Mirrors GetPackageAPIs, but it calls each package's plans endpoint and builds
            // PackagePlan rows instead.
            List<PackagePlan> packageplans = new List<PackagePlan>();
            var _cdConnection = config.CurrentDataConnection;
            foreach (Package package in packages)
            {
                string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                Dictionary<string, string> _headers = new Dictionary<string, string>();
                _headers.Add("Authorization", basic64String);
                // For example, package id "p1" gives "v1/packages/p1/plans".
                string requestUri = $"{"v1/packages"}/{package.id}/{"plans"}";
                if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                {
                    requestUri += $"?tenant={_cdConnection.Tenant}";
                }
                var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                if (!response.IsSuccessStatusCode)
                {
                    var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                    FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                    throw new AlfaDataGetterException(err);
                }
                // The plans body is deserialized with the APIResponse type, and only each entry's
                // id is read, which becomes plan_id.
                List<APIResponse> apiResponse = JsonUtils.DeserializeObject<List<APIResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                if (apiResponse != null)
                {
                    foreach (APIResponse api in apiResponse)
                    {
                        PackagePlan planPackage = new PackagePlan();
                        planPackage.plan_id = api.id;
                        planPackage.package_id = package.id;
                        packageplans.Add(planPackage);
                    }
                }
            }
            return packageplans;
        }
        /// <summary>
        /// Method to retrieve all providers from API Portal
        /// </summary>
        public void GetProviders(APIPortalConfig config, ImportData rootElement)
        {
            // Reads providers for each data connection that asks for the PROVIDER import type,
            // then fetches each provider's API links.
            var _cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in _cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                if (_dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.PROVIDER.ToString())) != null)
                {

                    string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                    Dictionary<string, string> _headers = new Dictionary<string, string>();
                    _headers.Add("Authorization", basic64String);
                    // Unlike plans and packages, the providers endpoint has no "v1/" prefix,
                    // matching the apis endpoint.
                    string requestUri = "providers";

                    if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                    {
                        requestUri += $"?tenant={_cdConnection.Tenant}";
                    }
                    var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                        FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                        throw new AlfaDataGetterException(err);
                    }
                    List<ProviderResponse> providers = JsonUtils.DeserializeObject<List<ProviderResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                    if (providers != null)
                    {
                        // One extra request per provider follows for its APIs, so N providers cost
                        // 1 + N requests on each matching data connection.
                        List<Provider> _providers = Utility.GetProviders(providers);
                        List<ProviderAPI> providerapis = GetProviderAPIs(config, _providers);
                        Utility.AddConnectionInfo(_providers, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        Utility.AddConnectionInfo(providerapis, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                        rootElement.Data.Providers.AddRange(_providers);
                        rootElement.Data.ProviderAPIs.AddRange(providerapis);
                    }
                }
            }
        }
        /// <summary>
        /// Method to retrieve mapping between providers and APIs from API Portal
        /// </summary>
        public List<ProviderAPI> GetProviderAPIs(APIPortalConfig config, List<Provider> providers)
        {
            // Gathers provider-to-API links for all given providers into one list, making one
            // blocking request per provider.
            List<ProviderAPI> providerApis = new List<ProviderAPI>();
            var _cdConnection = config.CurrentDataConnection;
            foreach (Provider provider in providers)
            {
                string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                Dictionary<string, string> _headers = new Dictionary<string, string>();
                _headers.Add("Authorization", basic64String);
                // For example, provider id "x9" gives "providers/x9/apis".
                string requestUri = $"{"providers"}/{provider.id}/{"apis"}";
                if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                {
                    requestUri += $"?tenant={_cdConnection.Tenant}";
                }
                var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                if (!response.IsSuccessStatusCode)
                {
                    var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                    FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                    throw new AlfaDataGetterException(err);
                }
                List<APIResponse> apiResponse = JsonUtils.DeserializeObject<List<APIResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                if (apiResponse != null)
                {
                    foreach (APIResponse api in apiResponse)
                    {
                        ProviderAPI apiProvider = new ProviderAPI();
                        apiProvider.api_id = api.id;
                        // The provider's id is stored in the ProviderAPI field named package_id,
                        // and the API id goes in api_id.
                        apiProvider.package_id = provider.id;
                        providerApis.Add(apiProvider);
                    }
                }
            }
            return providerApis;
        }
        /// <summary>
        /// Method to retrieve all events from API Portal
        /// </summary>
        public void GetEvents(APIPortalConfig config, ImportData rootElement)
        {

            // Reads events for each data connection that asks for the EVENT import type, making
            // one request per filter query built from that import entry.
            var _cdConnection = config.CurrentDataConnection;

            foreach (var _dataConnection in _cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                // The matching import entry itself is kept, not just tested, because its
                // FilterGroup supplies the extra query filters below.
                var timeAttribute = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.EVENT.ToString()));

                if (timeAttribute != null)
                {
                    bool tenantSpecified = false;
                    if (!string.IsNullOrWhiteSpace(_cdConnection.Tenant))
                    {
                        tenantSpecified = true;
                    }

                    string basic64String = RESTClient.GetBasicAuth(_cdConnection.UserName, _cdConnection.Password);
                    Dictionary<string, string> _headers = new Dictionary<string, string>();
                    _headers.Add("Authorization", basic64String);
                    List<string> filterAttributes = null;
                    // Filters are built only when the entry has a FilterGroup; otherwise the list
                    // stays null.
                    if (timeAttribute.FilterGroup != null)
                    {
                        filterAttributes = Utility.GetQueryParamList(timeAttribute);
                    }

                    // A null or empty filter list becomes one empty string, so the loop below
                    // still makes exactly one request with no extra filter.
                    if (filterAttributes == null || filterAttributes.Count == 0)
                        filterAttributes = new List<string> { "" };

                    // Each filter string produces its own request, and the rows from all of them
                    // are appended to Events; the same event returned by two filters is added
                    // twice.
                    foreach (var item in filterAttributes)
                    {
                        // Both the URI and the parameter collection are rebuilt on each pass, so
                        // one filter's query never leaks into the next request.
                        string requestUri = "v1/events";
                        var sortedDictionary = new System.Collections.Specialized.NameValueCollection();
                        if (tenantSpecified)
                        {
                            sortedDictionary.Add("tenant", _cdConnection.Tenant);
                        }
                        // Adds the history window in days only for a positive period; for example,
                        // 7 gives duration "7d", and 0 or less sends no duration.
                        if (_cdConnection.TransactionHistoryPeriod > 0)
                        {
                            sortedDictionary.Add("duration", _cdConnection.TransactionHistoryPeriod.ToString() + "d");
                        }
                        // An empty filter uses only the tenant and duration query; a non-empty one
                        // is joined after them with "&".
                        if (string.IsNullOrWhiteSpace(item))
                        {
                            requestUri += sortedDictionary.ToQueryString(false, true);
                        }
                        else
                        {
                            requestUri = requestUri + sortedDictionary.ToQueryString(false, true) + "&" + item;
                        }

                        var response = MakeSyncGetRequest(_cdConnection.FullBasePath, requestUri, _headers, _cdConnection.Attributes, _cdConnection.ActiveProxyInfo, _cdConnection.ServiceCertificatePath);
                        if (!response.IsSuccessStatusCode)
                        {
                            var err = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIP, true);
                            FileHelper.WriteLogs(err, extLogWriter, AlfaLogEntryType.ERROR);
                            throw new AlfaDataGetterException(err);
                        }
                        // A null event list adds nothing for this filter, and the loop moves on to
                        // the next filter string.
                        List<EventResponse> events = JsonUtils.DeserializeObject<List<EventResponse>>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), false);
                        if (events != null)
                        {
                            List<Event> _events = Utility.GetEvents(events);
                            Utility.AddConnectionInfo(_events, _cdConnection.databaseConnection, _cdConnection.Name, _dataConnection.Name);
                            rootElement.Data.Events.AddRange(_events);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The servicecertificatepath parameter is passed on to RESTClient.
        /// </summary>
        public HttpResponseMessage MakeSyncGetRequest(string basePath, string resource, Dictionary<string, string> headers, ConnectionAttributes attribute, ProxyDetail proxy = null, string servicecertificatepath = "")
        {
            // Creates a new client for every call, with the timeout taken from the connection
            // attributes. A null attribute argument therefore throws a NullReferenceException
            // here, while proxy and certificate path have defaults.
            RESTClient vtsmClient = new RESTClient(basePath, resource, headers, attribute.Timeout, proxy, servicecertificatepath);
            // Returns the response whatever its status; every caller checks IsSuccessStatusCode
            // itself and then reads the body.
            return vtsmClient.GetSync();
        }
    }
}
