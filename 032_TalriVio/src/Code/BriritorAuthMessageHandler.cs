using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace TalriVio.Code
{
    public class BriritorAuthMessageHandler : DelegatingHandler
    {
        private int _count = 0;

        /// <summary>
        /// Every outgoing request gets an X-Count-Header carrying a running count starting at 1.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The increment is not atomic, so concurrent sends may repeat or skip values.
            _count++;
            request.Headers.Add("X-Count-Header", _count.ToString());
            return base.SendAsync(request, cancellationToken);
        }

    }

}
