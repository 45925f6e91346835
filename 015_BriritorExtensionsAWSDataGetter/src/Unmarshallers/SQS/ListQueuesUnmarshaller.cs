using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.SQS;
using Briritor.Extensions.AWSDataGetter.Data.Response.SQS;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.SQS
{
    /// <summary>
    /// Builds a ListQueuesResponse from a reply already parsed into nested dictionaries; QueueUrl elements stand directly in the result. A single
    /// entry arrives as a lone value and several as an array. Each missing level gives an empty
    /// response instead of throwing.
    /// </summary>
    public class ListQueuesUnmarshaller : IUnmarshaller<ListQueuesResponse, IDictionary<string, object>>
    {
        public ListQueuesResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var response = new ListQueuesResponse();

            object value;
            if (sourceDictionary == null || !sourceDictionary.TryGetValue("ListQueuesResponse", out value))
                return response;

            var responseDictionary = value as Dictionary<string, object>;
            if (responseDictionary == null || !responseDictionary.TryGetValue("ListQueuesResult", out value))
                return response;

            var result = value as Dictionary<string, object>;
            if (result == null)
                return response;

            var listResult = new SafeSearchDictionary<string, object>(result);
            var members = listResult["QueueUrl"];
            var memberList = members as object[];
            if (memberList != null)
            {
                foreach (var member in memberList)
                {
                    var entry = GetQueue(member);
                    if (entry != null)
                        response.Queues.Add(entry);
                }
            }
            else
            {
                var entry = GetQueue(members);
                if (entry != null)
                    response.Queues.Add(entry);
            }

            response.NextToken = listResult["NextToken"] as string;
            return response;
        }

        private static Queue GetQueue(object source)
        {
            var value = source as string;
            if (string.IsNullOrEmpty(value))
                return null;

            return new Queue { QueueUrl = value };
        }
    }
}
