/*
 * Extends the region-based response unmarshaller for CloudFormation with an optional stack name
 * and the tag conversion the CloudFormation unmarshallers share. GetTags turns the "member" entry
 * of a parsed tag set into Tag objects. Each Tag is made by a TagUnmarshaller that stamps it with
 * the given identifier and resource type.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.CloudFormation
{
    public abstract class CloudFormationUnmarshaller : AmazonServiceResponseUnmarshaller
    {
        protected string StackName { get; set; }
        public CloudFormationUnmarshaller(string region) : base(region)
        {

        }

        public CloudFormationUnmarshaller(string region, string stackName) : base(region)
        {
            StackName = stackName;
        }

        protected override List<Tag> GetTags(object sourceTagSet, string identifier, string resourceType)
        {
            var tags = new List<Tag>();
            var tagUnmarshaller = new TagUnmarshaller(identifier, resourceType);
            // One tag arrives as a dictionary under "member" and several arrive as an object
            // array, and this cast picks the branch: a set of three gives three Tags, a set of one
            // gives a single Tag.
            var resourceTag = (sourceTagSet as IDictionary<string, object>)["member"] as IDictionary<string, object>;
            if (resourceTag == null)
            {
                foreach (var resourceTagObject in ((sourceTagSet as IDictionary<string, object>)["member"] as object[]))
                {
                    var resourceTag2 = resourceTagObject as IDictionary<string, object>;
                    tags.Add(tagUnmarshaller.Unmarshall(resourceTag2));
                }

                return tags;
            }
            else
            {
                tags.Add(tagUnmarshaller.Unmarshall(resourceTag));
                return tags;
            }
        }
    }
}
