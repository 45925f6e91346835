/*
 * Reads a JSON DescribeMLModels response from a file into a response holding the NextToken and one
 * MLModel per entry in Results. Each model is built with the region passed to the constructor. The
 * private Unmarshall dispatches on lowercased top-level property names. AddModels walks the
 * Results array and hands each object to MLModel.ReadJson.
 */
using System;
using System.IO;
using QuanoLix;
using Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning;
using Briritor.Extensions.AWSDataGetter.Data.Response.MachineLearning;
using Newtonsoft.Json;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.MachineLearning
{
    public class DescribeMLModelsUnmarshaller : IUnmarshaller<DescribeMLModelsResponse, string>
    {
        /// <summary>
        /// Created once and never reset, so repeated Unmarshall calls on one instance add models to
        /// the same response.
        /// </summary>
        private DescribeMLModelsResponse _describeMLModelsResponse = new DescribeMLModelsResponse();
        private string _region;
        
        public DescribeMLModelsUnmarshaller(string region)
        {
            _region = region;
        }
        
        public DescribeMLModelsResponse Unmarshall(string filePath)
        {
            using (var sr = new StringReader(File.ReadAllText(filePath)))
            using (var reader = new AlfaJsonReader(sr))
            {
                Unmarshall(reader);
            }
            
            return _describeMLModelsResponse;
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
                        case "nexttoken":
                            _describeMLModelsResponse.NextToken = reader.ReadAsString();
                            break;
                        case "results":
                            AddModels(reader);
                            break;
                    }
                }
            }
        }
        
        private void AddModels(AlfaJsonReader reader)
        {
            var depth = reader.Depth;
            while (reader.Read())
            {
                // Ends at the array close reported at the depth captured on the results property.
                // Object starts before it become models; other tokens are ignored.
                if (reader.IsArrayEnd && reader.Depth == depth) break;

                if (reader.IsObjectStart)
                {
                    var mlModel = new MLModel(_region);
                    mlModel.ReadJson(reader);
                    _describeMLModelsResponse.MLModels.Add(mlModel);
                }
            }
        }
    }
}
