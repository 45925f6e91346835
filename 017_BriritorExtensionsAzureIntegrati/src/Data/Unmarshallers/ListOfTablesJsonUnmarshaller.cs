using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using QuanoLix;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// Reads the table list of the Table service, asked for with full OData metadata: each entry
    /// of "value" gives TableName and its odata.type, odata.id and odata.editLink. The table
    /// service pages through response headers, not the body, so NextPageLink stays null.
    /// </summary>
    public class ListOfTablesJsonUnmarshaller : AzureUnmarshaller<ListOfTablesResponse>
    {
        private static readonly ListOfTablesJsonUnmarshaller _instance = new ListOfTablesJsonUnmarshaller();

        public static ListOfTablesJsonUnmarshaller Instance => _instance;

        private ListOfTablesJsonUnmarshaller()
        {
        }

        public override ListOfTablesResponse Unmarshall(string filePath)
        {
            var response = new ListOfTablesResponse();
            var strJson = File.ReadAllText(filePath).CleanInvalidXmlCharsEx();
            var root = JObject.Parse(strJson);

            var tables = root["value"] as JArray;
            if (tables == null)
            {
                return response;
            }

            foreach (var item in tables)
            {
                var table = new Table
                {
                    Name = (string)item["TableName"],
                    OdataType = (string)item["odata.type"],
                    OdataId = (string)item["odata.id"],
                    OdataEditLink = (string)item["odata.editLink"]
                };
                response.Tables.Add(table);
            }

            return response;
        }
    }
}
