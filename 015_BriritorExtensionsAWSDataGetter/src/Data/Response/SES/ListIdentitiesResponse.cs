using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.SES;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.SES
{
    /// <summary>
    /// One page of identities; NextToken names the next page and is null on the last one.
    /// </summary>
    public class ListIdentitiesResponse : DataGetterResponse
    {
        public List<Identity> Identities { get; set; } = new List<Identity>();

        public string NextToken { get; set; }
    }
}
