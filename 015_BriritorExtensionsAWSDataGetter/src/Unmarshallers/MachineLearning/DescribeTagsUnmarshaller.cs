/*
 * Reads a JSON DescribeTags response for a machine learning resource from a file. It records the
 * resource id and type and turns each entry of Tags into a Tag keyed by that id. The private
 * Unmarshall dispatches on lowercased property names. AddTags builds each tag from whatever
 * ResourceId and ResourceType the response holds at that point. GetResourceType maps the service's
 * type name to the label stored on each tag.
 */
using System;
using System.IO;
using QuanoLix;
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Response.MachineLearning;
using Newtonsoft.Json;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.MachineLearning
{
    public class DescribeTagsUnmarshaller : IUnmarshaller<DescribeTagsResponse, string>
    {
        private DescribeTagsResponse _describeTagsResponse = new DescribeTagsResponse();
        
        public DescribeTagsResponse Unmarshall(string filePath)
        {
            using (var sr = new StringReader(File.ReadAllText(filePath)))
            using (var reader = new AlfaJsonReader(sr))
            {
                Unmarshall(reader);
            }
            
            return _describeTagsResponse;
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
                        case "resourceid":
                            _describeTagsResponse.ResourceId = reader.ReadAsString();
                            break;
                        case "resourcetype":
                            _describeTagsResponse.ResourceType = reader.ReadAsString();
                            break;
                        case "tags":
                            AddTags(reader);
                            break;
                    }
                }
            }
        }
        
        private void AddTags(AlfaJsonReader reader)
        {
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == depth) break;

                if (reader.IsObjectStart)
                {
                    // The id and type come from the response as it stands, so they apply only if
                    // ResourceId and ResourceType appear before Tags in the JSON. A later value
                    // does not update tags already built.
                    var resourceType = GetResourceType(_describeTagsResponse.ResourceType);
                    var tag = new Tag(_describeTagsResponse.ResourceId, resourceType);
                    tag.ReadJson(reader);
                    _describeTagsResponse.Tags.Add(tag);
                }
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match. "DataSource" gives AWS_MACHINELEARNING_DATASOURCE,
        /// while "datasource", null or any other value falls through to AWS_UNKNOWN_RESOURCE_TYPE.
        /// </summary>
        private string GetResourceType(string resourceType)
        {
            switch (resourceType)
            {
                case "BatchPrediction":
                    return "AWS_MACHINELEARNING_BATCH_PREDICTION";
                case "DataSource":
                    return "AWS_MACHINELEARNING_DATASOURCE";
                case "Evaluation":
                    return "AWS_MACHINELEARNING_EVALUATION";
                case "MLModel":
                    return "AWS_MACHINELEARNING_MODEL";
                default:
                    return "AWS_UNKNOWN_RESOURCE_TYPE";
            }
        }
    }
}
