/*
 * Extracts tags for one Elasticsearch domain from a JSON response string. AddTags finds the
 * taglist property in any casing, and AddTag turns each object in that array into a
 * Data.Models.Tag read by its own ReadJson. Each tag is created with the constructor's ARN and the
 * fixed string "AWS_ELASTICSEARCH_DOMAIN".
 */
using System.IO;
using Briritor.Extensions.AWSDataGetter.Data.Response.Elasticsearch;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Elasticsearch
{
    public class ListTagsUnmarshaller : IUnmarshaller<ListTagsResponse, string>
    {
        /// <summary>
        /// The ARN is not read from the response; every tag is given this value.
        /// </summary>
        public ListTagsUnmarshaller(string arn)
        {
            _domainArn = arn;
        }

        public ListTagsResponse Unmarshall(string responseContent)
        {
            using (StringReader stringReader = new StringReader(responseContent))
            using (var reader = new QuanoLix.AlfaJsonReader(stringReader))
                AddTags(reader);
            return _listTagsResponse;
        }

        private void AddTags(QuanoLix.AlfaJsonReader reader)
        {
            var disDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == disDepth))
            {
                if (!reader.IsProperty) continue;
                if (reader.Value.ToString().ToLower() == "taglist")
                    AddTag(reader);
            }
        }

        private void AddTag(QuanoLix.AlfaJsonReader reader)
        {
            var tagDepth = reader.Depth;
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == tagDepth))
            {
                if (reader.IsObjectStart)
                {
                    var tag = new Data.Models.Tag(_domainArn, "AWS_ELASTICSEARCH_DOMAIN");
                    tag.ReadJson(reader);
                    _listTagsResponse.Tags.Add(tag);
                }
            }
        }

        private string _domainArn;
        /// <summary>
        /// The tag list is held per instance, so repeated calls add to the same list.
        /// </summary>
        private readonly ListTagsResponse _listTagsResponse = new ListTagsResponse();

    }
}
