/*
 * Reads a JSON response from a file and fills the StreamDescription of one response object, built
 * with the region given to the constructor. Unmarshall loads the whole file as text.
 * AddStreamDescription walks tokens until the object open at the start closes, passing the
 * description property to the model's ReadJson.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis;
using System;
using System.IO;
using Newtonsoft.Json;
using QuanoLix;
using Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Kinesis
{
    public class DescribeStreamUnmarshaller : IUnmarshaller<DescribeStreamResponse, string>
    {
        private DescribeStreamResponse _describeStreamResponse = new DescribeStreamResponse();

        private string _region;
        
        public DescribeStreamUnmarshaller(string region)
        {
            _region = region;
        }
        
        public DescribeStreamResponse Unmarshall(string filePath)
        {
            using (var sr = new StringReader(File.ReadAllText(filePath)))
            using (var reader = new AlfaJsonReader(sr))
            {
                AddStreamDescription(reader);
            }
            
            return _describeStreamResponse;
        }
        
        private void AddStreamDescription(AlfaJsonReader reader)
        {
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == depth) break;

                // The lowercased comparison accepts StreamDescription in any casing. A repeated
                // property replaces the earlier description.
                if (reader.IsProperty && reader.Value.ToString().ToLower() == "streamdescription")
                {
                    _describeStreamResponse.StreamDescription = new StreamDescription(_region);
                    _describeStreamResponse.StreamDescription.ReadJson(reader);
                }
            }
        }
    }
}
