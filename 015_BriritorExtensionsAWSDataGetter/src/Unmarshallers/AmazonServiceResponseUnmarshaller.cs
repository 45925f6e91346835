using Briritor.Extensions.AWSDataGetter.Data.Models;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers
{
    /// <summary>
    /// Base of the unmarshallers that read a service response already parsed into nested
    /// dictionaries. It carries the region the response came from, which the unmarshallers copy
    /// onto the objects they build, and reads tag sets.
    /// </summary>
    public abstract class AmazonServiceResponseUnmarshaller
    {
        protected AmazonServiceResponseUnmarshaller()
        {
        }

        protected AmazonServiceResponseUnmarshaller(string region)
        {
            Region = region;
        }

        protected string Region { get; set; }

        /// <summary>
        /// Reads a tag set in the common XML shape, a "Tag" element holding Key and Value: a
        /// dictionary for a single tag, an array for several. Each tag is bound to the given
        /// identifier and resource type. Services whose tag sets have another shape override this.
        /// </summary>
        protected virtual List<Tag> GetTags(object sourceTagSet, string identifier, string resourceType)
        {
            var tags = new List<Tag>();
            var tagSet = sourceTagSet as IDictionary<string, object>;
            if (tagSet == null)
            {
                return tags;
            }

            var dictionary = new SafeSearchDictionary<string, object>(tagSet);
            var item = dictionary["Tag"];
            var itemAsSingleDictionary = item as IDictionary<string, object>;
            if (itemAsSingleDictionary != null)
            {
                tags.Add(GetTag(itemAsSingleDictionary, identifier, resourceType));
            }
            else if (item is object[] items)
            {
                foreach (var sourceTag in items)
                {
                    var sourceTagDictionary = sourceTag as IDictionary<string, object>;
                    if (sourceTagDictionary != null)
                    {
                        tags.Add(GetTag(sourceTagDictionary, identifier, resourceType));
                    }
                }
            }

            return tags;
        }

        private static Tag GetTag(IDictionary<string, object> sourceTag, string identifier, string resourceType)
        {
            var dictionary = new SafeSearchDictionary<string, object>(sourceTag);
            return new Tag(identifier, resourceType)
            {
                Key = (dictionary["Key"] ?? dictionary["key"]) as string,
                Value = (dictionary["Value"] ?? dictionary["value"]) as string
            };
        }
    }
}
