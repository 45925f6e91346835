/*
 * Reads a JSON response from a file and fills the DeliveryStreamDescription of one response
 * object, building it with the region passed to the constructor. Unmarshall loads the whole file
 * into memory. AddStreamNames then walks the tokens until the object that was open at the start
 * closes, handing the description property to the model's own ReadJson.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis;
using System;
using System.IO;
using Newtonsoft.Json;
using QuanoLix;
using Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Kinesis
{
    public class DescribeDeliveryStreamUnmarshaller : IUnmarshaller<DescribeDeliveryStreamResponse, string>
    {
        private DescribeDeliveryStreamResponse _describeDeliveryStreamResponse = new DescribeDeliveryStreamResponse();
        
        private string _region;
        
        public DescribeDeliveryStreamUnmarshaller(string region)
        {
            _region = region;
        }
        
        public DescribeDeliveryStreamResponse Unmarshall(string filePath)
        {
            using (var sr = new StringReader(File.ReadAllText(filePath)))
            using (var reader = new AlfaJsonReader(sr))
            {
                AddStreamNames(reader);
            }
            
            return _describeDeliveryStreamResponse;
        }
        
        private void AddStreamNames(AlfaJsonReader reader)
        {
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == depth) break;

                // Property names are lowercased before comparison, so any casing of
                // DeliveryStreamDescription matches. A second match replaces the first
                // description.
                if (reader.IsProperty && reader.Value.ToString().ToLower() == "deliverystreamdescription")
                {
                    _describeDeliveryStreamResponse.DeliveryStreamDescription = new DeliveryStreamDescription(_region);
                    _describeDeliveryStreamResponse.DeliveryStreamDescription.ReadJson(reader);
                }
            }
        }
    }
}
