using System.Net.Http;

namespace Briritor.Extensions.Helpers.Models
{
    /// <summary>
    /// The response to the URL of an AlfaMap, paired with that map's Key.
    /// </summary>
    public class AlfaResponseMap
    {
        public string Key { get; set; }
        public HttpResponseMessage Response { get; set; }
    }
}
