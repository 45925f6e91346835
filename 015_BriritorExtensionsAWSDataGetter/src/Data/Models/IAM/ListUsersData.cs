/*
 * Carries IAM users in a DataGetterResponse; the list is created with the object and filled
 * through the getter.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.IAM
{
    public class ListUsersData : DataGetterResponse
    {
        private List<User> _users = new List<User>();
        public List<User> Users { get { return _users; } } 
    }
}
