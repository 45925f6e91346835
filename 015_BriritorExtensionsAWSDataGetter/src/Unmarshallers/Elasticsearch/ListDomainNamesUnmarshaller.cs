/*
 * Extracts domain names from a JSON response string. AddDomainNames looks for the domainnames
 * property, and AddDomain walks each object in that array. Every domainname property value read
 * with ReadAsString is added to the response's DomainNames. Property names are compared after
 * lowercasing.
 */
using System.IO;
using Briritor.Extensions.AWSDataGetter.Data.Response.Elasticsearch;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Elasticsearch
{
    public class ListDomainNamesUnmarshaller : IUnmarshaller<ListDomainNamesResponse, string>
    {
        /// <summary>
        /// Takes the JSON text itself, not a file path.
        /// </summary>
        public ListDomainNamesResponse Unmarshall(string responseContent)
        {
            using (StringReader stringReader = new StringReader(responseContent))
            using (var reader = new QuanoLix.AlfaJsonReader(stringReader))
                AddDomainNames(reader);
            return _listDomainNamesResponse;
        }

        private void AddDomainNames(QuanoLix.AlfaJsonReader reader)
        {
            var disDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == disDepth))
            {
                if (!reader.IsProperty) continue;
                // Lowering the name makes "DomainNames" match as well.
                if (reader.Value.ToString().ToLower() == "domainnames")
                    AddDomain(reader);
            }
        }

        private void AddDomain(QuanoLix.AlfaJsonReader reader)
        {
            var disDepth = reader.Depth;
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == disDepth))
            {
                if (reader.IsObjectStart)
                {
                    // This inner loop stops at the first object end it reads, and it skips any
                    // property other than domainname.
                    while (reader.Read() && !reader.IsObjectEnd)
                    {
                        if (!reader.IsProperty) continue;
                        var value = reader.Value.ToString().ToLower();
                        if (value == "domainname")
                            _listDomainNamesResponse.DomainNames.Add(reader.ReadAsString());
                    }
                }
            }
        }

        private readonly ListDomainNamesResponse _listDomainNamesResponse = new ListDomainNamesResponse();
    }
}
