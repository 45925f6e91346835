using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.SES
{
    /// <summary>
    /// The identities of one data connection, collected over all pages.
    /// </summary>
    public class ListIdentitiesData : DataGetterResponse
    {
        public List<Identity> Identities { get; } = new List<Identity>();
    }
}
