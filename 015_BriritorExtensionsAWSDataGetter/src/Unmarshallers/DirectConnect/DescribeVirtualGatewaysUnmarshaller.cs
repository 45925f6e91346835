/*
 * Loads the JSON text at the given path and fills one response with every object from its
 * "virtualGateways" array, matching the property name in any letter case. AddVirtualGateways finds
 * the property, and AddVirtualGateway reads each array element through VirtualGateway.ReadJson.
 * The response field is set up once per instance, so a second Unmarshall call on the same instance
 * appends to the gateways already collected.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect;
using Briritor.Extensions.AWSDataGetter.Data.Response.DirectConnect;
using QuanoLix;
using System;
using System.IO;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.DirectConnect
{
    public class DescribeVirtualGatewaysUnmarshaller : IUnmarshaller<DescribeVirtualGatewaysResponse, string>
    {
        private DescribeVirtualGatewaysResponse _describeVirtualGatewaysResponse = new DescribeVirtualGatewaysResponse();

        public DescribeVirtualGatewaysResponse Unmarshall(string filePath)
        {
            using (TextReader textReader = new StringReader(File.ReadAllText(filePath)))
            using (var reader = new AlfaJsonReader(textReader))
            {
                AddVirtualGateways(reader);
            }

            return _describeVirtualGatewaysResponse;
        }

        private void AddVirtualGateways(AlfaJsonReader reader)
        {
            var depth = reader.Depth;

            // Keeps reading until an object end appears at the depth where the scan started;
            // object ends at deeper levels do not stop it.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty && reader.Value.ToString().ToLower() == "virtualgateways")
                {
                    AddVirtualGateway(reader);
                }
            }
        }

        private void AddVirtualGateway(AlfaJsonReader reader)
        {
            var depth = reader.Depth;

            // The walk ends on the array end at the depth seen on the property; tokens that are
            // not object starts are skipped.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.IsObjectStart)
                {
                    var connection = new VirtualGateway();
                    connection.ReadJson(reader);
                    _describeVirtualGatewaysResponse.VirtualGateways.Add(connection);
                }
            }

        }
    }
}
