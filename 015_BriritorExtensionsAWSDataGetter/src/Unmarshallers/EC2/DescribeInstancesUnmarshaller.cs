/*
 * Builds a DescribeInstancesResponse from a parsed response dictionary. It walks the root, then
 * "reservationSet", then each reservation's "instancesSet" and its "item" entries, and passes each
 * instance dictionary to one InstanceUnmarshaller made with the base region. At both the
 * reservation and the instance level, "item" may be an object[] of dictionaries or a single
 * dictionary, so the per-reservation steps appear twice: once in the loop and once for a lone
 * reservation. Instances from all reservations are flattened into one list, and the root's
 * "nextToken" is copied when present.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using Briritor.Extensions.AWSDataGetter.Data.Response.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class DescribeInstancesUnmarshaller : EC2Unmarshaller, IUnmarshaller<DescribeInstancesResponse, IDictionary<string, object>>
    {
        public DescribeInstancesUnmarshaller(string region):base(region)
        {
            
        }

        public DescribeInstancesResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            IList<Instance> instanceItems = new List<Instance>();

            var response = new DescribeInstancesResponse();
            var instanceUnmarshaller = new InstanceUnmarshaller(Region);

            object instanceObject;
            // A missing root or "reservationSet" key, or a set that is not a dictionary, returns
            // the empty response with no NextToken, since the token is only read at the end.
            if (!sourceDictionary.TryGetValue("DescribeInstancesResponse", out instanceObject))
                return response;
            var dict = instanceObject as Dictionary<string, object>;

            if (!dict.TryGetValue("reservationSet", out instanceObject))
                return response;
            var reservationSet = instanceObject as Dictionary<string, object>;

            if (reservationSet == null)
                return response;

            var singleOrDictionary = reservationSet["item"];
            
            var arrItems = singleOrDictionary as object[];

            if (arrItems != null)
            {
                foreach (var item in arrItems)
                {
                    var dict1 = item as Dictionary<string, object>;
                    var dict2 = (dict1["instancesSet"] as Dictionary<string, object>);

                    // A reservation without an instances set is skipped.
                    if(dict2 == null)
                        continue;

                    // This cast fails when "item" holds several instances as an object[], and that
                    // failure selects the loop below. A reservation with two instances adds two
                    // Instance objects, and one with a single instance adds one.
                    var dict3 = dict2["item"] as Dictionary<string, object>;
                    if (dict3 == null)
                    {
                        foreach (var item2 in dict2["item"] as object[])
                        {
                            dict3 = item2 as Dictionary<string, object>;
                            instanceItems.Add(instanceUnmarshaller.Unmarshall(dict3));
                        }
                    }
                    else
                    {
                        instanceItems.Add(instanceUnmarshaller.Unmarshall(dict3));
                    }

                }
            }
            else
            {
                var dict1 = reservationSet["item"] as Dictionary<string, object>;
                var dict2 = (dict1["instancesSet"] as Dictionary<string, object>);

                // A lone reservation without an instances set ends the call early, so NextToken
                // stays unset.
                if (dict2 == null)
                    return response;

                var dict3 = dict2["item"] as Dictionary<string, object>;
                if (dict3 == null)
                {
                    foreach (var item2 in dict2["item"] as object[])
                    {
                        dict3 = item2 as Dictionary<string, object>;
                        instanceItems.Add(instanceUnmarshaller.Unmarshall(dict3));
                    }
                }
                else
                {
                    instanceItems.Add(instanceUnmarshaller.Unmarshall(dict3));
                }
            }

            response.Instances.AddRange(instanceItems);

            //Pagination handling
            if (dict.TryGetValue("nextToken", out instanceObject))
            {
                // The token is cast with as, so a non-string value leaves NextToken null.
                response.NextToken = instanceObject as string;
            }

            return response;
        }
    }
}
