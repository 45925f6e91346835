using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.SES;
using Briritor.Extensions.AWSDataGetter.Data.Response.SES;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.SES
{
    /// <summary>
    /// Builds a ListIdentitiesResponse from a reply already parsed into nested dictionaries; the entries stand as "member" elements under Identities. A single
    /// entry arrives as a lone value and several as an array. Each missing level gives an empty
    /// response instead of throwing.
    /// </summary>
    public class ListIdentitiesUnmarshaller : IUnmarshaller<ListIdentitiesResponse, IDictionary<string, object>>
    {
        public ListIdentitiesResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var response = new ListIdentitiesResponse();

            object value;
            if (sourceDictionary == null || !sourceDictionary.TryGetValue("ListIdentitiesResponse", out value))
                return response;

            var responseDictionary = value as Dictionary<string, object>;
            if (responseDictionary == null || !responseDictionary.TryGetValue("ListIdentitiesResult", out value))
                return response;

            var result = value as Dictionary<string, object>;
            if (result == null)
                return response;

            var listResult = new SafeSearchDictionary<string, object>(result);
            var members = (listResult["Identities"] as Dictionary<string, object>)?["member"];
            var memberList = members as object[];
            if (memberList != null)
            {
                foreach (var member in memberList)
                {
                    var entry = GetIdentity(member);
                    if (entry != null)
                        response.Identities.Add(entry);
                }
            }
            else
            {
                var entry = GetIdentity(members);
                if (entry != null)
                    response.Identities.Add(entry);
            }

            response.NextToken = listResult["NextToken"] as string;
            return response;
        }

        private static Identity GetIdentity(object source)
        {
            var value = source as string;
            if (string.IsNullOrEmpty(value))
                return null;

            return new Identity { Name = value };
        }
    }
}
