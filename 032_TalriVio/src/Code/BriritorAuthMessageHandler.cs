/*
 * Tags each outgoing HTTP request with a running count in the X-Count-Header header, then hands it
 * on unchanged to the inner handler.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace TalriVio.Code
{
    public class BriritorAuthMessageHandler : DelegatingHandler
    {
        /// <summary>
        /// Shared by all requests through this handler instance; it starts at zero, so the first
        /// request sends 1.
        /// </summary>
        private int _count = 0;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The increment is atomic, so concurrent sends each get a distinct value.
            var count = Interlocked.Increment(ref _count);
            request.Headers.Add("X-Count-Header", count.ToString());
            return base.SendAsync(request, cancellationToken);
        }

    }

}
