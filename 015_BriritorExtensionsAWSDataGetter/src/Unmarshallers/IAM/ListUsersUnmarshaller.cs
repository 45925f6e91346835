/*
 * Builds a ListUsersResponse from a response already turned into nested dictionaries. It descends
 * ListUsersResponse, ListUsersResult and Users to reach the member entries, then turns each entry
 * into a User through UserUnmarshaller. If ListUsersResponse or ListUsersResult is missing, or the
 * result or Users value is not a dictionary, it returns an empty response. Paging state is copied
 * as well: IsTruncated always, and Marker only when truncated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Briritor.Extensions.AWSDataGetter.Data.Models.IAM;
using Briritor.Extensions.AWSDataGetter.Data.Response.IAM;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.IAM
{
    public class ListUsersUnmarshaller : AmazonServiceResponseUnmarshaller, IUnmarshaller<ListUsersResponse, IDictionary<string, Object>>
    {

        public ListUsersResponse Unmarshall(IDictionary<string, Object> sourceDictionary)
        {
            List<User> users = new List<User>();
            var listUsersResponse = new ListUsersResponse();
            var unmarshaller = new UserUnmarshaller();

            if (!sourceDictionary.TryGetValue("ListUsersResponse", out var listUsersResponseDictionary))
                return listUsersResponse;

            if (!(listUsersResponseDictionary as Dictionary<string, object>).TryGetValue("ListUsersResult", out var listUsersResult))
                return listUsersResponse;

            var listUsersResult1 = listUsersResult as Dictionary<string, object>;
          
            if (listUsersResult1 == null)
                return listUsersResponse;

            var resultDictionary = listUsersResult1["Users"] as Dictionary<string, object>;
            if (resultDictionary == null)
                return listUsersResponse;

            // member may be an object array, with one entry per user, or a single dictionary for
            // one user; both shapes are handled. An array entry that is not a dictionary reaches
            // UserUnmarshaller as null.
            var memberList = resultDictionary["member"] as object[];
            if (memberList != null)
            {
                foreach (object memberObject in memberList)
                {
                    users.Add(unmarshaller.Unmarshall(memberObject as Dictionary<string, object>));
                }
            }
            else
            {
                var member = resultDictionary["member"] as Dictionary<string, object>;
                users.Add(unmarshaller.Unmarshall(member));
            }

            listUsersResponse.Users.AddRange(users);
            // A null IsTruncated string converts to false, and "true" in any casing converts to
            // true. Any other non-boolean text throws FormatException.
            listUsersResponse.IsTruncated = Convert.ToBoolean(listUsersResult1["IsTruncated"] as string, CultureInfo.InvariantCulture);

            // Marker is read only when the page is truncated and is left untouched otherwise.
            if (listUsersResponse.IsTruncated)
                listUsersResponse.Marker = listUsersResult1["Marker"] as string;

            return listUsersResponse;
        }

    }
}
