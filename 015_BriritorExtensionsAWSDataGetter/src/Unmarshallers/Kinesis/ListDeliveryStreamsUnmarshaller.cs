/*
 * Parses a JSON ListDeliveryStreams response passed in as text, not as a file path, into stream
 * names plus the HasMoreDeliveryStreams flag. The private Unmarshall walks the top-level object
 * and dispatches on lowercased property names. AddDeliveryStreamNames then reads the name array.
 * Both stop at the closing token whose depth equals the depth captured when they started.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis;
using System;
using System.IO;
using Newtonsoft.Json;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Kinesis
{
    public class ListDeliveryStreamsUnmarshaller : IUnmarshaller<ListDeliveryStreamsResponse, string>
    {
        private ListDeliveryStreamsResponse _listDeliveryStreamsResponse = new ListDeliveryStreamsResponse();
        
        public ListDeliveryStreamsResponse Unmarshall(string responseContent)
        {
            using (var sr = new StringReader(responseContent))
            using (var reader = new AlfaJsonReader(sr))
            {
                Unmarshall(reader);
            }
            
            return _listDeliveryStreamsResponse;
        }
        
        private void Unmarshall(AlfaJsonReader reader)
        {
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == depth) break;

                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "hasmoredeliverystreams":
                            _listDeliveryStreamsResponse.HasMoreDeliveryStreams = reader.ReadAsBoolean();
                            break;
                        case "deliverystreamnames":
                            AddDeliveryStreamNames(reader);
                            break;
                    }
                }
            }
        }
        
        private void AddDeliveryStreamNames(AlfaJsonReader reader)
        {
            // Depth is taken while the reader sits on the property name, so the loop relies on the
            // array's end token reporting that same depth.
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == depth) break;

                // Only string tokens count and other token types are skipped. Null or empty names
                // are dropped, so ["a", "", "b"] adds a and b.
                if (reader.TokenType == JsonToken.String)
                {
                    string name = reader.Value.ToString();
                    if (!string.IsNullOrEmpty(name))
                    {
                        _listDeliveryStreamsResponse.DeliveryStreamNames.Add(name);
                    }
                }
            }
        }
    }
}
