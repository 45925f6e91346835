/*
 * Walks the parsed reply level by level (ListSubscriptionsResponse, ListSubscriptionsResult,
 * Subscriptions, member) and turns each member dictionary into a Subscription through
 * GetSubscription. It then copies NextToken so the caller can ask for the next page.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.SNS;
using Briritor.Extensions.AWSDataGetter.Data.Response.SNS;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.SNS
{
    /// <summary>
    /// Builds a ListSubscriptionsResponse from a reply already parsed into nested dictionaries; the entries stand as "member" elements under Subscriptions. A single
    /// entry arrives as a lone value and several as an array. Each missing level gives an empty
    /// response instead of throwing.
    /// </summary>
    public class ListSubscriptionsUnmarshaller : IUnmarshaller<ListSubscriptionsResponse, IDictionary<string, object>>
    {
        public ListSubscriptionsResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var response = new ListSubscriptionsResponse();

            object value;
            if (sourceDictionary == null || !sourceDictionary.TryGetValue("ListSubscriptionsResponse", out value))
                return response;

            // The cast is to the concrete Dictionary type, so a level held in another IDictionary
            // implementation is treated as missing and the response stays empty.
            var responseDictionary = value as Dictionary<string, object>;
            if (responseDictionary == null || !responseDictionary.TryGetValue("ListSubscriptionsResult", out value))
                return response;

            var result = value as Dictionary<string, object>;
            if (result == null)
                return response;

            var listResult = new SafeSearchDictionary<string, object>(result);
            // The null-conditional access makes a missing Subscriptions element give null members,
            // which the else branch passes to GetSubscription and drops.
            var members = (listResult["Subscriptions"] as Dictionary<string, object>)?["member"];
            var memberList = members as object[];
            if (memberList != null)
            {
                foreach (var member in memberList)
                {
                    var entry = GetSubscription(member);
                    if (entry != null)
                        response.Subscriptions.Add(entry);
                }
            }
            else
            {
                // A single subscription arrives as one dictionary rather than a one-item array, so
                // it is handled here.
                var entry = GetSubscription(members);
                if (entry != null)
                    response.Subscriptions.Add(entry);
            }

            // NextToken is read even when no member was found, so a page with no entries can still
            // carry a token.
            response.NextToken = listResult["NextToken"] as string;
            return response;
        }

        private static Subscription GetSubscription(object source)
        {
            // Anything that is not a dictionary, such as a plain string member, gives null and is
            // skipped by the caller. Fields missing inside a dictionary become null properties.
            var dictionary = source as Dictionary<string, object>;
            if (dictionary == null)
                return null;

            var values = new SafeSearchDictionary<string, object>(dictionary);
            return new Subscription
            {
                SubscriptionArn = values["SubscriptionArn"] as string,
                Owner = values["Owner"] as string,
                Protocol = values["Protocol"] as string,
                Endpoint = values["Endpoint"] as string,
                TopicArn = values["TopicArn"] as string
            };
        }
    }
}
