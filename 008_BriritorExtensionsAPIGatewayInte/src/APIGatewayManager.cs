#if Client
#else
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZendeLin;
using PrideRen;
using AlfaCore;
using QuanoLix;
using Briritor;
using System.Net;
using System.Web;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.APIGatewayInterface;
using Briritor.Extensions.APIGatewayInterface.Config.Models;
using Briritor.Extensions.APIGatewayInterface.API.Models;
using Data = Briritor.Extensions.APIGatewayInterface.API.Models.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using Briritor.Extensions.APIGatewayInterface.Client;
using Newtonsoft.Json;
using Briritor.Extensions.APIGatewayInterface.Client.Models;
using Briritor.Extensions.APIGatewayInterface.Common;
using System.Collections.Specialized;
using Newtonsoft.Json.Serialization;
using Briritor.Extensions.APIGatewayInterface.Policy.Models;
using Briritor.Extensions.APIGatewayInterface.Application.Models;
using Briritor.Extensions.APIGatewayInterface.Transaction.Models;
using Briritor.Extensions.APIGatewayInterface.Plan.Models;
using Briritor.Extensions.APIGatewayInterface.Package.Models;
using System.Xml.Linq;
using System.Collections.Concurrent;
using System.Threading;
using System.Xml.Schema;
// ReSharper disable once CheckNamespace
namespace Briritor.Extensions.APIGatewayInterface
{
    /// <summary>
    /// Represents a sample Gateway.
    /// It demonstrates message-passing extension methods that import data from external sources to Briritor.
    /// </summary>
    [AlfaClass("ADIF_ImportHandler")]
    public class APIGatewayManager : AlfaExecutable
    {
        public int MaxThreadCount = 1;
        public JsonSerializerSettings settings = new JsonSerializerSettings();
        public string basicAuth = "";
        ADIF_LogWriter extLogWriter;

        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void ImportData(ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, string aDir)
        {
            extLogWriter = anImport.LogWriter;
            string extenstionPath = null;

            settings.Error = HandleDeserializationError;
            settings.MetadataPropertyHandling = MetadataPropertyHandling.Ignore;
            settings.NullValueHandling = NullValueHandling.Ignore;

            foreach (ADIF_XmlImportSet set in anImportEntry.Scheme.Items)
            {
                if (set.Assistant.Equals(anImportEntry.Scheme.Assistant))
                {
                    extenstionPath = set.ExecutionInstructions;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(extenstionPath))
            {
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid execution instructions.", true));
            }

            string path = aDir + anImportEntry.ImportFile;

            try
            {
                var config = APIGatewayConfig.GetConfig(Cntx, extenstionPath);

                if (config.MaxThreadCount > 0)
                {
                    MaxThreadCount = config.MaxThreadCount;
                }

                basicAuth = RESTClient.GetBasicAuth(config.CurrentDataConnection.UserName, config.CurrentDataConnection.Password);

                var root = new ImportData();
                GetAPIs(config, root);
                GetApplications(config, root);
                GetPolicies(config, root);
                GetPoliyActions(config, root);
                GetTransactions(config, root);
                GetTransactionDetails(config, root);
                GetPlans(config, root);
                Getpackages(config, root);

                JsonHelper.SerializeObjectToJSONAndSave(root, path);
            }
            catch (Exception ex)
            {
                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.APIG);
                FileHelper.WriteLogs(logMessage, anImport.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                throw new AlfaDataGetterException(logMessage);
            }
        }

        public void GetAPIs(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;

            bool isApiFetched = false;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var apiImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.API.ToString()));

                if (apiImport != null)
                {
                    isApiFetched = true;
                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    var messages = Utility.GetSearchFilter(apiImport);
                    foreach (SearchContext message in messages)
                    {
                        var pageSize = new SearchContext.SearchPageSize();
                        if (cdConnection.Attributes.PageSize > 0) //search with count=true
                        {
                            message.From = 0;
                            message.Size = cdConnection.Attributes.PageSize;

                            string content = JsonUtils.SerializeObject(message);
                            HttpResponseMessage countResult = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search/_count", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                            if (!countResult.IsSuccessStatusCode)
                            {
                                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(countResult, AlfaExtensions.APIG, true);
                                FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                                throw new AlfaDataGetterException(logMessage);
                            }
                            pageSize = JsonUtils.DeserializeObject<SearchContext.SearchPageSize>(countResult.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                        }

                        var messageList = new List<string>();
                        do
                        {
                            string content = JsonUtils.SerializeObject(message);
                            message.From = message.From + cdConnection.Attributes.PageSize;
                            messageList.Add(content);
                        }
                        while (message.From < pageSize.api);

                        Parallel.ForEach(messageList, new ParallelOptions { MaxDegreeOfParallelism = MaxThreadCount },
                            content =>
                        {
                            HttpResponseMessage response = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                            if (!response.IsSuccessStatusCode)
                            {
                                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, false);
                                FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                                throw new AlfaDataGetterException(logMessage);
                            }
                            var data = JsonUtils.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());

                            Utility.AddConnectionInfo(data.ApiTT, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            Utility.AddConnectionInfo(data.APIGroups, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            Utility.AddConnectionInfo(data.APIPolicy, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            Utility.AddConnectionInfo(data.PublishedPortals, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);

                            Utility.AddConnectionInfo(data.APIOperations, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            Utility.AddConnectionInfo(data.APIOperationMethods, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            Utility.AddDBConnectionInfo(data.APIOperationMethodParameters, cdConnection.databaseConnection, cdConnection.databaseConnectionName, cdConnection.Name);

                            lock (rootElement)
                            {
                                rootElement.Data.ApiTT.AddRange(data.ApiTT);
                                rootElement.Data.APIPolicy.AddRange(data.APIPolicy);
                                rootElement.Data.PublishedPortals.AddRange(data.PublishedPortals);

                                rootElement.Data.APIOperations.AddRange(data.APIOperations);
                                rootElement.Data.APIOperationMethods.AddRange(data.APIOperationMethods);
                                rootElement.Data.APIOperationMethodParameters.AddRange(data.APIOperationMethodParameters);

                                rootElement.Data.APIGroups.AddRange(data.APIGroups);
                            }
                        }
                        );
                    }
                }
            }

            if (isApiFetched)
            {
                var policies = GetGlobalPolicies(config);
                if (policies != null && policies.Count > 0)
                {
                    GetGlobalPolicyAPIs(config, policies);

                    foreach (GlobalPolicy _gPolicy in policies)
                    {
                        var _apis = rootElement.Data.ApiTT.Where(s => _gPolicy.apiResponse.Select(k => k.api.id).ToList().Contains(s.Id));

                        foreach (GatewayAPI api in _apis)
                        {
                            APIPolicy _apiPolicy = new APIPolicy { Policy_Id = _gPolicy.id, API_Id = api.Id, connectionName = api.connectionName, databaseConnection = api.databaseConnection, dataConnectionName = api.dataConnectionName };
                            rootElement.Data.APIPolicy.Add(_apiPolicy);
                        }
                    }
                }
            }
        }

        public void GetApplications(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;

            bool isApiFetched = false;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var apiImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.APPLICATION.ToString()));

                if (apiImport != null)
                {
                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    var messages = Utility.GetSearchFilter(apiImport);
                    foreach (SearchContext message in messages)
                    {
                        var pageSize = new SearchContext.SearchPageSize();
                        if (cdConnection.Attributes.PageSize > 0) //search with count=true
                        {
                            message.From = 0;
                            message.Size = cdConnection.Attributes.PageSize;

                            string content = JsonUtils.SerializeObject(message);
                            HttpResponseMessage countResult = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search/_count", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                            if (!countResult.IsSuccessStatusCode)
                            {
                                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(countResult, AlfaExtensions.APIG, true);
                                FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                                throw new AlfaDataGetterException(logMessage);
                            }
                            pageSize = JsonUtils.DeserializeObject<SearchContext.SearchPageSize>(countResult.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                        }

                        var messageList = new List<string>();
                        do
                        {
                            string content = JsonUtils.SerializeObject(message);
                            message.From = message.From + cdConnection.Attributes.PageSize;
                            messageList.Add(content);
                        }
                        while (message.From < pageSize.application);

                        isApiFetched = true;
                        Parallel.ForEach(messageList, new ParallelOptions { MaxDegreeOfParallelism = MaxThreadCount },
                            content =>
                        {
                            HttpResponseMessage response = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                            if (!response.IsSuccessStatusCode)
                            {
                                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                                FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                                throw new AlfaDataGetterException(logMessage);
                            }
                            var data = JsonUtils.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());

                            Utility.AddConnectionInfo(data.ApplicationTT, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            Utility.AddConnectionInfo(data.ApplicationConsumingAPIs, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            lock (rootElement)
                            {
                                rootElement.Data.ApplicationTT.AddRange(data.ApplicationTT);
                                rootElement.Data.ApplicationConsumingAPIs.AddRange(data.ApplicationConsumingAPIs);
                            }

                        }
                        );
                    }
                }
            }

            if (isApiFetched)
            {
                GetApplicationConsumingAPIs(config, rootElement);
            }
        }

        public void GetApplicationConsumingAPIs(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var apiImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.APPLICATION.ToString()));

                if (apiImport != null)
                {
                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    HttpResponseMessage response = MakeSyncGetRequest(cdConnection.ServerUrl + cdConnection.BasePath, "applications", _headers, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                        FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                        throw new AlfaDataGetterException(logMessage);
                    }
                    var data = JsonUtils.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                    foreach (ApplicationAPI _app in data.ApplicationAPIs)
                    {
                        var tempApp = rootElement.Data.ApplicationTT.FirstOrDefault(app => app.idTT.Equals(_app.id));
                        if (tempApp != null)
                        {
                            foreach (var apiId in _app.ConsumingAPIs)
                            {
                                var _cApi = new ApplicationConsumingAPIs { API_Id = apiId, Application_Id = _app.id, connectionName = tempApp.connectionName, databaseConnection = tempApp.databaseConnection, dataConnectionName = tempApp.dataConnectionName };
                                rootElement.Data.ApplicationConsumingAPIs.Add(_cApi);
                            }
                        }
                    }
                }
            }
        }

        public void GetPolicies(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var apiImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.POLICY.ToString()));

                if (apiImport != null)
                {
                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    var messages = Utility.GetSearchFilter(apiImport);
                    foreach (SearchContext message in messages)
                    {
                        var pageSize = new SearchContext.SearchPageSize();
                        if (cdConnection.Attributes.PageSize > 0) //search with count=true
                        {
                            message.From = 0;
                            message.Size = cdConnection.Attributes.PageSize;

                            string content = JsonUtils.SerializeObject(message);
                            HttpResponseMessage countResult = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search/_count", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                            if (!countResult.IsSuccessStatusCode)
                            {
                                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(countResult, AlfaExtensions.APIG, true);
                                FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                                throw new AlfaDataGetterException(logMessage);
                            }
                            pageSize = JsonUtils.DeserializeObject<SearchContext.SearchPageSize>(countResult.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                        }

                        var messageList = new List<string>();
                        do
                        {
                            string content = JsonUtils.SerializeObject(message);
                            message.From = message.From + cdConnection.Attributes.PageSize;
                            messageList.Add(content);
                        }
                        while (message.From < pageSize.policy);

                        Parallel.ForEach(messageList, new ParallelOptions { MaxDegreeOfParallelism = MaxThreadCount },
                            content =>
                        {
                            HttpResponseMessage response = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                            if (!response.IsSuccessStatusCode)
                            {
                                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                                FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                                throw new AlfaDataGetterException(logMessage);
                            }
                            var data = JsonUtils.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                            Utility.AddConnectionInfo(data.PolicyTT, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            Utility.AddConnectionInfo(data.PolicyActionTT, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            lock (rootElement)
                            {
                                rootElement.Data.PolicyTT.AddRange(data.PolicyTT);
                                rootElement.Data.PolicyActionTT.AddRange(data.PolicyActionTT);
                            }

                        }
                        );
                    }
                }
            }
        }

        public List<GlobalPolicy> GetGlobalPolicies(APIGatewayConfig config)
        {
            var globalPolicies = new List<GlobalPolicy>();

            var cdConnection = config.CurrentDataConnection;

            var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

            var gbMessage = new SearchContext { ResponseFields = new List<string> { "id" }, Types = new List<string> { SearchContext.SearchTypes.POLICY.ToString() }, Scope = new List<SearchField>() };
            SearchField scopeField = new SearchField("policyScope", "global");
            gbMessage.Scope.Add(scopeField);
            gbMessage.Condition = "and"; // mandatory field

            var pageSize = new SearchContext.SearchPageSize();
            if (cdConnection.Attributes.PageSize > 0) //search with count=true
            {
                gbMessage.From = 0;
                gbMessage.Size = cdConnection.Attributes.PageSize;

                string content = JsonUtils.SerializeObject(gbMessage);
                HttpResponseMessage countResult = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search/_count", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                if (!countResult.IsSuccessStatusCode)
                {
                    string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(countResult, AlfaExtensions.APIG, true);
                    FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                    throw new AlfaDataGetterException(logMessage);
                }
                pageSize = JsonUtils.DeserializeObject<SearchContext.SearchPageSize>(countResult.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
            }

            var messageList = new List<string>();
            do
            {
                string content = JsonUtils.SerializeObject(gbMessage);
                gbMessage.From = gbMessage.From + cdConnection.Attributes.PageSize;
                messageList.Add(content);
            }
            while (gbMessage.From < pageSize.policy);

            Parallel.ForEach(messageList, new ParallelOptions { MaxDegreeOfParallelism = MaxThreadCount },
                content =>
                {
                    HttpResponseMessage response = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                        FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                        throw new AlfaDataGetterException(logMessage);
                    }
                    var data = JsonUtils.DeserializeObject<GlobalPolicyWrapper>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                    if (data?.policies != null)
                    {
                        lock (globalPolicies)
                        {
                            globalPolicies.AddRange(data.policies);
                        }
                    }
                });

            return globalPolicies;
        }

        public void GetGlobalPolicyAPIs(APIGatewayConfig config, List<GlobalPolicy> policies)
        {
            var cdConnection = config.CurrentDataConnection;
            var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

            foreach (GlobalPolicy pol in policies)
            {
                HttpResponseMessage response = MakeSyncGetRequest(cdConnection.ServerUrl + cdConnection.BasePath, $"policies/{pol.id}/apis", _headers, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                if (!response.IsSuccessStatusCode)
                {
                    string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                    FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                    throw new AlfaDataGetterException(logMessage);
                }
                GlobalPolicy data = JsonUtils.DeserializeObject<GlobalPolicy>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                pol.apiResponse = data.apiResponse;
            }
        }

        public void GetPoliyActions(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var polImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.POLICY.ToString()));

                if (polImport != null)
                {

                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    var gbMessage = new SearchContext { ResponseFields = new List<string> { "*" } };
                    gbMessage.Types = new List<string> { SearchContext.SearchTypes.POLICY_ACTION.ToString() };
                    gbMessage.Scope = new List<SearchField>();
                    SearchField scopeField = new SearchField("id", ".*");
                    gbMessage.Scope.Add(scopeField);

                    var pageSize = new SearchContext.SearchPageSize();
                    if (cdConnection.Attributes.PageSize > 0) //search with count=true
                    {
                        gbMessage.From = 0;
                        gbMessage.Size = cdConnection.Attributes.PageSize;

                        string content = JsonUtils.SerializeObject(gbMessage);
                        HttpResponseMessage countResult = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search/_count", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                        if (!countResult.IsSuccessStatusCode)
                        {
                            string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(countResult, AlfaExtensions.APIG, true);
                            FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                            throw new AlfaDataGetterException(logMessage);
                        }
                        pageSize = JsonUtils.DeserializeObject<SearchContext.SearchPageSize>(countResult.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                    }

                    var messageList = new List<string>();
                    do
                    {
                        string content = JsonUtils.SerializeObject(gbMessage);
                        gbMessage.From = gbMessage.From + cdConnection.Attributes.PageSize;
                        messageList.Add(content);
                    }
                    while (gbMessage.From < pageSize.policy_action);

                    Parallel.ForEach(messageList, new ParallelOptions { MaxDegreeOfParallelism = MaxThreadCount },
                        content =>
                    {
                        HttpResponseMessage response = MakeSyncPostRequest(cdConnection.ServerUrl + cdConnection.BasePath, "search", _headers, content, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                        if (!response.IsSuccessStatusCode)
                        {
                            string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                            FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                            throw new AlfaDataGetterException(logMessage);
                        }
                        var data = JsonUtils.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                        foreach (var _policyActionTT in rootElement.Data.PolicyActionTT)
                        {
                            var policyActionTT = data.PolicyAction.FirstOrDefault(p => p.id.Equals(_policyActionTT.id));
                            if (policyActionTT != null)
                            {
                                _policyActionTT.name = policyActionTT.names?.FirstOrDefault()?.value;
                                _policyActionTT.description = policyActionTT.descriptions?.FirstOrDefault()?.value;
                                _policyActionTT.templateKey = policyActionTT.templateKey;
                                _policyActionTT.active = policyActionTT.active;
                            }
                        }
                    }
                    );
                }
            }
        }

        public void GetTransactions(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var apiImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.TRANSACTION.ToString()));

                if (apiImport != null)
                {
                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    List<string> queryParams = null;
                    if (apiImport.FilterGroup != null)
                    {
                        queryParams = Utility.GetQueryParamList(apiImport);
                    }

                    if (queryParams == null || queryParams.Count == 0)
                    {
                        queryParams = new List<string> { "apiName=.*" };
                    }

                    foreach (var query in queryParams)
                    {
                        var queryString = new System.Collections.Specialized.NameValueCollection();
                        queryString.Add("fromDate", DateTime.Now.AddDays(-cdConnection.TransactionHistoryPeriod).ToString("yyyy-MM-dd"));
                        queryString.Add("toDate", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
                        if (cdConnection.Attributes.PageSize < 1)
                        {
                            cdConnection.Attributes.PageSize = 1000;
                        }
                        queryString.Add("size", cdConnection.Attributes.PageSize.ToString());

                        int fromCount = 0;
                        var isData = true;
                        while (isData)
                        {
                            string uri = "transactionalEvents/_count";
                            queryString.Add("from", fromCount.ToString());
                            if (string.IsNullOrWhiteSpace(query))
                            {
                                uri += queryString.ToQueryString(false);
                            }
                            else
                            {
                                uri = uri + queryString.ToQueryString(false) + "&" + query;
                            }

                            HttpResponseMessage response = MakeSyncGetRequest(cdConnection.ServerUrl + cdConnection.BasePath, uri, _headers, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                            if (!response.IsSuccessStatusCode)
                            {
                                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                                FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                                throw new AlfaDataGetterException(logMessage);
                            }
                            var data = JsonConvert.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result, settings);
                            Utility.AddConnectionInfo(data.TransactionsTT, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            rootElement.Data.TransactionsTT.AddRange(data.TransactionsTT);
                            fromCount = fromCount + cdConnection.Attributes.PageSize;
                            if (data.TransactionsTT.Count < cdConnection.Attributes.PageSize)
                            {
                                isData = false;
                            }
                            queryString.Remove("from");
                        }
                    }
                }
            }
        }

        public void GetTransactionDetails(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var apiImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.TRANSACTIONDETAIL.ToString()));

                if (apiImport != null)
                {
                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    List<string> queryParams = null;
                    if (apiImport.FilterGroup != null)
                    {
                        queryParams = Utility.GetQueryParamList(apiImport);
                    }

                    if (queryParams == null || queryParams.Count == 0)
                    {
                        queryParams = new List<string> { "apiName=.*" };
                    }

                    foreach (var query in queryParams)
                    {
                        var queryString = new System.Collections.Specialized.NameValueCollection();
                        queryString.Add("fromDate", DateTime.Now.AddDays(-cdConnection.TransactionHistoryPeriod).ToString("yyyy-MM-dd"));
                        queryString.Add("toDate", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
                        if (cdConnection.Attributes.PageSize < 1)
                        {
                            cdConnection.Attributes.PageSize = 1000;
                        }
                        queryString.Add("size", cdConnection.Attributes.PageSize.ToString());

                        int fromCount = 0;
                        var isData = true;
                        while (isData)
                        {
                            string uri = "transactionalEvents/_search";
                            queryString.Add("from", fromCount.ToString());
                            if (string.IsNullOrWhiteSpace(query))
                            {
                                uri += queryString.ToQueryString(false);
                            }
                            else
                            {
                                uri = uri + queryString.ToQueryString(false) + "&" + query;
                            }

                            HttpResponseMessage response = MakeSyncGetRequest(cdConnection.ServerUrl + cdConnection.BasePath, uri, _headers, cdConnection.Attributes, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                            if (!response.IsSuccessStatusCode)
                            {
                                string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                                FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                                throw new AlfaDataGetterException(logMessage);
                            }
                            var data = JsonUtils.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                            Utility.AddConnectionInfo(data.TransactionDetailsTT, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                            rootElement.Data.TransactionDetailsTT.AddRange(data.TransactionDetailsTT);
                            fromCount = fromCount + cdConnection.Attributes.PageSize;
                            if (data.TransactionDetailsTT.Count < cdConnection.Attributes.PageSize)
                            {
                                isData = false;
                            }
                            queryString.Remove("from");
                        }
                    }
                }
            }
        }

        public void GetPlans(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var planImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.PLAN.ToString()));

                if (planImport != null)
                {
                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    string uri = SearchContext.SearchTypes.PLAN.ToString().ToLower() + 's';
                    var attr = new ConnectionAttributes { PageSize = 0, Timeout = cdConnection.Attributes.Timeout };
                    HttpResponseMessage response = MakeSyncGetRequest(cdConnection.ServerUrl + cdConnection.BasePath, uri, _headers, attr, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                        FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                        throw new AlfaDataGetterException(logMessage);
                    }
                    var data = JsonUtils.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars());
                    Utility.AddConnectionInfo(data.PlanResponseTT, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                    Utility.AddConnectionInfo(data.PlanPolicies, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                    Utility.AddConnectionInfo(data.PlanPackages, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                    rootElement.Data.PlanResponseTT.AddRange(data.PlanResponseTT);
                    rootElement.Data.PlanPolicies.AddRange(data.PlanPolicies);
                    rootElement.Data.PlanPackages.AddRange(data.PlanPackages);
                }
            }
        }

        public void Getpackages(APIGatewayConfig config, ImportData rootElement)
        {
            var cdConnection = config.CurrentDataConnection;
            foreach (var _dataConnection in cdConnection.DataImport.DataConnectivityInfo.DataConnection)
            {
                var planImport = _dataConnection.Import.FirstOrDefault(s => s.Type.Equals(ImportType.PACKAGE.ToString()));

                if (planImport != null)
                {
                    var _headers = new Dictionary<string, string>() { { "Authorization", basicAuth } };

                    string uri = SearchContext.SearchTypes.PACKAGE.ToString().ToLower() + 's';
                    var attr = new ConnectionAttributes { PageSize = 0, Timeout = cdConnection.Attributes.Timeout };
                    HttpResponseMessage response = MakeSyncGetRequest(cdConnection.ServerUrl + cdConnection.BasePath, uri, _headers, attr, cdConnection.ActiveProxyInfo, cdConnection.ServiceCertificatePath);
                    if (!response.IsSuccessStatusCode)
                    {
                        string logMessage = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(response, AlfaExtensions.APIG, true);
                        FileHelper.WriteLogs(logMessage, extLogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                        throw new AlfaDataGetterException(logMessage);
                    }
                    var data = JsonConvert.DeserializeObject<Data>(response.Content.ReadAsStringAsync().Result, settings);
                    Utility.AddConnectionInfo(data.PackageResponseTT, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                    Utility.AddConnectionInfo(data.PackageAPIs, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                    Utility.AddConnectionInfo(data.PackagePlans, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                    Utility.AddConnectionInfo(data.PackagePolicies, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                    Utility.AddConnectionInfo(data.PackagePublishedPortals, cdConnection.databaseConnection, cdConnection.Name, _dataConnection.Name);
                    rootElement.Data.PackageResponseTT.AddRange(data.PackageResponseTT);
                    rootElement.Data.PackageAPIs.AddRange(data.PackageAPIs);
                    rootElement.Data.PackagePlans.AddRange(data.PackagePlans);
                    rootElement.Data.PackagePolicies.AddRange(data.PackagePolicies);
                    rootElement.Data.PackagePublishedPortals.AddRange(data.PackagePublishedPortals);
                }
            }
        }

        public HttpResponseMessage MakeSyncPostRequest(string basePath, string resource, Dictionary<string, string> headers, string content, ConnectionAttributes attribute, ProxyDetail proxy = null, string servicecertificatepath = "")
        {
            var restClient = new RESTClient(basePath, resource, headers, content, attribute.Timeout, proxy, servicecertificatepath);
            return (restClient.PostSync());
        }

        public Task<HttpResponseMessage> MakeAsyncPostRequest(string basePath, string resource, Dictionary<string, string> headers, string content, ConnectionAttributes attribute, ProxyDetail proxy = null, string servicecertificatepath = "")
        {
            var restClient = new RESTClient(basePath, resource, headers, content, attribute.Timeout, proxy, servicecertificatepath);
            return (restClient.PostAsyc());
        }

        public HttpResponseMessage MakeSyncGetRequest(string basePath, string resource, Dictionary<string, string> headers, ConnectionAttributes attribute, ProxyDetail proxy = null, string servicecertificatepath = "")
        {
            var restClient = new RESTClient(basePath, resource, headers, attribute.Timeout, proxy, servicecertificatepath);
            return (restClient.GetSync());
        }

        public void HandleDeserializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs errorArgs)
        {
            var currentError = errorArgs.ErrorContext.Error.Message;
            errorArgs.ErrorContext.Handled = true;
        }
    }
}
#endif
