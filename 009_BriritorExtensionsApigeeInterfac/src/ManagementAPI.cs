/*
 * Reads organization data from an Apigee management server over basic-authenticated REST calls and
 * turns the JSON replies into model objects: environments and their analytics schema, apps, API
 * products, API proxies with revisions and endpoints, deployments, policies, companies, company
 * apps and developers. Most public methods build their own AlfaRestClient from the connection and
 * organization held in ApigeeContext, fill a path template by replacing placeholders such as
 * "$org_name", and throw AlfaSolutionException when a checked response is not successful. Large
 * listings are either paged with a startKey taken from the last item of the previous page, or
 * split into page URLs that are fetched concurrently and merged. The proxy and policy readers
 * write the current connection and organization into the shared ApigeeContext before calling
 * helpers that read them back, so those fields must be set before GetApiRevisionsFromDeployments
 * runs.
 */
using Briritor.Extensions.Helpers;
using AlfaCore.Net;
using Briritor.Extensions.Helpers.Models;
using QuanoLix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// Static helpers only; nothing is cached between calls, so each call sends fresh requests and
    /// sees the server's current data.
    /// </summary>
    public class ManagementAPI
    {
        #region ORGANIZATION
        /// <summary>
        /// Returns the organization's environment names from a single GET whose body is a JSON
        /// array of strings. The client takes its basic-auth credentials, base URL, timeout and
        /// proxy settings from apigeeContext.apigeeCon, and apigeeContext.organization must already
        /// hold the organization name because it fills the "$org_name" placeholder.
        /// </summary>
        public static List<string> GetEnvironments(ApigeeContext apigeeContext)
        {
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.environments.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;
            // GetSync blocks until the reply arrives; a non-success status becomes an
            // AlfaSolutionException whose message APIExManager builds from the response.
            HttpResponseMessage response = alfaRestClient.GetSync();
            if (!response.IsSuccessStatusCode)
            {
                throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
            }
            // .Result blocks while the body is read; an empty JSON array yields an empty list.
            return JsonConvert.DeserializeObject<List<string>>(response.Content.ReadAsStringAsync().Result);
        }
        /// <summary>
        /// Fills the caller-owned envMetricAndDimnetion.EnvDimensionMetric with the analytics
        /// schema of each named environment, reducing every dimension and metric to its name.
        /// Environments already present as keys are skipped, so the map works as a cache across
        /// calls and a name repeated in envNames is fetched once. If one request fails, the
        /// exception leaves the environments handled before it in the map.
        /// </summary>
        public static void GetDimensionsAndMetrics(ApigeeContext apigeeContext, List<string> envNames, EnvMetricAndDimnetion envMetricAndDimnetion)
        {            
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;
            // One client serves every environment; only ResourceUri changes per iteration.
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            foreach (string environment in envNames)
            {
                if (!envMetricAndDimnetion.EnvDimensionMetric.Keys.Contains(environment))
                {
                    MetricsAndDimensions metricsAndDimensions = new MetricsAndDimensions();
                    List<ApigeeMetric> apigeeMetrics = new List<ApigeeMetric>();
                    List<ApigeeDimension> apigeeDimensions = new List<ApigeeDimension>();
                    // Both the organization and the environment placeholders are filled, so each
                    // environment gets its own schema path.
                    alfaRestClient.ResourceUri = ManagementAPIInfo.analyticsSchema.Replace("$org_name", organization).Replace("$env_name", environment);
                    HttpResponseMessage response = alfaRestClient.GetSync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
                    }
                    Analytics analytics = JsonConvert.DeserializeObject<Analytics>(response.Content.ReadAsStringAsync().Result);
                    foreach (SchemaDimension dimension in analytics.dimensions)
                    {
                        ApigeeDimension apigeeDimension = new ApigeeDimension();
                        apigeeDimension.Name = dimension.Name;
                        metricsAndDimensions.Dimensions.Add(apigeeDimension);
                    }
                    foreach (SchemaMetric metric in analytics.metrics)
                    {
                        ApigeeMetric apigeeMetric = new ApigeeMetric();
                        apigeeMetric.Name = metric.Name;
                        metricsAndDimensions.Metrics.Add(apigeeMetric);
                    }
                    // Dictionary.Add would throw on a duplicate key, but the Contains check above
                    // keeps each environment to a single entry.
                    envMetricAndDimnetion.EnvDimensionMetric.Add(environment, metricsAndDimensions);
                }
            }
        }
        #endregion
        #region APPS
        /// <summary>
        /// Collects every app id by keyset paging: the first request carries no paging parameters,
        /// and each full page of 1000 ids makes the next request start at the last id received,
        /// with rows=1000. The HashSet gives callers a de-duplicated set to pass to GetAppInfo.
        /// </summary>
        public static HashSet<string> GetAppIds(ApigeeContext apigeeContext)
        {
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.apps.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;
            HashSet<string> appIds = new HashSet<string>();
            bool flag = true;
            while (flag)
            {
                HttpResponseMessage response = alfaRestClient.GetSync();
                List<string> currentAppIds = JsonConvert.DeserializeObject<List<string>>(response.Content.ReadAsStringAsync().Result);
                if (!response.IsSuccessStatusCode)
                {
                    throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
                }
                // UnionWith adds only ids not already in the set, so an id seen on two pages is
                // kept once.
                appIds.UnionWith(currentAppIds);
                // A page shorter than 1000 is taken as the last one; e.g. pages of 1000, 1000 and
                // 300 ids end after the third request, and an empty page ends it at once.
                if (currentAppIds.Count < 1000)
                {
                    flag = false;
                    break;
                }
                else
                {
                    // The previous page's startKey and rows are removed first so the client never
                    // carries two values for the same query parameter; on the first full page
                    // these parameters have not been added yet.
                    alfaRestClient.RemoveParameter("startKey");
                    alfaRestClient.RemoveParameter("rows");
                }

                // The next page starts at the last id of the page just read.
                RestParameter comReferenceid = new RestParameter
                {
                    Name = "startKey",
                    Type = RestParameterType.QueryString,
                    Value = currentAppIds.Last()
                };
                alfaRestClient.Parameters.Add(comReferenceid);
                RestParameter comReference = new RestParameter
                {
                    Name = "rows",
                    Type = RestParameterType.QueryString,
                    Value = "1000"
                };
                alfaRestClient.Parameters.Add(comReference);
            }
            return appIds;
        }
        /// <summary>
        /// Fetches expanded app details for the ids in appIds, split into pages of pageSize ids.
        /// Each page URL names its first id as startKey, taken from the set at positions 0,
        /// pageSize, 2*pageSize and so on in the set's enumeration order, and all pages are then
        /// downloaded together by GetAppInfoAsync.
        /// </summary>
        public static ManagementAPIApps GetAppInfo(ApigeeContext apigeeContext, HashSet<string> appIds)
        {
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.apps.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;
            // PageSize from the connection is used only when it lies in 1..1000; zero, negative or
            // larger values fall back to 1000.
            int pageSize = 1000;
            if(apigeeContext.apigeeCon.PageSize > 0 && apigeeContext.apigeeCon.PageSize <= 1000)
            {
                pageSize = apigeeContext.apigeeCon.PageSize;
            }
            List<string> urls = new List<string>();
            int startNumber = 0;
            // With 2500 ids and a page size of 1000, startNumber takes 0, 1000 and 2000, producing
            // three URLs; an empty set produces none and the result holds no apps.
            while(startNumber < appIds.Count)
            {
                // The full address, query string included, is assembled here and handed to
                // GetAsync; ElementAt walks the set from its start on every call because a HashSet
                // has no index.
                string url = alfaRestClient.BaseUri + alfaRestClient.ResourceUri + "?expand=true" + "&rows=" + pageSize + "&startKey=" + appIds.ElementAt(startNumber);
                urls.Add(url);
                startNumber += pageSize;
            }
            // .Result blocks the caller until every page has been downloaded and merged.
            ManagementAPIApps apps = GetAppInfoAsync(alfaRestClient, urls).Result;
            return apps;
        }
        /// <summary>
        /// Starts one GET per URL at once, because ToList forces the Select to call GetAsync for
        /// every URL before anything is awaited, then merges each page's App list into a single
        /// ManagementAPIApps.
        /// </summary>
        private static async Task<ManagementAPIApps> GetAppInfoAsync(AlfaRestClient alfaRestClient, List<string> urls)
        {
            ManagementAPIApps apps = new ManagementAPIApps();
            var downloads = urls.Select(x => alfaRestClient.GetAsync(x)).ToList();
            // Each bucket from CommonUtils.Interleaved is a task whose result is one of the
            // download tasks, so it is awaited twice: once for the bucket and once for the HTTP
            // response. Apps are appended in the order the buckets are enumerated.
            foreach (var bucket in CommonUtils.Interleaved(downloads))
            {
                var result = await await bucket.ConfigureAwait(false);
                ManagementAPIApps appObject = JsonConvert.DeserializeObject<ManagementAPIApps>(await result.Content.ReadAsStringAsync());
                apps.App.AddRange(appObject.App);
            }
            return apps;
        }
        private static List<ManagementAPIApps> GetAppInfoSync(AlfaRestClient alfaRestClient, List<string> urls)
        {
            List<ManagementAPIApps> allApps = new List<ManagementAPIApps>();
            foreach (string url in urls)
            {
                HttpResponseMessage response = alfaRestClient.GetAsync(url).Result;
                ManagementAPIApps apps = JsonConvert.DeserializeObject<ManagementAPIApps>(response.Content.ReadAsStringAsync().Result);
                allApps.Add(apps);
            }
            return allApps;
        }
        #endregion
        #region Product
        /// <summary>
        /// Same keyset paging as GetAppIds but for API product names, with the page size sent as
        /// count instead of rows; a page of fewer than 1000 names ends the loop and the HashSet
        /// keeps each name once.
        /// </summary>
        public static HashSet<string> GetProductNames(ApigeeContext apigeeContext)
        {
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.product.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;
            HashSet<string> productNames = new HashSet<string>();
            bool flag = true;
            while (flag)
            {
                HttpResponseMessage response = alfaRestClient.GetSync();
                List<string> currentProductNames = JsonConvert.DeserializeObject<List<string>>(response.Content.ReadAsStringAsync().Result);
                if (!response.IsSuccessStatusCode)
                {
                    throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
                }
                productNames.UnionWith(currentProductNames);
                if (currentProductNames.Count < 1000)
                {
                    flag = false;
                    break;
                }
                else
                {
                    // The old startKey and count are dropped before the new ones are added for the
                    // next page.
                    alfaRestClient.RemoveParameter("startKey");
                    alfaRestClient.RemoveParameter("count");
                }

                // startKey is the last name of the page just read.
                RestParameter comReferenceid = new RestParameter
                {
                    Name = "startKey",
                    Type = RestParameterType.QueryString,
                    Value = currentProductNames.Last()
                };
                alfaRestClient.Parameters.Add(comReferenceid);
                RestParameter comReference = new RestParameter
                {
                    Name = "count",
                    Type = RestParameterType.QueryString,
                    Value = "1000"
                };
                alfaRestClient.Parameters.Add(comReference);
            }
            return productNames;
        }
        /// <summary>
        /// Fetches expanded API product details in pages of pageSize names, each page starting at
        /// the name found at positions 0, pageSize, 2*pageSize and so on in productNames, and
        /// merges the pages through GetProductInfoAsync.
        /// </summary>
        public static ManagementAPIsProduct GetProductInfo(ApigeeContext apigeeContext, HashSet<string> productNames)
        {
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.product.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;
            RestParameter restParameter1 = new RestParameter();
            restParameter1.Name = "expand";
            restParameter1.Type = RestParameterType.QueryString;
            restParameter1.Value = "true";
            alfaRestClient.Parameters.Add(restParameter1);
            // The connection's PageSize counts only within 1..1000; otherwise 1000 is used.
            int pageSize = 1000;
            if (apigeeContext.apigeeCon.PageSize > 0 && apigeeContext.apigeeCon.PageSize <= 1000)
            {
                pageSize = apigeeContext.apigeeCon.PageSize;
            }
            List<string> urls = new List<string>();
            int startNumber = 0;
            // E.g. 1500 names with a page size of 500 give startNumber 0, 500 and 1000, so three
            // page URLs.
            while (startNumber < productNames.Count)
            {
                // The page size goes in count here, where the app pages use rows.
                string url = alfaRestClient.BaseUri + alfaRestClient.ResourceUri + "?expand=true" + "&count=" + pageSize + "&startKey=" + productNames.ElementAt(startNumber);
                urls.Add(url);
                startNumber += pageSize;
            }
            ManagementAPIsProduct apps = GetProductInfoAsync(alfaRestClient, urls).Result;
            return apps;
        }
        /// <summary>
        /// Issues all page requests together and concatenates their ApiProduct lists; each bucket
        /// is awaited twice because Interleaved hands back a task of the download task.
        /// </summary>
        private static async Task<ManagementAPIsProduct> GetProductInfoAsync(AlfaRestClient alfaRestClient, List<string> urls)
        {
            ManagementAPIsProduct products = new ManagementAPIsProduct();
            var downloads = urls.Select(x => alfaRestClient.GetAsync(x)).ToList();
            foreach (var bucket in CommonUtils.Interleaved(downloads))
            {
                var result = await await bucket.ConfigureAwait(false);
                ManagementAPIsProduct productObject = JsonConvert.DeserializeObject<ManagementAPIsProduct>(await result.Content.ReadAsStringAsync());
                products.ApiProduct.AddRange(productObject.ApiProduct);
            }
            return products;
        }
        #endregion
        #region API-PROXY
        /// <summary>
        /// Downloads the description behind each proxy URL concurrently and deserializes it into
        /// ProxyInfo. Results are gathered from Interleaved buckets, so each ProxyInfo is stamped
        /// with the URI its own request was sent to, which ties it back to its proxy whatever order
        /// the buckets come in; GetAPIProxies appends "/revisions/&lt;rev&gt;" to that URL.
        /// </summary>
        public static async Task<List<ProxyInfo>> GetApiRevisionsAsync(AlfaRestClient alfaRestClient, List<string> apiUrls)
        {
            List<ProxyInfo> proxyRevisionInfos = new List<ProxyInfo>();
            var downloads = apiUrls.Select(x => alfaRestClient.GetAsync(x)).ToList();
            foreach (var bucket in CommonUtils.Interleaved(downloads))
            {
                var result = await await bucket.ConfigureAwait(false);
                ProxyInfo proxyRevisionInfo = JsonConvert.DeserializeObject<ProxyInfo>(await result.Content.ReadAsStringAsync());
                // RequestMessage.RequestUri is the address of this response's own request, so the
                // stored URL always matches the body it came with.
                proxyRevisionInfo.url = result.RequestMessage.RequestUri.ToString();
                proxyRevisionInfos.Add(proxyRevisionInfo);
            }
            return proxyRevisionInfos;
        }
        /// <summary>
        /// Same pattern for revision URLs: every revision is fetched concurrently, deserialized
        /// into APIProxy and stamped with its request URI, which GetAPIProxies then extends with
        /// "/proxies/&lt;endpoint&gt;".
        /// </summary>
        public static async Task<List<APIProxy>> GetApiProxyInfoAsync(AlfaRestClient alfaRestClient, List<string> revisionUrls)
        {
            List<APIProxy> proxyInfos = new List<APIProxy>();
            var downloads = revisionUrls.Select(x => alfaRestClient.GetAsync(x)).ToList();
            foreach (var bucket in CommonUtils.Interleaved(downloads))
            {
                var result = await await bucket.ConfigureAwait(false);
                APIProxy proxyInfo = JsonConvert.DeserializeObject<APIProxy>(await result.Content.ReadAsStringAsync());
                proxyInfo.url = result.RequestMessage.RequestUri.ToString();
                proxyInfos.Add(proxyInfo);
            }
            return proxyInfos;
        }
        /// <summary>
        /// Fetches every endpoint URL concurrently while carrying the AlfaMap id alongside each
        /// response in an anonymous object, so each ProxyEndpoint can be matched back to the
        /// APIProxy revision that produced its URL.
        /// </summary>
        public static async Task<List<ProxyEndpoint>> GetApiProxiesAsync(AlfaRestClient alfaRestClient, List<AlfaMap> proxyUrls)
        {
            List<ProxyEndpoint> proxyInfos = new List<ProxyEndpoint>();
            // The async lambda makes each element a task of the anonymous {ID, response} pair;
            // each HTTP request starts as ToList runs the lambda.
            var downloads = proxyUrls.Select(async x => new
            {
                ID = x.Id,
                response = await alfaRestClient.GetAsync(x.Url).ConfigureAwait(false)
            }).ToList();
            foreach (var bucket in CommonUtils.Interleaved(downloads))
            {
                var result = await await bucket.ConfigureAwait(false);
                var proxyApiInfo = JsonConvert.DeserializeObject<ProxyEndpoint>(await result.response.Content.ReadAsStringAsync());
                // Copying the carried id is what lets GetAPIProxies group endpoints by revision
                // afterwards.
                proxyApiInfo.id = result.ID;
                proxyInfos.Add(proxyApiInfo);
            }
            return proxyInfos;
        }

        /// <summary>
        /// Builds the proxy data for every repository connection and merges it into one Data sorted
        /// by ApiName. For each connection it lists the organization's proxy names, then fetches
        /// proxies, revisions and endpoints in three concurrent waves, each wave's URLs built from
        /// the previous wave's results, maps the revisions into a per-connection Data, optionally
        /// adds deployments, and stamps all rows with that connection's details.
        /// apigeeContext.apigeeCon and organization are overwritten per connection and keep the
        /// last connection's values afterwards.
        /// </summary>
        public static Data GetAPIProxies(ApigeeContext apigeeContext, RepositoryConnections repositoryConnections)
        {
            Data data = new Data();
            foreach (RepositoryConnection apigeeCon in repositoryConnections.RepositoryConnection)
            {
                // A separate Data per connection lets AddConnectionInfo stamp only this
                // connection's rows before they are merged.
                Data subData = new Data();
                ApigeeDataConnection apigeeDataConnection = apigeeCon.apigeeDataConnection;
                // The asset type comes from the first asset type mapping; when AssetTypeMappings
                // is null it stays null.
                string apigeeAssetType = apigeeCon.AssetTypeMappings?.AssetTypeMapping[0].RepositoryAssetType;
                AlfaCore.AlfaInstance connectionInstance = apigeeContext.aCntx.GetInstance(new AlfaReference(apigeeCon.databaseConnection));
                // The organization name is read from the connection's stored instance, not from
                // the connection object itself.
                string organization = connectionInstance.GetStrValue("Organization").ToString();
                // These must be set before the calls below: the context is passed to
                // Utility.MapApiProxyInfo, and GetApiRevisionsFromDeployments reads the connection
                // and organization from it.
                apigeeContext.apigeeCon = apigeeCon;
                apigeeContext.organization = organization;

                AlfaRestClient alfaRestClient = new AlfaRestClient();
                RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeCon.UserName, apigeeCon.Password);
                alfaRestClient.Parameters.Add(restParameter);
                alfaRestClient.BaseUri = apigeeCon.ServerUrl;
                alfaRestClient.Timeout = apigeeCon.Timeout;
                alfaRestClient.ProxyInfo = apigeeCon.ActiveProxyInfo;
                alfaRestClient.ResourceUri = ManagementAPIInfo.apis.Replace("$org_name", organization);
                HttpResponseMessage response = alfaRestClient.GetSync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
                }

                // The listing is a JSON array of proxy names; each becomes the listing URL plus
                // "/<name>".
                List<string> proxyNames = JsonConvert.DeserializeObject<List<string>>(response.Content.ReadAsStringAsync().Result);
                List<string> proxyUrl = new List<string>();
                foreach (string proxyName in proxyNames)
                {
                    string url = alfaRestClient.Url + "/" + proxyName;
                    proxyUrl.Add(url);
                }

                // Wave one: one ProxyInfo per proxy, carrying its revision names.
                List<ProxyInfo> proxyInfos = GetApiRevisionsAsync(alfaRestClient, proxyUrl).Result;
                List<string> revisionUrls = new List<string>();
                // A proxy with revisions "1" and "2" yields <proxy url>/revisions/1 and <proxy
                // url>/revisions/2.
                foreach (ProxyInfo proxyInfo in proxyInfos)
                {
                    foreach (string revision in proxyInfo.revision)
                    {
                        revisionUrls.Add(proxyInfo.url + "/revisions/" + revision);
                    }
                }
                // Wave two: one APIProxy per revision.
                List<APIProxy> proxyRevisions = GetApiProxyInfoAsync(alfaRestClient, revisionUrls).Result;

                List<AlfaMap> alfaMaps = new List<AlfaMap>();
                // Each revision gets a sequential id starting at 1, and every endpoint of that
                // revision gets an AlfaMap with the same id. E.g. revision A with endpoints
                // "default" and "v2" and revision B with "default" give maps (1,
                // A/proxies/default), (1, A/proxies/v2) and (2, B/proxies/default).
                int modelRepID = 1;
                foreach (APIProxy apiProxy in proxyRevisions)
                {
                    apiProxy.id = modelRepID;
                    foreach (string proxies in apiProxy.proxies)
                    {
                        AlfaMap alfaMap = new AlfaMap();
                        alfaMap.Id = modelRepID;
                        alfaMap.Url = apiProxy.url + "/proxies/" + proxies;
                        alfaMaps.Add(alfaMap);
                    }
                    modelRepID++;
                }
                // Wave three: fetch the endpoints, then hand each revision the endpoints whose id
                // equals its own.
                List<ProxyEndpoint> proxyApiInfos = GetApiProxiesAsync(alfaRestClient, alfaMaps).Result;
                foreach (APIProxy apiProxy in proxyRevisions)
                {
                    // A revision whose id matches no endpoint gets nothing added.
                    List<ProxyEndpoint> proxyEndPoints = proxyApiInfos.Where(s => s.id == apiProxy.id)?.ToList();
                    if (proxyEndPoints != null)
                    {
                        apiProxy.proxyEndPointDetails.AddRange(proxyEndPoints);
                    }
                }
                // Turns the enriched revisions into proxies, operations and operation methods
                // inside subData.
                Utility.MapApiProxyInfo(apigeeContext, proxyRevisions, subData);
                // Deployments are read only when the context asks for them; subData is passed by
                // reference, so the mapper may replace the object as well as fill it.
                if (apigeeContext.getAPIDeployment)
                {
                    Utility.MapApiProxyDeployments(GetApiRevisionsFromDeployments(apigeeContext), ref subData);
                }
                // Every proxy row of this connection gets the same asset type.
                subData.APIProxies.ForEach(s => s.Type = apigeeAssetType);
                // The four lists are stamped with this connection's database connection, its name,
                // the connection name and the data connection, which is null when
                // apigeeDataConnection is null.
                APIExManager.AddConnectionInfo(subData.APIProxies, apigeeCon.databaseConnection, apigeeCon.databaseConnectionName, apigeeCon.Name, apigeeDataConnection?.DataConnection);
                APIExManager.AddConnectionInfo(subData.APIProxyOperationMethods, apigeeCon.databaseConnection, apigeeCon.databaseConnectionName, apigeeCon.Name, apigeeDataConnection?.DataConnection);
                APIExManager.AddConnectionInfo(subData.APIProxyOperations, apigeeCon.databaseConnection, apigeeCon.databaseConnectionName, apigeeCon.Name, apigeeDataConnection?.DataConnection);
                APIExManager.AddConnectionInfo(subData.ApigeeDeployments, apigeeCon.databaseConnection, apigeeCon.databaseConnectionName, apigeeCon.Name, apigeeDataConnection?.DataConnection);
                // Only these four lists are merged into the combined result.
                data.APIProxies.AddRange(subData.APIProxies);
                data.APIProxyOperations.AddRange(subData.APIProxyOperations);
                data.APIProxyOperationMethods.AddRange(subData.APIProxyOperationMethods);
                data.ApigeeDeployments.AddRange(subData.ApigeeDeployments);
            }
            // Sorting by ApiName orders the proxies of all connections together.
            data.APIProxies.Sort((x,y) => x.ApiName.CompareTo(y.ApiName));
            return data;
        }
        /// <summary>
        /// Does the same work as the multi-connection overload for one connection and a given list
        /// of proxy names, skipping the listing call: each name fills the single-proxy path
        /// template. The result is not sorted, and apigeeContext keeps this connection and
        /// organization afterwards.
        /// </summary>
        public static Data GetAPIProxies(ApigeeContext apigeeContext, RepositoryConnection apigeeCon, List<string> apiNames)
        {
            Data data = new Data();
            ApigeeDataConnection apigeeDataConnection = apigeeCon.apigeeDataConnection;
            string apigeeAssetType = apigeeCon.AssetTypeMappings?.AssetTypeMapping[0].RepositoryAssetType;
            AlfaCore.AlfaInstance connectionInstance = apigeeContext.aCntx.GetInstance(new AlfaReference(apigeeCon.databaseConnection));
            string organization = connectionInstance.GetStrValue("Organization").ToString();
            apigeeContext.apigeeCon = apigeeCon;
            apigeeContext.organization = organization;

            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeCon.UserName, apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeCon.ServerUrl;
            alfaRestClient.Timeout = apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeCon.ActiveProxyInfo;

            List<string> proxyUrl = new List<string>();
            foreach (string apiName in apiNames)
            {
                // Both "$org_name" and "$api_name" are replaced, and the server URL and the filled
                // path are joined with "/".
                string url = apigeeCon.ServerUrl + "/" + ManagementAPIInfo.api.Replace("$org_name", organization).Replace("$api_name", apiName);
                proxyUrl.Add(url);
            }

            // From here on, the three concurrent waves and the id pairing are the same as in the
            // other overload.
            List<ProxyInfo> proxyInfos = GetApiRevisionsAsync(alfaRestClient, proxyUrl).Result;
            List<string> revisionUrls = new List<string>();
            foreach (ProxyInfo proxyInfo in proxyInfos)
            {
                foreach (string revision in proxyInfo.revision)
                {
                    revisionUrls.Add(proxyInfo.url + "/revisions/" + revision);
                }
            }
            List<APIProxy> proxyRevisions = GetApiProxyInfoAsync(alfaRestClient, revisionUrls).Result;

            List<AlfaMap> alfaMaps = new List<AlfaMap>();
            // Ids restart at 1 on each call; they only pair revisions with their endpoints within
            // this call.
            int modelRepID = 1;
            foreach (APIProxy apiProxy in proxyRevisions)
            {
                apiProxy.id = modelRepID;
                foreach (string proxies in apiProxy.proxies)
                {
                    AlfaMap alfaMap = new AlfaMap();
                    alfaMap.Id = modelRepID;
                    alfaMap.Url = apiProxy.url + "/proxies/" + proxies;
                    alfaMaps.Add(alfaMap);
                }
                modelRepID++;
            }
            List<ProxyEndpoint> proxyApiInfos = GetApiProxiesAsync(alfaRestClient, alfaMaps).Result;
            foreach (APIProxy apiProxy in proxyRevisions)
            {
                List<ProxyEndpoint> proxyEndPoints = proxyApiInfos.Where(s => s.id == apiProxy.id)?.ToList();
                if (proxyEndPoints != null)
                {
                    apiProxy.proxyEndPointDetails.AddRange(proxyEndPoints);
                }
            }
            // data is filled and stamped directly because only one connection is involved.
            Utility.MapApiProxyInfo(apigeeContext, proxyRevisions, data);
            if (apigeeContext.getAPIDeployment)
            {
                Utility.MapApiProxyDeployments(GetApiRevisionsFromDeployments(apigeeContext), ref data);
            }
            data.APIProxies.ForEach(s => s.Type = apigeeAssetType);
            APIExManager.AddConnectionInfo(data.APIProxies, apigeeCon.databaseConnection, apigeeCon.databaseConnectionName, apigeeCon.Name, apigeeDataConnection?.DataConnection);
            APIExManager.AddConnectionInfo(data.APIProxyOperationMethods, apigeeCon.databaseConnection, apigeeCon.databaseConnectionName, apigeeCon.Name, apigeeDataConnection?.DataConnection);
            APIExManager.AddConnectionInfo(data.APIProxyOperations, apigeeCon.databaseConnection, apigeeCon.databaseConnectionName, apigeeCon.Name, apigeeDataConnection?.DataConnection);
            APIExManager.AddConnectionInfo(data.ApigeeDeployments, apigeeCon.databaseConnection, apigeeCon.databaseConnectionName, apigeeCon.Name, apigeeDataConnection?.DataConnection);
            return data;
        }
        #endregion
        #region CHECK EXISTENCE
        /// <summary>
        /// Reports whether a proxy with this name exists by requesting it. The organization comes
        /// from apigeeContext.apigeeCon.IntegrationConnection rather than
        /// apigeeContext.organization, and no status throws: only 200 gives true, and any other
        /// status, including other 2xx codes, gives false.
        /// </summary>
        public static bool CheckAPIProxyExistence(ApigeeContext apigeeContext, string apiName)
        {
            string organization = apigeeContext.apigeeCon.IntegrationConnection.Organization;

            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;
            alfaRestClient.ResourceUri = ManagementAPIInfo.api.Replace("$org_name", organization).Replace("$api_name", apiName);
            HttpResponseMessage response = alfaRestClient.GetSync();
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        private static List<ProxyInfo> GetApiRevisions(AlfaRestClient alfaRestClient, List<string> revisionUrls)
        {
            List<ProxyInfo> proxyRevisionInfos = new List<ProxyInfo>();
            foreach (string revisionUrl in revisionUrls)
            {
                HttpResponseMessage responseMessage = alfaRestClient.GetAsync(revisionUrl).Result;
                ProxyInfo proxyRevisionInfo = JsonConvert.DeserializeObject<ProxyInfo>(responseMessage.Content.ReadAsStringAsync().Result);
                proxyRevisionInfos.Add(proxyRevisionInfo);
            }
            return proxyRevisionInfos;
        }
        /// <summary>
        /// Lists the organization's deployments and returns one ProxyInfo per deployed proxy,
        /// merging the environments it appears in. It reads the connection and organization from
        /// apigeeContext, so callers must set them first. Each ProxyInfo gets a URL made of the
        /// server URL, the proxies path and "/&lt;name&gt;", the shape GetPolicyInfo extends with
        /// revision paths.
        /// </summary>
        public static List<ProxyInfo> GetApiRevisionsFromDeployments(ApigeeContext apigeeContext)
        {
            List<ProxyInfo> revisions = new List<ProxyInfo>();
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;
            alfaRestClient.ResourceUri = ManagementAPIInfo.deploymentForOrg.Replace("$org_name", apigeeContext.organization);
            // apiUri is the proxies collection URL, used below to give each ProxyInfo its own
            // address.
            string apiUri = alfaRestClient.BaseUri + ManagementAPIInfo.apis.Replace("$org_name", apigeeContext.organization);

            HttpResponseMessage response = alfaRestClient.GetSync();
            if (!response.IsSuccessStatusCode)
            {
                throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
            }

            APIProxyDeployments apiProxyDeployment = JsonConvert.DeserializeObject<APIProxyDeployments>(response.Content.ReadAsStringAsync().Result);
            foreach (var environment in apiProxyDeployment.environment)
            {
                foreach (var proxy in environment.aPIProxy)
                {
                    // The name is searched among proxies seen in earlier environments, so a proxy
                    // deployed in several environments ends up as one entry.
                    ProxyInfo existingProxyInfo = revisions.FirstOrDefault(s => s.name.Equals(proxy.name));
                    if (existingProxyInfo == null)
                    {
                        // First sighting: record every revision deployed in this environment, each
                        // with this environment alone.
                        ProxyInfo proxyInfo = new ProxyInfo();
                        proxyInfo.name = proxy.name;
                        proxyInfo.url = apiUri + "/" + proxy.name;
                        proxyInfo.revision.AddRange(proxy.revision.Select(s => s.name).ToList());
                        foreach (var revision in proxy.revision)
                        {
                            RevisionInfo revisionInfo = new RevisionInfo();
                            revisionInfo.name = revision.name;
                            revisionInfo.deployedEnvironments.Add(environment.name);
                            proxyInfo.revisionInfo.Add(revisionInfo);
                        }
                        revisions.Add(proxyInfo);
                    }
                    else
                    {
                        // Later sighting: a revision already known gains this environment, and a
                        // new revision is added with this environment alone. E.g. revision 1 in
                        // "test", then revisions 1 and 2 in "prod", give revision 1 deployed to
                        // test and prod, revision 2 to prod only, and the revision list [1, 2].
                        List<string> existingRevisions = existingProxyInfo.revisionInfo.Select(s => s.name).ToList();
                        foreach (DRevision revision in proxy.revision)
                        {
                            if (existingRevisions.Contains(revision.name))
                            {
                                existingProxyInfo.revisionInfo.FirstOrDefault(s => s.name.Equals(revision.name)).deployedEnvironments.Add(environment.name);
                            }
                            else
                            {
                                RevisionInfo revisionInfo = new RevisionInfo();
                                revisionInfo.name = revision.name;
                                revisionInfo.deployedEnvironments.Add(environment.name);
                                existingProxyInfo.revisionInfo.Add(revisionInfo);
                            }
                        }
                        existingProxyInfo.revision.AddRange(proxy.revision.Select(s => s.name).ToList());
                        // Distinct removes the names appended again by the line above, so each
                        // revision name appears once.
                        existingProxyInfo.revision = existingProxyInfo.revision.Distinct().ToList();
                    }
                }
            }
            return revisions;
        }
        /// <summary>
        /// Collects the policies of every deployed proxy revision for each repository connection.
        /// For each connection it sets the context's connection and organization, gets deployed
        /// revisions from GetApiRevisionsFromDeployments, then for each revision lists policy names
        /// and fetches each policy one request at a time, so the calls number one per revision plus
        /// one per policy. Any failing request throws and discards the whole result.
        /// </summary>
        public static Data GetPolicyInfo(ApigeeContext apigeeContext, RepositoryConnections repositoryConnections)
        {
            Data data = new Data();
            foreach (RepositoryConnection baseCon in repositoryConnections.RepositoryConnection)
            {
                Data subData = new Data();
                ApigeeDataConnection apigeeDataConnection = baseCon.apigeeDataConnection;
                AlfaCore.AlfaInstance connectionInstance = apigeeContext.aCntx.GetInstance(new AlfaReference(baseCon.databaseConnection));
                string organization = connectionInstance.GetStrValue("Organization").ToString();
                // Must precede GetApiRevisionsFromDeployments, which reads both values from the
                // context.
                apigeeContext.apigeeCon = baseCon;
                apigeeContext.organization = organization;
                AlfaRestClient alfaRestClient = new AlfaRestClient();
                RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(baseCon.UserName, baseCon.Password);
                alfaRestClient.Parameters.Add(restParameter);
                alfaRestClient.BaseUri = baseCon.ServerUrl;
                alfaRestClient.Timeout = baseCon.Timeout;
                alfaRestClient.ProxyInfo = baseCon.ActiveProxyInfo;


                // Only revisions that appear in deployments are visited; undeployed revisions get
                // no policy rows.
                List<ProxyInfo> proxyInfos = GetApiRevisionsFromDeployments(apigeeContext);
                List<string> revisionEndpointUrl = new List<string>();
                foreach (ProxyInfo proxyInfo in proxyInfos)
                {
                    foreach (string revision in proxyInfo.revision)
                    {
                        // E.g. proxy URL .../apis/p1 and revision 3 give
                        // .../apis/p1/revisions/3/policies, whose body is a JSON array of policy
                        // names.
                        string policyUrl = proxyInfo.url + "/revisions/" + revision + "/policies";
                        HttpResponseMessage responseMessage = alfaRestClient.GetAsync(policyUrl).Result;
                        if (!responseMessage.IsSuccessStatusCode)
                        {
                            throw new AlfaSolutionException(APIExManager.GetExceptionMessage(responseMessage, AlfaCore.AlfaExtensions.APIGEE));
                        }
                        List<string> policiesNames = JsonConvert.DeserializeObject<List<string>>(responseMessage.Content.ReadAsStringAsync().Result);
                        foreach (var policyName in policiesNames)
                        {
                            string nameUrl = policyUrl + "/" + policyName;
                            HttpResponseMessage policyResponse = alfaRestClient.GetAsync(nameUrl).Result;
                            if (!policyResponse.IsSuccessStatusCode)
                            {
                                throw new AlfaSolutionException(APIExManager.GetExceptionMessage(policyResponse, AlfaCore.AlfaExtensions.APIGEE));
                            }
                            var policy = JsonConvert.DeserializeObject<ManagementAPIsPolicy>(policyResponse.Content.ReadAsStringAsync().Result);
                            // Each row joins the proxy name and revision with the policy's own
                            // fields.
                            ApigeePolicy apigeePolicy = new ApigeePolicy();
                            apigeePolicy.ApiName = proxyInfo.name;
                            apigeePolicy.Revision = revision;
                            apigeePolicy.PolicyName = policy.Name;
                            apigeePolicy.PolicyType = policy.PolicyType;
                            apigeePolicy.PolicyDisplayName = policy.DisplayName;
                            apigeePolicy.Async = policy.Async;
                            apigeePolicy.Enabled = policy.Enabled;
                            apigeePolicy.ContinueOnError = policy.ContinueOnError;
                            subData.Policies.Add(apigeePolicy);
                        }
                    }
                }
                // This connection's rows are stamped with its connection details before being
                // merged.
                APIExManager.AddConnectionInfo(subData.Policies, baseCon.databaseConnection, baseCon.databaseConnectionName, baseCon.Name, apigeeDataConnection?.DataConnection);
                data.Policies.AddRange(subData.Policies);
            }
            return data;
        }       
        #region COMPANY
        /// <summary>
        /// Reads all companies with expand=true, keyset paging by company name: a full page of 1000
        /// makes the next request start at the last company's Name with count=1000, and a shorter
        /// page ends the loop. Results go into a list, not a set, in the order received.
        /// </summary>
        public static ManagementAPIsCompany GetCompanyInfo(ApigeeContext apigeeContext)
        {
            ManagementAPIsCompany companies = new ManagementAPIsCompany();
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.company.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;

            // expand stays on the client for every page, while startKey and count are swapped per
            // page.
            RestParameter restParameter1 = new RestParameter();
            restParameter1.Name = "expand";
            restParameter1.Type = RestParameterType.QueryString;
            restParameter1.Value = "true";
            alfaRestClient.Parameters.Add(restParameter1);
            bool flag = true;
            while (flag)
            {
                HttpResponseMessage response = alfaRestClient.GetSync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
                }

                ManagementAPIsCompany company = JsonConvert.DeserializeObject<ManagementAPIsCompany>(response.Content.ReadAsStringAsync().Result);
                companies.Company.AddRange(company.Company);

                // E.g. pages of 1000 and 250 companies stop after the second request.
                if (company.Company.Count < 1000)
                {
                    flag = false;
                    break;
                }
                else
                {
                    alfaRestClient.RemoveParameter("startKey");
                    alfaRestClient.RemoveParameter("count");
                }

                // The next page's key is the Name of the last company on this page.
                RestParameter comReferenceid = new RestParameter
                {
                    Name = "startKey",
                    Type = RestParameterType.QueryString,
                    Value = company.Company.Last().Name
                };
                alfaRestClient.Parameters.Add(comReferenceid);
                RestParameter comReference = new RestParameter
                {
                    Name = "count",
                    Type = RestParameterType.QueryString,
                    Value = "1000"
                };
                alfaRestClient.Parameters.Add(comReference);
            }
            return companies;
        }
        #endregion

        #region Company App
        /// <summary>
        /// Collects the expanded apps of each named company into one list, paging each company
        /// separately in pages of 100 with the last app's Name as startKey. Apps from all companies
        /// are concatenated without recording which company they came from; an empty companyNames
        /// gives an empty result.
        /// </summary>
        public static ManagementAPIsCompanyApp GetCompanyAppInfo(ApigeeContext apigeeContext, List<string> companyNames)
        {
            ManagementAPIsCompanyApp companyApp = new ManagementAPIsCompanyApp();
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.companyApp.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;

            RestParameter restParameter1 = new RestParameter();
            restParameter1.Name = "expand";
            restParameter1.Type = RestParameterType.QueryString;
            restParameter1.Value = "true";
            alfaRestClient.Parameters.Add(restParameter1);

            int pageSize = 100;
            if (apigeeContext.apigeeCon.PageSize > 0 && apigeeContext.apigeeCon.PageSize <= 100)
            {
                pageSize = apigeeContext.apigeeCon.PageSize;
            }
            // The template keeps "$company_name" so each iteration can fill it afresh.
            string companyAppUrl = ManagementAPIInfo.companyApp.Replace("$org_name", organization);

            foreach (string companyName in companyNames)
            {

                alfaRestClient.ResourceUri = companyAppUrl.Replace("$company_name", companyName);
                // Each company starts at its first page.
                alfaRestClient.RemoveParameter("startKey");
                alfaRestClient.RemoveParameter("count");

                bool flag = true;
                while (flag)
                {
                    HttpResponseMessage response = alfaRestClient.GetSync();

                    ManagementAPIsCompanyApp admanApp = JsonConvert.DeserializeObject<ManagementAPIsCompanyApp>(response.Content.ReadAsStringAsync().Result);

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
                    }

                    companyApp.App.AddRange(admanApp.App);

                    // A page of fewer than 100 apps ends this company; e.g. pages of 100, 100 and
                    // 40 apps take three requests.
                    if (admanApp.App.Count < 100)
                    {
                        flag = false;
                        break;
                    }

                    // The next page starts at the name of the last app on this page; AddParameter
                    // replaces the previous page's values.
                    alfaRestClient.AddParameter(new RestParameter { Name = "startKey", Type = RestParameterType.QueryString, Value = admanApp.App.Last().Name });
                    alfaRestClient.AddParameter(new RestParameter { Name = "count", Type = RestParameterType.QueryString, Value = "100" });
                }
            }
            return companyApp;
        }
        #endregion

        #region Company Dev
        /// <summary>
        /// Fetches the developer list of each named company with one unpaged request per company
        /// and returns one entry per company in input order. Each entry is stamped with the company
        /// name it was requested for, which is how callers tell the entries apart.
        /// </summary>
        public static List<ManagementAPIsCompanyDeveloper> GetCompanyDeveloperInfo(ApigeeContext apigeeContext, List<string> companyNames)
        {
            List<ManagementAPIsCompanyDeveloper> companyDevelopers = new List<ManagementAPIsCompanyDeveloper>();
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.companyApp.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;

            // "$company_name" is still in this template and is replaced inside the loop.
            string companyDevUrl = ManagementAPIInfo.companyDev.Replace("$org_name", organization);
            foreach (string companyName in companyNames)
            {
                alfaRestClient.ResourceUri = companyDevUrl.Replace("$company_name", companyName);
                HttpResponseMessage response = alfaRestClient.GetSync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
                }

                ManagementAPIsCompanyDeveloper company = JsonConvert.DeserializeObject<ManagementAPIsCompanyDeveloper>(response.Content.ReadAsStringAsync().Result);
                company.company = companyName;
                companyDevelopers.Add(company);    
            }
            return companyDevelopers;
        }
        #endregion
     
     
        #region Developer
        /// <summary>
        /// Reads all developers with expand=true, keyset paging by email: a full page of 1000
        /// continues from the last developer's Email with count=1000, and a shorter page ends the
        /// loop.
        /// </summary>
        public static ManagementAPIsDeveloper GetDeveloperInfo(ApigeeContext apigeeContext)
        {
            ManagementAPIsDeveloper developers = new ManagementAPIsDeveloper();
            string organization = apigeeContext.organization;
            AlfaRestClient alfaRestClient = new AlfaRestClient();
            RestParameter restParameter = AlfaRestClient.GetBasicAuthParam(apigeeContext.apigeeCon.UserName, apigeeContext.apigeeCon.Password);
            alfaRestClient.Parameters.Add(restParameter);
            alfaRestClient.BaseUri = apigeeContext.apigeeCon.ServerUrl;
            alfaRestClient.ResourceUri = ManagementAPIInfo.developer.Replace("$org_name", organization);
            alfaRestClient.Timeout = apigeeContext.apigeeCon.Timeout;
            alfaRestClient.ProxyInfo = apigeeContext.apigeeCon.ActiveProxyInfo;

            RestParameter restParameter1 = new RestParameter();
            restParameter1.Name = "expand";
            restParameter1.Type = RestParameterType.QueryString;
            restParameter1.Value = "true";
            alfaRestClient.Parameters.Add(restParameter1);
            
            bool flag = true;
            while (flag)
            {
                HttpResponseMessage response = alfaRestClient.GetSync();
                ManagementAPIsDeveloper developer = JsonConvert.DeserializeObject<ManagementAPIsDeveloper>(response.Content.ReadAsStringAsync().Result);

                if (!response.IsSuccessStatusCode)
                {
                    throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaCore.AlfaExtensions.APIGEE));
                }

                developers.Developer.AddRange(developer.Developer);

                if (developer.Developer.Count < 1000)
                {
                    flag = false;
                    break;
                }
                else 
                {
                    alfaRestClient.RemoveParameter("startKey");
                    alfaRestClient.RemoveParameter("count");
                }

                // The last accumulated developer is also the last one of the page just added, so
                // its Email is the next start key.
                RestParameter comReferenceid = new RestParameter
                {
                    Name = "startKey",
                    Type = RestParameterType.QueryString,
                    Value = developers.Developer.Last().Email
                };
                alfaRestClient.Parameters.Add(comReferenceid);
                RestParameter comReference = new RestParameter
                {
                    Name = "count",
                    Type = RestParameterType.QueryString,
                    Value = "1000"
                };
                alfaRestClient.Parameters.Add(comReference);
            }
            return developers;
        }       
        #endregion
    }
}
