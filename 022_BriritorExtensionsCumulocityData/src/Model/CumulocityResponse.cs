using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// The pages read for one data connection of one connection.
    /// </summary>
    public class CumulocityResponse
    {
        public List<HttpResponseMessage> responses { get; set; }
        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
