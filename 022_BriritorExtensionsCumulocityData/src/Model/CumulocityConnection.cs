/*
 * Describes one Cumulocity connection as read from XML and fetches its data. MakeRequest runs one
 * paged inventory request per data connection through a shared c8yHTTPClient, then tags the pages
 * with the data connection's and the connection's names.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;
using Briritor.Extensions.CumulocityDataGetter.Common;
using Briritor.Extensions.CumulocityDataGetter.Interfaces;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// One Cumulocity tenant: its address, credentials and data connections.
    /// </summary>
    [XmlRoot(ElementName = "CumulocityConnection")]
    public class CumulocityConnection
    {
        /// <summary>
        /// CumulocityConfig.GetConfig matches it to the execution instruction without regard to
        /// case, and it is stamped on every response.
        /// </summary>
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Base address of the tenant, e.g. https://mytenant.cumulocity.com
        /// </summary>
        [XmlAttribute(AttributeName = "Url")]
        public string Url { get; set; }

        /// <summary>
        /// When blank, basic authentication sends the user name alone instead of tenant/user.
        /// </summary>
        [XmlAttribute(AttributeName = "Tenant")]
        public string Tenant { get; set; }

        [XmlAttribute(AttributeName = "UserName")]
        public string UserName { get; set; }

        [XmlAttribute(AttributeName = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Objects per page; 0 takes the API's default.
        /// </summary>
        [XmlAttribute(AttributeName = "PageSize")]
        public int PageSize { get; set; }

        [XmlElement("DataConnectivityInfo")]
        public DataConnectivityInfo DataConnectivityInfo { get; set; } = new DataConnectivityInfo();

        /// <summary>
        /// Reads the managed objects of every data connection, all pages, each filtered by the
        /// data connection's inventory query.
        /// </summary>
        public List<CumulocityResponse> MakeRequest(c8yHTTPClient client, ICumulocityContext aCy8Cntx)
        {
            List<CumulocityResponse> result = new List<CumulocityResponse>();
            foreach (DataConnection dCon in DataConnectivityInfo.DataConnection)
            {
                NameValueCollection nv = new NameValueCollection();
                // withTotalPages makes the first page report totalPages, which
                // getHttpClientResponses needs to fetch the rest; without it only one page is
                // read.
                nv.Add(InventoryAPI.withParents, "true");
                nv.Add(c8yRESTAPI.withTotalPages, "true");
                nv.Add(c8yRESTAPI.pageSize, client.pageSize.ToString());
                string query = Utility.GetInventoryFilterQuery(dCon, aCy8Cntx);
                if (!string.IsNullOrWhiteSpace(query))
                    nv.Add(InventoryAPI.query, "$filter=" + query);

                // The client is reused and overwritten for each data connection, so these values
                // must be set before each call. An error status in any data connection throws and
                // drops the responses gathered so far.
                client.resourceURL = InventoryAPI.resourceURL;
                client.method = HTTPMethods.GET;
                client.queryString = nv;

                result.Add(new CumulocityResponse
                {
                    responses = client.getHttpClientResponses(),
                    dataConnection = dCon.Name,
                    connection = Name
                });
            }
            return result;
        }
    }
}
