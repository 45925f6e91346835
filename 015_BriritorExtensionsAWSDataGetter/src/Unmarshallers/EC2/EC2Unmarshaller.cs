using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public abstract class EC2Unmarshaller : AmazonServiceResponseUnmarshaller
    {
        public EC2Unmarshaller(string region) : base(region)
        {
        }

        /// <summary>
        /// An XML element that repeats arrives under "item" as an object array, and one that occurs
        /// once arrives as a lone dictionary. Both shapes come back here as a list, so callers
        /// always see a list, even when there is only one code.
        /// </summary>
        protected List<ProductCode> GetProductCodes(object sourceProductCodes)
        {
            var productCodes = new List<ProductCode>();
            // The "item" key is read directly from the source dictionary and not through
            // SafeSearchDictionary.
            var item = (sourceProductCodes as Dictionary<string, object>)["item"];
            var itemAsSingleDictionary = item as Dictionary<string, object>;

            var unmarshaller = new ProductCodeUnmarshaller();
            if (itemAsSingleDictionary == null)
            {
                //If the source object isnt a dictonary , it means its a collection
                foreach (var sourceProductCode in (item as object[]))
                {
                    productCodes.Add(unmarshaller.Unmarshall(sourceProductCode as Dictionary<string, object>));
                }
                return productCodes;
            }

            // This means the source object is just single dictionary, so we need to have it in a list anyways.
            productCodes.Add(unmarshaller.Unmarshall(itemAsSingleDictionary));
            return productCodes;
        }

        /// <summary>
        /// Same "item" handling as GetProductCodes. Each entry becomes a GroupIdentifier holding
        /// groupId and groupName.
        /// </summary>
        protected List<GroupIdentifier> GetGroupSets(object sourceGroupSet)
        {
            var groupSets = new List<GroupIdentifier>();
            var item = (sourceGroupSet as Dictionary<string, object>)["item"];
            var itemAsSingleDictionary = item as Dictionary<string, object>;

            var unmarshaller = new GroupIdentifierUnmarshaller();
            if (itemAsSingleDictionary == null)
            {
                //If the source object isnt a dictonary , it means its a collection
                foreach (var sourceGroupSets in (item as object[]))
                {
                    groupSets.Add(unmarshaller.Unmarshall(sourceGroupSets as Dictionary<string, object>));
                }
                return groupSets;
            }

            // This means the source object is just single dictionary, so we need to have it in a list anyways.
            groupSets.Add(unmarshaller.Unmarshall(itemAsSingleDictionary));
            return groupSets;
        }

        /// <summary>
        /// The identifier and resourceType given here are stamped onto every tag, so the tags stay
        /// linked to the resource that owns them.
        /// </summary>
        protected override List<Tag> GetTags(object sourceTagSet, string identifier, string resourceType)
        {
            var tags = new List<Tag>();
            var unmarshaller = new TagUnmarshaller(identifier, resourceType);           
            // "item" is looked up once here as a dictionary, and again inside the loop header if
            // it turns out to be an array.
            var itemAsSingleDictionary = (sourceTagSet as Dictionary<string, object>)["item"] as Dictionary<string, object>;
            if (itemAsSingleDictionary == null)
            {
                //If the source object isnt a dictonary , it means its a collection
                foreach (var sourceTag in (((sourceTagSet as Dictionary<string, object>)["item"]) as object[]))
                {
                    tags.Add(unmarshaller.Unmarshall(sourceTag as Dictionary<string, object>));
                }
                return tags;
            }

            // This means the source object is just single dictionary, so we need to have it in a list anyways.
            tags.Add(unmarshaller.Unmarshall(itemAsSingleDictionary));
            return tags;
        }
    }    
}
