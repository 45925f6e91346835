/*
 * Parses a JSON ListStreams response passed in as text into stream names and the HasMoreStreams
 * flag. The private walker dispatches on lowercased top-level property names and sends the
 * streamnames array to AddStreamName. Each loop ends at the closing token found at the depth it
 * captured on entry.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis;
using System;
using System.IO;
using Newtonsoft.Json;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Kinesis
{
    public class ListStreamsUnmarshaller : IUnmarshaller<ListStreamsResponse, string>
    {
        private ListStreamsResponse _listStreamsResponse = new ListStreamsResponse();
        
        public ListStreamsResponse Unmarshall(string responseContent)
        {
            using (var sr = new StringReader(responseContent))
            using (var reader = new AlfaJsonReader(sr))
            {
                AddStreamNames(reader);
            }
            
            return _listStreamsResponse;
        }
        
        private void AddStreamNames(AlfaJsonReader reader)
        {
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == depth) break;

                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "hasmorestreams":
                            _listStreamsResponse.HasMoreStreams = reader.ReadAsBoolean();
                            break;
                        case "streamnames":
                            AddStreamName(reader);
                            break;
                    }
                }
            }
        }
        
        private void AddStreamName(AlfaJsonReader reader)
        {
            // Captured on the property name, so the loop ends when the array close reports this
            // same depth.
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == depth) break;

                // Non-string tokens are ignored and null or empty names are skipped. For ["s1",
                // "", "s2"], only s1 and s2 are added.
                if (reader.TokenType == JsonToken.String)
                {
                    string name = reader.Value.ToString();
                    if (!string.IsNullOrEmpty(name))
                    {
                        _listStreamsResponse.StreamNames.Add(name);
                    }
                }
            }
        }
    }
}
