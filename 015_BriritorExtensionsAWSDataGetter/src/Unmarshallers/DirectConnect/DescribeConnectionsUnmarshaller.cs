/*
 * Reads a JSON document from the given path and collects each object in its "connections" array
 * into the Connections list of one response. AddConnections scans for that property, matched
 * case-insensitively, and AddConnection walks the array and hands each object start to
 * Connection.ReadJson. The response is created once per instance, so calling Unmarshall again on
 * the same instance adds to the same list.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect;
using Briritor.Extensions.AWSDataGetter.Data.Response.DirectConnect;
using QuanoLix;
using System;
using System.IO;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.DirectConnect
{
    public class DescribeConnectionsUnmarshaller : IUnmarshaller<DescribeConnectionsResponse, string>
    {
        private DescribeConnectionsResponse _describeConnectionsResponse = new DescribeConnectionsResponse();

        public DescribeConnectionsResponse Unmarshall(string filePath)
        {
            using (TextReader textReader = new StringReader(File.ReadAllText(filePath)))
            using (var reader = new AlfaJsonReader(textReader))
            {
                AddConnections(reader);
            }

            return _describeConnectionsResponse;
        }

        private void AddConnections(AlfaJsonReader reader)
        {
            var depth = reader.Depth;

            // The recorded starting depth makes the scan stop only at the object end that closes
            // its own level, not at the end of a nested object.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty && reader.Value.ToString().ToLower() == "connections")
                {
                    AddConnection(reader);
                }
            }
        }

        private void AddConnection(AlfaJsonReader reader)
        {
            var depth = reader.Depth;

            // Stops at the array end met at the depth recorded on the property, so arrays nested
            // inside elements do not end the walk; only object starts become connections.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.IsObjectStart)
                {
                    var connection = new Connection();
                    connection.ReadJson(reader);
                    _describeConnectionsResponse.Connections.Add(connection);
                }
            }

        }
    }
}
