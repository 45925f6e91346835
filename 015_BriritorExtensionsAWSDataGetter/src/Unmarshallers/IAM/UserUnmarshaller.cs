/*
 * Copies six string fields of one IAM user from a dictionary into a User, returning null when the
 * dictionary itself is null.
 */
using System;
using System.Collections.Generic;

using Briritor.Extensions.AWSDataGetter.Data.Models.IAM;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.IAM
{
    public class UserUnmarshaller : IUnmarshaller<User, IDictionary<string, Object>>
    {

        public User Unmarshall(IDictionary<string, Object> sourceDictionary)
        {
            User user = new User();
            // Lookups go through this wrapper rather than the raw dictionary. Each value is cast
            // with as, so a value that is not a string becomes null.
            var data = new SafeSearchDictionary<string, object>(sourceDictionary);

            if (sourceDictionary == null)
                return null;

            user.UserId = data["UserId"] as string;
            user.Path = data["Path"] as string;
            user.UserName = data["UserName"] as string;
            user.Arn = data["Arn"] as string;
            user.CreateDate = data["CreateDate"] as string;
            user.PasswordLastUsed = data["PasswordLastUsed"] as string;
            return user;
        }
    }
}
