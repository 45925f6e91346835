/*
 * Parses a JSON ListTagsForStream response passed in as text into Tag objects and the HasMoreTags
 * flag. Each tag is tied to the stream name supplied at construction and marked
 * AWS_KINESIS_STREAM. The private Unmarshall dispatches on lowercased top-level property names and
 * sends the tags array to AddTags. AddTags hands each object in that array to Tag.ReadJson.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response.Kinesis;
using System;
using System.IO;
using Newtonsoft.Json;
using QuanoLix;
using Briritor.Extensions.AWSDataGetter.Data.Models;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Kinesis
{
    public class ListTagsForStreamUnmarshaller : IUnmarshaller<ListTagsForStreamResponse, string>
    {
        private ListTagsForStreamResponse _listTagsForStreamResponse = new ListTagsForStreamResponse();
        /// <summary>
        /// Every tag is keyed by this constructor value; nothing read from the JSON replaces it.
        /// </summary>
        private string _streamName;
        
        public ListTagsForStreamUnmarshaller(string streamName)
        {
            _streamName = streamName;
        }
        
        public ListTagsForStreamResponse Unmarshall(string responseContent)
        {
            using (var sr = new StringReader(responseContent))
            using (var reader = new AlfaJsonReader(sr))
            {
                Unmarshall(reader);
            }
            
            return _listTagsForStreamResponse;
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
                        case "hasmoretags":
                            _listTagsForStreamResponse.HasMoreTags = reader.ReadAsBoolean();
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
                // Stops at the array end whose depth matches the one captured on the tags property
                // name. Every object start before that point becomes one tag.
                if (reader.IsArrayEnd && reader.Depth == depth) break;

                if (reader.IsObjectStart)
                {
                    var tag = new Tag(_streamName, "AWS_KINESIS_STREAM");
                    tag.ReadJson(reader);
                    _listTagsForStreamResponse.Tags.Add(tag);
                }
            }
        }
    }
}
