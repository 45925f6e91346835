using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using Briritor.Extensions.CumulocityDataGetter.Model;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.CumulocityDataGetter.Common
{
    /// <summary>
    /// Calls the REST API of one Cumulocity tenant (basic authentication "tenant/user") and
    /// follows the pages of a collection.
    /// </summary>
    public class c8yHTTPClient
    {
        private readonly CumulocityConnection connection;

        public string resourceURL { get; set; }
        public string method { get; set; } = HTTPMethods.GET;
        public NameValueCollection queryString { get; set; } = new NameValueCollection();

        /// <summary>
        /// Objects per page: the connection's page size, at most the API's limit.
        /// </summary>
        public int pageSize { get; set; }

        public c8yHTTPClient(CumulocityConnection aConnection, CumulocityConfig aConfig)
        {
            connection = aConnection;
            pageSize = aConnection.PageSize > 0 ? Math.Min(aConnection.PageSize, c8yRESTAPI.maxPageSize) : c8yRESTAPI.defaultPageSize;
        }

        /// <summary>
        /// The responses of every page of the request (the first page tells the number of pages).
        /// A page answered with an error status is refused with the status and the answer's text.
        /// </summary>
        public List<HttpResponseMessage> getHttpClientResponses()
        {
            List<HttpResponseMessage> responses = new List<HttpResponseMessage>();
            using (HttpClient client = new HttpClient())
            {
                string user = string.IsNullOrWhiteSpace(connection.Tenant) ? connection.UserName : connection.Tenant + "/" + connection.UserName;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + connection.Password)));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(ContentType.ApplicationJson));

                int totalPages = 1;
                for (int page = 1; page <= totalPages; page++)
                {
                    HttpResponseMessage response = client.SendAsync(new HttpRequestMessage(new HttpMethod(method), GetUrl(page))).Result;
                    string content = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                        throw new AlfaDataGetterException(string.Format(ExtensionsTr.Translate("Cumulocity answered {0} {1}: {2}", true), (int)response.StatusCode, response.ReasonPhrase, content));
                    responses.Add(response);

                    if (page == 1)
                    {
                        c8yResponse paging = JsonConvert.DeserializeObject<c8yResponse>(content);
                        totalPages = paging?.statistics?.totalPages ?? 1;
                    }
                }
            }
            return responses;
        }

        private string GetUrl(int page)
        {
            NameValueCollection nv = HttpUtility.ParseQueryString(string.Empty);
            nv.Add(queryString);
            nv.Set(c8yRESTAPI.currentPage, page.ToString());
            return connection.Url.TrimEnd('/') + resourceURL + nv.ToString();
        }
    }
}
