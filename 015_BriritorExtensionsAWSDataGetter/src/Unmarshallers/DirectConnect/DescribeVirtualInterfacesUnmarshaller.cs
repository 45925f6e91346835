/*
 * Parses the JSON at the given path and adds each object from its "virtualInterfaces" array to one
 * response's VirtualInterfaces list, with the property name matched regardless of case.
 * AddVirtualInterfaces locates the property, and AddVirtualInterface passes the reader to
 * VirtualInterface.ReadJson at each object start in the array. Because the response is a field
 * created once per instance, reusing an instance for another path adds its interfaces to the
 * earlier ones.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect;
using Briritor.Extensions.AWSDataGetter.Data.Response.DirectConnect;
using QuanoLix;
using System;
using System.IO;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.DirectConnect
{
    public class DescribeVirtualInterfacesUnmarshaller : IUnmarshaller<DescribeVirtualInterfacesResponse, string>
    {
        private DescribeVirtualInterfacesResponse _describeVirtualInterfacesResponse = new DescribeVirtualInterfacesResponse();

        public DescribeVirtualInterfacesResponse Unmarshall(string filePath)
        {
            using (TextReader textReader = new StringReader(File.ReadAllText(filePath)))
            using (var reader = new AlfaJsonReader(textReader))
            {
                AddVirtualInterfaces(reader);
            }

            return _describeVirtualInterfacesResponse;
        }

        private void AddVirtualInterfaces(AlfaJsonReader reader)
        {
            var depth = reader.Depth;

            // Depth taken before reading lets the loop finish on the matching object end and not
            // on one closing a nested object.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty && reader.Value.ToString().ToLower() == "virtualinterfaces")
                {
                    AddVirtualInterface(reader);
                }
            }
        }

        private void AddVirtualInterface(AlfaJsonReader reader)
        {
            var depth = reader.Depth;

            // Only an array end at the depth recorded on the property finishes the loop; every
            // object start in between yields one VirtualInterface.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.IsObjectStart)
                {
                    var virtualInterface = new VirtualInterface();
                    virtualInterface.ReadJson(reader);
                    _describeVirtualInterfacesResponse.VirtualInterfaces.Add(virtualInterface);
                }
            }

        }
    }
}
