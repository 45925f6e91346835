/*
 * Queries a project server's REST service for projects and maps the JSON answer to ServerMPPMeta
 * objects. GetPublishedProjectsInfo builds the URL from a fixed $select list and an optional OData
 * name filter from GetNameFilter. It sends the request through a client from CreateHttpClient,
 * which carries the connection's credentials and optional proxy, and ReadProjects turns the body
 * into the list. Each call creates and disposes its own client, so no state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// The client of an MS Project Server data connection (the server's REST service at the
    /// connection's ServiceURL, signed in as its service user): lists the published projects.
    /// </summary>
    public class MPPServerManager
    {
        /// <summary>
        /// Each name here must match a key that ReadProjects reads, or that property comes back
        /// null; Description fills ProjectDescription.
        /// </summary>
        private const string ProjectFields = "Id,Name,ProjectType,ApprovedStart,ApprovedEnd,CheckOutDescription,CreatedDate,ProjectSiteUrl,Description";

        /// <summary>
        /// The published projects whose name starts with, ends with or contains the keyword, as
        /// the search type says (all projects for an empty keyword). A refused or failed request
        /// throws with the server's answer.
        /// </summary>
        public List<ServerMPPMeta> GetPublishedProjectsInfo(DataConnection oDataCon, AdditionalProxyInfo oProxy, CommonUtils.SearchOperationTypes eSearchType, string sKeyword)
        {
            // TrimEnd avoids a double slash, so 'srv/pwa/' and 'srv/pwa' both give
            // 'srv/pwa/_api/...'.
            string sUrl = oDataCon.ServiceUrl.TrimEnd('/') + "/_api/ProjectServer/Projects?$select=" + ProjectFields;
            // A blank or whitespace keyword adds no filter, so every project the service returns
            // is listed.
            if (!string.IsNullOrWhiteSpace(sKeyword))
            {
                // Single quotes are doubled to escape them inside the OData string literal, so
                // O'Neil becomes 'O''Neil'; the whole filter is then URL-escaped.
                sUrl += "&$filter=" + Uri.EscapeDataString(GetNameFilter(eSearchType, sKeyword.Replace("'", "''")));
            }

            // Both the client and the response are disposed when the block ends; .Result blocks
            // the calling thread until the request completes.
            using (HttpClient oClient = CreateHttpClient(oDataCon, oProxy))
            using (HttpResponseMessage oResponse = oClient.GetAsync(sUrl).Result)
            {
                // The body is read before the status check so that a failure message can include
                // the server's answer.
                string sBody = oResponse.Content.ReadAsStringAsync().Result;
                if (!oResponse.IsSuccessStatusCode)
                {
                    // The message takes the form "404 Not Found: <body>".
                    throw new HttpRequestException($"{(int)oResponse.StatusCode} {oResponse.ReasonPhrase}: {sBody}");
                }
                return ReadProjects(JObject.Parse(sBody));
            }
        }

        private static string GetNameFilter(CommonUtils.SearchOperationTypes eSearchType, string sKeyword)
        {
            // Any search type other than StartsWith and EndsWith falls to substringof, which takes
            // the keyword first and the field second.
            switch (eSearchType)
            {
                case CommonUtils.SearchOperationTypes.StartsWith:
                    return $"startswith(Name,'{sKeyword}')";
                case CommonUtils.SearchOperationTypes.EndsWith:
                    return $"endswith(Name,'{sKeyword}')";
                default:
                    return $"substringof('{sKeyword}',Name)";
            }
        }

        private static HttpClient CreateHttpClient(DataConnection oDataCon, AdditionalProxyInfo oProxy)
        {
            HttpClientHandler oHandler = new HttpClientHandler();
            // Credentials are set only when a user name is given; otherwise the handler keeps its
            // defaults.
            if (!string.IsNullOrWhiteSpace(oDataCon.ServiceUserName))
            {
                oHandler.Credentials = new NetworkCredential(oDataCon.ServiceUserName, oDataCon.ServicePassword, oDataCon.ServiceUserDomain);
            }
            // oProxy may be null, and the null-conditional check then skips proxy setup.
            if (!string.IsNullOrWhiteSpace(oProxy?.Url))
            {
                // With a proxy user, the overload with credentials and an empty bypass list is
                // used; ByPassOnLocal is passed in both cases.
                oHandler.Proxy = string.IsNullOrWhiteSpace(oProxy.User)
                    ? new WebProxy(oProxy.Url, oProxy.ByPassOnLocal)
                    : new WebProxy(oProxy.Url, oProxy.ByPassOnLocal, new string[] { }, new NetworkCredential(oProxy.User, oProxy.Password, oProxy.Domain));
                oHandler.UseProxy = true;
            }
            HttpClient oClient = new HttpClient(oHandler);
            // Asks for JSON so that the body can be parsed with JObject.
            oClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return oClient;
        }

        /// <summary>
        /// The projects of the answer: its "value" list, or "d.results" in the verbose form.
        /// </summary>
        private static List<ServerMPPMeta> ReadProjects(JObject oAnswer)
        {
            // If neither key holds an array, an empty array is used, so the method returns no
            // projects instead of throwing.
            JArray oProjects = (oAnswer["value"] ?? oAnswer["d"]?["results"]) as JArray ?? new JArray();
            List<ServerMPPMeta> lstProjects = new List<ServerMPPMeta>();
            foreach (JToken oProject in oProjects)
            {
                // Explicit string casts give null for a key missing from a project entry.
                lstProjects.Add(new ServerMPPMeta
                {
                    Id = (string)oProject["Id"],
                    Name = (string)oProject["Name"],
                    ProjectType = (string)oProject["ProjectType"],
                    ApprovedStart = (string)oProject["ApprovedStart"],
                    ApprovedEnd = (string)oProject["ApprovedEnd"],
                    CheckOutDescription = (string)oProject["CheckOutDescription"],
                    CreatedDate = (string)oProject["CreatedDate"],
                    ProjectSiteUrl = (string)oProject["ProjectSiteUrl"],
                    ProjectDescription = (string)oProject["Description"]
                });
            }
            return lstProjects;
        }
    }
}
