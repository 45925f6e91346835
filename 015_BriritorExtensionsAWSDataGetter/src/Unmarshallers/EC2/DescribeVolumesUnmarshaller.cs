/*
 * Builds a DescribeVolumesResponse from a parsed response dictionary. The root
 * "DescribeVolumesResponse" entry leads to "volumeSet", whose "item" holds either an object[] of
 * volume dictionaries or one dictionary. Each goes to a VolumeUnmarshaller made with the base
 * region, and the root's "nextToken" is copied for paging.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using Briritor.Extensions.AWSDataGetter.Data.Response.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class DescribeVolumesUnmarshaller : EC2Unmarshaller, IUnmarshaller<DescribeVolumesResponse, IDictionary<string, object>>

    {
        public DescribeVolumesUnmarshaller(string region):base(region)
        {
            
        }

        public DescribeVolumesResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            IList<Volume> volumeItems = new List<Volume>();

            var response = new DescribeVolumesResponse();
            var volumeUnmarshaller = new VolumeUnmarshaller(Region);

            object volumeObject;
            // A missing root, a missing "volumeSet", or a set that is not a dictionary returns an
            // empty response without NextToken.
            if (!sourceDictionary.TryGetValue("DescribeVolumesResponse", out volumeObject))
                return response;
            var dict = volumeObject as Dictionary<string, object>;

            if (!dict.TryGetValue("volumeSet", out volumeObject))
                return response;
            var volumesSet = volumeObject as Dictionary<string, object>;

            if (volumesSet == null)
                return response;

            var singleOrDictionary = volumesSet["item"];

            // An "item" of two dictionaries adds two volumes through the loop, while a single
            // dictionary fails this cast and is added once in the else branch.
            var arrItems = singleOrDictionary as object[];

            if (arrItems != null)
            {
                foreach (var item in arrItems)
                {
                    volumeItems.Add(volumeUnmarshaller.Unmarshall(item as Dictionary<string, object>));
                }
            }
            else
            {
                var dict2 = volumesSet["item"] as Dictionary<string, object>;
               volumeItems.Add(volumeUnmarshaller.Unmarshall(dict2));
            }

            response.Volumes.AddRange(volumeItems);

            //Pagination handling
            if (dict.TryGetValue("nextToken", out volumeObject))
            {
                response.NextToken = volumeObject as string;
            }

            return response;
        }
    }
}
