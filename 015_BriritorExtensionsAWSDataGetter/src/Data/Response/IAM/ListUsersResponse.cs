using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.IAM;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.IAM
{
    /// <summary>
    /// One page of IAM users; when IsTruncated is set, Marker names the next page.
    /// </summary>
    public class ListUsersResponse : DataGetterResponse
    {
        public List<User> Users { get; set; } = new List<User>();

        public bool IsTruncated { get; set; }

        public string Marker { get; set; }
    }
}
